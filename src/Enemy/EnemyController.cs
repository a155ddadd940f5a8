/*
 * Drives one enemy: a pluggable behaviour state asks it each frame to pick a target, move, stop or
 * attack, and it acts through a NavMeshAgent and an animator. Init scales stats by difficulty and
 * plays a grow-in tween, after which the inited flag lets the state run. An attack starts a timed
 * coroutine, while the animator's raise event deals the damage to the castle or the player.
 * Targeting reserves a free castle point whose release callback runs on death, and death shrinks
 * and destroys the enemy.
 */
using System;
using Behaviour;
using Common;
using SoundManagerCode;
using PlayerCode;
using Environment;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

namespace Enemy
{
    public class EnemyController : MonoBehaviour, IHaveBehaviour
    {
        #region Serialize Fields

        [Header("Storages")]
        [SerializeField] protected DependencyContainer dependencyContainerSO;

        [Header("Enemy Components")]
        [SerializeField] private EnemyAnimatorController enemyAnimator;
        [SerializeField] private NavMeshAgent navAgent;

        [Header("Enemy UI")]
        [SerializeField] protected Transform enemyUI;
        [SerializeField] protected Slider hpSlider;

        [Header("Enemy Settings")]
        [SerializeField] protected int enemyBaseHP;
        [SerializeField] protected int enemyBasePower;
        [SerializeField] protected float enemySpeed;
        [SerializeField] protected float castleAttackDistance;
        [SerializeField] protected float playerAttackDistance;
        [SerializeField] protected float playerDetectDistance;
        [SerializeField] protected float attackDuration;
        [SerializeField] protected int rewardValue;

        [Header("Enemy Behaviour")]
        [SerializeField] private BehaviourState currentState;
        [SerializeField] private BehaviourState remainState;

        #endregion // Serialize Fields

        #region Public Fields

        public Vector3 Velocity
        {
            get { return navAgent.velocity; }
        }

        #endregion // Public Fields 

        #region Private Fields

        /// <summary>
        /// Built once in Awake from attackDuration, so later changes to attackDuration don't affect
        /// attack timing.
        /// </summary>
        private WaitForSeconds attackDellay;
        [SerializeField] protected float interactionSpeed = 0.3f;
        private bool canShowUI = true; // Tutorial UI controll
        #endregion //Private Fields

        #region Protected Fields

        /// <summary>
        /// False until the spawn tween ends and false again from death on; gates Update and
        /// CouldBeTheTarget.
        /// </summary>
        protected bool inited = false;

        protected Transform selectedTargetPoint;
        protected Coroutine concreteCoroutine;
        protected Vector3 lookTarget;

        /// <summary>
        /// Set in SelectTarget; decides who the raise event damages and which attack distance
        /// applies.
        /// </summary>
        private bool targetIsCastle;
        /// <summary>
        /// True for attackDuration during an attack; blocks movement and makes CanAttack report
        /// true.
        /// </summary>
        protected bool inAttack;

        protected int currentHP;
        protected int startingHP;
        protected int currentPower;
        /// <summary>
        /// Spawner callback given in Init; it receives this enemy's transform on death.
        /// </summary>
        private Action<Transform> deathAction;
        /// <summary>
        /// Release callback of the reserved castle point, run on death so the point becomes free
        /// again.
        /// </summary>
        private Action deathReleaseCPAction;
        private Transform uiTaget;
        /// <summary>
        /// Reserved castle point and its release action, as returned by GetFreeCP.
        /// </summary>
        private (Transform, Action) castleTarget;

        #endregion //Protected Fields

        #region Base Unity Functions

        private void Awake()
        {
            attackDellay = new WaitForSeconds(attackDuration);

            enemyAnimator.RaiseAction += AnimatorRaiseReaction;
            enemyAnimator.StepAction += AnimatorStepReaction;
            navAgent.speed = enemySpeed;

            uiTaget = dependencyContainerSO.GetWorldUiTarget;

            // The health bar stays hidden until the first hit.
            enemyUI.gameObject.SetActive(false);
        }

