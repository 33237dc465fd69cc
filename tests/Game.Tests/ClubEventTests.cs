using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The clubs' perk events: which event group runs now and which one ended last, by the schedule of the events config.
    public class ClubEventTests
    {
        private static string At(double days)
        {
            return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
        }

        [Fact]
        public void TheGroupRunningNowIsCurrentTheLastEndedIsPreviousAndNoneWhilePerksAreOff()
        {
            GameObject globals = new GameObject("TripeaksGlobals");
            try
            {
                TripeaksGlobals cfg = globals.AddComponent<TripeaksGlobals>();
                cfg.clubsCfg = ScriptableObject.CreateInstance<ClubsCfg>();
                cfg.clubsCfg.PERK_FEATURE_ON = true;
                cfg.clubEventsCfg = ScriptableObject.CreateInstance<ClubPerksEventsCfg>();
                JsonUtility.FromJsonOverwrite("{\"events\":["
                    + "{\"eventId\":\"e1\",\"eventGroupId\":\"week1\",\"startTime\":\"" + At(-9) + "\",\"endTime\":\"" + At(-2) + "\"},"
                    + "{\"eventId\":\"e2\",\"eventGroupId\":\"week2\",\"startTime\":\"" + At(-1) + "\",\"endTime\":\"" + At(6) + "\"},"
                    + "{\"eventId\":\"e3\",\"eventGroupId\":\"week3\",\"startTime\":\"" + At(6) + "\",\"endTime\":\"" + At(13) + "\"}]}",
                    cfg.clubEventsCfg);

                Assert.Equal("week2", ClubPerksCfgManager.Inst.CurrentEventGroupId);
                Assert.Equal("week1", ClubPerksCfgManager.Inst.PreviousEventGroupId);

                cfg.clubsCfg.PERK_FEATURE_ON = false;
                Assert.Null(ClubPerksCfgManager.Inst.CurrentEventGroupId);
                Assert.Null(ClubPerksCfgManager.Inst.PreviousEventGroupId);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(globals);
            }
        }
    }
}
