using System.Collections.Generic;
using UnityEngine;

public class PCDummyGoalSyncData : CollectionGoalSyncData
{
	public override System.Type GetStaticDataType()
	{
		return typeof(PCDummyGoalData);
	}

	public static void ReportProgress()
	{
		List<PCDummyGoalData> pCDummyGoals = CollectionDataDB.Inst.GetGoalsOfType<PCDummyGoalData>();

		// loop through goals and update progress
		foreach (PCDummyGoalData pcDummyGoal in pCDummyGoals)
		{
			// increment the progress of the goal by one.
			PCDummyGoalSyncData pcDummyGoalData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(pcDummyGoal.id) as PCDummyGoalSyncData;
			if (pcDummyGoalData != null)
			{
				pcDummyGoalData.AddProgress(1);
			}
		}
	}
}
