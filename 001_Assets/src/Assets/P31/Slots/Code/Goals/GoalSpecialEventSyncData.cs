/*
 * Special-event sync state whose timer runs from spawn time to the event's end date, not for a
 * fixed duration.
 */
using System;

public class GoalSpecialEventSyncData : GoalTimedSyncData
{
	public override Type GetStaticDataType()
	{
		return typeof(GoalSpecialEventData);
	}

	public override void Initialize(GoalBaseData goalData)
	{
		base.Initialize(goalData);
		GoalSpecialEventData goalSpecialEventData = goalData as GoalSpecialEventData;
		if (goalSpecialEventData == null)
		{
			TPL.Error("goalData MUST be a GoalTimedData object to use GoalTimedSyncData");
		}
		DateTime dateTime = CurrentTime.Now().ToLocalTime();
		DateTime endDate = goalSpecialEventData.EndDate;
		// Both times are stored as strings formatted with the en-US culture, whatever the device
		// culture is.
		startTime.Data = dateTime.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"));
		endTime.Data = endDate.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"));
		timerActivated.Data = true;
	}

	public override TimeSpan GetRemainingTime()
	{
		if (!timerActivated.Data)
		{
			// An inactive timer reports zero time left; once the end has passed, the span turns
			// negative.
			return default(TimeSpan);
		}
		DateTime endTime = TimeUtils.GetDateTimeFromString(this.endTime.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		TimeSpan timeSpan = endTime - CurrentTime.Now().ToLocalTime();
		return timeSpan;
	}
}
