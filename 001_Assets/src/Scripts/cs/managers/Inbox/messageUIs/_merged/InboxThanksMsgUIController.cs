/*
 * Shows one inbox row that groups several thank-you messages for club gifts, and pays out their
 * combined coins. Initialize keeps the list, resets the avatars and coin icon, collects distinct
 * sender ids and totals the reward. SetText names the first sender plus a count of others, and
 * SetImage fills avatar slots with distinct senders. Accept logs one analytics event per message,
 * deletes all messages in one request, credits the total, and removes the row after the coin
 * flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;
using Raltero;
using Raltero.Metrics;

public class InboxThanksMsgUIController : InboxMessageBaseUIController
{
    public UnityEngine.UI.Text coinAmount;
    public GameObject coinImg;
    public TokenFlyOver tokens;
    public GameObject[] fbPicObjs;

    int totalCoinsForThank;
    List<InboxMessageModel> msgModels;
    /// <summary>
    /// Emptied by ResetAll on each Initialize, so it holds only this batch. Its count drives the
    /// combined message.
    /// </summary>
    List<string> uniqueSenderList = new List<string>();

    public override void Initialize(List<InboxMessageModel> msgModels_, InboxListItemUIController uiController_)
    {
        base.Initialize(msgModels_, uiController_);

        if (msgModels_ == null) {
            return;
        }
        msgModels = msgModels_;

        ResetAll();

        foreach (InboxMessageModel msgModel in msgModels) {
            string userId = InboxMessageModel.GetUserId(msgModel);
            if (!uniqueSenderList.Contains(userId)) {
                uniqueSenderList.Add(userId);
            }
        }
        SetTotalCoinValue();
    }

    /// <summary>
    /// Adds coinsPerThank for each message whose bundle is found; unknown bundles add nothing. For
    /// example, bundles worth 50 and 100 give 150. A zero total hides the coin icon and leaves the
    /// amount text unchanged.
    /// </summary>
    void SetTotalCoinValue()
    {
        totalCoinsForThank = 0;
        foreach (InboxMessageModel msgModel in msgModels) {
            string eventId = InboxMessageModel.GetBundleId(msgModel);
            GiftShopBundleCfg giftBundleCfg = GiftShopDBCfg.Inst.GetBundleCfgWithoutCheckingCohort(eventId);
            if (giftBundleCfg != null) {
                totalCoinsForThank += giftBundleCfg.coinsPerThank;
            }
        }

        if (totalCoinsForThank == 0) {
            coinImg.SetActive(false);
        }
        else {
            coinAmount.text = totalCoinsForThank.ToString("N0");
        }
    }

    public override void SetImage()
    {
        base.SetImage();

        if (msgModels == null) {
            return;
        }

        List<string> usedUuids = new List<string>();
        int index = 0;
        foreach (InboxMessageModel msgModel in msgModels) {
            // Stops once every slot is used, and duplicates are skipped without taking a slot.
            // With 3 slots and senders A, A, B, C, D, the slots get A, B, C.
            if (index > fbPicObjs.Length - 1) {
                break;
            }
            string userId = InboxMessageModel.GetUserId(msgModel);
            if (usedUuids.Contains(userId)) {
                continue;
            }
            usedUuids.Add(userId);

            string picId = InboxMessageModel.GetUserPicId(msgModel);
            string fbId = InboxMessageModel.GetUserFbId(msgModel);
            string uuid = InboxMessageModel.GetUserId(msgModel);

            fbPicObjs[index].SetActive(true);
            UpdateMgr.Inst.StartSequence (gameObject, DoSetImage (picId, fbId, index));

            ProfilePageHelper profilePageHelper = fbPicObjs[index].GetComponent<ProfilePageHelper>();
            if (profilePageHelper != null) {
                profilePageHelper.fbId = fbId;
                profilePageHelper.uuid = uuid;
            }
            ++index;
        }
    }

    IEnumerator DoSetImage(string picId, string fbId, int index)
    {
        GameObject avatarObj = fbPicObjs[index];
        // Polls each frame until the slot has a child, because GetChild(0) below needs the
        // portrait object.
        while (avatarObj && avatarObj.transform.childCount == 0) {
            yield return null;
        }

        PortraitCollectionData.Inst.GetSpriteById(picId, (sprite) =>
                                                  {
            if (!this) {
                return;
            }
            avatarObj.transform.GetChild(0).GetComponent<UserPortraitUIController>().SetSprite(sprite, picId, false, true);
        }, fbId);
    }

    public override void OnClickAccept()
    {
        base.OnClickAccept();

        if (msgModels == null) {
            return;
        }

        if (!InboxManager.Inst.activeTab.ReadyToRespond()) {
            return;
        }
        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        okBtn.interactable = false;

        foreach (InboxMessageModel msgModel in msgModels) {
            string eventId = InboxMessageModel.GetBundleId(msgModel);
            string sender = InboxMessageModel.GetUserId(msgModel);
            string receiptId = InboxMessageModel.GetReceiptId(msgModel);

            TripeaksAnalyticsV2.SendUIEvent("club_shop", "thank_receive", eventId, sender, receiptId);
        }

        InitializeClickActivity();
        UpdateMgr.Inst.StartSequence (gameObject, StartAndStopActivityIndicator ());
        UpdateMgr.Inst.StartSequence (DoOnClickAccept ());
    }

    /// <summary>
    /// Turns the delete callback into a coroutine wait. ready stays true until the callback runs,
    /// and the loop below yields one frame at a time.
    /// </summary>
    IEnumerator DoOnClickAccept()
    {
        string receiptIds = null;
        foreach (InboxMessageModel msgModel in msgModels) {
            // Joins every message id, each preceded by an underscore, so one delete request covers
            // the whole group.
            receiptIds = receiptIds + "_" + msgModel.msgId;
        }
        receiptIds.Remove (0);

        bool ready = true;
        bool success = false;
        InboxNetwork.Inst.DeleteMsg (PlayerData.GetPlayerData ().userId, receiptIds, delegate(GAEMetaDataModel data, GAENetworkError error) {
            MarkClickActivityFinished ();
            if (error == null)
            {
                // Coins are credited only when the delete succeeds, so a failed request pays
                // nothing.
                PlayerData.GetPlayerData().ChangeCoins(totalCoinsForThank, new PlayerData.TokenAdjustInfo("club_gift_thanks"), true, false);
                if (totalCoinsForThank > 0 && tokens != null) {
                    tokens.Fly (RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText, true);
                }
                success = true;
            }
            ready = false;
        });

        while (ready) {
            yield return null;
        }
        if (success) {
            if (totalCoinsForThank > 0 && tokens != null) {
                // The two-second wait lets the coin flight finish before the row disappears. It
                // applies only when coins actually flew.
                yield return new WaitForSeconds (2f);
            }
            RemoveListItem();
        }
        // Re-enabled on both outcomes, so a failed delete can be retried.
        okBtn.interactable = true;

    }

    public override void SetText()
    {
        base.SetText();
        if (msgModels != null && msgModels.Count > 0) {
            string userId = InboxMessageModel.GetUserId(msgModels[0]);
            string fbId = InboxMessageModel.GetUserFbId(msgModels[0]);
            string playerName = InboxMessageModel.GetUserName(msgModels[0]);
            if (string.IsNullOrEmpty(playerName)) {
                ProfilePageData.Inst.GetPlayerName((string name) => {
                    SetSenderName(name);
                }, fbId, userId);
            }
            else {
                SetSenderName(playerName);
            }
        }
    }

    void SetSenderName(string playerName)
    {
        string message = null;
        // More than one distinct sender uses the combined text. For example, 3 senders give the
        // first name plus 2.
        if (uniqueSenderList.Count > 1) {
            message = string.Format(Text.Inst.TranslateIfContains(InboxText.THANK_MSG_COMBINED), playerName, uniqueSenderList.Count - 1);
        }
        else {
            message = string.Format(Text.Inst.TranslateIfContains(InboxText.THANK_MSG), playerName);
        }
        InlinePicText.DrawLocalizedText(text, message);
    }

    /// <summary>
    /// Shows the coin icon again in case an earlier zero total hid it, empties the sender list, and
    /// hides and clears every avatar slot.
    /// </summary>
    void ResetAll()
    {
        coinImg.SetActive(true);
        uniqueSenderList.Clear();
        foreach (GameObject go in fbPicObjs) {
            go.SetActive(false);
            if (go.transform.childCount > 0) {
                go.transform.GetChild(0).GetComponent<UserPortraitUIController>().Clear();
            }
        }
    }
}
