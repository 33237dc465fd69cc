/*
 * Keeps a synced, per-player record of one campaign's activations, stored by
 * DIPSCampaignPlayerData under the campaign id. Activate stamps a fresh instance id and offer end
 * time, then updates the lifetime and daily counters. DIPSCampaign's eligibility checks read these
 * back through GetCampaignCooldown and HasReachedDailyCap.
 */
using System;
using UnityEngine;

public class DIPSCampaignInstanceData : SyncClassBaseData, IComparable<DIPSCampaignInstanceData>
{
    /// <summary>
    /// Config lookup cache filled by GetCampaignData.
    /// </summary>
    private DIPSCampaign cachedCampaignData;

    public SyncPrimitiveData<string> campaignId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> campaignInstanceId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<long> offerOverTime = new SyncPrimitiveData<long>();
	public SyncIntData numActivations = new SyncIntData();
	public SyncPrimitiveData<bool> isActivationCapped = new SyncPrimitiveData<bool>();
	public SyncPrimitiveData<bool> isSeenInNews = new SyncPrimitiveData<bool>();
	public SyncPrimitiveData<int> lastDayNumActive = new SyncPrimitiveData<int>();
	public SyncPrimitiveData<int> numActivatesToday = new SyncPrimitiveData<int>();

	/// <summary>
	/// The daily counter resets when the stored day-of-month differs from today's local day.
	/// Example: stored 14 and activated on the 15th, the counter goes to 0 and then to 1.
	/// </summary>
	public void Activate(int duration, bool useActivationCap)
	{
		//Start campaign
		campaignInstanceId.Data = Guid.NewGuid().ToString();
		offerOverTime.Data = CurrentTime.CurrentSecond + duration;

		//Increase numActivations
		numActivations.ApplyDelta(1);

		//Mark campaign as activated using activation cap
		isActivationCapped.Data = useActivationCap;
		
		//Keep track of daily activation
		var dtNow = CurrentTime.Now();
		var localHour = dtNow.ToLocalTime().Day;
		var lastActiveDay = lastDayNumActive.Data;
		if (localHour != lastActiveDay)
		{
			lastDayNumActive.Data = localHour;
			numActivatesToday.Data = 0;
		}

		numActivatesToday.Data += 1;
	}

	/// <summary>
	/// On any day other than the stored one, the cap counts as not reached, because the counter
	/// belongs to an earlier day.
	/// </summary>
	public bool HasReachedDailyCap(int dailyCap)
	{
		var dtNow = CurrentTime.Now();
		var localHour = dtNow.ToLocalTime().Day;
		var lastActiveDay = lastDayNumActive.Data;

		return (localHour == lastActiveDay ? numActivatesToday.Data >= dailyCap : false);
	}
	
	/// <summary>
	/// Negative once the offer has ended.
	/// </summary>
	public long GetSecondsLeft()
	{
		return offerOverTime.Data - CurrentTime.CurrentSecond;
	}

	/// <summary>
	/// Only campaigns with a positive duration can be active.
	/// </summary>
	public bool IsActive()
	{
		var campaignData = GetCampaignData();
		if (campaignData == null)
		{
			return false;
		}

		var isExpiring = campaignData.duration > 0;
		return isExpiring && GetSecondsLeft() > 0;
	}

	/// <summary>
	/// Counts the cooldown from the offer end time, not from activation. Returns 0 when the
	/// campaign config is missing, which passes the cooldown check.
	/// </summary>
	public long GetCampaignCooldown()
	{
		var cpData = GetCampaignData();
		if (cpData != null)
		{
			var activeTime = (CurrentTime.CurrentSecond - offerOverTime.Data);
			var secondsSinceLastTimeCampaignStartedShowing = cpData.cooldown - activeTime;
			return secondsSinceLastTimeCampaignStartedShowing;
		}

		return 0;
	}

	/// <summary>
	/// Queried again while the cache is null or holds a campaign without an id.
	/// </summary>
	public DIPSCampaign GetCampaignData()
	{
		if (cachedCampaignData == null || cachedCampaignData.campaignId == null)
		{
			cachedCampaignData = DIPSCfg.Inst.GetCampaignByID(campaignId.Data);
		}

		return cachedCampaignData;
	}

	/// <summary>
	/// Orders the latest offer end first; a null other compares as equal.
	/// </summary>
	public int CompareTo(DIPSCampaignInstanceData other)
	{
		if (other == null)
		{
			return 0;
		}
			
		var otherTime = other.offerOverTime.Data;
		var thisTime = offerOverTime.Data;

		if (thisTime > otherTime)
		{
			return -1;
		}
		else if (thisTime < otherTime)
		{
			return 1;
		}

		return 0;
	}
}
