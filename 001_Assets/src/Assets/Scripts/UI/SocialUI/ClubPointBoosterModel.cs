/*
 * Holds a club's point booster: club id, start and end time strings, duration cap, effect and its
 * cap.
 */
using Raltero;
using MiniJSON;
using UnityEngine;


public class ClubPointBoosterModel : GAEMetaDataModel
{
    public string clubId;
    public string startTime;
    public string endTime;
    public int  maxDuration;
    public float effect;
    public float maxEffect;
}
