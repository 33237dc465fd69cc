// Stands in for the game backend's inbox: the messages posted to each player (club invites, gifts, thanks …), listed and deleted, and the daily bonus claim.
using System;
using System.Collections.Generic;

public static partial class GameServer
{
    public const string NotQualified = "NOT_QUALIFIED";

    // the messages of each player, by user id, oldest first
    static Dictionary<string, List<object>> inbox = new Dictionary<string, List<object>>();

    // Puts a message of that type into a player's inbox; its data is the JSON the game reads for that type.
    public static Dictionary<string, object> PostToInbox(string userId, string type, Dictionary<string, object> data)
    {
        List<object> messages;
        if (!inbox.TryGetValue(userId, out messages))
        {
            inbox[userId] = messages = new List<object>();
        }
        var message = new Dictionary<string, object>
        {
            { "msgId", Guid.NewGuid().ToString("N") }, { "userId", userId }, { "timestamp", DateTime.UtcNow.ToString("o") },
            { "type", type }, { "archive", false }, { "status", "unread" }, { "data", MiniJSON.Json.Serialize(data) },
        };
        messages.Add(message);
        return message;
    }

    static Answer Inbox(Dictionary<string, string> query)
    {
        List<object> messages;
        inbox.TryGetValue(Value(query, "userId") ?? string.Empty, out messages);
        var list = messages != null ? new List<object>(messages) : new List<object>();
        int limit;
        if (int.TryParse(Value(query, "limit"), out limit) && list.Count > limit)
        {
            list.RemoveRange(limit, list.Count - limit);
        }
        return Ok(Meta(new Dictionary<string, object> { { "msgs", list }, { "cursor", null } }));
    }

    static Answer DeleteFromInbox(string user, Dictionary<string, object> body)
    {
        List<object> messages;
        if (inbox.TryGetValue(user, out messages))
        {
            var ids = new List<string>((Value(body, "msgIds") ?? string.Empty).Split(','));
            messages.RemoveAll(message => ids.Contains(Value((Dictionary<string, object>)message, "msgId")));
        }
        return Ok(Meta(new Dictionary<string, object>()));
    }

    // A club invite: each invitee gets an invite message from the inviting member, with the names the server keeps.
    static Answer Invite(string user, Dictionary<string, object> body)
    {
        var sent = new List<object>();
        var sender = FindPlayer(user, null, null);
        var club = Club(Value(body, "clubId"));
        foreach (string invitee in (Value(body, "inviteeIds") ?? string.Empty).Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
        {
            sent.Add(PostToInbox(invitee, "invite", new Dictionary<string, object>
            {
                { "userId", user }, { "clubId", Value(body, "clubId") }, { "senderId", user }, { "senderName", sender != null ? Value(sender, "playerName") : null },
                { "facebookId", sender != null ? Value(sender, "facebookId") : null }, { "clubName", club != null ? Value(club, "name") : null },
            }));
        }
        return Ok(Meta(new Dictionary<string, object> { { "array", sent } }));
    }

    // The day's daily bonus, once: a second claim the same day is refused.
    static Answer ClaimDailyBonus(string user)
    {
        var state = DailyBonusState(user);
        if (Value(state, "lastDailyBonus") == Today())
        {
            return Error(400, NotQualified, "The daily bonus was claimed today");
        }
        state["dailyBonusStreak"] = Convert.ToInt64(state["dailyBonusStreak"]) + 1;
        state["lastDailyBonus"] = Today();
        return Ok(Meta(new Dictionary<string, object>()));
    }

    static void LoadInbox(Dictionary<string, object> state)
    {
        inbox = new Dictionary<string, List<object>>();
        object kept;
        if (state != null && state.TryGetValue("inbox", out kept))
        {
            foreach (var entry in (Dictionary<string, object>)kept)
            {
                inbox[entry.Key] = (List<object>)entry.Value;
            }
        }
    }
}
