/*
 * Holds one store product group, meaning its id, default price and base product id, and fetches
 * its localized price text from the store once. The fetch coroutine waits for the store service
 * and for TripeaksIAPManager to be able to fetch products. It then requests the prefixed product
 * id and polls until the callback fires. A price counts as fetched only when the returned text is
 * non-empty, and callers poll UpdatedPriceText for that.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;
using Raltero;
using Raltero.Api;

using IStoreService = Raltero.Api.IStoreService;

[System.Serializable]
public class GiftShopProductGroup {
	public string productGroupId;
	public float defaultPrice;
	public string productId;
	private string priceText;

	private bool gotPriceText;
	bool isUpdatingInProgress = false;


	public string GetFullProductId() {
		return TriPeaksRalteroApp.GetBoostPrefixId() + productId;
	}	

	private string GetFullIosProductId() {
		return TriPeaksRalteroApp.GetBoostPrefixIdForIos() + productId;
	}

	private string GetFullAndroidProductId() {
		return TriPeaksRalteroApp.GetBoostPrefixIdForAndroid() + productId;
	}

	/// <summary>
	/// Matches the bare product id, or the id with either the iOS or the Android boost prefix, so
	/// store ids from either platform resolve to this group.
	/// </summary>
	public bool CompareProductId(string pid) {
		if (pid == productId || pid == GetFullIosProductId() || pid == GetFullAndroidProductId()) {
			return true;
		}

		return false;
	}

	public string GetPriceText() {
		return priceText;
	}

	public bool UpdatedPriceText() {
		return gotPriceText;
	}

	public CoroutineHandle UpdatePrice() {
		return UpdateMgr.Inst.StartSequence (DoUpdatePrice());
	}

	IEnumerator DoUpdatePrice() {
		// A second call made while a fetch is running returns at once and does not start a
		// parallel request.
		if (isUpdatingInProgress) {
			yield break;
		}

		isUpdatingInProgress = true;

		IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
		while (store == null) {
			yield return null;
			store = RalteroApplication.Instance.GetService<IStoreService>();
		}

		string fullProductId = GetFullProductId();

		IRalteroProduct product = null;

		bool isDone = false;
        
        while (!TripeaksIAPManager.CanGetProduct) {
            yield return null;
        }

        TripeaksIAPManager.GetProduct(store, fullProductId, result => {
			isDone = true;

			if (result.HasResult) {
				product = result.Result;
			}
		});

		while (!isDone) {
			yield return null;
		}

		// A missing product clears the in-progress flag but leaves gotPriceText false, so a later
		// UpdatePrice call can try again.
		if (product == null) {
			TPL.Warn("null product: " + productGroupId);
			isUpdatingInProgress = false;
			yield break;
		}

		IPlatformProduct platformProduct = product.PlatformProduct;
		if (platformProduct != null) {
			priceText = PriceHelper.GetPriceTextFromProduct(platformProduct);
			// An empty price string leaves gotPriceText false, and list items polling
			// UpdatedPriceText keep waiting.
			if (!String.IsNullOrEmpty(priceText)) {
				gotPriceText = true;
			}
		}

		isUpdatingInProgress = false;
	}

}
