/*
 * Holds the locally stored player profile as a lazily loaded static singleton, and keeps its coin
 * balance and level progress consistent across storage, the HUD and the game's saved level
 * statuses. Coin changes go through InternalChangeCoins. It adjusts clientCoinsPending, can
 * animate the HUD through a coroutine, and can flush the pending amount to the active user service
 * before saving and posting. Level progress exists in two forms: base64 strings of three bits per
 * level in levelData, which is what gets stored, and decoded PlayerLevelTrack objects cached in
 * playerLevelTracks. UpdateLevelProgress writes both forms, and SyncLocalLevelData rebuilds the
 * cache and pushes it into TriPeaks.savedData after SyncRemoteLevelData merges remote progress.
 */
using Raltero.Api;
using Ixviro.V1_1;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persisted through GamePrefs under the key returned by GetInfo.
/// </summary>
public class PlayerData : IStorable, IStorableRoot
{
    public string userId;
    public string playerName;
    public string picId;
    public int nameChangeCount;
    public int thanksCount;
    
    public string deviceId;
    public string facebookId;
    /// <summary>
    /// The shown balance is serverCoins plus both pending amounts, floored at zero in _GetCoins;
    /// coin changes made in this class only add to clientCoinsPending.
    /// </summary>
    public long serverCoins;
    public long clientCoinsPending;
    public long serverCoinsPending;
    /// <summary>
    /// Stored form of level progress: one entry per track id, each holding a base64 bit string; the
    /// decoded copy lives in playerLevelTracks.
    /// </summary>
    public PlayerModelLevelTrack[] levelData;
    public long version;

    public bool fbMsgGiven;
    /// <summary>
    /// Set once the track regrouping in LoadPlayerData has run on this data, so it is not repeated.
    /// </summary>
    public bool tracksFixed;
    public bool redStarBoosterTutorial;
    public String leaderboardEventId;
    public string created;

    /// <summary>
    /// Coroutine handle passed by ref to UpdateMgr.StartSequence for the HUD coin animation.
    /// </summary>
    private CoroutineHandle changeCoinsCoro;

    /// <summary>
    /// Total before the latest local change; DoChangeCoins animates from this value.
    /// </summary>
    private long prevCoins = 0;
    /// <summary>
    /// Total right after the latest local change; SyncRemoteCoins refreshes the HUD only when the
    /// current total differs from it.
    /// </summary>
    private long currentCoins = 0;
    /// <summary>
    /// While true, DoChangeCoins holds off its animation, for at most pauseCoinAnimTimeout seconds
    /// measured with Time.time.
    /// </summary>
    private bool pauseCoinAnim = false;

    /// <summary>
    /// Decoded level progress built from levelData by LoadTracks; null means not built yet, while
    /// an empty array means built with no tracks.
    /// </summary>
    PlayerLevelTrack[] playerLevelTracks;

    /// <summary>
    /// Singleton cache for GetPlayerData; it stays null when loading fails, so each later call
    /// tries to load again.
    /// </summary>
    private static PlayerData playerData;
    /// <summary>
    /// Keeps the load failure from being reported more than once per run.
    /// </summary>
    private static bool loggedFailedLoadPlayerData = false;

    private float pauseCoinAnimTimeout = 10;

    void IStorableRoot.GetInfo(out string key)
    {
        key = "TriPeaksPlayerDataV1";
    }

    object IStorable.Clone()
    {
        // MemberwiseClone shares the levelData array reference, so the clone is given its own
        // array from GamePrefs.CloneStorableArray.
        PlayerData clone = (PlayerData)this.MemberwiseClone();
        clone.levelData = GamePrefs.CloneStorableArray(levelData);
        return clone;
    }

    public static long GetCoins()
    {
        // Requires the shared instance to be loaded, since a null from GetPlayerData is
        // dereferenced directly.
        return GetPlayerData()._GetCoins();
    }

    private long _GetCoins()
    {
        // Pending amounts can be negative; for example, 100 server coins with -150 client pending
        // sums to -50, which is returned as 0.
        long totalCoin = serverCoins + serverCoinsPending + clientCoinsPending;
        return MathUtil.Max(totalCoin, 0);
    }

