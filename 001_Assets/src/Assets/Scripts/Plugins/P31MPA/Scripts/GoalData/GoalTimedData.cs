/*
 * Limits location-gated goals by time: progress counts only if the base checks pass and the goal's
 * sync data is an unexpired GoalTimedSyncData.
 */
using UnityEngine;

public abstract class GoalTimedData : GoalDataExclusive
{
    public int                      timeLimitHours;
    public int                      timeLimitMinutes;

    protected override bool IncrementCriteriaMet(GoalSyncBaseData goalSD)
    {
        if (base.IncrementCriteriaMet(goalSD))
        {
            bool testTimer = false;
            GoalTimedSyncData timedSyncData = goalSD as GoalTimedSyncData;
            // Sync data of any other type never counts as progress.
            if (timedSyncData != null && timedSyncData.IsExpired() == false)
            {
                testTimer = true;
            }

            return testTimer;
        }
        return false;
    }
    
}
