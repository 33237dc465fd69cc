/*
 * Loads and lays out the list of one inbox tab. UpdateInbox clears the tab and the lists shared by
 * the message managers, then runs the loads for whichever tab InboxManager reports as active.
 * Those loads start in parallel and are awaited through boolean flags that their callbacks clear.
 * After loading, it recounts through the HUD button controller, orders the items and sets
 * allItemsFinishedLoading. That flag lets OnDragValueChanged switch items on and off while the
 * list is scrolled. OnInboxListItemClicked makes ReadyToRespond false until WaitToReEnable
 * resumes.
 */
using UnityEngine;
using System.Collections;
using Ixviro.V1_1;
using UnityEngine.UI;
using Delegates;
using System;
using System.Collections.Generic;


public class InboxTabManager : MonoBehaviour
{
  public GameObject loadingObj;
  public Transform content;
  public UnityEngine.UI.Text itemCountText;
  public GameObject noItemTextObj;
  // This id is used to get text from excel doc and it will be translated.
  public string noItemTextId;

  /// <summary>
  /// Each loading flag is set before its request starts and cleared by the request's callback; the
  /// wait loops in UpdateInbox poll these flags.
  /// </summary>
  private bool isMsgLoading = false;
  private bool isFriendLoading = false;
  private bool isFBRewardsLoading = false;
  private bool isPerkRewardLoading = false;
  private bool isGiftboxLoading = false;
  private bool isTopClubLoading = false;
  private bool allItemsFinishedLoading = false;
  private bool isUpdatingMsgCount = false;
  private bool isItemListOpen = false;

