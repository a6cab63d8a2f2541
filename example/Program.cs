// The example host's start: plays a script of held keys through the game's scenes and prints a trace.
// Usage: dotnet run --project example -- SCRIPT [--save DIR] [--editor]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static partial class Example
{
    public static int Main(string[] args)
    {
        string script = null, save = Path.Combine(Path.GetTempPath(), "runner-save");
        bool editor = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--save") save = args[++i];
            else if (args[i] == "--editor") editor = true;
            else script = args[i];
        }
        if (script == null)
        {
            Console.Error.WriteLine("usage: Example SCRIPT [--save DIR] [--editor]");
            return 2;
        }
        Setup(save, editor);
        var trace = new Trace();
        Host.LoadScene("NewMenu/NewMenu");
        foreach (var line in File.ReadAllLines(script).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Input.SetKeys(words.Skip(1).Where(k => k != "-").Select(k => Enum.Parse<KeyCode>(k)).ToList());
            for (int f = int.Parse(words[0]); f > 0; f--)
            {
                Host.Step();
                trace.Frame();
            }
        }
        trace.Summary();
        return Host.Errors.Count == 0 ? 0 : 1;
    }
}

/// <summary>Prints what changed after each frame, a status line every 60 frames, and the saved figures at the end.</summary>
public class Trace
{
    string scene;
    Talky.TalkyState? state;
    bool dead, ended, paused;
    int passed;
    readonly HashSet<string> played = new HashSet<string>();

    static void Print(string text) => Console.WriteLine("[" + Host.FrameCount + "] " + text);

    public void Frame()
    {
        var now = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (now != scene)
        {
            scene = now;
            passed = 0;
            Print("scene " + scene);
            if (scene.Contains("/") && !scene.StartsWith("NewMenu")) played.Add(scene);
        }
        var player = Player.Get();
        var talky = player != null ? player.talky : null;
        if (talky && talky.State != state)
        {
            state = talky.State;
            Print("talky " + state);
        }
        if (player)
        {
            if (player.dead != dead) Print((dead = player.dead) ? "hero dies at " + Position(player) : "hero respawns at " + Position(player));
            int n = player.checkpoints.Count(c => c && c.transform.position.x <= player.transform.position.x);
            if (n > passed && !player.dead) Print("checkpoint " + n + " of " + player.checkpoints.Count + " passed, banked " + player.BankedPoints);
            passed = n;
            if (player.LevelEnded != ended) { ended = player.LevelEnded; if (ended) Print("level ended with " + player.BankedPoints + " atoms"); }
        }
        if (Player.Paused != paused) { paused = Player.Paused; Print(paused ? "pause menu opens" : "pause menu closes"); }
        if (Host.FrameCount % 60 == 0)
            Print("status scene=" + scene + " talky=" + (talky ? talky.State.ToString() : "-") + (player ? " hero=" + Position(player) + " banked=" + player.BankedPoints + " current=" + player.CurrentPoints + " deaths=" + player.DeathCount : "") + " paused=" + Player.Paused);
    }

    static string Position(Player p) => p.transform.position.x.ToString("F1") + "," + p.transform.position.y.ToString("F1");

    public void Summary()
    {
        Console.WriteLine("saved progress:");
        foreach (var level in Talky.Talkies.SelectMany(t => t.Levels))
        {
            int coins = GameState.Instance.CoinCount(level, false), deaths = GameState.Instance.DeathCount(level);
            bool beaten = GameState.Instance.Beaten(level, false);
            if (played.Contains(level.FullName) || beaten || coins > 0 || deaths > 0)
                Console.WriteLine("  " + level.FullName + ": beaten=" + beaten + " atoms=" + coins + "/" + level.TotalCoins + " deaths=" + deaths
                    + (GameState.Instance.GetCurrent(level.WorldName, false) == level.FullName ? " (current)" : ""));
        }
    }
}
