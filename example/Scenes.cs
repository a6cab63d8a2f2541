// The example host's scenes, built in code from the plain-text data in example/data: the main menu and one
// scene per level, made from its ASCII map and the tile palette.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class LevelDef
{
    public string World, Name, Map;
    public int Coins;
    public string FullName => World + "/" + Name;
}

public class MapDef
{
    public bool Locked, Water;
    public int Floor;
    public string[] Rows;
}

public static partial class Example
{
    public static string DataDir => Path.Combine(AppContext.BaseDirectory, "data");
    public static Dictionary<string, List<LevelDef>> Worlds;
    public static Dictionary<string, MapDef> Maps;
    public static Palette TilePalette;
    static Dictionary<char, int> tileChars;
    static Dictionary<char, string> spawnChars;
    static char checkpointChar;
    static List<(int type, int rule, string[] fields)> ruleLines;

    /// <summary>Everything the engine would load for a run: the data, the prefabs and the scenes.</summary>
    public static void Setup(string saveDir, bool editor = false)
    {
        Host.Reset();
        Application.persistentDataPath = saveDir;
        Application.isEditor = editor;
        Physics2D.IgnoreLayerCollision(0, HeroLayer);
        I2.Loc.LocalizationManager.AddSource(Path.Combine(DataDir, "Worlds.csv"));
        LoadData();
        BuildPrefabs();
        ApplyRules();
        Host.AddScene("NewMenu/NewMenu", BuildMenu);
        foreach (var level in Worlds.Values.SelectMany(l => l)) Host.AddScene(level.FullName, () => BuildLevel(level));
    }

    static void LoadData()
    {
        Maps = new Dictionary<string, MapDef>();
        foreach (var file in Directory.GetFiles(Path.Combine(DataDir, "maps"), "*.txt"))
        {
            var lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToArray();
            var flags = lines[0].Split(' ');
            Maps[Path.GetFileNameWithoutExtension(file)] = new MapDef
            {
                Locked = flags.Contains("locked"),
                Water = flags.Contains("water"),
                Floor = flags.Where(f => f.StartsWith("floor=")).Select(f => int.Parse(f.Substring(6))).FirstOrDefault(),
                Rows = lines.Skip(1).ToArray()
            };
        }
        TilePalette = new Palette();
        tileChars = new Dictionary<char, int>();
        spawnChars = new Dictionary<char, string>();
        ruleLines = new List<(int, int, string[])>();
        foreach (var line in File.ReadAllLines(Path.Combine(DataDir, "palette.txt")).Where(l => l.Length > 0 && l[0] != '#'))
        {
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (w[0])
            {
                case "type": SetFields(TilePalette.types[int.Parse(w[1])], w.Skip(2)); break;
                case "rule": ruleLines.Add((int.Parse(w[1]), int.Parse(w[2]), w.Skip(3).ToArray())); break;
                case "tile": tileChars[w[1][0]] = int.Parse(w[2]); break;
                case "spawn": spawnChars[w[1][0]] = w[2]; break;
                case "checkpoint": checkpointChar = w[1][0]; break;
            }
        }
        Worlds = new Dictionary<string, List<LevelDef>>();
        foreach (var line in File.ReadAllLines(Path.Combine(DataDir, "levels.txt")).Where(l => l.Length > 0 && l[0] != '#'))
        {
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (!Worlds.ContainsKey(w[0])) Worlds[w[0]] = new List<LevelDef>();
            var map = Maps[w[2]];
            var atoms = spawnChars.Where(s => s.Value == "Atom").Select(s => s.Key).ToList();
            Worlds[w[0]].Add(new LevelDef { World = w[0], Name = w[1], Map = w[2], Coins = map.Rows.Sum(r => r.Count(atoms.Contains)) });
        }
    }

    /// <summary>Rules name their particle by the AllObjects template, so they are read after the prefabs.</summary>
    static void ApplyRules()
    {
        var templates = Resources.Load<GameObject>("AllObjects").transform;
        foreach (var (type, rule, fields) in ruleLines)
        {
            var r = TilePalette.types[type].rules[rule];
            SetFields(r, fields.Where(f => !f.StartsWith("Particle=")));
            foreach (var f in fields.Where(f => f.StartsWith("Particle="))) r.Particle = templates.Find(f.Substring(9)).gameObject;
        }
    }