    public void PauseCoinAnim()
    {
        pauseCoinAnim = true;
    }

    public void ResumeCoinAnim()
    {
        pauseCoinAnim = false;
    }

    public void ChangeCoins(long delta, TokenAdjustInfo analyticInfo, bool flush = true, bool withAnim = true, bool withSFX = true)
    {
        // If delta is zero, InternalChangeCoins returns early, but the analytics event below is
        // still sent.
        InternalChangeCoins(delta, flush, withAnim, withSFX);
        TripeaksAnalyticsV2.SendTokenAdjustEvent(analyticInfo.action, delta, analyticInfo.customLevelSessionId,
            analyticInfo.value_varchar3, analyticInfo.benefitId, analyticInfo.benefitAmt);
    }

    public void ChangeCoins(long delta, TokenAdjustForLevelInfo analyticInfo, bool flush = true, bool withAnim = true, bool withSFX = true)
    {
        InternalChangeCoins(delta, flush, withAnim, withSFX);
        TripeaksAnalyticsV2.SendTokenAdjustEventForLevel(analyticInfo.action, delta, analyticInfo.levelTrack,
            analyticInfo.levelNumber, analyticInfo.value_varchar3, analyticInfo.benefitId, analyticInfo.benefitAmt);
    }

    /// <summary>
    /// Same as the overloads above, but sends no token-adjust analytics event.
    /// </summary>
    public void NO_ANALYTIC_ChangeCoins(long delta, bool flush = true, bool withAnim = true, bool withSFX = true) 
    {
        InternalChangeCoins(delta, flush, withAnim, withSFX);
    }

    /// <summary>
    /// Wraps source in a TokenAdjustInfo with default fields; animation and sound stay on.
    /// </summary>
    public void ChangeCoins(long delta, bool flush = true, string source = "misc") 
    {
        ChangeCoins(delta, new TokenAdjustInfo(source), flush);
    }

    public void AddCoin(long amount)
    {
        // Flushes, animates and reports under the default source.
        ChangeCoins(amount);
    }

    private void InternalChangeCoins(long delta, bool flush = true, bool withAnim = true, bool withSFX = true)
    {
        // A zero change is rejected before any state, leaderboard tally or HUD work happens.
        if (delta == 0)
        {
            Debug.LogWarning("ChangeCoins: 0");
            return;
        }

        // Tracks gross gains and losses separately for the current leaderboard event: +50 adds 50
        // to tokensGained, and -30 adds 30 to tokensLost.
        LeaderboardEventPlayerData tempData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
        if (tempData != null)
        {
            if (delta > 0)
            {
                tempData.tokensGained += delta;
            }
            else if (delta < 0)
            {
                tempData.tokensLost += -delta;
            }
        }


        // prevCoins must be read before the delta is applied, because DoChangeCoins animates from
        // it to the new total; currentCoins records the result for SyncRemoteCoins.
        prevCoins = _GetCoins();
        clientCoinsPending += delta;
        currentCoins = _GetCoins();

        if (withAnim)
        {
            UpdateMgr.Inst.StartSequence(ref changeCoinsCoro, null, DoChangeCoins(withSFX), SequenceType.Normal);
        }

        if (flush)
        {
            // With flush false, the change stays only in clientCoinsPending until FlushCoins or a
            // later flushing change runs.
            _FlushCoins();
        }
    }

    private IEnumerator DoChangeCoins(bool withSFX = true)
    {
        // Waits frame by frame while paused, up to pauseCoinAnimTimeout seconds, then clears the
        // flag whether it was resumed or timed out.
        if (pauseCoinAnim)
        {
            float start = Time.time;
            while (Time.time - start < pauseCoinAnimTimeout && pauseCoinAnim)
            {
                yield return null;
            }

            pauseCoinAnim = false;
        }

        // The end value is read now, after any pause, so changes made during the wait are included
        // in the animated total.
        long origTokensTotal = prevCoins;
        long newTokensTotal = GetCoins();
        long diff = newTokensTotal - origTokensTotal;
        
        // Decreases animate without sound.
        if (diff < 0)
        {
            withSFX = false;
        }

        // Interpolates over 0.75 seconds of frame time. When the change exceeds 10 either way,
        // intermediate values are cut to a multiple of 10; for example, going from 100 to 250
        // shows 170 at the halfway point (175 trimmed).
        for (float duration = 0.75f, t = 0f; t < duration; t += Time.deltaTime)
        {
            float p = t / duration;
            long displayTokensTotal = origTokensTotal + ((long)(diff * p));
            if(diff > 10 || diff < -10)
            {
                displayTokensTotal -= displayTokensTotal % 10;
            }
            RalteroHud.Inst.UpdateCoins(displayTokensTotal, withSFX);

            yield return null;
        }

        // The loop can end before p reaches 1, so the exact final total is set once more.
        RalteroHud.Inst.UpdateCoins(newTokensTotal, withSFX);
    }

