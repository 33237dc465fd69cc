/*
 * Treats each serialized instance field that holds a SyncBaseData as a child, found by reflection
 * on the runtime type. Setting the observer, checking dirtiness, building a post and applying a
 * reply all walk these fields, so a subclass only declares them. Posts and replies are
 * dictionaries keyed by field name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/*
 * This one is actually a dictionary of SyncBaseData.
 * 
 */
public abstract class SyncClassBaseData : SyncBaseData
{
    /// <summary>
    /// The observer reaches only the children that are non-null when it is set.
    /// </summary>
    public override ISyncDataValueObserver VObserver {
        get {
            return base.VObserver;
        }
        set {
            base.VObserver = value;

            FieldInfo[] fields = this.GetType ().GetFields (BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            
            foreach (FieldInfo field in fields) {
                // i dont like none-serialized fields.
                if (field.IsNotSerialized) {
                    continue;
                }

                object fieldData = field.GetValue (this);
                
                if (fieldData == null || !(fieldData is SyncBaseData)) {
                    continue;
                }

                SyncBaseData syncBaseData = (SyncBaseData)fieldData;
                syncBaseData.VObserver = value;
            }
        }
    }

    /// <summary>
    /// True as soon as one child is dirty; null fields and fields of other types are ignored.
    /// </summary>
    public override bool IsDirty {
        get {
            FieldInfo[] fields = this.GetType ().GetFields (BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            
            foreach (FieldInfo field in fields) {
                // i dont like none-serialized fields.
                if (field.IsNotSerialized) {
                    continue;
                }

                object fieldData = field.GetValue (this);
                
                if (fieldData == null || !(fieldData is SyncBaseData)) {
                    continue;
                }

                SyncBaseData syncBaseData = (SyncBaseData)fieldData;

                if (syncBaseData.IsDirty) {
                    return true;
                }
            }

            return false;
        }
    }
    
    /// <summary>
    /// Children are posted under their field names without type or value marks, and children with
    /// nothing to post are left out. For example, a SyncIntData field "coins" with +5 pending gives
    /// {"coins": {...}}. When no child has data, the result is an empty pair.
    /// </summary>
    public override SyncPostDataPair ToPostJsonFormat(bool isGoingToFlush_ = false, bool onlyDirtyData_ = true)
    {
        FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public);
        Dictionary<string, object> data = new Dictionary<string, object>();

        foreach (FieldInfo field in fields) {
            // i dont like none-serialized fields.
            if (field.IsNotSerialized) {
                continue;
            }
            
            object fieldData = field.GetValue(this);
            
            if (fieldData == null || !(fieldData is SyncBaseData)) {
                continue;
            }

            SyncBaseData syncBaseData = (SyncBaseData)fieldData;
            SyncPostDataPair syncPostDataPair = syncBaseData.ToPostJsonFormat(isGoingToFlush_, onlyDirtyData_);

            if (syncPostDataPair.hasData) {
                data.Add(field.Name, syncPostDataPair.data);
            }
        }

        if (data.Count > 0) {
            return new SyncPostDataPair(data);
        } else {
            // empty
            return new SyncPostDataPair();
        }
    }


    /// <summary>
    /// Accepts either a bare dictionary keyed by field name or one wrapped as value-mark -&gt;
    /// real-value key -&gt; dictionary, and unwraps the wrapped form. A reply that is not a
    /// dictionary fails; any other reply returns true whatever the children return.
    /// </summary>
    public override bool SyncServerData(object serverData, bool isServerDataOld_ = false) {
        if (!(serverData is Dictionary<string, object>)) {
            this.OnServerDataConvertFailed (serverData);
            return false;
        }

        Dictionary<string, object> data = (Dictionary<string, object>)serverData;

        // check whether data has "data" field. "data" field always contains the real dictionary data.
        if (data.ContainsKey (SyncBaseData.VALUE_MARK) && (data [SyncBaseData.VALUE_MARK] is Dictionary<string, object>)) {
            Dictionary<string, object> realData = (Dictionary<string, object>)data [SyncBaseData.VALUE_MARK];
            if (realData.ContainsKey (SyncBaseData.REAL_VALUE_MARK) && (realData [SyncBaseData.REAL_VALUE_MARK] is Dictionary<string, object>)) {
                data = (Dictionary<string, object>)realData[SyncBaseData.REAL_VALUE_MARK];
            }
        }

        foreach (string key in data.Keys) {
            // Type.GetField with a name matches only public fields, and keys without a match are
            // skipped.
            FieldInfo field = this.GetType().GetField(key);
            
            if (field == null) {
                continue;
            }
            
            object fieldData = field.GetValue(this);

            // A null field is filled with a new instance of its declared type, which needs a
            // parameterless constructor, and is synced as a current reply whatever
            // isServerDataOld_ says.
            if (fieldData == null) {
                // this is performed after login.

                fieldData = System.Activator.CreateInstance(field.FieldType);
                field.SetValue(this, fieldData);
                
                SyncBaseData d = (SyncBaseData)fieldData;
                d.SyncServerData(data[key]);
            } else {
                // this is performed after login.
                SyncBaseData d = (SyncBaseData)fieldData;

                d.SyncServerData(data[key], isServerDataOld_);
            }
            
        }

        return true;
    }
}
