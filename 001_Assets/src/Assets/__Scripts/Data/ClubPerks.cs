/*
 * Serializable snapshot of one club's state in a perk event: the perk list, the volcano meter and
 * its settings, and the total points. Properties turn these raw fields into gameplay states.
 * Ignition comes from overall perk progress, eruption from the meter reaching its maximum, and
 * speed from completed perks. There are also progress figures for the UI and lookups that pick the
 * perk a player should help with next. PerksAnalyticsReport sends the current state as one
 * analytics event per perk, then one volcano event, stamped with the event's config version and
 * hours elapsed.
 */
using UnityEngine;

#region ClubPerksModel Class
[System.Serializable]
public class ClubPerksModel : GAEMetaDataModel
{
    public static readonly int MAX_COOLDOWN_TRIBUTE_NEEDED = 15; //when cooldown at 15, triggerring some tributes will auto-trigger eruption

    public string clubId;
    public string eventId;
    public string eventGroupId;
    public string clubPerksId;
    public string lastUpdate;
    
    public string volcanoId;
    public float volcanoMeter;
    public int volcanoCoolDownCounter = 0; //number of tributes it bores from the volcano

    public string estimatedEruptionTime;

    public PerkModel[] perksInfo;
    public VolcanoSettingModel volcanoSetting;
    public VolcanoSpeedInfo[] volcanoSpeedInfo;
    public long totalPoints;

    public bool IsVolcanoErupted()
    {
        // Both conditions are required: a full meter with no volcanoId is not treated as erupted.
        return volcanoMeter >= volcanoSetting.volcanoMax && volcanoId != null;
    }

