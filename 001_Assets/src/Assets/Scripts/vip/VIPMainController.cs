using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Raltero;
using Raltero.Api;
using Raltero.Core;
using Raltero.NetworkPlus;
using Ixviro.V1_1;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class VIPMainController : MonoBehaviour {

  public static VIPMainController Inst = null;

  [HideInInspector] 
  public bool shownSpecialEntrySeq;

  [HideInInspector] 
  public bool isShowingSpecialEntry;

  [HideInInspector] 
  public bool isLastLevel = false;

  [HideInInspector] 
  public bool isVIPHudInitialized = false;

  public VIPActivationIAPProduct iapStoreProduct = null;
  
  // Cur Level benefits
  private List<string> currLevelBasicBenefits = null;
  private List<string> currLevelPremiumBenefits = null;

  // Next Level benefits
  private List<string> nextLevelBasicBenefits = null;
  private List<string> nextLevelPremiumBenefits = null;

  // For Coin Upgrade Benefit Overview
  private Dictionary<int, List<string>> basicBenefitsPerLevelDict = null;
  private Dictionary<int, List<string>> premiumBenefitsPerLevelDict = null;

  // Activation Passes
  private List<VIPAccessPass> currLevelActivationPasses = null;
  private Dictionary<string, VIPPasses> currLevelActivationPassDurationData = null;
  private Dictionary<string, ActivationIAPData> activationPassIAPData = null;

  private UnityEngine.UI.Text remPtsOnMainBenefits = null;

  public bool isNotificationOn = false;
  public CoroutineHandle specialShowSequenceHandle = null;

  public bool canSkipLevelUpSeq = false;

  // Activation notify badge on VIP entry
  private bool notifyLevelUpgrade = false;

  // Current controller state pertaining to trigger Ftue for alert highlight notification on entry badge
  public bool canTriggerAlohaFtueNotifyBadge = false;
  public bool canTriggerTimerOffFtueNotifyBadge = false;

  // Ftue Data
  private CoroutineHandle ftueSequence = null;

  // ----------------------------------------
  //        Monobehaviours
  // ----------------------------------------
  private void Awake() {
    if (Inst == null) {
      Inst = this;
    } else {
      Destroy(this);
      return;
    }

    currLevelBasicBenefits = new List<string>();
    currLevelPremiumBenefits = new List<string>();
    nextLevelBasicBenefits = new List<string>();
    nextLevelPremiumBenefits = new List<string>();
    basicBenefitsPerLevelDict = new Dictionary<int, List<string>>();
    premiumBenefitsPerLevelDict = new Dictionary<int, List<string>>();

    // VIP badge notification loop
    UpdateMgr.Inst.StartSequence(gameObject, VIPBadgeNotificationLoop());
  }

  private void OnDestroy() {
    if (Inst == this) {
      Inst = null;
    }
  }

  // ----------------------------------------
  //        Main Load
  // ----------------------------------------

  #region Loading Main Elements

  public void InitializeVIPMain(int level) {

    // Set last vip level here as we know that this function is called when an existing user logged in
    // or a new user logins and then the VIPSync is called for tracking
    if (level == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS) {
      isLastLevel = true;
    }

    // Hud load
    UpdateMgr.Inst.StartSequence(LoadHud(level));

    // Get Activation Passes Related stuff
    activationPassIAPData = new Dictionary<string, ActivationIAPData>();

    // Load IAP Perk Passes and find IAP Values for the trigger of Level up to load the activationPassIAPData
    List<VIPAccessPass> loadedPasses = VIPLevelupCfgDB.Inst.GetVIPAccessPassesForLevel(level);
    if (loadedPasses != null && loadedPasses.Count > 0) {
      UpdateMgr.Inst.StartSequence(ProcessIAPPasses(loadedPasses, level));
    }
  }

private IEnumerator LoadHud(int level) {

  if(TriPeaks.Inst.GetUnlockedLevel(0) == 1){
    while (true) {
      WorldMapController worldController = WorldMapSwitch.Inst.GetActiveWorldMapController();
      IslandController islandController = IslandController.CurrentController;

      if (worldController != null && worldController.IsShowing()
      || islandController != null && islandController.IsShowing()) {
          break;
      }
      yield return 1f;
    }
   }

  if (RalteroHud.Inst != null) {
    RalteroHud.Inst.ToggleVIPHud(true);
    RalteroHud.Inst.SetVipHudBadgeText(level.ToString());
    isVIPHudInitialized = true;
  }
}

private IEnumerator VIPBadgeNotificationLoop() {
  // Only trigger this notify check if VIP is available
  // For it to be available all prerequisites must be met
  while (!GAENetworkUtil.Inst.IsSynced) {
      yield return 1f;
  }

  while (!VIPManager.IsVIPAvailable()) {
      yield return 1f;
  }

  while (true) {
    if (!isNotificationOn) {

      // Only Trigger notify highlight if main entry is currnetly not visible ...
      // ... to prevent instensional ftue triggers

        if(VIPMainUIController.Inst == null){
          if(notifyLevelUpgrade){
            if(RalteroHud.Inst != null){
                RalteroHud.Inst.ToggleVIPNotify(true);
                notifyLevelUpgrade = false;
                isNotificationOn = true;
              }
          }
          else if(canTriggerTimerOffFtueNotifyBadge){
            RalteroHud.Inst.ToggleVIPNotify(true);
            canTriggerTimerOffFtueNotifyBadge = false;
            isNotificationOn = true;
          }
          else if(canTriggerAlohaFtueNotifyBadge){
            RalteroHud.Inst.ToggleVIPNotify(true);
            canTriggerAlohaFtueNotifyBadge = false;
            isNotificationOn = true;
          }
          // Check and trigger FTUE
          CheckAndTriggerFtue();
        }
    }
    yield return 3.5f;
  }
}

#endregion


  // ================================================================= //
  //                            LEVEL UP                               //
  // ================================================================= //
  // This is trigerred based on type of entry.. either the badge click or on success arrival after transaction
  public void ProcessVIPLevelUpgrade(int newLevel) {
      // Update hud entry
      if (RalteroHud.Inst != null) {
        RalteroHud.Inst.SetVipHudBadgeText(newLevel.ToString());
      }

      // Set last vip level here as we know that this function is called when an existing user logged in
      // or a new user logins and then the VIPSync is called for tracking
      if (newLevel == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS) {
        isLastLevel = true;
      }

      // Get Activation Passes related stuff

      // Clean up previous levels first
      activationPassIAPData = new Dictionary<string, ActivationIAPData>();

      List<VIPAccessPass> loadedPasses = VIPLevelupCfgDB.Inst.GetVIPAccessPassesForLevel(newLevel);
      if (loadedPasses != null && loadedPasses.Count > 0) {
        UpdateMgr.Inst.StartSequence(ProcessIAPPasses(loadedPasses, newLevel));
      }

      // Update rainbow and benefits in main entry
      if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
        VIPMainUIController.Inst.ProcessVIPMainBenefits(true);

        // Process Rainbow
        VIPRainbowController rainbowController = VIPMainUIController.Inst.GetMainRainbowController();
        if (rainbowController != null) {
          ProcessRainbowLevelUpgrade(newLevel, rainbowController);
        }
      }
      // If the Main Entry is not up while level Up then set the notification on cache to notify user about level upgrade
      else {
        notifyLevelUpgrade = true;
      }

      // Update VIP State for rainbow here if purchase screen is showing
      if (VIPPurchaseUIController.Inst != null && VIPPurchaseUIController.Inst.IsShowing()) {

        // Process Rainbow
        VIPRainbowController personalizeRainbow = VIPPurchaseUIController.Inst.GetPurchaseRainbowController();
        if (personalizeRainbow != null) {
          ProcessRainbowLevelUpgrade(newLevel, personalizeRainbow);
        }
      }
  }

