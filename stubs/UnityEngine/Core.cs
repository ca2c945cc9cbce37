// Stand-in for UnityEngine's static services: Debug, Random, Application, Screen, SystemInfo, Input, Cursor,
// QualitySettings, LayerMask and the engine's small enums, as plain state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool IsLogTypeAllowed(LogType type) => logEnabled && (type == LogType.Exception || type <= filterLogType);
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

        private static void Write(LogType type, object message)
        {
            string text = message is Exception e ? $"{e.GetType().Name}: {e.Message}" : message?.ToString() ?? "Null";
            string stack = message is Exception ex ? ex.StackTrace ?? "" : "";
            if (unityLogger.IsLogTypeAllowed(type))
            {
                if (type == LogType.Log) Console.Out.WriteLine(text);
                else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type + ": ") + text + (stack.Length > 0 ? "\n" + stack : ""));
            }
            Application.RaiseLog(text, stack, type);
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed) => s_random = new System.Random(seed);
        public static float value => (float)s_random.Next(0, 0x1000001) / 0x1000000;
        public static int Range(int min, int max) => min < max ? s_random.Next(min, max) : max < min ? s_random.Next(max + 1, min + 1) : min;
        public static float Range(float min, float max) => min + (max - min) * value;
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.dalteza.evolutiongame";
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>
        /// Only records the address and logs it; Unity opens it in the browser or the app that
        /// handles it.
        /// </summary>
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL " + url); }
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Stored only; nothing here caps the frame rate as Unity does.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        // The data directory holds everything the game writes; EVOLUTION_DATA_DIR points it elsewhere.
        public static string DataDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("EVOLUTION_DATA_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "EvolutionData") : dir;
            }
        }
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets").Replace('\\', '/');
        public static string persistentDataPath => Folder("Persistent");
        public static string temporaryCachePath => Folder("Cache");

        private static string Folder(string name)
        {
            string path = Path.Combine(DataDirectory, name);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; private set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Only sets the flags and raises quitting, so the program keeps running; Unity shuts the
        /// player down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            QuitRequested = true;
            ExitCode = exitCode;
            quitting?.Invoke();
        }

        internal static void RaiseLog(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The refresh rate is fixed at 60 Hz; Unity reports the display's real rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceModel => Environment.MachineName;
        /// <summary>
        /// A random id made on first read and kept in the player preferences, so it changes with
        /// the data directory; Unity derives it from the device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (!PlayerPrefs.HasKey("unity.device_id")) PlayerPrefs.SetString("unity.device_id", Guid.NewGuid().ToString("N"));
                return PlayerPrefs.GetString("unity.device_id");
            }
        }
    }

    public enum KeyCode { None = 0, Tab = 9, Alpha1 = 49, M = 109, W = 119, KeypadMinus = 269, KeypadPlus = 270, RightShift = 303, LeftShift = 304 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Plain input state: a host sets it; the per-frame key set is cleared after each frame.
    public static class Input
    {
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; }
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static readonly HashSet<int> MouseButtonsDown = new HashSet<int>();
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetMouseButtonDown(int button) => MouseButtonsDown.Contains(button);
        internal static void EndFrame() { KeysDown.Clear(); MouseButtonsDown.Clear(); }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        // As in a built player, the level picked is kept in the player preferences and used again at the next start.
        private const string QualityKey = "UnityGraphicsQuality";
        public static int GetQualityLevel() => Mathf.Clamp(PlayerPrefs.GetInt(QualityKey, 3), 0, names.Length - 1);
        public static void SetQualityLevel(int index) => PlayerPrefs.SetInt(QualityKey, Mathf.Clamp(index, 0, names.Length - 1));
        /// <summary>
        /// applyExpensiveChanges is ignored; Unity uses it to decide whether costly changes such as
        /// anti-aliasing are applied now.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
    }

    // Layers: Unity's built-in names, and further names (the project's own layers) given the next free user layer.
    public struct LayerMask
    {
        private static readonly List<string> s_names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        private int _mask;

        public int value { get => _mask; set => _mask = value; }
        public static implicit operator int(LayerMask m) => m._mask;
        public static implicit operator LayerMask(int i) => new LayerMask { _mask = i };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = s_names.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_names.Count >= 32) return -1;
            s_names.Add(layerName);
            return s_names.Count - 1;
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    // Android bridge: no Java here. GetStatic/Call answer from a small local table; Settings.Secure.getString
    // returns SystemInfo.deviceUniqueIdentifier, an id made once per data directory.
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string _className;
        public AndroidJavaObject(string className, params object[] args) { _className = className; }
        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName, null);
        /// <summary>
        /// Releases nothing; in Unity it frees the Java reference.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Any other string member gives "", any other AndroidJavaObject result is a new object
        /// named after the member, and anything else gives the default value; Unity calls into
        /// Java.
        /// </summary>
        private T Answer<T>(string member, object[] args)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(member == "getString" && args != null && args.Length > 1 && Equals(args[1], "android_id")
                    ? SystemInfo.deviceUniqueIdentifier.Substring(0, 16) : "");
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(_className + "." + member);
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public interface ILocalUser
    {
        string userName { get; }
    }

    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            /// <summary>
            /// The operating system's user name, with no sign-in; Unity gives the platform
            /// account's name.
            /// </summary>
            public string userName => Environment.UserName;
        }

        public static ILocalUser localUser { get; } = new LocalUser();
    }
}
