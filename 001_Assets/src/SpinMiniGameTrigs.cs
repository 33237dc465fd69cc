/*
 * When any 2D collider enters, switches spinnerTrigs off and starts the prize sequence for this
 * zone's prizeID.
 */
using System;
using UnityEngine;

using Random = UnityEngine.Random;

public class SpinMiniGameTrigs : MonoBehaviour
{
    public int prizeID;

    private void OnTriggerEnter2D(Collider2D col)
    {
        SpinMiniGame.Inst.DeactivatePrizeTrigs();
        SpinMiniGame.Inst.StartPrizeSequence(prizeID);
    }
}
