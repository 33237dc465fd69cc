/*
 * Special-event goal. Each goal has a date window in local time and a progress type.
 * ReportProgress credits one unit to every in-window event goal of the matching type whose sync
 * state exists and is not complete. Clearing a card with a known suit is reported as the collect
 * type for that suit.
 */
using System;

[Serializable]
public class GoalSpecialEventData : GoalTimedData
{
	public enum ProgressType
	{
		WIN_GAMES,
		PLAY_GAMES,
		CLEAR_SUIT,
		COLLECT_HEARTS,
		COLLECT_CLUBS,
		COLLECT_DIAMONDS,
		COLLECT_SPADES
	}

	public int startMonth;

	public int startDay;

	public int startYear;

	public int endMonth;

	public int endDay;

	public int endYear;

	public ProgressType progressType;

	public override Type GetSyncDataType()
	{
		return typeof(GoalSpecialEventSyncData);
	}

	public DateTime StartDate
	{
		get
		{
			return new DateTime(startYear, startMonth, startDay);
		}
	}

	public DateTime EndDate
	{
		get
		{
			// The end date covers its whole last day, up to 23:59:59.
			return new DateTime(endYear, endMonth, endDay, 23, 59, 59);
		}
	}

	public bool IsInTimeWindow()
	{
		DateTime dateTime = CurrentTime.Now().ToLocalTime();
		// Both bounds are inclusive, and times are compared in local time.
		if (dateTime >= StartDate)
		{
			if (dateTime > EndDate)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	public static void ReportProgress(ProgressType pType, Card card = null)
	{
		// Without a card, or with a suit outside the four cases, the type stays CLEAR_SUIT.
		if (pType == ProgressType.CLEAR_SUIT && (bool)card)
		{
			switch (card.suit)
			{
			case Card.Suit.Heart:
				pType = ProgressType.COLLECT_HEARTS;
				break;
			case Card.Suit.Club:
				pType = ProgressType.COLLECT_CLUBS;
				break;
			case Card.Suit.Diamond:
				pType = ProgressType.COLLECT_DIAMONDS;
				break;
			case Card.Suit.Spade:
				pType = ProgressType.COLLECT_SPADES;
				break;
			}
		}
		foreach (GoalSpecialEventData specialEventGoal in GoalDataDB.Inst.specialEventGoals)
		{
			if (specialEventGoal.IsInTimeWindow() && specialEventGoal.progressType == pType)
			{
				GoalSpecialEventSyncData goalSpecialEventSyncData = GoalSyncNamespace.Inst.GetGoalForId(specialEventGoal.id) as GoalSpecialEventSyncData;
				if (goalSpecialEventSyncData != null && !goalSpecialEventSyncData.IsComplete())
				{
					// Progress is added without flushing the goal namespace.
					goalSpecialEventSyncData.AddProgress(1, false);
				}
			}
		}
	}
}
