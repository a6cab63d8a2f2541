// Rule tests for single parts: palette effects, the HUD counter, the pause menu's level list and settings,
// the tile automaton, enemies, and the smaller screen and camera pieces. Each test breaks with its rule.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Checks single game parts one rule at a time, either by calling a part directly or by loading a
/// level and then reading what it shows. The palette tests share ColorPalette's static rows. Rows
/// or Set fills the rows, an effect call changes them, Apply writes them into the global
/// _PaletteLookup texture, and Lookup reads that texture back as a flat pixel array indexed through
/// Px. Level tests start with Run.Level, move time on with Run.Frames or Run.Press, and several end
/// by requiring Host.Errors to be empty. Tests that change Effects, MenuCam.Mode or the screen
/// resolution put them back in a finally block.
/// </summary>
public class PartTests
{
    // ---- helpers ----
    static Color[] Lookup() => ((Texture2D)Shader.GetGlobalTexture("_PaletteLookup")).GetPixels();
    /// <summary>
    /// Entry i of palette row r sits at i + COLS * r, because the lookup pixels are stored one row
    /// after another.
    /// </summary>
    static Color Px(Color[] px, int i, int row) => px[i + ColorPalette.COLS * row];
    /// <summary>
    /// Builds a varied 64-entry row. The hue starts at hue, steps 1/70 per entry and wraps at 1.
    /// Saturation cycles through five values from 0.5 to 0.9, and brightness through seven values
    /// from 0.4 to 0.9. If clearAt names an entry, that entry gets alpha 0.
    /// </summary>
    static Color[] Band(float hue, int clearAt = -1) => Enumerable.Range(0, 64).Select(i =>
    {
        var c = new HSBColor((hue + i / 70f) % 1f, 0.5f + (i % 5) / 10f, 0.4f + (i % 7) / 12f).ToColor();
        if (i == clearAt) c.a = 0;
        return c;
    }).ToArray();
    static Color[] Flat(Color c) => Enumerable.Repeat(c, 64).ToArray();
    /// <summary>
    /// Each channel must differ by strictly less than tol. Alpha is left out of the check when
    /// alpha is false.
    /// </summary>
    static void Near(Color e, Color a, float tol = 2e-3f, bool alpha = true)
    {
        Assert.True(Mathf.Abs(e.r - a.r) < tol && Mathf.Abs(e.g - a.g) < tol && Mathf.Abs(e.b - a.b) < tol
            && (!alpha || Mathf.Abs(e.a - a.a) < tol), "expected " + e + " got " + a);
    }
    static void Near(float e, float a, float tol = 1e-3f) => Assert.True(Mathf.Abs(e - a) < tol, "expected " + e + " got " + a);
    /// <summary>
    /// Gives the shortest hue distance in degrees, from 0 to 180, so hues on either side of 0
    /// compare as close. For a = 359 and b = 1: (358 + 540) % 360 = 178, and |178 - 180| = 2.
    /// Adding 540 before the modulo keeps the value positive for negative differences.
    /// </summary>
    static float HueGap(float a, float b) => Mathf.Abs(((a - b) % 360 + 540) % 360 - 180);

    /// <summary>
    /// Row 0 gets the given colours. Rows 1 to 3 each get one flat colour from others, in order,
    /// and black once others runs out, so Rows(band) alone leaves rows 1 to 3 black.
    /// </summary>
    static void Rows(Color[] row0, params Color[] others)
    {
        ColorPalette.Set(row0, 0);
        for (int r = 1; r < 4; r++) ColorPalette.Set(Flat(others.Length >= r ? others[r - 1] : Color.black), r);
    }

    // ---- ColorPalette ----
    [Fact]
    public void RotateTurnsEachRowsHueByItsShareOfTheRotationPlusTheCycle()
    {
        var band = Band(0.1f);
        Rows(band, Color.black, Color.black, new Color(0.2f, 0.3f, 0.4f));
        // Rotation 0.5 with cycle 0.25 over three rows should turn row j by 90 + 90j degrees (90,
        // 180 and 270). Row 3 is outside the count and must keep its flat colour exactly.
        // Lightness and saturation only get loose bounds because the colours pass through RGB.
        ColorPalette.Rotate(0.5f, 0.25f, 3);
        ColorPalette.Apply();
        var px = Lookup();
        for (int i = 0; i < 64; i++)
        {
            var src = new HUSL.HuslColor(band[i]);
            for (int j = 0; j < 3; j++)
            {
                var got = new HUSL.HuslColor(Px(px, i, j));
                Assert.True(HueGap((src.H + 90 + 90 * j) % 360, got.H) < 0.5f, $"entry {i} row {j}: {got.H} from {src.H}");
                Near(src.L, got.L, 0.3f);
                Near(src.S, got.S, 0.5f);
            }
            Near(new Color(0.2f, 0.3f, 0.4f), Px(px, i, 3), 1e-6f);
        }
        // a single row turns by the cycle alone
        Rows(band);
        // Sample reads the rotated row without an Apply call.
        ColorPalette.Rotate(0.5f, 0.25f, 1);
        for (int i = 0; i < 64; i++)
            Assert.True(HueGap((new HUSL.HuslColor(band[i]).H + 90) % 360, new HUSL.HuslColor(ColorPalette.Sample(i)).H) < 0.5f, $"entry {i}");
    }

