/*
 * Plain data for a player profile, plus the stored level track type. PlayerModelLevelTrack holds a
 * track id and its base64 progress bits, with helpers to merge two progress strings and to find a
 * track in an array.
 */
using MiniJSON;


public class PlayerModel
{
    public string uuid;
    public string deviceId;
    public string facebookId;
    public string playerName;
    public string picId;
    public int nameChangeCount;
    public int thanksCount;
    public long tokenBalance;
    public long ralteroReferenceTokenBalance;
    public PlayerModelLevelTrack[] levelData;
    public long version;
    public string error;
    public string ralteroGuestId; //< special for Lucky Lanes
    public string gartaniaGuestId; //< special for Lucky Lanes
    public string created;
    public string updated;
    public bool redStarBoosterTutorial;
    public string leaderboardEventId;

    public PlayerAnalytics analytics;

    public void UpdateAnalytics()
    {
        if (analytics == null)
        {
            // Analytics are loaded from GamePrefs only when not yet set; they are then updated and
            // saved on every call.
            GamePrefs.Load(ref analytics);
        }

        analytics.Update();
        GamePrefs.Save(analytics, false);
    }

    public PlayerModelLevelTrack GetTrackById(int trackId)
    {
        // Unlike PlayerModelLevelTrack.GetTrack, this expects levelData and its entries to be
        // non-null; it returns the first matching id, or null.
        foreach (PlayerModelLevelTrack levelTrack in levelData)
        {
            if(levelTrack.trackId == trackId)
            {
                return levelTrack;
            }
        }

        return null;
    }
}

[System.Serializable]
public class PlayerModelLevelTrack : IStorable
{
    public int trackId;
    public string unlocked;

    object IStorable.Clone()
    {
        PlayerModelLevelTrack clone = (PlayerModelLevelTrack)this.MemberwiseClone();
        return clone;
    }

    /// <summary>
    /// Null on either side counts as empty. The bytes are ORed, so progress set on either side
    /// survives, and the result takes the longer length; for example, 11010000 merged with 00101000
    /// gives 11111000.
    /// </summary>
    public void MergeProgress(string yourUnlocked)
    {
        if (unlocked == null)
        {
            unlocked = string.Empty;
        }

        if (yourUnlocked == null)
        {
            yourUnlocked = string.Empty;
        }

        byte[] bytesMine = System.Convert.FromBase64String(unlocked);
        byte[] bytesYours = System.Convert.FromBase64String(yourUnlocked);

        byte[] bytesLong, bytesShort;
        // On equal length, the other side's bytes form the base.
        if (bytesMine.Length > bytesYours.Length)
        {
            bytesLong = bytesMine;
            bytesShort = bytesYours;
        }
        else
        {
            bytesLong = bytesYours;
            bytesShort = bytesMine;
        }

        for (int i = 0; i < bytesShort.Length; i++)
        {
            bytesLong[i] |= bytesShort[i];
        }

        unlocked = System.Convert.ToBase64String(bytesLong);
    }

    public static PlayerModelLevelTrack GetTrack(PlayerModelLevelTrack[] tracks, int trackId)
    {
        // A null array gives null, and null entries are skipped.
        if (tracks == null)
        {
            return null;
        }

        for (int i = 0; i < tracks.Length; i++)
        {
            PlayerModelLevelTrack track = tracks[i];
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
}
