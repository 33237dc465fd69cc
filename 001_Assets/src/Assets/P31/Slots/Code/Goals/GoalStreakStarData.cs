/*
 * Streak-star level goal. Activation needs at least one unlocked level on the island that is not
 * yet streaked, and AssignLevelData picks one such level at random as reqLevel. The sync state
 * stores that level at spawn. ReportProgress and GetLatestAvailableLevel copy it back into the
 * shared static reqLevel before they use it, and the title formats it directly.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GoalStreakStarData : GoalLevelBased
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalStreakStarSyncData);
	}

	public override bool ActivationCriteriaMet()
	{
		if (!base.ActivationCriteriaMet())
		{
			return false;
		}
		// This stays false when the location checks fail or every unlocked level is already
		// streaked.
		bool found = false;
		if (LocActivationCriteriaMet())
		{
			IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(minTrack, minIsland);
			for (int i = islandInfo.startLevelNum; i <= islandInfo.endLevelNum; i++)
			{
				TriPeaks.LevelStatusData orCreateLevelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(reqTrack, i.ToString(), i.ToString());
				if (islandInfo.IsLevelUnlocked(i) && !orCreateLevelStatus.streaked)
				{
					found = true;
					break;
				}
			}
		}
		return found;
	}

	public static void ReportProgress()
	{
		GoalStreakStarSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalStreakStarSyncData>();
		if (activeGoal == null)
		{
			return;
		}
		GoalStreakStarData goalStreakStarData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalStreakStarData;
		if (goalStreakStarData != null)
		{
			// Restores the spawn-time level so that IncrementCriteriaMet checks against the level
			// this goal was given.
			goalStreakStarData.reqLevel = activeGoal.level.Data;
			if (goalStreakStarData.IncrementCriteriaMet(activeGoal))
			{
				activeGoal.AddProgress(1);
			}
		}
	}

	public override void AssignLevelData()
	{
		IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(reqTrack, reqIsland);
		List<int> list = new List<int>();
		for (int i = islandInfo.startLevelNum; i <= islandInfo.endLevelNum; i++)
		{
			if (islandInfo.IsLevelUnlocked(i))
			{
				TriPeaks.LevelStatusData orCreateLevelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(reqTrack, i.ToString(), i.ToString());
				if (!orCreateLevelStatus.streaked)
				{
					list.Add(i);
				}
			}
		}
		if (list.Count > 0)
		{
			// Integer Random.Range excludes its maximum, so the index runs from 0 to Count-1.
			int index = UnityEngine.Random.Range(0, list.Count);
			reqLevel = list[index];
		}
		else
		{
			// In this case reqLevel keeps its previous value.
			TPL.Error("There should be at least one, otherwise goal should not have been activated for this island.");
		}
	}

	public override string GetTitleText()
	{
		GoalStreakStarSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalStreakStarSyncData>();
		return string.Format(Text.Inst.TranslateIfContains(titleStrId), activeGoal.level.Data);
	}

	public override void GetLatestAvailableLevel(out int trackId, out int levelNum)
	{
		trackId = 0;
		levelNum = 1;
		GoalStreakStarSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalStreakStarSyncData>();
		if (activeGoal != null)
		{
			// With no active goal, reqLevel keeps whatever value it already had before the base
			// lookup.
			reqLevel = activeGoal.level.Data;
		}
		base.GetLatestAvailableLevel(out trackId, out levelNum);
	}
}
