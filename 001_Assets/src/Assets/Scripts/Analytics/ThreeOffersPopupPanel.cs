/*
 * Runs the three-offers popup panel. It binds to one campaign instance, configures each offer tile
 * from that campaign's popup config, keeps the VIP points and the countdown current, and sends an
 * impression event on show. OnDidStartShow configures from the active campaign when nothing is
 * bound, and OnDidFinishHide clears the binding so the next show configures again.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ThreeOffersPopupPanel : MonoBehaviour, IDIPSPanel {
  public ThreeOffersItem[] threeOffersItems;
  public UnityEngine.UI.Text vipLevelText;
  public UnityEngine.UI.Text alohaPointsLeftText;
  public UnityEngine.UI.Text title;
  public GameObject timerBlock;
  public UnityEngine.UI.Text timerText;

  DIPSCampaignInstanceData currentCampaign;
  DIPSCampaign currentCampaignData;

  /// <summary>
  /// Subscribed only while the panel is enabled, so VIP point changes refresh the level and
  /// remaining-points texts.
  /// </summary>
  void OnEnable() {
    VIPManager.OnUpgradeVIPPoints += UpdatePointsUI;
  }

  void OnDisable() {
    VIPManager.OnUpgradeVIPPoints -= UpdatePointsUI;
  }

  public void OnDidStartShow() {
    UpdatePointsUI();
    if (currentCampaign == null) {
      DIPSCampaignInstanceData campaign = DIPSCampaignPlayerData.Inst.GetActiveCampaign();
      if (campaign != null) {
        ConfigurePopupPanel(campaign);
      }
    }

    // With no active campaign the popup hides itself before any event is sent.
    if (currentCampaign == null) {
      TPL.Warn("ThreeOffersPopupPanel.OnDidStartShow null currentCampaign", TPL.Topic.DIPS);
      ThreeOffersPopupUIController.Inst.Hide();
      return;
    }
    DIPSCampaign dipsCampaign = currentCampaign.GetCampaignData();
    string campaignGroup = (dipsCampaign == null) ? "unknown" : dipsCampaign.campaignGroup;
    string goal = (dipsCampaign == null) ? "unknown" : dipsCampaign.goal;

    TripeaksAnalyticsV2.SendDIPSEvent("Impression", currentCampaign.campaignId.Data, campaignGroup, goal, 
                                      currentCampaign.campaignInstanceId.Data);
  }

  void UpdatePointsUI() {
    int vipLevel = VIPSyncNamespace.Inst.GetVIPLevel();
    if (vipLevelText) {
      vipLevelText.text = string.Format(Text.Inst.TranslateIfContains("vip_rank"), vipLevel);
    }
    if (alohaPointsLeftText) {
      alohaPointsLeftText.text = VIPMainController.Inst.GetRemainingPoints(vipLevel).ToString();
    }
  }

  public void OnDidFinishHide() {
    foreach (ThreeOffersItem threeOffersItem in threeOffersItems) {
      threeOffersItem.RestoreOriginalPos();
    }
    currentCampaign = null;
  }

  public void ConfigurePopupPanel(DIPSCampaignInstanceData _campaignInstance) {
    // Refuses to run while a campaign is bound. currentCampaign is set before the data checks
    // below, so an early return still counts as bound until OnDidFinishHide.
    if (currentCampaign != null) {
      TPL.Warn("cannot configure popup because already configured", TPL.Topic.DIPS);
      return;
    }

    if (_campaignInstance == null) {
      TPL.Warn("ThreeOffersPopupPanel.ConfigurePopupPanel: null campaignInstance", TPL.Topic.DIPS);
      return;
    }
    currentCampaign = _campaignInstance;
    currentCampaignData = currentCampaign.GetCampaignData();
    if (currentCampaignData == null) {
      TPL.Warn("ThreeOffersPopupPanel.ConfigurePopupPanel: null campaignData", TPL.Topic.DIPS);
      return;
    }
    // Which popup config is returned depends on the instance's activation-capped flag.
    ThreeOffersPopupCfg popupCfg = currentCampaignData.GetPopupCfg(currentCampaign.isActivationCapped.Data) as ThreeOffersPopupCfg;
    if (popupCfg == null) {
      TPL.Warn("ThreeOffersPopupPanel.ConfigurePopupPanel: null popupCfg", TPL.Topic.DIPS);
      return;
    }

    title.text = Text.Inst[popupCfg.title];
    // The countdown block shows only for campaigns with a positive duration.
    if (currentCampaignData.duration > 0) {
      timerBlock.SetActive(true);
    } else {
      timerBlock.SetActive(false);
    }

    // Pairs tiles with item configs by index, so itemCfgs needs at least as many entries as there
    // are tiles.
    for (int i = 0; i < threeOffersItems.Length; i++) {
      threeOffersItems[i].ConfigureItem(popupCfg.itemCfgs[i], currentCampaign);
    }
  }
  
  public void UpdateTimerText() {
    if (currentCampaign == null) return;
    // Campaign data is fetched again when it is missing or has no id.
    if (currentCampaignData == null || string.IsNullOrEmpty(currentCampaignData.campaignId)) {
      currentCampaignData = currentCampaign.GetCampaignData();
    }

    if (currentCampaignData != null && currentCampaignData.duration > 0) {
      // Negative remaining seconds leave the last shown text in place.
      int secondsLeft = (int) currentCampaign.GetSecondsLeft();
      if (secondsLeft >= 0) {
        TimeSpan tspan = new TimeSpan(secondsLeft * TimeSpan.TicksPerSecond);
        timerText.text = TimeUtils.GetTimeString(tspan);
      }
    }
  }
}
