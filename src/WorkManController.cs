/*
 * Runs a worker bound to one factory through a state machine: appear, walk to a resource, collect
 * it through animator callbacks, carry it to the release point, hand it over, then look for more
 * work or hide. Update polls taskComplete. Each step's coroutine, tween or animator callback sets
 * that flag when it finishes, and TrySwitchState then starts the step that follows the current
 * state. SwitchState clears the flag, so only one step is pending at a time. Nothing runs until
 * Init supplies the factory, and GameManager's invasion and period events block and allow showing.
 */
using UnityEngine;
using DG.Tweening;
using SoundManagerCode;
using System.Collections;
using UnityEngine.AI;
using ResourcesCode;

public class WorkManController : MonoBehaviour
{
    /// <summary>
    /// Move states cover walks in progress, Show and Hide cover the scale tweens, Collect covers
    /// the work animation and Release covers the hand-over.
    /// </summary>
    private enum WorkmanState
    {
        Show,
        MoveToResource,
        MoveToRelease,
        MoveToHide,
        Collect,
        Release,
        Hide
    }

    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;

    [Header("Workman Parameters")]
    [SerializeField] private float workmanBaseSpeed = 5.0f;
    [SerializeField] private float stoppingDistance = 0.2f;
    [SerializeField] private float stoppingReleaseDistance = 1.5f;
    [SerializeField] private float hideSpeed = 0.3f;
    [SerializeField] private float releaseSpeed = 0.3f;

    [Header("Workman Behaviour")]
    [SerializeField] private WorkmanState workmanState = WorkmanState.Hide;
    [SerializeField] private WorkmanState workManPreviewState = WorkmanState.Hide;

    [Header("Workman Components")]
    [SerializeField] private WorkmanAnimatorController workmanAnimator;
    [SerializeField] private WorkmanItemSelector itemSelector;
    [SerializeField] private NavMeshAgent navAgent;
    [SerializeField] private Transform resTarget;

    #region Properties

    private FactoryController workmanFactory;
    private ResourceController concreteResource;
    /// <summary>
    /// Set true when the current step finishes; Update acts on it the next frame and SwitchState
    /// resets it.
    /// </summary>
    private bool taskComplete = false;
    private bool invasionMode = false;
    private Coroutine concreteCoroutine;
    /// <summary>
    /// Units carried since the last hand-over, raised in AnimatorRaiseReaction and drained by
    /// ReleaseProcess.
    /// </summary>
    private int collectedResources = 0;
    private Vector3 lookTarget;
    /// <summary>
    /// Built once in Awake so the release loop does not allocate a new wait on each pass.
    /// </summary>
    private WaitForSeconds releaseDellay;
    private SoundType instrumentSound;

    #endregion

    #region Main

    private void Awake()
    {
        releaseDellay = new WaitForSeconds(releaseSpeed);

        workmanAnimator.RaiseAction += AnimatorRaiseReaction;
        workmanAnimator.FinishAction += AnimatorFinishReaction;
        workmanAnimator.StepAction += AnimatorStepReaction;

        navAgent.speed = workmanBaseSpeed;
    }

    private void OnEnable()
    {
        // These are static GameManager events, so each subscription is removed in OnDisable to
        // stop calls reaching a disabled or destroyed workman.
        GameManager.GameFallAction += GameFallReaction;
        GameManager.StartInvasionAction += InvasionReaction;

        GameManager.StartPeriodAction += PeriodReaction;
        GameManager.StartTutorialAction += PeriodReaction;
    }
    private void OnDisable()
    {
        GameManager.GameFallAction -= GameFallReaction;
        GameManager.StartInvasionAction -= InvasionReaction;

        GameManager.StartPeriodAction -= PeriodReaction;
        GameManager.StartTutorialAction -= PeriodReaction;
    }

    private void OnDestroy()
    {
        workmanAnimator.RaiseAction -= AnimatorRaiseReaction;
        workmanAnimator.FinishAction -= AnimatorFinishReaction;
        workmanAnimator.StepAction -= AnimatorStepReaction;
    }

    private void Update()
    {
        if (taskComplete)
        {
            TrySwitchState();
        }

        // Feeds the agent's current speed to the animator every frame, whatever the state.
        workmanAnimator.SetSpeed(navAgent.velocity.magnitude);
    }

