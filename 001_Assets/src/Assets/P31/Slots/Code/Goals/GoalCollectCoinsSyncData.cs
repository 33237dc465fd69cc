/*
 * Timed sync state for coin goals that caps progress at the target; adding 50 at 480 of 500 leaves
 * 500.
 */
using System;

public class GoalCollectCoinsSyncData : GoalTimedSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalCollectCoinsData);
	}

	public override void AddProgress(int progressDelta, bool flush = true)
	{
		base.AddProgress(progressDelta, flush);
		if (Current > Target)
		{
			current.ApplyDelta(Target - Current);
		}
	}
}
