/*
 * Keeps the synced player store of campaign history: DIPSCampaignInstanceData records keyed by
 * campaign id, plus the second of the most recent activation. DIPSCampaign looks up or creates
 * records here when checking eligibility and triggering, and flushes after each activation.
 * GetOfferByProductId maps a product id back to the campaign whose popup config lists it.
 */
using System.Collections.Generic;

public class DIPSCampaignPlayerData : SyncDataPlayerNamespace
{
	/// <summary>
	/// Pairs an offer item with the campaign record whose popup config supplied it.
	/// </summary>
	public class DIPSOffer
	{
		public DIPSCampaignInstanceData campaignInstance;
		public IDIPSOfferItem offerItem;

		public DIPSOffer(DIPSCampaignInstanceData _campaignInstance, IDIPSOfferItem _offerItem)
		{
			campaignInstance = _campaignInstance;
			offerItem = _offerItem;
		}
	}
	
	public SyncPrimitiveData<long> lastCampaignActivationTime = new SyncPrimitiveData<long>();
	public SyncDictData campaigns = new SyncDictData();

	private static DIPSCampaignPlayerData inst;

	/// <summary>
	/// Loaded lazily from GamePrefs on first access; if loading yields null, the next access tries
	/// again.
	/// </summary>
	public static DIPSCampaignPlayerData Inst
	{
		get
		{
			if (inst == null)
			{
				GamePrefs.Load(ref inst);
				if (inst != null)
				{
					inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
					inst.PostDeserialization();
				}
			}

			return inst;
		}
	}

	private void HandleonSyncServerDataComplete()
	{
	}
	
	/// <summary>
	/// Adds the record under campaignId without checking for an existing key. Callers look it up
	/// first, as TriggerPopup does.
	/// </summary>
	public DIPSCampaignInstanceData CreateCampaign(string campaignId)
	{
		var campaignInstance = new DIPSCampaignInstanceData();
		campaignInstance.campaignId.Data = campaignId;
		campaigns.Add(campaignId, campaignInstance);
		return campaignInstance;
	}
	
	public DIPSCampaignInstanceData GetByCampaignId(string campaignId)
	{
		return campaigns.Contains(campaignId) ? campaigns[campaignId] as DIPSCampaignInstanceData : null;
	}
	
	/// <summary>
	/// Returns null until the network sync finishes. After that it returns the first record, in key
	/// order, whose offer is still running.
	/// </summary>
	public DIPSCampaignInstanceData GetActiveCampaign()
	{
		if (!GAENetworkUtil.Inst.IsSynced)
		{
			return null;
		}

		var keys = campaigns.Keys;
		foreach (var key in keys)
		{
			var campaignData = campaigns[key] as DIPSCampaignInstanceData;
			if (campaignData.IsActive())
			{
				return campaignData;
			}
		}

		return null;
	}

	/// <summary>
	/// Looks at every stored record, latest offer end first. Returns the first one whose popup
	/// config has an item for productId; records without a campaign config or popup config are
	/// skipped.
	/// </summary>
	public DIPSOffer GetOfferByProductId(string productId)
	{
		var keys = campaigns.Keys;
		var activeCampaignDatas = new List<DIPSCampaignInstanceData>();
		foreach (var key in keys)
		{
			var campaignData = campaigns[key] as DIPSCampaignInstanceData;
			activeCampaignDatas.Add(campaignData);
		}

		if (activeCampaignDatas.Count == 0)
		{
			return null;
		}

		activeCampaignDatas.Sort();
		
		foreach (var campaignData in activeCampaignDatas)
		{
			var dipsCampaign = campaignData.GetCampaignData();
			if (dipsCampaign == null)
			{
				continue;
			}
			
			var popupCfg = dipsCampaign.GetPopupCfg(campaignData.isActivationCapped.Data);
			if (popupCfg == null)
			{
				continue;
			}

			var offerItem = popupCfg.GetOfferByProductId(productId);
			if (offerItem == null)
			{
				continue;
			}

			return new DIPSOffer(campaignData, offerItem);
		}

		return null;
	}
}
