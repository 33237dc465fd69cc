/*
 * Inbox entry for a club leaderboard result. It shows the gem prize and lets the player claim it.
 * Initialize works out the gem total from the reward config for the event and club rank, then
 * picks the wording. There is a claim layout for members of a winning club who placed among its
 * top members, and a plain acknowledgement for other members of a winning club. OnClickAccept
 * sends the claim through ClubLeaderboardManager and removes the entry when the callback finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InboxTopClubRewardUIController : InboxMessageBaseUIController 
{
    public Sprite gemIcon;
    public Sprite goldBtnSprite;
    public ParticleSystem gemBurst;
    public UnityEngine.UI.Text gemCount;
    public Image btnImg;
	public Image gemImg;

    private bool isTopClub;
    private bool isTopMember;
    private string clubId;
    private string eventId;
    private int clubRank;
    private int myRank;

    public override void Initialize(bool isTopClub_, bool isTopMember_, string clubId_, string eventId_, int clubRank_, int myRank_, InboxListItemUIController uiController_) 
    {
        base.Initialize(isTopClub_, isTopMember_, clubId_, eventId_, clubRank_, myRank_, uiController_);
        this.isTopClub = isTopClub_;
        this.isTopMember = isTopMember_;
        this.clubId = clubId_;
        this.eventId = eventId_;
        this.clubRank = clubRank_;
        this.myRank = myRank_;
        // Sums only the GEM rewards from the config, so rewards of 50 gems, 25 gems and some gold
        // give 75. It stays 0 when no config matches.
        int gemAward = 0;

        string rewardId =  ClubLeaderboardManager.GetTopClubRewardId(eventId, clubRank);
        TopClubRewardCfg rewardCfg = ClubLeaderboardManager.GetTopClubReward(rewardId);
        if (rewardCfg != null)
        {
            List<RewardItem> rewards = RewardCfgDB.Inst.GetRewards(rewardCfg.rewardId);
            foreach (RewardItem reward in rewards)
            {
                if (reward.rewardType == RewardType.GEM)
                {
                    gemAward += reward.amount;
                }
            }
        }

        ClubPerksEventsCfg.EventData eData = ClubPerksEventsCfg.Inst.GetEvent(eventId);
        int totalTopMembers = eData.topMembers;

        // When isTopClub is false, neither branch runs and the title and text are left as they
        // were.
        if (isTopClub && isTopMember)
        {
            gemCount.text = gemAward.ToString("N0");
            gemImg.sprite = gemIcon; 

            InlinePicText.DrawLocalizedText(title, Text.Inst.TranslateIfContains("label_cpl_inbox_win_title"));
            // When every club member counts as a top member, the subtitle variant without a member
            // count is used.
            if (totalTopMembers == ClubModel.MAX_NUM_CLUB_MEMBER)
            {
                InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains("label_cpl_inbox_win_subtitle_all"), clubRank, gemAward.ToString("N0")));
            }
            else
            {
                InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains("label_cpl_inbox_win_subtitle"), clubRank, gemAward.ToString("N0"), totalTopMembers));
            }         

            InlinePicText.DrawLocalizedText(okBtnText, Text.Inst.TranslateIfContains("Claim"));            
        }

        else if (isTopClub && !isTopMember)
        {
	        gemImg.gameObject.SetActive(false);
	        gemCount.gameObject.SetActive(false);
            btnImg.sprite = goldBtnSprite;

            InlinePicText.DrawLocalizedText(title, Text.Inst.TranslateIfContains("label_cpl_inbox_lose_title"));
            InlinePicText.DrawLocalizedText(text, string.Format(Text.Inst.TranslateIfContains("label_cpl_inbox_lose_subtitle"), clubRank, gemAward.ToString("N0"), totalTopMembers));             
            InlinePicText.DrawLocalizedText(okBtnText, Text.Inst.TranslateIfContains("ok"));            
        }     
	    
        image.sprite = gemIcon;
    }

    public override void OnClickAccept() 
    {        
        if (!InboxManager.Inst.activeTab.ReadyToRespond())
            return;

        InboxManager.Inst.activeTab.OnInboxListItemClicked();
        InitializeClickActivity();

        // The claim is sent for both layouts. Only the top-member case checks the reward list. A
        // null list there shows an error alert and leaves the entry in place so it can be tried
        // again.
        ClubLeaderboardManager.ClaimClubLeaderboard(clubId, eventId, clubRank, delegate(List<RewardItem> rewards)
        {
            MarkClickActivityFinished();
            
            if (isTopClub && isTopMember)
            {
                if (rewards != null)
                {
                    GameObject burst = GameObject.Instantiate(gemBurst.gameObject) as GameObject;
                    burst.transform.position = okBtn.transform.position;
                    // The particle copy is destroyed after 2 seconds.
                    GameObject.Destroy(burst, 2f);
                    RemoveListItem();
                }
                else
                {
                    GenericDialog.Inst.Alert("error", "error happened", "OK");
                }
            }
            else
            {
                RemoveListItem();
            }
        });

        // The activity indicator starts after the claim request has been issued, and
        // MarkClickActivityFinished in the callback ends it.
        UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal, true);
   }
}
