/*
 * Checks the game's rules by playing the level through the PlayTest host: the player is moved with
 * Host.Go, game time passes with Host.Wait or Until, and the tests assert on resources, hex
 * states, shown labels and bars, and static game events. Each handler added to a static event is
 * removed again through After. PlayerTests drives Player and PlayerStorage directly, with its own
 * temporary save folder, and records every ChangeResCountAction call as a (type, total) pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enemy;
using PlayerCode;
using ResourcesCode;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The rules the jobs rest on, in the level as the game joins it.</summary>
public class RuleTests : PlayTest
{
    [Fact]
    public void APaymentStopsWhenTheCoinsRunOutAndGoesOnWhenThePlayerComesBackWithMore()
    {
        // A level starts with 200 coins (see the totals in PlayerTests), so 5 are left for the
        // factory hex.
        Player.GetResource(ResourceType.Coin, 195);
        // The 5 coins go toward the hex, so its price drops from 20 to the 15 checked below.
        Host.Go(3.46f, 0);
        Host.Wait(2);
        Assert.Equal(0, Coins);
        Assert.Equal(15, Hex(1, 0).ZonePrice);

        // New coins alone don't restart the payment while the player stands still in the zone.
        Player.AddResource(ResourceType.Coin, 50);
        Host.Wait(2);
        Assert.Equal(15, Hex(1, 0).ZonePrice);
        // Leaving the zone and walking back restarts the payment, which takes the last 15 coins:
        // 50 - 15 = 35.
        Host.Go(3.46f, -6);
        OpenFactory();
        Assert.Equal(35, Coins);
    }

    [Fact]
    public void AnOpenedHexOpensItsListedNeighboursAndAnActivatorOffTheMapIsAWorldError()
    {
        // LoadingWorldError is static, so the handler is removed in After, or later tests would
        // still count into it.
        var errors = 0;
        Action error = () => errors++;
        GameManager.LoadingWorldError += error;
        After(() => GameManager.LoadingWorldError -= error);
        // The factory hex is given (0,-1) as an extra neighbour to open together with it.
        HexAt(1, 0).OpeningHexs.Add(new Vector2(0, -1));
        // (5,5) is no hex on the map, so opening the factory should raise the world error rather
        // than open (-1,0).
        HexAt(-1, 0).Set("HexActivator", new Vector2(5, 5));
        // The castle is the open neighbour of (1,-1) at x-1,y+1
        Assert.True(Level.Dependencies.GetWorldController.CheckAvailableNeighbors(new Hex().Set("GetHexPosition", new Vector2Int(1, -1))));

        OpenFactory();

        Assert.Equal(HexState.Open, Hex(0, -1).GetHexState);
        Assert.Equal(HexState.Hidden, Hex(-1, 0).GetHexState);
        Assert.True(errors > 0);
    }

    [Fact]
    public void AtLevelStartTheTutorialClosesTheStepsThatAreAlreadyMet()
    {
        // Opening both hexes and holding 3 wood meets the first tutorial steps before the restart.
        Hex(1, 0).OpenHex();
        Hex(-1, 0).OpenHex();
        Player.AddResource(ResourceType.Wood, 3);
        Restart();

        // The reload itself advances the tutorial to step 3, without any play.
        Assert.Equal(3, Player.TutorialStep);
        Assert.False(Player.IsTutorialComplite);
        Host.Go(-3.46f, 0);
        Assert.Equal(4, Player.TutorialStep);
    }

    [Fact]
    public void AWorkmanDeliversEveryUnitHeCollectsHoweverTheyFitTheReleaseBatches()
    {
        // Six units a tree: released as 1, 2 and 3
        Level.Resources.GetResource(ResourceType.Wood).Set("ResourceCount", 2);
        OpenFactory();
        // Until returns as soon as 11 arrive.
        Assert.True(Until(() => Wood >= 11, 30));
        // The extra two seconds let the last batch land, and the total must then be exactly 12, so
        // no unit is lost or delivered twice.
        Host.Wait(2);
        Assert.Equal(12, Wood);
    }

    [Fact]
    public void AnInvasionStopsACollectingWorkmanHidesHimAtTheFactoryAndFreesHisTree()
    {
        OpenFactory();
        Host.Go(3, -5);
        var workman = All<WorkManController>().Single();
        var trees = All<ResourceController>();
        // Waits until the workman stands within 0.3 of some tree's contact point, that is, while
        // he is collecting.
        Assert.True(Until(() => trees.Any(t => Vector3.Distance(workman.transform.position, t.ContactPoint.position) < 0.3f), 30));
        Host.Wait(0.1f);

        GameManager.StartInvasionAction?.Invoke();
        Host.Wait(5);
        // A scale near zero is how a hidden workman is checked.
        Assert.True(workman.transform.localScale.x < 0.01f);
        Assert.True(Vector3.Distance(workman.transform.position, All<FactoryController>().Single().WorkmanShowPosition.position) < 0.3f);
        // Every tree must be Available again, so none is left reserved by the stopped workman.
        Assert.All(trees, t => Assert.Equal(ResourceState.Available, t.GetResourceState));
    }

    [Fact]
    public void AResourceViewerFollowsACountThatChangesMidSlideAndLeavesNoHandlerBehind()
    {
        Host.Wait(1);
        Player.AddResource(ResourceType.Wood, 2);
        Host.Wait(1);
        // The count comes back while the viewer slides out
        Player.GetResource(ResourceType.Wood, 2);
        Host.Wait(0.1f);
        Player.AddResource(ResourceType.Wood, 1);
        Host.Wait(1);
        Assert.Equal("1", Text("Wood"));

        Player.GetResource(ResourceType.Wood, 1);
        Host.Wait(1);
        // and runs out while it slides in
        Player.AddResource(ResourceType.Wood, 1);
        Host.Wait(0.1f);
        Player.GetResource(ResourceType.Wood, 1);
        Host.Wait(1);
        Assert.Null(Text("Wood"));

        Restart();
        // After the restart the old viewers are destroyed, and Unity's overloaded == reports a
        // destroyed object as null, so this finds any handler left on the static event.
        Assert.DoesNotContain(Player.ChangeResCountAction.GetInvocationList(), d => d.Target is ResourceViewer viewer && viewer == null);
    }

    [Fact]
    public void AnEnemysStatsGrowWithTheDaysAndItTurnsFromTheCastleToAPlayerWithinReach()
    {
        var hits = new List<int>();
        Action<int> hit = hits.Add;
        // DamageAction is static; the handler is removed in After.
        PlayerController.DamageAction += hit;
        After(() => PlayerController.DamageAction -= hit);
        // Two finished periods raise the survival days from 1 to 3, the 3 in the expected damage.
        Player.FinishPeriod();
        Player.FinishPeriod();
        var enemy = Object.Instantiate(Level.Enemies.GetConcreteEnemy(EnemyType.Warrior), new Vector3(0, 0, 5), Quaternion.identity, null);
        Level.Dependencies.GetWorldController.AddEnemy(enemy);
        var agent = enemy.GetComponent<NavMeshAgent>();

        Host.Wait(1);
        // With no player near, the enemy heads for the castle's nearest contact point, (0,0,1.5).
        Assert.Equal(new Vector3(0, 0, 1.5f), agent.destination);
        enemy.TakeDamage(13);
        // 13 damage leaves the bar at 0.5, so this warrior has 26 health on day 3.
        Assert.Equal(0.5f, Assert.Single(Bars("EnemyHP")).value);

        Host.Go(0, 4);
        Assert.True(Until(() => hits.Count > 0, 5));
        // 5 + (int)(3 * 0.1 * 5) = 5 + (int)1.5 = 6.
        Assert.Equal(5 + (int)(3 * 0.1f * 5), hits[0]);
    }

    [Fact]
    public void AnInvasionTurretHitsAWalkingEnemyWithItsPowerPlusTheCastleLevel()
    {
        GameManager.StartInvasionAction?.Invoke();
        var enemy = Object.Instantiate(Level.Enemies.GetConcreteEnemy(EnemyType.Warrior), new Vector3(4.5f, 0, 3), Quaternion.identity, null);
        Level.Dependencies.GetWorldController.AddEnemy(enemy);
        Host.Wait(0.5f);
        // A speed above 1 shows the enemy is walking before the turret fires.
        Assert.True(enemy.Velocity.magnitude > 1);

        // The bar is first shown once the enemy is hit.
        Assert.True(Until(() => Bars("EnemyHP").Length > 0, 5));
        Assert.Contains("[sound] TurretShot", Output.ToString());
        // One shot takes 5 + 2 = 7 of the 22 health, so the bar reads 15/22.
        Assert.Equal((22f - 5 - 2) / 22, Assert.Single(Bars("EnemyHP")).value);
    }

    [Fact]
    public void CastleContactPointsAreTakenNearestFirstAndFreedAgain()
    {
        // Four requests from (0,0,10) take every free point; the first is the one nearest that
        // position.
        var points = Enumerable.Range(0, 4).Select(_ => Level.Castle.GetFreeCP(new Vector3(0, 0, 10))).ToList();
        Assert.Equal(new Vector3(0, 0, 1.5f), points[0].Item1.position);
        Assert.Equal(4, points.Select(p => p.Item1).Distinct().Count());
        // With all points taken, both parts of the pair are null.
        var (none, free) = Level.Castle.GetFreeCP(Vector3.zero);
        Assert.Null(none);
        Assert.Null(free);

        // Item2 frees its point, so the next request gets that same point back.
        points[2].Item2();
        Assert.Same(points[2].Item1, Level.Castle.GetFreeCP(new Vector3(0, 0, 10)).Item1);
    }

    [Fact]
    public void TheCastleFallsOnceWhenItsHealthRunsOutAndIsFullAgainAtTheNextInvasion()
    {
        var falls = 0;
        Action fall = () => falls++;
        GameManager.GameFallAction += fall;
        After(() => GameManager.GameFallAction -= fall);

        // 499 damage is not enough for the castle to fall.
        CastleController.DamageCastleAction(499);
        Assert.Equal(0, falls);
        // The invasion restores full health, so another 499 again causes no fall.
        GameManager.StartInvasionAction?.Invoke();
        CastleController.DamageCastleAction(499);
        Assert.Equal(0, falls);
        CastleController.DamageCastleAction(1);
        // The castle falls on the 500th point of damage; the further 10 must not raise the event a
        // second time.
        CastleController.DamageCastleAction(10);
        Assert.Equal(1, falls);
        Assert.True(Level.Panels["LevelResult"].activeSelf);
    }

    [Fact]
    public void TheUpgradeButtonWantsTheCoinsOfItsPriceWhenThePlayerComesIn()
    {
        OpenFactory();
        Player.GetResource(ResourceType.Coin, 100);
        // Going away and coming back makes the button read its price again when the player enters.
        Host.Go(3.46f, -4);
        Host.Go(3.46f, 0);
        Host.Wait(0.5f);

        Assert.Equal("100", Text("UpgradeCost"));
        // 200 - 20 for the hex - 100 leaves 80, below the price of 100, so the click fails and the
        // level stays 1.
        Assert.False(Host.Click("Upgrade"));
        Assert.Equal(1, Hex(1, 0).GetHexLevel);
    }
}

/// <summary>The player's own rules, without a level.</summary>
public class PlayerTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "hex-tests-" + Guid.NewGuid().ToString("N"));
    private readonly List<(ResourceType, int)> totals = new List<(ResourceType, int)>();

    public PlayerTests()
    {
        // Saves go under persistentDataPath, so each test gets a fresh folder, deleted again in
        // Dispose.
        Application.persistentDataPath = folder;
        // ChangeResCountAction is static, so it is unsubscribed in Dispose.
        Player.ChangeResCountAction += Changed;
    }

    public void Dispose()
    {
        Player.ChangeResCountAction -= Changed;
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    private void Changed(ResourceType _type, int _total) => totals.Add((_type, _total));

    [Fact]
    public void ResourcesAreWithdrawnUpToWhatIsHeldCountedInTotalsAndAMissingTypeIsNone()
    {
        var player = new Player();
        totals.Clear();
        player.AddResource(ResourceType.Wood, 5);
        // Asking for 8 wood when 5 are held returns only 5 and leaves 0.
        Assert.Equal(5, player.GetResource(ResourceType.Wood, 8));
        // A new player holds 200 coins, so taking 3 reports a total of 197.
        Assert.Equal(3, player.GetResource(ResourceType.Coin, 3));

        // With the list cleared, every resource type is missing.
        player.PlayerResources.Clear();
        Assert.Equal(0, player.HaveResources(ResourceType.Wood));
        // Taking a missing type returns 0 and still reports a total of 0, the fourth entry of
        // totals.
        Assert.Equal(0, player.GetResource(ResourceType.Wood, 2));
        // Adding a missing type starts its count anew, giving the last entry, (Coin, 4).
        player.AddResource(ResourceType.Coin, 4);
        Assert.Equal(4, player.GetCoinInfo());
        Assert.Equal(new[] { (ResourceType.Wood, 5), (ResourceType.Wood, 0), (ResourceType.Coin, 197), (ResourceType.Wood, 0), (ResourceType.Coin, 4) }, totals);
    }

    [Fact]
    public void APlayerIsSavedAndLoadedWithItsHexesResourcesEventsAndProgress()
    {
        var storage = ScriptableObject.CreateInstance<PlayerStorage>();
        // Loading with no save file gives a new player with 200 coins.
        storage.LoadPlayer();
        var player = storage.ConcretePlayer;
        Assert.Equal(200, player.GetCoinInfo());
        var hex = new Hex().Set("GetHexPosition", new Vector2Int(-1, 2)).Set("GetHexType", HexType.Market);
        hex.OpenHex();
        hex.UpgradeHex();
        hex.ZoneStockpile = 4;
        player.AddHexInfo(hex);
        player.AddResource(ResourceType.Wood, 7);
        player.CloseEvent(2);
        player.FinishTutorialStep();
        player.FinishPeriod();
        player.IsSoundOn = false;
        storage.SavePlayer();

        storage.LoadPlayer();
        var loaded = storage.ConcretePlayer;
        // Loading builds a new Player object instead of returning the saved one.
        Assert.NotSame(player, loaded);
        var loadedHex = Assert.Single(loaded.Hexs);
        Assert.Equal((new Vector2Int(-1, 2), HexType.Market, HexState.Open, 1, 4),
            (loadedHex.GetHexPosition, loadedHex.GetHexType, loadedHex.GetHexState, loadedHex.GetHexLevel, loadedHex.ZoneStockpile));
        // Coins come before wood, in the order the resources are held.
        Assert.Equal(new[] { 200, 7 }, loaded.PlayerResources.Select(r => r.ResourceCount));
        Assert.Equal(new[] { 2 }, loaded.PastEvents);
        // One FinishTutorialStep moves the step from 0 to 1, and one FinishPeriod moves the days
        // from 1 to 2.
        Assert.Equal((1, 2, false), (loaded.TutorialStep, loaded.SurvivalDays, loaded.IsSoundOn));
        Assert.True(loaded.HaveBuilding(HexType.Market));
    }
}
