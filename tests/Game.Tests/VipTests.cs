using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // VIP ("kahuna") loyalty: points fill a level's bar; a full bar levels up, as many levels as the points pay for,
    // keeps the rest and adds each level's pass days to the VIP time.
    public class VipTests
    {
        const string Levels = @"{ ""VIP_FEATURE_ON"": true, ""VIP_ON"": true,
            ""vipLevels"": [
                { ""vipLevelNo"": 1, ""levelUpgradeTarget"": 100, ""levelUpDelta"": 100, ""accessTickets"": [], ""levelBadgePass"": ""day1"" },
                { ""vipLevelNo"": 2, ""levelUpgradeTarget"": 300, ""levelUpDelta"": 200, ""accessTickets"": [], ""levelBadgePass"": ""day2"" },
                { ""vipLevelNo"": 3, ""levelUpgradeTarget"": 600, ""levelUpDelta"": 300, ""accessTickets"": [], ""levelBadgePass"": ""day2"" },
                { ""vipLevelNo"": 4, ""levelUpgradeTarget"": 1000, ""levelUpDelta"": 400, ""accessTickets"": [] } ],
            ""vipPasses"": [ { ""ticketId"": ""day1"", ""duration"": 1440 }, { ""ticketId"": ""day2"", ""duration"": 2880 } ] }";

        public VipTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void PointsFillTheLevelThenLevelUpAsFarAsTheyPay_KeepingTheRestAndAddingThePassDays()
        {
            var globals = new GameObject("TripeaksGlobals");
            var main = new GameObject("VIPMainController");
            if (UpdateMgr.Inst == null)
                main.AddComponent<UpdateMgr>();
            try
            {
                globals.AddComponent<TripeaksGlobals>().vipLevelUpCfg = ScriptableObject.CreateInstance<VIPLevelupCfgDB>();
                JsonUtility.FromJsonOverwrite(Levels, VIPLevelupCfgDB.Inst);
                main.AddComponent<VIPMainController>();
                VIPSyncNamespace vip = VIPSyncNamespace.Inst;
                vip.ResetSyncData();
                vip.AddToVIPLevel(1);
                int levelUps = 0;
                VIPManager.OnUpgradeVIPLevel += () => levelUps++;

                VIPManager.UpgradeVIPPoints(50, "test");
                Assert.Equal(1, vip.GetVIPLevel());
                Assert.Equal(50, vip.GetCurrentLevelProgress());

                // 50 + 300: 100 to leave level 1, 200 to leave level 2, 50 into level 3
                VIPManager.UpgradeVIPPoints(300, "test");
                Assert.Equal(3, vip.GetVIPLevel());
                Assert.Equal(50, vip.GetCurrentLevelProgress());
                Assert.Equal(350, vip.GetLifeTimeVIPPoints());
                Assert.Equal(1, levelUps);
                Assert.InRange((vip.GetVIPExpirationTime - CurrentTime.Now().AddDays(3)).TotalMinutes, -2, 2);

                // the last level only fills its bar
                VIPManager.UpgradeVIPPoints(1000, "test");
                Assert.Equal(4, vip.GetVIPLevel());
                VIPManager.UpgradeVIPPoints(5000, "test");
                Assert.Equal(4, vip.GetVIPLevel());
                Assert.True(VIPMainController.Inst.isLastLevel);
            }
            finally
            {
                VIPManager.OnUpgradeVIPLevel = null;
                VIPSyncNamespace.Inst.ResetSyncData();
                UnityEngine.Object.DestroyImmediate(main);
                UnityEngine.Object.DestroyImmediate(globals);
            }
        }
    }
}
