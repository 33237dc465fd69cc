/*
 * Drives the player profile panel, which has three layouts: the local player's settings menu, the
 * local player's own profile, and another player's profile chosen through a ProfileShowCfg. On
 * each show, OnDidStartShow clears the widgets and starts independent async lookups for portrait,
 * name, club and progress. Each lookup fills its own widget when its callback arrives, and checks
 * that the component still exists first. RefreshButtons then picks which groups and buttons are
 * visible, and the social button's mode is worked out from two club lookups. On hide, the picture
 * and name captured at show time are compared with the current player data to decide whether to
 * post changes and refresh other views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Raltero;
using Ixviro.V1_1;
using Raltero.Api;
using UnityEngine.UI;
using MiniJSON;
using System.Collections;
using System.Text;

public class RalteroMenuUIController : UIBaseController
{
	/// <summary>
	/// Single live instance. Awake sets it and OnDestroy clears it. The static loaders hand it to
	/// their actions, and IsShowing reads it.
	/// </summary>
	public static RalteroMenuUIController Inst;

	public InputField nameInputField;
	public UnityEngine.UI.Text clubNameTextUI;
	public UnityEngine.UI.Text progressTextUI;
	public Image clubImgUI;
	public UnityEngine.UI.Text starCountTextUI;
	public UnityEngine.UI.Text redStarCountTextUI;
	public UnityEngine.UI.Text socialBtnTextUI;

	public BetterButton exitBtn;
	public BetterButton soundBtn;
	public BetterButton socialBtn;

	public GameObject editNameGO;
	public GameObject soundOnGO;
	public GameObject soundOffGO;

	public BetterButton fbBtn;
	public UnityEngine.UI.Text fbTextUI;

	public GameObject optionGrp;
	public GameObject socialGrp;

	public GameObject protraitBtnRoot;
	public GameObject clubBtnRoot;

    public BetterButton portraitBtn;
    public GameObject portraitNotifyGO;
	public UnityEngine.UI.Text portraitBtnText;

    /// <summary>
    /// Club of the profile being shown. Only a successful club lookup in SetPlayerClubInfo sets it,
    /// and Clear resets it on every show. OnClubInspectionButtonClicked shows an error instead of
    /// opening club info while it is null.
    /// </summary>
    public ClubModel m_Club;

	/// <summary>
	/// Chooses the layout. RALTERO_MENU shows the option group and the debug menu button,
	/// MY_PROFILE shows only the editable name and portrait, and OTHER_PROFILE shows the social
	/// group and the club action button.
	/// </summary>
	public enum ProfileType
	{
		RALTERO_MENU,
		MY_PROFILE,
		OTHER_PROFILE
	};

	/// <summary>
	/// Filled in by whoever opens the panel, before it shows. The constructor leaves
	/// sortingLayerName null and sortingOrder 0, and the canvas keeps its own sorting unless a
	/// non-empty layer name is set afterwards.
	/// </summary>
	public class ProfileShowCfg
	{
		public string fbId;
		public string userId;
		public string suggestedName;
		public ProfileType profileType;
        public string sortingLayerName;
        public int sortingOrder;

		public ProfileShowCfg(string fbId_, string userId_, string suggestedName_, ProfileType profileType_)
		{
			fbId = fbId_;
			userId = userId_;
			suggestedName = suggestedName_;
			profileType = profileType_;
		}
	}

	/// <summary>
	/// A null value is handled like RALTERO_MENU in both OnDidStartShow and RefreshButtons.
	/// </summary>
	public ProfileShowCfg profileShowCfg = null;

	/// <summary>
	/// Hands the instance to the action through PrefabInstance.UseType, which is given a getter for
	/// Inst. The two flags are passed through unchanged.
	/// </summary>
	public static void LoadAndCall(Delegates.Action<RalteroMenuUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		PrefabInstance.UseType<RalteroMenuUIController>(
			() => { return Inst; }, 
			() => { action(Inst); }, 
			callOnFailure, 
			activityIndicator);
	}

    /// <summary>
    /// Coroutine version of LoadAndCall. The failure flag passed to UseType is always true. The
    /// caller's callOnFailure is instead checked inside the callback, so the action runs only when
    /// Inst exists or the caller asked for it. The coroutine's last yielded value is the action's
    /// CoroutineHandle, or null when the action was skipped.
    /// </summary>
    public static System.Collections.IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, RalteroMenuUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;
        PrefabInstance.UseType<RalteroMenuUIController>(
            () => { return Inst; },
            () =>
            {
                loaded = true;
                if (Inst || callOnFailure)
                {
                    result = action(Inst);
                }
            },
            true,
            activityIndicator);

        // Waits one frame at a time until the UseType callback has run. The result is not yielded
        // before that point.
        while (loaded == false)
        {
            yield return null;
        }

        yield return result;
    }

    /// <summary>
    /// Keeps the first controller as Inst. A later duplicate is logged as an error and removed.
    /// </summary>
    protected new void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
            TPL.Error("Duplicated Raltero menu ui controller!");
        }
    }

    /// <summary>
    /// Subscribes to portrait changes made elsewhere, such as in the portrait collection, so the
    /// portrait here is redrawn through OnSetPortrait. OnDestroy removes the handler.
    /// </summary>
    private void OnEnable()
    {
        PortraitCollectionTracker.OnSetPortrait += this.OnSetPortrait;
    }

    private void OnDestroy()
    {
        PortraitCollectionTracker.OnSetPortrait -= this.OnSetPortrait;
        if (Inst == this)
        {
            Inst = null;
        }
    }

    private Canvas selfCanvas;
    /// <summary>
    /// Caches the canvas. OnDidStartShow uses it for the sorting override and
    /// OnClubInspectionButtonClicked uses it to stack club info above this panel. The canvas is
    /// also bound to the main camera here.
    /// </summary>
    protected new void Start()
    {
        selfCanvas = GetComponent<Canvas>();
        if (selfCanvas != null)
        {
            selfCanvas.worldCamera = Camera.main;
        }
    }

    /// <summary>
    /// Blanks every async-filled widget before new lookups start, so values from the previous
    /// profile never show while requests are pending. A failed lookup leaves its widget in this
    /// blank state.
    /// </summary>
    private void Clear()
    {
        clubNameTextUI.text = string.Empty;
        starCountTextUI.text = string.Empty;
        redStarCountTextUI.text = string.Empty;
        progressTextUI.text = string.Empty;
        // Uses the sprite ClubIconData returns for a null icon id. The club button stays hidden
        // until a club lookup succeeds.
        clubImgUI.sprite = ClubIconData.Inst.FindSprite(null);
        m_Club = null;
        clubBtnRoot.SetActive(false);
        portraitNotifyGO.SetActive(false);
    }

    /// <summary>
    /// Runs on every show. Clear happens first so stale data never mixes with new results. The
    /// layout branch then starts the async lookups, and RefreshButtons runs after the switch so the
    /// buttons match the chosen layout.
    /// </summary>
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
		Clear();
		// The portrait root stays hidden during the show transition, and OnDidFinishShow turns it
		// back on. Portrait callbacks that arrive early still set its sprite.
		protraitBtnRoot.SetActive(false);

		if (profileShowCfg == null)
		{
			ShowMyInfo();
            TriPeaksDebug.Inst.ShowDebugMenuButton();
		}
		else
		{
			switch (profileShowCfg.profileType)
			{
				case ProfileType.RALTERO_MENU:
					{
						ShowMyInfo();
                        TriPeaksDebug.Inst.ShowDebugMenuButton();
					}
					break;

				case ProfileType.MY_PROFILE:
					{
						ShowMyInfo();
					}
					break;

				case ProfileType.OTHER_PROFILE:
					{
						ShowOtherProfile();
					}
					break;
			}

            // The sorting override needs both a non-empty layer name and a cached canvas. When
            // either is missing, the canvas keeps its previous sorting.
            if (!string.IsNullOrEmpty(profileShowCfg.sortingLayerName) && selfCanvas != null)
            {
                selfCanvas.sortingLayerName = profileShowCfg.sortingLayerName;
                selfCanvas.sortingOrder = profileShowCfg.sortingOrder;
            }
		}

		RefreshButtons();
        // Snapshot of the local player's picture and name at show time. OnDidFinishHide compares
        // against it to decide whether the clubhouse profile needs refreshing.
        myPrevPicId = PlayerData.GetPlayerData().picId;
        myPrevName = PlayerData.GetPlayerData().playerName;
	}

	/// <summary>
	/// Starts four independent requests for the other player: portrait, name, club and progress.
	/// Each one finishes in its own callback, in no fixed order, so widgets fill in one by one.
	/// </summary>
	private void ShowOtherProfile()
	{
		if (profileShowCfg == null)
		{
			return;
		}

		// A placeholder that stays until SetPlayerName's callback replaces it.
		nameInputField.text = Text.Inst.TranslateIfContains("socialui_loading");

		SetOtherPlayerPic(profileShowCfg.userId, profileShowCfg.fbId);
		SetPlayerName(profileShowCfg.userId, profileShowCfg.fbId);
		SetPlayerClubInfo(profileShowCfg.userId, profileShowCfg.fbId);
		SetOtherProgress(profileShowCfg.userId, profileShowCfg.fbId);
	}

	/// <summary>
	/// Reads the local PlayerData and fills the widgets. The name is set at once and set again when
	/// the name lookup returns, and progress is computed without any request.
	/// </summary>
	private void ShowMyInfo()
	{
		PlayerData playerDataRef = PlayerData.GetPlayerData();
		nameInputField.text = playerDataRef.playerName;

		SetPlayerPic(playerDataRef.picId, playerDataRef.facebookId);
		SetPlayerName(playerDataRef.userId, playerDataRef.facebookId);
		// Passes a null Facebook id, so only the user id branch of SetPlayerClubInfo can run for
		// the local player.
		SetPlayerClubInfo(playerDataRef.userId, null);
		SetMyProgress();

        // Turns on the notification badge while the new-portrait flag is set. Opening the portrait
        // collection in DoOnClickPortraitButton turns the badge off.
        if (FlagInventory.Inst.GetBool(PortraitCollectionData.KEY_NEW_PORTRAIT, false))
        {
            portraitNotifyGO.SetActive(true);
        }
	}

    /// <summary>
    /// Picture id of the other player from the last lookup. DoOnClickPortraitButton passes it to
    /// the portrait collection. It stays null until a lookup succeeds.
    /// </summary>
    string otherPlayerPicId;
	/// <summary>
	/// A user id takes priority and is looked up by player id. Only when it is empty does the
	/// method fall back to the Facebook friends list. With both ids empty nothing is requested and
	/// the portrait keeps its previous sprite.
	/// </summary>
	private void SetOtherPlayerPic(string otherUserId, string fbId)
	{
		if (string.IsNullOrEmpty(otherUserId) == false)
		{
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetInfoByPlayerId(
			otherUserId,
			(pModel) =>
			{
				// Unity's overloaded bool on a destroyed component is false. This stops the
				// callback from touching widgets after the panel is gone.
				if (!this)
				{
					return;
				}

				if (pModel == null)
				{
					return;
				}

				string picId = pModel.picId;

                otherPlayerPicId = pModel.picId;

				PortraitCollectionData.Inst.GetSpriteById(
					picId,
					(Sprite sprite_) =>
					{
                        if (!this)
                        {
                            return;
                        }

						UserPortraitUIController.SetSpriteWithGO(protraitBtnRoot, sprite_, picId, withAnim: false, isRaycast: true);
					},
                    fbId);

			}));
		}
		else if (string.IsNullOrEmpty(fbId) == false)
		{
            // A friend found by Facebook id may be missing from the map or may map to null. In
            // either case picId stays null and is still passed to GetSpriteById together with the
            // Facebook id.
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((friendsInfo) =>
			{
				if (!this)
				{
					return;
				}

				//player id null case~ should be fb friend
				string picId = null;

				if (friendsInfo != null && friendsInfo.ContainsKey(fbId) && friendsInfo[fbId] != null)
				{
					picId = friendsInfo[fbId].picId;
				}

				otherPlayerPicId = picId;

				PortraitCollectionData.Inst.GetSpriteById(
					picId,
					(Sprite sprite_) =>
					{
                        if (!this)
                        {
                            return;
                        }

						UserPortraitUIController.SetSpriteWithGO(protraitBtnRoot, sprite_, picId, withAnim: false, isRaycast: true);
					},
                    fbId);
			}, fbId, false));
		}
	}

    /// <summary>
    /// Called for every portrait change event. It always redraws with the local player's Facebook
    /// id, whatever layout is showing.
    /// </summary>
    private void OnSetPortrait(string picId)
	{
        SetPlayerPic(picId, PlayerData.GetPlayerData().facebookId);
	}

    /// <summary>
    /// Loads the sprite asynchronously and writes it into the portrait root without animation and
    /// with raycasts enabled, so the portrait stays clickable.
    /// </summary>
    private void SetPlayerPic(string picId, string fbId)
    {
        PortraitCollectionData.Inst.GetSpriteById(
            picId,
            (Sprite sprite_) =>
            {
                if (!this)
                {
                    return;
                }

                UserPortraitUIController.SetSpriteWithGO(protraitBtnRoot, sprite_, picId, withAnim: false, isRaycast: true);
            },
            fbId);
    }

	/// <summary>
	/// True while a name request is pending. OnPlayerNameEditButtonClicked ignores clicks during
	/// that time, so an edit cannot begin on the placeholder text.
	/// </summary>
	private bool fetchingPlayerName = false;
	private void SetPlayerName(string userId, string fbId)
	{
		fetchingPlayerName = true;
		ProfilePageData.Inst.GetPlayerName((string name_) =>
		{
			fetchingPlayerName = false;

			// The flag is cleared before this check, so a missing input field still unblocks
			// editing.
			if (nameInputField == null)
			{
				return;
			}

			nameInputField.text = name_;
		}, fbId, userId);
	}


	/// <summary>
	/// The user id path asks for the club directly. The Facebook path first resolves the friend's
	/// model and then asks with its uuid. On success both paths store m_Club, the club name and the
	/// icon. Errors are ignored, which leaves Clear's blank state.
	/// </summary>
	private void SetPlayerClubInfo(string userId, string fbId)
	{
		if (string.IsNullOrEmpty(userId) == false)
		{
            ClubsOperationManager.Inst.GetClubByUserId(
			userId, (ClubModel club_, ClubsOperationError error_) =>
			{
                if (clubNameTextUI == null)
				{
					return;
				}

                if(error_ == null)
                {
                    //Success, display club name
                    m_Club = club_;
                    clubNameTextUI.text = club_.name;
                    clubImgUI.sprite = ClubIconData.Inst.FindSprite(club_.iconId);

                    // The club button is shown only when neither ClubInfoUIController nor
                    // ClubhouseUIV2Controller has an instance. This prevents opening club info
                    // from a profile that was itself opened from a club screen.
                    if (ClubInfoUIController.Inst == null)
                    {
                        if (ClubhouseUIV2Controller.Inst == null)
                        {
                            clubBtnRoot.SetActive(true);
                        }
                    }
                }
			});
		}
		else if (string.IsNullOrEmpty(fbId) == false)
		{
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((friendsInfo) =>
			{
				if (!this)
				{
					return;
				}

				if (friendsInfo != null && friendsInfo.ContainsKey(fbId))
				{
					PlayerModel friendPlayerModel = friendsInfo[fbId];

					if (friendPlayerModel != null)
					{
						ClubsOperationManager.Inst.GetClubByUserId(
                            friendPlayerModel.uuid, (ClubModel club__, ClubsOperationError error__) =>
                        {
                            if (clubNameTextUI == null)
                            {
                                return;
                            }

                            if(error__ == null)
                            {
                                //Success, display club name
                                m_Club = club__;
                                clubNameTextUI.text = club__.name;
                                clubImgUI.sprite = ClubIconData.Inst.FindSprite(club__.iconId);

                                if (ClubInfoUIController.Inst == null)
                                {
                                    if (ClubhouseUIV2Controller.Inst == null)
                                    {
                                        clubBtnRoot.SetActive(true);
                                    }
                                }
                            }
                        });
					}
				}
			}, fbId, false));
		}
	}

	/// <summary>
	/// Gold stars come from PlayerInfoUtil and red stars from the current leaderboard event, with
	/// "0" when there is no event model. The progress line names the latest island and its level.
	/// </summary>
	private void SetMyProgress()
	{
		starCountTextUI.text = PlayerInfoUtil.GetGoldStarCount().ToString();
        LeaderboardEventPlayerData eventModel = LeaderboardEventPlayerDB.Inst.savedData.GetOrCreateCurrentEventPlayerData();
        if (eventModel != null)
        {
            redStarCountTextUI.text = (eventModel.score).ToString();
        }
        else
        {
            redStarCountTextUI.text = "0";
        }

        // Priority order: the seas track, then the skies track, then the main track. A track
        // counts only once its level number is above 1. Example: seas at level 1 and skies at
        // level 4 gives "<skies island> - Level 4".
        IslandManager.IslandInfo tikISeasLatestIslandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.TIKISEAS_TRACK_ID);
        IslandManager.IslandInfo tikISkiesLatestIslandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.TIKISKIES_TRACK_ID);
        if (tikISeasLatestIslandInfo != null && tikISeasLatestIslandInfo.CurrentLevelNum > 1)
        {
            progressTextUI.text = string.Format("{0} - Level {1}", tikISeasLatestIslandInfo.islandName, tikISeasLatestIslandInfo.CurrentLevelNum);
        }
        else if (tikISkiesLatestIslandInfo != null && tikISkiesLatestIslandInfo.CurrentLevelNum > 1)
        {
            progressTextUI.text = string.Format("{0} - Level {1}", tikISkiesLatestIslandInfo.islandName, tikISkiesLatestIslandInfo.CurrentLevelNum);
        }
        else
        {
            // Without main-track info an error alert is shown and the progress text is cleared,
            // and the method stops there. The star counts set above are kept.
            IslandManager.IslandInfo tikIsLatestIslandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
            if (tikIsLatestIslandInfo == null)
            {
                GenericDialog.Inst.Alert("Error", "Sorry, can't load your progress data, please try again!", "OK", null, DialogType.ALERT);
                progressTextUI.text = null;
                return;
            }

            //player played bootcamp, tiki, are not unlocking the island capable of tiki island story yet
            if (tikIsLatestIslandInfo.CurrentLevelNum <= 1)
            {
                progressTextUI.text = string.Format("{0} - Level {1}", tikIsLatestIslandInfo.islandName, 1);
            }
            else
            {
                progressTextUI.text = string.Format("{0} - Level {1}", tikIsLatestIslandInfo.islandName, tikIsLatestIslandInfo.CurrentLevelNum);
            }
        }
	}

	/// <summary>
	/// Progress for another player, taken from their PlayerModel and resolved by user id first,
	/// then by Facebook friend id. The island comes from the model's latest island info, and the
	/// level is the highest unlocked level on that island's track. When the track is missing, the
	/// progress text stays blank.
	/// </summary>
	private void SetOtherProgress(string otherUserId, string otherFbId)
	{
		if (string.IsNullOrEmpty(otherUserId) == false)
		{
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetInfoByPlayerId(
			otherUserId,
			(pModel) =>
			{
				if (!this)
				{
					return;
				}

				if (pModel == null)
				{
					return;
				}


				IslandManager.IslandInfo islandInfoKeySuper = IslandManager.Inst.GetLatestIslandInfo(pModel);
				if (islandInfoKeySuper == null)
				{
					GenericDialog.Inst.Alert("Error", "Sorry, can't load your progress data, please try again!", "OK", null, DialogType.ALERT);
					progressTextUI.text = null;
				}
				else
				{
					PlayerModelLevelTrack ppModelLevelTrack = pModel.GetTrackById(islandInfoKeySuper.trackID);

					if (ppModelLevelTrack != null)
					{
						// Level numbers of 1 or less are displayed as Level 1, the same way as in
						// SetMyProgress.
						int highestLevel = PlayerData.GetHighestLevel(ppModelLevelTrack.unlocked);

						//player played bootcamp, tiki, are not unlocking the island capable of tiki island story yet
						if (highestLevel <= 1)
						{
							progressTextUI.text = string.Format("{0} - Level {1}", islandInfoKeySuper.islandName, 1);
						}
						else
						{
							progressTextUI.text = string.Format("{0} - Level {1}", islandInfoKeySuper.islandName, highestLevel);
						}
					}
				}

				// Star counts are set even when the island lookup failed. The red stars are then
				// fetched again from the leaderboard server in a nested request.
				starCountTextUI.text = PlayerInfoUtil.GetGoldStarCount(pModel).ToString();
				// Without a leaderboard event id, red stars show "0" straight away. With one, they
				// show the server's event points, or "0" when the server returns no player.
				if (pModel.leaderboardEventId != null)
				{
					LeaderboardNetwork.GetPlayer(pModel.leaderboardEventId, pModel.uuid, (LeaderboardServerPlayer serverPlayer) =>
					{
						if (!this)
						{
							return;
						}

						if (serverPlayer != null)
						{
							redStarCountTextUI.text = serverPlayer.eventPoints.ToString();
						}
						else
						{
							redStarCountTextUI.text = "0";
						}
					});
				}
				else
				{
					redStarCountTextUI.text = "0";
				}

			}));
		}
		else if (string.IsNullOrEmpty(otherFbId) == false)
		{
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((friendsInfo) =>
			{
				if (!this)
				{
					return;
				}

				if (friendsInfo != null && friendsInfo.ContainsKey(otherFbId))
				{
					PlayerModel friendPlayerModel = friendsInfo[otherFbId];

					// A null friend model returns before the stars are written, so all three
					// fields stay blank in that case.
					if (friendPlayerModel == null)
					{
						return;
					}

					IslandManager.IslandInfo islandInfoKeySuper = IslandManager.Inst.GetLatestIslandInfo(friendPlayerModel);
					if (islandInfoKeySuper == null)
					{
						GenericDialog.Inst.Alert("Error", "Sorry, can't load your progress data, please try again!", "OK", null, DialogType.ALERT);
						progressTextUI.text = null;
					}
					else
					{
						PlayerModelLevelTrack ppModelLevelTrack = friendPlayerModel.GetTrackById(islandInfoKeySuper.trackID);

						if (ppModelLevelTrack != null)
						{
							int highestLevel = PlayerData.GetHighestLevel(ppModelLevelTrack.unlocked);

							//player played bootcamp, tiki, are not unlocking the island capable of tiki island story yet
							if (highestLevel <= 1)
							{
								progressTextUI.text = string.Format("{0} - Level {1}", islandInfoKeySuper.islandName, 1);
							}
							else
							{
								progressTextUI.text = string.Format("{0} - Level {1}", islandInfoKeySuper.islandName, highestLevel);
							}
						}
					}

					starCountTextUI.text = PlayerInfoUtil.GetGoldStarCount(friendPlayerModel).ToString();
					if (friendPlayerModel.leaderboardEventId != null)
					{
						LeaderboardNetwork.GetPlayer(friendPlayerModel.leaderboardEventId, friendPlayerModel.uuid, (LeaderboardServerPlayer serverPlayer) =>
						{
							if (!this)
							{
								return;
							}

							if (serverPlayer != null)
							{
								redStarCountTextUI.text = serverPlayer.eventPoints.ToString();
							}
							else
							{
								redStarCountTextUI.text = "0";
							}
						});
					}
					else
					{
						redStarCountTextUI.text = "0";
					}
				}

			}, otherFbId, false));
		}
	}

    /// <summary>
    /// originalPicId is taken when the show finishes and decides whether a picture change is posted
    /// on hide. myPrevPicId and myPrevName are taken when the show starts and decide whether the
    /// clubhouse profile is refreshed.
    /// </summary>
    private string originalPicId;
    private string myPrevPicId;
    private string myPrevName;

    /// <summary>
    /// Sends the show analytics event, captures the picture id the player starts with, and reveals
    /// the portrait root that OnDidStartShow hid.
    /// </summary>
    protected override void OnDidFinishShow()
    {
		base.OnDidFinishShow();
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "show", "HomeButton");

        originalPicId = PlayerData.GetPlayerData().picId;
        protraitBtnRoot.SetActive(true);
    }

    /// <summary>
    /// Hides the debug menu button that the RALTERO_MENU layout showed.
    /// </summary>
    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();
        TriPeaksDebug.Inst.HideDebugMenuButton();
    }

    /// <summary>
    /// Runs after the panel is hidden. A changed picture is posted to the server once, together
    /// with an analytics event holding the old and new ids. Home screen and clubhouse views are
    /// then told to redraw the local player's name and picture.
    /// </summary>
    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "hide");

        // A name change is not posted here. CheckNameChangeCount posts it when the purchase goes
        // through.
        if (originalPicId != PlayerData.GetPlayerData().picId)
        {
            PlayerNetwork.Inst.Post(null);
			TripeaksAnalyticsV2.SendUIEvent("player_profile", "change_pic", originalPicId, PlayerData.GetPlayerData().picId);
        }

        TriPeaks triPeaks = TriPeaks.Inst;
        if (triPeaks != null)
        {
			//Update Name & Pic on leaderboard entries if they exist... on home item
			triPeaks.playerInfo.UpdateFacebookInfo();
			triPeaks.leaderboardRankView.UpdateCurrentPlayerRank();
        }

        // The clubhouse profile refreshes only when the picture or the name differs from the
        // snapshot taken in OnDidStartShow.
        if (ClubhouseUIV2Controller.Inst != null)
        {
            if(myPrevPicId != PlayerData.GetPlayerData().picId ||
                myPrevName != PlayerData.GetPlayerData().playerName)
            {
                //Update Name & Pic on player profile to player ourselves!
                ClubhouseUIV2Controller.Inst.RefreshPlayerProfile();
            }
        }
    }

    #region Click Event Handler

    /// <summary>
    /// Opens club info for m_Club and then hides this panel. The returned handle is always null, so
    /// callers cannot wait on the transition.
    /// </summary>
    public CoroutineHandle OnClubInspectionButtonClicked()
    {
        if(m_Club == null)
        {
            GenericDialog.Inst.Alert(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_FOUND, "OK", null, DialogType.ALERT);
            return null;
        }

        //Show ClubInfoPage
        string sortingLayerName = (selfCanvas != null) ? selfCanvas.sortingLayerName : null;
        // Club info gets this canvas's layer and an order one higher, so it draws above this
        // panel. Example: order 5 gives 6. Without a canvas, it gets a null layer and order 0.
        int sortingOrder = (selfCanvas != null) ? selfCanvas.sortingOrder + 1 : 0;
        ClubInfoUIController.LoadAndCall((ClubInfoUIController inst) =>
            {
                inst.m_Club = m_Club;
                inst.m_Rank = -1;
                inst.m_Perk = null;

                inst.showCfg = new ClubInfoUIController.ShowCfg();
                inst.showCfg.isShowBgImg = true;
                inst.showCfg.sortingLayerName = sortingLayerName;
                inst.showCfg.sortingOrder = sortingOrder;
                inst.showCfg.source = "raltero-menu";
                // The same profileShowCfg object is handed to club info, not a copy.
                inst.showCfg.profileShowCfg = profileShowCfg;

                inst.WaitShow();
            }, false, true);
        // Starts hiding this panel right after the club info load is requested, without waiting
        // for it to finish.
        WaitHide();

        return null;
    }

    /// <summary>
    /// Focuses the name field unless a name request is still pending. The actual edit is handled by
    /// DoEditPlayerName.
    /// </summary>
    public CoroutineHandle OnPlayerNameEditButtonClicked()
    {
        if (fetchingPlayerName)
        {
            return null;
        }

        nameInputField.ActivateInputField();

        return null;
    }

	/// <summary>
	/// Processes text the player submitted in the name field. The name is cut back to characters
	/// the field's font can render, validated, and then sent on to the paid confirmation in
	/// CheckNameChangeCount. A cancelled edit changes nothing.
	/// </summary>
	public void DoEditPlayerName()
	{
        if (nameInputField.wasCanceled)
        {
            return;
        }

        string playerNameStr = nameInputField.text;

        Font playerNameFont = nameInputField.textComponent.font;

        // Scans from the end for a character missing from the font and cuts the string at that
        // index, dropping it and everything after it. Only the first hit from the end is used.
        // Example: "abXcd" with X missing becomes "ab".
        for (int i = playerNameStr.Length - 1; i >= 0; --i)
        {
            if (playerNameFont.HasCharacter(playerNameStr[i]) == false)
            {
                playerNameStr = playerNameStr.Remove(i);
                break;
            }
        }
            
		//Filter first before submit the request
		bool tmpNameInvalid = string.IsNullOrEmpty(playerNameStr.Trim()) || Crosstales.BadWord.BadWordManager.Contains(playerNameStr, CustomWordFilters.playerName);
		// A blank name or one matching the bad-word filter brings up an alert and restores the
		// stored name. Nothing is charged or posted.
		if (tmpNameInvalid)
		{
			GenericDialog.Inst.Alert("change_name", "invalid_name", "OK", null, DialogType.ALERT);
			nameInputField.text = PlayerData.GetPlayerData().playerName;
			return;
		}

		nameInputField.text = playerNameStr;
		CheckNameChangeCount();
	}

    /// <summary>
    /// Runs the portrait click as a sequence on UpdateMgr and returns its handle.
    /// </summary>
    public CoroutineHandle OnClickPortraitButton()
    {
        return UpdateMgr.Inst.StartSequence(DoOnClickPortraitButton());       
    }

    IEnumerator DoOnClickPortraitButton()
    {
        // Expects the portrait root's first child to carry a UserPortraitUIController, and plays
        // its click animation before anything else.
        UserPortraitUIController portrait = protraitBtnRoot.transform.GetChild(0).GetComponent<UserPortraitUIController>();
        portrait.PlayAnimation("userPortrait_onCliked");

        // With the collection feature on, the badge is cleared and the collection opens. It shows
        // the other player's collection for every layout except MY_PROFILE or a null config, which
        // show the player's own. With the feature off, clicking cycles the local portrait in
        // place.
        if (CollectionDataDB.Inst.PORTRAIT_COLLECTION_ENABLED == true)
        {
            portraitNotifyGO.SetActive(false);

            PortraitCollectionUIController.LoadAndCall(
                (PortraitCollectionUIController inst) =>
                {
                    if (profileShowCfg != null && profileShowCfg.profileType != ProfileType.MY_PROFILE)
                    {
                        //Try to find userId from fbId if userId is null
                        if (string.IsNullOrEmpty(profileShowCfg.userId) == true &&
                            string.IsNullOrEmpty(profileShowCfg.fbId) == false)
                        {
                            // A profile known only by Facebook id is resolved to a uuid first.
                            // When nothing comes back, the collection panel is loaded but never
                            // told what to show.
                            string[] tmpArr = new string[] { profileShowCfg.fbId };
                            ProfilePageData.Inst.GetPlayerModelByFbID(
                                tmpArr,
                                (playerModel) =>
                                {
                                    if (!this)
                                    {
                                        return;
                                    }

                                    if (playerModel == null || playerModel.Length == 0)
                                    {
                                        return;
                                    }

                                    string playerId = playerModel[0].uuid;

                                    inst.ShowOtherPlayerCollection(nameInputField.text, otherPlayerPicId, playerId, profileShowCfg.fbId);
                                }
                            );
                        }
                        else
                        {
                            inst.ShowOtherPlayerCollection(nameInputField.text, otherPlayerPicId, profileShowCfg.userId, profileShowCfg.fbId);
                        }
                    }
                    else
                    {
                        inst.ShowMyCollection(nameInputField.text);
                    }
                },
                false);
        }
        else
        {
            PlayerData pd = PlayerData.GetPlayerData();
            Sprite spr = null;
            // Writes the next picture id straight into PlayerData through ref. OnDidFinishHide
            // later sees the difference from originalPicId and posts it.
            PortraitCollectionData.Inst.CycleSpriteAndPicId(ref pd.picId, ref spr);

            // The "facebook" picture id loads its sprite asynchronously, keyed by the current
            // access token's user id. Other ids use the sprite that came back from the cycle.
            if (pd.picId == "facebook")
            {
                PortraitCollectionData.Inst.GetSpriteById(
                    "facebook", (Sprite sprite) =>
                    {
                        portrait.SetSprite(sprite, pd.picId, withAnim: false, isRaycast: false);
                    },
                    Facebook.Unity.AccessToken.CurrentAccessToken.UserId);
            }
            else
            {
                portrait.SetSprite(spr, pd.picId, withAnim: false, isRaycast: false);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Quits the running game and hides the panel only while a game is in progress. Otherwise the
    /// click is logged but changes nothing and returns null.
    /// </summary>
    public CoroutineHandle OnClickHomeButton()
    {
        TripeaksAnalyticsV2.SendUIEvent("player_profile", "quit_click");

        if (TriPeaks.Inst.IsPlayingGame)
        {
            TriPeaksRalteroButtons.Inst.QuitGame();
            return WaitHide();
        }

        return null;
    }

    /// <summary>
    /// A "mute" preference of 1 means muted, so the click switches to the other state. The
    /// analytics value is read after the switch, so it reports the new state.
    /// </summary>
    public void OnClickSoundButton()
    {
        if (PlayerPrefs.GetInt("mute") == 1)
        {
            TriPeaksRalteroButtons.Inst.SoundOn();
        }
        else
        {
            TriPeaksRalteroButtons.Inst.SoundOff();
        }

        RefreshButtons();

		TripeaksAnalyticsV2.SendUIEvent("player_profile", "sound_click", PlayerPrefs.GetInt("mute") != 1 ? "on" : "off");
    }

    /// <summary>
    /// Guards against overlapping login or logout flows. Every path that ends the flow resets it: a
    /// cancel, logout completion, or the login callback.
    /// </summary>
    bool processingFB = false;
    /// <summary>
    /// Logout needs a confirm dialog and then a blocking alert. After the alert is dismissed,
    /// device identifiers are updated, and only then does the SDK log out and the user service sign
    /// out. Login goes through CDKFacebookLogin and refreshes the buttons when done. The panel
    /// starts hiding as soon as the flow begins.
    /// </summary>
    public CoroutineHandle OnClickFBButton()
    {
        if(processingFB)
        {
            return null;
        }

        processingFB = true;
        if (Facebook.Unity.FB.IsLoggedIn)
        {
			TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "logout_clicked", "prompt");

            GenericDialog.Inst.Confirm("logout_facebook", "logout_facebook_msg", "logout", "cancel", 
            (logout) =>
            {
                if(logout)
                {
					TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "logout_clicked", "confirmed");

                    //block interaction to prevent false glitches while waiting for server confirmation
                    GenericDialog.Inst.Alert("logging_out_facebook", "logging_out_facebook_msg", "error_continue", delegate()
                    {
                        TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "logout_clicked", "update_identifiers");

                        // An activity indicator stays up from here until the identifier update
                        // calls back.
                        RalteroApplication.Instance.PlatformProvider.StartActivity();

                        // logoutRetries is passed to the identifier update. The Facebook logout
                        // runs in its completion callback.
                        PlayerNetwork.Inst.UpdateDeviceIdentifiers(0f, PlayerNetwork.IdentifierAction.FB_LOGOUT, delegate()
                        {
                            RalteroApplication.Instance.PlatformProvider.StopActivity();
						    TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "logout_clicked", "done");

                            processingFB = false;

                            Facebook.Unity.FB.LogOut();
                            CDKFacebookLogin.WipeAccessToken();
                            RalteroApplication.Instance.UserService.Logout();

                        }, logoutRetries);
                    }, DialogType.ALERT);
                }
                else
                {
					TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "logout_clicked", "cancelled");

                    processingFB = false;
                }
            });
        }
        else
        {
			TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "login_clicked", "start");
            
			CDKFacebookLogin.LoginWithFacebook((success) =>
            {
				TripeaksAnalyticsV2.SendUIEvent("facebook_click", "raltero_facebook_button", "login_clicked", success ? "done" : "failed");

                RefreshButtons();
                processingFB = false;
            });
        }

		// Sent for every click that gets past the guard, before any dialog or login result comes
		// back.
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "login_click");

        return WaitHide();
    }

    public void OnFeedbackButtonClicked()
	{
		TriPeaksRalteroButtons.Inst.OnFeedbackClicked();
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "cs_click");
    }

    public string privacyURl = "http://games.example/privacy.html";
    public string termsURL = "http://games.example/terms.html";
    /// <summary>
    /// Retry count handed to PlayerNetwork.UpdateDeviceIdentifiers during logout.
    /// </summary>
    public int logoutRetries = 1;
    public void OnTosButtonClicked()
    {
        Application.OpenURL(termsURL);
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "tos_click");
    }

    public void OnPrivacyButtonClicked()
    {
        Application.OpenURL(privacyURl);
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "privacy_click");
    }

    /// <summary>
    /// Opens the help screen and hides this panel when CallHelp exists. Otherwise it only logs the
    /// click and returns null.
    /// </summary>
    public CoroutineHandle OnRulesButtonClicked()
    {
		TripeaksAnalyticsV2.SendUIEvent("player_profile", "guide_click");

        if (CallHelp.Inst)
        {
            CallHelp.Inst.Show();
            return this.WaitHide();
        }

        return null;
    } 
    #endregion

	/// <summary>
	/// Asks the player to confirm a paid rename when the field text differs from the stored name.
	/// The cost tier is the stored change count, capped at the last configured tier. Coins are
	/// deducted and the name posted only when the balance covers the cost. Any other outcome
	/// restores the old name.
	/// </summary>
	private void CheckNameChangeCount()
	{
		PlayerData playerDataRef = PlayerData.GetPlayerData();

		if (nameInputField != null && nameInputField.text != playerDataRef.playerName)
		{
			ProfilePageNameChangeCfg changeCfg = TripeaksGlobals.Inst.nameChangeCfg;
			if (changeCfg != null && changeCfg.nameChangeCosts != null)
			{
				NameChangeCost[] changeCosts = changeCfg.nameChangeCosts;
				// Example: three configured costs and a change count of 5 gives index min(5, 2) =
				// 2, the last tier.
				int msgIndex = Mathf.Min(playerDataRef.nameChangeCount, changeCosts.Length - 1);

				StringBuilder strBulder = new StringBuilder();
				// A first rename shows only the tier message. Later renames also add a line with
				// the cost.
				if (playerDataRef.nameChangeCount == 0)
				{
					strBulder.Append(Text.Inst.TranslateIfContains(changeCosts[msgIndex].msg));
				}
				else
				{
					strBulder.Append(Text.Inst.TranslateIfContains(changeCosts[msgIndex].msg));
					strBulder.Append("\n");
					strBulder.Append("[[tok]] ").Append(changeCosts[msgIndex].cost);
				}

				string strTitle = changeCfg.profilePageTitle;

				// The first button is labelled "cancel", so a true callback argument means the
				// player cancelled.
				GenericDialog.Inst.Confirm(strTitle, strBulder.ToString(), "cancel", "ok", (isCancel) =>
				{
					if (!isCancel)
					{
						// A balance exactly equal to the cost is accepted. Example: 100 coins and
						// cost 100 leaves 0.
						if (PlayerData.GetCoins() - changeCosts[msgIndex].cost >= 0)
						{
							// Coins are deducted before the name is set, and the post afterwards
							// sends the new name to the server. The count in nameChangeCount is
							// not changed here.
							playerDataRef.ChangeCoins(-changeCosts[msgIndex].cost, new PlayerData.TokenAdjustInfo("player_profile", string.Empty, string.Empty, string.Empty, 0), true, true, true);
							playerDataRef.playerName = nameInputField.text;

							PlayerNetwork.Inst.Post(null);
						}
						else
						{
							GenericDialog.Inst.Alert(strTitle, "insufficient_coins", "OK", null, DialogType.ALERT);

							if (nameInputField != null)
							{
								nameInputField.text = playerDataRef.playerName;
							}
						}
					}
					else
					{
						//put back original name
						if (!string.IsNullOrEmpty(playerDataRef.playerName) && nameInputField != null)
						{
							nameInputField.text = playerDataRef.playerName;
						}
					}
				}, false, DialogType.ALERT);
			}
		}
	}

	/// <summary>
	/// Configures visible groups, name editing and the portrait button text for the current layout.
	/// The menu layout also refreshes sound, login and exit buttons. The other-profile layout
	/// starts the async club-button resolution. The early return lets login callbacks call this
	/// safely after the panel is destroyed.
	/// </summary>
	public void RefreshButtons()
	{
		if (!this)
		{
			return;
		}

		if (profileShowCfg == null || profileShowCfg.profileType == ProfileType.RALTERO_MENU)
		{
			optionGrp.SetActive(true);
			socialGrp.SetActive(false);

			editNameGO.SetActive(true);
			nameInputField.GetComponent<InputField>().enabled = true;

            portraitBtn.gameObject.SetActive(true);
            portraitBtn.enabled = true;
            portraitBtnText.text = Text.Inst.TranslateIfContains("CHANGE_PORTRAIT");

			SetOptionButtons();
			DisableAllClubButtons();
		}
		else if (profileShowCfg.profileType == ProfileType.MY_PROFILE)
		{
			// The own-profile layout hides both groups but keeps name editing and the
			// change-portrait button.
			optionGrp.SetActive(false);
			socialGrp.SetActive(false);

			editNameGO.SetActive(true);
			nameInputField.GetComponent<InputField>().enabled = true;

            portraitBtn.gameObject.SetActive(true);
            portraitBtn.enabled = true;
            portraitBtnText.text = Text.Inst.TranslateIfContains("CHANGE_PORTRAIT");

			DisableAllClubButtons();
		}
		else
		{
			// Another player's profile turns off the input component, so the name cannot be
			// edited. The portrait button then opens that player's collection.
			optionGrp.SetActive(false);
			socialGrp.SetActive(true);

			editNameGO.SetActive(false);
			nameInputField.GetComponent<InputField>().enabled = false;

            portraitBtn.gameObject.SetActive(true);
            portraitBtn.enabled = true;
            portraitBtnText.text = Text.Inst.TranslateIfContains("VIEW_PORTRAITS");

			UpdateClubButtons();
		}
	}

	/// <summary>
	/// Skipped when the sound widgets are not assigned. The exit button is enabled only while a
	/// game is running, which matches OnClickHomeButton.
	/// </summary>
	private void SetOptionButtons()
	{
		if (soundOnGO == null)
		{
			return;
		}

		if (PlayerPrefs.GetInt("mute") == 1)
		{
			soundOffGO.SetActive(true);
			soundOnGO.SetActive(false);
		}
		else
		{
			soundOffGO.SetActive(false);
			soundOnGO.SetActive(true);
		}

		if (Facebook.Unity.FB.IsLoggedIn)
		{
			fbTextUI.text = Text.Inst.TranslateIfContains("LOGOUT");
		}
		else
		{
			fbTextUI.text = Text.Inst.TranslateIfContains("LOGIN");
		}

		if (TriPeaks.Inst.IsPlayingGame)
		{
			exitBtn.EnableButton();
		}
		else
		{
			exitBtn.DisableButton();
		}
	}
	/// <summary>
	/// Mode of the single social button. ToggleClubButtons and the Enable methods set it, and
	/// OnClickSocialButton reads it.
	/// </summary>
	private enum SocialButtonState
	{
		None,
		Invite,
		Join,
		Request,
		Recommend
	}

	/// <summary>
	/// Join and Request both send a join request. The server reply decides which message appears.
	/// None does nothing.
	/// </summary>
	public void OnClickSocialButton()
	{
		switch (socialBtnState)
		{
			case SocialButtonState.Invite:
				{
					OnClickInvite();
				}
				break;
			case SocialButtonState.Join:
				{
					OnClickRequestToJoin();
				}
				break;
			case SocialButtonState.Recommend:
				{
					OnClickRecommend();
				}
				break;
			case SocialButtonState.Request:
				{
					OnClickRequestToJoin();
				}
				break;
		}
	}

	private SocialButtonState socialBtnState = SocialButtonState.None;

	/// <summary>
	/// Disables the social button for the length of the request and re-enables it in every
	/// completion path. Without a user id, the target's Facebook id is resolved to a uuid first. An
	/// empty lookup re-enables the button and stops there.
	/// </summary>
	private void OnClickRequestToJoin()
	{
		socialBtn.interactable = false;
		string otherPlayerUUID = profileShowCfg != null ? profileShowCfg.userId : null;
		string selfFBID = profileShowCfg != null ? profileShowCfg.fbId : null;

		if (otherPlayerUUID == null)
		{
			string[] fbIdArr = new string[] { selfFBID };
			ProfilePageData.Inst.GetPlayerModelByFbID(
				fbIdArr,
				(playerModel) =>
				{
					if (!this)
					{
						return;
					}

					if (playerModel == null || playerModel.Length == 0)
					{
						socialBtn.interactable = true;
						return;
					}

					otherPlayerUUID = playerModel[0].uuid;
					DoOnClickRequestToJoin(otherPlayerUUID, () =>
					{
						if (!this)
						{
							return;
						}

						socialBtn.interactable = true;
					});
				}
			);
		}
		else
		{
			DoOnClickRequestToJoin(otherPlayerUUID, () =>
			{
				if (!this)
				{
					return;
				}

				socialBtn.interactable = true;
			});
		}
	}

	/// <summary>
	/// Same flow as OnClickRequestToJoin, but it sends a club invite to the target.
	/// </summary>
	private void OnClickInvite()
	{
		socialBtn.interactable = false;
		string otherPlayerUUID = profileShowCfg != null ? profileShowCfg.userId : null;
		string selfFBID = profileShowCfg != null ? profileShowCfg.fbId : null;

		if (otherPlayerUUID == null)
		{
			string[] fbIdArr = new string[] { selfFBID };
			ProfilePageData.Inst.GetPlayerModelByFbID(
				fbIdArr,
				(playerModel) =>
				{
					if (!this)
					{
						return;
					}

					if (playerModel == null || playerModel.Length == 0)
					{
						socialBtn.interactable = true;
						return;
					}

					otherPlayerUUID = playerModel[0].uuid;
					DoOnClickInvite(otherPlayerUUID, () =>
					{
						if (!this)
						{
							return;
						}

						socialBtn.interactable = true;
					});
				}
			);
		}
		else
		{
			DoOnClickInvite(otherPlayerUUID, () =>
			{
				if (!this)
				{
					return;
				}

				socialBtn.interactable = true;
			});
		}
	}

    /// <summary>
    /// Same flow as OnClickRequestToJoin, but it sends a club recommendation to the target.
    /// </summary>
    private void OnClickRecommend()
    {
        socialBtn.interactable = false;
        string otherPlayerUUID = profileShowCfg != null ? profileShowCfg.userId : null;
        string selfFBID = profileShowCfg != null ? profileShowCfg.fbId : null;

        if (otherPlayerUUID == null)
        {
            string[] fbIdArr = new string[] { selfFBID };
            ProfilePageData.Inst.GetPlayerModelByFbID(
                fbIdArr,
                (playerModel) =>
                {
                    if (!this)
                    {
                        return;
                    }

                    if (playerModel == null || playerModel.Length == 0)
                    {
                        socialBtn.interactable = true;
                        return;
                    }

                    otherPlayerUUID = playerModel[0].uuid;
                    DoOnClickRecommend(otherPlayerUUID, () =>
                    {
                        if (!this)
                        {
                            return;
                        }

                        socialBtn.interactable = true;
                    });
                }
            );
        }
        else
        {
            DoOnClickRecommend(otherPlayerUUID, () =>
            {
                if (!this)
                {
                    return;
                }

                socialBtn.interactable = true;
            });
        }
    }

	/// <summary>
	/// Looks up the target player's club, then asks to join it under the local player's name. Each
	/// error code maps to its own club message, and the handler is called on every path so the
	/// social button comes back.
	/// </summary>
	private void DoOnClickRequestToJoin(string otherPlayerUUID, Delegates.Action handler = null)
	{
		ClubsOperationManager.Inst.GetClubByUserId(otherPlayerUUID, new Delegates.Action<ClubModel, ClubsOperationError>(
			(club, error) =>
			{
				if (error != null)
				{
					TPL.Warn("Error getting club name for user : " + otherPlayerUUID + " " + error.message, TPL.Topic.PROFILE_PAGE);

					string tmpMsg = error.alertMessage;
					if (error.code == GAENetworkError.NOT_FOUND)
					{
						tmpMsg = ClubsText.CLUB_NON_EXIST;
					}
					else if (error.code == GAENetworkError.NO_INTERNET)
					{
						tmpMsg = ClubsText.NO_INTERNET_MSG;
					}

                    GenericDialog.Inst.Alert(error.alertTitle, tmpMsg, "OK", null, DialogType.ALERT);

					if (handler != null)
					{
						handler();
					}

					return;
				}

				// An empty club id means there is nothing to join, so only the handler runs.
				if (string.IsNullOrEmpty(club.clubId) == false)
				{
					ProfilePageData.Inst.GetPlayerName((username) =>
					{
						ClubsOperationManager.Inst.RequestJoinClub(username, club.clubId, null, "profile_page",
							(msg, clubError) =>
							{
								//error handling
								if (clubError != null)
								{
									// AUTH_FAIL is shown as already joined. Not-found,
									// not-qualified and no-internet have their own texts, and any
									// other code falls back to the server's alert message.
									string tmpMsg = ClubsText.UNKNOWN_ERROR_MSG;
									if (clubError.code == GAENetworkError.AUTH_FAIL)
									{
										tmpMsg = ClubsText.MEMBER_ALREADY_JOINED;
									}
									else if (clubError.code == GAENetworkError.NOT_FOUND)
									{
										tmpMsg = ClubsText.CLUB_NON_EXIST;
									}
									else if (clubError.code == GAENetworkError.NOT_QUALIFIED)
									{
										tmpMsg = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
									}
									else if (clubError.code == GAENetworkError.NO_INTERNET)
									{
										tmpMsg = ClubsText.NO_INTERNET_MSG;
									}
									else
									{
										tmpMsg = clubError.alertMessage;
									}

                                    GenericDialog.Inst.Alert(clubError.alertTitle, tmpMsg, "OK", null, DialogType.ALERT);

                                    if (handler != null)
                                    {
                                        handler();
                                    }

                                    return;
                                }

                                // The reply data is JSON with a "clubName" entry used in the
                                // success text. Reply types other than the two below show nothing,
                                // but the handler still runs.
                                var data = (Dictionary<string, object>)Json.Deserialize(msg.data);
                                switch (msg.type)
                                {
                                    case "pending_request":
                                        {
                                            GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS,
                                                string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_RECOMMEND_SUCCESS), data["clubName"]), "OK", null, DialogType.ALERT);
                                        }
                                        break;
									// An immediate join shows the join-success message. Dismissing
									// it deletes the reply's inbox message.
									case "request_confirm":
										{
											GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS,
												string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_INBOX_JOIN_SUCCESS), data["clubName"]), "OK", () =>
												{
													InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msg.msgId, null);
												}, DialogType.ALERT);
										}
										break;
								}

								if (handler != null)
								{
									handler();
								}
							});
					}, Facebook.Unity.AccessToken.CurrentAccessToken.UserId, PlayerData.GetPlayerData().userId);
				}
				else if (handler != null)
				{
					handler();
				}
			}
		), true);
	}

	/// <summary>
	/// Looks up the local player's club and invites the target into it. A club error, an invite
	/// error or a success each ends with the handler.
	/// </summary>
	private void DoOnClickInvite(string inviteeId, Delegates.Action handler = null)
	{
		string userId = PlayerData.GetPlayerData().userId;
		ClubsOperationManager.Inst.GetClubByUserId(userId, new Delegates.Action<ClubModel, ClubsOperationError>(
			(clubModel, clubError) =>
			{
				if (clubError != null)
				{
					string tmpMsg = ClubsText.UNKNOWN_ERROR_MSG;
					if (clubError.code == GAENetworkError.NOT_FOUND)
					{
						tmpMsg = ClubsText.CLUB_NON_EXIST;
					}
					else if (clubError.code == GAENetworkError.NO_INTERNET)
					{
						tmpMsg = ClubsText.NO_INTERNET_MSG;
					}

					GenericDialog.Inst.Alert(clubError.alertTitle, tmpMsg, "OK", null, DialogType.ALERT);
					if (handler != null)
					{
						handler();
					}

					return;
				}

				ClubsOperationManager.Inst.InviteMembers(userId, clubModel.clubId, new string[] { inviteeId }, "profile_page",
					(error) =>
					{
						if (error == null)
						{
							GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, ClubsText.CLUB_INBOX_INVITE_SENT_SUCCESS, "OK", null, DialogType.ALERT);
						}
						else
						{
							string tmpMsg = ClubsText.UNKNOWN_ERROR_MSG;
							// For invites and recommendations, AUTH_FAIL is shown as member
							// already left.
							if (error.code == GAENetworkError.AUTH_FAIL)
							{
								tmpMsg = ClubsText.MEMBER_ALREADY_LEFT;
							}
							else if (error.code == GAENetworkError.NOT_FOUND)
							{
								tmpMsg = ClubsText.CLUB_NON_EXIST;
							}
							else if (error.code == GAENetworkError.NO_INTERNET)
							{
								tmpMsg = ClubsText.NO_INTERNET_MSG;
							}

                            GenericDialog.Inst.Alert(error.alertTitle, tmpMsg, "OK", null, DialogType.ALERT);
						}

						if (handler != null)
						{
							handler();
						}
					});
			}
		), true);
	}

    /// <summary>
    /// Same shape as DoOnClickInvite, but it calls RecommendClub and shows the recommend-sent
    /// message on success.
    /// </summary>
    private void DoOnClickRecommend(string inviteeId, Delegates.Action handler = null)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsOperationManager.Inst.GetClubByUserId(userId, new Delegates.Action<ClubModel, ClubsOperationError>(
            (clubModel, clubError) =>
            {
                if (clubError != null)
                {
                    string tmpMsg = ClubsText.UNKNOWN_ERROR_MSG;
                    if (clubError.code == GAENetworkError.NOT_FOUND)
                    {
                        tmpMsg = ClubsText.CLUB_NON_EXIST;
                    }
                    else if (clubError.code == GAENetworkError.NO_INTERNET)
                    {
                        tmpMsg = ClubsText.NO_INTERNET_MSG;
                    }

                    GenericDialog.Inst.Alert(clubError.alertTitle, tmpMsg, "OK", null, DialogType.ALERT);
                    if (handler != null)
                    {
                        handler();
                    }

                    return;
                }

                ClubsOperationManager.Inst.RecommendClub(userId, clubModel.clubId, new string[] { inviteeId }, "profile_page",
                    (error) =>
                    {
                        if (error == null)
                        {
                            GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, ClubsText.CLUB_INBOX_RECOMMEND_SENT_SUCCESS, "OK", null, DialogType.ALERT);
                        }
                        else
                        {
                            string tmpMsg = ClubsText.UNKNOWN_ERROR_MSG;
                            if (error.code == GAENetworkError.AUTH_FAIL)
                            {
                                tmpMsg = ClubsText.MEMBER_ALREADY_LEFT;
                            }
                            else if (error.code == GAENetworkError.NOT_FOUND)
                            {
                                tmpMsg = ClubsText.CLUB_NON_EXIST;
                            }
                            else if (error.code == GAENetworkError.NO_INTERNET)
                            {
                                tmpMsg = ClubsText.NO_INTERNET_MSG;
                            }

                            GenericDialog.Inst.Alert(error.alertTitle, tmpMsg, "OK", null, DialogType.ALERT);
                        }

                        if (handler != null)
                        {
                            handler();
                        }
                    });
            }
        ), true);
    }

	/// <summary>
	/// Hides the club button when the target is the local player, then resolves the target's uuid
	/// if needed and decides the button in ToggleClubButtons. If a Facebook lookup returns nothing,
	/// the button keeps whatever state it already had.
	/// </summary>
	private void UpdateClubButtons()
	{
		PlayerData playerDataRef = PlayerData.GetPlayerData();
		string currentPlayerUUID = playerDataRef.userId;

		string targetPlayerUUID = profileShowCfg != null ? profileShowCfg.userId : null;
		string targetPlayerFBID = profileShowCfg != null ? profileShowCfg.fbId : null;
		string currentPlayerFBID = playerDataRef.facebookId;

		// String equality is used, so a match on user id counts, and so does a match on a
		// non-empty Facebook id. Two null user ids also compare equal.
		if (targetPlayerUUID == currentPlayerUUID || (targetPlayerFBID == currentPlayerFBID && string.IsNullOrEmpty(currentPlayerFBID) == false))
		{
			DisableAllClubButtons();
			return;
		}

		if (targetPlayerUUID == null)
		{
			string[] fbIdArr = new string[] { targetPlayerFBID };
			ProfilePageData.Inst.GetPlayerModelByFbID(
                    fbIdArr,
					(playerModel) =>
					{
						if (!this)
						{
							return;
						}

						if (playerModel == null || playerModel.Length == 0)
						{
							return;
						}

						targetPlayerUUID = playerModel[0].uuid;
						ToggleClubButtons(targetPlayerUUID, currentPlayerUUID);
					}
			);
		}
		else
		{
			ToggleClubButtons(targetPlayerUUID, currentPlayerUUID);
		}
	}

	/// <summary>
	/// Two chained lookups decide the mode. An owner always gets Invite. A member gets Invite if
	/// their club is public and Recommend if it is private. A player without a club gets Join for a
	/// public target club and Request for a private one. Shared clubs hide the button, and so does
	/// a target with no club when the player has none. Example: a member of a private club viewing
	/// someone in another club gets Recommend.
	/// </summary>
	private void ToggleClubButtons(string targetPlayerUUID, string currentPlayerUUID)
	{
		//1. can current player make any operation?
		ClubsOperationManager.Inst.GetClubByUserId(currentPlayerUUID, new Delegates.Action<ClubModel, ClubsOperationError>(
		   (ClubModel curPlayerClubModel, ClubsOperationError clubError) =>
		   {
			   if (!this)
			   {
				   return;
			   }

			   // Any error on the local player's lookup is treated as having no club.
			   bool curPlayerHasClub = false;
			   bool curPlayerIsOwner = false;
			   string currentPlayerClubID = null;
			   if (clubError == null)
			   {
				   curPlayerHasClub = true;
				   if (curPlayerClubModel.ownerId == currentPlayerUUID)
				   {
					   curPlayerIsOwner = true;
				   }

				   currentPlayerClubID = curPlayerClubModel.clubId;
			   }

			   // Defaults to public when no club model came back.
			   bool curPublicClub = true;

			   if (curPlayerClubModel != null)
			   {
				   curPublicClub = (curPlayerClubModel.membership == "public" ? true : false);
			   }

			   // 2. if the target member has or has not, do ...?
			   ClubsOperationManager.Inst.GetClubByUserId(targetPlayerUUID, new Delegates.Action<ClubModel, ClubsOperationError>(
				  (ClubModel targetPlayerClubModel, ClubsOperationError targetPlayerError) =>
				  {
					  if (!this)
					  {
						  return;
					  }

					  // Only NOT_FOUND, meaning the target has no club, changes the button. Other
					  // errors return and leave it as it was.
					  if (targetPlayerError != null)
					  {
						  if (targetPlayerError.code == GAENetworkError.NOT_FOUND)
						  {
						  if (curPlayerIsOwner)
						  {
							  EnableInviteButton();
						  }
						  else
						  {
							  if (curPlayerHasClub)
							  {
								  if(curPublicClub)
								  {
									  EnableInviteButton();
								  }
								  else
								  {
									  EnableRecommendButton();
								  }
							  }
							  else
							  {
								  DisableAllClubButtons();
							  }
						  }
					  }

						  return;
					  }

					  bool isPublicClub = (targetPlayerClubModel.membership == "public" ? true : false);

					  // Both players in the same club need no action, so the button is hidden.
					  if (currentPlayerClubID == targetPlayerClubModel.clubId)
					  {
					  DisableAllClubButtons();

				  }
				  else if (targetPlayerClubModel.ownerId == targetPlayerUUID)
				  {
					  // if the owner is in the club
					  if (curPlayerIsOwner)
					  {
						  EnableInviteButton();
					  }
					  else
					  {
						  if (curPlayerHasClub)
						  {
							  if(curPublicClub)
							  {
								  EnableInviteButton();
							  }
							  else
							  {
								  EnableRecommendButton();
							  }
						  }
						  else if (isPublicClub)
						  {
							  EnableJoinButton();
						  }
						  else
						  {
							  EnableRequestButton();
						  }
					  }
				  }
				  else
				  {
					  // The owner and non-owner target branches give the same result. Both follow
					  // the rules in the summary above.
					  if (curPlayerIsOwner)
					  {
						  EnableInviteButton();
					  }
					  else
					  {
						  if (curPlayerHasClub)
						  {
							  if(curPublicClub)
							  {
								  EnableInviteButton();
							  }
							  else
							  {
								  EnableRecommendButton();
							  }
						  }
						  else if (isPublicClub)
						  {
							  EnableJoinButton();
						  }
						  else
						  {
							  EnableRequestButton();
						  }
					  }
				  }
			  }), true);
		   }), true);
	}

	/// <summary>
	/// Hides the social button and resets its mode, so a stray click does nothing.
	/// </summary>
	private void DisableAllClubButtons()
	{
		socialBtn.gameObject.SetActive(false);
		socialBtnState = SocialButtonState.None;
	}

	/// <summary>
	/// Each Enable method falls back to hiding the button while the clubs feature is off. Otherwise
	/// it shows the button with its label and sets the matching mode.
	/// </summary>
	private void EnableInviteButton()
	{
		if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
		{
			DisableAllClubButtons();
			return;
		}

		socialBtn.gameObject.SetActive(true);
		socialBtnTextUI.text = Text.Inst.TranslateIfContains("profile_invite");
		socialBtnState = SocialButtonState.Invite;
	}

	private void EnableRequestButton()
	{
		if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
		{
			DisableAllClubButtons();
			return;
		}

		socialBtn.gameObject.SetActive(true);
		socialBtnTextUI.text = Text.Inst.TranslateIfContains("profile_request");
		socialBtnState = SocialButtonState.Request;
	}

    private void EnableRecommendButton()
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            DisableAllClubButtons();
            return;
        }

        socialBtn.gameObject.SetActive(true);
        socialBtnTextUI.text = Text.Inst.TranslateIfContains("profile_recommend");
        socialBtnState = SocialButtonState.Recommend;
    }

	private void EnableJoinButton()
	{
		if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
		{
			DisableAllClubButtons();
			return;
		}

		socialBtn.gameObject.SetActive(true);
		socialBtnTextUI.text = Text.Inst.TranslateIfContains("profile_join");
		socialBtnState = SocialButtonState.Join;
	}


	/// <summary>
	/// True only when an instance exists and its base-class panel is active in the hierarchy.
	/// </summary>
	public static bool IsShowing
	{
		get
		{
			if (Inst == null)
			{
				return false;
			}

			if (Inst.panel.activeInHierarchy)
			{
				return true;
			}

			return false;
		}
	}
}
