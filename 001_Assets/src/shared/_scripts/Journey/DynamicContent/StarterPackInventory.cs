/*
 * Holds a player's starter pack state (purchase, display and retrigger flags, three time strings
 * and a product ID) as synced fields, behind a singleton that is loaded lazily from GamePrefs.
 * EndTime parses the end time string as UTC, passing TimeUtils.DefaultTime.Min as the default.
 */
using UnityEngine;

public class StarterPackInventory : SyncDataPlayerNamespace
{
    public SyncBoolData purchased = new SyncBoolData();
    public SyncBoolData displayed = new SyncBoolData();
    public SyncBoolData retriggerd = new SyncBoolData();

    public SyncPrimitiveData<string> endTimeString = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> retriggerTimeString = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> purchaseTimeString = new SyncPrimitiveData<string>();

    [SerializeField]
    SyncPrimitiveData<string> productID = new SyncPrimitiveData<string>();

    public System.DateTime EndTime
    {
        get { return TimeUtils.GetDateTimeFromString(endTimeString.Data, TimeUtils.DefaultTimeZone.UTC, TimeUtils.DefaultTime.Min); }
    }

    private static StarterPackInventory inst = null;
    
    public static StarterPackInventory Inst
    {
        get
        {
            if (inst == null)
            {
                // If nothing is stored, inst stays null, PostDeserialization is skipped, and the
                // next access tries loading again.
                GamePrefs.Load(ref inst);
                if (inst != null)
                {
                    inst.PostDeserialization();
                }
            }

            return inst;
        }
    }
}
