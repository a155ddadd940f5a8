// The example host's scene: the one level of the game built in code, as the engine's scene file
// would hold it (objects, components, serialized fields, prefabs, storages, animator clips).
// Missing art is a blank placeholder: an empty sprite, clip or particle system with a name.
using System;
using System.Collections.Generic;
using System.Reflection;
using Behaviour;
using Cinemachine;
using Common;
using Effects;
using Enemy;
using Environment;
using Factory;
using Market;
using PlayerCode;
using ResourcesCode;
using SoundManagerCode;
using TMPro;
using Tower;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Builds the whole scene in code and keeps the handles that Host steers and reports on.
/// </summary>
public class Level
{
    /// <summary>
    /// Build passes this to Random.InitState, so UnityEngine.Random starts from the same state on
    /// every run.
    /// </summary>
    public const int Seed = 7;

    public DependencyContainer Dependencies;
    public PlayerStorage PlayerStorage;
    public Joystick Stick;
    public PlayerController Player;
    public CinemachineVirtualCamera PlayerCamera;
    public CastleController Castle;
    public EnemyStorage Enemies;
    /// <summary>
    /// Filled in build order: castle (0,0), factory (1,0), market (-1,0), tower (0,-1), portal
    /// (0,2).
    /// </summary>
    public readonly List<HexController> Hexes = new List<HexController>();
    /// <summary>
    /// Keyed by the name passed to Panel, without the "Panel" suffix that the object's name
    /// carries.
    /// </summary>
    public readonly Dictionary<string, GameObject> Panels = new Dictionary<string, GameObject>();

    private ResourcesStorage resources;
    public ResourcesStorage Resources => resources;
    private GameStorage gameStorage;
    private TutorialStorage tutorial;

    /// <summary>Builds the scene; the engine starts it.</summary>
    public static Level Build()
    {
        // The seed is set before anything is built, so random draws made while building are
        // repeatable too.
        Random.InitState(Seed);
        var level = new Level();
        level.BuildScene();
        return level;
    }