    public static void FlushCoins()
    {
        GetPlayerData()._FlushCoins();
    }

    private void _FlushCoins()
    {
        // With nothing pending, the save and network post are skipped as well.
        if (clientCoinsPending == 0)
        {
            return;
        }

        // Without the application instance, the pending amount is only logged, but the data is
        // still saved and posted below.
        RalteroApplication app = RalteroApplication.Instance;
        
        if (app == null)
        {
            Debug.LogWarning("RalteroApplication is null when trying to flush coins: " + clientCoinsPending);
        }
        else
        {
            // Any exception from the user service is swallowed so the save and post still run; a
            // missing service or active user also skips the adjustment.
            try
            {
                IUserService svr = app.GetService<IUserService>();
                if(svr != null)
                {
                    IUser activeUser = svr.ActiveUser;
                    if(activeUser != null)
                    {
                        activeUser.AdjustTokenBalance(clientCoinsPending);
                    }
                }
            }
            catch { }
        }

        // Save writes the cached singleton; the player data is then posted through PlayerNetwork.
        Save();
        PlayerNetwork.Inst.Post(null);
    }

    public void SyncRemoteCoins()
    {
        // Refreshes the HUD only when the HUD exists and the total differs from the last locally
        // computed one; currentCoins itself is not updated here.
        long totalCoins = _GetCoins();
        if(totalCoins != currentCoins &&  RalteroHud.Inst)
        {
            RalteroHud.Inst.UpdateCoins(totalCoins);
        }
    }

    public bool SetUserId(string newUserId)
    {
        bool changed = false;

        // Only a switch away from a non-empty id counts as a change; setting the first id, or the
        // same id again, returns false.
        if (!string.IsNullOrEmpty(userId) && userId != newUserId)
        {
			changed = true;

			// Once a sync has completed, switching accounts shows an alert whose OK restarts the
			// app; before that, the new user is simply adopted.
			if( GAENetworkUtil.Inst.SyncedPlayerOnce )
			{
	            GenericDialog.Inst.Alert("existing_account", "game_will_restart", "ok", delegate()
	                {
	                    TriPeaks.RestartApp();
	                });
			}
			else
			{
				Log("new user is being loaded on boot");
			}
		}

        // The new id is applied at once, even when an alert and restart are pending.
        userId = newUserId;
        GameEnvironment.SetCustomUserName(userId);
        RalteroCrittercismService.SetUsernameStatic(userId);

        return changed;
    }

