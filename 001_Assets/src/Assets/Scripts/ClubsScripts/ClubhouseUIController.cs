/*
 * Drives the clubhouse screen: a singleton UI panel that, each time it starts showing, fetches the
 * player's club and then that club's member list, builds a sorted and ranked list of member
 * entries, and selects the player's own entry. Selecting an entry fills a detail panel (join date,
 * contributions, star count, helping perk) and picks which actions the option tray offers, based
 * on whether the player owns the club and whether the entry is the player. Promote, kick and leave
 * each go through a confirmation dialog and then a ClubsOperationManager call, whose callback
 * updates curClub, curSelectedMember and the list. The show and hide hooks pair audio snapshot
 * changes, back button pausing and the club main screen, and hideCfg carries one hide's choice of
 * whether the main screen comes back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Ixviro.V1_1;


public class ClubhouseUIController : UIBaseController
{
	/// <summary>
	/// Set by the first Awake and cleared in OnDestroy. The static loaders test it with Unity's
	/// bool conversion, which is also false for a destroyed object.
	/// </summary>
	public static ClubhouseUIController Inst;

	/// <summary>
	/// Entries in display order, kept parallel to the sorted member array by UpdateMemberList; null
	/// when no list is built.
	/// </summary>
	public ClubMemberEntryUI[] memberListUI = null;
	public GameObject ClubMemberEntryUIPrefab = null;
	public Transform memberListRootNode = null;
	public ScrollRect scrollRect;
	public RectTransform scrollViewRectTran;

	public GameObject promoteButtonGO;
	public GameObject kickButtonGO;
	public GameObject muteButtonGO;
	public GameObject manageButtonGO;
	public GameObject leaveButtonGO;
	public GameObject optionButtonGO;
	public GameObject optionButtonGroupGO;
	public GameObject optionTabChevronUpGO;
	public GameObject optionTabChevronDownGO;

	public GameObject selectedMemberPortraitGO;
	public Sprite defaultMemberProfileSpr;
	public Material defaultMemberProfileMat;

	public GameObject tapMemberOnLeftGO;
	public GameObject selectedMemberGroupGO;
	public UnityEngine.UI.Text selectedMemberSinceTextUI;
	public UnityEngine.UI.Text selectedMemberStarCountUI;
	public UnityEngine.UI.Text selectedMemberCoinContriTextUI;
	public UnityEngine.UI.Text selectedMemberTributeContriTextUI;
	public UnityEngine.UI.Text selectedMemberLifetimeContriTextUI;
	public Image helpingPerkImgUI;
	public GameObject helpingPerkGo;

	public UnityEngine.UI.Text btnPromoteTextUI;
	public UnityEngine.UI.Text btnKickTextUI;
	public UnityEngine.UI.Text btnMuteTextUI;
	public UnityEngine.UI.Text btnManageTextUI;
	public UnityEngine.UI.Text btnLeaveTextUI;
	public UnityEngine.UI.Text tapMemberTextUI;

	public Image clubIconImg;
	public UnityEngine.UI.Text clubNameTextUI;
	public UnityEngine.UI.Text clubMottoTextUI;

	public GameObject membersLoadingGO;
	public GameObject memberDataLoadingGO;

	public AudioMixerSnapshot inTheClubSnapshot;
	public AudioMixerSnapshot outTheClubSnapshot;

	/// <summary>
	/// Read by OnDidStartHide and reset to null when a hide finishes or is interrupted, so each
	/// hide without a config shows the main screen again.
	/// </summary>
	public HideCfg hideCfg;

	/// <summary>
	/// Set only once the club fetch succeeds; the option tray and the member panel read ownerId
	/// from it.
	/// </summary>
	private ClubModel curClub;
	public ClubMemberModel curSelectedMember;

	/// <summary>
	/// The list entry matching curSelectedMember, found in DoUpdateMemberInfoPanel; OnAvatarClicked
	/// forwards to it.
	/// </summary>
	private ClubMemberEntryUI curEntryUI;



	#region Static members

	/// <summary>
	/// Load the clubhouse prefab and obtain its singleton, then call the action and pass in the singleton.
	/// </summary>
	/// <param name="action">The callback that take the clubhouse singleton as its param.</param>
	/// <param name="callOnFailure">Call the action even if the loading fails, the callback param will be null.</param>
	/// <param name="activityIndicator">Show the activity indicator while loading.</param>
	public static void LoadAndCall(Delegates.Action<ClubhouseUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		// The first lambda reports whether a live instance exists; the second runs the caller's
		// action with it.
		PrefabInstance.UseType<ClubhouseUIController>(
			() => { return (bool)Inst; },
			() =>
			{
				action(Inst);
			}, 
			callOnFailure, activityIndicator);
	}

	/// <summary>
	/// Similar to the LoadAndCall() method above, but return the action's result so that you can start an UpdatMgr
	/// sequence with it.
	/// </summary>
	public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubhouseUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		// Set from the load callback; the loop below polls it once per frame until loading has
		// ended.
		bool loaded = false;
		object result = null;

		// Passes true for callOnFailure so the callback runs and sets loaded even on failure; the
		// caller's own callOnFailure then decides whether the action runs.
		PrefabInstance.UseType<ClubhouseUIController>(
			() => { return (bool)Inst; },
			() =>
			{
				loaded = true;

				// On failure with callOnFailure true, the action gets a null Inst.
				if ((bool)Inst || callOnFailure)
				{
					result = action(Inst);
				}
			},
			true,
			activityIndicator);

		while (!loaded)
		{
			yield return null;
		}

		// The action's handle becomes the last value this enumerator yields, so a sequence running
		// it receives that handle.
		yield return result;
	}

	#endregion Static members



	#region Built-in Unity methods

	void Awake()
	{
		// Only the first instance registers for club events. A duplicate removes just this
		// component, not its GameObject, so it never subscribes and its OnDestroy skips the
		// unsubscribe.
		if (Inst == null)
		{
			Inst = this;
			ClubsOperationManager.Inst.onSuccessfullyLeftClub += OnLeftClub;
			ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub += OnSuccessfullyUpdatedClub;
		}
		else
		{
			Destroy(this);
			TPL.Warn("Duplicated club house UI controller", TPL.Topic.CLUBS);
		}
	}

	void OnDestroy()
	{
		// The check keeps a destroyed duplicate from clearing the singleton or removing the live
		// instance's handlers.
		if (Inst == this)
		{
			Inst = null;
			ClubsOperationManager.Inst.onSuccessfullyLeftClub -= OnLeftClub;
			ClubsOperationManager.Inst.onSuccessfullyUpdatedPlayerClub -= OnSuccessfullyUpdatedClub;
		}
	}

	// Use this for initialization
	void Start()
	{
		// Assign the canvas's world camera by scripting.
		Canvas canvas = GetComponent<Canvas>();
		// Only a Canvas on this same GameObject is wired to the main camera.
		if (canvas != null)
		{
			canvas.worldCamera = Camera.main;
		}
	}

	#endregion Built-in Unity methods



	#region Public properties

	public bool IsShowing
	{
		// panel comes from UIBaseController; activeInHierarchy is also false when a parent is
		// inactive.
		get { return panel.activeInHierarchy; }
	}

	#endregion Public properties



	#region Overrides from UIBaseController

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();

		// Pairs with the outTheClubSnapshot transition in OnDidStartHide; both blend over 0.25
		// seconds.
		inTheClubSnapshot.TransitionTo(0.25f);

		btnPromoteTextUI.text = Text.Inst.TranslateIfContains(ClubsText.PROMOTE_LABEL);
		btnKickTextUI.text = Text.Inst.TranslateIfContains(ClubsText.KICK_LABEL);
		btnMuteTextUI.text = Text.Inst.TranslateIfContains(ClubsText.MUTE_LABEL);
		btnManageTextUI.text = Text.Inst.TranslateIfContains(ClubsText.MANAGE_LABEL);
		btnLeaveTextUI.text = Text.Inst.TranslateIfContains(ClubsText.LEAVE_LABEL);
		tapMemberTextUI.text = Text.Inst.TranslateIfContains(ClubsText.TAP_MEMBER_LABEL);

		// Everything is reset before the fetch, so stale data from a previous show is never
		// visible while loading.
		manageButtonGO.SetActive(false);
		curSelectedMember = null;
		// A null entry clears the selection, shows the tap hint and closes the option tray.
		OnMemberEntryClicked(null);
		// Clear the members before fetching from DB.
		UpdateMemberList(null, null);

		clubIconImg.sprite = ClubIconData.Inst.FindSprite(null);
		clubNameTextUI.text = null;
		clubMottoTextUI.text = null;
		membersLoadingGO.SetActive(true);

		string playerId = PlayerData.GetPlayerData().userId;;

		// Two chained fetches: first the player's club, then its members. The list is built only
		// after both succeed.
		ClubsOperationManager.Inst.GetClubByUserId(
			playerId, 
			(club, error) =>
			{
				// The panel may be destroyed while the request is pending; in that case the
				// callback drops the result.
				if (membersLoadingGO == null || clubIconImg == null || clubNameTextUI == null || clubMottoTextUI == null)
				{
					return;
				}

				if (error != null)
				{
					TPL.Error("Fetch club information for myself failed..." + PlayerData.GetPlayerData().userId + " " + error.ToString());
					GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);
					// On error the list stays empty and the spinner is hidden, so the screen shows
					// no members rather than a spinner that never stops.
					UpdateMemberList(null, null);
					membersLoadingGO.SetActive(false);
					return;
				}

				curClub = club;

				clubIconImg.sprite = ClubIconData.Inst.FindSprite(curClub.iconId);
				clubNameTextUI.text = curClub.name;
				clubMottoTextUI.text = curClub.QuotedMotto;

				ClubsOperationManager.Inst.GetMemberList(
					club.clubId, 
					(members, memberError) =>
					{
						if (memberError != null)
						{
							TPL.Error("Fetch club member list..." + club.clubId + " " + memberError.ToString());
							GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG);
							UpdateMemberList(null, null);
							if (membersLoadingGO != null)
							{
								membersLoadingGO.SetActive(false);
							}
							return;
						}
						
						// UpdateMemberList sorts members in place, so the loop below walks the
						// array in display order.
						UpdateMemberList(members, club);
						if (membersLoadingGO != null)
						{
							membersLoadingGO.SetActive(false);
						}
						
						// Auto-selects the player's own entry. If the player isn't in the list,
						// nothing is selected.
						foreach (ClubMemberModel member in members)
						{
							if (member.userId == playerId)
							{
								OnMemberEntryClicked(member);
								break;
							}
						}
					});
			});

		// Back button input stays paused while the panel is opening; OnDidFinishShow or
		// OnInterruptShow resumes it.
		HardwareEventsUtils.PauseBackBtn();
	}

	protected override void OnInterruptShow()
	{
		base.OnInterruptShow();

		//Has to stop test first because OnDidStartHide() is not been callled when OnInterruptShow happen;
		HardwareEventsUtils.ResumeBackBtn();
	}

	protected override void OnDidFinishShow()
	{
		base.OnDidFinishShow();

		// The main screen is hidden only once the clubhouse is fully shown; OnDidStartHide brings
		// it back.
		ClubMainScreenController.SafeHide(new ClubMainScreenController.HideCfg()
		{
			needLoadingClouds = false,
			exitAndClearPrecontext = false
		});
		HardwareEventsUtils.ResumeBackBtn();
		// The back button now hides this panel, until OnDidFinishHide unregisters it.
		HardwareEventsUtils.RegisterBackBtnEvent("PopoutDialogMgr", this.Hide);

		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "show", string.Empty, string.Empty, curClub == null ? null : curClub.clubId);
	}

	protected override void OnDidStartHide()
	{
		base.OnDidStartHide();

		// A null config counts as showing the main screen; only an explicit showMainScreen =
		// false, as OnLeftClub sets, skips it.
		if (hideCfg == null || hideCfg.showMainScreen)
		{
			ClubMainScreenController.LoadAndCall(
				(inst) =>
				{
					inst.Show(new ClubMainScreenController.ShowCfg()
					{
						needLoadingClouds = false,
						updateFromContext = false
					});
				});
		}

		outTheClubSnapshot.TransitionTo(0.25f);

		// Paused for the hide animation; OnDidFinishHide or OnInterruptHide resumes it.
		HardwareEventsUtils.PauseBackBtn();

		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "close", string.Empty, string.Empty, curClub == null ? null : curClub.clubId);
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();

		// Clearing the config makes the next hide default to showing the main screen again.
		hideCfg = null;
		HardwareEventsUtils.ResumeBackBtn();
		HardwareEventsUtils.UnregisterBackBtnEvent("PopoutDialogMgr", this.Hide);
	}

	protected override void OnInterruptHide()
	{
		base.OnInterruptHide();

		hideCfg = null;
		HardwareEventsUtils.ResumeBackBtn();
	}

	#endregion Overrides from UIBaseController



	#region Event handlers

	// Refresh the state of all members within the scroll view.
	// Hide the members outside scroll view to optimize performence. 
	public void OnDragValueChanged()
	{
		// Each entry is activated or deactivated by whether ScrollHelper.IsInside reports it
		// inside the scroll view.
		if (memberListUI != null && memberListUI.Length > 0)
		{
			foreach (var memberUI in memberListUI)
			{
				if ((memberUI != null) && (memberUI.gameObject != null))
				{
					RectTransform memberRectTran = (RectTransform)memberUI.transform;
					memberUI.gameObject.SetActive(ScrollHelper.IsInside(memberRectTran, scrollRect, false));
				}
			}
		}
	}

	private void OnSuccessfullyUpdatedClub(ClubModel club)
	{
		// Each field is cleared when the club is null; otherwise it takes the club's icon, name
		// and quoted motto.
		clubIconImg.sprite = ClubIconData.Inst.FindSprite(club == null ? null : club.iconId);
		clubNameTextUI.text = club == null ? null : club.name;
		clubMottoTextUI.text = club == null ? null : club.QuotedMotto;
	}

	/// <summary>
	/// Event handler for a successful leave. It clears the selection, asks this panel to hide, and
	/// opens the club entry screen in place of the main screen.
	/// </summary>
	public void OnLeftClub(ClubModel clubModel)
	{
		OnMemberEntryClicked(null);
		OnExitButtonClicked();

		// OnDidStartHide reads this when it runs; false stops it from reopening the main screen,
		// since the entry screen takes its place.
		hideCfg = new HideCfg();
		hideCfg.showMainScreen = false;

		curClub = null;
		ClubMainScreenController.SafeHide();
		ClubEntryController.LoadAndCall(
			inst => inst.Show()
		);
	}

	public CoroutineHandle OnInviteButtonClicked()
	{
		ClubInviteUIController.LoadAndCall(
			(inst) =>
			{
				inst.isAskForHelp = false;
				inst.Show();
			}
		);
		return null;
	}

	public CoroutineHandle OnExitButtonClicked()
	{
		return WaitHide();
	}

	public CoroutineHandle OnManageButtonClicked()
	{
		ClubManageUIController.LoadAndCall(inst =>
		{
			inst.Show();
		}, true);

		// Sent after the manage screen load is requested, so the analytics event goes out even if
		// that load fails.
		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "manage_clicked", string.Empty, string.Empty, curClub.clubId);

		return null;
	}

	public CoroutineHandle OnLeaveButtonClicked()
	{
		return UpdateMgr.Inst.StartSequence(DoLeaveButtonClicked());
	}

	public CoroutineHandle OnPromoteButtonClicked()
	{
		if (curSelectedMember == null)
		{
			return null;
		}

		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_clicked", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);

		// Every further step runs in the dialog callback, which reads curSelectedMember at that
		// point, not at click time.
		GenericDialog.Inst.Confirm(
			ClubsText.GENERAL_CLUB_SUCCESS_TITLE,
			ClubsText.PROMOTE_MEMBER_CONFIRM,
			"Yes",
			"No",
			(confirmed) =>
			{
				if (confirmed)
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_yes", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);

					ClubsOperationManager.Inst.PromoteMember(
						curSelectedMember.userId,
						(club, error) =>
						{
							if (error != null)
							{
								// Known server codes are mapped to specific alert texts; other
								// codes keep the server's alert and are logged.
								if (error.code == GAENetworkError.NOT_FOUND)
								{
									error.alertMessage = ClubsText.CLUB_MEMBER_CLUB_MISMATCH;
								}
								else if (error.code == GAENetworkError.AUTH_FAIL)
								{
									error.alertMessage = ClubsText.CLUB_AUTH_FAIL_PROMOTE;
								}
								else if (error.code == GAENetworkError.INVALID_TARGET)
								{
									error.alertMessage = ClubsText.CLUB_PROMOTE_INVALID;
								}
								else if (error.code == GAENetworkError.CLUB_MEMBER_MIS)
								{
									error.alertMessage = ClubsText.CLUB_MEMBER_CLUB_MISMATCH;
								}
								else
								{
									TPL.Error("Promoting a member error " + error.message, TPL.Topic.CLUBS);
								}

								GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);

								TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_failed", curSelectedMember.userId, error.code, curSelectedMember.clubId);
							}
							else
							{
								// Promotion returns the updated club. The player keeps the manage
								// button only while ownerId is still the player, and re-selecting
								// the member rebuilds the tray for the new roles.
								curClub = club;
								manageButtonGO.SetActive(curClub.ownerId == PlayerData.GetPlayerData().userId);
								RefreshMemberRoleTag();
								OnMemberEntryClicked(curSelectedMember);

								GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.CLUB_PROMOTION_SUCCESS);

								TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_success", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);
							}
						}
					);
				}
				else
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "promote_no", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);
				}
			}
		);

		return null;
	}

	public CoroutineHandle OnKickButtonClicked()
	{
		if (curSelectedMember == null)
		{
			return null;
		}

		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_clicked", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);

		GenericDialog.Inst.Confirm(
			ClubsText.GENERAL_CLUB_SUCCESS_TITLE,
			ClubsText.KICK_MEMBER_CONFIRM,
			"Yes",
			"No",
			(confirmed) =>
			{
				if (confirmed)
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_yes", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);

					// The activity indicator covers the network call and is stopped first thing in
					// its callback, on success and on error.
					RalteroApplication.Instance.PlatformProvider.StartActivity();

					// The id is captured because OnMemberEntryClicked(null) on success clears
					// curSelectedMember before the success analytics are sent.
					string kickId = curSelectedMember.userId;
					ClubsOperationManager.Inst.KickMember(
						kickId,
						(members, error) =>
						{
							RalteroApplication.Instance.PlatformProvider.StopActivity();

							if (error != null)
							{
								if (error.code == GAENetworkError.NOT_FOUND)
								{
									error.alertMessage = ClubsText.CLUB_MEMBER_CLUB_MISMATCH;
								}
								else if (error.code == GAENetworkError.AUTH_FAIL)
								{
									error.alertMessage = ClubsText.CLUB_AUTH_FAIL_KICK;
								}
								else
								{
									TPL.Error("Kick a member error " + error.message, TPL.Topic.CLUBS);
								}

								GenericDialog.Inst.Alert(error.alertTitle, error.alertMessage);

								TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_failed", curSelectedMember.userId, error.code, curSelectedMember.clubId);
							}
							else
							{
								// Set no one selected.
								OnMemberEntryClicked(null);

								// A successful kick with no member list hides both this panel and
								// the club main screen instead of rebuilding the list.
								if (members == null)
								{
									Hide();
									ClubMainScreenController.SafeHide();
								}
								else
								{
									// Update member list UI.
									UpdateMemberList(members, curClub);

									GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.CLUB_KICK_SUCCESS);

									TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_success", kickId, string.Empty, curClub.clubId);
								}
							}
						});
				}
				else
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "kick_no", curSelectedMember.userId, string.Empty, curSelectedMember.clubId);
				}
			}
		);

		return null;
	}

	public CoroutineHandle OnOptionTabButtonClicked()
	{
		TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "tray_click", 
			curClub == null ? string.Empty : curClub.clubId,
			curSelectedMember == null ? string.Empty : curSelectedMember.userId);
			
		// The analytics event is sent before the toggle runs, so it records the tray click
		// whatever state results.
		return UpdateMgr.Inst.StartSequence(DoOptionTabButtonClicked());
	}

	public CoroutineHandle OnMemberEntryClicked(ClubMemberModel clubMember)
	{
		// null clears the selection and the detail panel. Any member selects it, and the panel is
		// filled by a sequence started through UpdateMemberInfoPanel.
		if (clubMember == null)
		{
			curSelectedMember = null;

			tapMemberOnLeftGO.SetActive(true);
			memberDataLoadingGO.SetActive(false);
			selectedMemberGroupGO.SetActive(false);
			HideMemberOptions();
		}
		else
		{
			curSelectedMember = clubMember;
			UpdateMemberInfoPanel();
		}

		return null;
	}

	public CoroutineHandle OnAvatarClicked()
	{
		if (curEntryUI != null)
		{
			curEntryUI.OnClickAvatar();
		}

		return null;
	}

	public void RefreshPlayerProfile()
	{
		// Only the player's own entry is updated; the loop stops at the first entry whose userId
		// matches.
		if (memberListUI == null)
		{
			return;
		}

		string playerId = PlayerData.GetPlayerData().userId;
		string playerPicId = PlayerData.GetPlayerData().picId;
		string playerFBId = PlayerData.GetPlayerData().facebookId;

		foreach (ClubMemberEntryUI clubMemberEntryUI in memberListUI)
		{
			ClubMemberEntryUI memberUI = clubMemberEntryUI;
			// There are two peices of UI within the member entry need profile picture.
			if (memberUI.clubMember.userId == playerId)
			{
				// The name can be different before and after changing the profile.
				memberUI.nameTextUI.text = PlayerData.GetPlayerData().playerName;

				// Runs when the portrait sprite is ready. It also updates the large portrait in
				// the detail panel when the player's entry is the one currently selected.
				Delegates.Action<Sprite> onPortraitFinished = spr =>
				{
					UserPortraitUIController.SetSpriteWithGO(
						memberUI.userPortraitGO,
						spr,
						playerPicId,
						withAnim: true,
						addStroke: false);

					if (curSelectedMember.userId == memberUI.clubMember.userId)
					{
						UserPortraitUIController.SetSpriteWithGO(
							selectedMemberPortraitGO,
							spr,
							playerPicId,
							withAnim: true,
							addStroke: false);
					}
				};

				// playerData.facebookId is not reliable.
				PortraitCollectionData.Inst.GetSpriteById(playerPicId, onPortraitFinished, fbId: playerFBId);
				break;
			}
		}
	}

	#endregion Event handlers


	private IEnumerator DoLeaveButtonClicked()
	{
		string playerId = PlayerData.GetPlayerData().userId;

		// Get the club again since they might change to server side owner by server operations while you are here.
		// We have to compare it from server side and client side.
		bool finishOrStopLeaveProcess = false;

		ClubsOperationManager.Inst.GetClubByUserId(playerId, (club, error) =>
		{
			if (error != null)
			{
				finishOrStopLeaveProcess = true;
				// NOT_FOUND means the player is no longer in any club, for example after leaving
				// on another device; it is shown as a successful leave that closes the screens.
				if (error.code != GAENetworkError.NOT_FOUND)
				{
					TPL.Error("Fetch club information for myself failed..." + PlayerData.GetPlayerData().userId + " " + error.ToString());
					GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG);
				}
				else
				{
					// In case the player has left club from other devices
					GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_SUCCESS_TITLE, ClubsText.LEAVE_SUCCESS_MSG, "OK", () =>
					{
						Hide();
						ClubMainScreenController.SafeHide();
					});
				}

				return;
			}

			TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_clicked", playerId, string.Empty, club.clubId, club.memberCount);

			// Localize here
			string localizedMsg = null;
			// Same API for owner of the club mentioned above.
			bool owner = (club.ownerId == playerId);
			// Only an owner of a club with more than one member gets the owner-specific message; a
			// sole owner sees the ordinary leave message.
			if (owner && club.memberCount > 1)
			{
				localizedMsg = ClubsText.OWNER_LEAVE_CONFIRM_MSG;
				TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_owner_dialog", playerId, string.Empty, club.clubId, club.memberCount);
			}
			else
			{
				localizedMsg = ClubsText.LEAVE_CONFIRM_MSG;
			}
			finishOrStopLeaveProcess = true;
			GenericDialog.Inst.Confirm(ClubsText.LEAVE_TITLE, localizedMsg, "YES", "NO", (result) =>
			{
				// If the network call is interupt until the query is done, the player has become owner.
				if ((result && club.ownerId != playerId) || (!result && owner && (club.memberCount > 1)) || (result && owner && (club.memberCount == 1)))
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_yes", curSelectedMember.userId, string.Empty, club.clubId, club.memberCount);

					ClubsOperationManager.Inst.LeaveClub((clubLeft, leaveError) =>
					{
						// NOT_FOUND counts as success, since the player is already out of the
						// club.
						if ((leaveError != null) && (leaveError.code != GAENetworkError.NOT_FOUND))
						{
							if (leaveError.code == GAENetworkError.SERVER_BUSY)
							{
								GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.SERVER_BUSY_MSG);
							}
							else
							{
								GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.UNKNOWN_ERROR_MSG);
								TPL.Error("Leave club : " + club.clubId + " userId : " + playerId + " " + leaveError.message, TPL.Topic.CLUBS);
							}

							TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_failed", playerId, leaveError.code, club.clubId, club.memberCount);
						}
						else
						{
							if (owner)
							{
								TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_owner_promote_auto", playerId, string.Empty, club.clubId, club.memberCount);
							}
							else
							{
								TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_success", playerId, string.Empty, club.clubId, club.memberCount);
							}

							// ClubhouseUIController will pop up club entry when OnLeftClub callback is triggered; so no need here.
						}
					});
				}
				else if (owner)
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_owner_promote_cancel", playerId, string.Empty, club.clubId, club.memberCount);
				}
				else
				{
					TripeaksAnalyticsV2.SendUIEvent("clubs_main_ui", "leave_no", playerId, string.Empty, club.clubId, club.memberCount);
				}
			});
		});

		while (!finishOrStopLeaveProcess)
		{
			yield return null;
		}
	}

	private IEnumerator DoOptionTabButtonClicked()
	{
		// With no club loaded the tray is forced shut, with the up chevron showing; otherwise the
		// tray and both chevrons flip together.
		if (curClub == null)
		{
			optionButtonGroupGO.SetActive(false);
			optionTabChevronUpGO.SetActive(true);
			optionTabChevronDownGO.SetActive(false);
		}
		else
		{
			optionButtonGroupGO.SetActive(!optionButtonGroupGO.activeSelf);
			optionTabChevronUpGO.SetActive(!optionTabChevronUpGO.activeSelf);
			optionTabChevronDownGO.SetActive(!optionTabChevronDownGO.activeSelf);
		}
		yield return null;
	}

	private void UpdateMemberList(ClubMemberModel[] members, ClubModel club)
	{
		// null means clear. All entry objects are destroyed and the array dropped, and no scroll
		// happens.
		if (members == null)
		{
			if (memberListUI != null)
			{
				foreach (var memberUI in memberListUI)
				{
					Destroy(memberUI.gameObject);
				}
				memberListUI = null;
			}
			return;
		}

		if (ClubMemberEntryUIPrefab == null)
		{
			return;
		}

		// Sorts the caller's array in place by ClubMemberSortCompare, so index i is the member's
		// rank minus one.
		System.Array.Sort(members, ClubMemberSortCompare);

		// Existing entries are reused by index. Example: 5 entries and 3 members destroys entries
		// 3 and 4 and keeps the first 3; 3 entries and 5 members copies them into a 5 slot array
		// whose last two slots are created below.
		int count = members.Length;
		if (memberListUI == null)
		{
			memberListUI = new ClubMemberEntryUI[count];
		}
		// Destroy redundant members.
		else if (memberListUI.Length > count)
		{
			for (int i = count; i < memberListUI.Length; ++i)
			{
				Destroy(memberListUI[i].gameObject);
			}
			memberListUI = memberListUI.Sublist(0, count);
		}
		// Expand the array if less.
		else if (memberListUI.Length < count)
		{
			ClubMemberEntryUI[] newArray = new ClubMemberEntryUI[count];
			System.Array.Copy(memberListUI, newArray, memberListUI.Length);
			memberListUI = newArray;
		}
		int selectedIndex = 0;
		string playerId = PlayerData.GetPlayerData().userId;
		for (int i = 0; i < members.Length; ++i)
		{
			if (memberListUI[i] == null)
			{
				// After parenting, z is zeroed and scale reset to one, so the entry lies flat in
				// the list whatever the parent's transform.
				GameObject newEntry = UnityEngine.Object.Instantiate(ClubMemberEntryUIPrefab);
				newEntry.transform.SetParent(memberListRootNode);
				Vector3 localVector = newEntry.transform.localPosition;
				newEntry.transform.localPosition = new Vector3(localVector.x, localVector.y, 0);
				newEntry.transform.localScale = Vector3.one;
				memberListUI[i] = newEntry.GetComponent<ClubMemberEntryUI>();
				if (memberListUI[i] == null)
				{
					TPL.Error("Instantiate member list error!", TPL.Topic.CLUBS);
				}
			}
			// Remembers the player's position for the scroll below; if the player is absent it
			// stays 0, the top.
			if (members[i].userId == playerId)
			{
				selectedIndex = i;
			}
			if (memberListUI[i] != null)
			{
				ClubMemberModel member = members[i];
				// Rank is 1-based; the first entry also hides its connector.
				memberListUI[i].SetClubMember(member, club, i + 1);
				if (i == 0)
				{
					memberListUI[i].HideConnector();
				}
			}
		}
		// Scroll to the player entry.
		UpdateMgr.Inst.StartSequence(DoScrollToMember(selectedIndex));
	}

	// Scroll to the selected entry, wait for 2 frames for entries' layout activated.
	private IEnumerator DoScrollToMember(int index)
	{
		// The two frames let the new entries' layout settle before the scroll position is set.
		yield return null;
		yield return null;

		if (scrollRect == null)
		{
			yield break;
		}

		// 1 is the top of the view and 0 the bottom. Index 0 is checked first, so a one-entry list
		// scrolls to the top.
		float verNormalizedPos = 1f;
		// On top entry.
		if (index == 0)
		{
			verNormalizedPos = 1f;
		}
		// Bottom entry.
		else if (index == memberListUI.Length - 1)
		{
			verNormalizedPos = 0f;
		}
		// In the middle.
		else
		{
			// Linear between the two ends. Example: 5 entries and index 2 gives 1 - 2/4 = 0.5.
			verNormalizedPos = 1f - (float)index / (float)(memberListUI.Length - 1f);
		}

		scrollRect.verticalNormalizedPosition = verNormalizedPos;
	}

	private CoroutineHandle UpdateMemberInfoPanel()
	{
		return UpdateMgr.Inst.StartSequence(DoUpdateMemberInfoPanel());
	}

	private IEnumerator DoUpdateMemberInfoPanel()
	{
		curEntryUI = null;

		if (curSelectedMember == null)
		{
			yield break;
		}

		string playerId = PlayerData.GetPlayerData().userId;

		if (selectedMemberGroupGO == null)
		{
			yield break;
		}

		tapMemberOnLeftGO.SetActive(false);
		selectedMemberGroupGO.SetActive(true);
		// A loading text shows until the asynchronous star count arrives.
		selectedMemberStarCountUI.text = Text.Inst.TranslateIfContains("socialui_loading");

		foreach (ClubMemberEntryUI ump in memberListUI)
		{
			// Every entry other than the selected one is drawn as unselected, so at most one stays
			// highlighted.
			if (ump.clubMember != curSelectedMember)
			{
				ump.SetSelectedState(false);
			}
			else
			{
				curEntryUI = ump;
				ump.SetSelectedState(true);

				selectedMemberSinceTextUI.text = TimeUtils.GetAbbreviatedMonthYear(TimeUtils.GetDateTimeFromString(curSelectedMember.joinTime));
				selectedMemberLifetimeContriTextUI.text = curSelectedMember.lifetimeContribution.ToString("N0");
				selectedMemberCoinContriTextUI.text = curSelectedMember.coinContribution.ToString("N0");
				selectedMemberTributeContriTextUI.text = curSelectedMember.tributeContribution.ToString("N0");

				// Update helping perk.
				if(ClubPerksCfgManager.Inst.CurrentEvent != null)
				{
					helpingPerkGo.SetActive(true);
					
					// The member's chosen perk is used unless the perk list marks it complete; a
					// missing or completed perk falls back to DefaultHelpPerkId.
					string curHelpId = curSelectedMember.helpPerkId;
					ClubPerksModel perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();

					if (perks != null && curHelpId != null)
					{
						foreach (var p in perks.perksInfo)
						{
							if (p.perkId == curHelpId)
							{
								if (p.IsComplete)
								{
									curHelpId = null;
								}

								break;
							}
						}
					}
					if (curHelpId == null)
					{
						curHelpId = perks == null ? null : perks.DefaultHelpPerkId;
					}
					
					if (curHelpId == null)
					{
						helpingPerkImgUI.sprite = PerkNumeralData.Inst.FindSprite(string.Empty);
					}
					else
					{
						var curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
						// The numeral is the perk's 1-based position in the current event.
						// Example: perkIds [a, b, c] with help id b gives "2". A sprite from the
						// perk model replaces it when one is found; an id not in the event leaves
						// the previous sprite.
						for (int i = 0; i < curEvent.perkIds.Length; ++i)
						{
							if (curEvent.perkIds[i] == curHelpId)
							{
								helpingPerkImgUI.sprite = PerkNumeralData.Inst.FindSprite((i + 1).ToString());

								if (perks != null)
								{
									PerkModel perkModel = perks.GetPerkModelById(curHelpId);
									
									Sprite perkSprite = PerkNumeralData.Inst.FindSprite(perkModel);
									
									if (perkSprite != null)
									{
										helpingPerkImgUI.sprite = perkSprite;
									}									
								}
								break;
							}
						}
					}
				}
				else
				{
					helpingPerkGo.SetActive(false);
				}

				PlayerInfoUtil.GetPlayerStarCount(curSelectedMember.userId, (starCount) =>
				{
					// Unity's overload makes this true once the controller is destroyed, so a late
					// reply is dropped.
					if (this == false)
					{
						return;
					}
					selectedMemberStarCountUI.text = starCount.ToString();
				}, 5f);
			}
		}

		// The tray starts closed with every action hidden; the checks below turn on only the
		// allowed ones.
		HideMemberOptions();

		// Check if the entry is the player and don't show options if it's the player.
		// Check if the player is the owner, so far there will be at least one member, the player will not be null.
		if (playerId == curClub.ownerId)
		{
			optionButtonGO.SetActive(true);
			// The player can't kick or promote his own.
			if (curSelectedMember.userId != playerId)
			{
				promoteButtonGO.SetActive(true);
				kickButtonGO.SetActive(true);
			}
			else
			{
				leaveButtonGO.SetActive(true);
			}
		}
		// Check if the entry is the entry of the player.
		else if (curSelectedMember.userId == playerId)
		{
			optionButtonGO.SetActive(true);
			leaveButtonGO.SetActive(true);
		}

		manageButtonGO.SetActive(playerId == curClub.ownerId);
		// With defaultOpenMemberTray set, selecting someone other than the player opens the tray:
		// the toggle flips the closed state just set, and curClub is already known to be non-null
		// here.
		if (ClubsCfg.Inst.defaultOpenMemberTray && playerId != curSelectedMember.userId)
		{
			UpdateMgr.Inst.StartSequence(DoOptionTabButtonClicked());
		}
	}

	/// <summary>
	/// Role tags are redrawn from curClub, for example after a promotion changes the owner.
	/// </summary>
	void RefreshMemberRoleTag()
	{
		foreach (var memberEntry in memberListUI)
		{
			memberEntry.RefreshRoleTag(curClub);
		}
	}

	// From the highest to lowest
	private static int ClubMemberSortCompare(ClubMemberModel member1, ClubMemberModel member2)
	{
		// Members are ordered by coin plus tribute contribution, highest first. Ties go to the
		// newer lastUpdate. If member1's date doesn't parse, member1 sorts first; otherwise, if
		// member2's doesn't parse, member2 sorts first.
		long trophy1 = member1.coinContribution + member1.tributeContribution;
		long trophy2 = member2.coinContribution + member2.tributeContribution;
		if (trophy1 > trophy2)
		{
			return -1;
		}
		if (trophy1 < trophy2)
		{
			return 1;
		}
		System.DateTime update1; 
		if (!System.DateTime.TryParse(member1.lastUpdate, out update1))
		{
			return -1;
		}
		System.DateTime update2;
		if (!System.DateTime.TryParse(member2.lastUpdate, out update2))
		{
			return 1;
		}
		return -update1.CompareTo(update2);
	}

	private void HideMemberOptions()
	{
		optionButtonGroupGO.SetActive(false);
		optionButtonGO.SetActive(false);
		optionTabChevronUpGO.SetActive(true);
		optionTabChevronDownGO.SetActive(false);
		// The mute button is hidden here, and DoUpdateMemberInfoPanel turns it back on in no case.
		muteButtonGO.SetActive(false);

		promoteButtonGO.SetActive(false);
		kickButtonGO.SetActive(false);
		leaveButtonGO.SetActive(false);
	}

	/// <summary>
	/// Set on the controller before hiding to choose what OnDidStartHide restores; showMainScreen
	/// defaults to true.
	/// </summary>
	public class HideCfg
	{
		public bool showMainScreen = true;
	}

}
