/*
 * Drives the club free gift card, a gift box that becomes claimable once enough club members have
 * tapped it. Initialize asks GiftShopManager for the club's gift model, maps it to a FreeItemState
 * through CheckState, and draws the remaining-tap lock with UpdateLockCount. Each Enter method
 * records its state in GiftShopManager and then switches texts, buttons and animations to match.
 * OnClickUnlock sends the local player's tap to the server and moves to the clicked or claimable
 * state based on the reply. UpdateTimer refreshes the countdown label and calls Initialize again
 * once the countdown has run out.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_1;

public class GiftShopFreeItemUIController : MonoBehaviour
{
	public UnityEngine.UI.Text title;
	public UnityEngine.UI.Text lockCountText;
	public GameObject descGroup;
	
	public GameObject unlockBtnGroup;
	public GameObject giftboxModel;
	public GameObject inactiveBtn;
	public GameObject starBurst;
	public GameObject shadowGO;
	
	public UnityEngine.UI.Text timerText;
	public Animator timerGrp;
	
	public Animator lockIcon;
	public Animator lockGroupAnim;
	public GameObject lockGroup;
	
	public BetterButton btn;
	public UnityEngine.UI.Text btnText;
	
    private int requiredClickCount;
    private int clickedCount;

    /// <summary>
    /// Becomes true once the first server reply has been handled, including after an error alert.
    /// </summary>
    [HideInInspector] public bool isInitDone = false;

    public void Initialize()
    {

        // The reply arrives asynchronously through this delegate, so the card may already be gone
        // by then.
        GiftShopManager.Inst.CheckClubFreeGift(delegate(ClubFreeGiftModel giftModel, ClubsOperationError error)
        {
            if (!this) // Stop when self is destroyed
            {
                return;
            }

            // NOT_FOUND counts as a normal reply and goes to CheckState with the model as given;
            // any other error shows an alert and leaves the card unchanged. No internet and auth
            // failure get their own texts, and every other code shows the timeout message.
            if (error != null && error.code != GAENetworkError.NOT_FOUND)
            {
                string msg = error.code;
                if (error.code == GAENetworkError.NO_INTERNET)
                {
                    msg = ClubsText.NO_INTERNET_MSG;
                }
                else if (error.code == GAENetworkError.AUTH_FAIL)
                {
                    msg = InboxText.REWARDS_NOT_QUALIFIED;
                }
                else
                {
                    msg = ClubsText.TIMEOUT_MSG;
                }

                GenericDialog.Inst.Alert(
                    "Gift Shop", msg, "OK", null, DialogType.ALERT, null, 1f, 0f, null, null);
            }
            else
            {
                // At the first time of initialize, don't play animation
                CheckState(giftModel);
                UpdateLockCount(giftModel);
            }

	        isInitDone = true; 
       });
    }
	
	private void CheckState(ClubFreeGiftModel giftModel)
	{
		// Get new state
		GiftShopManager.FreeItemState state = GiftShopManager.Inst.CheckAndChangeState(giftModel);
		// Each case calls the matching Enter method, which stores that state again and sets up the
		// UI; a state with no case leaves the UI as it is.
		switch (state)
		{
			case GiftShopManager.FreeItemState.READY_TO_START:
				EnterReadyToStart();
		        
		        break;
     
			case GiftShopManager.FreeItemState.READY_TO_UNLOCK:
				EnterReadyToUnlock();

                break;

            case GiftShopManager.FreeItemState.UNLOCK_CLICKED:
				EnterAlreadyClicked();
		        
				break;

            case GiftShopManager.FreeItemState.READY_TO_CLAIM:
				EnterReadyToClaim();

                break;
                
            case GiftShopManager.FreeItemState.FAILED_TO_UNLOCK:
				EnterFailedToUnlock();
		        
		        break;
		}
	}
	
	/// <summary>
	/// Returns true when the local player's id is among the given ids.
	/// </summary>
	private bool IsClicked(string[] clickedUserIds)
    {
        foreach (string userId in clickedUserIds)
        {
            if (userId == PlayerData.GetPlayerData().userId)
            {
                return true;
            }
        }
        return false;
    }

    public void OnClickButton()
    {
        // Taps are accepted only before the box is started or while it is waiting for taps; in
        // every other state the button does nothing.
        if (GiftShopManager.curState == GiftShopManager.FreeItemState.READY_TO_START
            || GiftShopManager.curState == GiftShopManager.FreeItemState.READY_TO_UNLOCK)
        {
            OnClickUnlock();
        }
    }

    private void OnClickUnlock()
    {
        // The button is disabled and the inactive overlay shown first, so repeated taps are
        // blocked until the server answers.
        inactiveBtn.SetActive(true);
        btn.interactable = false;

        // The activity indicator loaded from Resources is destroyed on every path of the reply,
        // including when this card no longer exists.
        GameObject activityIndicator = Instantiate(Resources.Load("ActivityIndicator")) as GameObject;
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        // The required tap count, unlock duration and cooldown come from GiftShopDBCfg; both times
        // are multiplied by 60 and truncated to int, e.g. 1.5 becomes 90.
        ClubsOperationManager.Inst.TapClubFreeGift(
            clubId, GiftShopDBCfg.Inst.UnlockClickNeeded, (int)(GiftShopDBCfg.Inst.UnlockDuration * 60),
            (int)(GiftShopDBCfg.Inst.UnlockCoolDown * 60),
            delegate(ClubFreeGiftModel giftModel, ClubsOperationError error)
            {
                string session_id = giftModel != null ? giftModel.sessionId : null;
                // The analytics event is sent before the destroyed check, so every reply is
                // logged, with a null session id when no model came back.
                TripeaksAnalyticsV2.SendUIEvent ("club_shop", "click_free", session_id);
                if (!this) // Stop when self is destroyed
                {
                    Destroy(activityIndicator);
                    return;
                }

                // On error, the button is enabled again so the player can retry; the state and the
                // lock stay as they were.
                if (error != null)
                {
                    btn.interactable = true;
                    inactiveBtn.SetActive(false);
                }
                else
                {
                    // Get new state
                    if (GiftShopManager.Inst != null)
                    {
                        GiftShopManager.Inst.CheckAndChangeState(giftModel);
                    }

                    // Passing withAnim true plays the tap or unlock animation on the lock instead
                    // of jumping straight to its idle pose.
                    UpdateLockCount(giftModel, true);
                    
                    // The tap count against UnlockClickNeeded decides the next state: with 5
                    // needed, a fifth id in the reply moves to ready to claim, while four ids stay
                    // in already clicked.
                    if (giftModel.clickedUserIds != null
                        && giftModel.clickedUserIds.Length == GiftShopDBCfg.Inst.UnlockClickNeeded)
                    {
                        // all done, change to state: giftboxModel shows with white glowing
                        EnterReadyToClaim();
                    }
                    else
                    {
                        // haven't reach the unlock count
                        EnterAlreadyClicked();
                    }
                }

                // remove waiting indicator
                Destroy(activityIndicator);
            });
    }
    
    /// <summary>
    /// Shows how many taps are still needed and sets the lock's animation. In READY_TO_START, or
    /// without a model, the count is taken as zero, so with 5 needed the label shows 5; with 2 ids
    /// recorded in another state it shows 3.
    /// </summary>
    private void UpdateLockCount(ClubFreeGiftModel giftModel, bool withAnim = false)
    {
	    int currentCount = 0;
	    if (GiftShopManager.curState != GiftShopManager.FreeItemState.READY_TO_START && giftModel != null)
	    {
		    currentCount = giftModel.clickedUserIds.Length;
	    }

	    lockCountText.text = (GiftShopDBCfg.Inst.UnlockClickNeeded - currentCount).ToString();


	    if (giftModel != null)
	    {
		    foreach (string userId in giftModel.clickedUserIds)
		    {
			    if (userId == PlayerData.GetPlayerData().userId)
			    {
				    break;
			    }
		    }

		    // With no taps yet, the lock shows locked idle. When all taps are done, the lock group
		    // either hides with an unlock animation or is switched off directly. A partial count
		    // shows locked idle unless the local player is among the tappers, in which case the
		    // clicked pose or animation is used.
		    if (currentCount == 0)
		    {
			    PlayLockAnimation("lock_lockedIdle");
			    if (!lockGroup.activeSelf)
			    {
				    lockGroup.SetActive(true);
			    }

			    lockGroupAnim.Play("Idle");
		    }
		    else if (currentCount == GiftShopDBCfg.Inst.UnlockClickNeeded)
		    {
			    if (withAnim)
			    {
				    PlayLockAnimation("lock_clickedUnlocked");
				    lockGroupAnim.Play("Hide");
			    }
			    else
			    {
				    lockGroup.SetActive(false);
			    }
		    }
		    else
		    {
		    	if (!iClicked(giftModel.clickedUserIds))
		    	{
		    		PlayLockAnimation("lock_lockedIdle");
		    		if (!lockGroup.activeSelf)
		    		{
		    			lockGroup.SetActive(true);
		    		}

				    lockGroupAnim.Play("Idle");
		    	}
		    	else
		    	{
		    		if (!lockGroup.activeSelf)
		    		{
		    			lockGroup.SetActive(true);
		    		}
		    		lockGroupAnim.Play("Idle");
		    		if (withAnim)
		    		{
		    			PlayLockAnimation("lock_clicked");
		    		}
		    		else
		    		{
		    			PlayLockAnimation("lock_clickedIdle");
		    		}
		    	}
		    }
	    }
    }

    /// <summary>
    /// A null array counts as not clicked.
    /// </summary>
    private bool iClicked(string[] clickedUserIds) {
	    if (clickedUserIds == null) {
		    return false;
	    }
	    
		string myId = PlayerData.GetPlayerData().userId;

	    foreach (string item in clickedUserIds) {
		    if (myId == item) {
			    return true;
		    }
	    }

	    return false;
    }

    public void PlayLockAnimation(string animState) 
    {
        UpdateMgr.Inst.StartSequence(DoPlayLockAnimation(animState), SequenceType.Normal);
    }
    
	/// <summary>
	/// Activates the lock icon if needed and waits frame by frame until its Animator is
	/// initialized, then plays the state from its start; if the icon is destroyed meanwhile,
	/// nothing is played.
	/// </summary>
	private IEnumerator DoPlayLockAnimation(string animState)
	{
		if(!lockIcon.gameObject.activeSelf)
		{
			lockIcon.gameObject.SetActive(true);
		}
        while (lockIcon != null && !lockIcon.isInitialized)
        {
            yield return null;
        }

        if (lockIcon != null)
        {
            lockIcon.Play(animState, -1, 0f);
        }
	}
	
	/// <summary>
	/// Used once the local player's tap is recorded but more taps are needed: hides the unlock
	/// button and the description and keeps the gift box idle.
	/// </summary>
	private void EnterAlreadyClicked() 
	{
		GiftShopManager.Inst.ChangeStateTo(GiftShopManager.FreeItemState.UNLOCK_CLICKED);

		timerGrp.Play("flip", -1, 0f);
		title.text = string.Format(Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK_DESC), GiftShopDBCfg.Inst.UnlockClickNeeded);
		unlockBtnGroup.SetActive(false);
		starBurst.SetActive(false);
		descGroup.SetActive(false);

		PlayGiftboxAnimation("idle");
	}
	
	/// <summary>
	/// All taps are in: shows the success title, the star burst and the box's unlock animation.
	/// </summary>
	private void EnterReadyToClaim() 
	{
		GiftShopManager.Inst.ChangeStateTo(GiftShopManager.FreeItemState.READY_TO_CLAIM);

		timerGrp.Play("flip", -1, 0f);
		title.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK_SUCCESS_DESC);
		starBurst.SetActive(true);
		unlockBtnGroup.SetActive(false);
		descGroup.SetActive(false);

		PlayGiftboxAnimation("unlock");
	}
	
	/// <summary>
	/// The box plays its hide animation only if it is showing, and the description group is shown
	/// in place of the button.
	/// </summary>
	private void EnterFailedToUnlock()
	{
		GiftShopManager.Inst.ChangeStateTo(GiftShopManager.FreeItemState.FAILED_TO_UNLOCK);

		timerGrp.Play("flip", -1, 0f);
		title.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK_FAIL_DESC);
		unlockBtnGroup.SetActive(false);
		starBurst.SetActive(false);
			
		if (giftboxModel.activeSelf)
		{
			PlayGiftboxAnimation("hide");
		}
		descGroup.SetActive(true);
	}
	
	/// <summary>
	/// Resets the card to its starting look: the inactive overlay is cleared, the button is enabled
	/// again and the timer label shows the full unlock time.
	/// </summary>
	private void EnterReadyToStart() 
	{
		inactiveBtn.SetActive(false);
		
		GiftShopManager.Inst.ChangeStateTo(GiftShopManager.FreeItemState.READY_TO_START);
		timerGrp.Play("flip", -1, 0f);
		// TimeSpan takes hours, minutes and seconds here, so UnlockDuration times 60 is the minute
		// count, e.g. 1.5 gives 90 minutes.
		timerText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_TIME_TO_COMPLETE) + TimeUtils.GetTimeString(new TimeSpan(0, (int)(GiftShopDBCfg.Inst.UnlockDuration*60), 0));
		title.text = string.Format(Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK_DESC), GiftShopDBCfg.Inst.UnlockClickNeeded);

		btn.GetComponent<Animator>().Play("Idle", -1, 0f);
		btnText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK);

		btn.interactable = true;
		unlockBtnGroup.SetActive(true);
		starBurst.SetActive(false);
		descGroup.SetActive(false);

		PlayGiftboxAnimation("show");
	}

	/// <summary>
	/// Like EnterReadyToStart, but it neither flips the timer group nor writes the timer label; in
	/// this state that label is written by UpdateTimer.
	/// </summary>
	private void EnterReadyToUnlock()  
	{
		GiftShopManager.Inst.ChangeStateTo(GiftShopManager.FreeItemState.READY_TO_UNLOCK);
		title.text = string.Format(Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK_DESC), GiftShopDBCfg.Inst.UnlockClickNeeded);
		btn.GetComponent<Animator>().Play("idle", -1, 0f);
		btnText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_UNLOCK);

		btn.interactable = true;
		unlockBtnGroup.SetActive(true);
		starBurst.SetActive(false);
		descGroup.SetActive(false);

		PlayGiftboxAnimation("idle");
	}
	
	public void PlayGiftboxAnimation(string animState)
	{
	    UpdateMgr.Inst.StartSequence(DoPlayGiftboxAnimation(animState), SequenceType.Normal);
	}
	
	/// <summary>
	/// Turns on the gift box and its shadow if the box is off, and drops the shadow for the hide
	/// state. It then waits for the box's Animator to initialize before playing the state from the
	/// start.
	/// </summary>
	private IEnumerator DoPlayGiftboxAnimation(string animState)
	{
		if (!giftboxModel.activeSelf) 
		{
			giftboxModel.SetActive(true);
			shadowGO.SetActive(true);
		}
		
		if (animState == "hide") 
		{
			shadowGO.SetActive(false);
		}
		
		Animator anim = giftboxModel.GetComponent<Animator>();
	    while (anim && !anim.isInitialized)
	    {
	        yield return null;
	    }

	    if (anim != null)
	    {
		    anim.Play(animState, -1, 0f);
	    }
	}

    /// <summary>
    /// Does nothing once the card is destroyed, or while the state is READY_TO_START, whose label
    /// was set when that state was entered.
    /// </summary>
    public void UpdateTimer()
    {
	    if (!this)
	    {
		    return;
	    }
	    
	    if (GiftShopManager.curState != GiftShopManager.FreeItemState.READY_TO_START)
	    {
		    TimeSpan span = GiftShopManager.Inst.GetCountDownTimer();
		    // The label is cleared first, so a state outside the four cases below ends up with
		    // empty text.
		    timerText.text = String.Empty;
		    if (span.Ticks > 0)
		    {
			    string timeText = TimeUtils.GetTimeString(span);
			    // The two unlocking states use a time-left prefix; the failed and claimable states
			    // use a next-in prefix.
			    switch (GiftShopManager.curState)
			    {
				    case GiftShopManager.FreeItemState.READY_TO_UNLOCK:
					    timerText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_TIME_LEFT) + timeText;
					    break;

				    case GiftShopManager.FreeItemState.UNLOCK_CLICKED:
					    timerText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_TIME_LEFT) + timeText;
					    break;

				    case GiftShopManager.FreeItemState.FAILED_TO_UNLOCK:
					    timerText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_NEXT_IN) + timeText;
					    break;
					    
				    case GiftShopManager.FreeItemState.READY_TO_CLAIM:
					    timerText.text = Text.Inst.TranslateIfContains(GiftShopText.GIFTSHOP_NEXT_IN) + timeText;
					    break;
			    }
		    }
		    else
		    {
			    // Once the countdown has reached zero, the server state is fetched again through
			    // Initialize, which may move the card to a new state.
			    Initialize();
		    }
	    }
    }
}