    private void LoadTracks()
    {
        // Runs only when the cache is null; SyncLocalLevelData clears the cache first to force a
        // rebuild.
        if (playerLevelTracks == null)
        {
            // Set before the null check, so an absent levelData still leaves an empty, non-null
            // cache and GetTrack does not reload on each call.
            playerLevelTracks = new PlayerLevelTrack[0];

            if (levelData == null)
            {
                return;
            }

            for (int i = 0; i < levelData.Length; i++)
            {
                PlayerModelLevelTrack levelTrack = levelData[i];
                if (levelTrack == null)
                {
                    continue;
                }

                PlayerLevelTrack track = new PlayerLevelTrack();
                track.trackId = levelTrack.trackId;
                AddTrack(track);

                string unlocked = levelTrack.unlocked;
                if (!string.IsNullOrEmpty(unlocked))
                {
                    // Bits are read most significant first, in groups of three per level:
                    // complete, speed, streak. A level is added only when its third bit is read.
                    // Padding can form extra whole triples: 3 levels take 9 bits in 2 bytes, and
                    // those 16 bits decode as 5 levels, the last two with all flags false.
                    byte[] bytes = System.Convert.FromBase64String(unlocked);
                    int levelIdx = 0;
                    int bitIdx = 0;

                    bool complete = false;
                    bool speed = false;
                    bool streak = false;
                    for (int b = 0; b < bytes.Length; b++)
                    {
                        byte aByte = bytes[b];
                        for (int i2 = 7; i2 >= 0; i2--)
                        {
                            bool bit = ((aByte >> i2) & 1) == 1;
                            if (bitIdx == 0)
                            {
                                complete = bit;
                            }
                            else if (bitIdx == 1)
                            {
                                speed = bit;
                            }
                            else if (bitIdx == 2)
                            {
                                streak = bit;
                                // Non-additive so the stored bits are copied exactly; levels
                                // arrive in order, so each index is the next one to append.
                                track.UpdateLevelProgress(levelIdx, complete, speed, streak, false);
                                levelIdx++;
                            }

                            bitIdx = (bitIdx + 1) % 3;
                        }
                    }
                }
            }
        }
    }

    private PlayerLevelTrack GetTrack(int trackId)
    {
        if (playerLevelTracks == null)
        {
            LoadTracks();
        }

        // Linear search; returns null when no track has this id.
        foreach (PlayerLevelTrack track in playerLevelTracks)
        {
            if (track == null)
            {
                continue;
            }
            if (track.trackId == trackId)
            {
                return track;
            }
        }

        return null;
    }

    public void UpdateLevelProgress(int trackId, int levelIdx, bool star1, bool star2, bool star3, bool additive = true)
    {
        // Creates the decoded track when missing, so progress for a new track id can be recorded.
        PlayerLevelTrack track = GetTrack(trackId);
        if (track == null)
        {
            track = new PlayerLevelTrack();
            track.trackId = trackId;
            AddTrack(track);
        }

        // Levels must be filled in order: PlayerLevelTrack logs and ignores an index past the end,
        // though the encoding below still runs.
        track.UpdateLevelProgress(levelIdx, star1, star2, star3, additive);

        // Re-encodes the whole track and mirrors it into levelData, adding a stored entry if
        // needed, so the stored form stays in step with the decoded one.
        string encoded = track.Encode();
        PlayerModelLevelTrack modelTrack = PlayerModelLevelTrack.GetTrack(levelData, trackId);
        if (modelTrack == null)
        {
            modelTrack = new PlayerModelLevelTrack();
            modelTrack.trackId = trackId;
            if(levelData == null)
            {
                levelData = new PlayerModelLevelTrack[0];
            }
            ArrayHelper.Add(ref levelData, modelTrack);
        }

        modelTrack.unlocked = encoded;
    }

    public PlayerLevelData GetLevelData(int trackId, int levelIdx)
    {
        // Null when the track or level index is unknown; the sync loops rely on this to stop at
        // the end of a track.
        PlayerLevelTrack track = GetTrack(trackId);
        if (track == null)
        {
            return null;
        }
        return track.GetLevelData(levelIdx);
    }

    private void AddTrack(PlayerLevelTrack track)
    {
        if (playerLevelTracks == null)
        {
            playerLevelTracks = new PlayerLevelTrack[0];
        }
        ArrayHelper.Add(ref playerLevelTracks, track);
    }

    public override string ToString()
    {
        string levelStr = MiniJSON.Json.Serialize(levelData);

        return string.Format("userId:{0} deviceId:{1} facebookId:{2} serverCoins:{3} " +
            "clientCoinsPending:{4} serverCoinsPending:{5} levelStr:{6} " +
            "playerName:{7} playerPicId:{8}", 
                    userId,    deviceId,    facebookId, serverCoins,
                    clientCoinsPending, serverCoinsPending, levelStr,
                    playerName, picId);
    }

    public static PlayerData GetPlayerData()
    {
        // Lazy load; the result can still be null when GamePrefs cannot load the data.
        if (playerData == null)
        {
            LoadPlayerData();
        }
        
        return playerData;
    }