    [Fact]
    public void CurveShiftsByAnSCurveOfLuminanceWithNoJumpAtTheMiddle()
    {
        // Grey ramp from black to white, so entry i has luminance i / 63.
        Rows(Enumerable.Range(0, 64).Select(i => new Color(i / 63f, i / 63f, i / 63f)).ToArray());
        // at t = 0.25 red takes the whole shift: -1 at black, +1 at white, and each grey stays just above the one below
        ColorPalette.Curve(1, 0.25f);
        Near(-1, ColorPalette.Sample(0).r);
        // White's red of 1 shifted by +1 gives 2. Each following step of a grey entry over the one
        // below it must stay between 0 and 0.1, which is where a jump at the middle would show.
        Near(2, ColorPalette.Sample(63).r);
        for (int i = 1; i < 64; i++) Assert.InRange(ColorPalette.Sample(i).r - ColorPalette.Sample(i - 1).r, 0, 0.1f);
    }

    [Fact]
    public void WaterMakesShadowRowsAndAWaterBandThatSparesTheFoamEntries()
    {
        var band = Band(0.3f);
        var water = new Color(0.2f, 0.5f, 0.8f);
        // Expected shadow factor is 1 / (1 - 0.3 * water) per channel: red 1 / 0.94 ≈ 1.064, green
        // 1 / 0.85 ≈ 1.176, blue 1 / 0.76 ≈ 1.316, and alpha is scaled by 0.7. Rows 1 and 3 must
        // be rows 0 and 2 times this factor.
        var shadow = new Color(1 / (1 - 0.3f * water.r), 1 / (1 - 0.3f * water.g), 1 / (1 - 0.3f * water.b), 0.7f);
        // At exactly these entries row 2 must equal row 0. At every other entry it must differ.
        int[] spared = { 5, 6, 31, 32, 33, 34, 35, 36, 46, 47, 48, 58, 59, 60 };
        Rows(band);
        ColorPalette.Water(0, 0, water);
        ColorPalette.Apply();
        var px = Lookup();
        for (int i = 0; i < 64; i++)
        {
            Near(band[i], Px(px, i, 0), 2e-3f, false);
            Near(Px(px, i, 0) * shadow, Px(px, i, 1), 1e-5f);
            Near(Px(px, i, 2) * shadow, Px(px, i, 3), 1e-5f);
            var gap = Px(px, i, 2) - Px(px, i, 0);
            // The equality runs both ways: a spared entry that changed fails, and so does an
            // unspared entry that stayed the same.
            Assert.True(spared.Contains(i) == (Mathf.Abs(gap.r) + Mathf.Abs(gap.g) + Mathf.Abs(gap.b) < 1e-6f), "entry " + i);
        }
        // Faded out fully, the water band and the shadows are plain row 0.
        Rows(band);
        ColorPalette.Water(0, 1, water);
        ColorPalette.Apply();
        px = Lookup();
        for (int i = 0; i < 64; i++)
            for (int j = 1; j < 4; j++) Near(Px(px, i, 0), Px(px, i, j), 1e-6f);
    }

    [Fact]
    public void ColorWipeStartsEachRowLaterAndTakesTwoRowsToFinish()
    {
        var band = Band(0.6f, 9);
        var tint = new Color(1, 0, 0.4f);
        // Rows 1 to 3 start blue, but every expectation below comes from row 0. A blue leftover in
        // any row of the wipe's count therefore fails.
        Rows(band, Color.blue, Color.blue, Color.blue);
        // At progress 0.5 over four rows, row 0 must be fully tinted, row 1 halfway there, and
        // rows 2 and 3 must show plain row 0 colours.
        ColorPalette.ColorWipe(tint, 0.5f, 4);
        ColorPalette.Apply();
        var px = Lookup();
        for (int i = 0; i < 64; i++)
        {
            var c = band[i];
            // Luminance uses weights 0.21, 0.72 and 0.07, and the tinted colour is that luminance
            // times the tint. The source alpha is kept, so the clear entry 9 stays clear.
            float l = 0.21f * c.r + 0.72f * c.g + 0.07f * c.b;
            var sel = new Color(l * tint.r, l * tint.g, l * tint.b, c.a);
            Near(sel, Px(px, i, 0), 1e-5f);
            Near(Color.Lerp(c, sel, 0.5f), Px(px, i, 1), 1e-5f);
            Near(c, Px(px, i, 2), 1e-6f);
            Near(c, Px(px, i, 3), 1e-6f);
        }
    }

    [Fact]
    public void CycleTurnsOnlyTheEntriesAfterTheLastClearOne()
    {
        // Row 1 has clear entries at 10 and 55. The last clear one, 55, leaves entries 56 to 63 as
        // the eight that cycle.
        var row = Band(0.45f, 55);
        row[10].a = 0;
        ColorPalette.Set(row, 1);
        var row0 = Band(0.9f);
        ColorPalette.Set(row0, 0);
        // A shift of 2.5 of 8 entries puts entry 56 + i halfway between 56 + (i + 2) % 8 and 56 +
        // (i + 3) % 8. For example, entry 63 blends 57 and 58. Entries up to 55, including both
        // clear ones, and all of row 0 stay as they were.
        ColorPalette.Cycle(2.5f / 8, 1);
        ColorPalette.Apply();
        var px = Lookup();
        for (int i = 0; i < 56; i++) Near(row[i], Px(px, i, 1), 1e-6f);
        for (int i = 0; i < 8; i++)
            Near(Color.Lerp(row[56 + (i + 2) % 8], row[56 + (i + 3) % 8], 0.5f), Px(px, 56 + i, 1), 1e-5f);
        for (int i = 0; i < 64; i++) Near(row0[i], Px(px, i, 0), 1e-6f);
    }

