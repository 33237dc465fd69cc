/*
 * Rules for a coin-collection goal. ReportProgress finds the active coin goal's sync state and
 * looks up its static data by id. It adds the collected amount as progress only when the base
 * increment checks pass and the amount is positive.
 */
using System;

[Serializable]
public class GoalCollectCoinsData : GoalTimedData
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalCollectCoinsSyncData);
	}

	public override bool ActivationCriteriaMet()
	{
		if (!base.ActivationCriteriaMet())
		{
			return false;
		}
		if (!LocActivationCriteriaMet())
		{
			return false;
		}
		return true;
	}

	public static void ReportProgress(long coinsCollected)
	{
		GoalCollectCoinsSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalCollectCoinsSyncData>();
		if (activeGoal != null)
		{
			GoalCollectCoinsData goalCollectCoinsData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalCollectCoinsData;
			if (goalCollectCoinsData != null && goalCollectCoinsData.IncrementCriteriaMet(coinsCollected, activeGoal))
			{
				activeGoal.AddProgress((int)coinsCollected);
			}
		}
	}

	protected bool IncrementCriteriaMet(long coinsCollected, GoalSyncBaseData goalSD)
	{
		if (!base.IncrementCriteriaMet(goalSD))
		{
			return false;
		}
		// Zero or negative amounts are rejected, so they never lower or stall progress.
		if (coinsCollected <= 0)
		{
			return false;
		}
		return true;
	}
}
