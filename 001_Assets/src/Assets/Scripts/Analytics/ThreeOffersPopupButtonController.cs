/*
 * Keeps the single banner button that opens the active campaign's popup. UpdateTimerText caches
 * the active campaign, writes its remaining time, and shows or hides the panel according to
 * ShouldShow. OnClick opens either the three-offers popup or an announcement, depending on the
 * campaign's popup type.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ThreeOffersPopupButtonController : Ixviro.V1_1.UIBaseController {
  public static ThreeOffersPopupButtonController Inst;

  public Animator bannerAnimator;
  public UnityEngine.UI.Text timerTextUI;

  DIPSCampaignInstanceData currentCampaign;

  /// <summary>
  /// Only the first instance becomes Inst; later ones log an error and destroy their game object.
  /// </summary>
  void Awake() {
    if (Inst == null) Inst = this;
    else {
      Debug.LogError("Multiple instance of ThreeOffersPopupButtonController ...");
      Destroy(gameObject);
    }
  }

  void OnDestroy() {
    if (Inst == this) Inst = null;
  }

  protected override void OnDidStartShow() {
    base.OnDidStartShow();
    UpdateTimerText();
  }
  
  public void UpdateTimerText() {
    // An inactive cached campaign is dropped and the button hides; a new active campaign is picked
    // up on the next call.
    if (currentCampaign == null) {
      currentCampaign = DIPSCampaignPlayerData.Inst.GetActiveCampaign();
    } else if (!currentCampaign.IsActive()) {
      currentCampaign = null;
    }

    if ((currentCampaign != null) && ShouldShow()) {
      long secondsLeft = currentCampaign.GetSecondsLeft();
      // TimeSpan ticks are 100 ns, so 3725 seconds becomes 1 hour, 2 minutes and 5 seconds.
      TimeSpan tspan = new TimeSpan(secondsLeft * TimeSpan.TicksPerSecond);
      string timerString = TimeUtils.GetTimeString(tspan);
      timerTextUI.text = timerString;

      if (!IsShowing()) { 
        Show();
      }
    } else {
      if (IsShowing()) {
        Hide();
      }
    }
  }

  public bool IsShowing() {
    return panel.activeInHierarchy;
  }

  public bool ShouldShow() {
    // The button appears only over the map, the pregame screen or the club screen, and not while
    // an announcement or any of the listed leaderboard states is open.
    if (TriPeaks.Inst.IsMapShowing() == false
      && NewUICompatibilityHelper.Inst.IsPregameScreenOpen() == false
      && ClubMainScreenController.IsShowing == false
      ) return false;

    if (AnnouncementController.Inst.IsShowing()) return false;

    NewUICompatibilityHelper helper = NewUICompatibilityHelper.Inst;
    if (helper != null) {
      if (helper.leaderboardEventStartES.currentState == "show") return false;
      if (helper.leaderboardRewardES.currentState == "display") return false;
      if (helper.leaderboardES.currentState == "show" ||
        helper.leaderboardES.currentState == "rank" ||
        helper.leaderboardES.currentState == "reward" ||
        helper.leaderboardES.currentState == "help") return false;
    }

    if (currentCampaign == null) return false;
    DIPSCampaign campaignData = currentCampaign.GetCampaignData();
    if (campaignData == null) return false;

    return true;
  }


  public void OnClick() {
    // Expects currentCampaign to have been set by an earlier UpdateTimerText.
    DIPSCampaign campaignData = currentCampaign.GetCampaignData();
    if (campaignData == null) return;

    if (campaignData.popupType == DIPSPopupType.THREE_OFFERS) {
      Ixviro.V1_1.PrefabInstance.UseType<ThreeOffersPopupUIController>(
        () => ThreeOffersPopupUIController.Inst != null,
        () => { ThreeOffersPopupUIController.Inst.Show(); });
    } else if (campaignData.popupType == DIPSPopupType.ANNOUNCEMENT) {
      AnnouncementController.Inst.ShowAnnouncementById(campaignData.popupId, currentCampaign);
    }
  }
}
