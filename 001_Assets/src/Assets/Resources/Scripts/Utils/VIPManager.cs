/*
 * Keeps a player's VIP level, lifetime points, progress within the current level and VIP
 * expiration time in VIPSyncNamespace, using per-level thresholds and durations from
 * VIPLevelupCfgDB. SetupVIPEntry seeds first-time players and then runs InitialVipSync, which does
 * a one-time conversion of lifetime points into in-level progress and rolls any overflowing
 * progress into level-ups. UpgradeVIPPoints adds points; when they cover the level's delta,
 * SetPlayerProgressionFromTargetDelta works out how many levels were crossed and calls
 * UpgradeVIPLevel and UpgradeVIPRemainingTime. The static RainbowVisualProgData fields hold the
 * latest progress steps for other code to read. The events fire only after the related changes
 * have been flushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Delegates;
using UnityEngine;
using Raltero;
using Ixviro.V1_1;

public static class VIPManager {

	/// <summary>
	/// Raised at the end of UpgradeVIPPoints after the flush; validation failures return before it.
	/// </summary>
	public static Delegates.Action OnUpgradeVIPPoints;
	/// <summary>
	/// Raised by UpgradeVIPLevel after the new level is flushed and VIPMainController is told.
	/// </summary>
	public static Delegates.Action OnUpgradeVIPLevel;

	/// <summary>
	/// Overwritten with the newest progress step by UpgradeVIPPoints and
	/// SetPlayerProgressionFromTargetDelta.
	/// </summary>
	public static RainbowVisualProgData currRainbowVisualProgData;
	/// <summary>
	/// Builds up across successive "daily_vip" awards: the first award creates it, and later awards
	/// append to it or update its level-up fields.
	/// </summary>
	public static RainbowVisualProgData dailyInboxRainbowVisualProgData;
    /// <summary>
    /// Time base used by UpgradeVIPRemainingTime only while CurrentTime is not synched; it is
    /// cleared after every call to that method.
    /// </summary>
    public static DateTime? cachedCurrentTime = null;
  

	#region vip_expiration_time
	public static event System.Action VipEndTimeUpgradeEvent;

	#endregion
	/// <summary>
	/// Returns false when either singleton is missing. Otherwise it needs VIP_FEATURE_ON plus
	/// either an existing level above 0 or VIP_ON; for example, feature on, VIP_ON off and level 0
	/// gives false.
	/// </summary>
	public static bool IsVIPAvailable ()
    {
		if (VIPLevelupCfgDB.Inst == null || VIPSyncNamespace.Inst == null) return false;
		
		return VIPLevelupCfgDB.Inst.VIP_FEATURE_ON && 
               (VIPSyncNamespace.Inst.GetVIPLevel() > 0 || VIPLevelupCfgDB.Inst.VIP_ON);        
    }
        
    /// <summary>
    /// Seeding runs only while the stored level is 0; InitialVipSync runs on every entry.
    /// </summary>
    public static void SetupVIPEntry ()
    {
        //set the initial remaining time for the first time sending.
        if (VIPSyncNamespace.Inst.GetVIPLevel() == 0)
        {
            // The first expiration is now plus DEFAULT_VIP_ACTIVATION_TIME minutes, stored as a
            // DateTime string.
            string endTimeMins = CurrentTime.Now().AddMinutes(VIPLevelupCfgDB.Inst.DEFAULT_VIP_ACTIVATION_TIME).ToString();
            VIPSyncNamespace.Inst.AddToExpirationTime(endTimeMins);

            float dollarsPlayed = RalteroUserInfo.DollarsPayed();

            int levelIncCount = VIPEntrySeedingsCfgDB.Inst.GetLevelIncrementForSeedingCap(dollarsPlayed);
            // Out-of-range seeding values are clamped: 0 or less becomes 1, and MAX_VIP_LEVELS or
            // more becomes 4 (with MAX 5, a value of 7 becomes 4).
            if (levelIncCount <= 0)
            {
                TPL.Error(" VIP: SetupVIPEntry -> Incorrect level to increment data from entry seedings cfg " + levelIncCount, TPL.Topic.LOYALTY);
                levelIncCount = 1; //defalut setting to 1 ( -> level 2)
            }

            if (levelIncCount >= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
            {
                TPL.Error(" VIP: SetupVIPEntry -> Incorrect level to increment data from entry seedings cfg " + levelIncCount, TPL.Topic.LOYALTY);
                levelIncCount = 4; //defalut setting to 4
            }

            // The increment is added to a level that is 0 here.
            VIPSyncNamespace.Inst.AddToVIPLevel(levelIncCount);

            // Credits only the lifetime goal of the level below the seeded one; for example,
            // seeding 3 credits level 2's goal. A goal of 0 or less credits nothing.
            if (levelIncCount > 1)
            {
                //only add the lifetime of 1 level lower than the first initialized level. All others will be counted in the regular flow
                int lifetimeTargetAmt = GetLevelLifetimeGoal(levelIncCount - 1);
				if (lifetimeTargetAmt > 0) {
					VIPSyncNamespace.Inst.AddToLifetimeVIPPoints (lifetimeTargetAmt, "firsttimeseeding");
				}
            }
        }

		InitialVipSync ();
    }

	/// <summary>
	/// Order matters: conversion must set in-level progress before the overflow check reads it, and
	/// the level is read again after any correction so VIPMainController starts at the final level.
	/// </summary>
	private static void InitialVipSync () {
		
        //convert  data if converted is not yet marked
        ConvertAndMarkOneTimeCurrentProgress();

        int currentLevel = VIPSyncNamespace.Inst.GetVIPLevel();
        int currentLevelProgPts = VIPSyncNamespace.Inst.GetCurrentLevelProgress();
        int currentLevelTarget = GetLevelTargetDelta(currentLevel);

		// Bad data returns before the flush and before VIPMainController is initialized.
		if (currentLevelProgPts < 0 || currentLevelTarget <= 0) {
			
			TPL.Error (" VIP: InitialVipSync -> incorrect level progress/ level target delta fetched " 
				+ " current level progress " + currentLevelProgPts + " target " + currentLevelTarget
				+ " for level " + currentLevel, TPL.Topic.LOYALTY);
			
			return;
		}

		// Example: level 2, progress 130, delta 100 gives a remainder of 30 to roll forward.
		// Source is null, so the daily inbox data is left untouched.
		if (currentLevel < VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS && currentLevelProgPts >= currentLevelTarget) {
			int remainderPts = currentLevelProgPts - currentLevelTarget;
			SetPlayerProgressionFromTargetDelta (currentLevelProgPts, remainderPts, null);
			
			TripeaksAnalyticsV2.SendUIEvent ("vip", "convert", "corrected_level", "current_progress", "", 
				VIPSyncNamespace.Inst.GetVIPLevel(), VIPSyncNamespace.Inst.GetCurrentLevelProgress());
		}

		VIPSyncNamespace.Inst.Flush ();

        //set the current level again
        currentLevel = VIPSyncNamespace.Inst.GetVIPLevel();

        if (VIPMainController.Inst != null)
        {
            VIPMainController.Inst.InitializeVIPMain(currentLevel);
        }
        else
        {
            TPL.Error(" VIP: InitialVipSync -> failed to initialize VIP Main ", TPL.Topic.LOYALTY);
        }
	}
    
    //This has to be the first method to run on VIP entry
    private static void ConvertAndMarkOneTimeCurrentProgress()
    {
        // One-time step guarded by a stored flag that is set only at the end. Every failure return
        // leaves the flag unset, so the conversion is tried again on the next entry.
        if (VIPSyncNamespace.Inst.IsCurrentProgressSet())
        {
            //NO Changes 
            return;
        }

        int playerCurrLevel = VIPSyncNamespace.Inst.GetVIPLevel();
        int playerLTPoints = VIPSyncNamespace.Inst.GetLifeTimeVIPPoints();

        int levelMinLTGoal = 0;
        int levelMaxLTGoal = 0;
        int calcCurrentLevelPts = 0;

        // A level's span of lifetime points starts at the previous level's lifetime goal; level 1
        // starts at 0.
        if (playerCurrLevel > 1)
        {
            levelMinLTGoal = GetLevelLifetimeGoal(playerCurrLevel - 1);
        }

        levelMaxLTGoal = GetLevelLifetimeGoal(playerCurrLevel);

        string eventUID = Guid.NewGuid().ToString();

        TripeaksAnalyticsV2.SendUIEvent("vip", "convert", "start", eventUID, "", playerCurrLevel, playerLTPoints);

        if (levelMaxLTGoal <= 0 || levelMinLTGoal < 0)
        {
            TPL.Error(" VIP: ConvertAndMarkPlayerProgressData -> incorrect values for level lifetime goals from cfg for level  " + playerCurrLevel, TPL.Topic.LOYALTY);
            TripeaksAnalyticsV2.SendUIEvent("vip", "convert", "fail", eventUID, "incorrect_level_target", levelMaxLTGoal, levelMinLTGoal);

            return;
        }

        // Example: level 3, min goal 500, max goal 1000, lifetime 700 gives progress 200. Lifetime
        // below the min matches neither branch, so progress 0 is stored and the flag is still
        // marked.
        if (playerLTPoints >= levelMinLTGoal && playerLTPoints < levelMaxLTGoal)
        {
            calcCurrentLevelPts = playerLTPoints - levelMinLTGoal;
        }
        else if (playerLTPoints >= levelMaxLTGoal)
        {
            //player LT is higher than the expected levels LT. Need to identify where he is the game at
            /// - Set the level density iteratively until we get the first LT marker min and maximum capacity 
            /// - Set the level based on the new density count
            /// - Recalculate the level based on current LT points - LT min of the set level
            calcCurrentLevelPts = SetAndGetLevelFromLifetimePts();
            if (calcCurrentLevelPts == -1)
            {
                TPL.Error(" VIP: ConvertAndMarkPlayerProgressData -> incorrect level data set from correction " + calcCurrentLevelPts, TPL.Topic.LOYALTY);
                TripeaksAnalyticsV2.SendUIEvent("vip", "convert", "fail", eventUID, "incorrect_level", calcCurrentLevelPts, playerLTPoints);
                return;
            }

            // Recomputes the lower bound for the corrected level, so the progress is measured from
            // that level's start.
            levelMinLTGoal = GetLevelLifetimeGoal(calcCurrentLevelPts - 1);
            if (levelMinLTGoal < 0)
            {
                TPL.Error(" VIP: ConvertAndMarkPlayerProgressData -> incorrect values for level min lifetime goal from cfg for level " + calcCurrentLevelPts, TPL.Topic.LOYALTY);
                TripeaksAnalyticsV2.SendUIEvent("vip", "convert", "fail", eventUID, "incorrect_level_min_lifetime", calcCurrentLevelPts, levelMinLTGoal);
                return;
            }

            calcCurrentLevelPts = playerLTPoints - levelMinLTGoal;

        }

        VIPSyncNamespace.Inst.AddToCurrentLevelProgress(calcCurrentLevelPts);
        VIPSyncNamespace.Inst.MarkCurrentProgressFlag(true);

        TripeaksAnalyticsV2.SendUIEvent("vip", "convert", "end", eventUID, "", VIPSyncNamespace.Inst.GetVIPLevel(), calcCurrentLevelPts);

    }

    /// <summary>
    /// Walks levels 1 to MAX_VIP_LEVELS and stops at the first whose lifetime goal exceeds the
    /// lifetime points; that level is stored and returned. Example: goals 100, 300, 600 and
    /// lifetime 350 stop at level 3. If the points pass every goal, the result is MAX_VIP_LEVELS.
    /// </summary>
    private static int SetAndGetLevelFromLifetimePts ()
    {
        int lifetimeVipPts = VIPSyncNamespace.Inst.GetLifeTimeVIPPoints();
        int prevLevel = VIPSyncNamespace.Inst.GetVIPLevel();
        int levelDensityCount = 0;
        int levelLTTarget = 0;


        while (levelDensityCount < VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
        {
            levelLTTarget = GetLevelLifetimeGoal(levelDensityCount + 1);
            levelDensityCount++;
            // Any non-positive goal aborts with -1 before the stored level is touched.
            if (levelLTTarget <= 0)
            {
                TPL.Error(" VIP: SetAndGetLevelFromLifetimePts. incorrect target delta for level " + (levelDensityCount + 1) + " with value " + levelLTTarget, TPL.Topic.NONE);
                return -1;
            }
            
            if (lifetimeVipPts < levelLTTarget)
            {
                //we have reached the level
                break;
            }
        }

        //reset level here.
        VIPSyncNamespace.Inst.ResetLevel();
        // The level is reset first, so adding the count sets it exactly.
        VIPSyncNamespace.Inst.AddToVIPLevel(levelDensityCount);
        
        TripeaksAnalyticsV2.SendUIEvent("vip", "convert", "level_correction", "", "", prevLevel, levelDensityCount);
        
        return levelDensityCount;
    }

    /// <summary>
    /// A cumulative threshold, compared against lifetime points.
    /// </summary>
    public static int GetLevelLifetimeGoal(int level)
    {       
        return VIPLevelupCfgDB.Inst.GetCurrentVIPLevelUpTarget(level);
    }

    /// <summary>
    /// The points needed within one level, compared against current-level progress.
    /// </summary>
    public static int GetLevelTargetDelta(int level)
    {
        return VIPLevelupCfgDB.Inst.GetCurrentVIPLevelUpDelta(level);
    }

    public static void UpgradeVIPLevel (int increment) 
    {

        int playerCurrLevel = VIPSyncNamespace.Inst.GetVIPLevel();

        // An increment may reach MAX_VIP_LEVELS but not pass it. With MAX 5 and level 3, an
        // increment of 2 is accepted and 3 is rejected, with nothing changed.
        if (increment <= 0)
        {
            TPL.Warn(" VIP: UpgradeVIPLevel incorrect level increment value " + " increment value " + increment, TPL.Topic.LOYALTY);
            return;
        }

        if (increment + playerCurrLevel > VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
        {
            TPL.Warn(" VIP: UpgradeVIPLevel incorrect level increment value " + " increment value " + (increment + playerCurrLevel), TPL.Topic.LOYALTY);
            return;
        }

		VIPSyncNamespace.Inst.AddToVIPLevel(increment);
		// Flushed before the listeners run, so they read the stored new level.
		VIPSyncNamespace.Inst.Flush();

        int playerNewLevel = VIPSyncNamespace.Inst.GetVIPLevel();

        TripeaksAnalyticsV2.SendUIEvent("vip", "level_up", "", "", "", playerNewLevel);
        if (VIPMainController.Inst != null)
        {
            VIPMainController.Inst.ProcessVIPLevelUpgrade(playerNewLevel);
        }
		
		if (OnUpgradeVIPLevel != null) {
			OnUpgradeVIPLevel();
		}
    }

    /// <summary>
    /// Lifetime points are added first, even when the level update later returns early.
    /// </summary>
    public static void UpgradeVIPPoints (int points, string source, string source_id = null) {
        
        //sync  VIPPoints for player with latest.
		VIPSyncNamespace.Inst.AddToLifetimeVIPPoints (points, source);

        int prevLevel = VIPSyncNamespace.Inst.GetVIPLevel();
        
        TripeaksAnalyticsV2.SendUIEvent("vip", "points_added", source, source_id, "", points,
            VIPSyncNamespace.Inst.GetLifeTimeVIPPoints());

        // At the top level, points only add to progress and never trigger a level-up; the rainbow
        // step carries just the level.
        if (prevLevel == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
        {
            //update player's progress in place. This will preset the lastAccessTime on UI processing
            VIPSyncNamespace.Inst.AddToCurrentLevelProgress(points);

            RainbowVisualProgData rbData = new RainbowVisualProgData(0, 0, 0, 0, 0, false, prevLevel, 0);

            //Send this data only if stuff needs to be processed.
            if (rbData != null)
            {
                currRainbowVisualProgData = rbData;
            }
        }
        else
        {
            int currLvlProgress = VIPSyncNamespace.Inst.GetCurrentLevelProgress();
            int levelTargetDelta = GetLevelTargetDelta(prevLevel);

            // Invalid data returns early, skipping the flush and OnUpgradeVIPPoints.
            if (currLvlProgress < 0 || levelTargetDelta <= 0)
            {
				TPL.Error (" VIP: UpgradeVIPPoints -> incorrect data fetched for player " + PlayerData.GetPlayerData ().userId
					+ " current progression " + currLvlProgress + " current level delta target " + levelTargetDelta
					, TPL.Topic.LOYALTY);

                return;
            }

            // Example: progress 80, points 50, delta 100 gives 30, so the level-up path runs; with
            // points 10 it is -10, and progress simply becomes 90.
            int remainderPtsForLevelUpgrade = currLvlProgress + points - levelTargetDelta;

            if (remainderPtsForLevelUpgrade >= 0)
            {
                SetPlayerProgressionFromTargetDelta(currLvlProgress, remainderPtsForLevelUpgrade, source);

            }
            else
            {
                VIPSyncNamespace.Inst.AddToCurrentLevelProgress(points);

                int currProgressForBadgeAscention = currLvlProgress + points;

                // For daily awards, each new progress value is appended so the steps can be shown
                // in turn. Once a level-up has been recorded, further points go into
                // newLevelBufferPts instead.
                if (!string.IsNullOrEmpty(source) && source.Equals("daily_vip"))
                {
                    //generate globalBadgeVisual progression steps                    
                    if (dailyInboxRainbowVisualProgData != null)
                    {
                        if (!dailyInboxRainbowVisualProgData.isLevelUprade)
                        {
                            dailyInboxRainbowVisualProgData.dailyVIPProgressionValues.Add(currProgressForBadgeAscention);
                        }
                        else
                        {
                            dailyInboxRainbowVisualProgData.newLevelBufferPts += points;
                        }
                    }
                    else
                    {
                        dailyInboxRainbowVisualProgData = new RainbowVisualProgData(0, 0, levelTargetDelta, 0, 0, false, prevLevel, 0)
                        {
                            dailyVIPProgressionValues = new List<int>() { currLvlProgress, currProgressForBadgeAscention },
                            dailyVIPProgressionIndex = 0
                        };
                    }
                }

                RainbowVisualProgData rbData = new RainbowVisualProgData(currLvlProgress, currProgressForBadgeAscention, levelTargetDelta, 0, 0, false, prevLevel, 0);

                //Send this data only if stuff needs to be processed.
                currRainbowVisualProgData = rbData;

            }

        }
         
        //done once here which will cover both cases.
        VIPSyncNamespace.Inst.Flush();
		if (OnUpgradeVIPPoints != null) {
			OnUpgradeVIPPoints ();
		}
	}

    /// <summary>
    /// The remainder is the number of points past the current level's delta. The loop subtracts
    /// each following level's delta while the remainder covers it, summing pass-badge days for the
    /// current level and every level crossed. Example: level 2, remainder 250, deltas of 100 for
    /// level 3 and 200 for level 4 give level 4 with progress 150 and the days of levels 2 and 3.
    /// The loop is capped by MAX_VIP_LEVELS and 1000 passes.
    /// </summary>
    private static void SetPlayerProgressionFromTargetDelta(int currentLevelProgress, int remainderPtsForLevelUpgrade, string source = null)
    {
        int currLevel = VIPSyncNamespace.Inst.GetVIPLevel();
        int levelTargetDelta = GetLevelTargetDelta(currLevel);
        int levelIncrementCount = VIPLevelupCfgDB.Inst.GetDurationInDaysForPassBadge(currLevel);

        int nextLevel = currLevel + 1;

        int levelDensity;
        for (levelDensity = 0; levelDensity <= 1000; levelDensity++)
        {

            // When the next level is the top level, the loop stops, and the leftover stays as
            // progress in that level. For example, with MAX 5, level 4 moves to 5 and keeps the
            // whole remainder.
            if (nextLevel >= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
                break;

            int nextTargetDelta = GetLevelTargetDelta(nextLevel);
            if (nextTargetDelta <= 0)
            {
                TPL.Error(" VIP: SetPlayerProgressionFromTargetDelta -> incorrect data fetched for player " + 
                          PlayerData.GetPlayerData().userId + " next level delta target " + nextTargetDelta, TPL.Topic.LOYALTY);

                // Returns before any level, progress or time change.
                return;

            }

            remainderPtsForLevelUpgrade -= nextTargetDelta;

            // Adds the delta back, so the remainder is the progress within the level just reached.
            if (remainderPtsForLevelUpgrade < 0)
            {
                //Add the target delta to update back the remainder value for levelup.
                remainderPtsForLevelUpgrade += nextTargetDelta;
                break;
            }

            levelIncrementCount += VIPLevelupCfgDB.Inst.GetDurationInDaysForPassBadge(nextLevel);
            nextLevel++;

        }

        //increment level
        int levelInc_ToUpdate = nextLevel - currLevel;
        UpgradeVIPLevel(levelInc_ToUpdate);

        //Reset the currentLevelProgress
        VIPSyncNamespace.Inst.ResetAndSetCurrentLevelPts(remainderPtsForLevelUpgrade);


        //add remaining time -> the duration is in days and we need to convert it to the equiv. mins
        UpgradeVIPRemainingTime(levelIncrementCount * 1440);

        // The level is read again after the upgrade, so the target belongs to the level actually
        // reached.
        int currentLevel = VIPSyncNamespace.Inst.GetVIPLevel();
        int currentLevelTarget = GetLevelTargetDelta(currentLevel);

        if (remainderPtsForLevelUpgrade >= 0 && currentLevelTarget > 0)
        {
            //Update RB-data only if there is a fixed set of change. -> Rainbow controller will handle any more refereshes for the UI.
            if (!string.IsNullOrEmpty(source) && source.Equals("daily_vip"))
            {
                //generate globalBadgeVisual progression steps                    
                if (dailyInboxRainbowVisualProgData == null)
                {
                    //New GlobalBadgeVis data is being created. we need to add to the originla number
                    dailyInboxRainbowVisualProgData = new RainbowVisualProgData(0, 0, levelTargetDelta, remainderPtsForLevelUpgrade, currentLevelTarget, true, currLevel, nextLevel)
                    {
                        dailyVIPProgressionValues = new List<int>() { currentLevelProgress, levelTargetDelta },
                        dailyVIPProgressionIndex = 0
                    };
                }
                else
                {
                    dailyInboxRainbowVisualProgData.isLevelUprade = true;
                    dailyInboxRainbowVisualProgData.dailyVIPProgressionValues.Add(levelTargetDelta);
                    dailyInboxRainbowVisualProgData.newLevelBufferPts = remainderPtsForLevelUpgrade;
                    dailyInboxRainbowVisualProgData.newLevelTarget = currentLevelTarget;
                    dailyInboxRainbowVisualProgData.upgradeStartLevel = currLevel;
                    dailyInboxRainbowVisualProgData.upgradeFinishLevel = nextLevel;
                }
            }

            RainbowVisualProgData rbData = new RainbowVisualProgData(currentLevelProgress, 0, levelTargetDelta, remainderPtsForLevelUpgrade, currentLevelTarget, true, currLevel, nextLevel);

            //Set the global badge visual data    
            currRainbowVisualProgData = rbData;

            TripeaksAnalyticsV2.SendUIEvent("vip", "level_progression", "success", "", "", currLevel, nextLevel);

        }
        else
        {
            TPL.Error(" VIP: SetPlayerProgressionFromTargetDelta -> incorrect data for rainbow progression " +
                " current level progress " + remainderPtsForLevelUpgrade + " level target " + currentLevelTarget, TPL.Topic.LOYALTY);
            
            TripeaksAnalyticsV2.SendUIEvent("vip", "level_progression", "fail", "", "", remainderPtsForLevelUpgrade, currentLevelTarget);

        }
    }

    //The time is added in minutes
    public static void UpgradeVIPRemainingTime(double additionalMins)
    {
        if (additionalMins <= 0.0) {
            TPL.Warn(" VIP: UpgradeVIPRemainingTime -> additional time added value is incorrect " + additionalMins, TPL.Topic.LOYALTY);
            return;
        }

        //setCurrent Time before upgrading. if time is out of sync use the cached time.

        DateTime currTime = DateTime.MinValue;

        if (!CurrentTime.IsSynched()) {
            if (cachedCurrentTime.HasValue)
            {
                currTime = cachedCurrentTime.Value;
            }
            else
            {
                currTime = CurrentTime.Now();
                TPL.Warn(" VIP: UpgradeVIPRemainingTime -> current time is out of sync and cache is null. syncing current time with local device time ", TPL.Topic.LOYALTY);

            }
        } else
        {
            currTime = CurrentTime.Now();
        }

        cachedCurrentTime = null; //set to null after using the value to populate stuff.


        // Time still left is kept and extended, while an expired time restarts from now. Example:
        // 120 minutes left plus 1440 added gives now plus 1560 minutes; if already expired, now
        // plus 1440.
        TimeSpan diffTime = VIPSyncNamespace.Inst.GetVIPExpirationTime - currTime;

        double totalTimeMins = 0.0;
        if (diffTime.TotalSeconds > 0.0)
        {
            totalTimeMins = diffTime.TotalMinutes + additionalMins;
        }
        else
        {
            totalTimeMins = additionalMins;
        }

        if (totalTimeMins > 0.0) {
            string endTimeMins = currTime.AddMinutes(totalTimeMins).ToString();
            DateTime oldTime = VIPSyncNamespace.Inst.GetVIPExpirationTime;
			VIPSyncNamespace.Inst.AddToExpirationTime (endTimeMins);
			VIPSyncNamespace.Inst.Flush ();

            TripeaksAnalyticsV2.SendUIEvent("vip", "time_added", "", "", "",
                Mathf.RoundToInt((float) TimeSpan.FromMinutes(additionalMins).TotalDays));

			if (VipEndTimeUpgradeEvent != null) {
				VipEndTimeUpgradeEvent ();
			}
        } else {
            TPL.Warn(" VIP: UpgradeVIPRemainingTime -> additional time not added as total mins is incorrect value " + totalTimeMins, TPL.Topic.LOYALTY);
        }
    }


    /// <summary>
    /// Returns the player to level 1 with zero progress and a fresh activation window, then
    /// reinitializes VIPMainController, which must exist at this point.
    /// </summary>
    public static void ResetVIPStats() 
    {

        if (VIPSyncNamespace.Inst == null) {
            return;
        }

        VIPSyncNamespace.Inst.ResetSyncData();

        //Once the VIPMain and corresponding entry routines are run once this should be set to 1. reset this data as well.
        string endTimeMins = CurrentTime.Now().AddMinutes(VIPLevelupCfgDB.Inst.DEFAULT_VIP_ACTIVATION_TIME).ToString();
        VIPSyncNamespace.Inst.AddToVIPLevel(1);
        VIPSyncNamespace.Inst.AddToExpirationTime(endTimeMins);
        VIPSyncNamespace.Inst.AddToCurrentLevelProgress(0);

        VIPSyncNamespace.Inst.Flush();

        VIPMainController.Inst.isLastLevel = false;
        VIPMainController.Inst.InitializeVIPMain(VIPSyncNamespace.Inst.GetVIPLevel());
    }

    public static void HardVIPReset()
    {
        //can be called from daily bundle reset

        if (VIPSyncNamespace.Inst == null) {
            return;
        }
		// Because && binds tighter than ||, each Inst null check pairs with its own IsShowing
		// call; the reset is skipped while either screen is showing.
		if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing () || VIPPurchaseUIController.Inst != null && VIPPurchaseUIController.Inst.IsShowing ()) {
			return;
		}
        

        VIPSyncNamespace.Inst.ResetSyncData();
        //Special flag that should be reset as well.

        VIPSyncNamespace.Inst.ResetCurrentLevelProgFlag();

        VIPSyncNamespace.Inst.Flush();

		if (RalteroHud.Inst != null) {
        	RalteroHud.Inst.ToggleVIPHud(false);
		}

        //Reset the FTUEs as well

         if (PerkFtueDataMgr.Inst != null)
        {
            PerkFtueDataMgr.Inst.ResetFTUE(PerkFtueCfgDB.Category.VIP_INTRO_1);
            PerkFtueDataMgr.Inst.ResetFTUE(PerkFtueCfgDB.Category.VIP_INTRO_2);
            PerkFtueDataMgr.Inst.ResetFTUE(PerkFtueCfgDB.Category.VIP_BENEFITS_OFF);
            PerkFtueDataMgr.Inst.ResetFTUE(PerkFtueCfgDB.Category.VIP_ALOHA);
        }


		// These two access times are cleared after the flush above.
		VIPSyncNamespace.Inst.dailyBasicVIPLastAccessTime.Data = null; 
		VIPSyncNamespace.Inst.dailyPremiumVIPLastAccessTime.Data = null; 
    }

    /// <summary>
    /// Does nothing while the main rainbow is already progressing; otherwise it waits for the
    /// main-entry rainbow progression when run as a Unity coroutine.
    /// </summary>
    private static IEnumerator DebugMainProgression() {

        VIPRainbowController mainController = VIPMainUIController.Inst.GetMainRainbowController();
        if (mainController != null) {

            if (mainController.isRainbowProgressing) { yield break; }

            yield return VIPProgressionController.Inst.ProcessMainEntryRainbowProgression (VIPMainController.Inst.isLastLevel, 
                                                                                            mainController); 
        }
    }
}

/// <summary>
/// One progress step for rainbow display. currentProgress and newProgress are in-level values
/// before and after; curLevelTarget is the starting level's delta; newLevelBufferPts and
/// newLevelTarget describe the level reached on an upgrade. Upgrade steps get isLevelUprade true
/// along with their start and finish levels.
/// </summary>
public class RainbowVisualProgData {
    public int currentProgress;
    public int newProgress;

    public int curLevelTarget;

    public int newLevelBufferPts;
    public int newLevelTarget;

    public bool isLevelUprade;
    public int upgradeStartLevel;
    public int upgradeFinishLevel;


    /// <summary>
    /// Ordered in-level values for stepping through daily awards; this class always starts the
    /// index at 0.
    /// </summary>
    public List<int> dailyVIPProgressionValues;
    public int dailyVIPProgressionIndex;
	
	public RainbowVisualProgData (int currentProgress, int newProgress, int curLvlTarget, int newLvlPts, 
		                          int newLvlTarget, bool isLevelUpgrade, int upgradeStartLvl, int upgradeFinalLvl) {
		this.currentProgress = currentProgress;
		this.newProgress = newProgress;
		this.curLevelTarget = curLvlTarget;
		this.newLevelBufferPts = newLvlPts;
		this.newLevelTarget = newLvlTarget;
		this.isLevelUprade = isLevelUpgrade;
		this.upgradeStartLevel = upgradeStartLvl;
		this.upgradeFinishLevel = upgradeFinalLvl;
	}
}
