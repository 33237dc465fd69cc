/*
 * Plays the sfx_clunk effect whenever any 2D collider enters this trigger.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class SpinBallSFXTrigger : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D col)
    {
        Audiobox.Inst.DoPlaySFX("sfx_clunk");
    }
}
