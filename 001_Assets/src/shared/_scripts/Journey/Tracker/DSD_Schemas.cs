/*
 * Implements the synced data containers that mirror player values between local storage and a
 * server. SyncInternalDict keeps named SyncBaseData entries, each tagged with a state. It builds
 * the post payload from them, wrapping values into a type/value/real-value envelope when needed,
 * and merges server dictionaries back in, creating entries from the server's type name when a key
 * is unknown locally. SyncListData stores its items in a SyncInternalDict under generated unique
 * keys and walks them with an Iterator. SyncPrimitiveData holds one primitive or string, sets a
 * dirty flag on local change, and reconciles it against server values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SyncInternalDict : IStorable
{
    /// <summary>
    /// Add marks an entry NEW, the indexer setter marks a replaced entry MOD, and a successful sync
    /// with fresh server data marks it OK. DEL entries are left out of posts. Values start at 1.
    /// </summary>
    protected enum ENTRY_STATE
    {
        MOD = 1,
        DEL,
        NEW,
        OK
    }

    [Serializable]
    protected class DictPair : IStorable
    {
        public ENTRY_STATE state;
        public SyncBaseData data;

        public DictPair() { }
        public DictPair(SyncBaseData data_)
        {
            state = ENTRY_STATE.NEW;
            data = data_;
        }

        /// <summary>
        /// Copies the state and replaces the copied data reference with the data's own IStorable
        /// clone, so the copy does not share the data object.
        /// </summary>
        object IStorable.Clone()
        {
            DictPair newObj = (DictPair)MemberwiseClone();
            newObj.state = state;
            newObj.data = (data != null) ? (SyncBaseData)((IStorable)data).Clone() : null;
            return newObj;
        }
    }

    [SerializeField]
    protected Dictionary<string, DictPair> dict = new Dictionary<string, DictPair>();

    public event Action<object> OnServerDataConvertFailed;

    /// <summary>
    /// Clones every pair through DictPair's Clone. Subscribers of OnServerDataConvertFailed are not
    /// carried over to the new object.
    /// </summary>
    object IStorable.Clone()
    {
        SyncInternalDict newObj = new SyncInternalDict();

        foreach(string key in dict.Keys)
        {
            newObj.dict.Add(key, (DictPair)((IStorable)dict[key]).Clone());
        }

        return newObj;
    }

    /// <summary>
    /// Points every entry's value observer at the given one, so local changes in nested data reach
    /// the same observer. Null pairs or null data only log a warning.
    /// </summary>
    public void UpdateDataObservers(ISyncDataValueObserver observer_)
    {
        ICollection<DictPair> allPairs = dict.Values;
        foreach(DictPair pair in allPairs)
        {
            if (pair != null && pair.data != null)
            {
                pair.data.VObserver = observer_;
            }
            else
            {
                TPL.Warn("Update null data...", TPL.Topic.SYNC_DATA);
            }
        }
    }

    /// <summary>
    /// True when any entry is not OK (NEW, MOD or DEL) or its data reports dirty; an empty dict is
    /// clean.
    /// </summary>
    public bool IsDirty
    {
        get
        {
            foreach (DictPair pair in dict.Values)
            {
                if (pair.state != ENTRY_STATE.OK)
                    return true;

                if (pair.data.IsDirty)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Getting a missing key returns null. Setting an existing key swaps in the new data and marks
    /// it MOD. Setting a new key adds it as NEW.
    /// </summary>
    public SyncBaseData this[string key_]
    {
        get
        {
            if (dict.ContainsKey(key_))
            {
                return dict[key_].data;
            }
            else
            {
                return null;
            }
        }

        set
        {
            if (dict.ContainsKey(key_))
            {
                dict[key_].data = value;
                dict[key_].state = ENTRY_STATE.MOD;
            }
            else
            {
                Add(key_, value);
            }
        }
    }

    /// <summary>
    /// Keys copies the dictionary's keys into a new list, so each check costs a full copy.
    /// </summary>
    public bool Contains(string key_)
    {
        return Keys.Contains(key_);
    }

    public List<string> Keys
    {
        get { return new List<string>(dict.Keys); }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate key, so callers that may repeat a key
    /// go through the indexer instead.
    /// </summary>
    public void Add(string key_, SyncBaseData data_)
    {
        dict.Add(key_, new DictPair(data_));
    }

    /// <summary>
    /// Builds a key-to-value map for posting. NEW entries always post their full value, because
    /// onlyDirty is forced to false. MOD and OK entries post only when their data returns hasData
    /// under the caller's onlyDirty setting, and DEL entries are left out. Values not already in
    /// envelope form are wrapped with the data's runtime type name.
    /// </summary>
    public object ToPostJsonFormat(bool isGoingToFlush_ = false, bool onlyDirtyData_ = true)
    {
        Dictionary<string, object> res = new Dictionary<string, object>();

        foreach (string key in dict.Keys)
        {
            ENTRY_STATE state = dict[key].state;

            if (state == ENTRY_STATE.NEW)
            {
                if (dict.ContainsKey(key))
                {
                    SyncPostDataPair postPair = dict[key].data.ToPostJsonFormat(isGoingToFlush_, false);
                    if(NeedWrapForPost(postPair.data))
                    {
                        postPair.data = WrapData(postPair.data, dict[key].data.GetType().ToString());
                    }
                    res.Add(key, postPair.data);
                }
            }
            else if (state == ENTRY_STATE.MOD)
            {
                if (dict.ContainsKey(key))
                {
                    SyncPostDataPair postPair = dict[key].data.ToPostJsonFormat(isGoingToFlush_, onlyDirtyData_);
                    if (postPair.hasData)
                    {
                        if (NeedWrapForPost(postPair.data))
                        {
                            postPair.data = WrapData(postPair.data, dict[key].data.GetType().ToString());
                        }
                        res.Add(key, postPair.data);
                    }
                }
            }
            else if (state == ENTRY_STATE.DEL)
            {
                continue;
            }
            else
            {
                if (dict.ContainsKey(key))
                {
                    SyncPostDataPair postPair = dict[key].data.ToPostJsonFormat(isGoingToFlush_, onlyDirtyData_);
                    if (postPair.hasData)
                    {
                        if (NeedWrapForPost(postPair.data))
                        {
                            postPair.data = WrapData(postPair.data, dict[key].data.GetType().ToString());
                        }
                        res.Add(key, postPair.data);
                    }
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Returns false, raising OnServerDataConvertFailed, only when the input is null or not a
    /// string-keyed dictionary. Failures in single entries are skipped or reported to that entry,
    /// and the call still returns true.
    /// </summary>
    public bool SyncServerData(object serverData_, bool isServerDataOld_ = false)
    {
        if (serverData_ == null || (serverData_ is Dictionary<string, object>) == false)
        {
            if (OnServerDataConvertFailed != null)
                OnServerDataConvertFailed(serverData_);
            return false;
        }

        Dictionary<string, object> serverData = (Dictionary<string, object>)serverData_;

        // If the top level is {VALUE_MARK: {REAL_VALUE_MARK: dict}}, that inner dict is used as
        // the entry map; otherwise the top level is used as it is.
        if (serverData.ContainsKey(SyncBaseData.VALUE_MARK))
        {
            if (serverData[SyncBaseData.VALUE_MARK] is Dictionary<string, object>)
            {
                Dictionary<string, object> realDataDict = (Dictionary<string, object>)serverData[SyncBaseData.VALUE_MARK];
                if (realDataDict.ContainsKey(SyncBaseData.REAL_VALUE_MARK) && realDataDict[SyncBaseData.REAL_VALUE_MARK] is Dictionary<string, object>)
                {
                    serverData = (Dictionary<string, object>)realDataDict[SyncBaseData.REAL_VALUE_MARK];
                }
            }
        }

        foreach (string key in serverData.Keys)
        {
            Dictionary<string, object> serverEntry = null;
            // Entries that are not dictionaries, or that fail IsServerEntryValid, are skipped
            // without any report.
            if (serverData[key] is Dictionary<string, object>)
            {
                serverEntry = (Dictionary<string, object>)serverData[key];
                if (IsServerEntryValid(serverEntry) == false)
                    continue;
            }
            else
            {
                continue;
            }

            if (dict.ContainsKey(key))
            {
                SyncBaseData existingData = dict[key].data;
                // When the server data is marked old, a successful sync leaves the entry's state
                // alone, so local NEW or MOD entries are still posted later.
                bool isSynced = existingData.SyncServerData(serverEntry, isServerDataOld_);
                if (isSynced == true)
                {
                    if (isServerDataOld_ == false)
                    {
                        dict[key].state = ENTRY_STATE.OK;
                    }
                }
                else
                {
                    if (dict[key] != null)
                        dict[key].data.OnServerDataConvertFailed(serverData);
                }
            }
            else
            {
                //the recorded data doesn't exist on local data, then:
                //1. create an instance from type information
                //2. put the vale to it
                //3. add this data to the local dict
                string typeName = (string)serverEntry[SyncBaseData.TYPE_MARK];
                // The type name is read from the entry's TYPE_MARK, which WrapData fills from
                // GetType().ToString() when posting. If it resolves to no type, the key is
                // skipped.
                Type dataType = Ixviro.V1_1.ReflectionUtil.GetType(typeName);
                if (dataType == null)
                {
                    continue;
                }

                // Activator.CreateInstance needs a public parameterless constructor. The new
                // object is added as OK only if it is a SyncBaseData and accepts the server entry;
                // otherwise it is dropped.
                object dataObj = Activator.CreateInstance(dataType);
                if (dataObj is SyncBaseData)
                {
                    if (((SyncBaseData)dataObj).SyncServerData(serverEntry, false))
                    {
                        dict.Add(key, new DictPair((SyncBaseData)dataObj));
                        dict[key].state = ENTRY_STATE.OK;
                    }
                }
            }
        }

        return true;
    }

    //data format (server version)
    //{ ... , "XXX": {"__type": "XXXXXX", "__value": {}}, ...  }
    //{ ... , "XXX": {"__type": "XXXXXX", "__value": {"__realvalue": ...}}, ...  }
    private bool IsServerEntryValid(Dictionary<string, object> serverEntry)
    {
        // A valid entry needs TYPE_MARK plus a VALUE_MARK dictionary that contains
        // REAL_VALUE_MARK. The real value itself may be of any type, including null.
        if (serverEntry.ContainsKey(SyncBaseData.TYPE_MARK) == false)
        {
            return false;
        }

        if (serverEntry.ContainsKey(SyncBaseData.VALUE_MARK) == false || (serverEntry[SyncBaseData.VALUE_MARK] is Dictionary<string, object>) == false)
        {
            return false;
        }
        Dictionary<string, object> valueDict = (Dictionary<string, object>)serverEntry[SyncBaseData.VALUE_MARK];
        if (valueDict.ContainsKey(SyncBaseData.REAL_VALUE_MARK) == false)
        {
            return false;
        }

        return true;
    }

    //data format (post version)
    //1, { "XXX": (local value), ...  }
    //2, { "XXX": { "__type": "XXXXXX", "__value": { "__realvalue": (local value) } }, ...  }
    private bool NeedWrapForPost(object data)
    {
        // Returns false only for a dictionary already shaped as {TYPE_MARK, VALUE_MARK:
        // {REAL_VALUE_MARK}}. Any scalar, or a dictionary of any other shape, gets wrapped.
        if ((data is Dictionary<string, object>) == false)
        {
            //for new data type which local value is not a dictionary, eg, Vec2Data
            return true;
        }

        Dictionary<string, object> d = (Dictionary<string, object>)data;
        if (d.ContainsKey(SyncBaseData.TYPE_MARK) == false || d.ContainsKey(SyncBaseData.VALUE_MARK) == false)
        {
            //for new data type which local value is a dictionary, eg, SyncDictData
            return true;
        }

        if ((d[SyncBaseData.VALUE_MARK] is Dictionary<string, object>) == false)
        {
            return true;
        }

        Dictionary<string, object> valueDict = (Dictionary<string, object>)d[SyncBaseData.VALUE_MARK];
        if (valueDict.ContainsKey(SyncBaseData.REAL_VALUE_MARK) == false)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Produces {TYPE_MARK: typeName_, VALUE_MARK: {REAL_VALUE_MARK: data_}}, the same shape
    /// IsServerEntryValid accepts from the server.
    /// </summary>
    private Dictionary<string, object> WrapData(object data_, string typeName_)
    {
        Dictionary<string, object> res = new Dictionary<string, object>();
        Dictionary<string, object> vDict = new Dictionary<string, object>();

        res.Add(SyncBaseData.TYPE_MARK, typeName_);
        res.Add(SyncBaseData.VALUE_MARK, vDict);
        vDict.Add(SyncBaseData.REAL_VALUE_MARK, data_);

        return res;
    }
}

/// <summary>
/// Because the list is stored as a SyncInternalDict, it gets per-entry states, post building and
/// server merging from there. Items are visited in the inner dictionary's key enumeration order.
/// </summary>
public class SyncListData : SyncBaseData, IStorable
{
    //implementation is similar to SyncDictData
    //the difference is:
    //I can not count data index when data is changed locally.
    //So, I convert the key to different string.(Now, I use uuid)

    [SerializeField]
    private SyncInternalDict dict = new SyncInternalDict();

    public SyncListData()
    {
        // Routes the inner dict's conversion-failure event to this object's
        // OnServerDataConvertFailed.
        dict.OnServerDataConvertFailed += OnServerDataConvertFailed;
    }

    /// <summary>
    /// The copy's inner dict is the cloned one, which replaces the dict its constructor created.
    /// </summary>
    object IStorable.Clone()
    {
        SyncListData newObj = new SyncListData();
        newObj.dict = (SyncInternalDict)((IStorable)dict).Clone();
        return newObj;
    }

    public Iterator GetIterator()
    {
        return new Iterator(this);
    }

    /// <summary>
    /// Each item is keyed by a new GUID plus its hash code, so adding the same object twice makes
    /// two entries. The item takes on this list's observer before it is inserted, and the observer
    /// is then told of the change.
    /// </summary>
    public void Add(SyncBaseData data_)
    {
        data_.VObserver = this.VObserver;
        dict.Add(Guid.NewGuid().ToString() + "_" + data_.GetHashCode().ToString(), data_);
        if (this.VObserver != null)
        {
            this.VObserver.SyncDataLocalValueChanged();
        }
    }

    /// <summary>
    /// Counts a fresh copy of the key list on every call.
    /// </summary>
    public int Count
    {
        get { return dict.Keys.Count; }
    }

    /// <summary>
    /// Setting the observer pushes it down to every stored item, so nested changes are reported to
    /// the same observer.
    /// </summary>
    public override ISyncDataValueObserver VObserver
    {
        get
        {
            return base.VObserver;
        }
        set
        {
            base.VObserver = value;
            dict.UpdateDataObservers(this.VObserver);
        }
    }

    public override bool IsDirty
    {
        get
        {
            return dict.IsDirty;
        }
    }

    public override bool SyncServerData(object serverData, bool isServerDataOld_ = false)
    {
        return dict.SyncServerData(serverData, isServerDataOld_);
    }

    /// <summary>
    /// With onlyDirty set and nothing dirty, returns a default SyncPostDataPair, which
    /// SyncInternalDict checks through hasData.
    /// </summary>
    public override SyncPostDataPair ToPostJsonFormat(bool isGoingToFlush_, bool onlyDirtyData_)
    {
        if (onlyDirtyData_ && IsDirty == false)
        {
            return new SyncPostDataPair();
        }

        return new SyncPostDataPair(dict.ToPostJsonFormat(isGoingToFlush_, onlyDirtyData_));
    }

    //The iterator returned is not thread safe.
    public class Iterator
    {
        private SyncInternalDict dictData;
        private int index = 0;
        /// <summary>
        /// Filled with a copy of the keys when the iterator is created, so items added later are
        /// not visited.
        /// </summary>
        private List<string> keys = new List<string>();

        public Iterator(SyncListData listData_)
        {
            dictData = listData_.dict;
            keys = dictData.Keys;
        }

        public SyncBaseData Data
        {
            get
            {
                // Reading past the end returns null, which is how a walk detects its end.
                if (keys.Count > index)
                {
                    return dictData[keys[index]];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Writing past the end logs an error and changes nothing. Within range, the dict's
                // indexer replaces the item and marks its entry MOD.
                if (keys.Count <= index)
                {
                    TPL.Error("Attempting to set out-of-range List Local Data", TPL.Topic.LIVEOPS);                    
                }
                else
                {
                    dictData[keys[index]] = value;
                }
            }
        }

        /// <summary>
        /// Advances and returns the same iterator, so calls can be chained; the bound is only
        /// checked when Data is used.
        /// </summary>
        public Iterator Next()
        {
            index += 1;
            return this;
        }
    }
}

/// <summary>
/// Dirty state is a single serialized flag. Subclasses set it on a local change, and it is cleared
/// when the server confirms the same value.
/// </summary>
public abstract class SyncPrimitiveBaseData : SyncBaseData
{
    [SerializeField]
    protected bool isDirty = false;

    protected SyncPrimitiveBaseData() { }

    public override bool IsDirty
    {
        get
        {
            return this.isDirty;
        }
    }
}

public class SyncPrimitiveData<T> : SyncPrimitiveBaseData, IStorable
{
    [SerializeField]
    private T data;

    public SyncPrimitiveData(){}

    public SyncPrimitiveData(T data_)
    {
        Data = data_;
    }

    /// <summary>
    /// A member-wise copy is enough because the held value is a primitive or a string.
    /// </summary>
    object IStorable.Clone()
    {
        SyncPrimitiveData<T> newObj = (SyncPrimitiveData<T>)MemberwiseClone();
        return newObj;
    }

    public T Data
    {
        get
        {
            return data;
        }

        set
        {
            // A non-null value whose runtime type is neither primitive nor string, such as a
            // decimal or a DateTime, causes a FormatException; null is accepted.
            if(value != null && value.GetType().IsPrimitive == false && value.GetType() != typeof(string))
            {
                string msg = "Non-primitive type, non-string is not supported here! Type: " + value.GetType();
                TPL.Error(msg, TPL.Topic.SYNC_DATA);
                throw new FormatException(msg);
            }
            // Once dirty, the flag stays set even if the value is changed back; e.g. going 1 to 2
            // to 1 stays dirty until a server sync sees the same value.
            if (isDirty == false)
            {
                isDirty = !object.Equals(this.data, value);
            }
            this.data = value;

            if (VObserver != null)
            {
                VObserver.SyncDataLocalValueChanged();
            }
        }
    }

    /// <summary>
    /// Old server data is accepted and changes nothing. Otherwise the value comes from the
    /// envelope's REAL_VALUE_MARK, or the input itself is used, and is converted with
    /// Convert.ChangeType. An equal value clears the dirty flag, while a different value overwrites
    /// local data only when it is not dirty, so unsynced local edits are kept.
    /// </summary>
    public override bool SyncServerData(object serverData, bool isServerDataOld_ = false)
    {
        try
        {
            if(isServerDataOld_ == false)
            {
                bool succStatus = false;
                T serverValue = default(T);

                if (serverData is Dictionary<string, object>)
                {
                    Dictionary<string, object> wrappedData = (Dictionary<string, object>)serverData;
                    if (wrappedData.ContainsKey(SyncBaseData.VALUE_MARK) && (wrappedData[SyncBaseData.VALUE_MARK] is Dictionary<string, object>))
                    {
                        Dictionary<string, object> valueDict = (Dictionary<string, object>)wrappedData[SyncBaseData.VALUE_MARK];
                        if (valueDict.ContainsKey(SyncBaseData.REAL_VALUE_MARK))
                        {
                            object rawValue = valueDict[SyncBaseData.REAL_VALUE_MARK];
                            // ChangeType throws for values it cannot convert, such as null to int;
                            // the catch below then reports the failure and returns false.
                            serverValue = (T)System.Convert.ChangeType(rawValue, typeof(T));
                            succStatus = true;
                        }
                    }
                }
                else
                {
                    serverValue = (T)System.Convert.ChangeType(serverData, typeof(T));                    
                    succStatus = true;
                }

                if (succStatus == true)
                {
                    bool isValueEqual = object.Equals(data, serverValue);
                    if (isValueEqual == true && isDirty == true)
                    {
                        isDirty = false;
                    }
                    else if (isValueEqual == false && isDirty == false)
                    {
                        // The server value is written to the field directly, bypassing the Data
                        // setter, so no observer is notified and the flag stays clean.
                        this.data = serverValue;
                    }
                }
                else
                {
                    TPL.Error(" On Convert Server Data Failed", TPL.Topic.SYNC_DATA);
                    OnServerDataConvertFailed(serverData);
                    return false;
                }
            }

            return true;
        }
        catch (System.Exception e)
        {
            TPL.Error(e.Message + " On Convert Server Data Failed", TPL.Topic.SYNC_DATA);
            OnServerDataConvertFailed(serverData);
            return false;
        }
    }

    /// <summary>
    /// Posts the raw value without wrapping; SyncInternalDict adds the envelope. Posting does not
    /// clear the dirty flag.
    /// </summary>
    public override SyncPostDataPair ToPostJsonFormat(bool isGoingToFlush_ = false, bool onlyDirtyData = true)
    {
        if(onlyDirtyData == true && IsDirty == false)
        {
            return new SyncPostDataPair();
        }
        return new SyncPostDataPair((object)data);
    }
}
