/*
 * A single-instance popup that offers to unlock the second world, either for tokens or through a
 * store purchase. Opening it flags it as showing, turns off game input and loads the price (store
 * product text or token amount). It then plays the show animation and holds the dialog coroutine
 * open until CloseUnlockPanel clears the flag. A store purchase sets a waiting flag and a shared
 * Result; ProcessPendingPurchase, subscribed in Awake, completes that Result when the IAP manager
 * reports the purchase. On success the world flag is set, bonus coins are awarded, the panel
 * closes and the free-unlock dialog is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Core;
using UnityEngine;
using UnityEngine.UI;

public class TriPeaksUpsellWorld2Dialog : MonoBehaviour, Ixviro.V1_1.IPopoutDialogController
{
	/// <summary>
	/// Holds the first instance created. It is cleared only when that same instance is destroyed.
	/// </summary>
	public static TriPeaksUpsellWorld2Dialog Inst;
	
	//Info Text
	public Animator UnlockNowPanelAnim;
	public UnityEngine.UI.Text world2UnlockConditionProgressMsg;
	public UnityEngine.UI.Text world2UnlockOr;
	public UnityEngine.UI.Text world2UnlockConditionPurchaseMsg;

	//World 2 unlock info
	public UnityEngine.UI.Text world2PriceText;
	public UnityEngine.UI.Text world2CoinBonusText;		//Set from config
	public UnityEngine.UI.Text world2CoinBonusPercentText;

	public string 	world2ProductId = "world2";

	/// <summary>
	/// Display text filled by DoUpdatePrice. ProcessPendingPurchase also parses it back into cents
	/// for analytics.
	/// </summary>
	public string 	world2Price;
	/// <summary>
	/// Passed as the amount when the transaction is recorded with TripeaksIAPSyncNamespace.
	/// </summary>
	public int		cents;

	public int 		world2TokenPrice;
	/// <summary>
	/// Used in place of world2TokenPrice when useSmartMoney is true, both for the displayed price
	/// and for the amount charged.
	/// </summary>
	public int 		world2TokenSmartPrice;

	/// <summary>
	/// When true, both the price shown and the buy path skip the store and use tokens.
	/// </summary>
	public bool 	useTokenPrice = false;
	public bool 	useSmartMoney = false;

	/// <summary>
	/// Seconds, measured with Time.time, that DoBuyWorld2 waits for the store purchase to report
	/// back before giving up.
	/// </summary>
	private float 		buyTimeout = 30f;
	private bool 		isShowing = false;
	public Texture2D 	boostConfirmTexture = null;

	/// <summary>
	/// Set by DoBuyWorld2 just before the store purchase starts. Cleared by ProcessPendingPurchase
	/// on success or by the timeout.
	/// </summary>
	private bool waitingForPurchaseCompleteEvent = false;

	public event Delegates.ActionWithReturn<int, int> onWorld2Purchased;

	private  bool				checkInputEnabled;

	/// <summary>
	/// The Result object of the purchase in progress, which ProcessPendingPurchase marks as
	/// successful.
	/// </summary>
	private Result pendingResult = null;
	
	private float buyStartTime = 0;

	/// <summary>
	/// Set when the dialog is reached from the unlockable notification, so the show analytics
	/// report "prompted" instead of "user".
	/// </summary>
	public bool checkOutW2=false;
	/// <summary>
	/// Once set, TryShowWorld2UnlockableNotification stops offering the prompt for this instance.
	/// </summary>
	private bool shownAlready;

	/// <summary>
	/// Loads the prefab if needed, waits until Inst is set, then runs the action on that instance.
	/// </summary>
	public static void LoadAndCall(Delegates.Action<TriPeaksUpsellWorld2Dialog> action, bool activityIndicator = true)
	{
		Ixviro.V1_1.PrefabInstance.UseType<TriPeaksUpsellWorld2Dialog>(() => {
			return Inst != null;
		}, () => {
			action(Inst);
		}, activityIndicator, false, 0);
	}

	/// <summary>
	/// Returns null when WorldMapSwitch has no instance; the callers in this class use the result
	/// without a null check.
	/// </summary>
	public static TriPeaksWorldPurchaseConfig world2Config {
		get{return WorldMapSwitch.Inst ? WorldMapSwitch.Inst.world2Config : null;} 
	}

	public bool IsShowing
	{
		get {return isShowing;}
	}

	private void Awake()
	{
		// Only the first instance subscribes to pending-purchase events. A duplicate logs an error
		// and stays subscribed to nothing.
		if(Inst==null)
		{
			Inst = this;
			TripeaksIAPManager.onShouldHandlePendingPurchases += this.ProcessPendingPurchase;
		}
		else
		{
			TPL.Error("Duplicated inst of upsell world 2 dialog", TPL.Topic.NONE, new Exception("Duplicated inst of upsell world 2 dialog"));
		}
	}

	private void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
			TripeaksIAPManager.onShouldHandlePendingPurchases -= this.ProcessPendingPurchase;
		}
	}

	//Step 2:
	public CoroutineHandle OpenUnlockNowPanel()
	{
		// A second open while the dialog is showing is refused and returns null instead of a
		// handle.
		if(isShowing)
		{
			TPL.Warn("do not show World2Purchase dialog bc it's already showing", TPL.Topic.WORLD_2);
			return null;
		}
		isShowing = true;
		
        // OnEnterShow runs before the dialog sequence starts, so it records whether check input
        // was on before turning it off.
        OnEnterShow();
        
        return PopoutDialogMgr.Inst.StartDialog(DoOpenUnlockNowPanel(), SequenceType.Normal, true, Ixviro.V1_1.DialogType.DIALOG, this);
	}

	public void HideDialog() {
		CloseUnlockPanel();
	}

	//Step 3:
	private IEnumerator DoOpenUnlockNowPanel() {
        TripeaksAnalyticsV2.SendUIEvent("world2_purchase", "show", checkOutW2 == false ? "user" : "prompted");

        Result getPriceResult = new Result();
        
        // The activity indicator is disposed as soon as the price sequence finishes.
        using (new ActivityIndicator())
        {
            yield return UpdateMgr.Inst.StartSequence(DoUpdatePrice(getPriceResult), SequenceType.Normal, true);
        }
        
        // If no price was found, an alert is shown and the sequence ends before any text is set or
        // the animation plays.
        if (!getPriceResult.success || string.IsNullOrEmpty(world2Price))
        {
            GenericDialog.Inst.Alert("error", "purchase_unavailable_msg", "OK");
            TripeaksAnalyticsV2.SendUIEvent("world2_purchase", "getprice_failed");
            yield break;
        }
		world2PriceText.text = world2Price;

		// Update text
		world2UnlockConditionProgressMsg.text = Text.Inst.TranslateIfContains("world_2_unlock_condition_progress_msg");		
		world2UnlockOr.text = Text.Inst.TranslateIfContains("world_2_unlock_or");		
		world2UnlockConditionPurchaseMsg.text = Text.Inst.TranslateIfContains("world_2_unlock_condition_purchase_msg");		
		
		// Play animation
		UnlockNowPanelAnim.Play("unlockNow_show");

		// Keeping this coroutine alive is what keeps PopoutDialogMgr treating the dialog as open;
		// it ends once CloseUnlockPanel clears isShowing.
		while (isShowing) {
			yield return null;
        }
	}

	public void CloseUnlockPanel()
	{
		// Clearing the flag here ends the wait loop in DoOpenUnlockNowPanel.
		isShowing = false;

		// Play animation
		UnlockNowPanelAnim.Play("unlockNow_hide");

        OnEnterHide();
	}

    public void CloseUnlockNowFreePanel() {
        if (UnlockNowFreeController.Inst) {
            UnlockNowFreeController.Inst.unlockNowFreePanelAnim.Play("unlockNow_hide");
        }
    }

	private IEnumerator DoUpdatePrice(Result getPriceResult)
	{
		// Formats the configured bonus with group separators, so 25000 becomes "25,000" under an
		// English culture.
		world2CoinBonusText.text = string.Format("{0:n0}",world2Config.worldPurchaseBonusCoinAmount);
		world2CoinBonusPercentText.text = "BONUS";

		if(!useTokenPrice)
		{
			// The store path has three waits, each up to 10 seconds of RealTime: one for the store
			// service, one for CanGetProduct and one for the product callback.
			float timer = 0;
			float timeOut = 10;

			Log("Attempt to retrieve IStoreService");
			IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
			while(store == null && timer < timeOut) {
				yield return null;
				store = RalteroApplication.Instance.GetService<IStoreService>();
				timer += RealTime.DeltaTime;
			}

			if(timer > timeOut)
			{
				Log("Timed out wating to retrieve IStoreService", 1, true);
				getPriceResult.success = false;
				yield break;
			}

			IRalteroProduct product = null;
			bool isDone = false;
			string productId = TriPeaksRalteroApp.GetBoostPrefixId() + world2Config.worldProductId;
			
			timer = 0;
			Log("Waiting for TripeaksIAPManager.CanGetProduct...");
			while(!TripeaksIAPManager.CanGetProduct && timer < timeOut)
			{
				timer += RealTime.DeltaTime;

				yield return null;
			}

			Log("Attempt to use IStoreService to update price for product ID: " + productId, 0, true);
			// The product request is sent even if the CanGetProduct wait timed out; the timeout is
			// only logged.
			TripeaksIAPManager.GetProduct(store, productId, result => 
			{
				isDone = true;

				if(result.HasResult)
				{
					product = result.Result;
				}
			});

			if(timer > timeOut)
			{
				Log("Timed out waiting for TripeaksIAPManager.CanGetProduct...", 1, true);
			}

			timer = 0;
			// If the callback does not arrive within 10 seconds, product stays null and the lookup
			// fails below.
			while(!isDone && timer < timeOut) {
				timer += RealTime.DeltaTime;
				yield return null;
			}

			if(product == null)
			{
				getPriceResult.success = false;
				Log("No price found matching product ID: " + productId, 2, true);
				yield break;
			}

			IPlatformProduct platformProduct = product.PlatformProduct;
			// A product with no PlatformProduct still counts as success, and world2Price keeps its
			// previous value.
			if (platformProduct != null)
			{
				world2Price = PriceHelper.GetPriceTextFromProduct(platformProduct);
				Log("Price found for product ID: " + productId + ", price: " + world2Price, 0, true);
			}

			getPriceResult.success = true;
		}
		else
		{
			// The token price is shown as a tag followed by the abbreviated amount. For example,
			// 25000 is shown as "[[tok]]25K".
			world2Price = "[[tok]]" + SmartMoney.AbbreviatePrice(useSmartMoney? world2TokenSmartPrice: world2TokenPrice);
			getPriceResult.success = true;

		}
	}

	public void BuyWorld2Clicked()
	{
		UpdateMgr.Inst.StartSequence(DoBuyWorld2Clicked(), SequenceType.Normal, true);
	}


	/// <summary>
	/// A reference holder that lets a nested coroutine report its outcome to its caller.
	/// </summary>
	public class Result
	{
		public bool success = false;
	}
	//Step 4:
	public IEnumerator DoBuyWorld2Clicked()
	{
		TriPeaksUpsellWorld2Dialog.Result result = new TriPeaksUpsellWorld2Dialog.Result();
		yield return UpdateMgr.Inst.StartSequence(DoBuyWorld2(result), SequenceType.Normal, true);
		// On success the steps run in this order: set the unlock flag, award coins, close the
		// panel, wait half a second, fire the payment trigger, then show the free-unlock dialog.
		if(result.success)
		{
            FlagInventory.Inst.World2Unlock = true;
            AwardBonusCoins();
			CloseUnlockPanel();
			yield return WaitTimer.Wait(0.5f);
            DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, "world2");

            UnlockNowFreeController.LoadAndCall(inst => inst.ShowWorld2FreeDialog(), true);
		}
        else
        {
            DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, "world2");
        }
	}

	public IEnumerator DoBuyWorld2(Result result)
	{
		result.success = false;

		// The token path charges coins straight away, with no input lock, analytics or store call.
		if(useTokenPrice) 
		{
			long cost = useSmartMoney ? world2TokenSmartPrice : world2TokenPrice;

			// If UserCanWager says the player cannot afford the cost, the sequence ends with
			// success still false.
			bool canAfford = TriPeaks.Inst.UserCanWager(cost,"world2");
			if (!canAfford)
				yield break;
			
			PlayerData.GetPlayerData().ChangeCoins (-cost);
			result.success = true;
			yield break;
		}

		euInput.ignoreAllInputs = true;
		TripeaksAnalyticsV2.SendUIEvent("world2_purchase", "buy_clicked");

		// If store purchasing or IAP is unavailable, the no-IAP message is shown and success stays
		// false.
		if(!RalteroApplication.Instance.BoostPurchasingAvailable || !IsIAPAvailable.Inst.isIAPAvailable)
		{
            yield return WaitTimer.Wait(0.2f);
            yield return UpdateMgr.Inst.StartSequence(null, TriPeaks.ShowNoIAP(), SequenceType.RealTime);
			yield break;
		}

		yield return WaitTimer.Wait(0.2f);
		string productIdNoPrefix = world2Config.worldProductId;
		string productId = TriPeaksRalteroApp.GetBoostPrefixId() + productIdNoPrefix;

		PurchaseRecovery.ignoreCallback = productId;

		Log("Initiating Boost purchase with product ID: " + productId, 0, true);
		// The waiting flag and pendingResult are set before the purchase starts, so a
		// pending-purchase event that arrives afterwards can complete this Result.
		waitingForPurchaseCompleteEvent = true;
		pendingResult = result;
		// The store receives the unprefixed id. Its callback is empty; completion arrives through
		// ProcessPendingPurchase.
		RalteroApplication.Instance.PurchaseBoost(productIdNoPrefix, "Tiki Skies", boostConfirmTexture, res => {});
		buyStartTime = Time.time;
		
		// The loop ends when ProcessPendingPurchase clears the flag (success) or after buyTimeout
		// seconds, which leaves success false.
		while(waitingForPurchaseCompleteEvent)
		{
			if(Time.time - buyStartTime > buyTimeout)
			{
				waitingForPurchaseCompleteEvent = false;
				yield break;
			}
				
			yield return null;
		}

		euInput.ignoreAllInputs = false;

	}

	/// <summary>
	/// Returns null without showing anything when the world is disabled, when show is false, or
	/// when the prompt was already accepted on the current instance.
	/// </summary>
	public static CoroutineHandle TryShowWorld2UnlockableNotification(bool show = false) {
		if(!world2Config.worldEnabled) {
			return null;
		}
		
		if(!show) {
			return null;
		}
		
		if(Inst && Inst.shownAlready) {
			return null;
		}
		
		return UpdateMgr.Inst.StartSequence(DoShowWorld2UnlockableNotification(), SequenceType.Normal, true);
	}

	/// <summary>
	/// Instantiates the dialog prefab, then asks the player in a generic confirm box, and waits
	/// until the player answers either way.
	/// </summary>
	private static IEnumerator DoShowWorld2UnlockableNotification() {
		bool isDone = false;
		yield return Ixviro.V1_1.PrefabInstance.InstantiateType<TriPeaksUpsellWorld2Dialog>();
		
		if(!Inst) {
			TPL.Error("Didn't show World2 unlockable notification because TriPeaksUpsellWorld2Dialog was missing.", TPL.Topic.WORLD_2, null);
			yield break;
		}
		
		GenericDialog.Inst.Confirm("tikiAdventure_genTitle", "tikiAdventure_genBody",
			"confirm_go", "maybe_later_button", go => {
				if(go) {
					TriPeaksUpsellWorld2Dialog.LoadAndCall(
						(inst) => {
							// Accepting marks the instance as prompted, so the notification is not
							// offered again, and tags the next open as prompted.
							inst.shownAlready = true;
							inst.checkOutW2 = true;
						}, true);
				}
				isDone = true;
			});
			
		while(!isDone) {
			yield return null;
		}
	}

	public void OnEnterShow(){
		// Saves whether check input was on, so that OnEnterHide turns it back on only in that
		// case.
		checkInputEnabled = TriPeaks.Inst.isCheckInput();
		RalteroApplication.Instance.ApplicationState = RalteroApplicationState.IN_UI_MENU;
		TriPeaks.Inst.checkInputOff();
	}
	
	public void OnEnterHide(){
		RalteroApplication.Instance.ApplicationState = RalteroApplicationState.RUNNING;
		if(checkInputEnabled)
			TriPeaks.Inst.checkInputOn();
	}
	
	private void ProcessPendingPurchase()
	{
		// Pending purchases are looked up by the unprefixed product id.
		List<IPlatformPurchase> purchases = TripeaksIAPManager.GetPendingPurchases(world2Config.worldProductId);
		if(purchases == null || purchases.Count == 0)
			return;

		foreach(IPlatformPurchase purchase in purchases)
		{
			// Transactions that are not new are consumed when they have an id and are then
			// skipped, so they award nothing again.
			if(!TripeaksIAPSyncNamespace.Inst.IsValidNewTransactionId(purchase.TransactionId))
			{
				if(!string.IsNullOrEmpty(purchase.TransactionId))
					TripeaksIAPManager.ConsumePurchase(purchase);

				continue;
			}

			// If a buy is in progress, the result is handed back and DoBuyWorld2Clicked does the
			// unlock and coin award. Otherwise the purchase is treated as recovered and unlocked
			// here directly.
			if(waitingForPurchaseCompleteEvent)
			{
				waitingForPurchaseCompleteEvent = false;
				pendingResult.success = true;
			}
			else
			{
				TPL.IAPInfo(purchase.ProductId, "purchase_recovered", string.Empty, purchase.TransactionId);
                FlagInventory.Inst.World2Unlock = true;
				AwardBonusCoins();
			}
			
            TripeaksAnalyticsV2.SendPurchaseEvent("world2", purchase.ProductId, 1, purchase.TransactionId);

			// The cents value is parsed from the displayed price text, so it depends on
			// DoUpdatePrice having run.
			int intPrice = PriceHelper.GetPriceInCentsFromText(world2Price);
			TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(intPrice);

			if(AppboyMgr.Inst != null) {
				AppboyMgr.Inst.SetPayerAttr();
			}

			if(onWorld2Purchased != null)
			{
				onWorld2Purchased(intPrice);
			}
			
			// The transaction is recorded before the purchase is consumed.
			TripeaksIAPSyncNamespace.Inst.AddTransaction(purchase.TransactionId, purchase.ProductId, cents, world2Config.worldPurchaseBonusCoinAmount, 0);	
			TripeaksIAPManager.ConsumePurchase(purchase);
		}
	}
	

	private void AwardBonusCoins()
	{
		// Adds the configured bonus to the player's coins and reports the change under
		// "world2_unlock".
		long bonusCoinAmount = world2Config.worldPurchaseBonusCoinAmount;
		PlayerData.GetPlayerData().ChangeCoins(bonusCoinAmount);

		TripeaksAnalyticsV2.SendTokenAdjustEvent("world2_unlock", bonusCoinAmount);
	}
	 	
	/// <summary>
	/// The body is empty, so every Log call in this class has no effect.
	/// </summary>
	public static void Log(string msg, int type = 0, bool breadcrumb = false)
	{
	}
}
