/*
 * Per-player synced record of tribute slots and the spawn and completion timestamps. It is loaded
 * once through GamePrefs into a lazily created singleton. Elapsed-time helpers measure seconds
 * from CurrentTime.CurrentSecond, treating a stored 0 as never set.
 */
using UnityEngine;

#region ClubPerksTributeData Class
public class ClubPerksTributeData : SyncDataPlayerNamespace
{
    #region Constants
    public static int MAX_NUM_TRIBUTES_AVAILABLE = 3;
    #endregion

    #region Instance
    static ClubPerksTributeData inst;
    /// <summary>
    /// Loads on first access. If the load leaves the instance null, null is returned and the load
    /// is retried on the next access. The sync-complete handler is attached and PostDeserialization
    /// runs only on a successful load.
    /// </summary>
    public static ClubPerksTributeData Inst
    {
        get
        {
            if (inst == null)
            {
                GamePrefs.Load(ref inst);

                if (inst != null)
                {
                    inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                    inst.PostDeserialization();
                }
            }

            return inst;
        }
    }

    void HandleonSyncServerDataComplete()
    {
    }

    #endregion

    #region Member Variables
    public SyncListData tributeModels = new SyncListData();
    public SyncPrimitiveData<long> lastSpawnTime = new SyncPrimitiveData<long>(); //based on current time
    public SyncPrimitiveData<long> lastCompleteTime = new SyncPrimitiveData<long>(); //based on current time
    public SyncPrimitiveData<string> lastEventId = new SyncPrimitiveData<string>();
    #endregion
    #region Functions
    public bool IsAvailable()
    {
        if (tributeModels != null)
        {
            var it = tributeModels.GetIterator();

            // The walk stops at the first entry that is not a ClubPerksTributeModel, so entries
            // after it are not checked. It returns true as soon as any tribute is flagged
            // available.
            while (it.Data as ClubPerksTributeModel != null)
            {
                ClubPerksTributeModel model = it.Data as ClubPerksTributeModel;
                if (model != null && model.tributeAvailable.Data) return true;


                it.Next();
            }
        }
        return false;
    }

    public int SecondsSinceLastSpawn
    {
        get
        {
            // A stored 0 means no spawn was ever recorded. int.MaxValue makes any "enough time
            // passed" check succeed. For example, spawn at 1000 with now at 1090 gives 90.
            if (lastSpawnTime.Data == 0) return int.MaxValue;
            return (int)(CurrentTime.CurrentSecond - lastSpawnTime.Data);
        }
    }
    public void SetSpawnTimeToNow()
    {
        lastSpawnTime.Data = CurrentTime.CurrentSecond;
    }

    public int SecondsSinceComplete
    {
        get
        {
            // Same rule as the spawn timer: 0 reads as int.MaxValue seconds since completion.
            if (lastCompleteTime.Data == 0) return int.MaxValue;
            return (int)(CurrentTime.CurrentSecond - lastCompleteTime.Data);
        }
    }
    public void SetCompleteTimeToNow()
    {
        lastCompleteTime.Data = CurrentTime.CurrentSecond;
    }

    public void _RESET_LAST_COMPLETION_TIME_()
    {
        lastSpawnTime.Data = 0;
    }

    #endregion
}//class
#endregion //ClubPerksLocalData Class

#region Class ClubPerksTributeModel
/// <summary>
/// One synced tribute slot: its availability flag plus the track and level ids it points at.
/// </summary>
public class ClubPerksTributeModel : SyncClassBaseData
{
    public SyncPrimitiveData<bool> tributeAvailable = new SyncPrimitiveData<bool>(false);
    public SyncPrimitiveData<int> tributeTrackId = new SyncPrimitiveData<int>();
    public SyncPrimitiveData<int> tributeLevelId = new SyncPrimitiveData<int>();
}
#endregion //ClubPerksTributeModel Class
