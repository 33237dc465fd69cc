// Stand-in for the Unity engine: Animator, Animation, AnimationClip, AnimationCurve (hold values, animate nothing).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys ?? new Keyframe[0]; Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } set { m_Keys = value ?? new Keyframe[0]; } }
        public int length { get { return m_Keys.Length; } }
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            List<Keyframe> l = new List<Keyframe>(m_Keys); l.Add(key); l.Sort((a, b) => a.time.CompareTo(b.time));
            m_Keys = l.ToArray(); return l.IndexOf(key);
        }
        // Hermite interpolation between keys, as Unity evaluates a curve.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < m_Keys.Length - 1; i++)
            {
                Keyframe a = m_Keys[i], b = m_Keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
            }
            return last.value;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tan = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tan), new Keyframe(timeEnd, valueEnd, tan, 0f));
        }
    }

    public sealed class AnimationEvent

    {
        public float time { get; set; }
    }

    public sealed class AnimationClip : Motion

    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool empty { get { return length == 0f; } }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class Motion : Object { }

    public sealed class AnimationState : TrackedReference

    {
        internal AnimationClip m_Clip;
        internal string m_Name;
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }
        public int layer { get; set; }
        public AnimationClip clip { get { return m_Clip; } }
        public string name { get { return m_Name; } set { m_Name = value; } }
    }

    public class TrackedReference { }

    public sealed class Animation : Behaviour, IEnumerable

    {
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
        [NonSerialized] string m_Playing;
        [NonSerialized] float m_PlayStart;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

        AnimationClip FindClip(string n)
        {
            foreach (AnimationClip c in m_Clips) if (c != null && c.name == n) return c;
            return m_Clip != null && m_Clip.name == n ? m_Clip : null;
        }
        public bool isPlaying
        {
            get
            {
                if (m_Playing == null) return false;
                AnimationClip c = FindClip(m_Playing);
                return c != null && (c.wrapMode == WrapMode.Loop || Time.time - m_PlayStart < c.length);
            }
        }
        public bool Play() { return m_Clip != null && Play(m_Clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { if (FindClip(animation) == null) return false; m_Playing = animation; m_PlayStart = Time.time; return true; }
        public bool Play(string animation, PlayMode mode) { return Play(animation); }
        public void Stop() { m_Playing = null; }
        public void Stop(string name) { if (m_Playing == name) m_Playing = null; }
        public void Sample() { }
        public IEnumerator GetEnumerator()
        {
            List<AnimationState> l = new List<AnimationState>();
            foreach (AnimationClip c in m_Clips) if (c != null) l.Add(new AnimationState { m_Clip = c, m_Name = c.name });
            return l.GetEnumerator();
        }
    }

    public struct AnimatorStateInfo

    {
        internal int m_Hash;
        internal float m_NormalizedTime, m_Length;
        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
        public float length { get { return m_Length; } }
        public float speed { get { return 1f; } }
        public bool loop { get { return false; } }
    }

    public class Avatar : Object { }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class Animator : Behaviour

    {
        [NonSerialized] readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        [NonSerialized] int m_State;
        [NonSerialized] float m_StateStart;
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return true; } }
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }

        public static int StringToHash(string name) { unchecked { int h = 0; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
        T Get<T>(int id) { object o; return m_Params.TryGetValue(id, out o) && o is T ? (T)o : default(T); }
        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { m_Params[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { m_Params.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params.Remove(id); }
        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { m_State = stateNameHash; m_StateStart = Time.time; }
        // A state has no clip here, so it is always at its end.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_Hash = m_State, m_NormalizedTime = 1f, m_Length = 0f }; }
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
    }
}