    private static void LoadPlayerData()
    {
        // GamePrefs.Load fills the static field by ref; a null afterwards is treated as a failed
        // load.
        GamePrefs.Load(ref playerData);
        
        if (playerData == null)
        {
            if (!loggedFailedLoadPlayerData)
            {
                loggedFailedLoadPlayerData = true;
                TPL.Error("player data could not be loaded!!!", TPL.Topic.PLAYERDATA, new Exception("GamePrefs.Load(ref playerData) failed!"));
            }
        }             
        else
        {
            if (!playerData.tracksFixed)
            {
                // Ad-hoc fix of ill-grouped track data from older versions,
                // this is because we don't have local data version stamp,
                // and there is no way to differentiate local data locked
                // into the old way or the new way

                if (playerData.levelData != null && playerData.levelData.Length > 1)
                {
                    // When the second stored entry carries a track id above 1 and its bit string
                    // is longer than four bytes, or exactly four bytes with either of the two
                    // lowest bits of the fourth byte set, it is relabelled as track 1.
                    PlayerModelLevelTrack trackOne = playerData.levelData[1];
                    if (trackOne != null && trackOne.trackId > 1 && !string.IsNullOrEmpty(trackOne.unlocked))
                    {
                        byte[] bytes = System.Convert.FromBase64String(trackOne.unlocked);
                        if (bytes != null)
                        {
                            if (bytes.Length > 4 || (bytes.Length == 4 && (bytes[3] & 0x3) != 0))
                            {
                                trackOne.trackId = 1;
                            }
                        }
                    }

                    // With more than two entries, the first two are kept. For each track id from 2
                    // up to NUM_TRACKS - 1, only the entry with the longest bit string is kept,
                    // and all other entries are dropped.
                    if (playerData.levelData.Length > 2)
                    {
                        PlayerModelLevelTrack[] newArray = new PlayerModelLevelTrack[2] { playerData.levelData[0], playerData.levelData[1] };
                        for (int i = 2; i < PlayfieldDataDB.NUM_TRACKS; i++)
                        {
                            PlayerModelLevelTrack highestTrack = GetHighestTrack(i);
                            if (highestTrack != null)
                            {
                                ArrayHelper.Add(ref newArray, highestTrack);
                            }
                        }
                        playerData.levelData = newArray;
                    }
                }

                // Set even when nothing was changed, so this runs once; the flag reaches storage
                // with the next Save.
                playerData.tracksFixed = true;
            }

            // Registers the loaded user id with GameEnvironment, as SetUserId does.
            GameEnvironment.SetCustomUserName(playerData.userId);
        }
    }

    public int GetDaysSinceInstall()
    {
        // Returns -1 when created is missing or cannot be parsed.
        if (string.IsNullOrEmpty(created))
        {
            return -1;
        }

        DateTime createdDT;
        if (DateTime.TryParse(created, out createdDT))
        {
            // The parsed time is converted to universal time before being compared with
            // CurrentTime.Now().
            createdDT = TimeUtils.ConvertToUniversalTime(createdDT, TimeUtils.DefaultTimeZone.Local, TimeUtils.DefaultTime.Min);
        }
        else
        {
            return -1;
        }

        DateTime now = CurrentTime.Now();
        TimeSpan ago = now - createdDT;

        // Counts whole days, truncated, so 36 hours ago gives 1; a creation time in the future
        // gives 0.
        return Mathf.Max((int)ago.TotalDays, 0);
    }

    /// <summary>
    /// Reads the static cached data, so it needs playerData to be loaded, as it is during
    /// LoadPlayerData.
    /// </summary>
    private static PlayerModelLevelTrack GetHighestTrack(int trackId)
    {
        PlayerModelLevelTrack highestTrack = null;
        foreach (PlayerModelLevelTrack track in playerData.levelData)
        {
            if (track != null && track.trackId == trackId)
            {
                if (highestTrack == null)
                {
                    highestTrack = track;
                }
                else
                {
                    // A longer base64 string means more levels recorded; on equal length, the
                    // first match is kept.
                    if (track.unlocked.Length > highestTrack.unlocked.Length)
                    {
                        highestTrack = track;
                    }
                }
            }
        }

        return highestTrack;
    }

