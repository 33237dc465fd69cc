// Stand-in for the Unity engine: coroutines and yield instructions (WaitForSeconds, WaitForEndOfFrame, WaitUntil, AsyncOperation …).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        internal bool m_CompletedFired;
        internal volatile bool m_IsDone;
        internal float m_Progress;

        public bool isDone { get { return IsDoneCore; } }
        internal virtual bool IsDoneCore { get { return m_IsDone; } }
        public float progress { get { return isDone ? 1f : ProgressCore; } }
        internal virtual float ProgressCore { get { return m_Progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedFired) value(this);
                else { m_Completed += value; PlayerLoop.Track(this); }
            }
            remove { m_Completed -= value; }
        }

        internal void FireCompleted()
        {
            if (m_CompletedFired) return;
            m_CompletedFired = true;
            Action<AsyncOperation> c = m_Completed;
            if (c == null) return;
            try { c(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_Active = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine();
            c.m_Owner = owner; c.m_Root = routine; c.m_MethodName = methodName;
            c.m_Stack.Push(routine);
            s_Active.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Active.ToArray())
                if (c.m_Owner == (object)owner && !c.m_Done && match(c)) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Wait = null;
            s_Active.Remove(c);
        }

        // A coroutine that ran to its end: the ones that yielded it go on in the same frame.
        static void End(Coroutine c)
        {
            Finish(c);
            foreach (Coroutine w in s_Active.ToArray())
            {
                if (w.m_Done || w.m_Wait != (object)c) continue;
                w.m_Wait = null;
                Step(w);
            }
        }

        // Runs the coroutine until it yields something that has to be waited for.
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    End(c);
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { End(c); return; }
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                c.m_Wait = y;
                c.m_WaitFrame = Time.frameCount;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null) c.m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (Time.frameCount <= c.m_WaitFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.m_WaitUntil;
            Coroutine other = w as Coroutine;
            if (other != null) return other.m_Done;
            AsyncOperation op = w as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_Active.ToArray())
            {
                if (c.m_Done) continue;
                if (!c.m_Owner || !c.m_Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (!Ready(c, endOfFrame)) continue;
                c.m_Wait = null;
                Step(c);
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_Active) c.m_Done = true;
            s_Active.Clear();
        }
    }
}