        protected virtual void OnEnable()
        {
            GameManager.StartPeriodAction += StartNewPeriodReaction;
            // Both a new period and a game fall remove every live enemy.
            GameManager.GameFallAction += StartNewPeriodReaction;

            VideoMaker.SwitchOffAllUIAction += SwitchOffUI;
            VideoMaker.SwitchOnAllUIAction += SwitchOnUI;
        }

        protected virtual void OnDisable()
        {
            GameManager.StartPeriodAction -= StartNewPeriodReaction;
            GameManager.GameFallAction -= StartNewPeriodReaction;

            VideoMaker.SwitchOffAllUIAction -= SwitchOffUI;
            VideoMaker.SwitchOnAllUIAction -= SwitchOnUI;
        }

        private void OnDestroy()
        {
            enemyAnimator.RaiseAction -= AnimatorRaiseReaction;
            enemyAnimator.StepAction -= AnimatorStepReaction;
            // Stops grow or shrink tweens still running on this transform so they don't touch a
            // destroyed object.
            transform.DOKill();
        }

        private void Update()
        {
            // Nothing runs during the spawn tween or after death.
            if (inited)
            {
                currentState.UpdateState(this);
                enemyAnimator.SetSpeed(navAgent.velocity.magnitude);

                if (enemyUI.gameObject.activeInHierarchy)
                {
                    // Turns the health bar toward the shared world UI target so it stays readable.
                    enemyUI.LookAt(uiTaget, Vector3.up);
                }
            }
        }

        #endregion //Base Unity Functions

        #region Init Functions

        public void Init(float _difficulty, Action<Transform> _deathAction)
        {
            deathAction = _deathAction;

            // Each difficulty point adds 10% of the base, truncated: base 15 at difficulty 3 gives
            // 15 + (int)4.5 = 19.
            currentHP = enemyBaseHP + (int)(_difficulty * 0.1f * enemyBaseHP);
            startingHP = currentHP;

            currentPower = enemyBasePower + (int)(_difficulty * 0.1f * enemyBasePower);

            ShowEnemy();
        }

        private void ShowEnemy()
        {
            // A zero-length tween sets the scale to 0 at once; the second tween grows it to 1 over
            // interactionSpeed and only then sets inited.
            transform.DOScale(0, 0).OnComplete(() =>
            {
                transform.DOScale(1, interactionSpeed).OnComplete(() =>
                {
                    inited = true;
                });
            });

        }

        #endregion //Init Functions

        #region Dead Functions

        protected void EnemyDie()
        {
            // Cleared first so the state machine stops and other code stops treating this enemy as
            // a target during the shrink.
            inited = false;
            deathAction?.Invoke(transform);
            deathReleaseCPAction?.Invoke();

            // The object is destroyed only after the shrink tween, so it lingers for
            // interactionSpeed seconds.
            transform.DOScale(0, interactionSpeed).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        // Reset before new period
        private void StartNewPeriodReaction()
        {
            EnemyDie();
        }

        #endregion //Dead Functions

        #region Action Function

        public void TakeDamage(int _damage)
        {
            currentHP -= _damage;

            // Shown on the first hit unless the UI has been switched off.
            if (enemyUI.gameObject.activeInHierarchy == false)
            {
                if (canShowUI)
                {
                    enemyUI.gameObject.SetActive(true);
                }
            }

            // Fraction of starting HP: 30 of 120 gives 0.25.
            hpSlider.value = (float)currentHP / startingHP;

            // Overkill is clamped, so any hit that brings HP to zero or below takes the death
            // branch.
            if (currentHP < 0)
            {
                currentHP = 0;
            }

            if (currentHP == 0)
            {
                // A running attack is cancelled before the reward and death.
                if (concreteCoroutine != null)
                {
                    StopCoroutine(concreteCoroutine);
                }

                IssueAnAward();

                EnemyDie();
            }
        }

        protected virtual void IssueAnAward()
        {
            // Static event, so nothing happens if no reward controller is listening.
            RewardController.PlayRewardAction?.Invoke(transform.position, rewardValue);
        }

        private void EnemyWin()
        {
            enemyAnimator.WinAnimation();
        }

        // Animation Raise
        protected virtual void AnimatorRaiseReaction()
        {
            // Fired from the attack animation, so damage lands on that frame rather than when the
            // attack starts.
            SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.EnemyAttack);

            if (targetIsCastle)
            {
                CastleController.DamageCastleAction?.Invoke(currentPower);
            }
            else
            {
                PlayerController.DamageAction?.Invoke(currentPower);
            }
        }

