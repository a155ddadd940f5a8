/*
 * A level pickup. The coin kind only spins in place. The loot-box kind reacts to the player's
 * trigger: it plays an opening animation, spawns four reward bursts, then shrinks and destroys
 * itself. At each level start, a box whose ID is already in the player's past events is removed
 * immediately, so an opened box does not come back. The inProcess flag stops repeated trigger
 * entries from starting the pickup a second time before HideLoot destroys the object.
 */
using UnityEngine;
using PlayerCode;
using DG.Tweening;
using UnityEngine.Serialization;

namespace Environment
{
    public class LootController : MonoBehaviour
    {
        [Header("Loot parameters")]
        [SerializeField] private LootType lootType;
        /// <summary>
        /// Checked against PastEvents at level start and passed to CloseEvent once the box is
        /// opened.
        /// </summary>
        [SerializeField] private int lootID;
        [SerializeField] private int rewardValue;
        
        [Header("Storages")]
        [SerializeField] private PlayerStorage playerStorageSO;

        [Header("Loot components")]
        [SerializeField] private Transform lootBody;
        [SerializeField] private Animator lootAnimator;
        [FormerlySerializedAs("collider")] [SerializeField] private SphereCollider lootCollider;
        
        private readonly int openBoxKey = Animator.StringToHash("OpenBox");
        /// <summary>
        /// Set on the first player contact and cleared in HideLoot, right before the object is
        /// destroyed.
        /// </summary>
        private bool inProcess = false;

        private void OnEnable()
        {
            GameManager.LevelStartAction += LevelStartReaction;
            SelectMode();
        }

        private void OnDisable()
        {
            GameManager.LevelStartAction -= LevelStartReaction;
        }
        
        public void InitReward(int _reward)
        {
            rewardValue = _reward;
        }

        private void LevelStartReaction()
        {
            if (lootType == LootType.LootBox && playerStorageSO.ConcretePlayer.PastEvents.Contains(lootID))
            {
                HideLoot();
            }
        }

        private void SelectMode()
        {
            if (lootType == LootType.Coin)
            {
                // Adds 360 degrees around local Y each second, looped forever (-1 loops) with
                // linear easing, so the spin speed stays constant.
                lootBody.DOLocalRotate(new Vector3(0, 360,0), 1, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
            }
        }
        
        private void OnTriggerEnter(Collider _other)
        {
            if (_other.tag.Equals(Tags.Player) && !inProcess)
            {
                inProcess = true;
                if (lootType == LootType.LootBox)
                {
                    TakeLootBox();
                }
            }
        }

        private void TakeLootBox()
        {
            lootAnimator.SetTrigger(openBoxKey);

            // Jumps in place: the target is the current position, height 1, one jump over 0.3
            // seconds. The event is closed and rewards are granted only after the jump completes.
            lootBody.DOJump(lootBody.transform.position, 1f, 1, 0.3f).OnComplete(() =>
            {
                playerStorageSO.ConcretePlayer.CloseEvent(lootID);
                // Each of the four bursts gets rewardValue / 4 with integer division. For example,
                // 10 gives 2 per burst, 8 in total. The burst positions are offsets around the
                // box, based on its forward and right axes.
                RewardController.PlayRewardAction?.Invoke(transform.position + transform.forward * 2 + transform.right, rewardValue / 4);
                RewardController.PlayRewardAction?.Invoke(transform.position + transform.right * 2, rewardValue / 4);
                RewardController.PlayRewardAction?.Invoke(transform.position - transform.right * 2, rewardValue / 4);
                RewardController.PlayRewardAction?.Invoke(transform.position + transform.forward * 2 - transform.right, rewardValue / 4);
                // Shrinks to zero over one second, then HideLoot disables the box and destroys the
                // object.
                lootBody.DOScale(0, 1).SetEase(Ease.InBack).OnComplete(HideLoot);
            });
        }

        private void HideLoot()
        {
            lootBody.gameObject.SetActive(false);
            lootCollider.enabled = false;
            inProcess = false;
            Destroy(gameObject);
        }
    }
}
