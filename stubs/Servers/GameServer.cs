// Stands in for the game's own backend (what GAENetwork requests: player sync, daily bonus, inbox, chat, clubs …), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MiniJSON;

public static partial class GameServer
{
    public const string NotFound = "NOT_FOUND";
    public const string MissingParameter = "MISS_PARA";

    // The look-ups of a player (player/v2) after its start that the server answers with an error, from the environment.
    public const string PlayerErrorsSetting = "GAME_SERVER_PLAYER_ERRORS";

    class Answer
    {
        public int Status = 200;
        public object Body;
    }

    static readonly object sync = new object();
    static HttpListener listener;
    static List<Dictionary<string, object>> players;
    static Dictionary<string, Dictionary<string, object>> dailyBonus;
    static Dictionary<string, List<Dictionary<string, object>>> messages;
    static Dictionary<string, Dictionary<string, object>> lastReads;
    static Dictionary<string, Dictionary<string, Dictionary<string, object>>> syncData;
    static Dictionary<string, Dictionary<string, List<object>>> posted;
    static Dictionary<string, Dictionary<string, Dictionary<string, object>>> leaderboards;
    static Dictionary<string, object> treasureShrineWinner;
    static string dataFile;
    static int playerErrors;

    // Starts the server on a free loopback port and returns its base URL.
    public static string Start()
    {
        return Start(null);
    }

    // As Start(); the server's state is read from dataFile (when there) and written back after each change.
    public static string Start(string dataFile)
    {
        Stop();
        lock (sync)
        {
            players = new List<Dictionary<string, object>>();
            dailyBonus = new Dictionary<string, Dictionary<string, object>>();
            messages = new Dictionary<string, List<Dictionary<string, object>>>();
            lastReads = new Dictionary<string, Dictionary<string, object>>();
            syncData = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
            posted = new Dictionary<string, Dictionary<string, List<object>>>();
            leaderboards = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
            treasureShrineWinner = null;
            LoadInbox(null);
            GameServer.dataFile = dataFile;
            int.TryParse(Environment.GetEnvironmentVariable(PlayerErrorsSetting), out playerErrors);
            var state = dataFile != null && File.Exists(dataFile) ? (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(dataFile)) : null;
            if (state != null)
            {
                Load(state);
            }
            StartClubs(state);
        }
        string url;
        listener = LoopbackListener.Start("GameServer", Respond, out url);
        return url;
    }