    private void BuildScene()
    {
        // The game manager comes first, as the engine's script order would have it
        var gameManager = Add<GameManager>(Node("GameManager"));

        // These two assets start empty. Components fill them at run time; for example,
        // CastleController's Awake stores itself in the container.
        Dependencies = ScriptableObject.CreateInstance<DependencyContainer>();
        PlayerStorage = ScriptableObject.CreateInstance<PlayerStorage>();
        // Asset and Data take alternating field-name and value arguments, which Fill applies in
        // pairs.
        gameStorage = Asset<GameStorage>("gameBaseParameters", new GameBaseParameters(), "buildingSettingsList", new[]
        {
            Data<BuildingSettings>("BuildingType", HexType.Fabric, "BuildingName", "Sawmill"),
            Data<BuildingSettings>("BuildingType", HexType.Tower, "BuildingName", "Tower")
        });
        // Each resource gets an icon, a mover prefab from Mover, and a count of 1.
        resources = Asset<ResourcesStorage>("resources", new[]
        {
            Data<Resource>("ResourceType", ResourceType.Coin, "Icon", Named<Sprite>("coin"), "ResourceMover", Mover(), "ResourceCount", 1),
            Data<Resource>("ResourceType", ResourceType.Wood, "Icon", Named<Sprite>("wood"), "ResourceMover", Mover(), "ResourceCount", 1)
        });
        // The steps refer to hexes built below: open (1,0), the factory; collect 3 wood; open
        // (-1,0), the market; sell 3 wood; then upgrade the factory at (1,0).
        tutorial = Asset<TutorialStorage>("playerStorageSO", PlayerStorage, "GetTutorial", new[]
        {
            Data<TutorialStep>("GetTutorialType", TutorialType.OpenHex, "GetHexPosition", new Vector2(1, 0)),
            Data<TutorialStep>("GetTutorialType", TutorialType.CollectResource, "GetResourceType", ResourceType.Wood, "GetResourceCount", 3),
            Data<TutorialStep>("GetTutorialType", TutorialType.OpenHex, "GetHexPosition", new Vector2(-1, 0)),
            Data<TutorialStep>("GetTutorialType", TutorialType.SaleOfResources, "GetResourceType", ResourceType.Wood, "GetResourceCount", 3),
            Data<TutorialStep>("GetTutorialType", TutorialType.Upgrade, "GetHexPosition", new Vector2(1, 0))
        });
        // There is one enemy kind, whose prefab is built by Enemy.
        Enemies = Asset<EnemyStorage>("enemies", new[] { Data<EnemyInfo>("EnemyPrefab", Enemy()) });

        // BuildPlayer places the player root at this spawn point's x and z.
        var spawn = Node("PlayerSpawn", null, 1.5f, 0, -2.5f).transform;
        Stick = Add<Joystick>(Node("Joystick"));
        // Set returns its target, which lets the four fields be chained onto the game manager.
        gameManager.Set("dependencyContainerSO", Dependencies).Set("playerStorageSO", PlayerStorage)
            .Set("playerSpownPosition", spawn).Set("joystick", Stick);

        BuildCameras();
        // The enemies container node is created here, inline, as the parent that WorldController
        // receives.
        Add<WorldController>(Node("WorldController"), "playerStorageSO", PlayerStorage, "dependencyContainerSO", Dependencies,
            "gameStorageSO", gameStorage, "enemyStorageSO", Enemies, "tutorialStorageSO", tutorial, "enemiesContainer", Node("Enemies").transform);
        Add<TutorialSystem>(Node("TutorialSystem"), "playerStorageSO", PlayerStorage, "tutorialStorageSO", tutorial);
        BuildInterface();
        BuildServices();
        // The player is built after the interface and services, at the spawn transform made above.
        BuildPlayer(spawn);

        // The arguments are q, r, type, state, level, price and activator. The castle starts open
        // at level 2 with price 0.
        var castle = BuildHex(0, 0, HexType.Castle, HexState.Open, 2, 0, Vector2.zero, out var filling);
        BuildCastle(castle, filling);
        // The factory hex is Available and priced at 20. The out parameter filling is reused for
        // each later hex.
        var factory = BuildHex(1, 0, HexType.Fabric, HexState.Available, 1, 20, Vector2.zero, out filling);
        BuildFactory(factory, filling);
        // The market's activator (1,0) is the factory hex's position. Its controller is not kept
        // because no field needs it.
        BuildHex(-1, 0, HexType.Market, HexState.Hidden, 1, 10, new Vector2(1, 0), out filling);
        BuildMarket(filling);
        // The tower's activator (-1,0) is the market hex's position.
        var tower = BuildHex(0, -1, HexType.Tower, HexState.Hidden, 1, 30, new Vector2(-1, 0), out filling);
        var towerNode = Node("Tower", filling);
        // The tower's turret sits under the tower node inside the hex filling.
        tower.Set("turretController", Add<TurretController>(towerNode, "dependencyContainerSO", Dependencies, "turret", Turret(towerNode.transform)));
        var portal = BuildHex(0, 2, HexType.Portal, HexState.Open, 1, 0, Vector2.zero, out filling);
        var portalNode = Node("Portal", filling);
        // Enemies spawn at the "Spawn" child of the portal node.
        portal.Set("portalController", Add<PortalController>(portalNode, "dependencyContainerSO", Dependencies,
            "SpownPosition", Node("Spawn", portalNode.transform).transform));
        // Two wood trees stand at x = 7.5, one on each side of z = 0.
        Tree(7.5f, 1.5f);
        Tree(7.5f, -1.5f);
        BuildLootBox();
        BuildSpecialEnemy();
    }

    #region Scene parts

