/*
 * Inbox row for a gift box: it shows the box name and picture and, on accept, opens the box and
 * plays the reward screen. Accepting takes one of two paths. When message ids came with the row,
 * the messages are deleted on the server first and rewards follow on success. Without them, the
 * store inventory is synced and rewards are given only if the box is still owned. Both paths end
 * in GiveAwayRewards, which applies rewards, removes one box from the inventory, reports goal
 * progress and waits for GiftBoxRewardManager to show the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InboxGiftBoxUIController : InboxMessageBaseUIController
{
    public List<string> itemIds = new List<string>();
    string giftboxId;
    string senderName;
    string[] msgIds;

    /// <summary>
    /// The fields are stored before SetText and SetImage run because both look up the box by
    /// giftboxId.
    /// </summary>
    public override void Initialize(string giftboxId_, InboxListItemUIController uiController_, string senderName_ = null, string[] msgIds_ = null, InboxMessageModel msgModel_ = null)
    {
        base.Initialize(giftboxId_, uiController_, senderName_, msgIds_, msgModel_);
        senderName = senderName_;
        msgIds = msgIds_;
        giftboxId = giftboxId_;

        SetText();
        SetImage();
    }

    public override void OnClickAccept()
    {
        // Nothing happens while the active tab is not ready to respond, and the button stays
        // enabled.
        if (!InboxManager.Inst.activeTab.ReadyToRespond())
        {
            return;
        }

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        DoOnClickAccept();
    }

    void DoOnClickAccept()
    {
        // The button is disabled for the request. The message path re-enables it in the server
        // callback; the sync path re-enables it right after starting the sync.
        okBtn.interactable = false;

        if (msgIds != null)
        {
            InitializeClickActivity();

            // The server receives all ids as one underscore-joined string built by ConvertMsgIds.
            InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, ConvertMsgIds(), (data, error) =>
            {
                // Marked finished before the destroyed check, so the click activity ends even when
                // this row is gone.
                MarkClickActivityFinished();

                if (!this)
                {
                    return;
                }

                if (error != null)
                {
                }
                else
                {
                    // Rewards are given only after the server delete succeeds.
                    UpdateMgr.Inst.StartSequence(GiveAwayRewards());
                }
                okBtn.interactable = true;
            });
        }
        else
        {
            SyncThenGiveRewards();
            okBtn.interactable = true;
        }
    }

    void ReportProgress(GiftBoxType boxType, int delta)
    {
        PCGoalTaskType taskType = PCGoalTaskType.OPEN_WOOD;
        PCBasicProgressSyncData.ReportProgress(taskType, delta);
    }

    void SyncThenGiveRewards()
    {
        TripeaksSyncNamespaces.SyncName(StoreInventory.Inst, (syncSuccess, error) =>
        {
            //  1) sync could have failed for whatever reason
            if (!syncSuccess)
            {
                // A timeout is logged as a warning and any other failure as an error; no rewards
                // are given in either case.
                if (error.Equals("408 Request Timeout"))
                {
                    TPL.Warn("Sync Data when starting the game failed " + error, TPL.Topic.SYNC_DATA, false, null);
                }
                else
                {
                    TPL.Error("Sync Data when starting the game failed " + error, TPL.Topic.SYNC_DATA, null);
                }
            }
            //  2) sync could have said that the user doesn't have a giftbox, but they actually do
            else if (StoreInventory.Inst.GetGiftboxCount(giftboxId) > 0)
            {
                // The local inventory still holds the box, so rewards are given despite what the
                // sync reported.
                UpdateMgr.Inst.StartSequence(GiveAwayRewards());
            }
            //  3) sync said the user doesn't have a giftbox and they really don't have one
            else
            {
                // The inbox is reloaded instead of giving rewards.
                UpdateMgr.Inst.StartSequence(InboxManager.Inst.activeTab.UpdateInbox());
            }
        });
    }

    IEnumerator GiveAwayRewards()
    {
        // An empty id does nothing, not even removing the row.
        if (!string.IsNullOrEmpty(giftboxId))
        {
            RemoveListItem();
            // The balance is read before rewards are applied, with coin animation paused, and is
            // passed to the reward screen as prevCoins.
            long prevCoins = PlayerData.GetCoins();
            PlayerData.GetPlayerData().PauseCoinAnim();
            List<RewardShowCfg> rewardCfgList = GiftBoxRewardData.Inst.ApplyRewards(giftboxId);
            // Exactly one box of this id is taken out of the inventory per opening.
            StoreInventory.Inst.ApplyGiftBoxDelta(giftboxId, -1, null);
            // wood_box is the fallback type when the box config is missing; it is also the type
            // passed to the reward screen.
            GiftBoxType giftboxType = GiftBoxType.wood_box;
            GiftBoxCfg giftbox = TripeaksGlobals.Inst.giftBoxDBCfg.GetGiftBoxById(giftboxId);
            if (giftbox != null)
            {
                giftboxType = giftbox.giftboxType;
            }
            ReportProgress(giftboxType, 1);

            string thankId = InboxMessageModel.GetThankId(msgModel);
            string senderId = InboxMessageModel.GetUserId(msgModel);
            string iapId = InboxMessageModel.GetIAPId(msgModel);
            bool isShowOngoing = true;
            // The callback clears isShowOngoing whether or not inst is present, so the wait below
            // ends even when the reward screen could not be shown.
            GiftBoxRewardManager.LoadAndCall(inst =>
            {
                if (inst)
                {
                    inst.InitializedAndShow(prevCoins, rewardCfgList, giftboxType, thankId, senderId, iapId);
                }
                isShowOngoing = false;
            }
            , true);
            while (isShowOngoing)
            {
                yield return null;
            }
            // Once the show call has returned, there is a two-second pause before coin animation
            // resumes.
            yield return new WaitForSeconds(2f);
            
            PlayerData.GetPlayerData().ResumeCoinAnim();
        }
    }

    public override void SetText()
    {
        base.SetText();
        string giftboxName = null;
        GiftBoxCfg giftbox = TripeaksGlobals.Inst.giftBoxDBCfg.GetGiftBoxById(giftboxId);
        if (giftbox != null && text != null)
        {
            // Three wordings are possible. With a sender, the box description is inserted into
            // GOT_A_GIFT. Without a sender, the description is shown alone. With no description,
            // the box type name is inserted into GOT_GIFTBOX.
            if (!string.IsNullOrEmpty(senderName))
            {
                giftboxName = Text.Inst.TranslateIfContains(giftbox.description);
                InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(InboxText.GOT_A_GIFT), giftboxName));
            }
            else if (!string.IsNullOrEmpty(giftbox.description))
            {
                giftboxName = Text.Inst.TranslateIfContains(giftbox.description);
                InlinePicText.DrawLocalizedText(text, giftboxName);
            }
            else
            {
                giftboxName = Text.Inst.TranslateIfContains(giftbox.giftboxType.ToString());
                InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains(InboxText.GOT_GIFTBOX), giftboxName));
            }
        }
        else
        {
            // Also reached when the box exists but text is null, so this warning can appear for a
            // known id.
            TPL.Warn("Cannot find giftbox with id: " + giftboxId, TPL.Topic.NONE, false, null);
        }
    }

    public override void SetImage()
    {
        base.SetImage();
        GiftBoxCfg cfg = TripeaksGlobals.Inst.giftBoxDBCfg.GetGiftBoxById(giftboxId);
        if (cfg == null)
        {
            TPL.Warn("Cannot find giftbox with id: " + giftboxId, TPL.Topic.NONE, false, null);
            return;
        }

        // The image is optional; without one only the config lookup and its warning happen.
        if (image)
        {
            image.sprite = GiftBoxRewardData.Inst.GetGiftboxImage(cfg.giftboxType);
        }
    }

    public override void ResetListItem()
    {
        base.ResetListItem();
        itemIds.Clear();
    }

    string ConvertMsgIds()
    {
        string msgIds = null;
        if (this.msgIds != null)
        {
            foreach (string id in this.msgIds)
            {
                // Each id gets a leading underscore, and the first character is removed
                // afterwards: ids 12 and 34 give _12_34 and then 12_34.
                msgIds += "_" + id;
            }
            msgIds = msgIds.Remove(0, 1);
        }
        return msgIds;
    }
}
