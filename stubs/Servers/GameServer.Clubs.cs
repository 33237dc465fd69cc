// Stands in for the game backend's clubs (what ClubsNetwork requests): clubs, members, join requests, search, recommended clubs, perks, gifts.
using System;
using System.Collections.Generic;

public static partial class GameServer
{
    static Dictionary<string, Dictionary<string, object>> clubs;
    static Dictionary<string, Dictionary<string, object>> clubMembers;
    static Dictionary<string, Dictionary<string, object>> clubPerks;
    static Dictionary<string, Dictionary<string, object>> clubFreeGifts;
    static Dictionary<string, Dictionary<string, object>> clubBoosters;

    static Answer ClubsGet(string path, Dictionary<string, string> query)
    {
        Dictionary<string, object> club;
        switch (path)
        {
            case "clubs":
                if (Value(query, "clubName") != null)
                {
                    return Ok(Meta(new Dictionary<string, object> { { "array", ClubsNamed(Value(query, "clubName"), true) } }));
                }
                club = Value(query, "clubId") != null ? Club(Value(query, "clubId")) : ClubOf(Value(query, "userId"));
                if (club == null)
                {
                    return Error(404, NotFound, "No such club");
                }
                return Ok(Meta(new Dictionary<string, object>(club)));
            case "clubs/members":
                var members = new List<object>();
                foreach (var member in clubMembers.Values)
                {
                    if (Value(member, "clubId") == Value(query, "clubId"))
                    {
                        var player = FindPlayer(Value(member, "userId"), null, null);      // the name the server keeps now: a later change shows
                        member["name"] = player != null ? Value(player, "playerName") : null;
                        members.Add(member);
                    }
                }
                return Ok(Meta(new Dictionary<string, object> { { "array", members } }));
            case "clubs/member":
                Dictionary<string, object> found;
                if (!clubMembers.TryGetValue(Value(query, "userId") ?? string.Empty, out found))
                {
                    return Error(404, NotFound, "Not in a club");
                }
                return Ok(Meta(new Dictionary<string, object>(found)));
            case "clubs/search":
                bool exact = Value(query, "exactSearch") == "yes";
                return Ok(Meta(new Dictionary<string, object> { { "clubs", ClubsNamed(Value(query, "name"), exact) }, { "perks", PerksOf(ClubsNamed(Value(query, "name"), exact)) }, { "cursor", null }, { "exactSearch", exact } }));
            case "clubs/recommended":
                var open = new List<object>();
                foreach (var kept in clubs.Values)
                {
                    if (Value(kept, "membership") != "invite" && Convert.ToInt32(kept["memberCount"]) < 25)
                    {
                        open.Add(kept);
                    }
                }
                if (open.Count == 0)
                {
                    return Error(404, NotFound, "No club to recommend");
                }
                open = open.GetRange(0, Math.Min(open.Count, Convert.ToInt32(Value(query, "limit") ?? "3")));
                return Ok(Meta(new Dictionary<string, object> { { "clubs", open }, { "perks", PerksOf(open) } }));
            case "clubs/perks":
                Dictionary<string, object> perks;
                if (!clubPerks.TryGetValue(Value(query, "clubId") ?? string.Empty, out perks) || Value(perks, "eventGroupId") != Value(query, "eventGroupId"))
                {
                    return Error(404, NotFound, "No perks");
                }
                return Ok(Meta(new Dictionary<string, object>(perks)));
            case "clubs/perks/rank":
                return PerkRank(Value(query, "clubId"), Value(query, "eventGroupId"));
            case "clubs/gifts/free_gift":
                return Ok(Meta(new Dictionary<string, object>(FreeGift(Value(query, "clubId")))));
            case "clubs/booster":
                Dictionary<string, object> booster;
                if (!clubBoosters.TryGetValue(Value(query, "clubId") ?? string.Empty, out booster))
                {
                    return Error(404, NotFound, "No booster");
                }
                return Ok(Meta(new Dictionary<string, object>(booster)));
            case "clubs/gifts/thanks":
            case "clubs/perks/rank/top":
            case "clubs/perks/rank/aroundme":
                return Ok(Meta(new Dictionary<string, object> { { "array", new List<object>() } }));
            default:
                return Error(404, NotFound, "Nothing at " + path);
        }
    }

