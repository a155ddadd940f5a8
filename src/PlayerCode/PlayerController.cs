/*
 * The player character. Once LevelStartAction sets canMove, each frame it moves by joystick
 * relative to the camera, steers a targeter arrow, turns the HP panel toward the UI target, and
 * tries an automatic attack. GameManager events switch between invasion mode (HP refilled, HP
 * panel shown, any enemy targeted) and normal periods. An attack only starts the animation and a
 * cooldown; damage lands when HeroAnimatorController.AttackAction calls HeroAttack. Tutorial steps
 * store a resource and a threshold that AddResource checks. Damage arrives through the static
 * DamageAction, and reaching zero HP sends the player back to the spawn point.
 */
using UnityEngine;
using System;
using System.Collections;
using SoundManagerCode;
using Effects;

namespace PlayerCode
{
	public class PlayerController : MonoBehaviour
	{
		[field: SerializeField] public Transform ResPoint { get; private set; }
		
		[Header("Storages")]
		[SerializeField] private DependencyContainer dependencyContainerSO;
		[SerializeField] private PlayerStorage playerStorageSO;
		[SerializeField] private TutorialStorage tutorialStorageSO;
		
		[Header("Player Components")]
		[SerializeField] private CharacterController characterController;
		[SerializeField] private Transform playerBody;
		[SerializeField] private Animator horseAnimatorController;
		[SerializeField] private Animator playerAnimatorController;
		
		[Header("Player UI")]
		[SerializeField] private Transform playerUI;
		[SerializeField] private UnityEngine.UI.Slider hpSlider;
		
		[Header("Player Movement Parameters")] 
		[SerializeField] private float speedFactor = 1;
		[SerializeField] private float rotationFactor = 1;

		[Header("Player Attack Parameters")] 
		[SerializeField] private int playerHP = 100;
		[SerializeField] private float enemyDetectDistance = 7;
		[SerializeField] private int playerAttackPower = 5;
		[SerializeField] private float attackDuration = 1;
		[SerializeField] private float attackDistance = 3;
		[SerializeField] private float attackAngle = 60;

		[Header("Targeter Block")]
		[SerializeField] private Transform targeterContainer;
		[SerializeField] private Renderer targeterRenderer;
		[SerializeField] private Color progressColor;
		[SerializeField] private Color invasionColor;
		[SerializeField] private float targeterRotationSpeed = 3;
		[SerializeField] private Transform targeterArrow;
		
		/// <summary>
		/// Static, so every enabled PlayerController subscribed in OnEnable takes each damage call.
		/// </summary>
		public static Action<int> DamageAction;

		private readonly int speedKey   = Animator.StringToHash("Speed");
		private readonly int invasionKey = Animator.StringToHash("Invasion");
		private readonly int attackKey = Animator.StringToHash("Attack");

		private bool canMove;
		/// <summary>
		/// The collect and sell checks share checkedResource and checkedCount, so starting one step
		/// overwrites the other's values.
		/// </summary>
		private bool needCheckResourceCollect;
		private bool needCheckResourceSell;
		private ResourceType checkedResource;
		private int checkedCount;
		
		private Transform currentTarget;
		private Vector3 rotateTargeterVector;

		private bool invasionMode;
		
		private Enemy.EnemyController currentEnemy;
		private Vector3 moveVector = Vector3.zero;

		private Transform uiTarget;
		private int currentHP;
		private Coroutine attackCoroutine;
		private WaitForSeconds attackDellay;
		private bool canAttack = true;
		private bool canShowUI = true;

