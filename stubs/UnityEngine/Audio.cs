// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener and the mixer types (hold values, play nothing).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples, m_Channels = 1, m_Frequency = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name; c.m_Samples = lengthSamples; c.m_Channels = channels; c.m_Frequency = frequency;
            return c;
        }
        public float length { get { return m_Frequency == 0 ? 0f : (float)m_Samples / m_Frequency; } }
        public int samples { get { return m_Samples; } }
        public int frequency { get { return m_Frequency; } }
        public bool GetData(float[] data, int offsetSamples) { return true; }
        public bool SetData(float[] data, int offsetSamples) { return true; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f;
        [SerializeField] bool m_Loop, m_Mute, m_PlayOnAwake = true;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_StartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (m_Loop || m_Clip == null) return m_Playing && m_Clip != null;
                return Time.unscaledTime - m_StartTime < m_Clip.length;
            }
        }
        public float time { get { return m_Playing ? Time.unscaledTime - m_StartTime : 0f; } set { m_StartTime = Time.unscaledTime - value; } }
        public int timeSamples { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play() { m_Playing = true; m_StartTime = Time.unscaledTime; }
        public void Play(ulong delay) { Play(); }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get { return s_Volume; } set { s_Volume = value; } }
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : UnityEngine.Object { }
    public class AudioMixerSnapshot : UnityEngine.Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
