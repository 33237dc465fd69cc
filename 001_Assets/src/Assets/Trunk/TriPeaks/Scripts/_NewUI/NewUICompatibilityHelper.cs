/*
 * Links state-machine UI, driven by EventStates and Dispatcher callbacks, to the HUD controllers.
 * It tracks the expert, raltero and bash briefcases and can hide and later restore the map, club
 * and quest screens. The Show and Hide methods that take a Dispatcher can be wired as event
 * handlers, and each one forwards to a singleton HUD controller. A briefcase counts as open while
 * its EventStates is "show" or its opened flag is set. OnClickBriefcase sets that flag, and only
 * the matching On...BriefcaseClosed handler clears it. Screen hiding pushes the hidden screen onto
 * a stack, and each Show pops the stack only when the top entry matches its own screen type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixviro.V1_0;
using Ixviro.V1_1;

public class NewUICompatibilityHelper : MonoBehaviour
{
	public static NewUICompatibilityHelper Inst;
	
	// Briefcase node state events
	public EventStates expertLevelBriefcaseES;
	public OpenBriefcase expertOpenBriefcase;
	/// <summary>
	/// Each opened flag is set by SetBriefcaseOpened and cleared only by its close handler, so
	/// IsAnyBriefcaseOpen can stay true after the state has left "show".
	/// </summary>
	public bool expertLevelBriefcaseOpened;

	public EventStates ralteroLevelBriefcaseES;
	public OpenBriefcase ralteroOpenBriefcase;
	public bool ralteroLevelBriefcaseOpened;

	public EventStates bashLevelBriefcaseES;
	public OpenBriefcase bashOpenBriefcase;
	public bool bashLevelBriefcaseOpened;

	public Briefcase expertBriefcase;
	public euInput euInputObj;

	public EventStates hudES;

	public EventStates leaderboardES;
	public EventStates leaderboardEventStartES;
	public EventStates leaderboardRewardES;
	
	public EventStates freeCoinES;
	public euView freeCoinPanelEuView;

	/// <summary>
	/// Records hidden screens in order. Example: HideWorldMap then HideClub pushes the map, then
	/// the club. ShowWorldMap called first finds the club on top and does nothing, so the Show
	/// calls must come in reverse order.
	/// </summary>
	private Stack<object> fromContexts = new Stack<object> ();

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
		else
		{
			// The duplicate stays alive, but Inst keeps the first instance.
			Debug.LogWarning("There is already an instance of NewUICompatibilityHelper!");
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	public void ShowBackButtonInIslandView(Dispatcher sender = null)
	{
		// The back button appears only while an island view is showing and its controller allows
		// it.
		if (IslandController.CurrentController != null && 
			IslandController.CurrentController.IsShowing() && 
			IslandBackButtonController.Inst.CanShow)
		{
			IslandBackButtonController.Inst.Show();
		}
	}

	public void HideBackButtonInIslandView(Dispatcher sender = null)
	{
		IslandBackButtonController.Inst.Hide();
	}

	public void OnBashBriefcaseClosed(Dispatcher sender = null)
	{
		bashLevelBriefcaseOpened = false;
	}

	public void OnExpertBriefcaseClosed(Dispatcher sender = null)
	{
		expertLevelBriefcaseOpened = false;
	}

	public void OnRalteroBriefcaseClosed(Dispatcher sender = null)
	{
		ralteroLevelBriefcaseOpened = false;
	}

	public void ShowRalteroButton(Dispatcher sender = null)
	{
		// Showing the raltero button also tries to show chat, but hiding it leaves chat alone.
		RalteroHud.Inst.TryShow();
		ChatManager.Inst.TryShow();
	}

	public void HideRalteroButton(Dispatcher sender = null)
	{
		RalteroHud.Inst.Hide();
	}

	public void HideClubButton(Dispatcher sender = null)
	{
		ClubHudButtonController.Inst.Hide();
	}

	public void ShowClubButton(Dispatcher sender = null)
	{
		ClubHudButtonController.Inst.TryShow();
	}

	public void ShowInboxButton(Dispatcher sender = null)
	{
		InboxHudButtonUIController.Inst.TryShow();
	}

	public void HideInboxButton(Dispatcher sender = null)
	{
		InboxHudButtonUIController.Inst.Hide();
	}

	public void ShowFreeCoinsButton(Dispatcher sender = null)
	{
		FreeCoinsHUDController.Inst.TryShow();
	}

	public void HideFreeCoinsButton(Dispatcher sender = null)
	{
		FreeCoinsHUDController.Inst.Hide();
	}
	
	public void ShowDCButton(Dispatcher sender = null)
	{
		DCHudButtonUIController.Inst.TryShow();
	}

	public void HideDCButton(Dispatcher sender = null)
	{
		DCHudButtonUIController.Inst.Hide();
	}

	public void ShowShareButton(Dispatcher sender = null)
	{
		ShareAppHudButtonUICtrl.Inst.TryShow();
	}

	public void HideShareButton(Dispatcher sender = null)
	{
		ShareAppHudButtonUICtrl.Inst.Hide();
	}

	public void ShowLeaderboardHudButton(Dispatcher sender = null)
	{
		// Unlike the other buttons, this one is null-checked and is shown through UpdateHudState
		// rather than a direct show.
		if (LeaderboardHudUINew.Inst)
			LeaderboardHudUINew.Inst.UpdateHudState ();
	}
	
	public void HideLeaderboardHudButton(Dispatcher sender = null)
	{
		if (LeaderboardHudUINew.Inst)
			LeaderboardHudUINew.Inst.Hide ();
	}

	public void DeactivateFreeCoinsButton (Dispatcher sender = null)
	{
		FreeCoinsHUDController.Inst.DeActivateButton();
	}
	
	public void ActivateFreeCoinsButton(Dispatcher sender = null)
	{
		FreeCoinsHUDController.Inst.ActivateButton();
	}

	public void ShowChatUI(Dispatcher sender = null)
	{
		ChatManager.Inst.TryShow();
	}

	public void HideChatUI(Dispatcher sender = null)
	{
		ChatManager.Inst.TryHide();
	}

	public void ShowTargetSaleHudButton(Dispatcher sender = null)
	{
		if(ThreeOffersPopupButtonController.Inst.ShouldShow())
		{
			ThreeOffersPopupButtonController.Inst.Show();
		}
	}
	
	public void HideTargetSaleHudButton(Dispatcher sender = null)
	{
		ThreeOffersPopupButtonController.Inst.Hide();
	}
	
	public void UpdateBriefcaseNodes()
	{
		expertOpenBriefcase.UpdateNodes(null);
		ralteroOpenBriefcase.UpdateNodes(null);
		bashOpenBriefcase.UpdateNodes(null);
	}

	public bool IsShowingAnnouncement 
	{
		get 
		{
			// States are compared by name, so these strings must match the state names in the
			// EventStates setup.
			return hudES.currentState == "showingAnnouncement";
		}
	}

	public bool IsFreeCoinPanelShowing 
	{
		get
		{
			return freeCoinES.currentState == "show";
		}
	}

	public void HideFreeCoinPanel()
	{
		freeCoinPanelEuView.Click();
	}

	public void OnClickBriefcase(int trackID_)
	{
		// A click is ignored when the current map forbids briefcases or any briefcase is already
		// open.
		if (!IsBriefcaseOpenAllowed())
			return;

		// You can't open one briefcase when you have one open
		if (IsAnyBriefcaseOpen())
			return;
		
		// The saved track is used only for the locked reason shown below.
		BonusLevelTrack track = TriPeaks.savedData.GetOrCreateBonusLevelTrack (trackID_);
		PlayfieldTrack dataTrack = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackID_);
		// Track IDs with no EventStates here are still marked bonus-opened and set as
		// TriPeaks.trackId, but nothing is shown for them.
		if (dataTrack.IsUnlocked ())
		{
			dataTrack.BonusOpened ();
			EventStates ES = GetBriefcaseEventStates (trackID_);
			if (ES)
			{
				ES.ChangeStateTo ("show");
				SetBriefcaseOpened (trackID_);
				
				// hold it for close...
				TriPeaks.Inst.currentBriefcaseEventStates = ES;
				this.euInputObj.enabled = true;
			}
			
			TriPeaks.trackId = trackID_;
		}
		else if (dataTrack.unlockType == PlayfieldUnlockType.STAR_COUNT)
		{
			// Only tracks locked by star count raise an alert. Tracks locked in other ways ignore
			// the click.
			GenericDialog.Inst.Alert(Text.Inst["expert_levels_locked_title"], track.GetLockedReason(), "OK", null);
		}
	}

	/// <summary>
	/// Hides only briefcases currently in "show". The expert briefcase also gets
	/// ShowBriefcase(null), and the bash one logs a cross-promo no-analytics event when it has a
	/// CrossPromo component. The opened flags are not touched here.
	/// </summary>
	public void CloseAllBriefcases()
	{
		if(expertLevelBriefcaseES != null)
		{
			if(expertLevelBriefcaseES.currentState == "show")
			{
				expertLevelBriefcaseES.ChangeStateTo("hide");
				expertBriefcase.ShowBriefcase (null);
			}
		}
		
		if(ralteroLevelBriefcaseES != null)
		{
			if(ralteroLevelBriefcaseES.currentState == "show")
			{
				ralteroLevelBriefcaseES.ChangeStateTo("hide");
			}
		}

		if(bashLevelBriefcaseES != null)
		{
			if(bashLevelBriefcaseES.currentState == "show")
			{
				bashLevelBriefcaseES.ChangeStateTo("hide");
				CrossPromo crossPromo = bashLevelBriefcaseES.GetComponent< CrossPromo >();
				if (crossPromo != null)
				{
					crossPromo.LogCrossPromoNoAnalyticsEvent (null);
				}
			}
		}
	}
	
	public void MakeOldHudButtonClickable()
	{
		MakeBonusCaseClickableIfShowing();
	}

	
	public bool IsAnyBriefcaseOpen()
	{
		// A missing EventStates also skips its opened flag, so that briefcase never counts as
		// open.
		if (expertLevelBriefcaseES != null)
		{
			if (expertLevelBriefcaseES.currentState == "show" || expertLevelBriefcaseOpened)
			{
				return true;
			}
		}


		if (ralteroLevelBriefcaseES != null)
		{
			if (ralteroLevelBriefcaseES.currentState == "show" || ralteroLevelBriefcaseOpened)
			{
				return true;
			}
		}
		
		if (bashLevelBriefcaseES != null)
		{
			if (bashLevelBriefcaseES.currentState == "show" || bashLevelBriefcaseOpened)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsAnyLeaderboardViewOpen()
	{
		// The main leaderboard counts as open in any state except "hide", while the other two
		// count only in "show".
		if (leaderboardES != null && leaderboardES.currentState != "hide")
		{
			return true;
		}

		if (leaderboardEventStartES != null && leaderboardEventStartES.currentState == "show")
		{
			return true;
		}
		
		if (leaderboardRewardES != null && leaderboardRewardES.currentState == "show")
		{
			return true;
		}

		return false;
	}
	
	public bool IsPregameScreenOpen()
	{
		return TriPeaksPreGame.Inst != null && TriPeaksPreGame.Inst.IsShowing();
	}
	
	// By design, it hides any world map that is currently shown.
	public void HideWorldMap()
	{
		// The active world map takes priority over the island. Only the screen actually hidden is
		// pushed, so when neither is showing the stack stays unchanged.
		WorldMapController controller1 = WorldMapSwitch.Inst.GetActiveWorldMapController ();
		if (controller1 != null && controller1.IsShowing())
		{
			controller1.Hide (true, false);
			fromContexts.Push(controller1);
		}
		else
		{
			// By design, it hides any map that is currently shown.
			IslandController controller2 = IslandController.CurrentController;
			if (controller2 != null && controller2.IsShowing())
			{
				controller2.Hide ();
				fromContexts.Push(controller2);
			}
		}
	}
	
	public void ShowWorldMap()
	{
		// A world map is reshown without the cloud loading animation, and an island is restored
		// through ContextSwitch. Any other entry on top leaves the stack as it is.
		if (fromContexts.Count > 0)
		{
			object fromContext = fromContexts.Peek ();
			if (fromContext is WorldMapController)
			{
				WorldMapController.ShowConfig config1 = new WorldMapController.ShowConfig ();
				config1.needCloudLoadingAnimation = false;
				(fromContext as WorldMapController).Show (config1);
				fromContexts.Pop ();
			}
			else if (fromContext is IslandController)
			{
				ContextSwitch.PresentBaseUI <IslandController>(null, null);
				fromContexts.Pop ();
			}
		}
	}

	/// <summary>
	/// Pushes the club controller whether or not the club was showing, so ShowClub will always try
	/// to show it afterwards.
	/// </summary>
	public void HideClub()
	{
		ClubMainScreenController.HideCfg cfg = new ClubMainScreenController.HideCfg();
		cfg.needLoadingClouds = false;
		cfg.exitAndClearPrecontext = false;
		ClubMainScreenController.SafeHide(cfg);
		fromContexts.Push (ClubMainScreenController.Inst);
	}

	public void ShowClub()
	{
		if (fromContexts.Count > 0)
		{
			object fromContext = fromContexts.Peek();
			if (fromContext is ClubMainScreenController)
			{
				ClubMainScreenController.ShowCfg config1 = new ClubMainScreenController.ShowCfg();
				config1.needLoadingClouds = false;
				config1.updateFromContext = false;
				ClubMainScreenController.Inst.WaitShow(config1);
				fromContexts.Pop ();
			}
		}
	}

	public void HideQuest()
	{
		// Like HideClub, this pushes the quest controller without checking that the quest screen
		// was showing.
		DCBaseUIController.SafeHide();
		fromContexts.Push (DCBaseUIController.Inst);
	}

	public void ShowQuest()
	{
		if (fromContexts.Count > 0)
		{
			object fromContext = fromContexts.Peek();
			if (fromContext is DCBaseUIController)
			{
				DCBaseUIController.SafeShow();
				fromContexts.Pop ();
			}
		}
	}

	public void ShowUIElements()
	{
		// The HUD is left alone while the quest screen is showing.
		if (DCBaseUIController.IsShowing)
			return;

		// raltero hud buttons
		if(LeaderboardEventStaticDB.Inst.leaderboardEnabled == true && LeaderboardHudUI.Inst != null)
		{
			// The leaderboard canvas is activated only when leaderboards are enabled and the HUD
			// exists, and the island back button only when an island is showing.
			LeaderboardHudUI.Inst.canvas_wizard.ActivateTarget();
		}
		
		InboxHudButtonUIController.Inst.TryShow ();
		
		ClubHudButtonController.Inst.TryShow ();
		
		FreeCoinsHUDController.Inst.TryShow ();
		
		DCHudButtonUIController.Inst.TryShow ();
		
		ShareAppHudButtonUICtrl.Inst.TryShow ();

		if (IslandController.CurrentController != null && IslandController.CurrentController.IsShowing())
		{
			IslandBackButtonController.Inst.TryShow();
		}
	}
	
	public void HideUIElements()
	{
		// Hiding has no early return. It also makes the briefcase views pass clicks through and
		// hides the world selector button, neither of which ShowUIElements restores.
		if(LeaderboardEventStaticDB.Inst.leaderboardEnabled == true && LeaderboardHudUI.Inst != null)
		{
			LeaderboardHudUI.Inst.canvas_wizard.DeactivateTarget();
		}
		
		TriPeaks.Inst.SetBriefcaseViewsToPassthrough ();
		
		InboxHudButtonUIController.Inst.Hide ();
		
		ClubHudButtonController.Inst.Hide ();
		
		FreeCoinsHUDController.Inst.Hide ();
		
		DCHudButtonUIController.Inst.Hide ();
		
		ShareAppHudButtonUICtrl.Inst.Hide ();
		
		IslandBackButtonController.Inst.Hide();
		
		WorldSelectorButtonController.Inst.Hide ();
	}
	
	public void HideExpertLevelButton (Ixviro.V1_0.Dispatcher sender = null)
	{
		TriPeaks.Inst.SetBriefcaseViewsToPassthrough (sender);
	}

	public void ShowExpertLevelButton (Ixviro.V1_0.Dispatcher sender = null)
	{
		TriPeaks.Inst.SetBriefcaseViewsToClickable (sender);
	}

	bool IsBriefcaseOpenAllowed ()
	{
		// Outside the map, opening is allowed. On the map, the showing world map decides; if none
		// is showing, the current island decides.
		if (TriPeaks.Inst.IsMapShowing ())
		{
			WorldMapController controller1 = WorldMapSwitch.Inst.GetActiveWorldMapController ();
			if (controller1 != null && controller1.IsShowing ())
			{
				return controller1.IsBriefcaseOpenAllowed ();
			}
			else if (IslandController.CurrentController != null)
			{
				return IslandController.CurrentController.IsBriefcaseOpenAllowed ();
			}
		}
		return true;
	}

	/// <summary>
	/// Maps the three known track IDs to their briefcase states. Any other ID gives null.
	/// </summary>
	EventStates GetBriefcaseEventStates (int trackID_)
	{
		if (trackID_ == PlayfieldDataDB.BASH_TRACK_ID)
			return bashLevelBriefcaseES;

		if (trackID_ == PlayfieldDataDB.RALTERO_TRACK_ID)
			return ralteroLevelBriefcaseES;

		if (trackID_ == PlayfieldDataDB.EXPERT_TRACK_ID)
			return expertLevelBriefcaseES;
		
		return null;
	}

	void SetBriefcaseOpened (int trackID_)
	{
		if (trackID_ == PlayfieldDataDB.BASH_TRACK_ID)
			bashLevelBriefcaseOpened = true;
		else if (trackID_ == PlayfieldDataDB.RALTERO_TRACK_ID)
			ralteroLevelBriefcaseOpened = true;
		else if (trackID_ == PlayfieldDataDB.EXPERT_TRACK_ID)
			expertLevelBriefcaseOpened = true;
	}
	
	void MakeBonusCaseClickableIfShowing()
	{
		if (expertBriefcase)
		{
			// Both components are searched for among the briefcase's children. The view becomes
			// clickable only if the briefcase animation last played "show".
			euView expertView = SceneHelper.FastGetComponentInChildren <euView> (expertBriefcase.gameObject);
			Anim2dPlayer briefcaseAnimation = SceneHelper.FastGetComponentInChildren <Anim2dPlayer> (expertBriefcase.gameObject);
			if (expertView != null && briefcaseAnimation != null && briefcaseAnimation.LastAnimStateName == "show")
				expertView.MakeClickable();
		}
	}
}
