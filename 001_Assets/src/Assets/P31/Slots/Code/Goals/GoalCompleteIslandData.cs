/*
 * Collection goal for completing an island. CheckProgress scans every such goal and calls
 * UpdateProgress when the player is on that goal's track and island and at its last level.
 * UpdateProgress recounts completed levels, either one set level or every unlocked level on the
 * island. It then raises the collection sync progress to that count and never lowers it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GoalCompleteIslandData : GoalStateBased
{
	public int trackId;

	public int islandId;

	public int levelId;

	public override Type GetSyncDataType()
	{
		return typeof(GoalCompleteIslandSyncData);
	}

	public static void CheckProgress()
	{
		List<GoalCompleteIslandData> goalsOfType = CollectionDataDB.Inst.GetGoalsOfType<GoalCompleteIslandData>();
		foreach (GoalCompleteIslandData item in goalsOfType)
		{
			if (TriPeaks.trackId != item.trackId)
			{
				continue;
			}
			int islandId = TriPeaks.Inst.GetCurrentIslandId();
			if (islandId != item.islandId)
			{
				continue;
			}
			IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(item.trackId, item.islandId);
			int currentLevelId = TriPeaks.Inst.GetCurrentLevelId();
			// A recount is triggered only on the island's end level; all other levels are skipped.
			if (currentLevelId == islandInfo.endLevelNum)
			{
				item.UpdateProgress();
			}
		}
	}

	public override void UpdateProgress(bool shouldFlush = true)
	{
		CollectionGoalSyncData orCreateSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(id, true);
		if (orCreateSyncData != null)
		{
			int num = 0;
			IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(trackId, islandId);
			// A levelId of -1 means the whole island is counted; any other value gives progress of
			// 0 or 1 for that single level.
			if (levelId != -1)
			{
				if (IsLevelComplete(levelId))
				{
					num++;
				}
			}
			else
			{
				for (int i = islandInfo.startLevelNum; i <= islandInfo.endLevelNum; i++)
				{
					if (islandInfo.IsLevelUnlocked(i) && IsLevelComplete(i))
					{
						num++;
					}
				}
			}
			// Progress only moves up. With Current 3 and 5 completed levels the delta is 2; a
			// lower recount is ignored.
			if (num >= orCreateSyncData.Current)
			{
				orCreateSyncData.AddProgress(num - orCreateSyncData.Current);
			}
		}
	}

	private bool IsLevelComplete(int levelIdToCheck)
	{
		TriPeaks.LevelStatusData orCreateLevelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, levelIdToCheck.ToString(), levelIdToCheck.ToString());
		return orCreateLevelStatus.completed;
	}
}
