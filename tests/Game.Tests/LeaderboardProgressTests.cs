using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A played level reported to the running leaderboard event (LeaderboardEventPlayerDB): scored by the event's score type,
    // kept on the device and sent to the game server, which answers with the player's rank.
    public class LeaderboardProgressTests : IDisposable
    {
        public LeaderboardProgressTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
            PlayerData.GetPlayerData().userId = "racer";
        }

        public void Dispose()
        {
            GameServer.Stop();
        }

        static string Day(int days)
        {
            return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss");
        }

        [Fact]
        public void WinsOrCoinsAreScoredByTheEventsTypeSavedAndRankedByTheServer()
        {
            GameObject root = new GameObject("TripeaksGlobals");
            TriPeaks.SavedData before = TriPeaks.savedData;
            try
            {
                TripeaksGlobals globals = root.AddComponent<TripeaksGlobals>();
                globals.playfieldDataDB = ScriptableObject.CreateInstance<PlayfieldDataDB>();
                globals.playfieldDataDB.playfieldDataDB = new[] { ScriptableObject.CreateInstance<PlayfieldData>(), ScriptableObject.CreateInstance<PlayfieldData>() };
                root.AddComponent<TriPeaks>().enabled = false;     // no table in this scene to start
                TriPeaks.savedData = new TriPeaks.SavedData();
                TriPeaks.savedData.GetOrCreateLevelStatus("1").completed = true;
                var ev = new LeaderboardEventStaticData
                {
                    eventId = "race-" + Guid.NewGuid().ToString("N"), startTimeStr = Day(-1), endTimeStr = Day(1),
                    minLevel = 1, maxLevel = 100, scoreType = LeaderboardEventStaticData.LeaderboardEventScoreType.NUM_WINS,
                };
                LeaderboardEventStaticDB events = globals.leaderboardEventsDB = ScriptableObject.CreateInstance<LeaderboardEventStaticDB>();
                events.events = new[] { ev };
                events.leaderboardAvailableLevel = 1;

                LeaderboardEventPlayerDB board = LeaderboardEventPlayerDB.Inst;
                Assert.False(board.ReportPlayerProgress(0, 1, true, 100, true, false, false));    // no event while it is off
                events.leaderboardEnabled = true;

                int rank = 0;
                board.onRankUpdate = r => rank = r;
                Assert.False(board.ReportPlayerProgress(0, 1, false, 100, false, false, false));  // a lost game is no win
                Assert.True(board.ReportPlayerProgress(0, 1, true, 100, true, false, false));
                LeaderboardEventPlayerData mine = board.GetOrCreateCurrentEventPlayerData();
                Assert.Equal(ev.eventId, mine.eventId);
                Assert.Equal(1, mine.score);
                for (int i = 0; i < 2000 && rank == 0; i++)
                {
                    PlayerLoop.RunFrames(1, 0.02f);
                    Thread.Sleep(2);
                }
                Assert.Equal(1, rank);
                Assert.Equal(0, mine.scoreDelta);

                // money spent counts for the player's lifetime and for the running event
                var lifetime = new TriPeaksAnalyticsHelper.SavedData { totalAmountDollarsSpentInCents = 1000 };
                lifetime.AddToTotalSpentInCents(499);
                Assert.Equal(1499, lifetime.totalAmountDollarsSpentInCents);
                Assert.Equal(499, mine.eventSpent);

                ev.scoreType = LeaderboardEventStaticData.LeaderboardEventScoreType.NUM_TOKENS_EARNED;
                Assert.True(board.ReportPlayerProgress(0, 1, false, 250, false, false, false));
                LeaderboardEventPlayerDB.Load();
                Assert.NotSame(mine, board.GetOrCreateCurrentEventPlayerData());
                Assert.Equal(251, board.GetOrCreateCurrentEventPlayerData().score);
            }
            finally
            {
                LeaderboardEventPlayerDB.Inst.onRankUpdate = null;
                TriPeaks.savedData = before;
                UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }
}
