/*
 * Persisted progress of one collection goal, linked to its static definition by id through
 * CollectionDataDB. AddProgress advances the counter and sends progress or completion analytics.
 * Once Current reaches the static target it also sets isComplete and fires the shared
 * OnGoalComplete hook, then optionally flushes CollectionSyncNamespace. The pop-up and page-view
 * flags are set separately by the UI.
 */
using UnityEngine;
using System;

public abstract class CollectionGoalSyncData : SyncClassBaseData
{
	/// <summary>
	/// Static, so a single subscriber list is shared by every goal; AddProgress invokes it when any
	/// goal completes.
	/// </summary>
	public static Delegates.Action OnGoalComplete;

	public abstract System.Type GetStaticDataType();

	public SyncPrimitiveData<string>	id = new SyncPrimitiveData<string>();
	public SyncIntData					current = new SyncIntData();
	public SyncBoolData					isComplete = new SyncBoolData();
	public SyncBoolData					isShownInPopUp = new SyncBoolData();
	public SyncBoolData 				isViewedOnPage = new SyncBoolData();

	protected CollectionGoalSyncData() {}

	public void _DEBUG_FXN_RESET_GOAL()
	{
		// Subtracting Current zeroes the counter through the delta API, and the three flags are
		// forced back to false with _FORCE_CHANGE_VALUE.
		this.current.ApplyDelta(-this.Current);
		this.isComplete._FORCE_CHANGE_VALUE(false);
		this.isShownInPopUp._FORCE_CHANGE_VALUE(false);
		this.isViewedOnPage._FORCE_CHANGE_VALUE(false);
	}

	public virtual void Initialize(CollectionGoalBaseData goalData)
	{
		id.Data = goalData.id;
		// Applying the negated current value resets progress to zero.
		current.ApplyDelta(-(this.current.Data));
	}

	public virtual void AddProgress(int progressDelta, bool flush = true)
	{
		// Progress is ignored while the portrait collection is disabled or the goal is already
		// complete, so a finished goal never fires OnGoalComplete again from here.
		if (CollectionDataDB.Inst.PORTRAIT_COLLECTION_ENABLED && !isComplete.Enabled)
		{
			current.ApplyDelta(progressDelta);
			// Target looks up the static definition on each read, so it is read once here for the
			// comparison and both analytics calls.
			int target = Target;
			if (Current >= target)
			{
				// Complete the goal!
				this.isComplete.Enabled = true;
				if (OnGoalComplete != null)
				{
					OnGoalComplete();
				}

				TripeaksAnalyticsV2.SendUIEvent(
					screenId:		"portrait",
					elementId:		"complete",
					elementText:	this.id.Data,
					elementValue:	string.Empty,
					elementStage:	string.Empty,
					progressCurrent:		Current,
					progressTotal:			target
				);
			}
			else
			{
				TripeaksAnalyticsV2.SendUIEvent(
					screenId:		"portrait",
					elementId:		"progress",
					elementText:	this.id.Data,
					elementValue:	string.Empty,
					elementStage:	string.Empty,
					progressCurrent:		Current,
					progressTotal:			target
				);
			}

			// With flush false the change stays unflushed in CollectionSyncNamespace until some
			// later Flush call.
			if (flush == true)
			{
				CollectionSyncNamespace.Inst.Flush();
			}
		}
	}

	public CollectionGoalBaseData GetGoalBaseData()
	{
		CollectionGoalBaseData goalBaseData = CollectionDataDB.Inst.GetGoalById(this.id.Data);
		if (goalBaseData == null)
		{
			TPL.Warn("Can't find static data for goal id!");
			return null;
		}

		return goalBaseData;
	}

	public bool IsComplete()
	{
		// The stored flag can be set here when Current already meets Target; that path fires no
		// OnGoalComplete, sends no analytics and does not flush.
		if (Current >= Target)
		{
			this.isComplete.Enabled = true;
		}

		return this.isComplete.Enabled;
	}

	public virtual bool IsShownInPopUp()
	{
		return this.isShownInPopUp.Enabled;
	}

	public bool IsViewedOnPage()
	{
		return this.isViewedOnPage.Enabled;
	}

	public void MarkAsShownInPopUp()
	{
		this.isShownInPopUp.Enabled = true;

		TripeaksAnalyticsV2.SendUIEvent(
			screenId:		"portrait",
			elementId:		"portrait_unlock_show",
			elementText:	this.id.Data
		);
	}

	public void MarkAsViewedOnPage()
	{
		this.isViewedOnPage.Enabled = true;
	}

	public string Id
	{
		get { return id.Data; }
	}

	public int Current
	{
		get { return current.Data; }
	}

	public virtual int Target
	{
		get
		{
			return GetGoalBaseData().target;
		}
	}

	public virtual string StatusText
	{
		get
		{
			return Current.ToString() + "/" + Target.ToString();
		}
	}

	public virtual float PercentComplete
	{
		get
		{
			// A target of zero or less counts as fully complete. For example, 3 of 4 gives 0.75,
			// and the result exceeds 1 when Current overshoots.
			return (Target > 0 ? (float) Current / (float) Target : 1f);
		}
	}
}
