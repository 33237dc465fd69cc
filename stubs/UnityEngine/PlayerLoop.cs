// Stand-in for the Unity engine: the player loop driver (stand-in specific: RunFrames, Reset, Quit, Pause) and its queues.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        class DestroyEntry
        {
            public Object Target;
            public float Time;
        }

        static readonly List<DestroyEntry> s_Destroys = new List<DestroyEntry>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static float s_FixedAccumulator;
        internal static bool s_QuitRequested;

        // Runs count frames: Start of new scripts, FixedUpdate, Update, Invokes, coroutines, LateUpdate,
        // end-of-frame waits, then the pending destroys and scene loads.
        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) RunFrame(deltaTime);
        }

        static void RunFrame(float dt)
        {
            Time.BeginFrame(dt);
            Application.s_IsPlaying = true;
            RunStarts();
            s_FixedAccumulator += Time.deltaTime;
            int steps = 0;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps < 10)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.fixedUnscaledTime += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                CallAll("FixedUpdate");
                Time.inFixedTimeStep = false;
                steps++;
            }
            CallAll("Update");
            RunAnimators();
            RunInvokes();
            Coroutines.Resume(false);
            RunOperations();
            CallAll("LateUpdate");
            Coroutines.Resume(true);
            RunDestroys();
            SceneManagement.SceneManager.RunPendingLoads();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            if (s_QuitRequested) { s_QuitRequested = false; Quit(); }
        }

        internal static void Register(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_StartQueue.Add(mb);
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_Live) continue;
                    mb.m_Started = true;
                    Messages.Call(mb, "Start");
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Live || !mb.m_Started || mb.m_Destroyed) continue;
                MethodInfo m = Messages.Find(mb.GetType(), message, 0);
                if (m != null) Messages.Invoke(mb, m, null);
            }
        }

        // ---- animation ----
        static readonly List<Animator> s_Animators = new List<Animator>();

        internal static void Animate(Animator animator)
        {
            if (!s_Animators.Contains(animator)) s_Animators.Add(animator);
        }

        static void RunAnimators()
        {
            foreach (Animator a in s_Animators.ToArray())
                if (a.Animate()) s_Animators.Remove(a);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (repeat == 0f || (repeat > 0f && repeat <= 0.00001f))
                throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_Invokes.Exists(e => e.Owner == (object)owner && (method == null || e.Method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (!e.Owner) { s_Invokes.Remove(e); continue; }
                if (Time.time < e.Time) continue;
                if (e.Repeat > 0f) e.Time += e.Repeat; else s_Invokes.Remove(e);
                MethodInfo m = Messages.Find(e.Owner.GetType(), e.Method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called."); continue; }
                Messages.Invoke(e.Owner, m, null);
            }
        }

        // ---- async operations (completed fires on the main thread) ----
        internal static void Track(AsyncOperation op)
        {
            if (!s_Operations.Contains(op)) s_Operations.Add(op);
        }

        static void RunOperations()
        {
            foreach (AsyncOperation op in s_Operations.ToArray())
            {
                if (!op.isDone) continue;
                s_Operations.Remove(op);
                op.FireCompleted();
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_Destroys.Add(new DestroyEntry { Target = obj, Time = Time.time + t });
        }

        static void RunDestroys()
        {
            foreach (DestroyEntry e in s_Destroys.ToArray())
            {
                if (Time.time < e.Time) continue;
                s_Destroys.Remove(e);
                if (e.Target) e.Target.DestroyNow();
            }
        }

        // ---- application events ----
        public static void Quit()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        public static void Pause(bool paused)
        {
            if (paused) Broadcast("OnApplicationFocus", false);
            Broadcast("OnApplicationPause", paused);
            if (!paused) Broadcast("OnApplicationFocus", true);
            RunDestroys();      // what the messages destroyed is gone before the next frame starts a script
        }

        static void Broadcast(string message, bool value)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb && mb.gameObject.activeInHierarchy) Messages.Call(mb, message, value);
        }

        // Destroys every object, clears the queues and the scene, and sets the clock back (for tests).
        public static void Reset()
        {
            foreach (Object o in Object.s_Registered.ToArray())
            {
                GameObject go = o as GameObject;
                if (go != null && go && go.transform.parent == null) go.DestroyNow();
            }
            foreach (Object o in Object.s_Registered.ToArray()) if (o) o.DestroyNow();
            Object.s_Registered.Clear();
            Object.s_DontDestroy.Clear();
            Coroutines.Clear();
            s_Animators.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_Operations.Clear();
            s_FixedAccumulator = 0f;
            s_QuitRequested = false;
            Time.ResetClock();
            Input.ResetPress();
            SceneManagement.SceneManager.ResetScenes();
        }
    }
}
