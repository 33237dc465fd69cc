// Stand-in for the Unity engine: ParticleSystem and its modules, the legacy ParticleEmitter/ParticleAnimator (hold values, emit nothing).
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] MainModuleData m_Main = new MainModuleData();
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_PlayStart;

        [Serializable]
        internal class MainModuleData
        {
            public float duration = 5f, startDelay, startLifetime = 5f, startSize = 1f, startRotation;
            public bool loop = true, playOnAwake = true;
            public float emissionRate = 10f;
            public bool emissionEnabled = true;
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public ParticleSystemCurveMode mode { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        public struct MainModule
        {
            internal MainModuleData d;
            public float duration { get { return d.duration; } set { d.duration = value; } }
            public bool loop { get { return d.loop; } set { d.loop = value; } }
            public bool playOnAwake { get { return d.playOnAwake; } set { d.playOnAwake = value; } }
            public MinMaxCurve startDelay { get { return d.startDelay; } set { d.startDelay = value.constant; } }
            public MinMaxCurve startSize { get { return d.startSize; } set { d.startSize = value.constant; } }
            public MinMaxCurve startRotation { get { return d.startRotation; } set { d.startRotation = value.constant; } }
        }
        public struct EmissionModule
        {
            internal MainModuleData d;
            public bool enabled { get { return d.emissionEnabled; } set { d.emissionEnabled = value; } }
            [Obsolete("rate property is deprecated. Use rateOverTime or rateOverDistance instead.")]
            public MinMaxCurve rate { get { return d.emissionRate; } set { d.emissionRate = value.constant; } }
        }
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float startSize { get; set; }
        }

        public MainModule main { get { return new MainModule { d = m_Main }; } }
        public EmissionModule emission { get { return new EmissionModule { d = m_Main }; } }
        public bool isPlaying { get { return m_Playing && !m_Paused && (m_Main.loop || Time.time - m_PlayStart < m_Main.duration + m_Main.startLifetime); } }
        public bool isStopped { get { return !m_Playing; } }
        public bool isPaused { get { return m_Paused; } }
        public int particleCount { get { return 0; } }
        public float time { get { return m_Playing ? Time.time - m_PlayStart : 0f; } set { } }
        [Obsolete("duration property is deprecated. Use main.duration instead.")]
        public float duration { get { return m_Main.duration; } }
        [Obsolete("loop property is deprecated. Use main.loop instead.")]
        public bool loop { get { return m_Main.loop; } set { m_Main.loop = value; } }
        [Obsolete("playOnAwake property is deprecated. Use main.playOnAwake instead.")]
        public bool playOnAwake { get { return m_Main.playOnAwake; } set { m_Main.playOnAwake = value; } }
        [Obsolete("startDelay property is deprecated. Use main.startDelay or main.startDelayMultiplier instead.")]
        public float startDelay { get { return m_Main.startDelay; } set { m_Main.startDelay = value; } }
        [Obsolete("startSize property is deprecated. Use main.startSize or main.startSizeMultiplier instead.")]
        public float startSize { get { return m_Main.startSize; } set { m_Main.startSize = value; } }

        void Children(Action<ParticleSystem> a, bool withChildren)
        {
            if (!withChildren) { a(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { Children(p => { p.m_Playing = true; p.m_Paused = false; p.m_PlayStart = Time.time; }, withChildren); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Children(p => p.m_Playing = false, withChildren); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { Children(p => p.m_Paused = true, withChildren); }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
    }

    // The legacy particle components: only found as components.
    public sealed class ParticleEmitter : Component { }
    public sealed class ParticleAnimator : Component { }
}
