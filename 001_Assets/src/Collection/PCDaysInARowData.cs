/*
 * A consecutive-days goal whose sync record keeps, as a string, the time progress was last
 * counted. ReportProgress compares the current time with that stored time for each such goal. A
 * gap of more than two days resets the streak to 1, a gap of more than one day adds 1, and a
 * smaller gap changes nothing. Whenever progress changes, the stored time moves to midnight of the
 * current day.
 */
using System;

[Serializable]
public class PCDaysInARowData : CollectionGoalBaseData
{
    public PCDaysInARowData() { }
    public override Type GetSyncDataType() { return typeof(PCDaysInARowSyncData); }
}

public class PCDaysInARowSyncData : CollectionGoalSyncData
{
    public SyncPrimitiveData<string> lastProgressAdd = new SyncPrimitiveData<string>();

    public PCDaysInARowSyncData() { }
    public override Type GetStaticDataType() { return typeof(PCDaysInARowData); }

    public override void Initialize(CollectionGoalBaseData goalData)
    {
        base.Initialize(goalData);
        // new DateTime() is DateTime.MinValue, so the first report sees a gap far over two days
        // and sets the streak to 1.
        lastProgressAdd.Data = new DateTime().ToString();
    }

    public static void ReportProgress(PCGoalTaskType taskType)
    {
        var goalsDaysInARow = CollectionDataDB.Inst.GetGoalsOfType<PCDaysInARowData>();

        foreach (var goal in goalsDaysInARow)
        {
            if (goal != null)
            {
                var sd = CollectionSyncNamespace.Inst.GetOrCreateSyncData(goal.id) as PCDaysInARowSyncData;
                if (sd != null)
                {
                    if (sd.lastProgressAdd.Data == null)
                        sd.lastProgressAdd.Data = new DateTime().ToString();

                    var lastTime = TimeUtils.GetDateTimeFromString(sd.lastProgressAdd.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min);
                    var now = CurrentTime.Now().ToLocalTime();
                    var diff = now.Subtract(lastTime);

                    if (diff.TotalDays > 2)
                    {
                        // Adds 1 minus Current so the result is exactly 1. Example: Current 4 adds
                        // -3.
                        sd.AddProgress(-sd.Current+1);
                        // Storing midnight makes the next gap count from the start of today.
                        // Example: stored Monday 00:00, a report on Tuesday at 08:00 is 1.33 days
                        // later and adds 1, while a report on Monday at 23:00 adds nothing.
                        sd.lastProgressAdd.Data = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).ToString();
                    }
                    else if (diff.TotalDays > 1)
                    {
                        sd.AddProgress(1);
                        sd.lastProgressAdd.Data = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).ToString();
                    }
                }
            }
        }
    }
}
