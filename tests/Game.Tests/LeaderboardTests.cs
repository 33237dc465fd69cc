using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The red-star leaderboard event: a player's points sent to the game server come back ranked among the event's players.
    public class LeaderboardTests : IDisposable
    {
        public LeaderboardTests()
        {
            Application.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable(GAENetwork.ServerUrlSetting, GameServer.Start());
            PlayerData.ClearCache();
        }

        public void Dispose()
        {
            GameServer.Stop();
        }

        static LeaderboardServerPlayer Send(string userId, LeaderboardEventPlayerData data, long points)
        {
            PlayerData.GetPlayerData().userId = userId;
            data.score += points;
            data.scoreDelta += points;
            LeaderboardServerPlayer answer = null;
            bool done = false;
            LeaderboardNetwork.UpdateScore(data.eventId, data, p => { answer = p; done = true; });
            CoreRig.AssertRunsUntil(() => done);
            return answer;
        }

        [Fact]
        public void SentPointsAreRankedAndSyncedIntoThePlayersEventData()
        {
            LeaderboardEventPlayerData bob = new LeaderboardEventPlayerData("ev1");
            LeaderboardEventPlayerData ann = new LeaderboardEventPlayerData("ev1");

            Send("bob", bob, 5);
            Assert.Equal(1, bob.rank);
            Send("ann", ann, 3);
            Assert.Equal(2, ann.rank);

            LeaderboardServerPlayer answer = Send("ann", ann, 4);
            Assert.Equal(7, answer.eventPoints);
            Assert.Equal(7, ann.score);
            Assert.Equal(0, ann.scoreDelta);
            Assert.Equal(1, ann.rank);
            Assert.Equal("ann", ann.userId);

            BaseNetworkResponse top = null;
            LeaderboardNetwork.GetTopScores("ev1", 1, r => top = r);
            CoreRig.AssertRunsUntil(() => top != null);
            Assert.Equal(new[] { "ann", "bob" }, Array.ConvertAll((LeaderboardServerPlayer[])top.response, p => p.playerId));

            GameServer.Stop();
            LeaderboardServerPlayer lost = new LeaderboardServerPlayer();
            bool failed = false;
            LeaderboardNetwork.GetPlayer("ev1", "ann", p => { lost = p; failed = true; });
            CoreRig.AssertRunsUntil(() => failed);
            Assert.Null(lost);
        }
    }
}
