/*
 * Keeps the inbox's message tab in step with the server and drops club invitation and request
 * messages that have gone stale. UpdateInboxMsg and GetInboxMsg both fetch the player's list
 * through InboxNetwork and pass it through CleanExpiredMsgs. That filter relies on the static
 * savedData loaded in Awake, which records when each such message was first seen and is saved
 * through GamePrefs. Stale messages are removed from the result and deleted on the server in one
 * call with underscore-joined ids. RemoveMsgById removes shown items from both the UI and the
 * server.
 */
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

public class InboxMessagesManager : MonoBehaviour 
{
    public static InboxMessagesManager Inst;
	public static string KICK_MSG_KEY = "UNSEEN_KICK_MSG";
    public static string KICK_CLUB_NAME = "KICK_CLUB_NAME";

    public List<GameObject> itemObjList = new List<GameObject>();

    /// <summary>
    /// Compared in IsExpired against the hours elapsed since a message was first seen by this
    /// client, not since the server created it.
    /// </summary>
    public static double hoursToExpire = 168;//7 days 

    /// <summary>
    /// Persisted record of first-seen times, kept as one JSON object string that maps message id to
    /// a DateTime tick count.
    /// </summary>
    public class InboxTimestampSavedData : IStorable, IStorableRoot
    {
        private static string SAVE_KEY = "INBOX_MSG_TIMESTAMP";
        public string json_timestamp = string.Empty;

        void IStorableRoot.GetInfo(out string key)
        {
            key = SAVE_KEY;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Reports whether msgId is being seen for the first time. As a side effect it stores the
        /// current ticks for it and saves the whole record at once, so a second call for the same
        /// id returns false.
        /// </summary>
        public bool IsNewTimestamp(string msgId)
        {
            var data = new Dictionary<string, object>();

            if (json_timestamp != string.Empty)
            {
                var o = MiniJSON.Json.Deserialize(json_timestamp);
                data = (Dictionary<string, object>)o;
            }

            if (data.ContainsKey(msgId))
                return false;

            data[msgId] = CurrentTime.Now().Ticks;
            json_timestamp = Json.Serialize(data);
            GamePrefs.Save<InboxMessagesManager.InboxTimestampSavedData>(this);
            return true;
        }

        private double HoursSinceCreate(string msgId)
        {
            return (CurrentTime.Now() - GetTimestamp(msgId)).TotalHours;
        }

        /// <summary>
        /// Falls back to the current time when nothing is stored or the id is absent, so an unknown
        /// message comes out as zero hours old and never expired.
        /// </summary>
        private System.DateTime GetTimestamp(string key)
        {
            if (json_timestamp == string.Empty)
            {
                var dt = CurrentTime.Now();
                return new System.DateTime(dt.Ticks);
            }
            var o = MiniJSON.Json.Deserialize(json_timestamp);
            var data = (Dictionary<string, object>)o;
            long result = CurrentTime.Now().Ticks;
            object val;
            if (data.TryGetValue(key, out val))
                result = (long)val;
            return new System.DateTime(result);
        }

        public bool IsExpired(string msgId)
        {
            if (HoursSinceCreate(msgId) > hoursToExpire)
                return true;

            else
                return false;
        }
    };

    /// <summary>
    /// Static and filled by Awake, so CleanExpiredMsgs depends on an instance having woken first.
    /// </summary>
    private static InboxTimestampSavedData savedData;

