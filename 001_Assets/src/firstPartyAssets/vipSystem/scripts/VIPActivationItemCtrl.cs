/*
 * Drives one VIP pass row on the activation screen. SetActivationItem reads the pass and duration
 * config and lights the matching decoration objects. Through ProcessItemCost it then picks a
 * purchase mode by setting private flags and switching the button between a coin price, a USE
 * counter and an IAP price. OnActivateButtonClick reads those flags to decide whether a click
 * spends coins, uses an owned pass, uses a benefit ticket or starts the DoPurchase coroutine.
 * DoPurchase waits briefly for server time, marks the shared VIPActivationPurchaseCtrl as busy and
 * opens the platform store, so SetActivationItem must run before any click.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;

public class VIPActivationItemCtrl : MonoBehaviour
{
	public UnityEngine.UI.Text durationTitleText;
	public UnityEngine.UI.Text costText;
	public UnityEngine.UI.Text useText;
	public UnityEngine.UI.Text iapCostText;
	public UnityEngine.UI.Text textDay;
	public Animator anim;
	public GameObject costTextObj;
	public GameObject useTextObj;
	public GameObject inventoryObj;
	public BetterButton useButton;
	public UnityEngine.UI.Text inventoryAmount;
	public Texture2D boosterPurchaseTexture;
	public GameObject coinImg;
	public GameObject buttonImg;

	/// <summary>
	/// Pass length is treated as minutes: dividing by 60 and 24 gives whole days, so 10080 shows as
	/// 7.
	/// </summary>
	private double ticketDuration;
	private string ticketId;
	private int cost;
	/// <summary>
	/// This flag and the three after it are set only by ProcessItemCost and changed by clicks, and
	/// they select which click branch runs; when none is set, a click does nothing.
	/// </summary>
	private bool isIAPPurchase;
	private bool isCoinPurchase;
	private bool isBenefitActive;
	private bool isCoinAndInventory;
	/// <summary>
	/// Set when the IAP data lacks a product id or a price, so a click shows the unavailable dialog
	/// instead of buying.
	/// </summary>
	private bool storeIAPFailure;
	private VIPAccessPass itemPassData;
	/// <summary>
	/// Product id passed to the store in DoPurchase; it stays empty unless the IAP data supplies
	/// buyProductId.
	/// </summary>
	private string iapProductId = string.Empty;

	[SerializeField()]
	public List<ActivationItems> activationItemParent = new List<ActivationItems>();

	public void SetActivationItem(VIPAccessPass passData, VIPPasses passDurationData,
		VIPMainController.ActivationIAPData iapData, bool isFromInventory)
	{
		// A null pass leaves the row untouched and every flag false, so clicks on it do nothing.
		if (passData == null)
		{
			return;
		}

		this.itemPassData = passData;
		this.ticketId = passData.ticketId;

		// Without duration data the day text, title and decorations keep their prefab state and
		// ticketDuration stays 0, but costs are still processed.
		if (passDurationData != null)
		{
			this.ticketDuration = passDurationData.duration;
			// The cast truncates, so a duration of 2879 minutes gives 1 day, not 2.
			int durationDays = (int)(this.ticketDuration / 60.0 / 24.0);
			textDay.text = durationDays.ToString();
			// The localized description is a format string whose first placeholder takes the day
			// count.
			durationTitleText.text = string.Format(Text.Inst[passDurationData.desc], durationDays);
			SetItemDecoration(passDurationData.ticketId);
		}

		// Runs after ticketId is set because the owned-pass count lookup uses it.
		ProcessItemCost(passData, iapData, isFromInventory);
	}

	private void SetItemDecoration(string tickid)
	{
		// Every group whose ticket ids contain the id is checked; with no break, the last matching
		// group wins.
		if (activationItemParent != null && activationItemParent.Count > 0)
		{
			ActivationItems actItem = null;
			foreach (var item in activationItemParent)
			{
				foreach (var key in item.ticketIdList)
				{
					if (key.Equals(tickid))
					{
						actItem = item;
					}
				}
			}

			// The matching group's objects are switched on; other groups are not switched off
			// here.
			if (actItem != null)
			{
				List<GameObject> goList = actItem.activationItems;

				if (goList != null)
				{
					{
						foreach (var go in goList)
						{
							if (go != null)
							{
								go.SetActive(true);
							}
						}
					}
				}
			}
			else
			{
				// An unknown ticket id falls back to the first group's decorations.
				if (activationItemParent.Count > 0)
				{
					List<GameObject> goList = activationItemParent[0].activationItems;

					if (goList != null)
					{
						{
							foreach (var go in goList)
							{
								if (go != null)
								{
									go.SetActive(true);
								}
							}
						}
					}
				}
			}
		}
	}

	private void ProcessItemCost(VIPAccessPass passData, VIPMainController.ActivationIAPData iapData, bool isFromInventory)
	{
		this.cost = passData.cost;

		// Count of this pass already owned; a negative count is clamped to 0 below.
		int ticketQuantity = StoreInventory.Inst.GetVIPPassesCount(ticketId);

		if (ticketQuantity < 0)
		{
			ticketQuantity = 0;
		}

		// The VIP tier decides whether owned passes replace a coin purchase: tiers 1 to 3 use
		// stock first, tiers above 3 always pay coins, and tier 0 or lower sets no flag, so the
		// button does nothing.
		int currentVIPTier = VIPSyncNamespace.Inst.GetVIPLevel();

		// Opened from the inventory, the row acts as a benefit ticket: only isBenefitActive is
		// set, so a click goes to the benefit branch.
		if (isFromInventory)
		{
			//Change button to USE
			costTextObj.SetActive(false);
			useTextObj.SetActive(true);
			coinImg.SetActive(false);
			inventoryObj.SetActive(true);
			isBenefitActive = true;
			inventoryAmount.text = ticketQuantity.ToString();
			useText.text = "USE";
		}
		else if (cost > 0 && !passData.isBenefitType)
		{
			if (currentVIPTier > 0 && currentVIPTier <= 3)
			{
				if (ticketQuantity > 0)
				{
					//Have quantity, change button to USE
					costTextObj.SetActive(false);
					useTextObj.SetActive(true);
					coinImg.SetActive(false);
					inventoryAmount.text = ticketQuantity.ToString();
					useText.text = "USE";
					inventoryObj.SetActive(true);
					useButton.interactable = true;
					isCoinAndInventory = true;
				}
				else if (ticketQuantity == 0)
				{
					// "n0" adds group separators and drops decimals, so 25000 becomes "25,000" in
					// an English culture.
					costText.text = string.Format("{0:n0}", passData.cost);
					coinImg.SetActive(true);
					isCoinPurchase = true;
				}
			}
			else if (currentVIPTier > 3)
			{
				//Players will always have the option
				costText.text = string.Format("{0:n0}", passData.cost);
				coinImg.SetActive(true);
				isCoinPurchase = true;
			}
		}
		else if (cost == 0 && passData.isBenefitType && (String.IsNullOrEmpty(passData.productId)))
		{
			//Benefits are ticket types instead of coin types
			//Change button to USE
			costTextObj.SetActive(false);
			useTextObj.SetActive(true);
			coinImg.SetActive(false);
			inventoryObj.SetActive(true);
			isBenefitActive = true;
			inventoryAmount.text = ticketQuantity.ToString();
			useText.text = "USE";
		}
		else if (cost == 0 && !passData.isBenefitType && !(String.IsNullOrEmpty(passData.productId)))
		{
			//Pure IAP type
			isIAPPurchase = true;
			coinImg.SetActive(false);

			if (iapData != null)
			{
				//IAP purchase, remove icon and adjust position only
				RectTransform rt = costTextObj.GetComponent<RectTransform>();
				// Moves the price 30 units left to fill the space of the hidden coin icon.
				rt.localPosition = new Vector3(rt.localPosition.x - 30, rt.localPosition.y, rt.localPosition.z);
				// Set when either the product id or the price is missing, since a purchase needs
				// both.
				bool extraCheck = false;
				storeIAPFailure = false;

				if (!string.IsNullOrEmpty(iapData.buyProductId))
				{
					iapProductId = iapData.buyProductId;
				}
				else
				{
					extraCheck = true;
				}

				if (!string.IsNullOrEmpty(iapData.price))
				{
					// The price is a string, which ignores the "n0" format, so it is shown exactly
					// as received.
					costText.text = string.Format("{0:n0}", iapData.price);
				}
				else
				{
					//We either need a productId or price data to continue purchase, but one of the needed data is not there
					extraCheck = true;
				}

				if (extraCheck)
				{
					storeIAPFailure = true;
					costText.text = "WAITING..";
				}
			}
			else
			{
				//We either need a productId or price data to continue purchase, but received NULL
				storeIAPFailure = true;
				costText.text = "WAITING..";
				TPL.Error(" VIP: VIPActivationItemCtrl null IAP data for level " + VIPSyncNamespace.Inst.GetVIPLevel(), TPL.Topic.LOYALTY, null);
			}
		}
	}

	public void OnActivateButtonClick()
	{
		// For a coin purchase the wager check runs first, and VIP time is added before the coins
		// are deducted.
		if (isCoinPurchase && !isCoinAndInventory)
		{
			//Count remaining vip time from time of purchase
			if (!TriPeaks.Inst.UserCanWager(cost, "VIP ACTIVATION PASS"))
			{
				return;
			}

			VIPManager.UpgradeVIPRemainingTime(this.ticketDuration);

			//Deduct coins for purchase and start purchase sequence
			var pd = PlayerData.GetPlayerData();
			// The coin counter animation stays paused until the thank-you alert is dismissed; the
			// activation screen's coin text is then refreshed if that screen is open.
			pd.PauseCoinAnim();
			pd.ChangeCoins(-cost, new PlayerData.TokenAdjustInfo("vip_activation"), true, true, true);
			GenericDialog.Inst.Alert(Text.Inst["purchase_thank_you"],
				string.Format(Text.Inst["purchase_luau_pass"], (int)(this.ticketDuration / 60.0 / 24.0)), "OK",
				() =>
				{
					pd.ResumeCoinAnim();

					if (VIPActivationUIController.Inst != null && VIPActivationUIController.Inst.IsShowing())
					{
						VIPActivationUIController.Inst.SetUserCoinText();
					}
				}
			);
		}
		else if (!isCoinPurchase && isCoinAndInventory)
		{
			//set duration level up
			VIPManager.UpgradeVIPRemainingTime(this.ticketDuration);

			//Subtract inventory count and deduct 1 quantity from type
			StoreInventory.Inst.ApplyVIPPassDelta(ticketId, -1, "vip_activation");
			int total = StoreInventory.Inst.GetVIPPassesCount(ticketId);
			inventoryAmount.text = total.ToString();

			if (total <= 0)
			{
				isCoinPurchase = true;
				isCoinAndInventory = false;

				//change button decoration back to coin purchase
				useTextObj.SetActive(false);
				costTextObj.SetActive(true);
				costText.text = string.Format("{0:n0}", itemPassData.cost);
				coinImg.SetActive(true);
				inventoryObj.SetActive(false);
			}
		}
		else if (!isCoinPurchase && !isIAPPurchase && !isCoinAndInventory && isBenefitActive)
		{
			// The count is read again at click time, so tickets used elsewhere are taken into
			// account.
			int total = StoreInventory.Inst.GetVIPPassesCount(ticketId);

			if (total > 0)
			{
				//Use benefit ticket
				VIPManager.UpgradeVIPRemainingTime(this.ticketDuration);
				StoreInventory.Inst.ApplyVIPPassDelta(ticketId, -1, "vip_activation");
				total = StoreInventory.Inst.GetVIPPassesCount(ticketId);
				inventoryAmount.text = total.ToString();
			}
			else
			{
				//Show dialog about benefit, less then a day
				if (total < 0)
				{
					total = 0;
				}

				inventoryAmount.text = total.ToString();
				useText.text = "USE";
				GenericDialog.Inst.Alert(Text.Inst["luau_pass_1_day_info_title"], Text.Inst["luau_pass_1_day_info_body"], Text.Inst["ok"]);
			}
		}
		else if (!isCoinPurchase && !isBenefitActive && !isCoinAndInventory && isIAPPurchase)
		{
			// Missing store data shows the unavailable dialog; otherwise the purchase runs as a
			// coroutine through UpdateMgr.
			if (storeIAPFailure)
			{
				GenericDialog.Inst.Alert(Text.Inst["purchase_unavailable_title"], Text.Inst["purchase_unavailable_msg"], Text.Inst["ok"]);
			}
			else
			{
				UpdateMgr.Inst.StartSequence(DoPurchase());
			}
		}
	}

	private IEnumerator DoPurchase()
	{
		// Only one activation purchase runs at a time, because the shared controller's
		// isPurchaseInProgress blocks a second.
		if (!VIPActivationPurchaseCtrl.Inst.CanBuyActivationPass())
		{
			GenericDialog.Inst.Alert(Text.Inst["purchase_unavailable_title"], Text.Inst["purchase_unavailable_msg"], Text.Inst["ok"]);
			yield break;
		}

		// currentGameTime starts at 0, so the timeout cannot trigger on the first pass; after that
		// the loop polls every 0.2 seconds and gives up about 5 seconds after the start, carrying
		// on with the purchase anyway.
		float startGameTime = Time.time;
		float timeOutMaxSeconds = 5f;
		float currentGameTime = 0f;
		Raltero.Api.RalteroApplication.Instance.PlatformProvider.StartActivity();

		//Wait until the time is synced with the server
		while (!CurrentTime.IsSynched())
		{
			if (currentGameTime > startGameTime + timeOutMaxSeconds)
			{
				TPL.Warn(" VIP: VIPActivationItemCtrl -> DoPurchase current time not synced on timeout ", TPL.Topic.LOYALTY, false);
				break;
			}

			currentGameTime = Time.time;
			yield return new WaitForSeconds(0.2f);
		}

		Raltero.Api.RalteroApplication.Instance.PlatformProvider.StopActivity();
		// Set before the store opens; a cancel clears it below, while a confirmed purchase leaves
		// it set until VIPActivationPurchaseCtrl.ConfirmPurchase clears it.
		VIPActivationPurchaseCtrl.Inst.isPurchaseInProgress = true;

		//Store the last synced time to calculate remaining time of VIP status
		if (CurrentTime.IsSynched())
		{
			VIPManager.cachedCurrentTime = CurrentTime.Now();
		}

		bool confirmed = false, canceled = false;
		// The callback result is cast to bool; true counts as confirmed and false as canceled.
		Raltero.Api.RalteroApplication.Instance.PurchaseBoost(iapProductId, "vip", boosterPurchaseTexture, (res) =>
		{
			if ((bool)res)
			{
				confirmed = true;
			}
			else
			{
				canceled = true;
			}
		});

		// Waits one frame at a time for the store callback, with no timeout.
		while (!confirmed && !canceled)
		{
			yield return null;
		}

		// No reward is granted in this coroutine; a confirmed purchase only ends the wait.
		if (canceled)
		{
			VIPActivationPurchaseCtrl.Inst.isPurchaseInProgress = false;
		}
	}

	/// <summary>
	/// Inspector data for SetItemDecoration: the objects to enable for any ticket id in
	/// ticketIdList.
	/// </summary>
	[Serializable]
	public class ActivationItems
	{
		[SerializeField()]
		public List<GameObject> activationItems = new List<GameObject>();

		[SerializeField()]
		public List<string> ticketIdList = new List<string>();
	}
}
