/*
 * Keeps one player's saved state for a leaderboard event: score, rank, reward flag, red star
 * booster expiry, red star progress per track and a packed token history. Red star progress is
 * stored in levelData as one Base64 bit string per track, three bits per level, and is decoded on
 * demand into the RedStarsCache dictionaries. UpdateRedStars changes the cache and then re-encodes
 * the track through EncodeTrack, while SyncServerData merges server tracks and clears the cache so
 * that the next access decodes it again. AddTokenEvent decodes tokenHistory into 11-byte
 * TokenEvent records once, appends to them, and re-encodes the whole list on each call.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[System.Serializable]
public class LeaderboardEventPlayerData
{
    public string eventId;
    public long score;
    public long scoreDelta;
    /// <summary>
    /// Holds a DateTime tick count: the booster is active while this value is at or after
    /// CurrentTime.Now().Ticks.
    /// </summary>
    public long redStarBoosterTimeStamp;
    public int rank;
    public bool rewarded;
    public List<RedStarLevel> redStarLevels; //deprecated - for server migration only
    /// <summary>
    /// Entries per track, looked up with PlayerModelLevelTrack.GetTrack, whose unlocked string
    /// holds the Base64 red star bits that RedStarsCache decodes and EncodeTrack writes.
    /// </summary>
    public PlayerModelLevelTrack[] levelData;

    public bool pending;
    /// <summary>
    /// The eventId constructor sets this to true; it gates the level data merge and userId update
    /// in SyncServerData and picks the id source in GetPlayerId.
    /// </summary>
    public bool useGAE;
    /// <summary>
    /// Server playerId from the last sync; when a later sync brings a different non-empty id, local
    /// levelData is replaced rather than merged.
    /// </summary>
    public string userId;
    public int numGamesPlayed;

    public long tokensLost;
    public long tokensGained;
    public long tokensStart;
    public long eventSpent;

    /// <summary>
    /// Base64 of TokenEvent records laid end to end, 11 bytes each; CleanUp clears it once the
    /// reward has been given.
    /// </summary>
    public string tokenHistory;
    /// <summary>
    /// Incremented once per AddRedStarBoosterTime call.
    /// </summary>
    public int numRsbUsed;

    /// <summary>
    /// Leaves every field at its default, so useGAE is false here, unlike in the eventId
    /// constructor.
    /// </summary>
    public LeaderboardEventPlayerData()
    {
    }

    public LeaderboardEventPlayerData(string eventId)
    {
        this.eventId = eventId;
        score = 0;
        rank = 0;
        rewarded = false;
        useGAE = true;
    }

    [System.Serializable]
    public class RedStarLevel
    {
        public int trackId;
        public int levelId;
        public bool completion;
        public bool time;
        public bool streak;

        /// <summary>
        /// Accepts track ids from 0 to NUM_TRACKS - 1 and logs a warning for any other value.
        /// </summary>
        public static bool ValidateTrackId(int trackId)
        {
            if (trackId >= PlayfieldDataDB.NUM_TRACKS || trackId < 0)
            {
                UnityEngine.Debug.LogWarning("RedStar invalid trackId: " + trackId);
                return false;
            }
            return true;
        }
    }

    public enum TokenEventType
    {
        debug = 0,
        unknown = 1,
        entry = 2,
        more_cards = 3,
        undo = 4,
        tokens_purchased = 5,
        completion_bonus = 6,
        speed_bonus = 7,
        streak_bonus = 8,
        stock_bonus = 9,
        daily_bonus = 10,
        leaderboard_reward = 11,
        ad_video_rewards = 12,
        fb_rewards = 13,
        free_tokens = 14,
        TouristMap = 15,
        SunShine = 16,
        ShowNTell = 17,
        MoreTime = 18,
        MagicEye = 19,
        Hook = 20,
        DynamiteDiffuser = 21,
        WaveBreaker = 22,
        ASongOfIceAndFire = 23,
        world2_unlock = 24,
        starter_pack = 25,
        fb_rewards_invite = 26,
        poi_treasure = 27,
        username_change = 28,
        club_create = 29
    }

    /// <summary>
    /// One token change, serialized by ToBytes into 11 bytes: 1 for the type, 4 for the amount, 4
    /// for the timestamp and 2 for the packed track/level, each multi-byte value most significant
    /// byte first.
    /// </summary>
    public class TokenEvent
    {
        TokenEventType eventType;
        int amount;
        uint timestamp;
        ushort lvl;

        public TokenEvent()
        {

        }

        public TokenEvent(TokenEventType eventType, int amount, int track, int level)
        {
            this.eventType = eventType;
            this.amount = amount;
            // Whole seconds between CurrentTime.Now() and 1970-01-01, cut down to a uint.
            this.timestamp = (uint)((CurrentTime.Now()) - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
            // Packs track and level into one number, e.g. track 2, level 15 gives 20015; any
            // result above 65535 does not fit the ushort.
            this.lvl = (ushort)(track * 10000 + level);
        }

        public byte[] ToBytes()
        {
            byte[] array = new byte[1 + 4 + 4 + 2];
            // The type takes one byte; every TokenEventType value is below 256.
            array[0] = (byte)eventType;
            // Big-endian split, e.g. amount 300 gives bytes 00 00 01 2C.
            array[1] = (byte)(amount >> 24);
            array[2] = (byte)(amount >> 16);
            array[3] = (byte)(amount >> 8);
            array[4] = (byte)(amount);
            array[5] = (byte)(timestamp >> 24);
            array[6] = (byte)(timestamp >> 16);
            array[7] = (byte)(timestamp >> 8);
            array[8] = (byte)(timestamp);
            array[9] = (byte)(lvl >> 8);
            array[10] = (byte)(lvl);
            return array;
        }

        public static TokenEvent FromBytes(byte[] bytes)
        {
            TokenEvent ret = new TokenEvent();
            ret.eventType = (TokenEventType)bytes[0];
            // The byte at index 1 is promoted to int before the shift, so its top bit returns as
            // the sign bit and negative amounts survive the round trip (FF FF FF FB reads back as
            // -5).
            ret.amount = (bytes[1] << 24) | (bytes[2] << 16) | (bytes[3] << 8) | (bytes[4] & 0xFF);
            ret.timestamp = (uint)bytes[5] << 24 | (uint)bytes[6] << 16 | (uint)bytes[7] << 8 | ((uint)bytes[8] & 0xFF);
            ret.lvl = (ushort)(bytes[9] << 8 | (bytes[10] & 0xFF));
            return ret;
        }

        public override string ToString()
        {
            // Converts the stored seconds back to a date by adding them to 1970-01-01.
            return String.Format("{0} {1} {2} {3}", eventType, amount, new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(timestamp), lvl);
        }
    }

    /// <summary>
    /// Decoded copy of tokenHistory; it stays null until the first AddTokenEvent call, which
    /// PrintTokenEvents relies on.
    /// </summary>
    List<TokenEvent> tokenEvents;


    /// <summary>
    /// One dictionary per track, keyed by 1-based level id; null means it must be rebuilt on next
    /// access, which SyncServerData forces after a change.
    /// </summary>
    Dictionary<int, RedStarLevel>[] redStarsCache;
    private Dictionary<int, LeaderboardEventPlayerData.RedStarLevel>[] RedStarsCache
    {
        get
        {
            if (redStarsCache == null)
            {
                redStarsCache = new Dictionary<int, RedStarLevel>[PlayfieldDataDB.NUM_TRACKS];
                if (this.redStarLevels == null) // parse data from levelData if redStarLevels is null since it was migrated
                {
                    for (int t = 0; t < PlayfieldDataDB.NUM_TRACKS; t++)
                    {
                        this.redStarsCache[t] = new Dictionary<int, RedStarLevel>();

                        // A track missing from levelData keeps an empty dictionary.
                        PlayerModelLevelTrack track = PlayerModelLevelTrack.GetTrack(levelData, t);
                        if (track == null)
                        {
                            continue;
                        }

                        string encodedTrack = track.unlocked;
                        if (!string.IsNullOrEmpty(encodedTrack))
                        {
                            // Bits are read from the most significant bit of each byte down, in
                            // triples of completion, time and streak; index does not reset per
                            // byte, so a triple can span two bytes. E.g. a first byte 110 101 00
                            // gives level 1 completion and time, and level 2 completion and
                            // streak.
                            byte[] encodedData = Convert.FromBase64String(encodedTrack);

                            int levelId = 0;
                            int index = 0;
                            bool comp = false;
                            bool time = false;
                            bool streak = false;
                            for (int i = 0; i < encodedData.Length; ++i)
                            {
                                byte b = encodedData[i];
                                for (int bitIndex = 7; bitIndex >= 0; --bitIndex)
                                {
                                    bool setBit = ((b >> bitIndex) & 1) == 1;
                                    if (index == 0)
                                    {
                                        comp = setBit;
                                    }
                                    else if (index == 1)
                                    {
                                        time = setBit;
                                    }
                                    else if (index == 2)
                                    {
                                        streak = setBit;

                                        // Only levels whose completion bit is set are cached; a
                                        // triple with time or streak but no completion produces no
                                        // entry.
                                        if (comp)
                                        {
                                            RedStarLevel level = new RedStarLevel();
                                            level.trackId = t;
                                            // levelId is raised once per complete triple, so every
                                            // key added to a track is unique; an incomplete
                                            // trailing triple adds nothing.
                                            level.levelId = levelId + 1; //level Ids are 1-based
                                            level.completion = comp;
                                            level.time = time;
                                            level.streak = streak;
                                            this.redStarsCache[t].Add(level.levelId, level);
                                        }

                                        ++levelId;
                                    }

                                    index = (index + 1) % 3;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Legacy path: every track gets an empty dictionary before the list is sorted
                    // into them.
                    for (int t = 0; t < PlayfieldDataDB.NUM_TRACKS; t++)
                    {
                        this.redStarsCache[t] = new Dictionary<int, RedStarLevel>();
                    }

                    if (this.redStarLevels != null)
                    {
                        foreach (RedStarLevel level in this.redStarLevels)
                        {
                            if (!RedStarLevel.ValidateTrackId(level.trackId))
                            {
                                continue;
                            }
                            // A duplicate (trackId, levelId) pair in the list makes Dictionary.Add
                            // throw.
                            this.redStarsCache[level.trackId].Add(level.levelId, level);
                        }
                    }
                }
            }
            return this.redStarsCache;
        }
    }

    /// <summary>
    /// Returns null when no static event has this eventId.
    /// </summary>
    public LeaderboardEventStaticData GetEventData()
    {
        return LeaderboardEventStaticDB.Inst.GetEventById(eventId);
    }

    /// <summary>
    /// Awards each of the three stars only the first time it is earned: every new star counts 1, or
    /// rsbMultiplier while the booster is active. E.g. a fresh level with completion and time,
    /// multiplier 2 and an active booster returns 4. trackId is used as an array index here without
    /// ValidateTrackId.
    /// </summary>
    public int UpdateRedStars(int trackId, int levelId, bool completion, bool time, bool streak)
    {
        // Booster state is read once, so all stars of this call use the same rate.
        bool isRsbActive = IsRedStarBoosterActive();
        int starsGained = 0;
        var levels = RedStarsCache[trackId];
        RedStarLevel curLevel = null;

        // A new cache entry is added even when no star is gained; it is only written into
        // levelData when some star is gained.
        if(!levels.ContainsKey(levelId))
        {
            curLevel = new RedStarLevel();
            curLevel.trackId = trackId;
            curLevel.levelId = levelId;
            levels.Add(levelId, curLevel);
        }
        else
        {
            curLevel = levels[levelId];
        }

        if (!curLevel.completion)
        {
            if (completion)
            {
                curLevel.completion = true;
                if(isRsbActive)
                {
                    starsGained += TripeaksGlobals.Inst.redstarCfg.rsbMultiplier;
                }
                else
                {
                    ++starsGained;
                }

                // Sets the result screen flag for the matching star; the time and streak branches
                // set newRedStar2 and newRedStar3.
                TriPeaksResults.Inst.newRedStar1 = true;
            }
        }

        if (!curLevel.time)
        {
            if (time)
            {
                curLevel.time = true;
                if (isRsbActive)
                {
                    starsGained += TripeaksGlobals.Inst.redstarCfg.rsbMultiplier;
                }
                else
                {
                    ++starsGained;
                }

                TriPeaksResults.Inst.newRedStar2 = true;
            }
        }

        if (!curLevel.streak)
        {
            if (streak)
            {
                curLevel.streak = true;
                if (isRsbActive)
                {
                    starsGained += TripeaksGlobals.Inst.redstarCfg.rsbMultiplier;
                }
                else
                {
                    ++starsGained;
                }

                TriPeaksResults.Inst.newRedStar3 = true;
            }
        }

        //encode and update track
        if (starsGained > 0)
        {
            // Creates the track entry on the first star earned on a track that has none yet.
            PlayerModelLevelTrack track = PlayerModelLevelTrack.GetTrack(levelData, trackId);

            if (track == null)
            {
                track = new PlayerModelLevelTrack();
                track.trackId = trackId;
                AddTrack(track);
            }

            // EncodeTrack reads back from the cache via GetRedStarLevel, so the cache must be
            // updated before this line.
            track.unlocked = EncodeTrack(trackId);
        }

        return starsGained;
    }

    /// <summary>
    /// Returns null for an invalid track or a level with no cache entry.
    /// </summary>
    public RedStarLevel GetRedStarLevel(int trackId, int levelId)
    {
        if (!RedStarLevel.ValidateTrackId(trackId))
        {
            return null;
        }

        var levels = RedStarsCache[trackId];
        if (levels.ContainsKey(levelId))
        {
            return levels[levelId];
        }
        return null;
    }

    /// <summary>
    /// Returns null when the reward was already given, the score is 0 or the event no longer
    /// exists; rewarded is set only when a reward is found and applied for the current rank.
    /// </summary>
    public LeaderboardRewardData GiveReward()
    {
        if (rewarded || score == 0)
        {
            return null;
        }

        var eventData = GetEventData();

        if (eventData == null)
        {
            Debug.LogWarning(string.Format("eventId: {0} was removed?", eventId));
            return null;
        }

        LeaderboardRewardData reward = eventData.GetReward(rank);

        if (reward != null)
        {
            reward.ApplyReward();
            rewarded = true;
        }

        return reward;
    }

    /// <summary>
    /// Appends one entry through ArrayHelper.Add without checking for an existing entry with the
    /// same trackId.
    /// </summary>
    public void AddTrack(PlayerModelLevelTrack track)
    {
        if(levelData == null)
        {
            levelData = new PlayerModelLevelTrack[0];
        }
        ArrayHelper.Add(ref levelData, track);
    }

    /// <summary>
    /// Becomes negative once the booster has expired.
    /// </summary>
    public TimeSpan GetRedStarBoosterTimeRemaining()
    {
        return new System.TimeSpan(redStarBoosterTimeStamp - CurrentTime.Now().Ticks);
    }

    public bool IsRedStarBoosterActive()
    {
        // Inclusive: still active at the exact expiry tick.
        return (redStarBoosterTimeStamp >= CurrentTime.Now().Ticks);
    }

    /// <summary>
    /// While redStarLevels is set, the cache is built from that list, so EncodeTrack writes the
    /// legacy progress into new levelData entries; the list is nulled only after that, so later
    /// rebuilds read levelData.
    /// </summary>
    public void MigrateLevelData()
    {
        if(this.redStarLevels != null)
        {
            for (int t = 0; t < PlayfieldDataDB.NUM_TRACKS; t++)
            {
                string encodedTrack = EncodeTrack(t);

                PlayerModelLevelTrack model = new PlayerModelLevelTrack();
                model.trackId = t;
                model.unlocked = encodedTrack;
                AddTrack(model);
            }

            this.redStarLevels = null;
        }

        // CleanUp runs whether or not a migration happened.
        CleanUp();
    }

    /// <summary>
    /// Once rewarded, drops token history and both forms of red star data; a cache built after this
    /// sees empty tracks.
    /// </summary>
    public void CleanUp()
    {
        if (rewarded)
        {
            tokenHistory = null;
            redStarLevels = null;
            this.levelData = null;
        }
    }

    /// <summary>
    /// Should only be called during local -> GAE or GAE -> GAE
    /// </summary>
    public void AddTokenEvent(long tokenDiff, TokenEventType eventType, int track, int level)
    {
        // The stored history is decoded only on the first call; the Base64 data must hold whole
        // 11-byte records, since each pass of the loop reads 11 bytes.
        if (tokenEvents == null)
        {
            tokenEvents = new List<TokenEvent>();

            //get existing data
            if (!string.IsNullOrEmpty(tokenHistory))
            {
                byte[] eventBytes = Convert.FromBase64String(tokenHistory);
                for (int i = 0; i < eventBytes.Length; i += 11)
                {
                    tokenEvents.Add(TokenEvent.FromBytes(new byte[] { eventBytes[i], eventBytes[i + 1], eventBytes[i + 2], eventBytes[i + 3], eventBytes[i + 4], eventBytes[i + 5], eventBytes[i + 6], eventBytes[i + 7], eventBytes[i + 8], eventBytes[i + 9], eventBytes[i + 10] }));
                }
            }
        }

        // tokenDiff is narrowed from long to int.
        TokenEvent tokenEvent = new TokenEvent(eventType, (int)tokenDiff, track, level);
        tokenEvents.Add(tokenEvent);

        //re-encode token String
        List<byte> tokenHistoryPack = new List<byte>();

        // The whole list is serialized again on every call, so the cost grows with the length of
        // the history.
        foreach (TokenEvent te in tokenEvents)
        {
            tokenHistoryPack.AddRange(te.ToBytes());
        }

        tokenHistory = Convert.ToBase64String(tokenHistoryPack.ToArray());
    }

    /// <summary>
    /// Logs one TokenEvent.ToString line per decoded event.
    /// </summary>
    public void PrintTokenEvents()
    {
        string fullString = string.Empty;
        foreach (TokenEvent te in tokenEvents)
        {
            fullString = fullString + te + "\n";
        }
        Debug.Log(fullString);
    }

    /// <summary>
    /// Level count comes from the main playfield DB length for the main track or from the matching
    /// bonus track; an unknown track gives 0 levels, an empty byte array and so an empty Base64
    /// string.
    /// </summary>
    public string EncodeTrack(int trackId)
    {
        int maxLevels = 0;
        if(trackId == TriPeaks.MAIN_TRACK_ID)
        {
            maxLevels = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB.Length;
        }
        else
        {
            foreach(PlayfieldTrack track in TripeaksGlobals.Inst.playfieldDataDB.bonusTracks)
            {
                if(track.trackId == trackId)
                {
                    maxLevels = track.NumAvailableLevels; 
                }
            }
        }

        // Rounds bits up to whole bytes, e.g. 10 levels give 30 bits, which is 3 full bytes plus 6
        // bits, so 4 bytes.
        int totalBits = maxLevels * 3;
        int maxBytes = totalBits / 8;

        if(totalBits % 8 != 0)
        {
            ++maxBytes;
        }

        byte[] encodedData = new byte[maxBytes];

        // Levels without a cache entry leave their three bits at zero.
        for (int levelId = 1; levelId <= maxLevels; ++levelId)
        {
            RedStarLevel level = GetRedStarLevel(trackId, levelId);
            if(level == null)
            {
                continue;
            }

            for(int i = 0; i < 3; ++i)
            {
                bool setBit = false;

                if (i == 0)
                {
                    setBit = level.completion;
                }
                else if(i == 1)
                {
                    setBit = level.time;
                }
                else if (i == 2)
                {
                    setBit = level.streak;
                }

                if (setBit)
                {
                    //bit IndexStart
                    int bitIndex = (levelId - 1) * 3 + i;
                    // E.g. level 3's time bit: bitIndex (3-1)*3+1 = 7, byte 0, offset 7, mask
                    // 0x01.
                    int byteIndex = bitIndex / 8;
                    int offset = bitIndex % 8;

                    // Fills each byte from its most significant bit, the same order the
                    // RedStarsCache decoder reads.
                    encodedData[byteIndex] |= (byte)(1 << (7 - offset));
                }
            }
        }
        string retVal = Convert.ToBase64String(encodedData);
        return retVal;
    }

    /// <summary>
    /// Score, rank and booster expiry always take the server values; with useGAE, a different
    /// non-empty userId replaces levelData outright, otherwise server tracks are added or merged
    /// per track, and the cache is cleared whenever anything changed.
    /// </summary>
    public void SyncServerData(LeaderboardServerPlayer serverPlayer)
    {
        this.score = serverPlayer.eventPoints;

        //clear out scoreDelta as we are syncing data from server.
        scoreDelta = 0;

        this.rank = serverPlayer.rank;

        this.redStarBoosterTimeStamp = serverPlayer.redStarBoosterTimestamp;

        if (useGAE)
        {
            // An empty local userId counts as the same player, so the first sync merges instead of
            // replacing.
            if (!string.IsNullOrEmpty(this.userId) && this.userId != serverPlayer.playerId)
            {
                this.levelData = serverPlayer.levelData;
                this.redStarsCache = null;
            }
            else if (serverPlayer.levelData != null)
            {
                bool needInvalidate = false;

                for (int i = 0; i < serverPlayer.levelData.Length; ++i)
                {
                    if (serverPlayer.levelData[i] == null)
                    {
                        continue;
                    }

                    PlayerModelLevelTrack localTrackData = PlayerModelLevelTrack.GetTrack(this.levelData, serverPlayer.levelData[i].trackId);
                    if (localTrackData == null)
                    {
                        localTrackData = new PlayerModelLevelTrack();
                        localTrackData.trackId = serverPlayer.levelData[i].trackId;
                        localTrackData.unlocked = serverPlayer.levelData[i].unlocked;
                        AddTrack(localTrackData);
                        needInvalidate = true;
                    }
                    else if (localTrackData.unlocked != serverPlayer.levelData[i].unlocked)
                    {

                        // Only tracks whose strings differ are merged; tracks that exist only
                        // locally are left untouched.
                        localTrackData.MergeProgress(serverPlayer.levelData[i].unlocked);
                        needInvalidate = true;
                    }
                }

                if (needInvalidate)
                {
                    this.redStarsCache = null;
                }
            }

            this.userId = serverPlayer.playerId;
        }
    }

    /// <summary>
    /// Extends the booster by rsbDuration minutes, from the current expiry when still active or
    /// from now otherwise; e.g. 10 minutes left and a duration of 30 give 40. The state is saved
    /// locally before the score update is sent and saved again when the server replies with a
    /// non-null player.
    /// </summary>
    public void AddRedStarBoosterTime()
    {
        RedStarBoosterConfig config = TripeaksGlobals.Inst.redstarCfg;

        ++numRsbUsed;

        if(IsRedStarBoosterActive())
        {
            // TimeSpan(0, rsbDuration, 0) reads rsbDuration as minutes.
            redStarBoosterTimeStamp += new System.TimeSpan(0, config.rsbDuration, 0).Ticks;
        }
        else
        {
            DateTime now = CurrentTime.Now();

            redStarBoosterTimeStamp = now.AddMinutes(config.rsbDuration).Ticks;
        }

        LeaderboardEventPlayerDB.Save();

        LeaderboardNetwork.UpdateScore(eventId, this, delegate (LeaderboardServerPlayer serverPlayer)
        {
            if(serverPlayer != null)
            {
                LeaderboardEventPlayerDB.Save();
            }
        });
    }

    /// <summary>
    /// With useGAE returns the user id of the current PlayerData, otherwise the guest username.
    /// </summary>
    public string GetPlayerId()
    {
        if (useGAE)
        {
            PlayerData playerData = PlayerData.GetPlayerData();
            return playerData.userId;
        }
        return GuestUtil.GetGuestUsername();
    }
}