    private void BuildCameras()
    {
        // The camera sits 20 units up and is turned 90° about x, so it looks straight down.
        var mainCamera = Node("MainCamera", null, 0, 20, 0);
        mainCamera.transform.localEulerAngles = new Vector3(90, 0, 0);
        PlayerCamera = Add<CinemachineVirtualCamera>(Node("PlayerCamera"));
        // The player view uses size 12 and the area view uses 16. Status reports the player
        // camera's size.
        PlayerCamera.m_Lens.OrthographicSize = 12;
        var areaCamera = Add<CinemachineVirtualCamera>(Node("AreaCamera"));
        areaCamera.m_Lens.OrthographicSize = 16;
        Add<CameraController>(Node("CameraController"), "dependencyContainerSO", Dependencies,
            "worldUITarget", Node("WorldUITarget", mainCamera.transform).transform, "playerCamera", PlayerCamera,
            "areaCamera", areaCamera, "GetMainCamera", Add<Camera>(mainCamera));
    }

    private void BuildInterface()
    {
        Add<UIController>(Node("UIController"));
        // The true flag gives canvas nodes a RectTransform.
        var canvas = Node("Canvas", null, 0, 0, 0, true).transform;

        // Each controller node is named like its panel, while the panel object carries the "Panel"
        // suffix and starts inactive.
        Add<IntroPanelController>(Node("Intro", canvas, 0, 0, 0, true), "panelContainer", Panel("Intro", canvas));

        var main = Panel("Main", canvas);
        Add<MainPanelController>(Node("Main", canvas, 0, 0, 0, true), "panelContainer", main);
        foreach (var type in new[] { ResourceType.Coin, ResourceType.Wood })
        {
            // The icon name follows the viewer, for example "CoinsIcon".
            var viewer = Node(type == ResourceType.Coin ? "Coins" : "Wood", main, 0, 0, 0, true);
            Add<ResourceViewer>(viewer, "resourceType", type, "resourcesStorageSO", resources, "playerStorageSO", PlayerStorage,
                "viewerContainer", viewer.transform, "viewerText", Add<TMP_Text>(viewer), "viewerIcon", Image(viewer.name + "Icon", viewer.transform));
        }

        var result = Panel("LevelResult", canvas);
        var text = Add<TMP_Text>(Node("Result", result, 0, 0, 0, true));
        // Host.Click("PlayAgain") finds this button only while the LevelResult panel is active,
        // because Shown requires activeInHierarchy.
        var button = Add<Button>(Node("PlayAgain", result, 0, 0, 0, true));
        Add<ResultPanelController>(Node("LevelResult", canvas, 0, 0, 0, true), "panelContainer", result,
            "dependencyContainerSO", Dependencies, "resultText", text, "playAgainButton", button);
    }

