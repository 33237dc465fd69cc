/*
 * Rules for a win-games goal. Activation needs the base and location checks. ReportProgress adds
 * one unit to the active win-games goal per call when its increment checks pass.
 */
using System;

[Serializable]
public class GoalWinGamesData : GoalTimedData
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalWinGamesSyncData);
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
		GoalWinGamesSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalWinGamesSyncData>();
		if (activeGoal != null)
		{
			GoalWinGamesData goalWinGamesData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalWinGamesData;
			if (goalWinGamesData != null && goalWinGamesData.IncrementCriteriaMet(activeGoal))
			{
				activeGoal.AddProgress(1);
			}
		}
	}
}