    private void TrySwitchState()
    {
        // Show and Release both lead to choosing a resource, so after each hand-over the workman
        // seeks more work before hiding. In Hide the show attempt repeats every frame until
        // TryShowWorkman's conditions hold.
        switch (workmanState)
        {
            case WorkmanState.Hide: TryShowWorkman(); break;
            case WorkmanState.Show: TrySelectResource(); break;
            case WorkmanState.Release: TrySelectResource(); break;
            case WorkmanState.MoveToHide: HideWorkman(); break;
            case WorkmanState.MoveToResource: CollectResource(); break;
            case WorkmanState.Collect: DeliverResources(); break;
            case WorkmanState.MoveToRelease: ReleaseResources(); break;
        }
    }

    private void SwitchState(WorkmanState _newState)
    {
        taskComplete = false;
        workManPreviewState = workmanState;
        workmanState = _newState;
    }

    #endregion

    #region State

    private void ReleaseResources()
    {
        SwitchState(WorkmanState.Release);

        if (concreteCoroutine != null) StopCoroutine(concreteCoroutine);
        concreteCoroutine = StartCoroutine(ReleaseProcess());
    }

    private void DeliverResources()
    {
        if (concreteCoroutine != null) StopCoroutine(concreteCoroutine);
        // StartCoroutine runs MoveToRelease up to its first yield immediately, so its SwitchState
        // clears taskComplete before Update checks again.
        concreteCoroutine = StartCoroutine(MoveToRelease());
    }

    private void CollectResource()
    {
        SwitchState(WorkmanState.Collect);
        workmanAnimator.StartOperation(concreteResource.NeededTool);
    }

    /// <summary>
    /// If the factory cannot take more, or no resource comes back, the workman walks to the show
    /// position and then hides instead of idling.
    /// </summary>
    private void TrySelectResource()
    {
        if (workmanFactory.CanReceiveResources())
        {
            concreteResource = dependencyContainerSO.GetResource(workmanFactory.FactoryType, transform.position);

            if (concreteResource != null)
            {
                if (concreteCoroutine != null) StopCoroutine(concreteCoroutine);
                concreteCoroutine = StartCoroutine(MoveToResource());
            }
            else
            {
                if (concreteCoroutine != null) StopCoroutine(concreteCoroutine);
                concreteCoroutine = StartCoroutine(MoveToHide());
            }
        }
        else
        {
            if (concreteCoroutine != null) StopCoroutine(concreteCoroutine);
            concreteCoroutine = StartCoroutine(MoveToHide());
        }
    }

    #endregion

    #region Coroutine

    /// <summary>
    /// Hands resources over in doubling batches, with one wait between batches. With 7 collected, 1
    /// goes, then 2, then 4, reaching 0 after three waits. A flight starts only while the factory
    /// can receive, but the count drops by the whole batch either way.
    /// </summary>
    private IEnumerator ReleaseProcess()
    {
        int releaseCounter = 1;

        while (collectedResources > 0)
        {
            for (int i = 0; i < Mathf.Min(releaseCounter, collectedResources); i++)
            {
                if (workmanFactory.CanReceiveResources())
                {
                    ResourcePoolController.PlayResourceMoveWithJumpAction?.Invoke(resTarget.position, workmanFactory.GetPlacePosition(), concreteResource.GetResourceType, workmanFactory.PlaceResource, true);
                }
            }

            collectedResources -= Mathf.Min(releaseCounter, collectedResources);

            releaseCounter *= 2;


            yield return releaseDellay;
        }

        taskComplete = true;
    }

    /// <summary>
    /// Stops within stoppingReleaseDistance of the release point, disables the agent and turns to
    /// face the show position.
    /// </summary>
    private IEnumerator MoveToRelease()
    {
        SwitchState(WorkmanState.MoveToRelease);

        navAgent.enabled = true;
        navAgent.destination = workmanFactory.WorkmanReleasePoint.position;

        while (Vector3.Distance(transform.position, navAgent.destination) > stoppingReleaseDistance)
        {
            yield return null;
        }

        navAgent.enabled = false;

        lookTarget = workmanFactory.WorkmanShowPosition.position;

        // Flattening y keeps LookAt from tilting the model up or down.
        lookTarget.y = transform.position.y;

        transform.LookAt(lookTarget);

        taskComplete = true;
    }

    /// <summary>
    /// Leaves the agent enabled on arrival; HideWorkman then scales the workman to zero at that
    /// spot.
    /// </summary>
    private IEnumerator MoveToHide()
    {
        SwitchState(WorkmanState.MoveToHide);

        navAgent.enabled = true;
        navAgent.destination = workmanFactory.WorkmanShowPosition.position;

        while (Vector3.Distance(transform.position, navAgent.destination) > stoppingDistance)
        {
            yield return null;
        }

        taskComplete = true;
    }

