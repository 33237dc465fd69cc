/*
 * Asset holding all campaign definitions plus the global limits, reached through TripeaksGlobals.
 * Trigger applies the global cooldown, then offers the trigger to campaigns in priority order
 * until one returns a handle. The inbox path runs the same eligibility checks in inbox mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class DIPSCfg : ScriptableObject
{
	public DIPSCampaign[] campaigns;
	public string[] activeCampaignIds;
	public int globalCooldownInSeconds;
	public int maxInboxItems;

	public static DIPSCfg Inst
	{
		get { return TripeaksGlobals.Inst.dipsCfg; }
	}

	/// <summary>
	/// Keeps only fully eligible campaigns, so activation-maxed ones are left out of the inbox.
	/// </summary>
	public List<DIPSCampaign> GetEligibleCampaignsForInbox()
	{
		var sortedList = new List<DIPSCampaign>(campaigns);
		sortedList.Sort();

		var validCampaigns = new List<DIPSCampaign>();
		
		foreach (var campaign in sortedList)
		{
			var eligibility = campaign.CheckEligible(string.Empty, string.Empty, true);
			if (eligibility == DIPSCampaign.Eligibility.Eligible)
			{
				validCampaigns.Add(campaign);
			}
		}
		
		return validCampaigns;
	}

	/// <summary>
	/// The cooldown check is inclusive. With globalCooldownInSeconds 60, a trigger exactly 60
	/// seconds after the last activation is refused and one at 61 seconds proceeds. Campaigns that
	/// return null are passed over.
	/// </summary>
	public DIPSCampaign.DipsHandle Trigger(DIPSTriggerType triggerType, string triggerValue = "",
		string campaignId = "", bool ignoreGlobalCooldown = false)
	{
		var instCfg = DIPSCfg.Inst;
		
		if (!ignoreGlobalCooldown)
		{
			var elapsedTimeSinceLastActivation = GetSecondsSinceLastActivation();
			if (instCfg.globalCooldownInSeconds >= elapsedTimeSinceLastActivation)
			{
				return null;
			}
		}

		var sortedList = new List<DIPSCampaign>(campaigns);
		sortedList.Sort();

		foreach (var campaign in sortedList)
		{
			var popupHandle = campaign.Trigger(triggerType, triggerValue, campaignId);
			if (popupHandle != null)
			{
				return popupHandle;
			}
		}
		
		return null;
	}

	public long GetSecondsSinceLastActivation()
	{
		var dipsCampaignData = DIPSCampaignPlayerData.Inst;
		var elapsedTimeSinceLastActivation = CurrentTime.CurrentSecond - dipsCampaignData.lastCampaignActivationTime.Data;
		return elapsedTimeSinceLastActivation;
	}

	public DIPSCampaign GetCampaignByID(string campaignId)
	{
		foreach (var campaign in campaigns)
		{
			if (campaignId == campaign.campaignId)
			{
				return campaign;
			}
		}

		return null;
	}

	/// <summary>
	/// Campaigns not listed in activeCampaignIds are ineligible regardless of their other settings.
	/// </summary>
	public bool IsActiveCampaign(string campaignId)
	{
		return activeCampaignIds.IndexOf(campaignId) >= 0;
	}
}
