/*
 * Gives the enemy code one place to drive its Animator and to hear back from it. The foot methods
 * read the step transform's world position at call time and pass it to StepAction.
 */
using System;
using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Raise, FootR and FootL only forward to the public actions. The other methods drive the
    /// Animator through hashed parameter keys.
    /// </summary>
    public class EnemyAnimatorController : MonoBehaviour
    {
        [Header("Animator")]
        [SerializeField] private Animator enemyAnimator;
        [Header("Steps positions")]
        [SerializeField] private Transform leftStep;
        [SerializeField] private Transform rightStep;

        public Action RaiseAction;
        public Action<Vector3> StepAction;

        /// <summary>
        /// Hashed once per instance, so each Set call skips hashing the parameter name.
        /// </summary>
        private readonly int speedKey = Animator.StringToHash("Speed");
        private readonly int attackKey = Animator.StringToHash("Attack");
        private readonly int winKey = Animator.StringToHash("Win");

        #region Methods

        public void SetSpeed(float _speed)
        {
            // The 0.1 s damp time with Time.deltaTime moves Speed toward the target over several
            // frames instead of jumping. It only settles if it is called every frame.
            enemyAnimator.SetFloat(speedKey, _speed, 0.1f, Time.deltaTime);
        }

        public void AttackAnimation()
        {
            enemyAnimator.SetTrigger(attackKey);
        }

        public void WinAnimation()
        {
            enemyAnimator.SetTrigger(winKey);
        }

        #endregion

        #region Reaction

        public void Raise()
        {
            RaiseAction?.Invoke();
        }

        public void FootR()
        {
            StepAction?.Invoke(rightStep.position);
        }

        public void FootL()
        {
            StepAction?.Invoke(leftStep.position);
        }

        #endregion
    }
}
