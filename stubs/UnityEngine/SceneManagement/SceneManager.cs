// Stand-in for the Unity engine: SceneManager and Scene (loads keep the DontDestroyOnLoad objects, destroy the rest, fire sceneLoaded).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal const int DontDestroyOnLoadHandle = -1;
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal int handle { get { return m_Handle; } }

        internal SceneManager.SceneRecord Record { get { return SceneManager.Find(m_Handle); } }
        public string name { get { SceneManager.SceneRecord r = Record; return r != null ? r.Name : (m_Handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : null); } }
        public string path { get { string n = name; return n == null ? null : "Assets/Scenes/" + n + ".unity"; } }
        public bool isLoaded { get { SceneManager.SceneRecord r = Record; return r != null && r.Loaded; } }
        public bool isDirty { get { return false; } }
        public bool IsValid() { return Record != null || m_Handle == DontDestroyOnLoadHandle; }
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> r = new List<GameObject>();
            foreach (Object o in Object.s_Registered)
            {
                GameObject go = o as GameObject;
                if (go != null && go && go.transform.parent == null && go.m_Scene == m_Handle) r.Add(go);
            }
            return r.ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal class SceneRecord
        {
            public int Handle;
            string m_Name;
            // The first scene is the one at build index 0.
            public string Name { get { return m_Name ?? (BuildScenes.Count > 0 ? BuildScenes[0] : "Main"); } set { m_Name = value; } }
            public int BuildIndex;
            public bool Loaded;
        }

        class PendingLoad
        {
            public string Name;
            public int BuildIndex;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        static int s_NextHandle = 1;
        static readonly List<SceneRecord> s_Scenes = new List<SceneRecord>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static SceneRecord s_Active;
        // The scene new GameObjects go to.
        internal static int s_CreationScene = CreateFirstScene();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        // Stand-in specific: scene names in build order (Unity's build settings), for loads by index.
        public static readonly List<string> BuildScenes = new List<string>();

        static int CreateFirstScene()
        {
            s_Active = new SceneRecord { Handle = s_NextHandle++, BuildIndex = 0, Loaded = true };
            s_Scenes.Add(s_Active);
            return s_Active.Handle;
        }

        internal static SceneRecord Find(int handle)
        {
            foreach (SceneRecord r in s_Scenes) if (r.Handle == handle) return r;
            return null;
        }
        public static Scene GetActiveScene() { return new Scene(s_Active.Handle); }
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneRecord r in s_Scenes) if (r.Name == name) return new Scene(r.Handle);
            return new Scene(0);
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneRecord r in s_Scenes) if (r.BuildIndex == buildIndex) return new Scene(r.Handle);
            return new Scene(0);
        }

        static string NameOf(int index) { return index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : "Scene" + index; }
        static int IndexOf(string name) { int i = BuildScenes.IndexOf(name); return i; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, IndexOf(sceneName), mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(NameOf(sceneBuildIndex), sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, IndexOf(sceneName), mode).Operation; }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(NameOf(sceneBuildIndex), sceneBuildIndex, mode).Operation; }
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) { Scene s = GetSceneByName(sceneName); if (!s.IsValid()) return false; Unload(s.handle); return true; }
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(int sceneBuildIndex) { Scene s = GetSceneByBuildIndex(sceneBuildIndex); if (!s.IsValid()) return false; Unload(s.handle); return true; }
        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(Scene scene) { if (!scene.IsValid()) return false; Unload(scene.handle); return true; }

        static PendingLoad Queue(string name, int index, LoadSceneMode mode)
        {
            PendingLoad p = new PendingLoad { Name = name, BuildIndex = index, Mode = mode, Operation = new AsyncOperation() };
            s_Pending.Add(p);
            return p;
        }

        // Called by the player loop at the end of a frame: the queued loads happen.
        internal static void RunPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad p = s_Pending[0];
                if (!p.Operation.allowSceneActivation) { p.Operation.m_Progress = 0.9f; return; }
                s_Pending.RemoveAt(0);
                Load(p);
                p.Operation.m_IsDone = true;
                PlayerLoop.Track(p.Operation);
            }
        }

        static void Load(PendingLoad p)
        {
            SceneRecord r = new SceneRecord { Handle = s_NextHandle++, Name = p.Name, BuildIndex = p.BuildIndex, Loaded = true };
            if (p.Mode == LoadSceneMode.Single)
            {
                foreach (SceneRecord old in s_Scenes.ToArray()) Unload(old.Handle, false);
                s_Scenes.Clear();
            }
            s_Scenes.Add(r);
            Scene scene = new Scene(r.Handle);
            if (p.Mode == LoadSceneMode.Single)
            {
                Scene old = s_Active != null ? new Scene(s_Active.Handle) : new Scene(0);
                s_Active = r;
                s_CreationScene = r.Handle;
                Time.LevelLoadTime = Time.time;
                Action<Scene, Scene> h = activeSceneChanged;
                if (h != null) h(old, scene);
            }
            int prev = s_CreationScene;
            s_CreationScene = r.Handle;
            try
            {
                Action<Scene, LoadSceneMode> loaded = sceneLoaded;
                if (loaded != null)
                    foreach (Action<Scene, LoadSceneMode> d in loaded.GetInvocationList())
                    {
                        try { d(scene, p.Mode); } catch (Exception e) { Debug.LogException(e); }
                    }
                if (p.Mode == LoadSceneMode.Single)
                    foreach (Object o in Object.s_Registered.ToArray())
                    {
                        MonoBehaviour mb = o as MonoBehaviour;
                        if (mb && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnLevelWasLoaded", r.BuildIndex);
                    }
            }
            finally { s_CreationScene = p.Mode == LoadSceneMode.Single ? r.Handle : prev; }
        }

        static void Unload(int handle) { Unload(handle, true); }
        static void Unload(int handle, bool remove)
        {
            SceneRecord r = Find(handle);
            if (r == null) return;
            foreach (Object o in Object.s_Registered.ToArray())
            {
                GameObject go = o as GameObject;
                if (go != null && go && go.transform.parent == null && go.m_Scene == handle && !Object.s_DontDestroy.Contains(go))
                    go.DestroyNow();
            }
            r.Loaded = false;
            if (remove)
            {
                s_Scenes.Remove(r);
                if (s_Active == r && s_Scenes.Count > 0) { s_Active = s_Scenes[0]; s_CreationScene = s_Active.Handle; }
            }
            Action<Scene> h = sceneUnloaded;
            if (h != null) h(new Scene(handle));
        }

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_CreationScene = CreateFirstScene();
        }
    }
}
