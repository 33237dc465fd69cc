/*
 * Collection sync state that links island-completion progress back to GoalCompleteIslandData.
 */
using System;

public class GoalCompleteIslandSyncData : CollectionGoalSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalCompleteIslandData);
	}
}
