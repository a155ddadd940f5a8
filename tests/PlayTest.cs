using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayerCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The game's events are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's level through its host, with a save folder of its own, and plays it as a
/// player would. What the devices print is kept in Output.
/// </summary>
public abstract class PlayTest : IDisposable
{
    private static readonly TextWriter Console0 = Console.Out;
    private readonly string folder = Path.Combine(Path.GetTempPath(), "hex-tests-" + Guid.NewGuid().ToString("N"));
    private readonly List<Action> cleanups = new List<Action>();
    protected readonly StringWriter Output = new StringWriter();
    protected Host Host;

    protected PlayTest()
    {
        Application.persistentDataPath = folder;
        Console.SetOut(Output);
        Host = new Host();
    }

    public void Dispose()
    {
        cleanups.ForEach(cleanup => cleanup());
        Engine.Unload();
        Console.SetOut(Console0);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    protected Level Level => Host.Level;
    protected Player Player => Level.PlayerStorage.ConcretePlayer;
    protected int Coins => Player.HaveResources(ResourceType.Coin);
    protected int Wood => Player.HaveResources(ResourceType.Wood);
    protected float Lens => Level.PlayerCamera.m_Lens.OrthographicSize;

    protected HexController HexAt(int q, int r) => Level.Hexes.First(h => h.ConcreteHex.GetHexPosition == new Vector2Int(q, r));
    protected Hex Hex(int q, int r) => HexAt(q, r).ConcreteHex;

    /// <summary>The text of the shown label of that name, or null.</summary>
    protected static string Text(string name) =>
        Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.name == name && Host.Shown(t.transform))?.text;

    protected static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

    /// <summary>The shown sliders of that name.</summary>
    protected static Slider[] Bars(string name) => All<Slider>().Where(s => s.name == name && Host.Shown(s.transform)).ToArray();

    /// <summary>Lets frames pass until the condition holds, at most the given game time.</summary>
    protected static bool Until(Func<bool> condition, float seconds)
    {
        for (var time = 0f; time < seconds; time += Engine.FrameTime)
        {
            if (condition())
            {
                return true;
            }
            Engine.Step();
        }
        return condition();
    }

    /// <summary>Runs when the test ends: a test that subscribes to a static game event unsubscribes here.</summary>
    protected void After(Action cleanup) => cleanups.Add(cleanup);

    /// <summary>Quits (the game saves) and starts again from the save.</summary>
    protected void Restart()
    {
        Host.Quit();
        Host = new Host();
    }

    protected void OpenFactory()
    {
        Host.Go(3.46f, 0);
        Assert.True(Until(() => Hex(1, 0).GetHexState == HexState.Open, 5));
    }

    /// <summary>Plays the tutorial's first four steps and walks to the factory bar.</summary>
    protected void PlayTutorialToUpgrade()
    {
        OpenFactory();
        Assert.True(Until(() => Player.TutorialStep == 2, 60));
        Host.Go(-3.46f, 0);
        Assert.True(Until(() => Player.TutorialStep == 4, 10));
        Host.Go(3.46f, 0);
        Host.Wait(0.5f);
    }

    protected void PlayTutorial()
    {
        PlayTutorialToUpgrade();
        Assert.True(Host.Click("Upgrade"));
    }
}