    private void BuildServices()
    {
        var splash = Node("Splash", null, 0, 0, 0, true);
        var container = Node("SplashCanvas", splash.transform, 0, 0, 0, true);
        // The splash is assembled in the scene and then turned into the prefab that the controller
        // receives.
        Add<InfoSplashObject>(splash, "canvasContainer", container.transform,
            "splashText", Add<TMP_Text>(Node("Splash", container.transform, 0, 0, 0, true)), "splashIcon", Image("SplashIcon", container.transform));
        Add<InfoSplashController>(Node("InfoSplashController"), "splashContainer", Node("Splashes").transform,
            "infoSplashPrefab", Prefab(splash).GetComponent<InfoSplashObject>());

        Add<ResourcePoolController>(Node("ResourcePoolController"), "resourcesStorageSO", resources);

        var coin = Node("RewardCoin");
        // The reward coin's trigger sphere has radius 0.5.
        Add<RewardCoinObject>(coin, "dependencyContainerSO", Dependencies, "resourcesStorageSO", resources,
            "coinModel", Node("Model", coin.transform).transform, "coinCollider", Add<SphereCollider>(coin, "radius", 0.5f));
        Add<RewardController>(Node("RewardController"), "rewardCoinPrefab", Prefab(coin).GetComponent<RewardCoinObject>(),
            "coinParent", Node("Coins").transform);

        var sounds = new List<object>();
        // One SoundClip entry is made per SoundType value, with a placeholder clip named after
        // that value.
        foreach (SoundType type in Enum.GetValues(typeof(SoundType)))
        {
            // SoundClip is a non-public class nested in SoundManager, which is why Data is given
            // the owner type and the nested type's name.
            sounds.Add(Data(typeof(SoundManager), "SoundClip", "GetSoundType", type, "Clip", Named<AudioClip>(type.ToString())));
        }
        var sound = Node("SoundManager");
        Add<SoundManager>(sound, "playerStorageSO", PlayerStorage, "audioSource", Add<AudioSource>(sound), "soundClips", sounds);

        var particles = new List<object>();
        foreach (ParticleType type in Enum.GetValues(typeof(ParticleType)))
        {
            // Each ParticleType gets its own ParticleSystem node, named after the enum value.
            particles.Add(Data(typeof(ParticleController), "ParticleEffect", "GetParticleType", type,
                "Particle", Add<ParticleSystem>(Node(type.ToString()))));
        }
        Add<ParticleController>(Node("ParticleController"), "particles", particles);
        Add<VideoMaker>(Node("VideoMaker"));
    }

    private void BuildPlayer(Transform spawn)
    {
        var root = Node("Player", null, spawn.position.x, 0, spawn.position.z);
        // The Player tag lets other code find this object by tag.
        root.tag = Tags.Player;
        var body = Node("Body", root.transform);
        var horse = Add<Animator>(Node("Horse", body.transform));
        var hero = Add<Animator>(body).AddClip("Attack", 0.5f, false, "Attack");
        Add<HeroAnimatorController>(body);
        var ui = Node("PlayerUI", root.transform, 0, 2, 0, true);
        var targeter = Node("Targeter", root.transform);
        var renderer = Add<Renderer>(Node("TargeterMesh", targeter.transform));
        renderer.materials = new[] { Named<Material>("Targeter") };
        // Movement uses speedFactor 5 and rotationFactor 12. The health slider starts at 1, the
        // full value of a default 0–1 slider.
        Player = Add<PlayerController>(root, "ResPoint", Node("ResPoint", root.transform, 0, 1.5f, 0).transform,
            "dependencyContainerSO", Dependencies, "playerStorageSO", PlayerStorage, "tutorialStorageSO", tutorial,
            "characterController", Add<CharacterController>(root), "playerBody", body.transform,
            "horseAnimatorController", horse, "playerAnimatorController", hero, "playerUI", ui.transform,
            "hpSlider", Add<Slider>(Node("PlayerHP", ui.transform, 0, 0, 0, true), "m_Value", 1f),
            "speedFactor", 5f, "rotationFactor", 12f, "targeterContainer", targeter.transform, "targeterRenderer", renderer,
            "progressColor", new Color(1, 1, 0), "invasionColor", new Color(1, 0, 0),
            "targeterArrow", Node("Arrow", targeter.transform).transform);
    }

