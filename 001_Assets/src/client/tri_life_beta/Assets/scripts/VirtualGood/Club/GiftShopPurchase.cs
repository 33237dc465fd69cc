/*
 * Grants club gift shop purchases and keeps their server sync going. ProcessPendingPurchases takes
 * the platform's pending "clubgift" purchases, skips or consumes transactions the sync data
 * rejects, and confirms the rest through ConfirmPurchase and GiveReward. GiveReward reports the
 * transaction, sends the gift to the club, adds the gift box to the inventory, shows a congrats or
 * VIP dialog and clears purchaseInProgress. That flag is the one set by the list item's purchase
 * coroutine. Gift sends are recorded in GiftShopPurchaseData so that RetrySendGift can resend
 * unprocessed ones until they succeed or expire.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;
using Raltero;
using Raltero.Api;
using Ixviro.V1_1;

using IStoreService = Raltero.Api.IStoreService;

public class GiftShopPurchase {
    private static GiftShopPurchase inst;

	/// <summary>
	/// Shared purchase lock. GiftShopListItemController sets it, and GiveReward or a cancelled
	/// prompt clears it.
	/// </summary>
	[HideInInspector]
    public bool purchaseInProgress;

    /// <summary>
    /// Expiry limits for resending gifts: a retry count above maxRetries, or a purchase older than
    /// maxRetryDays.
    /// </summary>
    public int maxRetries = 500;
    public int maxRetryDays = 30;

    public static GiftShopPurchase Inst {
        get {
            if (inst == null) {
                inst = new GiftShopPurchase();
            }
            return inst;
        }
    }

	public void ProcessPendingPurchases() {
        List<IPlatformPurchase> pendingPurchases = TripeaksIAPManager.GetPendingPurchases("clubgift");
        if(pendingPurchases == null || pendingPurchases.Count == 0) {
            // no pendings purchases
            return;
        }
        foreach(IPlatformPurchase purchase in pendingPurchases) {
            if (!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(purchase.TransactionId))
            {
                // Only non-empty transaction ids are consumed here, without a reward. Purchases
                // with an empty id stay pending.
                if (!string.IsNullOrEmpty(purchase.TransactionId))
                {
                    //transaction id is valid but data says it's invalid, might be because we sent a transaction being processed, still let it be handled by server 
                    TripeaksIAPManager.ConsumePurchase(purchase);
                }
                continue;
            }
            // A purchase is consumed only after it has been granted. A failed confirmation leaves
            // it pending for a later pass.
            if (ConfirmPurchase(purchase.ProductId, purchase.TransactionId)) {
				// Successfully confirmed the purchase with the server.
				// Provide content based on the transaction receipt.
				// Finish the transaction. False to keep the transaction active.
				TripeaksIAPManager.ConsumePurchase(purchase);
			} else {
				TPL.Warn("unable to process pending purchase: product: " + purchase.ProductId + " transaction: " + purchase.TransactionId);
			}
		}
	}

    /// <summary>
    /// Returns false without granting anything when no bundle matches the store product id.
    /// </summary>
    public bool ConfirmPurchase(string fullProductId, string transactionId) {
        GiftShopBundleCfg bundleCfg = TripeaksGlobals.Inst.giftShopCfg.GetBundleCfgByFullProductId(fullProductId);
        if (bundleCfg != null) {
            GiveReward(bundleCfg, transactionId);
            return true;
        } else {
            TPL.Warn(string.Format("purchase not successful. bundleCfg is null. productId: {0} transactionId: {1}",
                fullProductId, transactionId), TPL.Topic.IAP);
        }

        return false;
    }

    public void GiveReward(GiftShopBundleCfg bundleCfg, string transactionId) {
        if (bundleCfg == null) {
            return;
        }

        GiftShopItemCfg shopItemCfg = TripeaksGlobals.Inst.giftShopCfg.GetItemCfgByItemId(bundleCfg.itemForMembers);
        ReportGiftShopIAP(bundleCfg, shopItemCfg, transactionId);

        // The gift send and the inventory change need the item config. The report above and the
        // dialog below run even without it.
        if (shopItemCfg != null) {
            SendGift(bundleCfg.bundleId, transactionId);
            StoreInventory.Inst.ApplyGiftBoxDelta(shopItemCfg.giftboxId, 1, AnalyticsConstants.Inventory.SOURCE_GIFTSHOP, true);
        }

        // If this is not a VIP user, show the regular congrats dialog
        if (!VIPManager.IsVIPAvailable()) {
            string title = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_TITLE);
            string msg = string.Format(Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_PURCHASE_SUCCESS),
                Text.Inst.TranslateIfContains(bundleCfg.title));
            
            GenericDialog.Inst.Alert(title, msg, "OK", delegate () {} );
        } else {
            VIPManager.UpgradeVIPPoints(
                points: bundleCfg.alohaPoints, 
                source: "giftshop",
                source_id: bundleCfg.bundleId
            );
            VIPPurchaseUIController.LoadAndCall( Inst => {
				Inst.InitializeAndShow(0, 0, 0, Text.Inst.TranslateIfContains(bundleCfg.title), bundleCfg.alohaPoints);
			});
		}

        // Runs after either dialog branch, releasing the lock the list item's purchase took.
        purchaseInProgress = false;
    }

    private void ReportGiftShopIAP(GiftShopBundleCfg bundleCfg, GiftShopItemCfg itemForMembers, string transactionId) {
        int cost = 0;
        string product = null;
        // Worked example: a defaultPrice of 2.5 is reported as a cost of 250. Without a product
        // group, cost stays 0 and product stays null.
        GiftShopProductGroup productBundle = GiftShopProductGroupDB.Inst.GetProductGroupByGroupId(bundleCfg.productGroupId);
        if (productBundle != null) {
            // calculate cost
            cost = (int)(productBundle.defaultPrice * 100);
            product = productBundle.GetFullProductId();
        }

        string giftBox = null;
        if (itemForMembers != null) {
            giftBox = itemForMembers.giftboxId;
        }

        TripeaksAnalyticsV2.SendPurchaseEvent("club_gift", product, 1, transactionId, null);

        // check VIP points
        int vipPoints = 0;
        // VIP points are recorded only when VIP is available, matching the points GiveReward
        // awards.
        if (VIPManager.IsVIPAvailable()) {
            vipPoints = bundleCfg.alohaPoints;
        }

        TripeaksIAPSyncNamespace.Inst.AddTransaction(transactionId, bundleCfg.bundleId, cost, 0, 0, giftBox, null, null, vipPoints);
    }

    public bool ShouldCoinBundleButtonRespond() {
        return !purchaseInProgress;
    }

    private void SendGift(string bundleId, string transactionId) {
        AnalyticsGiftShopThankRequest(bundleId, transactionId);

        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        // The record is created before the network call. If the call fails, it stays unprocessed
        // and RetrySendGift resends it.
        GiftShopPurchaseData.Inst.CreatePurchaseInstanceData(clubId, bundleId, transactionId);

        ClubsOperationManager.Inst.PurchaseGift(clubId, bundleId, transactionId, delegate (ClubsOperationError error) {
            if (error != null) {
                // On error the record stays unprocessed, and the player is only told that the
                // purchase is still in progress.
                GenericDialog.Inst.Alert("purchase_in_progress_title", "purchase_in_progress_msg", "OK", null);
                return;
            }
            GiftShopPurchaseData.Inst.MarkPurchaseAsProcessed(transactionId);
        });
    }

    private void AnalyticsGiftShopThankRequest(string bundleId, string transactionId) {
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();

        // Sends one thank_request analytics event per club member. If fetching the member list
        // fails, nothing is sent.
        ClubsOperationManager.Inst.GetMemberList(clubId, (ClubMemberModel[] members, ClubsOperationError error) => {
            if(error == null) {
                foreach(var member in members) {
                    TripeaksAnalyticsV2.SendUIEvent("club_shop", "thank_request", bundleId, member.userId, transactionId);
                }
            }
        });
    }

    public void RetrySendGift() {
        // Only values are changed inside the loop, and the set of keys stays the same.
        foreach (string transactionId in GiftShopPurchaseData.Inst.purchases.Keys) {
            GiftShopPurchaseInstanceData purchase = GiftShopPurchaseData.Inst.purchases[transactionId] as GiftShopPurchaseInstanceData;

            // check if purchase is already marked as processed
            bool isProcessed = purchase.isProcessed.Data;
            string clubId = purchase.clubId.Data;

            if (!isProcessed) {
                string purchaseDate = purchase.purchaseDate.Data;
                int retries = purchase.retries.Data;

                // An expired purchase is marked processed without being sent, so it is never
                // retried.
                if (IsPurchaseExpired(purchaseDate, retries)) {
                    purchase.isProcessed.Data = true;
                } else {
                    string fullProductId = purchase.fullProductId.Data;
                    ClubsOperationManager.Inst.PurchaseGift(clubId, fullProductId, transactionId, delegate (ClubsOperationError error) {
                        if (error == null) {
                            purchase.isProcessed.Data = true;
                        } else if (error.code == GAENetworkError.NOT_FOUND || error.code == GAENetworkError.INVALID_TARGET) {
                            purchase.isProcessed.Data = true;
                        }
                    });
                }
            }
        }
    }

    private bool IsPurchaseExpired(string purchaseDate, int retries) {
        if (retries > maxRetries) {
            return true;
        }

        // The stored date string is read as Pacific time, then compared with maxRetryDays. With
        // the default of 30, anything older than 30 days is expired.
        DateTime date = TimeUtils.GetDateTimeFromString(purchaseDate, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
        TimeSpan timeAfter = CurrentTime.Now() - date;
        TimeSpan maximumAllowedTimeSinceDateForMessages = new TimeSpan(maxRetryDays, 0, 0, 0);

        if (timeAfter > maximumAllowedTimeSinceDateForMessages) {
            return true;
        } else {
            return false;
        }
    }
}
