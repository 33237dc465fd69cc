/*
 * Runs the clubs entry screen. On show it localizes text, closes open briefcases, unlocks club
 * creation based on the player's current level on the main track, and asks the server for one
 * recommended club to offer for joining. The back button is paused while the screen shows or hides
 * and resumed when either finishes or is interrupted. From here the player can join the
 * recommended club, open the club search, or open ClubCreateController; a successful join hides
 * this screen and opens the club main screen when the map is showing.
 */
using System.Collections;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class ClubEntryController : UIBaseController
{
	/// <summary>
	/// Single live instance, managed by Awake and OnDestroy and waited on by LoadAndCall.
	/// </summary>
	public static ClubEntryController Inst;

    public UnityEngine.UI.Text clubNameTextUI;       // club to join (recommended) name
	public UnityEngine.UI.Text clubMottoTextUI;      // club to join (recommended) motto
    public Image clubIconImg;
    public Animator creationLockAnimator;
    public UnityEngine.UI.Text bannerTitleTextUI;    // title
    public UnityEngine.UI.Text bannerSubtitleTextUI; // subtitle
    public UnityEngine.UI.Text btnFindTextUI;        // search btn text
	public UnityEngine.UI.Text btnJoinTextUI;        // join btn text
	public UnityEngine.UI.Text btnCreateTextUI;      // create btn text
	public UnityEngine.UI.Text btnCreateDisabledTextUI;  // create btn disabled text
    public UnityEngine.UI.Text completeIslandOneTextUI;  // complete island(one) message 
	public GameObject loadingJoinGO;        // joining spinner attached to GA logo
	public GameObject joinPageGO;
    public BetterButton joinBtn;
    public BetterButton createBtn;
    
    /// <summary>
    /// The club returned by the recommendation request; the join actions use its ID.
    /// </summary>
    private ClubModel curDisplayClub;
	
	public static void LoadAndCall( Delegates.Action<ClubEntryController> action, bool callOnFailure = false, bool activityIndicator = true )
    {
        PrefabInstance.UseType<ClubEntryController>( () =>
        {
            return Inst != null;
        }, () =>
        {
            action( Inst );
        }, callOnFailure, activityIndicator );
    }

	/// <summary>
	/// A duplicate destroys only this component and logs an error, so the first instance stays
	/// registered.
	/// </summary>
	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
			GetComponent<Canvas>().worldCamera = Camera.main;
		}
		else
		{
			Destroy( this );
			TPL.Error( "Duplicated Club Entry Controller", TPL.Topic.NONE );
		}
	}

	private void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

    public bool IsShowing
    {
        // True only when the panel and all its parents are active.
        get {return panel.activeInHierarchy;}
    }
	
	protected override void OnDidStartShow()
	{
        base.OnDidStartShow();

		//avoid user to interrupt the ClubsOperation waiting for response, back btn does not work
		HardwareEventsUtils.PauseBackBtn();
		
		if(NewUICompatibilityHelper.Inst.IsAnyBriefcaseOpen())
        {
            NewUICompatibilityHelper.Inst.CloseAllBriefcases();
        }

		bannerTitleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_ENTRY_BANNER_TITLE);
		bannerSubtitleTextUI.text = Text.Inst.TranslateIfContains(ClubsText.CLUB_ENTRY_BANNER_SUBTITLE);
        btnFindTextUI.text = Text.Inst.TranslateIfContains(ClubsText.BTN_FIND_CLUB);
		btnJoinTextUI.text = Text.Inst.TranslateIfContains(ClubsText.BTN_JOIN_CLUB);
		btnCreateTextUI.text = Text.Inst.TranslateIfContains(ClubsText.BTN_CREATE_CLUB);
		btnCreateDisabledTextUI.text = btnCreateTextUI.text;
		// The message shows one less than levelRequiredToCreateClub; a required level of 11
		// displays 10.
		completeIslandOneTextUI.text = string.Format(Text.Inst.TranslateIfContains(ClubsText.COMPLETE_LEVEL_TO_CREATE_MSG), TripeaksGlobals.Inst.clubsCfg.levelRequiredToCreateClub - 1);

		// disable join button
		joinBtn.DisableButton();
        //show loading panel
		loadingJoinGO.SetActive(true);
        // The join page stays hidden and the spinner shown until the recommendation callback
        // returns a club.
        joinPageGO.SetActive(false);
		IslandManager.IslandInfo latestIslandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
        // Creation unlocks once the latest main-track island's current level reaches the required
        // level. The unlock animation plays only the first time; on later shows the button is
        // enabled right away in the unlocked idle state.
        if (latestIslandInfo != null && latestIslandInfo.CurrentLevelNum >= TripeaksGlobals.Inst.clubsCfg.levelRequiredToCreateClub)
        {
            if (ClubsOperationManager.Inst.HasShownClubCreationLockAnimation)
            {
                createBtn.EnableButton();
                creationLockAnimator.Play("lock_unlockedidle");
            }
            else
            {
                creationLockAnimator.SetTrigger("unlock");
                ClubsOperationManager.Inst.HasShownClubCreationLockAnimation = true;
                // A coroutine enables the button once the animator reaches the unlocked idle
                // state, so the button stays disabled during the unlock animation.
                UpdateMgr.Inst.StartSequence(WaitAnimationAndEnableCreateButton(), SequenceType.Normal, true);
            }
        }
        else
        {
            createBtn.DisableButton();
        }
		//fetch club to join
		ClubsOperationManager.Inst.GetRecommendedClubs(1, (ClubRecommendationModel clubRec, ClubsOperationError error) =>
		{
			// Returns without touching the UI if the spinner object no longer exists, as when the
			// screen was destroyed before the reply arrived.
			if (loadingJoinGO == null)
			{
				return;
			}
			loadingJoinGO.SetActive(false);
			
			if (error != null)
			{
				// NOT_FOUND means there is no club to recommend and gets its own message; the join
				// page stays hidden on any error.
				if (error.code == GAENetworkError.NOT_FOUND)
				{
					error.alertMessage = ClubsText.NO_RECOMMENDED_CLUB_MSG;
				}
				GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", null);
			}
			else
			{
				if (clubRec != null)
				{
					// Only the first club is shown, matching the count of 1 requested.
					curDisplayClub = clubRec.clubs[0];
					clubNameTextUI.text = curDisplayClub.name;
					clubMottoTextUI.text = curDisplayClub.QuotedMotto;
					clubIconImg.sprite = ClubIconData.Inst.FindSprite(curDisplayClub.iconId);
					// load club logo, enable join button
					joinBtn.EnableButton();
					 joinPageGO.SetActive(true);
				}

			}
		}, false);

		TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "show");
	}

	protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();
		
		HardwareEventsUtils.ResumeBackBtn();
	}

	protected override void OnInterruptShow()
	{
		base.OnInterruptShow();
		
		HardwareEventsUtils.ResumeBackBtn();
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();
		
		HardwareEventsUtils.ResumeBackBtn();
	}

	protected override void OnDidStartHide()
	{
		base.OnDidStartHide();
		
		// The back button is paused during show and hide transitions; each finish and interrupt
		// callback resumes it.
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnInterruptHide()
	{
		base.OnInterruptHide();
		
		HardwareEventsUtils.ResumeBackBtn();
	}

    public CoroutineHandle ExitButtonClicked()
    {
        TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "close");
        return Inst.WaitHide();
    }

	/// <summary>
	/// Sends the click event and returns null when no club is displayed; otherwise it runs the join
	/// as a real-time sequence.
	/// </summary>
	public CoroutineHandle JoinButtonClicked()
	{
		TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "join_clicked", curDisplayClub.clubId);
		if (curDisplayClub == null)
		{
			return null;
		}
        return UpdateMgr.Inst.StartSequence(DoJoinClub(), SequenceType.RealTime, true);
	}

	public CoroutineHandle SearchButtonClicked()
	{
		TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "find_clicked");
		// Opens the club search on tab index 2 and sets the entry screen, not the main screen, to
		// reappear when the search is hidden; then hides this screen.
		ClubhouseUIV2Controller.LoadAndCall((ClubhouseUIV2Controller inst) =>
		{
			//show logged in club search
			inst.clubhouseShowCfg.showTabIdx = 2;
			inst.clubhouseShowCfg.showMyClub = false;
			inst.hideCfg.showEntryUI = true;
			inst.hideCfg.showMainScreen = false;
			inst.hideCfg.showMainScreenWithCloud = false;
			inst.Show();
			Hide();
		});
		return null;
	}

	public CoroutineHandle CreateButtonClicked()
	{
		TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "create_clicked");
		ClubCreateController.LoadAndCall((ClubCreateController inst) =>
		{
			inst.Show();
		});
		// Hide runs right away, while the create dialog is shown only once LoadAndCall finds its
		// instance.
		Hide();
		return null;
	}

    /// <summary>
    /// Polls each frame until JoinClub's callback sets gotResult. Error codes are mapped to
    /// specific messages before the alert; on success it hides this screen and opens the club main
    /// screen or shows a success alert.
    /// </summary>
    IEnumerator DoJoinClub()
	{
		bool gotResult = false;
		ClubsOperationManager.Inst.JoinClub(curDisplayClub.clubId, null, (ClubModel club, ClubsOperationError error) =>
        {
            gotResult = true;
            if (error != null)
            {
				// custom error message based on code
				if (error.code == GAENetworkError.MISS_PARA || error.code == GAENetworkError.WRONG_CMD)
				{
					TPL.Error("when join club" + error.ToString(), TPL.Topic.NONE);
				}

				if (error.code == GAENetworkError.NOT_FOUND)
				{
					error.alertMessage = ClubsText.CLUB_TO_JOIN_NON_EXIST;
				}
				else if (error.code == GAENetworkError.CLUB_FULL)
				{
					error.alertMessage = ClubsText.CLUB_TO_JOIN_FULL;
				}
				else if (error.code == GAENetworkError.AUTH_FAIL)
				{
					error.alertMessage = ClubsText.MEMBER_ALREADY_JOINED;
				}
				else if (error.code == GAENetworkError.NOT_QUALIFIED)
				{
					error.alertMessage = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
				}
				else if (error.code == GAENetworkError.INVALID_TARGET)
				{
					error.alertMessage = ClubsText.CLUB_INVITE_ONLY;
				}
				TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "join_failed", curDisplayClub.clubId, error.code);
				GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage, "OK", null);
			}
            else
            {
				Hide();
				if (TriPeaks.Inst.IsMapShowing())
				{
					// show the club main page or welcome page
					UpdateMgr.Inst.StartSequence(DoJoinShowClubMain(), SequenceType.Normal, true);
				}
				else
                {
					// for non initial club join case, show alert
					GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.JOIN_CLUB_SUCCESS_MSG, ClubsText.JOIN_CREATE_CONFIRM_BTN_MSG, null);
				}
				TripeaksAnalyticsV2.SendUIEvent("clubs_entry", "join_success", curDisplayClub.clubId);
			}
        });
        
        while (gotResult == false)
        {
            yield return null;
        }
    }

    private IEnumerator DoJoinShowClubMain()
    {
        yield return ClubMainScreenController.DoLoadAndCall( (inst) =>
        {
            ClubMainScreenController.ShowCfg showCfg = new ClubMainScreenController.ShowCfg();
			return inst.WaitShow(showCfg);
        } );
    }
    
    /// <summary>
    /// Checks layer 0 of the lock animator each frame until it is in the unlocked idle state, then
    /// enables the create button.
    /// </summary>
    private IEnumerator WaitAnimationAndEnableCreateButton()
    {
        while (!creationLockAnimator.GetCurrentAnimatorStateInfo(0).IsName("lock_unlockedidle"))
        {
            yield return null;
        }
        createBtn.EnableButton();
    }
}
