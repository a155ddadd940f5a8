// The example host: starts the level so that GameManager starts the game, then plays it from
// commands (go X Z, wait S, key K, click NAME, quit), stepping the game by fixed frames, and prints
// a status block after each.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Enemy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the built level and drives the engine in fixed frames. Most commands end with at least one
/// Engine.Step, so Status reads the game after it has reacted.
/// </summary>
public class Host
{
    public readonly Level Level;

    public Host()
    {
        Level = Level.Build();
        // The level is built before Engine.Start, so every object exists when the engine starts
        // the scene.
        Engine.Start();
        // This settles the game for 0.1 s of frames. With a 0.02 s frame time that is 5 steps.
        Wait(0.1f);
    }

    /// <summary>Runs one command; false for quit.</summary>
    public bool Run(string command)
    {
        // Empty entries are dropped, so extra spaces do no harm. A blank line yields no words,
        // which makes the switch key null.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault()?.ToLowerInvariant())
        {
            case "go":
                // A missing coordinate throws IndexOutOfRangeException, and text that is not a
                // number makes float.Parse throw.
                Go(Number(words[1]), Number(words[2]));
                break;
            case "wait":
                Wait(Number(words[1]));
                break;
            case "key":
                Engine.PressKey(words[1]);
                // One step after the press lets the game read the key in a frame.
                Engine.Step();
                break;
            case "click":
                Click(words[1]);
                break;
            case "quit":
                Quit();
                // Returning false ends the read loop in Program.
                return false;
            case null:
                break;
            default:
                Console.WriteLine($"unknown command: {command}");
                break;
        }
        return true;
    }

    /// <summary>Pushes the stick toward (x, z) until the player stands within 0.3 of it, at most 30 s.</summary>
    public void Go(float x, float z)
    {
        // The 30 s limit counts game time in frame steps, not wall-clock time.
        for (var time = 0f; time < 30; time += Engine.FrameTime)
        {
            var position = Level.Player.transform.position;
            var way = new Vector2(x - position.x, z - position.z);
            // The squared distance is compared with 0.09, which is 0.3 squared, so no square root
            // is needed. If the player already stands there, the engine takes no step.
            if (way.sqrMagnitude <= 0.09f)
            {
                break;
            }
            // The direction is scaled to length 1. For example, a way of (3, 4) has a squared
            // length of 25 and becomes (0.6, 0.8).
            Level.Stick.Direction = way * (1 / MathF.Sqrt(way.sqrMagnitude));
            Engine.Step();
        }
        // The stick is released whether the target was reached or time ran out, so the player
        // stops.
        Level.Stick.Direction = Vector2.zero;
    }

    public void Wait(float seconds)
    {
        // The frame count is rounded. Less than half a frame, or a negative time, gives no steps.
        for (var frames = (int)Math.Round(seconds / Engine.FrameTime); frames > 0; frames--)
        {
            Engine.Step();
        }
    }

    public bool Click(string name)
    {
        // Buttons that share a name but are hidden are skipped. The first shown match wins.
        var button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name && Shown(b.transform));
        if (button == null || !button.interactable)
        {
            Console.WriteLine($"no button {name} to click");
            return false;
        }
        // The listeners are invoked directly, then one step lets the game react.
        button.onClick.Invoke();
        Engine.Step();
        return true;
    }

    public void Quit()
    {
        Engine.Quit();
        Engine.Unload();
    }

    /// <summary>Active, and under no zero scale.</summary>
    public static bool Shown(Transform transform)
    {
        // The walk goes from the node up to the root. A zero x or y scale on any ancestor hides
        // the node; z is not checked.
        for (var node = transform; node != null; node = node.parent)
        {
            if (node.localScale.x == 0 || node.localScale.y == 0)
            {
                return false;
            }
        }
        // activeInHierarchy also accounts for inactive parents.
        return transform.gameObject.activeInHierarchy;
    }

    public string Status()
    {
        var text = new StringBuilder();
        var player = Level.PlayerStorage.ConcretePlayer;
        text.AppendLine(Format("== time {0:F2} s, day {1}, player at {2}, panels: {3}", Time.time, player.SurvivalDays,
            Level.Player.transform.position, string.Join(" ", Level.Panels.Where(p => p.Value.activeSelf).Select(p => p.Key))));
        foreach (var label in Object.FindObjectsOfType<TMP_Text>().Where(t => t.enabled && Shown(t.transform)))
        {
            // Newlines become spaces so that each label stays on one output line.
            text.AppendLine($"text {label.name}: {label.text.Replace("\n", " ")}");
        }
        foreach (var slider in Object.FindObjectsOfType<Slider>().Where(s => Shown(s.transform)))
        {
            text.AppendLine(Format("slider {0}: {1:F2}", slider.name, slider.value));
        }
        foreach (var hex in Level.Hexes)
        {
            var data = hex.ConcreteHex;
            text.AppendLine($"hex {data.GetHexPosition} {data.GetHexType} {data.GetHexState} level {data.GetHexLevel} price {data.ZonePrice} stock {data.ZoneStockpile}");
        }
        text.Append(Format("enemies {0}, camera lens {1}", Object.FindObjectsOfType<EnemyController>().Length, Level.PlayerCamera.m_Lens.OrthographicSize));
        return text.ToString();
    }

    /// <summary>
    /// The invariant culture keeps "." as the decimal mark in the output on any locale.
    /// </summary>
    private static string Format(string format, params object[] values) => string.Format(CultureInfo.InvariantCulture, format, values);

    /// <summary>
    /// With the invariant culture, "2.5" reads as 2.5 whatever the machine's locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
