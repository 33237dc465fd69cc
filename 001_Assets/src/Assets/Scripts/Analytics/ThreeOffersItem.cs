/*
 * Drives one offer tile in the three-offers popup. ConfigureItem fills the price, wilds, coins and
 * crossed-out coins from an item config and its product group, and Purchase runs the store flow.
 * The shared ThreeOffersPopupPurchase flag blocks clicks while any purchase is running; this tile
 * sets it on click and clears it only on cancel, so the purchase handler clears it after a
 * success. Awake records the token group position that RestoreOriginalPos puts back after
 * ConfigureItem has moved it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Raltero.Api;
using Raltero.Utils;

public class ThreeOffersItem : MonoBehaviour {
  public UnityEngine.UI.Text priceUIText;
  public GameObject wildCardGroup;
  public UnityEngine.UI.Text wildCardAmount;
  public UnityEngine.UI.Text alohaPointsText;
  public UnityEngine.UI.Text vipPercText;
  public RectTransform tokenGroupRect;
  Vector3 oriTokenGroupPos;
  public UnityEngine.UI.Text coinAmtUIText;
  public UnityEngine.UI.Text wasCoinAmtUIText;
  public GameObject crossOutUI;
  SpecialOfferProductGroup specialOfferProduct;
  ThreeOffersItemCfg itemCfg;
  public Texture2D boosterPurchaseTexture;
  DIPSCampaignInstanceData campaignInstance;
  public Animator animator;

  public bool setPrice = true;

  void Awake() {
    if (tokenGroupRect != null) oriTokenGroupPos = tokenGroupRect.anchoredPosition3D;
    else TPL.Error("Missing gameObject on ThreeOffersPopup panel: tokenGroupRect");
  }


  public void ConfigureItem(ThreeOffersItemCfg _itemCfg, DIPSCampaignInstanceData campaignInstance) {
    this.campaignInstance = campaignInstance;
    itemCfg = _itemCfg;
    specialOfferProduct = itemCfg.GetSpecialOfferProductGroup();
    if (specialOfferProduct == null) {
      TPL.Warn("ThreeOffersItem.ConfigureItem: null specialOfferProduct", TPL.Topic.DIPS);
      return;
    }

    if (alohaPointsText != null) {
      alohaPointsText.text = _itemCfg.alohaPoints.ToString("N0");
    }

    int price = 0;
    // Until the store price arrives, the default text is shown and a fetch is started. If the text
    // parses as an integer it gets group separators, so "1500" becomes 1,500 under an en-US
    // culture.
    if (!specialOfferProduct.UpdatedPriceText() ) {
      if (int.TryParse(specialOfferProduct.defaultPriceText, out price)) {
        priceUIText.text = string.Format("{0:n0}", price);
      } else {
        priceUIText.text = specialOfferProduct.defaultPriceText;
      }
      specialOfferProduct.UpdatePrice();
    }
    
    // Runs even when the price is already known; the poll then ends at once and writes the fetched
    // text.
    UpdateMgr.Inst.StartSequence(DoUpdatePrice());
    
    bool hasWilds = itemCfg.wilds > 0;
    if (hasWilds) {
      wildCardAmount.text = "+" + string.Format("{0:n0}", itemCfg.wilds);
    } else {
      // Without wilds the token group moves to y 30, and RestoreOriginalPos undoes this when the
      // popup hides.
      tokenGroupRect.SetLocalPositionY(30);
    }
    wildCardGroup.SetActive(hasWilds);

    coinAmtUIText.text = string.Format("{0:n0}", itemCfg.coins);

    // The old coin amount is crossed out only when the configured coins differ from the group
    // default. For example, 2000 coins against a default of 1500 shows 1,500 struck through.
    bool hasCrossOut = itemCfg.coins != specialOfferProduct.defaultCoinReward;
    if (hasCrossOut) {
      wasCoinAmtUIText.text = string.Format("{0:n0}", specialOfferProduct.defaultCoinReward);
    }
    wasCoinAmtUIText.gameObject.SetActive(hasCrossOut);
    
    crossOutUI.SetActive(hasCrossOut);
  }

  IEnumerator DoUpdatePrice() {
    while (!specialOfferProduct.UpdatedPriceText() ) {
      yield return 0.5f;
    }
    // The tile may be destroyed while waiting; Unity's null test on this stops the sequence before
    // it touches the UI.
    if (!this) yield break;
    int price = 0;
    if (int.TryParse(specialOfferProduct.GetPriceText(), out price)) {
      priceUIText.text = string.Format("{0:n0}", price);
    } else {
      priceUIText.text = specialOfferProduct.GetPriceText();
    }
  }

  public bool IsFullProductId(string productId) {
    if (specialOfferProduct == null) return false;
    return specialOfferProduct.GetFullProductId() == productId;
  }

  public void Purchase() {
    UpdateMgr.Inst.StartSequence(DoPurchase());
  }

  IEnumerator DoPurchase() {
    if (!ThreeOffersPopupPurchase.Inst.ShouldCoinBundleButtonRespond(this)) {
      yield break;
    }
    ThreeOffersPopupPurchase.Inst.purchaseInProgress = true;
    PlayClickAnimation();

    DIPSCampaign campaignData = campaignInstance.GetCampaignData();
    string campaignGroup = (campaignData != null) ? campaignData.campaignGroup : "unknown";
    string goal = (campaignData != null) ? campaignData.goal : "unknown";

    TripeaksAnalyticsV2.SendDIPSEvent("Clicked", campaignInstance.campaignId.Data, campaignGroup, goal, 
                                      campaignInstance.campaignInstanceId.Data, null, specialOfferProduct.specialOfferGroupId);

    bool confirmed = false;
    bool canceled = false;

    // The store receives the short productId, while matching elsewhere uses the prefixed full id.
    string productId = specialOfferProduct.productId;
    RalteroApplication.Instance.PurchaseBoost(productId, "specialoffer", boosterPurchaseTexture, (res) => {
      if (res) confirmed = true;
      else canceled = true;
    });

    // Polls until the purchase callback reports either outcome; on success the reward is granted
    // by the pending-purchase handler.
    while (!confirmed && !canceled) {
      yield return null;
    }

    if (canceled) {
      ThreeOffersPopupPurchase.Inst.purchaseInProgress = false;
      DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, specialOfferProduct.specialOfferGroupId, string.Empty, false);
    }
  }

  public void OnClickStarted() {
    if (!ThreeOffersPopupPurchase.Inst.ShouldCoinBundleButtonRespond(this)) {
      return;
    }
    PlayOnClickStartedAnimation();
  }

  void PlayClickAnimation() {
    if (animator != null) {
      animator.Play("OnClick");
    }
  }

  void PlayOnClickStartedAnimation() {
    if (animator != null) {
      animator.Play("OnClickStarted");
    }
  }

  // 19734: reset position when removed from world view
  public void RestoreOriginalPos() {
    if (tokenGroupRect != null) tokenGroupRect.anchoredPosition3D = oriTokenGroupPos;
    else TPL.Error("Missing tokenGroupRect on ThreeOffersPopup panel.");
  }
}
