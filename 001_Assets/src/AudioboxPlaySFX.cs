/*
 * Gives one object its own rotating pool of AudioSources for a single sound effect. At Start it
 * copies the settings of the Audiobox entry whose ID equals sfxName, and each DoPlaySFX plays the
 * next source in the pool. Because Start reads Audiobox.Inst, the Audiobox has to have run its
 * Awake first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using Random = UnityEngine.Random;

[RequireComponent(typeof(AudioSource))]
public class AudioboxPlaySFX : MonoBehaviour
{
    public string sfxName;

    Transform sfxTrans;

    List<GameObject> sList = new List<GameObject>();   

    int seqNum;
    int repeatCount;

    void Start()
    {
        InitializeSFX();
    }

    /// <summary>
    /// Builds one source when the entry's repeatCount is 0 and exactly repeatCount sources
    /// otherwise (3 gives _0 to _2), which is one fewer than Audiobox builds for the same entry. If
    /// several entries share the ID, each adds sources to sList and the last one sets repeatCount.
    /// </summary>
    void InitializeSFX()
    {
        foreach (var s in Audiobox.Inst.SoundEffects)
        {
            if (s.ID == sfxName)
            {
                if (s.repeatCount == 0)
                {
                    repeatCount = s.repeatCount;

                    GameObject tgo_sfx = new GameObject(s.ID + "_0", typeof(AudioSource));
                    tgo_sfx.transform.parent = transform;
                    sList.Add(tgo_sfx);

                    AudioSource src = tgo_sfx.GetComponent<AudioSource>();
                    src.GetComponent<AudioSource>().clip = s.audioClip;
                    src.GetComponent<AudioSource>().outputAudioMixerGroup = s.MixGroup;
                    src.GetComponent<AudioSource>().playOnAwake = false;
                    src.GetComponent<AudioSource>().loop = s.loop;
                    src.GetComponent<AudioSource>().volume = s.volume;
                    src.GetComponent<AudioSource>().pitch = s.pitch;
                }
                else
                {
                    repeatCount = s.repeatCount;

                    for (int i = 0; i <= s.repeatCount - 1; i++)
                    {
                        GameObject tgo_sfx = new GameObject(s.ID + "_" + i, typeof(AudioSource));
                        tgo_sfx.transform.parent = transform;
                        sList.Add(tgo_sfx);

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
    }

    public void DoPlaySFX()
    {
        StartCoroutine(PlaySFX());
    }

    /// <summary>
    /// Cycles seqNum from 0 to repeatCount - 1 and then wraps; with repeatCount 0 the wrap test is
    /// always true, so source 0 plays every time.
    /// </summary>
    IEnumerator PlaySFX()
    {
        if (seqNum >= repeatCount)
        {
            seqNum = 0;
        }

        sList[seqNum].GetComponent<AudioSource>().Play();

        seqNum++;

        yield return null;
    }
}
