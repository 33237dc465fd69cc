/*
 * Shared controller that guards and completes VIP pass store purchases. While isPurchaseInProgress
 * is set, it refuses a second purchase. When the IAP manager raises its pending-purchase event, it
 * replays each pending "vip" purchase through ConfirmPurchase. ConfirmPurchase adds VIP time from
 * the pass config, logs analytics, records the transaction and thanks the player.
 */
using UnityEngine;

using Ixviro.V1_1;

public class VIPActivationPurchaseCtrl : MonoBehaviour
{
	public static VIPActivationPurchaseCtrl Inst;
	public bool isPurchaseInProgress;

	void Awake()
	{
		//Standard singleton code
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			// A second instance destroys this component but still subscribes below; its own
			// OnDestroy then removes that handler.
			Destroy(this);
		}

		TripeaksIAPManager.onShouldHandlePendingPurchases += ProcessPendingPurchases;
	}

	void OnDestroy()
	{
		//Standard destroy code
		if (Inst == this)
		{
			Inst = null;
		}

		TripeaksIAPManager.onShouldHandlePendingPurchases -= ProcessPendingPurchases;
	}

	void ProcessPendingPurchases()
	{
		var passPurchases = TripeaksIAPManager.GetPendingPurchases("vip");
		if (passPurchases == null || passPurchases.Count == 0) { return; }
		foreach (var purchase in passPurchases)
		{
			// Transactions rejected as not new are consumed without a reward when they have an id;
			// an empty id is skipped and left pending.
			if (!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(purchase.TransactionId))
			{
				if (!string.IsNullOrEmpty(purchase.TransactionId))
				{
					TripeaksIAPManager.ConsumePurchase(purchase);
				}

				continue;
			}

			// A purchase is consumed only after its reward succeeds, so a product with no pass
			// data for the current tier stays pending.
			if (ConfirmPurchase(purchase.ProductId, purchase.TransactionId))
			{
				TripeaksIAPManager.ConsumePurchase(purchase);
			}
		}
	}

	public bool ConfirmPurchase(string fullProductId, string transactionId)
	{
		// The reward is applied first; the amount recorded is the product's price in cents for the
		// current tier.
		if (ProcessActivationIAPReward(fullProductId))
		{
			int vipTier = VIPSyncNamespace.Inst.GetVIPLevel();

			int iapAmount = VIPLevelupCfgDB.Inst.GetCentsFromProductId(vipTier, fullProductId);

			TripeaksAnalyticsV2.SendPurchaseEvent("vip_pass", fullProductId, 1, transactionId);

			TripeaksIAPSyncNamespace.Inst.AddTransaction(
				transactionId,
				fullProductId,
				iapAmount
			);

			VIPPasses vPdata = VIPLevelupCfgDB.Inst.GetPassDataFromProductId(vipTier, fullProductId);
			double VIPDuration = 0;

			if (vPdata != null)
			{
				VIPDuration = vPdata.duration;
			}

			// With no pass config the dialog shows 0 days.
			GenericDialog.Inst.Alert(Text.Inst["purchase_thank_you"],
				string.Format(Text.Inst["purchase_luau_pass"], (int)(VIPDuration / 60.0 / 24.0)), "OK", () => { });

			isPurchaseInProgress = false;
			return true;
		}
		else
		{
			// The in-progress flag is cleared on both outcomes, so a failed confirm does not block
			// later purchases.
			isPurchaseInProgress = false;
			return false;
		}
	}

	private bool ProcessActivationIAPReward(string fullProductId)
	{
		int vipTier = VIPSyncNamespace.Inst.GetVIPLevel();
		VIPPasses vPdata = VIPLevelupCfgDB.Inst.GetPassDataFromProductId(vipTier, fullProductId);

		if (vPdata != null)
		{
			double VIPDuration = vPdata.duration;

			VIPManager.UpgradeVIPRemainingTime(VIPDuration);
			return true;
		}

		return false;
	}

	public bool CanBuyActivationPass()
	{
		if (isPurchaseInProgress)
		{
			return false;
		}

		return true;
	}
}
