using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ixviro.V1_1;
using Swrve;
using Swrve.Messaging;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FreeCoinsUIController : UIBaseController
{
    public static FreeCoinsUIController Inst;

    public GameObject MoreGamesViewObj;
    
    public BetterButton treasureChestButton;
    public GameObject treasureShrineObj;
    public BetterButton treasureShrineButton;
    public BetterButton adWatchButton;
    public BetterButton exitButton;
    
    public TokenFlyOver flyOver;
    public TokenFlyOver adVideoFlyOver;
    
    private void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of FreeCoinsUIController ...");
            Destroy(gameObject);
            return;
        }
        Inst = this;
        gameObject.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    protected override void OnDidStartShow() {
        Ads.FreeCoinsAdController.Inst.UpdateViewState();
        
        //treasure shrine
        treasureShrineObj.SetActive(TreasureShrineCfgDB.Inst.TREASURE_SHRINE_ENABLED);
        
        base.OnDidStartShow();
    }

    protected override void OnDidFinishShow() {
        base.OnDidFinishShow();
        TreasureChestManager.Inst.ShowPerkBonus();
        TripeaksAnalyticsV2.SendUIEvent("free_coins_hud", "show");
    }

    protected override void OnDidFinishHide() {
        TripeaksAnalyticsV2.SendUIEvent("free_coins_hud", "hide");
        base.OnDidFinishHide();
    }

    public void OnCloseButtonClick() {
        UpdateMgr.Inst.StartSequence(DoCloseButtonClick());
    }
    
    //start swrve more games
	public void EnableMoreGamesView() {
		MoreGamesViewObj.SetActive(true);
	}

	public void DisableMoreGamesView() {
		MoreGamesViewObj.SetActive(false);
	}
    
    //end swrve more
    private IEnumerator DoCloseButtonClick() {
        yield return WaitHide();
    }
	
	public void SendSwrveMoreGamesEvent() {
		//send metrics this is for more games views
		SwrveMessage swrveMsg = SwrveDriver.SwrveCampaign("MoreGamesXPromoSwrveEvent", true);
		
		if (swrveMsg == null) {
			SwrveDriver.ThrowSwrveErrorAlert(
				"no swrve campaign available for more games",
				Text.Inst["swrve_error_1_title"],
				Text.Inst["swrve_error_1_message"]);
		}
		else {
            TripeaksAnalyticsV2.SendUIEvent(
                "swrve_more_games", "show", swrveMsg.Name, swrveMsg.Id.ToString());
		}
	}

    public bool IsShowing() {
        return panel.activeInHierarchy;
    }


    public void DisableAllButtonInteractions()
    {
        DisableInteraction(treasureChestButton);
        DisableInteraction(treasureShrineButton);
        DisableInteraction(adWatchButton);
    }

    public void EnableAllButtonInteractions()
    {
        EnableInteraction(treasureChestButton);
        EnableInteraction(treasureShrineButton);
        EnableInteraction(adWatchButton);
    }

    private void DisableInteraction(BetterButton button)
    {
        button.GetComponent<BetterButton>().interactable = false;
    }

    private void EnableInteraction(BetterButton button)
    {
        button.GetComponent<BetterButton>().interactable = true;
    }
}

//Handles the logic and state for the treasure chest
public class TreasureChestManager : MonoBehaviour
{
    public const string SAVE_KEY = "TREASURE_SAVED_DATA";
    
    public static TreasureChestManager Inst;

    [NonSerialized]
    public SavedData savedData;

    public UnityEngine.UI.Text titleText;
    public UnityEngine.UI.Text timerText;

    public int bonusCoins = 1000;
    public int maxBonusCoins = 4500;
    public int cap = 10;
    private int intervalInMins = 20;

    public GameObject OpenTreasureObj;
    public GameObject CloseTreasureObj;
    public GameObject DisabledButtonObj;
    public GameObject EnabledButtonobj;
    public GameObject TimerTextObj;
    public GameObject TitleTextObj;
    public BetterButton CollectButton;

    private bool isUpdatingTime;
    
    //Show the perk bonus token when you collect the token in the VCS and in the HUD VCS
    public Animator perkAnim;
    public UnityEngine.UI.Text originalCoinTextUI;
    public UnityEngine.UI.Text perkCoinTextUI;
    public UnityEngine.UI.Text perkEffectTextUI;
    
    private void Awake() {
        if (Inst == null) {
            Inst = this;
        }
        CheckSavedData();
    }

    void Destroy()
    {
        if (Inst != null)
        {
            Inst = null;
        }
    }

    private void CheckSavedData() {
        if (savedData == null) {
            UpdateMgr.InstGuaranteed.StartSequence(null, LoadSavedData(), SequenceType.RealTime);
        }
    }

