/*
 * Holds the gift-shop configuration asset and works out which shop, bundle and item apply to the
 * local player. GetGiftShop gates most lookups: with the feature off, no cached club id or no
 * eligible shop it yields null, and the unlock properties then fall back to fixed defaults. Bundle
 * and item lookups first require the id to be reachable from the eligible shop's bundle list, then
 * scan the flat bundles and items arrays. The WithoutCheckingCohort variants skip that gate.
 */
using UnityEngine;

[System.Serializable]
public class GiftShopDBCfg : ScriptableObject
{
    /// <summary>
    /// Null when TripeaksGlobals is missing or destroyed, otherwise the asset referenced by the
    /// globals.
    /// </summary>
    public static GiftShopDBCfg Inst { get { return TripeaksGlobals.Inst ? TripeaksGlobals.Inst.giftShopCfg : null; } }

    public bool GIFTSHOP_FEATURE_ON;

    public GiftShopCfg[] giftshops;

    public GiftShopBundleCfg[] bundles;

    public GiftShopItemCfg[] items;

    /// <summary>
    /// Falls back to 15 clicks, and the two durations below fall back to 12, whenever no eligible
    /// shop is found.
    /// </summary>
    public int UnlockClickNeeded
    {
        get
        {
            var cfg = GetGiftShop();
            if (cfg != null)
                return cfg.unlockClickNeeded;
            return 15;
        }
    }

    public float UnlockDuration
    {
        get
        {
            var cfg = GetGiftShop();
            if (cfg != null)
                return cfg.unlockDuration;
            return 12;
        }
    }

    public float UnlockCoolDown
    {
        get
        {
            var cfg = GetGiftShop();
            if (cfg != null)
                return cfg.unlockCoolDown;
            return 12;
        }
    }

    /// <summary>
    /// Null means either no eligible shop or a shop with no unlock giftbox id set.
    /// </summary>
    public string UnlockGiftboxId
    {
        get
        {
            var cfg = GetGiftShop();
            if (cfg != null)
                return cfg.unlockGiftboxId;
            return null;
        }
    }

    /// <summary>
    /// Returns the first shop in array order whose IsEligible passes, so when several shops match,
    /// the earlier entry wins. The feature flag is read from Inst, and the club id comes from cache
    /// without a network call.
    /// </summary>
    public GiftShopCfg GetGiftShop()
    {
        if(!Inst.GIFTSHOP_FEATURE_ON)
        {
            return null;
        }

        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if(string.IsNullOrEmpty(clubId))
        {
            return null;
        }

        foreach (var gs in giftshops)
        {
            if (gs.IsEligible(clubId))
            {
                return gs;
            }
        }

        return null;
    }

