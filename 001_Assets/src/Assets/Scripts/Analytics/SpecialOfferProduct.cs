/*
 * Describes one special-offer product group: its default price and rewards, and the store price
 * text it fetches. UpdatePrice runs a sequence that waits for the store service and then for the
 * IAP manager, requests the product by its prefixed id, and stores the localized price when the
 * callback arrives. Callers poll UpdatedPriceText to learn when GetPriceText is usable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using System;

[Serializable]
public class SpecialOfferProductGroup {
  public string specialOfferGroupId; // the key ... 
  public int cents;
  public string defaultPriceText;
  public int defaultCoinReward;
  public int purchaseRecoveryCoinReward;
  public int purchaseRecoveryWildReward;
  public int purchaseRecoveryAlohaReward;
  public string productId;
  
  /// <summary>
  /// Only the fetch sequence sets this, and it stays null until a product with platform data comes
  /// back.
  /// </summary>
  string priceText;
  bool gotPriceText;

  public string GetFullProductId() {
    return TriPeaksRalteroApp.GetBoostPrefixId() + productId;
  }

  public string GetPriceText() {
    return priceText;
  }

  public bool UpdatedPriceText() {
    return gotPriceText;
  }

  /// <summary>
  /// Stops fetches from overlapping: a second UpdatePrice started while one is running ends at
  /// once. Both completion paths clear it.
  /// </summary>
  bool isUpdatingInProgress;

  public CoroutineHandle UpdatePrice() {
    return UpdateMgr.Inst.StartSequence(DoUpdatePrice());
  }

  IEnumerator DoUpdatePrice() {
    if (isUpdatingInProgress) yield break;
    isUpdatingInProgress = true;

    IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
    while (store == null) {
      yield return null;
      store = RalteroApplication.Instance.GetService<IStoreService>();
    }

    string fullProductId = GetFullProductId();
    IRalteroProduct product = null;
    bool isDone = false;

    // wait for iap manager to be ready for getting product
    while (!TripeaksIAPManager.CanGetProduct) {
      yield return null;
    }

    TripeaksIAPManager.GetProduct(store, fullProductId, (Raltero.Utils.AsyncCallResult<IRalteroProduct> result) => {
      isDone = true;
      if (result.HasResult) product = result.Result;
    });

    while (!isDone) {
      yield return null;
    }

    if (product == null) {
      TPL.Warn("null product: " + specialOfferGroupId, TPL.Topic.DIPS);
      isUpdatingInProgress = false;
      yield break;
    }

    IPlatformProduct platformProduct = product.PlatformProduct;
    if (platformProduct != null) {
      priceText = PriceHelper.GetPriceTextFromProduct(platformProduct);
      // Only a non-empty price counts as fetched, so an empty result or a null product leaves
      // pollers waiting.
      if (!string.IsNullOrEmpty(priceText)) gotPriceText = true;
    }

    isUpdatingInProgress = false;
  }
}
