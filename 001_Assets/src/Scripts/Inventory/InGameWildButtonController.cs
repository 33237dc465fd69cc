/*
 * Shows the in-game wild button in one of two ways: as a priced sale offer when the player owns no
 * wilds, or as a count of owned wilds. The display is refreshed each time the controller starts
 * showing. A click starts a wild purchase only when TriPeaks allows a wild to be used.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;

/// <summary>
/// Controls the In-game Wild buttons
/// </summary>
public class InGameWildButtonController : UIBaseController
{
    public UnityEngine.UI.Text wildCountTextUI;
    public UnityEngine.UI.Text priceTextUI;

    public GameObject priceObj;
    public GameObject counterObj;
    public GameObject saleBannerObj;

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        Refresh();
    }

    public void Refresh()
    {
        int wildCount = StoreInventory.Inst.wildCount.Data;
        // Only a count of exactly zero shows the price; any other value, negative included, shows
        // the counter.
        if (wildCount == 0)
        {
            saleBannerObj.SetActive(true);
            priceObj.SetActive(true);
            counterObj.SetActive(false);
        }
        else
        {
            saleBannerObj.SetActive(false);
            priceObj.SetActive(false);
            counterObj.SetActive(true);
            wildCountTextUI.text = wildCount.ToString();
        }
    }

    public void UpdatePrice(string price_)
    {
        if (priceTextUI)
        {
            priceTextUI.text = price_;
        }
    }

    public void OnWildButtonClicked()
    {
        if(TriPeaks.Inst.UserCanUseWild())
            TriPeaks.Inst.StartBuyWild();
    }
}