    //web8454 - Change VCS into a new token and merge it into the basic tokens. 
    //when you collect the tokens show the animation of the token bonus
    public void CollectCoins(Ixviro.V1_0.Dispatcher sender=null) {
        ChangeTreasureChestState(TreasureChestStates.TreasureClose);
        Jukebox.Inst.PlaySFX("SFX_streakCongrats");
        //if we need to double the amount, use the request amount directly otherwise, calculate it.
        int coinsAmt=GetBonusCoinAmount(true);
        
        //play fly over from coin icon at top
        FreeCoinsUIController.Inst.flyOver.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText, true);

        // Reschedule the local notification
        LNotification oldNotification = LocalNotificationManager.Inst.GetNotificationByType(LocalNotificationType.FREE_COINS);
        if (oldNotification != null) {
            oldNotification.delay = intervalInMins;
        }


        // Adjust the time to collect 
        if (savedData != null)
            savedData.SetNextCollectionTime(CurrentTime.Now() + TimeSpan.FromMinutes(intervalInMins));

        // Change the UI
        CheckCurrentTreasureStatus();

        //Only track times once they're actually successfully added (i.e. no rejection because of missing base game event params
        TriPeaksAnalyticsHelper.savedData.totalTimesFreeTokensCollected++;
            
        //Show the perk bonus token when you collect the token in the VCS and in the HUD VCS
        BenefitEffect multEffect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_FREE_COINS);
        if (multEffect != null) {
            int originalCoin = GetBonusCoinAmount(false);
            //track analytics
            TripeaksAnalyticsV2.SendBenefitUIEventAnalytics(BenefitType.MULT_FREE_COINS, originalCoin);
            
            //add the transactions
            PlayerData.GetPlayerData().ChangeCoins(coinsAmt, new PlayerData.TokenAdjustInfo(
                "free_tokens",
                string.Empty, 
                string.Empty,
                multEffect.benefitId,
                coinsAmt - originalCoin), flush:true, withAnim:true);
        }
        else {
            PlayerData.GetPlayerData().ChangeCoins(coinsAmt, new PlayerData.TokenAdjustInfo(
                "free_tokens",
                string.Empty, 
                string.Empty,
                string.Empty,
                0), flush:true, withAnim:true);
        }

        //turn off red badge next to HUD icon
        //web8690 - Don't clear it if medallion is available
        if (FreeCoinsHUDController.Inst != null && FreeCoinsHUDController.Inst.badge != null && TreasureShrineCfgDB.Inst.AvailableMedallions <=0) {
            FreeCoinsHUDController.Inst.SetNotificationBadge(false);
        }

        //restart free coin badge coroutine - first check if its running
        if (savedData != null) {
            if (FreeCoinsHUDController.Inst.FreeCoinNotificationRoutine == null) {
                FreeCoinsHUDController.Inst.StartFreeCoinNotificationCheck();
            }
            else {
                FreeCoinsHUDController.Inst.FreeCoinNotificationRoutine = null;
                FreeCoinsHUDController.Inst.StartFreeCoinNotificationCheck();
            }
        }

        LocalNotificationManager.Inst.SendNotificationByType(LocalNotificationType.FREE_COINS);
    }

    public void CheckCurrentTreasureStatus() {
        //check for perk
        BenefitEffect perk = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_FREE_COINS);
        if (perk != null) {
            originalCoinTextUI.text = string.Format("{0:n0}", GetBonusCoinAmount(false));
            perkCoinTextUI.text = string.Format("{0:n0}", GetBonusCoinAmount(true));
            perkEffectTextUI.text = string.Format("+{0}%", Mathf.RoundToInt(perk.percVal*100-100));
        }
        else {
            originalCoinTextUI.text = string.Format("{0:n0}", GetBonusCoinAmount(true));
        }
        
        //Check if we're allowed to collect again yet
        if (savedData != null) {
            if ((savedData.GetNextCollectionTime(cap) - CurrentTime.Now()).TotalSeconds > 0) {
                ChangeTreasureChestState(TreasureChestStates.TreasureClose);
                UpdateMgr.InstGuaranteed.StartSequence(gameObject, UpdateTimer(), SequenceType.RealTime);
            }
            else {
                ChangeTreasureChestState(TreasureChestStates.TreasureOpen);
            }
        }
    }

    public void ShowPerkBonus() {
        BenefitEffect perk = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_FREE_COINS);
        //if no perks are valid, quit
        if (perk == null) {
            return;
        }
        originalCoinTextUI.text = string.Format("{0:n0}", GetBonusCoinAmount(false));
        perkCoinTextUI.text = string.Format("{0:n0}", GetBonusCoinAmount(true));
        perkEffectTextUI.text = string.Format("+{0}%", Mathf.RoundToInt(perk.percVal*100-100));
        perkAnim.SetTrigger("show");
    }
    
    //Update the vcs analytics with new variable pets_vcs
    public void SendTreasureChestAnalytics(Ixviro.V1_0.Dispatcher sender) {
        TripeaksAnalyticsV2.SendUIEvent("vcs", "vcs_clicked");
    }
    
    private IEnumerator LoadSavedData() {
        while (true) {
            GamePrefs.Load(ref savedData);
            if (savedData != null) {
                // Done
                yield break;
            }
            yield return new WaitForSeconds(0.2f);
        }
    }
    
    private IEnumerator UpdateTimer() {
        while (isUpdatingTime) {
            TimeSpan diff = savedData.GetNextCollectionTime(cap) - CurrentTime.Now();
            if (diff.TotalSeconds > 0) {
                if (diff.Hours > 0) {
                    timerText.text = string.Format("{0:0}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
                }
                else {
                    timerText.text = string.Format("{0:0}:{1:00}", diff.Minutes, diff.Seconds);
                }
            }
            else {
                ChangeTreasureChestState(TreasureChestStates.TreasureOpen);
            }
            yield return 0.5f;
        }

        yield break;
    }

    public bool IsTokenReadyToCollect() {

        //don't wait until we are synced -- HOTFIX :(
        if (CurrentTime.IsSynched()==false) return false;

        if (savedData == null) {
            return false;
        }
        
        return (savedData.GetNextCollectionTime(cap) - CurrentTime.Now()).TotalSeconds <= 0;
    }

    /// return actual amount of coin to award
    public int GetBonusCoinAmount(bool applyPerks = true) {
        PlayfieldData[] playfields = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB;
        TriPeaks.LevelStatusData levelStatus;
        PlayfieldData nextPlayfield = null;
        for (int i=1; i <playfields.Length;i++) {
            nextPlayfield = playfields[i];
            levelStatus = TriPeaks.savedData.GetExistingLevelStatus(i);
            if (levelStatus == null || levelStatus.completed == false)
                break;
        }
        //mimic buy buttons
        long playerCoinBank = PlayerData.GetCoins();
        long minDeficitCoins = nextPlayfield.GetEntryCost(true) - (playerCoinBank + bonusCoins); 
        long equiv=bonusCoins;
        if (minDeficitCoins > 0) {
            equiv+=(minDeficitCoins / 100 + 1) * 100;
        }

        float bonusReward = Mathf.Min((int) equiv, maxBonusCoins);
        
        // Check perks
        if (applyPerks) {
            BenefitEffect perk = BenefitManager.Inst.CheckTotalBenefits(BenefitType.MULT_FREE_COINS);
            if (perk != null) {
                bonusReward *= perk.percVal;
            }
        }

        return Mathf.RoundToInt(bonusReward);
    }
    
    private void ChangeTreasureChestState(TreasureChestStates state)
    {
        TreasureChestStates stateTemp = state;
        switch (stateTemp)
        {
            case TreasureChestStates.TreasureOpen:
                OpenTreasureObj.SetActive(true);
                CloseTreasureObj.SetActive(false);

                TimerTextObj.SetActive(false);
                TitleTextObj.SetActive(true);
                DisabledButtonObj.SetActive(false);
                EnabledButtonobj.SetActive(true);
                CollectButton.interactable = true;

                isUpdatingTime = false;

                break;
            case TreasureChestStates.TreasureClose:
                OpenTreasureObj.SetActive(false);
                CloseTreasureObj.SetActive(true);

                TimerTextObj.SetActive(true);
                TitleTextObj.SetActive(false);
                DisabledButtonObj.SetActive(true);
                EnabledButtonobj.SetActive(false);
                CollectButton.interactable = false;

                isUpdatingTime = true;

                CurrentTime.Sync(0f); // To reset the network time for sync

                break;
        }
    }

    public class SavedData : IStorable, IStorableRoot {
        public double nextCollectionTime;
        public int currentCapDay;
        public int countInADay;
        
        void IStorableRoot.GetInfo(out string key) {
            key = TreasureChestManager.SAVE_KEY;
        }

        public DateTime GetNextCollectionTime(int cap) {
            
            //Count times collected per day locally. If time collected is above cap, next 
            //collection will be on next day, though this is watered down, it's supposed to prevent 
            //people from adjusting the time of their phone to exploit free tokens

            DateTime currentTime = CurrentTime.Now();
            int currentDay = currentTime.Day;
            if (currentDay != currentCapDay) {
                currentCapDay = currentDay;
                countInADay = 0;
                GamePrefs.Save(this);
            }

            if (countInADay < cap) {
                return new DateTime(
                    2000,
                    1,
                    1) + TimeSpan.FromSeconds(nextCollectionTime);
            }
                
            //if we have collected more than 10 times in the same day, next collection is the next day
            DateTime nextDay = DateTime.Today.AddDays(1);
            return nextDay;
            
        }

        public void SetNextCollectionTime(DateTime next) {
            TimeSpan epoch = next - new DateTime(2000, 1, 1);
            nextCollectionTime = epoch.TotalSeconds;
            countInADay++;
            GamePrefs.Save(this);
        }

        public object Clone() {
            return MemberwiseClone();
        }
    }
}//end class TreasureChestManager
