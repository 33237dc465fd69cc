// Stand-in for the Unity engine: Application (paths in a folder the start sets, platform values, log and quit events, level loading).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10 }
    public enum ThreadPriority { BelowNormal = 1, Normal = 2, High = 4 }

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
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "TriPeaks";
        public static string identifier { get; set; } = "com.tripeaks.game";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        [Obsolete("Use SceneManager to determine what scenes have been loaded")]
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback main = logMessageReceived;
            try
            {
                if (main != null) main(condition, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("EXCEPTION in log callback: " + e); }
        }
        internal static void RaiseQuitting() { Action q = quitting; if (q != null) q(); s_IsPlaying = false; }

        // Unity quits after the current frame.
        public static void Quit() { PlayerLoop.s_QuitRequested = true; }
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
