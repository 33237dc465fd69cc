/*
 * Renders one gift shop bundle as a list card and starts its purchase. Initialize copies the
 * bundle config, then fills in the price, the thank-coins row, the gift box model and a capped
 * list of entries. The itemCount field is shared by the thank-coins row and the entry builder, so
 * Initialize resets it before either runs. The price may still be loading, so a coroutine polls
 * the product group until its text is ready. Purchase runs a coroutine that holds the shared
 * GiftShopPurchase.purchaseInProgress flag while the store purchase prompt is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Raltero;
using Raltero.Api;
using Raltero.Core;
using Ixviro.V1_1;

using IStoreService = Raltero.Api.IStoreService;
using System.Collections.Generic;
using RalteroStore = Raltero.Api.IStoreService;
using Raltero.Utils;

public class GiftShopListItemController : MonoBehaviour {
	public UnityEngine.UI.Text priceUIText;
	public UnityEngine.UI.Text title;
	public UnityEngine.UI.Text valueText;
	public UnityEngine.UI.Text coinsPerThankText;
	public GameObject valueGroup;
	public GameObject myGiftGroup;
	public GameObject clubGiftGroup;
	public GameObject moreBtnGroup;
	public BetterButton moreBtn;
	public Transform giftboxPlaceholder;
	public GameObject giftbox1Prefab;
	public GameObject giftbox2Prefab;
	public GameObject giftbox3Prefab;
	public Animator curGiftboxAnim;

	public Transform myContent;
	public Transform clubContent;
	/// <summary>
	/// Maximum number of slots on the card. The thank-coins row takes two slots, each booster or
	/// card entry takes one, and items beyond the limit show the More button instead.
	/// </summary>
	public int maxItemsPerCard = 4;

	public GameObject bundleListItemPrefab;
	public GameObject alohaBadgeObj;
	public UnityEngine.UI.Text alohaText;
	public Texture2D boosterPurchaseTexture;

	/// <summary>
	/// Slots used so far. It counts thank-coins slots and created entries, and is compared with
	/// maxItemsPerCard.
	/// </summary>
	private int itemCount = 0;
	private string productGroupId;
	/// <summary>
	/// Copy of the config that OnClickMore and Purchase rely on after Initialize has returned.
	/// </summary>
	private GiftShopBundleCfg bundleCfgClone;

	public void Initialize(GiftShopBundleCfg bundleCfg_) {
		bundleCfgClone = new GiftShopBundleCfg(bundleCfg_);
		productGroupId = bundleCfg_.productGroupId;

        InlinePicText.DrawLocalizedText(title, Text.Inst.TranslateIfContains(bundleCfg_.title));

		// Reset before SetUpThankCoins and CreateAndInitializeCardListItem add to the count, so
		// that a repeated Initialize starts again from an empty count.
		itemCount = 0;

		UpdatePrice();
		SetUpThankCoins(bundleCfg_);
		// The flag is always true here, so every entry is placed under clubContent and reveals
		// clubGiftGroup.
		CreateAndInitializeCardListItem(bundleCfg_, true);
		// The aloha badge appears only when VIP is available and the bundle gives a positive
		// number of points. Otherwise the badge is left in whatever state the prefab has.
		if (VIPManager.IsVIPAvailable() && bundleCfg_.alohaPoints > 0) {
			alohaBadgeObj.SetActive(true);
			alohaText.text = bundleCfg_.alohaPoints.ToString("N0");
		}
	}

	private void UpdatePrice() {
		GiftShopProductGroup productGroup = GiftShopProductGroupDB.Inst.GetProductGroupByGroupId(productGroupId);
		if (productGroup == null) {
			TPL.Warn("GiftShopListItemController.ConfigureItem: null productGroup", TPL.Topic.GIFTSHOP);
			return;
		}

		// If the group has not fetched its store price yet, the default price is shown as a
		// placeholder and the fetch is started. The polling coroutine below starts in both cases
		// and ends at once if the text is already there.
		if (!productGroup.UpdatedPriceText()) {
			priceUIText.text = "$" + string.Format("{0:n0}", productGroup.defaultPrice.ToString());			
			productGroup.UpdatePrice ();
		}
		UpdateMgr.Inst.StartSequence (gameObject, DoUpdatePrice (productGroup));
	}

	private IEnumerator DoUpdatePrice(GiftShopProductGroup productGroup) {
		while (!productGroup.UpdatedPriceText ()) {
			yield return 0.5f;
		}
		int price;
		// Store text that parses as a whole number is reformatted with group separators, so "1500"
		// becomes "1,500". Text such as "4.99" fails to parse and is shown unchanged.
		if (int.TryParse (productGroup.GetPriceText (), out price)) {
			priceUIText.text = string.Format ("{0:n0}", price);
		} else {
			priceUIText.text = productGroup.GetPriceText ();
		}
	}

	private void SetUpThankCoins(GiftShopBundleCfg bundleCfg_) {
		if (bundleCfg_.coinsPerThank > 0) {
			coinsPerThankText.text = string.Format(Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_THANK_COINS), bundleCfg_.coinsPerThank);
			myGiftGroup.SetActive(true);
			// The thank-coins row takes two of the card's slots.
			itemCount += 2;
		} else {
			myGiftGroup.SetActive(false);
		}
	}

	/// <summary>
	/// Each of the four lookups returns early when its result is missing or empty. In that case no
	/// model and no entries are created, and valueGroup is left untouched.
	/// </summary>
	private void CreateAndInitializeCardListItem(GiftShopBundleCfg bundleCfg_, bool isClubGift) {
		string itemId = bundleCfg_.itemForMembers;
		if (string.IsNullOrEmpty (itemId)) {
			return;
		}

		GiftShopItemCfg shopItemCfg = GiftShopDBCfg.Inst.GetItemCfgByItemId (itemId);
		if (shopItemCfg == null) {
			return;
		}

		string giftBoxId = shopItemCfg.giftboxId;
		if (string.IsNullOrEmpty (giftBoxId)) {
			return;
		}

		GiftBoxCfg giftbox = GiftBoxDBCfg.Inst.GetGiftBoxById (giftBoxId);
		if (giftbox == null) {
			return;
		}

        SetGiftboxModel(giftbox);

        if (bundleCfg_.isShowValue)
        {
            valueText.text = (giftbox.minValue * 25).ToString("N0");
            valueGroup.SetActive(true);
        }
        else
        {
            valueGroup.SetActive(false);
        }
		
		// A positive amountMin adds a booster entry ahead of the card items, and it always takes a
		// slot even when no entry could be created.
		if (giftbox.amountMin > 0) {
			// If this item has boosters, display it first
			GiftShopBundleListItemController item = CreateBundleListItem();
			if (item != null) {
				item.Initialize (giftbox);
				SetItemParent (isClubGift, item.transform);
			}
			itemCount++;
		}

		foreach (string cardId in giftbox.cardIds) {
			if (string.IsNullOrEmpty (cardId)) {
				continue;
			}

			GiftboxCardCfg card = GiftBoxDBCfg.Inst.GetCardById (cardId);
			if (card == null) {
				continue;
			}

			// Only cards with weight -1 are listed on this card.
			if (card.weight != -1) {
				continue;
			}

			foreach (string itemId_ in card.itemIds) {
				// Worked example with the limit of 4: thank coins take 2 slots and the booster
				// takes 1, so the first card item brings the count to 4. The next item sees 4 > 3,
				// shows More and leaves this card's loop. Each following card stops at its first
				// item in the same way.
				if (itemCount > maxItemsPerCard - 1) {
					moreBtnGroup.SetActive (true);
					break;
				}

				if (string.IsNullOrEmpty (itemId_)) {
					continue;
				}

				GiftboxItemCfg item = GiftBoxDBCfg.Inst.GetItemById (itemId_);
				if (item == null) {
					continue;
				}

				GiftShopBundleListItemController cardItem = CreateBundleListItem ();
				if (cardItem != null) {
					cardItem.Initialize (item);
					SetItemParent (isClubGift, cardItem.transform);
				}
				itemCount++;
			}
		}
	}

	private void SetGiftboxModel(GiftBoxCfg giftbox) {
		if (giftbox == null) {
			return;
		}

		// All three prefabs must be assigned, or no model is created at all.
		if (giftbox1Prefab == null || giftbox2Prefab == null || giftbox3Prefab == null) {
			return;
		}

		GameObject giftboxModelPrefab = null;
		switch (giftbox.giftboxType) {
		case GiftBoxType.giftbox_1:
			giftboxModelPrefab = giftbox1Prefab;
			break;
		case GiftBoxType.giftbox_2:
			giftboxModelPrefab = giftbox2Prefab;
			break;
		case GiftBoxType.giftbox_3:
			giftboxModelPrefab = giftbox3Prefab;
			break;
		}

		if (giftboxModelPrefab != null) {
			// The new model's Animator replaces curGiftboxAnim. A second call would add another
			// model under the placeholder.
			GameObject giftboxModel = UnityEngine.Object.Instantiate<GameObject>(giftboxModelPrefab);
			curGiftboxAnim = giftboxModel.GetComponent<Animator>();
			giftboxModel.transform.SetParent (giftboxPlaceholder);
			giftboxModel.transform.localPosition = Vector3.zero;
			giftboxModel.transform.localScale = Vector3.one;
			giftboxModel.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Returns null when the prefab is unassigned or has no GiftShopBundleListItemController, and
	/// callers then skip the parenting step.
	/// </summary>
	private GiftShopBundleListItemController CreateBundleListItem() {
		if (bundleListItemPrefab == null) {
			return null;
		}

		GameObject gameObj = UnityEngine.Object.Instantiate<GameObject>(bundleListItemPrefab);
		GiftShopBundleListItemController item = gameObj.GetComponent<GiftShopBundleListItemController>();;

		return item;
	}

	private void SetItemParent(bool isClubGift, Transform item) {
		if (isClubGift) {
			item.SetParent (clubContent);
			if (!clubGiftGroup.activeSelf) {
				clubGiftGroup.SetActive (true);
			}
		} else {
			item.SetParent (myContent);
			if (!myGiftGroup.activeSelf) {
				myGiftGroup.SetActive (true);		
			}
		}
		// SetParent keeps the world position by default, so the local scale and position are reset
		// to sit at the content's origin.
		item.localScale = Vector3.one;
		item.localPosition = Vector3.zero;
	}

	public void OnClickMore() {
		// Disabled until the bundle view has loaded, so repeated taps can't open it twice.
		moreBtn.interactable = false;
		GiftShopBundleViewUIController.LoadAndCall((GiftShopBundleViewUIController inst) => {
			// Unity's destroyed-object check. If this card is gone by the time the view loads,
			// nothing is done and the button is not re-enabled.
			if (!this) {
				return;
			}
			// The bundle view carries its own GiftShopListItemController, which is filled from the
			// stored copy of the config.
			inst.GetComponent<GiftShopListItemController>().Initialize(bundleCfgClone);
			inst.Show();
			moreBtn.interactable = true;
		});
	}

	public void Purchase() {
		TripeaksAnalyticsV2.SendUIEvent ("club_shop", "click_buy", bundleCfgClone.bundleId);
		UpdateMgr.Inst.StartSequence (DoPurchase ());
	}

	private IEnumerator DoPurchase() {
		// Another purchase is already holding the shared flag, so this tap is ignored.
		if (!GiftShopPurchase.Inst.ShouldCoinBundleButtonRespond ()) {
			TPL.Warn ("Cannot respond Giftshop buy action, purchase in progress", TPL.Topic.NONE);
			yield break;
		}

		// Set before the lookup, and cleared again on the failure path so that later taps are not
		// blocked.
		GiftShopPurchase.Inst.purchaseInProgress = true;
		GiftShopProductGroup productGroup = GiftShopProductGroupDB.Inst.GetProductGroupByGroupId (productGroupId);
		if (productGroup == null) {
			TPL.Warn ("Cannot respond Giftshop buy action, productGroup is null for id: " + productGroupId, TPL.Topic.NONE);
			GiftShopPurchase.Inst.purchaseInProgress = false;
			yield break;
		}

        bool confirmed = false;
        bool canceled = false;
        string productId = productGroup.productId;
        string title = Text.Inst.TranslateIfContains("giftshop");

        // The callback only records the outcome. The loop below waits one frame at a time until
        // either flag is set.
        RalteroApplication.Instance.PurchaseBoost(productId, title, boosterPurchaseTexture, new AsyncResultHandler<bool>((AsyncCallResult<bool> res) =>
        {
            if ((bool)res)
            {
                confirmed = true;
            }
            else
            {
                canceled = true;
            }
        }));

        while (!confirmed && !canceled)
        {
            yield return null;
        }

        // On cancel the flag is released here. On confirmation it stays set, and in the shown code
        // only GiveReward clears it.
        if (canceled)
        {
            GiftShopPurchase.Inst.purchaseInProgress = false;
        }
    }
}
