// Stand-in for UnityEngine core services (UnityEngine.CoreModule): Time, Debug, Random, Application, PlayerPrefs,
// Screen, QualitySettings, Cursor, GUIUtility, and the Inspector attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This value only moves when Advance is called, so it stays fixed within a frame, unlike
        /// Unity's wall-clock value.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        static float levelLoadTime;
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void LevelLoaded() => levelLoadTime = time;
        internal static void ResetTime() { time = 0; unscaledTime = 0; deltaTime = 0; unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; levelLoadTime = 0; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where log lines go (the host sends them to stderr; tests may collect them).</summary>
        public static Action<LogType, string> Sink = (type, msg) => Console.Error.WriteLine($"[{type}] {msg}");
        static void Emit(LogType type, string msg, string trace = "")
        {
            Sink?.Invoke(type, type == LogType.Exception && trace.Length > 0 ? msg + "\n" + trace : msg);
            Application.RaiseLog(msg, trace, type);
        }
        public static void Log(object message) => Emit(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Emit(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Emit(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Emit(LogType.Exception, exception?.GetType().Name + ": " + exception?.Message, exception?.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Emit(LogType.Assert, message?.ToString()); }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
    }

    public static class Random
    {
        static System.Random rng = new System.Random((int)DateTime.Now.Ticks);   // afresh each run, as Unity seeds it
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so the maximum is never returned, whereas Unity's float Range
        /// can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        public static float value => (float)rng.NextDouble();
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }

    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16, OSXPlayer = 1, Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        /// <summary>The data folder: GAME_DATA_PATH, else data/ under the working directory.</summary>
        public static string DataRoot
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "data");
                p = Path.GetFullPath(p);
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string persistentDataPath => DataRoot;
        public static string dataPath { get { var p = Path.Combine(DataRoot, "Game_Data"); Directory.CreateDirectory(p); return p; } }
        public static string streamingAssetsPath { get { var p = Path.Combine(DataRoot, "StreamingAssets"); Directory.CreateDirectory(p); return p; } }
        public static string temporaryCachePath { get { var p = Path.Combine(DataRoot, "Temp"); Directory.CreateDirectory(p); return p; } }
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion => "6000.0.0f1";
        public static bool isPlaying => true;
        public static bool isFocused => true;
        /// <summary>
        /// Only two values are possible here: macOS and every system other than Windows report
        /// LinuxPlayer.
        /// </summary>
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Every URL the game asked the system to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Nothing is opened; the URL is only recorded and logged.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
        public static bool QuitRequested { get; private set; }
        public static event Action quitting;
        /// <summary>
        /// The process keeps running, because Quit only sets the flag and raises quitting, whereas
        /// a Unity player exits.
        /// </summary>
        public static void Quit() { QuitRequested = true; quitting?.Invoke(); }
        public static void Quit(int exitCode) => Quit();
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string msg, string trace, LogType type)
        {
            logMessageReceived?.Invoke(msg, trace, type);
            logMessageReceivedThreaded?.Invoke(msg, trace, type);
        }
        internal static void ResetQuit() => QuitRequested = false;
    }

    /// <summary>PlayerPrefs kept in a JSON file in the data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                loadedFrom = FilePath;
                values = new Dictionary<string, object>();
                if (File.Exists(loadedFrom))
                {
                    var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(loadedFrom));
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var v = p.Value;
                        string kind = v.GetProperty("t").GetString();
                        values[p.Name] = kind == "i" ? v.GetProperty("v").GetInt32() : kind == "f" ? (object)v.GetProperty("v").GetSingle() : v.GetProperty("v").GetString();
                    }
                }
                return values;
            }
        }
        public static void Save()
        {
            var dict = Values.ToDictionary(k => k.Key, k => new Dictionary<string, object> { ["t"] = k.Value is int ? "i" : k.Value is float ? "f" : "s", ["v"] = k.Value });
            File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(dict));
        }
        /// <summary>
        /// Every set rewrites the whole file, whereas Unity writes PlayerPrefs to disk on Save or
        /// at quit.
        /// </summary>
        static void Set(string key, object v) { Values[key] = v; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct RefreshRate
    {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        public int refreshRate { get => (int)Math.Round(refreshRateRatio.value); set => refreshRateRatio = new RefreshRate { numerator = (uint)value, denominator = 1 }; }
        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }

    /// <summary>The screen keeps what the game sets (there is no window here); like Unity's player it keeps the
    /// resolution and window mode for the next run, in PlayerPrefs under Unity's own keys.</summary>
    public static class Screen
    {
        /// <summary>
        /// Width and height come from the stored prefs, with a default of 1920 by 1080, and not
        /// from a real window.
        /// </summary>
        public static int width { get => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920); private set => PlayerPrefs.SetInt("Screenmanager Resolution Width", value); }
        public static int height { get => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080); private set => PlayerPrefs.SetInt("Screenmanager Resolution Height", value); }
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set { if (value != fullScreen) fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; } }
        public static FullScreenMode fullScreenMode { get => (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", 1); set => PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)value); }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// This is always the same eight modes, four sizes each at 60 and 144 Hz, and not the
        /// monitor's own list.
        /// </summary>
        public static Resolution[] resolutions => new[] { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) }
            .SelectMany(r => new[] { 60, 144 }.Select(hz => new Resolution { width = r.Item1, height = r.Item2, refreshRate = hz })).ToArray();
        /// <summary>
        /// The new size is stored at once, whereas Unity applies a resolution change at the end of
        /// the frame.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        /// <summary>
        /// The refresh rate is ignored.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode, RefreshRate rate) => SetResolution(w, h, mode);
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        static int level = 2;
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public static class Cursor
    {
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string, not the system clipboard, so nothing passes to or from other programs.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    public sealed class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class ContextMenuItemAttribute : Attribute { public ContextMenuItemAttribute(string name, string function) { } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { public RuntimeInitializeLoadType loadType { get; } public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; } public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
