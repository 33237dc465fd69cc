/*
 * Timed sync state tied to GoalPlayGamesData, adding no fields or behavior.
 */
using System;

public class GoalPlayGamesSyncData : GoalTimedSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalPlayGamesData);
	}
}
