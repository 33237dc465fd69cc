/*
 * Defines the gift-box configuration: a box lists card ids, a card lists item ids and a weight,
 * and an item says which reward it grants and in what amount range. GiftBoxDBCfg is a
 * ScriptableObject that holds all three arrays and looks entries up by id without regard to case.
 * Each lookup returns null for a null or empty id, a missing array or no match, and warns only
 * when nothing matches. GetGiftBoxNameById turns a box into display text through Text.Inst.
 */
using MiniJSON;
using System;
using UnityEngine;

[System.Serializable]
public class GiftBoxCfg
{
    public string giftboxId;
    public string description;
    /// <summary>
    /// GetGiftboxItemIds draws a random number of weighted cards between amountMin and amountMax,
    /// both inclusive.
    /// </summary>
    public int amountMin;
    public int amountMax;
    public int minValue;
    public int maxValue;
    public GiftBoxType giftboxType;
    public string[] cardIds;

    /// <summary>
    /// Returns a text key for the three chest types and an empty string for every other type.
    /// </summary>
    public string GetGiftboxName()
    {
        string s = string.Empty;
        switch (giftboxType)
        {
            case GiftBoxType.wood_box:
                s = "info_treasureChest_01";
                break;
            case GiftBoxType.gold_box:
                s = "info_treasureChest_02";
                break;
            case GiftBoxType.ancient_box:
                s = "info_treasureChest_03";
                break;
            default:
                break;
        }
        return s;
    }
}

[System.Serializable]
public class GiftboxCardCfg
{
    public string cardId;
    public int weight;           // weight < 0 -> include always
    public string[] itemIds;
}

[System.Serializable]
public class GiftboxItemCfg
{
    public string itemId;
    public string displayName;
    public PoisTreasureCard.PoisTreasureCardReward.RewardType rewardType;
    public PowerUp.PowerUpType powerupType;
    /// <summary>
    /// Id of the box granted when rewardType is Giftbox; ApplyRewards passes it to StoreInventory.
    /// </summary>
    public string giftboxInGiftboxId;
    /// <summary>
    /// ApplyRewards draws a float in this range and truncates it, so amountMax comes out only on an
    /// exact draw.
    /// </summary>
    public long amountMin;
    public long amountMax;

    public GiftboxItemCfg(string itemId_, PoisTreasureCard.PoisTreasureCardReward.RewardType rewardType_,
                            PowerUp.PowerUpType powerupType_, string giftboxInGiftboxId_, 
                            long amountMin_, long amountMax_)
    {
        this.itemId = itemId_;
        this.rewardType = rewardType_;
        this.powerupType = powerupType_;
        this.giftboxInGiftboxId = giftboxInGiftboxId_;
        this.amountMin = amountMin_;
        this.amountMax = amountMax_;
    }

    /// <summary>
    /// Declaring the other constructors removes the implicit parameterless one, so this restores
    /// it.
    /// </summary>
    public GiftboxItemCfg() { }

    /// <summary>
    /// Copies field by field; strings are copied only when non-null because string.Copy rejects
    /// null.
    /// </summary>
    public GiftboxItemCfg(GiftboxItemCfg itemCfg_)
    {
        if (itemCfg_.itemId != null)
        {
            this.itemId = string.Copy(itemCfg_.itemId);
        }

        if (itemCfg_.displayName != null)
        {
            this.displayName = string.Copy(itemCfg_.displayName);
        }

        if ( itemCfg_.giftboxInGiftboxId != null )
        {
            this.giftboxInGiftboxId = string.Copy(itemCfg_.giftboxInGiftboxId);
        }

        this.rewardType = itemCfg_.rewardType;
        this.powerupType = itemCfg_.powerupType;
        this.amountMin = itemCfg_.amountMin;
        this.amountMax = itemCfg_.amountMax;
    }
}

[System.Serializable]
public class GiftBoxDBCfg : ScriptableObject
{
    public GiftBoxCfg[] giftboxes;
    public GiftboxCardCfg[] cards;
    public GiftboxItemCfg[] items;

    /// <summary>
    /// Resolved through TripeaksGlobals on every access rather than cached here.
    /// </summary>
    public static GiftBoxDBCfg Inst { get { return TripeaksGlobals.Inst.giftBoxDBCfg; } }
    public GiftBoxCfg GetGiftBoxById(string giftboxId)
    {
        if (string.IsNullOrEmpty(giftboxId))
        {
            return null;
        }

        if (giftboxes == null)
        {
            return null;
        }

        foreach (var v in giftboxes)
        {
            if (v == null)
                continue;

            if (string.IsNullOrEmpty(v.giftboxId))
                continue;

            // Compares lower-cased ids, so "Wood" matches "wood"; with duplicate ids the first
            // entry in array order wins.
            if (v.giftboxId.ToLower() == giftboxId.ToLower())
            {
                return v;
            }
        }

        TPL.Warn("cannot find giftbox id: " + giftboxId);
        return null;
    }

    /// <summary>
    /// Same rules as GetGiftBoxById, applied to the cards array.
    /// </summary>
    public GiftboxCardCfg GetCardById(string cardId)
    {
        if (string.IsNullOrEmpty(cardId))
        {
            return null;
        }

        if (cards == null)
        {
            return null;
        }

        foreach (var v in cards)
        {
            if (v == null)
                continue;

            if (string.IsNullOrEmpty(v.cardId))
                continue;

            if (v.cardId.ToLower() == cardId.ToLower())
            {
                return v;
            }
        }

        TPL.Warn("cannot find card id: " + cardId);
        return null;
    }

    /// <summary>
    /// Same rules again, applied to the items array.
    /// </summary>
    public GiftboxItemCfg GetItemById(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return null;
        }

        if (items == null)
        {
            return null;
        }

        foreach (var v in items)
        {
            if (v == null)
                continue;

            if (string.IsNullOrEmpty(v.itemId))
                continue;

            if (v.itemId.ToLower() == itemId.ToLower())
            {
                return v;
            }
        }

        TPL.Warn("cannot find item id: " + itemId);
        return null;
    }

    /// <summary>
    /// Prefers the description and falls back to the enum name of giftboxType, each passed through
    /// TranslateIfContains; returns null when the box is not found.
    /// </summary>
    public string GetGiftBoxNameById(string giftboxId)
    {
        GiftBoxCfg cfg = GetGiftBoxById(giftboxId);
        if (cfg != null)
        {
            if (!string.IsNullOrEmpty(cfg.description))
            {
                return Text.Inst.TranslateIfContains(cfg.description);
            }
            return Text.Inst.TranslateIfContains(cfg.giftboxType.ToString());
        }

        return null;
    }
}
