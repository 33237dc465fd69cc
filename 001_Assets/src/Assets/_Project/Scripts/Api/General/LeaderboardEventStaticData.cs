/*
 * Describes one scheduled leaderboard event: its id, name, start and end strings in Pacific time,
 * level range, reward id and platform. The start and end strings are parsed on demand and cached
 * along with the string each came from, so a changed string is parsed again on the next access.
 * IsActive, IsOver and GetTimeRemaining compare those times with CurrentTime.Now(), and GetReward
 * resolves rewardId through LeaderboardEventStaticDB into the reward for a rank.
 */
using App.Utility;

[System.Serializable]
public class LeaderboardEventStaticData
{
    public enum LeaderboardEventScoreType
    {
        NUM_WINS,
        NUM_TOKENS_EARNED,
        STARS,
        INVALID,
    }

    public string eventId;
    [Comment("Friendly name for the event")]
    public string eventName;
    [Comments(
    new string[]
    {
        "Start time in local time PACIFIC (Casino Time)", 
        "Format: YYYY-MM-DD HH:MM:SS", 
        "e.g, 2018-12-25 23:59:59 "
    })]
    public string startTimeStr;
    [Comments(
    new string[]
    {
        "End time in local time PACIFIC (Casino Time)", 
        "Format: YYYY-MM-DD HH:MM:SS", 
        "e.g, 2018-12-25 23:59:59 "
    })]
    public string endTimeStr;
    /// <summary>
    /// Parsed times, not serialized; each is valid only while its parsed string below still equals
    /// the authored string.
    /// </summary>
    [System.NonSerialized]
    System.DateTime startDateTime;
    [System.NonSerialized]
    System.DateTime endDateTime;

    /// <summary>
    /// Records which string each cached DateTime was parsed from.
    /// </summary>
    [System.NonSerialized]
    string parsedStartTimeStr = string.Empty;
    [System.NonSerialized]
    string parsedEndTimeStr = string.Empty;

    [Comment("TrackId for now. If we have more events. this can be changed to levelID or something else.")]
    public int trackId;
    [Comments(
    new string[]
    {
        "minLevel to access this event", 
        "unlock level will be computed based on",
        "maxLevel - minLevel result."
    })]
    public int minLevel;
    [Comment("Max level this event can be unlocked.")]
    public int maxLevel;

    [Comments(
    new string[]
   {
        "Unused: This type tells you what player",
        "event score will be (i.e numWins, gameTokensEarned)",
        "",
        "NUM_WINS: Player score is total win number they",
        "have won in this event. If they win 100 games,",
        "they will have total 100",
        "",
        "NUM_TOKENS_EARNED: Player score is total token",
        "earned in this event. Counting up winning tokens",
        "and streak bonus and others. It does not include",
        "initial deal token or bonus. If they earned 100",
        "tokens in them, they will have total 100",
        "",
        "STARS: Player score is total stars earned in this event"
    })]
    public LeaderboardEventScoreType scoreType;

    [Comment("lookup id for rewards to give player for this event.")]
    public string rewardId;

    LeaderboardEventRewardData eventReward;

    //for build server only
    public string platform;

    //for external event generator
    [Comments(
    new string[]
   {
        "Automatically add / remove event time. Otherwise manually. WARNING automatically overwrites ALL SCHEDULED EVENTS",
        "ALL SCHEDULED EVENTS. DO NOT USE AUTOMATIC TIMING UNLESS YOU USE CASINO PACIFIC TIME.",
   })]
    public bool isAutoTest;
    [Comments(
    new string[]
   {
        "Ignores start and end time and does not schedule himself in auto generation of events."
   })]
    public bool deprecated;


    /// <summary>
    /// isAutoTest and deprecated keep their defaults in the copy, and the parse caches are not
    /// copied, so the copy parses its times on first use.
    /// </summary>
    public LeaderboardEventStaticData DeepCopy()
    {
        LeaderboardEventStaticData copy = new LeaderboardEventStaticData();
        copy.eventId = eventId;
        copy.eventName = eventName;
        copy.startTimeStr = startTimeStr;
        copy.endTimeStr = endTimeStr;
        copy.trackId = trackId;
        copy.minLevel = minLevel;
        copy.maxLevel = maxLevel;
        copy.scoreType = scoreType;
        copy.rewardId = rewardId;
        copy.platform = platform;

        return copy;
    }

    public System.DateTime GetStartDateTime()
    {
        if (parsedStartTimeStr != startTimeStr)
        {
            // Start and end are parsed with the same time zone and default time arguments.
            startDateTime = TimeUtils.GetDateTimeFromString(startTimeStr, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
            parsedStartTimeStr = startTimeStr;
        }

        return startDateTime;
    }
    public System.DateTime GetEndDateTime()
    {
        if (parsedEndTimeStr != endTimeStr)
        {
            endDateTime = TimeUtils.GetDateTimeFromString(endTimeStr, TimeUtils.DefaultTimeZone.Pacific, TimeUtils.DefaultTime.Min);
            parsedEndTimeStr = endTimeStr;
        }

        return endDateTime;
    }

    public System.TimeSpan GetTimeRemaining()
    {
        // Negative once the end time has passed.
        return GetEndDateTime() - CurrentTime.Now();
    }

    public bool IsActive()
    {
        System.DateTime now = CurrentTime.Now();
        System.DateTime startDateTime = GetStartDateTime();
        System.DateTime endDateTime = GetEndDateTime();

        // Start is inclusive and end is exclusive: at exactly the end time the event is neither
        // active nor over, since IsOver needs a negative remainder.
        return now >= startDateTime && now < endDateTime;
    }
    public bool IsOver()
    {
        return GetTimeRemaining().Ticks < 0;
    }
    public LeaderboardEventRewardData GetEventRewards()
    {
        return LeaderboardEventStaticDB.Inst.GetEventRewards(rewardId);
    }
    /// <summary>
    /// Logs an error and returns null when rewardId matches no reward table.
    /// </summary>
    public LeaderboardRewardData GetReward(int rank)
    {
        LeaderboardEventRewardData eventRewardData = GetEventRewards();
        if (eventRewardData == null)
        {
            UnityEngine.Debug.LogError("no leaderboard reward found by id: " + rewardId);
            return null;
        }

        return eventRewardData.GetReward(rank);
    }

}
