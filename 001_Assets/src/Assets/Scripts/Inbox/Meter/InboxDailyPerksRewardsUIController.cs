/*
 * Shows the daily club perks message in the inbox in one of several display states, letting the
 * player collect perk rewards or, when outside a club, go join one. Initialize picks the state,
 * and each EnterState method sets curState and toggles the button, stamp, icon, text and club coin
 * count. OnClickAccept acts on curState: a ready reward is claimed through DailyBonusNetwork,
 * turned into reward cards by CollectRewards and shown by the gift box sequence. The club advert
 * instead asks for confirmation, closes the inbox and opens the club screen. Coin animation is
 * paused while rewards are credited and resumed after the show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InboxDailyPerksRewardsUIController : InboxMessageBaseUIController {
	
	public GameObject collectedStamp;
	public GameObject volcanoIcon;
	public GameObject clubAd;
	
	public GameObject clubAdBtn;
	public GameObject peleHairParticle;
	public GameObject volcanoParticle;

	public UnityEngine.UI.Text dailyClubCoinsTxt;
	public GameObject coinImgObj;
	
	public BenefitEffect[] benefits;
	/// <summary>
	/// True while the state's particles are stopped; PlayWhenAllVisible only plays when it is set,
	/// and OnDisable sets it.
	/// </summary>
	private bool isStopped;
	/// <summary>
	/// Reward cards built by CollectRewards and handed to the gift box show.
	/// </summary>
	List<RewardShowCfg> rewardCfgList = new List<RewardShowCfg>();
	/// <summary>
	/// Drives OnClickAccept and the particle choice; it stays NONE until Initialize picks a state.
	/// </summary>
	private PerksRewardState curState;
	
	// Use this for initialization

	public override void Initialize(BenefitEffect[] benefits_, InboxListItemUIController uiController, bool isActive = true) {

		base.Initialize(benefits_,uiController,isActive);

		ClubPerksModel	currentPerks	= ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
		// Order matters: a null benefit list means the club advert even when perks exist, and the
		// volcano check comes before the ready check.
		if (benefits_ == null)
		{
			EnterStateAdvertiseClub();
		}
		else if (currentPerks != null && currentPerks.IsVolcanoErupted())
		{
			EnterStateVolcanoErupted();
		}
		else if(!DailyBonusNetwork.Inst.IsPerksReady)
		{
			EnterStateCollected();
		}
		else
		{
			// Stored before EnterStateRewardReady so the club coin total is summed from these
			// benefits; the other branches keep the field's previous value.
			benefits = benefits_;
			EnterStateRewardReady();
		}
	}

	void EnterStateVolcanoErupted()
	{
		curState = PerksRewardState.VOLCANO_ERUPTED;
		SetupDailyClubCoins(false);

		okBtn.gameObject.SetActive(false);
		collectedStamp.SetActive(false);
		volcanoIcon.SetActive(true);
		clubAd.SetActive(false);
		clubAdBtn.SetActive(false);
				
		InlinePicText.DrawLocalizedText(text,Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_ERUPTED_DESC));
		title.text = Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_TITLE);
	}

	void EnterStateAdvertiseClub() {
		curState = PerksRewardState.NOT_IN_CLUB;
		SetupDailyClubCoins(true);

		okBtn.gameObject.SetActive(true);
		collectedStamp.SetActive(false);
		volcanoIcon.SetActive(false);
		clubAd.	SetActive(false);
		clubAdBtn.SetActive(false);
		
		InlinePicText.DrawLocalizedText(text,Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_GENERAL_DESC));
		title.text = Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_TITLE);
	}

	void EnterStateRewardReady() {
		curState = PerksRewardState.REWARD_READY;
		SetupDailyClubCoins(true);

		okBtn.gameObject.SetActive(true);
		collectedStamp.SetActive(false);
		volcanoIcon.SetActive(false);
		clubAd.	SetActive(false);
		clubAdBtn.SetActive(false);
		
		InlinePicText.DrawLocalizedText(text,Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_GENERAL_DESC));
		title.text = Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_TITLE);
	}

	void EnterStateCollected() {
		curState = PerksRewardState.REWARD_COLLECTED;
		SetupDailyClubCoins(false);

		okBtn.gameObject.SetActive(false);
		collectedStamp.SetActive(true);
		volcanoIcon.SetActive(false);
		clubAd.	SetActive(false);
		clubAdBtn.SetActive(false);
		
		InlinePicText.DrawLocalizedText(text,Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_GENERAL_DESC));
		title.text = Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_TITLE);	
	}
	
	void EnterStateNoEvent() {
		curState = PerksRewardState.NO_EVENT;
		SetupDailyClubCoins(false);

		okBtn.gameObject.SetActive(false);
		collectedStamp.SetActive(false);
		volcanoIcon.SetActive(false);
		clubAd.	SetActive(false);
		clubAdBtn.SetActive(false);

		InlinePicText.DrawLocalizedText(text,Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_NOEVENT_DESC));
		title.text = Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_TITLE);	
	}
	
	void EnterStateEventOnGoing() {
		curState = PerksRewardState.EVENT_ONGOING;
		SetupDailyClubCoins(false);

		okBtn.gameObject.SetActive(false);
		collectedStamp.SetActive(false);
		volcanoIcon.SetActive(false);
		clubAd.	SetActive(false);
		clubAdBtn.SetActive(false);

		InlinePicText.DrawLocalizedText(text,Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_NONE_COMPLETE_DESC));
		title.text = Text.Inst.TranslateIfContains(InboxText.PERK_DAILY_TITLE);	
	}


	public override void OnClickAccept() {
		
		// Does nothing unless the active tab can take a response.
		if (!InboxManager.Inst.activeTab.ReadyToRespond()) {
			return;
		}
		
		InboxManager.Inst.activeTab.OnInboxListItemClicked();

		if (curState == PerksRewardState.REWARD_READY) {
			UpdateMgr.Inst.StartSequence(DoOnClickCollect(), SequenceType.Normal, true);
		}
		else if (curState == PerksRewardState.NOT_IN_CLUB) {
			OnClickJoinClub();
		}

	}

	private void OnClickJoinClub() 
	{
		GenericDialog.Inst.Confirm(InboxText.PERK_DAILY_TITLE, InboxText.JOIN_CLUB_MSG, "cancel", "ok", delegate(bool isCancel) 
		{
			if (!isCancel) {
				UpdateMgr.Inst.StartSequence(DoOnClickJoinClub(), SequenceType.Normal, true);
			}
		});
	}

	/// <summary>
	/// Closes the inbox, waits one frame, then opens the club screen.
	/// </summary>
	private IEnumerator DoOnClickJoinClub()
	{
		InboxUIController.Inst.OnCloseButtonClick(true);
	
		yield return null;
		
		ClubHudButtonController.Inst.OnClicked();
	}

	private IEnumerator DoOnClickCollect() {
		
		okBtn.interactable = false;
		InitializeClickActivity();

		// The coroutine ends right after sending the claim, so all reward handling happens in this
		// callback.
		DailyBonusNetwork.Inst.ClaimDailyPerks(delegate(ClubsOperationError error) {
			// In case the object destroyed during the server call, respect the rewards.
			if (!this)
			{
				// The object was destroyed during the call, so the rewards are still credited and
				// the coin animation paused by CollectRewards is resumed at once, with no show.
				CollectRewards(benefits);
				PlayerData.GetPlayerData().ResumeCoinAnim();
				return;
			}

			MarkClickActivityFinished ();
			if (error == null) {
				
				// show claimed state. 
				EnterStateCollected();
				
				// negate the count.
				MinusCounter();
				
				// Read before CollectRewards credits anything and passed to the gift box show.
				long prevCoins = PlayerData.GetCoins();
				// Collect reward first.
				CollectRewards(benefits);
				
				//Show Reward Animation
				UpdateMgr.Inst.StartSequence( DoLoadAndShowSequence(prevCoins), SequenceType.Normal, true );
			}
			else {
				
				// show the error popup.
				string txt = ClubsText.UNKNOWN_ERROR_MSG;
				// NOT_QUALIFIED, AUTH_FAIL and INVALID_TARGET share the not-available text; any
				// unlisted code keeps the unknown error text.
				if (error.code == GAENetworkError.NOT_QUALIFIED) {
					txt = ClubsText.REWARD_NOT_AVAILABLE;
				} else if (error.code == GAENetworkError.AUTH_FAIL) {
					txt = ClubsText.REWARD_NOT_AVAILABLE;
				} else if (error.code == GAENetworkError.NOT_FOUND) {
					txt = ClubsText.REWARD_NOT_FOUND;
				} else if (error.code == GAENetworkError.CLUB_FULL) {
					txt = ClubsText.CLUB_MGMT_CLUB_FULL;
				} else if (error.code == GAENetworkError.INVALID_TARGET) {
					txt = ClubsText.REWARD_NOT_AVAILABLE;					
				}
	
				GenericDialog.Inst.Alert( error.alertTitle, txt, "OK", null);
			}
			// Re-enabled after either outcome; on success EnterStateCollected has already hidden
			// the button.
			okBtn.interactable = true;
		});
		
		//indicator
	
		UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal, true, false);

		yield break;
	}

	IEnumerator DoLoadAndShowSequence(long prevCoins)
	{
		// Cleared by the load callback once the show has been started; the loop below polls it
		// each frame.
		bool isShowOngoing = true;
		
		//Load Giftbox Reward Manager
		GiftBoxRewardManager.LoadAndCall( delegate( GiftBoxRewardManager inst ) 
		{
			//Show Rewards
			inst.InitializedAndShow( prevCoins, rewardCfgList, GiftBoxType.pele, null, null, null, null );
			isShowOngoing = false;
		}, false, true);
				
		while (isShowOngoing)
		{
			yield return null;
		}	
		
		yield return new WaitForSeconds( 2f );
			
		//Resume coins animation after 2 second because club coins takes time to animated.
		PlayerData.GetPlayerData().ResumeCoinAnim();
	}

	private void CollectRewards(BenefitEffect[] benefits) {
		
		// Paired with ResumeCoinAnim, which runs either in DoLoadAndShowSequence or in the
		// destroyed-object path of the claim callback.
		PlayerData.GetPlayerData().PauseCoinAnim();
			
		int total_reward_count = 0;
		foreach(var benefit in benefits) {
			if (benefit == null) 	continue;
			// The cap is checked before each benefit, so one benefit with several items can
			// overshoot it: with maxcards 3, benefits giving 2 and 2 items add 4 cards, then the
			// loop stops.
			if (total_reward_count >= GiftBoxRewardData.Inst.maxcards)	break;

			// Collect rewards, include Item/Coins (daily perk card)
			GiftboxItemCfg[] cfgs = RewardClaimCenter.ClaimReward(benefit,"giftbox","daily_perks", false);
			TripeaksAnalyticsV2.SendBenefitUIEventAnalytics (benefit.benefitType, 0);

			if (cfgs != null)
			{	
				foreach(var cfg in cfgs) {
					RewardShowCfg rewardCfg = new RewardShowCfg(cfg, benefit.GetMultipliedAmount(), true, false);
					rewardCfgList.Add(rewardCfg);
					total_reward_count++;
				}
			}
		}

		// Saves inventory and coin changes once, after all benefits are claimed.
		StoreInventory.Inst.Flush();
		PlayerData.FlushCoins();
	}
		
	public void PlayWhenAllVisible()
	{
		// Plays only after a stop, and only for an inactive item under the rewards tab; states
		// other than the club advert and the eruption return without clearing isStopped.
		if ( isStopped && !uiController.isActive && uiController.transform.parent == InboxManager.Inst.rewardsTab.content)
		{
			GameObject	particleToPlay	= null;
			if (curState == PerksRewardState.NOT_IN_CLUB)		particleToPlay = peleHairParticle;
			else if (curState == PerksRewardState.VOLCANO_ERUPTED)	particleToPlay = volcanoParticle;
			else														return;

			// Reactivates the object, since OnDisable deactivates both particle objects.
			particleToPlay.SetActive(true);
			var particles = particleToPlay.GetComponentsInChildren<ParticleSystem>();

			foreach (var particle in particles)
			{
				particle.Play();
			}

			isStopped = false;
		}
	}

	/// <summary>
	/// Stops the state's particles but leaves their object active; the flag makes repeated calls do
	/// nothing.
	/// </summary>
	public void StopWhenPartiallyVisible()
	{
		if (!isStopped)
		{
			GameObject	particleToPlay	= null;
			if (curState == PerksRewardState.NOT_IN_CLUB)		particleToPlay = peleHairParticle;
			else if (curState == PerksRewardState.VOLCANO_ERUPTED)	particleToPlay = volcanoParticle;
			else														return;

			var particles = particleToPlay.GetComponentsInChildren<ParticleSystem>();

			foreach (var particle in particles)
			{
				particle.Stop();
			}

			isStopped = true;
		}
	}
		
	void OnDisable()
	{
		peleHairParticle.SetActive(false);
		volcanoParticle.SetActive(false);
		// Lets the next PlayWhenAllVisible replay the particles once the item is shown again.
		isStopped = true;
	}


	void SetupDailyClubCoins(bool isEnabled)
	{
		// A destroyed Unity object compares equal to null, so calls on it return early.
		if (this == null)	return;
		if (coinImgObj == null || dailyClubCoinsTxt == null)
		{
			TPL.Error("coinImgObj and dailyClubCoinsTxt cannot be Null !");
			return;
		}

		// Both are hidden first, so a false argument or a negative total leaves them hidden.
		coinImgObj.SetActive(false);
		dailyClubCoinsTxt.gameObject.SetActive(false);

		if (isEnabled)
		{
			int totalClubCoins = 0;
			if ( benefits != null)
			{
				foreach(var benefit in benefits) 
				{
					if (benefit == null) 																	continue;
					if (benefit.benefitType == BenefitType.DAILY_CLUB_COINS && benefit.countVal > 0)		totalClubCoins += benefit.GetMultipliedAmount();
				}
			}
		
			// With no positive daily club coin benefit the display falls back to 1000, while two
			// such benefits multiplying to 500 and 250 show "750"; the check below fails only for
			// a negative total.
			if (totalClubCoins == 0)	totalClubCoins = 1000;

			if (totalClubCoins > 0)
			{
				coinImgObj.SetActive(true);
				dailyClubCoinsTxt.gameObject.SetActive(true);
				dailyClubCoinsTxt.text = string.Format("{0:n0}", totalClubCoins);
			}
		}
	}
	
	
	public override void ResetListItem()
	{
		base.ResetListItem();
		SetupDailyClubCoins(false);		
	}


	/// <summary>
	/// REWARD_READY and NOT_IN_CLUB are the only states OnClickAccept acts on, and NOT_IN_CLUB and
	/// VOLCANO_ERUPTED are the only ones with particles.
	/// </summary>
	private enum PerksRewardState
	{
		NONE,
		VOLCANO_ERUPTED,
		NOT_IN_CLUB,
		REWARD_READY,
		REWARD_COLLECTED,
		NO_EVENT,
		EVENT_ONGOING
	}

}