    static Answer ClubsPost(string path, string user, Dictionary<string, object> body)
    {
        Dictionary<string, object> club = ClubOf(user);
        switch (path)
        {
            case "clubs":
                if (club != null)
                {
                    return Error(400, "AUTH_FAIL", "Already in a club");
                }
                string clubId = Guid.NewGuid().ToString("N");
                clubs[clubId] = club = new Dictionary<string, object>
                {
                    { "clubId", clubId }, { "name", Value(body, "clubName") }, { "createTime", DateTime.UtcNow.ToString("o") }, { "motto", Value(body, "motto") },
                    { "ownerId", user }, { "iconId", Value(body, "iconId") }, { "langId", Value(body, "langId") }, { "memberCount", 0 },
                    { "requiredIslandId", body.ContainsKey("requiredIslandId") ? body["requiredIslandId"] : 1L }, { "membership", Value(body, "membership") },
                };
                AddMember(club, user, body);
                return Ok(Meta(new Dictionary<string, object>(club)));
            case "clubs/manage":
                if (club == null || Value(club, "clubId") != Value(body, "clubId") || Value(club, "ownerId") != user)
                {
                    return Error(400, "AUTH_FAIL", "Only the owner manages the club");
                }
                foreach (string field in new[] { "motto", "iconId", "requiredIslandId", "membership" })
                {
                    club[field] = body.ContainsKey(field) ? body[field] : club[field];
                }
                return Ok(Meta(new Dictionary<string, object>(club)));
            case "clubs/members":
                return ClubMembersPost(club, user, body);
            case "clubs/reqjoin":
                Dictionary<string, object> asked = Club(Value(body, "clubId"));
                if (asked == null)
                {
                    return Error(404, NotFound, "No such club");
                }
                var request = new Dictionary<string, object>(body);
                request["msgId"] = Guid.NewGuid().ToString("N");
                request["senderId"] = user;
                request["receiverId"] = Value(asked, "ownerId");
                request["msgType"] = "club_request";
                request["createTime"] = DateTime.UtcNow.ToString("o");
                return Ok(Meta(request));
            case "clubs/perks":
            case "clubs/perks/get_or_create":
                return Ok(Meta(new Dictionary<string, object>(Perks(body))));
            case "clubs/booster":
                var applied = new Dictionary<string, object>(body);
                applied["startTime"] = DateTime.UtcNow.ToString("o");
                applied["endTime"] = DateTime.UtcNow.AddMinutes(Convert.ToDouble(body.ContainsKey("duration") ? body["duration"] : 0L)).ToString("o");
                clubBoosters[Value(body, "clubId") ?? string.Empty] = applied;
                return Ok(Meta(new Dictionary<string, object>(applied)));
            case "clubs/gifts/free_gift":
            case "clubs/gifts/free_gift_claim":
                var gift = FreeGift(Value(body, "clubId"));
                var users = new List<object>((List<object>)gift[path == "clubs/gifts/free_gift" ? "clickedUserIds" : "claimedUserIds"]);
                if (!users.Contains(user))
                {
                    users.Add(user);
                }
                gift[path == "clubs/gifts/free_gift" ? "clickedUserIds" : "claimedUserIds"] = users;
                gift["count"] = ((List<object>)gift["clickedUserIds"]).Count;
                return Ok(Meta(new Dictionary<string, object>(gift)));
            case "clubs/fbfriends":
                return Ok(Meta(new Dictionary<string, object> { { "array", new List<object>() } }));
            case "clubs/perks/daily_claim":
                return ClaimDailyPerks(club, user);
            case "clubs/perks/help_perk_id":
                if (club == null)
                {
                    return Error(404, NotFound, "Not in a club");
                }
                clubMembers[user]["helpPerkId"] = Value(body, "helpPerkId");
                return Ok(Meta(new Dictionary<string, object>(clubMembers[user])));
            default:
                return Ok(Meta(new Dictionary<string, object>()));
        }
    }

