using UnityEngine;
using System.Collections.Generic;

public class SyncBoolData : SyncPrimitiveBaseData
{
    #region Data part: server syncing, we only focus on needs
    [SerializeField]
    private bool enabled;
    #endregion

    #region Setter and getter
    public bool Enabled {
        get {
            return this.enabled;
        }
        set {
            if (this.enabled == false) {
                if (value == true) {
                    this.isDirty = true;
                    this.enabled = true;

                    if (this.VObserver != null)
                        this.VObserver.SyncDataLocalValueChanged ();
                }
            }
        }
    }

    public void _FORCE_CHANGE_VALUE(bool value_) {
        this.enabled = value_;
        this.isDirty = true;

        if (this.VObserver != null)
            this.VObserver.SyncDataLocalValueChanged();
    }
    #endregion

    #region To-Post format of syncing data. This one will be called after using ToPostFormat of parent's DICT.
    public override SyncPostDataPair ToPostJsonFormat (bool isGoingToFlush_ = false, bool onlyDirtyData_ = true)
    {
        if (!this.IsDirty) {
            if (onlyDirtyData_) {
                return new SyncPostDataPair();
            }
        }

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add (SyncBaseData.TYPE_MARK, this.GetType().ToString());

        data.Add (SyncBaseData.VALUE_MARK, new Dictionary<string, object>() { 
            { SyncBaseData.REAL_VALUE_MARK, this.enabled }}
            );
        
        return new SyncPostDataPair (data);
    }
    #endregion

    #region Parsing from server-supporting DICT to local data. ServerData will be the value, not including its name.
    public override bool SyncServerData (object serverData, bool isServerDataOld_ = false) {
        bool hasData = false;
        bool serverBool = false;

        try {
            if (serverData is Dictionary<string, object>) {
                Dictionary<string, object> data = (Dictionary<string, object>)serverData;

                if (data.ContainsKey (SyncBaseData.VALUE_MARK)) {
                    object valueData = data [SyncBaseData.VALUE_MARK];
                    if (valueData is Dictionary<string, object>) {
                        Dictionary<string, object> valueData2 = (Dictionary<string, object>)valueData;
                        if (valueData2.ContainsKey (SyncBaseData.REAL_VALUE_MARK)) {
                            serverBool = (bool)valueData2 [SyncBaseData.REAL_VALUE_MARK];
                            hasData = true;
                        }
                    }
                }
            }
        } catch {
            hasData = false;
        }

        if (hasData) {
            if (this.enabled) {
                if (serverBool) {
                    // for local true + remote true, it is not dirty anymore, because we already main track realizes this true, and then will use this true when player login next time.
                    this.isDirty = false;
                } else {
                    // this case is wrong that we cannot update value seft, we need to push it to server by making it dirty.
                    TPL.Warn ("local bool is true, but remote bool is false", TPL.Topic.SYNC_DATA, true);
                    this.isDirty = true;
                }
            } else {
                if (serverBool) {
                    // for local false + remote true, set it to true, no updating data to server, we need to keep remote true until we realize it !
                    this.enabled = true;
                    this.isDirty = false;
                } else {
                    // for local false + remote false,  it is not dirty anymore, because we already main track realizes this false, and then will use this false till remote is not false, or we set true natively.
                    this.isDirty = false;
                }
            }

            return true;
        } else {
            TPL.Warn ("server data type Boolean doesn't have value", TPL.Topic.SYNC_DATA, true);
            this.OnServerDataConvertFailed(serverData);
            return false;
        }
    }
    #endregion
}
