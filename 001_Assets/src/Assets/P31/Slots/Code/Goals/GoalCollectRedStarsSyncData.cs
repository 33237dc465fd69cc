/*
 * Timed sync state for red-star goals that pulls progress past the target back to it, so 12 of 10
 * becomes 10.
 */
using System;

public class GoalCollectRedStarsSyncData : GoalTimedSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalCollectRedStarsData);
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