    static void SetFields(object target, IEnumerable<string> assignments)
    {
        foreach (var a in assignments)
        {
            var kv = a.Split('=');
            var f = target.GetType().GetField(kv[0]);
            f.SetValue(target, f.FieldType == typeof(Vector2)
                ? new Vector2(float.Parse(kv[1].Split(',')[0]), float.Parse(kv[1].Split(',')[1]))
                : Convert.ChangeType(kv[1], f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    static void BuildMenu()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        var menu = camera.AddComponent<MenuCam>();
        menu.LogoCount = 2;
        var names = new[] { "Logo", "Quit" }.Concat(Worlds.Keys).Concat(new[] { "Credits" }).ToList();
        for (int i = 0; i < names.Count; i++)
        {
            var marker = new GameObject(names[i]).AddComponent<LevelMarker>();
            marker.transform.position = new Vector3(i * 40, 0, 0);
            Talkies.TryGetValue(names[i], out marker.talky);
            marker.Widget = Add<SpriteRenderer>(marker.gameObject, "Widget");
            marker.Basic = Palette(marker.gameObject, "Basic", WorldHue(names[i]), 1);
            marker.Nightmare = Palette(marker.gameObject, "Nightmare", (WorldHue(names[i]) + 0.5f) % 1, 0.6f);
            marker.NitemarePos = Child(marker.gameObject, "NitemarePos").transform;
            marker.NitemarePos.localPosition = new Vector3(0, -20, 0);
            menu.Worlds.Add(marker);
        }
        var ui = new GameObject("Canvas");
        ui.AddComponent<RectTransform>();
        ui.AddComponent<Canvas>();
        menu.Scoreboard = Add<HighScores>(ui, "Scoreboard");
        menu.Scoreboard.gameObject.AddComponent<CanvasGroup>();
        menu.Scoreboard.FriendsTitle = Add<Text>(Child(menu.Scoreboard.gameObject, "Friends"), "FriendsTitle");
        Fill(menu.Scoreboard);
        Fill(menu);
        menu.Leaderboard.gameObject.AddComponent<LeaderboardThing>();
    }

    static void BuildLevel(LevelDef level)
    {
        var map = Maps[level.Map];
        var world = new GameObject("TileManager");
        var tiles = world.AddComponent<TileManager>();
        tiles.palette = TilePalette;
        tiles.talkyprefab = Talkies[level.World].gameObject;
        tiles.Material = tileMaterial;
        var holder = new GameObject("Chunks");
        var chunks = new Dictionary<Coord, TileChunk>();
        var checkpoints = new List<Vector3>();
        var spawns = new List<(string, Vector3)>();
        for (int r = 0; r < map.Rows.Length; r++)
            for (int x = 0; x < map.Rows[r].Length; x++)
            {
                char ch = map.Rows[r][x];
                int y = map.Floor + map.Rows.Length - 1 - r;
                if (ch == checkpointChar) checkpoints.Add(new Vector3(x, y));
                if (spawnChars.TryGetValue(ch, out var name)) spawns.Add((name, new Vector3(x + 0.5f, y + 0.5f)));
                int sprite = ch == checkpointChar ? 7 : tileChars.TryGetValue(ch, out var s) ? s : 0;
                if (sprite == 0) continue;
                var loc = new Coord(Mathf.FloorToInt(x / (float)TileChunk.count), Mathf.FloorToInt(y / (float)TileChunk.count));
                if (!chunks.TryGetValue(loc, out var chunk))
                {
                    chunk = chunks[loc] = Child(holder, "Chunk").AddComponent<TileChunk>();
                    chunk.loc = loc;
                    chunk.Clear();
                    chunk.initialized = true;
                }
                chunk.tiles[(x - loc.X * TileChunk.count + 1) * TileChunk.countPadded + (y - loc.Y * TileChunk.count + 1)].Sprite = sprite;
            }
        if (!Application.isEditor)
            for (int i = 0; i < checkpoints.Count; i++)
            {
                var poi = new GameObject("Checkpoint").AddComponent<POI>();
                poi.transform.position = checkpoints[i];
                if (i == 0 || i == checkpoints.Count - 1)
                {
                    poi.RegPal = Palette(poi.gameObject, "Regular", WorldHue(level.World), 1);
                    poi.NitePal = Palette(poi.gameObject, "Nightmare", (WorldHue(level.World) + 0.5f) % 1, 0.6f);
                }
            }
        foreach (var (name, pos) in spawns) Spawner(name, pos);

        var start = checkpoints.FirstOrDefault();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(start.x, map.Locked ? map.Floor + map.Rows.Length / 2f : start.y, -20);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraMan>().locked = map.Locked;
        camera.AddComponent<SmoothCam>();
        Fill(camera.AddComponent<PaletteLookup>());
        new GameObject("WaterLevel").AddComponent<WaterLevel>();

        var hud = new GameObject("HUD");
        hud.AddComponent<RectTransform>();
        hud.AddComponent<Canvas>();
        var tally = hud.AddComponent<Tally>();
        tally.hud = hud.AddComponent<CanvasGroup>();
        tally.Points = Counter(hud, "Points");
        tally.Total = Counter(hud, "Total");
        tally.WorldMessage = Add<Text>(Child(hud, "NotificationBox"), "WorldMessage");
        tally.TrialBox = Child(hud, "TrialBox");
        Fill(tally);

        BuildHero();

        if (map.Water)
        {
            var splash = new GameObject("Splash");
            splash.AddComponent<SpriteRenderer>();
            splash.transform.localScale = new Vector3(64, 1, 1);
            Fill(splash.AddComponent<Splash>());
        }
        Fill(new GameObject("Stars").AddComponent<Stars>());
        if (level.World == "Funtown")
        {
            var background = new GameObject("Background");
            background.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Background"));
            background.AddComponent<Background>().SortingLayerName = "Background";
        }
        var screen = Add<RawImage>(hud, "Screen").gameObject;
        screen.AddComponent<RenderScreen>();
        Add<Text>(hud, "FPS").gameObject.AddComponent<FPSCounter>();
        new GameObject("Overlay").AddComponent<SpriteRenderer>().gameObject.AddComponent<Overlay>();
        new GameObject("Miasma").AddComponent<Miasma>();
        new GameObject("MeasuringStick").AddComponent<MeasuringStick>();
        new GameObject("Bubbles").AddComponent<ParticleSystem>().gameObject.AddComponent<bubblepop>();
    }

    /// <summary>A Spawner of the AllObjects template called name, where a map character places it.</summary>
    public static Spawner Spawner(string name, Vector3 position)
    {
        var spawner = new GameObject(name + " Spawner").AddComponent<Spawner>();
        spawner.runjectName = name;
        spawner.transform.position = position;
        return spawner;
    }

    static Counter Counter(GameObject parent, string name)
    {
        var counter = Add<Counter>(parent, name);
        counter.Digits = Enumerable.Range(0, 3).Select(i => Add<Image>(counter.gameObject, "Digit" + i).gameObject).ToArray();
        counter.Glyphs = Enumerable.Range(0, 10).Select(i => new Sprite { name = i.ToString() }).ToArray();
        counter.curve1 = counter.curve2 = AnimationCurve.Linear(0, 0, 1, 1);
        return counter;
    }

    static void BuildHero()
    {
        var go = new GameObject("Minigun") { layer = HeroLayer };
        var body = go.AddComponent<BoxCollider2D>();
        body.size = new Vector2(0.8f, 1.4f);
        body.offset = new Vector2(0.5f, 0.75f);
        var hero = go.AddComponent<Minigun>();
        hero.collider2D = body;
        hero.pauseprefab = hero.mobilepauseprefab = pausePrefab;
        hero.Shootbox = Add<BoxCollider2D>(go, "Shootbox");
        hero.Shootbox.isTrigger = true;
        hero.Shootbox.size = new Vector2(3, 1);
        hero.Shootbox.offset = new Vector2(2.5f, 0.8f);
        hero.DownShootBox = Add<BoxCollider2D>(go, "DownShootBox");
        hero.DownShootBox.isTrigger = true;
        hero.DownShootBox.size = new Vector2(1, 2);
        hero.DownShootBox.offset = new Vector2(0.5f, -1);
        int enemies = 1 << EnemyLayer;
        hero.bulletSys = Effect(go, "Bullets", enemies, 60, 0.6f);
        hero.bulletSys.transform.localPosition = new Vector3(1, 0.8f);
        hero.bulletSys.transform.localRotation = Quaternion.Euler(0, 0, -90);
        hero.downBulletSys = Effect(go, "DownBullets", enemies, 40, 0.5f);
        hero.downBulletSys.transform.localPosition = new Vector3(0.5f, 0);
        hero.downBulletSys.transform.localRotation = Quaternion.Euler(0, 0, 180);
        hero.BulletRainbow = new[] { Color.white, Color.yellow };
        hero.ExplosionRainbow = new[] { Color.red, Color.white };
        Fill(hero);
    }
}
