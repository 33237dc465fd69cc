/*
 * Builds requests for a remote clubs service and passes them to a shared network layer through one
 * generic Request method. Each public method either fills a dictionary body and sends it to a path
 * under "clubs", or packs its arguments into a query string, sends a null body and adds a
 * signature path. That signature path is the same route with a "/tripeaks/" prefix and no query.
 * Request checks reachability first, sends through GAENetwork.Inst.NetworkRequestV2, then gives
 * the caller's handler either a typed model or a GAENetworkError. List replies arrive as a
 * GAEMetaDataArrayWrapperModel whose array is unwrapped before the handler is called, and a single
 * shared instance is reached through Inst.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;
using Raltero.Api;

public class ClubsNetwork
{
    /// <summary>
    /// Backing field for Inst; it stays null until the first read of Inst or until a caller assigns
    /// it.
    /// </summary>
    private static ClubsNetwork inst;

    /// <summary>
    /// Read once when an instance is built, as the Unity system language enum name, such as
    /// "English" for SystemLanguage.English. A later change of device language is not seen by this
    /// instance. Sent as langId by CreateClub, JoinClub, RequestJoin and both GetRecommendedClubs
    /// overloads.
    /// </summary>
    private string langId = Application.systemLanguage.ToString();

	public ClubsNetwork()
    {
	}

    /// <summary>
    /// Root path segment for every route here: body requests use it bare or with a suffix, and each
    /// signature path repeats it after the "/tripeaks/" prefix.
    /// </summary>
    private static string CLUB_BASE_URL = "clubs";

    /// <summary>
    /// The shared instance is created on the first read. The setter replaces it for every later
    /// reader. Assigning null makes the next read build a fresh instance, which reads langId again.
    /// </summary>
    public static ClubsNetwork Inst
    {
        get
        {
            if (inst == null)
                inst = new ClubsNetwork();
            return inst;
        }
        set
        {
            inst = value;
        }
    }

    /// <summary>
    /// Sends the new club's settings as a body to the bare clubs path. handler defaults to null,
    /// and Request then drops the reply. The handler's declared type still fixes the model the
    /// reply is cast to, ClubModel here.
    /// </summary>
    public void CreateClub(string userId_, string clubName_, string iconId_, string motto_, int requiredIslandId_, string membership, Delegates.Action<ClubModel, GAENetworkError> handler = null)
    {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubName"] = clubName_;
        mParams["motto"] = motto_;
		mParams ["langId"] = langId;
        mParams["iconId"] = iconId_;
        mParams["requiredIslandId"] = requiredIslandId_;
        mParams["membership"] = membership;
        Request(CLUB_BASE_URL, mParams, handler);
    }

    /// <summary>
    /// Same settings as CreateClub but keyed by clubId and sent to clubs/manage; no clubName and no
    /// langId are sent.
    /// </summary>
    public void ManageClub(string clubId_, string userId_, string motto_, string iconId_, int requiredIslandId_, string membership, Delegates.Action<ClubModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubId"] = clubId_;
        mParams["motto"] = motto_;
        mParams["iconId"] = iconId_;
        mParams["requiredIslandId"] = requiredIslandId_;
        mParams["membership"] = membership;
        Request(CLUB_BASE_URL + "/manage", mParams, handler);
    }

	/// <summary>
	/// Sends the club id with a test name and cohort name to clubs/assignabtest; the reply is read
	/// as a ClubModel.
	/// </summary>
	public void AssignClubAbTest(string clubId, string abTestName, string cohortName, Delegates.Action<ClubModel, GAENetworkError> handler) {
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams["clubId"] = clubId;
		mParams["abTestName"] = abTestName;
		mParams["cohortName"] = cohortName;
		Request(CLUB_BASE_URL + "/assignabtest", mParams, handler);
	}

    /// <summary>
    /// clubs/members is shared by the leave, join, kick, promote, promoteCo and revokeCo actions,
    /// and the action key alone tells them apart, so its value must match exactly. Leave sends only
    /// the user id and no club id.
    /// </summary>
    public void LeaveClub(string userId_, Delegates.Action<ClubModel, GAENetworkError> handler)
    {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["action"] = "leave";

        Request(CLUB_BASE_URL + "/members", mParams, handler);
    }

    /// <summary>
    /// progress is sent as its decimal string, such as "12" for 12, while RequestJoin puts the int
    /// itself in the body. ver is read from RalteroApplication at call time and sent as its
    /// ToString. invitationId is sent unchanged, whatever the caller passes.
    /// </summary>
    public void JoinClub(string userId_, int progress_, string clubId_, string invitationId, Delegates.Action<ClubModel, GAENetworkError> handler)
    {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["progress"] = progress_.ToString();
        mParams["clubId"] = clubId_;
        mParams["invitationId"] = invitationId;
        mParams["langId"] = langId;
        mParams["action"] = "join";
        mParams["ver"] = RalteroApplication.Instance.ApplicationInfo.AppVersion.ToString();

        Request(CLUB_BASE_URL + "/members", mParams, handler);
    }

    /// <summary>
    /// Unlike the other membership calls, the reply is read as an InboxMessageModel, not a
    /// ClubModel. It sends username and recMsgId along with the same langId, progress and ver
    /// values as JoinClub.
    /// </summary>
    public void RequestJoin(string userId_, string username, string clubId, string recMsgId, int progress, Delegates.Action<InboxMessageModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["username"] = username;
        mParams["clubId"] = clubId;
        mParams["recMsgId"] = recMsgId;
		mParams["langId"] = langId;
        mParams["progress"] = progress;
        mParams["ver"] = RalteroApplication.Instance.ApplicationInfo.AppVersion.ToString();

        Request(CLUB_BASE_URL + "/reqjoin", mParams, handler);
    }

    /// <summary>
    /// The caller's response string is sent unchanged under the key res; its value is not checked
    /// here.
    /// </summary>
    public void RequestResponse(string userId_, string clubId, string reqMsgId, string response, Delegates.Action<ClubModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams["userId"] = userId_;
		mParams["clubId"] = clubId;
		mParams["reqMsgId"] = reqMsgId;
		mParams["res"] = response;
		Request(CLUB_BASE_URL + "/reqresponse", mParams, handler);
    }

    /// <summary>
    /// The reply is a wrapper whose array holds member models, and only that array is handed on. A
    /// null wrapper gives the handler null plus whatever error came back. That error is itself null
    /// when Request received a literal null payload.
    /// </summary>
    public void KickMember(string userId_, string kickUserId, string eventId, Delegates.Action<ClubMemberModel[], GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["kickId"] = kickUserId;
        mParams["eventId"] = eventId;
        mParams["action"] = "kick";

        Request<GAEMetaDataArrayWrapperModel<ClubMemberModel>>(CLUB_BASE_URL + "/members", mParams, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        });
    }

    /// <summary>
    /// Joins the ids with underscores and sends them as one inviteeIds value, so {"a","b","c"}
    /// becomes "a_b_c". A null array returns at once and the handler is never called. An empty
    /// array leaves the joined value null, and that null is what gets sent.
    /// </summary>
    public void InviteMembers(string userId_, string clubId, string[] inviteeIds, Delegates.Action<GAEMetaDataModel[], GAENetworkError> handler) {
        if (inviteeIds == null) return;
        string inviteesId = null;
        foreach (var inviteeId in inviteeIds) {
            // The first id is taken bare, so the result has no leading underscore; each later id
            // is added after one underscore.
            if (inviteesId == null) {
                inviteesId = inviteeId;
            } else {
                inviteesId = inviteesId + "_" + inviteeId;
            }
        }

        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubId"] = clubId;
        mParams["inviteeIds"] = inviteesId;

        Request<GAEMetaDataArrayWrapperModel<GAEMetaDataModel>>(CLUB_BASE_URL + "/invite", mParams, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        });
    }

    /// <summary>
    /// Single-invite form of InviteMembers on the same clubs/invite route. The one id goes under
    /// inviteeIds with no joining, and the reply array is read as InboxMessageModel items rather
    /// than GAEMetaDataModel.
    /// </summary>
    public void InviteMember(string userId_, string clubId, string inviteeId, Delegates.Action<InboxMessageModel[], GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubId"] = clubId;
        mParams["inviteeIds"] = inviteeId;

        Request<GAEMetaDataArrayWrapperModel<InboxMessageModel>>(CLUB_BASE_URL + "/invite", mParams, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        });
    }

    /// <summary>
    /// Uses action promote with the target under promoteId; PromoteCoordinator uses the same key
    /// with promoteCo instead.
    /// </summary>
    public void PromoteMember(string userId_, string promoteUserId_, Delegates.Action<ClubModel, GAENetworkError> handler)
    {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["promoteId"] = promoteUserId_;
        mParams["action"] = "promote";

        Request(CLUB_BASE_URL + "/members", mParams, handler);
    }

    public void PromoteCoordinator(string userId_, string promoteUserId_, Delegates.Action<ClubModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["promoteId"] = promoteUserId_;
        mParams["action"] = "promoteCo";

        Request(CLUB_BASE_URL + "/members", mParams, handler);
    }

    /// <summary>
    /// The target goes under revokeId, not promoteId, together with action revokeCo.
    /// </summary>
    public void RevokeCoordinator(string userId_, string revokeUserId_, Delegates.Action<ClubModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["revokeId"] = revokeUserId_;
        mParams["action"] = "revokeCo";

        Request(CLUB_BASE_URL + "/members", mParams, handler);
    }

    /// <summary>
    /// Builds the query from user and event ids and adds each flag only when it is true. False
    /// flags are left out rather than sent as false. For example, user u1, event e1, needLastUpdate
    /// true and needDetails false give clubs/member?userId=u1&amp;eventId=e1&amp;lastUpdate=true.
    /// </summary>
    public void GetMember(string userId_, string eventId_, bool needLastUpdate, bool needDetails, Delegates.Action<ClubMemberModel, GAENetworkError> handler)
    {
        string sub = CLUB_BASE_URL + "/member?userId=" + userId_ + "&eventId=" + eventId_;
        if (needLastUpdate)
        {
            sub += "&lastUpdate=true";
        }
        if (needDetails) {
            sub += "&details=true";
        }
        // The signature is the route without its query string, prefixed with /tripeaks/; every
        // query-string method here builds one the same way.
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/member";
        Request<ClubMemberModel>(sub, null, handler, signURL);

    }

    //////////////////get list of members
    public void GetMemberList(string clubId_, string eventGroupId, Delegates.Action<ClubMemberModel[], GAENetworkError> handler, int limit = 25)
    {
        // eventGroupId is added only when it is neither null nor empty. With club c1, no event
        // group and the default limit, the result is clubs/members?clubId=c1&limit=25.
        string sub = CLUB_BASE_URL + "/members?clubId=" + clubId_ + (!String.IsNullOrEmpty(eventGroupId) ? "&eventGroupId=" + eventGroupId : string.Empty) + "&limit=" + limit;
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/members";
        // Only the wrapper's array reaches the caller, or null when the wrapper itself is null.
        Request<GAEMetaDataArrayWrapperModel<ClubMemberModel>>(sub, null, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        }, signURL);
    }

    //////////////////get clubs group
    public void GetClubByUserId(string userId_, Delegates.Action<ClubModel, GAENetworkError> handler)
    {
        // GetClubByUserId and GetClubByClubId share the bare clubs route and signature and differ
        // only in the query key.
        string signURL = "/tripeaks/" + CLUB_BASE_URL;
        Request<ClubModel>(CLUB_BASE_URL + "?userId=" + userId_, null, handler, signURL);
    }

    public void GetClubByClubId(string clubId_, Delegates.Action<ClubModel, GAENetworkError> handler)
    {
        string signURL = "/tripeaks/" + CLUB_BASE_URL;
        Request<ClubModel>(CLUB_BASE_URL + "?clubId=" + clubId_, null, handler, signURL);
    }

    /// <summary>
    /// Queries clubs/feature by userId; the reply is still read as a ClubModel.
    /// </summary>
    public void CheckClubFeatureAndGetClubByUserId(string userId_, Delegates.Action<ClubModel, GAENetworkError> handler)
    {
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/feature";
        Request<ClubModel>(CLUB_BASE_URL + "/feature?userId=" + userId_, null, handler, signURL);
    }

    /// <summary>
    /// The handler receives the whole wrapper, not just its array. The name is escaped, and a null
    /// name becomes empty. cursorStr is appended as given, so a null cursor concatenates as nothing
    /// and leaves a bare &amp;cursorStr= at the end.
    /// </summary>
    public void GetClubsByName(string clubName_, Delegates.Action<GAEMetaDataArrayWrapperModel<ClubModel>, GAENetworkError> handler, string cursorStr = null)
    {
        string signURL = "/tripeaks/" + CLUB_BASE_URL;
        Request<GAEMetaDataArrayWrapperModel<ClubModel>>(CLUB_BASE_URL + "?clubName=" + Uri.EscapeDataString(clubName_ ?? string.Empty) + "&cursorStr=" + cursorStr, null, handler, signURL);
    }

    /// <summary>
    /// ver=3_X is fixed in the query. For example, langId English, limit 3 and progress 40 give
    /// clubs/recommended?ver=3_X&amp;langId=English&amp;limit=3&amp;progress=40.
    /// </summary>
    public void GetRecommendedClubs(int progress, Delegates.Action<ClubRecommendationModel, GAENetworkError> handler, int limit = 3)
    {
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/recommended";
        string sub = CLUB_BASE_URL + "/recommended?ver=3_X&langId=" + langId + "&limit=" + limit + "&progress=" + progress;
        Request<ClubRecommendationModel>(sub, null, handler, signURL);
    }

    /// <summary>
    /// Same route as the other overload, with player and event group ids added through
    /// string.Format. Placeholders {0} to {6} follow the argument order: langId, limit, progress,
    /// userId, current group, previous group, topClubsLimit. A null group id formats as an empty
    /// string.
    /// </summary>
    public void GetRecommendedClubs(string userId_, string eventGroupId_, string preEventGroupId_, int progress_, Delegates.Action<ClubRecommendationModel, GAENetworkError> handler, int topClubLimit_ = 3, int limit = 3)
    {
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/recommended";
        string sub = string.Format(CLUB_BASE_URL + "/recommended?ver=3_X&langId={0}&limit={1}&progress={2}&playerId={3}&currentEventGroup={4}&previousEventGroup={5}&topClubsLimit={6}",
            langId, limit, progress_, userId_, eventGroupId_, preEventGroupId_, topClubLimit_);
        Request<ClubRecommendationModel>(sub, null, handler, signURL);
    }

    /// <summary>
    /// Unlike InviteMembers, inviteeIds arrives as one string and is sent as given, so any joining
    /// of several ids is up to the caller.
    /// </summary>
    public void RecommendClub(string userId_, string clubId, string inviteeIds, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubId"] = clubId;
        mParams["inviteeIds"] = inviteeIds;

        Request<GAEMetaDataModel>(CLUB_BASE_URL + "/recclub", mParams, handler);
    }

    // Get friend clubs
    public void GetFriendClubs(string[] friendIds, Delegates.Action<FriendsClubModel[], GAENetworkError> handler)
	{
		// Friend ids go in the body under fbids rather than in the query, and no signature is
		// passed.
		string url = CLUB_BASE_URL + "/fbfriends";

		Dictionary<string, object> mParams = new Dictionary<string, object>();

		string friendIdsString = null;
		// Joins the ids with underscores as InviteMembers does, so {"1","2"} becomes "1_2". An
		// empty array leaves the value null.
		foreach (var fbid in friendIds)
		{
			if (friendIdsString == null)
			{
				friendIdsString = fbid;
			}
			else
			{
				friendIdsString = friendIdsString + "_" + fbid;
			}
		}

		// Add is used instead of the indexer; on this fresh dictionary the key cannot already
		// exist, so both behave the same.
		mParams.Add( "fbids", friendIdsString );

		Request<GAEMetaDataArrayWrapperModel<FriendsClubModel>> ( url, mParams, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        });
	}


    /// <summary>
    /// Sends the full perk state in one body to clubs/perks. perksInfo, volcanoSetting and
    /// volcanoSpeedInfo go in as nested collections alongside the scalar values.
    /// </summary>
    public void SyncClubPerks(string userId_, string clubId_, int tributeNum_, int cooldown_, long coinNum_, string eventId_, string eventGroupId_, string ver_,
        string eventStartTime_, string eventEndTime_, List<Dictionary<string, object>> perksInfo_, Dictionary<string, object> volcanoSetting_, List<Dictionary<string, object>> volcanoSpeedInfo_,
        string helpPerkId_, bool isDebug_, Delegates.Action<ClubPerksModel, GAENetworkError> handler, float booster_ = 0F)
    {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubId"] = clubId_;
        mParams["tributeNum"] = tributeNum_;
        mParams["cooldown"] = cooldown_;
        mParams["coinNum"] = coinNum_;
        mParams["eventId"] = eventId_;
        mParams["eventGroupId"] = eventGroupId_;
        mParams["ver"] = ver_;
        mParams["eventStartTime"] = eventStartTime_;
        mParams["eventEndTime"] = eventEndTime_;
        mParams["perksInfo"] = perksInfo_;
        mParams["helpPerkId"] = helpPerkId_;
        mParams["volcanoSetting"] = volcanoSetting_;
        mParams["volcanoSpeedInfo"] = volcanoSpeedInfo_;
        // booster is 0 when the caller leaves it out.
        mParams["booster"] = booster_;
        // The debug flag is sent as the string yes or no, not as a bool.
        mParams["debug"] = (isDebug_ ? "yes" : "no");

        Request(CLUB_BASE_URL + "/perks", mParams, handler);
    }

    /// <summary>
    /// Sends to clubs/perks/get_or_create with the same event window and perk setup as
    /// SyncClubPerks. It has no user, tribute, cooldown, coin, help perk or booster values.
    /// </summary>
    public void GetClubPerks(string clubId_, string eventId_, string eventGroupId_, string ver_, string eventStartTime_, string eventEndTime_, List<Dictionary<string, object>> perksInfo_,
        Dictionary<string, object> volcanoSetting_, List<Dictionary<string, object>> volcanoSpeedInfo_, Delegates.Action<ClubPerksModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["clubId"] = clubId_;
        mParams["eventId"] = eventId_;
        mParams["eventGroupId"] = eventGroupId_;
        mParams["ver"] = ver_;
        mParams["eventStartTime"] = eventStartTime_;
        mParams["eventEndTime"] = eventEndTime_;
        mParams["perksInfo"] = perksInfo_;
        mParams["volcanoSetting"] = volcanoSetting_;
        mParams["volcanoSpeedInfo"] = volcanoSpeedInfo_;

        Request(CLUB_BASE_URL + "/perks/get_or_create", mParams, handler);
    }

    /// <summary>
    /// Query form of a perk lookup on the clubs/perks route that SyncClubPerks sends its body to,
    /// keyed only by club and event group ids.
    /// </summary>
    public void GetClubPerksWithEventGroupId(string clubId_, string eventGroupId_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
    {
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/perks";
        Request<ClubPerksModel>(CLUB_BASE_URL + "/perks?clubId=" + clubId_ + "&eventGroupId=" + eventGroupId_, null, handler, signURL);
    }

    /// <summary>
    /// Changes only the help perk id; the reply is read as a ClubMemberModel, not a ClubPerksModel.
    /// </summary>
    public void UpdateHelpingPerk(string userId_, string clubId_, string eventId_, string eventGroupId_, string helpPerkId_, Delegates.Action<ClubMemberModel, GAENetworkError> handler)
    {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["clubId"] = clubId_;
        mParams["eventId"] = eventId_;
        mParams["eventGroupId"] = eventGroupId_;
        mParams["helpPerkId"] = helpPerkId_;

        Request(CLUB_BASE_URL + "/perks/help_perk_id", mParams, handler);
    }

    /// <summary>
    /// Sends user, club, event id and event end time to clubs/perks/daily_claim; the reply is read
    /// as a ClubPerksModel.
    /// </summary>
    public void ClaimDailyPerkReward(string userId_, string clubId_, string eventId_, string eventEndTime_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
	{
		Dictionary<string, object> mParams = new Dictionary<string, object> ();
		mParams ["userId"] = userId_;
		mParams ["clubId"] = clubId_;
		mParams ["eventId"] = eventId_;
		mParams ["eventEndTime"] = eventEndTime_;


		Request (CLUB_BASE_URL + "/perks/daily_claim", mParams, handler);
	}

	///////
	// Check event reward
	///////
	public void CheckEventReward(string userId_, string eventId_, string eventEndTime_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
	{
		// The event end time goes under the query key endTime, not eventEndTime as in the body
		// calls.
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/perks/event_reward";
		Request<ClubPerksModel> (CLUB_BASE_URL + "/perks/event_reward?userId=" + userId_ + "&eventId=" + eventId_ + "&endTime=" + eventEndTime_, null, handler, signURL);
	}

    ///////
    // Check event rank perk
    ///////
    public void CheckEventRankReward(string userId_, string eventGroupId_, int maxAllowed_, int maxClubMembers_, Delegates.Action<ClubPerkLeaderboardRankModel, GAENetworkError> handler) {
        // maxClubMembers is sent under the key maxMembersAllowed, next to maxAllowed.
        string signURL = "/tripeaks/" + CLUB_BASE_URL + "/perks/event_rank_reward";
        Request<ClubPerkLeaderboardRankModel>(CLUB_BASE_URL + "/perks/event_rank_reward?userId=" + userId_ + "&eventGroupId=" + eventGroupId_ + "&maxAllowed=" + maxAllowed_ + "&maxMembersAllowed=" + maxClubMembers_, null, handler, signURL);
    }

	///////
	// Claim event reward
	///////
	public void ClaimEventReward(string userId_, string eventId_, string clubId_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
	{
		// Claims by event id on event_claim. ClaimEventRankReward claims by eventGroupId instead
		// and reads a plain GAEMetaDataModel.
		Dictionary<string, object> mParams = new Dictionary<string, object> ();
		mParams["userId"] = userId_;
		mParams["eventId"] = eventId_;
		mParams["clubId"] = clubId_;

		Request(CLUB_BASE_URL + "/perks/event_claim", mParams, handler);
	}

    ///////
    // Claim event rank perk
    ///////
    public void ClaimEventRankReward(string userId_, string eventGroupId_, string clubId_, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();
        mParams["userId"] = userId_;
        mParams["eventGroupId"] = eventGroupId_;
        mParams["clubId"] = clubId_;

        Request(CLUB_BASE_URL + "/perks/event_rank_claim", mParams, handler);
    }

	///////
	// Search clubs by name
	///////
	public void SearchClubsByName(string name_, string cursor, bool exactSearch, Delegates.Action<ClubSearchModel, GAENetworkError> handler, int limit = 10)
	{
		// limit defaults to 10, and exactSearch is sent as yes or no.
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/search";
		string url = CLUB_BASE_URL + "/search?limit=" + limit.ToString () + "&exactSearch=" + (exactSearch ? "yes" : "no");

		// A null cursor leaves cursorStr out entirely, unlike GetClubsByName, which always sends
		// the key.
		if (cursor != null) {
			url = url + "&cursorStr=" + cursor;
		}

		// Escape the URL, to handle special characters such as '
		url = Uri.EscapeUriString( url ) + "&name=" + Uri.EscapeDataString( name_ ?? string.Empty );

		// The name is appended after the rest of the URL has gone through EscapeUriString, and is
		// escaped on its own with EscapeDataString. That also encodes & and =, so a name like A&B
		// arrives as A%26B and cannot split into a second parameter.
		Request<ClubSearchModel>(url, null, handler, signURL);
	}

	///////
	// Get the available club gift thanks
	///////
	public void GetClubThanks(string clubId_, string userId_, int expiration_, Delegates.Action<ClubGiftThanksModel[], GAENetworkError> handler)
	{
		// expiration is sent as its decimal string. Each item of the returned wrapper's array
		// reaches the handler as a ClubGiftThanksModel.
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/gifts/thanks";
		string url = CLUB_BASE_URL + "/gifts/thanks?userId=" + userId_ + "&expiration=" + expiration_.ToString () + "&clubId=" + clubId_;
		Request<GAEMetaDataArrayWrapperModel<ClubGiftThanksModel>>(url, null, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        }, signURL);
	}

	///////
	// Purchase a boosters gift
	///////
	public void PurchaseGift(string userId_, string clubId_, string iapId_, string receiptId_, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler)
	{
		// Sends the purchase id and receipt id together with user and club to clubs/gifts; the
		// reply is a plain GAEMetaDataModel.
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams["userId"] = userId_;
		mParams["iapId"] = iapId_;
		mParams["receiptId"] = receiptId_;
		mParams["clubId"] = clubId_;

		Request(CLUB_BASE_URL + "/gifts", mParams, handler);
	}

	///////	
	// Give thanks
	///////
	public void GiveThanks(string userId_, string thankId_, bool needInbox_, bool ignore_, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler)
	{
		// needInbox is sent as the string true or false, while ignore goes in as a bool. Both
		// reach the clubs/gifts/thanks route that GetClubThanks queries.
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams ["thankId"] = thankId_;
		mParams["needInbox"] = (needInbox_ ? "true" : "false");
		mParams["userId"] = userId_;
		mParams["ignore"] = ignore_;

		Request (CLUB_BASE_URL + "/gifts/thanks", mParams, handler);
	}

	///////
	// Check for the free gift
	///////
	public void CheckClubFreeGift(string clubId_, string userId_, Delegates.Action<ClubFreeGiftModel, GAENetworkError> handler)
	{
		// Reads the free gift state. TapClubFreeGift sends a body to this same route, and
		// ClaimClubFreeGift uses free_gift_claim.
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/gifts/free_gift";
		string url = CLUB_BASE_URL + "/gifts/free_gift?userId=" + userId_ + "&clubId=" + clubId_;

		Request<ClubFreeGiftModel>(url, null, handler, signURL);
	}

	///////
	// Tap the free gift
	///////
	public void TapClubFreeGift(string clubId_, string userId_, int maxCount_, int duration_, int cooldown_, Delegates.Action<ClubFreeGiftModel, GAENetworkError> handler)
	{
		// maxCount is sent under the key count. duration and cooldown go in as ints, with no unit
		// conversion here.
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams["count"] = maxCount_;
		mParams["duration"] = duration_;
		mParams ["userId"] = userId_;
		mParams["clubId"] = clubId_;
		mParams ["cooldown"] = cooldown_;

		Request (CLUB_BASE_URL + "/gifts/free_gift", mParams, handler);
	}

	///////
	// Claim the free gift
	///////
	public void ClaimClubFreeGift(string clubId_, string userId_, Delegates.Action<ClubFreeGiftModel, GAENetworkError> handler)
	{
		// Only user and club ids are sent; the reply is read as the same ClubFreeGiftModel as the
		// check and tap calls.
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams ["userId"] = userId_;
		mParams["clubId"] = clubId_;

		Request(CLUB_BASE_URL + "/gifts/free_gift_claim", mParams, handler);
	}
		
	///////
	// Apply or Reapply the club point booster
	///////
	public void ApplyClubPointBooster(string clubId_, string userId_, int duration_, int baseTime_, int maxDuration_, float effect_, float maxEffect_, Delegates.Action<ClubPointBoosterModel, GAENetworkError> handler)
	{
		// Every value is sent as given. maxDuration and maxEffect are passed along next to
		// duration and effect, and no capping is done here.
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		mParams ["userId"] = userId_;
		mParams["clubId"] = clubId_;
		mParams["duration"] = duration_;
		mParams["baseTime"] = baseTime_;
		mParams["effect"] = effect_;
		mParams["maxDuration"] = maxDuration_;
		mParams["maxEffect"] = maxEffect_;

		Request(CLUB_BASE_URL + "/booster", mParams, handler);
	}
	
	///////
	// Check for a previously applied club point booster
	///////
	public void CheckClubPointBooster(string clubId_, Delegates.Action<ClubPointBoosterModel, GAENetworkError> handler)
	{
		// Query counterpart of ApplyClubPointBooster on the same clubs/booster route, keyed by
		// club id only.
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/booster";
		string url = CLUB_BASE_URL + "/booster?clubId=" + clubId_;
		
		Request<ClubPointBoosterModel>(url, null, handler, signURL);
	}	

	///////
	// Retrieve ranking clubs
	///////
	public void GetClubRank(string clubId_, string eventGroupId_, Delegates.Action<ClubPerkRankModel, GAENetworkError> handler)
	{
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/perks/rank";
		string url = CLUB_BASE_URL + "/perks/rank?clubId=" + clubId_ + "&eventGroupId=" + eventGroupId_;

		// Any error or null model becomes a null result. Otherwise the model is passed on with the
		// error value, which Request sets to null on success.
		Request<ClubPerkRankModel>(url, null, (rankModel, error) => {
            if (error != null || rankModel == null) {
                handler(null, error);
                return;
            }
            handler(rankModel, error);
        }, signURL);
	}

	public void GetTopRankClubs(string eventGroupId_, int limit_, Delegates.Action<ClubPerkRankModel[], GAENetworkError> handler)
	{
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/perks/rank/top";
		// limit_ sets how many top-ranked clubs are asked for in the event group.
		string url = CLUB_BASE_URL + "/perks/rank/top?eventGroupId=" + eventGroupId_ + "&limit=" + limit_;
		
		Request<GAEMetaDataArrayWrapperModel<ClubPerkRankModel>>(url, null, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        }, signURL);
	}

	/// <summary>
	/// Same wrapper unwrapping as GetTopRankClubs, scoped to one club and event group with two
	/// count values in the query.
	/// </summary>
	public void GetClubsAroundMe(string clubId_, string eventGroupId_, int upLimit_, int botLimit_, Delegates.Action<ClubPerkRankModel[], GAENetworkError> handler)
	{
		string signURL = "/tripeaks/" + CLUB_BASE_URL + "/perks/rank/aroundme";
		string url = CLUB_BASE_URL + "/perks/rank/aroundme?clubId=" + clubId_ + "&eventGroupId=" + eventGroupId_ + "&uplLimit="+ upLimit_ + "&botLimit=" + botLimit_;
		
		Request<GAEMetaDataArrayWrapperModel<ClubPerkRankModel>>(url, null, (data, error) => {
            if (data != null) {
                handler(data.array, error);
            } else {
                handler(null, error);
            }
        }, signURL);
	}

	//--- DEBUG
	public void DEBUG_ResetAllPerks(string clubId_, string eventId_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
	{
		// Each DEBUG_ method sends to a route under clubs/perks/debug and differs from the others
		// only in route and body keys. Nothing here limits them to debug builds.
		Dictionary<string, object> mParams = new Dictionary<string, object>();

		mParams["clubId"] = clubId_;
		mParams["eventId"] = eventId_;

		Request(CLUB_BASE_URL + "/perks/debug/reset_all_perks", mParams, handler);
	}

	/// <summary>
	/// progress is sent as a string here, while DEBUG_SetVolcanoMeter sends its progress as a
	/// float.
	/// </summary>
	public void DEBUG_SetPerk(string clubId_, string eventId_, string perkId_, string progress_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
	{
		Dictionary<string, object> mParams = new Dictionary<string, object>();
		
		mParams["clubId"] = clubId_;
		mParams["eventId"] = eventId_;
		mParams["perkId"] = perkId_;
		mParams["progress"] = progress_;
		
		Request(CLUB_BASE_URL + "/perks/debug/set_perk", mParams, handler);
	}

	public void DEBUG_SetVolcanoMeter(string clubId_, string eventId_, float progress_, string lastUpdate_, Delegates.Action<ClubPerksModel, GAENetworkError> handler)
	{
		Dictionary<string, object> mParams = new Dictionary<string, object>();

		mParams["clubId"] = clubId_;
		mParams["eventId"] = eventId_;
		mParams["progress"] = progress_;
		mParams["lastUpdate"] = lastUpdate_;
		
		Request(CLUB_BASE_URL + "/perks/debug/set_volcano", mParams, handler);
	}

    /// <summary>
    /// Resets a claim for user, event and event group; the reply is read as a plain
    /// GAEMetaDataModel.
    /// </summary>
    public void DEBUG_ResetEventClaim(string userId_, string eventId_, string eventGroupId_, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler) {
        Dictionary<string, object> mParams = new Dictionary<string, object>();

        mParams["userId"] = userId_;
        mParams["eventId"] = eventId_;
        mParams["eventGroupId"] = eventGroupId_;

        Request(CLUB_BASE_URL + "/perks/debug/reset_event_claim", mParams, handler);
    }

    /// <summary>
    /// Central send path for every method in this class. T must derive from GAEMetaDataModel, so
    /// TryCreateFromMetaInfo can read meta info from any reply. handler is optional; with null, the
    /// request still runs and its result is dropped.
    /// </summary>
    public void Request<T>(string url, Dictionary<string, object> body, Delegates.Action<T, GAENetworkError> handler = null, string signature = null) where T : GAEMetaDataModel
    {
        // Without reachability the request is never sent. The handler, if any, gets a NO_INTERNET
        // error at once, before this method returns.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            var err = new GAENetworkError(GAENetworkError.NO_INTERNET, null);
            if (handler != null)
                handler(null, err);
            return;
        }

        // The argument after the callback is always null here. signature is the route path the
        // caller gave, or null for body requests.
        GAENetwork.Inst.NetworkRequestV2<T>(url, body, response => {
            // A payload whose text is null is reported as no data and no error. This check comes
            // before the success check, so callers must handle a (null, null) call.
            if (response.response != null && response.response.ToString() == "null") {
                if (handler != null) {
                    handler(null, null);
                }
                return;
            }
            // A failure becomes a GAENetworkError built from the error and the payload text, if
            // any. Report is called on it before the handler, and it runs even when no handler was
            // given.
            if (!response.success) {
                var error = new GAENetworkError(response.error, response.response == null ? null : response.response.ToString());
                error.Report();
                if (handler != null)
                    handler(null, error);
                return;
            }
            
            // The payload is cast to T; a payload of another type makes the cast throw
            // InvalidCastException inside this callback.
            var data = (T)response.response;
            // A successful reply can still carry an error in its meta info. When
            // TryCreateFromMetaInfo returns one, the data is withheld and only that error is
            // passed on.
            var metaDataError = GAENetworkError.TryCreateFromMetaInfo(data);
            if (metaDataError != null) {
                if (handler != null) {
                    handler(null, metaDataError);
                }
                return;
            }

            if (handler != null)
                handler(data, null);
        }, null, signature);
    }
}
