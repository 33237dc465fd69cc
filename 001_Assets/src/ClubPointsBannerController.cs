/*
 * Shows the current club perk event banner: title, leaderboard subtitle, downloaded image and a
 * countdown fed by the volcano timer's event. Its subscription is added in Start and removed in
 * OnDestroy. When the leaderboard info dialog already exists, the reward button is hidden and the
 * subtitle is shown, so the banner stays inside that dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubPointsBannerController : MonoBehaviour {

    public UnityEngine.UI.Text timerTxt;
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Text subtitle;
    public GameObject rewardBtnGrp;

    public UrlToUIImage bannerImg;

    ClubPerksEventsCfg.EventData curEvent;

    void Start()
    {
        ClubPerkVolcanoTimer.Inst.onCurEventOngoing += UpdateCurTimer;

        curEvent = ClubPerksCfgManager.Inst.CurrentEvent;

        SetTitle();
        SetSubTitle();
        SetImage();

        if (ClubLeaderboardInfoController.Inst)
        {
            // The reward button opens the leaderboard info dialog, so it is hidden when that
            // dialog already exists.
            rewardBtnGrp.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if(ClubPerkVolcanoTimer.Inst != null)
        {
            ClubPerkVolcanoTimer.Inst.onCurEventOngoing -= UpdateCurTimer;
        }
    }

    public void OnclickRewardButton()
    {
        ClubLeaderboardInfoController.LoadAndCall((inst) =>
        {
            inst.Show();
        }, false, true);
    }

    void UpdateCurTimer(System.TimeSpan interval)
    {
        if (!ClubsCfg.Inst.PERK_FEATURE_ON)
        {
            return;
        }

        // The timer text is revealed on the first tick and only while the perk feature is on.
        if (!timerTxt.gameObject.activeSelf)
        {
            timerTxt.gameObject.SetActive(true);
        }

        timerTxt.text = TimeUtils.GetTimeString(interval);
    }

    void SetSubTitle()
    {
        if (!ClubLeaderboardInfoController.Inst)
        {
            return;
        }

        subtitle.gameObject.SetActive(true);

        if (curEvent == null)
            return;

        var topMemberCnt = curEvent.topMembers;

        // A zero top-member count uses the plain label; any other count is formatted into the
        // other label.
        if (topMemberCnt == 0)
        {
            subtitle.text = Text.Inst.TranslateIfContains("label_leaderboard_info_b");
        }
        else
        {
            subtitle.text = string.Format(Text.Inst.TranslateIfContains("label_leaderboard_info_a"), topMemberCnt);
        }
    }

    void SetTitle()
    {
        if (curEvent == null)
            return;

        if(!string.IsNullOrEmpty(curEvent.bannerTitle))
        {
            title.text = Text.Inst.TranslateIfContains(curEvent.bannerTitle);
        }
    }

    void SetImage()
    {
        if (curEvent == null)
            return;

        if(!string.IsNullOrEmpty(curEvent.bannerUrl))
        {
            bannerImg.DownloadImage(curEvent.bannerUrl);
        }
    }
}
