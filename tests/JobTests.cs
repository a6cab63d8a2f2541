// One short test per job of ../shared/JOBS.md (jobs 1 to 10), each run through the game's own code as the
// example host joins it: scenes built by the example, frames run with keys held, results read from the game.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    /// <summary>Runs frames with the keys held until done() holds, at most max frames; returns done().</summary>
    static bool Until(Func<bool> done, int max, params KeyCode[] keys)
    {
        for (int i = 0; i < max && !done(); i++) Run.Frames(1, keys);
        return done();
    }

    /// <summary>Presses the key every 20 frames until done() holds, at most max frames; returns done().</summary>
    static bool Tap(Func<bool> done, int max, KeyCode key = KeyCode.Return)
    {
        for (int i = 0; i < max && !done(); i++) Run.Frames(1, i % 20 == 0 ? new[] { key } : new KeyCode[0]);
        return done();
    }

    static float X => Run.Hero.transform.position.x;
    static float Y => Run.Hero.transform.position.y;

    /// <summary>The digits a HUD Counter shows, most significant first.</summary>
    static string Shown(Counter counter) => string.Concat(counter.Digits.Reverse().Select(d => d.GetComponent<Image>()).Where(i => i.enabled).Select(i => i.sprite.name));

    [Fact]
    public void MainMenuBrowsesSwitchesModeAndStartsAWorldAtItsFirstLevel()
    {
        Run.Start();
        Run.Frames(30);
        var menu = UnityEngine.Object.FindObjectOfType<MenuCam>();
        Run.Press(KeyCode.Return);                          // logo -> quit screen
        Run.Frames(5);
        Assert.Equal(("Quit", "Start"), (menu.top.text, menu.bottom.text));
        Run.Press(KeyCode.RightArrow);                      // -> Funtown
        Run.Frames(5);
        int atoms = Talky.AllLevels.Where(l => l.WorldName == "Funtown").Take(40).Sum(l => l.TotalCoins);
        Assert.Equal(("Funtown", "Scavenger - 0/" + atoms + " atomiks"), (menu.top.text, menu.bottom.text));
        Run.Press(KeyCode.RightArrow);                      // -> Lunar, which needs the first three levels' atoms
        Run.Frames(5);
        Assert.Equal(("Lunar", "Collect 15 more atomiks to open"), (menu.top.text, menu.bottom.text));
        Run.Press(KeyCode.Return);
        Assert.True(menu.locked.isPlaying);                 // a buzz, and no world loads
        Run.Frames(60);
        Assert.Equal("NewMenu/NewMenu", Run.Scene);
        Run.Press(KeyCode.LeftArrow);
        Run.Press(KeyCode.UpArrow);                         // Trial is not unlocked yet
        Assert.Equal(GameMode.Normal, MenuCam.Mode);
        Run.Press(KeyCode.Return);
        Run.Frames(60);
        Assert.Equal("Funtown/EnterGaxt", Run.Scene);

        // A save where every level is beaten and a Funtown score on the board: Up switches Funtown to Trial,
        // where touching the Leaderboard button shows the board until let go, and back; Escape twice quits.
        GameState.Instance.UnlockEverything(Talky.AllLevels);
        Social.localUser.Authenticate(null);
        Social.ReportScore(5600, Player.GoogleBoards["Funtown"], null);
        Run.Start(save: Run.Save);
        Run.Frames(30);
        menu = UnityEngine.Object.FindObjectOfType<MenuCam>();
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.UpArrow);
        Run.Frames(5);
        Assert.Equal(GameMode.Trial, MenuCam.Mode);
        Assert.StartsWith("High score: 5600 | World rank: #1", menu.bottom.text);
        var board = menu.Scoreboard.GetComponent<CanvasGroup>();
        var touch = menu.Leaderboard.GetComponent<LeaderboardThing>();
        touch.OnPointerDown(new PointerEventData());
        Run.Frames(30);
        Assert.True(board.alpha > 0.9f);
        touch.OnPointerUp(new PointerEventData());
        Run.Frames(30);
        Assert.True(board.alpha < 0.1f);
        Run.Press(KeyCode.UpArrow);
        Assert.Equal(GameMode.Normal, MenuCam.Mode);
        Run.Press(KeyCode.Escape);
        Run.Press(KeyCode.Escape);
        Assert.True(Application.quitRequested);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HeroRunsHoversShootsAndFollowsTheTiles()
    {
        var hero = Run.Level("Funtown/Funtown07");          // intro map: floor top at y 2, a hill of slopes at x 31 to 40
        float x0 = X;
        Run.Frames(20);
        Assert.InRange(X - x0, 5f, 7f);                     // runs right on his own, 17 units a second
        Assert.InRange(Y, 1.9f, 2f);                        // standing on the blocks
        Run.Frames(15, KeyCode.LeftShift);                  // Jump: hovers up, firing the down gun
        Assert.True(hero.vel.y > 0 && Y > 2.5f);
        Assert.True(hero.downBulletSys.particleCount > 0);
        Run.Frames(8, KeyCode.RightShift);                  // Gun: fires forward
        Assert.True(hero.bulletSys.particleCount > 0);
        Assert.True(Until(() => Y < 2f, 60));                // lands again
        float top = 0;
        Assert.True(Until(() => (top = Mathf.Max(top, Y)) > 0 && X > 45, 200));
        Assert.InRange(top, 3.8f, 4.5f);                    // up the slopes onto the hill and down again
        Assert.False(hero.dead);

        hero = Run.Level("Funtown/Funtown05");              // water map: off a ledge into water below y 0
        Assert.True(Until(() => Y < -0.5f, 120));
        Assert.True(Until(() => hero.vel.y > 0, 30));       // gravity turns up under water

        hero = Run.Level("Funtown/Funtown12");              // locked camera
        float y0 = Y;
        Assert.True(Until(() => Y < y0 - 5, 90, KeyCode.LeftShift));  // hovering out at the top comes back in at the bottom
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DeathRewindsToTheLastCheckpointAndRestartDropsTheProgress()
    {
        var hero = Run.Level("Funtown/Hazardust");          // hazard map: spikes at x 22 to 27, checkpoints at x 2, 36 and 103
        Func<int> atoms = () => UnityEngine.Object.FindObjectsOfType<Atom>().Count(a => a.copy);
        int spawned = atoms();
        Assert.True(Until(() => hero.dead, 120));           // runs onto the spikes
        float deadX = X;
        Assert.InRange(deadX, 20f, 28f);
        Assert.Equal((1, 2), (hero.DeathCount, spawned - atoms()));
        Run.Frames(24);
        Assert.True(hero.dead && X < deadX - 2);            // rewinding along the trail
        Assert.True(Until(() => !hero.dead, 120));
        Assert.Equal(2f, X, 1);                             // respawned at the first checkpoint
        Assert.Equal((0, spawned), (hero.CurrentPoints, atoms()));  // the spawners ran again

        Assert.True(Until(() => X > 17, 100));
        Until(() => X > 29, 60, KeyCode.LeftShift);         // hovers over the spikes
        Assert.True(Until(() => X > 45, 100));
        Assert.Equal(2, hero.BankedPoints);                 // banked at the checkpoint at x 36
        Run.Press(KeyCode.Space);                           // Restart
        Assert.True(hero.dead);
        Assert.True(Until(() => !hero.dead, 200));
        Assert.Equal(36f, X, 1);                            // checkpoint 1, the first after the start
        Assert.Equal((0, 1), (hero.BankedPoints, hero.DeathCount));  // progress dropped, no death counted
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AtomsAreCountedOnTheHudAndBankedAtCheckpoints()
    {
        var hero = Run.Level("Funtown/Funtown07");          // intro map: atoms at x 8, 11, 14 and 20, a checkpoint at x 57
        var hud = UnityEngine.Object.FindObjectOfType<Tally>();
        Assert.Equal(("0", "10"), (Shown(hud.Points), Shown(hud.Total)));
        Assert.True(Until(() => X > 22, 90));
        Assert.Equal((4, 0), (hero.CurrentPoints, hero.BankedPoints));
        Assert.Equal(("4", "10"), (Shown(hud.Points), Shown(hud.Total)));
        Assert.True(Until(() => X > 58, 250));
        Assert.Equal(0, hero.CurrentPoints);
        Assert.Equal(hero.BankedPoints.ToString(), Shown(hud.Points));
        Assert.True(hero.BankedPoints > 4);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EnemiesSpawnMoveDieWhenShotAndTheirBulletsKill()
    {
        var hero = Run.Level("Funtown/PewPewPew");          // turrets map: a turret at x 22, a tracking turret at 33, a crop duster above
        var kinds = Runject.All.Where(r => r && r.copy).Select(r => r.GetType().Name).ToList();
        Assert.Superset(new[] { "Turret", "TrackingTurret", "CropDuster", "TrackerShip", "Rundom", "EnergyGate", "Plug", "Atom" }.ToHashSet(), kinds.ToHashSet());
        var duster = UnityEngine.Object.FindObjectsOfType<CropDuster>().Single(d => d.copy);
        var start = duster.transform.position;
        Assert.True(Until(() => X > 24, 100, KeyCode.RightShift));  // Gun held: both turrets are shot to death
        Assert.False(hero.dead);
        Assert.Equal(1, Player.TurretsKilled);
        Assert.DoesNotContain(Runject.All, r => r && r.copy && (r is Turret || r is TrackingTurret));
        Assert.NotEqual(start, duster.transform.position);
        Assert.True(Until(() => hero.dead, 120));           // the crop duster's bomb at x 40 kills him
        Assert.InRange(X, 38f, 40f);
        Assert.DoesNotContain(Runject.All, r => r && r.copy && r.collider2D.bounds.Intersects(hero.collider2D.bounds));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FinishingALevelSavesItReportsScoresAndLoadsTheNext()
    {
        Social.localUser.Authenticate(null);                // signed in to the online service stand-in
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        var hero = Run.Level("Funtown/Funtown07");
        try { Assert.True(Until(() => hero.LevelEnded, 600)); } finally { Console.SetOut(stdout); }
        Assert.Contains("Reported Achievement ONLY_SHOOT", log.ToString());  // finished without hovering
        Assert.True(GameState.Instance.Beaten("Funtown/Funtown07"));
        Assert.Equal(hero.BankedPoints, GameState.Instance.CoinCount("Funtown/Funtown07"));
        Assert.True(Tap(() => Run.Scene == "Funtown/StomachII", 900));     // after its dialogue
        Assert.Equal("Funtown/StomachII", GameState.Instance.GetCurrent("Funtown", false));

        Run.Start("Funtown/Funtown13");                     // a Trial run, as the menu starts it once a world is beaten
        GameState.Instance.UnlockEverything(Talky.AllLevels);
        MenuCam.Mode = GameMode.Trial;
        Run.Frames(3);
        Run.Press(KeyCode.Escape);
        hero = Run.Hero;
        Assert.True(Until(() => hero.LevelEnded, 600));
        var hud = UnityEngine.Object.FindObjectOfType<Tally>();
        Assert.True(hero.Notifying);
        Assert.Equal("LEVEL COMPLETE", hud.TrialBoxTitle.text);
        Assert.Equal("<color=#7DFFA8FF>" + hero.BankedPoints + "</color> × 200 = " + hero.BankedPoints * 200, hud.AtomikScore.text);
        Assert.True(Tap(() => Run.Scene == "Funtown/Funtown14", 900));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void StoryShowsActCardsTypesTheDialogueAndEndsWorldsAndTheGame()
    {
        Run.Start("Lunar/TargetLocked");                    // a world's first level, not beaten yet
        Run.Frames(3);
        var talky = Run.Hero.talky;
        Func<string[]> card = () => talky.GetComponentInChildren<ActScreen>().GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        Assert.Equal(Talky.TalkyState.StartWorld, talky.State);
        Assert.Equal(new[] { "Lunar", "Act 1", "The run begins" }, card());
        Assert.True(Tap(() => talky.State == Talky.TalkyState.Playing, 900));
        Run.Frames(45);
        Assert.Equal("1. TargetLocked", talky.LevelName.text);
        Assert.Matches("^Level 1 of [^_]*_ +$", talky.text.text);  // typing out: a cursor, spaces for the rest
        Run.Frames(100);
        Assert.Equal(("Level 1 of Lunar. Keep running.", Talky.TalkyState.Playing), (talky.text.text, talky.State));
        Assert.True(Tap(() => talky.State == Talky.TalkyState.None, 200));  // a key ends it

        talky = Run.Level("Funtown/Funtown10").talky;       // the end of act I, with act I beaten
        GameState.Instance.UnlockEverything(Talky.AllLevels);
        for (int i = 0; i < 600 && talky.State != Talky.TalkyState.ActScreen; i++)  // hovering over the spikes
            Run.Frames(1, X > 17 && X < 27 || X > 70 && X < 78 ? new[] { KeyCode.LeftShift } : new KeyCode[0]);
        Assert.Equal(new[] { "Funtown", "Act 2", "Deeper in" }, card());
        Assert.True(Tap(() => Run.Scene == "Funtown/Funtown11", 900));

        talky = Run.Level("Lunar/OmegaBase").talky;         // the world's last level
        Assert.True(Until(() => talky.State == Talky.TalkyState.EndWorld, 900));
        Assert.Equal("Not one atomik left on the Moon.", talky.EndScreen.GetComponent<Text>().text);
        Assert.True(Tap(() => Run.Scene == "NewMenu/NewMenu", 600));

        talky = Run.Level("Lava/TheEnd").talky;             // the game's end, the first time: the credits, then the menu
        Assert.True(Until(() => talky.State == Talky.TalkyState.Credits, 900));
        Assert.True(Tap(() => Run.Scene == "NewMenu/NewMenu", 5000));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PauseMenuListsTheLevelsByActAndPlaysOnlyUnlockedOnes()
    {
        Run.Level("Funtown/Funtown07");
        Run.Frames(2);
        Run.Press(KeyCode.Escape);
        Run.Frames(3);
        Assert.True(Player.Paused);
        var menu = BasicLevelSelect.PauseMenu;
        var list = menu.prototype.transform.parent.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
        Assert.Equal(new[] { "- I -", "- II -", "- III -", "- IV -" }, list.Where(t => t.StartsWith("- ")));
        Assert.Contains("7. FUNTOWN 07", list);
        Assert.Equal("Continue", menu.LevelText.text);
        for (int i = 0; i < 4; i++) Run.Press(KeyCode.DownArrow);  // level 11, in the locked second act
        Assert.Equal(("Locked", "Beat 8/10 levels of act I to unlock."), (menu.LevelText.text, menu.Message.text));
        Run.Press(KeyCode.Return);
        Assert.True(menu.lockedSound.isPlaying && Player.Paused);
        Run.Press(KeyCode.UpArrow);
        Run.Press(KeyCode.UpArrow);                         // level 9
        Assert.Equal(("Select", "Not beaten yet"), (menu.LevelText.text, menu.AtomikCount.text));
        Run.Press(KeyCode.Return);
        Assert.True(Tap(() => Run.Scene == "Funtown/Funtown09", 900));
        Run.Frames(3);
        Assert.True(Tap(() => Run.Hero.talky.State == Talky.TalkyState.None, 900));
        Run.Frames(2);
        Run.Press(KeyCode.Escape);
        Run.Frames(3);
        Run.Press(KeyCode.LeftArrow);                       // the Menu tab
        Run.Press(KeyCode.Return);
        Assert.True(Until(() => Run.Scene == "NewMenu/NewMenu", 300));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SettingsChangeVolumeAndKeysAndKeepThemInPlayerPrefs()
    {
        Run.Level("Funtown/Funtown07");
        Run.Frames(2);
        Run.Press(KeyCode.Escape);
        Run.Frames(3);
        Run.Press(KeyCode.RightArrow);                      // the Settings tab
        var menu = BasicLevelSelect.PauseMenu;
        var rows = menu.slayout.GetComponentsInChildren<SettingsItem>();
        Run.Press(KeyCode.Return);                          // music 100% -> 0%
        Assert.Equal(("Music volume", "0%", 0), (rows[0].Label.text, rows[0].Setting.text, PlayerPrefs.GetInt("MusicVol")));
        Run.Press(KeyCode.DownArrow);
        Run.Press(KeyCode.DownArrow);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.J);                               // Jump is now J
        Assert.Contains("\"Jump\":[\"Keyboard:J\"]", PlayerPrefs.GetString(Player.BINDINGS));
        Run.Press(KeyCode.DownArrow);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.J);                               // Gun on J too
        Assert.Equal("That key is already in use.", menu.Message.text);
        Run.Press(KeyCode.DownArrow);
        Run.Press(KeyCode.DownArrow);
        Run.Press(KeyCode.Return);                          // reset keys
        Assert.False(PlayerPrefs.HasKey(Player.BINDINGS));
        Assert.Equal("Left ® | ¤", rows[2].Setting.text);
        Run.Press(KeyCode.DownArrow);
        bool windowed = Settings.Windowed;
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.DownArrow);
        Run.Press(KeyCode.Return);
        Assert.Equal((!windowed, 0, 0), (Settings.Windowed, PlayerPrefs.GetInt("VSync"), QualitySettings.vSyncCount));
        for (int i = 0; i < 5; i++) Run.Press(KeyCode.UpArrow);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.J);                               // Jump on J again, then a new run with the same save
        Run.Start("Funtown/Funtown07", save: Run.Save);
        Run.Frames(3);
        Assert.True(Tap(() => Run.Hero.talky.State == Talky.TalkyState.None && !Player.Paused, 300, KeyCode.Escape));
        Run.Frames(20, KeyCode.J);
        Assert.True(Run.Hero.vel.y > 0);                    // J hovers
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SavedProgressSurvivesARestart()
    {
        Run.Level("Funtown/Funtown07");
        Assert.True(Tap(() => Run.Scene == "Funtown/StomachII", 1500));    // finished, and the next level is current
        Run.Frames(3);
        Assert.True(Until(() => Run.Hero.dead, 300));       // a saw
        int coins = GameState.Instance.CoinCount("Funtown/Funtown07");
        Assert.True(coins > 0);
        Run.Start(save: Run.Save);                          // a new run of the program with the same save folder
        Assert.True(GameState.Instance.Beaten("Funtown/Funtown07"));
        Assert.Equal(coins, GameState.Instance.CoinCount("Funtown/Funtown07"));
        Assert.Equal(1, GameState.Instance.DeathCount(Talky.AllLevels.Single(l => l.FullName == "Funtown/StomachII")));
        Run.Frames(30);
        var menu = UnityEngine.Object.FindObjectOfType<MenuCam>();
        Run.Press(KeyCode.Return);
        Run.Frames(5);
        Assert.EndsWith("Deaths: 1", menu.bottom.text);    // the quit screen's totals
        Run.Press(KeyCode.Return);
        Run.Frames(5);
        Assert.StartsWith("Scavenger - " + coins + "/", menu.bottom.text);
        Run.Press(KeyCode.Return);
        Run.Frames(60);
        Assert.Equal("Funtown/StomachII", Run.Scene);       // the world starts at its saved level
        Assert.Empty(Host.Errors);
    }
}