    /// <summary>
    /// Equips the resource's tool and chooses its sound before walking, so both are ready when
    /// collecting begins.
    /// </summary>
    private IEnumerator MoveToResource()
    {
        SwitchState(WorkmanState.MoveToResource);

        SelectSound();

        itemSelector.ItemShow(concreteResource.NeededTool);

        navAgent.enabled = true;
        navAgent.destination = concreteResource.ContactPoint.position;

        while (Vector3.Distance(transform.position, navAgent.destination) > stoppingDistance)
        {
            yield return null;
        }

        navAgent.enabled = false;

        lookTarget = concreteResource.transform.position;

        lookTarget.y = transform.position.y;

        transform.LookAt(lookTarget);

        taskComplete = true;
    }

    #endregion

    #region Commands

    private void SelectSound()
    {
        switch (concreteResource.NeededTool)
        {
            case PlayerCode.ToolType.Axe: instrumentSound = SoundType.Axe; break;
            case PlayerCode.ToolType.Pick: instrumentSound = SoundType.Pick; break;
            default: instrumentSound = SoundType.None; break;
        }
    }

    private void TryShowWorkman()
    {
        // All three must hold: a free resource of the factory's type, room in the factory, and no
        // invasion.
        if
        (
            dependencyContainerSO.HasFreeResource(workmanFactory.FactoryType)
            && workmanFactory.CanReceiveResources()
            && !invasionMode
        )
        {
            ShowWorkman();
        }
    }

    private void ShowWorkman()
    {
        SwitchState(WorkmanState.Show);
        transform.DOScale(1, hideSpeed).OnComplete
            (
            () =>
            {
                taskComplete = true;
            });
    }

    /// <summary>
    /// With _immediatly the tween has zero duration, which Init uses to start hidden; taskComplete
    /// still comes only from the tween callback.
    /// </summary>
    private void HideWorkman(bool _immediatly = false)
    {
        SwitchState(WorkmanState.Hide);
        transform.DOScale(0, _immediatly ? 0 : hideSpeed).OnComplete
            (
            () =>
            {
                taskComplete = true;
            });
    }

    #endregion

    public void Init(FactoryController _factory)
    {
        workmanFactory = _factory;
        HideWorkman(true);
    }

    #region Animation

    /// <summary>
    /// Takes however many units CollectResource returns, adds them to the carried count and flies
    /// that many visuals to resTarget. A return of 0 only plays the tool sound.
    /// </summary>
    private void AnimatorRaiseReaction()
    {
        if (concreteResource != null)
        {
            int resourceCounter = concreteResource.CollectResource();

            collectedResources += resourceCounter;

            if (instrumentSound != SoundType.None)
            {
                SoundManager.PlaySomeSoundOnceAtPosition?.Invoke(instrumentSound, transform.position);
            }

            for (int i = 0; i < resourceCounter; i++)
            {
                ResourcePoolController.PlayResourceMoveWithJumpAction?.Invoke(concreteResource.GetCorrectResPosition(), resTarget, concreteResource.GetResourceType);
            }
        }
    }

    private void AnimatorFinishReaction()
    {
        // Collection ends only when the resource reports ResourceState.Unavailable. Other Finish
        // events leave the workman collecting.
        if (concreteResource != null && concreteResource.GetResourceState == ResourceState.Unavailable)
        {
            taskComplete = true;

            itemSelector.ItemShow(PlayerCode.ToolType.None);

            workmanAnimator.StopOperation();
        }
    }

    private void AnimatorStepReaction(Vector3 _stepPosition)
    {
    }

    #endregion

    #region Game

    private void GameFallReaction()
    {
        // Destroying runs OnDisable and OnDestroy, which remove every event subscription.
        Destroy(gameObject);
    }

    private void InvasionReaction()
    {
        invasionMode = true;

        // Interrupts whatever routine, collection or show tween is running, and gives the taken
        // resource back. invasionMode then blocks showing until PeriodReaction.
        workmanAnimator.StopOperation();
        transform.DOKill();
        if (concreteResource != null) concreteResource.FreeResource();
        if (concreteCoroutine != null) StopCoroutine(concreteCoroutine);
        concreteCoroutine = StartCoroutine(MoveToHide());
    }

    private void PeriodReaction()
    {
        // Only lifts the invasion block; a hidden workman shows again on the first frame its other
        // conditions hold.
        invasionMode = false;
    }

    #endregion
}
