/*
 * List row for one club perk. It shows the perk's position in the current event as a numbered
 * stone, the chest picture of the perk's gift box, and an inactive badge until the perk is
 * complete. Initialize must run with a perk before any click, because OnClickListItem hands that
 * perk to a new TreasureRewardsOpenManager dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureRewardListItemController : MonoBehaviour
{
    public Sprite[] stoneSprites;
    public Image stoneNumberImg;
    public Image chestTypeImg;
    public GameObject inactiveBadge;
    public GameObject treasureRewardOpenPrefab;
    PerkModel perk;
    /// <summary>
    /// Chest color captured on enable and restored on disable, which undoes the tint SetChestType
    /// applies.
    /// </summary>
    Color oriColor;

    void OnEnable()
    {
        if(chestTypeImg != null)
        {
            oriColor = chestTypeImg.color;
        }
    }

    void OnDisable()
    {
        if (chestTypeImg != null)
        {
            chestTypeImg.color = oriColor;
        }
    }

    public void Initialize(PerkModel perk_)
    {
        // A null perk only logs a warning, and the row keeps whatever it showed before.
        if (perk_ == null)
        {
            TPL.Warn("perkmodel is null!");
            return;
        }

        perk = perk_;
        int perkIndex = GetPerkIndex();
        SetStoneNumber(perkIndex);
        SetChestType();
        inactiveBadge.SetActive(!perk.IsComplete);
    }

    int GetPerkIndex()
    {
        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;

        // Returns the position of the perk id in the current event's list, or -1 when the id is
        // absent.
        for (int i = 0; i < curEvent.perkIds.Length; i++)
        {
            if (perk.perkId == curEvent.perkIds[i])
            {
                return i;
            }
        }
        return -1;
    }

    void SetStoneNumber(int index)
    {
        // Out-of-range indexes, including -1, leave the stone sprite unchanged; with 3 sprites,
        // index 3 is skipped.
        if (index < 0 || index >= stoneSprites.Length)
        {
            return;
        }

        stoneNumberImg.sprite = stoneSprites[index];
    }

    void SetChestType()
    {
        string giftBoxId = perk.GetCfg().giftboxId;
        GiftBoxCfg giftBoxCfg = GiftBoxDBCfg.Inst.GetGiftBoxById(giftBoxId);

        // A missing box config leaves both the chest sprite and the colors as they were.
        if (giftBoxCfg == null)
        {
            return;
        }

        GiftBoxType giftBoxType = giftBoxCfg.giftboxType;
        GiftBoxRewardData rewardData = GiftBoxRewardData.Inst;
        Sprite sprite = null;

        // Box types without a case leave sprite null, which clears the chest picture.
        switch (giftBoxType)
        {
            case GiftBoxType.wood_box:
                sprite = rewardData.woodbox;
                break;
            case GiftBoxType.gold_box:
                sprite = rewardData.goldbox;
                break;
            case GiftBoxType.ancient_box:
                sprite = rewardData.ancientbox;
                break;
        }

        // A complete perk shows the chest untinted and the number in the active color; otherwise
        // both use the default color.
        chestTypeImg.color = perk.IsComplete ? new Color(1f, 1f, 1f, 1f): PerkNumeralData.Inst.defaultNumColor;
        stoneNumberImg.color = perk.IsComplete ? PerkNumeralData.Inst.activeNumColor : PerkNumeralData.Inst.defaultNumColor;
        chestTypeImg.sprite = sprite;
    }

    public void OnClickListItem()
    {
        GameObject item = Instantiate(treasureRewardOpenPrefab);
        TreasureRewardsOpenManager manager = item.GetComponent<TreasureRewardsOpenManager>();
        manager.perk = perk;
        manager.Show();
    }
}