  public IEnumerator UpdateInbox(bool forceRefresh = false, int limit = 50)
  {
    yield return null;
    // ResetTab clears allItemsFinishedLoading, so it stays false if a run exits early.
    ResetTab();
    var msgManager = InboxMessagesManager.Inst;
    var fbManager = InboxFBMsgManager.Inst;
    string tabName = null;
    // The same uid tags the start and finish analytics events of one load.
    string uid = Guid.NewGuid().ToString();
    // tabName depends on which tab this object is, while the branches below follow InboxManager's
    // active tab, which can be another tab.
    if (this == InboxManager.Inst.msgTab)
    {
      tabName = "msgTab";
    }
    else if (this == InboxManager.Inst.rewardsTab)
    {
      tabName = "rewardTab";
    }
    else if (this == InboxManager.Inst.newsTab)
    {
      tabName = "newsTab";
    }
    TripeaksAnalyticsV2.SendUIEvent("inbox", "tab_load", tabName, "start", uid);

    // Msg Tab
    if (InboxManager.Inst != null && InboxManager.Inst.activeTab == InboxManager.Inst.msgTab)
    {
      // Stop if Loading is not Done
      if (isMsgLoading || isFriendLoading)
      {
        yield break;
      }

      if (loadingObj != null)
        loadingObj.SetActive(true);

      if (!isMsgLoading)
      {
        isMsgLoading = true;

        msgManager.UpdateInboxMsg(delegate {
          // Uses Unity's destroyed-object check: a callback that arrives after the tab is
          // destroyed leaves the flag alone.
          if (this == null)
          {
            return;
          }
          isMsgLoading = false;
        }, forceRefresh, limit);
      }

      if (!isFriendLoading)
      {
        isFriendLoading = true;

        fbManager.UpdateInboxFBRequest(delegate {
          if (this == null)
          {
            return;
          }
          isFriendLoading = false;
        }, forceRefresh, limit);
      }

      // On the messages tab the top-club reward is created only for a top club without top member;
      // the rewards tab creates it for a top member. This matches how UpdateInboxMsgCount splits
      // these two counts between the tabs.
      if (ClubsCfg.Inst.TOP_CLUBS_ON)
      {
        isTopClubLoading = true;

        ClubLeaderboardManager.CheckClubLeaderboard(delegate (bool isTopClub, bool isTopMember, string clubId, string eventId, int clubRank, int myRank) {
          isTopClubLoading = false;
          if (isTopClub)
          {
            if (!isTopMember)
            {
              GiftBoxRewardData.Inst.CreateTopClubReward(isTopClub, isTopMember, clubId, eventId, clubRank, myRank);
            }
          }
        });
      }
      while (isMsgLoading || isFriendLoading || isTopClubLoading)
      {
        yield return null;
      }
      // After Loading is done
      var itemList = msgManager.itemObjList;
      // SortMessages is given the item GameObjects and returns two id lists. Ids in msgIdsToDelete
      // are removed from the inbox list at once through RemoveInboxListItem. Matches for
      // msgIdsForImmediateDeletion are collected first and get RemoveMsg only after the scan over
      // itemList ends.
      yield return InboxMessageFilter.Inst.SortMessages(itemList, (List<string> msgIdsToDelete, List<string> msgIdsForImmediateDeletion) => {
        if (this == null)
        {
          return;
        }

        // Find Items With IDs And Delete Them
        var itemsToDelete = new List<GameObject>();
        for (int i = 0; i < itemList.Count; i++)
        {
          foreach (var msgId in msgIdsForImmediateDeletion)
          {
            if (msgId == null)
            {
              continue;
            }
            // Null ids, a null list entry or an item without a message model are skipped rather
            // than treated as errors.
            if (itemList == null || itemList[i] == null)
            {
              continue;
            }
            var listItemController = itemList[i].GetComponent<InboxListItemUIController>();
            if (listItemController != null)
            {
              var msgModel = listItemController.activeController.msgModel;
              if (msgModel == null)
              {
                continue;
              }
              if (msgModel.msgId == msgId)
              {
                itemsToDelete.Add(itemList[i]);
              }
            }
          }
          foreach (var msgId in msgIdsToDelete)
          {
            if (msgId == null)
            {
              continue;
            }
            if (itemList == null || itemList[i] == null)
            {
              continue;
            }
            var listItemController = itemList[i].GetComponent<InboxListItemUIController>();
            if (listItemController != null)
            {
              var msgModel = listItemController.activeController.msgModel;
              if (msgModel == null)
              {
                continue;
              }
              if (msgModel.msgId == msgId)
              {
                if (InboxManager.Inst != null)
                {
                  InboxManager.Inst.RemoveInboxListItem(itemList[i]);
                }
              }
            }
          }
        }

        foreach (var itemObj in itemsToDelete)
        {
          var listItemController = itemObj.GetComponent<InboxListItemUIController>();
          if (listItemController != null)
          {
            listItemController.activeController.RemoveMsg();
          }
        }
      });
    }
    // Reward Tab
    else if (InboxManager.Inst != null && InboxManager.Inst.activeTab == InboxManager.Inst.rewardsTab)
    {
      if (loadingObj != null)
        loadingObj.SetActive(true);
      // The gift boxes are requested with 25 as their second argument, while the friend rewards
      // use the limit argument.
      isGiftboxLoading = true;
      GiftBoxRewardData.Inst.CreateGiftBox(delegate {
        isGiftboxLoading = false;
      }, 25);
      if (ClubsCfg.Inst.TOP_CLUBS_ON)
      {
        isTopClubLoading = true;

        ClubLeaderboardManager.CheckClubLeaderboard(delegate (bool isTopClub, bool isTopMember, string clubId, string eventId, int clubRank, int myRank) {
          isTopClubLoading = false;
          if (isTopClub)
          {
            if (isTopMember)
            {
              GiftBoxRewardData.Inst.CreateTopClubReward(isTopClub, isTopMember, clubId, eventId, clubRank, myRank);
            }
          }
        });
      }
      if (!isFBRewardsLoading)
      {
        isFBRewardsLoading = true;

        fbManager.UpdateInboxFBRequest(delegate {
          if (this == null)
          {
            return;
          }
          isFBRewardsLoading = false;
        }, forceRefresh, limit);
      }

      isPerkRewardLoading = true;
      // This waits for the daily rewards coroutine. The loop below still waits on the flag, which
      // stays set if the tab was destroyed before the callback.
      yield return InboxDailyRewardsManager.Inst.UpdateRewards(delegate {
        if (this == null)
        {
          return;
        }
        isPerkRewardLoading = false;
      });
      while (isFBRewardsLoading || isPerkRewardLoading || isGiftboxLoading || isTopClubLoading)
      {
        yield return null;
      }
    }
    else if (InboxManager.Inst != null && InboxManager.Inst.activeTab == InboxManager.Inst.newsTab)
    {
      if (loadingObj != null)
        loadingObj.SetActive(true);
      InboxNewsManager.Inst.CreateInboxNewsItems();
      InboxNewsManager.Inst.MarkInboxNewsItemsAsSeen();
    }
    // Yields 1f once between the tab's loads and the recount.
    yield return 1f;
    // The recount hides the loading indicator in its handler, before ShowItemObj lays out the
    // list.
    yield return InboxHudButtonUIController.Inst.UpdateInboxMsgCount(() =>
    {
      if (loadingObj != null)
      {
        loadingObj.SetActive(false);
      }
    }, 100);
    // Show Items
    ShowItemObj();

    allItemsFinishedLoading = true;
    TripeaksAnalyticsV2.SendUIEvent("inbox", "tab_load", tabName, "finish", uid);
  }

  /// <summary>
  /// Works on the content of the active tab, not necessarily this one. Every child is activated and
  /// its text and image refreshed. Inactive items are then moved to the end, and gift-box and
  /// event-end items to the front. Because the front pass runs last, an inactive gift box still
  /// ends up at the top.
  /// </summary>
  private void ShowItemObj()
  {
    if (InboxManager.Inst == null)
    {
      return;
    }
    var listToPushOnBottom = new List<Transform>();
    var listToMoveToTop = new List<Transform>();
    foreach (Transform child in InboxManager.Inst.activeTab.content)
    {
      child.gameObject.SetActive(true);
      // Mark the Msg as Read
      var controller = child.GetComponent<InboxListItemUIController>();
      if (controller != null)
      {
        controller.activeController.SetText();
        controller.activeController.SetImage();
        controller.Show();

        if (controller.activeController is InboxGiftBoxUIController)
        {
          listToMoveToTop.Add(child);
        }
        if (controller.activeController is InboxEventEndUIController)
        {
          listToMoveToTop.Add(child);
        }

        if (!controller.isActive)
        {
          listToPushOnBottom.Add(child);
        }
      }
    }
    foreach(var child in listToPushOnBottom)
    {
      child.SetAsLastSibling();
    }
    foreach (var child in listToMoveToTop)
    {
      child.SetAsFirstSibling();
    }

  }

