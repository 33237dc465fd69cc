/*
 * Progress record for special-event portraits that reports status and percentage from the matching
 * event goal in GoalSyncNamespace, falling back to its own counter when no event goal exists.
 */
using UnityEngine;
using System;

public class PCSpecialEventGoalSyncData : CollectionGoalSyncData
{
	public override System.Type GetStaticDataType() { return typeof(PCSpecialEventGoalData); }

	public override string StatusText
	{
		get
		{
			GoalSyncBaseData goalData = GoalSyncNamespace.Inst.GetGoalForId(Id);
			if (goalData != null)
			{
				return goalData.Current + "/" + goalData.Target;
			}

			return base.StatusText;
		}
	}

	public override float PercentComplete
	{
		get
		{
			GoalSyncBaseData goalData = GoalSyncNamespace.Inst.GetGoalForId(Id);
			if (goalData != null)
			{
				return (float) goalData.Current / (float) goalData.Target;
			}

			return base.PercentComplete;
		}
	}
}
