// Rule tests: the rules, branches and error paths the jobs of ../shared/JOBS.md rest on, each run through the
// game's code where the example host joins it (frames with held keys, the pause menu, the level end), or
// by calling the rule method itself when that method is the rule.
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

public class RuleTests
{
    static readonly KeyCode[] None = new KeyCode[0];
    const float Dt = 1 / 60f;

    /// <summary>One frame of a run: where the hero was, where he is, his velocity before and after.</summary>
    class Step
    {
        public Vector3 From, To, VelBefore, Vel;
        public bool Dead;
        public float Dx => To.x - From.x;
        public float Dy => To.y - From.y;
    }

    /// <summary>Runs frames holding Jump (LeftShift) wherever hold says so, from the hero's position.</summary>
    static List<Step> Fly(Player h, int frames, Func<Vector3, bool> hold)
    {
        var steps = new List<Step>();
        for (int i = 0; i < frames; i++)
        {
            var s = new Step { From = h.transform.position, VelBefore = h.vel };
            Run.Frames(1, hold(s.From) ? new[] { KeyCode.LeftShift } : None);
            s.To = h.transform.position;
            s.Vel = h.vel;
            s.Dead = h.dead;
            steps.Add(s);
        }
        Assert.Empty(Host.Errors);
        return steps;
    }

    /// <summary>Run.Level with a chance to add to the scene before its first frame.</summary>
    static Player Begin(string scene, Action edit = null, string save = null)
    {
        Run.Start(scene, save: save);
        edit?.Invoke();
        Run.Frames(3);
        for (int i = 0; i < 2000 && (Player.Paused || Run.Hero.talky.State != Talky.TalkyState.None); i++)
            Run.Frames(1, i % 20 != 0 ? None : Player.Paused ? new[] { KeyCode.Escape } : new[] { KeyCode.Return });
        Assert.Empty(Host.Errors);
        return Run.Hero;
    }

    /// <summary>The tiles of the active area whose palette type passes the test, within the hero's box at pos grown by pad.</summary>
    static IEnumerable<Coord> TilesAround(Player h, Vector3 pos, float pad, Func<TileType, bool> test)
    {
        var m = TileManager.Get();
        var b = h.collider2D.bounds;
        b.center += pos - h.transform.position;
        for (int x = Mathf.FloorToInt(b.min.x - pad); x <= Mathf.FloorToInt(b.max.x + pad); x++)
            for (int y = Mathf.FloorToInt(b.min.y - pad); y <= Mathf.FloorToInt(b.max.y + pad); y++)
                if (test(m.palette.types[m.getActive(new Coord(x, y)).Sprite])) yield return new Coord(x, y);
    }

    /// <summary>Opens the pause menu, goes to the settings tab and down to a row.</summary>
    static void SettingsRow(int row)
    {
        Run.Frames(1); // let go of any key still held
        Run.Press(KeyCode.Escape);
        Assert.True(Player.Paused);
        Run.Press(KeyCode.RightArrow);
        for (int i = 0; i < row; i++) Run.Press(KeyCode.DownArrow);
    }

    static LevelConvo Level(string fullName) => Talky.Talkies.SelectMany(t => t.Levels).First(l => l.FullName == fullName);

    // ---- Rollider.Collide and Player.Move ----

    [Fact]
    public void AFullBlockStopsTheHeroOnTheFloorAndAtAWall()
    {
        // Funtown12's map: the floor row's top at y 1 and a solid moss step (palette type 9) at x 14..17.
        var h = Run.Level("Funtown/Funtown12");
        var steps = Fly(h, 80, p => false);
        var alive = steps.TakeWhile(s => !s.Dead).ToList();
        Assert.All(alive, s => Assert.True(h.collider2D.offset.y - h.collider2D.size.y / 2 + s.To.y >= 1 - 1e-4f, "sank into the floor at " + s.To));
        var blocked = alive.Where(s => s.Dx == 0).ToList();
        Assert.NotEmpty(blocked);
        Assert.All(blocked, s => Assert.InRange(s.To.x + 0.9f, 13.7f, 14f));
        Assert.All(blocked, s => Assert.Equal(0, s.Vel.x));
        Assert.True(steps.Last().Dead, "left behind at the step, the hero should die");
    }

