/// <summary>
/// Counts account events in a synced integer behind a lazily loaded GamePrefs singleton, handing
/// out sequence numbers and flushing periodically.
/// </summary>
public class AnalyticsNamespace : SyncDataPlayerNamespace
{
    private static AnalyticsNamespace inst;

    public static AnalyticsNamespace Inst
    {
        get
        {
            if (inst == null) {
                GamePrefs.Load(ref inst);
                inst.PostDeserialization();                
            }
            return inst;
        }
    }

    public static int UPDATE_FREQUENCY = 100;
    public SyncIntData accountEventNum = new SyncIntData();

    public int GetNextEventNum()
    {
        // Returns the value before the increment; e.g. with 99 stored, 99 is returned, the counter
        // becomes 100, and Flush runs.
        int val = accountEventNum.Data;
        accountEventNum.ApplyDelta(1);
        if (accountEventNum.Data % UPDATE_FREQUENCY == 0)
        {
            Flush();
        }
        return val;
    }
}
