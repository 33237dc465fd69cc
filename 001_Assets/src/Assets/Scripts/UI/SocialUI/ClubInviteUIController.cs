/*
 * Singleton Unity controller for the friend-invite panel: the static loaders have
 * PrefabInstance.UseType create the prefab, and Awake stores the first instance in Inst before the
 * caller's action runs on it. Start fills the fixed localized labels. Each show checks the
 * Facebook login state and either shows the login panel or has ClubInviteManager refresh the
 * friend tabs, then picks the club tab label based on isAskForHelp and the player's club
 * membership. Hiding clears the manager's pool.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Ixviro.V1_1;
using System.Collections.Generic;

public class ClubInviteUIController : UIBaseController
{
	public GameObject	facebookLogin;
	public UnityEngine.UI.Text	recommendText;
	public UnityEngine.UI.Text selectedFriendsCount;
	public UnityEngine.UI.Text toggleSelectAll;
	public UnityEngine.UI.Text allFriends;
	public UnityEngine.UI.Text tripeaksFriends;
	public UnityEngine.UI.Text fbLoginText;
	public UnityEngine.UI.Text fbLoginBtnText;
	public UnityEngine.UI.Text fbNoClubText;
	public UnityEngine.UI.Text searchForFriends;
	public UnityEngine.UI.Text inviteToGame;
	public UnityEngine.UI.Text inviteToClub;

	public static ClubInviteUIController Inst;
	static Delegates.ActionWithReturn<bool> precheck;

	public bool isAskForHelp = true;

	public static void LoadAndCall(Delegates.Action<ClubInviteUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		// Cached once; the lambda reads Inst when it is called, so it reports whether an instance
		// exists at that point rather than when it was created.
		precheck ??= () => Inst;
		PrefabInstance.UseType<ClubInviteUIController>(precheck, () =>
		{
			action(Inst);
		},callOnFailure, activityIndicator);

	}
	public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubInviteUIController> action, bool callOnFailure = false, bool activityIndicator = true)
	{
		bool loaded = false;
		object result = null;
		// The true passed below makes the callback run even when loading fails, so loaded is
		// always set and the wait loop ends; the caller's callOnFailure only decides whether the
		// action runs with a null Inst.
		PrefabInstance.UseType<ClubInviteUIController>(() => Inst, () =>
		{
			loaded = true;
			if (Inst || callOnFailure)
			{
				result = action(Inst);
			}
		}, true, activityIndicator);
		while (!loaded)
			yield return null;
		// The last value yielded is the action's handle, or null when the action was skipped.
		yield return result;
	}

	void Awake()
	{
		// A second copy destroys itself and leaves Inst pointing at the first.
		if (Inst != null)
		{
			Debug.LogError("Multiple instance of ThreeOffersPopupUI ...");
			Destroy(gameObject);
			return;
		}

		Inst = this;
		GetComponent<Canvas>().worldCamera = Camera.main;
	}

	void Start()
	{
		// The reward is divided by 1000 and suffixed with K, so 5000 shows as "5K".
		InlinePicText.DrawLocalizedText(recommendText, string.Format(Text.Inst.TranslateIfContains("socialui_header_invite"), InboxFBMsgManager.Inst.joinedReward/1000 + "K"));
		toggleSelectAll.text = Text.Inst.TranslateIfContains("socialui_button_selectall");
		allFriends.text = Text.Inst.TranslateIfContains("all_friends");
		tripeaksFriends.text = Text.Inst.TranslateIfContains("tripeaks_friends");
		searchForFriends.text = Text.Inst.TranslateIfContains("search_friends");
		inviteToGame.text = Text.Inst.TranslateIfContains("btn_invite_game");
		fbLoginText.text = Text.Inst.TranslateIfContains("club_facebook_login");
		fbLoginBtnText.text = Text.Inst.TranslateIfContains("login");
		// Starts at zero because nothing is selected before the friend list loads.
		selectedFriendsCount.text = string.Format(Text.Inst.TranslateIfContains("socialui_selectioncount"), 0);
	}

	protected override void OnDidStartShow()
	{
		base.OnDidStartShow();
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			facebookLogin.SetActive(false);
			// Both tabs are flagged to select everything before the refresh, so the callback's
			// select-all applies to freshly loaded lists.
			ClubInviteManager.Inst.invitableTab.shouldSelectAll = true;
			ClubInviteManager.Inst.inGameTab.shouldSelectAll = true;
			ClubInviteManager.Inst.RefreshFriends(true, isAskForHelp, () =>
			{
                // The refresh completes later; this Unity null check skips the work if the panel
                // was destroyed in the meantime.
                if (!this)
                    return;
                
				ClubInviteManager.Inst.OnClickAllFriends(true);
			});
			if (isAskForHelp)
			{
				inviteToClub.text = Text.Inst.TranslateIfContains("socialui_tab_help");
				fbNoClubText.text = Text.Inst.TranslateIfContains("socialui_no_tripeaks_friends");
			}
			else
			{
				fbNoClubText.text = Text.Inst.TranslateIfContains("club_no_friends_in_club");

				var curPlayerId = PlayerData.GetPlayerData().userId;
                ClubsOperationManager.Inst.GetClubByUserId(curPlayerId, (clubModel, clubError) =>
                {
                    if (!this)
                        return;

                    if (clubError == null)
                    {
                        // A member who joined by invite and does not own the club gets the
                        // recommend label; everyone else gets the invite label. On an error the
                        // label stays unchanged.
                        if (clubModel.membership == ClubModel.Membership_Invite && clubModel.ownerId != curPlayerId)
                        {
                            inviteToClub.text = Text.Inst.TranslateIfContains("btn_recommend_club");
                        }
                        else
                        {
                            inviteToClub.text = Text.Inst.TranslateIfContains("btn_invite_club");
                        }
                    }
                },false);
			}
		}
		else
		{
			// Without a login, no friend refresh happens and the tab labels are not set.
			facebookLogin.SetActive(true);
		}
	}

	public void OnCloseButtonClick()
	{
		UpdateMgr.Inst.StartSequence(DoCloseButtonClick());
	}

	IEnumerator DoCloseButtonClick()
	{
		ClubInviteManager.Inst.HideClubInvite();
		yield return WaitHide();
	}

    public bool IsShowing()
    {
        return panel.activeInHierarchy;
    }

	public CoroutineHandle OnFacebookLoginButtonClicked()
	{
		return UpdateMgr.Inst.StartSequence(DoOnFbButtonClicked(), SequenceType.RealTime);
	}

	IEnumerator DoOnFbButtonClicked()
	{
		bool process = true;
		// The coroutine ends once the login callback fires, whether or not the login succeeded.
		CDKFacebookLogin.LoginWithFacebook((success) =>
		{
			process = false;
		});

		while (process)
			yield return null;
	}

	protected override void OnDidFinishHide()
	{
		base.OnDidFinishHide();
		// The pooled entries are released only after the hide finishes.
		ClubInviteManager.Inst.ClearPool();
	}
}
