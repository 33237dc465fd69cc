/*
 * Keeps the player's synced treasure point-of-interest state and decides where on the map the
 * treasure sits. The lazily loaded singleton exposes stored strings for track, island, level and
 * times. The time getters parse those strings, and the cooldown and move-time checks compare their
 * age in minutes against the spawn config looked up for the stored track and island.
 * RecalculatePoiLocation places a fresh treasure ahead of the player's unlocked level and starts a
 * new analytics session. RecalculatePoiNotReached pushes an existing treasure further along and
 * stamps the move time; both write the synced fields and then Flush.
 */
using UnityEngine;
using System;

public class PoisTreasurePlayerData: SyncDataPlayerNamespace
{
    /// <summary>
    /// Cached instance, filled from GamePrefs on the first access to Inst.
    /// </summary>
    static PoisTreasurePlayerData inst;

    /* BEGIN Synced Data */
    public SyncIntData timesPoisTreasureCompleted = new SyncIntData();
    /// <summary>
    /// Location ids are kept as strings and passed straight to the spawn config lookup or parsed
    /// where a number is needed.
    /// </summary>
    public SyncPrimitiveData<string> currentPoisTreasureTrackID = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> currentPoisTreasureIslandID = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> currentPoisTreasureLevelNum = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> lastCompletionTimeString = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> lastMoveTimeString = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> poisTreasureSessionId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<bool> tutorialPopUpShown = new SyncPrimitiveData<bool>();
    /* END Synced Data */
    
    public static PoisTreasurePlayerData Inst {
        get {
            // Loads only while inst is null, so the handler subscription and PostDeserialization
            // run once per loaded instance; a failed load returns null and is retried on the next
            // access.
            if (inst == null) {
                GamePrefs.Load<PoisTreasurePlayerData>(ref inst);
                if (inst != null) {
                    inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                    inst.PostDeserialization();
                }
            }
            return inst;
        }
    }

    void HandleonSyncServerDataComplete() {
    }