    [Fact]
    public void WithEffectsOffRowZeroIsCopiedAndNothingIsShifted()
    {
        var band = Band(0.2f, 60);
        try
        {
            // Effects is static, so the finally block must switch it back on or later palette
            // tests would run without effects.
            ColorPalette.Effects = false;
            Rows(band, Color.red, Color.green, Color.blue);
            ColorPalette.Rotate(0.5f, 0.25f, 2);
            ColorPalette.Cycle(0.5f, 0);
            // With effects off, the rotated count of two rows shows row 0 copied into row 1 in
            // place of red, and row 2 keeps its own green.
            ColorPalette.Apply();
            var px = Lookup();
            for (int i = 0; i < 64; i++)
            {
                Near(band[i], Px(px, i, 0), 1e-6f);
                Near(band[i], Px(px, i, 1), 1e-6f);
                Near(Color.green, Px(px, i, 2), 1e-6f);
            }
            Rows(band, Color.red, Color.green, Color.blue);
            // With effects off, Water turns all four rows into plain row 0.
            ColorPalette.Water(0.5f, 0, new Color(0.2f, 0.5f, 0.8f));
            ColorPalette.Apply();
            px = Lookup();
            for (int i = 0; i < 64; i++)
                for (int j = 0; j < 4; j++) Near(band[i], Px(px, i, j), 1e-6f);
        }
        finally { ColorPalette.Effects = true; }
    }

    [Fact]
    public void SampleWithANegativeOffsetCountsBackFromTheEndOfItsRow()
    {
        var a = Band(0.1f);
        var b = Band(0.7f);
        ColorPalette.Set(a, 1);
        ColorPalette.Set(b, 2);
        // A negative offset counts back from the row's 64 entries: -1 gives entry 63, -64 gives
        // entry 0, and -6 gives entry 58.
        Assert.Equal(b[63], ColorPalette.Sample(-1, 2));
        Assert.Equal(b[0], ColorPalette.Sample(-64, 2));
        Assert.Equal(a[58], ColorPalette.Sample(-6, 1));
        Assert.Equal(b[5], ColorPalette.Sample(5, 2));
    }

    [Fact]
    public void HuslGivesTheKnownPrimariesAndRoundTrips()
    {
        var red = new HUSL.HuslColor(Color.red);
        Near(12.177f, red.H, 0.01f); Near(100, red.S, 0.05f); Near(53.237f, red.L, 0.01f);
        var blue = new HUSL.HuslColor(Color.blue);
        Near(265.874f, blue.H, 0.01f); Near(100, blue.S, 0.05f); Near(32.30f, blue.L, 0.01f);
        var black = new HUSL.HuslColor(Color.black);
        // Black and white are compared exactly, so any rounding at these two edges fails. The
        // round trips after that ignore alpha.
        Assert.Equal((0f, 0f, 0f), (black.H, black.S, black.L));
        Assert.Equal(Color.black, black.ToRGB());
        var white = new HUSL.HuslColor(Color.white);
        Assert.Equal((100f, 0f), (white.L, white.S));
        Near(Color.white, white.ToRGB(), 1e-4f);
        foreach (var c in Band(0.05f).Concat(new[] { Color.red, Color.green, Color.blue, new Color(0.02f, 0.01f, 0.03f), Color.grey }))
            Near(c, new HUSL.HuslColor(c).ToRGB(), 1e-3f, false);
    }

    [Fact]
    public void HsbShiftWrapsTheHueBothWaysAndKeepsAlpha()
    {
        var band = Band(0.8f, 3);
        ColorPalette.Set(band, 2);
        // The shifts add up to 0.3 + 0.7 - 0.25 + 0.25 = 1 full turn, crossing the wrap in both
        // directions. The row must return unchanged, including entry 3's zero alpha. Pure red
        // shifted by 1/3 must become green.
        ColorPalette.Shift(0.3f, 2);
        ColorPalette.Shift(0.7f, 2);
        ColorPalette.Shift(-0.25f, 2);
        ColorPalette.Shift(0.25f, 2);
        ColorPalette.Set(Flat(Color.red), 3);
        ColorPalette.Shift(1 / 3f, 3);
        ColorPalette.Apply();
        var px = Lookup();
        for (int i = 0; i < 64; i++) Near(band[i], Px(px, i, 2), 1e-4f);
        Near(Color.green, Px(px, 0, 3), 1e-4f);
    }

