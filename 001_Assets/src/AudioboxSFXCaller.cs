/*
 * Forwards an SFX ID given as a string to the shared Audiobox.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class AudioboxSFXCaller : MonoBehaviour
{
    public void PlaySFX(string sfx)
    {
        Audiobox.Inst.DoPlaySFX(sfx);
    }
}
