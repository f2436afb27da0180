// Stand-in for Unity's PlayerPrefs (a JSON file under persistentDataPath), Resources, scenes, Screen, Display and QualitySettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, string> d;
        /// <summary>
        /// Prefs are kept in a JSON file under persistentDataPath, unlike Unity, whose storage
        /// depends on the platform (the registry on Windows, for one).
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath ?? ".", "PlayerPrefs.json");
        static Dictionary<string, string> D
        {
            get
            {
                if (d == null && File.Exists(FilePath))
                    try { d = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)); } catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return d ??= new Dictionary<string, string>();
            }
        }
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static string Get(string key, char type) => D.TryGetValue(key, out var s) && s.Length > 0 && s[0] == type ? s.Substring(1) : null;
        public static void SetInt(string key, int value) => D[key] = "i" + value.ToString(Inv);
        public static void SetFloat(string key, float value) => D[key] = "f" + value.ToString("R", Inv);
        public static void SetString(string key, string value) => D[key] = "s" + value;
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), NumberStyles.Integer, Inv, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => float.TryParse(Get(key, 'f'), NumberStyles.Float, Inv, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void DeleteKey(string key) => D.Remove(key);
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(D));
        internal static void Unload() { if (d != null) Save(); d = null; }
    }

    public static partial class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(RuntimeAnimatorController)) return (T)(Object)new RuntimeAnimatorController { name = path };   // blank art
            // Only text assets are found, as .txt, .json or .bytes files under dataPath/Resources,
            // and any other type gives null, where Unity loads any asset type from its built
            // resources.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (var ext in new[] { ".txt", ".json", ".bytes" })
            {
                var f = Path.Combine(Application.dataPath, "Resources", path + ext);
                if (File.Exists(f)) return (T)(Object)new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }

    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
        }
        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

    public partial class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// These sizes are fixed, unlike Unity, which reports the monitor's native resolution.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static partial class QualitySettings
    {
        static int level = 5;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, names.Length - 1);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly bool loaded;
        internal Scene(bool loaded) => this.loaded = loaded;
        public bool isLoaded => loaded;
    }

    public enum LoadSceneMode { Single = 0 }

    public static partial class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded()
        {
            try { sceneLoaded?.Invoke(new Scene(true), LoadSceneMode.Single); } catch (Exception e) { Debug.LogException(e); }
        }
        internal static void Reset() => sceneLoaded = null;
    }
}
