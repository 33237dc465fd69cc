/*
 * Keeps the locally saved player record in step with the server's player record, and reports
 * device identifiers to the server. Get and Post each start a coroutine that first claims the
 * shared inProgress flag through WaitForProgress, so only one GET or POST runs at a time; the
 * response paths clear the flag again before handing off. A GET picks an identity: a Facebook ID,
 * an ID recovered from a legacy login record, or a stored device ID plus Android identifiers. When
 * the server has no player, the GET falls through to a POST that creates or links one. Successful
 * GETs and POSTs both end in SyncRemotePlayer, which copies server fields into PlayerData, saves,
 * calls the caller's handler and queues UpdateDeviceIdentifiers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Raltero.Api;
using Facebook.Unity;
using Ixviro.V1_1;

/// <summary>
/// Used through the lazily created Inst singleton; the instance holds the in-progress flag and the
/// retry counters shared by all requests.
/// </summary>
public class PlayerNetwork
{
    private static PlayerNetwork inst;
    /// <summary>
    /// Created on first read when nothing is assigned; the setter can replace or null the instance,
    /// and a null one is recreated on the next read.
    /// </summary>
    public static PlayerNetwork Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new PlayerNetwork();
            }

            return inst;
        }

        set
        {
            inst = value;
        }
    }

    /// <summary>
    /// Acts as a single-request lock between DoGet and DoPost: DoWaitForProgress sets it, and each
    /// response branch or retry clears it. Code that starts a POST from inside a GET response
    /// clears it first, otherwise the new POST would wait the full timeout for the GET's own lock.
    /// </summary>
    private bool inProgress = false;
    /// <summary>
    /// Shared limit for GET and POST retries, compared differently by the two: RetryGet stops when
    /// its counter reaches 3 (two retries after the first attempt), RetryPost only when it passes 3
    /// (three retries).
    /// </summary>
    private static readonly int NUM_RETRIES = 3;
    private int numGetRetries = 0;
    private int numPostRetries = 0;
    /// <summary>
    /// Coins placed in clientCoinsPending when a new account is created, or when an account is
    /// linked while its coin balance is 0.
    /// </summary>
    public long initialBalance = 12500;

    /// <summary>
    /// PermanentStorage key for the device ID the server last assigned; DoGet reads it to identify
    /// a guest, and SyncRemotePlayer rewrites it when the server reports a different one.
    /// </summary>
    public static readonly string DEVICE_ID_KEY = "tripeaks-device-id";

    /// <summary>
    /// Chooses how DoUpdateDeviceIdentifiers behaves: SYNC_COMPLETE waits until GAENetworkUtil
    /// reports a sync and sends the player's Facebook ID, while FB_LOGOUT skips the wait and sends
    /// an empty Facebook ID.
    /// </summary>
    public enum IdentifierAction
    {
        SYNC_COMPLETE,
        FB_LOGOUT
    }

    /// <summary>
    /// Does nothing, and never calls the handler, while the player data cohort is disabled;
    /// otherwise starts DoGet on the guaranteed update manager.
    /// </summary>
    public void Get(Delegates.Action<bool> handler = null)
    {
        if (PlayerDataCohortMgr.inst != null && PlayerDataCohortMgr.inst.status == PlayerDataCohortMgr.DISABLED)
        {
            return;
        }
        
        UpdateMgr.InstGuaranteed.StartSequence(DoGet(handler));
    }

    private IEnumerator DoGet(Delegates.Action<bool> handler = null)
    {
        // Claims the shared lock, waiting up to waitDuration if another GET or POST still holds
        // it.
        yield return WaitForProgress();

        PlayerData playerData = PlayerData.GetPlayerData();
        Dictionary<string, string> queryParams = new Dictionary<string, string>();
        bool queryParamsReady = false;
        string url = "player/v2?";
        string query = string.Empty;

        queryParams.Add("appVersion", TriPeaksRalteroApp.GetAppVersion().ToString());

        // Get the access token, which might me expired.
        // We just need the access token's user ID, so it doesn't need to be current.
        if (!queryParamsReady)
        {
            AccessToken accessToken = CDKFacebookLogin.GetAccessTokenEvenIfExpired();
            if (accessToken != null)
            {
                queryParams.Add("facebookId", accessToken.UserId);
                queryParamsReady = true;
            }
        }

        // Only reached when no Facebook token was ever stored and no guest auto login happened;
        // the auto-login record is then the last place a Facebook ID can come from.
        if (!queryParamsReady && !CDKFacebookLogin.HasEverHadAccessTokenOrGuestAutoLogin())
        {
            // Try to recover a Facebook ID from the old CDK FB dialog and network-based login
            while (RalteroApplication.Instance == null)
            {
                // Yields one frame at a time until RalteroApplication.Instance exists, before the
                // auto-login record is read.
                yield return null;
            }

            ILoginRecord loginRecord = LoginMain.GetAutoLogin();
            
            bool loggedIntoFacebookLastTime = loginRecord != null && loginRecord.LoginType == LoginProviderType.FB_PROVIDER;
            if (loggedIntoFacebookLastTime)
            {
                // Waits for the recovery coroutine, which adds facebookId to this same dictionary
                // when it succeeds; the key's presence is the only success signal.
                yield return
                    CoroutineHelper.StartCoroutine(DoRecoverFacebookIDFromOldTriPeaksVersion(queryParams, loginRecord));
                queryParamsReady = queryParams.ContainsKey("facebookId");
            }

            if (!queryParamsReady)
            {
                // Neither the token nor the recovery produced an ID, so any stored token is wiped
                // before falling back to the device ID.
                CDKFacebookLogin.WipeAccessToken();
            }
        }


        // Fallback identity: the stored device ID, if any, plus whatever Android identifiers the
        // native plugin reports. queryParamsReady is set even with no device ID, so the GET still
        // goes out, and an empty result leads to a new guest.
        if (!queryParamsReady)
        {
            //let's grab the stored device id
            string deviceId = PermanentStorage.Get(DEVICE_ID_KEY);
            if (!String.IsNullOrEmpty(deviceId))
            {
                PlayerData.Log("restored device id: " + deviceId, 0);
                queryParams.Add("deviceId", deviceId);
            }
            else
            {
                PlayerData.Log("no device id found on Android. May have been lost in external storage, or may be new user", 0);
            }

            // Even sign-in flow for non-FB users, or who only had permanent storage or prefs
            // to rely on for remembering previous device ID, should want to try Android IDs.
            appendAndroidIdentifiers(queryParams);
            queryParamsReady = true;
        }

        // Example: appVersion 5 and deviceId d1 give the url player/v2?appVersion=5&deviceId=d1.
        query = buildQueryString(queryParams);
        url += query;
        PlayerData.Log("GET: " + url, 0);

        // The callback runs later; each path out of it must clear inProgress, either directly,
        // through RetryGet or Post, or in SyncRemotePlayer.
        GAENetwork.Inst.NetworkRequest<PlayerModel[]>(url, null, delegate (BaseNetworkResponse response)
        {
            if (response.success)
            {
                PlayerModel[] retVal = (PlayerModel[])response.response;
                // Only the first element of the returned array is used.
                bool foundPlayer = retVal != null && retVal.Length > 0 && retVal[0] != null;
                if (foundPlayer)
                {
                    PlayerModel serverPlayer = retVal[0];
                    // A server-side error releases the lock but neither retries nor calls the
                    // handler.
                    if (!string.IsNullOrEmpty(serverPlayer.error))
                    {
                        PlayerData.Log(string.Format("server player error on get request url: {0} serverPlayer.error: {1}", url, serverPlayer.error), 0);
                        inProgress = false;
                    }
                    else
                    {
                        // Success resets the GET retry count; SyncRemotePlayer clears inProgress
                        // and calls the handler.
                        numGetRetries = 0;
                        SyncRemotePlayer(playerData, serverPlayer, handler);
                    }
                }
                else
                {
                    PlayerData.Log(string.Format("no player was found on get request url: {0}", url), 0);

                    // Three cases when the server has no player: no Facebook ID was sent (a
                    // guest), the local record has no Facebook ID yet, or the local record already
                    // had a Facebook ID.
                    if (!queryParams.ContainsKey("facebookId"))
                    {
                        PlayerData.Log("New user or saved device id must have upgraded to facebook earlier", 0);
                        // Posts with no uuid, device ID or Facebook ID and with makeNewUser set,
                        // so the server creates a fresh account holding initialBalance coins.
                        CreateNewGuestPlayer(handler, initialBalance);
                        TPL.Warn("No guest player found on server, create a new one locally!", TPL.Topic.NONE);
                    }
                    else if (string.IsNullOrEmpty(playerData.facebookId))
                    {
                        // Links the existing local account to Facebook: the POST sends the device
                        // ID and Facebook ID without the uuid, as an update rather than a new
                        // user. Starting coins are added only when the local balance is 0.
                        playerData.facebookId = FacebookAPI.SafeUserId;
                        long coins = PlayerData.GetCoins();

                        if (coins == 0)
                        {
                            playerData.clientCoinsPending = initialBalance;
                        }

                        inProgress = false;
                        Post(handler, false, true, true, false);
                    }
                    else
                    {
                        // The local record already has a Facebook ID the server does not know, so
                        // a brand-new user identified only by that Facebook ID is posted with
                        // initialBalance coins.
                        playerData.clientCoinsPending = initialBalance;
                        playerData.facebookId = FacebookAPI.SafeUserId;
                        PlayerData.Log(string.Format("create new facebook account: {0} coins: {1}", queryParams["facebookId"], playerData.clientCoinsPending), 0);
                        inProgress = false;
                        Post(handler, false, false, true, true);
                    }
                }
            }
            else
            {
                PlayerData.Log(string.Format("http error failed to get player data with url: {0} response.error: {1}", url, response.error), 0);
                // Transport failure: RetryGet releases the lock and calls Get again, up to the
                // retry limit.
                RetryGet(handler);
            }
        }, query);
    }

    /// <summary>
    /// Tries to turn a legacy login record into a Facebook user ID, added to queryParams under
    /// facebookId. It first queries the Graph API with the record's session ID as access token. If
    /// that yields no usable ID, it waits for a current SDK access token, offering a connect dialog
    /// after a cancelled or failed login. It can end without adding the key.
    /// </summary>
    private static IEnumerator DoRecoverFacebookIDFromOldTriPeaksVersion(
            Dictionary<string, string> queryParams,
            ILoginRecord loginRecord)
    {

        string getIdBaseUrl = "https://graph.facebook.com/me?fields=id";
        string getIdUrl = getIdBaseUrl + "&access_token=" + loginRecord.RalteroSessionId;
        string recoveredId = null;

        // Only the base URL is logged, so the token part of getIdUrl stays out of the log.
        PlayerData.Log("GET: " + getIdBaseUrl, 0);
        CoroutineHandle recoverCoro = GAENetwork.Inst.NetworkRequestV2<RecoveredFacebookId>(getIdUrl, null,
                delegate (BaseNetworkResponse response)
                {
                    if (response.success)
                    {
                        RecoveredFacebookId retVal = (RecoveredFacebookId)response.response;
                        if (retVal != null)
                        {                            
                            recoveredId = retVal.id;
                        }
                    }
                }, new float[] { 1f, 5f }, null);

        // A null handle means no request was started; recoveredId stays null and the code goes on
        // to wait for an SDK token.
        if (recoverCoro != null)
        {
            while (!recoverCoro.IsDone)
            {
                // Each frame spent waiting is added to the shared login timeout extension.
                GAENetworkUtil.loginTimeoutExtension += Time.deltaTime;
                yield return null;
            }

            recoverCoro = null;
        }

        // IDs shorter than 8 characters are treated as unusable and fall through to the token
        // wait.
        if (!String.IsNullOrEmpty(recoveredId) && recoveredId.Length >= 8)
        {
            queryParams.Add("facebookId", recoveredId);

            // A placeholder token record is stored for this ID only when no token at all, even an
            // expired one, exists.
            if (CDKFacebookLogin.GetAccessTokenEvenIfExpired() == null)
            {
                //Manually store the stupid access token if we don't have one. 
                ApplyRecoveredFbId(recoveredId, null);
            }
        }
        else
        {
            // Loops until the SDK has a current token. Without a cancelled or failed login result,
            // it keeps waiting frame by frame with no time limit.
            while (AccessToken.CurrentAccessToken == null)
            {
                GAENetworkUtil.loginTimeoutExtension += Time.deltaTime;
                yield return null;

                if (CDKFacebookLogin.lastLoginResult == FacebookLoginResult.CANCEL
                    || CDKFacebookLogin.lastLoginResult == FacebookLoginResult.ERROR)
                {
                    while (!GenericDialog.Inst)
                    {
                        // Show dialog after main menu loads
                        yield return null;
                    }

                    // Stays true unless the dialog reports ok (CONNECT); any other answer ends the
                    // wait without an ID.
                    bool giveUp = true;
                    yield return GenericDialog.Inst.Confirm(
                            "Log In",
                            "You may want to Connect with Facebook to retrieve your level progress.",
                            "[[fb]]CONNECT", "MAYBE LATER",
                            delegate (bool ok)
                            {
                                if (ok)
                                {
                                    giveUp = false;
                                }
                            },
                            false, DialogType.DIALOG
                    );

                    if (giveUp)
                    {
                        break;
                    }
                    else
                    {
                        // Starts a new Facebook login; the loop then checks again for a token or
                        // another failed result.
                        CDKFacebookLogin.LoginWithFacebook(null);
                    }
                }
            }

            // Reached either with a token or after giving up; only the token case adds the ID.
            if (AccessToken.CurrentAccessToken != null)
            {
                queryParams.Add("facebookId", AccessToken.CurrentAccessToken.UserId);
            }
        }
    }

    /// <summary>
    /// Called on transport failure of a GET. Worked count: the first failure sets the counter to 1
    /// and retries, the second sets it to 2 and retries, and the third sets it to 3, which resets
    /// it and calls handler(false).
    /// </summary>
    private void RetryGet(Delegates.Action<bool> handler)
    {
        inProgress = false;
        numGetRetries++;

        if (numGetRetries >= NUM_RETRIES)
        {
            PlayerData.Log("stopped retrying get", 0);
            numGetRetries = 0;
            if (handler != null)
            {
                handler(false);
            }
        }
        else
        {
            PlayerData.Log("retry get #" + numGetRetries, 0);
            Get(handler);
        }
    }

    /// <summary>
    /// Sets the starting coins as pending, so the new-user POST carries them as tokenBalance.
    /// </summary>
    private void CreateNewGuestPlayer(Delegates.Action<bool> handler, long initialBalance)
    {
        PlayerData playerData = PlayerData.GetPlayerData();
        playerData.clientCoinsPending = initialBalance;
        inProgress = false;
        Post(handler, false, false, false, true);
    }

    /// <summary>
    /// The flags choose which identifiers the POST carries and whether it creates a new user
    /// (version 1, with no level data, name or picture). Like Get, it does nothing while the cohort
    /// is disabled.
    /// </summary>
    public void Post(Delegates.Action<bool> handler = null, bool useUuid = true, bool useDeviceId = true, bool useFacebookId = true, bool makeNewUser = false)
    {
        if (PlayerDataCohortMgr.inst != null && PlayerDataCohortMgr.inst.status == PlayerDataCohortMgr.DISABLED)
        {
            return;
        }
        UpdateMgr.InstGuaranteed.StartSequence(DoPost(handler, useUuid, useDeviceId, useFacebookId, makeNewUser));
    }

    private IEnumerator DoPost(Delegates.Action<bool> handler, bool useUuid, bool useDeviceId, bool useFacebookId, bool makeNewUser)
    {
        yield return WaitForProgress();

        PlayerData playerData = PlayerData.GetPlayerData();
        if (playerData == null)
        {
            TPL.Error("playerData is null inside of PlayerNetwork.DoPost", TPL.Topic.NONE);
            if (handler != null)
            {
                handler(false);
            }
            yield break;
        }

        PlayerModel playerModel = new PlayerModel();

        if (useUuid)
        {
            playerModel.uuid = playerData.userId;
        }

        if (useDeviceId)
        {
            playerModel.deviceId = playerData.deviceId;
        }

        if (useFacebookId)
        {
            playerModel.facebookId = playerData.facebookId;
        }

        // Pending coins move to serverCoinsPending while the request is in flight, so they are not
        // counted again by a later POST. RetryPost and final server errors move them back, and
        // success clears them. Example: 300 pending client coins are sent as tokenBalance 300 and
        // held as serverCoinsPending 300 until the reply.
        playerModel.tokenBalance = playerData.clientCoinsPending;
        playerData.serverCoinsPending += playerData.clientCoinsPending;
        playerData.clientCoinsPending = 0;

        // playerData is already known to be non-null here. The leaderboard event is sent only for
        // an existing user whose current event uses the server.
        if (!makeNewUser && playerData != null)
        {
            LeaderboardEventPlayerData lbPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();

            if (lbPlayerData != null && lbPlayerData.useGAE)
            {
                playerData.leaderboardEventId = lbPlayerData.eventId;
                playerModel.leaderboardEventId = lbPlayerData.eventId;
            }
        }

        // The version works as an optimistic check: a new user starts at 1, and an update sends
        // the local version plus one. Example: local version 7 sends 8; a server that is ahead
        // answers version_mismatch with its own version, which is adopted before retrying.
        if (makeNewUser)
        {
            playerModel.version = 1;
        }
        else
        {
            playerModel.version = playerData.version + 1;
        }

        RalteroApplication ralteroApp = RalteroApplication.Instance;
        // -1 marks that no application instance exists to read a balance from.
        playerModel.ralteroReferenceTokenBalance = ralteroApp == null ? -1L : ralteroApp.GetTokenBalance ();
        playerModel.ralteroGuestId = GuestUtil.GetGuestUsername();
        playerModel.gartaniaGuestId = GuestUtil.GetGartaniaGuestId();

        // Only updates send level data, name, picture and tutorial state; level data is first
        // refreshed by SyncLevelDataToPlayerData.
        if (!makeNewUser)
        {
            playerData.SyncLevelDataToPlayerData();
            playerModel.levelData = playerData.levelData;

            if (ProfilePageData.Inst != null)
            {
                // The default guest name and the picture ID default are left unset, so they are
                // not sent as chosen values.
                if (playerData.playerName != ProfilePageData.Inst.defaultGuestName)
                {
                    playerModel.playerName = playerData.playerName;
                }

                if (playerData.picId != "default")
                {
                    playerModel.picId = playerData.picId;
                }
            }

            playerModel.redStarBoosterTutorial = playerData.redStarBoosterTutorial;
        }

        playerModel.UpdateAnalytics();

        string url = "player/v1";

        // Built before the request, so the callback can log which identifiers were sent.
        string debugInfo = string.Format("POST: uuid:{0} deviceId:{1} facebookId:{2}", playerModel.uuid, playerModel.deviceId, playerModel.facebookId);
        
        GAENetwork.Inst.NetworkRequest<PlayerModel>(url, playerModel, delegate (BaseNetworkResponse response)
        {
            // A null response, a null player and a transport failure all go through RetryPost,
            // which restores the pending coins.
            if (response == null)
            { 
                TPL.Warn("PlayerNetwork.DoPost response is null. " + debugInfo, TPL.Topic.PLAYERDATA);
                RetryPost(handler, useUuid, useDeviceId, useFacebookId, makeNewUser);
            }
            else if (response.success)
            { 
                PlayerModel serverPlayer = (PlayerModel)response.response;

                if (serverPlayer == null)
                { 
                    TPL.Warn("PlayerNetwork.DoPost serverPlayer is null. " + debugInfo, TPL.Topic.PLAYERDATA);
                    RetryPost(handler, useUuid, useDeviceId, useFacebookId, makeNewUser);
                }
                else if (!string.IsNullOrEmpty(serverPlayer.error))
                {
                    TPL.Warn("server logic error on sync: " + serverPlayer.error, TPL.Topic.PLAYERDATA);

                    // Version conflict: the server's version and coin balance are taken, then the
                    // POST is retried so the next one sends the server version plus one.
                    if (serverPlayer.error.Contains("version_mismatch"))
                    {
                        playerData.version = serverPlayer.version;
                        playerData.serverCoins = serverPlayer.tokenBalance;
                        RetryPost(handler, useUuid, useDeviceId, useFacebookId, makeNewUser);
                    }
                    else
                    {
                        // Any other server error is final: coins return to client pending, the
                        // retry count resets, the data is saved and the handler gets false.
                        inProgress = false;
                        numPostRetries = 0;
                        playerData.clientCoinsPending += playerData.serverCoinsPending;
                        playerData.serverCoinsPending = 0;
                        PlayerData.Save();
                        if (handler != null)
                        {
                            handler(false);
                        }
                    }
                }
                else
                {
                    // The server now holds the in-flight coins, so serverCoinsPending is cleared
                    // before syncing from the server's balance.
                    numPostRetries = 0;
                    playerData.serverCoinsPending = 0;
                    SyncRemotePlayer(playerData, serverPlayer, handler);
                }
            }
            else
            {
                RetryPost(handler, useUuid, useDeviceId, useFacebookId, makeNewUser);
            }
        });
    }

    /// <summary>
    /// Worked count: failures 1, 2 and 3 each retry; the fourth makes the counter 4, which passes
    /// NUM_RETRIES, so the handler gets false and the data is saved.
    /// </summary>
    private void RetryPost(Delegates.Action<bool> handler, bool useUuid, bool useDeviceId, bool useFacebookId, bool makeNewUser)
    {
        inProgress = false;
        numPostRetries++;

        PlayerData playerData = PlayerData.GetPlayerData();
        // In-flight coins return to client pending, so the next POST sends them again.
        playerData.clientCoinsPending += playerData.serverCoinsPending;
        playerData.serverCoinsPending = 0;

        if (numPostRetries > NUM_RETRIES)
        {
            if (handler != null)
            {
                handler(false);
            }

            PlayerData.Log("stopped retrying post", 0);
            numPostRetries = 0;
            PlayerData.Save();
        }
        else
        {
            PlayerData.Log("retry post #" + numPostRetries, 0);
            Post(handler, useUuid, useDeviceId, useFacebookId, makeNewUser);
        }
    }

    /// <summary>
    /// Merges a server player into the local record, then saves, releases the lock, calls the
    /// handler with true and queues identifier reporting. Server values overwrite most local
    /// fields, and a different user ID wipes local progress first.
    /// </summary>
    private void SyncRemotePlayer(PlayerData localPlayer, PlayerModel remotePlayer, Delegates.Action<bool> handler)
    {
        // If the game object is not created yet, the whole sync is deferred to its onCreated
        // event, and the lock stays held until then.
        if (!TriPeaks.Inst)
        {
            TriPeaks.onCreated += delegate()
            {
                SyncRemotePlayer(localPlayer, remotePlayer, handler);
            };
            return;
        }

        // SetUserId reports whether the stored ID differed; when it did, local level, leaderboard
        // and cached data are wiped before the server's data is applied.
        bool differentID = localPlayer.SetUserId(remotePlayer.uuid);

        // If the local player had a good, non-empty user ID, but got a
        // different one from GAE, then... nothing fancy. Just do what we've
        // always done.

        if (differentID) { RemoveLocalData(); }
        localPlayer.playerName = remotePlayer.playerName;
        localPlayer.picId = remotePlayer.picId;
        localPlayer.nameChangeCount = remotePlayer.nameChangeCount;
        localPlayer.thanksCount = remotePlayer.thanksCount;
        localPlayer.created = remotePlayer.created;

        bool playerNameChanged = false;

        // A Facebook first name replaces an empty or default guest name; the change is pushed back
        // to the server by the Post at the end.
        if (Facebook.Unity.FB.IsLoggedIn && FacebookLogin.me != null && !string.IsNullOrEmpty(FacebookLogin.me.firstName))
        {
            // Falls back to the literal Guest when ProfilePageData is not loaded.
            if (string.IsNullOrEmpty(localPlayer.playerName) || localPlayer.playerName == (ProfilePageData.Inst != null ? ProfilePageData.Inst.defaultGuestName : "Guest"))
            {
                localPlayer.playerName = FacebookLogin.me.firstName;
                playerNameChanged = true;
            }
        }
        else if (string.IsNullOrEmpty(localPlayer.playerName) && ProfilePageData.Inst != null)
        {
            localPlayer.playerName = ProfilePageData.Inst.defaultGuestName;
        }

        localPlayer.serverCoins = remotePlayer.tokenBalance;
        localPlayer.SyncRemoteCoins();
        localPlayer.version = remotePlayer.version;
        localPlayer.SyncRemoteLevelData(remotePlayer.levelData, differentID);

        // The tutorial flag only ever goes from false to true: a local true is kept even if the
        // server says false.
        if (!localPlayer.redStarBoosterTutorial)
        {
            localPlayer.redStarBoosterTutorial = remotePlayer.redStarBoosterTutorial;
        }

        string remoteDeviceId = remotePlayer.deviceId;

        // A server player without a Facebook ID but with a device ID is a guest; that device ID
        // becomes the stored one, so the next Get identifies by it.
        if (string.IsNullOrEmpty(remotePlayer.facebookId) && !string.IsNullOrEmpty(remoteDeviceId))
        {

            // Not logged into FB; using device ID.
            string localDeviceId = PermanentStorage.Get(PlayerNetwork.DEVICE_ID_KEY);

            if (localDeviceId != remoteDeviceId)
            {
                PlayerData.Log(string.Format("old device id: {0} storing new device id: {1}", localDeviceId, remoteDeviceId), 0);
                PermanentStorage.Store(PlayerNetwork.DEVICE_ID_KEY, remoteDeviceId);
            }
            localPlayer.deviceId = remoteDeviceId;
        }
        else
        {
            // Logged into FB; either using Unity SDK or legacy CDK FB login.

            var oldAccessToken = CDKFacebookLogin.GetAccessTokenEvenIfExpired();
            // Rewrites the stored token record when it is missing or names another Facebook user,
            // which may also log out current sessions.
            if (oldAccessToken == null || oldAccessToken.UserId != remotePlayer.facebookId)
            {
                ApplyRecoveredFbId(remotePlayer.facebookId, oldAccessToken);
            }
        }

        localPlayer.facebookId = remotePlayer.facebookId;
        localPlayer.leaderboardEventId = remotePlayer.leaderboardEventId;

        LeaderboardEventPlayerData ldeData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();

        // The current leaderboard event switches only to a server-given event that is known
        // locally and active; otherwise the local event stays.
        if (ldeData != null &&
            !string.IsNullOrEmpty(localPlayer.leaderboardEventId) &&
            localPlayer.leaderboardEventId != ldeData.eventId)
        {
            LeaderboardEventStaticData newEventStaticData = LeaderboardEventStaticDB.Inst.GetEventById(localPlayer.leaderboardEventId);
            if (newEventStaticData != null && newEventStaticData.IsActive())
            {
                PlayerData.Log(string.Format("switch leaderboard event id from {0} to {1}", ldeData.eventId, localPlayer.leaderboardEventId), 0);
                ldeData.eventId = localPlayer.leaderboardEventId;
                LeaderboardEventPlayerDB.Save();
            }
        }

        PlayerData.Save();

        // Released after the save and before the handler, so a Get or Post started from the
        // handler does not wait.
        inProgress = false;

        if (handler != null)
        {
            handler(true);
        }

        // Runs as its own sequence, which waits for GAENetworkUtil to report a sync before
        // sending.
        UpdateDeviceIdentifiers(0);

        // Skipped when the user ID changed, and when the globals or config are not loaded.
        if (!differentID && TripeaksGlobals.Inst && DIPSCfg.Inst)
        {
            DIPSCfg.Inst.Trigger(DIPSTriggerType.ON_SYNC_PLAYER, string.Empty, string.Empty, true);
        }

        if (playerNameChanged)
        {
            // Sends the Facebook-derived name; inProgress is already cleared, so this POST starts
            // without waiting.
            Post(null, true, true, true);
        }
    }

    /// <summary>
    /// Makes the stored token record point at facebookId, writing it under LastFBToken with that
    /// user ID and an access token of 0. When a Facebook session or a signed-in user service
    /// account exists, it is logged out, and in the user service case a new Facebook login is
    /// started.
    /// </summary>
    private static void ApplyRecoveredFbId(string facebookId, AccessToken oldAccessToken)
    {
        bool togglingFBLogin = FB.IsLoggedIn;
        bool togglingGuestLogin =
            RalteroApplication.Instance != null
            && RalteroApplication.Instance.HasService(typeof(IUserService))
            && RalteroApplication.Instance.ActiveUser != null;

        PlayerData.Log(String.Format(
                "old facebook id: {0} storing new facebook id: {1}"
                + (togglingFBLogin ? " and logging out of FB" : "")
                + (togglingGuestLogin ? " and logging out of CDK" : "")
                , oldAccessToken == null ? "(null)" : oldAccessToken.UserId, facebookId)
            , 0);

        Action storeFakeToken = delegate ()
        {
            // Writes a JSON object whose keys are LoginResult's user ID key and access token key.
            PermanentStorage.Store("LastFBToken", "{\"" + LoginResult.UserIdKey + "\":\"" + facebookId + "\", \"" +
                                                  LoginResult.AccessTokenKey + "\":\"0\"}");
        };

        storeFakeToken();

        if (togglingFBLogin || togglingGuestLogin)
        {
            if (togglingFBLogin)
            {
                FB.LogOut();
            }

            if (togglingGuestLogin)
            {
                // The flag is raised only for the duration of the Logout call and lowered right
                // after it.
                TriPeaks.disableRestartFromUserDeactivate = true;
                RalteroApplication.Instance.UserService.Logout();
                TriPeaks.disableRestartFromUserDeactivate = false;
                
                if (LoginMain.Inst)
                {
                    LoginMain.Inst.isAutoLoggingIn = true;
                }

                CDKFacebookLogin.LoginWithFacebook(null);
            }

            // Written again after the logouts, so the record left in storage is this one, whatever
            // the logouts changed.
            storeFakeToken();
        }
    }

    /// <summary>
    /// Returns a handle the caller yields on; the lock is taken when the inner sequence ends.
    /// </summary>
    private CoroutineHandle WaitForProgress()
    {
        return UpdateMgr.Inst.StartSequence(DoWaitForProgress());
    }

    private static readonly float waitDuration = 20f;
    /// <summary>
    /// Waits while another request holds the lock, for at most waitDuration (20 seconds of
    /// Time.time), then takes the lock anyway. Example: a GET holding the lock for 25 seconds lets
    /// a waiting POST proceed after 20.
    /// </summary>
    private IEnumerator DoWaitForProgress()
    {
        if (inProgress)
        {
            float startWait = Time.time;
            while (inProgress)
            {
                if (Time.time - startWait > waitDuration)
                {
                    PlayerData.Log("breaking out of player data post wait for in progress", 0);
                    break;
                }

                PlayerData.Log("waiting to post player data", 0);
                yield return null;
            }
        }

        inProgress = true;
    }

    /// <summary>
    /// Wipes saved level and bonus track data, player data, leaderboard event data, sync namespaces
    /// and the club cache, for the case where the server returns a different user ID.
    /// </summary>
    private void RemoveLocalData()
    {
        PlayerData.Log("removing local data", 0);
        TriPeaks.savedData.levelData = new TriPeaks.LevelStatusData[0];
        TriPeaks.savedData.bonusLevelTracks = new BonusLevelTrack[0];
        GamePrefs.Save(TriPeaks.savedData);
        PlayerData playerData = PlayerData.GetPlayerData();
        playerData.ClearData();

        LeaderboardEventPlayerDB.ClearData();
        TripeaksSyncNamespaces.ClearAll();
        SyncDataNetwork.Inst.Reset();
        ClubsCachedDataCenter.Inst.ResetCache();
    }

    /// <summary>
    /// Not cached: each read and write is a call into the Java helper with the current activity, so
    /// a read returns the native side's value.
    /// </summary>
    private string GuestModeSeed
    {
        get
        {
            string result = CallJava.CallStatic<string>("com.raltero.androidplugin.UnityHelpers", "getGuestModeSeed", CallJava.CurrentActivity);
            return result;
        }
        set
        {
            CallJava.CallStatic("com.raltero.androidplugin.UnityHelpers", "setGuestModeSeed", CallJava.CurrentActivity, value);
        }
    }

    /// <summary>
    /// Called with delay 0 and SYNC_COMPLETE after each successful sync; retries is the number of
    /// extra attempts allowed after a failure.
    /// </summary>
    public void UpdateDeviceIdentifiers(float delay, IdentifierAction updateAction = IdentifierAction.SYNC_COMPLETE, System.Action onComplete = null, int retries = 0)
    {
        UpdateMgr.InstGuaranteed.StartSequence(DoUpdateDeviceIdentifiers(delay, updateAction, onComplete, retries));
    }

    /// <summary>
    /// Reports device and advertising identifiers to the server, sending only those that changed
    /// since the last successful report unless the account identity changed. Last-sent values live
    /// in PlayerPrefs under cids_sent plus a name, and are updated only after a successful reply.
    /// </summary>
    private IEnumerator DoUpdateDeviceIdentifiers(float delay, IdentifierAction updateAction, System.Action onComplete, int retries)
    {
        if (delay != 0)
        {
            yield return delay;
        }

        Dictionary<string, object> info = NativePlugin.Instance.SystemInfo;

        if (updateAction == IdentifierAction.SYNC_COMPLETE)
        {
            // Polls until the network layer reports a sync, yielding 0.5 to the update manager
            // each turn.
            while (!GAENetworkUtil.Inst.IsSynced)
            {
                yield return 0.5f;
            }
        }

        string CIDS_SENT_PREFIX = "cids_sent";
        string cids_sentAndroidID = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "AndroidID", string.Empty);
        string cids_sentGoogleADID = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "GoogleADID", string.Empty);
        string cids_sentAmazonADID = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "AmazonADID", string.Empty);
        string cids_sentFacebookID = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "FacebookID", string.Empty);
        string cids_sentDeviceID = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "DeviceID", string.Empty);
        string cids_sentSyntheticID = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "SyntheticID", string.Empty);
        string cids_sentGuestSeed = PlayerPrefs.GetString(CIDS_SENT_PREFIX + "GuestSeed", string.Empty);

        // Each identifier is null when the system info is null or lacks that key.
        string cids_androidID = (info != null && info.ContainsKey("androidId")) ? info["androidId"].ToString() : null;
        string cids_googleADID = (info != null && info.ContainsKey("googleAdId")) ? info["googleAdId"].ToString() : null;
        string cids_amazonADID = (info != null && info.ContainsKey("amazonAdId")) ? info["amazonAdId"].ToString() : null;
        string cids_syntheticID = string.Empty;
        string cids_guestSeed = GuestModeSeed;
        string cids_deviceID = PermanentStorage.Get(DEVICE_ID_KEY);
        string cids_facebookID = string.Empty;

        // With FB_LOGOUT the Facebook ID stays empty, which also counts as an account change
        // against a previously sent Facebook ID.
        if (updateAction == IdentifierAction.SYNC_COMPLETE)
        {
            PlayerData playerData = PlayerData.GetPlayerData();
            if (playerData == null)
            {
                TPL.Error("There is no player data. This should not happen.", TPL.Topic.NONE);
            }
            else if (!string.IsNullOrEmpty(playerData.facebookId))
            {
                cids_facebookID = playerData.facebookId;
            }
            else if (string.IsNullOrEmpty(cids_deviceID))
            {
                TPL.Error("Logged in user has no device or facebook ID?!", TPL.Topic.NONE);
            }
        }

        TripeaksAnalyticsV2.SendUIEvent("seed_mapping", cids_guestSeed, cids_androidID, cids_googleADID, cids_amazonADID, 0, 0, cids_deviceID, cids_facebookID, cids_syntheticID);

        RalteroApplication app = RalteroApplication.Instance;
        if (app != null && app.HasService(typeof(IRalteroConfiguration)) && app.RalteroConfiguration != null)
        {
            cids_syntheticID = app.RalteroConfiguration.GetConfigurationString("syntheticId", null);
        }

        // Any change of the account's own IDs means every identifier must be sent again.
        bool accountChanged = cids_sentFacebookID != cids_facebookID
            || cids_sentDeviceID != cids_deviceID
            || cids_sentGuestSeed != cids_guestSeed;

        // The escaped braces make each entry a JSON object; androidId with value a gives
        // {"identifierName":"androidId","identifierValue":"a"}.
        string identifierFormat = "{{\"identifierName\":\"{0}\",\"identifierValue\":\"{1}\"}}";
        List<string> identifiers = new List<string>();

        if (!string.IsNullOrEmpty(cids_androidID) && (cids_androidID != cids_sentAndroidID || accountChanged))
        {
            identifiers.Add(string.Format(identifierFormat, "androidId", cids_androidID));
        }

        if (!string.IsNullOrEmpty(cids_googleADID) && (cids_googleADID != cids_sentGoogleADID || accountChanged))
        {
            identifiers.Add(string.Format(identifierFormat, "googleAdId", cids_googleADID));
        }

        if (!string.IsNullOrEmpty(cids_amazonADID) && (cids_amazonADID != cids_sentAmazonADID || accountChanged))
        {
            identifiers.Add(string.Format(identifierFormat, "amazonAdId", cids_amazonADID));
        }

        if (!string.IsNullOrEmpty(cids_syntheticID) && (cids_syntheticID != cids_sentSyntheticID || accountChanged))
        {
            identifiers.Add(string.Format(identifierFormat, "syntheticId", cids_syntheticID));
        }

        // With nothing to send, the sequence ends here, without calling onComplete and without
        // updating the sent values.
        if (identifiers.Count == 0)
        {
            yield break;
        }

        string cids_ids = string.Join(",", identifiers.ToArray());

        TripeaksAnalyticsV2.SendUIEvent("device_id_mapping", cids_deviceID, cids_androidID, cids_googleADID, cids_amazonADID, 0, 0, cids_facebookID);

        // Fields are prepended, so loginId ends up first. Example: seed s, device d1, Facebook f
        // and one Android entry give
        // {"loginId":"f","deviceId":"d1","seed":"s","identifiers":[...]}.
        string payloadBody = string.Format("\"seed\":\"{0}\",\"identifiers\":[{1}]", cids_guestSeed, cids_ids);

        if (!string.IsNullOrEmpty(cids_deviceID))
        {
            payloadBody = "\"deviceId\":\"" + cids_deviceID + "\"," + payloadBody;
        }

        if (!string.IsNullOrEmpty(cids_facebookID))
        {
            payloadBody = "\"loginId\":\"" + cids_facebookID + "\"," + payloadBody;
        }

        string payload = "{" + payloadBody + "}";

        GAENetwork.Inst.NetworkRequest<string>("identifier/account", payload, delegate (BaseNetworkResponse response)
        {
            if (response == null)
            {
                TPL.Warn("PlayerNetwork.DoUpdateDeviceIdentifiers response is null. ", TPL.Topic.PLAYERDATA);
                HandleDeviceIdentifiersFailure(updateAction, onComplete, retries);
            }
            else if (response.success)
            {
                // Changed identifiers are recorded as sent; the three account IDs are always
                // recorded, so the next run compares against this account.
                if (!string.IsNullOrEmpty(cids_androidID) && cids_androidID != cids_sentAndroidID)
                {
                    PlayerPrefs.SetString(CIDS_SENT_PREFIX + "AndroidID", cids_androidID);
                }

                if (!string.IsNullOrEmpty(cids_googleADID) && cids_googleADID != cids_sentGoogleADID)
                {
                    PlayerPrefs.SetString(CIDS_SENT_PREFIX + "GoogleADID", cids_googleADID);
                }

                if (!string.IsNullOrEmpty(cids_amazonADID) && cids_amazonADID != cids_sentAmazonADID)
                {
                    PlayerPrefs.SetString(CIDS_SENT_PREFIX + "AmazonADID", cids_amazonADID);
                }

                if (!string.IsNullOrEmpty(cids_syntheticID) && cids_syntheticID != cids_sentSyntheticID)
                {
                    PlayerPrefs.SetString(CIDS_SENT_PREFIX + "SyntheticID", cids_syntheticID);
                }

                PlayerPrefs.SetString(CIDS_SENT_PREFIX + "FacebookID", cids_facebookID);
                PlayerPrefs.SetString(CIDS_SENT_PREFIX + "DeviceID", cids_deviceID);
                PlayerPrefs.SetString(CIDS_SENT_PREFIX + "GuestSeed", cids_guestSeed);

                if (onComplete != null)
                {
                    onComplete();
                }
            }
            else
            {
                Debug.LogError("Network Error: " + response.error);
                HandleDeviceIdentifiersFailure(updateAction, onComplete, retries);
            }
        }, payload);
    }

    /// <summary>
    /// Each failure retries after delay 5 with one fewer retry; once none remain, it logs and still
    /// calls onComplete, so the caller continues.
    /// </summary>
    private void HandleDeviceIdentifiersFailure(IdentifierAction updateAction, System.Action onComplete, int retries)
    {
        if (retries > 0)
        {
            UpdateDeviceIdentifiers(5, updateAction, onComplete, retries - 1);
        }
        else
        {
            TPL.Error("Gave up on sending device identifiers", TPL.Topic.NONE);
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }


    /// <summary>
    /// Keeps the native guest seed and its PlayerPrefs backup in step. With both empty, it fetches
    /// from the server asynchronously, and that path calls onComplete. A native seed that is empty
    /// is restored from a backup, and a native seed with no backup is backed up. When both are set,
    /// nothing changes, even if they differ.
    /// </summary>
    public void RecoverGuestModeSeed(float delay = 0, Delegates.Action onComplete = null)
    {
        string prefsBackupSeed = PlayerPrefs.GetString("recoveredGuestSeed", null);
        string currentSeed = GuestModeSeed;

        if (string.IsNullOrEmpty(currentSeed))
        {
            if (string.IsNullOrEmpty(prefsBackupSeed))
            {
                UpdateMgr.Inst.StartSequence(DoRecoverGuestModeSeed(delay, onComplete));
                return;
            }
            else
            {
                GuestModeSeed = prefsBackupSeed;
            }
        }
        else if (string.IsNullOrEmpty(prefsBackupSeed))
        {
            PlayerPrefs.SetString("recoveredGuestSeed", currentSeed);
        }

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Adds androidId, googleAdId and amazonAdId when the plugin reports them, plus platform=google
    /// whenever system info exists. Dictionary.Add throws on a key already present, so callers pass
    /// dictionaries without these keys. A missing plugin or missing info only sends an analytics
    /// event.
    /// </summary>
    private void appendAndroidIdentifiers(Dictionary<string, string> appendTo)
    {
        if (NativePlugin.Instance != null)
        {
            Dictionary<string, object> info = NativePlugin.Instance.SystemInfo;
            if (info != null)
            {
                string value = null;
                if (Facebook.Unity.Utilities.TryGetValue(info, "androidId", out value))
                {
                    appendTo.Add("androidId", value);
                }
                if (Facebook.Unity.Utilities.TryGetValue(info, "googleAdId", out value))
                {
                    appendTo.Add("googleAdId", value);
                }
                if (Facebook.Unity.Utilities.TryGetValue(info, "amazonAdId", out value))
                {
                    appendTo.Add("amazonAdId", value);
                }
                appendTo.Add("platform", "google");
            }
            else { 
                TripeaksAnalyticsV2.SendUIEvent("device_id_error", "append_android_identifiers", "systeminfo_null");
            }
        }
        else {  TripeaksAnalyticsV2.SendUIEvent("device_id_error", "append_android_identifiers", "nativeplugin_null"); }
    }

    /// <summary>
    /// Joins the pairs as key=value with &amp; between them, in the dictionary's enumeration order,
    /// using keys and values as given. An empty dictionary yields an empty string.
    /// </summary>
    private string buildQueryString(Dictionary<string, string> queryParams)
    {
        string result = string.Empty;
        bool first = true;
        foreach (var pair in queryParams)
        {
            if (first)
            {
                first = false;
            }
            else
            {
                result += "&";
            }

            result += pair.Key + "=" + pair.Value;
        }

        return result;
    }


    /// <summary>
    /// Shape of the Graph API reply; only id is read.
    /// </summary>
    private class RecoveredFacebookId
    {
        public string id;
    }

    /// <summary>
    /// Asks the server for the guest seed tied to this device's Android identifiers. A returned
    /// seed other than not_found is written to the native side and backed up, while not_found
    /// completes without storing anything. Invalid replies and failures retry through RetryGetSeed
    /// with no retry limit.
    /// </summary>
    private IEnumerator DoRecoverGuestModeSeed(float delay, Delegates.Action onComplete = null)
    {
        Dictionary<string, string> queryParams = new Dictionary<string, string>();

        yield return delay;

        string url = "identifier/seed?";

        appendAndroidIdentifiers(queryParams);

        // Only empty when the plugin or its system info is missing, since platform is added
        // whenever info exists.
        if (queryParams.Count == 0)
        {
            TripeaksAnalyticsV2.SendUIEvent("device_id_error", "recover_guest_mode_seed", "no_ids_to_send");
            RetryGetSeed(onComplete);
            yield break;
        }

        string query = buildQueryString(queryParams);
        url += query;

        PlayerData.Log("GET: " + url, 0);

        GAENetwork.Inst.NetworkRequest<GuestSeedModel>(url, null, delegate (BaseNetworkResponse response)
        {
            if (response.success)
            {
                GuestSeedModel retVal = (GuestSeedModel)response.response;

                if (retVal != null && retVal.seed != null)
                {
                    if (retVal.seed != "not_found")
                    {
                        GuestModeSeed = retVal.seed;
                        PlayerPrefs.SetString("recoveredGuestSeed", retVal.seed);
                    }

                    if (onComplete != null)
                        onComplete();

                    return;
                }
                TripeaksAnalyticsV2.SendUIEvent("device_id_error", "recover_guest_mode_seed", "invalid_response_will_retry");
            }
            else { 
                TripeaksAnalyticsV2.SendUIEvent("device_id_error", "recover_guest_mode_seed", response.error);
            } 
            

            // Reached both for invalid replies and for failures; for an invalid reply,
            // response.error may be empty.
            PlayerData.Log(string.Format("http error failed to get seed data with url: {0} response.error: {1}", url, response.error), 0);
            RetryGetSeed(onComplete);
        }, query);
    }

    /// <summary>
    /// Reply shape for the seed request; only seed is read here.
    /// </summary>
    private class GuestSeedModel
    {
        public string seed;
        public string identifierName;
        public string identifierValue;
    }

    /// <summary>
    /// Re-enters RecoverGuestModeSeed with a delay of 3, which fetches again only if the native
    /// seed and its backup are still empty.
    /// </summary>
    private void RetryGetSeed(Delegates.Action handler)
    {
        RecoverGuestModeSeed(3, handler);
    }
}
