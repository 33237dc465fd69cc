/*
 * Collection goal unlocked by reaching a VIP level. UpdateProgress adds one unit when lifetime VIP
 * points reach the threshold for vipLevel minus one. CheckProgress updates only the goals matching
 * the given level, or every VIP goal when called with -1.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class VIPLevelGoalData : GoalStateBased
{
	public int vipLevel = 0;

	public override System.Type GetSyncDataType()
	{
		return typeof(VIPLevelGoalSyncData);
	}

	public static void CheckProgress(int toLevel = -1)
	{
		List<VIPLevelGoalData> vipGoals = CollectionDataDB.Inst.GetGoalsOfType<VIPLevelGoalData>();
		foreach (VIPLevelGoalData goal in vipGoals)
		{
			// only update progress of target level goal
        	if (goal.vipLevel == toLevel || toLevel == -1)
        	{
        		goal.UpdateProgress();
        	}
		}
	}

	public override void UpdateProgress(bool shouldFlush = true)
	{
		if (VIPManager.IsVIPAvailable())
		{
			CollectionGoalSyncData targetSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(this.id, shouldFlush);
			if (targetSyncData != null)
			{
				int currentPoints = VIPSyncNamespace.Inst.GetLifeTimeVIPPoints();
				// For example, vipLevel 3 is compared against GetLevelLifetimeGoal(2).
				int pointNeeded = VIPManager.GetLevelLifetimeGoal(this.vipLevel-1);
				if (currentPoints >= pointNeeded)
				{
					// Repeat calls after completion are ignored by AddProgress's completion check.
					targetSyncData.AddProgress(1, shouldFlush);
				}
			}
		}
	}
}