        private void AnimatorStepReaction(Vector3 _stepPosition)
        {
        }

        #endregion //Action Function

        #region Behaviour Interface Actions

        public bool CouldBeTheTarget()
        {
            // An enemy can be targeted only after its spawn finishes and until it starts dying.
            return inited;
        }

        public void TransitionToState(BehaviourState _nextState)
        {
            // remainState is a marker meaning stay in the current state.
            if (_nextState != remainState)
            {
                currentState = _nextState;
            }
        }

        public virtual void SelectTarget()
        {
            // A castle point is requested only while none is held, so the same point is kept
            // across calls.
            if (castleTarget.Item1 == null || castleTarget.Item2 == null)
            {
                castleTarget = dependencyContainerSO.GetCastleController.GetFreeCP(transform.position);
            }

            // With no free point left, the enemy removes itself without a reward.
            if (castleTarget.Item1 == null || castleTarget.Item2 == null)
            {
                EnemyDie();
                return;
            }

            deathReleaseCPAction = castleTarget.Item2;

            // The player overrides the castle while within playerDetectDistance; the reserved
            // point stays held either way.
            if (Vector3.Distance(transform.position, dependencyContainerSO.GetPlayerController.transform.position) <= playerDetectDistance)
            {
                targetIsCastle = false;
                selectedTargetPoint = dependencyContainerSO.GetPlayerController.transform;
            }
            else
            {
                targetIsCastle = true;
                selectedTargetPoint = castleTarget.Item1;
            }
        }

        public void Move()
        {
            if (selectedTargetPoint != null)
            {
                navAgent.destination = selectedTargetPoint.position;
            }
            else
            {
                // No target means standing still.
                navAgent.destination = transform.position;
            }
        }

        public void Stop()
        {
            navAgent.destination = transform.position;
        }

        public virtual void Attack()
        {
            // Faces the castle's own position, not the reserved point; y is flattened so the enemy
            // only turns horizontally.
            lookTarget = targetIsCastle ? dependencyContainerSO.GetCastleController.transform.position : dependencyContainerSO.GetPlayerController.transform.position;
            lookTarget.y = transform.position.y;

            transform.LookAt(lookTarget);

            // CanAttack returns true mid-attack, so the inAttack check is what prevents restarting
            // the attack.
            if (inAttack == false && CanAttack())
            {
                if (concreteCoroutine != null)
                {
                    StopCoroutine(concreteCoroutine);
                }

                concreteCoroutine = StartCoroutine(AttackProcess());

            }
        }

        protected IEnumerator AttackProcess()
        {
            inAttack = true;

            enemyAnimator.AttackAnimation();

            // CanMove reports false for this wait.
            yield return attackDellay;

            inAttack = false;
            concreteCoroutine = null;
        }

        public bool CanMove()
        {
            return selectedTargetPoint != null && !inAttack;
        }

        public virtual bool CanAttack()
        {
            // Mid-attack it reports true even if the target has moved out of range.
            if (inAttack) return true;

            if (targetIsCastle)
            {
                // Distance is measured to the reserved castle point.
                return Vector3.Distance(transform.position, selectedTargetPoint.position) <= castleAttackDistance;
            }

            return Vector3.Distance(transform.position, selectedTargetPoint.position) <= playerAttackDistance;
        }
        #endregion //Behaviour Interface Actions

        // Tutorial
        private void SwitchOffUI()
        {
            canShowUI = false;
            enemyUI.gameObject.SetActive(false);
        }

        // Tutorial
        private void SwitchOnUI()
        {
            // Shows the bar even on an enemy that hasn't been hit yet.
            canShowUI = true;
            enemyUI.gameObject.SetActive(true);
        }
    }
}
