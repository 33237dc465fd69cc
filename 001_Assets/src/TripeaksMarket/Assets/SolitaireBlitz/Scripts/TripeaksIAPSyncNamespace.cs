/*
 * Stores every in-app purchase transaction in a synced player namespace, keyed by transaction id,
 * and reports each new purchase to Facebook. The Inst getter loads the namespace through GamePrefs
 * and, on the first successful load, hooks its server-sync completion handler and runs
 * PostDeserialization. AddTransaction is the entry point for purchases, using
 * IsValidNewTransactionId to reject empty or already stored ids; GetPurchaseMsg builds the
 * confirmation text for coins and wilds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Raltero;
using Facebook.Unity;

public class TripeaksIAPSyncNamespace : SyncDataPlayerNamespace
{
    static TripeaksIAPSyncNamespace inst = null;
    public SyncDictData transactions = new SyncDictData();

    public static TripeaksIAPSyncNamespace Inst
    {
        get
        {
            // If GamePrefs.Load leaves inst null, the getter returns null and tries loading again
            // on the next access.
            if (inst == null)
            {
                GamePrefs.Load<TripeaksIAPSyncNamespace>(ref inst);

                if (inst != null)
                {
                    inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                    inst.PostDeserialization();
                }
            }

            return inst;
        }
    }

    void HandleonSyncServerDataComplete()
    {
    }    

    /// <summary>
    /// Rejected ids are logged and return false, with nothing stored or sent. Returns true once the
    /// record is stored, whether or not the Facebook log runs.
    /// </summary>
    public bool AddTransaction(string transactionId, string productId, int cents, int coinReward = 0, int wildReward = 0, string giftboxId = null, string rewardId = null, List<RewardItem> rewardInfo = null, int alohaPoints = 0)
    {
		// Validate transaction first
		if(!IsValidNewTransactionId(transactionId)){
			TPL.IAPWarn(productId, "invalid_transaction_id", "", transactionId);
            return false;
        }

		// Duplicated transaction id (from previous installs) may return another(reinstall) user's different transaction.
		// So, transactionId must be unique, even from Android.
		        
        // Create IAPTransaction and Add
        IAPTransactionSyncData item = new IAPTransactionSyncData();
        item.transactionId.Data = transactionId;
        item.productId.Data = productId;
        item.cents.Data = cents;
        item.coinReward.Data = coinReward;
        item.wildReward.Data = wildReward;
        // Purchase time comes from CurrentTime.Now, stored in its default string form.
        item.purchaseTime.Data = CurrentTime.Now().ToString();
        item.giftboxId.Data = giftboxId;
        item.alohaPoints.Data = alohaPoints;

        if(!string.IsNullOrEmpty(rewardId)) {
            item.rewardId.Data = rewardId;
        }

        if(rewardInfo != null && rewardInfo.Count > 0) {
            item.rewardInfo.Data = RewardCfgDB.GetListString(rewardInfo);
        }
        // Flush saves the dictionary locally right after adding, before any analytics call.
        transactions.Add(transactionId, item);
        // Save to local
        Flush();

        // FB Analytics
           if(FB.IsLoggedIn) {
                var parameterDict = new Dictionary<string, object>();
                parameterDict.Add("transactionId", CheckNull(transactionId));
                parameterDict.Add("productId", CheckNull(productId));
                parameterDict.Add("coinReward", coinReward);
                parameterDict.Add("wildReward", wildReward);
                parameterDict.Add("giftboxId", CheckNull(giftboxId));
                parameterDict.Add("alohaPoints", alohaPoints);
           
                parameterDict.Add("rewardId", CheckNull(rewardId));
                parameterDict.Add("rewardInfo", CheckNull(item.rewardInfo.Data));

                parameterDict.Add("purchaseTime", CheckNull(item.purchaseTime.Data));
                parameterDict.Add("source", "prod");

                // The amount is cents / 100f in USD, so 499 cents logs 4.99; logged only when the
                // player is signed in to Facebook.
                FB.LogPurchase(cents / 100f, "USD", parameterDict);
            }

        return true;
    }

    /// <summary>
    /// Maps null or empty strings to empty so the parameter dictionary never holds null values.
    /// </summary>
    string CheckNull(string input) {
        if(string.IsNullOrEmpty(input)) {
            return string.Empty;
        }
        return input;
    }

    // PUBLIC methods
    // Returns true if it is a valid new transaction id
	public bool IsValidNewTransactionId(string transactionId) {
		// A repeated id already in transactions fails, as does an empty one.
		return !string.IsNullOrEmpty(transactionId) && !transactions.Contains(transactionId);
	}

	/// <summary>
	/// Picks the localized template for coins and wilds, coins only, or wilds only, inserting
	/// amounts with "{0:n0}" group separators (12000 becomes "12,000" under an English culture).
	/// When both are 0 or less, returns an empty string.
	/// </summary>
	public static string GetPurchaseMsg (int coins, int wilds) {
		string msg = string.Empty;
		if (coins > 0 && wilds > 0) {
			msg = string.Format (Text.Inst ["purchase_confirm_coins_wilds"], string.Format ("{0:n0}", coins), string.Format ("{0:n0}", wilds));
		}
		else if (coins > 0) {
			msg = string.Format (Text.Inst ["purchase_confirm_coins"], string.Format ("{0:n0}", coins));
		}
		else if (wilds > 0) {
			msg = string.Format (Text.Inst ["purchase_confirm_wilds"], string.Format ("{0:n0}", wilds));
		}
		return msg;
	}
}
