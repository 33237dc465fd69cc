/*
 * Tracks the club volcano eruption and the club event schedule in one singleton component. Club
 * and perk-sync callbacks from ClubsOperationManager update the current club and the estimated
 * eruption time, and two heartbeat methods, called from outside, poll that state. The eruption
 * check forces an immediate perk sync once the current perk reports an eruption, and OnSyncClub
 * shows a one-time alert when synced perks say the volcano erupted. The event timer reloads end
 * and start times from ClubPerksCfgManager through Refresh and raises events carrying the status
 * and remaining time. DateTime.MaxValue means "no time set" in all three time fields.
 */
using UnityEngine;

/// <summary>
/// Timer for checking volcano erruption and club event.
/// </summary>
public class ClubPerkVolcanoTimer : MonoBehaviour
{
	/// <summary>
	/// Stays MaxValue until a perk sync supplies a time, and the volcano heartbeat check is skipped
	/// while it does.
	/// </summary>
	public System.DateTime estimatedErruptionTime = System.DateTime.MaxValue;
	/// <summary>
	/// MaxValue means there is no current event, and UpdateEventTimer then falls back to
	/// nextEventStartTime.
	/// </summary>
	System.DateTime curEventEndTime = System.DateTime.MaxValue;
	System.DateTime nextEventStartTime = System.DateTime.MaxValue;

	public ClubEventStatus curEventStatus;
	public static ClubPerkVolcanoTimer Inst;

	ClubModel curClub;
	/// <summary>
	/// Limits the eruption alert and the forced sync to once per eruption; it is reset when a sync
	/// reports no eruption or when the player leaves the club.
	/// </summary>
	bool eruptionNotified;
	ClubMainScreenController clubMainScreenInst;

	#region Event<Event>
	public event System.Action onCurEventEnd;
	public event System.Action onNextEventStart;
	public event System.Action onNoCurAndNextEvent;
	public event System.Action<System.TimeSpan> onNextEventPlanned;
	public event System.Action<System.TimeSpan> onCurEventOngoing;
	#endregion

	void Awake()
	{
		// The first instance becomes the singleton and subscribes. A later duplicate only removes
		// its own component, so one set of handlers is registered.
		if (Inst == null)
		{
			Inst = this;

			ClubsOperationManager.Inst.onClubPerksSynced += OnSyncClub;
			ClubsOperationManager.Inst.onSuccessfullyCreatedClub += OnUpdateClub;
			ClubsOperationManager.Inst.onSuccessfullyJoinedClub += OnUpdateClub;
			ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub += OnUpdateClub;
			ClubsOperationManager.Inst.onSuccessfullyLeftClub += OnLeaveClub;
		}
		else
		{
			TPL.Error("Duplicated Volcano Timer!");
			Destroy(this);
		}
	}

	void OnDestroy()
	{
		// Only the registered singleton unsubscribes, so destroying a duplicate leaves the live
		// instance's handlers in place.
		if (Inst == this)
		{
			ClubsOperationManager.Inst.onClubPerksSynced -= OnSyncClub;
			ClubsOperationManager.Inst.onSuccessfullyCreatedClub -= OnUpdateClub;
			ClubsOperationManager.Inst.onSuccessfullyJoinedClub -= OnUpdateClub;
			ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub -= OnUpdateClub;
			ClubsOperationManager.Inst.onSuccessfullyLeftClub -= OnLeaveClub;

			Inst = null;
		}
	}

	// This function is called per 1 sec with heartbeat
	public void OnHeartBeatCheckVolcano()
	{
		if (curClub != null && ClubPerksCfgManager.Inst.CurrentEvent != null && estimatedErruptionTime != System.DateTime.MaxValue) // Only check for club TP
		{
			var curPerk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
			if (curPerk == null) { return; }
			// The flag is set before the sync so later ticks don't repeat it. If that sync comes
			// back through OnSyncClub, the flag is already set there, so no alert is started from
			// this path.
			if (!eruptionNotified && curPerk.IsVolcanoErupted())
			{
				eruptionNotified = true;
				// To simulate erruption animation on all device, do an immediate sync club perks
				ClubsOperationManager.Inst.SyncClubPerks(curClub.clubId, null, null, 0, 1, false, false);
			}
		}
	}

	// This function is called per 1 sec with heartbeat
	public void OnHeartBeatEventTimer()
	{
		if (curClub != null) // Only check for club TP
		{
			// The main club screen is loaded on first use and the timer update runs in the load
			// callback. Later ticks call it directly once the reference is cached.
			if (clubMainScreenInst == null)
			{
				ClubMainScreenController.LoadAndCall((ClubMainScreenController inst) =>
				{
					clubMainScreenInst = inst;
					UpdateEventTimer();
				}, false, false);
			}
			else
			{
				UpdateEventTimer();
			}
		}
	}

