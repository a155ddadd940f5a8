/*
 * Each test plays one job of the example level through the PlayTest base and checks the result
 * against resources, hex states and levels, on-screen texts and bars, and the console output.
 * Tests drive the level with Host calls and wait on conditions with Until, and every such wait is
 * asserted to succeed before the state it leads to is checked. Several tests subscribe to static
 * game events (coin changes, periods, castle hits) and hand the matching unsubscribe to After.
 * Shared helpers such as OpenFactory and PlayTutorial bring the level to a later stage before a
 * test's own steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Enemy;
using Environment;
using PlayerCode;
using ResourcesCode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>One test a job, each playing the example's level as a player would.</summary>
public class JobTests : PlayTest
{
    /// <summary>
    /// Signed change of the coin total at each coin event recorded by CountCoins: payments are
    /// negative, rewards positive.
    /// </summary>
    private readonly List<int> coinChanges = new List<int>();

    /// <summary>
    /// The local last is captured by the handler, so each entry is the difference from the previous
    /// coin event, e.g. totals 200, 199, 197 record -1 and -2. The starting point is Coins at the
    /// time of the call, so this must run before the steps being measured. Other resource types
    /// leave last unchanged.
    /// </summary>
    private void CountCoins()
    {
        var last = Coins;
        void Changed(ResourceType _type, int _total)
        {
            if (_type == ResourceType.Coin)
            {
                coinChanges.Add(_total - last);
                last = _total;
            }
        }
        Player.ChangeResCountAction += Changed;
        // The handler is static, so it is removed through After to keep it out of later tests.
        After(() => Player.ChangeResCountAction -= Changed);
    }

    [Fact]
    public void StartsOnTheMainPanelWithTheTutorialsFirstPriceOnly()
    {
        Assert.Equal(new[] { "Main" }, Level.Panels.Where(p => p.Value.activeSelf).Select(p => p.Key));
        Assert.Equal("200", Text("Coins"));
        Assert.Equal(new[] { HexState.Open, HexState.Available, HexState.Hidden, HexState.Hidden, HexState.Open },
            Level.Hexes.Select(h => h.ConcreteHex.GetHexState));
        Assert.Equal(2, Hex(0, 0).GetHexLevel);
        Assert.Equal("20", Text("Price (1,0)"));
        // Null means no price text is shown, so only the hex at (1,0) offers a price at the start.
        Assert.Null(Text("Price (-1,0)"));
        Assert.Null(Text("Price (0,-1)"));
    }

    [Fact]
    public void OpeningAHexPaysInDoublingChunksStopsOutOfReachAndGoesOnFromTheRest()
    {
        // Counting starts before the first payment, so the doubling check below sees every chunk.
        CountCoins();
        var priceText = All<TMPro.TMP_Text>().Single(t => t.name == "Price (1,0)");
        var prices = new List<string> { priceText.text };

        Host.Go(3.46f, -1.5f);
        Host.Go(3.46f, -6f);
        // Read right after leaving; after the two-second wait it must be unchanged, so paying
        // stops once the player leaves.
        var rest = Hex(1, 0).ZonePrice;
        Host.Wait(2);
        // Some but not all of the price of 20 was paid on the first visit.
        Assert.InRange(rest, 1, 19);
        Assert.Equal(rest, Hex(1, 0).ZonePrice);
        Assert.Equal(HexState.Available, Hex(1, 0).GetHexState);

        Host.Go(3.46f, 0);
        Assert.True(Until(() =>
        {
            // Records each distinct price text, so the decreasing check below covers every shown
            // step.
            if (prices.Last() != priceText.text) prices.Add(priceText.text);
            return Hex(1, 0).GetHexState == HexState.Open && priceText.text == "0";
        }, 10));

        var paid = coinChanges.Select(c => -c).ToList();
        // IndexOf(1, 1) finds the second payment of 1, where the doubling restarts on the second
        // visit. With a rest of 13, paid could be 1, 2, 4 then 1, 2, 4, 6.
        var second = paid.Skip(paid.IndexOf(1, 1)).ToList();
        Assert.Equal(new[] { 1, 2, 4, 8, 16 }.Take(paid.Count - second.Count), paid.Take(paid.Count - second.Count));
        // The last chunk of the second visit is left out, as it may be smaller: in the example it
        // is 6, not 8.
        Assert.Equal(new[] { 1, 2, 4, 8, 16 }.Take(second.Count - 1), second.Take(second.Count - 1));
        Assert.Equal(rest, second.Sum());
        // 200 at the start minus the price of 20.
        Assert.Equal(180, Coins);
        // Ordering by the parsed numbers must give the recorded order, so the shown price never
        // rises.
        Assert.Equal(prices.OrderByDescending(int.Parse), prices);
        Assert.True(prices.Count > 2);
        Assert.Equal(HexState.Available, Hex(-1, 0).GetHexState);
    }

    [Fact]
    public void WorkmenFillTheFactoryFromTreesThatGrowBack()
    {
        OpenFactory();
        Host.Go(3, -5);
        var trees = All<ResourceController>();
        var workman = All<WorkManController>().Single();
        bool atTree = false, usedUp = false, grownBack = false;
        Assert.True(Until(() =>
        {
            atTree |= trees.Any(t => Vector3.Distance(workman.transform.position, t.ContactPoint.position) < 0.3f);
            // Evaluated before usedUp is updated, so the poll that first sees a tree used up
            // cannot also count it as grown back.
            grownBack |= usedUp && trees.All(t => t.GetResourceState != ResourceState.Unavailable);
            usedUp |= trees.Any(t => t.GetResourceState == ResourceState.Unavailable);
            return Hex(1, 0).ZoneStockpile == 10 && grownBack;
        }, 120));
        Assert.True(atTree);
        Assert.Contains("[sound] Axe", Output.ToString());
        Assert.Equal("10", Text("FactoryStock"));
        // After a further wait the stock is still 10, so it does not grow past that amount.
        Host.Wait(10);
        Assert.Equal(10, Hex(1, 0).ZoneStockpile);
    }

    [Fact]
    public void InTheFactoryZoneTheStockFliesToThePlayer()
    {
        OpenFactory();
        Host.Go(3, -5);
        // Waits for some stock and records it, as the amount at that moment is what the player
        // should collect.
        Assert.True(Until(() => Hex(1, 0).ZoneStockpile >= 5, 60));
        var stock = Hex(1, 0).ZoneStockpile;

        Host.Go(3.46f, 0);
        Assert.True(Until(() => Wood >= stock, 10));
        Assert.Equal(0, Hex(1, 0).ZoneStockpile);
        Assert.Equal(Wood.ToString(), Text("Wood"));
    }

    [Fact]
    public void TheMarketBuysTheWoodAtTheBonusRate()
    {
        OpenFactory();
        Assert.True(Until(() => Player.TutorialStep == 2, 60));
        Host.Go(1.5f, -2.5f);
        Host.Wait(2);
        int coins = Coins, wood = Wood;
        Assert.True(wood > 3);

        Host.Go(-3.46f, 0);
        Assert.True(Until(() => Wood == 0, 5));
        // Opening the hex at (-1,0) costs 10, and each wood sells for 3: with 180 coins and 5 wood
        // the result is 180 - 10 + 15 = 185.
        Assert.Equal(coins - 10 + 3 * wood, Coins);
        Host.Wait(0.5f);
        Assert.Equal("x3", Text("MarketBonus"));
    }

    [Fact]
    public void UpgradingTakesThePriceRaisesTheLevelAndAddsAWorkmanUntilTheCastleIsTooLow()
    {
        PlayTutorialToUpgrade();
        Assert.Equal("100", Text("UpgradeCost"));
        // At level 1 no castle level is required for the upgrade.
        Assert.Null(Text("CastleLevelNeeded"));
        var coins = Coins;

        Assert.True(Host.Click("Upgrade"));

        Assert.Equal(coins - 100, Coins);
        Assert.Equal(2, Hex(1, 0).GetHexLevel);
        Assert.Equal("Sawmill LV 2", Text("FactoryLevel").Replace("\n", " "));
        Assert.Equal(2, All<WorkManController>().Length);
        // The next upgrade needs castle level 3, so its cost is hidden and the button no longer
        // works.
        Assert.Equal("LV 3", Text("CastleLevelNeeded"));
        Assert.Null(Text("UpgradeCost"));
        Assert.False(Host.Click("Upgrade"));
    }

    [Fact]
    public void TheTutorialClosesItsFiveStepsAndTheLastStartsDayOne()
    {
        var periods = 0;
        Action period = () => periods++;
        GameManager.StartPeriodAction += period;
        After(() => GameManager.StartPeriodAction -= period);

        OpenFactory();
        Assert.Equal(1, Player.TutorialStep);
        Assert.True(Until(() => Player.TutorialStep == 2, 60));
        Assert.True(Wood > 3);
        Assert.Equal("10", Text("Price (-1,0)"));
        Host.Go(-3.46f, 0);
        Assert.True(Until(() => Player.TutorialStep == 4, 10));
        Assert.Equal(0, Wood);
        // No period starts before the last tutorial step.
        Assert.Equal(0, periods);
        Host.Go(3.46f, 0);
        Host.Wait(0.5f);
        Assert.True(Host.Click("Upgrade"));

        Assert.Equal(5, Player.TutorialStep);
        Assert.True(Player.IsTutorialComplite);
        Assert.Equal(1, periods);
        Assert.Equal(1, Player.SurvivalDays);
        Assert.Equal("30", Text("Price (0,-1)"));
        // Single also asserts that exactly one level_end line was logged.
        var end = Output.ToString().Split('\n').Single(l => l.StartsWith("[analytics] level_end"));
        Assert.Contains("\"game_mode\":\"tutorial\"", end);
        // The seconds since the tutorial started, which this test plays in well under a minute
        Assert.InRange(int.Parse(Regex.Match(end, "\"time\":\"(\\d+)\"").Groups[1].Value), 0, 60);
    }

    [Fact]
    public void TheDayEndsInAnInvasionFromThePortalAndDayTwoBeginsThroughThePrepareStep()
    {
        var prepared = 0;
        Action prepare = () => prepared++;
        GameManager.PreparePeriodAction += prepare;
        After(() => GameManager.PreparePeriodAction -= prepare);
        PlayTutorial();
        Host.Go(1.5f, -2.5f);
        // One prepare step has already happened by the end of the tutorial.
        Assert.Equal(1, prepared);
        Assert.Equal(12, Lens);

        // Lens going from 12 to 10 marks the end of the day.
        Assert.True(Until(() => Lens == 10, 185));
        Assert.True(Time.time > 195);
        var portal = new Vector3(0, 0, 6);
        Assert.True(Until(() => All<EnemyController>().Any(e => !(e is SpecialEnemyController)), 5));
        // The first regular enemy appears within 0.5 of the portal point.
        Assert.True(Vector3.Distance(All<EnemyController>().First(e => !(e is SpecialEnemyController)).transform.position, portal) < 0.5f);

        Assert.True(Until(() => Player.SurvivalDays == 2, 65));
        // Day two restores Lens to 12 and goes through a second prepare step.
        Assert.Equal(12, Lens);
        Assert.Equal(2, prepared);
        Assert.Contains("[analytics] level_end {\"level_number\":\"1\",\"result\":\"win\"", Output.ToString());
        // Within a second of day two, only special enemies remain.
        Assert.True(Until(() => All<EnemyController>().All(e => e is SpecialEnemyController), 1));
    }

    [Fact]
    public void TurretsThePlayerAndEnemiesFightAndAKilledEnemyPaysTheCoinsItDrops()
    {
        CountCoins();
        var castleHits = 0;
        Action<int> castleHit = _damage => castleHits++;
        CastleController.DamageCastleAction += castleHit;
        After(() => CastleController.DamageCastleAction -= castleHit);
        // Assert.Single fails unless exactly one PlayerHP bar exists.
        float PlayerHP() => Assert.Single(Bars("PlayerHP")).value;

        // The player hits the enemy in front of it and is hit back
        Host.Go(-5, 4);
        Assert.True(Until(() => All<SpecialEnemyController>().Length == 0, 30));
        Assert.True(PlayerHP() < 1);
        // A gain of 30 is the coin reward for the killed enemy.
        Assert.True(Until(() => coinChanges.Contains(30), 5));
        Assert.Contains("[sound] PlayerAttack", Output.ToString());
        Assert.Contains("[particle] EnemyHit", Output.ToString());

        // With its back to the invasion, the player falls and is back at the spawn with full HP
        PlayTutorial();
        Host.Go(1.5f, -2.5f);
        Assert.True(Until(() => Lens == 10, 185));
        var lowest = 1f;
        Assert.True(Until(() =>
        {
            // The lowest HP is kept across polls, so a drop below 0.2 and the later return to full
            // are both seen even when they fall in different polls.
            lowest = Math.Min(lowest, PlayerHP());
            return lowest < 0.2f && PlayerHP() == 1 && castleHits > 0;
        }, 55));
        // After falling the player is placed back at the spawn point.
        Assert.Equal(Level.Dependencies.PlayerSpownPosition.position, Level.Player.transform.position);
        var output = Output.ToString();
        Assert.Contains("[sound] TurretShot", output);
        Assert.Contains("[particle] ProjectileHit", output);
        Assert.Contains("[sound] EnemyAttack", output);
    }

    [Fact]
    public void TheFallShowsTheBestResultAndPlayAgainStartsFromTheMapsStartState()
    {
        PlayTutorial();
        Host.Go(8, -4);
        Assert.True(Until(() => Level.Panels["LevelResult"].activeSelf, 500));
        Assert.Equal($"{Level.Dependencies.BestResult} days", Text("Result"));
        Assert.True(Level.Dependencies.BestResult >= 1);
        // The player's opened hexes are cleared at the fall.
        Assert.Empty(Player.Hexs);
        // The button does not respond at once; the helper waits 1.5 seconds before clicking.
        Assert.False(Host.Click("PlayAgain"));
        PlayAgainFromTheStartState();

        // The second fall, after the factory is opened again, restores the map again
        OpenFactory();
        Host.Go(8, -4);
        Assert.True(Until(() => Level.Panels["LevelResult"].activeSelf, 500));
        PlayAgainFromTheStartState();
        // No exception was logged over both falls.
        Assert.DoesNotContain("[exception]", Output.ToString());
    }

    /// <summary>
    /// Checks the start state: only the main panel is shown, the hex states and levels are as at
    /// the first start, the stock is empty, the price is 20, it is day 1 and Lens is 12.
    /// </summary>
    private void PlayAgainFromTheStartState()
    {
        Host.Wait(1.5f);
        Assert.True(Host.Click("PlayAgain"));
        Host.Wait(0.1f);
        Assert.Equal(new[] { "Main" }, Level.Panels.Where(p => p.Value.activeSelf).Select(p => p.Key));
        Assert.Equal(new[] { HexState.Open, HexState.Available, HexState.Hidden, HexState.Hidden, HexState.Open },
            Level.Hexes.Select(h => h.ConcreteHex.GetHexState));
        Assert.Equal(new[] { 2, 1, 1, 1, 1 }, Level.Hexes.Select(h => h.ConcreteHex.GetHexLevel));
        Assert.Equal(0, Hex(1, 0).ZoneStockpile);
        Assert.Equal(20, Hex(1, 0).ZonePrice);
        Assert.Equal(1, Player.SurvivalDays);
        Assert.Equal(12, Lens);
    }

    [Fact]
    public void TheSpecialEnemyAndTheLootBoxRewardOnceAndAreGoneAtLaterStarts()
    {
        Host.Go(-5, 4);
        Assert.True(Until(() => All<SpecialEnemyController>().Length == 0, 30));
        // 200 at the start plus 30 for the special enemy.
        Assert.True(Until(() => Coins == 230, 5));
        Host.Go(-5.5f, -4.5f);
        // The loot box adds 20 more and is removed once taken.
        Assert.True(Until(() => All<LootController>().Length == 0 && Coins == 250, 10));
        Assert.Equal(new[] { 1, 2 }, Player.PastEvents);

        Restart();
        Host.Wait(1);
        Assert.Empty(All<SpecialEnemyController>());
        Assert.Empty(All<LootController>());
        Host.Go(-5.5f, -4.5f);
        Host.Wait(5);
        // Neither the enemy nor the loot is back after the restart, so the coins stay at 250.
        Assert.Equal(250, Coins);
    }

    [Fact]
    public void QuittingSavesAndANewStartGoesOnFromTheSave()
    {
        OpenFactory();
        Host.Go(3, -5);
        // A saved hex that the scene no longer has is passed over
        Player.AddHexInfo(new Hex().Set("GetHexPosition", new Vector2Int(5, 5)));
        Restart();

        // 200 minus the price of 20 paid before quitting.
        Assert.Equal("180", Text("Coins"));
        Assert.Equal(HexState.Open, Hex(1, 0).GetHexState);
        Assert.Equal(HexState.Available, Hex(-1, 0).GetHexState);
        Assert.Equal(1, Player.TutorialStep);
        Assert.Single(All<WorkManController>());
        Assert.Equal(new[] { "Main" }, Level.Panels.Where(p => p.Value.activeSelf).Select(p => p.Key));
    }

    [Fact]
    public void KeysOAndPHideAndShowTheBarsAndTheDevicesPrint()
    {
        PlayTutorial();
        Host.Go(1.5f, -2.5f);
        // Waits for at least two regular enemies, so that enemy bars exist for the key checks.
        Assert.True(Until(() => All<EnemyController>().Count(e => !(e is SpecialEnemyController)) >= 2, 200));

        Host.Run("key P");
        Assert.NotEmpty(Bars("PlayerHP"));
        Assert.NotEmpty(Bars("EnemyHP"));
        Assert.NotNull(Text("FactoryStock"));
        Host.Run("key O");
        // Key O hides the player and enemy bars and the stock text; key P shows them again.
        Assert.Empty(Bars("PlayerHP"));
        Assert.Empty(Bars("EnemyHP"));
        Assert.Null(Text("FactoryStock"));
        Host.Run("key P");
        Assert.NotEmpty(Bars("EnemyHP"));
        Assert.NotNull(Text("FactoryStock"));

        var output = Output.ToString();
        Assert.Contains("[sound] OpenHex", output);
        Assert.Contains("[analytics] level_start {\"level_number\":\"1\",\"game_mode\":\"tutorial\"}", output);
    }
}
