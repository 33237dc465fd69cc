/*
 * Fills a row-style coin bundle button that also shows VIP points and a coin-pack bonus
 * percentage. After the base class sets the price and amounts, it reads the coin-pack benefit, and
 * the resulting percentage text decides the layout. No bonus during a sale uses a separate
 * no-bonus sale group and returns early. Otherwise the bonus group and total width are set, and
 * either the sale or the regular amount texts are filled.
 */
using UnityEngine;
using UnityEngine.UI;
using Raltero.Api;

public class CoinBundleRowButtonUIV2 : CoinBundleUI 
{
    public UnityEngine.UI.Text vipPercText;
    public UnityEngine.UI.Text alohaPointsText;
    public GameObject onsaleObj;
    public GameObject bonusGrpObj;
    public GameObject noBonusSaleGrpObj;
    
    public UnityEngine.UI.Text onsaleNoBonusWasCoinAmtUIText;
    public UnityEngine.UI.Text onsaleNoBonusCoinAmtUIText;

    public UnityEngine.UI.Text onsaleWasCoinAmtUIText;
    public UnityEngine.UI.Text onsaleCoinAmtUIText;

    public LayoutElement totalCoinsLayout;

    /// <summary>
    /// Preferred widths for the total-coins element, which is wider when the bonus group is hidden.
    /// </summary>
    int totalCoinObjPaddingWithoutBonus = 350;
    int totalCoinObjPaddingWithBonus = 225;

    public override void RefreshUI()
    {
        if (currentIRalteroProduct == null)
        {
            return;
        }

        base.RefreshUI();

        var tokenStoreCfg = TripeaksGlobals.Inst.tokenStoreCfg;
        var isOnSale = tokenStoreCfg.isOnCoinSale();

        var bundleInfo = tokenStoreCfg.getBundlePriceInfo(currentIRalteroProduct.ProductId);
        if (bundleInfo == null)
        {
            Debug.LogError("Can't find product with id " + currentIRalteroProduct.ProductId);
            return;
        }

        alohaPointsText.text = bundleInfo.alohaPoints.ToString("N0");

        BenefitEffect bc = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_COIN_PACK);
        if (bc != null && bc.percVal != 0)
        {
            // percVal is a multiplier: 1.5 turns 1000 coins into 1500 and the text into "50%".
            // Only the shown text changes; curAmount keeps the amount the base class set.
            coinAmtUIText.text = (Mathf.RoundToInt(curAmount * bc.percVal)).ToString("N0");
            vipPercText.text = Mathf.RoundToInt((bc.percVal * 100) - 100) + "%";
        }
        else
        {
            vipPercText.text = "0%";
        }

        // The decision rests on the text, so a multiplier that rounds to 0% counts as no bonus.
        if (vipPercText.text == "0%")
        {
            if (isOnSale)
            {
                bonusGrpObj.SetActive(false);
                totalCoinsLayout.gameObject.SetActive(false);
                noBonusSaleGrpObj.SetActive(true);

                onsaleNoBonusWasCoinAmtUIText.text = wasAmount.ToString("N0");
                onsaleNoBonusCoinAmtUIText.text = curAmount.ToString("N0");

                return;
            }

        }
        if (vipPercText.text == "0%")
        {
            bonusGrpObj.SetActive(false);
            totalCoinsLayout.preferredWidth = totalCoinObjPaddingWithoutBonus;
        }
        else 
        {
            bonusGrpObj.SetActive(true);
            totalCoinsLayout.preferredWidth = totalCoinObjPaddingWithBonus;
        }

        if (isOnSale)
        {
            onsaleObj.SetActive(true);
            noBonusSaleGrpObj.SetActive(false);
            totalCoinsLayout.gameObject.SetActive(true);
            // During a sale the regular amount text is hidden in favour of the sale pair of texts.
            wasCoinAmtUIText.gameObject.SetActive(false);

            onsaleWasCoinAmtUIText.text = wasAmount.ToString("N0");
            onsaleCoinAmtUIText.text = curAmount.ToString("N0");

        }
        else
        {
            onsaleObj.SetActive(false);
            wasCoinAmtUIText.gameObject.SetActive(true);
            wasCoinAmtUIText.text = curAmount.ToString("N0");
        }        
    }    
}
