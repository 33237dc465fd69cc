/*
 * A ScriptableObject asset, reached through the global Inst, that holds the event schedule, reward
 * tables and leaderboard switches. GetCurrentEvent picks the first active event that matches the
 * platform and the player's level. GetEventRewards serves reward tables from a dictionary rebuilt
 * whenever the rewards array is replaced, and GetEventById finds a scheduled event by its id.
 */
using System.Collections.Generic;

public class LeaderboardEventStaticDB : UnityEngine.ScriptableObject
{
    public LeaderboardEventStaticData[] events;
    public LeaderboardEventRewardData[] rewards;
    public bool leaderboardEnabled;
    public int leaderboardAvailableLevel;
    public bool leaderboardAnalyticsEnabled;

    public bool useAutoTestEvents = true; //enable for development testing purpose.

    public static LeaderboardEventStaticDB Inst
    {
        get
        {
            return TripeaksGlobals.Inst.leaderboardEventsDB;
        }
    }

    public LeaderboardEventStaticData GetCurrentEvent()
    {
        // Reads the flag from Inst rather than from this instance.
        if(!Inst.leaderboardEnabled)
        {
            return null;
        }

        // This is called in UIButton before Load() gets called.
        if (TriPeaks.savedData == null)
        {
            return null;
        }

        // The unlocked level of track 0 must be above leaderboardAvailableLevel, e.g. 10 needs at
        // least 11.
        int preferredLevel = TriPeaks.Inst.GetUnlockedLevel(0);

        if(preferredLevel < leaderboardAvailableLevel + 1)
        {
            return null;
        }

        // The first match in array order wins; an empty platform matches every platform.
        foreach (LeaderboardEventStaticData leaderboardEvent in events)
        {
            // for build only
            if (string.IsNullOrEmpty(leaderboardEvent.platform) || PlatformUtil.IsPlatform(leaderboardEvent.platform))
            {
                if (preferredLevel >= leaderboardEvent.minLevel
                    && preferredLevel <= leaderboardEvent.maxLevel
                    && leaderboardEvent.IsActive())
                {
                    return leaderboardEvent;
                }
            }
        }

        return null;
    }

    Dictionary<string, LeaderboardEventRewardData> rewardCache;
    LeaderboardEventRewardData[] rewardsRef;

    public LeaderboardEventRewardData GetEventRewards(string rewardId)
    {
        // Rebuilds only when the array reference changes, so edits in place to the same array are
        // not picked up; a duplicate rewardId makes Add throw.
        if(rewardCache == null || rewardsRef != rewards)
        {
            rewardCache = new Dictionary<string, LeaderboardEventRewardData>();
            foreach (LeaderboardEventRewardData eventReward in rewards)
            {
                rewardCache.Add(eventReward.rewardId, eventReward);
            }
            rewardsRef = rewards;
        }
        
        if (rewardCache.ContainsKey(rewardId))
        {
            return rewardCache[rewardId];
        }

        return null;
    }

    public LeaderboardEventStaticData GetEventById(string eventId)
    {
        if(events == null)
        {
            return null;
        }

        // Searches from the end, so with duplicate eventIds the last one wins.
        for(int i = events.Length - 1; i >= 0; --i)
        {
            var evt = events[i];
            if (evt.eventId == eventId)
            {
                return evt;
            }
        }
        return null;
    }
}
