// Stand-in for the Unity engine: Application (paths in a folder the start sets, platform values, log and quit events, level loading).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, LinuxPlayer = 13, FlashPlayer = 15,
        LinuxEditor = 16, WebGLPlayer = 17, MetroPlayerX86 = 18, WSAPlayerX86 = 18, MetroPlayerX64 = 19, WSAPlayerX64 = 19,
        MetroPlayerARM = 20, WSAPlayerARM = 20, WP8Player = 21, BB10Player = 22, BlackBerryPlayer = 22, TizenPlayer = 23,
        PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27, SamsungTVPlayer = 28, WiiU = 30, tvOS = 31, Switch = 32
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application

    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_Folder;
        static string s_Persistent, s_Temporary, s_Data, s_Streaming;
        internal static bool s_IsPlaying = true;

        // Stand-in specific: the start names the folder that holds the player's data.
        public static void SetDataFolder(string folder)
        {
            s_Folder = Path.GetFullPath(folder);
            s_Persistent = s_Folder;
            s_Temporary = Path.Combine(s_Folder, "Cache");
            s_Data = Path.Combine(s_Folder, "Data");
            s_Streaming = Path.Combine(s_Data, "StreamingAssets");
            Directory.CreateDirectory(s_Persistent);
            Directory.CreateDirectory(s_Temporary);
            Directory.CreateDirectory(s_Streaming);
            PlayerPrefs.Reload();
        }

        static void EnsureFolder()
        {
            if (s_Folder == null) SetDataFolder(Path.Combine(Path.GetTempPath(), "UnityStandIn"));
        }

        public static string persistentDataPath { get { EnsureFolder(); return s_Persistent; } }
        public static string temporaryCachePath { get { EnsureFolder(); return s_Temporary; } }
        public static string dataPath { get { EnsureFolder(); return s_Data; } }
        public static string streamingAssetsPath { get { EnsureFolder(); return s_Streaming; } }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return s_IsPlaying; } }
        public static bool isFocused { get; private set; } = true;
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "TriPeaks";
        public static string identifier { get; set; } = "com.tripeaks.game";
        [Obsolete("bundleIdentifier is deprecated. Please use identifier instead (UnityUpgradable) -> identifier", true)]
        public static string bundleIdentifier { get { return identifier; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        [Obsolete("Use SceneManager to determine what scenes have been loaded")]
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            LogCallback main = logMessageReceived;
            try
            {
                if (threaded != null) threaded(condition, stackTrace, type);
                if (main != null) main(condition, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("EXCEPTION in log callback: " + e); }
        }
        internal static void RaiseQuitting() { Action q = quitting; if (q != null) q(); s_IsPlaying = false; }
        internal static void RaiseFocusChanged(bool focus) { isFocused = focus; Action<bool> f = focusChanged; if (f != null) f(focus); }

        // Unity quits after the current frame.
        public static void Quit()
        {
            Func<bool> w = wantsToQuit;
            if (w != null) foreach (Func<bool> f in w.GetInvocationList()) if (!f()) return;
            PlayerLoop.s_QuitRequested = true;
        }
        public static void Quit(int exitCode) { Quit(); }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        // ---- level loading (old API, through SceneManager) ----
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index, SceneManagement.LoadSceneMode.Single); }
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Single); }
        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index, SceneManagement.LoadSceneMode.Single); }
        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAsync(string levelName) { return SceneManagement.SceneManager.LoadSceneAsync(levelName, SceneManagement.LoadSceneMode.Single); }
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevelAdditive(int index) { SceneManagement.SceneManager.LoadScene(index, SceneManagement.LoadSceneMode.Additive); }
        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevelAdditive(string name) { SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive); }
        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { return SceneManagement.SceneManager.LoadSceneAsync(index, SceneManagement.LoadSceneMode.Additive); }
        [Obsolete("Use SceneManager.LoadSceneAsync")]
        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return SceneManagement.SceneManager.LoadSceneAsync(levelName, SceneManagement.LoadSceneMode.Additive); }
    }
}
