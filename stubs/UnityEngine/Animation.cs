// Stand-in for the Unity engine: Animator (parameters, the state last played, its controller's exit transitions, clips that end with their object inactive and clips that show or hide a child) and AnimationCurve.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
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
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        [NonSerialized] int m_State;

        public float speed { get; set; } = 1f;
        public bool isInitialized { get { return true; } }

        public static int StringToHash(string name) { unchecked { int h = 0; foreach (char c in name ?? "") h = h * 31 + c; return h; } }
        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetTrigger(string name)
        {
            m_Params[StringToHash(name)] = true;
            string next;
            if (runtimeAnimatorController != null && runtimeAnimatorController.triggerTransitions.TryGetValue(name, out next))
                Play(next);
        }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { m_Params.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params.Remove(id); }
        [NonSerialized] int m_PlayedFrame;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // The current state is the one last played; clips draw nothing, so a state with an exit transition
        // in the controller has played through by the next frame and moves on.
        public void Play(string stateName) { Play(StringToHash(stateName)); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName)); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName)); }
        public void Play(int stateNameHash)
        {
            m_State = stateNameHash;
            m_PlayedFrame = Time.frameCount;
            m_PlayedTime = Time.time;
            if (runtimeAnimatorController != null && runtimeAnimatorController.TryGetDeactivation(m_State, out m_ClipLength))
                PlayerLoop.Animate(this);
            KeyValuePair<string, bool> child;
            if (runtimeAnimatorController != null && runtimeAnimatorController.TryGetChildActivation(m_State, out child))
                transform.Find(child.Key).gameObject.SetActive(child.Value);
        }
        [NonSerialized] float m_PlayedTime;
        [NonSerialized] float m_ClipLength;

        // The animation step of the loop: a clip that ends with its object inactive has done so once it has played; true when there is nothing left to play.
        internal bool Animate()
        {
            float length;
            if (!this || runtimeAnimatorController == null || !runtimeAnimatorController.TryGetDeactivation(m_State, out length))
                return true;
            if (Time.time < m_PlayedTime + m_ClipLength)
                return false;
            gameObject.SetActive(false);
            return true;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string next;
            if (runtimeAnimatorController != null && Time.frameCount > m_PlayedFrame && runtimeAnimatorController.TryGetExit(m_State, out next))
                Play(next);
            return new AnimatorStateInfo { m_Hash = m_State };
        }
        public void StopPlayback() { }
    }

    // The controller asset: which state follows a state once its clip has played (its exit-time transition),
    // the states whose clip ends with the animated object inactive, with the clip's length in seconds,
    // which state a trigger moves to, and the states whose clip shows or hides a child of the animated object.
    public class RuntimeAnimatorController : Object
    {
        public readonly Dictionary<string, string> exitTransitions = new Dictionary<string, string>();
        public readonly Dictionary<string, float> deactivatingClips = new Dictionary<string, float>();
        public readonly Dictionary<string, string> triggerTransitions = new Dictionary<string, string>();
        public readonly Dictionary<string, KeyValuePair<string, bool>> childActivations = new Dictionary<string, KeyValuePair<string, bool>>();

        internal bool TryGetDeactivation(int state, out float length)
        {
            foreach (KeyValuePair<string, float> c in deactivatingClips)
                if (Animator.StringToHash(c.Key) == state) { length = c.Value; return true; }
            length = 0f;
            return false;
        }

        internal bool TryGetChildActivation(int state, out KeyValuePair<string, bool> child)
        {
            foreach (KeyValuePair<string, KeyValuePair<string, bool>> c in childActivations)
                if (Animator.StringToHash(c.Key) == state) { child = c.Value; return true; }
            child = default(KeyValuePair<string, bool>);
            return false;
        }

        internal bool TryGetExit(int state, out string next)
        {
            foreach (KeyValuePair<string, string> t in exitTransitions)
                if (Animator.StringToHash(t.Key) == state) { next = t.Value; return true; }
            next = null;
            return false;
        }
    }
}
