/*
 * Defines the contract for server-synced values. Each node reports whether it is dirty, writes its
 * pending changes into a SyncPostDataPair and applies server replies, notifying an optional
 * observer of local changes. The three string keys name the type, value and real-value entries in
 * posted and received dictionaries.
 */
using UnityEngine;
using System.Reflection;
using System;

/*
 *  It is one of the levels of SYNC data system.
 * 
 * 
 */

#region The pending data that post to server for syncing to server.
public class SyncPostDataPair
{
    /// <summary>
    /// hasData separates having nothing to post from posting a null value.
    /// </summary>
    public bool hasData = false;
    public object data = null;

    public SyncPostDataPair() {
    }

    public SyncPostDataPair(object data_) {
        hasData = true;
        data = data_;
    }
}
#endregion

public abstract class SyncBaseData : IStorable
{
    public static readonly string TYPE_MARK = "_t_";
    public static readonly string VALUE_MARK = "_v_";
    public static readonly string REAL_VALUE_MARK = "data";

    #region Mechanism to clone data
    /// <summary>
    /// Makes a shallow copy, then replaces each serialized field holding an IStorable with its own
    /// clone, so nested sync data is not shared with the original.
    /// </summary>
    object IStorable.Clone() {
        SyncBaseData newData = (SyncBaseData)this.MemberwiseClone();
        FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        foreach (FieldInfo field in fields) {
            if (field.IsNotSerialized) {
                continue;
            }
            object fieldData = field.GetValue(this);
            if (fieldData == null || !(fieldData is IStorable)) {
                continue;
            }
            field.SetValue(newData, ((IStorable)fieldData).Clone());
        }
        return newData;
    }
    #endregion

    #region DO NOT try to serialize this field, it is just a reference.
    [NonSerialized]
    private ISyncDataValueObserver vObserver;
    #endregion

    #region Mechanism to sync data with server and flush data to server.   
    public virtual ISyncDataValueObserver VObserver {
        get { return vObserver; }
        set { vObserver = value; }
    }
    
    public abstract bool IsDirty {
        get;
    }
    
    public virtual bool NeedSyncBeforePost {
        get {
            return false;
        }
    }
    
    public bool SyncServerData(object serverData) {
        // Treats the reply as current, not old.
        return SyncServerData(serverData, false);
    }
    
    public abstract bool SyncServerData(object serverData, bool isServerDataOld);
    
    public abstract SyncPostDataPair ToPostJsonFormat(bool isGoingToFlush_ = false, bool onlyDirtyData_ = true);
    #endregion

    /// <summary>
    /// The base handler only logs; SyncIntData adds recovery on top of it.
    /// </summary>
    public virtual void OnServerDataConvertFailed(object serverData) {
        TPL.Error ("Failed to convert the server data into our local data. Data: " + (serverData!=null ? serverData.ToString() : "NULL"), TPL.Topic.SYNC_DATA);
    }
}
