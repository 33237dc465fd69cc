/*
 * Collection goal that mirrors a special-event goal with the same id in GoalSyncNamespace and
 * GoalDataDB. When that event goal is complete, UpdateProgress adds one unit of collection
 * progress. The event's start and end dates decide whether the portrait is listed and whether a
 * progress bar shows.
 */
using UnityEngine;
using System;

[Serializable]
public class PCSpecialEventGoalData : GoalStateBased
{
	// CollectionGoalBaseData overrides
	public override System.Type GetSyncDataType()
	{
		return typeof(PCSpecialEventGoalSyncData);
	}

	// GoalStateBased overrides
	public override void UpdateProgress(bool shouldFlush = true)
	{
		GoalSpecialEventSyncData eventData = GoalSyncNamespace.Inst.GetGoalForId(id) as GoalSpecialEventSyncData;
		if (eventData != null && eventData.IsComplete())
		{
			CollectionGoalSyncData collectionGoalSyncData = CollectionSyncNamespace.Inst.GetOrCreateSyncData(id, shouldFlush);
			// The IsComplete check keeps repeated calls from adding more progress once the
			// collection goal is done.
			if (collectionGoalSyncData != null && !collectionGoalSyncData.IsComplete())
			{
				collectionGoalSyncData.AddProgress(1, shouldFlush);
			}
		}
	}

	public override string DescriptionText
	{
		get
		{
			GoalSpecialEventData eventData = GoalDataDB.Inst.GetGoalById(id) as GoalSpecialEventData;
			if (eventData != null)
			{
				// This description takes two placeholders: {0} is the event's startDay and {1} is
				// its target.
				return string.Format(Text.Inst.TranslateIfContains(descStrId), eventData.startDay, eventData.target);
			}

			return base.DescriptionText;
		}
	}

	public bool ShouldShowProgressBar()
	{
		GoalSpecialEventData eventData = GoalDataDB.Inst.GetGoalById(id) as GoalSpecialEventData;
		if (eventData != null)
		{
			return (CurrentTime.Now().ToLocalTime() < eventData.EndDate);
		}

		return false;
	}

	public override bool ShouldShowInCollection()
	{
		// This id is always listed, whatever the event dates.
		if (this.id == "2017_comingSoon")
			return true;

		GoalSpecialEventData eventData = GoalDataDB.Inst.GetGoalById(id) as GoalSpecialEventData;
		if (eventData != null)
		{
			return (CurrentTime.Now().ToLocalTime() >= eventData.StartDate);
		}
		return false;
	}
}
