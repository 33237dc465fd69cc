/*
 * A persisted per-player store of goal progress records, keyed by goal id and loaded through
 * GamePrefs on first access of Inst. GetOrCreateSyncData is the central entry. It reuses the
 * stored record while it still matches its definition in CollectionDataDB; otherwise it builds a
 * new record of the type the definition names and can flush. UpdateAllStateBasedGoals refreshes
 * the state-based definitions one per frame. The listing methods skip entries whose definition no
 * longer resolves. When a server sync completes, a Facebook-login basic progress event is
 * reported.
 */
using System.Collections;
using System.Collections.Generic;

public class CollectionSyncNamespace : SyncDataPlayerNamespace
{
    public static CollectionSyncNamespace Inst
    {
        get
        {
            // The first access loads the saved data, subscribes the sync handler and runs
            // PostDeserialization, in that order. Later accesses reuse the same object.
            if (inst == null)
            {
                GamePrefs.Load(ref inst);
                inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                inst.PostDeserialization();
            }
            return inst;
        }
    }
    private static CollectionSyncNamespace inst;

    public SyncDictData collectionGoals = new SyncDictData();

    private void HandleonSyncServerDataComplete()
    {
        PCBasicProgressSyncData.ReportProgress(PCGoalTaskType.LOGIN_FACEBOOK, 1);
    }

    #region Goal SD
    private CollectionGoalSyncData GetValidSyncDataByKey(string key)
    {
        // Entries that are not CollectionGoalSyncData, or whose definition cannot be found, are
        // treated as missing.
        var sd = collectionGoals[key] as CollectionGoalSyncData;
        return sd != null && sd.GetGoalBaseData() != null ? sd : null;
    }

    public CollectionGoalSyncData GetOrCreateSyncData(string goalId, bool shouldFlush = true)
    {
        var sd = GetValidSyncDataByKey(goalId);
        var gbd = CollectionDataDB.Inst.GetGoalById(goalId);

        // A stored record is reused only when its Id matches and its runtime type equals the
        // definition's sync type. Otherwise CreateSyncData replaces it with a newly initialized
        // record.
        return sd != null &&
               sd.Id == goalId && gbd.GetSyncDataType() == sd.GetType()
                   ? sd
                   : CreateSyncData(goalId, shouldFlush);
    }

    private CollectionGoalSyncData CreateSyncData(string goalId, bool shouldFlush)
    {
        var gbd = CollectionDataDB.Inst.GetGoalById(goalId);

        if (gbd == null)
            return null;

        // The record class comes from the definition's GetSyncDataType and is built with its
        // parameterless constructor, which each sync class here declares. A type that does not
        // derive from CollectionGoalSyncData gives null, and nothing is stored.
        var csd = System.Activator.CreateInstance(gbd.GetSyncDataType()) as CollectionGoalSyncData;

        if (csd != null)
        {
            csd.Initialize(gbd);

            // Overwrites an existing entry, for example one of the wrong type, and adds the entry
            // when the key is new.
            if (collectionGoals.Contains(goalId))
                collectionGoals[goalId] = csd;
            else
                collectionGoals.Add(goalId, csd);

            if (shouldFlush)
                Flush();
        }

        return csd;
    }

    public IEnumerator UpdateAllStateBasedGoals()
    {
        var stateBasedGoalData = CollectionDataDB.Inst.GetStateBasedGoals();
        CollectionGoalSyncData goalSD = null;

        for (var i = 0; i < stateBasedGoalData.Count; i++)
        {
            // Both calls pass false, so this batch does not flush per goal. The record is created
            // first so that UpdateProgress has a record to write to.
            goalSD = GetOrCreateSyncData(stateBasedGoalData[i].id, false);
            if (goalSD != null)
                stateBasedGoalData[i].UpdateProgress(false);

            yield return null; // don't run a long-duration batch.
        }
    }
    #endregion

    public List<CollectionGoalSyncData> GetAllGoals()
    {
        var goals = new List<CollectionGoalSyncData>();
        foreach (var goalId in collectionGoals.Keys)
        {
            var goal = GetValidSyncDataByKey(goalId);
            if (goal != null)
                goals.Add(goal);
        }

        return goals;
    }

    public List<CollectionGoalSyncData> GetReadyToPopUpGoals()
    {
        var goals = new List<CollectionGoalSyncData>();
        foreach (var goalId in collectionGoals.Keys)
        {
            CollectionGoalSyncData goalSd = GetValidSyncDataByKey(goalId);
            // Selects records that are complete and not yet shown in a pop-up.
            if (goalSd != null && goalSd.IsComplete() && !goalSd.IsShownInPopUp() && goalSd.GetGoalBaseData() != null)
                goals.Add(goalSd);
        }

        return goals;
    }

    public void DebugResetAllGoalProgress()
    {
        foreach (var goalId in collectionGoals.Keys)
        {
            CollectionGoalSyncData goal = GetValidSyncDataByKey(goalId);
            if (goal != null)
            {
                // Adds the negative of Current to bring progress to zero, then lets the record run
                // its own reset.
                goal.AddProgress(-goal.Current);
                goal._DEBUG_FXN_RESET_GOAL();
            }
        }
    }
}