    // ---- Counter ----
    static Counter NewCounter(bool zero)
    {
        // Sets up three digit images and ten glyph sprites named "0" to "9", so the digit on
        // screen can be read back from the sprite name.
        var counter = Example.Add<Counter>(new GameObject("HUD"), "Points");
        counter.Digits = Enumerable.Range(0, 3).Select(i => Example.Add<Image>(counter.gameObject, "Digit" + i).gameObject).ToArray();
        counter.Glyphs = Enumerable.Range(0, 10).Select(i => new Sprite { name = i.ToString() }).ToArray();
        counter.curve1 = counter.curve2 = AnimationCurve.Linear(0, 0, 1, 1);
        counter.zero = zero;
        return counter;
    }
    /// <summary>
    /// Gives one character per slot in Digits order: the sprite name, or "_" when the image is
    /// disabled.
    /// </summary>
    static string Shown(Counter c) => string.Concat(c.Digits.Select(d => d.GetComponent<Image>()).Select(i => i.enabled ? i.sprite.name : "_"));

    [Fact]
    public void CounterHidesLeadingZerosButAlwaysShowsTheOnes()
    {
        var c = NewCounter(false);
        // Digits[0] is the ones place, so "50_" reads 5 ones, 0 tens, hidden hundreds.
        c.SetValue(0); Assert.Equal("0__", Shown(c));
        c.SetValue(305); Assert.Equal("503", Shown(c));
        c.SetValue(40); Assert.Equal("04_", Shown(c));
    }

    [Fact]
    public void CounterWithZeroPutsTheTopDigitInTheLastSlot()
    {
        // With zero set, short values are moved so their top digit lands in the last slot. For 47,
        // slot 2 shows 4 and slot 1 shows 7, which reads "_74". A three-digit value fills every
        // slot, just as it does without zero.
        var c = NewCounter(true);
        c.SetValue(7); Assert.Equal("__7", Shown(c));
        c.SetValue(47); Assert.Equal("_74", Shown(c));
        c.SetValue(0); Assert.Equal("__0", Shown(c));
        c.SetValue(305); Assert.Equal("503", Shown(c));
    }

    // ---- Level lists ----
    class Slots : BasicLevelSelect
    {
        /// <summary>
        /// These wrappers expose BasicLevelSelect's index conversions so the test can call them.
        /// </summary>
        public bool Is(int l) => IsIndex(l);
        public int To(int l) => ToIndex(l);
        public int From(int i) => FromIndex(i);
    }

    [Fact]
    public void LevelSlotsSkipTheSpacerAndTitleOfEveryAct()
    {
        var s = new GameObject("List").AddComponent<Slots>();
        // In every block of 12 slots, the first two are not levels, which leaves ten levels per
        // block.
        for (int slot = 0; slot < 60; slot++) Assert.Equal(slot % 12 > 1, s.Is(slot));
        // Level 9 takes slot 11, the last slot of block 0. Level 10 skips slots 12 and 13 and
        // takes 14. Level 40 takes 48 + 2 = 50.
        Assert.Equal(new[] { 2, 11, 14, 23, 26, 50 }, new[] { 0, 9, 10, 19, 20, 40 }.Select(s.From));
        for (int level = 0; level < 50; level++)
        {
            Assert.True(s.Is(s.From(level)));
            Assert.Equal(level, s.To(s.From(level)));
        }
        Object.DestroyImmediate(s.gameObject);
    }

    [Fact]
    public void LookupGivesGlyphsForKnownNamesAndTheNameOtherwise()
    {
        Assert.Equal("\u00AD", BasicLevelSelect.Lookup("Enter", true));
        Assert.Equal("£", BasicLevelSelect.Lookup("Right Bumper"));
        Assert.Equal("³", BasicLevelSelect.Lookup("A"));
        // The same name "A" gives a different result depending on the second argument. Names with
        // no entry, such as "Q", come back unchanged.
        Assert.Equal("A", BasicLevelSelect.Lookup("A", true));
        Assert.Equal("Q", BasicLevelSelect.Lookup("Q", true));
        Assert.EndsWith(" ®", BasicLevelSelect.Lookup("Left Shift", true));
    }

    static DesktopLevelSelect OpenSettings()
    {
        // Escape pauses the game, and the five frames give the pause menu time to open before the
        // test checks it. RightArrow then moves to the settings page. The cast expects the desktop
        // pause menu to be the one in use.
        Run.Level("Funtown/EnterGaxt");
        Run.Press(KeyCode.Escape);
        Run.Frames(5);
        Assert.True(Player.Paused);
        Run.Press(KeyCode.RightArrow);
        return (DesktopLevelSelect)BasicLevelSelect.PauseMenu;
    }
    /// <summary>
    /// Returns the text of the setting shown in child number row of slayout.
    /// </summary>
    static Text Setting(DesktopLevelSelect m, int row) => m.slayout.transform.Cast<Transform>().ElementAt(row).GetComponent<SettingsItem>().Setting;