		private void Awake()
		{
			// Built once from attackDuration, so changing attackDuration afterwards does not alter
			// the cooldown.
			attackDellay = new WaitForSeconds(attackDuration);
			// Registers this instance in the shared container for other code to reach.
			dependencyContainerSO.GetPlayerController = this;
			playerUI.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			GameManager.LevelStartAction += LevelStartReaction;
			GameManager.FinishInvasionAction += FinishInvasionReaction;
			GameManager.GameFallAction += GameFallReaction;
			GameManager.StartInvasionAction += StartInvasionReaction;
			GameManager.StartPeriodAction += StartPeriodReaction;
			GameManager.StartTutorialAction += StartPeriodReaction;
			TutorialSystem.StartCollectResourcesAction += StartCollectStepReaction;
			TutorialSystem.StartSaleResourcesAction += StartSellStepReaction;
			HeroAnimatorController.AttackAction += HeroAttack;
			
			Common.VideoMaker.SwitchOffAllUIAction += SwitchOffUI;
			Common.VideoMaker.SwitchOnAllUIAction += SwitchOnUI;

			DamageAction += TakeDamage;
		}

		private void OnDisable()
		{
			GameManager.LevelStartAction -= LevelStartReaction;
			GameManager.FinishInvasionAction -= FinishInvasionReaction;
			GameManager.GameFallAction -= GameFallReaction;
			GameManager.StartInvasionAction -= StartInvasionReaction;
			GameManager.StartPeriodAction -= StartPeriodReaction;
			GameManager.StartTutorialAction -= StartPeriodReaction;
			TutorialSystem.StartCollectResourcesAction -= StartCollectStepReaction;
			TutorialSystem.StartSaleResourcesAction -= StartSellStepReaction;
			HeroAnimatorController.AttackAction -= HeroAttack;
			
			Common.VideoMaker.SwitchOffAllUIAction -= SwitchOffUI;
			Common.VideoMaker.SwitchOnAllUIAction -= SwitchOnUI;
			
			DamageAction -= TakeDamage;
		}

		private void Update()
		{
			if (canMove)
			{
				MovePlayer();
				SetTargeter();
				
				// Needs uiTarget, which is assigned in LevelStartReaction. That is also where
				// canMove first becomes true.
				playerUI.LookAt(uiTarget, Vector3.up);
				Attack();
			}
		}

		private void SetTargeter()
		{
			// Infinite range returns the nearest enemy anywhere. The distance limit is applied
			// below, and currentEnemy stays set for Attack even when the targeter ignores it.
			currentEnemy = dependencyContainerSO.GetWorldController.GetNearestEnemy(transform.position, float.PositiveInfinity);
			if (currentEnemy != null)
			{
				// During invasion the nearest enemy is targeted at any distance. Otherwise it must
				// be within enemyDetectDistance.
				if (invasionMode ||
				    Vector3.Distance(currentEnemy.transform.position, transform.position) <= enemyDetectDistance)
				{
					targeterRenderer.materials[0].color = invasionColor;
					currentTarget = currentEnemy.transform;
					
					// Arrow offset = half the distance, clamped to 1..3. For example, 4 units
					// gives 2 and 10 units gives 3. The arrow moves toward it at three times
					// targeterRotationSpeed per second.
					targeterArrow.localPosition = Vector3.MoveTowards(targeterArrow.localPosition,
						new Vector3(0, 1, Mathf.Clamp(Vector3.Distance(transform.position, currentTarget.position) / 2,
							1, 3)), targeterRotationSpeed * Time.deltaTime * 3);
			
					targeterContainer.gameObject.SetActive(true);
					rotateTargeterVector = currentTarget.position - transform.position;
					// Flattened so the targeter turns only around the vertical axis.
					rotateTargeterVector.y = 0;
					// RotateTowards turns by at most targeterRotationSpeed radians per second, so
					// the arrow swings smoothly rather than snapping.
					targeterContainer.rotation = Quaternion.LookRotation(Vector3.RotateTowards(targeterContainer.forward, rotateTargeterVector,
						targeterRotationSpeed * Time.deltaTime, 0), Vector3.up);
					return;
				}
			}

			targeterRenderer.materials[0].color = progressColor;
			// A tutorial target takes priority over the nearest available hex.
			currentTarget = tutorialStorageSO.TutorialTarget;
			if (currentTarget == null)
			{
				currentTarget = dependencyContainerSO.GetWorldController.GetNearestAvailableHex(transform.position);
			}
			
			// Hides the arrow when there is no target or the player is closer than 1.5 units.
			if (currentTarget == null || Vector3.Distance(transform.position, currentTarget.position) < 1.5f)
			{
				targeterContainer.gameObject.SetActive(false);
				return;
			}
			
			targeterArrow.localPosition = Vector3.MoveTowards(targeterArrow.localPosition,
				new Vector3(0, 1, Mathf.Clamp(Vector3.Distance(transform.position, currentTarget.position) / 2,
					1, 3)), targeterRotationSpeed * Time.deltaTime * 3);
			
			targeterContainer.gameObject.SetActive(true);
			rotateTargeterVector = currentTarget.position - transform.position;
			rotateTargeterVector.y = 0;
			targeterContainer.rotation = Quaternion.LookRotation(Vector3.RotateTowards(targeterContainer.forward, rotateTargeterVector,
				targeterRotationSpeed * Time.deltaTime, 0), Vector3.up);
		}

