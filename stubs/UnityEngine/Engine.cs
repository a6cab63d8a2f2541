// Stand-in for Unity's engine services: Time, Application, Debug, PlayerPrefs, Screen, QualitySettings,
// Cursor, Resources and SceneManager. Values the host may set are plain settable statics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly this long here, whatever the wall-clock time, whereas Unity
        /// measures real elapsed time for deltaTime and unscaledDeltaTime.
        /// </summary>
        public const float frame = 1 / 60f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime => frame;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        internal static void Advance()
        {
            frameCount++;
            deltaTime = frame * timeScale;
            time += deltaTime;
            unscaledTime += frame;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = 0; timeScale = 1; frameCount = 0; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static bool isEditor { get; set; }
        /// <summary>
        /// This is always true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isMobilePlatform { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The folder where PlayerPrefs and saves are kept; the host sets it.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-stand-in");
        public static bool quitRequested { get; private set; }
        public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
        public static bool CanStreamedLevelBeLoaded(string levelName) => Host.HasScene(levelName);
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }

    /// <summary>Kept in PlayerPrefs.json in Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        static Dictionary<string, string> Values
        {
            get
            {
                var file = FilePath;
                if (values == null || loadedFrom != file)
                {
                    loadedFrom = file;
                    values = File.Exists(file) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                return values;
            }
        }
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
        }
        static string Get(string key, char type) => Values.TryGetValue(key, out var v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i" + value);
        public static float GetFloat(string key, float defaultValue = 0) => float.TryParse(Get(key, 'f'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetString(string key, string value) => Set(key, "s" + value);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        /// <summary>Host, for a new run: the file is read again on next use.</summary>
        internal static void Forget() { values = null; loadedFrom = null; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// Only the current size at a fixed 60 Hz is listed, whereas Unity lists every resolution
        /// the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static ScreenOrientation orientation { get; set; }
        /// <summary>
        /// The new size shows at once here and preferredRefreshRate is ignored; Unity applies the
        /// switch only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Resources
    {
        public static Object Load(string path) => Host.Resource(path);
        public static T Load<T>(string path) where T : Object => Host.Resource(path) as T;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Host.FindAll<T>().ToArray();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; }
        /// <summary>Loading takes no time here: 0.9 while activation waits, 1 once done.</summary>
        public float progress => isDone ? 1f : 0.9f;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public string path => "Assets/" + name + ".unity";
        public int buildIndex => Host.SceneIndex(name);
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Host.activeScene };
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // An unknown scene throws here; Unity logs an error and returns null instead.
            if (!Host.HasScene(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not in the build");
            var op = new AsyncOperation { scene = sceneName };
            Host.loads.Add(op);
            return op;
        }
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
    }
}