    // join, leave, kick, promote (a new owner), promoteCo and revokeCo.
    static Answer ClubMembersPost(Dictionary<string, object> club, string user, Dictionary<string, object> body)
    {
        string action = Value(body, "action");
        if (action == "join")
        {
            Dictionary<string, object> joined = Club(Value(body, "clubId"));
            if (joined == null)
            {
                return Error(404, NotFound, "No such club");
            }
            if (club != null)
            {
                return Error(400, "AUTH_FAIL", "Already in a club");
            }
            if (Convert.ToInt32(joined["memberCount"]) >= 25)
            {
                return Error(400, "CLUB_FULL", "The club is full");
            }
            if (Value(joined, "membership") == "invite" && Value(body, "invitationId") == null)
            {
                return Error(400, "INVALID_TARGET", "Invite only");
            }
            AddMember(joined, user, body);
            joined["ownerId"] = Value(joined, "ownerId") ?? user;
            return Ok(Meta(new Dictionary<string, object>(joined)));
        }
        if (club == null)
        {
            return Error(404, NotFound, "Not in a club");
        }
        string other = Value(body, action == "kick" ? "kickId" : action == "revokeCo" ? "revokeId" : "promoteId");
        if (action != "leave" && (Value(club, "ownerId") != user || !clubMembers.ContainsKey(other ?? string.Empty) || Value(clubMembers[other], "clubId") != Value(club, "clubId")))
        {
            return Error(400, "AUTH_FAIL", "Only the owner does that to a member");
        }
        switch (action)
        {
            case "leave":
            case "kick":
                string gone = action == "leave" ? user : other;
                clubMembers.Remove(gone);
                club["memberCount"] = Convert.ToInt32(club["memberCount"]) - 1;
                if (Value(club, "ownerId") == gone)
                {
                    club["ownerId"] = null;
                    foreach (var member in clubMembers.Values)
                    {
                        if (Value(member, "clubId") == Value(club, "clubId"))
                        {
                            club["ownerId"] = Value(member, "userId");
                            break;
                        }
                    }
                }
                if (action == "kick")
                {
                    return ClubsGet("clubs/members", new Dictionary<string, string> { { "clubId", Value(club, "clubId") } });
                }
                return Ok(Meta(new Dictionary<string, object>(club)));
            case "promote":
                club["ownerId"] = other;
                return Ok(Meta(new Dictionary<string, object>(club)));
            case "promoteCo":
            case "revokeCo":
                clubMembers[other]["coordinator"] = action == "promoteCo";
                return Ok(Meta(new Dictionary<string, object>(club)));
            default:
                return Error(400, "WRONG_CMD", "No such action " + action);
        }
    }

    static void AddMember(Dictionary<string, object> club, string user, Dictionary<string, object> body)
    {
        var player = FindPlayer(user, null, null);
        clubMembers[user] = new Dictionary<string, object>
        {
            { "userId", user }, { "clubId", club["clubId"] }, { "name", player != null ? Value(player, "playerName") : null }, { "joinTime", DateTime.UtcNow.ToString("o") },
            { "lastUpdate", DateTime.UtcNow.ToString("o") }, { "facebookId", player != null ? Value(player, "facebookId") : null }, { "langId", Value(body, "langId") },
            { "lifetimeContribution", 0L }, { "coinContribution", 0L }, { "tributeContribution", 0L }, { "tributeNum", 0 },
        };
        club["memberCount"] = Convert.ToInt32(club["memberCount"]) + 1;
    }

    static Dictionary<string, object> Club(string clubId)
    {
        Dictionary<string, object> club;
        return clubs.TryGetValue(clubId ?? string.Empty, out club) ? club : null;
    }

