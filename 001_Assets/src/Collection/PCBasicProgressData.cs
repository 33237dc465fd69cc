/*
 * Definition and sync record for simple counter goals. Each definition names a task type and an
 * optional track, island and level filter. ReportProgress takes a task type and scans every basic
 * goal. It adds delta to the record of each goal whose task type matches and whose filter accepts
 * the current play position.
 */
using System;
using Facebook.Unity;

[Serializable]
public class PCBasicProgressData : CollectionGoalBaseData
{
    public PCGoalTaskType taskType;
    public int trackId;
    public int islandId;
    public int levelId;
    
    public PCBasicProgressData() { }

    public override Type GetSyncDataType()
    {
        return typeof(PCBasicProgressSyncData);
    }

    public bool ValidLocationData()
    {
        // A value of -1 in any field is a wildcard; otherwise the field must equal the current
        // track, island or level. Example: trackId -1, islandId 4 and levelId -1 pass on any level
        // of island 4 on any track.
        if ((trackId == -1 || (trackId == TriPeaks.trackId)))
            if ((islandId == -1 || (islandId == TriPeaks.Inst.GetCurrentIslandId())))
                if ((levelId == -1 || (levelId == TriPeaks.Inst.GetCurrentLevelId())))
                    return true;

        return false;
    }
}

public class PCBasicProgressSyncData : CollectionGoalSyncData
{
    public PCBasicProgressSyncData() { }
    public override Type GetStaticDataType() { return typeof(PCBasicProgressData); } 

    public static void ReportProgress(PCGoalTaskType taskType, int delta = 1)
    {
        var basicGoals = CollectionDataDB.Inst.GetGoalsOfType<PCBasicProgressData>();

        foreach (var goal in basicGoals)
        {
            if (goal.taskType == taskType && goal.ValidLocationData())
            {
                // This call uses the default flush, so each matching goal may write the store.
                var sd = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goal.id) as PCBasicProgressSyncData;

                if (sd != null)
                {
                    // Task types not listed here are ignored and add no progress.
                    switch (taskType)
                    {
                        case PCGoalTaskType.USE_WILD:
                        case PCGoalTaskType.USE_BOOSTER:
                        case PCGoalTaskType.PLAY_GAME:
                        case PCGoalTaskType.WIN_GAME:
                        case PCGoalTaskType.COMPLETE_DAILY_QUEST:
                        case PCGoalTaskType.COLLECT_POIS_TREASURE:
                        case PCGoalTaskType.INVITE_FRIEND:
                        case PCGoalTaskType.HELP_FRIEND:
                        case PCGoalTaskType.ASK_FOR_HELP:
                            sd.AddProgress(delta);
                            break;
                        case PCGoalTaskType.LOGIN_FACEBOOK:                        
                            // A Facebook login counts only when the SDK reports a session and the
                            // player data holds a non-empty Facebook id.
                            if (FB.IsLoggedIn && !string.IsNullOrEmpty(PlayerData.GetPlayerData().facebookId))
                                sd.AddProgress(delta);
                            break;
                    }
                }
            }
        }
    }
}
