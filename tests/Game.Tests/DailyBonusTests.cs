using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The daily bonus: the game server says whether today's coins are claimed; a claim there makes them wait for tomorrow.
    public class DailyBonusTests : IDisposable
    {
        readonly GameObject notices = new GameObject("LocalNotificationManager");

        public DailyBonusTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "daily-" + Guid.NewGuid().ToString("N");
            FlagInventory.Inst.InboxTutorialDone = true;                  // no marquee dialog
            notices.AddComponent<LocalNotificationManager>().notifications = new LNotification[0];
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(notices);
            GameServer.Stop();
        }

        [Fact]
        public void TodaysCoinsAreReadyUntilClaimedThenNot_ACheckSoonAfterAnotherAsksNothing()
        {
            DailyBonusNetwork daily = DailyBonusNetwork.Inst;
            PlayerLoop.RunFrames(1, 0.02f);                              // the game has run a while
            bool checkedIn = false;
            daily.CheckDailyBonus(true, () => checkedIn = true);
            CoreRig.AssertRunsUntil(() => checkedIn);
            Assert.True(daily.IsDailyBonusReady);

            GAENetworkError claimError = null;
            bool claimed = false;
            daily.ClaimDailyCoins(e => { claimError = e; claimed = true; });
            CoreRig.AssertRunsUntil(() => claimed);
            Assert.Null(claimError);
            Assert.False(daily.IsDailyBonusReady);
            Assert.Single(GameServer.Posted("player/dailybonus/claim", PlayerData.GetPlayerData().userId));

            // within the check timeout an unforced check answers at once, without asking the server
            bool answered = false;
            daily.CheckDailyBonus(false, () => answered = true);
            Assert.True(answered);
            Assert.Single(GameServer.Posted("player/dailybonus", PlayerData.GetPlayerData().userId));

            checkedIn = false;
            daily.CheckDailyBonus(true, () => checkedIn = true);
            CoreRig.AssertRunsUntil(() => checkedIn);
            Assert.False(daily.IsDailyBonusReady);
        }
    }
}
