/*
 * Drives the level loop for the hex world. When a level is prepared, it merges scene hexes with
 * the player's saved hexes. When the level starts, it picks the tutorial, a prepare step or a
 * period, and a period is followed by a timed invasion that spawns enemies at random portals. The
 * phases chain through static GameManager events that the class both raises and listens to, so a
 * finished invasion starts the next cycle. Scene hexes and portals register through AddHex and
 * RegisterEnemyPortal, and other code queries the hex map and tracked enemies through the public
 * lookup methods.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using PlayerCode;
using Enemy;
using Common;
using System.Collections.Generic;

public class WorldController : MonoBehaviour
{
    [Header("Storages")]
    [SerializeField] private PlayerStorage playerStorageSO;
    [SerializeField] private DependencyContainer dependencyContainerSO;
    [SerializeField] private GameStorage gameStorageSO;
    [SerializeField] private EnemyStorage enemyStorageSO;
    [SerializeField] private TutorialStorage tutorialStorageSO;

    [Header("Components")]
    [SerializeField] private Transform enemiesContainer;

    /// <summary>
    /// Raised every frame of a period with the elapsed seconds and the period's total duration.
    /// </summary>
    public static Action<float, float> PeriodProgress;
    /// <summary>
    /// Raised every frame of an invasion with the elapsed seconds and the invasion's total
    /// duration.
    /// </summary>
    public static Action<float, float> InvasionProgress;

    /// <summary>
    /// Scratch values reused across calls; tmpCoord holds each neighbour key in
    /// CheckAvailableNeighbors.
    /// </summary>
    private Vector2 tmpCoord;
    private Hex tmpHex;

    private List<PortalController> enemyPortals = new List<PortalController>();
    /// <summary>
    /// Keyed by each hex's grid position; AddHex keeps the first controller registered for a
    /// position and ignores later ones.
    /// </summary>
    private Dictionary<Vector2, HexController> hexControllers = new Dictionary<Vector2, HexController>();
    /// <summary>
    /// Tracked enemies keyed by their transform, which is how DamageEnemy and RemoveEnemy find
    /// them.
    /// </summary>
    private Dictionary<Transform, EnemyController> enemies = new Dictionary<Transform, EnemyController>();

    private Coroutine periodCoroutine;
    private Coroutine invasionCoroutine;
    /// <summary>
    /// Shared by AddEnemy and GetNearestEnemy; each overwrites it before use.
    /// </summary>
    private EnemyController tmpEnemy;
    /// <summary>
    /// Set when a period or the tutorial starts; level-end metrics report the whole seconds elapsed
    /// since this moment.
    /// </summary>
    private DateTime startPeriodTime;

    private void Awake()
    {
        // Publishes this instance through the shared container so other components can reach the
        // world.
        dependencyContainerSO.GetWorldController = this;
    }

    private void OnEnable()
    {
        GameManager.LevelPrepareAction += PrepareLevelReaction;
        GameManager.StartPeriodAction += StartPeriodRection;
        GameManager.StartInvasionAction += StartInvasionReaction;
        GameManager.LevelStartAction += StartLevelReaction;
        GameManager.FinishInvasionAction += FinishInvasionReaction;
        GameManager.GameFallAction += GameFallReaction;
        TutorialSystem.FinishAllTutorialAction += FinishTutorialReaction;
    }

    /// <summary>
    /// Unsubscribes from the same static events; otherwise the static delegates would keep calling
    /// this component after it is disabled or destroyed.
    /// </summary>
    private void OnDisable()
    {
        GameManager.LevelPrepareAction -= PrepareLevelReaction;
        GameManager.StartPeriodAction -= StartPeriodRection;
        GameManager.StartInvasionAction -= StartInvasionReaction;
        GameManager.LevelStartAction -= StartLevelReaction;
        GameManager.FinishInvasionAction -= FinishInvasionReaction;
        GameManager.GameFallAction -= GameFallReaction;
        TutorialSystem.FinishAllTutorialAction -= FinishTutorialReaction;
    }

    public void RegisterEnemyPortal(PortalController _portal)
    {
        // Duplicate registrations are ignored, so every portal has the same chance of being picked
        // in AddEnemy.
        if (!enemyPortals.Contains(_portal))
        {
            enemyPortals.Add(_portal);
        }
    }

    public void AddHex(HexController _hex)
    {
        if (!hexControllers.ContainsKey(_hex.ConcreteHex.GetHexPosition))
        {
            this.hexControllers.Add(_hex.ConcreteHex.GetHexPosition, _hex);
        }
    }

    /// <summary>
    /// Order matters: the save first gains a record for every scene hex it lacks, then each
    /// controller is initialised from its saved record, and only then are activators checked.
    /// </summary>
    private void PrepareLevelReaction()
    {
        foreach (var item in hexControllers)
        {
            // Matches by position only, so a hex already in the save keeps its saved record.
            tmpHex = playerStorageSO.ConcretePlayer.Hexs.Find(_hex => _hex.GetHexPosition == item.Value.ConcreteHex.GetHexPosition);

            if (tmpHex == null)
            {
                playerStorageSO.ConcretePlayer.AddHexInfo(item.Value.ConcreteHex);
            }
        }

        for (int i = 0; i < playerStorageSO.ConcretePlayer.Hexs.Count; i++)
        {
            // A saved position with no hex in the scene finds no controller and is skipped.
            hexControllers.TryGetValue(playerStorageSO.ConcretePlayer.Hexs[i].GetHexPosition, out var hexController);
            if (hexController != null) { hexController.InitHex(playerStorageSO.ConcretePlayer.Hexs[i]); }
        }

        // Kept as a separate pass so every CheckHexActivator call runs after all controllers have
        // been initialised.
        foreach (var item in hexControllers) { item.Value.CheckHexActivator(); }

        // Tells listeners the world is ready once all hexes are set up.
        GameManager.LevelReadyAction?.Invoke();
    }

    private void StartPeriodRection()
    {
        // Restarting first stops any running period coroutine, so two timers cannot both report
        // progress or both start an invasion.
        startPeriodTime = DateTime.UtcNow;
        if (periodCoroutine != null) { StopCoroutine(periodCoroutine); }
        periodCoroutine = StartCoroutine(Period());
    }

    private IEnumerator Period()
    {
        // Counts frame time up to and including PeriodDuration; with a duration of 0, the loop
        // runs for one frame and reports 0 of 0 before the invasion starts.
        for (float timer = 0; timer <= gameStorageSO.GameBaseParameters.PeriodDuration; timer += Time.deltaTime)
        {
            PeriodProgress?.Invoke(timer, gameStorageSO.GameBaseParameters.PeriodDuration);
            yield return null;
        }

        // Raises the invasion event that this class also listens to, which chains the period into
        // StartInvasionReaction.
        GameManager.StartInvasionAction?.Invoke();
        periodCoroutine = null;
    }

    private void StartInvasionReaction()
    {
        if (invasionCoroutine != null)
        {
            StopCoroutine(invasionCoroutine);
        }
        invasionCoroutine = StartCoroutine(Invasion());
    }

    private IEnumerator Invasion()
    {
        float timer = 0;
        float spawnTimer = 0;

        // The spawn interval shrinks by 0.1 seconds per survived day, down to the minimum; a base
        // of 3, 10 days and a minimum of 2.5 give max(2.5, 2) = 2.5 seconds.
        float delta = Math.Max(gameStorageSO.GameBaseParameters.MinimumTimeBetweenEnemies,
                               gameStorageSO.GameBaseParameters.BaseTimeBetweenEnemies - 0.1f * playerStorageSO.ConcretePlayer.SurvivalDays);

        while (timer < gameStorageSO.GameBaseParameters.InvasionDuration)
        {
            InvasionProgress?.Invoke(timer, gameStorageSO.GameBaseParameters.InvasionDuration);
            // The comparison is strictly greater, so the first enemy appears only after one full
            // interval, and at most one enemy spawns per frame however long the frame was.
            if (spawnTimer > delta)
            {
                AddEnemy();
                spawnTimer = 0;
            }

            timer += Time.deltaTime;
            spawnTimer += Time.deltaTime;
            yield return null;
        }

        // Reaching the end of the invasion timer counts as a won level for metrics.
        Service.Metrica.EndLevelEvent(playerStorageSO.ConcretePlayer.SurvivalDays, (int)(DateTime.UtcNow - startPeriodTime).TotalSeconds, "win", GameMode.Normal);
        GameManager.FinishInvasionAction?.Invoke();
        invasionCoroutine = null;
    }

    /// <summary>
    /// Picks an enemy type uniformly by index in 0..GetEnemiesTypCount-1 and a portal uniformly,
    /// then spawns the enemy under enemiesContainer; at least one portal must be registered.
    /// </summary>
    private void AddEnemy()
    {
        tmpEnemy = Instantiate(enemyStorageSO.GetConcreteEnemy(enemyStorageSO.Enemies[UnityEngine.Random.Range(0, enemyStorageSO.GetEnemiesTypCount)].GetEnemyType),
                                                               enemyPortals[UnityEngine.Random.Range(0, enemyPortals.Count)].SpownPosition.position,
                                                               Quaternion.identity,
                                                               enemiesContainer);

        enemies.Add(tmpEnemy.transform, tmpEnemy);
        // RemoveEnemy is handed to the enemy as its callback for dropping its entry from the
        // tracked set.
        tmpEnemy.Init(playerStorageSO.ConcretePlayer.SurvivalDays, RemoveEnemy);
    }

    /// <summary>
    /// Entry point for enemies created elsewhere; registering a tracked transform again replaces
    /// its entry.
    /// </summary>
    public void AddEnemy(EnemyController _controller)
    {
        enemies[_controller.transform] = _controller;
        _controller.Init(playerStorageSO.ConcretePlayer.SurvivalDays, RemoveEnemy);
    }

    private void RemoveEnemy(Transform _transform)
    {
        enemies.Remove(_transform);
    }

    /// <summary>
    /// There are three cases: a finished tutorial with a Market goes to the prepare step, an
    /// unfinished tutorial starts the tutorial and its timer, and a finished tutorial without a
    /// Market goes straight to a period.
    /// </summary>
    private void StartLevelReaction()
    {
        if (tutorialStorageSO.IsTutorialFinished() && playerStorageSO.ConcretePlayer.HaveBuilding(HexType.Market))
        {
            GameManager.PreparePeriodAction?.Invoke();
        }
        else if (!tutorialStorageSO.IsTutorialFinished())
        {
            startPeriodTime = DateTime.UtcNow;
            GameManager.StartTutorialAction?.Invoke();
            Service.Metrica.StartLevelEvent(playerStorageSO.ConcretePlayer.SurvivalDays, GameMode.Tutorial);
        }
        else
        {
            GameManager.StartPeriodAction?.Invoke();
            Service.Metrica.StartLevelEvent(playerStorageSO.ConcretePlayer.SurvivalDays, GameMode.Normal);
        }
    }

    private void FinishTutorialReaction()
    {
        Service.Metrica.EndLevelEvent(playerStorageSO.ConcretePlayer.SurvivalDays, (int)(DateTime.UtcNow - startPeriodTime).TotalSeconds, "win", GameMode.Tutorial);
        // Player progress is reset before the next step is chosen, so the Market check sees the
        // reset state.
        playerStorageSO.ConcretePlayer.ResetProgress();
        if (playerStorageSO.ConcretePlayer.HaveBuilding(HexType.Market))
        {
            GameManager.PreparePeriodAction?.Invoke();
        }
        else
        {
            GameManager.StartPeriodAction?.Invoke();
        }
    }

    private void FinishInvasionReaction()
    {
        // Closes the finished period on the player record, then picks the next step by the same
        // Market check used after the tutorial.
        playerStorageSO.ConcretePlayer.FinishPeriod();
        if (playerStorageSO.ConcretePlayer.HaveBuilding(HexType.Market))
        {
            GameManager.PreparePeriodAction?.Invoke();
        }
        else
        {
            GameManager.StartPeriodAction?.Invoke();
        }
    }

    /// <summary>
    /// An unknown position makes the dictionary indexer throw; the catch logs the exception, raises
    /// LoadingWorldError and returns false.
    /// </summary>
    public bool CanActivate(Vector2 _hexActivator)
    {
        try
        {
            return hexControllers[_hexActivator].ConcreteHex.GetHexState == HexState.Open;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            GameManager.LoadingWorldError?.Invoke();
            return false;
        }
    }

    /// <summary>
    /// Same lookup as CanActivate, returning Vector3.zero after reporting the error.
    /// </summary>
    public Vector3 GetHexPosition(Vector2 _hexActivator)
    {
        try
        {
            return hexControllers[_hexActivator].transform.position;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            GameManager.LoadingWorldError?.Invoke();
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Checks the six neighbours in axial hex coordinates and returns true at the first one that
    /// exists in the map and is Open; positions with no hex count as not open. For (2,3), the keys
    /// checked are (1,3), (3,3), (2,2), (3,2), (2,4) and (1,4).
    /// </summary>
    public bool CheckAvailableNeighbors(Hex _hex)
    {
        tmpCoord.x = _hex.GetHexPosition.x - 1;
        tmpCoord.y = _hex.GetHexPosition.y;

        if (hexControllers.ContainsKey(tmpCoord) &&
            hexControllers[tmpCoord].ConcreteHex.GetHexState == HexState.Open)
        {
            return true;
        }

        tmpCoord.x = _hex.GetHexPosition.x + 1;
        tmpCoord.y = _hex.GetHexPosition.y;

        if (hexControllers.ContainsKey(tmpCoord) &&
            hexControllers[tmpCoord].ConcreteHex.GetHexState == HexState.Open)
        {
            return true;
        }

        tmpCoord.x = _hex.GetHexPosition.x;
        tmpCoord.y = _hex.GetHexPosition.y - 1;

        if (hexControllers.ContainsKey(tmpCoord) &&
            hexControllers[tmpCoord].ConcreteHex.GetHexState == HexState.Open)
        {
            return true;
        }

        tmpCoord.x = _hex.GetHexPosition.x + 1;
        tmpCoord.y = _hex.GetHexPosition.y - 1;

        if (hexControllers.ContainsKey(tmpCoord) &&
            hexControllers[tmpCoord].ConcreteHex.GetHexState == HexState.Open)
        {
            return true;
        }

        tmpCoord.x = _hex.GetHexPosition.x;
        tmpCoord.y = _hex.GetHexPosition.y + 1;

        if (hexControllers.ContainsKey(tmpCoord) &&
            hexControllers[tmpCoord].ConcreteHex.GetHexState == HexState.Open)
        {
            return true;
        }

        tmpCoord.x = _hex.GetHexPosition.x - 1;
        tmpCoord.y = _hex.GetHexPosition.y + 1;

        if (hexControllers.ContainsKey(tmpCoord) &&
            hexControllers[tmpCoord].ConcreteHex.GetHexState == HexState.Open)
        {
            return true;
        }

        return false;
    }

    public void TryOpenHex(Vector2 _hexPosition)
    {
        // Positions outside the map and hexes that are already Open are left alone.
        if (hexControllers.ContainsKey(_hexPosition) &&
            hexControllers[_hexPosition].ConcreteHex.GetHexState != HexState.Open)
        {
            hexControllers[_hexPosition].OpenHex();
        }
    }

    private void GameFallReaction()
    {
        // Reports a lost level to metrics and stops enemy spawning.
        Service.Metrica.EndLevelEvent(playerStorageSO.ConcretePlayer.SurvivalDays, (int)(DateTime.UtcNow - startPeriodTime).TotalSeconds, "lose", GameMode.Normal);

        if (invasionCoroutine != null) StopCoroutine(invasionCoroutine);
    }

    /// <summary>
    /// Scans linearly for the closest enemy that CouldBeTheTarget and lies within _distance, and
    /// returns null when none qualifies. Iterating over a ToArray copy leaves the dictionary free
    /// to change during the loop, and the strict comparison keeps the first-seen enemy on ties.
    /// </summary>
    public EnemyController GetNearestEnemy(Vector3 _position, float _distance = Mathf.Infinity)
    {
        tmpEnemy = null;
        float tmpDistance = Mathf.Infinity;

        foreach (var item in enemies.ToArray())
        {
            var curDistance = Vector3.Distance(_position, item.Key.position);

            if (item.Value != null && item.Value.CouldBeTheTarget() && curDistance <= _distance && curDistance < tmpDistance)
            {
                tmpDistance = curDistance;
                tmpEnemy = item.Value;
            }
        }

        return tmpEnemy;
    }

    /// <summary>
    /// Returns the OpenImage transform of the Available hex closest to _position, or null when no
    /// hex is Available; ties keep the earlier hex in dictionary order.
    /// </summary>
    public Transform GetNearestAvailableHex(Vector3 _position)
    {
        Transform result = null;

        var tmpHexControllers = hexControllers.Where(_item => _item.Value.ConcreteHex.GetHexState == HexState.Available).Select(_item => _item.Value).ToList();

        if (tmpHexControllers.Count > 0)
        {
            result = tmpHexControllers[0].OpenImage.transform;

            for (int i = 1; i < tmpHexControllers.Count; i++)
            {
                if (Vector3.Distance(_position, result.position) > Vector3.Distance(_position, tmpHexControllers[i].OpenImage.transform.position))
                {
                    result = tmpHexControllers[i].OpenImage.transform;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Transforms that are not tracked, such as enemies already removed, are ignored.
    /// </summary>
    public void DamageEnemy(Transform _enemyTransform, int _damagePower)
    {
        if (enemies.ContainsKey(_enemyTransform))
        {
            enemies[_enemyTransform].TakeDamage(_damagePower);
        }
    }
}
