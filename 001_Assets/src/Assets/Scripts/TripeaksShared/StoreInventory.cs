/*
 * Keeps the player's store inventory in sync fields of a lazily loaded singleton namespace: single
 * counters for gems, wilds, volcanoes, medallions, entry tickets and red-star boosters, plus
 * counters keyed by id for boosters, gift boxes, VIP passes, freeplay timers and tribute timers.
 * Every Apply*Delta method takes the same path: change the field, refresh a HUD group for some
 * counters, call Flush by default to post to the server and save locally, and send an inventory
 * analytics event only when a source is given. After each server sync completes, recovered wild
 * purchases are applied and a snapshot of the inventory is reported at most once a day.
 * TripeaksSyncNamespaces collects this singleton and the other namespace singletons so they can be
 * fetched or cleared together.
 */
using System.Collections.Generic;
using Raltero.NetworkPlus;
using UnityEngine;

/// <summary>
/// The names of the SyncBaseData fields matter. The base class reflects over them to build post
/// data keyed by field name, and it matches server json keys back to fields by those names.
/// Renaming a field therefore changes what is sent and what is restored.
/// </summary>
public class StoreInventory : SyncDataPlayerNamespace
{
    private static StoreInventory inst;
    /// <summary>
    /// Loads the stored instance on first access, and only then attaches the sync-complete handler
    /// and runs PostDeserialization. Later accesses return the same object.
    /// </summary>
    public static StoreInventory Inst
    {
        get{              
            if (inst == null)
            {
                // The next two lines dereference inst, so Load is expected to leave it set.
                GamePrefs.Load<StoreInventory>(ref inst);
				inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                // Must follow the load: it makes this namespace the observer of every SyncBaseData
                // field it holds.
                inst.PostDeserialization();
            }
            return inst;
        }
    }
	
	public void HandleonSyncServerDataComplete()
	{
		int wildsToPlace = PurchaseRecovery.CheckAndClearWild();
		if (wildsToPlace != 0)
        {
            ApplyWildDelta(wildsToPlace, AnalyticsConstants.Inventory.SOURCE_RECOVERED, false);
        }

		// This is called on every sync, but the day check inside limits it to sending at most once
		// per day.
		ReportAnalyticsInventoryState();
	}

