/*
 * Persists the inbox daily video dismissal state, a dismiss click counter and the last dismissal
 * time as text. It is loaded from GamePrefs on first access of Inst.
 */
using System;

public class InboxSyncData : SyncDataPlayerNamespace
{
	private static InboxSyncData inst;
	public static InboxSyncData Inst
	{
		get
		{
			if (inst == null)
			{
				GamePrefs.Load<InboxSyncData>(ref inst);
				// If Load leaves inst null, Inst returns null and the next access tries to load
				// again.
				if (inst != null)
				{
					inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
					inst.PostDeserialization();
				}
			}

			return inst;
		}
	}

	public SyncPrimitiveData<string> dailyvideoLastDismissedTime = new SyncPrimitiveData<string>();
	public SyncIntData dismissClicks = new SyncIntData();

	void HandleonSyncServerDataComplete ()
	{
	}

	public void MarkDailyVideoDismissed()
	{
		dismissClicks.ApplyDelta (1);

		// Stored as local time text and read back by TimeUtils with UTC as the default zone.
		dailyvideoLastDismissedTime.Data = CurrentTime.Now ().ToLocalTime ().ToString ();
	}

	public DateTime GetDailyVideoLastDismissedTime()
	{
		if (!string.IsNullOrEmpty (dailyvideoLastDismissedTime.Data)) {
			return TimeUtils.GetDateTimeFromString (dailyvideoLastDismissedTime.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		}

		// No stored time returns DateTime.MinValue.
		return DateTime.MinValue;
	}

	public void ResetDismissClicks ()
	{
		// Applies the negative of the current value, so the count returns to zero through the
		// synced delta path.
		dismissClicks.ApplyDelta (-dismissClicks.Data);
	}
}
