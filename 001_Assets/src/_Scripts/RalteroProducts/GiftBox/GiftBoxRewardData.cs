/*
 * Fills the inbox list and opens gift boxes. CreateGiftBox starts a sequence that requests
 * previous event rewards and inbox messages through callbacks. While waiting, it adds one inbox
 * row per owned gift box from StoreInventory, then polls two flags until both callbacks have run
 * before invoking the handler. Inbox messages are split by type into club gifts, club free gifts
 * and thank-you messages, and each kind becomes rows. ApplyRewards turns a box id into item ids
 * through the card and item config, grants each item, sends analytics and returns the list to
 * display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero;
using UnityEngine;

public class GiftBoxRewardData : MonoBehaviour
{
    /// <summary>
    /// One sprite per GiftBoxType, returned by GetGiftboxImage.
    /// </summary>
    public Sprite woodbox;
    public Sprite goldbox;
    public Sprite ancientbox;
    public Sprite giftbox1;
    public Sprite giftbox2;
    public Sprite giftbox3;
    public Sprite giftbox_free;
    public Sprite event_chest;

    public readonly int maxcards = 999;
    public static GiftBoxRewardData Inst = null;

    /// <summary>
    /// The first instance becomes Inst; any later one logs an error and destroys its whole
    /// GameObject, not just this component.
    /// </summary>
    void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of GiftBoxRewardData ...");
            Destroy(this.gameObject);
            return;
        }
        Inst = this;
    }

    
    /// <summary>
    /// All thank-you messages share one inbox row; a null or empty list adds none.
    /// </summary>
    private void CreateThanksMsg(List<InboxMessageModel> thankMsgs)
    {
        if (thankMsgs != null && thankMsgs.Count > 0)
        {
            GameObject inboxListItem = InboxManager.Inst.GetInboxListItem(null);
            InboxListItemUIController inboxItem = inboxListItem.GetComponent<InboxListItemUIController>();
            inboxItem.InitializeThanksMsg(thankMsgs);
        }
    }
        
    public void CreateTopClubReward(bool isTopClub, bool isTopMember, string clubId, string eventId, int clubRank, int myRank)
    {
        GameObject inboxListItem = InboxManager.Inst.GetInboxListItem(null);
        InboxListItemUIController inboxItem = inboxListItem.GetComponent<InboxListItemUIController>();
        inboxItem.InitializeTopClubReward(isTopClub, isTopMember, clubId, eventId, clubRank, myRank);
    }

    /// <summary>
    /// limit caps the rows per gift-box id and is also passed to GetInboxMsg; the work runs as a
    /// sequence under UpdateMgr.
    /// </summary>
    public void CreateGiftBox(Delegates.Action handle, int limit = 25)
    {
        UpdateMgr.Inst.StartSequence(DoCreateGiftBox(handle, limit));
    }

    IEnumerator DoCreateGiftBox(Delegates.Action handle, int limit)
    {
        // The two flags are cleared inside the callbacks and polled at the end of the sequence, so
        // handle runs only after both callbacks have been invoked, whether they succeed or fail.
        bool flagEventEndChest = true;
        //Check prev event rewards
        EventEndManager.Inst.CheckOrClaimPrevEventRewards(true, (ClubPerksModel perks, ClubsOperationError error) =>
        {
            // The flag is cleared whatever the outcome, but a row is added only when there is no
            // error and the inbox UI exists.
            if (error == null)
            {
                if (InboxUIController.Inst != null)
                {
                    GameObject inboxListItem = InboxManager.Inst.GetInboxListItem(null);
                    InboxListItemUIController inboxItem = inboxListItem.GetComponent<InboxListItemUIController>();
                    inboxItem.Initialize();
                }
            }
            flagEventEndChest = false;
        });

        bool flagInboxMsg = true;
        // Types other than gift, club_free_gift and gift_thank are ignored; flagInboxMsg is
        // cleared even when the list is null or the inbox UI is gone.
        InboxMessagesManager.Inst.GetInboxMsg((inboxMsgs) =>
        {
            if (InboxUIController.Inst != null && inboxMsgs != null)
            {
                List<string> clubFreeGiftMsgIds = new List<string>();
                List<InboxMessageModel> thankMsgs = new List<InboxMessageModel>();
                foreach (InboxMessageModel msgModel in inboxMsgs)
                {
                    if (msgModel.type == "gift")
                    {
                        string playerName = InboxMessageModel.GetUserName(msgModel);
                        string playerFbId = InboxMessageModel.GetUserFbId(msgModel);
                        string playerId = InboxMessageModel.GetUserId(msgModel);
                        string bundleId = InboxMessageModel.GetBundleId(msgModel);

                        // When the message carries no name, the name is fetched first and the row
                        // is built in that callback. Nothing waits for it, because flagInboxMsg is
                        // cleared as soon as the outer callback ends.
                        if (string.IsNullOrEmpty(playerName))
                        {
                            ProfilePageData.Inst.GetPlayerName( (string playerName_) =>{
                                if(InboxUIController.Inst != null)
                                {
                                    DoCreateClubGift(bundleId, playerName_, new string[]{ msgModel.msgId }, msgModel);
                                }
                            }, playerFbId, playerId);
                        }
                        else
                        {                            
                            DoCreateClubGift(bundleId, playerName, new string[]{ msgModel.msgId }, msgModel);
                        }
                    }
                    else if (msgModel.type == "club_free_gift")
                    {
                        // Free-gift messages are only collected here, so all of them end up in a
                        // single row that carries every id.
                        clubFreeGiftMsgIds.Add(msgModel.msgId);
                    } 
                    else if(msgModel.type == "gift_thank")
                    {
                        thankMsgs.Add(msgModel);
                    }
                }

                if (clubFreeGiftMsgIds.Count > 0)
                {
                    DoCreateClubFreeGift(clubFreeGiftMsgIds.ToArray());
                }

                if (thankMsgs.Count > 0)
                {
                    CreateThanksMsg(thankMsgs);
                }
            }
            flagInboxMsg = false;
        }, limit);

        // These rows are created right away, before the callbacks are awaited; ids that fail
        // IsValidGiftboxId are skipped.
        foreach (string giftboxId in StoreInventory.Inst.giftboxes.Keys)
        {
            if (!IsValidGiftboxId(giftboxId))
                continue;

            var giftboxCount = StoreInventory.Inst.GetGiftboxCount(giftboxId);
            // Each id gets at most limit rows: owning 30 of one box with limit 25 gives 25 rows.
            for (int j = 0; j < Mathf.Min(limit, giftboxCount); j++)
            {
                GameObject inboxListItem = InboxManager.Inst.GetInboxListItem(null);
                InboxListItemUIController inboxItem = inboxListItem.GetComponent<InboxListItemUIController>();
                inboxItem.Initialize(giftboxId);
            }
        }

        // Polls once per frame until both callbacks have cleared their flags.
        while (flagEventEndChest || flagInboxMsg)
        {
            yield return null;
        }

        // A null handle is allowed; the sequence simply ends.
        if (handle != null)
        {
            handle();
        }
    }

    /// <summary>
    /// Resolves the bundle to its itemForMembers item, then that item to a gift-box id. A missing
    /// bundle or item logs a warning and adds no row, and an unknown box id returns after
    /// IsValidGiftboxId's own warning.
    /// </summary>
    private void DoCreateClubGift(string bundleId, string senderName, string[] msgId, InboxMessageModel msgModel)
    {
        GiftShopBundleCfg bundleCfg = GiftShopDBCfg.Inst.GetBundleCfgWithoutCheckingCohort(bundleId);
        if (bundleCfg != null)
        {
            GiftShopItemCfg item = GiftShopDBCfg.Inst.GetItemCfgWithoutCheckingCohort(bundleCfg.itemForMembers);
            if(item != null)
            {
                string giftId = item.giftboxId;
                if (!IsValidGiftboxId(giftId))
                    return;

                GameObject inboxListItem = InboxManager.Inst.GetInboxListItem(null);
                InboxListItemUIController inboxItem = inboxListItem.GetComponent<InboxListItemUIController>();
                inboxItem.Initialize(giftId, senderName, msgId, msgModel);
            }
            else
            {
                TPL.Warn("Cannot find giftshop item ID: " + bundleCfg.itemForMembers);
            }
        }
        else
        {
            TPL.Warn("Cannot find giftshop bundle ID: " + bundleId);
        }
    }

    /// <summary>
    /// Uses the configured unlock box for the row; nothing is added when that id is empty or
    /// missing from GiftBoxDBCfg.
    /// </summary>
    private void DoCreateClubFreeGift(string[] freeGiftMsgIds)
    {        
        if (!string.IsNullOrEmpty(GiftShopDBCfg.Inst.UnlockGiftboxId))
        {
            GiftBoxCfg cfg = GiftBoxDBCfg.Inst.GetGiftBoxById(GiftShopDBCfg.Inst.UnlockGiftboxId);
            if (cfg != null)
            {
                GameObject inboxListItem = InboxManager.Inst.GetInboxListItem(null);
                InboxListItemUIController inboxItem = inboxListItem.GetComponent<InboxListItemUIController>();
                inboxItem.Initialize(GiftShopDBCfg.Inst.UnlockGiftboxId, null, freeGiftMsgIds);
            }
            
        }
    }

    /// <summary>
    /// Returns null for any type not listed.
    /// </summary>
    public Sprite GetGiftboxImage(GiftBoxType giftboxType)
    {
        switch (giftboxType)
        {
            case GiftBoxType.wood_box:
                return woodbox;
            case GiftBoxType.gold_box:
                return goldbox;
            case GiftBoxType.ancient_box:
                return ancientbox;
            case GiftBoxType.giftbox_1:
                return giftbox1;
            case GiftBoxType.giftbox_2:
                return giftbox2;
            case GiftBoxType.giftbox_3:
                return giftbox3;
            case GiftBoxType.giftbox_free:
                return giftbox_free;
            case GiftBoxType.event_chest:
                return event_chest;
        }
        return null;
    }

	/// <summary>
	/// Sums the counts of valid ids without the limit cap, so 30 of one box gives 30 here while
	/// CreateGiftBox shows 25 rows.
	/// </summary>
	public int GetGiftBoxCount()
	{
		int totalGiftBox = 0;
		foreach (string giftboxId in StoreInventory.Inst.giftboxes.Keys)
		{
            if (!IsValidGiftboxId(giftboxId))
                continue;
            
			totalGiftBox += StoreInventory.Inst.GetGiftboxCount(giftboxId);
		}
		return totalGiftBox;
	}

    /// <summary>
    /// Logs a warning for each rejection, so an unknown id warns twice: once from GetGiftBoxById
    /// and once here.
    /// </summary>
    private bool IsValidGiftboxId(string giftboxId)
    {
        if(string.IsNullOrEmpty(giftboxId))
        {
            TPL.Warn("giftboxId in StoreInventory is null or empty");
            return false;
        }

        GiftBoxCfg cfg = GiftBoxDBCfg.Inst.GetGiftBoxById(giftboxId);
        if (cfg == null)
        {
            TPL.Warn("cannot find giftbox with id: " + giftboxId);
            return false;
        }   

        return true;     
    }    

    /// <summary>
    /// Builds the list in two passes: every card with a negative weight first adds all its items,
    /// then a random number of cards is drawn through RewardClaimCenter.PickCardByWeight and their
    /// items are added. Duplicates are kept and unknown ids are skipped; returns null when the box
    /// id is unknown.
    /// </summary>
    public List<string> GetGiftboxItemIds(string giftboxId)
    {
        // get giftbox
        GiftBoxCfg giftCfg = TripeaksGlobals.Inst.giftBoxDBCfg.GetGiftBoxById(giftboxId);
        if (giftCfg == null)
            return null;

        GiftBoxDBCfg giftDB = TripeaksGlobals.Inst.giftBoxDBCfg;
        List<string> rewardIds = new List<string>();
        foreach (string cardId in giftCfg.cardIds)
        {
            GiftboxCardCfg cardCfg = giftDB.GetCardById(cardId);
            if (cardCfg == null)
            {
                TPL.Warn("Cannot find card id: " + cardId);
                continue;
            }

            if (cardCfg.weight < 0)
            {
                foreach (string itemId in cardCfg.itemIds)
                {
                    GiftboxItemCfg itemCfg = giftDB.GetItemById(itemId);
                    if (itemCfg == null)
                        continue;

                    string proccessingItemId = string.Copy(itemCfg.itemId);
                    rewardIds.Add(proccessingItemId);
                }
            }
        }

        // case amount min = max -> always reward the same amount
        // case amount min != max -> reward random number of cards
        int receiveCardCount = UnityEngine.Random.Range(giftCfg.amountMin, giftCfg.amountMax + 1);

        // Random.Range with ints excludes its upper bound, hence the + 1 above: amountMin 1 and
        // amountMax 3 gives 1, 2 or 3 draws.
        for (int i = 0; i < receiveCardCount; i++)
        {
            GiftboxCardCfg cardCfg = RewardClaimCenter.PickCardByWeight(giftCfg.cardIds);
            if (cardCfg != null)
            {
                foreach (string itemId in cardCfg.itemIds)
                {
                    GiftboxItemCfg itemCfg = giftDB.GetItemById(itemId);
                    if (itemCfg != null)
                    {
                        string proccessingItemId = string.Copy(itemCfg.itemId);
                        rewardIds.Add(proccessingItemId);
                    }
                    else
                    {
                        TPL.Warn("Cannot find item id: " + itemId);
                    }
                }
            }
        }

        return rewardIds;
    }

    public List<RewardShowCfg> ApplyRewards(string giftboxId)
    {
        long totalCoins = 0;

        List<string> itemIds = GetGiftboxItemIds(giftboxId);

        List<RewardShowCfg> rewards = new List<RewardShowCfg>();

        foreach (string itemId in itemIds)
        {
            if (string.IsNullOrEmpty(itemId))
                continue;

            GiftboxItemCfg itemCfg = GiftBoxDBCfg.Inst.GetItemById(itemId);
            if (itemCfg == null)
                continue;

            var type = itemCfg.rewardType;
            // The float draw is truncated: a draw of 1534.7 becomes 1534.
            long amount = (long)UnityEngine.Random.Range((float)itemCfg.amountMin, (float)itemCfg.amountMax);
            switch (type)
            {
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
                    // Coins are rounded down to hundreds, so 1534 becomes 1500; any draw under 100
                    // becomes 0 and is replaced by 1500 with a warning.
                    amount = (amount / 100) * 100;
                    if(amount == 0)
                    {
                        amount = 1500;
                        TPL.Warn("Coin amount is 0. Apply default value for " + itemCfg.itemId);
                    }
                    // Coins are only summed here and granted in one call after the loop, while the
                    // other types go to StoreInventory straight away.
                    totalCoins += amount;                    
                    TripeaksAnalyticsV2.SendUIEvent("giftbox", "coins", null, "inbox", giftboxId, (int)amount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
                    var level_id = itemCfg.powerupType;
                    StoreInventory.Inst.ApplyBoosterDelta(level_id.ToString(), (int)amount, "inbox", false, string.Empty, giftboxId);
					TripeaksAnalyticsV2.SendUIEvent("giftbox", "booster", level_id.ToString(), "inbox", giftboxId, (int)amount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
                    StoreInventory.Inst.ApplyRsbDelta((int)amount, "inbox", false, string.Empty, giftboxId);
					TripeaksAnalyticsV2.SendUIEvent("giftbox", "redstarbooster", null, "inbox", giftboxId, (int)amount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
                    StoreInventory.Inst.ApplyWildDelta((int)amount, "inbox", false, string.Empty, giftboxId);
					TripeaksAnalyticsV2.SendUIEvent("giftbox", "wild", null, "inbox", giftboxId, (int)amount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay:
					StoreInventory.Inst.ApplyEntryTicketDelta((int)amount, "inbox", false, string.Empty, giftboxId);
					TripeaksAnalyticsV2.SendUIEvent("giftbox", "freeplay", null, "inbox", giftboxId, (int)amount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox:
                    // The nested box is added to StoreInventory by its id, so it can appear as its
                    // own row the next time CreateGiftBox runs.
                    StoreInventory.Inst.ApplyGiftBoxDelta(itemCfg.giftboxInGiftboxId, (int)amount, "inbox", false, string.Empty, giftboxId);
					TripeaksAnalyticsV2.SendUIEvent("giftbox", "giftbox", itemCfg.giftboxInGiftboxId, "inbox", giftboxId, (int)amount);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau: 
                    // Luau rewards are applied as a VIP pass keyed by the item's own id.
                    StoreInventory.Inst.ApplyVIPPassDelta(itemCfg.itemId, (int)amount, "inbox", false, giftboxId);
                    TripeaksAnalyticsV2.SendUIEvent("giftbox", "vip_timer", itemCfg.itemId, "inbox", giftboxId, (int)amount);
                    break;
                // Unhandled types grant nothing but still get a RewardShowCfg below.
                default:
                    break;
            }
            // this item is not from treasure card but share the same RewardType
            GiftboxItemCfg newItemCfg = new GiftboxItemCfg(itemCfg);
            RewardShowCfg reward = new RewardShowCfg(newItemCfg, (int)amount);
            rewards.Add(reward);
        }

        // Called once after all inventory deltas; coins follow through PlayerData only when their
        // sum is nonzero.
        StoreInventory.Inst.Flush();

        if (totalCoins != 0)
        {
            PlayerData playerData = PlayerData.GetPlayerData();
            playerData.ChangeCoins(totalCoins, new PlayerData.TokenAdjustInfo("giftbox", string.Empty, giftboxId));
        }

        return rewards;
    }
}
