/*
 * Holds the settings for one purchasable world, keyed by trackId. These cover the store product id
 * or token price, bonus coins, text keys, trigger and analytics keys, and level thresholds, all
 * read by the world purchase dialog.
 */
using UnityEngine;

public class TriPeaksWorldPurchaseConfig : ScriptableObject
{
    public int worldPurchaseBonusCoinAmount = 19500;
    public string worldProductId = "world2price5";
    public string worldTitle = "Tiki Skies Adventure";
    public string worldUnlockConditionProgressMsg = "world_2_unlock_condition_progress_msg";
    public string worldUnlockEnterMsg = "world_2_unlock_condition_purchase_msg";
    public string worldPurhcaseDipsTriggerValue = "world2";
    public string worldPurchaseAnalyticKey = "world2";
    
    public bool worldEnabled = false;

    public int trackId = 4;
    public int worldPurchasableLevel = 28;
    public int worldUnlockedForFreeLevel = 216;
    public int worldPurchasableTrackId = 0;
    public int worldUnlockedForFreeTrackId = 0;

    /// <summary>
    /// When true, the dialog charges worldTokenPrice in coins instead of buying the worldProductId
    /// store product.
    /// </summary>
    public bool useTokenPrice = false;
    public int worldTokenPrice = 250000;
    public int alohaPoints = 450;
    public bool availablePromoDialog = false;
}