	/// <summary>
	/// Refresh runs when a club arrives or when a present club is replaced by null. curClub is
	/// assigned after Refresh, which doesn't read it.
	/// </summary>
	public void OnUpdateClub(ClubModel club_)
	{
		if (club_ == null)
		{
			if (curClub != null)
			{
				Refresh();
			}
		}
		else
		{
			Refresh();
		}

		curClub = club_;
	}

	/// <summary>
	/// Clears all club state, so both heartbeat methods do nothing until a club is set again.
	/// </summary>
	public void OnLeaveClub(ClubModel club_)
	{
		curClub = null;
		estimatedErruptionTime = System.DateTime.MaxValue;
		eruptionNotified = false;

		Refresh();
	}

	/// <summary>
	/// A null perk set clears the eruption estimate but leaves eruptionNotified as it was.
	/// </summary>
	public void OnSyncClub(ClubPerksModel perks)
	{
		if (perks == null)
		{
			estimatedErruptionTime = System.DateTime.MaxValue;
			return;
		}

		estimatedErruptionTime = perks.EstimatedEruptionTime;

		// Notify erruption
		var erupted = perks.IsVolcanoErupted();
		if (!eruptionNotified && erupted)
		{
			eruptionNotified = true;
			// The alert runs inside a sequence on this object and waits until the game intro
			// finishes and the island is idle.
			UpdateMgr.Inst.StartSequence(this.gameObject, DoNotifyUserVolcanoEruption(), SequenceType.Normal, true);
		}
		else if (eruptionNotified && !erupted)
		{
			// When a later sync reports no eruption, the flag clears so the next eruption is
			// announced again.
			eruptionNotified = false;
		}
	}

	/// <summary>
	/// Picks a status from the cached times. With a current event it reports the time left until
	/// its end. Without one it reports the time until the next start, or NO_EVENT when neither is
	/// set. For example, a nextEventStartTime 90 seconds ahead raises onNextEventPlanned with
	/// 00:01:30 on that tick.
	/// </summary>
	void UpdateEventTimer()
	{
		if (curEventEndTime == System.DateTime.MaxValue)
		{
			if (nextEventStartTime != System.DateTime.MaxValue)
			{
				System.TimeSpan remaining = nextEventStartTime - CurrentTime.Now();

				if (remaining.Ticks > 0)
				{
					curEventStatus = ClubEventStatus.NEXT_EVENT_SCHEDULED;
					onNextEventPlanned?.Invoke(remaining);
				}
				else
				{
					// Once the start time passes, the times are reloaded from config.
					// onNextEventStart fires only on the tick that changes the status to
					// EVENT_ONGOING.
					Refresh();

					if (curEventStatus != ClubEventStatus.EVENT_ONGOING)
					{
						curEventStatus = ClubEventStatus.EVENT_ONGOING;
						onNextEventStart?.Invoke();
					}
				}
			}
			else
			{
				curEventStatus = ClubEventStatus.NO_EVENT;
				onNoCurAndNextEvent?.Invoke();
			}
		}
		else
		{
			System.TimeSpan remaining = curEventEndTime - CurrentTime.Now();

			if (remaining.Ticks > 0)
			{
				curEventStatus = ClubEventStatus.EVENT_ONGOING;
				onCurEventOngoing?.Invoke(remaining);
			}
			else
			{
				// On expiry the times are reloaded. The status guard stops onCurEventEnd from
				// firing again on later ticks while config still reports the ended event.
				Refresh();

				if (curEventStatus != ClubEventStatus.EVENT_ENDS)
				{
					curEventStatus = ClubEventStatus.EVENT_ENDS;
					onCurEventEnd?.Invoke();
				}
			}
		}
	}

	/// <summary>
	/// Copies event times from ClubPerksCfgManager and uses MaxValue for any event it doesn't have.
	/// </summary>
	void Refresh()
	{
		var curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
		if (curEvent != null)
		{
			curEventEndTime = ClubPerksCfgManager.Inst.ParseEventTime(curEvent.endTime);
		}
		else
		{
			curEventEndTime = System.DateTime.MaxValue;
		}

		var nextEvent = ClubPerksCfgManager.Inst.NextEvent;
		if (nextEvent != null)
		{
			nextEventStartTime = ClubPerksCfgManager.Inst.ParseEventTime(nextEvent.startTime);
		}
		else
		{
			nextEventStartTime = System.DateTime.MaxValue;
		}
	}


	/// <summary>
	/// Polls every frame until the intro is done and the island controller is idle, then shows the
	/// eruption alert.
	/// </summary>
	System.Collections.IEnumerator DoNotifyUserVolcanoEruption()
	{
		while (TriPeaks.Inst == null || !TriPeaks.Inst.introDone)
			yield return null;

		while (IslandController.CurrentController == null || !IslandController.CurrentController.IsIdle())
			yield return null;

		GenericDialog.Inst.Alert(
			ClubsText.PERK_VOLCANO_ERUPTION_TITLE,
			ClubsText.PERK_VOLCANO_ERUPTION,
			"OK",
			null,
			Ixviro.V1_1.DialogType.ALERT);
	}
}
