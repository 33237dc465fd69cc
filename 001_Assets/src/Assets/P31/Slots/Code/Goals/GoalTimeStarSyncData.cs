/*
 * Time-star sync state that records, at spawn, the reqLevel picked on the static data, so
 * AssignLevelData has to run first.
 */
using System;

public class GoalTimeStarSyncData : GoalTimedSyncData
{
	public SyncPrimitiveData<int> level = new SyncPrimitiveData<int>();

	public override Type GetStaticDataType()
	{
		return typeof(GoalTimeStarData);
	}

	public override void Initialize(GoalBaseData goalData)
	{
		base.Initialize(goalData);
		level.Data = (goalData as GoalDataExclusive).reqLevel;
	}
}
