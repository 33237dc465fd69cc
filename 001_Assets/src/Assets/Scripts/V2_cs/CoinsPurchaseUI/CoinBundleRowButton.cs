/*
 * Fills the percentage banner and the coin amount layout on a row-style coin bundle button, on top
 * of the shared text set by the base class. The banner follows the same sale and config rules as
 * the badge button. The amount text moves to a separate position whenever the previous amount is
 * shown.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Raltero.Api;

public class CoinBundleRowButtonUI : CoinBundleUI {

    public GameObject percentageBannerObj;
    public UnityEngine.UI.Text percentageTextUI;
    public RectTransform amountRectTrans;
    public GameObject wasAmountObj;

    public override void RefreshUI()
    {
        if (currentIRalteroProduct == null)
        {
            return;
        }
        
        base.RefreshUI();
        
        var tokenStoreCfg = TripeaksGlobals.Inst.tokenStoreCfg;
        var isOnSale = tokenStoreCfg.isOnCoinSale();
        var facebookProduct = IsFacebookProduct(currentIRalteroProduct);
        var bundleInfo = tokenStoreCfg.getBundlePriceInfo(currentIRalteroProduct.ProductId);
        if (bundleInfo == null)
        {
            Debug.LogError("Can't find product with id " + currentIRalteroProduct.ProductId);
            return;
        }

        if (isOnSale)
        {
            if (tokenStoreCfg.showPercentage)
            {
                // During a sale the percentage is derived: an amount of 1500 against a wasAmount
                // of 1000 gives 0.5, shown as "+50%".
                var valueIncrease = ((float)bundleInfo.amount / (float)bundleInfo.wasAmount) - 1.0f;
                var textPercentage = "+" + (int)(valueIncrease * 100.0f) + "%";                
                percentageTextUI.text = textPercentage;
                percentageBannerObj.SetActive(true);
            }
            else
            {
                percentageBannerObj.SetActive(false);
            }
        }
        else
        {
            if (tokenStoreCfg.showPercentage)
            {
                if (!bundleInfo.fbPercentage.Equals("-") || !bundleInfo.guestPercentage.Equals("-"))
                {
                    var textPercentage = facebookProduct ? bundleInfo.fbPercentage : bundleInfo.guestPercentage;
                    percentageTextUI.text = textPercentage;
                    percentageBannerObj.SetActive(true);

                    // Jumps past the line that hides the banner, so the banner stays visible.
                    goto BEST_PRICE_SETTING_COMPLETE;
                }

            }
            
            percentageBannerObj.SetActive(false);
        }
        
        BEST_PRICE_SETTING_COMPLETE:
        
        if (isOnSale && tokenStoreCfg.showWasAmount)
        {
            amountRectTrans.anchoredPosition = tokenStoreCfg.tokenAmountRowPosIfShowWas;
        }
        else
        {
            amountRectTrans.anchoredPosition = tokenStoreCfg.tokenAmountRowPos;
        }
        
        wasAmountObj.SetActive(isOnSale && tokenStoreCfg.showWasAmount);
    }
    

}
