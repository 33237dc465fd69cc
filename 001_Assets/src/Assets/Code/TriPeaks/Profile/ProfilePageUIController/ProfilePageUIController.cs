/*
 * Shows a profile dialog for one player, who is identified by a Facebook id, a uuid or both. A
 * Show method stores the ids and calls WaitShow. OnDidStartShow then fills the panel, decides
 * whether the profile can be edited and chooses which club action button to show. The ids are held
 * in shared fields, and uuid may be filled in later by an asynchronous lookup from fbId; the club
 * buttons and the click handlers reuse that value once it is set. On close, any name or picture
 * change made to the player's own profile is reported and pushed before the dialog hides, and
 * OnDidFinishHide clears every id so the next Show starts from a blank state.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixviro.V1_1;

public class ProfilePageUIController : UIBaseModalDialogController
{
    /// <summary>
    /// Singleton reference assigned by the first Awake; any later instance logs an error and
    /// destroys itself.
    /// </summary>
    public static ProfilePageUIController Inst;
    private ProfilePagePanel profilePagePanel;
    private string fbId;
    private string uuid;
    private string reason;
    private string suggestedName;
    
    public BetterButton inviteButton;
    public BetterButton recommendButton;
    public BetterButton requestButton;
    public BetterButton joinButton;

    /// <summary>
    /// Passes UseType a check for whether Inst exists and a callback that invokes action on Inst;
    /// callOnFailure and activityIndicator are forwarded unchanged.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<ProfilePageUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<ProfilePageUIController>(() => (bool)Inst, () => action(Inst), callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Coroutine form of LoadAndCall. It always passes true to UseType, so the callback runs and
    /// sets loaded even when loading fails, which is what ends the wait loop. The caller's
    /// callOnFailure is applied inside the callback instead. The last value yielded is the handle
    /// returned by action, or null when action was skipped.
    /// </summary>
    public static System.Collections.IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ProfilePageUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;
        PrefabInstance.UseType<ProfilePageUIController>(() => (bool)Inst, () =>
        {
            loaded = true;
            if ((bool)Inst || callOnFailure)
            {
                result = action(Inst);
            }
        }, true, activityIndicator);
        while (!loaded) yield return null;
        yield return result;
    }
    
    private void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of ProfilePageUIController ...");
            Destroy(this.gameObject);
            return;
        }
        Inst = this;

        // The canvas renders against the main camera, and the panel component is cached once here
        // for use by every later method.
        GetComponent<Canvas>().worldCamera = Camera.main;
        this.profilePagePanel = panel.GetComponent<ProfilePagePanel>();
    }

    public void OnCloseButtonClick()
    {
        UpdateMgr.Inst.StartSequence(DoCloseButtonClick());
    }

    /// <summary>
    /// The profile counts as the player's own when Facebook is logged in and fbId matches the
    /// Facebook user, or when Facebook is logged out and uuid matches the local user id. Only then
    /// are name and picture compared against the originals captured in OnDidStartShow. For example,
    /// a name changed from "A" to "B" sends change_name with "A" and "B". The dialog is hidden
    /// whether or not anything changed.
    /// </summary>
    private System.Collections.IEnumerator DoCloseButtonClick()
    {
        PlayerData playerData = PlayerData.GetPlayerData();
        if ((FB.IsLoggedIn && fbId == FB.UserId) ||
            (playerData != null && !FB.IsLoggedIn && uuid == playerData.userId))
        {
            bool isNameChanged = playerData.playerName != this.profilePagePanel.originalName;
            bool isPicChanged = playerData.picId != this.profilePagePanel.originalPicId;
            
            if (isNameChanged)
            {
                TripeaksAnalyticsV2.SendUIEvent("player_profile",
                    "change_name", this.profilePagePanel.originalName, playerData.playerName);
            }
            
            if (isPicChanged)
            {
                TripeaksAnalyticsV2.SendUIEvent("player_profile",
                    "change_pic", this.profilePagePanel.originalPicId, playerData.picId);
            }

            // A change is posted through the network and then redrawn in the HUD player info, the
            // leaderboard rank and the clubhouse profile, each only when its instance exists.
            if (isNameChanged || isPicChanged)
            {
                PlayerNetwork.Inst.Post(null);
                var tp = TriPeaks.Inst;
                if (tp != null)
                {
                    tp.playerInfo.UpdateFacebookInfo();
                    tp.leaderboardRankView.UpdateCurrentPlayerRank();
                }

                if (ClubhouseUIV2Controller.Inst != null)
                {
                    ClubhouseUIV2Controller.Inst.RefreshPlayerProfile();
                }
            }
        }
        yield return WaitHide();
    }

    /// <summary>
    /// Request and join are both disabled until the action reports back, which blocks repeated
    /// taps. When uuid is unknown, it is first looked up from fbId and stored for later clicks. An
    /// empty or null lookup result re-enables both buttons without doing anything else.
    /// </summary>
    public void OnClickRequestToJoin()
    {
        this.requestButton.interactable = false;
        this.joinButton.interactable = false;
        if (uuid == null)
        {
            string[] ids = {fbId};
            
            ProfilePageData.Inst.GetPlayerModelByFbID(ids, (playerModel) =>
            {
                    // The Unity object bool check stops callbacks from touching a controller that
                    // was destroyed while the request was pending.
                    if (!this)
                        return;

                    if (playerModel == null || playerModel.Length == 0)
                    {
                        this.requestButton.interactable = true;
                        this.joinButton.interactable = true;
                        return;
                    }

                    uuid = playerModel[0].uuid;
                    profilePagePanel.DoOnClickRequestToJoin(uuid,
                        () =>
                        {
                            if (!this)
                                return;

                            this.requestButton.interactable = true;
                            this.joinButton.interactable = true;
                        });
            });
        }
        else
        {
            profilePagePanel.DoOnClickRequestToJoin(uuid,
                () =>
                {
                    if (!this)
                        return;

                    this.requestButton.interactable = true;
                    this.joinButton.interactable = true;
                });
        }
    }

    /// <summary>
    /// Works like OnClickRequestToJoin but disables and re-enables only the invite button.
    /// </summary>
    public void OnClickInvite()
    {
        this.inviteButton.interactable = false;
        if (uuid == null)
        {
            string[] ids = {fbId};
            
            ProfilePageData.Inst.GetPlayerModelByFbID(ids, (playerModel) =>
            {
                    if (!this)
                        return;
                    if (playerModel == null || playerModel.Length == 0)
                    {
                        this.inviteButton.interactable = true;
                        return;
                    }

                    uuid = playerModel[0].uuid;
                    profilePagePanel.DoOnClickInvite(uuid,
                        () =>
                        {
                            if (!this)
                                return;

                            this.inviteButton.interactable = true;
                        });
            });
        }
        else
        {
            profilePagePanel.DoOnClickInvite(uuid,
                () =>
                {
                    if (!this)
                        return;

                    this.inviteButton.interactable = true;
                });
        }
    }

    /// <summary>
    /// Works like OnClickRequestToJoin but disables and re-enables only the recommend button.
    /// </summary>
    public void OnClickRecommend()
    {
        this.recommendButton.interactable = false;
        if (uuid == null)
        {
            string[] ids = {fbId};
            
            ProfilePageData.Inst.GetPlayerModelByFbID(ids, (playerModel) =>
            {
                    if (!this)
                        return;

                    if (playerModel == null || playerModel.Length == 0)
                    {
                        this.recommendButton.interactable = true;
                        return;
                    }

                    uuid = playerModel[0].uuid;
                    profilePagePanel.DoOnClickRecommend(uuid,
                        () =>
                        {
                            if (!this)
                                return;

                            this.recommendButton.interactable = true;
                        });
            });
        }
        else
        {

            profilePagePanel.DoOnClickRecommend(uuid,
                () =>
                {
                    if (!this)
                        return;

                    this.recommendButton.interactable = true;
                });
        }
    }



    /// <summary>
    /// Runs at the start of each show and reads the ids set by the Show methods. Club buttons are
    /// resolved first, and that resolution may complete asynchronously. The edit controls appear
    /// when fbId matches the Facebook user or uuid matches the local user id.
    /// </summary>
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();

        profilePagePanel.Clear();

        PlayerData playerData = PlayerData.GetPlayerData();
        if (profilePagePanel != null && playerData != null)
        {
            UpdateClubButtons();

            if ((!string.IsNullOrEmpty(fbId) && fbId == FB.UserId) ||
                (playerData != null && uuid == playerData.userId))
            {
                profilePagePanel.editBtn.SetActive(true);
                profilePagePanel.changeBtn.SetActive(true);
                profilePagePanel.btnPlayerPic.enabled = true;
            }
            else
            {
                profilePagePanel.editBtn.SetActive(false);
                profilePagePanel.changeBtn.SetActive(false);
                profilePagePanel.btnPlayerPic.enabled = false;
            }

            // This is a guest viewing their own profile. The name and picture are saved as
            // originals so DoCloseButtonClick can detect edits, and null is passed as fbId to the
            // panel setters.
            if (!FB.IsLoggedIn && uuid == playerData.userId)
            {
                profilePagePanel.originalPicId = playerData.picId;
                profilePagePanel.originalName = playerData.playerName;
                profilePagePanel.SetPlayerName(null, uuid);
                profilePagePanel.SetPlayerPic(null);
                profilePagePanel.SetPlayerProgress(null);
                profilePagePanel.SetPlayerClubName(playerData.userId);
            }
            else if (!string.IsNullOrEmpty(fbId))
            {
                // Originals are captured only when the Facebook profile is the player's own; for
                // other players the close handler does not compare them.
                if (FB.UserId == fbId)
                {
                    profilePagePanel.originalPicId = playerData.picId; ;
                    profilePagePanel.originalName = playerData.playerName;
                }
                profilePagePanel.SetPlayerName(fbId, uuid, suggestedName);
                profilePagePanel.SetPlayerPic(fbId);
                profilePagePanel.SetPlayerProgress(fbId);
                // With a known uuid, the club name is set directly. Otherwise the friends info is
                // fetched and searched by fbId, and when no entry is found the club name is left
                // unset.
                if (!string.IsNullOrEmpty(uuid))
                {
                    profilePagePanel.SetPlayerClubName(uuid);
                }
                else if (!string.IsNullOrEmpty(fbId))
                {
                    UpdateMgr.Inst.StartSequence(
                        ProfilePageNetwork.Inst.GetFriendsinfo(
                        (friendsInfo) =>
                        {
                            if (!this)
                                return;

                            if ((friendsInfo != null) && friendsInfo.ContainsKey(fbId))
                            {
                                PlayerModel playerModel = friendsInfo[fbId];
                                if (playerModel != null)
                                {
                                    profilePagePanel.SetPlayerClubName(playerModel.uuid);
                                }
                            }
                        }, fbId));
                }
            }
            else if (!string.IsNullOrEmpty(uuid))
            {
                profilePagePanel.SetGuestProfile(uuid);
            }
            else
            {
                TPL.Error("Error on show profile page. fbId:" + fbId +
                    "  uuid:" + uuid + " FB.IsLoggedIn:" + FB.IsLoggedIn, TPL.Topic.PROFILE_PAGE);
            }

            // uuid may still be null here, because the lookup started in UpdateClubButtons
            // completes later.
            TripeaksAnalyticsV2.SendUIEvent("player_profile", "open", uuid, fbId, reason);
        }
    }

    /// <summary>
    /// Hides all club buttons on the player's own profile. Otherwise it makes sure a target uuid is
    /// available, looking it up from fbId if needed and storing it in the field, and then resolves
    /// the buttons. A failed lookup leaves the buttons in whatever state they already had.
    /// </summary>
    private void UpdateClubButtons()
    {
        string currentPlayerUUID = PlayerData.GetPlayerData().userId;
        string targetPlayerUUID = this.uuid ;
        if ((FB.IsLoggedIn && FB.UserId == this.fbId) ||
            (targetPlayerUUID == currentPlayerUUID))
        {
            DisableAllClubButtons();
            return;
        }
        
        if (targetPlayerUUID == null)
        {
            string[] ids = {this.fbId};
            
            ProfilePageData.Inst.GetPlayerModelByFbID(ids, (playerModel) =>
            {
                if (!this)
                    return;

                if (playerModel == null || playerModel.Length == 0)
                {
                    return;
                }
                
                targetPlayerUUID = playerModel[0].uuid;
                this.uuid = targetPlayerUUID;
                
                ToggleClubButtons(targetPlayerUUID, currentPlayerUUID);
            });
        }
        else
        {
            ToggleClubButtons(this.uuid, currentPlayerUUID);
        }
    }

    /// <summary>
    /// Fetches the current player's club and then the target's club, with the cache flag set on
    /// both calls. The current player counts as having a club only when the first lookup returns no
    /// error, and their club counts as public unless a model says otherwise. Exactly one action is
    /// chosen: an owner, or a member of a public club, gets Invite; a member of a private club gets
    /// Recommend. A player with no club gets Join for a public target club, Request for a private
    /// one, and nothing when the target has no club. For example, a clubless player viewing someone
    /// in a public club sees Join.
    /// </summary>
    private void ToggleClubButtons(string targetPlayerUUID, string currentPlayerUUID)
    {
        ClubsOperationManager.Inst.GetClubByUserId(currentPlayerUUID, (ClubModel curPlayerClubModel, ClubsOperationError clubError) =>
        {
            if (!this)
                return;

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

            bool curPublicClub = true;
            if (curPlayerClubModel != null)
            {
                curPublicClub = curPlayerClubModel.membership == "public";
            }

            ClubsOperationManager.Inst.GetClubByUserId(targetPlayerUUID, (ClubModel targetPlayerClubModel, ClubsOperationError targetPlayerError) =>
            {
                if (!this)
                    return;
                // target player doesn't have a club
                if (targetPlayerError != null)
                {
                    // A target error other than NOT_FOUND falls through to the return below and
                    // leaves the buttons unchanged.
                    if (targetPlayerError.code == GAENetworkError.NOT_FOUND)
                    {
                        if (curPlayerIsOwner)
                        {
                            EnableInviteButton();
                        }
                        else if (curPlayerHasClub)
                        {
                            if (curPublicClub)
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

                    return;
                }
                
                // target player has a club
                bool targetPublicClub = targetPlayerClubModel.membership == "public";

                // in same Club
                if (currentPlayerClubID == targetPlayerClubModel.clubId)
                {
                    DisableAllClubButtons();
                }
                // target player owns the club
                else if (targetPlayerClubModel.ownerId == targetPlayerUUID)
                {
                    if (curPlayerIsOwner)
                    {
                        EnableInviteButton();
                    }
                    else if (curPlayerHasClub)
                    {
                        if (curPublicClub)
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
                        if (targetPublicClub)
                        {
                            EnableJoinButton();
                        }
                        else
                        {
                            EnableRequestButton();
                        }
                    }
                }
                // target player doesn't own the club
                else
                {
                    // host can invite anyone
                    if (curPlayerIsOwner)
                    {
                        EnableInviteButton();
                    }
                    else if (curPlayerHasClub)
                    {
                        if (curPublicClub)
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
                        if (targetPublicClub)
                        {
                            EnableJoinButton();
                        }
                        else
                        {
                            EnableRequestButton();
                        }
                    }
                }
            }, true); //use_cache
        }, true);//use_cache
    }

    /// <summary>
    /// Each Enable helper below shows exactly one of the four club buttons and hides the other
    /// three. When CLUB_FEATURE_ON is off, each helper hides all four instead.
    /// </summary>
    private void DisableAllClubButtons()
    {
        this.inviteButton.gameObject.SetActive(false);
        this.requestButton.gameObject.SetActive(false);
        this.recommendButton.gameObject.SetActive(false);
        this.joinButton.gameObject.SetActive(false);
    }

    private void EnableInviteButton()
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            DisableAllClubButtons();
            return;
        } 
        this.inviteButton.gameObject.SetActive(true);
        this.requestButton.gameObject.SetActive(false);
        this.recommendButton.gameObject.SetActive(false);
        this.joinButton.gameObject.SetActive(false);
    }

    private void EnableRequestButton()
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            DisableAllClubButtons();
            return;
        }
        this.inviteButton.gameObject.SetActive(false);
        this.requestButton.gameObject.SetActive(true);
        this.recommendButton.gameObject.SetActive(false);
        this.joinButton.gameObject.SetActive(false);
    }

    private void EnableRecommendButton()
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            DisableAllClubButtons();
            return;
        }
        this.inviteButton.gameObject.SetActive(false);
        this.requestButton.gameObject.SetActive(false);
        this.recommendButton.gameObject.SetActive(true);
        this.joinButton.gameObject.SetActive(false);
    }

    private void EnableJoinButton()
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            DisableAllClubButtons();
            return;
        }
        this.inviteButton.gameObject.SetActive(false);
        this.requestButton.gameObject.SetActive(false);
        this.recommendButton.gameObject.SetActive(false);
        this.joinButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clearing the ids here matters because ShowGuestProfile never sets fbId, and
    /// ShowCurrentPlayerProfile sets it only when Facebook is logged in. Both rely on this reset so
    /// that a previous fbId does not carry over.
    /// </summary>
    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();
        fbId = null;
        this.uuid = null;
        this.reason = null;
        this.suggestedName = null;
        profilePagePanel.Clear();
        DisableAllClubButtons();
    }
    
    /// <summary>
    /// Returns null and shows nothing when fbId is empty or the panel is missing. uuid may be null
    /// and is then resolved from fbId later.
    /// </summary>
    public CoroutineHandle ShowFbProfile(string _fbId, string _uuid, string _reason = null, string _suggestedName = null)
    {
        if (!string.IsNullOrEmpty(_fbId) && profilePagePanel != null)
        {
            this.fbId = _fbId;
            this.uuid = _uuid;
            this.reason = _reason;
            this.suggestedName = _suggestedName;
            return WaitShow();
        }

        return null;
    }

    public CoroutineHandle ShowGuestProfile(string _uuid, string _reason = null, string _suggestedName = null)
    {
        if ((!string.IsNullOrEmpty(_uuid) && profilePagePanel != null))
        {
            this.uuid = _uuid;
            this.reason = _reason;
            this.suggestedName = _suggestedName;
            return WaitShow();
        }
        return null;
    }

    /// <summary>
    /// Never returns null. When player data or a Facebook login is missing, the matching id keeps
    /// its previous value, which is null after a hide.
    /// </summary>
    public CoroutineHandle ShowCurrentPlayerProfile(string _reason = null)
    {
        PlayerData playerData = PlayerData.GetPlayerData();
        if (playerData != null)
        {
            this.uuid = playerData.userId;
        }

        if (FB.IsLoggedIn)
        {
            this.fbId = FB.UserId;
        }

        this.reason = _reason;
        return WaitShow();
    }
}
