/*
 * Asset that lists the gift shop product groups, reached through the global TripeaksGlobals
 * instance. Each lookup scans the array in order, returns the first match and returns null when
 * nothing matches.
 */
using UnityEngine;

using Raltero;
using Raltero.Api;
using Raltero.Core;

using IStoreService = Raltero.Api.IStoreService;

public class GiftShopProductGroupDB : ScriptableObject {
	public GiftShopProductGroup[] productGroups;

	public static GiftShopProductGroupDB Inst {
		get {
			return TripeaksGlobals.Inst.giftShopProductGroupDB;
		}
	}

	public GiftShopProductGroup GetProductGroupByGroupId(string productGroupId) {
		foreach (var productGroup in productGroups) {
			if (productGroup.productGroupId == productGroupId) {
				return productGroup;
			}
		}

		return null;
	}

	/// <summary>
	/// Accepts either the bare id or a platform-prefixed store id, because each group checks the id
	/// with CompareProductId.
	/// </summary>
	public GiftShopProductGroup GetProductGroupByFullProductId(string fullProductId) {
		foreach (var productGroup in productGroups) {
			if (productGroup.CompareProductId(fullProductId)) {
				return productGroup;
			}
		}

		return null;
	}

	public GiftShopProductGroup GetProductGroupByProductId(string productId) {
		foreach (var productGroup in productGroups) {
			if (productGroup.productId == productId) {
				return productGroup;
			}
		}

		return null;
	}
}
