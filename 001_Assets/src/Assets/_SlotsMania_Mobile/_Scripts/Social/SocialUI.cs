/*
 * Central singleton for the social panel. It holds the reward and limit settings, fetches Facebook
 * friends and invitable friends, and shows or hides the panel. Start subscribes GetFriends to
 * TriPeaks.onStartAfterLogin, and OnDestroy unsubscribes it. Each fetch clears its list, calls the
 * Graph API, and on success fills the list, sets its loaded flag and raises its static callback.
 * The Refresh methods refetch a list and give a SocialContent fresh selection and cooldown sets
 * before telling it to refresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Facebook.Unity;
using Raltero.Api;

public class SocialUI : MonoBehaviour
{
    public Animator        socialRootAnimator;
    public GameObject    notificationBadge;

	/// <summary>
	/// Set unconditionally in Awake, so the most recently awakened instance wins; OnDestroy clears
	/// it.
	/// </summary>
	public static SocialUI Inst;
	/// <summary>
	/// Raised only after a successful fetch; a failed or null result never raises it.
	/// </summary>
	public static Delegates.Action onGetFriendsDone;
    public static Delegates.Action onGetInvitableFriendsDone;

	public int friendsLimit = 50;
	public int friendsToInviteLimit = 50;
	public float hoursPerInvite = 24f;
	public float hoursPerAskHelp = 24f;
	public int joinedReward = 15000;
	public int giftReward = 3000;
    public int collectHelpLimit = 500;
    [NonSerialized]
    public bool askHelpDelayInSeconds = false;
    // debug: invites cool down for Const.D_InviteMinDelayOverrideInMinutes only
    [NonSerialized]
    public bool speedUp = false;
	// minutes between two invites to a friend
	public double friendsMinDelay { get { return hoursPerInvite * 60.0; } }
	// hours between two asks for help to a friend (in seconds when askHelpDelayInSeconds)
	public double askHelpMinDelay { get { return hoursPerAskHelp; } }
	/// <summary>
	/// Hours converted to seconds, e.g. 24 hours gives 86400.
	/// </summary>
	public double askHelpMinDelayInSeconds { get { return hoursPerAskHelp * 3600.0; } }

	public List<object> invitableFriends = new List<object>();
	public List<object> friends = new List<object>();
	public SocialContent askHelpSocialContent;
	public SocialContent inviteSocialContent;

	/// <summary>
	/// Only a successful fetch callback sets these flags, so after an error isFinishedLoading stays
	/// false until a later successful fetch.
	/// </summary>
	private bool isFriendsFinishedLoading = false;
	private bool isInvitableFrinedsFinishedLoading = false;

	/// <summary>
	/// Gets a value indicating whether this instance is finished loading.
	/// </summary>
	public bool isFinishedLoading
	{
		get
		{
			return isFriendsFinishedLoading && isInvitableFrinedsFinishedLoading;
		}
	}


	void Awake ()
	{
		Inst = this;
	}

	void OnEnable ()
	{
		// Cleared on every enable, so isFinishedLoading reflects only fetches completed since the
		// last enable.
		isFriendsFinishedLoading = false;
		isInvitableFrinedsFinishedLoading = false;
	}

	void OnDestroy ()
	{
		Inst = null;
        if(TriPeaks.Inst)
        {
		  TriPeaks.Inst.onStartAfterLogin -= GetFriends;
        }
	}

	void Start()
	{
        if (TriPeaks.Inst)
        {
            TriPeaks.Inst.onStartAfterLogin += GetFriends;
        }
    }

    private void Login()
    {
        CDKFacebookLogin.LoginWithFacebook(delegate (bool success)
        {
        });
    }

    private void OnCheckFacebookNotifications(bool show)
    {
        notificationBadge.SetActive(show);
    }

    public void GetFriends()
	{
		if(!FB.IsLoggedIn)
		{
			return;
		}

		// Both fetches run independently, and their callbacks can arrive in either order.
		UpdateMgr.Inst.StartSequence(DoGetFriends(), SequenceType.Normal, true);
        UpdateMgr.Inst.StartSequence(DoGetInvitableFriends(), SequenceType.Normal, true);
    }

    public void GetAskHelpFriends()
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }

        UpdateMgr.Inst.StartSequence(DoGetFriends(), SequenceType.Normal, true);
    }

    private System.Collections.IEnumerator DoGetFriends ()
    {
		// The list is cleared at once but filled only in the callback, so anything reading it in
		// between sees it empty.
		friends.Clear();

		FB.API("/me/friends?fields=id,name,picture", HttpMethod.GET, delegate(IGraphResult r)
        {
            if (r == null)
            {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, fallback: true);
                return;
            }
            if (!string.IsNullOrEmpty(r.Error))
            {
                Log("friends: " + r.Error, 3);
                return;
            }
            // The response is parsed as a JSON object, and only its "data" array is added; other
            // keys are ignored.
            object obj = Json.Deserialize(r.RawResult);
            Dictionary<string, object> dict = (Dictionary<string, object>) obj;
            if (dict.ContainsKey("data"))
            {
                friends.AddRange ((List<object>) dict ["data"]);
            }

            Log("Friends.Count: " + friends.Count);
			isFriendsFinishedLoading = true;
            if (onGetFriendsDone != null)
            {
                onGetFriendsDone();
            }
        }, null);

		// Yields once right after issuing the request, so the sequence ends before the Graph
		// response arrives.
		yield return null;
    }

	public void GetInvitableFriends()
	{
		if(!FB.IsLoggedIn)
		{
			return;
		}
		
		UpdateMgr.Inst.StartSequence(DoGetInvitableFriends(), SequenceType.Normal, true);
    }
	
	private System.Collections.IEnumerator DoGetInvitableFriends ()
	{
		invitableFriends.Clear();
		
		FB.API("/me/invitable_friends", HttpMethod.GET, delegate(IGraphResult r)
        {
            if (r == null)
            {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, fallback: true);
                return;
            }
            if (!string.IsNullOrEmpty(r.Error))
            {
                Log("invitable_friends: " + r.Error, 3);
                return;
            }
            object obj = Json.Deserialize(r.RawResult);
            Dictionary<string, object> dict = (Dictionary<string, object>)obj;
            if (dict.ContainsKey("data"))
            {
                invitableFriends.AddRange((List<object>)dict ["data"]);
            }

            Log("invitableFriends.Count: " + invitableFriends.Count);
            isInvitableFrinedsFinishedLoading = true;
            if (onGetInvitableFriendsDone != null)
            {
                onGetInvitableFriendsDone();
            }
        }, null);
		
		yield return null;
	}

    public string JoinedRewardString()
    {
        return SmartMoney.AbbreviatePrice(joinedReward);
    }

    public string GiftRewardString()
    {
        return SmartMoney.AbbreviatePrice(giftReward);
    }

    /// <summary>
    /// When not logged in, this only starts a login whose callback is empty, so the panel opens
    /// only on a later Show. When logged in, it prefetches friend info, pauses the app, activates
    /// the panel root and binds the back button to Hide.
    /// </summary>
    public void Show()
    {
        if (!FB.IsLoggedIn)
        {
            Login();
        }
        else
        {
            UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetFriendsinfo((Dictionary<string, PlayerModel> playerData) =>
            {

            }), SequenceType.Normal, true);
            RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Paused;
            socialRootAnimator.gameObject.SetActive(true);

            HardwareEventsUtils.RegisterBackBtnEvent("Social", Hide);
        }
    }

    public void Hide()
    {
        HardwareEventsUtils.UnregisterBackBtnEvent("Social", Hide);
        // The root is not deactivated here; the "hide" animator trigger drives the closing.
        socialRootAnimator.SetTrigger("hide");
        RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Playing;
    }

    public void RefreshAskHelp()
    {
        GetAskHelpFriends();
        // New sets replace the old ones before Refresh runs; the friend fetch started just above
        // completes later.
        askHelpSocialContent.selectedFriends = new HashSet<Dictionary<string, object>>();
        askHelpSocialContent.cooldownFriends = new HashSet<Dictionary<string, object>>();
        askHelpSocialContent.Refresh();
    }

    public void RefreshInvite()
    {
        GetInvitableFriends();
        inviteSocialContent.selectedFriends = new HashSet<Dictionary<string, object>>();
        inviteSocialContent.cooldownFriends = new HashSet<Dictionary<string, object>>();
        inviteSocialContent.Refresh();
    }

    /// <summary>
    /// The body is empty, so every Log call produces no output.
    /// </summary>
    public static void Log(string msg, int type = 0)
    {
    }

}
