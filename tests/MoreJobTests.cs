// Jobs 11 to 19 of ../shared/JOBS.md: one short test each, run through the game's own code as the example host joins it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityAnalyticsHeatmap;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MoreJobTests
{
    static Color[] Palette() => ((Texture2D)Shader.GetGlobalTexture("_PaletteLookup")).GetPixels();
    static float Snap(float v) => Mathf.Floor(v * 16) / 16;

    /// <summary>Reads Runput inside each frame, after the game's own scripts, as any script of the game would.</summary>
    class InputProbe : MonoBehaviour
    {
        public readonly List<string> Seen = new List<string>();
        void Update() => Seen.Add((Runput.JUMP ? "J" : "") + (Runput.GUN ? "G" : "") + (Runput.RESTART ? "R" : "") + (Runput.RIGHT ? ">" : "") + (Runput.SELECT ? "S" : ""));
    }

    [Fact]
    public void TileWorldGrowsMossAndNestsThenBuildsMeshesAndSolids()
    {
        var hero = Run.Level("Funtown/Funtown12", editor: true);
        var m = TileManager.Get();
        int At(int x, int y) => m.getActive(new Coord(x, y)).Sprite;
        // checkpoints come from the marker tiles (x 2, 42, 91); the first and last get the act's palette
        Assert.Equal(3, hero.checkpoints.Count);
        Assert.All(hero.checkpoints.Zip(new[] { 2, 42, 91 }), p => Assert.InRange(p.First.transform.position.x - p.Second, 0, 1));
        Assert.NotNull(hero.checkpoints[0].RegPal);
        Assert.NotNull(hero.checkpoints[2].RegPal);
        // 25 automaton steps: moss (9) stays and grows grass (10) above; the nest (11) leaves an Atom spawner above
        for (int x = 14; x < 18; x++)
        {
            Assert.Equal(9, At(x, 1));
            Assert.Equal(10, At(x, 2));
            Assert.True(m.solids[x + m.sizeX]);
            Assert.False(m.solids[x + 2 * m.sizeX]);
        }
        Assert.Equal(0, At(32, 1));
        Assert.Equal(new Vector3(32, 2), Assert.Single(Object.FindObjectsOfType<Spawner>(), s => s.transform.position.x == 32).transform.position);
        Assert.Contains(Runject.All, r => r.copy && r is Atom && Mathf.Abs(r.transform.position.x - 32) < 2);
        // meshes of chunk (0,0): 20 ground + 4 moss quads in front, 4 grass quads behind; padding shared with the neighbour
        var c0 = m.chunks[new Coord(0, 0)];
        Assert.Equal(96, c0.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Equal(16, c0.transform.Find("Background").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Same(m.chunks[new Coord(1, 0)].tiles[TileChunk.countPadded + 2], c0.tiles[(TileChunk.countPadded - 1) * TileChunk.countPadded + 2]);
        // a rebuild destroys the meshes it replaces
        var old = c0.GetComponent<MeshFilter>().sharedMesh;
        m.UpdateChunks();
        Assert.True(old == null);
        // Cleanup drops the ring of empty chunks that stitching made
        Assert.True(m.chunks.Count > 6);
        m.Cleanup();
        Assert.Equal(6, m.chunks.Count);
        Run.Frames(1);
        Assert.Equal(6, Object.FindObjectsOfType<TileChunk>().Length);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PaletteBlendsBetweenCheckpointsRotatesRowsAndWipesOnDeath()
    {
        var hero = Run.Level("Lunar/OmegaBase");
        var cps = hero.checkpoints;
        var first = cps[0].RegPal.colors;
        cps.Last().RegPal.colors = Enumerable.Repeat(Color.green, ColorPalette.COLS).ToArray();
        // passing the middle checkpoint flashes row 0 orange, gone 30 frames later
        for (int i = 0; i < 300 && hero.FlashAmmount == 0; i++) Run.Frames(1);
        Assert.InRange(hero.FlashAmmount, 0.9f, 1);
        float red = Palette().Take(ColorPalette.COLS).Average(c => c.r);
        Run.Frames(30);
        Assert.Equal(0, hero.FlashAmmount);
        Assert.True(red > Palette().Take(ColorPalette.COLS).Average(c => c.r) + 0.3f);
        float x0 = cps[0].transform.position.x, t = (hero.camera.levelPoint.x - x0) / (cps.Last().transform.position.x - x0);
        Assert.InRange(t, 0.3f, 0.9f);
        var px = Palette();
        for (int i = 9; i < ColorPalette.COLS; i++)
        {
            // row 0: the blend of the two checkpoint palettes, give or take the 0.1 colour curve
            var want = Color.Lerp(first[i], Color.green, t);
            Assert.InRange(px[i].r - want.r, -0.11f, 0.11f);
            Assert.InRange(px[i].g - want.g, -0.11f, 0.11f);
            Assert.InRange(px[i].b - want.b, -0.11f, 0.11f);
            // row 1: row 0 turned 72 degrees of HUSL hue (Rotate 0.2 over 2 rows)
            float turn = new HUSL.HuslColor(px[i + ColorPalette.COLS]).H - new HUSL.HuslColor(px[i]).H;
            Assert.InRange((turn + 360) % 360, 71.5f, 72.5f);
        }
        Assert.Equal(0.25f, Shader.GetGlobalFloat("_Indices"));
        // Restart kills the hero: the death wipe turns row 0 into red-magenta greys over four rows
        Run.Press(KeyCode.Space);
        Run.Frames(10);
        Assert.True(hero.dead);
        px = Palette();
        Assert.All(px.Take(ColorPalette.COLS), c => { Assert.Equal(0, c.g, 3); Assert.InRange(c.b - c.r * 0.392f, -0.01f, 0.01f); });
        Assert.Equal(0.75f, Shader.GetGlobalFloat("_Indices"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void CameraSnapsOnResetFollowsInPixelStepsShakesWithTheGunAndExplodes()
    {
        var hero = Run.Level("Funtown/EnterGaxt");
        var cam = hero.camera;
        var pos = cam.transform;
        Run.Press(KeyCode.Space);
        for (int i = 0; i < 300 && hero.dead; i++) Run.Frames(1);
        // respawn at the restart checkpoint: the camera jumps straight to its focus, on the 1/16 grid
        Assert.False(hero.dead);
        Assert.Equal(hero.checkpoints[1].transform.position.x, cam.levelPoint.x, 1);
        Assert.Equal(Snap(cam.PID.Focus.x), pos.position.x);
        Assert.Equal(Snap(cam.PID.Focus.y), pos.position.y);
        Run.Frames(30);
        float rest = pos.position.y;
        var shaken = new List<float>();
        for (int i = 0; i < 8; i++)
        {
            float before = pos.position.x;
            Run.Frames(1, KeyCode.RightShift);
            shaken.Add(pos.position.y);
            Assert.Equal(Snap(pos.position.x), pos.position.x);
            Assert.InRange(pos.position.x - before, 0.1f, 0.5f);
            Assert.InRange(pos.position.x - cam.PID.Focus.x, -1, 1);
        }
        // the gun shakes the view by a triangle wave of 1/8
        Assert.Equal(new[] { rest - 0.125f, rest, rest + 0.125f }, shaken.Distinct().OrderBy(y => y));
        // an atom collected goes off and the explosion jolts the camera
        for (int i = 0; i < 200 && hero.CurrentPoints == 0; i++) Run.Frames(1);
        Assert.Equal(1, hero.CurrentPoints);
        var jolt = new List<float>();
        for (int i = 0; i < 8; i++) { Run.Frames(1); jolt.Add(pos.position.y); }
        Assert.True(jolt.Max() - jolt.Min() > 0.25f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ScreenEffectsSizeTheRenderTextureAndPublishTheirGlobals()
    {
        var hero = Run.Level("Funtown/EnterGaxt");
        var cam = hero.camera.camera;
        cam.GetComponent<PaletteLookup>().mat.EnableKeyword("TEXTUREDBACKGROUND");
        var back = Object.FindObjectOfType<Background>().GetComponent<Renderer>();
        var block = new MaterialPropertyBlock();
        back.GetPropertyBlock(block);
        float frameX = block.GetFloat("_X");
        Run.Frames(5);
        // render texture: 1280x720 at 2 screen pixels a texel, shown by the RawImage
        var screen = Object.FindObjectOfType<RenderScreen>().GetComponent<RawImage>();
        Assert.Equal((640, 360), (cam.targetTexture.width, cam.targetTexture.height));
        Assert.Same(cam.targetTexture, screen.texture);
        Assert.True(Shader.IsKeywordEnabled("INDEXED") && !Shader.IsKeywordEnabled("REPLACED"));
        // palette lookup pass: background scroll from the camera's offset to the first checkpoint
        Vector2 campos = (cam.transform.position - hero.checkpoints[0].transform.position + Vector3.right * Talky.LevelMultiplier / 20f) * PaletteLookup.bgfactor;
        Assert.Equal(campos, (Vector2)Shader.GetGlobalVector("_CameraPos"));
        Assert.Equal(campos / 8f, (Vector2)Shader.GetGlobalVector("_BackgroundPos"));
        // the water line (y 0) sits below the middle of the view
        Assert.InRange(Shader.GetGlobalFloat("_WaterLevel"), -0.5f, -0.01f);
        // animated background: a 2048 noise sheet, one frame every 5 updates
        Assert.Equal(2048, back.sharedMaterial.GetTexture("_Indexed").width);
        back.GetPropertyBlock(block);
        Assert.Equal((frameX + 1) % 8, block.GetFloat("_X"));
        // stars between the first and last checkpoint; miasma under the camera; stick; overlay layer; FPS
        var stars = Object.FindObjectOfType<Stars>();
        Assert.Equal(800, stars.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Equal((hero.checkpoints[0].transform.position.x + hero.checkpoints.Last().transform.position.x) / 2, stars.transform.position.x);
        Assert.Equal(cam.transform.position.x, Object.FindObjectOfType<Miasma>().transform.position.x);
        Assert.Equal(13, Object.FindObjectOfType<MeasuringStick>().transform.localScale.x);
        Assert.Equal("Overlay", Object.FindObjectOfType<Overlay>().GetComponent<Renderer>().sortingLayerName);
        Assert.Equal("FPS: 60", Object.FindObjectOfType<FPSCounter>().GetComponent<Text>().text);
        // bubbles that sink to or below the water line pop
        var bubbles = Object.FindObjectOfType<bubblepop>().GetComponent<ParticleSystem>();
        bubbles.transform.position = new Vector3(10, -1);
        bubbles.Emit(3);
        bubbles.transform.position = new Vector3(10, 1, 5);
        bubbles.Emit(2);
        Run.Frames(2);
        var left = new ParticleSystem.Particle[8];
        Assert.Equal(2, bubbles.GetParticles(left));
        Assert.All(left.Take(2), p => Assert.True(p.position.y > 0 && p.position.z == 0));
        // a bigger window: 1920x1080 at 3 pixels a texel, 640 rounded up to 642, overshoot split
        try
        {
            Screen.SetResolution(1920, 1080, false);
            Run.Frames(2);
            Assert.Equal((642, 360), (cam.targetTexture.width, cam.targetTexture.height));
            Assert.Equal(-3f / 1920, screen.rectTransform.anchorMin.x, 5);
        }
        finally { Screen.SetResolution(1280, 720, false); }
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void WaterSplashesMakeBubblesAndWavesGoingInAndSprayComingOut()
    {
        var hero = Run.Level("Funtown/Funtown05");
        var water = Splash.Instance;
        float[] Heights() => ((Texture2D)Shader.GetGlobalTexture("_WaterSplash")).GetPixels().Select(p => p.a).ToArray();
        var calm = Heights();
        for (int i = 0; i < 120 && hero.transform.position.y >= 0; i++) { calm = Heights(); Run.Frames(1); }
        // in: 20 bubbles under the surface, a crest where the hero went in
        var ps = new ParticleSystem.Particle[40];
        Assert.Equal(20, water.bubbles.GetParticles(ps));
        Assert.All(ps.Take(20), p => Assert.True(p.position.y < 0));
        Assert.Equal(0, water.splash.particleCount);
        Assert.True(Heights().Max() > calm.Max() + 0.04f);
        // out: water gravity lifts the hero back; 10 splash drops above it and a trough
        for (int i = 0; i < 120 && hero.transform.position.y < 0; i++) Run.Frames(1);
        Assert.Equal(10, water.splash.GetParticles(ps));
        Assert.All(ps.Take(10), p => Assert.True(p.position.y > 0));
        Assert.True(Heights().Min() < 0.4f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void InputGivesActionsShiftsRepeatSelectAndTouchesPerFrame()
    {
        Run.Level("Funtown/EnterGaxt");
        Assert.Equal((WinShift.LeftShift, WinShift.RightShift), (Runput.JumpShift, Runput.GunShift));
        var probe = new GameObject("Probe").AddComponent<InputProbe>();
        Run.Frames(1);
        probe.Seen.Clear();
        Run.Frames(1, KeyCode.LeftShift);
        Run.Frames(1, KeyCode.RightShift);
        Run.Frames(2, KeyCode.Space);
        Run.Frames(2, KeyCode.Return);
        Run.Frames(20, KeyCode.RightArrow);
        Run.Frames(1);
        Input.SetTouches(new Touch { position = new Vector2(100, 300), phase = TouchPhase.Stationary });
        Run.Frames(1);
        Input.SetTouches(new Touch { position = new Vector2(1000, 300), phase = TouchPhase.Moved });
        Run.Frames(1);
        Input.SetTouches(new Touch { position = new Vector2(100, 300), phase = TouchPhase.Ended });
        Run.Frames(1);
        var right = Enumerable.Range(1, 20).Where(i => probe.Seen[5 + i] == ">");
        Assert.Equal(new[] { "J", "G", "RS", "", "S", "" }, probe.Seen.Take(6));
        Assert.Equal(new[] { 1, 15, 20 }, right);
        Assert.Equal(new[] { "", "J", "G", "" }, probe.Seen.Skip(26));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TextsComeFromTheirTermsAndTheColourCallbackFillsIn()
    {
        // every term the scripts ask for is in the game's terms
        foreach (var group in typeof(I2.Loc.ScriptLocalization).GetNestedTypes())
            foreach (var term in group.GetProperties())
                Assert.False(string.IsNullOrEmpty((string)term.GetValue(null)), group.Name + "/" + term.Name);
        Run.Level("Funtown/EnterGaxt");
        Run.Press(KeyCode.Escape);
        Run.Frames(3);
        var menu = Object.FindObjectOfType<DesktopLevelSelect>();
        Assert.Equal(new[] { "Music volume", "Sound volume", "Jump", "Shoot", "Restart", "Reset keys", "Windowed", "VSync", "Unlock everything", "Clear save" },
            menu.slayout.GetComponentsInChildren<SettingsItem>().Select(s => s.Label.text));
        Assert.Matches("^Press .+ to return to the menu$", menu.ExitText.text);
        var names = Object.FindObjectsOfType<LevelItem>().Select(l => l.levelname.text).ToList();
        Assert.Contains("1. ENTERGAXT", names);
        Assert.Contains("3. FUNTOWN 03", names);
        // I2 sends OnModifyLocalization to the localized object; the callback puts in the colour's term
        var label = new GameObject("Label");
        label.AddComponent<I2.Loc.CallbackNotification>();
        I2.Loc.Localize.MainTranslation = "Wear {PLAYER_COLOR}";
        Host.SendToObject(label, "OnModifyLocalization");
        Assert.Equal("Wear Red", I2.Loc.Localize.MainTranslation);
        Assert.Empty(Host.Errors);
    }

    static IEnumerator After(float seconds, Action done)
    {
        yield return new WaitForSeconds(seconds);
        done();
    }

    [Fact]
    public void SelectorPlaysThenGoesKillDestroysAndCoroutinesRunAcrossScenes()
    {
        Run.Start();
        var go = new GameObject("Nav");
        var sound = go.AddComponent<AudioSource>();
        sound.clip = new AudioClip("nav", 0.5f);
        var selector = go.AddComponent<Selector>();
        var doomed = new GameObject("Doomed");
        var kill = doomed.AddComponent<Destroy>();
        Run.Frames(1);
        // as the animation events would call them
        selector.Play();
        kill.Kill();
        bool ran = false;
        I2.CoroutineManager.Start(After(0.3f, () => ran = true));
        Run.Frames(6);
        Assert.False(doomed);
        Assert.False(sound.isPlaying);
        Host.LoadScene("NewMenu/NewMenu");
        Run.Frames(10);
        Assert.True(go && sound.isPlaying);
        Assert.False(ran);
        Run.Frames(4);
        Assert.True(ran);
        Run.Frames(20);
        Assert.True(go);
        Run.Frames(5);
        Assert.False(go);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OnlineServicesSignInShowScreensReportAchievementsAndEvents()
    {
        Run.Start();
        Run.Frames(2);
        var menu = Object.FindObjectOfType<MenuCam>();
        Assert.True(Social.localUser.authenticated);
        // sign out from the GPG window, then the GPG button signs in again and opens it
        menu.PlaySignoutButton.onClick.Invoke();
        Assert.False(Social.localUser.authenticated);
        Assert.Equal("True", PlayerPrefs.GetString(MenuCam.dec));
        menu.GPG.onClick.Invoke();
        Assert.True(Social.localUser.authenticated);
        Assert.Equal("False", PlayerPrefs.GetString(MenuCam.dec));
        Assert.True(menu.GPGWindow.gameObject.activeSelf);
        menu.PlayAchievementsButton.onClick.Invoke();
        Assert.False(menu.GPGWindow.gameObject.activeSelf);
        // a death on Hazardust's spikes goes to the heatmap
        var hero = Run.Level("Funtown/Hazardust");
        for (int i = 0; i < 300 && !hero.dead; i++) Run.Frames(1);
        var die = HeatmapEvent.Sent.Last();
        Assert.Equal(("Die", "Funtown/Hazardust"), (die.name, (string)die.data["level"]));
        Assert.InRange(die.position.x - hero.transform.position.x, -1, 1);
        // a level run without Jump reports ONLY_SHOOT and a "completed" event
        int sent = Analytics.Sent.Count;
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            hero = Run.Level("Funtown/EnterGaxt");
            for (int i = 0; i < 600 && !hero.LevelEnded; i++) Run.Frames(1);
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Reported Achievement ONLY_SHOOT", log.ToString());
        Assert.Equal(100, Social.ReportedProgress["YOUR_ACHIEVEMENT_ID_ONLY_SHOOT"]);
        Assert.Contains(Analytics.Sent.Skip(sent), e => e.name == "completed" && (string)e.data["level"] == "Funtown/EnterGaxt");
        Assert.Empty(Host.Errors);
    }
}
