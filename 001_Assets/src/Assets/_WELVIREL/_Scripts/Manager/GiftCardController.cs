/*
 * Configures the face of one dealt reward card. SetupGiftCard records the parent and lock state,
 * assigns icons, and lets EnabledTreasureCardGOs reset every image and text before enabling the
 * ones for the reward type, whose labels come from translation keys and whose counts come from
 * coinRewardAmount. Coin and Aloha cards also start fly-over coroutines that read their targets
 * from GiftBoxRewardManager.Inst, so the manager must exist during setup. A locked card skips
 * those fly-overs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GiftCardController : MonoBehaviour
{
    public GameObject starBurstGO;

    /// <summary>
    /// Shown when the reward is inactive. The fly-over coroutines check it and skip locked cards.
    /// </summary>
    public GameObject lockObj;

    public GameObject vipPremiumCardFront;
    public GameObject normalCardFront;

    #region Aloha Controllers
    public TokenFlyOver flyCoins;
    public GameObject alohaPointPrefab;
    #endregion

    #region Reward Controllers
    public GameObject luauTitleObj;
    public Image boosterImg;
    public Image coinsImg;
    public Image wildsImg;
    public Image rsbImg;
    public Image freeplayImg;
    public Image giftboxImg;
    public Image alohaImg;
    public Image luauImg;
    public Image randomBoosterImg;
    public Image volcanoCardImg;
    #endregion

    #region Text Controllers
    public UnityEngine.UI.Text amntTxt;
    public UnityEngine.UI.Text totalTxt;
    #endregion

    /// <summary>
    /// Stored by SetupGiftCard and handed to flyCoins before each fly-over.
    /// </summary>
    private Transform parent;

    /// <summary>
    /// Records the type last enabled. The RandomBooster path does not set it and keeps the earlier
    /// value.
    /// </summary>
    private PoisTreasureCard.PoisTreasureCardReward.RewardType setReward;

    /// <summary>
    /// Hides every reward image and text, so only what the type's Enable method switches on stays
    /// visible. The lock, Luau title and card fronts are set separately by SetupGiftCard.
    /// </summary>
    private void ResetCard()
    {
        starBurstGO.SetActive(false);
        boosterImg.gameObject.SetActive(false);
        coinsImg.gameObject.SetActive(false);
        wildsImg.gameObject.SetActive(false);
        rsbImg.gameObject.SetActive(false);
        freeplayImg.gameObject.SetActive(false);
        giftboxImg.gameObject.SetActive(false);
        alohaImg.gameObject.SetActive(false);
        luauImg.gameObject.SetActive(false);
        randomBoosterImg.gameObject.SetActive(false);
        volcanoCardImg.gameObject.SetActive(false);
        amntTxt.gameObject.SetActive(false);
        totalTxt.gameObject.SetActive(false);
    }

    /// <summary>
    /// parent and the lock state are set before the type switch because the coin and Aloha
    /// coroutines started there read both. isPremiumVIP_ chooses between the two card fronts and
    /// shows the Luau title on the premium one.
    /// </summary>
    public void SetupGiftCard(PoisTreasureCard.PoisTreasureCardReward reward_, PowerUp.PowerUpType levelBooster_, Sprite coinIcon_, Sprite giftboxIcon_, 
                            Transform parent_, bool isActive = true, bool isPremiumVIP_ = false)
    {
        parent = parent_;

        lockObj.SetActive(!isActive);

        coinsImg.sprite = coinIcon_;
        giftboxImg.sprite = giftboxIcon_;

        EnabledTreasureCardGOs(reward_, levelBooster_, reward_.coinRewardAmount);

        luauTitleObj.SetActive(isPremiumVIP_);
        normalCardFront.SetActive(!isPremiumVIP_);
        vipPremiumCardFront.SetActive(isPremiumVIP_);
    }

    public void PlayCardRevealSFX() 
    {
    }

    /// <summary>
    /// A type with no case here leaves the card blank after the reset.
    /// </summary>
    private void EnabledTreasureCardGOs(PoisTreasureCard.PoisTreasureCardReward reward, PowerUp.PowerUpType levelBooster, int amount)
    {
        ResetCard();

        switch (reward.rewardType)
        {
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.RandomBooster:
                EnableRandomBoosterGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins:
                EnableCoinGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild:
                EnableWildGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster:
                EnableRsbGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster:
                EnableLevelBoosterGO(reward, levelBooster);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay:
                EnableFreeplayGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox:
                EnableGiftboxGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Aloha:
                EnableAlohaGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau:
                EnableLuauGO(reward);
                break;
            case PoisTreasureCard.PoisTreasureCardReward.RewardType.VolcanoCard:
                EnableVolcanoCardGO(reward);
                break;
        }
    }

    private void EnableGiftboxGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.Giftbox;
        giftboxImg.gameObject.SetActive(true);

        totalTxt.text = Text.Inst.TranslateIfContains("chest");
        totalTxt.gameObject.SetActive(true);

        // An amount of 2 shows "x2".
        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);
    }

    private void EnableAlohaGO(PoisTreasureCard.PoisTreasureCardReward reward) 
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.Aloha;
        alohaImg.gameObject.SetActive(true);

        totalTxt.text = Text.Inst.TranslateIfContains("aloha_points");
        totalTxt.gameObject.SetActive(true);

        // Aloha shows a plus sign: 150 shows "+150". The fly-over coroutine starts as soon as the
        // label is set.
        amntTxt.text = "+" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);

        UpdateMgr.Inst.StartSequence(PlayAlohaPoints(parent));
    }

    private void EnableLuauGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.Luau;
        luauImg.gameObject.SetActive(true);

        // The enum name, such as "Luau", serves as the translation key.
        totalTxt.text = Text.Inst.TranslateIfContains(reward.rewardType.ToString());
        totalTxt.gameObject.SetActive(true);

        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);
    }

    private void EnableVolcanoCardGO(PoisTreasureCard.PoisTreasureCardReward reward) 
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.VolcanoCard;
        volcanoCardImg.gameObject.SetActive(true);

        totalTxt.text = Text.Inst.TranslateIfContains(reward.rewardType.ToString());
        totalTxt.gameObject.SetActive(true);

        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);
    }

    private void EnableCoinGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.Coins;
        // Coins show a grouped total, such as 2500 as "2,500", and no separate count text.
        totalTxt.text = string.Format("{0:n0}", reward.coinRewardAmount);
        coinsImg.gameObject.SetActive(true);
        totalTxt.gameObject.SetActive(true);

        UpdateMgr.Inst.StartSequence(PlayCoinBurst(parent));
    }

    /// <summary>
    /// Shows only the label and image, with no count.
    /// </summary>
    private void EnableRandomBoosterGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        totalTxt.text = Text.Inst.TranslateIfContains("random_booster");
        randomBoosterImg.gameObject.SetActive(true);
        totalTxt.gameObject.SetActive(true);
    }

    /// <summary>
    /// The lock is checked after the WaitForSeconds, so a lock applied during the delay still
    /// cancels the burst. The manager's coin icon and total text are the targets.
    /// </summary>
    IEnumerator PlayCoinBurst(Transform parent)
    {
        yield return new WaitForSeconds(.3f);

        if (flyCoins == null || lockObj.activeSelf)
            yield break;

        flyCoins.parent = parent;
        flyCoins.Fly(GiftBoxRewardManager.Inst.coinImgTran, GiftBoxRewardManager.Inst.totalCoins, true);
    }

    /// <summary>
    /// Checks the lock straight away, with no delay. It switches the splash prefab to Aloha points
    /// and aims at the rainbow end, or at null when there is no rainbow controller. It then waits
    /// and yields the rainbow progress so the sequence follows it.
    /// </summary>
    IEnumerator PlayAlohaPoints(Transform parent) 
    {
        if (flyCoins == null || lockObj.activeSelf)
            yield break;

        flyCoins.parent = parent;
        flyCoins.coinSplashPrefab = alohaPointPrefab;

        Transform dest = null;
        VIPRainbowController rainbow = GiftBoxRewardManager.Inst.kahunaUpsell.GetRainbowController();
        if (rainbow != null)
            dest = rainbow.rainbowEndIndicator.transform;

        flyCoins.Fly(dest, null, false);
        yield return new WaitForSeconds(.3f);
        yield return GiftBoxRewardManager.Inst.kahunaUpsell.ProgressRainbow();
    }

    private void EnableFreeplayGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.Freeplay;
        freeplayImg.gameObject.SetActive(true);

        totalTxt.text = Text.Inst.TranslateIfContains("freeplay");
        totalTxt.gameObject.SetActive(true);

        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the position of the value's name among the enum's names, or -1 when no name matches.
    /// For example, a value listed third returns 2.
    /// </summary>
    private int GetIndexFromPowerUpType(PowerUp.PowerUpType levelBooster)
    {
        string[] powerUpNames = System.Enum.GetNames(typeof(PowerUp.PowerUpType));
        for (int i = 0; i < powerUpNames.Length; i++) {
            if (levelBooster.ToString() == powerUpNames[i]) {
                return i;
            }
        }
        return -1;
    }

    private void EnableLevelBoosterGO(PoisTreasureCard.PoisTreasureCardReward reward, PowerUp.PowerUpType levelBooster)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.LevelBooster;
        string title = null;
        string[] arr = TriPeaksUpsellPowerDialog.Inst.powerTitles;
        // Titles are offset by one from the enum names, so the first name has no title. An index
        // out of range leaves title null before translation.
        int index = GetIndexFromPowerUpType(levelBooster) - 1;
        if (index >= 0 && index < arr.Length) {
            title = arr[index];
        }
        totalTxt.text = Text.Inst.TranslateIfContains(title);
        totalTxt.gameObject.SetActive(true);

        // Types with no case keep whatever sprite boosterImg already had.
        switch (levelBooster)
        {
            case PowerUp.PowerUpType.DynamiteDiffuser:
                boosterImg.sprite = GiftBoxRewardManager.Inst.deactivator;
                break;
            case PowerUp.PowerUpType.MoreTime:
                boosterImg.sprite = GiftBoxRewardManager.Inst.moreTime;
                break;
            case PowerUp.PowerUpType.Hook:
                boosterImg.sprite = GiftBoxRewardManager.Inst.hook;
                break;
            case PowerUp.PowerUpType.SunShine:
                boosterImg.sprite = GiftBoxRewardManager.Inst.streakDouble;
                break;
            case PowerUp.PowerUpType.MagicEye:
                boosterImg.sprite = GiftBoxRewardManager.Inst.magicEye;
                break;
            case PowerUp.PowerUpType.TouristMap:
                boosterImg.sprite = GiftBoxRewardManager.Inst.unTrapped;
                break;
            case PowerUp.PowerUpType.ShowNTell:
                boosterImg.sprite = GiftBoxRewardManager.Inst.showNTell;
                break;
            case PowerUp.PowerUpType.WaveBreaker:
                boosterImg.sprite = GiftBoxRewardManager.Inst.waveBreaker;
                break;
            case PowerUp.PowerUpType.ASongOfIceAndFire:
                boosterImg.sprite = GiftBoxRewardManager.Inst.fire;
                break;
        }
        boosterImg.gameObject.SetActive(true);
        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);
    }

    private void EnableWildGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.Wild;
        wildsImg.gameObject.SetActive(true);
        // Like the other count types, the quantity comes from coinRewardAmount: 3 shows "x3".
        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);

        totalTxt.text = Text.Inst.TranslateIfContains("wild");
        totalTxt.gameObject.SetActive(true);
    }

    private void EnableRsbGO(PoisTreasureCard.PoisTreasureCardReward reward)
    {
        setReward = PoisTreasureCard.PoisTreasureCardReward.RewardType.RedStarBooster;
        rsbImg.gameObject.SetActive(true);
        // Same layout as Wild: image, "x" count, and the "rsb" translated label.
        amntTxt.text = "x" + reward.coinRewardAmount.ToString();
        amntTxt.gameObject.SetActive(true);

        totalTxt.text = Text.Inst.TranslateIfContains("rsb");
        totalTxt.gameObject.SetActive(true);
    }
}
