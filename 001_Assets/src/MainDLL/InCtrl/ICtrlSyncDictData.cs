/*
 * Presents a SyncInternalDict of named SyncBaseData entries as a single sync node. Reads,
 * dirtiness, observer changes, posts and server replies are delegated to the inner dictionary.
 * Changes made through the indexer or Add notify the observer.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * This one is actually a dictionary of SyncBaseData.
 * 
 */
public class SyncDictData : SyncBaseData, IStorable
{
    #region Data part: server syncing, we only focus on needs
    [SerializeField]
    private SyncInternalDict dict = new SyncInternalDict();
    #endregion

    #region Data constructor, just construct all default data, but need ServerSynchronizer() to sync data before use it.
    public SyncDictData() {
        // Routes conversion failures raised by the inner dictionary to the base logging handler.
        this.dict.OnServerDataConvertFailed += this.OnServerDataConvertFailed;
    }
    #endregion

    #region Mechanism to clone data
    /// <summary>
    /// Builds a fresh instance so that its constructor subscribes the event on the copy, then
    /// clones the inner dictionary; the observer is not carried over.
    /// </summary>
    object IStorable.Clone() {
        SyncDictData t = new SyncDictData();
        t.dict = (SyncInternalDict)((IStorable)this.dict).Clone();
        return t;
    }
    #endregion

    #region Setter and getter
    public SyncBaseData this[string key_] { 
        get { 
            return this.dict[key_];
        }
        set {
            this.dict[key_] = value;

            if (this.VObserver != null)
                this.VObserver.SyncDataLocalValueChanged ();
        }
    }

    public bool Contains(string key_) {
        return this.dict.Contains (key_);
    }

    public int Count {
        get {
            return this.Keys.Count;
        }
    }
    
    public List<string> Keys {
        get {
            return dict.Keys;
        }
    }
    #endregion
    
    #region Mechanism to sync data with server and flush data to server.
    public override ISyncDataValueObserver VObserver {
        get {
            return base.VObserver;
        }
        set {
            base.VObserver = value;
            this.dict.UpdateDataObservers(this.VObserver);
        }
    }

    public override bool IsDirty {
        get {
            return this.dict.IsDirty;
        }
    }
    
    public void Add(string key_, SyncBaseData data_) {
        // The entry receives this node's observer before it is stored, so its own later changes
        // are reported.
        data_.VObserver = this.VObserver;
        this.dict.Add(key_, data_);

        if (this.VObserver != null)
            this.VObserver.SyncDataLocalValueChanged ();
    }
    #endregion

    #region Parsing from server-supporting DICT to local data. ServerData will be the value, not including its name.
    public override bool SyncServerData (object serverData, bool isServerDataOld_ = false) {
        return this.dict.SyncServerData (serverData, isServerDataOld_);
    }
    #endregion

    #region To-Post format of syncing data. This one will be called after using ToPostFormat of parent's DICT.
    /// <summary>
    /// A clean node gives an empty pair unless onlyDirtyData_ is false; otherwise the inner
    /// dictionary's result is wrapped as the post data.
    /// </summary>
    public override SyncPostDataPair ToPostJsonFormat (bool isGoingToFlush_, bool onlyDirtyData_)
    {
        if (onlyDirtyData_ && !this.IsDirty) {
            return new SyncPostDataPair();
        }

        return new SyncPostDataPair(dict.ToPostJsonFormat(isGoingToFlush_, onlyDirtyData_));
    }
    #endregion
}
