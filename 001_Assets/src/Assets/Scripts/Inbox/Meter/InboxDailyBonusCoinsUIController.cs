/*
 * Shows the daily bonus coins message in the inbox, boosting the network's base reward by an
 * optional benefit percentage and letting the player claim it. Initialize reads the base amount
 * and computes the boosted amount, and SetText renders both along with the gain as a percentage.
 * OnClickAccept sends the claim and, on success, credits the coins, plays feedback and switches to
 * the collected look through Deactivate. Both amounts are shared fields, so Initialize must run
 * before SetText or a claim.
 */
using UnityEngine;

public class InboxDailyBonusCoinsUIController : InboxMessageBaseUIController {

	public UnityEngine.UI.Text coinAmountText;
	public UnityEngine.UI.Text perkCoinAmountText;
	public UnityEngine.UI.Text percentageText;
	public Animator perkCoinAnim;
	
	public BenefitEffect benefit;
	public UnityEngine.UI.Text desc;
	public GameObject collectedStamp;
	public GameObject coinImgObj;
	/// <summary>
	/// Base reward read from DailyBonusNetwork in Initialize; newCoinAmt is that amount after the
	/// benefit multiplier.
	/// </summary>
	private long origCoinAmt;
	private long newCoinAmt;

	public TokenFlyOver tokens;
	
	private bool playOnceWhenVisible = true;

	public override void Initialize(BenefitEffect benefit_, InboxListItemUIController uiController, bool isActive = true) {
		
		base.Initialize(benefit_, uiController, isActive);
		
		origCoinAmt = DailyBonusNetwork.Inst.rewardAmt;
		
		// Inactive messages show the collected stamp and hide the coin image, and the early return
		// skips computing newCoinAmt, so on a fresh instance it stays 0 and SetText skips the
		// percentage.
		collectedStamp.SetActive(!isActive);
		coinImgObj.SetActive(isActive);
		
		if (!isActive) {
			Deactivate();
			return;
		}
		
		benefit = benefit_;
		newCoinAmt = GetDailyBonusCoins(benefit);
		
		coinAmountText.gameObject.SetActive(true);
	}
			
	public override void OnClickAccept() {
		
		// Blocks repeat claims while the request is pending; the callback turns the button back on
		// whatever the outcome.
		okBtn.interactable = false;
		InboxManager.Inst.activeTab.OnInboxListItemClicked();
		
		// claim the daily bonus coins.
		InitializeClickActivity();
		
		DailyBonusNetwork.Inst.ClaimDailyCoins(delegate(GAENetworkError error) {

			MarkClickActivityFinished();

			// if no error.
			if (error == null) {

				// A destroyed Unity object compares equal to null, so this branch still credits
				// the boosted coins but leaves out the benefit details and all UI updates.
				if (this == null) {
					//The inbox is closed before the promise resolve.
					PlayerData.GetPlayerData().ChangeCoins(this.newCoinAmt, new PlayerData.TokenAdjustInfo("daily_bonus", string.Empty, string.Empty, string.Empty, 0), true, false, true);
				} else {
					//Analytics
					if (benefit != null) {
						TripeaksAnalyticsV2.SendBenefitUIEventAnalytics (BenefitType.MULT_DAILY_LOGIN_COINS, (int) origCoinAmt);
						PlayerData.GetPlayerData().ChangeCoins(this.newCoinAmt, new PlayerData.TokenAdjustInfo("daily_bonus", string.Empty, string.Empty, benefit.benefitId, (int)(this.newCoinAmt - this.origCoinAmt)), true, false, true);
					} else {
						PlayerData.GetPlayerData().ChangeCoins(this.newCoinAmt, new PlayerData.TokenAdjustInfo("daily_bonus", string.Empty, string.Empty, string.Empty, 0), true, false, true);
					}
					//Increment coins.
					tokens.Fly(RalteroHud.Inst.coinImg.transform, RalteroHud.Inst.tokenBalanceText, true);
					
					//Play WOW! Sound.
					Jukebox.Inst.PlaySFX("SFX_streakCongrats");
					
					// update counter.
					MinusCounter();
					
					// update ui
					Deactivate();
				}
				
			} else {
				// if the ui object is still there, then show the messages. In case the user already left, forget about showing message.
				if (this != null) {
					string msg = error.code;
					// Any code other than these two falls to the timeout message, so the raw error
					// code is never shown.
					if (error.code == GAENetworkError.NO_INTERNET) {
						msg = ClubsText.NO_INTERNET_MSG;
					} else if (error.code == GAENetworkError.NOT_QUALIFIED) {
						msg = InboxText.REWARDS_NOT_QUALIFIED;
					} else {
						msg = ClubsText.TIMEOUT_MSG;
					}
					
					// show alert.
					GenericDialog.Inst.Alert( InboxText.DAILY_BONUS, msg, "OK", null);
				}				
			}
			
			if (this != null) {
				okBtn.interactable = true;
			}
		});
		
		// Runs the activity indicator on this object while the claim is pending;
		// InitializeClickActivity and MarkClickActivityFinished bracket the request.
		UpdateMgr.Inst.StartSequence(this.gameObject, StartAndStopActivityIndicator(), SequenceType.Normal, true, false);
	}
	
	private void Deactivate() {
		
		perkCoinAnim.gameObject.SetActive(false);
		collectedStamp.SetActive(true);
		okBtn.gameObject.SetActive(false);
		
		InlinePicText.DrawLocalizedText( desc, Text.Inst.TranslateIfContains( InboxText.DAILY_BONUS_DESC1 ) );
		
		coinAmountText.gameObject.SetActive(false);
		
		if (uiController != null) {
			uiController.isActive = false;
		}
	}

	public override void SetText () {
		base.SetText ();
		// draw the texts.			
		InlinePicText.DrawLocalizedText( text, Text.Inst.TranslateIfContains( InboxText.DAILY_BONUS ) );
		coinAmountText.text 		= string.Format("{0:n0}",origCoinAmt);
		perkCoinAmountText.text 	= string.Format("{0:n0}",newCoinAmt);
		if (newCoinAmt != 0)
		{
			// Gain relative to the base: a base of 1000 and a boosted amount of 1500 give 0.5,
			// shown as "+ 50%".
			float percentage = (float)(newCoinAmt - origCoinAmt)/(float)origCoinAmt;
			percentageText.text 		= "+ " + string.Format("{0:0%}",percentage);
		}
	}
	
	/// <summary>
	/// Multiplies the base by the benefit's percVal, or keeps the base when there is no benefit,
	/// then truncates to long and also stores the result in rewardAmt; for example, 1000 at 1.5
	/// gives 1500.
	/// </summary>
	long GetDailyBonusCoins( BenefitEffect benefit_ )
	{
		float calcCoinVal = 0;
		if ( benefit_ != null )
		{
			calcCoinVal = origCoinAmt * benefit_.percVal;
		}
		else
		{
			calcCoinVal = origCoinAmt;
		}

		rewardAmt = (long) calcCoinVal;
		return rewardAmt;
	}
	
	public void PlayWhenAllVisible()
	{
		// Plays at most once per enable, only for an active item under the rewards tab whose
		// boosted amount beats the base.
		if ( playOnceWhenVisible && uiController.isActive && uiController.transform.parent == InboxManager.Inst.rewardsTab.content 
		    && newCoinAmt > origCoinAmt )
		{
			playOnceWhenVisible = false;		
			perkCoinAnim.gameObject.SetActive(true);
			perkCoinAnim.Play( "PerkBonus_free_coins_show");
		}
	}
	
	void OnDisable()
	{
		playOnceWhenVisible = true;
	}

}
