/*
 * Inbox row for the daily video ad reward. While active it offers a coin amount for watching an
 * ad; once collected it shows a stamp instead of the buttons. Accept plays the ad through
 * SSRewardVideoMgr and, only if the ad was watched, runs StartRewardSequence to pay the coins and
 * switch the row to collected. Reject records the dismissal in InboxSyncData and removes the row.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DailyVideoRewardUIController : InboxMessageBaseUIController
{
    public UnityEngine.UI.Text coinAmountText;
    public GameObject collectedStamp;
    public GameObject coinImgObj;
    public TokenFlyOver tokens;
    int rewardAmount;

    public override void Initialize(bool isActive, InboxListItemUIController uiController)
    {
        base.Initialize(isActive, uiController);
        // The amount is read once here, and SetText shows this stored value; before Initialize it
        // is 0.
        rewardAmount = SupersonicManager.Inst.dailyAdRewardAmount;
        // An inactive row is an already collected one: the stamp is visible and the cancel button,
        // coin icon and amount are hidden.
        collectedStamp.SetActive(!isActive);
        cancelBtn.gameObject.SetActive(isActive);
        coinImgObj.SetActive(isActive);
        coinAmountText.gameObject.SetActive(isActive);

        if (isActive)
        {
            TripeaksAnalyticsV2.SendUIEvent("inbox", "daily_ad", "show");
        }
    }

    public override void OnClickAccept()
    {
        // The base handler runs before the readiness check, so it runs even when the click is
        // otherwise ignored.
        base.OnClickAccept();

        if (!InboxManager.Inst.activeTab.ReadyToRespond())
        {
            return;
        }

        if (okBtn != null)
        {
            // Disabled while the ad is pending and re-enabled in the ad callback whatever the
            // outcome.
            okBtn.interactable = false;
        }
        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        TripeaksAnalyticsV2.SendUIEvent("inbox", "daily_ad", "click");

        SSRewardVideoMgr.Inst.ShowDailyAdInboxVideo((adWasWatched) =>
        {
            if (okBtn != null)
            {
                okBtn.interactable = true;
            }
            if (adWasWatched)
            {
                UpdateMgr.Inst.StartSequence(StartRewardSequence());
            }
        });
    }

    public override void SetText()
    {
        base.SetText();
        coinAmountText.text = string.Format("{0:n0}", rewardAmount);
    }

    IEnumerator StartRewardSequence()
    {
        yield return new WaitForSeconds(0.12f);

        if (okBtn != null)
        {
            okBtn.interactable = false;
        }
        // Coins are credited before the destroyed check, so the reward is kept even if this row no
        // longer exists.
        PlayerData.GetPlayerData().ChangeCoins(rewardAmount, new PlayerData.TokenAdjustInfo("ad_video_rewards", "supersonic"));
        AdLogger.Inst.InfoLog("DailyVideoRewardUIController", "Supersonic RewardVideo Finished Playing And Rewarded");
        // Only the visual switch to the collected state is skipped when the row has been
        // destroyed.
        if (this)
        {
            tokens.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText);
            collectedStamp.SetActive(true);
            coinImgObj.SetActive(false);
            coinAmountText.gameObject.SetActive(false);
            okBtn.gameObject.SetActive(false);
            cancelBtn.gameObject.SetActive(false);
            MinusCounter();
            if (uiController != null)
            {
                uiController.isActive = false;
            }
        }
    }

    public override void OnClickReject()
    {
        base.OnClickReject();

        if (!InboxManager.Inst.activeTab.ReadyToRespond())
        {
            return;
        }

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        // The dismiss analytics event and the dismissal record both come before the row is
        // removed.
        TripeaksAnalyticsV2.SendUIEvent("inbox", "daily_ad", "dismiss");
        InboxSyncData.Inst.MarkDailyVideoDismissed();
        RemoveListItem();
    }
}
