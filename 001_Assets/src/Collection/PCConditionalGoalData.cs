/*
 * Goals that count events which meet a numeric threshold. ReportProgress takes a task type and a
 * measured value. For each conditional goal with that task type, it adds delta when the value is
 * on the passing side of the goal's threshold, in the direction the task type sets.
 */
using System;

[Serializable]
public class PCConditionalGoalData : CollectionGoalBaseData
{
    public int          threshold;
    public PCGoalTaskType taskType;

    public PCConditionalGoalData() { }
    public override Type GetSyncDataType() { return typeof(PCConditionalGoalSyncData); }
    public override string DescriptionText
    {
        // threshold is passed as the first format argument to the translated description.
        get { return string.Format(Text.Inst.TranslateIfContains(descStrId), threshold); }
    }
}

public class PCConditionalGoalSyncData : CollectionGoalSyncData
{
    public PCConditionalGoalSyncData() { }
    public override Type GetStaticDataType() { return typeof(PCConditionalGoalData); }    

    public static void ReportProgress(PCGoalTaskType taskType, int condition, int delta = 1)
    {
        var conditionalGoals = CollectionDataDB.Inst.GetGoalsOfType<PCConditionalGoalData>();

        foreach (var goal in conditionalGoals)
        {
            if (goal != null && goal.taskType == taskType)
            {
                var sd = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goal.id) as PCConditionalGoalSyncData;
                if (sd != null)
                {
                    switch (taskType)
                    {
                        case PCGoalTaskType.CARD_STREAK:
                            // A streak counts when it is at least the threshold. With a threshold
                            // of 10, a streak of 10 counts and 9 does not.
                            if (condition >= goal.threshold)
                                sd.AddProgress(delta);
                            break;
                        case PCGoalTaskType.WIN_GAME_TIME_LIMIT:
                            // A timed win counts when the value is at most the threshold, so a
                            // lower value passes.
                            if (condition <= goal.threshold)
                                sd.AddProgress(delta);
                            break;
                    }
                }
            }
        }
    }
}