    /// <summary>
    /// Sorts trackSearchList in place, checks ids from largest to smallest, and returns the first
    /// stored track matching the largest id present. For example, ids [3, 1, 2] with stored tracks
    /// 1 and 2 returns track 2. Returns null when either argument is null or nothing matches.
    /// </summary>
    public static PlayerModelLevelTrack GetHighestTrack(PlayerModelLevelTrack[] levelTracks, List<int> trackSearchList)
    {
        PlayerModelLevelTrack highestNonZeroTokenTrack = null;

        if (levelTracks != null && trackSearchList != null)
        {
            // get the list of tracks, count down from the end to the beginning, comparing track IDs. When we find a match return that track
            trackSearchList.Sort();
            for (int i = trackSearchList.Count - 1; i >= 0; i--)
            {
                foreach (PlayerModelLevelTrack levelTrack in levelTracks)
                {
                    if (levelTrack.trackId == trackSearchList[i])
                    {
                        return levelTrack;
                    }
                }
            }
        }
        return highestNonZeroTokenTrack;
    }

    public static int GetLongestLevel(PlayerModelLevelTrack track)
    {
        // A null track gives 1. Otherwise the result is one plus the number of set bits at
        // positions divisible by three, capped at the track's playfield count; a track with zero
        // playfields gives 1.
        int result = 1;
        int maxLevel = int.MaxValue;

        if (track != null)
        {
            byte[] bytes = System.Convert.FromBase64String(track.unlocked);
            BitArray bits = new BitArray(bytes);

            for(int i = 0; i < bits.Length - 1; ++i)
            {
                if(i % 3 == 0) // test the COMPLETED bit on each level
                {
                    if(bits.Get(i) == true)
                    {
                        ++result;
                    }    
                }
            }

            PlayfieldTrack playfieldTrack = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(track.trackId);
            if(playfieldTrack != null)
            {
                maxLevel = playfieldTrack.playfieldDatas.Length;
            }
        }
        
        if(maxLevel == 0)
        {
            return 1;
        }

        return Math.Min(maxLevel, result);
    }

    public static int GetHighestLevel(string encoded)
    {
        // Counts levels whose complete bit is set, reading triples as LoadTracks does; a level
        // counts only once its third bit is read, so "0A==" (one byte 11010000) gives 2. Empty
        // input gives 0.
        int result = 0;
        if (!string.IsNullOrEmpty(encoded))
        {
            byte[] bytes = System.Convert.FromBase64String(encoded);

            int bitIdx = 0;
            
            bool complete = false;
            for(int b = 0; b < bytes.Length; ++b)
            {
                byte aByte = bytes[b];

                for(int i2 = 7; i2 >= 0; --i2)
                {
                    bool bit = ((aByte >> i2) & 0x01) == 1;

                    if (bitIdx == 0)
                    {
                        complete = bit;
                    }
                    else if (bitIdx == 2 && complete)
                    {
                        ++result;
                    }

                    bitIdx = (bitIdx + 1) % 3;
                }
            }
        }

        return result;
    }

    public static int GetStarCount(PlayerModelLevelTrack track)
    {
        // Counts every set bit, so each complete, speed or streak flag is one star; one byte
        // 11010000 gives 3, and a null track gives 0.
        int count = 0;

        if (track != null)
        {
            byte[] bytes = System.Convert.FromBase64String(track.unlocked); 
            BitArray bits = new BitArray(bytes);

            for (int b = 0; b < bits.Length; ++b)
            {
                if(bits[b] == true)
                {
                    ++count;
                }
            }
        }

        return count;
    }

    public static void ClearCache()
    {
        // The next GetPlayerData call reloads from storage.
        playerData = null;
    }

    public static void Save()
    {
        // Writes the cached singleton, not necessarily the instance a caller holds.
        GamePrefs.Save(playerData);
    }