	//gem!!
	public SyncIntData gemCount = new SyncIntData();
	/// <summary>
	/// Receives the gem total after the change, not the delta. Gems are the only counter here with
	/// such a callback.
	/// </summary>
	public static Delegates.Action<int> OnUpdateGemCount;
    /// <summary>
    /// A zero delta returns at once, so nothing is flushed, reported or raised. Pass needFlush_
    /// false to batch several changes before one later Flush. The analytics event carries the delta
    /// and the counter's value after ApplyDelta.
    /// </summary>
    public void ApplyGemDelta(int delta_, string source_=null, bool needFlush_=true, string poiSessionId_ = "", string sourceId = null)
    {
		if (delta_ == 0)
		{
			return;
		}
        gemCount.ApplyDelta(delta_);
        if (needFlush_)
        {
            Flush();
        }
        if (source_ != null)
        {
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_GEM,
			                                       delta_,
			                                       source_,
			                                       poiSessionId_,
			                                       gemCount.Data, 
			                                       sourceId);
        }
        if (OnUpdateGemCount != null)
        {
            OnUpdateGemCount(gemCount.Data);
        }
    }

    //wildcards!!
    public SyncIntData wildCount = new SyncIntData();
	/// <summary>
	/// Follows the same order as gems, but refreshes the bottom HUD wild group right after the
	/// change and before any flush. This touches HudBottomController.Inst even when it is called
	/// from the sync handler.
	/// </summary>
	public void ApplyWildDelta(int delta_, string source_=null, bool needFlush_=true, string poiSessionId_ = "", string sourceId = null)
    {
		if (delta_ == 0)
		{
			return;
		}
        wildCount.ApplyDelta(delta_);
        HudBottomController.Inst.wildGrp.Refresh();

        if (needFlush_)
        {
            Flush();
        }
        
        if (source_ != null)
        {
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_WILD,
			                                       delta_,
			                                       source_,
			                                       poiSessionId_,
			                                       wildCount.Data,
			                                       sourceId);
        }
    }

    public SyncIntData volcanoCount = new SyncIntData();
    /// <summary>
    /// Same path as wilds, refreshing the HUD volcano group instead.
    /// </summary>
    public void ApplyVolcanoDelta(int delta_, string source_ = null, bool needFlush_ = true, string poiSessionId_ = "", string sourceId = null)
    {
        if (delta_ == 0)
        {
            return;
        }
        volcanoCount.ApplyDelta(delta_);
        HudBottomController.Inst.volcanoGrp.Refresh();

        if (needFlush_)
        {
            Flush();
        }

        if (source_ != null)
        {
            TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_VOLCANO,
                                                   delta_,
                                                   source_,
                                                   poiSessionId_,
                                                   volcanoCount.Data,
                                                   sourceId);
        }
    }

    //medallions!!
    public SyncIntData tsMedallionCount = new SyncIntData();
    /// <summary>
    /// There is no HUD refresh or callback here; the change is only persisted and reported.
    /// </summary>
    public void ApplyMedallionDelta(int delta_, string source_ = null, bool needFlush_ = true, string poiSessionId_ = "", string sourceId = null)
    {
        if (delta_ == 0) {
			return;
        }
        tsMedallionCount.ApplyDelta(delta_);
        if (needFlush_) {
            Flush();
        }

		if (source_ != null) {
	        TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_MEDALLION,
	                                               delta_,
	                                               source_,
	                                               poiSessionId_,
	                                               tsMedallionCount.Data,
												   sourceId);
		}
    }

    //entry tickets!!
    public SyncIntData entryTicketCount = new SyncIntData();
    /// <summary>
    /// This counter has no zero-delta guard. A zero delta still calls ApplyDelta, flushes by
    /// default, and sends an event when a source is given. Red-star boosters below behave the same
    /// way.
    /// </summary>
    public void ApplyEntryTicketDelta(int delta_, string source_ = null, bool needFlush_ = true, string poiSessionId_ = "", string sourceId = null)
    {
        entryTicketCount.ApplyDelta(delta_);
        if (needFlush_) {
            Flush();
        }
		
		if (source_ != null) {
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_ENTRY_TICKET,
			                                       delta_,
			                                       source_,
			                                       poiSessionId_,
			                                       entryTicketCount.Data,
												   sourceId);
		}
    }

	//rsb!!
	public SyncIntData rsbCount = new SyncIntData();
	public void ApplyRsbDelta(int delta_, string source_=null, bool needFlush_=true, string poiSessionId_ = "", string sourceId = null)
    {
		rsbCount.ApplyDelta(delta_);
        if (needFlush_)
        {
            Flush();
        }

        if (source_ != null)
        {
            TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_REDSTAR_BOOSTER,
                                                   delta_,
                                                   source_,
                                                   poiSessionId_,
                                                   rsbCount.Data,
                                                   sourceId);
        }
    }
	public int GetRsbCount()
	{
		return rsbCount.Data;
	}

	//boosters!!
	public SyncDictData boosters = new SyncDictData();
	/// <summary>
	/// A null or empty id does nothing. An unknown id gets a new counter added to the dictionary
	/// before the delta is applied, so the first grant of 2 of a new booster creates the entry and
	/// then applies 2. Zero deltas are not skipped, so a zero delta can still create an entry. The
	/// event also carries the booster id.
	/// </summary>
	public void ApplyBoosterDelta(string booster, int delta_, string source_ = null, bool needFlush_ = true, string poiSessionId_ = "", string sourceId = null)
	{
		if (string.IsNullOrEmpty(booster))
		{
			return;
		}

		SyncIntData iBoosterData;
		if (!boosters.Contains(booster))
		{
			iBoosterData = new SyncIntData();
			boosters.Add(booster, iBoosterData);
		}
		else
		{
			// The cast requires every value stored in this dictionary to be a SyncIntData.
			iBoosterData = (SyncIntData)boosters[booster];
		}
		iBoosterData.ApplyDelta(delta_);

		if (needFlush_)
		{
			Flush();
		}

		if (source_ != null)
		{
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_BOOSTER,
			                                       delta_,
			                                       source_,
			                                       poiSessionId_,
			                                       iBoosterData.Data,
												   sourceId,
												   booster);
		}
	}

	/// <summary>
	/// Returns 0 for a null or empty id and for an id never granted, so an absent booster cannot be
	/// told apart from one used down to zero.
	/// </summary>
	public int GetBoosterCount(string booster)
	{
		int boosterCount = 0;
		if (string.IsNullOrEmpty(booster))
		{
			return boosterCount;
		}

		if (boosters.Contains(booster))
		{
			SyncIntData iBooster = (SyncIntData)boosters[booster];
			boosterCount = iBooster.Data;
		}

		return boosterCount;
	}

    //giftBoxes!!
    public SyncDictData giftboxes = new SyncDictData();
    /// <summary>
    /// Same create-on-first-use path as boosters, keyed by gift box id.
    /// </summary>
    public void ApplyGiftBoxDelta(string giftboxId, int delta_, string source_ = null, bool needFlush_ = true, string poiSessionId_ = "", string sourceId = null)
    {
        if (string.IsNullOrEmpty(giftboxId))
        {
            return;
        }
        SyncIntData iGiftboxData;
        if (!giftboxes.Contains(giftboxId))
        {
            iGiftboxData = new SyncIntData();
            giftboxes.Add(giftboxId, iGiftboxData);
        }
        else
        {
            iGiftboxData = (SyncIntData)giftboxes[giftboxId];
        }
        iGiftboxData.ApplyDelta(delta_);

        if (needFlush_)
        {
            Flush();
        }

        if (source_ != null)
        {
            TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_GIFTBOX,
                                                   delta_,
                                                   source_,
                                                   poiSessionId_,
                                                   iGiftboxData.Data,
                                                   sourceId,
                                                   giftboxId);
        }
    }

    public int GetGiftboxCount(string giftboxId)
    {
        int giftboxCount = 0;
        if (string.IsNullOrEmpty(giftboxId))
        {
            return giftboxCount;
        }

        if (giftboxes.Contains(giftboxId))
        {
            SyncIntData iGiftbox = (SyncIntData)giftboxes[giftboxId];
            giftboxCount = iGiftbox.Data;
        }

        return giftboxCount;
    }

	//VIPPasses
	public SyncDictData vipPasses = new SyncDictData();
	/// <summary>
	/// Same path as boosters, but the event has no session id. It reads the count through
	/// GetVIPPassesCount, which finds the entry because it was just ensured above.
	/// </summary>
	public void ApplyVIPPassDelta(string passID, int delta, string source = null, bool needFlush = true, string sourceId = null)
	{
		if (string.IsNullOrEmpty(passID))
		{
			return;
		}
		
		SyncIntData iPassData;
		if (!vipPasses.Contains(passID))
		{
			iPassData = new SyncIntData();
			vipPasses.Add(passID, iPassData);
		}
		else
		{
			iPassData = (SyncIntData)vipPasses[passID];
		}
		iPassData.ApplyDelta(delta);
		
		if (needFlush)
		{
			Flush();
		}
		
		if (source != null)
		{
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_VIPPASS,
			                                       delta,
			                                       source,
			                                       null,
			                                       GetVIPPassesCount(passID),
												   sourceId,
												   passID);
		}
	}
	
	/// <summary>
	/// Unlike the other lookups, a null or empty id or an unknown pass gives -1 rather than 0. So
	/// -1 means there is no entry, while 0 means an entry that holds zero.
	/// </summary>
	public int GetVIPPassesCount(string passID)
	{
		if (string.IsNullOrEmpty(passID))
		{
			return -1;
		}
		
		if (vipPasses.Contains(passID))
		{
			SyncIntData passData = (SyncIntData)vipPasses[passID];
			return passData.Data;
		}
		return -1;
	}

	//Freeplay Timers!!
	public SyncDictData freeplayTimers = new SyncDictData();
	/// <summary>
	/// Timers are kept as integer counters per timer id, using the same create-on-first-use path.
	/// The event carries no session id.
	/// </summary>
	public void ApplyFreeplayTimerDelta(string freeTimerId, int delta, string source = null, bool needFlush = true, string sourceId = null)
	{
		if (string.IsNullOrEmpty(freeTimerId))
		{
			return;
		}
		
		SyncIntData timerData;
		if (!freeplayTimers.Contains(freeTimerId))
		{
			timerData = new SyncIntData();
			freeplayTimers.Add(freeTimerId, timerData);
		}
		else 
		{
			timerData = (SyncIntData)freeplayTimers[freeTimerId];
		}
		timerData.ApplyDelta(delta);
		
		if (needFlush)
		{
			Flush();
		}
		
		if (source != null)
		{
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_FREEPLAY_TIMER,
			                                       delta,
			                                       source,
			                                       null,
			                                       timerData.Data,
												   sourceId,
												   freeTimerId);
		}
	}
	
	public int GetFreeplayTimerCount(string timerId)
	{
		int count = 0;
		if (string.IsNullOrEmpty(timerId))
		{
			return 0;
		}
		
		if (freeplayTimers.Contains(timerId))
		{
			SyncIntData timerData = (SyncIntData)freeplayTimers[timerId];
			count = timerData.Data;
		}
		
		return count;
	}

	//Tribute Timer!!
	public SyncDictData tributeTimers = new SyncDictData();
	/// <summary>
	/// Same as freeplay timers, but tribute timers are not part of the daily snapshot below.
	/// </summary>
	public void ApplyTributeTimerDelta(string tributeTimerId, int delta, string source = null, bool needFlush = true, string sourceId = null)
	{
		if (string.IsNullOrEmpty(tributeTimerId))
		{
			return;
		}
		
		SyncIntData timerData;
		if (!tributeTimers.Contains(tributeTimerId))
		{
			timerData = new SyncIntData();
			tributeTimers.Add(tributeTimerId, timerData);
		}
		else 
		{
			timerData = (SyncIntData)tributeTimers[tributeTimerId];
		}
		timerData.ApplyDelta(delta);
		
		if (needFlush)
		{
			Flush();
		}
		
		if (source != null)
		{
			TripeaksAnalyticsV2.SendInventoryEvent(AnalyticsConstants.Inventory.ITEM_TRIBUTE_TIMER,
			                                       delta,
			                                       source,
			                                       null,
			                                       timerData.Data,
			                                       sourceId,
												   tributeTimerId);
		}
	}
	
	public int GetTributeTimerCount(string timerId)
	{
		int count = 0;
		if (string.IsNullOrEmpty(timerId))
		{
			return 0;
		}
		
		if (tributeTimers.Contains(timerId))
		{
			SyncIntData timerData = (SyncIntData)tributeTimers[timerId];
			count = timerData.Data;
		}
		
		return count;
	}

	/// <summary>
	/// Sends a snapshot of the counters at most once per day. The time is converted before its day
	/// of month is taken, and only that number (1 to 31) is kept in PlayerPrefs. GetInt gives 0 for
	/// a missing key, so the first run always reports. Example: stored 14 and today the 15th, so
	/// all events are sent and 15 is stored; a second call on the 15th sends nothing.
	/// </summary>
	public void ReportAnalyticsInventoryState()
	{
		System.DateTime now = CurrentTime.Now();
		now = TimeUtils.ConvertToPacificTime(now, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
		int curDay = now.Day;
		string playerPrefKey = "analytics_inventory_state_sent_day";
		int pvDay = PlayerPrefs.GetInt(playerPrefKey);
		
		if (pvDay != curDay)
		{
			TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_WILD, string.Empty, string.Empty, string.Empty, wildCount.Data);
			TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_REDSTAR_BOOSTER, string.Empty, string.Empty, string.Empty, rsbCount.Data);
			TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_ENTRY_TICKET, string.Empty, string.Empty, string.Empty, entryTicketCount.Data);
			TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_MEDALLION, string.Empty, string.Empty, string.Empty, tsMedallionCount.Data);
			TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_GEM, string.Empty, string.Empty, string.Empty, gemCount.Data);
            TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_VOLCANO, string.Empty, string.Empty, string.Empty, volcanoCount.Data);

			// Boosters are reported by walking every PowerUpType name rather than the dictionary
			// keys, so a type never granted is sent with count 0. The four types listed in the
			// switch are skipped.
			System.Array powerupTypes = System.Enum.GetValues(typeof(PowerUp.PowerUpType));
			foreach(PowerUp.PowerUpType eType in powerupTypes)
			{
				switch (eType)
				{
					case PowerUp.PowerUpType.None:
					case PowerUp.PowerUpType.PeekABoo:
					case PowerUp.PowerUpType.SneakPeek:
					case PowerUp.PowerUpType.AddTime:
						//ignore
						continue;
				}
				
				string powerUpId = eType.ToString();
				TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_BOOSTER, powerUpId, string.Empty, string.Empty, GetBoosterCount(powerUpId));
			}

			// Gift boxes follow the configured list. A configured box with no entry reports 0, and
			// stored ids that are not in the config are not reported.
			foreach (GiftBoxCfg giftCfg in GiftBoxDBCfg.Inst.giftboxes)
			{
				string giftboxId = giftCfg.giftboxId;
				TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_GIFTBOX, giftboxId, string.Empty, string.Empty, GetGiftboxCount(giftboxId));
			}

			// VIP passes and freeplay timers use the stored keys, so only ids that already have an
			// entry are reported.
			foreach (string vipPassId in vipPasses.Keys)
			{
				TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_VIPPASS, vipPassId, string.Empty, string.Empty, GetVIPPassesCount(vipPassId));
			}

			foreach (string freeplayTimerId in freeplayTimers.Keys)
			{
				TripeaksAnalyticsV2.SendUIEvent("inventory_state", AnalyticsConstants.Inventory.ITEM_FREEPLAY_TIMER, freeplayTimerId, string.Empty, string.Empty, GetFreeplayTimerCount(freeplayTimerId));
			}

			// Written only after all events are sent. If an exception is thrown partway through,
			// the day is not stored and the next call tries again.
			PlayerPrefs.SetInt(playerPrefKey, curDay);
		}
	}

}