// Helper Method to Set Rainbow state on level upgrade
  private void ProcessRainbowLevelUpgrade(int newLevel, VIPRainbowController rainbowcontroller) {
        if (isLastLevel) {
          // Disable NextLevel Benefits so that it is not visible on next entry
          if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()) {
            VIPMainUIController.Inst.ToggleNextLevelBenefitsObj(false);
          }
          if (rainbowcontroller != null) {
            rainbowcontroller.SetVIPLevelStatus(newLevel, false);
            rainbowcontroller.SetLastLevelRainbowState();
          }
        }
        else {
          if (rainbowcontroller != null) {
            rainbowcontroller.SetVIPLevelStatus(newLevel, true);
          }
        }
  }



  // -------------------------------------------------------
  // ACTIVATION PASSES
  // -------------------------------------------------------
  #region Activation Passes

  /// <summary>
  /// Loads the activation passes of the current VIP level and their store prices
  /// </summary>
  public IEnumerator LoadupActivationPasses() {

    // Set activation Variables here so that we start loading activation data here...
    // ... and keep references to theses fields till the dialog is not closed
    currLevelActivationPasses = new List<VIPAccessPass>();
    currLevelActivationPassDurationData = new Dictionary<string, VIPPasses>();
    // Cur vip level of user 
    int level = VIPSyncNamespace.Inst.GetVIPLevel();
    // Load IAP Perk Passes and find IAP Values
    List<VIPAccessPass> passes = VIPLevelupCfgDB.Inst.GetVIPAccessPassesForLevel(level);

    if (passes == null || passes.Count <= 0) {
      TPL.Error(" VIP: LoadupActivationPasses -> failed to load access passes ", TPL.Topic.LOYALTY);

      GenericDialog.Inst.Alert(Text.Inst["purchase_unavailable_title"],
       Text.Inst["purchase_unavailable_msg"],
       Text.Inst["ok"], () => {

        // Do not close the opened dialogs if only frame controller is open
        // We only want to close the opened dialog when a purchase dialog is open and user needs context back
        if (VIPActivationUIController.Inst != null && VIPActivationUIController.Inst.IsShowing()) {
          VIPActivationUIController.Inst.OnClickExit();
        }

    });

      yield break;
    }
    // Loadup from cfg and set currLevel Pass and Duration data
    ProcessActivationPassCfgForLevel(level, passes);

    if (!IsActivationIAPValidForLevel(level, passes)) {
      RalteroApplication.Instance.PlatformProvider.StartActivity();
      activationPassIAPData = new Dictionary<string, ActivationIAPData>();
      yield return UpdateMgr.Inst.StartSequence(ProcessIAPPasses(passes, level));
      ((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();
    }

    // The activation UI Controller may not be available as this function may be called from activation ui dialog and purchase ui
    //... dialog atr the time of loading active passes
    if (VIPActivationUIController.Inst != null && VIPActivationUIController.Inst.IsShowing()) {
      VIPActivationUIController.Inst.ProcessVIPActivationPasses();
    }

  }

  #region ACTIONS

  private bool IsActivationIAPValidForLevel(int level, List<VIPAccessPass> passes) {
    if (activationPassIAPData != null) {
      foreach (VIPAccessPass pass in passes) {
        if (!string.IsNullOrEmpty(pass.productId)) {
          string ticketId = pass.ticketId;
          if (string.IsNullOrEmpty(ticketId)) {
            return false;
          }
          else if (!activationPassIAPData.ContainsKey(ticketId)) {
            return false;
          }

          ActivationIAPData data = activationPassIAPData[ticketId];
          if (data == null) {
            return false;
          }
          else if (!data.tickedid.Equals(pass.ticketId) || !data.buyProductId.Equals(pass.productId) || string.IsNullOrEmpty(data.productId) || string.IsNullOrEmpty(data.price) || !data.price.Equals(pass.productPrice)) {
            return false;
          }
        }
      }
      return true;
    }

    return false;
  }

  private void ProcessActivationPassCfgForLevel(int level, List<VIPAccessPass> passes) {
    foreach (VIPAccessPass pass in passes) {
      if (pass != null) {
        // Add Pass to cur level activation list
        if (!currLevelActivationPasses.Contains(pass)) {
          currLevelActivationPasses.Add(pass);
        }

        // Add Duraton data
        VIPPasses durationData = VIPLevelupCfgDB.Inst.GetVIPPassDurationData(pass);
        if (durationData != null) {
          if (!currLevelActivationPassDurationData.ContainsKey(durationData.ticketId)) {
            currLevelActivationPassDurationData.Add(durationData.ticketId, durationData);
          }
        }
      }
    }
  }

  private IEnumerator ProcessIAPPasses(List<VIPAccessPass> passes, int level) {
    if (passes != null && passes.Count > 0) {
      foreach (VIPAccessPass pass in passes) {
        if (pass != null) {
          yield return ProcessIAPData(pass, level);
        }
      }
    }
  }

  private IEnumerator ProcessIAPData(VIPAccessPass pass, int level) {
    if (pass != null && !string.IsNullOrEmpty(pass.productId)) {
      string fullProductIdForPrice = string.Empty;
      string iapPrefix = string.Empty;

      // If this id is same on android stores...
#if UNITY_ANDROID
      iapPrefix = TriPeaksRalteroApp.GetBoostPrefixIdForAndroid();
#endif
      fullProductIdForPrice = iapPrefix + pass.productId;

      ActivationIAPData iapData = new ActivationIAPData();
      iapData.tickedid = pass.ticketId;
      iapData.buyProductId = pass.productId;
      iapData.productId = fullProductIdForPrice;

      if (iapStoreProduct != null) {
        yield return UpdateMgr.Inst.StartSequence(IAPPriceSequence(iapData));

        if (iapData != null && !string.IsNullOrEmpty(pass.ticketId) && !activationPassIAPData.ContainsKey(pass.ticketId)) {
          activationPassIAPData.Add(pass.ticketId, iapData);
        }
      }
    }
    else {
      TPL.Error("VIP:ProcessIAPData -> null pass data", TPL.Topic.LOYALTY);
      yield break;
    }
  }

  private IEnumerator IAPPriceSequence(ActivationIAPData iapData) {
    iapStoreProduct.SetIAPProductId(iapData.productId);
    yield return iapStoreProduct.ProcessProductPrice();
    iapData.price = iapStoreProduct.GetStoreProductPrice();
    iapData.cents = iapStoreProduct.GetProductCents();
  }

  public class ActivationIAPData {
    public string tickedid;
    public string price;
    public int cents;
    public string productId;
    public string buyProductId;
  }

  #endregion

  #endregion

  // ----------------------------------------
  //    Helpers
  // ----------------------------------------

  #region Benefits

  public void SetupMainBenefits(VIPMainBenefitsController ctrl, UnityEngine.UI.Text ptsNextLevelText, UnityEngine.UI.Text passBadgeText, GameObject passBadgeObj, bool isForMain, bool isFromLevelUpgrade, bool benefitsForLevelUpSeq) {
    if (ctrl == null) {
      return;
    }

    // Current user status
    int level = VIPSyncNamespace.Inst.GetVIPLevel();

    // Clear the list
    currLevelBasicBenefits = new List<string>();
    currLevelPremiumBenefits = new List<string>();
    nextLevelBasicBenefits = new List<string>();
    nextLevelPremiumBenefits = new List<string>();

    // Thah i,e we are not showing basics for level up seq
    if (!benefitsForLevelUpSeq) {
      currLevelBasicBenefits = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(level);
      currLevelPremiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level);

      if ((level + 1) <= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS) // This is because if user is at max level then no next level list...
{
        nextLevelBasicBenefits = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(level + 1);
      }

      if ((level + 1) <= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS) // This is because if user is at max level then no next level list...
{
        nextLevelPremiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level + 1);
      }
    }
    // Here show full benefits on level up
    else {
      // Don't show overlay benefits if in first level
  if(level-1 > 0) {
      currLevelBasicBenefits = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(level - 1); // Overlay benefits (old level)
      currLevelPremiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level - 1);  // Overlay benefits (old level)
    }

      nextLevelBasicBenefits = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(level);
      nextLevelPremiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level);
    }

    // Create and Push items
    ctrl.CreateAndShowBenefitsListItems(level, currLevelBasicBenefits, currLevelPremiumBenefits, nextLevelBasicBenefits, nextLevelPremiumBenefits, isForMain, isFromLevelUpgrade);

    if (isForMain) {
      // Init Remaining Pts Required For Next Level
      if (ptsNextLevelText != null) {
        remPtsOnMainBenefits = ptsNextLevelText;
      }
      UpdateRemainingPoints(level, true);

      // Set text for Revivie pass badge
      UpdatePassBadge(level, passBadgeObj, passBadgeText);
    }
  }

  public void SetupOverviewBenefits(VIPOverviewController ctrl) {
    if (ctrl == null) {
      return;
    }

    // Clear dict
    basicBenefitsPerLevelDict = new Dictionary<int, List<string>>();
    premiumBenefitsPerLevelDict = new Dictionary<int, List<string>>();

    // Get Benefits per level dictionary for both basic and premium
    // using 1 based index as per manager data levels
    for (int i = 1; i <= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS; i++) {
      List<string> benefitsForLevelBasic = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(i);

      if (!basicBenefitsPerLevelDict.ContainsKey(i)) {
        basicBenefitsPerLevelDict.Add(i, benefitsForLevelBasic);
      }
    }

    // Overview for premium benefits maybe all locked for not available passes
    for (int i = 1; i <= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS; i++) {
      List<string> benefitsForLevelPremium = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(i);

      if (!premiumBenefitsPerLevelDict.ContainsKey(i)) {
        premiumBenefitsPerLevelDict.Add(i, benefitsForLevelPremium);
      }
    }

    // Push to overview View
    ctrl.CreateAndShowOverviewListItems(basicBenefitsPerLevelDict, premiumBenefitsPerLevelDict);
  }

  public void SetupActivationPasses(VIPActivationController ctrl) {
    if (ctrl == null) {
      return;
    }

    // Push to overview View
    ctrl.CreateAndShowActivationPassItems(currLevelActivationPasses, currLevelActivationPassDurationData, activationPassIAPData);
  }

  public void UpdatePassBadge(int curlevel, GameObject passBadgeObj, UnityEngine.UI.Text passBadgeTex) {
    if (curlevel < VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS && passBadgeTex != null) {
      int passHoursForNextLevel = VIPLevelupCfgDB.Inst.GetDurationInDaysForPassBadge(curlevel + 1);
      if (passHoursForNextLevel > 0) {
        passBadgeObj.SetActive(true);
        passBadgeTex.text = "+" + string.Format(Text.Inst["big-kahuna-pass"], passHoursForNextLevel);
      }
      else {
        passBadgeObj.SetActive(false);
      }
    }
  }

  public void UpdateRemainingPoints(int level, bool isForMainBenefits, UnityEngine.UI.Text overviewText = null) {
    // If at max level then return
    if (level == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS) {
      return;
    }
    int remPoints = GetRemainingPoints(level);

    if (isForMainBenefits) {
      if (remPtsOnMainBenefits != null) {
        remPtsOnMainBenefits.text = remPoints.ToString();
      }
    }

    if (!isForMainBenefits) {
      if (overviewText != null) {
        overviewText.text = remPoints.ToString();
      }
    }
  }

  public int GetRemainingPoints(int level) {
    int currPoints = VIPSyncNamespace.Inst.GetCurrentLevelProgress();
    int targetPts = VIPManager.GetLevelTargetDelta(level);

    int delta = targetPts - currPoints;

    if (delta >= 0) {
      return delta;
    }

    return 0;
  }

  public void UpdateOverviewRemainingPoints(int currLevel, int nextLevel, bool isForMainBenefits, UnityEngine.UI.Text overviewText = null) {
    int remPoints = GetOverviewRemPoints(currLevel, nextLevel);

    // Invalid
    if (remPoints < 0) {
      return;
    }

    if (isForMainBenefits) {
      if (remPtsOnMainBenefits != null) {
        remPtsOnMainBenefits.text = remPoints.ToString();
      }
    }

    if (!isForMainBenefits) {
      if (overviewText != null) {
        overviewText.text = remPoints.ToString();
      }
    }
  }

  private int GetOverviewRemPoints(int currLevel, int nextLevel) {
    int remPoints = GetRemainingPoints(currLevel);

    int levelPoints = 0;

    if (nextLevel > 1) {
      if (nextLevel == currLevel + 1) {
        return remPoints;
      }
      else {
        for (int i = currLevel + 1; i < nextLevel; i++) {
          levelPoints += VIPManager.GetLevelTargetDelta(i);
        }
        return levelPoints + remPoints;
      }
    }

    return -1;
  }

  #endregion

  #region FTUE
  // --------------------------------------------------
  //               MAIN ENTRY FTUE
  // --------------------------------------------------
  public void CheckAndTriggerFtue(bool triggerFtue = false) {

    // Intro FTUE check
    if(!VIPFtueController.Inst.IsFtueSeqCompleteOfType(PerkFtueCfgDB.Category.VIP_INTRO_2)){
      if(triggerFtue && VIPMainUIController.Inst != null){
        VIPMainUIController ctrl = VIPMainUIController.Inst;
        CheckHandle(ftueSequence);
        ftueSequence = UpdateMgr.Inst.StartSequence(ctrl.PlayFtue(PerkFtueCfgDB.Category.VIP_INTRO_2));
      }
      return;
    }

    // Timer On i.e VIP is active
    // Show highlight notify and trigger Aloha FTUE (on existing users)
    if(!Inst.HasVIPTimerExpired()){ 
      if(!VIPFtueController.Inst.IsFtueSeqCompleteOfType(PerkFtueCfgDB.Category.VIP_ALOHA)){
        canTriggerAlohaFtueNotifyBadge = true;
        if(triggerFtue && VIPMainUIController.Inst != null){
          VIPMainUIController ctrl = VIPMainUIController.Inst;
          CheckHandle(ftueSequence);
          ftueSequence = UpdateMgr.Inst.StartSequence(ctrl.PlayFtue(PerkFtueCfgDB.Category.VIP_ALOHA));
        }
      }
      // Update dynamically to trigger back to back ftue
      else if(CanTriggerAlohaFtue()){
        canTriggerAlohaFtueNotifyBadge = true;
        if(triggerFtue && VIPMainUIController.Inst != null){
          VIPMainUIController ctrl = VIPMainUIController.Inst;
          CheckHandle(ftueSequence);

          // Here reset FTUE again so that it only triggers on login
          PerkFtueDataMgr.Inst.ResetFTUE(PerkFtueCfgDB.Category.VIP_ALOHA);
          
          ftueSequence = UpdateMgr.Inst.StartSequence(ctrl.PlayFtue(PerkFtueCfgDB.Category.VIP_ALOHA));
        }

      }
      else{
        canTriggerAlohaFtueNotifyBadge = false;
      }
    }

    // Timer Off i.e VIP is expired
    // Show highlight notify and trigger Benefits off FTUE (on existing users)
    else if(Inst.HasVIPTimerExpired()){ 
       if(!VIPFtueController.Inst.IsFtueSeqCompleteOfType(PerkFtueCfgDB.Category.VIP_BENEFITS_OFF)){
        canTriggerTimerOffFtueNotifyBadge = true;
        if(triggerFtue && VIPMainUIController.Inst != null){
          VIPMainUIController ctrl = VIPMainUIController.Inst;
          CheckHandle(ftueSequence);
          ftueSequence = UpdateMgr.Inst.StartSequence(ctrl.PlayFtue(PerkFtueCfgDB.Category.VIP_BENEFITS_OFF));
        }
      }
      // Update dynamically to trigger Benefit off ftue
      else if(CanTriggerTimerOffFtue()){
        canTriggerTimerOffFtueNotifyBadge = true;
        if(triggerFtue && VIPMainUIController.Inst != null){
          VIPMainUIController ctrl = VIPMainUIController.Inst;
          CheckHandle(ftueSequence);

          // Here reset FTUE again so that it only triggers on login
          PerkFtueDataMgr.Inst.ResetFTUE(PerkFtueCfgDB.Category.VIP_BENEFITS_OFF);
          
          ftueSequence = UpdateMgr.Inst.StartSequence(ctrl.PlayFtue(PerkFtueCfgDB.Category.VIP_BENEFITS_OFF));
        }
      }
      else{
        canTriggerTimerOffFtueNotifyBadge = false;
      }
    }
  }

  // TRIGGERS TO CHECK
  // AlohaFtue : check for lastvippts != cur vip pts 
  // If expired reset the aloha ftue to trigger
  private bool CanTriggerAlohaFtue(){
    if(VIPFtueController.Inst.savedData != null && VIPFtueController.Inst.IsAlohaCooldownOver()){
      if(VIPFtueController.Inst.savedData.lastVIPPoints < VIPSyncNamespace.Inst.GetLifeTimeVIPPoints()){
        VIPFtueController.Inst.AlohaFtueReset();
        return false;
      }
      return true;
    }
    return false;
  }

  // TimerOffFtue check for last timer expired time
  private bool CanTriggerTimerOffFtue(){
    if(VIPFtueController.Inst.savedData != null && VIPFtueController.Inst.IsTimerCooldownOver()){
      return true;
    }
    return false;
  }

  private void CheckHandle(CoroutineHandle handle) {
    if (handle != null) {
      UpdateMgr.Inst.StopSequence(handle, true);
      handle = null;
    }
}
  #endregion

  #region Rainbow
  public IEnumerator ProcessMainEntryRainbowProgression(VIPRainbowController rainbowController) {
        if (VIPProgressionController.Inst != null) {
          yield return VIPProgressionController.Inst.ProcessMainEntryRainbowProgression(isLastLevel, rainbowController);
        }
  }
  #endregion

  #region Entry Benefits

  public bool HasVIPTimerExpired() {
    DateTime expirationTime = VIPSyncNamespace.Inst.GetVIPExpirationTime;
    TimeSpan timespan = expirationTime - CurrentTime.Now();

    return timespan.TotalSeconds < 0;
  }

  // Helper to get active benefits for VIP Overlay Entry
  public List<string> GetAllActiveBenefits() {
    // Current user status
    int level = VIPSyncNamespace.Inst.GetVIPLevel();

    List<string> basicBenfits = new List<string>();
    List<string> premiumBenefits = new List<string>();

    // Get basic Benefits
    basicBenfits = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(level);

    // Get Premium Benefits only if vip premium is not expired 
    if (!HasVIPTimerExpired()) {
      premiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level);
    }
    
    return basicBenfits.Concat(premiumBenefits).ToList();
  }

  public List<string> GetBasicActiveBenefits() {
    // Current user status
    int level = VIPSyncNamespace.Inst.GetVIPLevel();

    // Get basic Benefits
    List<string> basicBenfits = VIPLevelupCfgDB.Inst.GetBasicBenefitsForLevel(level);
    
    return basicBenfits;
  }

  public List<string> GetPremiumActiveBenefits() {
    // Current user status
    int level = VIPSyncNamespace.Inst.GetVIPLevel();

    List<string> premiumBenefits = null;

    // Get Premium Benefits only if vip premium is not expired 
    if (!HasVIPTimerExpired()) {
      premiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level);
    }
    
    return premiumBenefits;
  }

  public List<string> GetPremiumBenefitsIncludeInactive() {
    // Current user status
    int level = VIPSyncNamespace.Inst.GetVIPLevel();

    List<string> premiumBenefits = VIPLevelupCfgDB.Inst.GetPremiumBenefitsForLevel(level);
    
    return premiumBenefits;
  }


  // Helper to check if new benefit is the same as the benefit passed to compare with
  public BenefitDiff IsNewBenefit(List<string> currBenefitslist, string nextBenefitId) {
    BenefitDiff result = new BenefitDiff();

    if (currBenefitslist == null || currBenefitslist.Count == 0) {
      return result;
    }
    BenefitCfg nextBenefitCfg = BenefitsDBCfg.Inst.GetBenefitCfgById(nextBenefitId);
    if (nextBenefitCfg == null) {
      return result;
    }

    bool isNewType = true;
    
    // Here check both benefit types and diff i.e the same benefit types but diff in values
    foreach (string curbenefitId in currBenefitslist) {
      BenefitCfg currBenefitCfg = BenefitsDBCfg.Inst.GetBenefitCfgById(curbenefitId);
      if (currBenefitCfg != null) {
        if (currBenefitCfg == nextBenefitCfg) {
          isNewType = false;
          result.Reset();
          break;
        }

        if (currBenefitCfg.benefitType == nextBenefitCfg.benefitType) {
          isNewType = false;

          if (currBenefitCfg.strVal != nextBenefitCfg.strVal) {
            result.isNewStr = true;
          }

          if (currBenefitCfg.percVal != nextBenefitCfg.percVal) {
            result.isNewPerc = true;
          }

          if (currBenefitCfg.countVal != nextBenefitCfg.countVal) {
            result.isNewCount = true;
          }
        }
      }
    }

    result.isNewType = isNewType;
    return result;
  }

  public class BenefitDiff {
    public bool isNewType;
    public bool isNewCount;
    public bool isNewStr;
    public bool isNewPerc;

    public bool IsDefault {
      get {
        if (!isNewType && !isNewStr && !isNewPerc && !isNewCount) {
          return true;
        }
        return false;
      }
    }

    public void Reset() {
      isNewType = false;
      isNewCount = false;
      isNewStr = false;
      isNewPerc = false;
    }
  }
  #endregion
}