    public static void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
        }
    }

    // What was posted to a path (without query) by a user, in order; empty if nothing.
    public static IList<object> Posted(string path, string user)
    {
        lock (sync)
        {
            Dictionary<string, List<object>> byUser;
            List<object> list;
            if (posted != null && posted.TryGetValue(path, out byUser) && byUser.TryGetValue(user ?? string.Empty, out list))
            {
                return list.ToArray();
            }
            return new object[0];
        }
    }

    static void Respond(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.Trim('/');
        var query = new Dictionary<string, string>();
        foreach (var pair in context.Request.Url.Query.TrimStart('?').Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
            {
                string key = WebUtility.UrlDecode(pair.Substring(0, eq));
                string value = WebUtility.UrlDecode(pair.Substring(eq + 1));
                query[key] = query.ContainsKey(key) ? query[key] + "," + value : value;
            }
        }
        string text;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            text = reader.ReadToEnd();
        }
        Answer answer;
        try
        {
            lock (sync)
            {
                answer = context.Request.HttpMethod == "POST" ? Post(path, query, Json.Deserialize(text)) : Get(path, query);
                if (dataFile != null && context.Request.HttpMethod == "POST")
                {
                    Save();
                }
            }
        }
        catch (Exception e)
        {
            answer = Error(400, MissingParameter, e.Message);
        }
        Console.WriteLine("GameServer: {0} {1} -> {2}", context.Request.HttpMethod, path, answer.Status);
        byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(answer.Body));
        try
        {
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
        }
    }

    static Answer Get(string path, Dictionary<string, string> query)
    {
        switch (path)
        {
            case "player/v2":
                var found = new List<object>();
                var player = FindPlayer(Value(query, "uuid"), Value(query, "facebookId"), Value(query, "deviceId"));
                if (player != null && playerErrors > 0)
                {
                    playerErrors--;
                    player = new Dictionary<string, object>(player);
                    player["error"] = "server_error";
                }
                if (player != null)
                {
                    found.Add(player);
                }
                return Ok(found);
            case "player/v1":
                var byParam = new List<object>();
                foreach (var kept in players)
                {
                    if (Value(query, "paramValue") != null && Value(kept, Value(query, "paramType") ?? "uuid") == Value(query, "paramValue"))
                    {
                        byParam.Add(kept);
                    }
                }
                return Ok(byParam);
            case "player/facebook/friends":
                var friends = new List<object>();
                var ids = new List<string>((Value(query, "ids") ?? string.Empty).Split(','));
                foreach (var kept in players)
                {
                    if (Value(kept, "facebookId") != null && ids.Contains(Value(kept, "facebookId")))
                    {
                        friends.Add(kept);
                    }
                }
                return Ok(friends);
            case "leaderboard/player":
                var ranked = Ranked(Value(query, "eventId"));
                foreach (var entry in ranked)
                {
                    if (Value(entry, "playerId") == Value(query, "playerId"))
                    {
                        return Ok(Meta(new Dictionary<string, object>(entry)));
                    }
                }
                return Ok(Meta(new Dictionary<string, object> { { "eventId", Value(query, "eventId") }, { "playerId", Value(query, "playerId") }, { "eventPoints", 0L }, { "rank", 0 } }));
            case "leaderboard/top":
                var all = Ranked(Value(query, "eventId"));
                int first = Math.Max(0, Convert.ToInt32(Value(query, "rank") ?? "1") - 13);
                return Ok(all.GetRange(Math.Min(first, all.Count), Math.Min(25, all.Count - Math.Min(first, all.Count))));
            case "clubs":
            case "clubs/members":
            case "clubs/member":
            case "clubs/gifts/thanks":
            case "clubs/perks":
            case "clubs/perks/rank":
            case "clubs/perks/rank/top":
            case "clubs/perks/rank/aroundme":
            case "clubs/recommended":
            case "clubs/search":
            case "clubs/booster":
            case "clubs/gifts/free_gift":
                return ClubsGet(path, query);
            case "treasureshrine/winner":
                if (treasureShrineWinner == null)
                {
                    return Error(404, NotFound, "No winner yet");
                }
                return Ok(Meta(new Dictionary<string, object>(treasureShrineWinner)));
            case "identifier/seed":
                foreach (var body in AllPosted("identifier/account"))
                {
                    var account = body as Dictionary<string, object>;
                    if (account != null && Identifies(account, query))
                    {
                        return Ok(new Dictionary<string, object> { { "seed", account["seed"] } });
                    }
                }
                return Ok(new Dictionary<string, object> { { "seed", "not_found" } });
            case "rest/currenttime":
                return Ok(ServerTime());
            case "syncdata/v1":
                return Ok(SyncAnswer(Value(query, "uuid") ?? string.Empty, (Value(query, "namespaces") ?? string.Empty).Split(',')));
            case "inbox":
                return Inbox(query);
            case "messages":
                List<Dictionary<string, object>> conversation;
                messages.TryGetValue(Value(query, "conversationId") ?? string.Empty, out conversation);
                Dictionary<string, object> read;
                lastReads.TryGetValue(Value(query, "userId") + "/" + Value(query, "conversationId"), out read);
                return Ok(Meta(new Dictionary<string, object> { { "messages", conversation != null ? new List<object>(conversation) : new List<object>() }, { "cursorStr", null }, { "lastReadMsg", read } }));
            default:
                return Error(404, NotFound, "Nothing at " + path);
        }
    }

    static Answer Post(string path, Dictionary<string, string> query, object data)
    {
        var body = data as Dictionary<string, object> ?? new Dictionary<string, object>();
        string user = Value(body, "uuid") ?? Value(body, "userId") ?? Value(query, "userId") ?? string.Empty;
        Keep(path, user, data);
        switch (path)
        {
            case "player/v1":
                return Ok(SavePlayer(body));
            case "player/dailybonus":
                return Ok(DailyBonus(user, body));
            case "syncdata/v1":
                return Ok(SyncPost(body));
            case "treasureshrine/winner":
                treasureShrineWinner = body;
                return Ok(Meta(new Dictionary<string, object>()));
            case "clubs":
            case "clubs/manage":
            case "clubs/members":
            case "clubs/reqjoin":
            case "clubs/perks":
            case "clubs/perks/get_or_create":
            case "clubs/booster":
            case "clubs/gifts/free_gift":
            case "clubs/gifts/free_gift_claim":
            case "clubs/fbfriends":
            case "clubs/perks/daily_claim":
            case "clubs/perks/help_perk_id":
                return ClubsPost(path, user, body);
            case "leaderboard/score":
                return Ok(Meta(Score(body)));
            case "player/dailybonus/claim":
                return ClaimDailyBonus(user);
            case "inbox/delete":
                return DeleteFromInbox(user, body);
            case "clubs/invite":
                return Invite(user, body);
            case "messages":
                string conversationId = Value(body, "conversationId");
                if (conversationId == null)
                {
                    return Error(400, MissingParameter, "conversationId is required");
                }
                List<Dictionary<string, object>> conversation;
                if (!messages.TryGetValue(conversationId, out conversation))
                {
                    messages[conversationId] = conversation = new List<Dictionary<string, object>>();
                }
                var message = new Dictionary<string, object>(body);
                message.Remove("message");
                message["messageId"] = Guid.NewGuid().ToString("N");
                message["content"] = Value(body, "message");
                message["lastUpdate"] = DateTime.UtcNow.ToString("o");
                conversation.Add(message);
                return Ok(Meta(new Dictionary<string, object>(message)));
            case "messages/lastread":
                var lastRead = new Dictionary<string, object>(body);
                lastRead["readTime"] = DateTime.UtcNow.ToString("o");
                lastReads[user + "/" + Value(body, "conversationId")] = lastRead;
                return Ok(Meta(new Dictionary<string, object>(lastRead)));
            default:
                return Ok(Meta(new Dictionary<string, object>()));
        }
    }

    // A player sync: the posted player replaces the kept one when its version follows the kept version;
    // its tokenBalance is the coins won or spent since the last sync, added to the kept balance.
    // A new player posted without a device or Facebook id gets a device id.
    static Dictionary<string, object> SavePlayer(Dictionary<string, object> body)
    {
        var player = FindPlayer(Value(body, "uuid"), Value(body, "facebookId"), Value(body, "deviceId"));
        long version = body.ContainsKey("version") ? Convert.ToInt64(body["version"]) : 1L;
        if (player != null && version != Convert.ToInt64(player["version"]) + 1)
        {
            var refused = new Dictionary<string, object>(player);
            refused["error"] = "version_mismatch";
            return refused;
        }
        if (player == null)
        {
            player = new Dictionary<string, object>();
            player["uuid"] = Guid.NewGuid().ToString();
            player["created"] = DateTime.UtcNow.ToString("o");
            player["tokenBalance"] = 0L;
            players.Add(player);
        }
        long balance = Convert.ToInt64(player["tokenBalance"]) + (body.ContainsKey("tokenBalance") ? Convert.ToInt64(body["tokenBalance"]) : 0L);
        CountNameChange(player, body);
        foreach (var field in body)
        {
            if (field.Key != "uuid" && field.Key != "created" && field.Key != "error" && field.Value != null)
            {
                player[field.Key] = field.Value;
            }
        }
        player["tokenBalance"] = balance;
        if (string.IsNullOrEmpty(Value(player, "deviceId")) && string.IsNullOrEmpty(Value(player, "facebookId")))
        {
            player["deviceId"] = Guid.NewGuid().ToString("N");
        }
        player["version"] = version;
        player["updated"] = DateTime.UtcNow.ToString("o");
        return player;
    }

    // A leaderboard score: the delta is added to the player's points in the event.
    static Dictionary<string, object> Score(Dictionary<string, object> body)
    {
        string eventId = Value(body, "eventId") ?? string.Empty;
        string playerId = Value(body, "playerId") ?? string.Empty;
        Dictionary<string, Dictionary<string, object>> board;
        if (!leaderboards.TryGetValue(eventId, out board))
        {
            leaderboards[eventId] = board = new Dictionary<string, Dictionary<string, object>>();
        }
        Dictionary<string, object> entry;
        if (!board.TryGetValue(playerId, out entry))
        {
            board[playerId] = entry = new Dictionary<string, object> { { "eventId", eventId }, { "playerId", playerId }, { "eventPoints", 0L } };
        }
        entry["eventPoints"] = Convert.ToInt64(entry["eventPoints"]) + (body.ContainsKey("scoreDelta") ? Convert.ToInt64(body["scoreDelta"]) : 0L);
        entry["redStarBoosterTimestamp"] = body.ContainsKey("redStarBoosterTimestamp") ? body["redStarBoosterTimestamp"] : 0L;
        entry["levelData"] = body.ContainsKey("levelData") ? body["levelData"] : null;
        Ranked(eventId);
        return new Dictionary<string, object>(entry);
    }

    // The event's players by points, highest first, each given its rank and the name the server keeps for that player.
    static List<Dictionary<string, object>> Ranked(string eventId)
    {
        Dictionary<string, Dictionary<string, object>> board;
        var list = new List<Dictionary<string, object>>();
        if (eventId != null && leaderboards.TryGetValue(eventId, out board))
        {
            list.AddRange(board.Values);
        }
        list.Sort((a, b) => Convert.ToInt64(b["eventPoints"]).CompareTo(Convert.ToInt64(a["eventPoints"])));
        for (int i = 0; i < list.Count; i++)
        {
            list[i]["rank"] = i + 1;
            var player = FindPlayer(Value(list[i], "playerId"), null, null);
            list[i]["displayName"] = player != null ? Value(player, "playerName") : null;
        }
        return list;
    }

    static Dictionary<string, object> FindPlayer(string uuid, string facebookId, string deviceId)
    {
        foreach (var player in players)
        {
            if ((uuid != null && uuid == Value(player, "uuid"))
                || (facebookId != null && facebookId == Value(player, "facebookId"))
                || (uuid == null && facebookId == null && deviceId != null && deviceId == Value(player, "deviceId")))
            {
                return player;
            }
        }
        return null;
    }

    static Dictionary<string, object> DailyBonus(string user, Dictionary<string, object> body)
    {
        var state = DailyBonusState(user);
        bool claimedToday = Value(state, "lastDailyBonus") == Today();
        state["dailyBonusTimeZone"] = Value(body, "dailyBonusTimeZone");
        var answer = new Dictionary<string, object>(state);
        answer["uuid"] = user;
        answer["dailyCoinClaimed"] = claimedToday;
        answer["dailyPerkClaimed"] = Value(state, "lastDailyPerk") == Today();
        answer["dailyAdBonusClaimed"] = false;
        answer["reward"] = false;
        return answer;
    }

    static Dictionary<string, object> DailyBonusState(string user)
    {
        Dictionary<string, object> state;
        if (!dailyBonus.TryGetValue(user, out state))
        {
            dailyBonus[user] = state = new Dictionary<string, object> { { "dailyBonusStreak", 0L }, { "lastDailyBonus", null } };
        }
        return state;
    }

    // The user's kept copies of the namespaces asked for (absent ones left out), with a token for the next request.
    static Dictionary<string, object> SyncAnswer(string uuid, IEnumerable<string> names)
    {
        var embedded = new Dictionary<string, object>();
        Dictionary<string, Dictionary<string, object>> kept;
        if (syncData.TryGetValue(uuid, out kept))
        {
            foreach (string name in names)
            {
                Dictionary<string, object> copy;
                if (kept.TryGetValue(name, out copy))
                {
                    var answer = new Dictionary<string, object>(copy);
                    answer["jsonData"] = new Dictionary<string, object>((Dictionary<string, object>)copy["jsonData"]);
                    answer["updated"] = false;
                    answer["error"] = null;
                    embedded[name] = answer;
                }
            }
        }
        return new Dictionary<string, object> { { "_embedded", embedded }, { "_token", Guid.NewGuid().ToString("N") } };
    }

    // Merges each posted namespace into the kept copy.
    static Dictionary<string, object> SyncPost(Dictionary<string, object> body)
    {
        var names = new List<string>();
        string uuid = string.Empty;
        foreach (var item in (body.ContainsKey("namespaces") ? body["namespaces"] as List<object> : null) ?? new List<object>())
        {
            var posted = (Dictionary<string, object>)item;
            string name = Value(posted, "namespace");
            uuid = Value(posted, "uuid") ?? string.Empty;
            Dictionary<string, Dictionary<string, object>> kept;
            if (!syncData.TryGetValue(uuid, out kept))
            {
                syncData[uuid] = kept = new Dictionary<string, Dictionary<string, object>>();
            }
            Dictionary<string, object> copy;
            if (!kept.TryGetValue(name, out copy))
            {
                kept[name] = copy = new Dictionary<string, object> { { "uuid", uuid }, { "jsonData", new Dictionary<string, object>() } };
            }
            Merge((Dictionary<string, object>)copy["jsonData"], (posted.ContainsKey("jsonData") ? posted["jsonData"] as Dictionary<string, object> : null) ?? new Dictionary<string, object>());
            copy["versionKey"] = Value(posted, "versionKey");
            copy["versionValue"] = posted.ContainsKey("versionValue") ? posted["versionValue"] : null;
            names.Add(name);
        }
        return SyncAnswer(uuid, names);
    }

    // A SyncIntData entry adds its delta, a dictionary's entries (a SyncDictData posts its changed ones) merge in turn, as do those of an entry kept with the same type, any other entry replaces the field.
    static void Merge(Dictionary<string, object> jsonData, Dictionary<string, object> posted)
    {
        foreach (var field in posted)
        {
            var entry = field.Value as Dictionary<string, object>;
            object old;
            jsonData.TryGetValue(field.Key, out old);
            var kept = old as Dictionary<string, object>;
            if (entry != null && kept != null && Value(entry, "_t_") == "SyncIntData")
            {
                long delta = Convert.ToInt64(((Dictionary<string, object>)entry["_v_"])["data"]);
                long stored = Convert.ToInt64(((Dictionary<string, object>)kept["_v_"])["data"]);
                jsonData[field.Key] = new Dictionary<string, object> { { "_t_", "SyncIntData" }, { "_v_", new Dictionary<string, object> { { "data", stored + delta } } } };
            }
            else if (entry != null && kept != null && Value(entry, "_t_") == Value(kept, "_t_"))
            {
                Merge(kept, entry);
            }
            else
            {
                jsonData[field.Key] = field.Value;
            }
        }
    }

    static bool Identifies(Dictionary<string, object> account, Dictionary<string, string> query)
    {
        var known = new List<string>();
        known.Add(Value(account, "deviceId"));
        known.Add(Value(account, "loginId"));
        var identifiers = account.ContainsKey("identifiers") ? account["identifiers"] as List<object> : null;
        if (identifiers != null)
        {
            foreach (var identifier in identifiers)
            {
                known.Add(Convert.ToString(identifier));
            }
        }
        foreach (var value in query.Values)
        {
            if (!string.IsNullOrEmpty(value) && known.Contains(value))
            {
                return true;
            }
        }
        return false;
    }

    static void Keep(string path, string user, object body)
    {
        Dictionary<string, List<object>> byUser;
        if (!posted.TryGetValue(path, out byUser))
        {
            posted[path] = byUser = new Dictionary<string, List<object>>();
        }
        List<object> list;
        if (!byUser.TryGetValue(user, out list))
        {
            byUser[user] = list = new List<object>();
        }
        list.Add(body);
    }

    static IEnumerable<object> AllPosted(string path)
    {
        Dictionary<string, List<object>> byUser;
        if (posted.TryGetValue(path, out byUser))
        {
            foreach (var list in byUser.Values)
            {
                foreach (var body in list)
                {
                    yield return body;
                }
            }
        }
    }

    static void Load(Dictionary<string, object> state)
    {
        foreach (var player in (List<object>)state["players"])
        {
            players.Add((Dictionary<string, object>)player);
        }
        foreach (var entry in (Dictionary<string, object>)state["dailyBonus"])
        {
            dailyBonus[entry.Key] = (Dictionary<string, object>)entry.Value;
        }
        foreach (var entry in (Dictionary<string, object>)state["messages"])
        {
            messages[entry.Key] = ((List<object>)entry.Value).ConvertAll(message => (Dictionary<string, object>)message);
        }
        foreach (var entry in (Dictionary<string, object>)state["lastReads"])
        {
            lastReads[entry.Key] = (Dictionary<string, object>)entry.Value;
        }
        foreach (var entry in (Dictionary<string, object>)state["syncData"])
        {
            syncData[entry.Key] = ByName(entry.Value);
        }
        foreach (var entry in (Dictionary<string, object>)state["leaderboards"])
        {
            leaderboards[entry.Key] = ByName(entry.Value);
        }
        foreach (var entry in (Dictionary<string, object>)state["posted"])
        {
            var byUser = new Dictionary<string, List<object>>();
            foreach (var list in (Dictionary<string, object>)entry.Value)
            {
                byUser[list.Key] = (List<object>)list.Value;
            }
            posted[entry.Key] = byUser;
        }
        treasureShrineWinner = state["treasureShrineWinner"] as Dictionary<string, object>;
        LoadInbox(state);
    }

    static Dictionary<string, Dictionary<string, object>> ByName(object value)
    {
        var byName = new Dictionary<string, Dictionary<string, object>>();
        foreach (var entry in (Dictionary<string, object>)value)
        {
            byName[entry.Key] = (Dictionary<string, object>)entry.Value;
        }
        return byName;
    }

    static void Save()
    {
        var state = new Dictionary<string, object>
        {
            { "players", players }, { "dailyBonus", dailyBonus }, { "messages", messages }, { "lastReads", lastReads },
            { "syncData", syncData }, { "leaderboards", leaderboards }, { "posted", posted }, { "treasureShrineWinner", treasureShrineWinner },
            { "inbox", inbox }, { "clubs", SavedClubs() },
        };
        File.WriteAllText(dataFile, Json.Serialize(state));
    }

    static Dictionary<string, object> Meta(Dictionary<string, object> model)
    {
        model["meta_info"] = new Dictionary<string, object> { { "status", "success" } };
        return model;
    }

    static Answer Ok(object body)
    {
        return new Answer { Body = body };
    }

    static Answer Error(int status, string code, string message)
    {
        return new Answer { Status = status, Body = new Dictionary<string, object> { { "meta_info", new Dictionary<string, object> { { "status", code }, { "message", message } } } } };
    }

    static string Today()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd");
    }

    static string Value(Dictionary<string, object> data, string key)
    {
        object value;
        return data.TryGetValue(key, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    static string Value(Dictionary<string, string> data, string key)
    {
        string value;
        return data.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : null;
    }
}
