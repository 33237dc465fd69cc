using UnityEngine;
using System;

[Serializable]
public class CollectionData
{

	public string goalId;		// for CompositeGoalData
	public string titleStrId;	// to generate title
	public bool hasGift = false;

	#region shortcuts
	public string[] GoalIds
	{
		get
		{
			CompositeGoalBaseData goalData = CollectionDataDB.Inst.GetGoalById(goalId) as CompositeGoalBaseData;
			if (goalData != null)
			{
				return goalData.goalIds;
			}
			return null;
		}
	}

	public CollectionGoalSyncData GoalSD
	{
		get
		{
			return CollectionSyncNamespace.Inst.GetOrCreateSyncData(goalId);
		}
	}
	#endregion

	public int GetNumTotalGoals()
	{
		int numTotalGoals = 0;

		if (goalId == "2017_special_events")
		{
			// this is a hack because of the dynamic counting scheme
			// since the special events are dynamically shown, I need to get the number of current ones have been shown
			// if we can spec out a "show duration", we could potentially just add those up instead.
			numTotalGoals = GetNumCompletedGoals();
		}
		else
		{
			// count the number of goal ids
			numTotalGoals = GoalIds.Length;

			// special case for checking for whether a box is in the card.
			if (hasGift == true)
			{
				numTotalGoals += 1;
			}
		}

		return numTotalGoals;
	}

	public int GetNumCompletedGoals()
	{
		int numCompletedGoals = 0;

		CollectionGoalSyncData currentSD = this.GoalSD;
		if (currentSD != null && currentSD.IsComplete() == true)
		{
			numCompletedGoals++;
		}

		string[] goalIds = this.GoalIds;
		foreach (string portraitGoalId in goalIds)
		{
			currentSD = CollectionSyncNamespace.Inst.GetOrCreateSyncData(portraitGoalId);
			if (currentSD != null && currentSD.IsComplete() == true)
			{
				numCompletedGoals++;
			}
		}

		return numCompletedGoals;
	}

	public bool IsAvailable()
	{
		// for vip collection goal data, don't show card if it's not available.
		if (this.goalId == "vip_base" && !VIPManager.IsVIPAvailable())
			return false;

		return true;
	}

	public bool IsComplete()
	{
		CollectionGoalSyncData collectionSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goalId);
		if (collectionSyncData != null && collectionSyncData.IsComplete())
		{
			return true;
		}

		return false;
	}

	public bool IsUnlocked()
	{
		CollectionGoalSyncData collectionSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goalId);
		if (collectionSyncData != null && collectionSyncData.IsViewedOnPage())
		{
			return true;
		}
		return false;
	}
}
