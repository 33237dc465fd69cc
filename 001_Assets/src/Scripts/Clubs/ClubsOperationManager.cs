/*
 * Wraps the client-side clubs operations behind a singleton created on first use. Most public
 * methods first check the clubs feature flag and their preconditions. When cacheOn is set and
 * forceFetch is false, they answer from ClubsCachedDataCenter; otherwise they call ClubsNetwork
 * and turn any GAENetworkError into a ClubsOperationError for the caller's handler. Successful
 * replies are written back into the cache, and changes to the player's own club or perk state are
 * announced through five events, so cache writes and event raises happen together. Perk models are
 * moved forward in time by ApplyDeltaOnPerks, which advances the volcano meter from the last
 * server update to now, capped at the event end. Most results arrive through callbacks, some at
 * once from cache and others after a network round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LitJson;
using Ixviro.V1_1;
using UnityEngine;

public class ClubsOperationManager
{
    /// <summary>
    /// Backing field for the singleton, filled on the first read of Inst.
    /// </summary>
    private static ClubsOperationManager inst;
    /// <summary>
    /// Pattern for every date string this class sends to ClubsNetwork: date parts joined by dashes,
    /// a quoted literal T, then hours, minutes and seconds with no separators, then a quoted
    /// literal Z. Because the Z is a literal, ToString writes it whatever the DateTime's kind is.
    /// </summary>
    private static readonly string SERVER_DATE_FORMAT = "yyyy-MM-dd'T'HHmmss'Z'";
    /// <summary>
    /// Passed unchanged to ClubsNetwork.GetClubThanks as its expiration argument.
    /// </summary>
    private static readonly int GIFT_THX_EXPIRATION = 30;
    /// <summary>
    /// Global switch for the read paths. When false, every method that would check
    /// ClubsCachedDataCenter before the network goes straight to the network. Writes into the cache
    /// after a successful fetch still happen, so the cache keeps filling even while it is not read.
    /// </summary>
    public bool cacheOn = true;

    /// <summary>
    /// Guard used by GetCurrentPerkWithoutNetworkCall so that only one background club-and-perk
    /// refresh runs at a time. Each refresh path sets it back to false from its own callback,
    /// including on error.
    /// </summary>
    private bool fetchingPerk = false;

    /// <summary>
    /// Backing fields for the events. The add and remove accessors are marked Synchronized, so they
    /// lock on this instance and concurrent subscriptions do not overwrite each other. The methods
    /// of this class invoke the fields directly after a null check.
    /// </summary>
    private Action<ClubModel> m_onSuccessfullyJoinedClub;
    /// <summary>
    /// Raised by JoinClub after the joined club is cached and MyClubId points at it.
    /// </summary>
    public event Action<ClubModel> onSuccessfullyJoinedClub
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            m_onSuccessfullyJoinedClub += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            m_onSuccessfullyJoinedClub -= value;
        }
    }

    private Action<ClubModel> m_onSuccessfullyLeftClub;
    /// <summary>
    /// Raised after the player leaves a club: by LeaveClub with the club model the server returned,
    /// and by TryTriggerOnSuccessfullyLeftClub with null, so subscribers must accept a null
    /// argument.
    /// </summary>
    public event Action<ClubModel> onSuccessfullyLeftClub
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            m_onSuccessfullyLeftClub += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            m_onSuccessfullyLeftClub -= value;
        }
    }

    private Action<ClubModel> m_onSuccessfullyCreatedClub;
    /// <summary>
    /// Raised by CreateClub once the new club is cached and recorded as the player's own club.
    /// </summary>
    public event Action<ClubModel> onSuccessfullyCreatedClub
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            m_onSuccessfullyCreatedClub += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            m_onSuccessfullyCreatedClub -= value;
        }
    }

    private Action<ClubModel> m_onSuccessfullyUpdatedPlayerClub;
    /// <summary>
    /// Raised when a fetch settles the player's own club: with the club when one was found, and
    /// with null when GetClubByUserId or CheckClubFeatureAndGetClubByUserId receive NOT_FOUND for
    /// the player. SyncRemoteClub raises it as well.
    /// </summary>
    public event Action<ClubModel> onSuccessfullyUpdatedPlayerClub
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            m_onSuccessfullyUpdatedPlayerClub += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            m_onSuccessfullyUpdatedPlayerClub -= value;
        }
    }

    private Action<ClubPerksModel> m_onClubPerksSynced;
    /// <summary>
    /// Raised with fresh perk state by SyncClubPerks, GetCurrentPerk, ClaimDailyPerkReward and the
    /// debug setters. LeaveClub can raise it with null after the current perk info has been
    /// cleared.
    /// </summary>
    public event Action<ClubPerksModel> onClubPerksSynced
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            m_onClubPerksSynced += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            m_onClubPerksSynced -= value;
        }
    }

    /// <summary>
    /// Creates the instance on first access and returns that same instance on every later access.
    /// </summary>
    public static ClubsOperationManager Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new ClubsOperationManager();
            }
            return inst;
        }
    }

    /// <summary>
    /// Clears the cached own-club id and notifies left-club subscribers with a null club, without
    /// any server call and without touching the member or perk caches.
    /// </summary>
    public void TryTriggerOnSuccessfullyLeftClub()
    {
        ClubsCachedDataCenter.Inst.MyClubId = null;
        if (m_onSuccessfullyLeftClub != null)
            m_onSuccessfullyLeftClub(null);
    }

    /// <summary>
    /// Stored in PlayerPrefs as 1 or 0 under a fixed key. A missing key reads as 0, so the flag is
    /// false until it is first set, and it persists across restarts.
    /// </summary>
    public bool HasShownClubCreationLockAnimation
    {
        get
        {
            return PlayerPrefs.GetInt("CLUB_shownClubCreationLockAnimation", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("CLUB_shownClubCreationLockAnimation", value ? 1 : 0);
        }
    }


    /// <summary>
    /// Returns the member list of a club. The cache is read only when the caller passes no
    /// eventGroupId; if a group is supplied or forceFetch is true, the list always comes from the
    /// server.
    /// </summary>
    public void GetMemberList(string clubId_, Delegates.Action<ClubMemberModel[], ClubsOperationError> handler, string eventGroupId=null, bool forceFetch=false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        // Count passed as the last argument of ClubsNetwork.GetMemberList.
        int TO_GET_NUM = 25;
        if (cacheOn && forceFetch == false && eventGroupId==null)
        {
            ClubsCachedDataCenter dataCenter = ClubsCachedDataCenter.Inst;
            // The cache keeps the list as member ids and stores the member records separately, so
            // both lookups must succeed for a cache answer.
            string[] memberIds = dataCenter.GetMemberList(clubId_);
            if (memberIds != null)
            {
                ClubMemberModel[] members = new ClubMemberModel [memberIds.Length];
                int index = 0;
                // The cache answer is all or nothing. If any id has no cached member, the partial
                // array is dropped and the whole list is fetched, so the handler never receives an
                // array with null holes. For ids a, b and c with b missing, the loop stops at b
                // and the network call runs.
                bool allGood = true;
                foreach (string memberId in memberIds)
                {
                    ClubMemberModel member = dataCenter.GetMember(memberId);
                    if (member != null)
                    {
                        members[index] = member;
                        ++index;
                    }
                    else
                    {
                        allGood = false;
                        break;
                    }
                }
                if (allGood == true)
                {
                    handler(members, null);
                    return;
                }
            }
        }

        // With no explicit group, the server is asked about the current event group, which is null
        // when no event group is active.
        if (eventGroupId == null) { eventGroupId = ClubPerksCfgManager.Inst.CurrentEventGroupId; }
        ClubsNetwork.Inst.GetMemberList(clubId_, eventGroupId, delegate(ClubMemberModel[] members, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                handler(null, error);
                return;
            }


            // A null list with no transport error still counts as a failure and is reported with a
            // default ClubsOperationError.
            if (members == null)
            {
                ClubsOperationError error = new ClubsOperationError();
                handler(null, error);
                return;
            }

            if (eventGroupId == null)
            {
                ClubsCachedDataCenter.Inst.AddOrUpdateMemberListAndMembers(clubId_, members);
            }

            if (handler != null)
                handler(members, null);
            return;
        }, TO_GET_NUM);
    }

    /// <summary>
    /// Fetches one member, from the cache unless forceFetch is true. needLastUpdate and needDetails
    /// are only forwarded to the server. A cached member is returned whatever those flags ask for,
    /// so a caller that needs the extra fields must pass forceFetch.
    /// </summary>
    public void GetMember(string userId, bool needLastUpdate, bool needDetails, Delegates.Action<ClubMemberModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            ClubsCachedDataCenter dataCenter = ClubsCachedDataCenter.Inst;
            ClubMemberModel member = dataCenter.GetMember(userId);
            if (member != null)
            {
                if (handler != null) handler(member, null);
                return;
            }
        }

        // The id of the running event is attached when there is one; otherwise null is sent.
        ClubPerksEventsCfg.EventData eventData = ClubPerksCfgManager.Inst.CurrentEvent;
        string eventId_= eventData != null? eventData.eventId : null;
        ClubsNetwork.Inst.GetMember(userId, eventId_, needLastUpdate, needDetails, delegate(ClubMemberModel member, GAENetworkError gaeError)
        {
            // A missing member is reported the same way as a transport failure. When gaeError is
            // null, the error is built from null.
            if (gaeError != null || member == null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateMember(member);

            if (handler != null)
                handler(member, null);
            return;
        });
    }

    /// <summary>
    /// Builds the list of clubs that the player's Facebook friends belong to. The steps are: check
    /// the Facebook login, look in the cache under the player's user id, request the friend list
    /// from the Graph API, ask the server for the clubs of those friend ids, then map each club's
    /// friend ids back to the Graph friend records.
    /// </summary>
    public void GetFBFriendClubs(Delegates.Action<FriendsClubModel[], ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        // Not being logged in is reported as a generic error before any cache lookup.
        if (Facebook.Unity.FB.IsLoggedIn == false)
        {
            ClubsOperationError error = new ClubsOperationError();
            if (handler != null)
                handler(null, error);
            return;
        }

        if (forceFetch == false && cacheOn == true)
        {
            ClubsCachedDataCenter dataCenter = ClubsCachedDataCenter.Inst;
            string userId = PlayerData.GetPlayerData().userId;
            FriendsClubModel[] cachedFriendClubs = dataCenter.GetFriendClubs(userId);
            if (cachedFriendClubs != null)
            {
                if (handler != null)
                    handler(cachedFriendClubs, null);
                return;
            }
        }

        // The Graph request asks for each friend's id, name and picture. The callback runs later,
        // so the state checks below are made against the moment the reply arrives.
        Facebook.Unity.FB.API("/me/friends?fields=id,name,picture", Facebook.Unity.HttpMethod.GET, delegate (Facebook.Unity.IGraphResult r) 
        {
            // The user can log out while the request is in flight, so the login is checked again
            // before any result is used or cached.
            if (Facebook.Unity.FB.IsLoggedIn == false)
            {
                ClubsOperationError notLoggedInError = new ClubsOperationError();
                notLoggedInError.message = "User already logged out!";
                handler(null, notLoggedInError);
                return;
            }

            if (r == null)
            {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK);
                ClubsOperationError error0 = new ClubsOperationError();
                handler(null, error0);
                return;
            }


            // A non-empty Graph error string is copied into the error message and logged before
            // the handler is called.
            if (string.IsNullOrEmpty(r.Error) == false)
            {
                ClubsOperationError error = new ClubsOperationError();
                error.message = r.Error; 
                TPL.Error("Fetching facebook friends error!" + r.Error, TPL.Topic.CLUBS);
                handler(null, error);
                return;
            }

            FacebookFriendResult result = null;
            try
            {
                // LitJson maps the raw reply onto FacebookFriendResult. A parse exception becomes
                // an error carrying the exception's message.
                result = JsonMapper.ToObject<FacebookFriendResult>(r.RawResult);
            }
            catch (Exception e)
            {
                ClubsOperationError error = new ClubsOperationError();
                error.message = e.Message;
                handler (null, error);
                return;
            }

            FacebookFriendResult.FacebookFriendModel[] friendModels = result.data;
            // An empty or missing friend list is reported with the NOT_FOUND code, so callers can
            // tell "no friends" apart from other failures.
            if (friendModels == null || friendModels.Length == 0)
            {
                ClubsOperationError error = new ClubsOperationError();
                error.code = GAENetworkError.NOT_FOUND;
                handler(null, error);
                return;
            }
            string userId = PlayerData.GetPlayerData().userId;
            // Friend records are cached before the server call, so they stay stored even if the
            // server lookup fails later.
            ClubsCachedDataCenter.Inst.AddOrUpdateFacebookFriendInfo(userId, friendModels);

            // Only the Facebook ids go to the server; names and pictures stay on the client.
            int count = friendModels.Length;
            string[] friendIds = new string[count];
            for (int i = 0; i < count; ++i)
            {
                friendIds[i] = friendModels[i].id;
            }

            ClubsNetwork.Inst.GetFriendClubs(friendIds, delegate (FriendsClubModel[] clubs, GAENetworkError gaeError)
            {
                if (gaeError != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    handler(null, error);
                    return;
                }


                // A reply with no clubs is also an error here, but without a specific code.
                if (clubs == null || clubs.Length == 0)
                {
                    ClubsOperationError error = new ClubsOperationError();
                    handler(null, error);
                    return;
                }

                foreach (FriendsClubModel friendClub in clubs)
                {
                    // friends is filled in the same order as friendFBIds, using a linear search
                    // over the Graph records for each id. For friendFBIds [x, y] and Graph friends
                    // [y, z, x], friends becomes [record x, record y].
                    friendClub.friends = new FacebookFriendResult.FacebookFriendModel[friendClub.friendFBIds.Length];
                    for (int i = 0; i < friendClub.friendFBIds.Length; ++i)
                    {
                        string friendFbId = friendClub.friendFBIds[i];
                        bool found = false;
                        foreach (FacebookFriendResult.FacebookFriendModel friendModel in friendModels)
                        {
                            if (friendModel.id == friendFbId)
                            {
                                found = true;
                                friendClub.friends[i] = friendModel;
                                break;
                            }
                        }

                        // If the server returns an id that is not among the Graph friends, the
                        // whole operation fails, even when other clubs resolved. Nothing is cached
                        // in that case.
                        if (found == false)
                        {
                            TPL.Error("Friends from server is not a friend of facebook?", TPL.Topic.CLUBS);
                            ClubsOperationError error = new ClubsOperationError();
                            handler(null, error);
                            return;
                        }
                    }
                }

                // Only fully resolved results reach the cache, keyed by the player's user id.
                ClubsCachedDataCenter.Inst.AddOrUpdateFriendClubs(userId, clubs);
                handler(clubs, null);
                return;
            });
        }, null);
    }

    /// <summary>
    /// Looks up clubs by name, using a server cursor for paging. There is no cache read and no page
    /// size here. An empty page is reported as an error.
    /// </summary>
    public void GetClubsByName(string clubName, string cursorStr, Delegates.Action<GAEMetaDataArrayWrapperModel<ClubModel>, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        ClubsNetwork.Inst.GetClubsByName(clubName, delegate(GAEMetaDataArrayWrapperModel<ClubModel> clubs, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }


            if (clubs == null || clubs.array == null || clubs.array.Length == 0)
            {
                ClubsOperationError error = new ClubsOperationError();
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (handler != null)
                handler(clubs, null);
            return;

        }, cursorStr);

    }

    /// <summary>
    /// Returns number recommended clubs. The cache answers only when it holds at least that many.
    /// </summary>
    public void GetRecommendedClubs(int number,  Delegates.Action<ClubRecommendationModel, ClubsOperationError> handler,
        bool forceFetch=false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        if (forceFetch == false && cacheOn == true)
        {
            ClubsCachedDataCenter dataCenter = ClubsCachedDataCenter.Inst;
            ClubRecommendationModel cachedRecClubs = dataCenter.RecommendedClubs;
            // If fewer than number clubs are cached, the whole request goes to the server. The
            // cached data is never topped up with extra fetched clubs.
            if (cachedRecClubs != null && cachedRecClubs.clubs != null && cachedRecClubs.clubs.Length >= number)
            {
                ClubRecommendationModel requestedModel = new ClubRecommendationModel();
                // A new model is built for the reply, with clubs from Sublist(0, number) over the
                // cached array and perks shared with the cached entry. The cached entry's own
                // fields are not reassigned.
                requestedModel.clubs = cachedRecClubs.clubs.Sublist(0, number);
                requestedModel.perks = cachedRecClubs.perks;
                if (handler != null)
                {
                    handler(requestedModel, null);
                }
                return;
            }
        }

        // The island id is clamped to at least 1, so an islandID of 0 is sent as 1.
        int latestIslandId = Mathf.Max(1, IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID).islandID);
        ClubsNetwork.Inst.GetRecommendedClubs(latestIslandId, delegate (ClubRecommendationModel clubRec, GAENetworkError gaeError) 
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (clubRec == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }
            // The full server reply is cached, so a later call for the same or a smaller number
            // can be answered from it.
            ClubsCachedDataCenter.Inst.AddOrUpdateRecommendedClubIdsAndClubs(clubRec);

            if (handler != null)
                handler(clubRec, null);
            return;
        }, number);
    }

    /// <summary>
    /// Follows the same cache rules as GetRecommendedClubs but uses a separate cache entry,
    /// TailoredRecClubs. The server call also carries the user id, the current and previous event
    /// group ids and the clamped island id. topNumber and number are both forwarded.
    /// </summary>
    public void GetTailoredRecommendedClubs(int number, int topNumber, Delegates.Action<ClubRecommendationModel, ClubsOperationError> handler,
        bool forceFetch = false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        if (forceFetch == false && cacheOn == true)
        {
            ClubsCachedDataCenter dataCenter = ClubsCachedDataCenter.Inst;
            ClubRecommendationModel cachedRecClubs = dataCenter.TailoredRecClubs;
            if (cachedRecClubs != null && cachedRecClubs.clubs != null && cachedRecClubs.clubs.Length >= number)
            {
                ClubRecommendationModel requestedModel = new ClubRecommendationModel();
                requestedModel.clubs = cachedRecClubs.clubs.Sublist(0, number);
                requestedModel.perks = cachedRecClubs.perks;
                if (handler != null)
                {
                    handler(requestedModel, null);
                }
                return;
            }
        }

        string userId = PlayerData.GetPlayerData().userId;
        string eventGroupId = ClubPerksCfgManager.Inst.CurrentEventGroupId;
        string eventGroupId_prev = ClubPerksCfgManager.Inst.PreviousEventGroupId;
        int latestIslandId = Mathf.Max(1, IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID).islandID);

        ClubsNetwork.Inst.GetRecommendedClubs(userId, eventGroupId, eventGroupId_prev, latestIslandId, delegate (ClubRecommendationModel clubRec, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (clubRec == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }
            ClubsCachedDataCenter.Inst.AddOrUpdateTailoredRecClubIdsAndClubs(clubRec);

            if (handler != null)
                handler(clubRec, null);
            return;
        }, topNumber, number);
    }


    /// <summary>
    /// Finds the club a user belongs to. Only the player's own lookup can come from the cache, and
    /// it uses MyExpirableClubId rather than MyClubId. If the club record itself is not cached, the
    /// lookup falls through to the network.
    /// </summary>
    public void GetClubByUserId(string userId, Delegates.Action<ClubModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        if (cacheOn == true && forceFetch == false && userId == PlayerData.GetPlayerData().userId)
        {
            string clubId = ClubsCachedDataCenter.Inst.MyExpirableClubId;
            if (clubId != null)
            {
                ClubModel club = ClubsCachedDataCenter.Inst.GetClub(clubId);
                if (club != null)
                {
                    handler(club, null);
                    return;
                }
            }
        }

        ClubsNetwork.Inst.GetClubByUserId(userId, delegate (ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                // NOT_FOUND means the user is in no club. The member record is dropped; for the
                // player, the cached own-club id is also cleared and listeners receive null. The
                // error still reaches the handler afterwards.
                if (gaeError.code == GAENetworkError.NOT_FOUND)
                {
                    ClubsCachedDataCenter.Inst.RemoveMember(userId);
                    if (userId == PlayerData.GetPlayerData().userId)
                    {
                        ClubsCachedDataCenter.Inst.MyClubId = null;
                        if (m_onSuccessfullyUpdatedPlayerClub != null)
                        {
                            m_onSuccessfullyUpdatedPlayerClub(null);
                        }
                    }
                }

                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }


            if (club == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }
            // For the player, the fetched club becomes MyClubId and listeners are told before the
            // handler runs.
            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
            if (userId == PlayerData.GetPlayerData().userId)
            {
                ClubsCachedDataCenter.Inst.MyClubId = club.clubId;
                if (m_onSuccessfullyUpdatedPlayerClub != null)
                {
                    m_onSuccessfullyUpdatedPlayerClub(club);
                }
            }

            if (handler != null)
                handler(club, null);
            return;
        });
    }

    /// <summary>
    /// Handles replies exactly like GetClubByUserId, but through a different server call, with no
    /// ClubsCfg feature check and no cache lookup.
    /// </summary>
    public void CheckClubFeatureAndGetClubByUserId(string userId, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        ClubsNetwork.Inst.CheckClubFeatureAndGetClubByUserId(userId, delegate(ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                if (gaeError.code == GAENetworkError.NOT_FOUND)
                {
                    ClubsCachedDataCenter.Inst.RemoveMember(userId);
                    if (userId == PlayerData.GetPlayerData().userId)
                    {
                        ClubsCachedDataCenter.Inst.MyClubId = null;
                        if (m_onSuccessfullyUpdatedPlayerClub != null)
                        {
                            m_onSuccessfullyUpdatedPlayerClub(null);
                        }
                    }
                }

                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }


            if (club == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }
            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
            if (userId == PlayerData.GetPlayerData().userId)
            {
                ClubsCachedDataCenter.Inst.MyClubId = club.clubId;
                if (m_onSuccessfullyUpdatedPlayerClub != null)
                {
                    m_onSuccessfullyUpdatedPlayerClub(club);
                }
            }

            if (handler != null)
                handler(club, null);
            return;
        });
    }
        
    /// <summary>
    /// Looks up a club by id. NOT_FOUND evicts that club from the cache, so a club the server no
    /// longer knows is not served again from stale data.
    /// </summary>
    public void GetClubByClubId(string clubId, Delegates.Action<ClubModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        if (forceFetch == false && cacheOn == true)
        {
            ClubModel club = ClubsCachedDataCenter.Inst.GetClub(clubId);
            if (club != null)
            {
                handler(club, null);
                return;
            }
        }

        ClubsNetwork.Inst.GetClubByClubId(clubId, delegate(ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                if (gaeError.code == GAENetworkError.NOT_FOUND)
                {
                    ClubsCachedDataCenter.Inst.RemoveClub(clubId);
                }

                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }


            if (club == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);

            if (handler != null)
                handler(club, null);
            return;
        });

    }

    /// <summary>
    /// Leaves the player's current club. The server replies with a club model, which is cached.
    /// </summary>
    public void LeaveClub(Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.LeaveClub(userId, delegate(ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }


            if (club == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }

            // All cache updates happen before any event fires, so listeners reading
            // ClubsCachedDataCenter already see the player with no club, no member record and no
            // current perk info.
            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
            ClubsCachedDataCenter.Inst.RemoveMember(userId);
            ClubsCachedDataCenter.Inst.MyClubId = null;
            ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(null);
            if (m_onSuccessfullyLeftClub != null)
            {
                m_onSuccessfullyLeftClub(club);
                if (m_onClubPerksSynced != null)
                    m_onClubPerksSynced(null);
            }

            if (handler != null)
                handler(club, null);
            return;
        });

    }

    /// <summary>
    /// Joins a club, optionally through an invitation id, after a local level gate.
    /// </summary>
    public void JoinClub(string clubId, string invitationId, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        IslandManager.IslandInfo info = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);

        // The level gate formats its message with the required level minus one. With
        // levelRequiredToHaveClubFeature at 10 and CurrentLevelNum at 8, the join is refused and
        // the message receives 9.
        if (info.CurrentLevelNum < ClubsCfg.Inst.levelRequiredToHaveClubFeature)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.CLUB_HOUSE_LEVEL_REQ_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_HOUSE_LEVEL_REQ_MSG), ClubsCfg.Inst.levelRequiredToHaveClubFeature-1)));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
        // A null island info falls back to island 1.
        int islandId = islandInfo == null ? 1 : islandInfo.islandID;
        ClubsNetwork.Inst.JoinClub(userId, islandId, clubId, invitationId, delegate(ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (club == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);

            ClubsCachedDataCenter.Inst.MyClubId = club.clubId;
            // Current perk info is reset to null on joining, as it is on leaving, so perk data
            // from a previous club is not kept as the current club's.
            ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(null);
            if (m_onSuccessfullyJoinedClub != null)
            {
                GoalJoinClubData.ReportProgress();
                m_onSuccessfullyJoinedClub(club);
            }

            if (handler != null)
                handler(club, null);
            return;
        });


    }

    /// <summary>
    /// Sends a request to join clubId, using the same level gate as JoinClub. The analytics event
    /// is sent before the request, so it is recorded even if the request then fails.
    /// </summary>
    public void RequestJoinClub(string username, string clubId, string msgId, string source, Delegates.Action<InboxMessageModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        IslandManager.IslandInfo info = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);
        if (info.CurrentLevelNum < ClubsCfg.Inst.levelRequiredToHaveClubFeature)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.CLUB_HOUSE_LEVEL_REQ_TITLE, string.Format(Text.Inst.TranslateIfContains(ClubsText.CLUB_HOUSE_LEVEL_REQ_MSG), ClubsCfg.Inst.levelRequiredToHaveClubFeature - 1)));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        int islandId = Mathf.Max(1, IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID).islandID);

        TripeaksAnalyticsV2.SendUIEvent("clubs_social", "send_request_to_join", null, source, clubId);

        ClubsNetwork.Inst.RequestJoin(userId, username, clubId, msgId, islandId,
            delegate(InboxMessageModel msg, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (msg == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }

            // We expire the membership cache upon sending a join request,
            // since it makes a difference whether any joins were accepted or rejected.
            Inst.GetClubByUserId(userId, null, forceFetch:true);

            if (handler != null)
                handler(msg, null);
            return;

        });

    }

    /// <summary>
    /// Creates a club with the player as master. ClubType values other than invite_only and
    /// public_club leave the membership string null, and it is sent as null.
    /// </summary>
    public void CreateClub(string clubName, string motto, string iconId, int requiredIslandId, ClubType membership, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst == null || ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string masterId = PlayerData.GetPlayerData().userId;
        string membershipStr = null;
        switch (membership)
        {
            case ClubType.invite_only:
                membershipStr = ClubModel.Membership_Invite;
                break;
            case ClubType.public_club:
                membershipStr = ClubModel.Membership_Public;
                break;
            default:
                break;
        }

        ClubsNetwork.Inst.CreateClub(masterId, clubName, iconId, motto, requiredIslandId, membershipStr, delegate(ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                handler(null, error);
                return;
            }

            if (club == null)
            {
                ClubsOperationError error = new ClubsOperationError();
                handler(null, error);
                return;
            }
            // The new club is cached and recorded as the player's own club before listeners run.
            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
            ClubsCachedDataCenter.Inst.MyClubId = club.clubId;
            if (m_onSuccessfullyCreatedClub != null)
            {
                m_onSuccessfullyCreatedClub(club);
            }

            if (handler != null)
                handler(club, null);
            return;
        });

    }

    /// <summary>
    /// Promotes a member. Only the cached club record is refreshed from the reply.
    /// </summary>
    public void PromoteMember(string promoteId, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string promoterId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.PromoteMember(promoterId, promoteId
            , delegate(ClubModel club, GAENetworkError gaeError)
            {
                if (gaeError != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    if (handler != null)
                        handler(null, error);
                    return;
                }

                if (club == null)
                {
                    ClubsOperationError error = new ClubsOperationError();;
                    if (handler != null)
                        handler(null, error);
                    return;
                }

                ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
                if (handler != null)
                    handler(club, null);
                return;
            });
    }

    /// <summary>
    /// Same flow as PromoteMember, but through the PromoteCoordinator server call, with the player
    /// as promoter.
    /// </summary>
    public void PromoteCoordinator(string promoteId, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string promoterId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.PromoteCoordinator(promoterId, promoteId
            , delegate(ClubModel club, GAENetworkError gaeError)
            {
                if (gaeError != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    if (handler != null)
                        handler(null, error);
                    return;
                }

                if (club == null)
                {
                    ClubsOperationError error = new ClubsOperationError();
                    if (handler != null)
                        handler(null, error);
                    return;
                }

                ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
                if (handler != null)
                    handler(club, null);
                return;
            });
    }

    /// <summary>
    /// Same flow as PromoteCoordinator, but calling RevokeCoordinator with the player as revoker.
    /// </summary>
    public void RevokeCoordinator(string revokeId, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string revokerId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.RevokeCoordinator(revokerId, revokeId, delegate (ClubModel club, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }


            if (club == null)
            {
                ClubsOperationError error = new ClubsOperationError();
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
            if (handler != null)
                handler(club, null);
            return;
        });
    }

    /// <summary>
    /// Removes kickId from the player's club. The server replies with a member list, which is
    /// cached under the club id of its first entry, so an empty list is treated as a failure.
    /// </summary>
    public void KickMember(string kickId, Delegates.Action<ClubMemberModel[], ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string kickerId = PlayerData.GetPlayerData().userId;
        ClubPerksEventsCfg.EventData eventData = ClubPerksCfgManager.Inst.CurrentEvent;
        // The running event's id is sent when there is one; otherwise null is sent.
        string eventId_= eventData == null? null : eventData.eventId;
        ClubsNetwork.Inst.KickMember(kickerId, kickId, eventId_, delegate (ClubMemberModel[] members, GAENetworkError gaeError)
        {
            if (gaeError != null || members == null || members.Length == 0)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }
			
            ClubsCachedDataCenter.Inst.AddOrUpdateMemberListAndMembers(members[0].clubId, members);
            if (handler != null)
                handler(members, null);
            return;
        });
    }

    /// <summary>
    /// Edits club settings, mapping membership the same way CreateClub does. The reply is handled
    /// by SyncRemoteClub.
    /// </summary>
    public void ManageClub(string clubId, string motto, string iconId, int requiredIslandId, ClubType membership, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string masterId = PlayerData.GetPlayerData().userId;
        string membershipStr = null;
        switch (membership)
        {
            case ClubType.invite_only:
                membershipStr = ClubModel.Membership_Invite;
                break;
            case ClubType.public_club:
                membershipStr = ClubModel.Membership_Public;
                break;
            default:
                break;
        }
        ClubsNetwork.Inst.ManageClub(clubId, masterId, motto, iconId, requiredIslandId, membershipStr, delegate(ClubModel club, GAENetworkError gaeError)
        {
            SyncRemoteClub(handler, club, gaeError);
        });

    }

    /// <summary>
    /// Sends abTestName and cohortName for clubId to the server. The reply is handled by
    /// SyncRemoteClub, as for ManageClub.
    /// </summary>
    public void AssignAbTest(string clubId, string abTestName, string cohortName, Delegates.Action<ClubModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        ClubsNetwork.Inst.AssignClubAbTest(clubId, abTestName, cohortName, delegate(ClubModel club, GAENetworkError gaeError)
        {
            SyncRemoteClub(handler, club, gaeError);
        });
    }

    /// <summary>
    /// Shared reply handling. On success, the returned club becomes MyClubId, updated-club
    /// listeners run, and the club is cached before the handler is called. Errors and null replies
    /// only reach the handler.
    /// </summary>
    private void SyncRemoteClub(Delegates.Action<ClubModel, ClubsOperationError> handler, ClubModel club, GAENetworkError gaeError)
    {
        if (gaeError != null)
        {
            ClubsOperationError error = new ClubsOperationError(gaeError);
            if (handler != null)
                handler(null, error);
            return;
        }

        if (club == null)
        {
            ClubsOperationError error = new ClubsOperationError();
            if (handler != null)
                handler(null, error);
            return;
        }

        ClubsCachedDataCenter.Inst.MyClubId = club.clubId;
        if (m_onSuccessfullyUpdatedPlayerClub != null)
        {
            m_onSuccessfullyUpdatedPlayerClub(club);
        }

        ClubsCachedDataCenter.Inst.AddOrUpdateClub(club);
        if (handler != null)
            handler(club, null);
    }

    /// <summary>
    /// Sends the player's contribution, made of tributes, coins and the chosen help perk, and
    /// receives the club's updated perk state. The request also carries the event's perk, volcano
    /// and date settings, built from local config.
    /// </summary>
    public void SyncClubPerks(string clubId, string helpPerkId_, Delegates.Action<ClubPerksModel, ClubsOperationError> handler, int tributeNum_=0, long coinNum_=0L, bool tributesAvailable = false, bool isDebug=false)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        // Refuses to sync for any club other than the cached own club. When no own club is cached,
        // this check is skipped and any clubId is accepted.
        string myClub = GetMyCachedClubIdWithoutNetworkCall();
        if (myClub != null && clubId != myClub)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(new GAENetworkError()));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        if (curEvent == null)
        {
            // With no running event, the error carries the CLUB_NO_EVENT_ERROR code, which callers
            // can test for.
            ClubsOperationError error = new ClubsOperationError(null, ClubsText.PERK_NO_ACTIVE_EVENT, ClubsOperationError.CLUB_NO_EVENT_ERROR);
            if (handler != null)
                handler(null, error);
            return;
        }

        string[] perkIds = curEvent.perkIds;
        List<Dictionary<string, object>> perkList = new List<Dictionary<string, object>>();
        Dictionary<string, object> volcanoSetting = GetVolcanoSettingFromEvent(curEvent);
        List<Dictionary<string, object>> volcanoSpeedInfo = new List<Dictionary<string, object>>();

        foreach (string perkId in perkIds)
        {
            Dictionary<string, object> perk = new Dictionary<string, object>();
            perk.Add("perkId", perkId);
            // Each perk id must exist in ClubPerksDBCfg. A single missing entry aborts the whole
            // sync before any request is sent.
            PerkCfgData perkData = ClubPerksDBCfg.Inst.GetPerkById(perkId);
            if (perkData == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }

            perk.Add("speedModifier", perkData.speedModifier);
            perk.Add("max", perkData.max);
            perkList.Add(perk);
        }
        volcanoSpeedInfo = GetVolcanoSpeedInfoFromEvent(curEvent);

        // Tributes are turned into volcano progress using the event's decrement: 3 tributes with
        // volcanoTributeDecrement 5 send an advance of 15. With no tributes, the advance is 0.
        int tributeAdvance = tributeNum_ * curEvent.volcanoTributeDecrement;
        // Event start and end are read as Pacific-time strings and rewritten with
        // SERVER_DATE_FORMAT.
        DateTime eventStartDate = TimeUtils.GetDateTimeFromString(curEvent.startTime,  TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
        DateTime eventEndDate = TimeUtils.GetDateTimeFromString(curEvent.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
        string endTime = eventEndDate.ToString(SERVER_DATE_FORMAT);
        string startTime = eventStartDate.ToString(SERVER_DATE_FORMAT);

        // The last argument sent is the total boost minus the purchased booster part, floored at
        // 0. With a total of 0.8 of which boosters are 0.5, the server receives 0.3. When a key is
        // absent it reads as 0.
        Dictionary<string, float> boosterContexts = GetClubBoosterContextsWithoutNetworkCall(clubId);
        float totalBoost = boosterContexts.ContainsKey("total") ? boosterContexts["total"] : 0f;
        float giftBoost = boosterContexts.ContainsKey("boosters") ? boosterContexts["boosters"] : 0f;

        ClubsNetwork.Inst.SyncClubPerks(userId, clubId, tributeNum_, tributeAdvance, coinNum_, curEvent.eventId, curEvent.eventGroupId, curEvent.ver,
            startTime, endTime, perkList, volcanoSetting, volcanoSpeedInfo, helpPerkId_, isDebug,
            delegate(ClubPerksModel perks, GAENetworkError gaeError)
            {
                // The feature flag is checked again when the reply arrives. If clubs have been
                // switched off by then, the reply is dropped and the handler gets the not-enabled
                // error.
                if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
                {
                    if (handler != null)
                        handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
                    return;
                }
                if (gaeError != null || perks == null)
                {
                    // Only server-busy, timeout and no-internet failures save the unsent
                    // contribution through ClubPerkRecovery. Other errors, and a null reply,
                    // discard it.
                    if (gaeError != null
                        && (gaeError.code == GAENetworkError.SERVER_BUSY
                        || gaeError.code == GAENetworkError.TIMEOUT_ERROR_CODE
                        || gaeError.code == GAENetworkError.NO_INTERNET))
                    {
                        ClubPerkRecovery.Inst.SaveUnsyncedPerkProgress(clubId, helpPerkId_, tributeNum_, coinNum_);
                    }
                    if (handler != null)
                    {
                        ClubsOperationError error = new ClubsOperationError(gaeError);
                        handler(null, error);
                    }
                    return;
                }

                // The raw server model is cached first, and the time delta is applied after.
                ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(perks);
				perks = ApplyDeltaOnPerks(perks);
				// For tribute analytics, the contribution is (int)(tributeNum_ *
				// tributeToContribution), which truncates, so 3 tributes at 2.5 report 7. The
				// event is also sent with zero tributes when tributesAvailable is true.
				if (tributeNum_ > 0 || tributesAvailable == true)
                {
                    int contribution = (int)(tributeNum_ * curEvent.tributeToContribution);
                    TripeaksAnalyticsV2.SendUIEvent("perk_contribution", "tribute",
                        curEvent.eventId, helpPerkId_, curEvent.HoursIntoEvent.ToString(), tributeNum_, contribution, curEvent.ver, perks.volcanoId, perks.volcanoCoolDownCounter.ToString());
                }
                // Coin analytics are sent only when some coins were given, and the coin count is
                // cast to int for the event.
                if (coinNum_ > 0L)
                {
                    int contribution = (int)(coinNum_ * curEvent.coinToContribution);
                    TripeaksAnalyticsV2.SendUIEvent("perk_contribution", "coins",
                        curEvent.eventId, helpPerkId_, curEvent.HoursIntoEvent.ToString(), (int)coinNum_, contribution, curEvent.ver, perks.volcanoId, perks.volcanoCoolDownCounter.ToString());
                }
                if (m_onClubPerksSynced != null)
                {
                    m_onClubPerksSynced(perks);
                }

                if (handler != null)
                    handler(perks, null);
                return;
            },
            Mathf.Max(0f, totalBoost - giftBoost));
    }

    /// <summary>
    /// Reads another club's perk state for the current event group. A cached copy is moved forward
    /// with ApplyDeltaOnPerks before being returned. Fresh network data is moved forward before it
    /// is cached.
    /// </summary>
    public void GetPerkForOtherClub(string clubId, Delegates.Action<ClubPerksModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string eventGroupId = ClubPerksCfgManager.Inst.CurrentEventGroupId;
        // Without a current event group there is nothing to read, so CLUB_NO_EVENT_ERROR is
        // reported.
        if (eventGroupId == null)
        {
            ClubsOperationError error = new ClubsOperationError();
            error.code = ClubsOperationError.CLUB_NO_EVENT_ERROR;
            if (handler != null)
                handler(null, error);
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            ClubPerksModel cachedClubPerkModel = ClubsCachedDataCenter.Inst.GetClubPerkForOtherClub(clubId);
            if (cachedClubPerkModel != null)
            {
                cachedClubPerkModel = ApplyDeltaOnPerks(cachedClubPerkModel);
                if (handler != null)
                    handler(cachedClubPerkModel, null);
                return;
            }
        }

        ClubsNetwork.Inst.GetClubPerksWithEventGroupId(clubId, eventGroupId, delegate(ClubPerksModel perks, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (perks == null)
            {
                ClubsOperationError error = new ClubsOperationError();
                if (handler != null)
                    handler(null, error);
                return;
            }
            perks = ApplyDeltaOnPerks(perks);
            ClubsCachedDataCenter.Inst.AddOrUpdateOtherClubPerk(perks);

            if (handler != null)
                handler(perks, null);
            return;
        });
    }

    /// <summary>
    /// Reads the player's club perk state for the running event. It uses the cache when the cached
    /// eventId matches that event; otherwise it asks the server, sending the full event settings.
    /// </summary>
    public void GetCurrentPerk(string clubId, Delegates.Action<ClubPerksModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        // Applies the same own-club check as SyncClubPerks: a different clubId is refused only
        // when an own club id is cached.
        string myClub = GetMyCachedClubIdWithoutNetworkCall();
        if (myClub != null && clubId != myClub)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(new GAENetworkError()));
            return;
        }

        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        if (curEvent == null)
        {
            ClubsOperationError error = new ClubsOperationError();
            error.code = ClubsOperationError.CLUB_NO_EVENT_ERROR;
            if (handler != null)
                handler(null, error);
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            ClubPerksModel cachedClubPerkModel = ClubsCachedDataCenter.Inst.GetCurrentClubPerksModel();
            // A cached model from an earlier event is ignored even when present, so a change of
            // event always leads to a fetch.
            if (cachedClubPerkModel != null && cachedClubPerkModel.eventId == curEvent.eventId)
            {
                cachedClubPerkModel = ApplyDeltaOnPerks(cachedClubPerkModel);
                if (handler != null)
				{
					// When a handler is given, listeners are notified on the cache path too, so
					// subscribers see the same event whether or not the server was called.
					if (m_onClubPerksSynced != null)
						m_onClubPerksSynced(cachedClubPerkModel);
					handler(cachedClubPerkModel, null);
				}
                return;
            }
        }

        // The payload is built the same way as in SyncClubPerks: the perk list from
        // ClubPerksDBCfg, volcano settings and speed segments from the event, and start and end
        // dates in SERVER_DATE_FORMAT.
        string[] perkIds = curEvent.perkIds;
        Dictionary<string, object> volcanoSetting = GetVolcanoSettingFromEvent(curEvent);
        List<Dictionary<string, object>> perkList = new List<Dictionary<string, object>>();
        foreach (string perkId in perkIds)
        {
            Dictionary<string, object> perk = new Dictionary<string, object>();
            perk.Add("perkId", perkId);
            PerkCfgData perkData = ClubPerksDBCfg.Inst.GetPerkById(perkId);
            if (perkData == null)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError());
                return;
            }

            perk.Add("speedModifier", perkData.speedModifier);
            perk.Add("max", perkData.max);
            perkList.Add(perk);
        }
        List<Dictionary<string, object>> volcanoSpeedInfo = GetVolcanoSpeedInfoFromEvent(curEvent);

        DateTime eventStartDate = TimeUtils.GetDateTimeFromString(curEvent.startTime,  TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
        DateTime eventEndDate = TimeUtils.GetDateTimeFromString(curEvent.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
        string endTime = eventEndDate.ToString(SERVER_DATE_FORMAT);
        string startTime = eventStartDate.ToString(SERVER_DATE_FORMAT);
		
        ClubsNetwork.Inst.GetClubPerks(clubId, curEvent.eventId, curEvent.eventGroupId, curEvent.ver, startTime, endTime, perkList, volcanoSetting,
            volcanoSpeedInfo, delegate(ClubPerksModel perks, GAENetworkError gaeError)
            {

                if (gaeError != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    if (handler != null)
                        handler(null, error);
                    return;
                }
				
				if (perks == null)
                {
                    ClubsOperationError error = new ClubsOperationError();
                    if (handler != null)
                        handler(null, error);
                    return;
                }
                // The delta is applied before caching here, so the cached model already holds the
                // advanced meter and the moved lastUpdate.
                perks = ApplyDeltaOnPerks(perks);
                ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(perks);

                if (m_onClubPerksSynced != null)
                {
                    m_onClubPerksSynced(perks);
                }

                if (handler != null)
                    handler(perks, null);
                return;

            });
    }

    /// <summary>
    /// Returns cached perk state for the running event, moved forward to now, without waiting on
    /// the network. It starts a background refresh when that data is missing or its progress has
    /// reached the top without an eruption. Returns null when no event is running or nothing is
    /// cached, not even expired data.
    /// </summary>
    public ClubPerksModel GetCurrentPerkWithoutNetworkCall()
    {
        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        if (curEvent == null)
            return null;

        ClubPerksModel cachedClubPerkModel = ClubsCachedDataCenter.Inst.GetCurrentClubPerksModel();
		
		if (cachedClubPerkModel == null)
		{
			// Expired data is still returned while the refresh runs. The refresh first resolves
			// the player's club, then fetches that club's perks.
			cachedClubPerkModel = ClubsCachedDataCenter.Inst.GetCurrentClubPerksModelEvenExpired();
			if (fetchingPerk == false)
			{
				fetchingPerk = true;
				Inst.GetClubByUserId (PlayerData.GetPlayerData().userId, delegate(ClubModel club, ClubsOperationError clubError) 
				{
					if (clubError != null)
					{
						fetchingPerk = false;
						return;
					}
					// The handler ignores the result, because GetCurrentPerk itself caches and
					// notifies listeners. The handler only releases the flag once GetCurrentPerk
					// answers.
					GetCurrentPerk (club.clubId, delegate { fetchingPerk = false; });
				});
			}
		}

        if (cachedClubPerkModel == null)
            return null;
        cachedClubPerkModel = ApplyDeltaOnPerks(cachedClubPerkModel);

        bool erupted = cachedClubPerkModel.IsVolcanoErupted();
        float progress = cachedClubPerkModel.VolcanoProgressInPercentage;
       
		// A progress value of 1 or more without an eruption triggers one fresh server read,
		// guarded by the same flag, while the locally advanced model is still returned.
		if (erupted == false && progress >= 1 && fetchingPerk == false)
		{
			fetchingPerk = true;
			Inst.GetClubByUserId (PlayerData.GetPlayerData().userId, delegate(ClubModel club, ClubsOperationError clubError) 
			{
				fetchingPerk = false;
				if (clubError != null)
					return;
				// A null handler means the refreshed perks are only cached and announced through
				// onClubPerksSynced.
				GetCurrentPerk (club.clubId, null);
			});
		}

        return cachedClubPerkModel;
    }

    /// <summary>
    /// Moves a perk model forward from its lastUpdate to now, capped at the event end, by advancing
    /// volcanoMeter through the speed segments. It changes the model it is given and returns that
    /// model. It returns null only when lastUpdate cannot be parsed.
    /// </summary>
    private ClubPerksModel ApplyDeltaOnPerks(ClubPerksModel perks)
    {
        if (perks == null)
            return null;

        string lastUpdateStr = perks.lastUpdate;
        DateTime lastUpdate;
        try
        {
            lastUpdate = DateTime.Parse(lastUpdateStr);
        }
        catch (Exception e)
        {
            TPL.Error("error in parsing last update time!" + e.Message);
            return null;
        }

        DateTime curTime = DateTime.MinValue;
        DateTime now = CurrentTime.Now();

        string eventId = perks.eventId;
        ClubPerksEventsCfg.EventData eventData = ClubPerksEventsCfg.Inst.GetEvent(eventId);
        // A model whose event is not found in config is returned unchanged.
        if (eventData == null)
        {
            curTime = now;
            return perks;
        }
          
        // Time stops at the event end: once the event is over, the meter advances only up to the
        // end time.
        DateTime endTime = ClubPerksCfgManager.Inst.ParseEventTime(eventData.endTime);
        if (now.CompareTo(endTime) < 0)
        {
            curTime = now;
        }
        else
        {
            curTime = endTime;
        }

        TimeSpan ts = curTime - lastUpdate;
        // No elapsed time, or a lastUpdate later than the time used, leaves the model as it is.
        if (ts.Ticks <= 0)
            return perks;

        // lastUpdate moves to the time used before the ignition check. A later call on the same
        // model therefore adds only the time since this call, and no interval is counted twice.
        // Time passed while the volcano is not ignited is consumed without moving the meter.
        perks.lastUpdate = curTime.ToString();
        if (perks.IsVolcanoIgnited == false)
            return perks;
        
        float speedModifier = perks.VolcanoSpeedModifier;
        float currentMeter = perks.volcanoMeter;

        // Segments act as ascending thresholds: each seg is a meter level, and below it the meter
        // rises at (speedModifier + 1) * speed per second. Segments already passed are skipped.
        // When the remaining time would carry the meter past a threshold, the meter stops at that
        // seg and the leftover seconds move on to the next segment.
        float totalSecondsToAdd = (float)ts.TotalSeconds;
        foreach (ClubPerksModel.VolcanoSpeedInfo info in perks.volcanoSpeedInfo)
        {
            if (currentMeter < info.seg)
            {
                float realSpeed = (speedModifier + 1 ) * info.speed;
                // Example: modifier 0.5, meter 90, 20 seconds, with segments {seg 100, speed 1}
                // then {seg 200, speed 0.5}. The first rate of 1.5 would add 30, more than the 10
                // left, so the meter becomes 100 using 6.67 seconds. The next rate of 0.75 adds
                // 0.75 * 13.33 = 10, giving 110. Past the last seg the meter stays at that seg.
                if (realSpeed * totalSecondsToAdd > info.seg - currentMeter)
                {
                    totalSecondsToAdd -= (info.seg - currentMeter) / realSpeed;
                    currentMeter = info.seg;
                    perks.volcanoMeter = currentMeter;
                }
                else
                {
                    currentMeter += realSpeed * totalSecondsToAdd;
                    perks.volcanoMeter = currentMeter;
                    break;
                }
            }
        }

        return perks;
    }

    /// <summary>
    /// Reads only the cached own-club id, which is null when none is cached.
    /// </summary>
    public string GetMyCachedClubIdWithoutNetworkCall()
    {
        ClubsCachedDataCenter dataCenter = ClubsCachedDataCenter.Inst;
        string clubId = dataCenter.MyClubId;
        return clubId;
    }

    /// <summary>
    /// Sets which perk the player helps in the running event. The updated member record from the
    /// reply is cached.
    /// </summary>
    public void UpdateHelpPerkId(string clubId, string helpPerkId, Delegates.Action<ClubMemberModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        // With no running event, this error uses the title and message form, without the
        // CLUB_NO_EVENT_ERROR code.
        if (curEvent == null)
        {
            ClubsOperationError error = new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.PERK_NO_ACTIVE_EVENT);
            if (handler != null)
                handler(null, error);
            return;
        }

        string eventId = curEvent.eventId;
        string eventGroupId = curEvent.eventGroupId;

        ClubsNetwork.Inst.UpdateHelpingPerk(userId, clubId, eventId, eventGroupId, helpPerkId, delegate(ClubMemberModel member, GAENetworkError gaeError)
        {
            if (gaeError != null || member == null)
            {
                if (handler != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    handler(null, error);
                }
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateMember(member);
            if (handler != null)
                handler(member, null);
            return;
        });
    }

    /// <summary>
    /// Claims the daily perk reward. With no running event, null is sent for both the event id and
    /// the end time. The reply is not cached here, and the handler runs before perk listeners.
    /// </summary>
    public void ClaimDailyPerkReward(string clubId, Delegates.Action<ClubPerksModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        string endTime = null;
        string eventId = null;
        if (curEvent != null)
        {
            endTime = TimeUtils.GetDateTimeFromString(curEvent.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min).ToString(SERVER_DATE_FORMAT);
            eventId = curEvent.eventId;
        }
        ClubsNetwork.Inst.ClaimDailyPerkReward(userId, clubId, eventId, endTime, delegate(ClubPerksModel perkInfo, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                if (handler != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    handler(null, error);
                }
                return;
            }

            if (handler != null)
                handler(perkInfo, null);

            if (m_onClubPerksSynced != null)
            {
                m_onClubPerksSynced(perkInfo);
            }
            return;

        });
    }

    /// <summary>
    /// Checks the player's reward from the previous event. The cache has three states per user and
    /// event: a stored model, an entry holding null, and no entry, which means the server must be
    /// asked.
    /// </summary>
    public void CheckPreEventReward(Delegates.Action<ClubPerksModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;

        ClubPerksEventsCfg.EventData preEvent = ClubPerksCfgManager.Inst.PreviousEvent;
        if (preEvent == null)
        {
            ClubsOperationError error = new ClubsOperationError();
            error.code = GAENetworkError.NOT_FOUND;
            if (handler != null)
                handler(null, error);
            return;
        }

        if (forceFetch == false && cacheOn == true)
        {
            ClubPerksModel cachedUserPreEventClubPerks = ClubsCachedDataCenter.Inst.GetUserPreEventClubPerksModel(userId, preEvent.eventId);
            if (cachedUserPreEventClubPerks != null)
            {
                if (handler != null)
                    handler(cachedUserPreEventClubPerks, null);
                return;
            }

            // An entry that exists but holds null is written after a NOT_FOUND reply or a claim,
            // so NOT_FOUND is returned without a request.
            bool hasCachedEntry = ClubsCachedDataCenter.Inst.ContainsUserPreEventClubPerkInfo(userId, preEvent.eventId);
            if (hasCachedEntry == true)
            {
                ClubsOperationError error = new ClubsOperationError();
                error.code = GAENetworkError.NOT_FOUND;
                if (handler != null)
                    handler(null, error);
                return;
            }
        }

        string endTime = TimeUtils.GetDateTimeFromString(preEvent.endTime, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min).ToString(SERVER_DATE_FORMAT);
        ClubsNetwork.Inst.CheckEventReward(userId, preEvent.eventId, endTime, delegate(ClubPerksModel perks, GAENetworkError gaeError)
        {
            if (gaeError != null || perks == null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                // Only NOT_FOUND is remembered as a null entry. Other failures leave the cache
                // untouched, so the next call asks the server again.
                if (gaeError != null && gaeError.code == GAENetworkError.NOT_FOUND)
                {
                    ClubsCachedDataCenter.Inst.AddOrUpdateUserPreEventClubPerkInfo(userId, preEvent.eventId, null);
                }
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateUserPreEventClubPerkInfo(userId, preEvent.eventId, perks);
            if (handler != null)
                handler(perks, null);
            return;
        });
    }

    /// <summary>
    /// Uses the same three-state cache as CheckPreEventReward, but keyed by the previous event's
    /// group id and holding a leaderboard rank. TopClubCount and topMembers from config are
    /// forwarded to the server.
    /// </summary>
    public void CheckPreEventRankReward(Delegates.Action<ClubPerkLeaderboardRankModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;

        ClubPerksEventsCfg.EventData preEvent = ClubPerksCfgManager.Inst.PreviousEvent;
        if (preEvent == null)
        {
            ClubsOperationError error = new ClubsOperationError();
            error.code = GAENetworkError.NOT_FOUND;
            if (handler != null)
                handler(null, error);
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            bool hasCachedEntry = ClubsCachedDataCenter.Inst.HasUserPreEventClubRankInfo(userId, preEvent.eventGroupId);
            if (hasCachedEntry == true)
            {
                ClubPerkLeaderboardRankModel cachedUserPreEventClubRank = ClubsCachedDataCenter.Inst.GetUserPreEventClubRankInfo(userId, preEvent.eventGroupId);
                if (cachedUserPreEventClubRank == null)
                {
                    if (handler != null)
                    {
                        ClubsOperationError error = new ClubsOperationError();
                        error.code = GAENetworkError.NOT_FOUND;
                        handler(null, error);
                    }
                }
                else
                {
                    if (handler != null)
                        handler(cachedUserPreEventClubRank, null);
                }
                return;
            }
        }

        ClubsNetwork.Inst.CheckEventRankReward(userId, preEvent.eventGroupId, preEvent.TopClubCount, preEvent.topMembers, 
            delegate(ClubPerkLeaderboardRankModel leaderboardRank, GAENetworkError gaeError)
        {
            if (gaeError != null || leaderboardRank == null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);

                // NOT_FOUND, NOT_QUALIFIED and INVALID_TARGET are all stored as a null entry, so
                // later calls for that group answer NOT_FOUND from the cache. Other failures are
                // asked about again next time.
                if (gaeError != null
                    && (gaeError.code == GAENetworkError.NOT_FOUND
                    || gaeError.code == GAENetworkError.NOT_QUALIFIED
                    || gaeError.code == GAENetworkError.INVALID_TARGET))
                {
                    ClubsCachedDataCenter.Inst.AddOrUpdateUserPreEventClubRankInfo(userId, preEvent.eventGroupId, null);
                }
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateUserPreEventClubRankInfo(userId, preEvent.eventGroupId, leaderboardRank);
            if (handler != null)
                handler(leaderboardRank, null);
            return;
        });
    }

    /// <summary>
    /// Claims the previous event's reward. Success is signalled by a null error, and the model
    /// argument is null in every case. The cached entry becomes null, so CheckPreEventReward then
    /// reports NOT_FOUND without a request.
    /// </summary>
    public void ClaimPreEventReward(string clubId_, Delegates.Action<ClubPerksModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;

        ClubPerksEventsCfg.EventData preEvent = ClubPerksCfgManager.Inst.PreviousEvent;
        if (preEvent == null)
        {
            GAENetworkError _gaeError = new GAENetworkError(GAENetworkError.NOT_FOUND);
            ClubsOperationError error = new ClubsOperationError(_gaeError);
            if (handler != null)
                handler(null, error);
            return;
        }

        ClubsNetwork.Inst.ClaimEventReward(userId, preEvent.eventId, clubId_, delegate(ClubPerksModel metaModel, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateUserPreEventClubPerkInfo(userId, preEvent.eventId, null);
            if (handler != null)
                handler(null, null);
            return;
        });
    }

    /// <summary>
    /// Rank counterpart of ClaimPreEventReward. On success, the rank entry for the previous group
    /// becomes null and the server's meta model is passed on.
    /// </summary>
    public void ClaimPreEventRankReward(string clubId_, Delegates.Action<GAEMetaDataModel, ClubsOperationError> handler)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;

        string preEventGroupId = ClubPerksCfgManager.Inst.PreviousEventGroupId;
        if (preEventGroupId == null)
        {
            GAENetworkError gaeError = new GAENetworkError(GAENetworkError.NOT_FOUND);
            ClubsOperationError error = new ClubsOperationError(gaeError);
            if (handler != null)
                handler(null, error);
            return;
        }

        ClubsNetwork.Inst.ClaimEventRankReward(userId, preEventGroupId, clubId_, delegate (GAEMetaDataModel rank, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateUserPreEventClubRankInfo(userId, preEventGroupId, null);
            if (handler != null)
                handler(rank, null);
            return;
        });
    }

    /// <summary>
    /// Searches by name with cursor paging and an exact-match flag. The value 10 is forwarded to
    /// ClubsNetwork as the final argument. Results are not cached.
    /// </summary>
    public void SearchClubs(string name, Delegates.Action<ClubSearchModel, ClubsOperationError> handler, string cursor = null, bool exactSearch=false)
    {
        if (ClubsCfg.Inst.CLUB_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(ClubsText.GENERAL_CLUB_ERROR_TITLE, ClubsText.CLUB_NOT_ENABLE));
            return;
        }

        ClubsNetwork.Inst.SearchClubsByName(name, cursor, exactSearch, delegate (ClubSearchModel result, GAENetworkError gaeError)
        {
            if (gaeError != null || result == null || result.clubs == null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (handler != null)
                handler(result, null);
            return;

        }, 10);
    }

    /// <summary>
    /// Sends club invitations. A null or empty invitee list returns at once without calling
    /// handler. On success, one analytics event is sent per invitee, tagged with source.
    /// </summary>
    public void InviteMembers(string userId, string clubId, string[] inviteeIds, string source, Delegates.Action<ClubsOperationError> handler)
    {
        if (inviteeIds == null || inviteeIds.Length == 0)
            return;
        ClubsNetwork.Inst.InviteMembers(userId, clubId, inviteeIds, delegate (GAEMetaDataModel[] msgModels, GAENetworkError error)
        {
            if (error != null)
            {
                ClubsOperationError clubError = new ClubsOperationError(error);
                if (handler != null)
                    handler(clubError);
            }
            else
            {
                foreach (string inviteeId in inviteeIds)
                {
                    TripeaksAnalyticsV2.SendUIEvent("clubs_social", "send_invite", 
                        inviteeId, source);
                }
                if (handler != null)
                    handler(null);
            }
            return;
        });
    }

    /// <summary>
    /// Recommends a club to several users in one request. The ids are joined with underscores, so
    /// [a, b, c] is sent as a_b_c. The first id is appended to null, and C# string concatenation
    /// turns that into the id alone.
    /// </summary>
    public void RecommendClub(string userId, string clubId, string[] inviteeIds, string source, Delegates.Action<ClubsOperationError> handler)
    {
        if (inviteeIds == null || inviteeIds.Length == 0)
            return;

        string concatenatedInviteeIds = null;
        foreach (string inviteeId in inviteeIds)
        {
            if (concatenatedInviteeIds == null)
            {
                concatenatedInviteeIds += inviteeId;
            }
            else
            {
                concatenatedInviteeIds = concatenatedInviteeIds + "_" + inviteeId;
            }
        }
        ClubsNetwork.Inst.RecommendClub(userId, clubId, concatenatedInviteeIds, delegate (GAEMetaDataModel msgModel, GAENetworkError error)
        {
            if (error != null)
            {
                ClubsOperationError clubError = new ClubsOperationError(error);
                if (handler != null)
                    handler(clubError);
            }
            else
            {
                foreach (string inviteeId in inviteeIds)
                {
                    TripeaksAnalyticsV2.SendUIEvent("clubs_social", "send_recommendation",
                        inviteeId, "club_invite");
                }
                if (handler != null)
                    handler(null);
            }
            return;
        });
    }

	/// <summary>
	/// Answers a join request message with the given response. There is no feature check and no
	/// cache change; only the error or its absence reaches the handler.
	/// </summary>
	public void RequestResponse(string clubId, string reqMsgId, string response,  Delegates.Action<ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.RequestResponse(userId, clubId, reqMsgId, response, delegate (ClubModel clubModel, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(error);

            }
            else
            {
                if (handler != null)
                    handler(null);
            }
            return;
        });
    }

    /// <summary>
    /// Fetches gift thank-you records for the club, passing GIFT_THX_EXPIRATION. The results are
    /// not cached.
    /// </summary>
    public void GetClubThanks(string clubId, Delegates.Action<ClubGiftThanksModel[], ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.GetClubThanks(clubId, userId, GIFT_THX_EXPIRATION, delegate (ClubGiftThanksModel[] thanks, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
            }
            else
            {
                if (handler != null)
                    handler(thanks, null);
            }
            return;
        });
    }

    /// <summary>
    /// Reports a gift purchase with iapId and receiptId. Only success or failure reaches the
    /// handler.
    /// </summary>
    public void PurchaseGift(string clubId, string iapId, string receiptId, Delegates.Action<ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.PurchaseGift(userId, clubId, iapId, receiptId, delegate (GAEMetaDataModel metaInfo, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(error);
            }
            else
            {
                if (handler != null)
                    handler(null);
            }
            return;
        });
    }

    /// <summary>
    /// Sends thanks for thankId, forwarding needInbox and ignore unchanged.
    /// </summary>
    public void GiveThanks(string thankId, bool needInbox, bool ignore, Delegates.Action<ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.GiveThanks(userId, thankId, needInbox, ignore, delegate (GAEMetaDataModel metaInfo, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(error);
            }
            else
            {
                if (handler != null)
                    handler(null);
            }
            return;
        });
        
    }

    /// <summary>
    /// Checks the club's free gift for the player. It is gated by the gift shop feature flag and
    /// config rather than the clubs flag. A cached model is returned when present. A fetched one is
    /// passed on without being cached; in this class, only TapClubFreeGift writes that cache.
    /// </summary>
    public void CheckClubFreeGift(string clubId, Delegates.Action<ClubFreeGiftModel, ClubsOperationError> handler, bool forceFetch=false)
    {
        if (GiftShopDBCfg.Inst.GIFTSHOP_FEATURE_ON == false)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(GiftShopText.GIFTSHOP_TITLE, GiftShopText.GIFTSHOP_NOT_ENABLED));
            return;
        }

        GiftShopCfg cfg = GiftShopDBCfg.Inst.GetGiftShop();
        if (cfg == null)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(GiftShopText.GIFTSHOP_TITLE, GiftShopText.GIFTSHOP_NOT_ENABLED));
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        if (forceFetch == false && cacheOn == true)
        {
            ClubFreeGiftModel cachedFreeGift = ClubsCachedDataCenter.Inst.GetClubFreeGift(userId, clubId);
            if (cachedFreeGift != null)
            {
                handler(cachedFreeGift, null);
                return;
            }
        }

        ClubsNetwork.Inst.CheckClubFreeGift(clubId, userId, delegate (ClubFreeGiftModel freeGift, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
            }
            else
            {
                if (handler != null)
                    handler(freeGift, null);
            }
            return;
        });
    }

    /// <summary>
    /// Taps the free gift with the caller's maxCount, duration and cooldown. The reply is cached
    /// per user and club.
    /// </summary>
    public void TapClubFreeGift(string clubId, int maxCount, int duration, int cooldown, Delegates.Action<ClubFreeGiftModel, ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.TapClubFreeGift(clubId, userId, maxCount, duration, cooldown, delegate (ClubFreeGiftModel freeGift, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
            }
            else
            {
                ClubsCachedDataCenter.Inst.AddClubFreeGiftModel(userId, clubId, freeGift);
                if (handler != null)
                    handler(freeGift, null);
            }
            return;
        });
    }

    /// <summary>
    /// Applies a club point booster. The config's base time, maximum duration and maximum effect
    /// are sent alongside the requested duration and effect, and the reply is cached.
    /// </summary>
    public void ApplyClubBooster(string clubId, int duration, float effect, Delegates.Action<ClubPointBoosterModel, ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.ApplyClubPointBooster(clubId, userId, duration, ClubsCfg.Inst.boosterBaseTime, ClubsCfg.Inst.maxBoosterDuration, 
            effect, ClubsCfg.Inst.maxBoosterEffect, delegate (ClubPointBoosterModel booster, GAENetworkError gaeError)
            {
                if (gaeError != null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    if (handler != null)
                        handler(null, error);
                }
                else
                {
                    ClubsCachedDataCenter.Inst.AddClubPointBoosterModel(booster);
                    if (handler != null)
                        handler(booster, null);
                }
                return;
            });
    }

    /// <summary>
    /// Returns the club's point booster, from the cache when present. Every successful fetch writes
    /// its reply back into the cache.
    /// </summary>
    public void CheckClubBooster(string clubId, Delegates.Action<ClubPointBoosterModel, ClubsOperationError> handler, bool forceFetch=false)
    {
        if (forceFetch == false && cacheOn == true)
        {
            ClubPointBoosterModel cachedClubPointBooster = ClubsCachedDataCenter.Inst.GetClubPointBooster(clubId);
            if (cachedClubPointBooster != null)
            {
                if (handler != null)
                    handler(cachedClubPointBooster, null);
                return;
            }
        }

        ClubsNetwork.Inst.CheckClubPointBooster(clubId, delegate (ClubPointBoosterModel booster, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
            }
            else
            {
                ClubsCachedDataCenter.Inst.AddClubPointBoosterModel(booster);
                if (handler != null)
                    handler(booster, null);
            }
            return;
        });
    }

    /// <summary>
    /// Collects the active club point boost sources without any server call. The keys are: volcano,
    /// the event booster while the ignited volcano is at or below its trigger point; perks, the
    /// benefit multiplier minus 1; boosters, an unexpired club point booster; and total, their sum.
    /// Each key is present only when its source applies, except total, which is always added.
    /// </summary>
    public Dictionary<string, float> GetClubBoosterContextsWithoutNetworkCall(string clubId_)
    {
        Dictionary<string, float> contexts = new Dictionary<string, float>();

        float total = 0f;

        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        
        // This read can start a background refresh through GetCurrentPerkWithoutNetworkCall, but
        // it never waits for one.
        ClubPerksModel clubPerks = GetCurrentPerkWithoutNetworkCall();
        if (curEvent != null && clubPerks != null && clubPerks.IsVolcanoErupted() == false && clubPerks.IsVolcanoIgnited == true)
        {
            float triggerPoint = curEvent.boosterCfg == null? 0f: curEvent.boosterCfg.triggerPoint;
            // With triggerPoint 0.3, a progress of 0.2 adds triggerEffect, while a progress of 0.4
            // adds nothing.
            if (clubPerks.VolcanoProgressInPercentage <= triggerPoint)
            {
                total += curEvent.boosterCfg.triggerEffect;
                contexts.Add("volcano", curEvent.boosterCfg.triggerEffect);
            }
        }

        BenefitEffect effect = BenefitManager.Inst.CheckTotalBenefits(BenefitType.CLUB_POINT_BOOSTER);
        if (effect != null)
        {
            // A benefit multiplier of 1.1 adds 0.1.
            total += effect.percVal - 1f;
            contexts.Add("perks", effect.percVal - 1f);
        }

        ClubPointBoosterModel boosterModel = ClubsCachedDataCenter.Inst.GetClubPointBoosterEvenExpired(clubId_);
        if (boosterModel != null)
        {
            string endTimeStr = boosterModel.endTime;
            // An end time that cannot be parsed stays at DateTime.MinValue and so counts as
            // expired.
            DateTime endTime = DateTime.MinValue;
            try
            {
                endTime = DateTime.Parse(endTimeStr);
            }
            catch (Exception e)
            {
                TPL.Error("error in parsing booster end time!" + e.Message);
            }
            DateTime now = CurrentTime.Now();
            if (endTime.CompareTo(now) > 0)
            {
                total += boosterModel.effect;
                contexts.Add("boosters", boosterModel.effect);
            }
        }

        // Volcano 0.2, perks 0.1 and boosters 0.5 give a total of 0.8. With no sources, the total
        // is 0.
        contexts.Add("total", total);
        return contexts;
    }

    /// <summary>
    /// Claims the club's free gift for the player. There is no feature check and no cache write
    /// here.
    /// </summary>
    public void ClaimClubFreeGift(string clubId, Delegates.Action<ClubFreeGiftModel, ClubsOperationError> handler)
    {
        string userId = PlayerData.GetPlayerData().userId;
        ClubsNetwork.Inst.ClaimClubFreeGift(clubId, userId, delegate (ClubFreeGiftModel freeGift, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
            }
            else
            {
                if (handler != null)
                    handler(freeGift, null);
            }
            return;
        });
    }

    /// <summary>
    /// Reads a club's rank in an event group: the explicit group if given, else the current one,
    /// else the previous one. When none exists, CLUB_NO_EVENT_ERROR is reported.
    /// </summary>
    public void GetClubRank(string clubId, string eventGroupId, Delegates.Action<ClubPerkRankModel, ClubsOperationError> handler, bool forceFetch = false)
    {
        eventGroupId = eventGroupId != null ? eventGroupId : ClubPerksCfgManager.Inst.CurrentEventGroupId;
        if (eventGroupId == null)
        {
            eventGroupId = ClubPerksCfgManager.Inst.PreviousEventGroupId;
        }

        if (eventGroupId == null)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(null, ClubsText.PERK_NO_ACTIVE_EVENT, ClubsOperationError.CLUB_NO_EVENT_ERROR));
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            ClubPerkRankModel cachedRankModel = ClubsCachedDataCenter.Inst.GetClubRank(clubId, eventGroupId);
            if (cachedRankModel != null)
            {
                // A cached rank is used only together with a cached club record, which replaces
                // the rank's club. For the player's own club, the current perk model also replaces
                // the rank's perk. Without the club record, the rank is fetched again.
                ClubModel clubModel = ClubsCachedDataCenter.Inst.GetClub(clubId);
                if (clubModel != null)
                {
                    cachedRankModel.club = clubModel;
                    if (clubModel.clubId == ClubsCachedDataCenter.Inst.MyClubId)
                    {
                        ClubPerksModel perkModel = ClubsCachedDataCenter.Inst.GetCurrentClubPerksModel();
                        if (perkModel != null)
                        {
                            cachedRankModel.perk = perkModel;
                        }
                    }

                    if (handler != null)
                        handler(cachedRankModel, null);
                    return;
                }
            }
        }

        ClubsNetwork.Inst.GetClubRank(clubId, eventGroupId, delegate(ClubPerkRankModel rank, GAENetworkError gaeError)
        {

            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
            }
            else
            {
                // The reply feeds three caches: the rank itself, its club, and, for the player's
                // own club, the current perk info.
                ClubsCachedDataCenter.Inst.SetClubRank(clubId, eventGroupId, rank);
                ClubsCachedDataCenter.Inst.AddOrUpdateClub(rank.club);
                if (clubId == ClubsCachedDataCenter.Inst.MyClubId)
                {
                    ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(rank.perk);
                }

                if (handler != null)
                    handler(rank, null);
            }
            return;
        });
    }


    /// <summary>
    /// Returns the top ranked clubs for an event group, up to limit. The group comes from the
    /// running event, else CurrentEventGroupId, else PreviousEventGroupId.
    /// </summary>
    public void GetTopClubRanks(Delegates.Action<ClubPerkRankModel[], ClubsOperationError> handler, int limit=50, bool forceFetch = false)
    {
        string eventGroupId = null;

        ClubPerksEventsCfg.EventData curEvent = ClubPerksCfgManager.Inst.CurrentEvent;
        if (curEvent == null)
        {
            eventGroupId = ClubPerksCfgManager.Inst.CurrentEventGroupId;
            if (eventGroupId == null)
            {
                eventGroupId = ClubPerksCfgManager.Inst.PreviousEventGroupId;
            }
        }
        else
        {
            eventGroupId = curEvent.eventGroupId;
        }

        if (eventGroupId == null)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(null as GAENetworkError));
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            ClubPerkRankModel[] cachedTopRankModels = ClubsCachedDataCenter.Inst.GetTopClubs(eventGroupId);
            if (cachedTopRankModels != null)
            {
                if (handler != null)
                    handler(cachedTopRankModels, null);
                return;
            }
        }

        ClubsNetwork.Inst.GetTopRankClubs(eventGroupId, limit, delegate (ClubPerkRankModel[] ranks, GAENetworkError gaeError)
        {   
            // Empty results count as errors and are not cached.
            if (gaeError != null || ranks == null || ranks.Length == 0)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError(gaeError));
            }
            else
            {
                if (eventGroupId != null)
                {
                    ClubsCachedDataCenter.Inst.SetTopClubs(eventGroupId, ranks);
                }

                foreach (ClubPerkRankModel rank in ranks)
                {
                    ClubsCachedDataCenter.Inst.AddOrUpdateClub(rank.club);
                    Debug.Log(string.Format(" {0} - {1} RANK: {2}",rank.club.name, rank.perk.totalPoints,  rank.rank));
                }

                if (handler != null)
                    handler(ranks, null);
            }
            return;
        });
    }


    /// <summary>
    /// Returns clubs ranked near clubId, forwarding upLimit and botLimit. The group is the current
    /// one, else the previous one. Results are cached per club and group, and each ranked club
    /// record is cached too.
    /// </summary>
    public void GetClubsAroundMe(string clubId, Delegates.Action<ClubPerkRankModel[], ClubsOperationError> handler, int upLimit = 10, int botLimit = 10, bool forceFetch = false)
    {
        string eventGroupId = ClubPerksCfgManager.Inst.CurrentEventGroupId;
        if (eventGroupId == null)
        {
            eventGroupId = ClubPerksCfgManager.Inst.PreviousEventGroupId;
        }


        if (eventGroupId == null)
        {
            if (handler != null)
                handler(null, new ClubsOperationError(null, ClubsText.PERK_NO_ACTIVE_EVENT, ClubsOperationError.CLUB_NO_EVENT_ERROR));
            return;
        }

        if (cacheOn == true && forceFetch == false)
        {
            ClubPerkRankModel[] cachedNeighborClubRankModels = ClubsCachedDataCenter.Inst.GetClubsAroundMe(clubId, eventGroupId);
            if (cachedNeighborClubRankModels != null)
            {
                if (handler != null)
                    handler(cachedNeighborClubRankModels, null);
                return;
            }
        }

        ClubsNetwork.Inst.GetClubsAroundMe(clubId, eventGroupId, upLimit, botLimit, delegate(ClubPerkRankModel[] ranks, GAENetworkError gaeError)
        {
            if (gaeError != null || ranks == null || ranks.Length == 0)
            {
                if (handler != null)
                    handler(null, new ClubsOperationError(gaeError));
            }
            else
            {
                if (eventGroupId != null)
                {
                    ClubsCachedDataCenter.Inst.SetClubsAroundMe(clubId, eventGroupId, ranks);
                }

                foreach (ClubPerkRankModel rank in ranks)
                {
                    ClubsCachedDataCenter.Inst.AddOrUpdateClub(rank.club);
                }

                if (handler != null)
                    handler(ranks, null);
            }
            return;
        });
    }

    /// <summary>
    /// Replaces alertMessage with a text for the known codes and shows an alert with an OK button.
    /// Other codes keep the message already set. The error passed in is changed in place.
    /// </summary>
    public void ShowClubError(ClubsOperationError clubError)
    {
        if (clubError.code == GAENetworkError.NOT_FOUND)
        {
            clubError.alertMessage = ClubsText.CLUB_TO_JOIN_NON_EXIST;
        }
        else if (clubError.code == GAENetworkError.CLUB_FULL)
        {
            clubError.alertMessage = ClubsText.CLUB_TO_JOIN_FULL;
        }
        else if (clubError.code == GAENetworkError.AUTH_FAIL)
        {
            clubError.alertMessage = ClubsText.MEMBER_ALREADY_JOINED;
        }
        else if (clubError.code == GAENetworkError.NOT_QUALIFIED)
        {
            clubError.alertMessage = ClubsText.CLUB_JOIN_NOT_QUALIFIED;
        }
        else if (clubError.code == GAENetworkError.INVALID_TARGET)
        {
            clubError.alertMessage = ClubsText.CLUB_INVITE_ONLY;
        }
        else if (clubError.code == GAENetworkError.NO_INTERNET)
        {
            clubError.alertMessage = ClubsText.NO_INTERNET_MSG;
        }
        GenericDialog.Inst.Alert(clubError.alertTitle, clubError.alertMessage, "OK", null, DialogType.ALERT);
    }

    /// <summary>
    /// Debug reset of all perks. ApplyDeltaOnPerks changes the model in place, so its return value
    /// is not used before listeners and the handler receive perks.
    /// </summary>
    public void DEBUG_ResetAllPerks(string clubId_, string eventId_,  Delegates.Action<ClubPerksModel, ClubsOperationError> handler)
    {
        ClubsNetwork.Inst.DEBUG_ResetAllPerks(clubId_, eventId_, delegate (ClubPerksModel perks, GAENetworkError gaeError)
        {
            if (gaeError != null || perks == null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(perks);
            ApplyDeltaOnPerks(perks);

            if (m_onClubPerksSynced != null)
            {
                m_onClubPerksSynced(perks);
            }

            if (handler != null)
                handler(perks, null);
            return;
        });
    }

    /// <summary>
    /// Debug write of one perk's progress, with the same reply handling as DEBUG_ResetAllPerks.
    /// </summary>
    public void DEBUG_SetPerk(string clubId_, string eventId_, string perkId_, string progress_, Delegates.Action<ClubPerksModel, ClubsOperationError> handler)
    {
        ClubsNetwork.Inst.DEBUG_SetPerk(clubId_, eventId_, perkId_, progress_, delegate (ClubPerksModel perks, GAENetworkError gaeError)
        {
            if (gaeError != null || perks == null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(perks);
            ApplyDeltaOnPerks(perks);
            if (m_onClubPerksSynced != null)
            {
                m_onClubPerksSynced(perks);
            }

            if (handler != null)
                handler(perks, null);
            return;
        });
    }

    public void DEBUG_SetVolcano(string clubId_, string eventId_, float progress_, Delegates.Action<ClubPerksModel, ClubsOperationError> handler)
    {
        // The current time is sent in SERVER_DATE_FORMAT together with the requested meter value.
        string now = CurrentTime.Now().ToString(SERVER_DATE_FORMAT);
        ClubsNetwork.Inst.DEBUG_SetVolcanoMeter(clubId_, eventId_, progress_, now, 
            delegate (ClubPerksModel perks, GAENetworkError gaeError)
            {
                if (gaeError != null || perks == null)
                {
                    ClubsOperationError error = new ClubsOperationError(gaeError);
                    if (handler != null)
                        handler(null, error);
                    return;
                }

                ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(perks);
                ApplyDeltaOnPerks(perks);
                if (m_onClubPerksSynced != null)
                {
                    m_onClubPerksSynced(perks);
                }

                if (handler != null)
                    handler(perks, null);
                return;
            });
    }

    /// <summary>
    /// Debug reset of the player's claim on the previous event, sending both its event id and its
    /// group id. Without a previous event, CLUB_NO_EVENT_ERROR is reported.
    /// </summary>
    public void DEBUG_ResetEventClaim(Delegates.Action<GAEMetaDataModel, ClubsOperationError> handler)
    {
        ClubPerksEventsCfg.EventData preEvent = ClubPerksCfgManager.Inst.PreviousEvent;
        if (preEvent == null)
        {
            ClubsOperationError error = new ClubsOperationError();
            error.code = ClubsOperationError.CLUB_NO_EVENT_ERROR;
            if (handler != null)
                handler(null, error);
            return;
        }

        ClubsNetwork.Inst.DEBUG_ResetEventClaim(PlayerData.GetPlayerData().userId, preEvent.eventId, preEvent.eventGroupId,
        delegate (GAEMetaDataModel meta, GAENetworkError gaeError)
        {
            if (gaeError != null)
            {
                ClubsOperationError error = new ClubsOperationError(gaeError);
                if (handler != null)
                    handler(null, error);
                return;
            }

            if (handler != null)
                handler(meta, null);
            return;
        });
    }

    /// <summary>
    /// These dictionary keys are the names ClubsNetwork receives. volcanoResetPoint is sent under
    /// the key volcanoReset.
    /// </summary>
    private Dictionary<string, object> GetVolcanoSettingFromEvent(ClubPerksEventsCfg.EventData perkEvent)
    {
        Dictionary<string, object> volcanoSetting = new Dictionary<string, object>();
        volcanoSetting.Add("volcanoMax", perkEvent.volcanoMax);
        volcanoSetting.Add("volcanoCoolDownMax", perkEvent.volcanoCoolDownMax);
        volcanoSetting.Add("volcanoReset", perkEvent.volcanoResetPoint);
        volcanoSetting.Add("volcanoIgnitePoint", perkEvent.volcanoIgnitePoint);
        volcanoSetting.Add("coinToContribution", perkEvent.coinToContribution);
        volcanoSetting.Add("tributeToContribution", perkEvent.tributeToContribution);
        return volcanoSetting;
    }

    /// <summary>
    /// Builds one dictionary per configured speed segment, in config order, each holding speed, seg
    /// and totalHours.
    /// </summary>
    private List<Dictionary<string, object>> GetVolcanoSpeedInfoFromEvent(ClubPerksEventsCfg.EventData perkEvent)
    {
        List<Dictionary<string, object>> volcanoSpeedInfo = new List<Dictionary<string, object>>();
        foreach (ClubPerksEventsCfg.VolcanoSpeed speedInfo in perkEvent.volcanoSpeedInfo)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add("speed", speedInfo.speed);
            info.Add("seg", speedInfo.seg);
            info.Add("totalHours", speedInfo.totalHours);
            volcanoSpeedInfo.Add(info);
        }
        return volcanoSpeedInfo;
    }
    
}
