/*
 * Drives the inbox button on the HUD: its badge shows the total of pending inbox items, a green
 * arrow hint can be shown, and a click opens the inbox panel. OnHeartBeat runs UpdateInboxMsgCount
 * as a sequence unless the inbox panel is open. That coroutine starts three async lookups and
 * waits for all of them. It then records club-kick messages, sorts messages and checks the club
 * leaderboard, and waits again. Finally it sums the counts per tab, pushes them to the inbox tabs
 * and updates the badge. Its handler then calls TryShow, which starts WaitShow only when no
 * blocking screen is up and the map or the club main screen is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Delegates;
using Ixviro.V1_1;

public class InboxHudButtonUIController : UIBaseController
{
  /// <summary>
  /// Cap for the badge: any count above it is shown as "99+".
  /// </summary>
  public const int maxNumOnBadgeText = 99;
  public GameObject newMsgIcon;
  public GameObject noMsgIcon;
  public GameObject badgeObj;
  public UnityEngine.UI.Text badgeText;
  public GameObject greenArrow;
  public static InboxHudButtonUIController Inst;

  void Awake()
  {
    // The first instance to wake stays in Inst; any later instance logs an error and destroys its
    // own GameObject.
    if(Inst != null)
    {
      Debug.LogError("Multiple instance of InboxHudButtonUIController ...");
      GameObject.Destroy(this.gameObject);
      return;
    }
    Inst = this;
  }

  /// <summary>
  /// Returns null whenever it declines to show, including when the panel is already showing; it
  /// returns the WaitShow handle only when it shows.
  /// </summary>
  public CoroutineHandle TryShow()
  {
    if (IsShowing())
    {
      return null;
    }
    // This is used to prevent overlap with other HUD buttons.
    if (NewUICompatibilityHelper.Inst.IsShowingAnnouncement)
    {
      return null;
    }
    if (NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen())
    {
      return null;
    }
    if (NewUICompatibilityHelper.Inst.IsPregameScreenOpen())
    {
      return null;
    }
    // With none of the blocking screens open, showing still needs the map or the club main screen;
    // otherwise nothing happens.
    if (TriPeaks.Inst.IsMapShowing() || ClubMainScreenController.IsShowing)
    {
      return WaitShow();
    }
    return null;
  }

  public void OnClickInboxHudButton()
  {
    TripeaksAnalyticsV2.SendUIEvent("inbox", "hud_btn_click");
    if (greenArrow.activeSelf)
    {
      DisableGreenArrow();
    }
    // The tutorial flag is set on every click, whether or not the arrow was active.
    FlagInventory.Inst.InboxTutorialDone = true;
    // This call will make sure that InboxUIController is loaded and then execute anonymous function
    InboxUIController.LoadAndCall(delegate (InboxUIController inst) {
      inst.Show();
    }, false, true);
  }

  /// <summary>
  /// Examples: 5 shows "5" on the badge, 150 shows "99+", and 0 or any negative count hides the
  /// badge and switches to the no-message icon.
  /// </summary>
  public void UpdateButtonStatus(int msgCount)
  {
    if (msgCount > 0)
    {
      newMsgIcon.SetActive(true);
      noMsgIcon.SetActive(false);
      if (msgCount <= maxNumOnBadgeText)
      {
        badgeText.text = msgCount.ToString();
      }
      else
      {
        badgeText.text = maxNumOnBadgeText + "+";
      }
      badgeObj.SetActive(true);
    }
    else
    {
      newMsgIcon.SetActive(false);
      noMsgIcon.SetActive(true);
      badgeObj.SetActive(false);
    }
  }

  /// <summary>
  /// The refresh callback calls TryShow on Inst rather than on this object.
  /// </summary>
  public void OnHeartBeat(int limit = 100)
  {
    if(InboxUIController.Inst != null && InboxUIController.Inst.IsShowing())
    {
      return;
    }
    UpdateMgr.Inst.StartSequence(UpdateInboxMsgCount(delegate ()
    {
      InboxHudButtonUIController.Inst.TryShow();
    }, limit));
  }

  /// <summary>
  /// A null array is ignored. If several "club_kicked" messages are present, the PlayerPrefs keys
  /// end up holding the last one's id and club name.
  /// </summary>
  private void CheckClubKickMsg(InboxMessageModel[] msgModels)
  {
    if(msgModels == null)
    {
      return;
    }
    foreach (var model in msgModels)
    {
      if(model.type == "club_kicked")
      {
        PlayerPrefs.SetString(InboxMessagesManager.KICK_MSG_KEY, model.msgId);
        PlayerPrefs.SetString(InboxMessagesManager.KICK_CLUB_NAME, InboxMessageModel.GetClubName(model));
        ClubHudButtonController.Inst.initialized = false;
      }
    }
  }

  public IEnumerator UpdateInboxMsgCount(Delegates.Action handler = null, int limit = 100)
  {
    // get inbox msg
    var msgManager = InboxMessagesManager.Inst;
    // Each callback fills its result and sets a done flag, and the loop below polls these flags
    // once per frame.
    bool isMsgLoadingDone = false;
    InboxMessageModel[] msgModels = null;
    msgManager.GetInboxMsg(delegate (InboxMessageModel[] msgArray) {
      msgModels = msgArray;
      isMsgLoadingDone = true;
    }, limit);
    // get fb message
    var fbMsgManager = InboxFBMsgManager.Inst;
    bool isFriendLoadingDone = false;
    int fbMsgCount = 0;
    int fbGiftCount = 0;
    fbMsgManager.GetFBReqCount(delegate (int fb, int gift) {
      fbMsgCount = fb;
      fbGiftCount = gift;
      isFriendLoadingDone = true;
    });
    // get event end count
    int eventEndCount = 0;
    bool isEventEndCheckingDone = false;
    EventEndManager.Inst.CheckOrClaimPrevEventRewards(true, delegate (ClubPerksModel perks, ClubsOperationError error)
    { 
      if(perks != null)
      {
        // Returned perks count as a single reward item, and the error argument is not examined.
        eventEndCount = 1;
      }
      isEventEndCheckingDone = true;
    });
    // If any of the three callbacks never fires, this coroutine never gets past this loop.
    while (!isMsgLoadingDone || !isFriendLoadingDone || !isEventEndCheckingDone)
    {
      yield return null;
    }
    // Check Club Kicked Msg
    CheckClubKickMsg(msgModels);
    // visit every inbox msg
    int uniqueMsgCount = 0;
    int msgRewardCount = 0;
    int freeGiftCount = 0;
    int thankMsgCount = 0;
    bool isSortingDone = false;
    // Example: msgs 10, msgIdsToDelete 2 and msgIdsAlreadyDeleted 1 give 7 unique messages. Free
    // gifts and thank messages each add at most 1, whatever their number.
    UpdateMgr.Inst.StartSequence(InboxMessageFilter.Inst.SortMessages(msgModels, delegate (int msgs, int msgIdsToDelete, int msgIdsAlreadyDeleted, int transferToRewards, int thankMsgs, int freeGifts) {
      int totalMsgsToDelete = 0;
      totalMsgsToDelete = msgIdsToDelete + msgIdsAlreadyDeleted;
      msgRewardCount = transferToRewards;
      if (freeGifts > 0)
      {
        freeGiftCount = 1;
      }
      if (thankMsgs > 0)
      {
        thankMsgCount = 1;
      }
      uniqueMsgCount = msgs - totalMsgsToDelete;
      isSortingDone = true;
    }));
    bool isTopClubDone = false;
    int topClubMsg = 0;
    int topMemberMsg = 0;
    ClubLeaderboardManager.CheckClubLeaderboard(delegate (bool isTopClub, bool isTopMember, string clubId, string eventId, int clubRank, int myRank) {
      isTopClubDone = true;
      // A top club plus top member counts toward the rewards tab; a top club alone counts toward
      // the messages tab.
      if(isTopClub && isTopMember)
      {
        topMemberMsg = 1;
      }else if(isTopClub && !isTopMember)
      {
        topClubMsg = 1;
      }
    });
    // These two counts are read synchronously while the sort and the leaderboard check are still
    // pending.
    int dailyRewardsCount = InboxDailyRewardsManager.Inst.BonusCount();
    int giftboxCount = GiftBoxRewardData.Inst.GetGiftBoxCount();
    while (!isSortingDone || !isTopClubDone)
    {
      yield return null;
    }
    int msgTabCount = uniqueMsgCount + fbMsgCount + topClubMsg;
    // Example: 7 unique messages, 2 friend requests and a top club give a messages tab of 10.
    int rewardTabCount = fbGiftCount + dailyRewardsCount + giftboxCount + eventEndCount + msgRewardCount + freeGiftCount + thankMsgCount + topMemberMsg;
    int newsTabCount = InboxNewsManager.Inst.GetInboxNewsCount();
    // The tab counters are updated only while InboxManager exists, but the badge is always updated
    // with the sum.
    if (InboxManager.Inst != null)
    {
      InboxManager.Inst.msgTab.UpdateMsgCount(msgTabCount);
      InboxManager.Inst.rewardsTab.UpdateMsgCount(rewardTabCount);
      InboxManager.Inst.newsTab.UpdateMsgCount(newsTabCount);
    }
    var totalCount = msgTabCount + rewardTabCount + newsTabCount;
    UpdateButtonStatus(totalCount);
    if (handler != null)
    {
      handler();
    }
  }

  public bool IsShowing()
  {
    return panel.activeInHierarchy;
  }

  public void EnableGreenArrow()
  {
    if (!greenArrow.activeSelf)
    {
      greenArrow.SetActive(true);
    }
  }

  public void DisableGreenArrow()
  {
    if(greenArrow.activeSelf)
    {
      greenArrow.SetActive(false);
    }
  }
}
