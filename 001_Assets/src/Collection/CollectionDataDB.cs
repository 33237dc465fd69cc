/*
 * A ScriptableObject holding the authored collection and goal definitions, reached through the
 * instance stored on TripeaksGlobals. Goal definitions sit in one array per kind. GetAllGoals
 * joins these arrays in a fixed order, and the id lookup and type filtering scan that joined list
 * on every call. Collection lookups by position count only entries whose IsAvailable returns true,
 * so GetCollectionData and GetCollectionDataIndex share the same visible numbering. A separate
 * check compares the latest main-track level against a configured threshold.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionDataDB : ScriptableObject
{
    public bool PORTRAIT_COLLECTION_ENABLED = false;
    public int PORTRAIT_COLLECTION_NOTIFY_LEVEL = 12;

    /// <summary>
    /// Reads the instance held by TripeaksGlobals.Inst rather than loading the asset itself.
    /// </summary>
    public static CollectionDataDB Inst { get { return TripeaksGlobals.Inst.collectionDb; } }

    /// <summary>
    /// Empty-array defaults mean an asset with nothing assigned gives empty results from the
    /// lookups below instead of null arrays.
    /// </summary>
    public CollectionData[] collectionsData = new CollectionData[0];
    public PCCompleteLevelsData[] completeLevelsGoals = new PCCompleteLevelsData[0];
    public GoalAllStarData[] allStarGoals = new GoalAllStarData[0];
    public CompositeGoalBaseData[] compositeGoals = new CompositeGoalBaseData[0];
    public VIPLevelGoalData[] vipGoals = new VIPLevelGoalData[0];
    public PCBasicProgressData[] basicProgressGoals = new PCBasicProgressData[0];
    public PCConditionalGoalData[] conditionalGoals = new PCConditionalGoalData[0];
    public PCDaysInARowData[] daysInARowGoals = new PCDaysInARowData[0];
    public PCDummyGoalData[] dummyGoals = new PCDummyGoalData[0];
    public PCSpecialEventGoalData[] specialEventGoals = new PCSpecialEventGoalData[0];
    
    public bool NotifyLevelRequirementMet()
    {
        var currentInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);

        // The comparison is strict. With a threshold of 12, level 12 returns false and level 13
        // returns true.
        if (currentInfo.CurrentLevelNum <= PORTRAIT_COLLECTION_NOTIFY_LEVEL)
            return false;

        return true;
    }

    public CollectionData GetCollectionData(int index)
    {
        // Builds a new list of available collections on each call and then indexes into it. An
        // index at or past the count returns null, while a negative index throws from the list
        // indexer.
        var collections = new List<CollectionData>();

        for (int i = 0; i < collectionsData.Length; i++)
            if (collectionsData[i].IsAvailable())
                collections.Add(collectionsData[i]);

        if (index < collections.Count)
            return collections[index];

        return null;
    }

    // Because of index miss, change the index to account for collections that are not visible
    public int GetCollectionDataIndex(string collectionGoalId)
    {
        // Subtracts the number of unavailable entries seen before the match, so the result lines
        // up with GetCollectionData. Example: A is available, B is not, C is available. For C, i
        // is 2 and unavailableCount is 1, giving 1, and GetCollectionData(1) returns C. An
        // unavailable entry with the requested id is skipped.
        if (collectionGoalId != null)
        {
            int unavailableCount = 0;

            for (int i = 0; i < collectionsData.Length; i++)
            {
                if (collectionsData[i].IsAvailable())
                {
                    if (collectionGoalId == collectionsData[i].goalId)
                        return i - unavailableCount;
                }
                else
                {
                    ++unavailableCount;
                }
            }
        }

        // If no goal ID provided or there was not such a collection, return the first one (so it doesn't crash)...
        return 0;
    }

    public CollectionData GetCollectionDataById(string goalId)
    {
        // Scans every entry whether or not it is available, unlike the two index-based methods.
        // The first entry with an equal goalId wins.
        for (int i = 0; i < collectionsData.Length; i++)
        {
            if (collectionsData[i].goalId == goalId)
            {
                return collectionsData[i];
            }
        }

        return null;
    }

    public int GetNumAvailableCollections()
    {
        int count = 0;

        // Gives the same number as the length of the list that GetCollectionData builds.
        foreach (CollectionData collectionData in collectionsData)
        {
            if (collectionData.IsAvailable())
            {
                ++count;
            }
        }

        return count;
    }

    public CollectionGoalBaseData GetGoalById(string id)
    {
        if (id == null)
            return null;

        // Allocates the joined list on each call, so lookup cost grows with the total number of
        // goals. If ids repeat, the first match in GetAllGoals order is returned.
        List<CollectionGoalBaseData> goals = GetAllGoals();

        foreach (CollectionGoalBaseData goal in goals)
            if (goal.id == id)
                return goal;

        // Reached only for a non-null id that matches no goal of any kind.
        TPL.Warn("unknown goal id: " + id);
        return null;
    }

    public List<CollectionGoalBaseData> GetAllGoals()
    {
        var goals = new List<CollectionGoalBaseData>();
        goals.AddRange(basicProgressGoals);
        goals.AddRange(completeLevelsGoals);
        goals.AddRange(allStarGoals);
        goals.AddRange(compositeGoals);
        goals.AddRange(conditionalGoals);
        goals.AddRange(daysInARowGoals);
        goals.AddRange(dummyGoals);
        goals.AddRange(vipGoals);
        goals.AddRange(specialEventGoals);
        return goals;
    }

    public List<GoalStateBased> GetStateBasedGoals()
    {
        // Contains only the kinds that CollectionSyncNamespace.UpdateAllStateBasedGoals refreshes
        // by calling UpdateProgress. Basic, conditional, days-in-a-row and dummy goals are left
        // out; the shown ones advance through their own ReportProgress calls.
        var goals = new List<GoalStateBased>();
        goals.AddRange(completeLevelsGoals);
        goals.AddRange(allStarGoals);
        goals.AddRange(compositeGoals);
        goals.AddRange(vipGoals);
        goals.AddRange(specialEventGoals);
        return goals;
    }

    public List<T> GetGoalsOfType<T>() where T : CollectionGoalBaseData
    {
        var goals = GetAllGoals();
        var result = new List<T>();

        // Filters by runtime type, so subclasses of T are included as well.
        foreach (CollectionGoalBaseData cgs in goals)
            if (cgs is T)
                result.Add(cgs as T);

        return result;
    }
}
