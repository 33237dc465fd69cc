/*
 * Shows promotional campaigns as news entries in the inbox and tracks which of them the player has
 * seen. All three methods take the same eligible campaign list and skip entries that are null or
 * not flagged showInInbox. Per-campaign player records are created on demand and flushed at most
 * once per call. Marking items as seen is separate from building them, so the unseen count stays
 * up until MarkInboxNewsItemsAsSeen runs.
 */
using UnityEngine;

public class InboxNewsManager
{
	static InboxNewsManager inst;
	/// <summary>
	/// Created lazily on first access.
	/// </summary>
	public static InboxNewsManager Inst
	{
		get 
		{
			if (null == inst)
			{
				inst = new InboxNewsManager();
			}

			return inst;
		}
	}

	public void CreateInboxNewsItems()
	{
		var campaignList = DIPSCfg.Inst.GetEligibleCampaignsForInbox();
		if (campaignList != null)
		{
			foreach (var campaign in campaignList)
			{
				if (campaign != null && campaign.showInInbox)
				{
					GameObject item = InboxManager.Inst.GetInboxListItem();
					InboxListItemUIController ctrl = item.GetComponent<InboxListItemUIController>();
					ctrl.InitializeNews(campaign.campaignId);
				}
			}
		}
	}

	public void MarkInboxNewsItemsAsSeen()
	{
		var campaignList = DIPSCfg.Inst.GetEligibleCampaignsForInbox();
		if (campaignList != null)
		{
			bool requireFlush = false;
			foreach (var campaign in campaignList)
			{
				if (campaign != null && campaign.showInInbox)
				{
					requireFlush = true;
					var campaignData = DIPSCampaignPlayerData.Inst.GetByCampaignId(campaign.campaignId);
					if (campaignData == null)
					{
						campaignData = DIPSCampaignPlayerData.Inst.CreateCampaign(campaign.campaignId);
					}
					campaignData.isSeenInNews.Data = true;
				}
			}

			if (requireFlush)
			{
				DIPSCampaignPlayerData.Inst.Flush();
			}
		}
	}

	/// <summary>
	/// Returns zero when news is turned off in the inbox config. Campaign records are created here
	/// when missing and flushed only if at least one was created; records that already existed are
	/// only read.
	/// </summary>
	public int GetInboxNewsCount()
	{
		if (!InboxCfg.Inst.isAllowNews)
		{
			return 0;
		}

		int count = 0;
		var campaignList = DIPSCfg.Inst.GetEligibleCampaignsForInbox();
		if (campaignList != null)
		{
			bool requireFlush = false;
			foreach (var campaign in campaignList)
			{
				if (campaign != null && campaign.showInInbox)
				{
					var campaignData = DIPSCampaignPlayerData.Inst.GetByCampaignId(campaign.campaignId);
					if (campaignData == null)
					{
						campaignData = DIPSCampaignPlayerData.Inst.CreateCampaign(campaign.campaignId);
						requireFlush = true;
					}

					if (!campaignData.isSeenInNews.Data)
					{
						count += 1;
					}
				}
			}
			if (requireFlush)
			{
				DIPSCampaignPlayerData.Inst.Flush();
			}
			return count;
		}
		return 0;

	}
}
