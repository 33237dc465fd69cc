// Stands in for NGUI's TweenVolume: tweens the volume of the audio source on its object.
using UnityEngine;

public class TweenVolume : UITweener
{
    public float from = 0f;
    public float to = 1f;

    public AudioSource audioSource
    {
        get
        {
            AudioSource source = GetComponent<AudioSource>();
            return source != null ? source : GetComponentInChildren<AudioSource>();
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        AudioSource source = audioSource;
        if (source != null) source.volume = from * (1f - factor) + to * factor;
    }
}