/// <summary>
/// A fixed list of the sync namespace singletons. Reading each Inst may load it for the first time,
/// as the StoreInventory getter does.
/// </summary>
public static class TripeaksSyncNamespaces
{
	/// <summary>
	/// Builds a new list on every call, always with the same 15 entries in the same order.
	/// </summary>
	public static List<SyncDataNamespace> GetAllNamespaces()
	{
		List<SyncDataNamespace> arr = new List<SyncDataNamespace>();
		arr.Add(FlagInventory.Inst);
		arr.Add(StoreInventory.Inst);
		arr.Add(StarterPackInventory.Inst);
		arr.Add(AnalyticsNamespace.Inst);
		arr.Add(GoalSyncNamespace.Inst);
		arr.Add(DIPSCampaignPlayerData.Inst);
		arr.Add(ClubPerksTributeData.Inst);
		arr.Add(PoisTreasurePlayerData.Inst);
		arr.Add(TripeaksIAPSyncNamespace.Inst);
		arr.Add(CrossPromoRewardSync.Inst);
		arr.Add(GiftShopPurchaseData.Inst);
		arr.Add(VIPSyncNamespace.Inst);
		arr.Add(CollectionSyncNamespace.Inst);
		arr.Add(InboxSyncData.Inst);
		arr.Add(TimerSyncData.Inst);
		return arr;
	}
	
	/// <summary>
	/// Requests server data for every namespace in one Get call, passing the handler through.
	/// </summary>
	public static void SyncAll(Delegates.Action<bool, string> handler)
	{
		SyncDataNetwork.Inst.Get(GetAllNamespaces(), null, handler);
	}

	/// <summary>
	/// Same request, limited to a single namespace.
	/// </summary>
	public static void SyncName(SyncDataNamespace name, Delegates.Action<bool, string> handler)
	{
		List<SyncDataNamespace> arr = new List<SyncDataNamespace>() { name };
		SyncDataNetwork.Inst.Get(arr, null, handler);
	}

	/// <summary>
	/// Resets each namespace through ClearData. The base version of ClearData saves the emptied
	/// state locally and posts nothing.
	/// </summary>
	public static void ClearAll()
	{
		List<SyncDataNamespace> arr = GetAllNamespaces();
		foreach( SyncDataNamespace n in arr )
		{
			n.ClearData();
		}
	}
}