    public void SyncLevelDataToPlayerData()
    {
        Log("SyncLevelDataToPlayerData");
        // Works on the shared instance rather than on this.
        PlayerData playerdata = PlayerData.GetPlayerData();

        for (int trackIdx = 0; trackIdx < PlayfieldDataDB.NUM_TRACKS; trackIdx++)
        {
            // For each track, copies saved level statuses from level 1 upward and stops at the
            // first missing or incomplete one; level numbers are 1-based, while level indexes are
            // 0-based.
            for (int levelNumber = 1; ; levelNumber++)
            {
                TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetExistingLevelStatus(trackIdx, levelNumber);
                if (levelStatus == null)
                {
                    break;
                }

                if (levelStatus.completed == false)
                {
                    break;
                }

                // Non-additive, so the flags are set exactly as the saved status has them.
                playerdata.UpdateLevelProgress(trackIdx, levelNumber - 1, levelStatus.completed, levelStatus.speeded, levelStatus.streaked, false);
            }
        }
    }

    public void SyncRemoteLevelData(PlayerModelLevelTrack[] remoteLevelTracks, bool isNewPlayer)
    {
        Log("SyncRemoteLevelData.isNewPlayer: " + isNewPlayer);

        // A new player takes the remote tracks as they are, null included, and the saved statuses
        // are rebuilt from them.
        if (isNewPlayer)
        {
            levelData = remoteLevelTracks;
            SyncLocalLevelData(); 
        }
        else
        {
            if (remoteLevelTracks == null)
            {
                return;
            }

            bool needFixLevelData = false;
            foreach (PlayerModelLevelTrack remoteLevelTrack in remoteLevelTracks)
            {
                if (remoteLevelTrack == null)
                {
                    continue;
                }

                // Each remote track is either added as a new entry or OR-merged into the local
                // one, so merging never clears progress held on either side.
                PlayerModelLevelTrack levelTrack = PlayerModelLevelTrack.GetTrack(levelData, remoteLevelTrack.trackId);
                if (levelTrack == null)
                {
                    PlayerModelLevelTrack newTrack = new PlayerModelLevelTrack();
                    newTrack.trackId = remoteLevelTrack.trackId;
                    newTrack.unlocked = remoteLevelTrack.unlocked;
                    if(levelData == null)
                    {
                        levelData = new PlayerModelLevelTrack[0];
                    }
                    ArrayHelper.Add(ref levelData, newTrack);
                    needFixLevelData = true;
                }
                else
                {
                    if (levelTrack.unlocked != remoteLevelTrack.unlocked)
                    {
                        levelTrack.MergeProgress(remoteLevelTrack.unlocked);
                        needFixLevelData = true;
                    }
                }
            }

            // When no merge changed anything, the saved level statuses are still compared with the
            // decoded progress, and any mismatch triggers a rebuild; the break ends only the
            // current track's scan.
            if (!needFixLevelData)
            {
                for (int worldIdx = 0; worldIdx < PlayfieldDataDB.NUM_TRACKS; worldIdx++)
                {
                    for (int levelIdx = 0; ; levelIdx++)
                    {
                        PlayerLevelData playerLevelData = GetLevelData(worldIdx, levelIdx);
                        if (playerLevelData == null || playerLevelData.complete == false)
                        {
                            break;
                        }
                        
                        string levelNumberStr = (levelIdx + 1).ToString();
                        TriPeaks.LevelStatusData statusData = TriPeaks.savedData.GetOrCreateLevelStatus(worldIdx, levelNumberStr, levelNumberStr);
                        if (playerLevelData.complete != statusData.completed ||
                            playerLevelData.speed != statusData.speeded ||
                            playerLevelData.streak != statusData.streaked)
                        {
                            TPL.Warn("detect discrepancy btw LevelStatusData and PlayerLevelData at level: " + levelNumberStr, TPL.Topic.PLAYERDATA);
                            needFixLevelData = true;
                            break;
                        }
                    }
                }
            }

            // SyncLocalLevelData rebuilds the decoded cache, so the merged levelData is what
            // reaches the saved statuses.
            if (needFixLevelData)
            {
                SyncLocalLevelData();
            }
        }
    }