    private void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of InboxTabUIController ...");
            Destroy(this.gameObject);
            return;
        }
        Inst = this;
        // Loads the stored first-seen times before any message list can be filtered.
        GamePrefs.Load(ref savedData);
    }

    /// <summary>
    /// Does nothing when forceRefresh is false. The handler runs after every fetch, even when no
    /// items were built.
    /// </summary>
    public void UpdateInboxMsg(Delegates.Action handler = null, bool forceRefresh = true, int limit = 25)
    {
        if (forceRefresh)
        {
            // Only drops the references to the previous items, and does so before the request goes
            // out.
            itemObjList.Clear();

            string userId = PlayerData.GetPlayerData().userId;
            InboxNetwork.Inst.GetMsgList(userId, (msgs, gaeError) =>
            {
                if (InboxUIController.Inst != null && msgs != null && msgs.msgs != null && msgs.msgs.Length > 0)
                {
                    msgs.msgs = CleanExpiredMsgs(msgs.msgs);

                    // Create message UI
                    CreateMessageItem(msgs.msgs);

                }

                if (handler != null)
                    handler();
            }, limit);
        }
    }


    /// <summary>
    /// Hands the filtered array to the handler, or null when the response itself is null.
    /// </summary>
    public void GetInboxMsg(Delegates.Action<InboxMessageModel[]> handler, int limit)
    {
        string userId = PlayerData.GetPlayerData().userId;
        InboxNetwork.Inst.GetMsgList(userId, (msgs, gaeError) =>
        {
            InboxMessageModel[] results = null; 
            if (msgs != null)
            {
                msgs.msgs = CleanExpiredMsgs(msgs.msgs);
                results = msgs.msgs;
            }

            if (handler != null)
                handler(results);
        }, limit);
    }

    /// <summary>
    /// Handle Join Club Request Messages
    /// </summary>
    private InboxMessageModel[] CleanExpiredMsgs(InboxMessageModel[] msgModels)
    {
        if (msgModels == null || msgModels.Length == 0)
            return msgModels;

		List<InboxMessageModel> expiredMsgs = new List<InboxMessageModel>();

        foreach (var msg in msgModels)
        {
            if (msg.type == "invite"
                || msg.type == "pending_request"
                || msg.type == "request_confirm"
                || msg.type == "request")
            {
                if (!savedData.IsNewTimestamp(msg.msgId) && savedData.IsExpired(msg.msgId))
                {
					if (!expiredMsgs.Contains(msg))
					{
						expiredMsgs.Add(msg);
					}
                }
            }
        }

        List<InboxMessageModel> filterResult = new List<InboxMessageModel>(msgModels);
        string msgIds = null;
        foreach (var expiredMsg in expiredMsgs)
        {
            filterResult.Remove(expiredMsg);
            // Starts from null, which C# concatenates as empty. Ids "a" and "b" build "_a_b", and
            // the Substring below turns that into "a_b".
            msgIds += "_" + expiredMsg.msgId;
        }

        if (!string.IsNullOrEmpty(msgIds))
        {
            msgIds = msgIds.Substring(1);
            this.DeleteMsgById(msgIds);
        }

        return filterResult.ToArray();
    }

    public void DeleteMsgById(string msgId)
    {
        InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgId, (data, error) => { });
    }

    /// <summary>
    /// Builds items only while the message tab is active. Gift-related types are left out of this
    /// list.
    /// </summary>
    private void CreateMessageItem(InboxMessageModel[] msgModels)
    {
        if (msgModels == null)
            return;

        if (InboxManager.Inst.activeTab != InboxManager.Inst.msgTab)
            return;

        foreach (var msgModel in msgModels)
        {
            if (msgModel.type == "gift")
                continue;

            if (msgModel.type == "club_free_gift")
                continue;

            if (msgModel.type == "gift_thank")
                continue;

            GameObject item = InboxManager.Inst.GetInboxListItem();
            InboxListItemUIController ctrl = item.GetComponent<InboxListItemUIController>();
            ctrl.Initialize(msgModel);
            itemObjList.Add(item);
        }
    }

    /// <summary>
    /// Matches shown items against each id, collects them first and only then changes itemObjList,
    /// so the index loop never runs over a list that is shrinking.
    /// </summary>
    public void RemoveMsgById(List<string> msgIds)
    {
        if (msgIds == null)
            return;
        List<InboxListItemUIController> itemsToRemove = new List<InboxListItemUIController>();
        foreach (string id in msgIds)
        {
            for (int i=0; i<itemObjList.Count; i++)
            {
                if (itemObjList[i] == null)
                    continue;
                var ctrl = itemObjList[i].GetComponent<InboxListItemUIController>();
                if (ctrl == null)
                    continue;
                InboxMessageModel model = ctrl.activeController.msgModel;
                if (id == model.msgId)
                {
                    itemsToRemove.Add(ctrl);
                }
            }
        }


        foreach (var item in itemsToRemove)
        {
            itemObjList.Remove(item.gameObject);
            item.activeController.RemoveMsg();
            item.Reset();
        }
        // Sends every requested id to the server, including ids that had no shown item.
        InboxNetwork.Inst.DeleteMsg(
            PlayerData.GetPlayerData().userId,
            ConvertMsgIds(msgIds),
            null);
    }

    /// <summary>
    /// Joins ids with underscores. A null or empty list gives null.
    /// </summary>
    string ConvertMsgIds(List<string> msgIds)
    {
        string ids = null;
        if (msgIds != null)
        {
            foreach (string id in msgIds)
            {
                ids += "_" + id;
            }
            if (ids != null)
                ids = ids.Substring(1);
        }
        return ids;
    }
}
