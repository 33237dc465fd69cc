/*
 * One perk's server-reported progress. The perk is complete once progress reaches max, and
 * progress is also exposed as a fraction or as a truncated integer percentage, for example 0.456
 * becomes 45.
 */
using UnityEngine;

[System.Serializable]
public class PerkModel
{
    //server side data
    public string perkId;
    public float progress;
    public float max;
    public float speedModifier; //previously modCurrent

    public bool IsComplete
    {
        get
        {
            return progress >= max;
        }
    }

    public PerkCfgData GetCfg()
    {
        // Looks up the static perk config by this perk's id.
        return ClubPerksDBCfg.Inst.GetPerkById(perkId);
    }

    public float ProgressInPercentage
    {
        get
        {
            return progress / max;
        }
    }

    public int ProgressIntPercentage
    {
        get
        {
            return (int)( ProgressInPercentage * 100);
        }
    }
}
