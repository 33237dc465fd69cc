/*
 * Shows the inbox's daily VIP reward entry and claims its rewards. Initialize stores the basic and
 * premium benefits and cooldown flags, then picks a VIPState from them and the VIP timer. It
 * enters either the online view, which totals a coin preview from the benefits, or the collected
 * view. Accepting in any online state claims the rewards into rewardCfgList, records access times,
 * switches to the collected view, and starts a coroutine. That coroutine shows the rewards through
 * GiftBoxRewardManager and later resumes the coin animation that CollectRewards paused.
 * RewardShowCfg carries one item, its amount, and its active and premium flags to that display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;

public class InboxDailyVIPUIController : InboxMessageBaseUIController
{
    public Animator vipCoinAnim;
    public GameObject vipBadgePI;
    public GameObject coinValueObj;
    public GameObject perkIconObj;
    public GameObject vipIconObj;
    public GameObject collectedStampObj;
    public BetterButton collectBtn;
    public BetterButton activateBtn;
    public UnityEngine.UI.Text previousCoinText;

    private BenefitEffect[] basicBenefits;
    private BenefitEffect[] premiumBenefits;

    private bool isVIPTimerExpired;
    private bool isBasicCoolDownFinish;
    private bool isPremiumCoolDownFinish;
    private long newCoinValue;
    private VIPState currentVIPState = VIPState.NONE;
    private bool isAlohaPointsGiven;

    /// <summary>
    /// NONE holds only until Initialize runs. The three ONLINE states are the ones in which a click
    /// collects.
    /// </summary>
    private enum VIPState
    {
        NONE,
        ALL_ONLINE,
        BASIC_ONLINE_ONLY,
        PREMIUM_ONLINE_ONLY,
        ALL_COLLECTED
    }

    private List<RewardShowCfg> rewardCfgList = new List<RewardShowCfg>();

    /// <summary>
    /// State choice: neither cooldown finished gives ALL_COLLECTED. With the timer running, both
    /// finished gives ALL_ONLINE and only premium finished gives PREMIUM_ONLINE_ONLY. Otherwise a
    /// finished basic cooldown gives BASIC_ONLINE_ONLY. The remaining case, only premium finished
    /// with the timer expired, gives ALL_COLLECTED.
    /// </summary>
    public override void Initialize(BenefitEffect[] basicBenefits_, BenefitEffect[] premiumBenefits_, InboxListItemUIController uiController, bool isBasicCoolDownFinish_, bool isPremiumCoolDownFinish_)
    {
        base.Initialize(basicBenefits_, premiumBenefits_, uiController, isBasicCoolDownFinish, isPremiumCoolDownFinish);

        basicBenefits = basicBenefits_;
        premiumBenefits = premiumBenefits_;
        this.isBasicCoolDownFinish = isBasicCoolDownFinish_;
        this.isPremiumCoolDownFinish = isPremiumCoolDownFinish_;

        isVIPTimerExpired = VIPMainController.Inst.HasVIPTimerExpired();

        // The badge setup runs as a sequence bound to this GameObject, since the badge child may
        // not exist yet.
        UpdateMgr.Inst.StartSequence(gameObject, SetupVIPBadge());

        if (isBasicCoolDownFinish == false && isPremiumCoolDownFinish == false)
        {
            currentVIPState = VIPState.ALL_COLLECTED;
            EnterCollected();
        }
        else if (!isVIPTimerExpired && isBasicCoolDownFinish && isPremiumCoolDownFinish)
        {
            currentVIPState = VIPState.ALL_ONLINE;
            EnterVIPOnline();
        }
        else if (!isVIPTimerExpired && isBasicCoolDownFinish == false && isPremiumCoolDownFinish)
        {
            currentVIPState = VIPState.PREMIUM_ONLINE_ONLY;
            EnterVIPOnline();
        }
        else if (isBasicCoolDownFinish)
        {
            currentVIPState = VIPState.BASIC_ONLINE_ONLY;
            EnterVIPOnline();
        }
        else
        {
            currentVIPState = VIPState.ALL_COLLECTED;
            EnterCollected();
        }
    }

    private IEnumerator SetupVIPBadge()
    {
        // Yields a frame at a time until the badge placeholder has a child, then writes the VIP
        // level into that child's VIPBadgeItemCtrl.
        while (vipBadgePI && vipBadgePI.transform.childCount == 0)
        {
            yield return null;
        }

        VIPBadgeItemCtrl badgeCtrl = vipBadgePI.transform.GetChild(0).GetComponent<VIPBadgeItemCtrl>();
        if (badgeCtrl != null)
        {
            int vipLevel = VIPSyncNamespace.Inst.GetVIPLevel();
            badgeCtrl.SetBadgeText(vipLevel.ToString());
        }
    }

    private void EnterVIPOnline()
    {
        collectedStampObj.SetActive(false);
        coinValueObj.SetActive(false);
        activateBtn.gameObject.SetActive(false);
        collectBtn.gameObject.SetActive(true);
        perkIconObj.SetActive(false);
        vipIconObj.SetActive(false);

        float basicMult = 1f;

        BenefitEffect[] benefits = null;
        if (currentVIPState == VIPState.BASIC_ONLINE_ONLY)
        {
            benefits = basicBenefits;
        }
        else if (currentVIPState == VIPState.PREMIUM_ONLINE_ONLY)
        {
            benefits = premiumBenefits;
        }
        else if (currentVIPState == VIPState.ALL_ONLINE)
        {
            // For ALL_ONLINE, the basic benefits are copied first and the premium benefits after
            // them.
            benefits = new BenefitEffect[basicBenefits.Length + premiumBenefits.Length];
            for (int i = 0; i < basicBenefits.Length; i++)
            {
                benefits[i] = basicBenefits[i];
            }
            for (int i = basicBenefits.Length; i < (basicBenefits.Length + premiumBenefits.Length); i++)
            {
                benefits[i] = premiumBenefits[i - basicBenefits.Length];
            }
        }
        
        if (benefits != null && benefits.Length > 0)
        {
            foreach (var bfit in benefits)
            {
                if (bfit.isClubBenefit && !perkIconObj.activeSelf)
                {
                    perkIconObj.SetActive(true);
                }

                if (bfit.isVIPBenefit && !vipIconObj.activeSelf)
                {
                    vipIconObj.SetActive(true);
                }

                // Coin preview: a VIP DAILY_COIN_VIP benefit adds round(count × perc), and a club
                // one adds (perc − 1) to the multiplier. Example: VIP 1000 × 1.5 = 1500, club perc
                // 1.2 gives a multiplier of 1.2, so 1800 is shown.
                if (bfit.benefitType == BenefitType.DAILY_COIN_VIP && bfit.isVIPBenefit)
                {
                    newCoinValue += Mathf.RoundToInt(bfit.countVal * bfit.percVal);
                }
                else if (bfit.benefitType == BenefitType.DAILY_COIN_VIP && bfit.isClubBenefit)
                {
                    basicMult += bfit.percVal - 1.0f;
                }
            }
        }

        // The cast to long drops any fraction after multiplying.
        newCoinValue = (long)(newCoinValue * basicMult);

        if (newCoinValue != 0)
        {
            previousCoinText.text = newCoinValue.ToString("N0");
            coinValueObj.SetActive(true);
        }
        else
        {
            coinValueObj.SetActive(false);
        }
    }

    private void EnterCollected()
    {
        currentVIPState = VIPState.ALL_COLLECTED;
        collectedStampObj.SetActive(true);
        coinValueObj.SetActive(false);
        activateBtn.gameObject.SetActive(false);
        collectBtn.gameObject.SetActive(false);
    }

    public override void OnClickAccept()
    {
        base.OnClickAccept();

        if (currentVIPState == VIPState.ALL_ONLINE || currentVIPState == VIPState.BASIC_ONLINE_ONLY || currentVIPState == VIPState.PREMIUM_ONLINE_ONLY)
        {
            DoCollect();
        }
    }

    /// <summary>
    /// Coins are read before claiming, so prevCoins is the balance before the claim that the reward
    /// display starts from. Claiming and switching to collected happen before the display sequence
    /// starts.
    /// </summary>
    private void DoCollect()
    {
        collectBtn.interactable = false;

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        InitializeClickActivity();

        long prevCoins = PlayerData.GetCoins();

        CollectRewards();
        EnterCollected();

        UpdateMgr.Inst.StartSequence(DoLoadAndShowSequence(prevCoins));
        MarkClickActivityFinished();

        collectBtn.interactable = true;

        UpdateMgr.Inst.StartSequence(gameObject, StartAndStopActivityIndicator(), SequenceType.Normal, true, false);
    }

    private IEnumerator DoLoadAndShowSequence(long prevCoins)
    {
        bool isShowOngoing = true;
        // The flag is cleared once InitializedAndShow has been called, which ends the wait loop.
        GiftBoxRewardManager.LoadAndCall(delegate (GiftBoxRewardManager inst)
        {
            GiftBoxRewardManager.ShowCfg cfg = new GiftBoxRewardManager.ShowCfg {
                isShowUpsellGroup = true,
                isShowLuaoActivation = true,
                isAlohaPointsValid = this.isAlohaPointsGiven
            };
            inst.InitializedAndShow(prevCoins, rewardCfgList, GiftBoxType.kahuna, null, null, null, cfg);
            isShowOngoing = false;
        });
        while (isShowOngoing)
        {
            yield return null;
        }

        // Two seconds after the display starts, the coin animation paused in CollectRewards is
        // resumed.
        yield return new WaitForSeconds(2);
        PlayerData.GetPlayerData().ResumeCoinAnim();
    }

    private void CollectRewards()
    {
        PlayerData.GetPlayerData().PauseCoinAnim();
        // PREMIUM_ONLINE_ONLY records the BASIC access time too. BASIC_ONLINE_ONLY lists the
        // premium rewards as locked without claiming them. Other states claim nothing but still
        // flush.
        switch (currentVIPState)
        {
            case VIPState.ALL_ONLINE:
                DoCollectRewards(basicBenefits);
                VIPSyncNamespace.Inst.MarkDailyVIPAccessTime(VIPSyncNamespace.VIPBenefitTypes.BASIC);
                DoCollectRewards(premiumBenefits,true);
                VIPSyncNamespace.Inst.MarkDailyVIPAccessTime(VIPSyncNamespace.VIPBenefitTypes.PREMIUM);
                break;
            case VIPState.BASIC_ONLINE_ONLY:
                DoCollectRewards(basicBenefits);
                GatherLockedRewards(premiumBenefits);
                VIPSyncNamespace.Inst.MarkDailyVIPAccessTime(VIPSyncNamespace.VIPBenefitTypes.BASIC);
                break;
            case VIPState.PREMIUM_ONLINE_ONLY:
                VIPSyncNamespace.Inst.MarkDailyVIPAccessTime(VIPSyncNamespace.VIPBenefitTypes.BASIC);
                DoCollectRewards(premiumBenefits,true);
                VIPSyncNamespace.Inst.MarkDailyVIPAccessTime(VIPSyncNamespace.VIPBenefitTypes.PREMIUM);
                break;
        }

        // Flushes inventory and coins after all claims in this call.
        StoreInventory.Inst.Flush();
        PlayerData.FlushCoins();
    }

    /// <summary>
    /// cardsMax restarts on each call, so in ALL_ONLINE basic and premium each get their own cap of
    /// GiftBoxRewardData.Inst.maxcards items. The amount is countVal, or round(countVal × percVal)
    /// when percVal is positive, e.g. 3 × 1.2 = 3.6 becomes 4. RANDOM_BOOSTER is forced to 1.
    /// </summary>
    private void DoCollectRewards(BenefitEffect[] benefits, bool isPremium=false)
    {
        int cardsMax = 0;
        foreach (var benefit in benefits)
        {
            if (benefit == null)
            {
                continue;
            }
            
            if (cardsMax >= GiftBoxRewardData.Inst.maxcards)
            {
                break;
            }
            
            if (benefit.benefitType == BenefitType.DAILY_ALOHA_POINT)
            {
                // Read by DoLoadAndShowSequence as isAlohaPointsValid for the reward display.
                this.isAlohaPointsGiven = true;
            }

            GiftboxItemCfg[] reward = RewardClaimCenter.ClaimReward(benefit, "vip", "daily_vip");
            TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(benefit.benefitType, 0);

            if (reward != null)
            {
                foreach (var gift in reward)
                {
                    int cardsAmount = benefit.countVal;

                    if (benefit.percVal > 0)
                    {
                        cardsAmount = Mathf.RoundToInt(benefit.countVal * benefit.percVal);
                    }

                    if (benefit.benefitType == BenefitType.RANDOM_BOOSTER)
                    {
                        cardsAmount = 1;
                    }

                    RewardShowCfg rewardCfg = new RewardShowCfg(gift, cardsAmount, true, isPremium);
                    rewardCfgList.Add(rewardCfg);

                    cardsMax++;
                }
            }
        }
    }
    
    /// <summary>
    /// Gather the rewards coming from premium benefits that are locked and not claimed
    /// </summary>
    /// <param name="lockedPremiumBenefits">Benefits included in current VIP pass level</param>
    private void GatherLockedRewards(BenefitEffect[] lockedPremiumBenefits)
    {
        foreach(var benefit in lockedPremiumBenefits)
        {
            // Uses CheckPotentialReward instead of ClaimReward, applies no item cap, and adds the
            // entries as inactive premium rewards.
            GiftboxItemCfg[] reward = RewardClaimCenter.CheckPotentialReward(benefit);
            if (reward != null)
            {
                foreach (var gift in reward)
                {
                    int cardsAmount = benefit.countVal;
                    if (benefit.percVal > 0)
                    {
                        cardsAmount = Mathf.RoundToInt(benefit.countVal * benefit.percVal);
                    }

                    RewardShowCfg rewardCfg = new RewardShowCfg(gift, cardsAmount, false, true);
                    rewardCfgList.Add(rewardCfg);
                }
            }
        }
    }
}

/// <summary>
/// A reward is active and non-premium unless the constructor is told otherwise.
/// </summary>
public class RewardShowCfg
{
    public GiftboxItemCfg item;
    public int amnt;
    public bool isPremiumVIP;
    public bool isActive = true;

    public RewardShowCfg(GiftboxItemCfg item_, int amnt_, bool isActive_ = true, bool isPremiumVIP_= false)
    {
        item = item_;
        amnt = amnt_;
        isActive = isActive_;
        isPremiumVIP = isPremiumVIP_;
    }
}