    [Theory]
    // '/' (Angle 1) of the hill, run up with no keys: lifted by his step.
    [InlineData("Funtown/Funtown07", 1, 1f)]
    // '\' (Angle 2) at the back of the hill, hovering over x 20..26 so he comes down on it: dropped by his step.
    [InlineData("Funtown/Funtown07", 2, -1f, 20f, 26f)]
    // '[' (Angle 3) under the floating platform, hovering over the pit and then up into it: dropped.
    [InlineData("Funtown/Hazardust", 3, -1f, 19f, 26f, 53f, 57f)]
    // ']' (Angle 4) on the platform, hovering over it and falling onto its right end: lifted.
    [InlineData("Funtown/Hazardust", 4, 1f, 19f, 26f, 46f, 50f)]
    public void EachSlopeLiftsOrDropsTheHeroByHisStep(string scene, int angle, float sign, params float[] hold)
    {
        var h = Run.Level(scene);
        var steps = Fly(h, 260, p => Enumerable.Range(0, hold.Length / 2).Any(i => p.x > hold[2 * i] && p.x < hold[2 * i + 1]));
        var hits = steps.Where(s => !s.Dead && s.Dx > 0.1f && Math.Abs(s.Dy - sign * s.Dx) < 1e-3f
            && TilesAround(h, s.To, 1, t => t.Solid && t.Angle == angle).Any()).ToList();
        Assert.NotEmpty(hits);
    }

    [Fact]
    public void ADeathTileKillsOnlyOnceATileCentreIsInsideTheHero()
    {
        // Hazardust: a pit of '^' (Interaction 1, not solid) at x 22..27 in the floor row y 1.
        var h = Run.Level("Funtown/Hazardust");
        var steps = Fly(h, 120, p => false);
        int death = steps.FindIndex(s => s.Dead);
        Assert.True(death > 0, "the hero should die in the pit");
        bool CentreInside(Vector3 pos) => TilesAround(h, pos, 0, t => t.Interaction == 1).Any(c =>
        {
            var b = h.collider2D.bounds;
            b.center += pos - h.transform.position;
            return b.Contains(new Vector3(c.X + 0.5f, c.Y + 0.5f));
        });
        Assert.True(CentreInside(steps[death].To));
        Assert.InRange(steps[death].To.x, 21.1f, 28f);
        Assert.All(steps.Take(death), s => Assert.False(CentreInside(s.To), "alive with a death tile's centre inside at " + s.To));
        Assert.Contains(steps.Take(death), s => s.To.y < 1.95f); // he sank into the pit before dying
        Assert.Equal(1, h.DeathCount);
        Assert.Equal(1, GameState.Instance.DeathCount(Level("Funtown/Hazardust")));
    }

    [Fact]
    public void ALockedCameraWrapsTheHeroOverTwentyTwoUnits()
    {
        // Funtown12 is locked: levelPoint.y is 4.5, so the edges are 11 units above and below it.
        var h = Run.Level("Funtown/Funtown12");
        Assert.True(h.camera.locked);
        var up = Fly(h, 60, p => true);
        var top = up.First(s => s.Dy < -11);
        Assert.True(top.From.y + top.Vel.y * Dt + 0.75f - 4.5f > 11);
        Assert.Equal(top.From.y + top.Vel.y * Dt - 22, top.To.y, 3);
        var down = Fly(h, 100, p => false);
        var bottom = down.First(s => s.Dy > 11);
        Assert.True(bottom.From.y + bottom.Vel.y * Dt + 0.75f - 4.5f < -11);
        Assert.Equal(bottom.From.y + bottom.Vel.y * Dt + 22, bottom.To.y, 3);
        Assert.DoesNotContain(up.Concat(down), s => s.Dead);
    }

    [Fact]
    public void WaterTurnsGravityBelowZeroAndJumpBelowTheFlipLine()
    {
        // Funtown05's water map: off the start platform into water, whose surface is y 0.
        var h = Run.Level("Funtown/Funtown05");
        // Rise high, fall deep below the flip line (y -1.5), then hold Jump: it now pushes him down.
        Fly(h, 23, p => true);
        var dive = Fly(h, 60, p => false);
        Assert.True(h.flip, "the dive should take the hero below y -1.5");
        Assert.Equal(-1, h.flipper.localScale.y);
        var pushed = Fly(h, 4, p => true);
        Assert.All(pushed, s => Assert.True(s.Vel.y < s.VelBefore.y, "Jump should push a flipped hero down"));

        // Let go: under water he is pushed up, above it pulled down, so he bobs at the surface.
        var bob = Fly(h, 150, p => false);
        var under = bob.Where(s => s.From.y < 0 && s.To.y < 0 && s.Vel.y != 0).ToList();
        var over = bob.Where(s => s.From.y > 0 && s.To.y > 0 && s.Vel.y != 0).ToList();
        Assert.NotEmpty(under);
        Assert.NotEmpty(over);
        Assert.All(under, s => Assert.True(s.Vel.y > s.VelBefore.y, "sinking faster under water at " + s.From));
        Assert.All(over, s => Assert.True(s.Vel.y < s.VelBefore.y, "not falling above water at " + s.From));
        Assert.Contains(bob, s => s.To.y > 0);
        Assert.All(bob, s => Assert.True(s.To.y > -4.9f, "the hero should float, not sink to the bottom"));
    }