    static Dictionary<string, object> ClubOf(string user)
    {
        Dictionary<string, object> member;
        return clubMembers.TryGetValue(user ?? string.Empty, out member) ? Club(Value(member, "clubId")) : null;
    }

    // The clubs whose name is the name asked for (exact), or holds it.
    static List<object> ClubsNamed(string name, bool exact)
    {
        var found = new List<object>();
        foreach (var club in clubs.Values)
        {
            string clubName = Value(club, "name") ?? string.Empty;
            if (!string.IsNullOrEmpty(name) && (exact ? string.Equals(clubName, name, StringComparison.OrdinalIgnoreCase) : clubName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                found.Add(club);
            }
        }
        return found;
    }

    static List<object> PerksOf(List<object> found)
    {
        var perks = new List<object>();
        foreach (Dictionary<string, object> club in found)
        {
            Dictionary<string, object> kept;
            if (clubPerks.TryGetValue(Value(club, "clubId"), out kept))
            {
                perks.Add(kept);
            }
        }
        return perks;
    }

    // The club's perks of the event posted: kept from the first post of that event; a sync adds the member's coins and tributes.
    static Dictionary<string, object> Perks(Dictionary<string, object> body)
    {
        string clubId = Value(body, "clubId") ?? string.Empty;
        Dictionary<string, object> perks;
        if (!clubPerks.TryGetValue(clubId, out perks) || Value(perks, "eventId") != Value(body, "eventId"))
        {
            var perksInfo = new List<object>();
            foreach (var posted in (body.ContainsKey("perksInfo") ? body["perksInfo"] as List<object> : null) ?? new List<object>())
            {
                var perk = new Dictionary<string, object>((Dictionary<string, object>)posted);
                perk["progress"] = 0.0;
                perksInfo.Add(perk);
            }
            clubPerks[clubId] = perks = new Dictionary<string, object>
            {
                { "clubId", clubId }, { "eventId", Value(body, "eventId") }, { "eventGroupId", Value(body, "eventGroupId") }, { "clubPerksId", Guid.NewGuid().ToString("N") },
                { "lastUpdate", DateTime.UtcNow.ToString("o") }, { "volcanoId", null }, { "volcanoMeter", 0.0 }, { "volcanoCoolDownCounter", 0 },
                { "perksInfo", perksInfo }, { "volcanoSetting", body.ContainsKey("volcanoSetting") ? body["volcanoSetting"] : null },
                { "volcanoSpeedInfo", body.ContainsKey("volcanoSpeedInfo") ? body["volcanoSpeedInfo"] : null }, { "totalPoints", 0L },
            };
        }
        long coins = body.ContainsKey("coinNum") ? Convert.ToInt64(body["coinNum"]) : 0L;
        long tributes = body.ContainsKey("tributeNum") ? Convert.ToInt64(body["tributeNum"]) : 0L;
        perks["totalPoints"] = Convert.ToInt64(perks["totalPoints"]) + coins + tributes;
        perks["volcanoCoolDownCounter"] = Convert.ToInt64(perks["volcanoCoolDownCounter"]) + tributes;
        perks["lastUpdate"] = DateTime.UtcNow.ToString("o");
        // the contribution goes to the perk the member helps, else to the first one unfinished, up to its max
        var setting = perks["volcanoSetting"] as Dictionary<string, object>;
        double points = setting == null ? 0.0 : coins * Convert.ToDouble(setting["coinToContribution"]) + tributes * Convert.ToDouble(setting["tributeToContribution"]);
        Dictionary<string, object> helped = null;
        foreach (Dictionary<string, object> perk in (List<object>)perks["perksInfo"])
        {
            bool open = Convert.ToDouble(perk["progress"]) < Convert.ToDouble(perk["max"]);
            if (open && (helped == null || Value(perk, "perkId") == Value(body, "helpPerkId")))
            {
                helped = perk;
            }
        }
        if (helped != null)
        {
            helped["progress"] = Math.Min(Convert.ToDouble(helped["max"]), Convert.ToDouble(helped["progress"]) + points);
        }
        Dictionary<string, object> member;
        if (Value(body, "userId") != null && clubMembers.TryGetValue(Value(body, "userId"), out member))
        {
            member["coinContribution"] = Convert.ToInt64(member["coinContribution"]) + coins;
            member["tributeNum"] = Convert.ToInt64(member["tributeNum"]) + tributes;
            member["helpPerkId"] = Value(body, "helpPerkId") ?? Value(member, "helpPerkId");
            member["eventId"] = Value(body, "eventId");
        }
        return perks;
    }

    // The club's rank in the event group: one more than the clubs whose perks of that group hold more points.
    static Answer PerkRank(string clubId, string eventGroupId)
    {
        Dictionary<string, object> perks;
        if (Club(clubId) == null || !clubPerks.TryGetValue(clubId, out perks) || Value(perks, "eventGroupId") != eventGroupId)
        {
            return Error(404, NotFound, "No rank");
        }
        int rank = 1;
        foreach (var other in clubPerks.Values)
        {
            if (Value(other, "eventGroupId") == eventGroupId && Convert.ToInt64(other["totalPoints"]) > Convert.ToInt64(perks["totalPoints"]))
            {
                rank++;
            }
        }
        return Ok(Meta(new Dictionary<string, object> { { "club", new Dictionary<string, object>(Club(clubId)) }, { "perk", new Dictionary<string, object>(perks) }, { "rank", rank } }));
    }

    // The club's daily perks, once a day for a member: a second claim the same day is refused.
    static Answer ClaimDailyPerks(Dictionary<string, object> club, string user)
    {
        if (club == null)
        {
            return Error(404, NotFound, "Not in a club");
        }
        var state = DailyBonusState(user);
        if (Value(state, "lastDailyPerk") == Today())
        {
            return Error(400, NotQualified, "The daily perks were claimed today");
        }
        state["lastDailyPerk"] = Today();
        Dictionary<string, object> perks;
        clubPerks.TryGetValue(Value(club, "clubId"), out perks);
        return Ok(Meta(new Dictionary<string, object>(perks ?? new Dictionary<string, object> { { "clubId", Value(club, "clubId") } })));
    }

    static Dictionary<string, object> FreeGift(string clubId)
    {
        Dictionary<string, object> gift;
        if (!clubFreeGifts.TryGetValue(clubId ?? string.Empty, out gift))
        {
            clubFreeGifts[clubId ?? string.Empty] = gift = new Dictionary<string, object>
            {
                { "clubId", clubId }, { "sessionId", Guid.NewGuid().ToString("N") }, { "startDate", DateTime.UtcNow.ToString("o") },
                { "endDate", DateTime.UtcNow.AddDays(1).ToString("o") }, { "count", 0 }, { "clickedUserIds", new List<object>() }, { "claimedUserIds", new List<object>() },
            };
        }
        return gift;
    }

    static void StartClubs(Dictionary<string, object> state)
    {
        clubs = new Dictionary<string, Dictionary<string, object>>();
        clubMembers = new Dictionary<string, Dictionary<string, object>>();
        clubPerks = new Dictionary<string, Dictionary<string, object>>();
        clubFreeGifts = new Dictionary<string, Dictionary<string, object>>();
        clubBoosters = new Dictionary<string, Dictionary<string, object>>();
        object kept;
        if (state != null && state.TryGetValue("clubs", out kept))
        {
            var saved = (Dictionary<string, object>)kept;
            clubs = ByName(saved["clubs"]);
            clubMembers = ByName(saved["members"]);
            clubPerks = ByName(saved["perks"]);
            clubFreeGifts = ByName(saved["freeGifts"]);
            clubBoosters = ByName(saved["boosters"]);
        }
    }

    static Dictionary<string, object> SavedClubs()
    {
        return new Dictionary<string, object> { { "clubs", clubs }, { "members", clubMembers }, { "perks", clubPerks }, { "freeGifts", clubFreeGifts }, { "boosters", clubBoosters } };
    }
}
