/*
 * Grants special-offer purchases. When the IAP manager signals pending purchases, each new
 * transaction goes to ConfirmPurchase. It finds the offer bought through the campaign data, or
 * falls back to a product group's recovery rewards, and grants coins, wilds, VIP points or
 * announcement rewards. Each successful grant records the transaction, and a confirmed purchase is
 * then consumed. The purchaseInProgress flag, set by offer tiles on click, is cleared on both the
 * grant paths and the failure paths so the tiles respond again.
 */
using UnityEngine;
using System.Collections.Generic;
using Raltero.Api;

public class ThreeOffersPopupPurchase : MonoBehaviour {
  public string purchaseConfirmTitle;
  public string purchaseConfirmMsgCoins;
  public string purchaseConfirmMsgWilds;
  public string purchaseConfirmMsgCoinsWilds;
  
  public static ThreeOffersPopupPurchase Inst;


  /// <summary>
  /// Runtime lock shared by all offer tiles; it is read through ShouldCoinBundleButtonRespond.
  /// </summary>
  [HideInInspector]
  public bool purchaseInProgress;

  /// <summary>
  /// Only the first instance registers for pending-purchase notifications; duplicates are destroyed
  /// before they subscribe.
  /// </summary>
  void Awake() {
    if (Inst != null) {
      Debug.LogError("Multiple instance of ThreeOffersPopupPurchase ...");
      Destroy(gameObject);
      return;
    }
    Inst = this;
    TripeaksIAPManager.onShouldHandlePendingPurchases += ProcessPendingPurchases;
  }

  void OnDestroy() {
    if (Inst == this)
      Inst = null;
    TripeaksIAPManager.onShouldHandlePendingPurchases -= ProcessPendingPurchases;
  }

  void ProcessPendingPurchases() {
    // Pulls pending purchases for the same "specialoffer" source that tile purchases use. If none
    // are pending, the lock is released.
    List<IPlatformPurchase> pendingPurchase = TripeaksIAPManager.GetPendingPurchases("specialoffer");
    if (pendingPurchase == null || pendingPurchase.Count == 0) {
      Inst.purchaseInProgress = false;
      return;
    }

    foreach (IPlatformPurchase purchase in pendingPurchase) {
      // Transactions already seen are consumed without a reward, unless the id is empty, in which
      // case the purchase is left as it is.
      if (!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(purchase.TransactionId)) {
        if (!string.IsNullOrEmpty(purchase.TransactionId)) {
          TripeaksIAPManager.ConsumePurchase(purchase);
        }
        continue;
      }
      // A purchase is consumed only after ConfirmPurchase grants it, so a failed grant stays
      // unconsumed.
      if (ConfirmPurchase(purchase.ProductId, purchase.TransactionId)) {
        TripeaksIAPManager.ConsumePurchase(purchase);
      }
    }
  }

