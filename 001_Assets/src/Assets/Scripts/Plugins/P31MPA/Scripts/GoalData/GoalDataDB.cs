/*
 * Holds the goal catalogue as an asset, split into one array per goal type, plus the reward
 * definitions that goals refer to by id. Choosing a goal for a quest slot runs through
 * GetGoalForSlot. First the per-type arrays are gathered and any type already named in the
 * exclusion list is dropped. Goals that are not slot compatible, fail their activation criteria or
 * have zero weight are then removed. GoalSyncNamespace chooses a type and a difficulty, and a
 * weighted random pick, or a lookup by id, yields the goal. Level-based goals get their level
 * assigned before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoalDataDB : ScriptableObject
{
    public int                  maxNumConcurrentGoals = 1;
    /// <summary>
    /// Compared against the current level on the main track, and the feature opens only when the
    /// level is strictly above it, so with 5 the first passing level is 6.
    /// </summary>
    public int                  featureLevelRequirement = 5;
    public int                  failThreshold = 2;
    public int                  minDifficultyDelta;
    public int                  maxDifficultyDelta = 2;
    public int                  dailyGoalCapPerSlot = 5;
    public int                  dailyGoalCapGlobal = 10;
    public int                  difficultyDecreaseThreshold = 3;
    public int                  difficultyIncreaseThreshold;
    public bool                 DAILY_QUESTS_ENABLED;
    public int                  RESET_HOURS_PAST_MIDNIGHT = 3;
    public string               DEFAULT_SLOT_ID = "default_slot";
    public string[]             questSlotIds;

    public GoalWinGamesData[]           winGamesGoals = new GoalWinGamesData[0];
    public GoalPlayGamesData[]          playGamesGoals = new GoalPlayGamesData[0];
    public GoalClearCardNumberData[]    clearCardNumberGoals = new GoalClearCardNumberData[0];
    public GoalWinStreakData[]          winStreakGoals = new GoalWinStreakData[0];
    public GoalTimeStarData[]           timeStarGoals = new GoalTimeStarData[0];
    public GoalStreakStarData[]         streakStarGoals = new GoalStreakStarData[0];
    public GoalCollectCoinsData[]       collectCoinsGoals = new GoalCollectCoinsData[0];
    public GoalCollectRedStarsData[]    collectRedStarsGoals = new GoalCollectRedStarsData[0];
    public GoalClearSuitData[]          clearSuitGoals =  new GoalClearSuitData[0];
    public GoalJoinClubData[]           joinClubGoals = new GoalJoinClubData[0];

    public GoalSpecialEventData[]       specialEventGoals;
    public GoalRewardData[]             rewardsArray;

    /// <summary>
    /// Builds a new list on every access, so callers can add or remove entries without touching the
    /// serialized questSlotIds array.
    /// </summary>
    public List<string> SlotIds 
    {
        get
        {
            List<string>    toBeReturned = new List<string>();
            toBeReturned.AddRange(this.questSlotIds);
            return toBeReturned;
        }
    }

    /// <summary>
    /// Resolved through TripeaksGlobals, so the asset referenced there is the one every caller
    /// shares.
    /// </summary>
    public static GoalDataDB Inst
    {
        get
        {
            return TripeaksGlobals.Inst.goalDb;
        }
    }

    /// <summary>
    /// Reads the threshold from the shared instance rather than from this object, so a second
    /// GoalDataDB asset would still be judged by the global one's value.
    /// </summary>
    public bool FeatureLevelRequirementMet()
    {
        IslandManager.IslandInfo        islandInfo = IslandManager.Inst.GetLatestIslandInfo(PlayfieldDataDB.MAIN_TRACK_ID);

        if (islandInfo.CurrentLevelNum <= GoalDataDB.Inst.featureLevelRequirement)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// There is no path without slot data; a null slotData always yields null.
    /// </summary>
    public GoalBaseData GetRandomGoal(List<GoalSyncBaseData> toExclude, GoalSlotSyncData slotData = null)
    {
        if (slotData != null)
        {
            // Getting generic quests for slots
            return GetGoalForSlot(toExclude, slotData);
        }

        return null;
    }

    public GoalBaseData GetSpecificGoal(List<GoalSyncBaseData> toExclude, GoalSlotSyncData slotData, string goalId)
    {
        if (slotData != null)
        {
            // Getting generic quests for slots
            return GetGoalForSlot(toExclude, slotData, goalId);
        }

        return null;
    }

    /// <summary>
    /// Searches every type with nothing excluded and ignores viability, returning the first match
    /// in GetGoalCollectionByType order, so a duplicate id resolves to the earlier type.
    /// </summary>
    public GoalBaseData GetGoalById(string id)
    {
        List<GoalBaseData> goalList = GetAllGoals(null);
        foreach (GoalBaseData goal in goalList)
        {
            if (goal.id == id)
            {
                return goal;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null after a warning when no reward has the id; output is never assigned, so it only
    /// supplies that null.
    /// </summary>
    public GoalRewardData GetGoalRewardById(string rewardId)
    {
        GoalRewardData          output = null;

        foreach (GoalRewardData goalReward in this.rewardsArray)
        {
            if (goalReward.id == rewardId)
            {
                return goalReward;
            }
        }

        TPL.Warn("unknown reward id: " + rewardId, TPL.Topic.NONE);

        return output;
    }

    // Decides which goal to activate and retreives a random goal of that type
    private GoalBaseData GetGoalForSlot(List<GoalSyncBaseData> toExclude, GoalSlotSyncData slotData, string goalId = null)
    {
        // Works on fresh lists, so removing entries never alters the asset's own arrays.
        List<GoalBaseData[]>    goalCollection = GetGoalCollectionByType();

        // Filter out any types not relevant
        FilterByExclusionTypes(ref goalCollection, toExclude);

        goalCollection = GetViableGoals(goalCollection);

        Type type = GoalSyncNamespace.Inst.GetGoalTypeToActivate(goalCollection);

        // Goals of the type we want
        List<GoalBaseData>      sameTypeGoals = GetGoalsOfSpecificType(goalCollection, type);

        // Get the difficulty we want
        int maxDifficulty = GetMaxDifficulty(sameTypeGoals);
        int difficulty = GoalSyncNamespace.Inst.GetDifficultyForType(type, slotData, maxDifficulty);

        // Filter by desired difficulty
        FilterByDifficulty(ref sameTypeGoals, difficulty);

        // Pick the goal (at random if no goal id passed in)
        GoalBaseData output = null;
        if (goalId != null)
        {
            // return the goal with the given id if defined
            output = GetGoalById(GetAllGoals(null), goalId);
        }
        else
        {
            output = PickRandomWeightedGoal(sameTypeGoals);
        }

        // if it's a goalLevelBased goal need to assign the level
        if (output != null && output is GoalLevelBased)
        {
            (output as GoalLevelBased).AssignLevelData();
        }

        return output;
    }

    /// <summary>
    /// Walks backwards so each RemoveAt only shifts entries that have already been checked. A type
    /// is identified by the runtime type of its first element, and empty arrays are dropped as
    /// well.
    /// </summary>
    private void FilterByExclusionTypes(ref List<GoalBaseData[]> goalCollectionByType, List<GoalSyncBaseData> toExclude)
    {
        int size = goalCollectionByType.Count;
        for (int i = size - 1; i >= 0; i--)
        {
            if (goalCollectionByType[i].Length == 0 || IncludesGivenType(goalCollectionByType[i][0].GetType(), toExclude))
            {
                goalCollectionByType.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Matches the first element's exact runtime type with Equals, so a subclass does not match its
    /// base type. Returns null when no array matches.
    /// </summary>
    private List<GoalBaseData> GetGoalsOfSpecificType(List<GoalBaseData[]> goalCollectionByType, Type type)
    {
        foreach (GoalBaseData[] goalArray in goalCollectionByType)
        {
            if (goalArray.Length > 0 && goalArray[0].GetType().Equals(type))
            {
                return new List<GoalBaseData>(goalArray);
            }
        }
        return null;
    }

    // Gets the max difficulty of all of the goals in the provided collection
    public int GetMaxDifficulty(List<GoalBaseData> goals)
    {
        // Starts at 0, so a null or empty list, or one with only negative difficulties, reports 0.
        int maxDiff = 0;

        if (goals != null)
        {
            foreach (GoalBaseData goal in goals)
            {
                if (goal.difficulty > maxDiff)
                {
                    maxDiff = goal.difficulty;
                }
            }
        }

        return maxDiff;
    }

    // Returns only the viable goals of the given collection
    private List<GoalBaseData[]> GetViableGoals(List<GoalBaseData[]> goalCollectionByType)
    {
        // Types with no viable goal are left out entirely, so the type chooser is only offered
        // types that can produce a goal.
        List<GoalBaseData[]>   viableGoalCollection = new List<GoalBaseData[]>();

        foreach (GoalBaseData[] goals in goalCollectionByType)
        {
            List<GoalBaseData>  filteredGoals = new List<GoalBaseData>();
            for (int i = 0; i < goals.Length; i++)
            {
                if (goals[i].slotCompatible && goals[i].ActivationCriteriaMet() && goals[i].activationWeight > 0)
                {
                    filteredGoals.Add(goals[i]);
                }
            }

            if(filteredGoals.Count > 0)
            {
                viableGoalCollection.Add(filteredGoals.ToArray());
            }                   
        }

        return viableGoalCollection;
    }

    // Removes any goals from given collection that don't match given difficulty
    private void FilterByDifficulty(ref List<GoalBaseData> goals, int difficulty)
    {
        int size = goals.Count;
        for (int i = size - 1; i >= 0; i--)
        {
            if (goals[i].difficulty != difficulty)
            {
                goals.RemoveAt(i);
            }
        }
    }

    // Gets all goals of the types not excluded
    private List<GoalBaseData> GetAllGoals(List<GoalSyncBaseData> toExclude)
    {
        // A null toExclude excludes nothing, because IncludesGivenType then returns false.
        List<GoalBaseData[]> goalCollectionByType = GetGoalCollectionByType();

        List<GoalBaseData>  allGoals = new List<GoalBaseData>();
        foreach (GoalBaseData[] goals in goalCollectionByType)
        {
            if(goals.Length > 0 && IncludesGivenType(goals[0].GetType(), toExclude) == false)
            {
                allGoals.AddRange(goals);
            }
        }

        return allGoals;
    }

    // Returns collection by type, each of which contains collection of goals of that type
    public List<GoalBaseData[]> GetGoalCollectionByType()
    {
        // This order fixes the precedence of id lookups and the order in which types are handed to
        // the type chooser.
        List<GoalBaseData[]>    goalCollectionByType = new List<GoalBaseData[]>
        {
            winGamesGoals,
            playGamesGoals,
            clearCardNumberGoals,
            winStreakGoals,
            collectCoinsGoals,
            collectRedStarsGoals,
            clearSuitGoals,
            joinClubGoals,
            timeStarGoals,
            streakStarGoals,
            specialEventGoals
        };

        return goalCollectionByType;
    }
    
    // Gets the max difficulty of the goals of the given type
    public int GetMaxDifficultyForType(Type type)
    {
        List<GoalBaseData[]>    goalCollectionByType = GetGoalCollectionByType();
        List<GoalBaseData>      goalsOfType = GetGoalsOfSpecificType(goalCollectionByType, type);
        return GetMaxDifficulty(goalsOfType);
    }

    // checks if goal type is included in toExclude
    private bool IncludesGivenType(Type type, List<GoalSyncBaseData> toExclude)
    {
        if (toExclude == null)
        {
            return false;
        }

        // Each active sync entry excludes every goal that shares its static data type, not just
        // the same goal.
        foreach (GoalSyncBaseData goal in toExclude)
        {
            if(goal.GetStaticDataType().Equals(type))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cumulative weight pick. With weights 3, 1 and 2 the total is 6, and Random.Range with
    /// integer bounds returns 0 to 5. The running sums are 3, 4 and 6, so a roll of 3 selects the
    /// second goal, because 4 &gt; 3. An empty list or a zero total returns null.
    /// </summary>
    private GoalBaseData PickRandomWeightedGoal(List<GoalBaseData> goalList)
    {
        GoalBaseData output = null;
        int             totalWeight = 0;
        foreach (GoalBaseData goal in goalList)
        {
	        totalWeight += goal.activationWeight;
        }

	    int             randWeight = UnityEngine.Random.Range(0, totalWeight);
        int             totalCalc = 0;

        foreach (GoalBaseData goal in goalList)
        {
            totalCalc += goal.activationWeight;
            if (totalCalc > randWeight)
            {
                output = goal;
                break;
            }
        }

        return output;
    }

    // Returns a particular goal (useful for debug)
    private GoalBaseData GetGoalById(List<GoalBaseData> goalList, string goalId)
    {
        GoalBaseData output = null;
        foreach (GoalBaseData goal in goalList)
        {
            if (goal.id == goalId)
            {
                output = goal;
                break;
            }
        }

        return output;
    }

    /// <summary>
    /// Logs every goal whose reward id does not resolve, and reports success through LogError too,
    /// so the result always shows as a console error.
    /// </summary>
    public void DebugValidateRewardIds()
    {
        List<GoalBaseData> allGoals = GetAllGoals(null);
        bool valid = true; 

        foreach (GoalBaseData goal in allGoals)
        {
            GoalRewardData data = goal.GetRewardData();
            if(data == null)
            {
                valid = false;
                UnityEngine.Debug.LogError(String.Format("Reward ID: [{0}] does not exist for Goal: [{1}]", goal.rewardId, goal.id));
            }
        }

        if (valid)
        {
            UnityEngine.Debug.LogError("Reward data ids VALID");
        }
    }

    public void DebugValidateMinRequirements()
    {
        List<GoalBaseData> allGoals = GetAllGoals(null);
        bool valid = true; 

        // The foreach casts each goal to GoalDataExclusive, so a catalogue entry that does not
        // derive from it throws InvalidCastException.
        foreach (GoalDataExclusive goal in allGoals)
        {
            // MIN TRACK == -1 GOAL REQUIREMENTS
            if (goal.minTrack == -1)
            {
                if (goal.minIsland != -1)
                {
                    UnityEngine.Debug.LogError(String.Format("GOAL ID: [{0}] - minIsland MUST equal -1 when minTrack = -1.", goal.id));
                    valid = false;
                }
                if (goal.minLevel != -1)
                {
                    UnityEngine.Debug.LogError(String.Format("GOAL ID: [{0}] - minLevel MUST equal -1 when minTrack = -1.", goal.id));
                    valid = false;
                }
            }

            // DON'T INCLUDE 0's
            if (goal.minIsland == 0)
            {
                UnityEngine.Debug.LogError(String.Format("GOAL ID: [{0}] - minIsland cannot equal 0 (use -1 for no requirement).", goal.id));
                valid = false;
            }
            if (goal.minLevel == 0)
            {
                UnityEngine.Debug.LogError(String.Format("GOAL ID: [{0}] - minLevel cannot equal 0 (use -1 for no requirement).", goal.id));
                valid = false;
            }
        }

        if (valid)
        {
            UnityEngine.Debug.LogError("MinRequirement data is VALID");
        }
    }

    /// <summary>
    /// Unlike GetGoalForSlot, the caller fixes the type, and the difficulty filter is applied only
    /// when slot data is supplied.
    /// </summary>
    public GoalBaseData DebugGetRandomGoalOfType(List<GoalSyncBaseData> toExclude, GoalSlotSyncData slotData, Type type)
    {
        List<GoalBaseData[]>    goalCollection = GetGoalCollectionByType();

        // Filter out any types not relevant
        FilterByExclusionTypes(ref goalCollection, toExclude);

        goalCollection = GetViableGoals(goalCollection);

        Type specificType = type;

        // goals of the type we want
        List<GoalBaseData>      singleTypeGoals = GetGoalsOfSpecificType(goalCollection, specificType);

        // get the difficulty we want
        if (slotData != null)
        {
            int maxDifficulty = GetMaxDifficulty(singleTypeGoals);
            int difficulty = GoalSyncNamespace.Inst.GetDifficultyForType(specificType, slotData, maxDifficulty);

            // filter by desired difficulty
            FilterByDifficulty(ref singleTypeGoals, difficulty);
        }

        // Pick the goal (at random)
        GoalBaseData            output = null;
        output = PickRandomWeightedGoal(singleTypeGoals);

        // if it's a goalLevelBased goal need to assign the level
        if (output != null && output is GoalLevelBased)
        {
            (output as GoalLevelBased).AssignLevelData();
        }

        return output;
    }
}
