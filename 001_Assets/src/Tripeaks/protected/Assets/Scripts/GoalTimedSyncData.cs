using System;
using System.Globalization;
using Raltero;
using UnityEngine;

/// <summary>
/// A timed version of the GoalSyncData, this goal will auto deactivate after a timer completes
/// </summary>
public abstract class GoalTimedSyncData : GoalSyncBaseData
{
	public SyncPrimitiveData<bool>	timerActivated	= new SyncPrimitiveData<bool>();
	public SyncPrimitiveData<string>	startTime		= new SyncPrimitiveData<string>();
	public SyncPrimitiveData<string>	endTime			= new SyncPrimitiveData<string>();

	
	public SyncPrimitiveData<int>		timeLimitHours	= new SyncPrimitiveData<int>();
	public SyncPrimitiveData<int>		timeLimitMinutes= new SyncPrimitiveData<int>();

	protected GoalTimedSyncData()
	{
	}

	public override void Initialize(GoalBaseData goalData)
	{
		base.Initialize(goalData);
		GoalTimedData currentData = goalData as GoalTimedData;
		if (currentData == null)
		{
			TPL.Error("goalData MUST be a GoalTimedData object to use GoalTimedSyncData", TPL.Topic.NONE);
		}
		timeLimitHours.Data = currentData.timeLimitHours;
		timeLimitMinutes.Data = currentData.timeLimitMinutes;

		timerActivated.Data = false;
	}
	
	public override void AddProgress(int progressDelta, bool flush=true)
	{
		base.AddProgress(progressDelta, flush);
	}

	// Get if this goal is currently waiting for the timer to run
	public bool IsTimerActive()
	{
		return timerActivated.Data;
	}

	// Activate the timer, can only do this once
	public void ActivateTimer()
	{
		//Can only activate the timer once.
		if (timerActivated.Data == false)
		{
			DateTime now = CurrentTime.Now ();
			DateTime end = now.AddHours (timeLimitHours.Data);
			end = end.AddMinutes (timeLimitMinutes.Data);

			startTime.Data = now.ToString(CultureInfo.GetCultureInfo("en-US"));
			endTime.Data = end.ToString(CultureInfo.GetCultureInfo("en-US"));
			timerActivated.Data = true;
		}
	}

	public virtual TimeSpan GetRemainingTime()
	{
		if (timerActivated.Data == false)
		{
			return new TimeSpan();
		}
		DateTime endDateTime = TimeUtils.GetDateTimeFromString (endTime.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		TimeSpan remain = endDateTime - CurrentTime.Now();
		return remain;
	}

	public bool IsExpired()
	{
		return ((timerActivated.Data == true) && (GetRemainingTime().Ticks <= 0));
	}

	public override void Deactivate()
	{
		timerActivated.Data = false;
		base.Deactivate();
	}

	public override bool IsActive ()
	{
		//If we are not active but ready to be active, doesn't work well and is a hack fixed.
		//It relies on the fact that the first check descendant classes do is IsActive().  
		//Eventually this should just be done directly in IsComplete
		if (isActive.Data == false && timerActivated.Data == true && IsComplete() == false)
		{
			isActive.Data = true;
		}
		return base.IsActive ();
	}
}
