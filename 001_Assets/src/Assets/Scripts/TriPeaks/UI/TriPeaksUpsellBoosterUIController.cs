/*
 * Offers one booster for purchase, either for in-game coins or as a real-money in-app purchase.
 * The panel is loaded on demand through Prefab.UseType. DoSetupPowerDialog must run before the
 * panel is shown: it records the booster and fills titles, prices and sprite from the
 * TriPeaksUpsellPowerDialog tables and the booster-cost benefit. OnDidFinishShow reveals the
 * discount group from the prices computed during setup. BuyPowerUp either charges coins and
 * activates the booster directly, or hands off to DoPurchasePowerUp for the store flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;
using Raltero.Api;
using Raltero.Utils;

using Prefab = Ixviro.V1_1.PrefabInstance;

public class TriPeaksUpsellBoosterUIController : UIBaseController
{
    public static TriPeaksUpsellBoosterUIController Inst;

    public BetterButton buyBtn;
    public UnityEngine.UI.Text powerUpTitle;
    public UnityEngine.UI.Text powerUpDescription;
    public UnityEngine.UI.Text wasPriceText;
    public UnityEngine.UI.Text curPriceText;
    public UnityEngine.UI.Text bonusPercText;
    public Image poweUpImg;
    public Animator perkCoinAnim;
    public GameObject newpriceGrp;
    public GameObject perkIconObj;
    public GameObject vipIconObj;

    /// <summary>
    /// Raised with the cent price after a confirmed store purchase.
    /// </summary>
    public event Delegates.ActionWithReturn<int, int> onPowerupPurchased;

    public Sprite bombSpr;
    public Sprite eyeSpr;
    public Sprite hookSpr;
    public Sprite showSpr;
    public Sprite streakSpr;
    public Sprite timeSpr;
    public Sprite trapSpr;
    public Sprite waveSpr;
    public Sprite defrostSpr;

    PowerUp.PowerUpType currentPowerType;
    PowerUp currentPowerUp;

    /// <summary>
    /// wasPrice is the token list price and curPrice the discounted one. A curPrice of 0 means no
    /// discount was computed; both are reset on every setup.
    /// </summary>
    long wasPrice = 0;
    long curPrice = 0;

    /// <summary>
    /// A second instance destroys itself. The canvas is bound to Camera.main so the UI renders
    /// through it.
    /// </summary>
    void Awake() {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of TriPeaksUpsellBoosterUIController ...");
            GameObject.Destroy(this.gameObject);
            return;
        }
        Inst = this;
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    public static void LoadAndCall(Delegates.Action<TriPeaksUpsellBoosterUIController> action, bool callOnFailure = false, bool activityIndicator = true) {
        Prefab.UseType<TriPeaksUpsellBoosterUIController>(() => Inst, delegate { action(Inst); }, callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Yields until the load callback fires, then yields the handle returned by action so the
    /// caller's sequence can wait on it. UseType always gets true for its failure flag; the
    /// callback then runs action only when Inst exists or callOnFailure is set, otherwise yielding
    /// null.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, TriPeaksUpsellBoosterUIController> action, bool callOnFailure = false, bool activityIndicator = true) {
        bool loaded = false;
        object result = null;
        Prefab.UseType<TriPeaksUpsellBoosterUIController>(() => Inst, delegate {
            loaded = true;
            if (Inst || callOnFailure) {
                result = action(Inst);
            }
        }, true, activityIndicator);

        while (!loaded) {
            yield return null;
        }

        yield return result;
    }

    public void DoSetupPowerDialog(PowerUp.PowerUpType pt, PowerUp powerUp) {
        wasPrice = 0;
        curPrice = 0;
        currentPowerType = pt;
        currentPowerUp = powerUp;

        setupPowerDialog(pt);
    }

    void setupPowerDialog(PowerUp.PowerUpType pt)
    {
        // idx indexes the parallel title, description and price arrays of
        // TriPeaksUpsellPowerDialog.
        int idx = PowerUp.GetPowerUpIndex(pt);

        powerUpTitle.text = Text.Inst.TranslateIfContains(TriPeaksUpsellPowerDialog.Inst.powerTitles[idx]);
        powerUpDescription.text = Text.Inst.TranslateIfContains(TriPeaksUpsellPowerDialog.Inst.powerDescription[idx]);

		BenefitEffect totalBenefits = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_BOOSTER_COST);

		if(!TriPeaksUpsellPowerDialog.Inst.useTokenPrice) {
			// Prices are whole cents split by integer division, e.g. 299 gives "$2.99". wasPrice
			// stays 0 in this branch.
			wasPriceText.text = string.Format("${0:0}.{1:00}",
                TriPeaksUpsellPowerDialog.Inst.powerPrices[idx] / 100,
                TriPeaksUpsellPowerDialog.Inst.powerPrices[idx] % 100);
		}else {
			wasPrice = TriPeaksUpsellPowerDialog.Inst.powerTokenPrices[idx];
			wasPriceText.text = SmartMoney.AbbreviatePrice(wasPrice);
			
			if (totalBenefits != null) {
				// Applies the benefit multiplier, e.g. 150 × 0.8 = 120.
				curPrice = Mathf.RoundToInt(wasPrice  * totalBenefits.percVal);
				perkIconObj.SetActive(totalBenefits.isClubBenefit);
				vipIconObj.SetActive(totalBenefits.isVIPBenefit);
			} 

			// With no discount the current price text is left as it was.
			if(curPrice != 0) {
				curPriceText.text = SmartMoney.AbbreviatePrice(curPrice);
			}
		}


		// Booster types not listed keep whatever sprite was set before.
		var powerupEnum = pt;
		switch(powerupEnum)
        {
            case PowerUp.PowerUpType.Hook:
                poweUpImg.sprite = hookSpr;
            break;
            case PowerUp.PowerUpType.MagicEye:
                poweUpImg.sprite = eyeSpr;
            break;
            case PowerUp.PowerUpType.MoreTime:
                poweUpImg.sprite = timeSpr;
            break;
            case PowerUp.PowerUpType.DynamiteDiffuser:
                poweUpImg.sprite = bombSpr;
            break;
            case PowerUp.PowerUpType.ShowNTell:
               poweUpImg.sprite = showSpr;
            break;
            case PowerUp.PowerUpType.SunShine:
               poweUpImg.sprite = streakSpr;
            break;
            case PowerUp.PowerUpType.TouristMap:
               poweUpImg.sprite = trapSpr;
            break;
            case PowerUp.PowerUpType.WaveBreaker:
               poweUpImg.sprite = waveSpr;
            break;
            case PowerUp.PowerUpType.ASongOfIceAndFire:
               poweUpImg.sprite = defrostSpr;
            break;
		}
    }

    public bool IsPowerUpDialogOpen() {
        return panel.activeSelf;
    }

    protected override void OnDidFinishShow() {
        base.OnDidFinishShow();

        // Compares the prices set during setup.
        if (curPrice < wasPrice) {
            newpriceGrp.SetActive(true);

			BenefitEffect totalBenefits = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_BOOSTER_COST);
			int discountPerc = 0;

			if (totalBenefits != null) {
				// The multiplier becomes a whole-number percentage, e.g. 0.8 gives "20% off".
				discountPerc = Convert.ToInt32((1 - totalBenefits.percVal) * 100);
				bonusPercText.text = discountPerc + "% off";
				perkCoinAnim.Play("PerkBonus_free_coins_show");

			}
        }
    }

    public void BuyPowerUp() {
        // The button stays disabled while the purchase is processed.
        buyBtn.interactable = false;

        int idx = PowerUp.GetPowerUpIndex(currentPowerType);

        if (TriPeaksUpsellPowerDialog.Inst.useTokenPrice) {
			long tokenCost = TriPeaksUpsellPowerDialog.Inst.powerTokenPrices[idx];
			// Charges the discounted price when one exists. The discount sent with the coin change
			// is the difference, e.g. 150 − 120 = 30.
			long finalCost = curPrice != 0 ? curPrice : tokenCost;
			long discount = tokenCost - finalCost;

			// When the player cannot afford the cost, the button is re-enabled and nothing is
			// charged.
			if(!TriPeaks.Inst.UserCanWager(finalCost, "booster")){
				buyBtn.interactable = true;
				return;
			}

			// Send analytics
			TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_BOOSTER_COST, (int)tokenCost);

            string benefitInstanceId = null;
            var boosterSave = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_BOOSTER_COST);
            if (boosterSave != null) {
                benefitInstanceId = boosterSave.benefitId;
            }

            // The benefit id and discount go with the coin change, and the booster is activated
            // only after coins are deducted.
            PlayerData.GetPlayerData().ChangeCoins(
                -finalCost,
                new PlayerData.TokenAdjustForLevelInfo(currentPowerType.ToString(), -1, -1, string.Empty, benefitInstanceId, (int)discount)
            );
            currentPowerUp.SetPowerUpActive(currentPowerType);
            currentPowerUp.SetPowerUpPurchasedShow(currentPowerType, false);
            Jukebox.Inst.PlaySFX("SFX_wildCardPurchase");
            Hide();
        } else {
            // The store flow runs asynchronously, so the button below is re-enabled before it
            // completes.
            UpdateMgr.Inst.StartSequence(this.gameObject, DoPurchasePowerUp(), SequenceType.RealTime, true);
        }

        buyBtn.interactable = true;
    }

    IEnumerator DoPurchasePowerUp() {
        var id = PowerUp.GetProductID(currentPowerType);

        // A store purchase needs a product id, boost purchasing enabled and IAP available.
        // Otherwise the dialog hides and the no-IAP message follows after 0.5 s.
        if (id != null && RalteroApplication.Instance.BoostPurchasingAvailable && IsIAPAvailable.Inst.isIAPAvailable) {
            Hide();
            bool confirmed = false, canceled = false;

            int powerUpIndex = PowerUp.GetPowerUpIndex(currentPowerType);
            string productId = TriPeaksRalteroApp.GetBoostPrefixId() + id;
            // The full prefixed product id is stored in PurchaseRecovery.ignoreCallback before the
            // purchase starts.
            PurchaseRecovery.ignoreCallback = productId;

            RalteroApplication.Instance.PurchaseBoost(id, TriPeaksUpsellPowerDialog.Inst.powerTitles[powerUpIndex], TriPeaksUpsellPowerDialog.Inst.purchaseImage, (AsyncCallResult<bool> result) => {
                if ((bool)result) {
                    confirmed = true;
                }else {
                    canceled = true;
                }
            });

            // Polls each frame until the store callback reports success or cancellation. A
            // canceled purchase does nothing further.
            while (!confirmed && !canceled) {
                yield return null;
            }

            if (confirmed) {
                currentPowerUp.SetPowerUpActive(currentPowerType);
                currentPowerUp.SetPowerUpPurchasedShow(currentPowerType, false);
                if (!TriPeaksUpsellPowerDialog.Inst.useTokenPrice) {
                    TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(TriPeaksUpsellPowerDialog.Inst.powerPrices[PowerUp.GetPowerUpIndex(currentPowerType)]);
                    if (onPowerupPurchased != null) {
                        onPowerupPurchased(TriPeaksUpsellPowerDialog.Inst.powerPrices[PowerUp.GetPowerUpIndex(currentPowerType)]);
                    }
                }
                Jukebox.Inst.PlaySFX("SFX_wildCardPurchase");
            }
        } else {
            Hide();
            yield return WaitTimer.Wait(0.5f);
            yield return UpdateMgr.Inst.StartSequence(null, TriPeaks.ShowNoIAP(), SequenceType.RealTime, true);
        }
    }
}
