/*
 * A goal met by finishing one level, or every level of an island when levelId is -1. CheckProgress
 * keeps the goals on the current track and island. It calls UpdateProgress when the current level
 * is the goal's level, or the island's last level for island-wide goals. UpdateProgress recounts
 * completed levels from saved level status and only ever raises the stored progress.
 */
using System;

[Serializable]
public class PCCompleteLevelsData : GoalStateBased
{
    public int trackId;
    public int islandId;
    public int levelId;

    public PCCompleteLevelsData() { }
    public override Type GetSyncDataType() { return typeof(PCCompleteLevelsSyncData); }

    public override string DescriptionText
    {
        // levelId is passed as the first format argument to the translated description.
        get { return string.Format(Text.Inst.TranslateIfContains(descStrId), levelId); }
    }

    public static void CheckProgress()
    {
        var levelCompleteGoals = CollectionDataDB.Inst.GetGoalsOfType<PCCompleteLevelsData>();

        foreach (var goal in levelCompleteGoals)
        {
            if (TriPeaks.trackId == goal.trackId && TriPeaks.Inst.GetCurrentIslandId() == goal.islandId)
            {
                var island = IslandManager.Inst.GetIslandInfo(goal.trackId, goal.islandId);
                // Island-wide goals are rechecked only while the current level equals the island's
                // endLevelNum.
                if (goal.levelId == TriPeaks.Inst.GetCurrentLevelId() || ((goal.levelId == -1) && (TriPeaks.Inst.GetCurrentLevelId() == island.endLevelNum)))
                    goal.UpdateProgress();
            }
        }
    }

    public override void UpdateProgress(bool shouldFlush = true)
    {
        var sd = CollectionSyncNamespace.Inst.GetOrCreateSyncData(id, shouldFlush);
        if (sd != null)
        {
            int num = 0;

            IslandManager.IslandInfo islandInfo = IslandManager.Inst.GetIslandInfo(trackId, islandId);

            if (levelId != -1)
            {
                if (IsLevelComplete(levelId))
                    num++;
            }
            else
            {
                // Counts levels from startLevelNum to endLevelNum inclusive that are both unlocked
                // and completed.
                for (int i = islandInfo.startLevelNum; i <= islandInfo.endLevelNum; i++)
                {
                    // NonSequential requires to use IsLevelUnlocked. Just checking IsLevelComplete is not sufficient.
                    if (islandInfo.IsLevelUnlocked(i) && IsLevelComplete(i))
                        num++;
                }
            }

            // Progress never decreases: a recount below Current leaves it unchanged. Example:
            // Current 5 and a recount of 7 add 2.
            if (num > sd.Current)
                sd.AddProgress(num - sd.Current, shouldFlush);
        }
    }
    
    private bool IsLevelComplete(int levelIdToCheck)
    {
        // Passes the level number as a string for both id arguments of the saved-status lookup.
        var lsd = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, levelIdToCheck.ToString(),
            levelIdToCheck.ToString());
        return lsd.completed;
    }
}

public class PCCompleteLevelsSyncData : CollectionGoalSyncData
{
    public PCCompleteLevelsSyncData() { }
    public override Type GetStaticDataType() { return typeof(PCCompleteLevelsData); }
}
