/*
 * Rules for a play-games goal. Activation needs the base and location checks. ReportProgress adds
 * one unit to the active play-games goal per call when its increment checks pass.
 */
using System;

[Serializable]
public class GoalPlayGamesData : GoalTimedData
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalPlayGamesSyncData);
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

	public static void ReportProgress()
	{
		GoalPlayGamesSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalPlayGamesSyncData>();
		if (activeGoal != null)
		{
			GoalPlayGamesData goalPlayGamesData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalPlayGamesData;
			if (goalPlayGamesData != null && goalPlayGamesData.IncrementCriteriaMet(activeGoal))
			{
				activeGoal.AddProgress(1);
			}
		}
	}
}