		private void FinishInvasionReaction()
		{
			invasionMode = false;
			playerUI.gameObject.SetActive(false);
		}

		private void LevelStartReaction()
		{
			uiTarget = dependencyContainerSO.GetWorldUiTarget;
			transform.position = dependencyContainerSO.PlayerSpownPosition.position;
			canMove = true;
		}
		
		private void MovePlayer()
		{
			moveVector = Vector3.zero;
			// With no stick input only gravity is applied below, so the player still falls onto
			// the ground.
			if (dependencyContainerSO.Joystick.Direction.sqrMagnitude > 0)
			{
				moveVector = dependencyContainerSO.GetCamera.transform.TransformDirection(dependencyContainerSO.Joystick.Direction);
				moveVector.y = 0;
				// Normalized, so speed does not depend on how far the stick is pushed.
				moveVector.Normalize();
			}

			// Gravity is added before scaling, so it is also multiplied by speedFactor.
			moveVector += Physics.gravity;
			characterController.Move(moveVector * speedFactor * Time.deltaTime);
			SetRunAnimator();
			
			// Vertical part removed so the body turns only horizontally toward the move direction.
			moveVector.y = 0;
			playerBody.rotation = Quaternion.LookRotation(Vector3.RotateTowards(playerBody.forward, moveVector,
				rotationFactor * Time.deltaTime, 0), Vector3.up);
		}

		private void SetRunAnimator()
		{
			// Only x and z are checked because y was used for gravity. No input damps Speed toward
			// 0 with a short 0.02 damping time.
			if (moveVector.x == 0 && moveVector.z == 0)
			{
				horseAnimatorController.SetFloat(speedKey, 0, 0.02f, Time.deltaTime);
				return;
			}
			horseAnimatorController.SetFloat(speedKey, characterController.velocity.magnitude, 0.1f, Time.deltaTime);
		}

		private void GameFallReaction()
		{
			transform.position = dependencyContainerSO.PlayerSpownPosition.position;
		}

		private void StartInvasionReaction()
		{
			canAttack = true;
			playerAnimatorController.SetBool(invasionKey, true);
			invasionMode = true;
			currentHP = playerHP;
			// The float cast avoids integer division. For example, 75 HP of 100 gives 0.75.
			hpSlider.value =  (float)currentHP / playerHP;
			if (canShowUI)
			{
				playerUI.gameObject.SetActive(true);
			}
			targeterRenderer.materials[0].color = invasionColor;
		}

		/// <summary>
		/// Subscribed to both StartPeriodAction and StartTutorialAction. It clears the enemy,
		/// leaves invasion animation, and refills HP.
		/// </summary>
		private void StartPeriodReaction()
		{
			currentEnemy = null;
			playerAnimatorController.SetBool(invasionKey, false);
			targeterRenderer.materials[0].color = progressColor;
			currentHP = playerHP;
			hpSlider.value = (float)currentHP / playerHP;
		}

