// The example host's prefabs and the placeholder art it gives them: what a real project keeps as assets,
// built in code. No game logic lives here; every behaviour comes from src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class Example
{
    public const int HeroLayer = 8, EnemyLayer = 9;
    public static AudioMixer Mixer;
    public static Dictionary<string, Talky> Talkies;
    static GameObject pausePrefab;
    static Material tileMaterial;

    /// <summary>Gives every serialised field left empty a blank: a child object with that component, a blank
    /// asset, or an array of one blank. Fields holding the game's own behaviours are set by the builders.</summary>
    public static T Fill<T>(T c) where T : Component
    {
        for (var t = c.GetType(); t != null && t.Assembly != typeof(UnityEngine.Object).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                var v = f.GetValue(c);
                if (f.FieldType.IsArray)
                {
                    if (v != null && ((Array)v).Length > 0) continue;
                    var e = Blank(f.FieldType.GetElementType(), c, f.Name);
                    if (e == null) continue;
                    var a = Array.CreateInstance(f.FieldType.GetElementType(), 1);
                    a.SetValue(e, 0);
                    f.SetValue(c, a);
                }
                else if (v == null || (v is UnityEngine.Object o && !o))
                {
                    var b = Blank(f.FieldType, c, f.Name);
                    if (b != null) f.SetValue(c, b);
                }
            }
        return c;
    }

    static object Blank(Type type, Component owner, string name)
    {
        if (type == typeof(Color)) return Color.white;
        if (type == typeof(AnimationCurve)) return new AnimationCurve();
        if (type == typeof(AudioClip)) return new AudioClip(name, 0.5f);
        if (type == typeof(Sprite)) return new Sprite { name = name };
        if (type == typeof(Material)) return new Material(Shader.Find(name));
        if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(1, 1);
        if (type == typeof(AnimationClip)) return new AnimationClip();
        if (type == typeof(AudioMixer)) return Mixer;
        if (type == typeof(Font)) return new Font();
        if (type == typeof(GameObject)) return Child(owner.gameObject, name);
        if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(owner.gameObject, name, type).transform;
        if (type == typeof(ParticleCollision)) return Effect(owner.gameObject, name).GetComponent<ParticleCollision>();
        if (type == typeof(ParticleSystem)) return Effect(owner.gameObject, name);
        if (type == typeof(Renderer)) type = typeof(SpriteRenderer);
        if (type == typeof(Collider2D)) type = typeof(BoxCollider2D);
        if (type == typeof(Graphic)) type = typeof(Image);
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.Assembly != typeof(UnityEngine.Object).Assembly) return null;
        var c = Child(owner.gameObject, name, typeof(Graphic).IsAssignableFrom(type) ? typeof(RectTransform) : null).AddComponent(type);
        if (c is AudioSource s) s.clip = new AudioClip(name, 0.5f);
        return c;
    }

    public static GameObject Child(GameObject parent, string name, Type transform = null)
    {
        var go = new GameObject(name) { layer = parent.layer };
        if (transform != null || parent.transform is RectTransform) go.AddComponent<RectTransform>();
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static T Add<T>(GameObject parent, string name) where T : Component =>
        Child(parent, name, typeof(Graphic).IsAssignableFrom(typeof(T)) ? typeof(RectTransform) : null).AddComponent<T>();

    /// <summary>A particle system with its sound and shock, as the game's effects carry.</summary>
    public static ParticleSystem Effect(GameObject parent, string name, int hits = 0, float speed = 5, float life = 1)
    {
        var go = Child(parent, name);
        var ps = go.AddComponent<ParticleSystem>();
        ps.startSpeed = speed;
        ps.startLifetime = life;
        ps.collision.enabled = hits != 0;
        ps.collision.collidesWith = hits;
        go.AddComponent<AudioSource>();
        Fill(go.AddComponent<ParticleCollision>()).BornShockwave = 1;
        return ps;
    }

    public static ColorPalette Palette(GameObject parent, string name, float hue, float brightness)
    {
        var p = Add<ColorPalette>(parent, name);
        p.colors = Enumerable.Range(0, ColorPalette.COLS).Select(i =>
        {
            var c = new HSBColor((hue + i / 256f) % 1f, 0.6f, brightness * (0.4f + 0.6f * (i % 16) / 15f)).ToColor();
            c.a = i == 0 ? 0 : 1;
            return c;
        }).ToArray();
        return p;
    }

    static void BuildPrefabs()
    {
        Mixer = new AudioMixer { name = "Mixer" };
        tileMaterial = new Material(Shader.Find("Tiles"));
        Host.AddResource("WidgetTexture", new Texture2D(16, 16) { name = "WidgetTexture" });
        Host.AddResource("ActCardTexture", new Texture2D(16, 16) { name = "ActCardTexture" });
        Host.AddResource("AllObjects", Prefab(BuildAllObjects()));
        Host.AddResource("ActCard", Prefab(BuildActCard()));
        pausePrefab = Prefab(BuildPause());
        Talkies = new Dictionary<string, Talky>();
        var names = new Dictionary<string, string> { { "Funtown", "TalkyFuntown" }, { "Lunar", "TalkySpace" }, { "Lava", "TalkyLava" } };
        int threshold = 0;
        foreach (var world in Worlds)
        {
            var talky = BuildTalky(world.Key, world.Value, threshold);
            threshold += world.Value.Take(3).Sum(l => l.Coins);
            Host.AddResource(names[world.Key], Prefab(talky.gameObject));
            Talkies[world.Key] = talky;
        }
    }

    /// <summary>Prefabs are built inactive, so no message reaches them, then kept as active assets.</summary>
    static GameObject Prefab(GameObject root)
    {
        Host.MakeAsset(root);
        root.SetActive(true);
        return root;
    }

    /// <summary>One template of each Runject kind; AllObjects hides them and Spawners copy them.</summary>
    static GameObject BuildAllObjects()
    {
        var root = new GameObject("AllObjects");
        root.SetActive(false);
        root.AddComponent<AllObjects>();
        GameObject Enemy<T>(string name, float w, float h, bool trigger = false) where T : Runject
        {
            var go = Child(root, name);
            go.layer = EnemyLayer;
            var col = go.AddComponent<BoxCollider2D>();
            col.size = new Vector2(w, h);
            col.isTrigger = trigger;
            go.AddComponent<T>().collider2D = col;
            return go;
        }
        int hero = 1 << HeroLayer;
        var atom = Enemy<Atom>("Atom", 1, 1, true);
        Add<SpriteRenderer>(atom, "Sprite").gameObject.AddComponent<Animator>();
        var turret = Enemy<Turret>("Turret", 1, 1).GetComponent<Turret>();
        Add<Animator>(turret.gameObject, "Body");
        turret.bullet_sys = Effect(turret.gameObject, "Bullets", hero, 12, 3);
        var tracking = Enemy<TrackingTurret>("TrackingTurret", 1, 1).GetComponent<TrackingTurret>();
        tracking.ps = tracking.airPs = Effect(tracking.gameObject, "Bullets", hero, 12, 3);
        tracking.waterPs = Effect(tracking.gameObject, "WaterBullets", hero, 6, 3);
        tracking.Agility = 1;
        var duster = Enemy<CropDuster>("CropDuster", 2, 1).GetComponent<CropDuster>();
        duster.gameObject.AddComponent<Animator>();
        duster.ps = Effect(duster.gameObject, "Bullets", hero, 0, 4);
        duster.frequency = 1;
        duster.amplitude = 3;
        var ship = Enemy<TrackerShip>("TrackerShip", 2, 1).GetComponent<TrackerShip>();
        ship.ps = Effect(ship.gameObject, "Bullets", hero, 0, 4);
        ship.Sprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        var saw = Enemy<Saw>("Saw", 2, 2).GetComponent<Saw>();
        var launcher = Enemy<SawLauncher>("SawLauncher", 2, 1).GetComponent<SawLauncher>();
        launcher.prototype = saw;
        var gate = Enemy<EnergyGate>("EnergyGate", 1, 2).GetComponent<EnergyGate>();
        gate.renderer = Add<SpriteRenderer>(gate.gameObject, "Sprite");
        gate.renderer.gameObject.AddComponent<Animator>();
        gate.beam = Child(gate.gameObject, "Beam");
        gate.beam.AddComponent<Animator>();
        gate.beam.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 8);
        gate.beam.transform.localPosition = new Vector3(0, 5);
        Enemy<Plug>("Plug", 3, 1);
        Enemy<WaterWheel>("WaterWheel", 3, 3);
        Enemy<GoalPost>("GoalPost", 1, 4, true);
        Enemy<Rundom>("Rundom", 1, 1);
        foreach (var r in root.GetComponentsInChildren<Runject>(true)) Fill(r);
        return root;
    }

    static GameObject BuildActCard()
    {
        var root = new GameObject("ActCard");
        root.SetActive(false);
        root.AddComponent<RectTransform>();
        var act = root.AddComponent<ActScreen>();
        act.FadeInTime = 0.2f;
        act.ActCardExit = root.AddComponent<AudioSource>();
        act.ActCardExit.clip = new AudioClip("ActCardExit", 1);
        Add<Image>(root, "Title");
        Add<Image>(root, "Act");
        for (int i = 1; i <= 3; i++) Add<Text>(root, "Line" + i);
        act.bottomTitles = Enumerable.Range(0, 7).Select(i => new Sprite { name = "Title" + i }).ToArray();
        return Fill(act).gameObject;
    }

    static GameObject BuildPause()
    {
        var root = new GameObject("Pause");
        root.SetActive(false);
        root.AddComponent<RectTransform>();
        root.AddComponent<Canvas>();
        var menu = Add<DesktopLevelSelect>(root, "Menu");
        var go = menu.gameObject;
        menu.Basic = Color.white;
        menu.Highlighted = new Color(0.5f, 1, 0.65f);
        menu.Locked = Color.gray;
        menu.Atomiks = Color.cyan;
        menu.buttons = new[] { "Menu", "Levels", "Settings" }.Select(n =>
        {
            var b = Add<Button>(go, n);
            b.gameObject.AddComponent<Image>();
            Add<Text>(b.gameObject, "Label").text = n;
            return b;
        }).ToList();
        menu.panels = Enumerable.Range(0, 3).Select(i => (MonoBehaviour)Add<Image>(go, "Panel" + i)).ToList();
        var viewport = Add<ScrollRect>(menu.panels[1].gameObject, "Viewport");
        ((RectTransform)viewport.transform).sizeDelta = new Vector2(300, 400);
        menu.rect = viewport;
        var content = Add<VerticalLayoutGroup>(viewport.gameObject, "Content");
        var item = Add<LevelItem>(content.gameObject, "Level");
        item.levelname = Add<Text>(item.gameObject, "Name");
        item.current = Add<Image>(item.gameObject, "Current");
        item.progress = Add<Image>(item.gameObject, "Progress");
        item.progress.gameObject.AddComponent<Animator>();
        menu.prototype = item.gameObject;
        var title = Add<Text>(content.gameObject, "Title");
        menu.titleType = title.gameObject;
        menu.settings = Add<ScrollRect>(menu.panels[2].gameObject, "Settings");
        menu.slayout = Add<VerticalLayoutGroup>(menu.settings.gameObject, "Rows");
        var row = Add<SettingsItem>(menu.slayout.gameObject, "Row");
        row.Label = Add<Text>(row.gameObject, "Label");
        row.Setting = Add<Text>(row.gameObject, "Setting");
        row.Setting.gameObject.AddComponent<I2.Loc.Localize>();
        return Fill(menu).transform.root.gameObject;
    }

    static Talky BuildTalky(string world, List<LevelDef> levels, int threshold)
    {
        var root = new GameObject("Talky" + world);
        root.SetActive(false);
        root.AddComponent<RectTransform>();
        root.AddComponent<Canvas>();
        var talky = root.AddComponent<Talky>();
        talky.WorldName = world;
        talky.CoinThreshold = threshold;
        talky.curve = AnimationCurve.Linear(0, 0, 1, 1);
        talky.EndScreen = Add<Text>(root, "EndScreen");
        Character Speaker(string name, Color background)
        {
            var c = Add<Character>(root, name);
            c.gameObject.AddComponent<Image>();
            c.gameObject.AddComponent<AudioSource>().clip = new AudioClip(name, 1);
            c.Background = background;
            c.Text = Color.white;
            c.LevelNameColor = Color.yellow;
            ((RectTransform)c.transform).anchorMin = new Vector2(0, 0.1f);
            ((RectTransform)c.transform).anchorMax = new Vector2(0.3f, 0.6f);
            return Fill(c);
        }
        var speaker = Speaker("Speaker", new Color(0.1f, 0.1f, 0.3f));
        talky.DeathCharacter = Speaker("Death", new Color(0.3f, 0, 0));
        talky.Levels = levels.Select(l => new LevelConvo { LevelName = l.Name, WorldName = world, Character = speaker, TotalCoins = l.Coins, NightmareCoins = l.Coins }).ToArray();
        var holder = new GameObject(world + "Palettes");
        var poi = holder.AddComponent<POI>();
        poi.RegPal = Palette(holder, "Regular", WorldHue(world), 1);
        poi.NitePal = Palette(holder, "Nightmare", (WorldHue(world) + 0.5f) % 1, 0.6f);
        Host.MakeAsset(holder);
        talky.Texts = Enumerable.Range(0, 5).Select(i => new ActText { Palette = holder }).ToArray();
        return Fill(talky);
    }

    static float WorldHue(string world) => world == "Funtown" ? 0.1f : world == "Lunar" ? 0.6f : 0.0f;
}
