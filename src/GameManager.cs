using System;
using System.Collections;
using PlayerCode;
using UnityEngine;

/// <summary>
/// The start of the game. It loads the player in Awake, before the other components read it, and
/// hands the game's events on: player loaded, game start, level prepare, level ready, level start;
/// prepare period to period. A fall ends the run and resets the player's map and days.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static Action PlayerLoadedAction;
    public static Action GameStartAction;
    public static Action LevelPrepareAction;
    public static Action LevelReadyAction;
    public static Action LevelStartAction;
    public static Action StartTutorialAction;
    public static Action PreparePeriodAction;
    public static Action StartPeriodAction;
    public static Action StartInvasionAction;
    public static Action FinishInvasionAction;
    public static Action GameFallAction;
    public static Action LoadingWorldError;

    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;
    [SerializeField] private PlayerStorage playerStorageSO;

    [Header("Scene")]
    [SerializeField] private Transform playerSpownPosition;
    [SerializeField] private Joystick joystick;

    #region UnityMethods

    private void Awake()
    {
        dependencyContainerSO.PlayerSpownPosition = playerSpownPosition;
        dependencyContainerSO.Joystick = joystick;
        playerStorageSO.LoadPlayer();
    }

    private void OnEnable()
    {
        PlayerLoadedAction += PlayerLoadedReaction;
        LevelReadyAction += LevelReadyReaction;
        PreparePeriodAction += PreparePeriodReaction;
        FinishInvasionAction += FinishInvasionReaction;
        GameFallAction += GameFallReaction;
    }

    private void OnDisable()
    {
        PlayerLoadedAction -= PlayerLoadedReaction;
        LevelReadyAction -= LevelReadyReaction;
        PreparePeriodAction -= PreparePeriodReaction;
        FinishInvasionAction -= FinishInvasionReaction;
        GameFallAction -= GameFallReaction;
    }

    private void Start()
    {
        PlayerLoadedAction?.Invoke();
    }

    private void OnApplicationQuit()
    {
        playerStorageSO.SavePlayer();
    }

    #endregion

    // The level starts a frame later, so that the intro is shown while it loads
    private void PlayerLoadedReaction()
    {
        StartCoroutine(StartGame());
    }

    private IEnumerator StartGame()
    {
        yield return null;
        GameStartAction?.Invoke();
        LevelPrepareAction?.Invoke();
    }

    private void LevelReadyReaction()
    {
        LevelStartAction?.Invoke();
    }

    private void PreparePeriodReaction()
    {
        StartPeriodAction?.Invoke();
    }

    private void FinishInvasionReaction()
    {
        playerStorageSO.SavePlayer();
    }

    // The run is lost: the best result is kept, the map and the days start again
    private void GameFallReaction()
    {
        dependencyContainerSO.BestResult = Math.Max(dependencyContainerSO.BestResult, playerStorageSO.ConcretePlayer.SurvivalDays);
        playerStorageSO.ConcretePlayer.Hexs.Clear();
        playerStorageSO.ConcretePlayer.ResetProgress();
        playerStorageSO.SavePlayer();
    }
}
