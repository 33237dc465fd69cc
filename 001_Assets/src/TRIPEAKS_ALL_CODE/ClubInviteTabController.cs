/*
 * Shows one tab of Facebook friends that the player can select, and sends the selection as a
 * Facebook help request, a Facebook game invite, or a club invite or recommendation. Initialize
 * builds the list only for the tab that ClubInviteManager reports as active. It places
 * already-selected friends first, then other friends, up to the manager's friendsLimit. Selection
 * is held as the same dictionary objects that the list items carry, so list items and this
 * controller agree on what is selected. Each send path disables the invite button and re-enables
 * it from its asynchronous callback.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class ClubInviteTabController : MonoBehaviour
{
    public GameObject loadingObj;
    public Transform content;
    public BetterButton inviteButton;
    public UnityEngine.UI.Text joinText;
    /// <summary>
    /// Each entry is cast to Dictionary&lt;string, object&gt;; the send paths read its "id" entry
    /// as the Facebook user id.
    /// </summary>
    public List<object> friendData;
    public bool shouldSelectAll;
    /// <summary>
    /// Passed as the request data of the help app request in AskForHelp; KEY_INVITE plays the same
    /// role for InviteToGame.
    /// </summary>
    [NonSerialized]
    public const string KEY_HELP_ME = "TikiIsland_HelpMe";
    [NonSerialized]
    public const string KEY_INVITE = "TikiIsland_Invite";
    /// <summary>
    /// Friends whose list item was built while their help cooldown was still running; refilled as
    /// items are created, so Initialize clears it before rebuilding.
    /// </summary>
    private List<Dictionary<string, object>> coolDownFriends = new List<Dictionary<string, object>>();
    /// <summary>
    /// List.Contains on dictionaries compares references, so a friend counts as selected only if
    /// the exact dictionary instance from friendData or the list item was added. The selection
    /// survives Initialize and is cleared only by Reset or a non-cancelled help request.
    /// </summary>
    private List<Dictionary<string, object>> selectedFriends = new List<Dictionary<string, object>>();
    /// <summary>
    /// Reused across AskForHelp calls; cleared and refilled each time.
    /// </summary>
    private List<string> idsToSend = new List<string>();

    /// <summary>
    /// Ignores a friend already present, so the selection never holds duplicates and
    /// SelectedFriendCount equals the number of distinct selected entries.
    /// </summary>
    public void AddSelectedFriend(ClubInviteListItem item)
    {
        if (!this.selectedFriends.Contains(item.friendData))
        {
            this.selectedFriends.Add(item.friendData);
        }
    }

    public bool IsSelected(Dictionary<string, object> friend)
    {
        return this.selectedFriends.Contains(friend);
    }

    public void RemoveSelectedFriend(ClubInviteListItem item)
    {
        if (this.selectedFriends.Contains(item.friendData))
        {
            this.selectedFriends.Remove(item.friendData);
        }
    }

    public int SelectedFriendCount()
    {
        return this.selectedFriends.Count;
    }

    public int CoolDownFriendCount()
    {
        return this.coolDownFriends.Count;
    }

    /// <summary>
    /// Clears only the bookkeeping lists; list items already under content are left as they are.
    /// </summary>
    public void Reset()
    {
        this.selectedFriends.Clear();
        this.coolDownFriends.Clear();
    }

    public void Initialize()
    {
        // Unity's overloaded bool conversion is false for a destroyed component, so a late call on
        // a destroyed tab returns here instead of touching its fields.
        if (!this)
        {
            return;
        }
        // Without a Facebook login the tab shows no list and hides its send button.
        if (!FB.IsLoggedIn)
        {
            this.inviteButton.gameObject.SetActive(false);
            return;
        }
        if (ClubInviteManager.Inst.activeTab != this)
        {
            return;
        }
        this.inviteButton.gameObject.SetActive(true);
        // CreateAndInitializeFriendItem appends to the cooldown list for every item it builds, so
        // clearing here keeps a rebuild from counting friends twice.
        this.coolDownFriends.Clear();
        if (this.friendData == null || this.friendData.Count == 0)
        {
            ClubInviteManager.Inst.nofriendsMsg.SetActive(true);
        }
        else
        {
            if (ClubInviteManager.Inst.activeTab != this)
            {
                return;
            }
            // Selected friends are built first so they head the list; ShowFBFriends then counts
            // them against friendsLimit and skips them.
            this.ShowSelectedFriends();
            this.ShowFBFriends(this.friendData);
            // shouldSelectAll is a one-shot flag, set by the AskForHelp dialogs before the tab is
            // reopened, and it is reset before SelectAll runs.
            if (this.shouldSelectAll)
            {
                this.shouldSelectAll = false;
                ClubInviteManager.Inst.SelectAll();
            }
            this.UpdateSelectedFriendsCount();
        }
    }

    private void ShowSelectedFriends()
    {
        int i = 0;
        foreach (Dictionary<string, object> item_0 in this.selectedFriends)
        {
            this.CreateAndInitializeFriendItem(item_0);
            i += 1;
        }
    }

    private void ShowFBFriends(List<object> friends)
    {
        // i counts items shown so far, starting with the selected ones. For example, with
        // friendsLimit 50, 10 selected friends and 100 friends, j only looks at the first 50
        // entries, and the loop stops once i reaches 50. That is at most 40 new items, and entries
        // past index 49 are never shown.
        int i = this.selectedFriends.Count;
        for (int j = 0; j < Math.Min(ClubInviteManager.Inst.friendsLimit, friends.Count); j += 1)
        {
            if (i >= ClubInviteManager.Inst.friendsLimit)
            {
                break;
            }
            Dictionary<string, object> dictionary = (Dictionary<string, object>)friends[j];
            if (this.IsSelected(dictionary))
            {
                continue;
            }
            this.CreateAndInitializeFriendItem(dictionary);
            i += 1;
        }
    }

    /// <summary>
    /// Gets the item object from the manager for this friend and returns it. The private overload
    /// does nothing when the manager returns null.
    /// </summary>
    public GameObject CreateAndInitializeFriendItem(object friend)
    {
        GameObject gameObject = ClubInviteManager.Inst.GetClubInviteListItem((Dictionary<string, object>)friend);
        this.CreateAndInitializeFriendItem(friend, gameObject);
        return gameObject;
    }

    private void CreateAndInitializeFriendItem(object friend, GameObject friendObj)
    {
        if (friendObj == null)
        {
            return;
        }
        ClubInviteListItem clubInviteListItem = friendObj.GetComponent<ClubInviteListItem>();
        object idValue = null;
        string userId = string.Empty;
        Dictionary<string, object> dictionary = friend as Dictionary<string, object>;
        // If the dictionary has no "id", userId stays empty and the cooldown lookup below is made
        // with the empty string.
        if (dictionary.TryGetValue("id", out idValue))
        {
            userId = idValue.ToString();
        }
        // Remaining cooldown as a fraction from 0 to 1. With hoursPerAskHelp 24 and 6 hours since
        // help: 1 - min(1, 6/24) = 0.75. At 24 hours or more the value is 0, and the friend is not
        // added to coolDownFriends.
        float cooldownValue = 1 - Mathf.Min(1, (float)ClubInviteManager.savedData.HoursSinceHelp(userId) / ClubInviteManager.Inst.hoursPerAskHelp);
        if (cooldownValue > 0)
        {
            this.coolDownFriends.Add(dictionary);
        }
        // The item's Initialize sequence is run through UpdateMgr rather than being called
        // directly.
        UpdateMgr.Inst.StartSequence(clubInviteListItem.Initialize(dictionary, cooldownValue), SequenceType.Normal, true);
        Transform transform = friendObj.transform;
        // After reparenting under content, the local transform is reset so the item sits at
        // identity scale, rotation and position in the list layout.
        transform.SetParent(this.content);
        transform.localScale = Vector3.one;
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
        // Restores the checked look for friends selected before this rebuild; unselected items
        // keep whatever look Initialize gave them.
        if (this.IsSelected(clubInviteListItem.friendData))
        {
            clubInviteListItem.selected = true;
            clubInviteListItem.checkmark.SetActive(true);
            clubInviteListItem.uncheckmark.SetActive(false);
        }
    }

    public void UpdateSelectedFriendsCount()
    {
        // The translated "socialui_selectioncount" string is used as a format string, with the
        // selection count as its argument.
        ClubInviteUIController.Inst.selectedFriendsCount.text = string.Format(Text.Inst.TranslateIfContains("socialui_selectioncount"), selectedFriends.Count);
        ClubInviteManager.Inst.UpdateSelectAllText();
    }

    /// <summary>
    /// Hides the send button whenever the tab is disabled; Initialize shows it again for the
    /// active, logged-in tab.
    /// </summary>
    private void OnDisable()
    {
        this.inviteButton.gameObject.SetActive(false);
    }

    public void OnClickInGameFriendSocialButton()
    {
        // The shared UI controller's isAskForHelp flag decides which action the single button
        // performs.
        if (ClubInviteUIController.Inst.isAskForHelp)
        {
            TripeaksAnalyticsV2.SendUIEvent("askForHelp_button", "clicked");
            this.AskForHelp();
        }
        else
        {
            TripeaksAnalyticsV2.SendUIEvent("inviteToClub_button", "clicked");
            this.InviteToClub();
        }
    }

    private void AskForHelp()
    {
        // The button stays non-interactable until the Facebook callback below re-enables it.
        this.inviteButton.interactable = false;
        TriPeaksAnalyticsHelper.savedData.totalTimesFacebookAskHelpClicked += 1;

        idsToSend.Clear();
        foreach (Dictionary<string, object> item_0 in this.selectedFriends)
        {
            idsToSend.Add(item_0["id"].ToString());
        }
        // Only the first friendsToInviteLimit ids, in selection order, are sent. For example, with
        // a limit of 50 and 60 selected, the last 10 are dropped.
        if (idsToSend.Count > ClubInviteManager.Inst.friendsToInviteLimit)
        {
            idsToSend = idsToSend.GetRange(0, ClubInviteManager.Inst.friendsToInviteLimit);
        }

        if (idsToSend.Count > 0)
        {
            FB.AppRequest(Text.Inst["socialui_help_message"], idsToSend, null, null, null, KEY_HELP_ME, Text.Inst["socialui_help_title"], delegate(IAppRequestResult r)
            {
                bool failed = false;
                // These keys are used only by the failure alert.
                string messageKey = "error_unexpected_msg";
                string titleKey = "socialui_helpsuccess_title";
                if (r == null)
                {
                    failed = true;
                }
                else if (!string.IsNullOrEmpty(r.Error))
                {
                    TPL.Warn("AskForHelp: " + r.Error, TPL.Topic.NONE, false, null);
                    failed = true;
                }
                else if (!r.Cancelled)
                {
                    try
                    {
                        IDictionary<string, object> resultDictionary = r.ResultDictionary;
                        if (resultDictionary.ContainsKey("request"))
                        {
                            string requestID = r.RequestID;
                            if (resultDictionary.ContainsKey("to"))
                            {
                                // For each recipient, the code reports goal progress, sends an
                                // analytics event and calls MarkHelp on the same saved data whose
                                // HoursSinceHelp drives the cooldown in
                                // CreateAndInitializeFriendItem.
                                foreach(string to in r.To)
                                {
                                    PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.ASK_FOR_HELP, 1);
                                    TripeaksAnalyticsV2.SendFacebookEvent("ask_for_help", FacebookAPI.SafeUserId, to, requestID);
                                    ClubInviteManager.savedData.MarkHelp(to.ToString());
                                }
                            }
                            else
                            {
                                TPL.Warn("fb_gift result.Text does not have 'to' as a key" + r.RawResult, TPL.Topic.NONE, false, null);
                            }
                        }
                        else
                        {
                            TPL.Warn("fb_gift result.Text does not have 'request' as a key" + r.RawResult, TPL.Topic.NONE, false, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        TPL.Warn("fb_gift could not parse ask help result.Text: " + r.RawResult + " Exception: " + ex, TPL.Topic.NONE, false, null);
                        failed = true;
                    }
                    // The selection is cleared after any non-cancelled result, even when parsing
                    // failed, so friends who were helped do not stay checked.
                    if(this.selectedFriends != null)
                        this.selectedFriends.Clear();
                }
                if (!r.Cancelled)
                {
                    if (!failed)
                    {
                        // Either alert, when dismissed, marks the in-game tab to select all and
                        // reopens the friends tab, which rebuilds the list with the new cooldowns.
                        // The Inst check skips this if the manager was destroyed while the alert
                        // was open.
                        GenericDialog.Inst.Alert(Text.Inst["socialui_helpsuccess_title"], Text.Inst["socialui_helpsuccess_message"], "OK", delegate ()
                        {
                            if (ClubInviteManager.Inst)
                            {
                                ClubInviteManager.Inst.inGameTab.shouldSelectAll = true;
                                ClubInviteManager.Inst.OnClickTripeaksFriends(true);
                            }
                        });
                    }
                    else
                    {
                        GenericDialog.Inst.Alert(Text.Inst[titleKey], Text.Inst[messageKey], "OK", delegate ()
                        {
                            if (ClubInviteManager.Inst)
                            {
                                ClubInviteManager.Inst.inGameTab.shouldSelectAll = true;
                                ClubInviteManager.Inst.OnClickTripeaksFriends(true);
                            }
                        });
                    }
                }
                // The button may have been destroyed while the Facebook dialog was open; Unity's
                // null check avoids touching it then.
                if(this.inviteButton)
                    this.inviteButton.interactable = true;
            });
        }
        else
        {
            GenericDialog.Inst.Alert(Text.Inst["socialui_noselection_title"], Text.Inst["socialui_noselection_message"], "OK");
        }
    }

    /// <summary>
    /// Two limits apply here. More than friendsLimit selected aborts with an alert; anything above
    /// friendsToInviteLimit is then cut down to the first friendsToInviteLimit ids. Unlike
    /// AskForHelp, this path leaves the selection as it is after sending.
    /// </summary>
    public void InviteToGame()
    {
        TripeaksAnalyticsV2.SendUIEvent("inviteToGame_button", "clicked");
        List<string> list = new List<string>();
        foreach (Dictionary<string, object> item_0 in this.selectedFriends)
        {
            list.Add(item_0["id"].ToString());
        }
        if (list.Count > ClubInviteManager.Inst.friendsLimit)
        {
            GenericDialog.Inst.Alert(Text.Inst.TranslateIfContains("socialui_noselection_title"), string.Format(Text.Inst.TranslateIfContains("socialui_friend_limit"),ClubInviteManager.Inst.friendsLimit), "OK");
            return;
        }
        if (list.Count > 0)
        {
            this.inviteButton.interactable = false;

            if (list.Count > ClubInviteManager.Inst.friendsToInviteLimit)
            {
                list = list.GetRange(0, ClubInviteManager.Inst.friendsToInviteLimit);
            }

            FB.AppRequest(Text.Inst["socialui_invite_message"], list, null, null, null, KEY_INVITE, Text.Inst["socialui_invite_title"], delegate(IAppRequestResult r)
            {
                bool failed = false;
                if (r == null || !string.IsNullOrEmpty(r.Error))
                {
                    failed = true;
                }
                else if (!r.Cancelled)
                {
                    try
                    {
                        IDictionary<string, object> resultDictionary = r.ResultDictionary;
                        if (resultDictionary.ContainsKey("request"))
                        {
                            string requestID = r.RequestID;
                            if (resultDictionary.ContainsKey("to"))
                            {
                                foreach(string to in r.To)
                                {
                                    TripeaksAnalyticsV2.SendFacebookEvent("invite_friend", FacebookAPI.SafeUserId, to, requestID);
                                    PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.INVITE_FRIEND, 1);
                                }
                            }
                            else
                            {
                                TPL.Warn("fb_invite result.Text does not have 'to' as a key: " + r.RawResult, TPL.Topic.NONE, false, null);
                            }
                        }
                        else
                        {
                            TPL.Warn("fb_invite result.Text does not have 'request' as a key" + r.RawResult, TPL.Topic.NONE, false, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        this.inviteButton.interactable = true;
                        TPL.Error("fb_invite could not parse ask help result.Text: " + r.RawResult + " Exception: " + ex, TPL.Topic.NONE, null);
                    }
                }
                if (!r.Cancelled)
                {
                    if (!failed)
                    {
                        GenericDialog.Inst.Alert(Text.Inst["socialui_invitesuccess_title"], Text.Inst["socialui_invitesuccess_message"], "OK");
                    }
                    else
                    {
                        GenericDialog.Inst.Alert(Text.Inst["socialui_invitesuccess_title"], Text.Inst["error_unexpected_msg"], "OK");
                    }
                }
                this.inviteButton.interactable = true;
            });
        }
        else
        {
            GenericDialog.Inst.Alert(Text.Inst["socialui_noselection_title"], Text.Inst["socialui_noselection_message"], "OK");
        }
    }

    private void InviteToClub()
    {
        // Returns before the button is disabled, so an empty selection leaves the button usable.
        if (selectedFriends.Count == 0)
        {
            GenericDialog.Inst.Alert(Text.Inst["socialui_noselection_title"], Text.Inst["socialui_noselection_message"], "OK");
            return;
        }
        this.inviteButton.interactable = false;

        // Facebook ids are turned into player models and their uuid values, because the club
        // operations take those ids rather than Facebook ids.
        List<string> userIds = new List<string>();
        foreach (Dictionary<string, object> item_0 in this.selectedFriends)
        {
            userIds.Add(item_0["id"].ToString());
        }

        List<string> inviteeIds = new List<string>();
        ProfilePageData.Inst.GetPlayerModelByFbID(userIds.ToArray(), delegate(PlayerModel[] playerModels)
        {
            // A null model array ends the operation silently, only re-enabling the button.
            if (playerModels == null)
            {
                this.inviteButton.interactable = true;
                return;
            }

            // Only friends for whom a model came back are invited, so inviteeIds can be shorter
            // than the selection.
            foreach (PlayerModel playerModel in playerModels)
            {
                inviteeIds.Add(playerModel.uuid);
            }

            string userId = PlayerData.GetPlayerData().userId;
            // The club is looked up by the current player's own user id; the invitees go to that
            // club.
            ClubsOperationManager.Inst.GetClubByUserId(userId, delegate(ClubModel clubModel, ClubsOperationError clubError)
            {
                // load club model failed, just return
                if (clubError != null)
                {
                    if (this.inviteButton)
                        this.inviteButton.interactable = true;
                    return;
                }

                // user is club owner or club is public club, use invite message operation
                if (clubModel.ownerId == userId || clubModel.membership == ClubModel.Membership_Public)
                {
                    ClubsOperationManager.Inst.InviteMembers(userId, clubModel.clubId, inviteeIds.ToArray(), "club_invite", delegate(ClubsOperationError error) {
                        if (error == null) // succeed
                        {
                            GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, ClubsText.CLUB_INBOX_INVITE_SENT_SUCCESS, "OK");
                        }
                        else // failed
                        {
                            string message = ClubsText.UNKNOWN_ERROR_MSG;

                            // user already left the club
                            if (error.code == GAENetworkError.AUTH_FAIL)
                                message = ClubsText.MEMBER_ALREADY_LEFT;
                            else if (error.code == GAENetworkError.NOT_FOUND)
                                message = ClubsText.CLUB_NON_EXIST;

                            GenericDialog.Inst.Alert(error.alertTitle, message, "OK");
                        }
                        if (this.inviteButton)
                            this.inviteButton.interactable = true;
                    });
                }
                else// user is normal member and club is private say, use recommend operation
                {
                    // Same result handling as the invite branch, with only the success message
                    // differing.
                    ClubsOperationManager.Inst.RecommendClub(userId, clubModel.clubId, inviteeIds.ToArray(), "club_invite", delegate(ClubsOperationError error)
                    {
                        if (error == null) // succeed
                        {
                            GenericDialog.Inst.Alert(ClubsText.CLUB_INBOX_GENERIC_TITLE_SUCCESS, ClubsText.CLUB_INBOX_RECOMMEND_SENT_SUCCESS, "OK");
                        }
                        else // failed
                        {
                            string message = ClubsText.UNKNOWN_ERROR_MSG;

                            // user already left the club
                            if (error.code == GAENetworkError.AUTH_FAIL)
                                message = ClubsText.MEMBER_ALREADY_LEFT;
                            else if (error.code == GAENetworkError.NOT_FOUND)
                                message = ClubsText.CLUB_NON_EXIST;

                            GenericDialog.Inst.Alert(error.alertTitle, message, "OK");
                        }
                        if (this.inviteButton)
                            this.inviteButton.interactable = true;
                    });
                }

            }, false);

        });
    }
}
