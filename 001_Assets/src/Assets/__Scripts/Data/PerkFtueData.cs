/*
 * Decides which Ftue step, if any, to show for a category, and records which steps are finished.
 * The constructor sorts the shared config array by category, then id, so each category's entries
 * sit together; the category scans below rely on this. CheckShow first runs Trigger against the
 * passed data, then applies prerequisite categories, then returns the first unfinished config in
 * that category. Finished state is stored per config either in a local GamePrefs dictionary
 * (LOCAL) or in FlagInventory (PLAYER). Keys are the config id, with the current event id appended
 * for recurring configs.
 */
using UnityEngine;
using System.Collections.Generic;

#region PerkFtueDataMgr Class
public class PerkFtueDataMgr
{
    #region Instance
    static PerkFtueDataMgr inst;

    PerkFtueDataMgr()
    {
        //============================================
        // sort the array
        System.Array.Sort(PerkFtueCfgDB.Inst.cfgs,
                          (x, y) =>
                          {
                              if (x.category == y.category)
                                  return x.id.CompareTo(y.id);
                              else
                                  return x.category.CompareTo(y.category);
                          });
        //============================================
    }

    public static PerkFtueDataMgr Inst
    {
        get
        {
            if (inst == null)
                inst = new PerkFtueDataMgr();
            return PerkFtueDataMgr.inst;
        }
    }
    #endregion

