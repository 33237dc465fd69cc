/*
 * Rules for a win-streak goal. ReportProgress adds one for a win and, for a loss, resets progress
 * to zero with a flush. Both happen only when the active goal passes its increment checks.
 */
using System;

[Serializable]
public class GoalWinStreakData : GoalTimedData
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalWinStreakSyncData);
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

	public static void ReportProgress(bool thisGameWon)
	{
		GoalWinStreakSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalWinStreakSyncData>();
		if (activeGoal != null)
		{
			GoalWinStreakData goalWinStreakData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalWinStreakData;
			if (goalWinStreakData != null && goalWinStreakData.IncrementCriteriaMet(activeGoal))
			{
				if (thisGameWon)
				{
					activeGoal.AddProgress(1);
				}
				else
				{
					// A single loss wipes the whole streak; for example, 4 of 5 drops to 0.
					activeGoal.ResetProgress();
				}
			}
		}
	}
}
