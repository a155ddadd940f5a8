/*
 * A one-off enemy tied to an event ID. At level start it removes itself if the player already
 * closed that event; otherwise it registers with the world controller. It only chases and hits the
 * player within detection range, and killing it closes the event in the player's data, so it won't
 * return.
 */
using PlayerCode;
using SoundManagerCode;
using UnityEngine;
using Environment;

namespace Enemy
{
    public class SpecialEnemyController : EnemyController
    {
        [Header("Additional Storages")]
        [SerializeField] private PlayerStorage playerStorageSO;

        [Header("Special Enemy Settings")]
        [SerializeField] private int enemyID;

        #region Special Enemy Functions

        /// <summary>
        /// Replaces the base subscriptions without calling them, so this enemy ignores new periods,
        /// game falls and the UI toggle keys.
        /// </summary>
        protected override void OnEnable()
        {
            GameManager.LevelStartAction += LevelStartReaction;
        }

        protected override void OnDisable()
        {
            GameManager.LevelStartAction -= LevelStartReaction;
        }

        private void LevelStartReaction()
        {
            // check if event was closed befor
            if (playerStorageSO.ConcretePlayer.PastEvents.Contains(enemyID))
            {
                // Dies without a reward, since IssueAnAward is not called on this path.
                EnemyDie();
            }
            else
            {
                dependencyContainerSO.GetWorldController.AddEnemy(this);
            }
        }

        // Animation Raise
        protected override void AnimatorRaiseReaction()
        {
            SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.EnemyAttack);

            // Always hits the player, never the castle.
            PlayerController.DamageAction?.Invoke(currentPower);
        }

        public override bool CanAttack()
        {
            if (inAttack) return true;

            // Needed because SelectTarget clears the target when the player is out of range.
            if (selectedTargetPoint == null) return false;

            return Vector3.Distance(transform.position, selectedTargetPoint.position) <= playerAttackDistance;
        }

        public override void Attack()
        {
            lookTarget = dependencyContainerSO.GetPlayerController.transform.position;
            lookTarget.y = transform.position.y;

            transform.LookAt(lookTarget);

            if (inAttack == false && CanAttack())
            {
                if (concreteCoroutine != null)
                {
                    StopCoroutine(concreteCoroutine);
                }

                concreteCoroutine = StartCoroutine(AttackProcess());

            }
        }

        public override void SelectTarget()
        {
            if (Vector3.Distance(transform.position, dependencyContainerSO.GetPlayerController.transform.position) <= playerDetectDistance)
            {
                selectedTargetPoint = dependencyContainerSO.GetPlayerController.transform;
                return;
            }

            // Out of range, so Move keeps the enemy in place.
            selectedTargetPoint = null;
        }

        protected override void IssueAnAward()
        {
            // Recorded before the reward so the enemy is skipped at the next level start.
            playerStorageSO.ConcretePlayer.CloseEvent(enemyID);

            RewardController.PlayRewardAction?.Invoke(transform.position, rewardValue);
        }
        #endregion //Special Enemy Functions
    }
}
