/*
 * Adds location rules to goals. The min fields gate activation: the track, island and level must
 * be unlocked, and -1 skips a check. The req fields gate progress: the player must currently be on
 * that track, island or level. GetLatestAvailableLevel picks a track and level to direct the
 * player to.
 */
using System;
using UnityEngine;

public abstract class GoalDataExclusive : GoalBaseData
{
    public int                      minTrack;
    public int                      minIsland;
    public int                      minLevel;

    // Use -1 for no requirement. Do not use 0
    public int                      reqTrack;
    public int                      reqIsland;
    public int                      reqLevel;

    // This function returns the LATEST level the user can play
    // This is not to be confused with the requirement for the goal
    public virtual void GetLatestAvailableLevel(out int trackId, out int levelNum)
    {
        trackId = 0;
        levelNum = 1;

        // if we have a level requirement, use it
        if (reqLevel != -1)
        {
            // A level requirement takes precedence over an island requirement.
            levelNum = reqLevel;
            trackId = reqTrack;
        }
        // elese if we have a island requirement, use the first level of the island
        else if (reqIsland != -1)
        {
            // Uses the island's first level, looked up on reqTrack.
            IslandManager.IslandInfo    reqIslandInfo = IslandManager.Inst.GetIslandInfo(reqTrack, reqIsland);
            levelNum = reqIslandInfo.startLevelNum;
            trackId = reqTrack;
        }
        // otherwise we can use the users current level on the latest track he's unlocked
        // if he's beyond the levels, then just use the latest level
        else 
        {
            // World3 is tested before World2, so the newest unlocked track is chosen.
            if (FlagInventory.Inst.World3Unlock)
            {
                trackId = PlayfieldDataDB.TIKISEAS_TRACK_ID;
            }
            else if (FlagInventory.Inst.World2Unlock)
            {
                trackId = PlayfieldDataDB.TIKISKIES_TRACK_ID;
            }
            else
            {
                trackId = PlayfieldDataDB.MAIN_TRACK_ID;
            }

            // Takes the lower of the unlocked level and the island's current level. For example,
            // unlocked 40 and current 35 gives 35.
            levelNum = Mathf.Min(TriPeaks.Inst.GetUnlockedLevel(trackId), IslandManager.Inst.GetLatestIslandInfo(trackId).CurrentLevelNum);

        }
    }

    protected bool LocActivationCriteriaMet()
    {
        if (TrackUnlocked() && IslandUnlocked() && LevelUnlocked())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// -1 and the main track always pass, and the other two tracks need their world flag. Any other
    /// track id fails.
    /// </summary>
    private bool TrackUnlocked()
    {
        if (minTrack == -1)
        {
            return true;
        }

        if (minTrack == PlayfieldDataDB.MAIN_TRACK_ID)
        {
            return true;
        }
        if (minTrack == PlayfieldDataDB.TIKISKIES_TRACK_ID && FlagInventory.Inst.World2Unlock)
        {
            return true;
        }
        if (minTrack == PlayfieldDataDB.TIKISEAS_TRACK_ID && FlagInventory.Inst.World3Unlock)
        {
            return true;
        }

        return false;
    } 
    
    private bool IslandUnlocked()
    {
        if (minIsland == -1)
        {
            return true;
        }

        IslandManager.IslandInfo    reqIslandInfo = IslandManager.Inst.GetIslandInfo(minTrack, minIsland);

        if (reqIslandInfo != null && reqIslandInfo.IsUnlocked)
        {
            return true;
        }

        return false;
    }

    private bool LevelUnlocked()
    {
        if (minLevel == -1)
        {
            return true;
        }

        IslandManager.IslandInfo    reqIslandInfo = IslandManager.Inst.GetIslandInfoThroughLevelNum(minTrack, minLevel, true);

        // A level that maps to no island logs a warning and blocks activation.
        if (reqIslandInfo == null)
        {
            TPL.Warn(String.Format("missing reqIslandInfo in LevelUnlocked() id: {0} minTrack: {1} minLevel: {2}", 
                this.id, this.minTrack, this.minLevel), TPL.Topic.SYNC_DATA);
            return false;
        }

        return reqIslandInfo.IsLevelUnlocked(minLevel);
    }

    protected override bool IncrementCriteriaMet(GoalSyncBaseData goalSD)
    {
        // && short-circuits, so the location checks only run once the base criteria pass.
        return base.IncrementCriteriaMet(goalSD) && LocIncrementCriteriaMet();
    }

    private bool LocIncrementCriteriaMet()
    {       
        if (TrackRequirementMet() && IslandRequirementMet() && LevelRequirementMet())
        {
            return true;
        }

        return false;
    }

    bool TrackRequirementMet()
    {
        // Compares against the static TriPeaks.trackId, while the island and level checks ask
        // TriPeaks.Inst for the current ids.
        if (this.reqTrack == -1 || this.reqTrack == TriPeaks.trackId)
        {
            return true;
        }

        return false;
    }

    bool IslandRequirementMet()
    {
        if (this.reqIsland == -1 || TriPeaks.Inst.GetCurrentIslandId() == this.reqIsland)
        {
            return true;
        }

        return false;
    }

    bool LevelRequirementMet()
    {
        if (this.reqLevel == -1 || TriPeaks.Inst.GetCurrentLevelId() == this.reqLevel)
        {
            return true;
        }

        return false;
    }
}
