// Stand-in for Unity's runtime statics and small types: Time, Debug, Application, coroutine yields, ScriptableObject, attributes, enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
    public static partial class Time
    {
        static double t, ut;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        /// <summary>
        /// This returns the unscaled time accumulated through Advance, not wall-clock time since
        /// startup as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)ut;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance(float dt) { unscaledDeltaTime = dt; deltaTime = dt * timeScale; t += deltaTime; ut += dt; frameCount++; }
        internal static void Reset() { t = ut = 0; deltaTime = unscaledDeltaTime = 0; timeScale = 1f; frameCount = 0; }
    }

    public static partial class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static partial class Application
    {
        public static bool isBatchMode => Array.IndexOf(Engine.Args, "-batchmode") >= 0;
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "0.9.8";
        public static string persistentDataPath { get; private set; }
        public static string dataPath { get; private set; } = AppContext.BaseDirectory.TrimEnd('/');
        public static bool runInBackground { get; set; }
        /// <summary>
        /// This only sets Engine.QuitRequested, whereas Unity's Quit shuts the player down itself.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// This logs the URL instead of opening it, unlike Unity, which hands it to the operating
        /// system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[OpenURL] " + url);
        internal static void Setup(Assembly game, string dataDir)
        {
            persistentDataPath = dataDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "WWFlyers");
            Directory.CreateDirectory(persistentDataPath);
            var dir = string.IsNullOrEmpty(game?.Location) ? AppContext.BaseDirectory : Path.GetDirectoryName(game.Location);
            dataPath = dir.TrimEnd('/');
        }
    }

    public class YieldInstruction { }
    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object wait;
        internal float until;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public partial class WaitForSecondsRealtime { public float waitTime { get; set; } public WaitForSecondsRealtime(float time) => waitTime = time; }
    public partial class AsyncOperation : YieldInstruction { public bool isDone { get; internal set; } internal void Complete() => isDone = true; }

    public partial class ScriptableObject : Object { }

    public partial class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) => content = text ?? "";
        public string text => content;
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only the one-type constructor exists here, while Unity also accepts two or three
        /// required types.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) => this.header = header; }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
}