    [Fact]
    public void MusicVolumeStepsUpAndWrapsFromFourToZero()
    {
        var menu = OpenSettings();
        Assert.Equal(4, Settings.MusicVol);
        // Music volume starts at 4, and one select on row 0 wraps it to 0. Each step is a quarter,
        // so 1 shows "25%". Sound volume must not change.
        Run.Press(KeyCode.Return);
        Assert.Equal(0, Settings.MusicVol);
        Assert.Equal("0%", Setting(menu, 0).text);
        Run.Press(KeyCode.Return);
        Assert.Equal(1, Settings.MusicVol);
        Assert.Equal("25%", Setting(menu, 0).text);
        Assert.Equal(4, Settings.SoundVol);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ClearSaveNeedsThreeSelectsInARowAndAnyMoveResetsTheCount()
    {
        var menu = OpenSettings();
        var level = Run.Hero.talky.Current;
        // Marks the current level as beaten, so the test can see whether clearing the save took
        // effect.
        GameState.Instance.Update(level, 2, false);
        void Select(int n) { for (int i = 0; i < n; i++) Run.Press(KeyCode.Return); }
        // Nine downward moves reach the clear-save row, which is the last one.
        for (int i = 0; i < 9; i++) Run.Press(KeyCode.DownArrow);
        Select(2);
        Assert.Equal(I2.Loc.ScriptLocalization.PauseMenu.ConfirmContext, menu.Message.text);
        Run.Press(KeyCode.DownArrow); // already the last row: no move, but the count restarts
        Assert.Equal(I2.Loc.ScriptLocalization.PauseMenu.ClearSaveContext, menu.Message.text);
        Select(2);
        Run.Press(KeyCode.UpArrow); // the count is shared, so one select here would unlock everything
        // The Up move reset the count, so this single select leaves nothing unlocked.
        Select(1);
        Assert.False(GameState.Instance.Unlocked);
        Run.Press(KeyCode.DownArrow);
        Select(2);
        // Two selects after a reset do not clear the save, and the dialogue state stays None.
        Assert.True(GameState.Instance.Beaten(level, false));
        Assert.Equal(Talky.TalkyState.None, Run.Hero.talky.State);
        // The third select in a row clears the level and starts loading the menu.
        Select(1);
        Assert.False(GameState.Instance.Beaten(level, false));
        Assert.Equal(Talky.TalkyState.LoadingMenu, Run.Hero.talky.State);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ValidFailsWhenAnotherActionHoldsTheSameKey()
    {
        var menu = OpenSettings();
        Run.Press(KeyCode.DownArrow);
        // Two downward moves land on the restart binding row.
        Run.Press(KeyCode.DownArrow);
        Assert.Equal(I2.Loc.ScriptLocalization.PauseMenu.RestartBindingContext, menu.Message.text);
        var b = Run.Hero.bindings;
        // Giving Gun the same key as Jump makes the message switch to the duplicate-key text after
        // one frame.
        b.Gun.AddBinding(b.Jump.Bindings.First());
        Run.Frames(1);
        Assert.Equal(I2.Loc.ScriptLocalization.PauseMenu.duplicatekey, menu.Message.text);
        var all = b.Actions.ToArray();
        // Jump fails against the full action list because Gun shares its key. Restart passes, and
        // Jump checked only against itself passes, so an action never clashes with itself.
        Assert.False(menu.Valid(b.Jump, all));
        Assert.True(menu.Valid(b.Restart, all));
        Assert.True(menu.Valid(b.Jump, new[] { b.Jump }));
    }

    // ---- Tiles ----
    [Fact]
    public void MossRuleKeepsItselfAndGrowsGrassIntoTheAirAbove()
    {
        Run.Level("Funtown/Funtown12", editor: true);
        var tm = TileManager.Get();
        for (int x = 14; x < 18; x++)
        {
            // Cells 14 to 17 of row 1 must hold sprite 9, with sprite 10 in the air above them.
            // The cells just past either end stay 0.
            Assert.Equal(9, tm.get(new Coord(x, 1)).Sprite);
            Assert.Equal(10, tm.get(new Coord(x, 2)).Sprite);
        }
        Assert.Equal(0, tm.get(new Coord(18, 1)).Sprite);
        Assert.Equal(0, tm.get(new Coord(13, 2)).Sprite);
    }

    [Fact]
    public void GrowIntoLetsARuleOverwriteAnOccupiedNeighbour()
    {
        Run.Level("Funtown/Funtown12");
        var tm = TileManager.Get();
        var rule = tm.palette.types[9].rules[0];
        // Retargets the first rule of tile type 9. Without GrowInto, the occupied cell (15, 0)
        // keeps its 1.
        rule.ST = 8;
        tm.Step();
        Assert.Equal(1, tm.get(new Coord(15, 0)).Sprite);
        rule.GrowInto = true;
        tm.Step();
        // With GrowInto set, the occupied neighbour takes the rule's 8. The source cell keeps 9,
        // and a cell away from type 9, such as (20, 0), keeps 1.
        Assert.Equal(8, tm.get(new Coord(15, 0)).Sprite);
        Assert.Equal(9, tm.get(new Coord(15, 1)).Sprite);
        Assert.Equal(1, tm.get(new Coord(20, 0)).Sprite);
    }

    [Fact]
    public void ARuleWithAParticlePlacesASpawnerWithItsTilesFlags()
    {
        Run.Level("Funtown/Funtown12");
        var tm = TileManager.Get();
        tm.palette.types[11].Nightmare = true;
        Assert.Equal(11, tm.get(new Coord(32, 1)).Sprite);
        tm.Step();
        // The step must place an Atom spawner one cell above the tile. The spawner carries the
        // tile type's Nightmare flag and not Baby, and the tile itself becomes 0.
        var spawner = Object.FindObjectsOfType<Spawner>().Single(s => s.runjectName == "Atom" && s.transform.position == new Vector3(32, 2));
        Assert.True(spawner.Nightmare);
        Assert.False(spawner.Baby);
        Assert.Equal(0, tm.get(new Coord(32, 1)).Sprite);
        tm.Step();
        // The emptied tile spawns nothing on the next step, so only one spawner sits at that spot.
        Assert.Single(Object.FindObjectsOfType<Spawner>(), s => s.transform.position == new Vector3(32, 2));
    }

    [Fact]
    public void NegativeCellsFindTheirChunkByFloorDivision()
    {
        Run.Level("Funtown/Funtown05");
        var tm = TileManager.Get();
        Assert.Equal(1, tm.get(new Coord(10, -6)).Sprite);
        Assert.Equal(0, tm.get(new Coord(10, -5)).Sprite);
        // Chunks are 20 cells wide. (0, -1) and (19, -20) share a chunk. (-1, -1) falls in chunk
        // (-1, -1), and x = -21 floors to chunk -2 (from -1.05), not -1.
        Assert.Same(tm.getChunkFor(new Coord(0, -1)), tm.getChunkFor(new Coord(19, -20)));
        Assert.Equal(new Coord(-1, -1), tm.getChunkFor(new Coord(-1, -1)).loc);
        Assert.Equal(new Coord(-2, 0), tm.getChunkFor(new Coord(-21, 0)).loc);
    }

    [Fact]
    public void CoordFromFloatsFloorsTowardsMinusInfinity()
    {
        // Flooring, not truncation: -0.5 becomes -1 where truncation would give 0, and -0.0001
        // becomes -1.
        Assert.Equal(new Coord(-1, 2), new Coord(-0.5f, 2.7f));
        Assert.Equal(new Coord(-2, -1), new Coord(-2f, -0.0001f));
        Assert.Equal(new Coord(3, 0), new Coord(3.999f, 0f));
    }

    // ---- Enemies ----
    static T CopyOf<T>(float x, float y) where T : Runject
    {
        Example.Spawner(typeof(T).Name, new Vector3(x, y)).Spawn();
        // Single fails unless exactly one spawned copy sits at exactly the requested position.
        return Object.FindObjectsOfType<T>().Single(r => r.copy && r.transform.position == new Vector3(x, y));
    }

    [Fact]
    public void KilljectDamageDrainsPointThreeAFrame()
    {
        Run.Level("Funtown/PewPewPew");
        var cam = CameraMan.Get();
        var duster = CopyOf<CropDuster>(cam.levelPoint.x + 15, 3.5f);
        Run.Frames(2);
        var body = duster.renderer;
        Assert.Equal(Vector3.one, body.transform.localScale);
        // The shot starts damage at 1. Each frame takes 0.3 off, so the steps are 0.7, 0.4, 0.1,
        // and then a clamp to 0. Scale x is 1 + 0.2 * left, and _Damage is clamp01(2 * left): 1,
        // 0.8, 0.2, 0.
        duster.Shoot(Run.Hero.Shootbox.gameObject);
        foreach (var left in new[] { 0.7f, 0.4f, 0.1f, 0f })
        {
            Run.Frames(1);
            Near(1 + 0.2f * left, body.transform.localScale.x, 1e-4f);
            Near(Mathf.Clamp01(left * 2), body.material.GetFloat("_Damage"), 1e-4f);
        }
        // an enemy with no renderer takes its hits all the same
        var bare = CopyOf<CropDuster>(cam.levelPoint.x + 15, 6.5f);
        bare.renderer = null;
        bare.Shoot(Run.Hero.Shootbox.gameObject);
        Run.Frames(2);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LoopRunsOnlyForCopiesInsideTheWindow()
    {
        Run.Level("Funtown/PewPewPew");
        var lp = CameraMan.Get().levelPoint.x;
        var edge = Run.Hero.ScreenEdge;
        // Only the copy at +40 may move. The copy at +60 does not, so the active window ends
        // somewhere between 40 and 60 units past the level point. The copy 22 units beyond the
        // left screen edge and the plain instance made from the template also stay still.
        var inside = CopyOf<CropDuster>(lp + 40, 3.5f);
        var right = CopyOf<CropDuster>(lp + 60, 3.5f);
        var left = CopyOf<CropDuster>(lp - edge - 22, 3.5f);
        var template = AllObjects.instances["CropDuster"];
        var plain = Object.Instantiate(template);
        plain.transform.position = new Vector3(lp + 40, 6.5f);
        plain.SetActive(true);
        var start = new[] { inside, right, left, plain.GetComponent<CropDuster>() }.Select(d => d.transform.position).ToArray();
        Run.Frames(5);
        Assert.NotEqual(start[0], inside.transform.position);
        Assert.Equal(start[1], right.transform.position);
        Assert.Equal(start[2], left.transform.position);
        Assert.Equal(start[3], plain.transform.position);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SawLaunchScalesOnceThenAddsWithAFloorOnSidewaysSpeed()
    {
        Run.Level("Funtown/Funtown03");
        var lp = CameraMan.Get().levelPoint.x;
        var saw = CopyOf<Saw>(lp + 20, 6.5f);
        Run.Frames(2);
        var p0 = saw.transform.position;
        Run.Frames(2);
        // Before launch the saw stays in place.
        Assert.Equal(p0, saw.transform.position);
        Player.SawDislodged = false;
        // A launch of (2, 0) times 3 gives a sideways speed of 6 per second. It must set
        // SawDislodged and make the body kinematic.
        saw.Launch(new Vector3(2, 0), 3);
        Assert.True(Player.SawDislodged && saw.launched);
        Assert.True(saw.GetComponent<Rigidbody2D>().isKinematic);
        float Step()
        {
            float x = saw.transform.position.x;
            Run.Frames(1);
            return saw.transform.position.x - x;
        }
        Near(6 * Player.DeltaTime, Step(), 1e-4f);
        saw.Launch(new Vector3(0, 4), 3);
        // A purely upward launch keeps the sideways speed at 6. The next sideways launch brings it
        // to 18. However many launches happen, there is still a single Rigidbody2D.
        Near(6 * Player.DeltaTime, Step(), 1e-4f);
        saw.Launch(new Vector3(1, 0), 3);
        Near(18 * Player.DeltaTime, Step(), 1e-4f);
        Assert.Single(saw.GetComponents<Rigidbody2D>());
    }

    [Fact]
    public void SpawnerFlagsPickTheModesTheySpawnIn()
    {
        Run.Level("Funtown/EnterGaxt");
        try
        {
            int x = 200;
            foreach (var mode in new[] { GameMode.Normal, GameMode.Trial, GameMode.Nightmare })
            {
                MenuCam.Mode = mode;
                var got = "";
                foreach (var (nightmare, baby) in new[] { (false, false), (true, false), (false, true), (true, true) })
                {
                    // Each spawner gets a fresh x three units further along, so the counts never
                    // pick up an earlier turret.
                    var s = Example.Spawner("Turret", new Vector3(x += 3, 40));
                    s.Nightmare = nightmare;
                    s.Baby = baby;
                    s.Spawn();
                    got += Object.FindObjectsOfType<Turret>().Count(t => t.transform.position == s.transform.position);
                }
                // Each character counts the turrets for one flag pair, in the order (none),
                // Nightmare, Baby, both. In Nightmare mode only the unflagged and
                // Nightmare-flagged spawners spawn. In other modes only the unflagged and
                // Baby-flagged ones do, and a spawner with both flags never spawns.
                Assert.Equal(mode == GameMode.Nightmare ? "1100" : "1010", got);
            }
        }
        finally { MenuCam.Mode = GameMode.Normal; }
    }

    // ---- Smaller pieces ----
    [Fact]
    public void SplashMakeRaisesBubblesBelowAndSpraysAbove()
    {
        Run.Level("Funtown/Funtown05");
        var splash = Splash.Instance;
        Assert.NotNull(splash);
        Run.Frames(10);
        float x = Run.Hero.camera.PID.Focus.x;
        int bubbles = splash.bubbles.particleCount, spray = splash.splash.particleCount;
        // A downward direction adds 20 bubbles at (x, -0.3) with start speed 15 and no spray.
        // After one frame, six texels of _WaterSplash have alpha above 0.9.
        splash.Make(x, 3, new Vector2(0.1f, -1));
        Assert.Equal(bubbles + 20, splash.bubbles.particleCount);
        Assert.Equal(spray, splash.splash.particleCount);
        Assert.True((new Vector3(x, -0.3f) - splash.bubbles.transform.position).magnitude < 1e-4f);
        Assert.Equal(15, splash.bubbles.startSpeed);
        Run.Frames(1);
        var raised = ((Texture2D)Shader.GetGlobalTexture("_WaterSplash")).GetPixels().Count(p => p.a > 0.9f);
        Assert.Equal(6, raised);
        // An upward direction adds 10 spray particles at (x, 0.3) with start speed 10.
        splash.Make(x, 2, new Vector2(0, 0.2f));
        Assert.Equal(spray + 10, splash.splash.particleCount);
        Assert.True((new Vector3(x, 0.3f) - splash.splash.transform.position).magnitude < 1e-4f);
        Assert.Equal(10, splash.splash.startSpeed);
    }

    static Vector3[] StarField()
    {
        var stars = Object.FindObjectOfType<Stars>();
        // Gives the vertices in world space, offset by the Stars object's position.
        return stars.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v + stars.transform.position).ToArray();
    }

    [Fact]
    public void StarsAreSeededByTheSceneName()
    {
        Run.Level("Funtown/EnterGaxt");
        var first = StarField();
        var hero = Run.Hero;
        // The field is centred midway between the first and last checkpoints.
        var mid = (hero.checkpoints[0].transform.position + hero.checkpoints.Last().transform.position) / 2;
        Assert.Equal(mid, Object.FindObjectOfType<Stars>().transform.position);
        foreach (var v in first.Where(v => v != mid))
        {
            Assert.InRange(v.z - mid.z, 200, 500);
            // Every star except one at the centre must lie 200 to 500 units ahead in z, inside a
            // cone where |dx| ≤ 1.25 * dz + 1. For example, at dz = 400 the limit is 501.
            Assert.InRange(Mathf.Abs(v.x - mid.x), 0, 500 / 400f * (v.z - mid.z) + 1);
        }
        // Changing Unity's global seed must not change the field. Reloading the same scene gives
        // the same stars, and a different scene gives different ones.
        UnityEngine.Random.seed = 99;
        Run.Level("Funtown/EnterGaxt");
        Assert.Equal(first, StarField());
        Run.Level("Funtown/Funtown07");
        Assert.NotEqual(first, StarField());
    }

    [Fact]
    public void RenderTextureIsTheScreenOverPppRoundedUpOrFixedAt320High()
    {
        Run.Level("Funtown/EnterGaxt");
        var cam = Run.Hero.camera.camera;
        var screen = Object.FindObjectOfType<RenderScreen>().GetComponent<RawImage>();
        try
        {
            Assert.Equal((640, 360), (cam.targetTexture.width, cam.targetTexture.height));
            Screen.SetResolution(1920, 1080, false);
            Run.Frames(3);
            // At 1920x1080 the texture becomes 642 wide. The raw image reaches 3 / 1920 past each
            // side, and 642 * 3 = 1926 = 1920 + 6 pixels, three on each side.
            Assert.Equal((642, 360), (cam.targetTexture.width, cam.targetTexture.height));
            Assert.Same(cam.targetTexture, screen.texture);
            Near(-3 / 1920f, screen.rectTransform.anchorMin.x, 1e-6f);
            Near(1 + 3 / 1920f, screen.rectTransform.anchorMax.x, 1e-6f);
            Screen.SetResolution(800, 600, false);
            Run.Frames(3);
            // At 800x600 the height is fixed at 320 and the width is 426.
            Assert.Equal((426, 320), (cam.targetTexture.width, cam.targetTexture.height));
        }
        finally { Screen.SetResolution(1280, 720, false); }
    }

    [Fact]
    public void VfloorSnapsXAndYDownToSixteenthsAndTheCameraSitsOnThatGrid()
    {
        // 1.37 * 16 = 21.92 floors to 21, giving 1.3125. -0.01 * 16 = -0.16 floors to -1, giving
        // -0.0625. z is left untouched.
        Assert.Equal(new Vector3(1.3125f, -0.0625f, 5.55f), SmoothCam.vfloor(new Vector3(1.37f, -0.01f, 5.55f)));
        Run.Level("Funtown/EnterGaxt");
        for (int f = 0; f < 10; f++)
        {
            // With RightShift held each frame, the camera's local position times 16 must stay a
            // whole number.
            Run.Frames(1, KeyCode.RightShift);
            var p = Run.Hero.camera.transform.localPosition * 16;
            Assert.Equal(Mathf.Round(p.x), p.x);
            Assert.Equal(Mathf.Round(p.y), p.y);
        }
    }

    [Fact]
    public void PppFitsNineteenTilesAndPins1536ToFour()
    {
        try
        {
            // The Select is lazy, so each resolution change happens only when ToArray runs it, one
            // height at a time, with PPP read right after its own change.
            var ppp = new[] { (720, 2), (1080, 3), (1536, 4), (1824, 6) }.Select(s =>
            {
                Screen.SetResolution(s.Item1 * 16 / 9, s.Item1, false);
                return (s.Item1, SmoothCam.PPP);
            });
            Assert.Equal(new[] { (720, 2), (1080, 3), (1536, 4), (1824, 6) }, ppp.ToArray());
        }
        finally { Screen.SetResolution(1280, 720, false); }
    }

    [Fact]
    public void SignedAngleWrapsIntoMinusPiToPi()
    {
        float pi = Mathf.PI;
        // Pi maps to -pi, and -pi stays -pi, so the range is -pi inclusive up to pi exclusive.
        foreach (var (a, e) in new[] { (0f, 0f), (3 * pi / 2, -pi / 2), (-3 * pi / 2, pi / 2), (pi, -pi), (-pi, -pi), (5 * pi + 0.1f, -pi + 0.1f), (0.5f, 0.5f) })
            Near(e, RMath.SignedAngle(a), 1e-4f);
    }

    [Fact]
    public void ExplodeKeepsTheLargestShakeButAddsEveryKick()
    {
        Run.Level("Funtown/EnterGaxt");
        var cam = CameraMan.Get();
        // explode is private, so reflection reads it.
        var shake = typeof(CameraMan).GetField("explode", BindingFlags.NonPublic | BindingFlags.Instance);
        var v = cam.PID.Velocity;
        cam.Explode(5);
        cam.Explode(1);
        // The shake keeps only the larger request, 0.4 times the amount: 5 gives 2, and the
        // following 1 does not lower it. The kicks add up: (5 + 1) * 0.8 = 4.8 on the vertical
        // velocity.
        Near(2, (float)shake.GetValue(cam), 1e-5f);
        Near(v.y + 4.8f, cam.PID.Velocity.y, 1e-4f);
        cam.Explode(6);
        Near(2.4f, (float)shake.GetValue(cam), 1e-5f);
        Run.Frames(1);
        // Explode(6) raises the shake to 2.4, and one frame later it has fallen to 2.37.
        Near(2.37f, (float)shake.GetValue(cam), 1e-5f);
    }
}