  /// <summary>
  /// Example: 120 shows "99+". Zero or less hides the counter's parent, and shows the translated
  /// empty text only if this tab is active and has no children. While the rewards tab is active,
  /// the empty text is hidden regardless.
  /// </summary>
  public void UpdateMsgCount(int msgCount)
  {
    if (itemCountText == null || noItemTextObj == null)
    {
      return;
    }
    if (msgCount > 99)
    {
      itemCountText.text = "99+";
    }
    else
    {
      itemCountText.text = msgCount.ToString();
    }
    if (msgCount <= 0)
    {
      itemCountText.transform.parent.gameObject.SetActive(false);
      if (gameObject.activeSelf && content.childCount == 0)
      {
        noItemTextObj.SetActive(true);
        noItemTextObj.GetComponent<UnityEngine.UI.Text>().text = Text.Inst.TranslateIfContains(noItemTextId);
      }
    }
    else
    {
      itemCountText.transform.parent.gameObject.SetActive(true);
      noItemTextObj.SetActive(false);
    }
    if (InboxManager.Inst.activeTab == InboxManager.Inst.rewardsTab)
    {
      noItemTextObj.SetActive(false);
    }
  }

  /// <summary>
  /// Does nothing until a load has finished. Visibility uses ScrollHelper.IsInside with false; the
  /// true check starts the daily bonus and perks animations. Perks stop when only the false check
  /// passes.
  /// </summary>
  public void OnDragValueChanged()
  {
    if (allItemsFinishedLoading)
    {
      foreach (Transform item in content)
      {
        var itemRect = (RectTransform)item.transform;
        item.gameObject.SetActive(ScrollHelper.IsInside(itemRect, GetComponent<ScrollRect>(), false));
        if (item.gameObject.activeInHierarchy)
        {
          var controller = item.GetComponent<InboxListItemUIController>();
          if (controller != null && controller.activeController is InboxDailyBonusCoinsUIController)
          {
            var dailyBonusController = (InboxDailyBonusCoinsUIController)controller.activeController;
            if (ScrollHelper.IsInside(itemRect, GetComponent<ScrollRect>(), true))
            {
              dailyBonusController.PlayWhenAllVisible();
            }
          } else if (controller != null && controller.activeController is InboxDailyPerksRewardsUIController)
          {
            var dailyPerksController = (InboxDailyPerksRewardsUIController)controller.activeController;
            if (ScrollHelper.IsInside(itemRect, GetComponent<ScrollRect>(), true))
            {
              dailyPerksController.PlayWhenAllVisible();
            } else if (ScrollHelper.IsInside(itemRect, GetComponent<ScrollRect>(), false))
            {
              dailyPerksController.StopWhenPartiallyVisible();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// The cleared lists belong to the shared message managers, so resetting any tab empties them for
  /// all tabs.
  /// </summary>
  public void ResetTab()
  {
    if (this == null)
    {
      return;
    }
    allItemsFinishedLoading = false;
    noItemTextObj.SetActive(false);
    loadingObj.SetActive(false);
    InboxMessagesManager.Inst.itemObjList.Clear();
    InboxFBMsgManager.Inst.fbMsgList.Clear();
    InboxFBMsgManager.Inst.fbRewardsList.Clear();
    InboxFBMsgManager.Inst.helpParentChildPair.Clear();
    InboxFBMsgManager.Inst.giftParentChildPair.Clear();
    HideListItems(content);
  }

  /// <summary>
  /// The count is read once, and each pass takes whatever child is at index 0 at that moment,
  /// resetting its controller before removing it through InboxManager.
  /// </summary>
  private void HideListItems(Transform content)
  {
    int childCount = content.childCount;
    for (int i = 0; i < childCount; i++)
    {
      Transform child = content.GetChild(0);
      InboxListItemUIController controller = child.GetComponent<InboxListItemUIController>();
      if (controller != null)
      {
        controller.Reset();
      }
      InboxManager.Inst.RemoveInboxListItem(child.gameObject);
    }
  }

  public void OnInboxListItemClicked()
  {
    // Blocks ReadyToRespond until WaitToReEnable resumes after its single yield of 1.5f.
    isItemListOpen = true;
    UpdateMgr.Inst.StartSequence(WaitToReEnable(), SequenceType.Normal, true);
  }

  private IEnumerator WaitToReEnable()
  {
    yield return 1.5f;
    isItemListOpen = false;
  }

  public bool ReadyToRespond()
  {
    return !isItemListOpen;
  }

}
