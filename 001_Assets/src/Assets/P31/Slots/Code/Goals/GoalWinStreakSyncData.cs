/*
 * Timed sync state tied to GoalWinStreakData, with nothing added.
 */
using System;

public class GoalWinStreakSyncData : GoalTimedSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalWinStreakData);
	}
}
