/*
 * Timed sync state tied to GoalWinGamesData, with nothing added.
 */
using System;

public class GoalWinGamesSyncData : GoalTimedSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalWinGamesData);
	}
}
