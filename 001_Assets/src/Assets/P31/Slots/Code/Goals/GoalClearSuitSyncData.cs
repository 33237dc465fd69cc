/*
 * Timed goal sync state that, after the base setup, stores a random suit number from 1 to 4.
 */
using System;
using UnityEngine;

public class GoalClearSuitSyncData : GoalTimedSyncData
{
	public SyncPrimitiveData<int> suit = new SyncPrimitiveData<int>();

	public override Type GetStaticDataType()
	{
		return typeof(GoalClearSuitData);
	}

	public override void Initialize(GoalBaseData goalData)
	{
		base.Initialize(goalData);
		suit.Data = UnityEngine.Random.Range(1, 5);
	}
}