    /// <summary>
    /// A bundle id is accepted only if the eligible shop lists it: with bundleIds {"b1","b2"},
    /// asking for "b3" gives null even when bundles holds a "b3" entry.
    /// </summary>
    public GiftShopBundleCfg GetBundleCfgByBundleId(string bundleId)
    {
        if (!string.IsNullOrEmpty(bundleId))
        {
            var giftshop = GetGiftShop();
            if (giftshop != null)
            {
                foreach (var giftshopBundleId in giftshop.bundleIds)
                {
                    if (giftshopBundleId == bundleId)
                    {
                        return GetBundleCfgWithoutCheckingCohort(bundleId);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear scan that skips null entries and returns the first bundle with a matching id, with no
    /// shop or cohort check.
    /// </summary>
    public GiftShopBundleCfg GetBundleCfgWithoutCheckingCohort(string bundleId)
    {
        foreach (var item in bundles)
        {
            if (item == null) continue;
            if (item.bundleId == bundleId)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// An item is returned only when some bundle of the eligible shop names it as itemForMembers.
    /// If bundle "b2" has itemForMembers "i7", asking for "i7" succeeds, while an item present in
    /// items but named by no such bundle gives null.
    /// </summary>
    public GiftShopItemCfg GetItemCfgByItemId(string itemId)
    {
        if (!string.IsNullOrEmpty(itemId))
        {
            var giftshop = GetGiftShop();
            if (giftshop != null)
            {
                foreach (var giftshopBundleId in giftshop.bundleIds)
                {
                    var bundleCfg = GetBundleCfgWithoutCheckingCohort(giftshopBundleId);
                    if (bundleCfg != null)
                    {
                        if (itemId == bundleCfg.itemForMembers)
                        {
                            return GetItemCfgWithoutCheckingCohort(itemId);
                        }
                    }
                }
            }
        }
        
        return null;
    }

    public GiftShopItemCfg GetItemCfgWithoutCheckingCohort(string itemId)
    {
        if (!string.IsNullOrEmpty(itemId))
        {
            foreach (var item in items)
            {
                if (item == null) continue;
                if (item.itemId == itemId)
                {
                    return item;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Walks the eligible shop's bundles in order and returns the first whose product group matches
    /// the full product id; bundles with no config or no product group are passed over.
    /// </summary>
    public GiftShopBundleCfg GetBundleCfgByFullProductId(string fullProductId)
    {
        if (!string.IsNullOrEmpty(fullProductId))
        {
            var giftshop = GetGiftShop();
            if (giftshop != null)
            {
                foreach (var giftshopBundleId in giftshop.bundleIds)
                {
                    var bundleCfg = GetBundleCfgWithoutCheckingCohort(giftshopBundleId);
                    if (bundleCfg != null)
                    {
                        var productGroup = GiftShopProductGroupDB.Inst.GetProductGroupByGroupId(bundleCfg.productGroupId);
                        if (productGroup != null && productGroup.CompareProductId(fullProductId))
                        {
                            return bundleCfg;
                        }
                    }
                }
            }
        }

        return null;
    }
}

[System.Serializable]
public class GiftShopCfg
{
    /// <summary>
    /// Judged from the cached MyClub: false without one, true whenever either A/B field is empty,
    /// and otherwise true only if the club is in that cohort.
    /// </summary>
    public bool IsEligible(string clubId)
    {
        var myClub = ClubsCachedDataCenter.Inst.MyClub;
        if (myClub == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(giftshopAbTestName) || string.IsNullOrEmpty(giftshopAbTestCohort))
        {
            return true;
        }

        return myClub.IsInClubCohort(giftshopAbTestName, giftshopAbTestCohort);
    }

    public string giftshopAbTestName;
    public string giftshopAbTestCohort;
    public string giftshopId;
    public string[] bundleIds;
    public float unlockDuration;
    public float unlockCoolDown;
    public int unlockClickNeeded;
    public string unlockGiftboxId;
    public bool hasGemExchange;
}

[System.Serializable]
public class GiftShopBundleCfg
{
    public GiftShopBundleCfg() { }

    /// <summary>
    /// string.Copy throws on null, so each of the four string fields copied here must be set on the
    /// source.
    /// </summary>
    public GiftShopBundleCfg(GiftShopBundleCfg bundleCfg_)
    {
        productGroupId = string.Copy(bundleCfg_.productGroupId);
        bundleId = string.Copy(bundleCfg_.bundleId);
        title = string.Copy(bundleCfg_.title);

        itemForMembers = string.Copy(bundleCfg_.itemForMembers);
        coinsPerThank = bundleCfg_.coinsPerThank;

        isShowValue = bundleCfg_.isShowValue;
    }

    public string productGroupId;
    public string bundleId;
    public string title;

    public string itemForMembers;
    public int coinsPerThank;
    public int alohaPoints;

    public bool isShowValue;

    /// <summary>
    /// Resolves through the product-group DB held by TripeaksGlobals, so TripeaksGlobals.Inst must
    /// exist when this is called.
    /// </summary>
    public GiftShopProductGroup GetGiftShopProductGroup()
    {
        return TripeaksGlobals.Inst.giftShopProductGroupDB.GetProductGroupByGroupId(productGroupId);
    }
}

[System.Serializable]
public class GiftShopItemCfg
{
    /// <summary>
    /// Links an item id, as named by a bundle's itemForMembers, to a giftbox id.
    /// </summary>
    public string itemId;

    public string giftboxId;
}