    #region Member Variables
    /// <summary>
    /// Loaded on first local read or write; Finish and the reset methods save it back.
    /// </summary>
    FTUESavedData savedData;
    #endregion
    #region Functions
    public PerkFtueCfgDB.PerkFtueCfg CheckShow(PerkFtueCfgDB.Category category, object data = null)
    {
        // The data-driven trigger runs before any prerequisite check. A false trigger hides the
        // category regardless of progress.
        if(!Trigger(category, data))
        {
            return null;
        }


        if (category == PerkFtueCfgDB.Category.VIP_INTRO_1 || category == PerkFtueCfgDB.Category.VIP_INTRO_2 || category == PerkFtueCfgDB.Category.VIP_BENEFITS_OFF || category == PerkFtueCfgDB.Category.VIP_ALOHA)
        {
            if (category == PerkFtueCfgDB.Category.VIP_BENEFITS_OFF)
            {
                // VIP_BENEFITS_OFF and VIP_ALOHA both wait for VIP_INTRO_2. VIP_INTRO_1 and
                // VIP_INTRO_2 have no prerequisite.
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.VIP_INTRO_2))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.VIP_ALOHA)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.VIP_INTRO_2))
                    return null;
            }
        }
        else if (category != PerkFtueCfgDB.Category.VOLCANO_CARD) //volcano card: no dependency
        {
            // Without a current event only NO_EVENT, CLUB_HOUSE and ENTRY may show. Every other
            // non-VIP, non-volcano-card category is hidden.
            if (ClubPerksCfgManager.Inst.CurrentEvent == null)
            {
                switch (category)
                {
                    case PerkFtueCfgDB.Category.NO_EVENT:
                    case PerkFtueCfgDB.Category.CLUB_HOUSE:
                    case PerkFtueCfgDB.Category.ENTRY:
                        break;

                    default:
                    return null;
                }
            }
            else if (category == PerkFtueCfgDB.Category.VOLCANO_INTRO)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.RESULT_INTRO))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.VOLCANO_COOL)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.VOLCANO_ERUPTION))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.TRIBUTE_INTRO_PREGAME)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.TRIBUTE_INTRO))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.TRIBUTE_INTRO_RESULT)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.TRIBUTE_INTRO_PREGAME))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.TRIBUTE_INTRO)
            {
                // Either the eruption or the volcano intro having been finished is enough.
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.VOLCANO_ERUPTION) && !IsCategoryFinished(PerkFtueCfgDB.Category.VOLCANO_INTRO))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.RESULT_INTRO)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.EARN_INTRO))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.PERK_EXPIRATION)
            {
                if (!IsCategoryFinished(PerkFtueCfgDB.Category.RESULT_INTRO))
                    return null;
            }
            else if (category == PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO)
            {
                // BRIDGE_EARN_INTRO and BRIDGE_EARN_INTRO_PERK_FULL exclude each other: once
                // either is finished the other never shows.
                if (IsCategoryFinished(PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO_PERK_FULL))
                {
                    return null;
                }
            }
            else if (category == PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO_PERK_FULL)
            {
                if (IsCategoryFinished(PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO))
                {
                    return null;
                }
            }
            else if (category == PerkFtueCfgDB.Category.NO_EVENT)
            {
                // NO_EVENT is suppressed whenever an event is running.
                return null;
            }
        }

        PerkFtueCfgDB.PerkFtueCfg[] cfgs = PerkFtueCfgDB.Inst.cfgs;
        bool encountered = false;

        // Because the array is grouped, the scan stops at the first config after the category's
        // block. For example, if a category holds ids "a", "b" and "c" and "a" is finished, "b" is
        // returned. The result is null when all are finished or the category has no configs.
        for (int i = 0, iend = cfgs.Length; i < iend; i++)
        {
            if (category != cfgs[i].category)
            {
                if (encountered)
                    break;
                else
                    continue;
            }

            encountered = true;

            if (!IsCfgFinished(cfgs[i]))
            {
                return cfgs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Categories not listed here always pass. The listed ones pass only when data is a
    /// ClubPerksModel that meets their volcano or perk condition.
    /// </summary>
    bool Trigger(PerkFtueCfgDB.Category category, object data = null)
    {
        if(category == PerkFtueCfgDB.Category.VOLCANO_ERUPTION) //condition
        {
            if (data is ClubPerksModel)
            {
                
                ClubPerksModel perks = (ClubPerksModel)data;
                bool condition = perks.IsVolcanoErupted(); 
                return condition;
            }
            else
                return false;                   
        }
        else if(category == PerkFtueCfgDB.Category.VOLCANO_COOL)
        {
            if (data is ClubPerksModel)
            {

                ClubPerksModel perks = (ClubPerksModel)data;
                bool condition = !perks.IsVolcanoErupted();
                return condition;
            }
            else
                return false;
        }
        else if (category == PerkFtueCfgDB.Category.VOLCANO_INTRO || category == PerkFtueCfgDB.Category.TRIBUTE_INTRO)
        {
            if (data is ClubPerksModel)
            {

                ClubPerksModel perks = (ClubPerksModel)data;

                // The step shows only while the volcano is lit but has not yet erupted.
                bool condition = perks.IsVolcanoIgnited && !perks.IsVolcanoErupted();
                return condition;
            }
            else
                return false;
        }
        else if (category == PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO)
        {
            if (data is ClubPerksModel)
            {
                ClubPerksModel perks = (ClubPerksModel)data;
                if (perks.IsVolcanoErupted())
                {
                    return false;
                }
                // Passes when at least one perk is still incomplete.
                foreach (PerkModel perk in perks.perksInfo)
                {
                    if (!perk.IsComplete)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        else if (category == PerkFtueCfgDB.Category.BRIDGE_EARN_INTRO_PERK_FULL)
        {
            if (data is ClubPerksModel)
            {
                ClubPerksModel perks = (ClubPerksModel)data;
                if (perks.IsVolcanoErupted())
                {
                    return false;
                }
                // Passes only when every perk is complete, which includes an empty perk list.
                foreach (PerkModel perk in perks.perksInfo)
                {
                    if (!perk.IsComplete)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Clears every config in its own store, then saves local data, flushes player flags, and asks
    /// the island UI to reset if it exists. Recurring keys use the current event id, so only the
    /// current event's flags are cleared, and reaching a recurring config needs CurrentEvent to be
    /// set.
    /// </summary>
    public void DEBUG_ResetFtue()
    {
        foreach (var cfg in PerkFtueCfgDB.Inst.cfgs)
        {
            string usedKey=null;

            if (cfg.isRecuringEvent == PerkFtueCfgDB.EVENT_RECURING.YES)
            {
                usedKey = cfg.id+ClubPerksCfgManager.Inst.CurrentEvent.eventId;
            }
            else
            {
                usedKey = cfg.id;
            }
            
            if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.LOCAL)
            {
                SetFTUESavedLocal(usedKey, 0);
            }
            else if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.PLAYER)
            {
                // Writes here pass false and are flushed together at the end, while Finish passes
                // true.
                FlagInventory.Inst.SetInt(usedKey, 0, false);
            }
        }

        GamePrefs.Save(savedData, true);
        FlagInventory.Inst.Flush();


        if (ClubPerkIslandUIController.Inst)
        {
            ClubPerkIslandUIController.Inst.DEBUG_ResetPerkFTUEData();
        }
    }

    /// <summary>
    /// Clears only the given category's configs.
    /// </summary>
    public void ResetFTUE(PerkFtueCfgDB.Category category)
    {
        foreach (var cfg in PerkFtueCfgDB.Inst.cfgs)
        {
            if (cfg.category == category)
            {
                string usedKey = null;

                if (cfg.isRecuringEvent == PerkFtueCfgDB.EVENT_RECURING.YES)
                {
                    usedKey = cfg.id + ClubPerksCfgManager.Inst.CurrentEvent.eventId;
                }
                else
                {
                    usedKey = cfg.id;
                }

                if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.LOCAL)
                {
                    SetFTUESavedLocal(usedKey, 0);
                }
                else if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.PLAYER)
                {
                    FlagInventory.Inst.SetInt(usedKey, 0, false);
                }
            }
        }

        if (category == PerkFtueCfgDB.Category.VIP_ALOHA)
        {
            // The VIP_ALOHA reset also clears its trigger time and snapshots the lifetime VIP
            // points into the VIP controller's saved data.
            VIPFtueController.Inst.savedData.lastTriggeredFtueTime = string.Empty;
            VIPFtueController.Inst.savedData.lastVIPPoints = VIPSyncNamespace.Inst.GetLifeTimeVIPPoints();
            GamePrefs.Save(VIPFtueController.Inst.savedData, true);
        }
        if (category == PerkFtueCfgDB.Category.VIP_BENEFITS_OFF)
        {
            // The VIP_BENEFITS_OFF reset clears the stored timer-off trigger time.
            VIPFtueController.Inst.savedData.lastTimerOffTriggerTime = string.Empty;
            

            GamePrefs.Save(VIPFtueController.Inst.savedData, true);
        }

        GamePrefs.Save(savedData, true);
        FlagInventory.Inst.Flush();
    }


    /// <summary>
    /// Builds the same key Finish uses, for example id "intro" in event "e5" gives "introe5". A
    /// stored 1 means finished; any other value, or an unrecognised sync method, means not
    /// finished.
    /// </summary>
    public bool IsCfgFinished(PerkFtueCfgDB.PerkFtueCfg cfg)
    {
                
        string usedKey = null;

        if (cfg.isRecuringEvent == PerkFtueCfgDB.EVENT_RECURING.YES)
        {
            usedKey = cfg.id+ClubPerksCfgManager.Inst.CurrentEvent.eventId;
        }
        else
        {
            usedKey = cfg.id;
        }

        if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.LOCAL)
        {
            return IsCompete(usedKey);
        }
        else if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.PLAYER)
        {
            return FlagInventory.Inst.GetInt(usedKey, 0) == 1;
        }

        return false;
    }

    public void Finish(PerkFtueCfgDB.PerkFtueCfg cfg)
    {
        string usedKey = null;

        if (cfg.isRecuringEvent == PerkFtueCfgDB.EVENT_RECURING.YES)
        {
            usedKey = cfg.id+ClubPerksCfgManager.Inst.CurrentEvent.eventId;
        }
        else
        {
            usedKey = cfg.id;
        }

        if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.LOCAL)
        {
            // Local completion is saved to GamePrefs immediately, once per config.
            SetFTUESavedLocal(usedKey, 1);
            GamePrefs.Save(savedData, true);
        }
        else if (cfg.syncMethod == PerkFtueCfgDB.SyncMethod.PLAYER)
        {
            FlagInventory.Inst.SetInt(usedKey, 1, true);
        }
    }


    /// <summary>
    /// Every config in the category must be finished. A category with no configs counts as
    /// finished, which satisfies any prerequisite on it.
    /// </summary>
    public bool IsCategoryFinished(PerkFtueCfgDB.Category category)
    {
        PerkFtueCfgDB.PerkFtueCfg[] cfgs = PerkFtueCfgDB.Inst.cfgs;
        bool encountered = false;

        for (int i = 0, iend = cfgs.Length; i < iend; i++)
        {
            if (category != cfgs[i].category)
            {
                if (encountered)
                    break;
                else
                    continue;
            }

            encountered = true;

            if (!IsCfgFinished(cfgs[i]))
                return false;
        }

        return true;
    }

    /// <summary>
    /// True if any config in the category is finished. Unlike the other scans, this one checks the
    /// whole array.
    /// </summary>
    public bool IsCategoryStarted(PerkFtueCfgDB.Category category)
    {
        PerkFtueCfgDB.PerkFtueCfg[] cfgs = PerkFtueCfgDB.Inst.cfgs;

        for (int i = 0, iend = cfgs.Length; i < iend; i++)
        {
            if (category != cfgs[i].category)
                continue;

            if (IsCfgFinished(cfgs[i]))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Marks each config in the category, so each LOCAL one triggers its own save.
    /// </summary>
    public void FinishCategory(PerkFtueCfgDB.Category category)
    {
        PerkFtueCfgDB.PerkFtueCfg[] cfgs = PerkFtueCfgDB.Inst.cfgs;

        for (int i = 0, iend = cfgs.Length; i < iend; i++)
        {
            if (category != cfgs[i].category)
                continue;

            Finish(cfgs[i]);
        }
    }


    #endregion

    #region FTUESavedData
    void SetFTUESavedLocal(string key, int value)
    {
        if (savedData == null) GamePrefs.Load(ref savedData);

        savedData.SetValue(key, value);
    }

    bool IsCompete(string key)
    {
        if (savedData == null) GamePrefs.Load(ref savedData);

        return savedData.GetValue(key) == 1;
    }
    #endregion

    // serializing data
    private class FTUESavedData : IStorable, IStorableRoot
    {
        public Dictionary<string, int> ftueDict = new Dictionary<string, int>();

        public FTUESavedData() { }

        void IStorableRoot.GetInfo(out string key)
        {
            // Storage key under which GamePrefs keeps this dictionary.
            key = "FTUESavedData";
        }

        object IStorable.Clone()
        {
            // easier to just recreate the data
            var clone = (FTUESavedData)MemberwiseClone();

            // Copies the dictionary so the clone and the original do not share entries.
            var newDict = new Dictionary<string, int>();

            foreach (var kvp in ftueDict)
            {
                newDict.Add(kvp.Key, kvp.Value);
            }

            clone.ftueDict = newDict;

            return clone;
        }

        public int GetValue(string key, int defaultValue = 0)
        {
            // A null, empty or missing key reads as the default, which is 0 unless given.
            if (string.IsNullOrEmpty(key) || !ftueDict.ContainsKey(key))
                return defaultValue;
            return ftueDict[key];
        }

        public void SetValue(string key, int value)
        {
            // Null or empty keys are ignored, so nothing is written for them.
            if (string.IsNullOrEmpty(key))
                return;
            ftueDict[key] = value;
        }
    } // FTUESavedData
} //PerkFtueDataMgr
#endregion
