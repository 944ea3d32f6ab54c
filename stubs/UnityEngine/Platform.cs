// Part of the Unity engine stand-in: Time, Input, Debug, Application and Screen.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static float frameStart = -1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        internal static int frameCount { get; private set; }
        internal static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }

        internal static void BeginFrame()
        {
            var now = realtimeSinceStartup;
            deltaTime = frameStart < 0 ? 0f : now - frameStart;
            frameStart = now;
            time = now;
            frameCount++;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        // A tap on an object that is not a button: the pointer goes down on it for one frame and up the next.
        static GameObject pendingTap;
        static int tapFrames;
        internal static GameObject PointerTarget { get; private set; }
        public static bool GetMouseButton(int button) { return button == 0 && tapFrames == 2; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && tapFrames == 2; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && tapFrames == 1; }

        internal static void Press(KeyCode key) { lock (pending) pending.Add(key); }
        internal static void Tap(GameObject target) { lock (pending) pendingTap = target; }
        internal static void BeginFrame()
        {
            lock (pending)
            {
                down.UnionWith(pending);
                pending.Clear();
                if (pendingTap != null && tapFrames == 0) { PointerTarget = pendingTap; pendingTap = null; tapFrames = 3; }
            }
            if (tapFrames > 0) tapFrames--;
            if (tapFrames == 0) PointerTarget = null;
        }
        internal static void EndFrame() { down.Clear(); }
        internal static void Clear() { lock (pending) { pending.Clear(); pendingTap = null; } down.Clear(); tapFrames = 0; PointerTarget = null; }
    }

    public enum KeyCode { None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, UpArrow = 273, DownArrow, RightArrow, LeftArrow }

    public static class Debug
    {
        /// <summary>
        /// Always true here; in Unity it is true only in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write("Log", message); }
        /// <summary>
        /// The context is dropped; in the Unity Editor it marks the object the message is about.
        /// </summary>
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Exception", exception); }

        static void Write(string level, object message)
        {
            var line = level + ": " + (message ?? "Null").ToString().Replace("\r\n", " | ").Replace("\n", " | ");
            var writer = EngineHost.LogWriter;
            lock (writer) { writer.WriteLine(line); writer.Flush(); }
        }
    }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        static string dataPath;

        // The player's data folder: set by the host, else $PLAYER_DATA, else ./player-data.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("PLAYER_DATA");
                    dataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "player-data") : env);
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath has no setter; here the host can point a player at its
            // own folder, and null makes the next read fall back to the PLAYER_DATA variable or
            // ./player-data.
            set { dataPath = value == null ? null : Path.GetFullPath(value); }
        }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        // The device stand-in is a phone, the game's own platform.
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Unity ends the player; this stub only raises EngineHost.QuitRequested and then returns.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
        /// <summary>
        /// Unity hands the URL to the system to open; here it is only logged.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class SystemInfo
    {
        // Stands in for the device's id: one per machine and player data folder, so two players differ.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.persistentDataPath);
                return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(bytes)).ToLowerInvariant();
            }
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    // The screen's size is held; nothing is drawn.
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
}
