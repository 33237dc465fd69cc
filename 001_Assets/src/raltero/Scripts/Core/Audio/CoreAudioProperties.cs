using UnityEngine;

/// <summary>
/// Holder class for the properties to place on audio playing in the scene.  Pass it to the
/// PlayAudio function, and it will place the properties on the outputted audio source
/// 
/// Note the Delay time does not cancel the other functions (fade in, etc.) just defers the play call until the
/// desired time 
/// </summary>
public class CoreAudioProperties
{
    private bool m_loop;
    private float m_volume = 1.0f;
    private float m_pitch = 1.0f;
    private float m_fadeInTime = 0.0f;
    private float m_delay = 0.0f;

    public CoreAudioProperties(bool loop = false,
    float volume = 1.0f,
    float pitch = 1.0f,
    float fadeInTime = 0.0f,
    float delayTime = 0.0f)
    {
        this.Loop = loop;
        this.Volume = volume;
        this.Pitch = pitch;
        this.FadeIn = fadeInTime;
        this.Delay = delayTime;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CoreAudioProperties"/> class.
    /// </summary>
    /// <param name='copy'>
    /// Clones another copy of audio properties for you to modify
    /// </param>
    public CoreAudioProperties(CoreAudioProperties copy)
    {
        this.Loop       = copy.Loop;
        this.Volume     = copy.Volume;
        this.Pitch      = copy.Pitch;
        this.FadeIn     = copy.FadeIn;
        this.Delay      = copy.Delay;
    }

    /// <summary>
    /// Applies these audio properties onto an audio object
    /// </summary>
    /// <param name='source'>
    /// Audio source to apply the properties to
    /// </param>
    public void ApplyProperties(ref AudioSource source)
    {
        source.loop = m_loop;
        source.volume = m_volume;
        source.pitch = m_pitch;

        if (m_fadeInTime > 0)
        {
            // Add a tweener to the gameobject to fade in the volume smoothly
            TweenVolume tweenFadeIn = UITweener.Begin<TweenVolume>(source.gameObject, m_fadeInTime);
            tweenFadeIn.from = 0.0f;
            tweenFadeIn.to = source.volume;
        }
    }

    #region properties

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="CoreAudioProperties"/> loops.
    /// </summary>
    /// <value>
    /// <c>true</c> if loop; otherwise, <c>false</c>.
    /// </value>
    public bool Loop
    {
        get
        {
            return m_loop;
        }
        set
        {
            m_loop = value;
        }
    }

    /// <summary>
    /// Gets or sets the volume
    /// </summary>
    /// <value>
    /// The volume.
    /// </value>
    public float Volume
    {
        get
        {
            return m_volume;
        }
        set
        {
            m_volume = Mathf.Min(1.0f, value);
            m_volume = Mathf.Max(0.0f, m_volume);
        }
    }

    /// <summary>
    /// Gets or sets the pitch
    /// </summary>
    /// <value>
    /// The pitch
    /// </value>
    public float Pitch
    {
        get
        {
            return m_pitch;
        }
        set
        {
            m_pitch = Mathf.Min(3.0f, value);
            m_pitch = Mathf.Max(-3.0f, m_pitch);
        }
    }

    public float FadeIn
    {
        get
        {
            return m_fadeInTime;
        }
        set
        {
            m_fadeInTime = Mathf.Max(0.0f, value);
        }
    }

    public float Delay
    {
        get
        {
            return m_delay;
        }
        set
        {
            m_delay = Mathf.Max(0.0f, value);
        }
    }
    #endregion properties
}
