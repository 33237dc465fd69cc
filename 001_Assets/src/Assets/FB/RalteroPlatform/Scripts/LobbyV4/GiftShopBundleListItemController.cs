/*
 * Fills one gift-shop list row with a name, a count and an icon, taken either from a single
 * giftbox item config or from a whole giftbox config. The caller picks an Initialize overload.
 * Both overloads draw the localized text first and then pick a sprite from the icon fields on
 * GiftShopUIController.Inst, so the icon is set only if that controller exists when the row is
 * initialized.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftShopBundleListItemController : MonoBehaviour
{
    // Inspector
    public UnityEngine.UI.Text itemName;
    public UnityEngine.UI.Text randomItemCount;
    public Image image;

    /// <summary>
    /// Each Initialize overload sets only its own config field, and the other field keeps whatever
    /// value it had before.
    /// </summary>
    private GiftboxItemCfg giftboxItemCfg;
    private GiftBoxCfg giftboxCfg;

    public void Initialize(GiftboxItemCfg giftboxItemCfg_)
    {
        giftboxItemCfg = giftboxItemCfg_;

        itemName.DrawLocalizedText(Text.Inst.TranslateIfContains(giftboxItemCfg.displayName));
        // Only amountMin is displayed, so a config with amountMin 3 shows "3" whatever else it
        // holds.
        randomItemCount.DrawLocalizedText(giftboxItemCfg.amountMin.ToString());
        
        // Without the UI controller no icon is set and the image keeps its previous sprite, but
        // the text is still drawn.
        if (GiftShopUIController.Inst != null)
        {
            // Reward types with no case here leave the sprite unchanged, and level boosters go one
            // step further to pick a per-power-up icon.
            switch (giftboxItemCfg.rewardType)
            {
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
                    SetImage(GiftShopUIController.Inst.wildIcon);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
                    SetImage(GiftShopUIController.Inst.coinIcon);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
                    SetImage(GiftShopUIController.Inst.redstarIcon);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay:
                    SetImage(GiftShopUIController.Inst.freeplayIcon);
                    break;
                case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
                    SetupPowerUpIcon(giftboxItemCfg.powerupType);
                    break;
            }
        }
    }

    /// <summary>
    /// Maps a power-up to its sprite field on GiftShopUIController.Inst, where some pairs differ in
    /// name (SunShine uses streakDoubleIcon, TouristMap uses untrapIcon). It is reached only after
    /// Initialize has found Inst non-null, and unlisted types leave the sprite as it was.
    /// </summary>
    private void SetupPowerUpIcon(PowerUp.PowerUpType powerupType)
    {
        switch (powerupType)
        {
            case PowerUp.PowerUpType.ASongOfIceAndFire:
                SetImage(GiftShopUIController.Inst.fireIcon);
                break;
            case PowerUp.PowerUpType.DynamiteDiffuser:
                SetImage(GiftShopUIController.Inst.deactivatorIcon);
                break;
            case PowerUp.PowerUpType.Hook:
                SetImage(GiftShopUIController.Inst.hookIcon);
                break;
            case PowerUp.PowerUpType.MagicEye:
                SetImage(GiftShopUIController.Inst.magicEyeIcon);
                break;
            case PowerUp.PowerUpType.MoreTime:
                SetImage(GiftShopUIController.Inst.moreTimeIcon);
                break;
            case PowerUp.PowerUpType.ShowNTell:
                SetImage(GiftShopUIController.Inst.showNTellIcon);
                break;
            case PowerUp.PowerUpType.SunShine:
                SetImage(GiftShopUIController.Inst.streakDoubleIcon);
                break;
            case PowerUp.PowerUpType.TouristMap:
                SetImage(GiftShopUIController.Inst.untrapIcon);
                break;
            case PowerUp.PowerUpType.WaveBreaker:
                SetImage(GiftShopUIController.Inst.waveBreakerIcon);
                break;
        }
    }

    /// <summary>
    /// The giftbox overload labels the row with the random-cards text and, when the controller
    /// exists, the reward-card icon, whatever the giftbox contains.
    /// </summary>
    public void Initialize(GiftBoxCfg giftboxCfg_)
    {
        giftboxCfg = giftboxCfg_;

        itemName.DrawLocalizedText(Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_RANDOM_CARDS));
        randomItemCount.DrawLocalizedText(giftboxCfg.amountMin.ToString());

        if (GiftShopUIController.Inst != null)
        {
            SetImage(GiftShopUIController.Inst.rewardCardIcon);
        }
    }

    private void SetImage(Sprite sprite)
    {
        image.sprite = sprite;
    }
}
