/*
 * Base component for one coin bundle button in the coin store. It maps a store product to the
 * bundle's six platform and account-type product ids, fills the price and coin texts, and runs the
 * purchase. SetBundleInformation stores the product and calls the virtual RefreshUI, which
 * subclasses extend for their banners. Purchase hands the product id to the store service with
 * HandleCoinPurchaseResult as the callback, and that callback only reports failures; coins are
 * granted in TokenPurchaseSuccess, which CoinsPurchaseUI.ConfirmPurchase calls. The shared
 * tokenPurchaseTapped flag on CoinsPurchaseUI blocks other buttons while a purchase is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Raltero.Api;
using Raltero.Utils;

public class CoinBundleUI : MonoBehaviour
{
    public string guestAndroidProductId;
    public string guestAmazonProductId;
    public string guestIosProductId;
    public string fbAndroidProductId;
    public string fbAmazonProductId;
    public string fbIosProductId;
    /// <summary>
    /// Price in cents, used for the payment trigger keys and for the transaction and spend records.
    /// </summary>
    public int cents;
    public UnityEngine.UI.Text priceUIText;
    public UnityEngine.UI.Text coinAmtUIText;
    public UnityEngine.UI.Text wasCoinAmtUIText;

    protected IRalteroProduct currentIRalteroProduct;
    /// <summary>
    /// wasAmount and curAmount are filled by RefreshUI and read by subclasses when they lay out
    /// sale amounts.
    /// </summary>
    protected int wasAmount;
    protected int curAmount;
    private string currentProductId;
    [HideInInspector]
    public Animator animator;
    public bool setPrice = true; //exclusive programatically
    public bool setCoins = true; //exclusive programatically

    /// <summary>
    /// True from the moment the store call starts until a failure, a cancel or
    /// TokenPurchaseSuccess. A success that arrives while it is false is logged as recovered.
    /// </summary>
    private bool purchaseInProgress = false;

    void Start()
    {
       // Filled at Start from this object. CoinsPurchaseUI reads it to check button animation
       // states, and it stays null if no Animator is attached.
       animator = this.GetComponent<Animator>();
    }

    public IRalteroProduct GetRalteroProduct()
    {
        return this.currentIRalteroProduct;
    }

    public string GetProductId()
    {
        if (this.currentIRalteroProduct == null)
        {
            Debug.LogError("RalteroProduct is not assigned for " + gameObject.name, this);
            // Returns an empty id rather than null when no product is set.
            return string.Empty;
        }
        else
        {
            return this.currentIRalteroProduct.ProductId;
        }
    }

    public bool ContainsProductId(string productId)
    {
        // A bundle owns a product when the id equals any of its six configured ids.
        return guestAndroidProductId == productId || guestAmazonProductId == productId || guestIosProductId == productId || fbAndroidProductId == productId || fbAmazonProductId == productId || fbIosProductId == productId;
    }

    public bool IsFacebookProduct(IRalteroProduct product)
    {
        var productId = product.ProductId;
        return productId == fbAndroidProductId || productId == fbAmazonProductId || productId == fbIosProductId;
    }

    public bool IsFacebookProduct()
    {
        return IsFacebookProduct(currentIRalteroProduct);
    }

    public virtual void RefreshUI()
    {
        if (currentIRalteroProduct == null)
        {
            return;
        }
        
        var facebookProduct = IsFacebookProduct(currentIRalteroProduct);
        var bundleInfo = TripeaksGlobals.Inst.tokenStoreCfg.getBundlePriceInfo(currentIRalteroProduct.ProductId);
        if (bundleInfo == null)
        {
            TPL.Error("Can't find product with id " + currentIRalteroProduct.ProductId, TPL.Topic.IAP, null);
            return;
        }
        
        if (setCoins)
        {
            if (coinAmtUIText != null)
            {
                // curAmount comes from the bundle info by product id, while wasAmount picks the
                // guest or Facebook previous amount according to the product's variant.
                curAmount = bundleInfo.GetAmount(currentIRalteroProduct.ProductId);
                coinAmtUIText.text = string.Format("{0:n0}", curAmount);
            }

            if (wasCoinAmtUIText != null)
            {
                wasAmount = facebookProduct == false ? bundleInfo.wasAmount : bundleInfo.fbWasAmount;
                wasCoinAmtUIText.text = string.Format("{0:n0}", wasAmount);
            }
        }

        if (setPrice)
        {
           var platformProduct = currentIRalteroProduct.PlatformProduct;
           if (platformProduct != null)
           {
               // The price text is left untouched until the store supplies a platform product.
               priceUIText.text = PriceHelper.GetPriceTextFromProduct(platformProduct);

           }  

        }
        
    }
    public void SetBundleInformation(Raltero.Api.IRalteroProduct ralteroProduct)
    {
        currentIRalteroProduct = ralteroProduct;
        // Setting the product refreshes the button at once, so it reflects the store data as soon
        // as products update.
        RefreshUI();
    }
    
    public void Purchase()
    {
        Purchase(null);
    }
    
    public void Purchase(Ixviro.V1_0.Dispatcher sender)
    {
        // The tap is ignored while another purchase is open or another bundle is animating; see
        // ShouldCoinBundleButtonRespond.
        if (!CoinsPurchaseUI.Inst.ShouldCoinBundleButtonRespond(this))
        {
            return;
        }

        // Set before the store call so that further taps on any bundle are refused. It is cleared
        // in the result callback or in the catch blocks.
        CoinsPurchaseUI.Inst.tokenPurchaseTapped = true;
        PlayClickAnimation();
        var productId = GetProductId();
        var storeService = RalteroApplication.Instance.GetService<IStoreService>();
        if (storeService != null)
        {
            // StartActivity here is paired with StopActivity in both catch blocks and at the top
            // of the result callback.
            RalteroApplication.Instance.PlatformProvider.StartActivity();
            
            try
            {
                TPL.IAPInfo(productId,"purchase_started");
                purchaseInProgress = true;
                // The result arrives later in HandleCoinPurchaseResult; exceptions thrown directly
                // by this call are handled below.
                storeService.PurchaseProduct(productId, RalteroApplication.Instance.GameService.ActiveGame, "CoinPurchaseUI", HandleCoinPurchaseResult);
            }
            catch(PurchaseInProgressException pipex)
            {
                purchaseInProgress = false;
                CoinsPurchaseUI.Inst.tokenPurchaseTapped = false;
                RalteroApplication.Instance.PlatformProvider.StopActivity();
                RalteroApplication.LogError(pipex);
                string log = string.Format("coin purchase in progress. error: {0} ", pipex.Message);
                TPL.IAPWarn(productId, "purchase_in_progress", log);
                GenericDialog.Inst.Alert(CoinsPurchaseUI.Inst.purchaseInProgressTitle, CoinsPurchaseUI.Inst.purchaseInProgressMsg);
            }
            catch(Exception ex)
            {
                purchaseInProgress = false;
                CoinsPurchaseUI.Inst.tokenPurchaseTapped = false;
                RalteroApplication.Instance.PlatformProvider.StopActivity();
                RalteroApplication.LogError(ex);
                string log = string.Format("coin purchase attempt failed. error: {0}", ex.Message);
                TPL.IAPError(productId, "purchase_unavailble", log);
                GenericDialog.Inst.Alert(CoinsPurchaseUI.Inst.purchaseUnavailableTitle, CoinsPurchaseUI.Inst.purchaseUnavailableMsg);
            }
        }
        else
        {
            purchaseInProgress = false;
            string log = "store service is null when attempting to buy coins";
            TPL.IAPWarn(productId, "purchase_unavailble", log);
        }
    }
    
    private void HandleCoinPurchaseResult(AsyncCallResult result)
    {
        RalteroApplication.Instance.PlatformProvider.StopActivity();
        CoinsPurchaseUI.Inst.tokenPurchaseTapped = false;
        var purchaseSucceeded = false;
        var productId = GetProductId();
        
        try
        {
            // Exceptions in this block are sorted by type into log entries and alerts. A true
            // result changes nothing here, so purchaseInProgress stays set until
            // TokenPurchaseSuccess.
            purchaseSucceeded = result.GetResult<bool>();
            
            if (!purchaseSucceeded)
            {
                purchaseInProgress = false;
                string log = string.Format("coin purchase unsuccessful");
                TPL.IAPWarn(productId, "purchase_failed", log);
            }
        }
        catch (StoreServiceTimeoutException stex)
        {
            purchaseInProgress = false;
            string log = string.Format("coin purchase timeout. error: {0}", stex.Message);
            TPL.IAPWarn(productId, "purchase_timeout", log);
            GenericDialog.Inst.Alert(CoinsPurchaseUI.Inst.purchaseTimeoutTitle, CoinsPurchaseUI.Inst.purchaseTimeoutMsg);
        }
        catch (PurchaseFailedException pfex)
        {
            purchaseInProgress = false;
            string log = string.Format("coin purchase unavailable. error: {0}", pfex.Message);
            TPL.IAPWarn(productId, "purchase_unavailable", log);
            GenericDialog.Inst.Alert(CoinsPurchaseUI.Inst.purchaseUnavailableTitle, CoinsPurchaseUI.Inst.purchaseUnavailableMsg);
        }
        catch (PurchaseCancelledException)
        {
            purchaseInProgress = false;
            TPL.IAPInfo(productId,"purchase_cancelled");
            if (DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_CANCEL, "coins-" + cents))
            {
                CoinsPurchaseUI.Inst.Hide();
            }
        }
        catch (Exception ex)
        {
            purchaseInProgress = false;
            string log = string.Format("coin purchase failed. error: {0}", ex.Message);
            TPL.IAPError(productId, "purchase_error", log);
            GenericDialog.Inst.Alert(CoinsPurchaseUI.Inst.purchaseFailTitle, CoinsPurchaseUI.Inst.purchaseFailMsg); 
        }
    }

    public void TokenPurchaseSuccess(string productId, string transactionId)
    {
        var bundleInfo = TripeaksGlobals.Inst.tokenStoreCfg.getBundlePriceInfo(productId);
        // GetAmount is the base grant, before any coin-pack benefit is applied.
        var tokenGain = bundleInfo.GetAmount(productId);
        var tokenGain_original = tokenGain;
        var tokenAdjust_Benefit = 0;

        BenefitEffect benefit = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_COIN_PACK);
        string benefitId = null;
        if (benefit != null)
        {
            benefitId = benefit.benefitId;
            TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_COIN_PACK, tokenGain);
            // The benefit multiplies the grant: 1000 coins at a percVal of 1.5 give 1500, and the
            // extra 500 is recorded separately as the benefit adjustment.
            tokenGain = Mathf.RoundToInt(tokenGain * benefit.percVal);
            tokenAdjust_Benefit = tokenGain - tokenGain_original;
        }
        
        var pd = PlayerData.GetPlayerData();
        // The coin animation stays paused until the player dismisses the confirmation or VIP
        // dialog, whose callbacks resume it.
        pd.PauseCoinAnim();

        // During a game the change is recorded with level info; otherwise it is recorded with the
        // general adjust info.
        if (TriPeaks.Inst.IsPlayingGame)
        {
            pd.ChangeCoins(tokenGain, new PlayerData.TokenAdjustForLevelInfo("tokens_purchased", -1, -1, string.Empty, benefitId, tokenAdjust_Benefit));
        }
        else
        {
            pd.ChangeCoins(tokenGain, new PlayerData.TokenAdjustInfo("tokens_purchased", string.Empty, string.Empty, benefitId, tokenAdjust_Benefit));
        }        

        var alohaPoint = 0;
        // Without VIP, a plain alert confirms the purchase. With VIP, points are added and the VIP
        // purchase view is shown, and those points are the only nonzero alohaPoint recorded below.
        if (!VIPManager.IsVIPAvailable())
        {
            var title = Text.Inst[CoinsPurchaseUI.Inst.purchaseConfirmTitle];
            var message = string.Format(Text.Inst[CoinsPurchaseUI.Inst.purchaseConfirmMessage], string.Format("{0:n0}", tokenGain));
            
            GenericDialog.Inst.Alert(title, message, "OK", () =>
            {
                pd.ResumeCoinAnim();

                if (DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, "coins-" + cents))
                {
                    CoinsPurchaseUI.Inst.Hide();
                }
            });
        }
        else 
        {
            VIPManager.UpgradeVIPPoints(bundleInfo.alohaPoints, "tokens_purchased", productId);
            alohaPoint = bundleInfo.alohaPoints;
            VIPPurchaseUIController.LoadAndCall(inst =>
            {
                inst.InitializeAndShow(tokenGain, 0, 0, null, bundleInfo.alohaPoints, () =>
                {
                    pd.ResumeCoinAnim();

                    if (DIPSCfg.Inst.Trigger(DIPSTriggerType.PAYMENT_SUCCESS, "coins-" + cents))
                    {
                        CoinsPurchaseUI.Inst.Hide();
                    }
                });
            });
        }

        // The transaction is recorded with the final grant, including any benefit.
        TripeaksIAPSyncNamespace.Inst.AddTransaction(transactionId, productId, cents, tokenGain, 0, null, null, null, alohaPoint);
        int centsSpent = cents;
        TriPeaksAnalyticsHelper.savedData.totalAmountTokensPurchased += tokenGain;
        TriPeaksAnalyticsHelper.savedData.AddToTotalSpentInCents(centsSpent);
        
        // A success that arrives with no purchase open from this button is logged as recovered.
        if (!purchaseInProgress)
        {
            TPL.IAPInfo(productId, "purchase_recovered", string.Empty, transactionId);
        }

        purchaseInProgress = false;
        
        TripeaksAnalyticsV2.SendPurchaseEvent("tokens", productId, tokenGain, transactionId, null, null);
    }

    public void OnClickStarted()
    {
        if (!CoinsPurchaseUI.Inst.ShouldCoinBundleButtonRespond(this))
        {
            return;
        }

        PlayOnClickStartedAnimation();
    }

    void PlayClickAnimation()
    {
        if (animator)
        {
            animator.Play("OnClick");
        }
    }

    void PlayOnClickStartedAnimation()
    {
        if (animator)
        {
            animator.Play("OnClickStarted");
        }
    }
}