    private HexController BuildHex(int q, int r, HexType type, HexState state, int level, int price, Vector2 activator, out Transform filling)
    {
        // Hex names carry their coordinates, such as "Hex (1,0)", and price labels do the same, so
        // Status lines can be told apart.
        var root = Node($"Hex ({q},{r})");
        filling = Node("Filling", root.transform).transform;
        var drop = Node("CoinDrop", root.transform);
        var zone = Node("DropZone", drop.transform);
        // The drop zone's trigger sphere has radius 1.2.
        Add<SphereCollider>(zone, "radius", 1.2f);
        var dropZone = Add<OpenHexDropZone>(zone, "dependencyContainerSO", Dependencies, "playerStorageSO", PlayerStorage,
            "resourcesStorageSO", resources, "dropPosition", Node("DropPosition", zone.transform, 0, 0.5f, 0).transform,
            "contactImage", Image("Border", zone.transform), "priceText", Add<TMP_Text>(Node($"Price ({q},{r})", zone.transform, 0, 0, 0, true)));
        var contact = Node("Contact", root.transform);
        // The hex data stores its position as a Vector2Int, while the tutorial steps store theirs
        // as a Vector2.
        var hex = Data<Hex>("GetHexState", state, "GetHexPosition", new Vector2Int(q, r), "GetHexType", type,
            "GetHexLevel", level, "ZonePrice", price);
        var controller = Add<HexController>(root, "dependencyContainerSO", Dependencies, "tutorialStorageSO", tutorial,
            "fogTransform", Node("Fog", root.transform).transform, "filling", filling,
            "coinDropContainer", drop.transform, "contactContainer", contact.transform, "coinDrop", dropZone,
            "tutorialStepGradient", new Gradient { colors = new[] { Color.white, new Color(1, 1, 0) } },
            "HexActivator", activator, "OpenImage", Image("OpenImage", contact.transform), "ConcreteHex", hex);
        Hexes.Add(controller);
        return controller;
    }

    private void BuildCastle(HexController hex, Transform filling)
    {
        var root = Node("Castle", filling);
        var points = new List<Transform>();
        // The four contact points lie 1.5 units out along ±x and ±z. GetFreeCP hands out the
        // nearest free one, so at most four can be taken at once.
        foreach (var (x, z) in new[] { (0f, 1.5f), (1.5f, 0f), (0f, -1.5f), (-1.5f, 0f) })
        {
            points.Add(Node("ContactPoint", root.transform, x, 0, z).transform);
        }
        var turret = Turret(root.transform);
        // Only the castle's turret is shown here. The tower's turret gets no ShowTurret call.
        turret.ShowTurret(true);
        // A health of 500 replaces the default of 100. CastleController restores it at each
        // invasion start.
        Castle = Add<CastleController>(root, "dependencyContainerSO", Dependencies, "castleHealth", 500,
            "contactPoints", points, "turrets", new[] { turret });
        hex.Set("castleController", Castle);
    }

    /// <summary>A turret with one muzzle and its pool of projectiles.</summary>
    private CastleTurretController Turret(Transform parent)
    {
        // The turret stands 2 units above its parent.
        var root = Node("Turret", parent, 0, 2, 0);
        var platform = Node("Platform", root.transform);
        var barrel = Node("Barrel", platform.transform);
        var projectile = Node("Projectile");
        // The projectile template is separate from the turret. The turret only receives it as a
        // prefab.
        Add<BallisticProjectile>(projectile, "dependencyContainerSO", Dependencies, "projBody", Node("Body", projectile.transform).transform,
            "projTrail", Node("Trail", projectile.transform).transform, "projCollider", Add<SphereCollider>(projectile),
            "explosionProjRadius", 1.5f, "normalProjRadius", 0.3f);
        // A turret reaches 6 units and has one muzzle, placed 0.5 ahead of the barrel.
        return Add<CastleTurretController>(root, "dependencyContainerSO", Dependencies, "shotDistance", 6f,
            "muzzles", new[] { Node("Muzzle", barrel.transform, 0, 0, 0.5f).transform }, "gunBarrel", barrel.transform,
            "turretPlatform", platform.transform, "projPrefab", Prefab(projectile), "projectilesContainer", Node("Projectiles", root.transform).transform);
    }

