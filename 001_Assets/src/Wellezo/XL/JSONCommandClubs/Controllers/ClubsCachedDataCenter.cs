/*
 * Keeps an in-memory, time-limited cache of club data: the player's club id, recommended clubs,
 * friend clubs, members, clubs, perks, gifts, boosters and rankings. Each value is wrapped in a
 * DataEntry that records when it was stored and when it lapses. Most getters return null once that
 * time has passed, and some of them also remove the stale key. Everything is reached through the
 * single lazily built Inst, written with the AddOrUpdate, Add and Set methods, and read back with
 * the Get methods. Some writes fan out: friend-club and member-list updates also refresh the
 * separate club and member dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClubsCachedDataCenter
{
    /// <summary>
    /// Wraps a cached value with its storage time and its expiry. Readers choose between Data,
    /// which hides an expired value, and the raw data field, which never checks expiry.
    /// </summary>
    public class DataEntry<T>
    {
        /// <summary>
        /// Used whenever a caller passes 0 as the duration.
        /// </summary>
        public const float DefaultValidDuration = 60f;

        public T data; // nothing but the hot data
        public DateTime timestamp; // cache entry timestamp
        public DateTime expiration; // cache entry expiration time
                                    // valid duration - in seconds.
                                    // 0 means use the global default
                                    // -1 means never expire
        public DataEntry(T data_, long validDuration_ = 0L)
        {
            // Example: stored at 12:00:00 with 300, it expires at 12:05:00. With 0 it expires at
            // 12:01:00. With -1 the expiry is set straight to DateTime.MaxValue, which no current
            // time can exceed. Any other negative value places the expiry in the past, so the
            // entry is expired at once.
            data = data_;
            timestamp = CurrentTime.Now();
            if (validDuration_ == -1)
            {
                expiration = DateTime.MaxValue;
            }
            else
            {
                expiration = timestamp.AddSeconds((double)(validDuration_ == 0L ? DefaultValidDuration : validDuration_));
            }
        }

        public bool IsExpired
        {
            get
            {
                // The comparison is strict, so at exactly the expiry instant the entry still
                // counts as valid.
                return CurrentTime.Now().CompareTo(this.expiration) > 0;
            }
        }
        public T Data
        {
            get
            {
                // For reference types this is null, so a null result cannot tell an expired entry
                // from a stored null.
                if (IsExpired) { return default(T); }
                return data;
            }
        }
    }
    /// <summary>
    /// 3600 seconds. Used for friend-club lists and for friend info.
    /// </summary>
    public const int DEFAULT_FB_FRIEND_CLUBS_VALID_DURATION = 60 * 60; // 1 hour
    /// <summary>
    /// 300 seconds. Used only for the short-lived copy of the current club's perks.
    /// </summary>
    public const int DEFAULT_PERK_VALID_DURATION = 60 * 5; // 5 mins

    private static ClubsCachedDataCenter inst = null;

    /// <summary>
    /// The same club id is held twice: this copy never expires, and the copy below lapses after the
    /// default 60 seconds.
    /// </summary>
    private DataEntry<string> myClubId = null;
    private DataEntry<string> myExpirableClubId = null;
    private DataEntry<ClubRecommendationModel> recommendedClubsEntry = null;
    private DataEntry<ClubRecommendationModel> tailoredRecClubs = null;
    private Dictionary<string, DataEntry<FriendsClubModel[]>> friendClubs = null;
    private Dictionary<string, DataEntry<ClubMemberModel>> memberDict = null;
    private Dictionary<string, DataEntry<ClubModel>> clubDict = null;
    /// <summary>
    /// Outer key is a user id. The inner map, keyed by friend id, is replaced as a whole on each
    /// update.
    /// </summary>
    private Dictionary<string, DataEntry<Dictionary<string, FacebookFriendResult.FacebookFriendModel>>> facebookFriendInfo = null;
    // club id => member ids
    private Dictionary<string, DataEntry<string[]>> memberListDict = null;
    /// <summary>
    /// Keyed by userId + "__" + eventId. The rank map below uses userId + "__" + eventGroupId.
    /// </summary>
    private Dictionary<string, DataEntry<ClubPerksModel>> userPreEventClubPerkInfo = null;
    private Dictionary<string, DataEntry<ClubPerkLeaderboardRankModel>> userPreEventClubRankInfo = null;

    /// <summary>
    /// Both fields hold the same perks object. This copy lapses after 300 seconds, and the
    /// permanent copy is the fallback once it has.
    /// </summary>
    private DataEntry<ClubPerksModel> currentClubPerksInfo = null;
    private DataEntry<ClubPerksModel> currentClubPerksInfoPermanent = null;
    /// <summary>
    /// Keyed by the perks' clubId. The free gifts map uses userId + "_" + clubId, and boosters use
    /// the booster's clubId.
    /// </summary>
    private Dictionary<string, DataEntry<ClubPerksModel>> otherClubPerks = null;
    private Dictionary<string, DataEntry<ClubFreeGiftModel>> freeGifts = null;
    private Dictionary<string, DataEntry<ClubPointBoosterModel>> boosters = null;
    // club id_event group id => rank
    private Dictionary<string, DataEntry<ClubPerkRankModel>> ranks = null;
    // evnet group id => top ranks
    private Dictionary<string, DataEntry<ClubPerkRankModel[]>> topClubs = null;
    // cluid_eventGroupId => ranks around
    private Dictionary<string, DataEntry<ClubPerkRankModel[]>> nearClubs = null;

    public static ClubsCachedDataCenter Inst
    {
        get
        {
            // The instance is built on first access and never replaced; ResetCache empties it
            // instead.
            if (inst == null)
            {
                inst = new ClubsCachedDataCenter();
            }
            return inst;
        }
    }

    public void ResetCache()
    {
        // Nulling a dictionary is enough, because each write method rebuilds it on demand.
        // otherClubPerks, freeGifts, boosters, ranks, topClubs and nearClubs are not touched here,
        // so their entries stay until they lapse or are overwritten.
        recommendedClubsEntry = null;
        friendClubs = null;
        memberDict = null;
        clubDict = null;
        facebookFriendInfo = null;
        memberListDict = null;
        currentClubPerksInfo = null;
        currentClubPerksInfoPermanent = null;
        myClubId = null;
        myExpirableClubId = null;
        tailoredRecClubs = null;
        userPreEventClubPerkInfo = null;
        userPreEventClubRankInfo = null;
    }
    // MyClubId is permanent id, after login, you can always get your club id
    // MyClub is permanent data, after login you can always get your club
    public string MyClubId
    {
        get
        {
            if (myClubId != null)
            {
                // Reads the never-expiring copy, so the id stays available until it is set to null
                // or the cache is reset.
                return myClubId.Data;
            }
            return null;
        }
        set
        {
            // Setting a value writes both entries, giving a fresh 60-second window to the
            // expirable copy. Setting null clears both.
            if (value == null)
            {
                myClubId = null;
                myExpirableClubId = null;
            }
            else
            {
                myClubId = new DataEntry<string>(value, -1L); // never expire
                myExpirableClubId = new DataEntry<string>(value, 0L); // expirable
            }
        }
    }

    // Expirable version - will be gone after the default valid duration
    public string MyExpirableClubId
    {
        get
        {
            if (myExpirableClubId != null)
            {
                // Returns null 60 seconds after the last set, even while MyClubId still returns
                // the id.
                return myExpirableClubId.Data;
            }
            return null;
        }
        set
        {
            // This setter behaves the same as MyClubId's: writing either property refreshes both
            // entries.
            if (value == null)
            {
                myClubId = null;
                myExpirableClubId = null;
            }
            else
            {
                myClubId = new DataEntry<string>(value, -1L); // never expire
                myExpirableClubId = new DataEntry<string>(value, 0L); // expirable
            }
        }
    }
    public ClubModel MyClub
    {
        get
        {
            string id = MyClubId;
            // Reads the raw data field, so an expired entry for the player's own club is still
            // returned. GetClub and RemoveClub keep that entry in the dictionary. A null or empty
            // id gives null.
            if (!System.String.IsNullOrEmpty(id) && clubDict != null && clubDict.ContainsKey(id))
            {
                DataEntry<ClubModel> model = clubDict[id];
                if (model != null)  { return model.data; }
            }
            return null;
        }
    }
    /// <summary>
    /// RecommendedClubs
    /// </summary>
    public ClubRecommendationModel RecommendedClubs
    {
        get
        {
            if (recommendedClubsEntry != null)
            {
                // Becomes null 60 seconds after the last update.
                return recommendedClubsEntry.Data;
            }
            return null;
        }
    }
    public void AddOrUpdateRecommendedClubIdsAndClubs(ClubRecommendationModel clubRec)
    {
        if (clubRec == null)
        {
            recommendedClubsEntry = null;
        }
        // A new entry with the default 60 seconds is always stored, including when clubRec is
        // null. Either way, RecommendedClubs later returns null for a null model.
        recommendedClubsEntry = new DataEntry<ClubRecommendationModel>(clubRec); // default valid duration
    }
    /// <summary>
    /// TailoredRecClubs
    /// </summary>
    public ClubRecommendationModel TailoredRecClubs
    {
        get
        {
            if (tailoredRecClubs != null)
            {
                return tailoredRecClubs.Data;
            }
            return null;
        }
    }
    public void AddOrUpdateTailoredRecClubIdsAndClubs(ClubRecommendationModel clubRec)
    {
        if (clubRec == null)
        {
            tailoredRecClubs = null;
        }
        // Stored for 60 seconds under the same rules as the recommended clubs.
        tailoredRecClubs = new DataEntry<ClubRecommendationModel>(clubRec); // default valid duration
    }
    // friends clubs
    public FriendsClubModel[] GetFriendClubs(string userId)
    {
        if (friendClubs == null)
        {
            return null;
        }
        if (friendClubs.ContainsKey(userId))
        {
            // Expired lists are not removed here. Data returns null for them, and the stale key
            // stays until it is overwritten or removed.
            return friendClubs[userId].Data;
        }
        return null;
    }

    // this implemenation assuming [clubs] contains the most up to date club data
    // so when I update the friendclub list, I also update and get all the clubs
    // in the list. This is different data on the friend club hash dict
    // and the club dict
    // so when you need updated club status, you will update all the club avaliable from server
    // if you want something more efficient, you can have one timestamp to indicate
    // the freshness of all the clubs instead of list based
    public void AddOrUpdateFriendClubs(string userId, FriendsClubModel[] clubs)
    {
        // A null or empty list deletes the user's entry instead of caching an empty result, so the
        // next GetFriendClubs returns null.
        if (clubs == null || clubs.Length == 0)
        {
            if (friendClubs != null && friendClubs.ContainsKey(userId))
            {
                friendClubs.Remove(userId);
            }
            return;
        }
        else
        {
            if (friendClubs == null)
            {
                friendClubs = new Dictionary<string, DataEntry<FriendsClubModel[]>>();
            }
            if (friendClubs.ContainsKey(userId))
            {
                // Kept for 3600 seconds, which is longer than the clubs pushed into clubDict
                // below.
                friendClubs[userId] = new DataEntry<FriendsClubModel[]>(clubs, DEFAULT_FB_FRIEND_CLUBS_VALID_DURATION);
            }
            else
            {
                friendClubs.Add(userId, new DataEntry<FriendsClubModel[]>(clubs, DEFAULT_FB_FRIEND_CLUBS_VALID_DURATION));
            }

            // Each embedded club is cached separately with the default 60 seconds. Example: a list
            // stored at 12:00 is valid until 13:00, but each of its clubs read through GetClub
            // lapses at 12:01.
            int clubsCount = clubs.Length;
            for (int idx = 0; idx < clubsCount; idx++)
            {
                AddOrUpdateClub(clubs[idx].club);
            }
        }
    }

    // member
    public ClubMemberModel GetMember(string userId)
    {
        if (memberDict != null && memberDict.ContainsKey(userId))
        {
            DataEntry<ClubMemberModel> entry = memberDict[userId];
            if (entry != null)
            {
                // An expired member is removed on read, so the dictionary shrinks as stale entries
                // are looked up.
                if (!entry.IsExpired)
                {
                    return entry.data;
                }
                memberDict.Remove(userId);
            }
        }
        return null;
    }
    public void AddOrUpdateMember(ClubMemberModel clubMember)
    {
        if (memberDict == null)
        {
            memberDict = new Dictionary<string, DataEntry<ClubMemberModel>>();
        }
        // Keyed by the member's userId. Overwriting starts a new 60-second window.
        if (memberDict.ContainsKey(clubMember.userId))
        {
            memberDict[clubMember.userId] = new DataEntry<ClubMemberModel>(clubMember);
        }
        else
        {
            memberDict.Add(clubMember.userId, new DataEntry<ClubMemberModel>(clubMember));
        }
    }

    public void RemoveMember(string userId)
    {
        if (memberDict == null)
        {
            return;
        }
        if (memberDict.ContainsKey(userId))
        {
            memberDict.Remove(userId);
        }
    }

    // club
    // if you get expired entry while you have local my clubid
    // always return local one because your club info
    // should still be valid locally
    // this is done to save requests
    public ClubModel GetClub(string clubId)
    {
        if (clubDict != null && clubDict.ContainsKey(clubId))
        {
            DataEntry<ClubModel> entry = clubDict[clubId];
            if (entry != null)
            {
                // A fresh entry is returned directly. An expired one is removed, except when it
                // belongs to the player's own club.
                if (!entry.IsExpired)
                {
                    return entry.data;
                }
                else
                {
                    // The own club's expired entry stays so that MyClub, which reads the raw data,
                    // can keep serving it. This method still returns null for it.
                    if (MyClubId == null || MyClubId != clubId)
                    {
                        // club can expire here, so no force delete
                        clubDict.Remove(clubId);
                    }
                }
            }
        }
        return null;
    }
    public void AddOrUpdateClub(ClubModel club)
    {
        if (clubDict == null)
        {
            clubDict = new Dictionary<string, DataEntry<ClubModel>>();
        }
        // Keyed by club.clubId. Every club entry uses the default 60 seconds.
        if (clubDict.ContainsKey(club.clubId))
        {
            clubDict[club.clubId] = new DataEntry<ClubModel>(club);
        }
        else
        {
            clubDict.Add(club.clubId, new DataEntry<ClubModel>(club));
        }
    }
    public void RemoveClub(string clubId)
    {
        if (clubDict == null)
        {
            return;
        }
        if (clubDict.ContainsKey(clubId))
        {
            // The player's own club is never removed here. Clearing MyClubId first makes it
            // removable.
            if (MyClubId == null || MyClubId != clubId)
            {
                // forced deleting
                clubDict.Remove(clubId);
            }
        }
    }

    // Facebook friends clubs
    public Dictionary<string, FacebookFriendResult.FacebookFriendModel> GetFacebookFriendInfo(string userId)
    {
        if (facebookFriendInfo != null && facebookFriendInfo.ContainsKey(userId))
        {
            // An expired entry is removed on read, so it is deleted at the first lookup after it
            // lapses.
            if (!facebookFriendInfo[userId].IsExpired)
            {
                return facebookFriendInfo[userId].data;
            }
            facebookFriendInfo.Remove(userId);
        }
        return null;
    }

    public void AddOrUpdateFacebookFriendInfo(string userId, FacebookFriendResult.FacebookFriendModel[] friends)
    {
        // Builds a lookup keyed by friend id. Dictionary.Add throws ArgumentException if two
        // friends share an id, and in that case nothing is stored for the user.
        Dictionary<string, FacebookFriendResult.FacebookFriendModel> dict = new Dictionary<string, FacebookFriendResult.FacebookFriendModel>();
        foreach (FacebookFriendResult.FacebookFriendModel friend in friends)
        {
            dict.Add(friend.id, friend);
        }
        if (facebookFriendInfo == null)
        {
            facebookFriendInfo = new Dictionary<string, DataEntry<Dictionary<string, FacebookFriendResult.FacebookFriendModel>>>();
        }
        // The indexer replaces any earlier map for this user instead of merging into it. The new
        // map lasts 3600 seconds.
        facebookFriendInfo[userId] = new DataEntry<Dictionary<string, FacebookFriendResult.FacebookFriendModel>>(dict, DEFAULT_FB_FRIEND_CLUBS_VALID_DURATION);
    }

    // memberList
    public string[] GetMemberList(string clubId)
    {
        if (memberListDict == null)
        {
            return null;
        }
        if (!memberListDict.ContainsKey(clubId))
        {
            return null;
        }
        else
        {
            DataEntry<string[]> entry = memberListDict[clubId];
            // An expired list is removed on read, and null is returned.
            if ( !entry.IsExpired)
            {
                return entry.data;
            }
            memberListDict.Remove(clubId);
            return null;
        }
    }

    // after you call this, you are guaranteed to have latest
    // club's member list and all added
    // members. This is different from memberdict
    public void AddOrUpdateMemberListAndMembers(string clubId, ClubMemberModel[] members)
    {
        // A null club id or a null member array leaves the cache unchanged. An empty array stores
        // an empty id list.
        if (clubId == null || members == null)
        {
            return;
        }
        else
        {
            if (memberListDict == null)
            {
                memberListDict = new Dictionary<string, DataEntry<string[]>>();
            }

            int memCount = members.Length;
            string[] memIds = new string[memCount];

            for (int idx = 0; idx < memCount; idx++)
            {
                // Member ids keep the order of the input array, and each member is also cached in
                // memberDict for 60 seconds.
                memIds[idx] = members[idx].userId;
                AddOrUpdateMember(members[idx]);
            }

            // The indexer covers both new and existing club ids, and the list lasts 60 seconds.
            memberListDict[clubId] = new DataEntry<string[]>(memIds); // default valid duration
        }
    }
    // user pre event perk info
    public ClubPerksModel GetUserPreEventClubPerksModel(string userId_, string eventId_)
    {
        if (userId_ == null || eventId_ == null)
        {
            return null;
        }
        // Example: "u1" and "e7" give the key "u1__e7". Null ids return null before any key is
        // built.
        string key = userId_ + "__" + eventId_;
        if (userPreEventClubPerkInfo == null || !userPreEventClubPerkInfo.ContainsKey(key))
        {
            return null;
        }
        DataEntry<ClubPerksModel> entry = userPreEventClubPerkInfo[key];
        if (!entry.IsExpired)
        {
            return entry.data;
        }
        else
        {
            // An expired entry is dropped here, so the next lookup takes the missing-key path.
            userPreEventClubPerkInfo.Remove(key);
            return null;
        }
    }
    public void AddOrUpdateUserPreEventClubPerkInfo(string userId_, string eventId_, ClubPerksModel perks)
    {
        if (userId_ == null || eventId_ == null)
        {
            return;
        }
        if (userPreEventClubPerkInfo == null)
        {
            userPreEventClubPerkInfo = new Dictionary<string, DataEntry<ClubPerksModel>>();
        }
        string key = userId_ + "__" + eventId_;
        if (userPreEventClubPerkInfo.ContainsKey(key))
        {
            // Overwriting starts a new 60-second window.
            userPreEventClubPerkInfo[key] = new DataEntry<ClubPerksModel>(perks);
        }
        else
        {
            userPreEventClubPerkInfo.Add(key, new DataEntry<ClubPerksModel>(perks)); // default valid duration
        }
    }
    public bool ContainsUserPreEventClubPerkInfo(string userId_, string eventId_)
    {
        if (userId_ == null || eventId_ == null)
        {
            return false;
        }
        string key = userId_ + "__" + eventId_;
        if (userPreEventClubPerkInfo == null || !userPreEventClubPerkInfo.ContainsKey(key))
        {
            return false;
        }
        DataEntry<ClubPerksModel> entry = userPreEventClubPerkInfo[key];
        // Like the getter, this check removes an expired entry when it finds one.
        if (!entry.IsExpired)
        {
            return true;
        }
        else
        {
            userPreEventClubPerkInfo.Remove(key);
            return false;
        }
    }
    // user pre event rank info
    public ClubPerkLeaderboardRankModel GetUserPreEventClubRankInfo(string userId_, string eventGroupId_)
    {
        if (userId_ == null || eventGroupId_ == null)
        {
            return null;
        }
        // The key uses the event group id, not the event id. Example: "u1" and "g2" give "u1__g2".
        string key = userId_ + "__" + eventGroupId_;
        if (userPreEventClubRankInfo == null || !userPreEventClubRankInfo.ContainsKey(key))
        {
            return null;
        }
        DataEntry<ClubPerkLeaderboardRankModel> entry = userPreEventClubRankInfo[key];
        if (!entry.IsExpired)
        {
            return entry.data;
        }
        else
        {
            userPreEventClubRankInfo.Remove(key);
            return null;
        }
    }
    public void AddOrUpdateUserPreEventClubRankInfo(string userId_, string eventGroupId_, ClubPerkLeaderboardRankModel rankInfo_)
    {
        if (userId_ == null || eventGroupId_ == null)
        {
            return;
        }
        if (userPreEventClubRankInfo == null)
        {
            userPreEventClubRankInfo = new Dictionary<string, DataEntry<ClubPerkLeaderboardRankModel>>();
        }
        string key = userId_ + "__" + eventGroupId_;
        if (userPreEventClubRankInfo.ContainsKey(key))
        {
            // Stored for the default 60 seconds.
            userPreEventClubRankInfo[key] = new DataEntry<ClubPerkLeaderboardRankModel>(rankInfo_);
        }
        else
        {
            userPreEventClubRankInfo.Add(key, new DataEntry<ClubPerkLeaderboardRankModel>(rankInfo_)); // default valid duration
        }
    }
    public bool HasUserPreEventClubRankInfo(string userId_, string eventGroupId_)
    {
        if (userId_ == null || eventGroupId_ == null)
        {
            return false;
        }
        string key = userId_ + "__" + eventGroupId_;
        if (userPreEventClubRankInfo == null || !userPreEventClubRankInfo.ContainsKey(key))
        {
            return false;
        }
        DataEntry<ClubPerkLeaderboardRankModel> entry = userPreEventClubRankInfo[key];
        if (!entry.IsExpired)
        {
            return true;
        }
        else
        {
            // Unlike ContainsUserPreEventClubPerkInfo, this leaves the expired entry in place.
            // GetUserPreEventClubRankInfo removes it later.
            return false;
        }
    }

    public ClubPerksModel GetCurrentClubPerksModel()
    {
        if (currentClubPerksInfo != null)
        {
            // Returns null once 300 seconds have passed since the last update.
            return currentClubPerksInfo.Data;
        }
        return null;
    }
    public ClubPerksModel GetCurrentClubPerksModelEvenExpired()
    {
        if (currentClubPerksInfo != null)
        {
            ClubPerksModel result = currentClubPerksInfo.Data;
            // After the 300-second copy lapses, this falls back to the permanent copy written
            // alongside it, which holds the same perks. The method returns null only when perks
            // were never stored or were cleared with null.
            if (result == null)
            {
                return currentClubPerksInfoPermanent != null ? currentClubPerksInfoPermanent.Data : null;
            }
            else
            {
                return result;
            }
        }
        return null;
    }
    public void AddOrUpdateCurrentClubPerkInfo(ClubPerksModel perks)
    {
        // A null model clears both copies, so the expired-tolerant getter also returns null
        // afterwards.
        if (perks == null)
        {
            currentClubPerksInfo = null;
            currentClubPerksInfoPermanent = null;
            return;
        }
        // The same object goes into both entries: one never expires, and the other lasts 300
        // seconds.
        currentClubPerksInfoPermanent = new DataEntry<ClubPerksModel>(perks, -1L); // no expire
        currentClubPerksInfo = new DataEntry<ClubPerksModel>(perks, DEFAULT_PERK_VALID_DURATION);
    }

    // other clubs
    public ClubPerksModel GetClubPerkForOtherClub(string clubId)
    {
        if (otherClubPerks == null)
        {
            return null;
        }
        if (otherClubPerks.ContainsKey(clubId))
        {
            // Expired perks are not removed here; Data returns null for them.
            return otherClubPerks[clubId].Data;
        }
        return null;
    }
    public void AddOrUpdateOtherClubPerk(ClubPerksModel perks)
    {
        if (otherClubPerks == null)
        {
            otherClubPerks = new Dictionary<string, DataEntry<ClubPerksModel>>();
        }
        // Keyed by perks.clubId and kept for 60 seconds.
        if (otherClubPerks.ContainsKey(perks.clubId))
        {
            otherClubPerks[perks.clubId] = new DataEntry<ClubPerksModel>(perks);
        }
        else
        {
            otherClubPerks.Add(perks.clubId, new DataEntry<ClubPerksModel>(perks)); // default valid duration
        }
    }
    // free gift
    public ClubFreeGiftModel GetClubFreeGift(string userId,string clubId)
    {
        if (freeGifts == null)
        {
            return null;
        }
        // Example: "u1" and "c9" give "u1_c9". Expired gifts read as null but stay in the
        // dictionary.
        if (freeGifts.ContainsKey(userId + "_" + clubId))
        {
            return freeGifts[userId + "_" + clubId].Data;
        }
        return null;
    }
    public void AddClubFreeGiftModel(string userId, string clubId, ClubFreeGiftModel freeGift)
    {
        if (freeGifts == null)
        {
            freeGifts = new Dictionary<string, DataEntry<ClubFreeGiftModel>>();
        }
        if (freeGifts.ContainsKey(userId + "_" + clubId))
        {
            freeGifts[userId + "_" + clubId] = new DataEntry<ClubFreeGiftModel>(freeGift);
        }
        else
        {
            freeGifts.Add(userId + "_" + clubId, new DataEntry<ClubFreeGiftModel>(freeGift)); // default valid duration
        }
    }

    // booster
    public ClubPointBoosterModel GetClubPointBooster(string clubId)
    {
        if (boosters == null)
        {
            return null;
        }
        if (boosters.ContainsKey(clubId))
        {
            // Returns null 60 seconds after the booster was stored.
            return boosters[clubId].Data;
        }
        return null;
    }
    public ClubPointBoosterModel GetClubPointBoosterEvenExpired(string clubId)
    {
        if (boosters == null)
        {
            return null;
        }
        if (boosters.ContainsKey(clubId))
        {
            // Reads the raw field, so an expired booster is still returned.
            return boosters[clubId].data;
        }
        return null;
    }
    public void AddClubPointBoosterModel(ClubPointBoosterModel booster)
    {
        // A null booster is ignored, and any existing entry for its club stays.
        if (booster == null)
        {
            return;
        }
        if (boosters == null)
        {
            boosters = new Dictionary<string, DataEntry<ClubPointBoosterModel>>();
        }
        if (boosters.ContainsKey(booster.clubId))
        {
            boosters[booster.clubId] = new DataEntry<ClubPointBoosterModel>(booster);
        }
        else
        {
            boosters.Add(booster.clubId, new DataEntry<ClubPointBoosterModel>(booster)); // default valid duration
        }

    }
    // rank
    public ClubPerkRankModel GetClubRank(string clubId,string eventGroupId)
    {
        if (ranks == null)
        {
            return null;
        }
        // Example: "c9" and "g2" give "c9_g2". Expired ranks read as null but are not removed.
        if (ranks.ContainsKey(clubId+"_"+eventGroupId))
        {
            if (!ranks[clubId + "_" + eventGroupId].IsExpired)
            {
                return ranks[clubId + "_" + eventGroupId].Data;
            }
        }
        return null;
    }
    public void SetClubRank(string clubId, string eventGroupId,ClubPerkRankModel rank)
    {
        if (ranks == null)
        {
            ranks = new Dictionary<string, DataEntry<ClubPerkRankModel>>();
        }
        // Overwriting starts a new 60-second window.
        if (ranks.ContainsKey(clubId + "_" + eventGroupId))
        {
            ranks[clubId + "_" + eventGroupId] = new DataEntry<ClubPerkRankModel>(rank);
        }
        else
        {
            ranks.Add(clubId + "_" + eventGroupId, new DataEntry<ClubPerkRankModel>(rank)); // default valid duration
        }
    }
    // top
    public ClubPerkRankModel[] GetTopClubs(string eventGroupId)
    {
        if (topClubs == null)
        {
            return null;
        }
        if (topClubs.ContainsKey(eventGroupId))
        {
            // Keyed by event group id alone, and expired entries read as null.
            return topClubs[eventGroupId].Data;
        }
        return null;
    }
    public void SetTopClubs(string eventGroupId, ClubPerkRankModel[] ranks)
    {
        if (topClubs == null)
        {
            topClubs = new Dictionary<string, DataEntry<ClubPerkRankModel[]>>();
        }
        if (topClubs.ContainsKey(eventGroupId))
        {
            topClubs[eventGroupId] = new DataEntry<ClubPerkRankModel[]>(ranks);
        }
        else
        {
            topClubs.Add(eventGroupId, new DataEntry<ClubPerkRankModel[]>(ranks)); // default valid duration
        }
    }
    // near me
    public ClubPerkRankModel[] GetClubsAroundMe(string clubId, string eventGroupId)
    {
        if (nearClubs == null)
        {
            return null;
        }
        // Uses the same "clubId_eventGroupId" key format as the rank map. Expired entries read as
        // null and are kept.
        string key = clubId + "_" + eventGroupId;
        if (nearClubs.ContainsKey(key))
        {
            return nearClubs[key].Data;
        }
        return null;
    }
    public void SetClubsAroundMe(string clubId, string eventGroupId, ClubPerkRankModel[] ranks)
    {
        if (nearClubs == null)
        {
            nearClubs = new Dictionary<string, DataEntry<ClubPerkRankModel[]>>();
        }
        string key = clubId + "_" + eventGroupId;
        // Overwriting replaces the whole array and starts a new 60-second window.
        if (nearClubs.ContainsKey(key))
        {
            nearClubs[key] = new DataEntry<ClubPerkRankModel[]>(ranks);
        }
        else
        {
            nearClubs.Add(key, new DataEntry<ClubPerkRankModel[]>(ranks)); // default valid duration
        }
    }
}