    public DateTime LastCompletionTime {
        get {
            string lcts = lastCompletionTimeString.Data;
            // A missing string yields DateTime.MinValue, so the minutes since completion are huge
            // and IsCooldownUp passes for a player who has never finished one.
            return (lcts == null) ? DateTime.MinValue : TimeUtils.GetDateTimeFromString(lcts, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        }
    }

    public DateTime LastMoveTime {
        get {
            string lmts = lastMoveTimeString.Data;
            // A missing move time counts as now, so IsMoveTimeUp sees zero elapsed minutes and
            // stays false unless MoveTimeInMinutes is zero or less.
            return (lmts == null) ? CurrentTime.Now() : TimeUtils.GetDateTimeFromString(lmts, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        }
    }

    public int TimesCompleted {
        get { return timesPoisTreasureCompleted.Data; }
    }
    
    public bool IsCooldownUp() {
        // Without a config this returns false. Example: with a cooldown of 60 and the last
        // completion 90 minutes ago, 90 >= 60 gives true.
        PoisTreasureConfig config = TripeaksGlobals.Inst.poisTreasureConfig;

        if (config != null) {
            double timeSinceLastOpened = CurrentTime.Now().Subtract(LastCompletionTime).TotalMinutes;

            if (timeSinceLastOpened >= config.GetPoiTreasureSpawnConfig(currentPoisTreasureTrackID.Data, currentPoisTreasureIslandID.Data).CooldownInMinutes) {
                return true;
            }
        }
        
        return false;
    }

    public bool IsMoveTimeUp() {
        PoisTreasureConfig config = TripeaksGlobals.Inst.poisTreasureConfig;

        if (config != null) {
            double timeSinceLastMove = CurrentTime.Now().Subtract(LastMoveTime).TotalMinutes;

            if (timeSinceLastMove >= config.GetPoiTreasureSpawnConfig(currentPoisTreasureTrackID.Data, currentPoisTreasureIslandID.Data).MoveTimeInMinutes) {
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Resets to the main track, island 0, level 0, without flushing or touching
    /// PoisTreasureActiveOnMap.
    /// </summary>
    public void ResetPoiLocation() {
        int trackId = PlayfieldDataDB.MAIN_TRACK_ID;
        int islandId = 0;
        int levelNum = 0;

        currentPoisTreasureTrackID.Data = trackId.ToString();
        currentPoisTreasureIslandID.Data = islandId.ToString();
        currentPoisTreasureLevelNum.Data = levelNum.ToString();
    }

    public void RecalculatePoiLocation() {
        int trackId = PlayfieldDataDB.MAIN_TRACK_ID;
        int levelNum = 1;
        PoisTreasureConfig config = TripeaksGlobals.Inst.poisTreasureConfig;
        IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetLatestIslandInfo(trackId);

        //If we just completed rainbow happy speak island, try for tiki skies
        if (islandInfo.islandID == 10 && islandInfo.CurrentLevelNum == islandInfo.endLevelNum) {
            trackId = PlayfieldDataDB.TIKISKIES_TRACK_ID;
            islandInfo = IslandManager.Inst.GetLatestIslandInfo(trackId);
            
            //If we just completed tiki desert, and have Tiki skies unlocked, skip to tiki seas
            if (islandInfo.islandID == 7 && islandInfo.CurrentLevelNum == islandInfo.endLevelNum) {
                trackId = PlayfieldDataDB.TIKISEAS_TRACK_ID;
                islandInfo = IslandManager.Inst.GetLatestIslandInfo(trackId);
            }
        }
        
        // From here on, trackId and islandInfo refer to whichever of the three tracks was chosen
        // above.
        levelNum = TriPeaks.Inst.GetUnlockedLevel(trackId);

        //First poi only
        //Ensure player is at least at the level before First Show
        if (TimesCompleted == 0 && trackId == config.TrackBeforeFirstShow) {
            // Before the first completion on that track, a player below the threshold gets no
            // treasure; exactly at it, the treasure goes LevelsAheadFirstTime levels ahead; above
            // it, placement falls through to the random rule below.
            if (levelNum < config.LevelBeforeFirstShow) {
                return;
            }
                else if (levelNum == config.LevelBeforeFirstShow) {
                    levelNum += config.LevelsAheadFirstTime;
                    currentPoisTreasureTrackID.Data = trackId.ToString();
                    currentPoisTreasureIslandID.Data = islandInfo.islandID.ToString();
                    currentPoisTreasureLevelNum.Data = levelNum.ToString();
                    config.PoisTreasureActiveOnMap = true;

                    NewPoiAnalytics(trackId, levelNum);

                    Flush();

                    return;
                }
        }

        int prevLevelData = 1;
        PoisTreasureConfig.PoiTreasureSpawnConfig spcConfigItem = config.GetPoiTreasureSpawnConfig(trackId.ToString(), islandInfo.islandID.ToString());
        
        // Nothing is placed or flushed inside the dead zone. Example: an end level of 30 and a
        // dead zone of 5 allow placement only while the unlocked level is below 25.
        if (levelNum < islandInfo.endLevelNum - spcConfigItem.LevelDeadZoneBeforeEnd) {
            // The int overload of Range excludes its upper bound, hence the +1. Example: bounds 2
            // and 4 from level 20 give 22, 23 or 24.
            levelNum += UnityEngine.Random.Range(spcConfigItem.LevelsAheadLoBound, spcConfigItem.LevelsAheadHiBound+1);

            if (int.TryParse(currentPoisTreasureLevelNum.Data, out prevLevelData)) {
                // Avoids landing on the same level as the previous treasure; if the stored level
                // does not parse, no bump happens.
                if (levelNum == prevLevelData) {
                    ++levelNum;
                }
            }
        
            currentPoisTreasureTrackID.Data = trackId.ToString();
            currentPoisTreasureIslandID.Data = islandInfo.islandID.ToString();
            currentPoisTreasureLevelNum.Data = levelNum.ToString();
            config.PoisTreasureActiveOnMap = true;
            
            NewPoiAnalytics(trackId, levelNum);

            Flush();
        }
    }

    void NewPoiAnalytics(int trackId, int levelNumber) {
        // Each placement gets a fresh GUID, stored in the synced session field and sent with the
        // activate event.
        string sessionId = Guid.NewGuid().ToString();
        
        poisTreasureSessionId.Data = sessionId;

        //Analytics event: Poi located
        TripeaksAnalyticsV2.SendUIEvent("poi_treasure", "poi_activate", sessionId, string.Empty, string.Empty, trackId, levelNumber);
    }

    public void RecalculatePoiNotReached() {
        int trackId = PlayfieldDataDB.MAIN_TRACK_ID;
        int levelNum = 1;
        PoisTreasureConfig config = TripeaksGlobals.Inst.poisTreasureConfig;
        IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetLatestIslandInfo(trackId);

        //If we just completed rainbow happy speak island, try for tiki skies
        if (islandInfo.islandID == 10 && islandInfo.CurrentLevelNum == islandInfo.endLevelNum) {
            trackId = PlayfieldDataDB.TIKISKIES_TRACK_ID;
            islandInfo = IslandManager.Inst.GetLatestIslandInfo(trackId);
            
            //If we just completed tiki desert, and have Tiki skies unlocked, skip to tiki seas
            if (islandInfo.islandID == 7 && islandInfo.CurrentLevelNum == islandInfo.endLevelNum) {
                trackId = PlayfieldDataDB.TIKISEAS_TRACK_ID;
                islandInfo = IslandManager.Inst.GetLatestIslandInfo(trackId);
            }
        }
        
        levelNum = TriPeaks.Inst.GetUnlockedLevel(trackId);

        // The stored treasure level replaces the unlocked level; if it does not parse, nothing
        // changes.
        if (int.TryParse(currentPoisTreasureLevelNum.Data, out levelNum)) {
            // The dead zone comes from the stored track and island, read before they are
            // overwritten below.
            if (levelNum < islandInfo.endLevelNum - config.GetPoiTreasureSpawnConfig(currentPoisTreasureTrackID.Data, currentPoisTreasureIslandID.Data).LevelDeadZoneBeforeEnd) {
                // The relocation distance is chosen from how far the treasure sits ahead of the
                // unlocked level. Example: a stored level of 25 with level 22 unlocked passes 3.
                levelNum += config.GetPoisRelocationDistance(levelNum - TriPeaks.Inst.GetUnlockedLevel(trackId));
                currentPoisTreasureTrackID.Data = trackId.ToString();
                currentPoisTreasureIslandID.Data = islandInfo.islandID.ToString();
                currentPoisTreasureLevelNum.Data = levelNum.ToString();
                // Restarts the clock that IsMoveTimeUp measures.
                lastMoveTimeString.Data = CurrentTime.Now().ToString();
                config.PoisTreasureActiveOnMap = true;
                Flush();
            }
        }
    }

    /* Debug tools */
    public void _RESET_LAST_COMPLETION_TIME_() {
        // With no string, LastCompletionTime becomes MinValue, so the cooldown reads as over; this
        // change is not flushed here.
        lastCompletionTimeString.Data = null;
    }
}