    private void BuildFactory(HexController hex, Transform filling)
    {
        var root = Node("Factory", filling);
        var bar = Node("FactoryBar", root.transform);
        Add<SphereCollider>(bar, "radius", 1f);
        var container = Node("BarContainer", bar.transform, 0, 2, 0, true);
        var panel = Node("InteractionPanel", container.transform, 0, 0, 0, true);
        var normal = Node("NormalMode", panel.transform, 0, 0, 0, true);
        // The panel has two modes: upgrading normally, or showing the castle level that is needed.
        var needCastle = Node("NeedCastleMode", panel.transform, 0, 0, 0, true);
        var statusBar = Add<FactoryStatusBar>(bar, "resourcesStorageSO", resources, "playerStorageSO", PlayerStorage,
            "gameStorageSO", gameStorage, "barContainer", container.transform, "interactionPanel", panel.transform,
            "normalMode", normal.transform, "needCastleMode", needCastle.transform,
            "castlrLevelText", Add<TMP_Text>(Node("CastleLevelNeeded", needCastle.transform, 0, 0, 0, true)),
            "upgradeButton", Add<Button>(Node("Upgrade", normal.transform, 0, 0, 0, true)),
            "upgradeCost", Add<TMP_Text>(Node("UpgradeCost", normal.transform, 0, 0, 0, true)),
            "levelText", Add<TMP_Text>(Node("FactoryLevel", container.transform, 0, 0, 0, true)),
            "resourceCount", Add<TMP_Text>(Node("FactoryStock", container.transform, 0, 0, 0, true)),
            "resourceIcon", Image("FactoryIcon", container.transform));

        var cell = Node("WHCell");
        Add<WHCell>(cell, "cellUnit", Node("Unit", cell.transform).transform);

        // The factory makes Wood. Its warehouse cells are cloned from the WHCell prefab built just
        // above.
        hex.Set("factoryController", Add<FactoryController>(root, "dependencyContainerSO", Dependencies, "gameStorageSO", gameStorage,
            "tutorialStorageSO", tutorial, "FactoryType", ResourceType.Wood, "statusBar", statusBar,
            "warehouse", Node("Warehouse", root.transform, -1, 0, 0.5f).transform, "cellPrefab", Prefab(cell).GetComponent<WHCell>(),
            "workmanPrefab", Workman(), "WorkmanReleasePoint", Node("ReleasePoint", root.transform, 1, 0, 0).transform,
            "WorkmanShowPosition", Node("ShowPosition", root.transform, 0.8f, 0, 0.8f).transform));
    }

    private WorkManController Workman()
    {
        var root = Node("Workman");
        var body = Node("Body", root.transform);
        var animator = Add<Animator>(body).AddClip("StartFeeling", 1f, true, "Raise", "Finish");
        var axe = Node("Axe", root.transform);
        Add<WorkmanAnimatorController>(body, "workmanAnimator", animator, "leftStep", body.transform, "rightStep", body.transform);
        // The only tool is the Axe object, which is the tool each tree asks for as NeededTool.
        Add<WorkmanItemSelector>(root, "toolTransforms", new[] { Data(typeof(WorkmanItemSelector), "ToolTransform", "GetToolType", ToolType.Axe, "ToolObject", axe) });
        // The animator controller and item selector added above are fetched back with GetComponent
        // and wired into the controller.
        Add<WorkManController>(root, "dependencyContainerSO", Dependencies, "workmanAnimator", body.GetComponent<WorkmanAnimatorController>(),
            "itemSelector", root.GetComponent<WorkmanItemSelector>(), "navAgent", Add<NavMeshAgent>(root),
            "resTarget", Node("ResTarget", root.transform, 0, 1.5f, 0).transform);
        // The scene object serves as the template, and the caller receives the prefab's component.
        return Prefab(root).GetComponent<WorkManController>();
    }

