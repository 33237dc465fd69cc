using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The inbox's club messages sorted against the player's club (from the clubs cache): repeats wait behind the first,
    // what no longer fits the player's club goes at once, gifts and thanks are counted apart.
    public class InboxFilterTests
    {
        static InboxMessageModel Msg(string id, string type, params string[] data)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < data.Length; i += 2)
            {
                values[data[i]] = data[i + 1];
            }
            return new InboxMessageModel { msgId = id, type = type, data = Json.Serialize(values) };
        }

        [Fact]
        public void ClubMessagesAreSortedIntoKeptWaitingAndDeletedAtOnce()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "me";
            GameObject root = new GameObject("TripeaksGlobals");
            try
            {
                root.AddComponent<TripeaksGlobals>().clubsCfg = ScriptableObject.CreateInstance<ClubsCfg>();
                ClubsCfg.Inst.CLUB_FEATURE_ON = true;
                ClubsCachedDataCenter.Inst.MyClubId = "mine";
                ClubsCachedDataCenter.Inst.AddOrUpdateClub(new ClubModel { clubId = "mine", ownerId = "me" });

                InboxMessageModel[] inbox =
                {
                    Msg("inv1", "invite", "senderId", "ann", "clubId", "c2"),
                    Msg("inv2", "invite", "senderId", "bob", "clubId", "c2"),       // same club again: waits behind inv1
                    Msg("inv3", "invite", "senderId", "ann", "clubId", "c2"),       // same sender and club: deleted
                    Msg("inv4", "invite", "senderId", "cid", "clubId", "mine"),     // to the club the player is in: deleted
                    Msg("pend", "pending_request", "clubId", "c3"),                 // a request to another club: deleted
                    Msg("rec", "recommend", "senderId", "ann", "clubId", "c4"),     // the club confirmed the player: deleted
                    Msg("conf", "request_confirm", "clubId", "c4"),
                    Msg("req1", "request", "requesterId", "dan", "clubId", "mine"),
                    Msg("req2", "request", "requesterId", "dan", "clubId", "mine"), // same requester: waits behind req1
                    Msg("gift", "gift"),
                    Msg("thx", "gift_thank"),
                };
                int[] counts = null;
                var sorting = InboxMessageFilter.Inst.SortMessages(inbox, (all, waiting, deleted, rewards, thanks, freeGifts) =>
                    counts = new[] { all, waiting, deleted, rewards, thanks, freeGifts });
                while (sorting.MoveNext()) { }

                Assert.Equal(new[] { 9, 2, 4, 1, 1, 0 }, counts);
                Dictionary<string, List<string>> waitingBehind = InboxMessageFilter.Inst.msgDependencyDict;
                Assert.Equal(new[] { "inv2" }, waitingBehind["inv1"]);
                Assert.Equal(new[] { "req2" }, waitingBehind["req1"]);
                Assert.Null(waitingBehind["conf"]);
                Assert.False(waitingBehind.ContainsKey("inv4"));

                // once the player owns no club, the join requests to it go too
                ClubsCachedDataCenter.Inst.AddOrUpdateClub(new ClubModel { clubId = "mine", ownerId = "ann" });
                sorting = InboxMessageFilter.Inst.SortMessages(new[] { inbox[7], inbox[8] }, (all, waiting, deleted, rewards, thanks, freeGifts) =>
                    counts = new[] { all, waiting, deleted });
                while (sorting.MoveNext()) { }
                Assert.Equal(new[] { 2, 0, 2 }, counts);
            }
            finally
            {
                ClubsCachedDataCenter.Inst.ResetCache();
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
