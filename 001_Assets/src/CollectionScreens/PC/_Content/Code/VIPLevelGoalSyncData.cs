/*
 * Progress record for VIP level portraits that reports live lifetime VIP points against the level
 * threshold instead of its own counter, giving "-/-" and 0 when the static goal is missing.
 */
using UnityEngine;
using System;

public class VIPLevelGoalSyncData : CollectionGoalSyncData
{
	public override System.Type GetStaticDataType() { return typeof(VIPLevelGoalData); }

	public override string StatusText
	{
		get
		{
			VIPLevelGoalData targetStaticData = GetGoalBaseData() as VIPLevelGoalData;
			if (targetStaticData != null)
			{
				int pointNeeded = VIPManager.GetLevelLifetimeGoal(targetStaticData.vipLevel-1);
				return VIPSyncNamespace.Inst.GetLifeTimeVIPPoints().ToString() + "/" + pointNeeded.ToString();
			}
			return "-/-";
		}
	}

	public override float PercentComplete
	{
		get
		{
			VIPLevelGoalData targetStaticData = GetGoalBaseData() as VIPLevelGoalData;
			if (targetStaticData != null)
			{
				int pointNeeded = VIPManager.GetLevelLifetimeGoal(targetStaticData.vipLevel-1);
				int pointCurrent = VIPSyncNamespace.Inst.GetLifeTimeVIPPoints();
				// For example, 150 points against a threshold of 200 gives 0.75; the result passes
				// 1 once the threshold is exceeded.
				return (float) pointCurrent / (float) pointNeeded;
			}
			return 0f;
		}
	}
}
