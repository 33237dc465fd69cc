using System;
using System.Collections.Generic;

// The game server's sync data service. A namespace's data lives at "syncdata/v1" under its uuid and name:
// GET syncdata/v1?uuid=..&namespaces=a,b reads the server's copies, POST syncdata/v1 {"token", "namespaces": [post data]}
// sends the pending changes; both answer {"_embedded": {name: {uuid, jsonData, versionKey, versionValue, updated, error}},
// "_token"}. The token of the last answer goes with the next request until Reset.
public class SyncDataNetwork
{
    const string URL = "syncdata/v1";

    private static SyncDataNetwork inst;
    public static SyncDataNetwork Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new SyncDataNetwork();
            }
            return inst;
        }
    }

    private string token;
    private readonly Queue<Action> waiting = new Queue<Action>();
    private bool sending;

    public void Reset()
    {
        token = null;
        waiting.Clear();
        sending = false;
    }

    // Reads the server's copies of the namespaces (continuing from syncToken, or from the last answer's when null) and
    // merges them in; handler gets (true, null) or (false, error).
    public void Get(List<SyncDataNamespace> namespaces, string syncToken, Delegates.Action<bool, string> handler)
    {
        string uuid = namespaces.Count > 0 ? namespaces[0].Uuid : null;
        InTurn(() => Request(ReadUrl(uuid, namespaces, syncToken ?? token), null, (error, answer) => Merge(namespaces, error, answer, handler)));
    }

    // Sends the namespaces' pending changes and merges the server's answer in.
    public void Post(List<SyncDataNamespace> namespaces, Delegates.Action<bool, string> handler)
    {
        InTurn(() => Send(namespaces, handler));
    }

    private void Send(List<SyncDataNamespace> namespaces, Delegates.Action<bool, string> handler)
    {
        var posted = new List<SyncDataNamespace>();
        var postData = new List<object>();
        foreach (SyncDataNamespace syncNamespace in namespaces)
        {
            Dictionary<string, object> data = syncNamespace.GetPostData(true, true);
            if (data != null)
            {
                data["namespace"] = syncNamespace.Namespace;
                postData.Add(data);
                posted.Add(syncNamespace);
            }
        }

        if (posted.Count == 0)
        {
            SendNext();
            if (handler != null)
            {
                handler(true, null);
            }
            return;
        }

        var body = new Dictionary<string, object> { { "token", token }, { "namespaces", postData } };
        Request(URL, MiniJSON.Json.Serialize(body), (error, answer) =>
        {
            if (error != null)
            {
                foreach (SyncDataNamespace syncNamespace in posted)
                {
                    syncNamespace.FailedPost();
                }
            }
            Merge(posted, error, answer, handler);
        });
    }

    // Reads another player's copies of the namespaces without touching ours; handler gets (error, null) or (null, copies).
    public void GetOtherPlayersSyncData(string userId, List<SyncDataNamespace> namespaces, Delegates.Action<string, List<SyncServerNamespace>> handler)
    {
        Request(ReadUrl(userId, namespaces, null), null, (error, answer) =>
        {
            if (error != null)
            {
                handler(error, null);
                return;
            }
            handler(null, new List<SyncServerNamespace>(answer._embedded.Values));
        });
    }

    // Our reads and posts go one at a time, in order (a post's data taken as it goes), so an answer holds every post before it.
    private void InTurn(Action send)
    {
        waiting.Enqueue(send);
        if (!sending)
        {
            SendNext();
        }
    }

    private void SendNext()
    {
        sending = waiting.Count > 0;
        if (sending)
        {
            waiting.Dequeue()();
        }
    }

    private static string ReadUrl(string uuid, List<SyncDataNamespace> namespaces, string syncToken)
    {
        var names = new List<string>();
        foreach (SyncDataNamespace syncNamespace in namespaces)
        {
            names.Add(Uri.EscapeDataString(syncNamespace.Namespace));
        }
        string url = string.Format("{0}?uuid={1}&namespaces={2}", URL, Uri.EscapeDataString(uuid ?? string.Empty), string.Join(",", names.ToArray()));
        return syncToken != null ? url + "&token=" + Uri.EscapeDataString(syncToken) : url;
    }

    private void Request(string url, string body, Delegates.Action<string, SyncServerResponse> handler)
    {
        GAENetwork.Inst.NetworkRequest<string>(url, body, delegate (BaseNetworkResponse response)
        {
            SyncServerResponse answer = null;
            if (response != null && response.success)
            {
                answer = Decode(response.response as string);
            }

            if (answer == null)
            {
                string error = response == null ? GAENetworkError.UNKNOWN_ERROR_CODE : response.error ?? GAENetworkError.UNKNOWN_ERROR_CODE;
                TPL.Warn(string.Format("sync data request {0} failed: {1}", url, error), TPL.Topic.SYNC_DATA);
                handler(error, null);
                return;
            }

            if (answer._token != null)
            {
                token = answer._token;
            }
            handler(null, answer);
        });
    }

    // The answer in the shapes the sync data reads (dictionaries, lists, long, double, string, bool).
    private static SyncServerResponse Decode(string text)
    {
        var values = MiniJSON.Json.Deserialize(text) as Dictionary<string, object>;
        if (values == null)
        {
            return null;
        }

        var answer = new SyncServerResponse { _embedded = new Dictionary<string, SyncServerNamespace>() };
        answer._token = values.ContainsKey("_token") ? values["_token"] as string : null;
        var embedded = values.ContainsKey("_embedded") ? values["_embedded"] as Dictionary<string, object> : null;
        if (embedded != null)
        {
            foreach (KeyValuePair<string, object> entry in embedded)
            {
                var item = entry.Value as Dictionary<string, object>;
                if (item == null)
                {
                    continue;
                }
                answer._embedded[entry.Key] = new SyncServerNamespace
                {
                    uuid = Get<string>(item, "uuid"),
                    jsonData = Get<Dictionary<string, object>>(item, "jsonData") ?? new Dictionary<string, object>(),
                    versionKey = Get<string>(item, "versionKey"),
                    versionValue = item.ContainsKey("versionValue") ? Convert.ToInt32(item["versionValue"]) : 0,
                    updated = item.ContainsKey("updated") && item["updated"] is bool && (bool)item["updated"],
                    error = Get<string>(item, "error"),
                };
            }
        }
        return answer;
    }

    private static T Get<T>(Dictionary<string, object> item, string key) where T : class
    {
        object value;
        return item.TryGetValue(key, out value) ? value as T : null;
    }

    private void Merge(List<SyncDataNamespace> namespaces, string error, SyncServerResponse answer, Delegates.Action<bool, string> handler)
    {
        if (error == null)
        {
            foreach (SyncDataNamespace syncNamespace in namespaces)
            {
                SyncServerNamespace serverData;
                if (answer._embedded.TryGetValue(syncNamespace.Namespace, out serverData) && serverData.error == null)
                {
                    syncNamespace.SyncServerData(serverData);
                }
            }
        }
        SendNext();

        if (handler != null)
        {
            handler(error == null, error);
        }
    }
}
