using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The perk events of the player's club (ClubPerksCfgManager): only the events of the club's A/B cohort count; the one
    // running now gives the tribute settings, and the club's cached perks count only while they are of the running event.
    public class ClubPerkScheduleTests
    {
        static string At(double days)
        {
            return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
        }

        static string Event(string id, string group, double startDays, double endDays, string cohort)
        {
            return "{\"eventId\":\"" + id + "\",\"eventGroupId\":\"" + group + "\",\"startTime\":\"" + At(startDays) + "\",\"endTime\":\"" + At(endDays)
                + "\",\"clubAbTestName\":\"perks_test\",\"clubAbTestCohort\":\"" + cohort + "\",\"tributeCfg\":{\"tributeCount\":" + id.Length + "}}";
        }

        [Fact]
        public void TheClubsCohortPicksItsPreviousCurrentAndNextEventAndItsPerksOfTheRunningOne()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "me";
            GameObject root = new GameObject("TripeaksGlobals");
            try
            {
                TripeaksGlobals globals = root.AddComponent<TripeaksGlobals>();
                globals.playfieldDataDB = ScriptableObject.CreateInstance<PlayfieldDataDB>();
                root.AddComponent<TriPeaks>().enabled = false;
                globals.clubsCfg = ScriptableObject.CreateInstance<ClubsCfg>();
                globals.clubsCfg.PERK_FEATURE_ON = true;
                globals.clubEventsCfg = ScriptableObject.CreateInstance<ClubPerksEventsCfg>();
                JsonUtility.FromJsonOverwrite("{\"events\":[" + string.Join(",", Event("past", "week1", -9, -2, "A"), Event("now-for-b", "week2", -1, 6, "B"),
                    Event("now", "week2", -1, 6, "A"), Event("next", "week3", 6, 13, "A")) + "]}", globals.clubEventsCfg);
                ClubsCachedDataCenter.Inst.MyClubId = "mine";
                ClubsCachedDataCenter.Inst.AddOrUpdateClub(new ClubModel { clubId = "mine", abTests = new Dictionary<string, string> { { "perks_test", "A" } } });
                ClubPerksCfgManager perks = ClubPerksCfgManager.Inst;

                Assert.Equal("now", perks.CurrentEvent.eventId);
                Assert.Equal("past", perks.PreviousEvent.eventId);
                Assert.Equal("next", perks.NextEvent.eventId);
                Assert.Equal(3, perks.GetTributeCfg().tributeCount);

                ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(new ClubPerksModel { clubId = "mine", eventGroupId = "week1" });
                Assert.Null(perks.CurrentClubPerks);
                ClubsCachedDataCenter.Inst.AddOrUpdateCurrentClubPerkInfo(new ClubPerksModel { clubId = "mine", eventGroupId = "week2" });
                Assert.Equal("week2", perks.CurrentClubPerks.eventGroupId);

                // without a club there is no event of its own
                ClubsCachedDataCenter.Inst.MyClubId = null;
                Assert.Null(perks.CurrentEvent);
                Assert.Null(perks.GetTributeCfg());
            }
            finally
            {
                ClubsCachedDataCenter.Inst.ResetCache();
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
