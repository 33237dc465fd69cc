/*
 * Holds an integer as a last server value plus two pending deltas. clientPending holds local
 * changes not yet posted, and serverPending holds posted deltas that the server has not yet
 * confirmed. ApplyDelta adds to clientPending within [min, max]. Flushing moves clientPending into
 * serverPending. A server reply then sets the server value and either drops serverPending or
 * restores it to clientPending.
 */
using UnityEngine;
using System.Collections.Generic;

public class SyncIntData : SyncPrimitiveBaseData
{
    #region Data part: server syncing, we only focus on needs
    public int lastServerValue = 0;
    public int clientPending = 0;
    public int serverPending = 0;

    public int min = 0;
    public int max = int.MaxValue;
    #endregion

    #region Mechanism to sync data with server and flush data to server.
    public override bool IsDirty {
        get {
            return this.clientPending != 0;
        }
    }

    /// <summary>
    /// For example, a server value of 10, 3 posted and awaiting a reply, and 2 changed locally give
    /// 15.
    /// </summary>
    public int Data {
        get {
            return this.lastServerValue + this.clientPending + this.serverPending;
        }
    }

    /// <summary>
    /// True while a posted delta has not been confirmed by a server reply.
    /// </summary>
    public override bool NeedSyncBeforePost {
        get {
            return this.serverPending != 0;
        }
    }
    #endregion

    #region Local operation
    /// <summary>
    /// A delta that would leave Data outside [min, max] is cut so that Data lands on the nearest
    /// bound, and false is returned. For example, Data 10 with min 0 and delta -15 gives -5, which
    /// clamps to 0, so clientPending drops by 10.
    /// </summary>
    public bool ApplyDelta (int delta) {
        int realResult = this.Data + delta;

        if (realResult >= this.min && realResult <= this.max) {
            this.clientPending += delta;
            if (this.VObserver != null)
                this.VObserver.SyncDataLocalValueChanged ();
            
            return true;
        } else {
            TPL.Warn(string.Format("failed to apply delta {0} because {1} is not in range of [{2},{3}]", delta, realResult, this.min, this.max), TPL.Topic.SYNC_DATA, true);

            realResult = Mathf.Clamp(realResult, this.min, this.max);
            this.clientPending += realResult - this.Data;

            if (this.VObserver != null)
                this.VObserver.SyncDataLocalValueChanged ();

            return false;
        }
    }
    #endregion

    #region To-Post format of syncing data. This one will be called after using ToPostFormat of parent's DICT.
    /// <summary>
    /// Posts only the unsent delta under the real-value key, adding min and max only when they
    /// differ from their defaults.
    /// </summary>
    public override SyncPostDataPair ToPostJsonFormat (bool isGoingToFlush_ = false, bool onlyDirtyData_ = true)
    {
        if (onlyDirtyData_ && !this.IsDirty) {
            return new SyncPostDataPair();
        }

        Dictionary<string, object> realData = new Dictionary<string, object>();
        realData.Add (SyncBaseData.REAL_VALUE_MARK, this.clientPending);
        if (this.min != 0)
            realData.Add ("min", this.min);
        if (this.max != int.MaxValue)
            realData.Add ("max", this.max);
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add (SyncBaseData.TYPE_MARK, this.GetType().ToString());
        data.Add (SyncBaseData.VALUE_MARK, realData);

        // Flushing keeps Data unchanged but makes IsDirty false until the server answers.
        if (isGoingToFlush_) {
            this.serverPending += this.clientPending;
            this.clientPending = 0;

            if (this.VObserver != null)
                this.VObserver.SyncDataLocalValueChanged ();
        }
        
        return new SyncPostDataPair(data);
    }
    #endregion

    #region Parsing from server-supporting DICT to local data. ServerData will be the value, not including its name.
    /// <summary>
    /// Expects a dictionary whose value-mark entry holds the integer under the real-value key. Any
    /// other shape, including an exception while unpacking, fails and returns false.
    /// </summary>
    public override bool SyncServerData (object serverData, bool isServerDataOld_ = false) {
        Dictionary<string, object> realServerData = null;

        try {
            if (serverData is Dictionary<string, object>) {
                Dictionary<string, object> data = (Dictionary<string, object>)serverData;

                if (data.ContainsKey (SyncBaseData.VALUE_MARK)) {
                    object valueData = data [SyncBaseData.VALUE_MARK];
                    if (valueData is Dictionary<string, object>) {
                        realServerData = (Dictionary<string, object>)valueData;
                    }
                }
            } else {
                TPL.Warn ("server data type Number doesn't have value", TPL.Topic.SYNC_DATA, true);
                this.OnServerDataConvertFailed(serverData);
                return false;
            }
        } catch {
            realServerData = null;
        }

        if (realServerData == null || !(realServerData is Dictionary<string, object>)) {
            TPL.Warn ("server data type Number doesn't have value", TPL.Topic.SYNC_DATA, true);
            this.OnServerDataConvertFailed(serverData);
            return false;
        }

        if (realServerData.ContainsKey (SyncBaseData.REAL_VALUE_MARK)) {
            int serverInt = System.Convert.ToInt32(realServerData[SyncBaseData.REAL_VALUE_MARK]);
            this.lastServerValue = serverInt;
            
            // An old reply does not yet include the posted delta, so the delta returns to
            // clientPending to be posted again. For example, with a server value of 10 and 5
            // pending, a current reply of 15 leaves Data at 15, while an old reply of 10 adds 5 to
            // clientPending.
            if (isServerDataOld_) {
                this.clientPending += this.serverPending;
            }
            this.serverPending = 0;
        }

        return true;
    }

    public override void OnServerDataConvertFailed (object serverData) {
        base.OnServerDataConvertFailed (serverData);
        // On a failed reply, the posted delta goes back to clientPending so the next post carries
        // it.
        this.clientPending += this.serverPending;
        this.serverPending = 0;

        if (this.VObserver != null)
            this.VObserver.SyncDataLocalValueChanged ();
    }
    #endregion
}
