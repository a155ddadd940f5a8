/*
 * A pooled coin pickup: StartReward places and activates it, jumps it up, then makes it
 * collectable and spins it. After timeToHide it homes in on the player. Touching the player or the
 * start of a new period collects it: this grants the coins, plays a sound, shows a splash and
 * deactivates the coin so the pool can reuse it.
 */
using System.Collections;
using DG.Tweening;
using ResourcesCode;
using PlayerCode;
using SoundManagerCode;
using UnityEngine;

namespace Environment
{
    public class RewardCoinObject : MonoBehaviour
    {
        [Header("Storages")]
        [SerializeField] private DependencyContainer dependencyContainerSO;
        [SerializeField] private ResourcesStorage resourcesStorageSO;

        [Header("Components")]
        [SerializeField] private Transform coinModel;
        [SerializeField] private Collider coinCollider;

        [Header("Settings")]
        [SerializeField] private float durationCoinUp = 0.3f;
        [SerializeField] private float rotationDellay = 1f;
        [SerializeField] private float jumpPower = 5;
        [SerializeField] private Vector3 coinRotation = new(0f, 360, 0f);
        [SerializeField] private float timeToHide = 2;

        private int reward;

        private WaitForSeconds watToHide;

        #region Base Unity Functions

        private void Awake()
        {
            watToHide = new WaitForSeconds(timeToHide);
            // Subscribed in Awake rather than OnEnable, so inactive pooled coins stay subscribed;
            // PickUpReward ignores them through its active check.
            GameManager.StartPeriodAction += PickUpReward;
        }

        private void OnDisable()
        {
            // Kills jump and spin tweens when the coin is deactivated, so a reused coin starts
            // clean.
            transform.DOKill();
            coinModel.DOKill();
        }

        private void OnDestroy()
        {
            GameManager.StartPeriodAction -= PickUpReward;
        }

        #endregion //Base Unity Functions

        public void StartReward(int _reward, Vector3 _position)
        {
            transform.position = _position;
            coinModel.gameObject.SetActive(true);
            gameObject.SetActive(true);
            // The coin can't be collected during the jump.
            coinCollider.enabled = false;

            transform.DOKill();
            // One jump of jumpPower height, landing 0.5 units above the start after
            // durationCoinUp. On completion the coin becomes collectable and spins a full turn
            // every rotationDellay seconds without end.
            transform.DOJump(transform.position + Vector3.up * 0.5f, jumpPower, 1, durationCoinUp).OnComplete(() =>
            {
                coinCollider.enabled = true;
                coinModel.DOLocalRotate(coinRotation, rotationDellay, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
            });

            reward = _reward;

            StartCoroutine(WaitCoroutine());
        }

        #region Coin Action

        private void OnTriggerEnter(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                PickUpReward();
            }
        }

        private void PickUpReward()
        {
            // Guards against the period event reaching coins that are inactive in the pool.
            if (isActiveAndEnabled)
            {
                coinCollider.enabled = false;
                // Stops the wait and homing coroutines so they don't move a collected coin.
                StopAllCoroutines();

                coinModel.DOKill();
                transform.DOKill();
                // Resets the spin so the next reuse starts upright.
                coinModel.localEulerAngles = Vector3.zero;


                /// DO ADD Reward
                dependencyContainerSO.GetPlayerController.AddResource(ResourceType.Coin, reward);

                /// DO PLAY SOUND + position for player Own position
                SoundManager.PlaySomeSoundOnceAtPosition?.Invoke(SoundType.Coin, transform.position);

                /// DO SHOW REWARD INFO
                InfoSplashController.ShowInfoSplashAction?.Invoke(dependencyContainerSO.GetPlayerController.transform.position + Vector3.up * 1.5f + Vector3.right * 3 + Vector3.back * 2, reward,
                    Color.white, resourcesStorageSO.GetResourceSprite(ResourceType.Coin));

                // Deactivation is what returns the coin to the pool.
                gameObject.SetActive(false);
            }
        }

        #endregion //Coin Action

        #region Move Action

        private IEnumerator WaitCoroutine()
        {
            yield return watToHide;

            StartCoroutine(MoveToPlayer());
        }

        private IEnumerator MoveToPlayer()
        {
            // Random speed of 15 to 25 units per second, scaled by deltaTime each frame; the loop
            // ends when the coin is deactivated on pickup.
            float _speed = Random.Range(15f, 25f);
            while (gameObject.activeInHierarchy)
            {
                transform.position = Vector3.MoveTowards(transform.position, dependencyContainerSO.GetPlayerController.transform.position, Time.deltaTime * _speed);
                yield return null;
            }
        }


        #endregion // Move Action
    }
}