  // return true for consume purchase
  public bool ConfirmPurchase(string productId, string transactionId) {
    DIPSCampaignPlayerData campaignPlayerData = DIPSCampaignPlayerData.Inst;
    // Offers are resolved by the prefixed product id through the player's campaign data; every
    // false return also releases the click lock.
    DIPSCampaignPlayerData.DIPSOffer dipsOffer = campaignPlayerData.GetOfferByProductId(productId);

    // recovery 
    if (dipsOffer == null) {
      // Without a campaign offer, the product group's purchase-recovery amounts are granted
      // instead, and the analytics fields are marked unknown.
      SpecialOfferProductGroup specialOffer = SpecialOfferProductGroups.Inst.GetProductGroup(productId);
      if (specialOffer == null) {
        TPL.IAPError(productId, "purchase_recovery", "failed_to_recover_special_offer", transactionId);
        Inst.purchaseInProgress = false;
        return false;
      } else {
        TPL.IAPInfo(productId, "purchase_recovered", "special_offer", transactionId);
        GiveReward(specialOffer.purchaseRecoveryCoinReward, specialOffer.purchaseRecoveryWildReward,
                   specialOffer.purchaseRecoveryAlohaReward, productId, transactionId, null, specialOffer);
        return true;
      }
    }

    // Three-offers items grant their configured coins, wilds and aloha points.
    ThreeOffersItemCfg threeOffersItemCfg = dipsOffer.offerItem as ThreeOffersItemCfg;
    if (threeOffersItemCfg != null) {
      GiveReward(threeOffersItemCfg.coins, threeOffersItemCfg.wilds, threeOffersItemCfg.alohaPoints, productId, transactionId, dipsOffer, null);
      return true;
    }

    AnnouncementCfg announcementCfg = dipsOffer.offerItem as AnnouncementCfg;
    if (announcementCfg != null) {
      // Announcement offers grant through the reward claim center. A null or empty reward list
      // counts as a failure, and the purchase stays unconsumed.
      List<RewardItem> rewards = RewardClaimCenter.ClaimReward(announcementCfg.rewardId, "announcement_iap", announcementCfg.id);
      if (rewards != null && rewards.Count > 0) {
        TripeaksAnalyticsV2.SendPurchaseEvent("specialoffer", productId, 1, transactionId, "announcement_iap", announcementCfg.id);

        string campaignId = dipsOffer.campaignInstance.campaignId.Data;
        DIPSCampaign campaign = dipsOffer.campaignInstance.GetCampaignData();
        string campaignGroup = "unknown";
        string goal = "unknown";
        if (campaign != null) {
          campaignGroup = campaign.campaignGroup;
          goal = campaign.goal;
        }

        TripeaksAnalyticsV2.SendDIPSEvent("Conversion", campaignId, campaignGroup, goal, 
                                          dipsOffer.campaignInstance.campaignInstanceId.Data, transactionId, announcementCfg.specialOfferGroupId);

        int alohaPoints = 0;
        // has aloha
        if (VIPManager.IsVIPAvailable()) {
          alohaPoints = announcementCfg.alohaPoints;
          VIPManager.UpgradeVIPPoints(alohaPoints, "announcement");
          VIPPurchaseUIController.LoadAndCall((VIPPurchaseUIController Inst) => {
            Inst.InitializeAndShow(0, 0, 0, Text.Inst.TranslateIfContains(announcementCfg.bundleName), announcementCfg.alohaPoints);
            DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, announcementCfg.specialOfferGroupId);
          });
        } else {
          string title = Text.Inst[purchaseConfirmTitle];
          string msg = Text.Inst["succesful_purchase_msg"];
          GenericDialog.Inst.Alert(title, msg, "OK", delegate() {
            DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, announcementCfg.specialOfferGroupId);
          });
        }

        SpecialOfferProductGroup productGroup = SpecialOfferProductGroups.Inst.GetProductGroupById(announcementCfg.specialOfferGroupId);
        // The transaction is recorded right away, with the group's price in cents, before the
        // dialog callbacks run.
        TripeaksIAPSyncNamespace.Inst.AddTransaction(transactionId, productId, productGroup.cents, 0, 0, 
                                                     null, announcementCfg.rewardId, rewards, alohaPoints);

        Inst.purchaseInProgress = false;

        return true;
      } else {
        TPL.IAPWarn(productId, "purchase_errors", "reward_not_found", transactionId);
        Inst.purchaseInProgress = false;
        return false;
      }
    }

    // Offer items of any other type are not granted.
    Inst.purchaseInProgress = false;
    return false;
  }

  public void GiveReward(int coins, int wilds, int alohaPoints, 
                         string productId, string transactionId, 
                         DIPSCampaignPlayerData.DIPSOffer offer, SpecialOfferProductGroup specialOffer) {
    string campaignId = null;
    string campaignGroup = null;
    string goal = null;
    string campaignInstanceId = null;
    string specialOfferGroupId = null;
    
    // With an offer, the analytics fields come from its campaign instance, and the product group
    // is resolved again from the offer id, replacing the specialOffer argument. Without an offer,
    // specialOffer must be non-null.
    if (offer != null) {
      campaignId = offer.campaignInstance.campaignId.Data;
      DIPSCampaign campaign = offer.campaignInstance.GetCampaignData();
      if (campaign != null) {
        campaignGroup = campaign.campaignGroup;
        goal = campaign.goal;
      }
      campaignInstanceId = offer.campaignInstance.campaignInstanceId.Data;
      specialOfferGroupId = offer.offerItem.GetOfferId();
      specialOffer = SpecialOfferProductGroups.Inst.GetProductGroupById(specialOfferGroupId);
    } else {
      campaignId = "unknown";
      campaignGroup = "unknown";
      goal = "unknown";
      campaignInstanceId = "unknown_purchase_recovered";
      specialOfferGroupId = specialOffer.specialOfferGroupId;
    }
    
    TripeaksAnalyticsV2.SendPurchaseEvent("specialoffer", 
                                          productId, coins, transactionId,
                                          "three_offers", campaignId);
    
    TripeaksAnalyticsV2.SendDIPSEvent("Conversion", campaignId, campaignGroup, goal, 
                                      campaignInstanceId, transactionId, specialOfferGroupId, coins, wilds);
    PlayerData pd = PlayerData.GetPlayerData();

    // The coin animation stays paused until the confirmation dialog's callback resumes it.
    pd.PauseCoinAnim();
    // During a game the coin change uses the level-aware adjust info.
    if (TriPeaks.Inst.IsPlayingGame) {
      pd.ChangeCoins(coins, new PlayerData.TokenAdjustForLevelInfo("tokens_purchased", -1, -1, string.Empty, string.Empty));
    } else {
      pd.ChangeCoins(coins, new PlayerData.TokenAdjustInfo("tokens_purchased", string.Empty, string.Empty, string.Empty));
    }
    
    if (wilds > 0) {
      StoreInventory.Inst.ApplyWildDelta(wilds, AnalyticsConstants.Inventory.SOURCE_SPECIAL_OFFER, true);
    }

    string title = Text.Inst[purchaseConfirmTitle];
    string msg = TripeaksIAPSyncNamespace.GetPurchaseMsg(coins, wilds);
    // An empty message is logged as an error, but the dialog still opens.
    if (string.IsNullOrEmpty(msg)) TPL.Error("no coins or wilds given for special offer...");
    
    // vip not available
    if (VIPManager.IsVIPAvailable() == false) {
      GenericDialog.Inst.Alert(title, msg, "OK", delegate() {
        pd.ResumeCoinAnim();
        DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, specialOfferGroupId);
      });
    } else {
      // Aloha points are added only in this VIP branch. Both branches resume the coin animation
      // and fire PAYMENT_SUCCESS from their dialog callbacks.
      VIPManager.UpgradeVIPPoints(alohaPoints, "specialoffer", campaignId);
      VIPPurchaseUIController.LoadAndCall((VIPPurchaseUIController Inst) => {
        Inst.InitializeAndShow(coins, wilds, 0, null, alohaPoints);
        pd.ResumeCoinAnim();
        DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, specialOfferGroupId);
      });
    }

    // Recorded with the group's price in cents; specialOffer must be resolved by this point.
    TripeaksIAPSyncNamespace.Inst.AddTransaction(transactionId, productId, specialOffer.cents, 
                                                 coins, wilds, null, null, null, alohaPoints);
    Inst.purchaseInProgress = false;
  }


  /// <summary>
  /// Tiles respond only while no purchase holds the lock.
  /// </summary>
  public bool ShouldCoinBundleButtonRespond(ThreeOffersItem threeOffersItem_) {
    if (purchaseInProgress) return false;
    return true;
  }
}