    public void SyncLocalLevelData()
    {
        Log("PlayerData.SyncLocalLevelData");
        // Forces LoadTracks to decode levelData afresh.
        playerLevelTracks = null;

        LoadTracks();

        for (int trackId = 0; trackId < PlayfieldDataDB.NUM_TRACKS; trackId++)
        {
            // levelIdx carries over from the first loop into the second, so clearing starts at the
            // first level that is not complete in the decoded progress.
            int levelIdx = 0;

            // set all level unlocked statuses
            while (true)
            {
                PlayerLevelData playerLevelData = GetLevelData(trackId, levelIdx);
                if (playerLevelData == null || playerLevelData.complete == false)
                {
                    break;
                }

                string levelNumberStr = (levelIdx + 1).ToString();
                TriPeaks.LevelStatusData levelStatusData = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, levelNumberStr, levelNumberStr);
                levelStatusData.completed = playerLevelData.complete;
                levelStatusData.speeded = playerLevelData.speed;
                levelStatusData.streaked = playerLevelData.streak;
                // Copied levels are marked as having already shown their unlock animation.
                levelStatusData.unlockedAnimationPlayed = true;

                // The first level of track 0 has timesPlayed set to 1 when it is complete.
                if (trackId == 0 && levelStatusData.levelID == "1" && levelStatusData.completed == true)
                {
                    levelStatusData.timesPlayed = 1;
                }

                levelIdx++;
            }

            // clear all level unlocked statuses
            while (true)
            {
                // Saved statuses still marked complete beyond that point are reset; for example,
                // decoded progress with 3 complete levels and 5 complete saved levels clears
                // levels 4 and 5.
                TriPeaks.LevelStatusData levelStatusData = TriPeaks.savedData.GetExistingLevelStatus(trackId, levelIdx + 1);
                if (levelStatusData == null)
                {
                    break;
                }

                if (levelStatusData.completed == false)
                {
                    break;
                }

                Log(string.Format("removing trackId: {0} levelIdx: {1}", trackId, levelIdx));
                levelStatusData.completed = false;
                levelStatusData.speeded = false;
                levelStatusData.streaked = false;
                levelStatusData.unlockedAnimationPlayed = false;

                levelIdx++;
            }
        }
    }

    public void ClearData()
    {
        // Resets profile, coin and track state; userId, fbMsgGiven, tracksFixed and the coin
        // animation fields are left as they are.
        deviceId = null;
        facebookId = null;
        serverCoins = 0;
        clientCoinsPending = 0;
        serverCoinsPending = 0;
        levelData = null;
        playerLevelTracks = null;
        leaderboardEventId = null;
        version = 0;
        redStarBoosterTutorial = false;

        playerName = null;
        picId = null;
        nameChangeCount = 0;
        thanksCount = 0;
        created = null;
    }

    /// <summary>
    /// The body is empty, so every Log call in these files does nothing.
    /// </summary>
    public static void Log(string msg, int type = 0)
    {
    }

    /// <summary>
    /// Shared analytics fields; the constructor stores source as action.
    /// </summary>
    public abstract class TokenAnalyticInfo
    {
        public string action;
        public string value_varchar3;
        public string benefitId;
        public int benefitAmt;

        protected TokenAnalyticInfo(string source, string value_varchar3 = "",
            string benefitId = "", int benefitAmt = 0)
        {
            this.action = source;
            this.value_varchar3 = value_varchar3;
            this.benefitId = benefitId;
            this.benefitAmt = benefitAmt;
        }
    }

    /// <summary>
    /// Used with the ChangeCoins overload that sends a plain token-adjust event; it adds a custom
    /// level session id.
    /// </summary>
    public class TokenAdjustInfo : TokenAnalyticInfo
    {
        public string customLevelSessionId;

        public TokenAdjustInfo(string source, string customLevelSessionId = "",
            string value_varchar3 = "", string benefitId = "", int benefitAmt = 0)
            : base(source, value_varchar3, benefitId, benefitAmt) 
        {
            this.customLevelSessionId = customLevelSessionId;
        }
    }

    /// <summary>
    /// Used with the level ChangeCoins overload; track and level default to -1.
    /// </summary>
    public class TokenAdjustForLevelInfo : TokenAnalyticInfo
    {
        public int levelTrack;
        public int levelNumber;

        public TokenAdjustForLevelInfo(string source, int levelTrack = -1,
            int levelNumber = -1, string value_varchar3 = "", string benefitId = "",
            int benefitAmt = 0) : base(source, value_varchar3, benefitId, benefitAmt)
        {
            this.levelTrack = levelTrack;
            this.levelNumber = levelNumber;
        }
    }
}
