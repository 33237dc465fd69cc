using System;

public class TimerSyncData : SyncDataPlayerNamespace
{
	// UTC end times of the running timers, empty when none runs
	public SyncPrimitiveData<string> freeplayEndTime = new SyncPrimitiveData<string>();

	public SyncPrimitiveData<string> tributeEndTime = new SyncPrimitiveData<string>();

	private static TimerSyncData inst;

	public static TimerSyncData Inst
	{
		get
		{
			if (inst == null)
			{
				GamePrefs.Load<TimerSyncData>(ref inst);
				if (inst != null)
				{
					inst.PostDeserialization();
				}
			}
			return inst;
		}
	}

	public bool IsTimerExpired(string endTime)
	{
		if (string.IsNullOrEmpty(endTime))
		{
			return true;
		}
		DateTime end = TimeUtils.GetDateTimeFromString(endTime, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		return end <= CurrentTime.Now();
	}

	// starts the timer, or lengthens it when it still runs
	public void ActivateTimer(string timerId, SyncPrimitiveData<string> endTime)
	{
		TimerCfg timerCfg = TimerCfgDB.Inst.GetTimerCfgById(timerId);
		if (timerCfg == null)
		{
			return;
		}
		DateTime start = CurrentTime.Now();
		if (!IsTimerExpired(endTime.Data))
		{
			start = TimeUtils.GetDateTimeFromString(endTime.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		}
		endTime.Data = start.AddMinutes(timerCfg.duration).ToString("u", System.Globalization.CultureInfo.InvariantCulture);
	}
}
