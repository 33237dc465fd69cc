/*
 * Base for a synced data namespace: subclasses declare fields of SyncBaseData types, and
 * reflection over those fields drives cloning, observer wiring, building post payloads, applying
 * server data and clearing. Local value changes reach this object through the observer interface
 * and are saved with GamePrefs. Flush posts this namespace together with any that QueueFlush has
 * queued. Each payload carries a version, raised on every flushed payload, and a per-install
 * version key. SyncServerData compares versions to tell each field whether the local copy is
 * newer. PostDeserialization must run after loading or clearing so the fields report back to their
 * namespace.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public interface ISyncDataValueObserver{
    void SyncDataLocalValueChanged();
}
public abstract class SyncDataNamespace : IStorable, IStorableRoot, ISyncDataValueObserver{
    public int version = 0;
    
    // ISyncDataValueObserver
    public bool autosaveWhenDataChanged = true;

    protected SyncDataNamespace(){}
    public abstract string Uuid { get; }
    public static string VERSION_KEY_ID = "tripeaks-syncdata-id";

    /// <summary>
    /// Backing delegate behind the explicit event accessors. It is invoked only at the end of
    /// SyncServerData.
    /// </summary>
    private Action _onSyncServerDataComplete;
    public event Action onSyncServerDataComplete
    {
        add{ _onSyncServerDataComplete += value; }
        remove{ _onSyncServerDataComplete -= value; }
    }

    void IStorableRoot.GetInfo( out string key )
    {
        key = this.Namespace;
    }

    /// <summary>
    /// Makes a shallow copy first, then replaces each field holding an IStorable with that value's
    /// own Clone, skipping NonSerialized fields. Nested storables are therefore not shared with the
    /// original, while other references still are.
    /// </summary>
    object IStorable.Clone()
    {
        var clone = (SyncDataNamespace)this.MemberwiseClone();
        FieldInfo[] fields = this.GetType().GetFields( SyncDataManager.BINDING_FLAGS );
        foreach( FieldInfo field in fields )
        {
			if (field.IsNotSerialized)
			{
				continue;
			}
            var val = field.GetValue( this );
            if (val==null || !(val is IStorable))
            {
                continue;
            }
            field.SetValue( clone, ((IStorable)val).Clone() );
        }
        return clone;
    }

    void ISyncDataValueObserver.SyncDataLocalValueChanged()
    {
        if( autosaveWhenDataChanged )
        {// do I need to save?
            GamePrefs.Save( this, true );
        }
    }

    public virtual string Namespace
    {
        get
        {
            return this.GetType().ToString();
        }
    }

    /// <summary>
    /// Resolves the per-install key in this order: the stored value, then the device id, then a new
    /// GUID, which is also reported. A fallback result is stored, so later calls return the same
    /// value.
    /// </summary>
    public static string GET_VERSION_KEY_VALUE()
    {
        string version_key_value = PermanentStorage.Get( SyncDataNamespace.VERSION_KEY_ID );
        if (string.IsNullOrEmpty(version_key_value))
        {
            version_key_value = PermanentStorage.Get(PlayerNetwork.DEVICE_ID_KEY);
            if (string.IsNullOrEmpty(version_key_value))
            {
                version_key_value = System.Guid.NewGuid().ToString();
                TripeaksAnalyticsV2.SendUIEvent("gen_version_key", version_key_value);
            }
            
            PermanentStorage.Store( SyncDataNamespace.VERSION_KEY_ID, version_key_value );
        }
        return version_key_value;
    }

    /// <summary>
    /// Makes this namespace the observer of every non-null SyncBaseData field.
    /// </summary>
    public virtual void PostDeserialization()
    {
        FieldInfo[] fields = this.GetType().GetFields( SyncDataManager.BINDING_FLAGS );
        foreach (FieldInfo field in fields)
        {
            object val = field.GetValue( this );
            if (val==null || !(val is SyncBaseData))
            {
                continue;
            }
            SyncBaseData syncBaseData = (SyncBaseData)val;
            syncBaseData.VObserver = this;
        }
    }

    /// <summary>
    /// True as soon as any field says it needs a sync before posting. False when none do or when
    /// there are no such fields.
    /// </summary>
    public bool NeedSyncBeforePost
    {
        get
        {
            FieldInfo[] fields = this.GetType().GetFields( SyncDataManager.BINDING_FLAGS );
            foreach (FieldInfo field in fields)
            {
                object val = field.GetValue( this );
                if (val==null || !(val is SyncBaseData))
                {
                    continue;
                }
                SyncBaseData syncBaseData = (SyncBaseData)val;
                if (syncBaseData.NeedSyncBeforePost)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Static and shared by every namespace. It holds the namespaces waiting for the next Flush by
    /// any of them, and StaticCleanup empties it.
    /// </summary>
    static List<SyncDataNamespace> queuedNamespaces = new List<SyncDataNamespace>();
    /// <summary>
    /// Queues this namespace without duplicates and saves it locally, but posts nothing until some
    /// namespace calls Flush.
    /// </summary>
    public void QueueFlush()
    {
        if( !queuedNamespaces.Contains(this) )
        {
            queuedNamespaces.Add(this);
        }

        GamePrefs.Save(this, true);
    }

    public static void StaticCleanup()
    {
        queuedNamespaces.Clear();
    }
    /// <summary>
    /// Copies and clears the queue before posting, then adds this namespace if it is absent, so one
    /// Post carries each namespace once. Example: with A and B queued, C.Flush posts A, B and C and
    /// leaves the queue empty.
    /// </summary>
    public void Flush()
    {
        List<SyncDataNamespace> sendTheseNamespaces = new List<SyncDataNamespace>();
        sendTheseNamespaces.AddRange( queuedNamespaces );
        queuedNamespaces.Clear();

        if( !sendTheseNamespaces.Contains(this) )
        {
            sendTheseNamespaces.Add(this);
        }

        SyncDataNetwork.Inst.Post( sendTheseNamespaces, null );

        GamePrefs.Save(this, true);
    }
    
    
    /// <summary>
    /// Returns null when Uuid is empty or when no field has data to send. Each field contributes
    /// under its field name. When isGoingToFlush_ is set, the version is raised before it is
    /// written, so 4 becomes 5 and 5 is sent.
    /// </summary>
    public Dictionary<string, object> GetPostData( bool onlyDirtyData_ = true, bool isGoingToFlush_ = false )
    {
        if( string.IsNullOrEmpty(this.Uuid) )
        {
            TPL.Warn( "try to get post data without uuid.", TPL.Topic.SYNC_DATA );
            return null;
        }

        Dictionary<string, object> valuesMap = new Dictionary<string, object>();

        bool hasData = false;
        FieldInfo[] fields = this.GetType().GetFields( SyncDataManager.BINDING_FLAGS );
        foreach (FieldInfo field in fields)
        {
            object val = field.GetValue( this );
            if (val==null || !(val is SyncBaseData))
            {
                continue;
            }
            SyncBaseData syncBaseData = (SyncBaseData)val;
            SyncPostDataPair pair = syncBaseData.ToPostJsonFormat( isGoingToFlush_, onlyDirtyData_ );
            if (pair.hasData)
            {
                valuesMap.Add( field.Name, pair.data );
                hasData = true;
            }
        }

        if (!hasData)
        {
            return null;
        }

        Dictionary<string, object> returnVal = new Dictionary<string, object>();
        returnVal.Add( "uuid", this.Uuid );
        if (isGoingToFlush_)
        {
            ++version;
        }
        returnVal.Add( "versionValue", version );
        string versionKey = SyncDataNamespace.GET_VERSION_KEY_VALUE();
        returnVal.Add( "versionKey", versionKey );
        returnVal.Add( "jsonData", valuesMap );
        return returnVal;
    }
    public void SyncServerData( SyncServerNamespace serverData, bool shouldSaveAndSync = true )
    {
        if( serverData != null )
        {
            Dictionary<string, object> valuesMap = serverData.jsonData;
            foreach( string name in valuesMap.Keys )
            {
                FieldInfo field = this.GetType().GetField( name, SyncDataManager.BINDING_FLAGS );
                if( field == null || !field.FieldType.IsSubclassOf( typeof(SyncBaseData) ) )
                {
                    continue;
                }
                object val = field.GetValue( this );
                if( val == null )
                {
                    val = Activator.CreateInstance( field.FieldType );
                    field.SetValue( this, val );
                }
                SyncBaseData syncBaseData = (SyncBaseData)val;

                // The flag is true when the server version is older than the local one, for
                // example server 3 and local 5.
                syncBaseData.SyncServerData( valuesMap[name], serverData.versionValue < this.version );
            }
            // Keeps the higher version: server 7 over local 5 sets 7, while server 3 leaves 5.
            if (serverData.versionValue > version)
            {
                version = serverData.versionValue;
            }
        }
        // This runs even when serverData is null. Handler exceptions are logged and not rethrown,
        // so the save above stands.
        if( shouldSaveAndSync )
        {
            GamePrefs.Save( this, true );
            if( _onSyncServerDataComplete != null )
            {
                try
                {
                    _onSyncServerDataComplete();
                }
                catch( Exception e )
                {
                    Debug.LogException(e);
                }
            }
        }
    }
    public void FailedPost()
    {
        
    }
    
    
    /// <summary>
    /// Resets the version to 0 and replaces each non-null SyncBaseData field with a fresh instance
    /// of its runtime type, leaving null fields null. It then re-runs PostDeserialization so the
    /// new objects get this namespace as their observer, and saves.
    /// </summary>
    public virtual void ClearData()
    {
        version = 0;
        FieldInfo[] fields = this.GetType().GetFields( SyncDataManager.BINDING_FLAGS );
        foreach (FieldInfo field in fields)
        {
            object val = field.GetValue( this );
            if (val==null || !(val is SyncBaseData))
            {
                continue;
            }
            val = Activator.CreateInstance(val.GetType());
            field.SetValue( this, val );
        }
        this.PostDeserialization();

        GamePrefs.Save( this, true );
    }
}
