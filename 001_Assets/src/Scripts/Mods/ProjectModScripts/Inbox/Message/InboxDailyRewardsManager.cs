/*
 * Builds the daily reward entries of the inbox rewards tab and counts how many of them are ready
 * to claim. UpdateRewards is a coroutine: it refreshes the daily bonus state from the network,
 * then adds list items for daily coins, club perks, VIP and an ad video. Each item goes through a
 * CreateAndInitialize helper that takes a list item from InboxManager and passes the benefits to
 * its InboxListItemUIController. Benefit arrays come from BenefitManager, are filtered by club or
 * VIP flag, and are merged across benefit types by GetPerkBenefitList and GetVIPBenefitList.
 * BonusCount applies the same readiness checks without building any UI.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class InboxDailyRewardsManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake by the first instance; any later instance logs an error and destroys
    /// its own GameObject, so Inst keeps pointing at the first one.
    /// </summary>
    public static InboxDailyRewardsManager Inst;

    private void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of InboxDailyRewardsManager ...");
            Destroy(gameObject);
            return;
        }
        Inst = this;
    }

    /// <summary>
    /// Club-perk coin multiplier benefits. They go to the daily coins item and are not merged into
    /// the perk list.
    /// </summary>
    private BenefitEffect[] DailyBonusCoinsBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.MULT_DAILY_LOGIN_COINS); }
    }

    private BenefitEffect[] GemBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.GEM); }
    }

    private BenefitEffect[] DailyWildCardsBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.DAILY_WILD_CARD); }
    }

    private BenefitEffect[] DailyFreeplaysBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.DAILY_FREE_PLAYS); }
    }

    private BenefitEffect[] DailyBoostersBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.DAILY_BOOSTER); }
    }

    private BenefitEffect[] DailyGiftsBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.DAILY_GIFT_BOX); }
    }

    private BenefitEffect[] DailyRedstarsBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.DAILY_RSB); }
    }

    /// <summary>
    /// Unlike the sibling properties, this result is not filtered by isClubBenefit;
    /// BenefitManager's CheckDailyClubAlwaysOnBenefits result is returned as is.
    /// </summary>
    private BenefitEffect[] DailyClubAlwaysOnBenefit
    {
        get { return BenefitManager.Inst.CheckDailyClubAlwaysOnBenefits(); }
    }

    private BenefitEffect[] DailyVIPPassBenefit
    {
        get { return GetClubPerkBenefits(BenefitType.VIP_TIMER); }
    }

    /// <summary>
    /// Fetches the benefits of one type and keeps those flagged isClubBenefit. It returns null both
    /// when BenefitManager returns null and when nothing passes the filter, so callers test for
    /// null as well as length.
    /// </summary>
    private BenefitEffect[] GetClubPerkBenefits(BenefitType benefitType)
    {
        BenefitEffect[] GetItems = BenefitManager.Inst.CheckBenefitsList(benefitType);
        if (GetItems == null)
        {
            return null;
        }

        List<BenefitEffect> retVal = new List<BenefitEffect>();
        foreach (BenefitEffect item in GetItems)
        {
            if (item.isClubBenefit) 
            {
                retVal.Add(item);
            }
        }

        return retVal.Count == 0 ? null : retVal.ToArray();
    }

    /// <summary>
    /// Same filtering as GetClubPerkBenefits, but it keeps items flagged isVIPBenefit.
    /// </summary>
    private BenefitEffect[] GetAllVIPBenefits(BenefitType benefitType)
    {
        BenefitEffect[] GetItems = BenefitManager.Inst.CheckBenefitsList(benefitType);
        if (GetItems == null)
        {
            return null;
        }

        List<BenefitEffect> retVal = new List<BenefitEffect>();
        foreach (BenefitEffect item in GetItems)
        {
            if (item.isVIPBenefit)
            {
                retVal.Add(item);
            }
        }

        return retVal.Count == 0 ? null : retVal.ToArray();
    }

    /// <summary>
    /// Its signature matches Delegates.ActionWithReturn, so it can be passed to GetVIPBenefitList
    /// as the getter for the basic VIP item. Returns null when nothing is flagged isVIPBenefit.
    /// </summary>
    private BenefitEffect[] GetBasicVIPBenefits(BenefitType benefitType)
    {
        BenefitEffect[] GetItems = BenefitManager.Inst.CheckBasicVIPBenefitsList(benefitType);
        if (GetItems == null)
        {
            return null;
        }

        List<BenefitEffect> retVal = new List<BenefitEffect>();
        foreach (BenefitEffect item in GetItems)
        {
            if (item.isVIPBenefit)
            {
                retVal.Add(item);
            }
        }

        return retVal.Count == 0 ? null : retVal.ToArray();
    }

    /// <summary>
    /// Queries the premium list with false as the second argument, then keeps isVIPBenefit items.
    /// It is passed to GetVIPBenefitList the same way as GetBasicVIPBenefits.
    /// </summary>
    private BenefitEffect[] GetPremiumVIPBenefitsIncludeInactive(BenefitType benefitType)
    {
        BenefitEffect[] GetItems = BenefitManager.Inst.CheckPremiumVIPBenefitsList(benefitType, false);
        if (GetItems == null)
        {
            return null;
        }

        List<BenefitEffect> retVal = new List<BenefitEffect>();
        foreach (BenefitEffect item in GetItems)
        {
            if (item.isVIPBenefit)
            {
                retVal.Add(item);
            }
        }

        return retVal.Count == 0 ? null : retVal.ToArray();
    }


    /// <summary>
    /// The handler is invoked on every exit path, including the early ones, so a caller waiting on
    /// it is not left hanging.
    /// </summary>
    public IEnumerator UpdateRewards(Delegates.Action handler)
    {
        if (InboxManager.Inst.activeTab != InboxManager.Inst.rewardsTab)
        {
            if (handler != null)
            {
                handler();
            }
            yield break;
        }
        
        bool isChecking = true;
        // The loop yields one frame at a time until the callback clears isChecking. This way
        // IsDailyBonusReady and IsPerksReady, read below, reflect the refreshed state.
        DailyBonusNetwork.Inst.CheckDailyBonus(true, delegate() { isChecking = false; });
        while (isChecking)
        {
            yield return null;
        }
        
        // The inbox UI can close during the wait; stop here before any list item is requested.
        if (InboxUIController.Inst == null)
        {
            if (handler != null)
            {
                handler();
            }
            yield break;
        }

        // The coins item gets the club coin multiplier benefits and is marked inactive when the
        // daily bonus is not ready.
        if (InboxCfg.Inst.isShowDailyCoins)
        {
            bool isBonusReady = DailyBonusNetwork.Inst.IsDailyBonusReady;
            CreateAndInitializeDailyCoins(DailyBonusCoinsBenefit, isBonusReady);           
        }

        // club operation is async, so we need to do it in a coroutine
        bool isClubOperationDone = false;
        // Perks need a main-track level at or above the configured threshold, and both the club
        // and the perk feature flags switched on.
        IslandManager.IslandInfo info = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
        if (info.CurrentLevelNum >= ClubsCfg.Inst.levelRequiredToHaveClubFeature
            && ClubsCfg.Inst && ClubsCfg.Inst.CLUB_FEATURE_ON
            && ClubsCfg.Inst.PERK_FEATURE_ON)
        {
            // Two nested asynchronous calls, a club lookup and then the current perk. Every branch
            // sets isClubOperationDone, so the wait loop below ends once the callbacks have run.
            ClubsOperationManager.Inst.GetClubByUserId(
                PlayerData.GetPlayerData().userId,
                delegate(ClubModel clubModel, ClubsOperationError error)
                {
                    if (InboxUIController.Inst == null)
                    {
                        isClubOperationDone = true;
                        return;
                    }
                    if (clubModel != null && !string.IsNullOrEmpty(clubModel.clubId))
                    {
                        ClubsOperationManager.Inst.GetCurrentPerk(
                            clubModel.clubId,
                            delegate(ClubPerksModel perks, ClubsOperationError error_)
                            {
                                // On a perk fetch error no perk item is added, but the done flag
                                // is still set after this block.
                                if (error_ == null)
                                {
                                    bool isBonusReady = DailyBonusNetwork.Inst.IsPerksReady;
                                    List<BenefitEffect> perkBenefitList = new List<BenefitEffect>();
                                    // If perks are not ready, the item is created with an empty
                                    // array and marked inactive.
                                    if (isBonusReady)
                                    {
                                        perkBenefitList = GetPerkBenefitList();
                                    }
                                    CreateAndInitializeDailyPerks(perkBenefitList.ToArray(), isBonusReady);
                                }
                                isClubOperationDone = true;
                            },
                            false);
                    }
                    else
                    {
                        // A player with no club gets an active perk item with null benefits;
                        // BonusCount counts this case as one reward as well.
                        CreateAndInitializeDailyPerks(null, true);
                        isClubOperationDone = true;
                    }
                },
                false
            );
        }
        else
        {
            isClubOperationDone = true;
        }

        // The VIP item is built synchronously while the club callbacks may still be pending, so it
        // can be added before the perk item.
        if (VIPManager.IsVIPAvailable())
        {
            List<BenefitEffect> vipBasicBenefits = GetVIPBenefitList(GetBasicVIPBenefits);
            List<BenefitEffect> vipPremiumBenefits = GetVIPBenefitList(GetPremiumVIPBenefitsIncludeInactive);
            CreateAndInitializeDailyVIP(vipBasicBenefits.ToArray(), vipPremiumBenefits.ToArray(), IsVIPCoolDownFinish(VIPSyncNamespace.VIPBenefitTypes.BASIC), IsVIPCoolDownFinish(VIPSyncNamespace.VIPBenefitTypes.PREMIUM));
        }
        // Holds the coroutine until the club path has finished, so the video item and the handler
        // come after the perk item.
        while (!isClubOperationDone)
        {
            yield return null;
        }

        // Checked again because the UI may have closed while waiting for the club calls.
        if (InboxUIController.Inst == null)
        {
            if (handler != null)
            {
                handler();
            }
            yield break;
        }

        if(CanShowDailyAdVideo()) {
            CreateAndInitializeDailyVideo(true);
        }

        if (handler != null)
        {
            handler();
        }
    }

    /// <summary>
    /// The video is offered only when the daily inbox ad flag is on and neither the ad cooldown nor
    /// the dismissed cooldown is active.
    /// </summary>
    private bool CanShowDailyAdVideo()
    {
        bool isDailyAdOn = SupersonicManager.Inst.dailyInboxAdOn;
        bool isCoolDown = IsDailyAdInCoolDown();
        bool isDismissedCoolDown = IsDailyAdInDismissedCooldown();
        bool canShowVideo = isDailyAdOn && !isCoolDown && !isDismissedCoolDown;
        return canShowVideo;
    }

    private bool IsDailyAdInCoolDown()
    {
        return DailyBonusNetwork.Inst.IsDailyAdBonusInCoolDown;
    }

    private bool IsDailyAdInDismissedCooldown()
    {
        return DailyBonusNetwork.Inst.IsDailyAdInDismissedCooldown;
    }

    /// <summary>
    /// An empty stored time means this VIP type was never collected, so it is ready. Otherwise the
    /// calendar dates are compared in Pacific time. Example: last access at 23:50 on day one and
    /// now 00:05 on day two gives true; now 23:59 on day one gives false.
    /// </summary>
    private bool IsVIPCoolDownFinish(VIPSyncNamespace.VIPBenefitTypes vipType)
    {
        string lastAccessTime = VIPSyncNamespace.Inst.GetDailyVIPLastAccessTime(vipType);
        if (string.IsNullOrEmpty(lastAccessTime))
        {
            return true;
        }
        
        System.DateTime lastAccession = TimeUtils.GetDateTimeFromString(lastAccessTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
        System.DateTime now = CurrentTime.Now();
        // CurrentTime.Now() is treated as UTC and converted, so both dates compared are Pacific
        // dates.
        now = TimeUtils.ConvertToPacificTime(now, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
        if (now.Date > lastAccession.Date)  // reset to true when it is the next day in pacific time
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A finished basic cooldown is enough. Premium counts only while the VIP timer has not
    /// expired.
    /// </summary>
    private bool IsReadyToCollectVIPBenefits()
    {
        if (IsVIPCoolDownFinish(VIPSyncNamespace.VIPBenefitTypes.BASIC))
        {
            return true;
        }

        if (IsVIPCoolDownFinish(VIPSyncNamespace.VIPBenefitTypes.PREMIUM) && !VIPMainController.Inst.HasVIPTimerExpired())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same pattern as the helpers below. Nothing happens once the inbox UI is gone; otherwise a
    /// list item is taken via GetInboxListItem(null) and its InboxListItemUIController is
    /// initialized with the VIP data.
    /// </summary>
    private static void CreateAndInitializeDailyVIP(BenefitEffect[] basicBenefits, BenefitEffect[] premiumBenefits, bool isBasicActive, bool isPremiumActive)
    {
        if (InboxUIController.Inst == null)
        {
            return;
        }
        
        GameObject listItem = InboxManager.Inst.GetInboxListItem(null);
        InboxListItemUIController uiController = listItem.GetComponent<InboxListItemUIController>();
        uiController.InitializeDailyVIP(basicBenefits, premiumBenefits, isBasicActive, isPremiumActive);
    }

    /// <summary>
    /// isActive defaults to true. UpdateRewards passes false when perks are not ready.
    /// </summary>
    private static void CreateAndInitializeDailyPerks(BenefitEffect[] benefits, bool isActive = true)
    {
        if (InboxUIController.Inst == null)
        {
            return;
        }
        
        GameObject listItem = InboxManager.Inst.GetInboxListItem(null);
        InboxListItemUIController uiController =  listItem.GetComponent<InboxListItemUIController>();
        uiController.InitializeDailyPerks(benefits, isActive);
    }

    private static void CreateAndInitializeDailyCoins(BenefitEffect[] benefits, bool isActive = true)
    {
        if (InboxUIController.Inst == null)
        {
            return;
        }
        
        GameObject listItem = InboxManager.Inst.GetInboxListItem(null);
        InboxListItemUIController uiController =  listItem.GetComponent<InboxListItemUIController>();
        uiController.InitializeDailyCoins(benefits, isActive);
    }

    /// <summary>
    /// Called only after CanShowDailyAdVideo passes, and always with true.
    /// </summary>
    private static void CreateAndInitializeDailyVideo(bool isActive = true)
    {
        if (InboxUIController.Inst == null)
        {
            return;
        }

        GameObject listItem = InboxManager.Inst.GetInboxListItem(null);
        InboxListItemUIController uiController = listItem.GetComponent<InboxListItemUIController>();
        uiController.InitializeDailyVideo(isActive);
    }

    /// <summary>
    /// Sum of four 0-or-1 flags: club perks, daily coins, VIP and the ad video. Example: not in a
    /// club, coins ready, VIP cooldown done, ad flag off gives 1 + 1 + 1 + 0 = 3, so the range is 0
    /// to 4.
    /// </summary>
    public int BonusCount()
    {
        int counter = 0;
        IslandManager.IslandInfo info = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
        if (info.CurrentLevelNum >= ClubsCfg.Inst.levelRequiredToHaveClubFeature
            && ClubsCfg.Inst && ClubsCfg.Inst.CLUB_FEATURE_ON
            && ClubsCfg.Inst.PERK_FEATURE_ON)
        {
            // Uses the cached club id rather than the network lookup that UpdateRewards performs.
            string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
            if (string.IsNullOrEmpty(clubId))
            {
                counter = 1;    // unclaimed rewards if player is not in a club, i.e. show "join a club" icon
            }
            else
            {
                bool isBonusReady = DailyBonusNetwork.Inst.IsPerksReady;
                // A club member's perk slot counts only when perks are ready and the merged perk
                // list has at least one entry.
                if (isBonusReady)
                {
                    List<BenefitEffect> perkBenefitList = GetPerkBenefitList();
                    if (perkBenefitList != null && perkBenefitList.Count > 0)
                    {
                        counter = 1;
                    }
                }
            }
        }

        int dailyCoinBenefitCnt = 0;
        if(InboxCfg.Inst.isShowDailyCoins) {
            bool isBonusReady = DailyBonusNetwork.Inst.IsDailyBonusReady;
            if (isBonusReady)
            {
                dailyCoinBenefitCnt = 1;
            }
        }

        int vipBenefitCnt = 0;
        if (VIPManager.IsVIPAvailable() && IsReadyToCollectVIPBenefits())
        {
            vipBenefitCnt = 1;
        }

        int dailyAdBenefitCnt = 0;
        if (CanShowDailyAdVideo())
        {
            dailyAdBenefitCnt = 1;
        }

        return dailyCoinBenefitCnt + counter + vipBenefitCnt + dailyAdBenefitCnt;
    }

    /// <summary>
    /// Calls the given getter for eight benefit types in a fixed order and concatenates the
    /// non-empty results. The BenefitType argument, not the local name, decides what each step
    /// gathers. It returns an empty list rather than null, so ToArray at the call site is safe.
    /// </summary>
    private List<BenefitEffect> GetVIPBenefitList(Delegates.ActionWithReturn<BenefitEffect[], BenefitType> GetVIPBenefits)
    {
        List<BenefitEffect> listOfBenefits = new List<BenefitEffect>();
        
        BenefitEffect[] WeeklyWildCardBenefit = GetVIPBenefits(BenefitType.DAILY_WILD_CARD);
        if (WeeklyWildCardBenefit != null && WeeklyWildCardBenefit.Length > 0)
        {
            listOfBenefits.AddRange(WeeklyWildCardBenefit);
        }
        BenefitEffect[] WeeklyFreePlayBenefit = GetVIPBenefits(BenefitType.DAILY_FREE_PLAYS);
        if (WeeklyFreePlayBenefit != null && WeeklyFreePlayBenefit.Length > 0)
        {
            listOfBenefits.AddRange(WeeklyFreePlayBenefit);
        }
        BenefitEffect[] DailyGiftBoxBenefit = GetVIPBenefits(BenefitType.DAILY_RSB);
        if (DailyGiftBoxBenefit != null && DailyGiftBoxBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyGiftBoxBenefit);
        }
        BenefitEffect[] TreasureHuntV2Benefit = GetVIPBenefits(BenefitType.DAILY_BOOSTER);
        if (TreasureHuntV2Benefit != null && TreasureHuntV2Benefit.Length > 0)
        {
            listOfBenefits.AddRange(TreasureHuntV2Benefit);
        }
        BenefitEffect[] DailyBoostersBenefit = GetVIPBenefits(BenefitType.DAILY_GIFT_BOX);
        if (DailyBoostersBenefit != null && DailyBoostersBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyBoostersBenefit);
        }
        BenefitEffect[] DailyCoinsBenefit = GetVIPBenefits(BenefitType.DAILY_COIN_VIP);
        if (DailyCoinsBenefit != null && DailyCoinsBenefit.Length > 0) 
        {
            listOfBenefits.AddRange(DailyCoinsBenefit);
        }
        BenefitEffect[] DailyAlohaBenefit = GetVIPBenefits(BenefitType.DAILY_ALOHA_POINT);
        if (DailyAlohaBenefit != null && DailyAlohaBenefit.Length > 0) 
        {
            listOfBenefits.AddRange(DailyAlohaBenefit);
        }
        BenefitEffect[] DailyRandomBoosterBenefit = GetVIPBenefits(BenefitType.RANDOM_BOOSTER);
        if (DailyRandomBoosterBenefit != null && DailyRandomBoosterBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyRandomBoosterBenefit);
        }
        
        return listOfBenefits;
    }
    
    /// <summary>
    /// Merges the perk sources in a fixed order: wild cards, free plays, red stars, boosters, gift
    /// boxes, the always-on result, VIP timer and gems. It returns an empty list rather than null.
    /// </summary>
    private List<BenefitEffect> GetPerkBenefitList()
    {
        List<BenefitEffect> listOfBenefits = new List<BenefitEffect>();
        
        BenefitEffect[] WeeklyWildCardBenefit = DailyWildCardsBenefit;
        if (WeeklyWildCardBenefit != null && WeeklyWildCardBenefit.Length > 0)
        {
            listOfBenefits.AddRange(WeeklyWildCardBenefit);
        }
        BenefitEffect[] WeeklyFreePlayBenefit = DailyFreeplaysBenefit;
        if (WeeklyFreePlayBenefit != null && WeeklyFreePlayBenefit.Length > 0)
        {
            listOfBenefits.AddRange(WeeklyFreePlayBenefit);
        }
        BenefitEffect[] DailyGiftBoxBenefit = DailyRedstarsBenefit;
        if (DailyGiftBoxBenefit != null && DailyGiftBoxBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyGiftBoxBenefit);
        }
        // this. is required: a local named DailyBoostersBenefit is declared later in this block,
        // and a local's scope covers the whole block, so the bare name would mean that local.
        BenefitEffect[] DailyWeeklyTreasureHuntV2Benefit = this.DailyBoostersBenefit;
        if (DailyWeeklyTreasureHuntV2Benefit != null && DailyWeeklyTreasureHuntV2Benefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyWeeklyTreasureHuntV2Benefit);
        }
        BenefitEffect[] DailyBoostersBenefit = DailyGiftsBenefit;
        if (DailyBoostersBenefit != null && DailyBoostersBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyBoostersBenefit);
        }
        // The local has the same name as the property, so this. is what selects the property on
        // the right-hand side.
        BenefitEffect[] DailyClubAlwaysOnBenefit = this.DailyClubAlwaysOnBenefit;
        if (DailyClubAlwaysOnBenefit != null && DailyClubAlwaysOnBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyClubAlwaysOnBenefit);
        }
        BenefitEffect[] DailyVIPPassBenefit = this.DailyVIPPassBenefit;
        if (DailyVIPPassBenefit != null && DailyVIPPassBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyVIPPassBenefit);
        }
        BenefitEffect[] DailyGemsBenefit = GemBenefit;
        if (DailyGemsBenefit != null && DailyGemsBenefit.Length > 0)
        {
            listOfBenefits.AddRange(DailyGemsBenefit);
        }

        return listOfBenefits;
    }
}