    /// <summary>
    /// Compares summed progress against summed max across all perks, not per-perk completion. For
    /// example, progress 30 and 20 with max 50 and 50 gives 50/100 = 0.5, which ignites if
    /// volcanoIgnitePoint is 0.4. The comparison is strictly greater, so a ratio equal to the
    /// ignite point does not ignite.
    /// </summary>
    public bool IsVolcanoIgnited
    {
        get
        {
            if (perksInfo == null) 
                return false;

            float totalProgress = 0;
            float totalMax      = 0;
            foreach (var perk in perksInfo)
            {
                totalProgress += perk.progress;
                totalMax += perk.max;
            }

            // Perks with no total max count as ignited; this also keeps the division below from
            // running with a zero divisor.
            if (totalMax == 0f)
                return true;

            if (totalProgress / totalMax > volcanoSetting.volcanoIgnitePoint)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Only completed perks contribute their speedModifier. With no perk data the modifier is 0.
    /// </summary>
    public float VolcanoSpeedModifier
    {
        get
        {
            if (perksInfo == null)
                return 0;

            float speedModifierFactor = 0;
            foreach (var perk in perksInfo)
            {
                if (perk.IsComplete)
                    speedModifierFactor += perk.speedModifier;
            }
            return speedModifierFactor;
        }
    }

    public System.DateTime EstimatedEruptionTime
    {
        get
        {
            // A null string gives DateTime.MaxValue, meaning no eruption is expected. An
            // unparsable string gives DateTime.MinValue after logging, so callers can tell the two
            // cases apart.
            if (estimatedEruptionTime != null)
            {
                //No additional calculation.  The backend handles it
                System.DateTime time;
                try
                {
                    // DateTime.Parse reads the string using the current culture's formats.
                    time = System.DateTime.Parse(estimatedEruptionTime);
                } 
                catch (System.Exception e) 
                {  
                    TPL.Error("parse estimated eruption time error " + estimatedEruptionTime + e.Message, TPL.Topic.CLUBS);
                    time = System.DateTime.MinValue;
                }

                return time;
            }
            else
            {
                return System.DateTime.MaxValue;
            }
        }
    }

    /// <summary>
    /// Picks the first incomplete perk in array order. If every perk is complete it falls back to
    /// the last perk, so a non-empty list always yields an id.
    /// </summary>
    public string DefaultHelpPerkId
    {
        get
        {
            if (perksInfo == null)
            {
                TPL.Error("perks info is null!", TPL.Topic.PERKS);
                return null;
            }

            for (int i=0,len= perksInfo.Length;i< len; i++)
            {
                if (!perksInfo[i].IsComplete)
                {
                    return perksInfo[i].perkId;
                }
            }

            return perksInfo[perksInfo.Length - 1].perkId;
        }
    }

    public float VolcanoProgressInPercentage
    {
        get
        {
            // Returns a fraction rather than a percentage, and it stays 0 until the volcano is
            // ignited. For example, meter 50 with volcanoMax 200 gives 0.25.
            return IsVolcanoIgnited ? volcanoMeter / volcanoSetting.volcanoMax : 0;
        }
    }

    public int VolcanoProgressInIntegerForm
    {
        get
        {
            // Not gated on ignition, and the cast truncates: meter 150 with max 200 gives 75. A
            // meter above max yields more than 100.
            return (int)(volcanoMeter / volcanoSetting.volcanoMax * 100);
        }
    }

    public string VolcanoProgressInStringForm
    {
        get
        {
            // Thresholds are strict, so a fraction of exactly 0.67 reads "middle" and exactly 0.33
            // reads "low". A fraction of 1 or more is "erupted".
            float progress = volcanoMeter / volcanoSetting.volcanoMax;
            if (progress >= 1)
                return "erupted";
            if (progress > 0.67f)
                return "high";
            if (progress > 0.33f)
                return "middle";
            return "low";
        }
    }           

    public PerkModel GetPerkModelById(string perkId, bool getNextAvailableOneIfFailed = false)
    {
        if (perksInfo == null) return null;
        foreach (var perk in perksInfo)
        {
            // Ids are matched with ordinal string equality.
            if (perk.perkId == perkId) return perk;
        }

        if (getNextAvailableOneIfFailed) //will return the current perk or the next perk if the current perk is complete
            return GetPerkModelById(DefaultHelpPerkId);
        return null;
    }

    /// <summary>
    /// Returns the perk's index in perksInfo, or -1 for null input or an unknown id.
    /// </summary>
    public int GetNumeralDataForPerkId(string perkId)
    {
        if (perksInfo == null || perkId == null) return -1;

        for (int i = 0, len = perksInfo.Length; i < len; i++)
        {
            if (perksInfo[i].perkId == perkId) return i;
        }
        return -1; //not found
    }

    public int NumFinishedPerks
    {
        get
        {
            if (perksInfo == null || perksInfo.Length==0) return 0;

            int total = perksInfo.Length;
            int finished = 0;
            for (int i = 0; i < total; i++)
            {
                finished = perksInfo[i].IsComplete? finished+1: finished;              
            }
            return finished;
        }
    }
    public int HoursIntoEvent
    {
        get
        {
            // Looks up the event config by eventId and reports its elapsed hours.
            var currentEvent = ClubPerksEventsCfg.Inst.GetEvent(eventId);
            return currentEvent.HoursIntoEvent;
        }
    }
    public void PerksAnalyticsReport()
    {
        ClubPerksEventsCfg.EventData eventDt = ClubPerksEventsCfg.Inst.GetEvent(eventId);
        // An event missing from config skips the whole report, including the volcano event.
        if (eventDt == null)
            return;

        // Hours are read once so every event in this report carries the same value.
        int hrs = eventDt.HoursIntoEvent;

        foreach (var perk in perksInfo)
        {
            TripeaksAnalyticsV2.SendUIEvent( "clubs_perk_state"                                                     //@eventName:used in dashboards table name
                                            , perk.perkId                                                           //@kingdom:perk id
                                            , string.Empty                                                          //@phylum:
                                            , eventId                                                               //@class:
                                            , string.Empty                                                          //@order:
                                            , perk.ProgressIntPercentage                                            //@family:progress in percent
                                            , hrs                                                                   //@genus:hrs into the event
                                            , eventDt.ver);                                                         //@species:event config version
        }

        //ignite
        TripeaksAnalyticsV2.SendUIEvent("clubs_volcano_state"         //@eventName:
                                            , string.Empty                          //@kingdom:
                                            , string.Empty                          //@phylum:
                                            , eventId                               //@class:
                                            , string.Empty                          //@order:
                                            , VolcanoProgressInIntegerForm,  //@family:
                                            hrs                               //@genus:
                                            , eventDt.ver         //@species:
                                            , volcanoId                               //@upc:
                                            , volcanoCoolDownCounter.ToString()       //@extra1:
                                            );

    }


    [System.Serializable]
    public class VolcanoSettingModel
    {
        public float volcanoMax;
        public float volcanoReset;
        public int volcanoCoolDownMax;
        public float volcanoIgnitePoint;
        public float coinToContribution;
        public float tributeToContribution;

    }

    [System.Serializable]
    public class VolcanoSpeedInfo
    {
        public float seg;
        public float speed;
        public float totalHours;
    }
}
#endregion
