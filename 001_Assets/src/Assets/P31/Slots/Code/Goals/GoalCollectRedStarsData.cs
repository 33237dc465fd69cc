/*
 * Rules for a red-star collection goal. Activation also needs a current leaderboard event player
 * record. ReportProgress adds the reported star count to the active red-star goal when the base
 * increment checks pass and the count is positive.
 */
using System;

[Serializable]
public class GoalCollectRedStarsData : GoalTimedData
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalCollectRedStarsSyncData);
	}

	public override bool ActivationCriteriaMet()
	{
		if (!base.ActivationCriteriaMet())
		{
			return false;
		}
		// Activation fails when no current event player data can be got or created.
		if (LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData() == null)
		{
			return false;
		}
		bool lSC = LocActivationCriteriaMet();
		if (!lSC)
		{
			return false;
		}
		return true;
	}

	public static void ReportProgress(int numRedStarsCollected)
	{
		GoalCollectRedStarsSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalCollectRedStarsSyncData>();
		if (activeGoal != null)
		{
			GoalCollectRedStarsData goalCollectRedStarsData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalCollectRedStarsData;
			if (goalCollectRedStarsData != null && goalCollectRedStarsData.IncrementCriteriaMet(activeGoal, numRedStarsCollected))
			{
				activeGoal.AddProgress(numRedStarsCollected);
			}
		}
	}

	protected bool IncrementCriteriaMet(GoalSyncBaseData goalSD, int numRedStarsCollected)
	{
		if (!base.IncrementCriteriaMet(goalSD))
		{
			return false;
		}
		// Zero or negative counts never change progress.
		if (numRedStarsCollected <= 0)
		{
			return false;
		}
		return true;
	}
}