		public void AddResource(ResourceType _resType, int _count)
		{
			playerStorageSO.ConcretePlayer.AddResource(_resType, _count);
			// The collect step finishes once the held amount is strictly greater than
			// checkedCount.
			if (needCheckResourceCollect &&
				playerStorageSO.ConcretePlayer.HaveResources(checkedResource) > checkedCount)
			{
				needCheckResourceCollect = false;
				TutorialSystem.FinishTutorialStepAction?.Invoke();
			}
			
			// The sell step finishes once the held amount drops to checkedCount or below, checked
			// here in AddResource.
			if (needCheckResourceSell &&
				playerStorageSO.ConcretePlayer.HaveResources(checkedResource) <= checkedCount)
			{
				needCheckResourceSell = false;
				TutorialSystem.FinishTutorialStepAction?.Invoke();
			}
		}
		
		private void StartCollectStepReaction(ResourceType _resource, int _count)
		{
			needCheckResourceCollect = true;
			checkedResource = _resource;
			checkedCount = _count;
		}
		
		private void StartSellStepReaction(ResourceType _resource, int _count)
		{
			needCheckResourceSell = true;
			checkedResource = _resource;
			// The threshold is current holdings minus the amount to sell, floored at 0. For
			// example, holding 10 and selling 4 gives 6; holding 3 and selling 5 gives 0.
			checkedCount = playerStorageSO.ConcretePlayer.HaveResources(checkedResource) - _count;
			if (checkedCount < 0)
			{
				checkedCount = 0;
			}
		}
		
		private void Attack()
		{
			// Requires a known enemy, no running cooldown, range within attackDistance, and the
			// enemy inside the facing cone.
			if (currentEnemy != null && canAttack &&
				Vector3.Distance(transform.position, currentEnemy.transform.position) <= attackDistance  && CanAttack())
			{	
				if (attackCoroutine != null)
				{
					StopCoroutine(attackCoroutine);
				}

				attackCoroutine = StartCoroutine(AttackCoroutine());
			}
		}

		private bool CanAttack()
		{
			// The enemy must be within attackAngle of the body's forward direction. At 60 this
			// gives a 120-degree cone in total.
			return Vector3.Angle(currentEnemy.transform.position - transform.position, playerBody.forward) < attackAngle;
		}

		private IEnumerator AttackCoroutine()
		{
			canAttack = false;
			playerAnimatorController.SetTrigger(attackKey);
			// canAttack stays false for attackDuration, which spaces out attack triggers.
			yield return attackDellay;
			canAttack = true;
		}

		private void TakeDamage(int _damage)
		{
			currentHP -= _damage;
			// The HP panel also appears on damage outside invasion, unless UI is switched off.
			if (!playerUI.gameObject.activeInHierarchy && canShowUI)
			{
				playerUI.gameObject.SetActive(true);
			}
			hpSlider.value = (float)currentHP / playerHP;
			// Negative HP is clamped so death triggers. For example, 3 HP taking 5 damage becomes
			// -2, then 0, then PlayerDie.
			if (currentHP < 0)
			{
				currentHP = 0;
			}

			if (currentHP == 0)
			{
				PlayerDie();
			}
		}

		private void HeroAttack()
		{
			SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.PlayerAttack);
			// Damage goes to whichever enemy is current when the animation event fires, not
			// necessarily the one the attack started on.
			if (currentEnemy != null)
			{
				currentEnemy.TakeDamage(playerAttackPower);
				ParticleController.PlayParticleAction?.Invoke(currentEnemy.transform.position + Vector3.up, ParticleType.EnemyHit);
			}
		}

		private void PlayerDie()
		{
			// Death only moves the player back to the spawn point and refills HP.
			transform.position = dependencyContainerSO.PlayerSpownPosition.position;
			currentHP = playerHP;
			hpSlider.value = (float)currentHP / playerHP;
		}

		private void SwitchOffUI()
		{
			canShowUI = false;
			playerUI.gameObject.SetActive(false);
		}
		
		private void SwitchOnUI()
		{
			canShowUI = true;
			// Shows the HP panel even outside invasion.
			playerUI.gameObject.SetActive(true);
		}
	}
}
