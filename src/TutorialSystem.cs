/*
 * Walks the player through the stored tutorial steps one at a time using static events. On level
 * start, or after a step finishes, SelectTutorialStep reads the step at the player's saved index.
 * If the player already meets that step it completes at once; otherwise a start event carrying the
 * step's hex or resource goal is broadcast. Raising FinishTutorialStepAction, which this component
 * handles while enabled, advances the saved index and selects again, so steps already met chain
 * through in one call. Past the last step it marks the player's tutorial complete once and raises
 * FinishAllTutorialAction.
 */
using System;
using PlayerCode;
using UnityEngine;

public class TutorialSystem : MonoBehaviour
{
    // Use for starting steps
    public static Action<Vector2> StartOpenHexAction;
    public static Action<Vector2> StartUpgradeHexAction;
    public static Action<ResourceType, int> StartCollectResourcesAction;
    public static Action<ResourceType, int> StartSaleResourcesAction;
    
    // Use for completing steps
    public static Action FinishTutorialStepAction;
    public static Action FinishAllTutorialAction;
    
    // Flag over tutor
    public static bool TutorialFinised;
    
    // Active step reference
    [field: SerializeField] public TutorialStep GetActiveTutorial { get; private set; }

    [Header("Storages")]
    [SerializeField] private PlayerStorage playerStorageSO;
    [SerializeField] private TutorialStorage tutorialStorageSO;

    #region UnityMethods

    private void OnEnable()
    {
        GameManager.LevelStartAction += ReactToLevelStart;
        
        FinishTutorialStepAction += ReactToFinishStep;
    }
    
    private void OnDisable()
    {
        GameManager.LevelStartAction -= ReactToLevelStart;
        
        FinishTutorialStepAction -= ReactToFinishStep;
    }

    #endregion

    // React to change tech
    private void ReactToTechChange(TechnologyType _technologyType)
    {
        SelectTutorialStep();
    }
    
    // React to level start
    private void ReactToLevelStart()
    {
        if (!tutorialStorageSO.IsTutorialFinished())
        {
            SelectTutorialStep();
        }
    }
    
    // Select tutorial step
    private void SelectTutorialStep()
    {
        // Cleared first so GetActiveTutorial stays null once the last step is passed.
        GetActiveTutorial = null;

        if (!tutorialStorageSO.IsTutorialFinished())
        {
            GetActiveTutorial = tutorialStorageSO.GetTutorial[playerStorageSO.ConcretePlayer.TutorialStep];

            switch (GetActiveTutorial.GetTutorialType)
            {
                case TutorialType.OpenHex:
                    StartOpenHexStep();
                    break;
                case TutorialType.CollectResource:
                    StartCollectResourceStep();
                    break;
                case TutorialType.SaleOfResources:
                    StartSaleResourceStep();
                    break;
                case TutorialType.Upgrade:
                    StartUpgradeStep();
                    break;
            }
        }
        else
        {
            // Guards the completion call and FinishAllTutorialAction so they happen only once per
            // player, even if selection repeats.
            if (!playerStorageSO.ConcretePlayer.IsTutorialComplite)
            {
                playerStorageSO.ConcretePlayer.FinishTutorial();
                
                FinishAllTutorialAction?.Invoke();
            }
        }
    }
    
    // Start open hex step
    private void StartOpenHexStep()
    {
        // An open-hex step counts as met when the hex at the step's position is already open.
        if (playerStorageSO.ConcretePlayer.Hexs.Find(someHex => someHex.GetHexPosition == GetActiveTutorial.GetHexPosition)
                .GetHexState == HexState.Open)
        {
            FinishTutorialStepAction?.Invoke();
        }
        else
        {
            StartOpenHexAction?.Invoke(GetActiveTutorial.GetHexPosition);
        }
    }
    
    // Start collect resources step
    private void StartCollectResourceStep()
    {
        // A collect step is met at or above the goal, for example 5 held against a goal of 5.
        if (playerStorageSO.ConcretePlayer.HaveResources(GetActiveTutorial.GetResourceType) 
            >= GetActiveTutorial.GetResourceCount)
        {
            FinishTutorialStepAction?.Invoke();
        }
        else
        {
            StartCollectResourcesAction?.Invoke(GetActiveTutorial.GetResourceType, GetActiveTutorial.GetResourceCount);
        }
    }
    
    // Start sale of resources step
    private void StartSaleResourceStep()
    {
        // A sale step is met only when the player holds none of the resource; the step's count is
        // passed to listeners but not checked here.
        if (playerStorageSO.ConcretePlayer.HaveResources(GetActiveTutorial.GetResourceType) == 0)
        {
            FinishTutorialStepAction?.Invoke();
        }
        else
        {
            StartSaleResourcesAction?.Invoke(GetActiveTutorial.GetResourceType, GetActiveTutorial.GetResourceCount);
        }
    }
    
    // Start upgrade step
    private void StartUpgradeStep()
    {
        // An upgrade step is met once the step's hex is above level 1.
        if (playerStorageSO.ConcretePlayer.Hexs.Find(someHex => someHex.GetHexPosition == GetActiveTutorial.GetHexPosition)
                .GetHexLevel > 1)
        {
            FinishTutorialStepAction?.Invoke();
        }
        else
        {
            StartUpgradeHexAction?.Invoke(GetActiveTutorial.GetHexPosition);
        }
    }
    
    // React to finish tutorial step
    private void ReactToFinishStep()
    {
        // Clears the tutorial target before advancing, so the next step starts with no target set.
        tutorialStorageSO.TutorialTarget = null;
        
        playerStorageSO.ConcretePlayer.FinishTutorialStep();
        SelectTutorialStep();
    }
}
