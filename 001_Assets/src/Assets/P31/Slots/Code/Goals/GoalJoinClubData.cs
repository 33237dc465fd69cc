/*
 * Rules for a join-club goal. It activates only while no cached club id exists and the location
 * checks pass. ReportProgress adds one unit of progress to the active join-club goal when its
 * increment checks pass.
 */
using System;

[Serializable]
public class GoalJoinClubData : GoalDataExclusive
{
	public override Type GetSyncDataType()
	{
		return typeof(GoalJoinClubSyncData);
	}

	public override bool ActivationCriteriaMet()
	{
		if (!base.ActivationCriteriaMet())
		{
			return false;
		}
		// This only logs a warning; a min level below the clubs feature level does not block
		// activation.
		if (minLevel < ClubsCfg.Inst.levelRequiredToHaveClubFeature)
		{
			TPL.Warn("Min Level requirement for Join Club quest is less than the min level for Clubs feature.");
		}
		// Having any cached club id blocks activation without a network call.
		if (ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall() != null)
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
		GoalJoinClubSyncData activeGoal = GoalSyncNamespace.Inst.GetActiveGoal<GoalJoinClubSyncData>();
		if (activeGoal != null)
		{
			GoalJoinClubData goalJoinClubData = GoalDataDB.Inst.GetGoalById(activeGoal.Id) as GoalJoinClubData;
			if (goalJoinClubData != null && goalJoinClubData.IncrementCriteriaMet(activeGoal))
			{
				activeGoal.AddProgress(1);
			}
		}
	}
}
