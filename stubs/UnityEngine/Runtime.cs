/*
 * Stand-in for the Unity engine's runtime services: Time (the frames' time, set by Engine), Application,
 * Screen, Input, SystemInfo and Debug (to the console and Engine.Logs), with the enums and attributes
 * that the game's files use. Values are set through Engine, the stand-in's host side.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// These all return the frame clock, so they advance only with Engine frames, unlike Unity,
        /// where realtimeSinceStartup follows the wall clock and the unscaled values ignore
        /// timeScale.
        /// </summary>
        public static float unscaledTime { get { return time; } }
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }
        /// <summary>
        /// The value is stored but Advance ignores it, so time and deltaTime never scale, unlike
        /// Unity, where timeScale 0.5 halves deltaTime and 0 stops scaled time.
        /// </summary>
        public static float timeScale { get; set; } = 1f;

        internal static void Reset() { time = 0; deltaTime = 0; frameCount = 0; }
        internal static void Advance(float dt) { time += dt; deltaTime = dt; frameCount++; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public static partial class Application
    {
        private static string dataPath_;
        private static string persistentDataPath_;

        public static string dataPath { get { return dataPath_ ?? (dataPath_ = Path.Combine(Path.GetTempPath(), "unity-standin", "app")); } internal set { dataPath_ = value; } }
        public static string persistentDataPath
        {
            get
            {
                if (persistentDataPath_ == null)
                {
                    persistentDataPath_ = Path.Combine(Path.GetTempPath(), "unity-standin", "data");
                    Directory.CreateDirectory(persistentDataPath_);
                }
                return persistentDataPath_;
            }
            internal set { persistentDataPath_ = value; }
        }
        public static string temporaryCachePath { get; internal set; } = Path.Combine(Path.GetTempPath(), "unity-standin", "tmp");
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
        public static bool isEditor { get { return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>URLs the game asked to open, in order (the host's record).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>Set once the game asked to quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Only records and logs the URL, unlike Unity, which opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL " + url);
        }

        /// <summary>
        /// Only sets QuitRequested and logs, and the game goes on running, unlike a Unity player,
        /// which shuts down.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static partial class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi { get; internal set; } = 320f;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static partial class Input
    {
        private static readonly HashSet<KeyCode> keys_ = new HashSet<KeyCode>(), keysDown_ = new HashSet<KeyCode>(), keysUp_ = new HashSet<KeyCode>();
        private static readonly bool[] buttons_ = new bool[3], buttonsDown_ = new bool[3], buttonsUp_ = new bool[3];
        private static Touch[] touches_ = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static bool mousePresent { get; internal set; } = true;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported { get { return true; } }
        internal static float scroll;

        public static Touch[] touches { get { return (Touch[])touches_.Clone(); } internal set { touches_ = value ?? new Touch[0]; } }
        public static int touchCount { get { return touches_.Length; } }
        public static Touch GetTouch(int index) { return touches_[index]; }

        public static bool GetMouseButton(int button) { return buttons_[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown_[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonsUp_[button]; }
        public static bool GetKey(KeyCode key) { return keys_.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown_.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp_.Contains(key); }
        public static Vector2 mouseScrollDelta { get { return new Vector2(0, scroll); } }

        /// <summary>
        /// Any name but "Mouse ScrollWheel" gives 0 here, unlike Unity, which reads the axes set up
        /// in the project's input settings.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse ScrollWheel") return scroll;
            return 0f;
        }

        internal static void SetButton(int button, bool down)
        {
            if (buttons_[button] == down) return;
            buttons_[button] = down;
            (down ? buttonsDown_ : buttonsUp_)[button] = true;
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down ? !keys_.Add(key) : !keys_.Remove(key)) return;
            (down ? keysDown_ : keysUp_).Add(key);
        }

        /// <summary>The "this frame" states last one frame.</summary>
        internal static void EndFrame()
        {
            Array.Clear(buttonsDown_, 0, 3);
            Array.Clear(buttonsUp_, 0, 3);
            keysDown_.Clear();
            keysUp_.Clear();
            scroll = 0;
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(buttons_, 0, 3);
            keys_.Clear();
            touches_ = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public static partial class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName + "-standin";
        /// <summary>
        /// A fixed model name and a fixed 2048 for memory, whatever the machine, unlike Unity,
        /// which reports the real device.
        /// </summary>
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return 2048; } }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static partial class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Engine.Log("Log", Convert.ToString(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Engine.Log("Warning", Convert.ToString(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Engine.Log("Error", Convert.ToString(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Engine.Log("Exception", exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Engine.Log("Assert", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Engine.Log("Assert", Convert.ToString(message)); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