    private void BuildMarket(Transform filling)
    {
        var root = Node("Market", filling);
        Add<SphereCollider>(root, "radius", 1f);
        var bar = Node("MarketBar", root.transform, 0, 2, 0, true);
        // The market's status bar floats 2 units above it.
        var statusBar = Add<MarketStatusBar>(root, "statusBar", bar.transform, "resourceIcon", Image("BonusIcon", bar.transform),
            "bonusText", Add<TMP_Text>(Node("MarketBonus", bar.transform, 0, 0, 0, true)));
        Add<MarketController>(root, "dependencyContainerSO", Dependencies, "playerStorageSO", PlayerStorage,
            "resourcesStorageSO", resources, "gameStorageSO", gameStorage, "marketStatusBar", statusBar);
    }

    /// <summary>
    /// Each tree has four parts stacked at heights 0, 0.5, 1 and 1.5, a respawn time of 10 and one
    /// contact point 0.8 to its left.
    /// </summary>
    private void Tree(float x, float z)
    {
        var root = Node("Tree", null, x, 0, z);
        var body = Node("Body", root.transform);
        var parts = new List<Transform>();
        for (var i = 0; i < 4; i++)
        {
            parts.Add(Node("Part", body.transform, 0, i * 0.5f, 0).transform);
        }
        Add<ResourceController>(root, "respownTime", 10f, "resourceBody", body.transform,
            "contactPoints", new[] { Node("ContactPoint", root.transform, -0.8f, 0, 0).transform }, "resourceKinds", parts,
            "dependencyContainerSO", Dependencies, "resourcesStorageSO", resources, "GetResourceType", ResourceType.Wood, "NeededTool", ToolType.Axe);
    }

    private void BuildLootBox()
    {
        // The loot box stands at (-6, 0, -5) with id 2 and a reward of 20.
        var root = Node("LootBox", null, -6, 0, -5);
        var body = Node("Body", root.transform);
        Add<LootController>(root, "lootType", LootType.LootBox, "lootID", 2, "rewardValue", 20, "playerStorageSO", PlayerStorage,
            "lootBody", body.transform, "lootAnimator", Add<Animator>(body), "lootCollider", Add<SphereCollider>(root, "radius", 1f));
    }

    /// <summary>The enemy prefab: idle, chase and attack states, a hit clip on Attack.</summary>
    private EnemyController Enemy() => Prefab(EnemyObject<EnemyController>("Enemy", 0, 0, 20, 5, 5)).GetComponent<EnemyController>();

    /// <summary>
    /// Unlike the plain enemy, this one is placed in the scene directly at (-6, 0, 5), with 40 HP,
    /// 5 power and a reward of 30.
    /// </summary>
    private void BuildSpecialEnemy() => EnemyObject<SpecialEnemyController>("SpecialEnemy", -6, 5, 40, 5, 30)
        .GetComponent<SpecialEnemyController>().Set("playerStorageSO", PlayerStorage).Set("enemyID", 1);

