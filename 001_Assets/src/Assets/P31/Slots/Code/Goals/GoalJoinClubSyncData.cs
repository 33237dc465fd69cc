/*
 * Untimed sync state tied back to GoalJoinClubData, with no extra fields.
 */
using System;

public class GoalJoinClubSyncData : GoalSyncBaseData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalJoinClubData);
	}
}
