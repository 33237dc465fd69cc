/*
 * Keeps the club perk's volcano tributes: saved (track, level) locations that the player can
 * visit, and how tributes are awarded while a level is played. Location data lives in
 * ClubPerksTributeData. Generation picks random levels, one from each progress section on three
 * tracks, and writes them into the saved models. It then records the spawn time and event id and
 * flushes. Entering a tribute level marks it used and may set the completion time. That completion
 * time, or the time since the last spawn, later decides when GenerateNewTributeLocationsIfShould
 * refreshes the set. Inside a level, BottomCardCleared counts the bottom cards left and awards
 * tributes, up to cacheWinLevelTributeTimes in total. The Inst getter creates the object lazily
 * and starts its delayed initialization.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A manger class that controls the spawn of club perk Tributes, providing business logic regarding volcano-events that have tributes.
/// </summary>
public class ClubPerkTributeManager
{
    /// <summary>
    /// Current active instance.
    /// </summary>
    static ClubPerkTributeManager inst;

    /// <summary>
    /// A flag representing whether the tribute session is active.
    /// A tribute session is defined as the whole process of throwing a card from stockpile and start filling tableau.
    /// </summary>
    public bool tributeSessionActive;
    /// <summary>
    /// Count of the bottom cards that could still spawn a tribute.
    /// </summary>
    public int bottomCardCount;
    /// <summary>
    /// How many volcano tributes have been found through current session.
    /// </summary>
    public int tributesFound;
    /// <summary>
    /// A flag representing whether the volcano erupted.
    /// </summary>
    public bool levelStartVolcanoErupted;
    /// <summary>
    /// The number of tributes remaining when entering the level.
    /// </summary>
    public int levelStartTributeCount;
    /// <summary>
    /// The number of tributes that have been found so far.
    /// </summary>
    public int tributeFoundInLevel;
    /// <summary>
    /// The maximum number of tributes that could be found in current level.
    /// </summary>
    public int cacheWinLevelTributeTimes;

    /// <summary>
    /// If initialized.
    /// </summary>
    private bool ready;
    static string TRIBUTE_ALL_DONE = "allDone";
    static string TRIBUTE_NOT_DONE = "notDone";
    static string TRIBUTE_BUY = "buy";
    /// <summary>
    /// the gen action because the location had been invalid
    /// </summary>
    static string TRIBUTE_INVALID_LOC = "invalid_loc";

    /// <summary>
    /// Every access first creates the instance if needed and then calls Init while ready is false.
    /// After DoInit times out, ready is false again, so the next access starts another attempt.
    /// </summary>
    public static ClubPerkTributeManager Inst
    {
        get
        {
            if (inst == null)
                inst = new ClubPerkTributeManager();

            if (inst.ready == false)
                inst.Init();

            return inst;
        }
    }

    void OnDestroy()
    {
        if (inst == this)
            inst = null;
    }

    public bool IsTributeLocationValid(int trackId_, int levelNum_)
    {
        IslandManager.IslandInfo dstIsland = IslandManager.Inst.GetIslandInfoThroughLevelNum(trackId_, levelNum_, true);
        // A location counts as valid only if its island exists, is unlocked and has that level
        // unlocked.
        return dstIsland != null && dstIsland.IsUnlocked && dstIsland.IsLevelUnlocked(levelNum_);
    }
    public TributeLocation NextTributeLocation
    {
        get
        {
            ClubPerksModel curPerk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
            // Returns null unless a perk exists and its volcano is ignited.
            if (curPerk == null || (curPerk != null && !curPerk.IsVolcanoIgnited))
                return null;

            ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;
            if (tributeData != null && tributeData.tributeModels != null)
            {
                var iter = tributeData.tributeModels.GetIterator();
                var tributeModel = iter.Data as ClubPerksTributeModel;
                while (tributeModel != null)
                {
                    if (tributeModel.tributeAvailable.Data == true)
                    {
                        // The first available tribute whose saved level is no longer playable gets
                        // one random new location. The saved data is rewritten and flushed only
                        // when a real pair comes back. If the level is still invalid afterwards,
                        // the loop goes on to the next model.
                        if(!IsTributeLocationValid(tributeModel.tributeTrackId.Data,tributeModel.tributeLevelId.Data))
                        {
                            var newLocPair = TryGenerateNewTributeLocation(TRIBUTE_INVALID_LOC);
                            if(newLocPair.Key != -1 && newLocPair.Value!=-1)
                            {
                                tributeModel.tributeTrackId.Data = newLocPair.Key;
                                tributeModel.tributeLevelId.Data = newLocPair.Value;
                                tributeData.Flush();
                            }
                        }
                        if (IsTributeLocationValid(tributeModel.tributeTrackId.Data,tributeModel.tributeLevelId.Data))
                        {
                            return new TributeLocation(tributeModel.tributeAvailable.Data, tributeModel.tributeTrackId.Data, tributeModel.tributeLevelId.Data);
                        }
                    }
                    iter.Next();
                    tributeModel = iter.Data as ClubPerksTributeModel;
                }
            }
            return null;

        }
    }

    /// <summary>
    /// Lists every saved model, whether it is available or used, as TributeLocation values. Returns
    /// null when there is no tribute data.
    /// </summary>
    public FastList<TributeLocation> GetTributeLocationInfo()
    {
        ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;
        if (tributeData != null && tributeData.tributeModels != null)
        {
            FastList<TributeLocation> tributesInfo = new FastList<TributeLocation>(64);
            var iter = tributeData.tributeModels.GetIterator();
            var tributeModel = iter.Data as ClubPerksTributeModel;
            while (tributeModel != null)
            {
                tributesInfo.Add(new TributeLocation(tributeModel.tributeAvailable.Data, tributeModel.tributeTrackId.Data, tributeModel.tributeLevelId.Data));
                iter.Next();
                tributeModel = iter.Data as ClubPerksTributeModel;
            }
            return tributesInfo;
        }
        return null;
    }

    public long GetTributeRefreshPrice()
    {
        ClubPerksEventsCfg.TributeCfg tributeCfg = ClubPerksCfgManager.Inst.GetTributeCfg();
        // A result of -1 means there is no tribute config.
        if (tributeCfg == null) { return -1; }

        int initCost = tributeCfg.tributeRefreshCoinCost;
        int secondsSinceComplete = ClubPerksTributeData.Inst.SecondsSinceComplete;
        int secondsRemaining = tributeCfg.SecsToRefreshOnComplete - secondsSinceComplete;
        // The refresh is free once SecsToRefreshOnComplete seconds have passed since all tributes
        // were completed.
        if(secondsRemaining<=0)
        {
            return 0;
        }
        // The price drops by reducingCost for each full reducingCostInteval minutes, using integer
        // division, and is clamped at minTributeRefreshCoinCost. Example: cost 100, interval 10,
        // step 5, 1500 seconds since completion gives 1500/600 = 2 steps, so the price is 90.
        int reducingPrice = (secondsSinceComplete/(tributeCfg.reducingCostInteval*60)) * tributeCfg.reducingCost;
        return Mathf.Max(tributeCfg.minTributeRefreshCoinCost, initCost - reducingPrice);
    }

    /// <summary>
    /// Regenerate the new tribute locations if it should be.
    /// </summary>
    /// <param name="force">Regenerate regardless of the refresh timers.</param>
    public bool GenerateNewTributeLocationsIfShould(bool force = false)
    {
        ClubPerksEventsCfg.TributeCfg tributeCfg = ClubPerksCfgManager.Inst.GetTributeCfg();
        // Nothing is generated without a config, a current event and a current perk, even when
        // force is true.
        if (tributeCfg!=null && ClubPerksCfgManager.Inst.CurrentEvent != null && ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall() != null)
        {
            ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;

            if (force == true)
            {
                GenerateNewTributeLocations(TRIBUTE_BUY);
                return true;
            }

            // When no tribute is left, the set is refreshed only after the complete-refresh delay.
            // When some are left, it is refreshed after the incomplete-refresh delay or as soon as
            // the saved event id differs from the current event.
            if (!tributeData.IsAvailable())
            {
                if (tributeData.SecondsSinceComplete >= tributeCfg.SecsToRefreshOnComplete)
                {
                    GenerateNewTributeLocations(TRIBUTE_ALL_DONE);
                    return true;
                }
            }
            else
            {
                if (tributeData.SecondsSinceLastSpawn >= tributeCfg.SecsToRefreshOnIncomplete
                    || tributeData.lastEventId.Data != ClubPerksCfgManager.Inst.CurrentEvent.eventId)
                {
                    GenerateNewTributeLocations(TRIBUTE_NOT_DONE);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Draws one random candidate from the sections of all three tracks and returns it as (track,
    /// level). It returns (-1, -1) when there is no config, no candidate, or the drawn level is not
    /// playable. A spawn analytics event is sent only for a valid draw.
    /// </summary>
    KeyValuePair<int, int> TryGenerateNewTributeLocation(string reasonForSpawning)
    {
        ClubPerksEventsCfg.TributeCfg tributeCfg = ClubPerksCfgManager.Inst.GetTributeCfg();
        if (tributeCfg == null)
            return new KeyValuePair<int, int>(-1,-1);
        FastList<KeyValuePair<int, int>> potentialLocationPairs = new FastList<KeyValuePair<int, int>>(64);

        potentialLocationPairs.AddRange(CalculateTributeSpawnLevel(PlayfieldDataDB.MAIN_TRACK_ID, tributeCfg.maxProgressSections, tributeCfg.minLevelsPerSection));
        potentialLocationPairs.AddRange(CalculateTributeSpawnLevel(PlayfieldDataDB.TIKISKIES_TRACK_ID, tributeCfg.maxProgressSections, tributeCfg.minLevelsPerSection));
        potentialLocationPairs.AddRange(CalculateTributeSpawnLevel(PlayfieldDataDB.TIKISEAS_TRACK_ID, tributeCfg.maxProgressSections, tributeCfg.minLevelsPerSection));

        if (potentialLocationPairs.Count >= 1)
        {
            int randomIndex = UnityEngine.Random.Range(0, potentialLocationPairs.Count);
            int dstTrackId = potentialLocationPairs[randomIndex].Key;
            int dstLevelId = potentialLocationPairs[randomIndex].Value;
            if(IsTributeLocationValid(dstTrackId,dstLevelId))
            {
                TripeaksAnalyticsV2.SendUIEvent(
                    "clubs_tribute",
                    "spawn",
                    reasonForSpawning,
                    string.Empty,
                    string.Empty,
                    dstTrackId,
                    dstLevelId);

                return new KeyValuePair<int, int>(dstTrackId, dstLevelId);
            }
            TPL.Error("Spawned tribute on un-playable levels", TPL.Topic.CLUBS);
        }
        return new KeyValuePair<int, int>(-1,-1);
    }

    /// <summary>
    /// Replaces the whole tribute set. Existing models are first marked unavailable. Then
    /// tributeCount new locations are drawn without repeats and written into the existing models in
    /// order, and new models are appended once the old ones run out. Old models beyond tributeCount
    /// stay unavailable. A draw that fails validation leaves that tribute unavailable but still
    /// uses up its slot.
    /// </summary>
    void GenerateNewTributeLocations(string reasonForSpawning)
    {
        ClubPerksEventsCfg.TributeCfg tributeCfg = ClubPerksCfgManager.Inst.GetTributeCfg();
        if (tributeCfg == null)
            return;
        FastList<KeyValuePair<int, int>> potentialLocationPairs = new FastList<KeyValuePair<int, int>>(64);

        potentialLocationPairs.AddRange(CalculateTributeSpawnLevel(PlayfieldDataDB.MAIN_TRACK_ID, tributeCfg.maxProgressSections, tributeCfg.minLevelsPerSection));
        potentialLocationPairs.AddRange(CalculateTributeSpawnLevel(PlayfieldDataDB.TIKISKIES_TRACK_ID, tributeCfg.maxProgressSections, tributeCfg.minLevelsPerSection));
        potentialLocationPairs.AddRange(CalculateTributeSpawnLevel(PlayfieldDataDB.TIKISEAS_TRACK_ID, tributeCfg.maxProgressSections, tributeCfg.minLevelsPerSection));

        ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;
        Debug.Log(tributeData);
        if (tributeData != null && tributeData.tributeModels != null)
        {
            int oldNodesCount = 0;
            var iter = tributeData.tributeModels.GetIterator();
            var oldTributeModel = iter.Data as ClubPerksTributeModel;
            while (oldTributeModel != null)
            {
                // This first pass counts the old nodes, so the second pass knows how many it can
                // overwrite before it has to append.
                oldTributeModel.tributeAvailable.Data = false;
                oldNodesCount++;
                iter.Next();
                oldTributeModel = iter.Data as ClubPerksTributeModel;
            }
            iter = tributeData.tributeModels.GetIterator();
            oldTributeModel = iter.Data as ClubPerksTributeModel;

            for (int i = 0; i < tributeCfg.tributeCount; ++i)
            {
                var tributeModel = new ClubPerksTributeModel();
                tributeModel.tributeAvailable.Data = false;
                if (potentialLocationPairs.Count >= 1)
                {
                    int randomIndex = UnityEngine.Random.Range(0, potentialLocationPairs.Count);
                    int dstTrackId = potentialLocationPairs[randomIndex].Key;
                    int dstLevelId = potentialLocationPairs[randomIndex].Value;
                    if(IsTributeLocationValid(dstTrackId,dstLevelId))
                    {
                        tributeModel.tributeAvailable.Data = true;
                        tributeModel.tributeTrackId.Data = dstTrackId;
                        tributeModel.tributeLevelId.Data = dstLevelId;
                        // Removing the chosen pair means two tributes never share a level within
                        // one generation.
                        potentialLocationPairs.RemoveAt(randomIndex);
                        TripeaksAnalyticsV2.SendUIEvent(
                            "clubs_tribute",
                            "spawn",
                            reasonForSpawning,
                            string.Empty,
                            string.Empty,
                            tributeModel.tributeTrackId.Data,
                            tributeModel.tributeLevelId.Data);
                    }
                    else
                    {
                        TPL.Error($"Spawned tribute on un-playable levels{dstTrackId} {dstLevelId} {potentialLocationPairs.Count}", TPL.Topic.CLUBS);
                    }
                }
                if (oldNodesCount > 0)
                {
                    oldTributeModel.tributeAvailable.Data = tributeModel.tributeAvailable.Data;
                    oldTributeModel.tributeTrackId.Data = tributeModel.tributeTrackId.Data;
                    oldTributeModel.tributeLevelId.Data = tributeModel.tributeLevelId.Data;
                    oldNodesCount--;
                    iter.Next();
                    oldTributeModel = iter.Data as ClubPerksTributeModel;
                }
                else
                {
                    tributeData.tributeModels.Add(tributeModel);
                }
            }
        }

        // The event id is stored so that GenerateNewTributeLocationsIfShould can tell when a new
        // event has started.
        if (tributeCfg != null && ClubPerksCfgManager.Inst.CurrentEvent != null && ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall() != null)
        {
            tributeData.lastEventId.Data = ClubPerksCfgManager.Inst.CurrentEvent.eventId;
        }

        // The spawn time restarts the incomplete-refresh timer. The flush saves the new set.
        tributeData.SetSpawnTimeToNow();
        tributeData.Flush();
    }

    public bool LevelContainTributes(int trackId, int levelId)
    {
        ClubPerksModel curPerk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        // Returns false whenever the volcano is not ignited, even if matching tributes are saved.
        if (curPerk != null && curPerk.IsVolcanoIgnited == true)
        {
            ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;
            if (tributeData != null && tributeData.tributeModels != null)
            {
                var iter = tributeData.tributeModels.GetIterator();
                var tributeModel = iter.Data as ClubPerksTributeModel;
                while (tributeModel != null)
                {
                    if (tributeModel.tributeLevelId.Data == levelId && tributeModel.tributeAvailable.Data == true
                       && tributeModel.tributeTrackId.Data == trackId)
                    {
                        return true;
                    }
                    iter.Next();
                    tributeModel = iter.Data as ClubPerksTributeModel;
                }
            }
        }

        return false;
    }

    public void TributeLevelEntered(int trackId, int levelId)
    {
        ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;
        if (tributeData != null && tributeData.tributeModels != null)
        {
            var iter = tributeData.tributeModels.GetIterator();
            var tributeModel = iter.Data as ClubPerksTributeModel;
            while (tributeModel != null)
            {
                if (tributeModel.tributeLevelId.Data == levelId && tributeModel.tributeAvailable.Data == true
                   && tributeModel.tributeTrackId.Data == trackId)
                {
                    // Only the first matching available model is used up, so a level with one
                    // tribute consumes one entry per entry into the level.
                    tributeModel.tributeAvailable.Data = false;
                    break;
                }
                iter.Next();
                tributeModel = iter.Data as ClubPerksTributeModel;
            }
        }
        else
        {
            TPL.Error("ClubPerksTributeData or it's tributeModels are null!", TPL.Topic.PERKS);
        }

        ClubPerkTributeIslandUIController.Inst.Hide(trackId, levelId);

        //if no more avaiable tributes, set complete time to now
        if (tributeData.IsAvailable() == false)
        {
            tributeData.SetCompleteTimeToNow();
        }

        tributeData.Flush();

        var clubPerkConfigModel = ClubPerksCfgManager.Inst;
        if (clubPerkConfigModel != null && clubPerkConfigModel.CurrentEvent != null)
        {
            // Caches the number of tributes this level can award. BottomCardCleared reads it
            // during play.
            cacheWinLevelTributeTimes = clubPerkConfigModel.CurrentEvent.winLevelTributeTimes;
        }
    }

    //called whenever a card is cleared
    public void BottomCardCleared(Card card)
    {
        // Only bottom cards count, that is cards covering no others, and only while a tribute
        // session is active.
        if (card != null && CardCouldSpawnTribute(card) == true)
        {
            int numAward = 0;
            bottomCardCount--;
            // Until the first tribute appears, each clear after the decrement has a
            // 1-in-bottomCardCount chance of awarding one. If the last bottom card is reached with
            // none found, it awards the full cacheWinLevelTributeTimes.
            if (tributesFound == 0)
            {
                if (bottomCardCount == 0)
                {
                    //this must be the last tribute, just award it.
                    numAward = cacheWinLevelTributeTimes;
                    PerkTributeCardFX.LoadAndShow(card, numAward);
                    AwardTribute(numAward);
                    tributesFound = numAward;
                }
                else if (UnityEngine.Random.Range(0, bottomCardCount) == 0)
                {
                    numAward = 1;
                    PerkTributeCardFX.LoadAndShow(card, 1);
                    AwardTribute(numAward);
                    tributesFound += numAward;
                }
            }
            else
            {
                // When one tribute has already been awarded, the last bottom card awards the rest.
                // Example: with cacheWinLevelTributeTimes 3, an early award of 1 is followed by 2
                // at the end, for 3 in total.
                if (bottomCardCount == 0)
                {
                    numAward = cacheWinLevelTributeTimes - 1;
                    PerkTributeCardFX.LoadAndShow(card, numAward);
                    AwardTribute(numAward);
                    tributesFound += numAward;
                }
            }
        }
    }

    public void BottomCardUndo(Card card)
    {
        // An undone bottom card is counted again, so the last-card award still happens on the true
        // last card.
        if (CardCouldSpawnTribute(card))
        {
            bottomCardCount++;
        }
    }

    void AwardTribute(int numTribute = 1)
    {
        tributeFoundInLevel += numTribute;

        // Reports the same count as progress on the collect-tribute goal.
        PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.COLLECT_TRIBUTE, numTribute);
    }

    public int AvailableTributeCount
    {
        get
        {
            ClubPerksModel curPerk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
            // Returns 0 unless the volcano is ignited. Otherwise it counts the available models.
            if (curPerk == null || !curPerk.IsVolcanoIgnited)
                return 0;

            int cnt = 0;
            var tributeData = ClubPerksTributeData.Inst;
            if (tributeData != null && tributeData.tributeModels != null)
            {
                var iter = tributeData.tributeModels.GetIterator();
                var tributeModel = iter.Data as ClubPerksTributeModel;
                while (tributeModel != null)
                {
                    if (tributeModel.tributeAvailable.Data == true)
                    {
                        ++cnt;
                    }
                    iter.Next();
                    tributeModel = iter.Data as ClubPerksTributeModel;
                }
            }
            return cnt;
        }
    }

    void Init()
    {
        // ready is set before the sequence starts, so repeated Inst reads do not start several
        // sequences.
        if (!ready)
        {
            ready = true;

            UpdateMgr.Inst.StartSequence(DoInit());
        }
    }

    System.Collections.IEnumerator DoInit()
    {
        //max 10s to wait for all the prerequisites to be ready
        for (float timeOut = 10.0f, checkInterval = 0.5f, timer = 0.0f;
            timer < timeOut;
            timer += UnityEngine.Time.deltaTime + checkInterval)
        {
            // Generation and the map refresh wait until both the current perk and an active world
            // map controller exist.
            if (ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall()!=null && WorldMapSwitch.Inst.GetActiveWorldMapController() != null)
            {
                inst.GenerateNewTributeLocationsIfShould(false);

                WorldMapSwitch.Inst.GetActiveWorldMapController().Refresh();
                yield break;
            }

            yield return WaitTimer.Wait(checkInterval);
        }
        // On timeout, clearing ready lets the next Inst access try initialization again.
        ready = false;
    }

    public bool ShouldShowTributes()
    {
        ClubPerksModel curPerk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        if (curPerk != null && curPerk.IsVolcanoIgnited == true)
            return true;

        return false;
    }

    public bool CardCouldSpawnTribute(Card card)
    {
        // A card that covers no other cards is a bottom card of the tableau.
        return (card != null &&
                tributeSessionActive == true &&
                card.coversCards.Count == 0);
    }

    /// <summary>
    /// Given a level track and its section settings, return one random level from each section for spawning tributes.
    /// </summary>
    /// <param name="trackId"></param>
    /// <param name="maxSections"></param>
    /// <param name="minSectionLength"></param>
    /// <returns>A list of (track ID, level number) pairs.</returns>
    public FastList<KeyValuePair<int, int>> CalculateTributeSpawnLevel(int trackId = 0, int maxSections = 3, int minSectionLength = 20)
    {
        int unlockedLevelNum = TriPeaks.Inst.GetUnlockedLevel(trackId);
        // Tracks whose unlocked level is below the club feature's level requirement minus one give
        // null rather than an empty list.
        if(unlockedLevelNum < ClubsCfg.Inst.levelRequiredToHaveClubFeature-1)
        {
            return null;
        }
        
        FastList<KeyValuePair<int, int>> res;
        int minDividedSections = DetermineMinTributeSectionFromTrack(unlockedLevelNum, maxSections, minSectionLength);
        res = new FastList<KeyValuePair<int, int>>(minDividedSections);
        // The unlocked levels are split into equal sections, and one level is drawn from each with
        // an exclusive upper bound. Example: 50 unlocked, 3 sections, minimum length 20 gives
        // min(ceil(50/20), 3) = 3 and 16 levels per section. The ranges are then 1–16, 17–32 and
        // 33–48.
        int levelPerSec = unlockedLevelNum / minDividedSections;
        int currLo = 1;
        int currHig = levelPerSec + 1;

        for (int i = 0; i < minDividedSections; ++i)
        {
            int pickedLevel = UnityEngine.Random.Range(currLo, currHig);
            var pickLevel = new KeyValuePair<int, int>(trackId, pickedLevel);
            // Duplicate pairs are skipped, so the result can hold fewer pairs than sections.
            if (!res.Contains(pickLevel))
                res.Add(pickLevel);
            currLo = currHig;
            currHig += levelPerSec;
        }

        return res;
    }

    public bool TributeFromCurrentIsland(IslandManager.IslandInfo islandInfo)
    {
        IslandManager iMan = IslandManager.Inst;
        ClubPerksTributeData tributeData = ClubPerksTributeData.Inst;
        if (iMan != null && tributeData != null && tributeData.tributeModels != null)
        {
            var iter = tributeData.tributeModels.GetIterator();

            var tributeModel = iter.Data as ClubPerksTributeModel;
            while (tributeModel != null)
            {
                // An available tribute belongs to the given island when its track matches and its
                // level resolves to the same island id.
                if (tributeModel.tributeAvailable.Data && islandInfo.trackID == tributeModel.tributeTrackId.Data)
                {
                    if (iMan.GetIslandInfoThroughLevelNum(tributeModel.tributeTrackId.Data, tributeModel.tributeLevelId.Data, true) != null
                        && islandInfo.islandID == iMan.GetIslandInfoThroughLevelNum(tributeModel.tributeTrackId.Data, tributeModel.tributeLevelId.Data, true).islandID)
                    {
                        return true;
                    }
                }
                iter.Next();
                tributeModel = iter.Data as ClubPerksTributeModel;
            }
        }
        return false;
    }

    int DetermineMinTributeSectionFromTrack(int trackProgress, int maxSections = 3, int minSectionLength = 20)
    {
        // A progress below 1 or fewer than one allowed section gives a single section.
        if (trackProgress < 1 || maxSections < 1)
        {
            return 1;
        }
        // The result is the number of sections of at least minSectionLength levels, capped at
        // maxSections. Example: a progress of 15 with a length of 20 gives ceil(0.75) = 1.
        return System.Math.Min(Mathf.CeilToInt((float)trackProgress / minSectionLength), maxSections);
    }

    public class TributeLocation
    {
        public bool available;
        public int trackId;
        public int levelNum;

        public TributeLocation(bool avaiable_, int trackId_, int levelNum_)
        {
            available = avaiable_;
            trackId = trackId_;
            levelNum = levelNum_;
        }
    }

    public void DEBUG_ForceGenerateNewTributeLocations()
    {
        GenerateNewTributeLocations("debug");
    }
    /// <summary>
    /// Uses the same sectioning as CalculateTributeSpawnLevel, but the pairs hold each section's
    /// first and last level numbers instead of a track and a drawn level.
    /// </summary>
    public FastList<KeyValuePair<int, int>> DEBUG_GetTributeSegmentsFromTrack(int trackId = 0, int maxSections = 3, int minSectionLength = 20)
    {
        int unlockedLevelNum = TriPeaks.Inst.GetUnlockedLevel(trackId);
        if (unlockedLevelNum <= 0)
        {
            return null;
        }

        FastList<KeyValuePair<int, int>> res;
        int minDividedSections = DetermineMinTributeSectionFromTrack(unlockedLevelNum, maxSections, minSectionLength);
        res = new FastList<KeyValuePair<int, int>>(minDividedSections);
        int levelPerSec = unlockedLevelNum / minDividedSections;
        int currLo = 1;
        int currHig = levelPerSec + 1;

        for (int i = 0; i < minDividedSections; ++i)
        {
            var pickLevel = new KeyValuePair<int, int>(currLo, currHig-1);
            res.Add(pickLevel);
            currLo = currHig;
            currHig += levelPerSec;
        }

        return res;
    }
}
