// Test helper: starts the example host's world in a fresh save folder and drives it frame by frame.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Run
{
    public static string Save;

    /// <summary>A new run: the example's data, prefabs and scenes, fresh save folder and the game's statics as at start.</summary>
    public static void Start(string scene = "NewMenu/NewMenu", bool editor = false, string save = null)
    {
        Save = save ?? Path.Combine(Path.GetTempPath(), "runner-tests", Guid.NewGuid().ToString("N"));
        // A new run reads the saved game from the folder again, as a new process would.
        typeof(GameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // The online service stand-in keeps its boards for the whole process; a run in a new save folder starts
        // with empty boards, so no other test's score shows up in it.
        if (save == null)
            ((System.Collections.IList)typeof(Social).GetField("scores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Example.Setup(Save, editor);
        Player.Paused = Player.pauseRequest = false;
        BasicLevelSelect.Continuing = true;
        MenuCam.Mode = GameMode.Normal;
        MenuCam.Playing = MenuCam.UnlockEverything = false;
        MenuCam.NewUnlock = MenuCam.CurrentWorld = null;
        MenuCam.FinishedWorlds = new bool[3];
        Talky.talkies = null;
        Talky.CurrentWorld = null;
        Talky.LevelNames = null;
        Talky.Thresholds = null;
        Talky.WorldTitles = null;
        Talky.OmegaOverride = Talky.CreditsOverride = false;
        Player.DeltaTime = Player.NormalDeltaTime;
        Input.SetKeys(new KeyCode[0]);
        Host.LoadScene(scene);
        if (scene != "NewMenu/NewMenu") Talky.CurrentWorld = scene.Split('/')[0];
    }

    public static void Frames(int count, params KeyCode[] keys)
    {
        Input.SetKeys(keys);
        Host.Step(count);
    }

    /// <summary>One frame with the keys down, then one with them up.</summary>
    public static void Press(params KeyCode[] keys)
    {
        Frames(1, keys);
        Frames(1);
    }

    public static Player Hero => Player.Get();
    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>Starts a level scene and waits until the hero runs (dialogue and act card skipped).</summary>
    public static Player Level(string scene, bool editor = false)
    {
        Start(scene, editor);
        Frames(3);
        for (int i = 0; i < 2000 && (Player.Paused || Hero.talky.State != Talky.TalkyState.None); i++)
            Frames(1, i % 20 != 0 ? new KeyCode[0] : Player.Paused ? new[] { KeyCode.Escape } : new[] { KeyCode.Return });
        Assert.Empty(Host.Errors);
        return Hero;
    }
}
