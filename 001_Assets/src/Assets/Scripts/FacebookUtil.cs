/*
 * Fetches the logged-in user's Facebook friends through the Graph API and keeps them in one static
 * dictionary keyed by Facebook id, shared by every FacebookUtil instance. GetAllFriendsData
 * requests in-game friends, then invitable friends, and merges both lists into that cache before
 * calling the handler. The by-id and name lookups read from the cache or trigger that merge. A
 * failed request only leaves its list out of the merge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FacebookUtil {
    static FacebookUtil inst;
    public static FacebookUtil Inst {
        // Created on first access. The setter lets the shared instance be replaced.
        get {
            if (inst == null) {
                inst = new FacebookUtil();
            }
            return inst;
        }
        set {
            inst = value;
        }
    }

    /// <summary>
    /// fbId fills the path segment and imgSize is appended as the type value, with width and height
    /// fixed at 200.
    /// </summary>
    public static string GetProfileImgUrl(string fbId, string imgSize = "square") {
        return string.Format("https://graph.facebook.com/{0}/picture?width=200&height=200&type=" + imgSize, fbId);
    }

    // Get friends data keyed by fb id
    // OUTPUT:
    // Ex:
    // {"<fbId>":
    //  {"id": "<fbId>", "name": "FirstName", "first_name": "FirstName", "last_name": "LastName"}
    // }
    static Dictionary<string, object> _friendsDict = null;
    /// <summary>
    /// An empty fbId means all friends, served from the cache only when allFriendsRetrieved is set
    /// and no refresh is forced. A non-empty fbId goes through GetFriendByFbId. A null handle ends
    /// the call with nothing done.
    /// </summary>
    void GetFriendsData(Delegates.Action<Dictionary<string, object>> handle, string fbId=null, bool forceRefresh = false) {
        if (handle == null) {
            return;
        }
        if (FB.IsLoggedIn == false) {
            TPL.Warn("Needs to login facebook to get friends info.", TPL.Topic.PROFILE_PAGE);
            handle(null);
            return;
        }
        if (string.IsNullOrEmpty(fbId)) {
            if (_friendsDict != null && allFriendsRetrieved && !forceRefresh) {
               handle(_friendsDict);
               return;
            }
            GetAllFriendsData(handle, forceRefresh);
        } else {
            GetFriendByFbId(fbId, handle, forceRefresh);
        }
    }

    static bool allFriendsRetrieved = false;

    public void GetFriendByFbId(string fbId, Delegates.Action<Dictionary<string, object>> handle, bool forceRefresh = false) {
        // A cache hit hands back the whole dictionary, not just this friend's entry. A miss always
        // forces a full refetch of both friend lists.
        if (forceRefresh == false && _friendsDict != null && _friendsDict.ContainsKey(fbId)) {
            if (handle != null) {
                handle(_friendsDict);
            }
        } else {
            GetAllFriendsData((Dictionary<string, object> allFriendsDict) => {
                if (handle != null) {
                    handle(allFriendsDict);
                }
            }, true);
        }
    }

    public void GetAllFriendsData(Delegates.Action<Dictionary<string, object>> handle, bool forceRefresh = false) {
        if (forceRefresh == false && _friendsDict != null) {
            handle(_friendsDict);
            return;
        }
        GetInGameFriends((friends) => {
            GetInvitableFriends((List<object> invitableFriends) => {
                List<object> data_list = new List<object>();
                // A null list comes from a failed request and is skipped, so the merge can hold
                // only one of the two sources.
                if (friends != null) {
                    data_list.AddRange(friends); 
                }
                if (invitableFriends != null) {
                    data_list.AddRange(invitableFriends); 
                }
                if (_friendsDict == null) {
                    _friendsDict = new Dictionary<string, object>();
                }
                // Each entry must be a Dictionary<string, object> with an id. An id already cached
                // is kept, so in-game entries win over invitable ones. A forced refresh adds new
                // friends but neither replaces nor removes existing entries.
                foreach (Dictionary<string, object> aFriendDict in data_list) {
                    string fbId = aFriendDict["id"].ToString();
                    if (_friendsDict.ContainsKey(fbId) == false) {
                        _friendsDict.Add(fbId, aFriendDict);
                    }
                }
                if (handle != null) {
                    handle(_friendsDict);
                }
            });
        });
    }

    public void GetInGameFriends(Delegates.Action<List<object>> handler) {
        // Reads one page of up to 1000 friends. A Graph error or null result hands null to the
        // handler, and a response without data gives an empty list.
        FB.API("/me/friends?limit=1000&fields=id,name,first_name,last_name,picture", HttpMethod.GET, (IGraphResult r) => {
            if (r == null || string.IsNullOrEmpty(r.Error) == false) {
                TPL.Warn("Cannot get facebook friends", TPL.Topic.PROFILE_PAGE);
                if (handler != null) {
                    handler(null);
                }
                return;
            }
            IDictionary<string, object> result = r.ResultDictionary;

            List<object> data_list = new List<object>();
            if (result.ContainsKey("data")) {
                data_list.AddRange((List<object>)result["data"]);
            }
            if (handler != null) {
                handler(data_list);
            }
        });
    }

    public void GetInvitableFriends(Delegates.Action<List<object>> handler) {
        FB.API("/me/invitable_friends?limit=1000", HttpMethod.GET, (IGraphResult r) => {
            if (r == null) {
                TPL.Warn("Failed to reteive result from Facebook.", TPL.Topic.FACEBOOK, true);
                if (handler != null) {
                    handler(null);
                }
                return;
            } else if (!string.IsNullOrEmpty(r.Error)) {
                TPL.Error("invitable_friends: " + r.Error);
                if (handler != null) {
                    handler(null);
                }
                return;
            }
            IDictionary<string, object> result = r.ResultDictionary;

            List<object> data_list = new List<object>();
            // Unlike the in-game request, data is read without a key check, so the response must
            // contain it.
            data_list.AddRange((List<object>)result["data"]);
            if (handler != null) {
                handler(data_list);
            }
        });
    }

    public void GetFriendFbNameById(string fbId, Delegates.Action<Dictionary<string, string>> handle) {
        GetFriendsData((Dictionary<string, object> friendsData) => {
            if (friendsData != null && friendsData.ContainsKey(fbId)) {
                Dictionary<string, object> friendDict = (Dictionary<string, object>)friendsData[fbId];
                Dictionary<string, string> fbNameDict = new Dictionary<string, string>();
                // The entry must contain name, first_name and last_name, since each is read with
                // the indexer. handle is called without a null check, and receives null when the
                // id is not found or friend data is unavailable.
                fbNameDict["name"] = friendDict["name"].ToString();
                fbNameDict["first_name"] = friendDict["first_name"].ToString();
                fbNameDict["last_name"] = friendDict["last_name"].ToString();
                handle(fbNameDict);
            } else {
                TPL.Warn("Warning: cannot fine fbId: " + fbId);
                handle(null);
            }
        }, fbId);
    }
}
