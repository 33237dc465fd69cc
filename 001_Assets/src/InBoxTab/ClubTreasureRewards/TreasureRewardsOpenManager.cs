/*
 * Dialog that shows what one perk's gift box holds: the type title, the card count range, the
 * value range and the chest picture. The caller sets perk before Show, because OnDidStartShow
 * reads it. The dialog destroys its own object once hidden, so each opening needs a new instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;

public class TreasureRewardsOpenManager : UIBaseModalDialogController
{
    public Image chestImg;
    public UnityEngine.UI.Text cardNumTxt;
    public UnityEngine.UI.Text valueTxt;
    public UnityEngine.UI.Text titleTxt;

    /// <summary>
    /// Hidden in the inspector because it is assigned in code right before Show.
    /// </summary>
    [HideInInspector]
    public PerkModel perk;

    void Awake()
    {
        GetComponent<Canvas>().worldCamera = Camera.main;

    }
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        SetChestInfo();
    }

    void SetChestInfo()
    {
        if(perk == null)
        {
            TPL.Warn("TreasureRewardsOpenManager: Perk is null");
            return;
        }

        PerkCfgData perkCfgData = perk.GetCfg();

        // A missing perk config or box config leaves the texts and picture as they are in the
        // prefab.
        if (perkCfgData != null)
        {
            GiftBoxCfg giftBoxCfg = GiftBoxDBCfg.Inst.GetGiftBoxById(perkCfgData.giftboxId);
            
            if(giftBoxCfg != null)
            {
                titleTxt.text = Text.Inst.TranslateIfContains(giftBoxCfg.giftboxType.ToString());
                cardNumTxt.text = giftBoxCfg.amountMin+" - "+ giftBoxCfg.amountMax;
                // n0 gives group separators and no decimals, so 12500 shows as 12,500 under an
                // English culture.
                valueTxt.text = string.Format("{0:n0}", giftBoxCfg.minValue) + " - "+string.Format("{0:n0}", giftBoxCfg.maxValue);
                chestImg.sprite = GiftBoxRewardData.Inst.GetGiftboxImage(giftBoxCfg.giftboxType);
            }
        }
    }

    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();
        Destroy(gameObject);
    }
}
