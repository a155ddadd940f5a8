/*
 * Wraps the workman's Animator. It damps the movement-speed parameter and fires the trigger that
 * starts the tool-specific work animation or ends it. Raise, Finish, FootR and FootL add no logic
 * of their own: they forward the call to subscribers, and the step methods also pass the matching
 * foot's world position.
 */
using System;
using UnityEngine;

public class WorkmanAnimatorController : MonoBehaviour
{
    [Header("Animator")]
    [SerializeField] private Animator workmanAnimator;
    [Header("Steps positions")]
    [SerializeField] private Transform leftStep;
    [SerializeField] private Transform rightStep;

    public Action RaiseAction;
    public Action FinishAction;
    public Action<Vector3> StepAction;

    #region Properties

    /// <summary>
    /// Hashing parameter names once avoids string lookups on every SetFloat or SetTrigger call.
    /// </summary>
    private readonly int speedKey = Animator.StringToHash("Speed");
    private readonly int finishOperationKey = Animator.StringToHash("FinishOperation");
    private readonly int startFeelingKey = Animator.StringToHash("StartFeeling");
    private readonly int startMiningKey = Animator.StringToHash("StartMining");
    private readonly int startHuntingKey = Animator.StringToHash("StartHunting");
    private readonly int startFoodExtractionKey = Animator.StringToHash("StartFoodExtraction");

    #endregion

    #region Meyhods

    public void SetSpeed(float _speed)
    {
        // The 0.1 damp time eases speed changes instead of snapping the blend.
        workmanAnimator.SetFloat(speedKey, _speed, 0.1f, Time.deltaTime);
    }

    public void StopMove()
    {
        workmanAnimator.SetFloat(speedKey, 0, 0.1f, Time.deltaTime);
    }

    public void StopOperation()
    {
        // Playback speed goes back to 1 before finishing, so an earlier speed change does not
        // carry into the exit.
        workmanAnimator.speed = 1;
        workmanAnimator.SetTrigger(finishOperationKey);
    }

    public void ClearResert()
    {
        workmanAnimator.ResetTrigger(finishOperationKey);
    }


    public void StartOperation(PlayerCode.ToolType _toolType)
    {
        // A tool without a case here, such as None, fires no trigger, so no work animation starts.
        switch (_toolType)
        {
            case PlayerCode.ToolType.Axe: workmanAnimator.SetTrigger(startFeelingKey); break;
            case PlayerCode.ToolType.Knife: workmanAnimator.SetTrigger(startFoodExtractionKey); break;
            case PlayerCode.ToolType.Pick: workmanAnimator.SetTrigger(startMiningKey); break;
            case PlayerCode.ToolType.Spear: workmanAnimator.SetTrigger(startHuntingKey); break;
        }
    }

    #endregion

    #region Reaction

    public void Raise()
    {
        RaiseAction?.Invoke();
    }

    public void Finish()
    {
        FinishAction?.Invoke();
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