    // ---- Player ----

    [Fact]
    public void ExclusiveInputGivesJumpTheFirstFrameBothAreHeld()
    {
        var h = Run.Level("Funtown/Funtown07");
        var both = new[] { KeyCode.LeftShift, KeyCode.RightShift };
        Run.Frames(1, both);
        Assert.True(h.JUMP && !h.GUN, "jump wins the first frame");
        Run.Frames(1, both);
        Assert.True(h.GUN && !h.JUMP, "then the gun, not yet used since its release");
        Run.Frames(1, both);
        Assert.True(h.GUN && !h.JUMP, "both used: it stays");
        Run.Frames(1, KeyCode.RightShift);
        Assert.True(h.GUN && !h.JUMP);
        Run.Frames(1, both);
        Assert.True(h.JUMP && !h.GUN, "jump pressed again after its release wins");
    }

    [Fact]
    public void TheBindingListenerTakesAnOrdinaryKeyAndRefusesEscape()
    {
        var h = Run.Level("Funtown/Funtown07");
        SettingsRow(2); // Jump
        Run.Press(KeyCode.Return);
        Assert.True(h.bindings.Jump.IsListeningForBinding);
        Run.Press(KeyCode.Z);
        Assert.False(h.bindings.Jump.IsListeningForBinding);
        Assert.Equal(new BindingSource[] { new KeyBindingSource(Key.Z) }, h.bindings.Jump.Bindings);
        var saved = PlayerPrefs.GetString(Player.BINDINGS);
        Assert.Contains("Z", saved);

        Run.Press(KeyCode.Return);
        Assert.True(h.bindings.Jump.IsListeningForBinding);
        Run.Press(KeyCode.Escape);
        Assert.False(h.bindings.Jump.IsListeningForBinding);
        Assert.Equal(new BindingSource[] { new KeyBindingSource(Key.Z) }, h.bindings.Jump.Bindings);
        Assert.Equal(saved, PlayerPrefs.GetString(Player.BINDINGS));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void RestartRewindsToTheFirstCheckpointPassed()
    {
        // Funtown07 (intro map) has checkpoints at x 2, 57 and 105; one more at x 20 makes two to pass.
        var h = Begin("Funtown/Funtown07", () => new GameObject("Checkpoint").AddComponent<POI>().transform.position = new Vector3(20, 2));
        for (int i = 0; i < 400 && h.transform.position.x < 75; i++) Run.Frames(1);
        Assert.True(h.BankedPoints > 0);
        Run.Press(KeyCode.Space);
        Assert.True(h.dead);
        Assert.Equal(0, h.DeathCount); // a restart is not counted as a death
        Assert.Equal(0, h.BankedPoints);
        var last = h.transform.position;
        for (int i = 0; i < 400 && h.dead; i++)
        {
            last = h.transform.position;
            Run.Frames(1);
        }
        Assert.InRange(last.x, 20f, 26f); // rewound along the trail to the point of the first checkpoint
        Assert.False(h.dead);
        Assert.Equal(new Vector3(20, 2), h.transform.position);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AnAtomSpawnedAtTheStartIsReadyForThePhysicsOfItsFirstFrame()
    {
        // Funtown07 (intro map) starts at x 2; Place spawns an atom at x 6 while the level's objects start.
        var h = Begin("Funtown/Funtown07", () => Example.Spawner("Atom", new Vector3(6.5f, 2.5f)));
        for (int i = 0; i < 60 && h.transform.position.x < 7; i++) Run.Frames(1);
        Assert.Equal(1, h.CurrentPoints);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HeldGunShootsDownTheShipsHeldInsideTheBulletBoundary()
    {
        // Funtown07 with a crop duster at x 60 and a tracker ship at x 80, both held just inside BulletBoundary.
        var h = Begin("Funtown/Funtown07", () =>
        {
            Example.Spawner("CropDuster", new Vector3(60.5f, 6.5f));
            Example.Spawner("TrackerShip", new Vector3(80.5f, 6.5f));
        });
        var duster = UnityEngine.Object.FindObjectsOfType<CropDuster>().Single(d => d.copy);
        for (int i = 0; i < 600 && !h.LevelEnded; i++) Run.Frames(1, KeyCode.RightShift);
        Assert.True(duster.Health <= 0);
        Assert.True(Player.ShipKilled);
        Assert.Equal(0, h.DeathCount);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheFortiethTrialLevelScoresTheWholeRun()
    {
        // Funtown40 (hazard map: spike pits at x 22..27 and 76..79) is index 39, the end of a Trial run.
        var h = Begin("Funtown/Funtown40", () => { GameState.Instance.UnlockEverything(Talky.AllLevels); MenuCam.Mode = GameMode.Trial; });
        Player.TotalCoins = 30;
        Player.TotalDeaths = 4;
        for (int i = 0; i < 600 && !h.LevelEnded; i++)
        {
            float x = h.transform.position.x;
            Run.Frames(1, x > 19 && x < 28 || x > 73 && x < 80 ? new[] { KeyCode.LeftShift } : None);
        }
        Assert.True(h.LevelEnded);
        Assert.Equal(0, h.DeathCount);
        var hud = UnityEngine.Object.FindObjectOfType<Tally>();
        int atomik = 30 + h.BankedPoints;
        Assert.Equal("TOTAL ATOMIKS", hud.AtomikLabel.text);
        Assert.Equal("<color=#7DFFA8FF>" + atomik + "</color> × 200 = " + atomik * 200, hud.AtomikScore.text);
        Assert.Equal("<color=#7DFFA8FF>4</color> × -100 = -400", hud.DeathScore.text);
        Assert.Empty(Host.Errors);
    }

    // ---- Runput ----

    [Fact]
    public void RepeaterFiresOnTheFirstHeldFrameThenEveryFifthPastTheTenth()
    {
        int counter = 0;
        var fired = Enumerable.Range(1, 31).Where(f => Runput.Repeater(true, ref counter)).ToList();
        Assert.Equal(new[] { 1, 15, 20, 25, 30 }, fired);
        Assert.False(Runput.Repeater(false, ref counter));
        Assert.True(Runput.Repeater(true, ref counter), "a new press fires at once");
    }

    [Fact]
    public void SetShiftsPrefersLeftShiftThenRightShiftElseNone()
    {
        // Saved bindings, as Player.Init loads them: Gun on both shifts, Jump on Z.
        var saved = new RunActions();
        saved.Jump.AddBinding(new KeyBindingSource(Key.Z));
        saved.Gun.AddBinding(new KeyBindingSource(Key.RightShift));
        saved.Gun.AddBinding(new KeyBindingSource(Key.LeftShift));
        Begin("Funtown/Funtown07", () => PlayerPrefs.SetString(Player.BINDINGS, saved.Save()));
        Assert.Equal(WinShift.LeftShift, Runput.GunShift);
        Assert.Equal(WinShift.None, Runput.JumpShift);
        Assert.Equal(WinShift.None, Runput.AltJumpShift); // a gamepad button

        // A rebind in the settings runs it again: Jump on RightShift.
        SettingsRow(2);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.RightShift);
        Assert.Equal(WinShift.RightShift, Runput.JumpShift);
        Assert.Empty(Host.Errors);
    }

    // ---- Talky ----

    [Fact]
    public void UnlockedCountsAnActWithAtMostTwoLevelsUnbeaten()
    {
        Run.Start("Funtown/Funtown07");
        Run.Frames(3);
        var talky = Run.Hero.talky;
        void Beat(int from, int count, bool nightmare = false)
        {
            foreach (var l in talky.Levels.Skip(from).Take(count)) GameState.Instance.Update(l, 0, nightmare);
        }
        Beat(0, 7);
        Assert.Equal(10, talky.Unlocked()); // three unbeaten
        Beat(7, 1);
        Assert.Equal(20, talky.Unlocked()); // two unbeaten: act I counts, act II opens
        Beat(30, 8);
        Assert.Equal(50, talky.Unlocked()); // act IV counts on its own
        MenuCam.Mode = GameMode.Nightmare;
        Assert.Equal(10, talky.Unlocked()); // Normal wins are not Nightmare wins
        Beat(0, 8, true);
        Assert.Equal(20, talky.Unlocked());
        MenuCam.Mode = GameMode.Normal;
    }

    [Fact]
    public void NextLoadsTheNextLevelOrTheActCardOnEveryTenth()
    {
        var h = Run.Level("Funtown/Funtown09");
        foreach (var l in h.talky.Levels.Take(8)) GameState.Instance.Update(l, 0, false);
        h.talky.Next();
        Assert.Equal(Talky.TalkyState.Playing, h.talky.State);
        for (int i = 0; i < 600 && Run.Scene != "Funtown/Funtown10"; i++) Run.Frames(1, i % 20 == 0 ? new[] { KeyCode.Return } : None);
        Assert.Equal("Funtown/Funtown10", Run.Scene);
        Assert.Equal("Funtown/Funtown10", GameState.Instance.GetCurrent("Funtown", false));

        Run.Frames(5);
        h = Run.Hero;
        Assert.Equal("Funtown/Funtown10", h.talky.Current.FullName);
        h.talky.Next(); // index 10 opens act II
        Assert.Equal(Talky.TalkyState.ActScreen, h.talky.State);
        Assert.False(Player.Paused);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void NextToALockedLevelOpensThePauseMenu()
    {
        var h = Run.Level("Funtown/Funtown10");
        foreach (var l in h.talky.Levels.Take(7)) GameState.Instance.Update(l, 0, false); // act I not cleared
        h.talky.Next();
        Assert.False(BasicLevelSelect.Continuing);
        Run.Frames(2);
        Assert.True(Player.Paused);
        Run.Press(KeyCode.Escape); // no continuing past a locked level
        Assert.True(Player.Paused);
        Assert.Equal(Talky.TalkyState.None, h.talky.State);
        Assert.Equal("Funtown/Funtown10", Run.Scene);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void NextAfterTheLastLevelEndsTheWorld()
    {
        // Lunar's last level: no next level.
        Run.Start("Lunar/OmegaBase");
        Run.Frames(3);
        Run.Hero.talky.Next();
        Assert.Equal(Talky.TalkyState.EndWorld, Run.Hero.talky.State);
        Assert.Equal("Lunar/TargetLocked", GameState.Instance.GetCurrent("Lunar", false));

        // Funtown's fortieth: the bonus level after it stays shut in Normal mode without every atom.
        Run.Start("Funtown/Funtown40");
        Run.Frames(3);
        Run.Hero.talky.Next();
        Assert.Equal(Talky.TalkyState.EndWorld, Run.Hero.talky.State);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FinishingTheEndForTheFirstTimeRollsTheCredits()
    {
        Run.Start();
        Talky.TalkyState Finish()
        {
            var h = Begin("Lava/TheEnd", save: Run.Save); // the second time, a new run in the same save
            for (int i = 0; i < 1500 && h.talky.State == Talky.TalkyState.None; i++) Run.Frames(1);
            Assert.True(h.LevelEnded);
            Assert.Empty(Host.Errors);
            return h.talky.State;
        }
        Assert.Equal(Talky.TalkyState.Credits, Finish());
        Assert.True(GameState.Instance.Beaten("Lava/TheEnd"));
        Assert.False(Talky.CreditsOverride);
        Assert.Equal(Talky.TalkyState.EndWorld, Finish()); // beaten already: the plain end card
    }

    [Fact]
    public void CurrentIsTheLevelOfTheActiveSceneFoundFromItsPath()
    {
        Run.Start("Lunar/Craters");
        Talky.CurrentWorld = null; // as at the start of a session
        Run.Frames(3);
        var talky = Run.Hero.talky;
        Assert.Equal("Lunar/Craters", talky.CurrentName);
        Assert.Equal("Lunar", Talky.CurrentWorld);
        Assert.Equal("Lunar/Craters", talky.Current.FullName);
        Assert.Empty(Host.Errors);
    }

    // ---- GameState ----

    [Fact]
    public void TheHigherCoinCountIsKeptPerMode()
    {
        Run.Start("Funtown/Funtown07");
        var level = Level("Funtown/Hazardust");
        var state = GameState.Instance;
        state.Update(level, 3, false);
        state.Update(level, 1, false);
        Assert.Equal(3, state.CoinCount(level, false));
        state.Update(level, 4, false);
        Assert.Equal(4, state.CoinCount(level, false));
        Assert.False(state.Beaten(level, true));
        state.Update(level, 2, true);
        Assert.Equal(2, state.CoinCount(level, true));
        Assert.Equal(4, state.CoinCount(level, false));
        Assert.True(state.Beaten(level, true) && state.Beaten(level, false));
    }

    [Fact]
    public void DieIsTrueAtTheHundredthDeathOnly()
    {
        Run.Start("Funtown/Funtown07");
        var a = Level("Funtown/Hazardust");
        var b = Level("Lunar/Craters");
        // Deaths over two levels of two worlds; only the one that makes 100 in all answers true.
        var hundredth = Enumerable.Range(1, 101).Where(i => GameState.Instance.Die(i % 3 == 0 ? b : a)).ToList();
        Assert.Equal(new[] { 100 }, hundredth);
        Assert.Equal(68, GameState.Instance.DeathCount(a));
    }

    [Fact]
    public void UnlockEverythingTakesThreePressesAndOpensEveryLevel()
    {
        var h = Run.Level("Funtown/Funtown07");
        SettingsRow(8);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.Return);
        Assert.False(GameState.Instance.Unlocked);
        Run.Press(KeyCode.Return);
        Assert.True(GameState.Instance.Unlocked);
        Assert.All(Talky.AllLevels, l => Assert.True(GameState.Instance.Beaten(l, false) && GameState.Instance.Beaten(l, true)
            && GameState.Instance.CoinCount(l, false) >= l.TotalCoins && GameState.Instance.CoinCount(l, true) >= l.NightmareCoins));
        Assert.Equal(50, h.talky.Unlocked());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ClearSaveTakesThreePressesEmptiesProgressAndGoesToTheMenu()
    {
        var h = Run.Level("Funtown/Funtown07");
        var level = Level("Funtown/Hazardust");
        GameState.Instance.Update(level, 3, false);
        GameState.Instance.SetCurrent(level, false);
        GameState.Instance.UnlockEverything(new LevelConvo[0]);
        SettingsRow(9);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.Return);
        Assert.True(GameState.Instance.Beaten(level, false));
        Run.Press(KeyCode.Return);
        Assert.False(GameState.Instance.Beaten(level, false));
        Assert.Equal(0, GameState.Instance.CoinCount(level, false));
        Assert.False(GameState.Instance.Unlocked);
        Assert.Null(GameState.Instance.GetCurrent("Funtown", false));
        for (int i = 0; i < 200 && Run.Scene != "NewMenu/NewMenu"; i++) Run.Frames(1);
        Assert.Equal("NewMenu/NewMenu", Run.Scene);
        Assert.Empty(Host.Errors);
        Run.Start(save: Run.Save); // a new run reads the cleared save
        Assert.False(GameState.Instance.Beaten(level, false) || GameState.Instance.Unlocked);
    }

    [Fact]
    public void ProgressSurvivesANewRunAndResettingTheKeys()
    {
        Run.Start("Funtown/Funtown07");
        Run.Frames(3);
        var a = Level("Funtown/Hazardust");
        var b = Level("Lunar/Craters");
        var s = GameState.Instance;
        s.Update(a, 3, false);
        s.Update(a, 2, true);
        s.Die(a);
        s.Die(a);
        s.SetCurrent(a, false);
        s.SetCurrent(b, true);
        s.UnlockEverything(new LevelConvo[0]);
        void Same()
        {
            var t = GameState.Instance;
            Assert.Equal((3, 2, true, true, 2), (t.CoinCount(a, false), t.CoinCount(a, true), t.Beaten(a, false), t.Beaten(a, true), t.DeathCount(a)));
            Assert.Equal(("Funtown/Hazardust", "Lunar/Craters", true), (t.GetCurrent("Funtown", false), t.GetCurrent("Lunar", true), t.Unlocked));
            Assert.False(t.Beaten(b, false));
        }
        Run.Start(save: Run.Save);
        Same();

        // Reset keys (settings row 5) deletes every PlayerPrefs key.
        Begin("Funtown/Funtown07", save: Run.Save);
        PlayerPrefs.SetString("Probe", "x");
        SettingsRow(5);
        Run.Press(KeyCode.Return);
        Assert.False(PlayerPrefs.HasKey("Probe"));
        Run.Start(save: Run.Save);
        Same();
        Assert.Empty(Host.Errors);
    }
}
