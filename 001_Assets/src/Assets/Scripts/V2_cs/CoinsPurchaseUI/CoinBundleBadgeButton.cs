/*
 * Sets up the banner on a badge-style coin bundle button after the base class has filled in the
 * shared price and coin text. It picks between a percentage banner and a plain title banner from
 * the store config. During a coin sale the percentage is computed from the bundle's current and
 * previous amounts; otherwise it is the configured text for the Facebook or guest product. The
 * previous-amount object shows only during a sale, and only when the config asks for it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Raltero.Api;


public class CoinBundleBadgeButtonUI : CoinBundleUI {

    public RectTransform onSaleBannerTitleRectTrans;
    public UnityEngine.UI.Text onSalePercentageTextUI;
    public RectTransform bannerTitleRectTrans;
    public Image bannerImg;
    public GameObject wasAmountObj;

    public Sprite percentageBannerSpr;
    public Sprite nonPercentageBannerSpr;

    public override void RefreshUI()
    {
        // The base call runs before the null check here, and it returns early on its own when no
        // product is set.
        base.RefreshUI();

        if (currentIRalteroProduct == null)
        {
            return;
        }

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
                onSaleBannerTitleRectTrans.anchoredPosition = tokenStoreCfg.lftBtnTextObjShowPercentPos;
                // The ratio of new to old amount minus one is scaled and then cast to int, so the
                // fraction is truncated: 1250 over 1000 gives 0.25 and shows "+25%".
                var valueIncrease = ((float)bundleInfo.amount / (float)bundleInfo.wasAmount) - 1.0f;
                var textPercentage = "+" + (int)(valueIncrease * 100.0f) + "%";
                onSalePercentageTextUI.text = textPercentage;
                bannerImg.sprite = percentageBannerSpr;
                onSaleBannerTitleRectTrans.gameObject.SetActive(true);
                onSalePercentageTextUI.gameObject.SetActive(true);
                bannerTitleRectTrans.gameObject.SetActive(false);
            }
            else
            {
                bannerTitleRectTrans.anchoredPosition = tokenStoreCfg.lftBtnTextObjPos;
                bannerImg.sprite = nonPercentageBannerSpr;
                onSaleBannerTitleRectTrans.gameObject.SetActive(false);
                onSalePercentageTextUI.gameObject.SetActive(false);
                bannerTitleRectTrans.gameObject.SetActive(true);
            }
        }
        else
        {
            if (tokenStoreCfg.showPercentage)
            {
                // A "-" marks no percentage. If either variant has one, the text for this
                // product's variant is shown, and that text may itself be "-" when only the other
                // variant is set.
                if (!bundleInfo.fbPercentage.Equals("-") || !bundleInfo.guestPercentage.Equals("-"))
                {
                    var textPercentage = facebookProduct ? bundleInfo.fbPercentage : bundleInfo.guestPercentage;
                    onSalePercentageTextUI.text = textPercentage;
                    onSaleBannerTitleRectTrans.anchoredPosition = tokenStoreCfg.lftBtnTextObjShowPercentPos;
                    bannerImg.sprite = percentageBannerSpr;
                    onSaleBannerTitleRectTrans.gameObject.SetActive(true);
                    onSalePercentageTextUI.gameObject.SetActive(true);
                    bannerTitleRectTrans.gameObject.SetActive(false);
                    
                    // Skips the plain-banner setup below, which is the fallback both when
                    // percentages are off and when neither variant has one.
                    goto BEST_PRICE_SETTING_COMPLETE;
                }
            }
            
            bannerTitleRectTrans.anchoredPosition = tokenStoreCfg.lftBtnTextObjPos;
            bannerImg.sprite = nonPercentageBannerSpr;
            onSaleBannerTitleRectTrans.gameObject.SetActive(false);
            onSalePercentageTextUI.gameObject.SetActive(false);
            bannerTitleRectTrans.gameObject.SetActive(true);
        }
        
        BEST_PRICE_SETTING_COMPLETE:
        
        wasAmountObj.SetActive(isOnSale && tokenStoreCfg.showWasAmount);
    }
    

}
