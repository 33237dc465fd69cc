/*
 * Plays music and sound effects from Inspector lists keyed by string ID. Music uses this object's
 * AudioSource: PlayMusic finds the entry, copies its clip and settings, then either plays at once
 * or hands off to a fade-in coroutine, and StopMusic fades that same source down and stops it. At
 * Start each sound effect gets child objects with their own AudioSource, kept in that entry's
 * SFX.sfxList, and PlaySFX rotates through them so one ID can overlap itself. Other scripts reach
 * it through the static Inst, which is set in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class Audiobox : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static Audiobox Inst;

    AudioSource mainAudioSrc;
    public SFX[] SoundEffects;
    public Music[] Music;

    /// <summary>
    /// musicName and the two fade times are written by the public Do methods and read by the
    /// coroutines those methods start.
    /// </summary>
    private string musicName = string.Empty;
    
    bool isMusicMute;
    
    List<GameObject> sfxList;

    float fadeOutTime;
    float fadeInTime;

    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
    }

    void onDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }
    
    void Start()
    {
        mainAudioSrc = GetComponent<AudioSource>();
        
        InitializeSFX();
    }

    /// <summary>
    /// Builds one child AudioSource when an entry's repeatCount is 0, or repeatCount + 1 when it is
    /// higher (3 gives _0 to _3). Each copies the entry's clip, mixer group, loop, volume and
    /// pitch, and playOnAwake is off so nothing sounds until Play is called.
    /// </summary>
    void InitializeSFX()
    {
        foreach (var s in SoundEffects)
        {
            if (s.repeatCount == 0)
            {
                GameObject tgo_sfx = new GameObject(s.ID, typeof(AudioSource));
                tgo_sfx.transform.parent = transform;
                s.sfxList.Add(tgo_sfx);

                AudioSource src = tgo_sfx.GetComponent<AudioSource>();
                src.clip = s.audioClip;
                src.outputAudioMixerGroup = s.MixGroup;
                src.playOnAwake = false;
                src.loop = s.loop;
                src.volume = s.volume;
                src.pitch = s.pitch;
            }
            else
            {
                for (int i = 0; i <= s.repeatCount; i++)
                {
                    GameObject tgo_sfx = new GameObject(s.ID + "_" + i, typeof(AudioSource));
                    tgo_sfx.transform.parent = transform;
                    s.sfxList.Add(tgo_sfx);

                    AudioSource src = tgo_sfx.GetComponent<AudioSource>();
                    src.clip = s.audioClip;
                    src.outputAudioMixerGroup = s.MixGroup;
                    src.playOnAwake = false;
                    src.loop = s.loop;
                    src.volume = s.volume;
                    src.pitch = s.pitch;
                }
            }
        }
    }

    #region MUSIC CONTROLS
    public void DoPlayMusic(string musName, float fadeTime = 0f)
    {
        musicName = musName;
        fadeInTime = fadeTime;

        StartCoroutine(PlayMusic());
    }
    
    /// <summary>
    /// Runs synchronously up to its first yield, so it reads musicName and fadeInTime before a
    /// later call can overwrite them. An empty name stops before any entry is matched.
    /// </summary>
    IEnumerator PlayMusic()
    {
        foreach (var m in Music)
        {
            if (musicName == string.Empty)
                yield break;

            if (musicName == m.ID)
            {
                AudioSource src = GetComponent<AudioSource>();

                src.volume = 0f;

                src.clip = m.audioClip;
                src.loop = m.loop;
                src.volume = m.volume;
                src.pitch = m.pitch;

                // A fade time of exactly 0 plays right away at the entry volume; any other value
                // fades in from silence.
                if (fadeInTime == 0)
                {
                    GetComponent<AudioSource>().Play();
                    yield break;
                }
                else
                    FadeInMusic(src);
            }
        }
    }

    public void FadeInMusic(AudioSource src)
    {
        StartCoroutine(DoFadeInMusic(src));
    }

    /// <summary>
    /// Raises volume linearly by 1/fadeInTime per second up to the entry volume, so a fade time of
    /// 2 with volume 0.5 reaches full level after about 1 second, not 2. The last step snaps to the
    /// target instead of overshooting it.
    /// </summary>
    IEnumerator DoFadeInMusic(AudioSource src)
    {
        var rate = 1f / fadeInTime;
        var setVol = src.GetComponent<AudioSource>().volume;

        src.GetComponent<AudioSource>().volume = 0f;
        src.GetComponent<AudioSource>().Play();
        
        while (true)
        {
            if (src.GetComponent<AudioSource>().volume < setVol - rate * Time.deltaTime)
                src.GetComponent<AudioSource>().volume += rate * Time.deltaTime;
            else
            {
                src.GetComponent<AudioSource>().volume = setVol;
                break;
            }

            yield return null;
        }
    }

    public void DoStopMusic(float fadeTime = 0f)
    {
        fadeOutTime = fadeTime;

        StartCoroutine(StopMusic());
    }
    
    IEnumerator StopMusic()
    {
        AudioSource src = GetComponent<AudioSource>();

        if (src.GetComponent<AudioSource>().clip == null)
            yield return null;

        yield return StartCoroutine(FadeOut(src));

        src.GetComponent<AudioSource>().volume = 0;
        src.GetComponent<AudioSource>().Stop();
    }
    
    /// <summary>
    /// Lowers volume by 1/fadeOutTime per second and ends once it drops below 0.025; from 1.0 with
    /// a 4 second fade that takes about 3.9 seconds.
    /// </summary>
    IEnumerator FadeOut(AudioSource src)
    {
        var rate = 1f / fadeOutTime;

        while (true)
        {
            if (src.GetComponent<AudioSource>().volume >= 0.025f)
            {
                src.GetComponent<AudioSource>().volume -= rate * Time.deltaTime;
            }
            else
                break;

            yield return null;
        }
    }
    #endregion

    #region SFX CONTROLS
    public void DoPlaySFX(string id = "")
    {
        StartCoroutine(PlaySFX(id));
    }
    
    /// <summary>
    /// seqNum picks the source and wraps to 0 once it reaches repeatCount, so repeatCount 3 plays
    /// sources 0, 1, 2, 0 and repeatCount 0 plays source 0 every time. An unknown ID is only
    /// logged.
    /// </summary>
    IEnumerator PlaySFX(string id)
    {
        if(id == string.Empty)
        {
            Debug.LogWarning("No SFX string given...");
            yield break;
        }

        foreach(var s in SoundEffects)
        {
            if(id == s.ID)
            {
                if (s.seqNum >= s.repeatCount)
                {
                    s.seqNum = 0;
                }

                s.sfxList[s.seqNum].GetComponent<AudioSource>().Play();

                s.seqNum++;

                yield break;
            }
        }

        Debug.Log("Could not find " + id);
        yield return null;
    }

    public void StopSFX(string s)
    {
        StartCoroutine(DoStopSFX(s));
    }

    IEnumerator DoStopSFX(string id)
    {
        if (id == string.Empty)
        {
            Debug.Log("No SFX string given to stop SFX...");
            yield break;
        }

        foreach (var s in SoundEffects)
        {
            if (id == s.ID)
            {
                foreach (var go in s.sfxList)
                    go.GetComponent<AudioSource>().Stop();
                yield break;
            }
        }
    }
    #endregion

    #region OUT EVENT CONTROLS
    /// <summary>
    /// Toggles mute on the music source only; sound effects use their own AudioSources and keep
    /// playing.
    /// </summary>
    public void MuteMusic()
    {
        if(!isMusicMute)
        {
            mainAudioSrc.mute = true;
            isMusicMute = true;
        }
        else
        {
            mainAudioSrc.mute = false;
            isMusicMute = false;
        }
    }
    #endregion
}

[Serializable]
public class SFX
{
    public AudioClip audioClip;
    public AudioMixerGroup MixGroup;
    public string ID = "sfx_";
    public int repeatCount;
    public bool loop;
    public float volume;
    public float pitch;

    /// <summary>
    /// Runtime state that Unity does not serialize: seqNum is the next source to play and sfxList
    /// holds the sources built in InitializeSFX.
    /// </summary>
    [NonSerialized]
    public int seqNum;
    [NonSerialized]
    public List<GameObject> sfxList = new List<GameObject>();
}

[Serializable]
public class Music
{
    public AudioClip audioClip;
    public string ID = "mus_";
    public bool loop = true;
    public float volume = 1f;
    public float pitch = 1f;
}