    private GameObject EnemyObject<T>(string name, float x, float z, int hp, int power, int reward) where T : EnemyController, new()
    {
        var root = Node(name, null, x, 0, z);
        // The Enemy tag lets other code find this object by tag.
        root.tag = Tags.Enemy;
        Add<SphereCollider>(root, "radius", 0.5f);
        var body = Node("Body", root.transform);
        var animator = Add<Animator>(body).AddClip("Attack", 0.6f, false, "Raise");
        var ui = Node("EnemyUI", root.transform, 0, 2, 0, true);
        // The remain state has no actions or transitions; the owner receives it as remainState.
        var remain = ScriptableObject.CreateInstance<BehaviourState>();
        var idle = ScriptableObject.CreateInstance<BehaviourState>();
        var chase = ScriptableObject.CreateInstance<BehaviourState>();
        var attack = ScriptableObject.CreateInstance<BehaviourState>();
        // Idle until a target is held, so that the other states always have one
        idle.Set("actions", new[] { BehaviourAction.SelectTarget })
            .Set("transitions", new[] { Data<BehaviourTransition>("Decision", BehaviourDecision.CanMove, "TrueState", chase, "FalseState", remain) });
        // While chasing, CanAttack true moves to attack and false yields remain, so the chase goes
        // on.
        chase.Set("actions", new[] { BehaviourAction.SelectTarget, BehaviourAction.Move })
            .Set("transitions", new[] { Data<BehaviourTransition>("Decision", BehaviourDecision.CanAttack, "TrueState", attack, "FalseState", remain) });
        // In attack, true yields remain and attacking continues; false goes back to chase.
        attack.Set("actions", new[] { BehaviourAction.SelectTarget, BehaviourAction.Stop, BehaviourAction.Attack })
            .Set("transitions", new[] { Data<BehaviourTransition>("Decision", BehaviourDecision.CanAttack, "TrueState", remain, "FalseState", chase) });
        // The machine starts in idle. An enemy attacks the castle within 0.5, the player within
        // 1.5, and detects the player at 3.
        Add<T>(root, "dependencyContainerSO", Dependencies,
            "enemyAnimator", Add<EnemyAnimatorController>(body, "enemyAnimator", animator, "leftStep", body.transform, "rightStep", body.transform),
            "navAgent", Add<NavMeshAgent>(root), "enemyUI", ui.transform, "hpSlider", Add<Slider>(Node("EnemyHP", ui.transform, 0, 0, 0, true), "m_Value", 1f),
            "enemyBaseHP", hp, "enemyBasePower", power, "enemySpeed", 2f, "castleAttackDistance", 0.5f, "playerAttackDistance", 1.5f,
            "playerDetectDistance", 3f, "attackDuration", 1f, "rewardValue", reward, "currentState", idle, "remainState", remain);
        return root;
    }

    /// <summary>A flying resource icon of the pool.</summary>
    private ResourceMover Mover()
    {
        var root = Node("ResourceMover");
        // The curve rises from 0 to 1 at the midpoint and falls back to 0 at the end.
        Add<ResourceMover>(root, "resourceMoveCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)));
        return Prefab(root).GetComponent<ResourceMover>();
    }

    #endregion

    #region Helpers

    private static GameObject Node(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, bool ui = false)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // With worldPositionStays false, the given position is local to the parent. A null parent
        // makes a root object.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    private Transform Panel(string name, Transform canvas)
    {
        var panel = Node(name + "Panel", canvas, 0, 0, 0, true);
        // Panels start hidden. A second panel with the same name replaces the first in Panels.
        panel.SetActive(false);
        Panels[name] = panel;
        return panel.transform;
    }

    private static Image Image(string name, Transform parent) => Add<Image>(Node(name, parent, 0, 0, 0, true));

    private static GameObject Prefab(GameObject root) => Engine.MakePrefab(root);

    private static T Add<T>(GameObject go, params object[] fields) where T : Component, new() => Fill(go.AddComponent<T>(), fields);

    private static T Asset<T>(params object[] fields) where T : ScriptableObject, new() => Fill(ScriptableObject.CreateInstance<T>(), fields);

    /// <summary>
    /// The true argument allows non-public constructors, so data classes need no public one.
    /// </summary>
    private static T Data<T>(params object[] fields) where T : class => Fill((T)Activator.CreateInstance(typeof(T), true), fields);

    /// <summary>An entry of a serializable class nested in a component.</summary>
    private static object Data(Type owner, string nested, params object[] fields) =>
        Fill(Activator.CreateInstance(owner.GetNestedType(nested, BindingFlags.NonPublic), true), fields);

    private static T Named<T>(string name) where T : Object, new() => new T { name = name };

    /// <summary>
    /// Arguments are read as (name, value) pairs. An odd count throws on the missing value, and a
    /// name that is not a string fails the cast.
    /// </summary>
    private static T Fill<T>(T target, object[] fields) where T : class
    {
        for (var i = 0; i < fields.Length; i += 2)
        {
            target.Set((string)fields[i], fields[i + 1]);
        }
        return target;
    }

    #endregion
}
