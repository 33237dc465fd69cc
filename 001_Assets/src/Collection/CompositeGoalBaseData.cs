/*
 * A goal that counts how many of its listed child goals are complete and stores that count as its
 * own progress. Its target is the number of child ids, and its sync record always reports that it
 * has already been shown in a pop-up.
 */
using System;

[Serializable]
public class CompositeGoalBaseData : GoalStateBased
{
    public string[] goalIds;

    public CompositeGoalBaseData() {}

    public override Type GetSyncDataType()
    {
        return typeof(CompositeGoalSyncData);
    }

    public override void UpdateProgress(bool shouldFlush = true)
    {
        int count = 0;

        foreach (string goalId in goalIds)
        {
            CollectionGoalSyncData goalSD = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goalId, shouldFlush);

            if (goalSD != null && goalSD.IsComplete())
                ++count;
        }

        CollectionGoalSyncData sd = CollectionSyncNamespace.Inst.GetOrCreateSyncData(id, shouldFlush);
        // Moves Current to exactly the count by adding the difference, so progress can also go
        // down. Example: with Current at 3 and two children complete, it adds -1.
        if(sd != null && count != sd.Current)
            sd.AddProgress(count - sd.Current, shouldFlush);
    }

    public override bool ShouldShowInCollection()
    {
        var coll = CollectionDataDB.Inst.GetCollectionDataById(id);
        // Shown when no collection has this goal id, or when the matching collection has a gift.
        return coll == null || coll.hasGift;
    }
}

public class CompositeGoalSyncData : CollectionGoalSyncData
{
    public CompositeGoalSyncData() { }
    public override Type GetStaticDataType() { return typeof(CompositeGoalBaseData); }
    public override int Target { get { return ((CompositeGoalBaseData)GetGoalBaseData()).goalIds.Length; } }
    public override bool IsShownInPopUp()
    {
        return true;
    }
}
