using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    // The leaderboard event's HUD at a returning start, and its eu buttons, played through the start's scene.
    public class SceneLeaderboardTests : IClassFixture<ClubsDevice>
    {
        const string Hud = "LeaderboardHudUINewInstance/LeaderboardHudUINew(Clone)/panel/";
        const string Next = "LeaderboardEventStart/nextButton";

        readonly ClubsDevice device;

        public SceneLeaderboardTests(ClubsDevice device)
        {
            this.device = device;
        }

        [Fact]
        public void AReturningStartShowsTheRankAndTheEuButtonsAndRowsTakeTaps()
        {
            // the device's win of level 1 scored in the event running now, as did two other players the server keeps
            string folder = device.Copy(), data = Path.Combine(folder, "PlayerData", "GameServer.json");
            JObject server = JObject.Parse(File.ReadAllText(data));
            foreach (var other in new[] { ("ann", "Ann", 3), ("bob", "Bob", 2) })
            {
                var kept = (JObject)server["players"][0].DeepClone();      // a player as the server keeps one, of another device
                kept["uuid"] = other.Item1;
                kept["playerName"] = other.Item2;
                kept["deviceId"] = other.Item1;
                ((JArray)server["players"]).Add(kept);
                server["leaderboards"]["lb_island_wins"][other.Item1] = new JObject { ["eventId"] = "lb_island_wins", ["playerId"] = other.Item1, ["eventPoints"] = other.Item3 };
            }
            File.WriteAllText(data, server.ToString());
            using (var player = new PlayerSession(folder))
            {
                player.Do("wait 6");
                player.AnswerDialogs();
                PlayerSession.Line(player.Do("look"), Hud + "myRank \"# 1\"");
                // the red star booster: the first is free, and taking it ends at the billing stand-in's no
                player.Do("tap " + Hud + "rsbHudButton");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), "GenericDialog/panel/titleTextUI \"Free Red Star Booster\"");
                player.Do("tap GenericDialog/panel/btnYesObj");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), "GenericDialog/panel/titleTextUI \"Purchasing Not Available\"");
                player.Do("tap GenericDialog/panel/btnOKObj");
                player.Do("tap " + Hud + "leaderboardHudButton");
                // the event start's next button: a tap within its click cool down does nothing, the fourth tap taken aborts to the board
                player.Do("tap " + Next);
                player.Do("tap " + Next);
                for (int i = 0; i < 3; i++)
                {
                    player.Do("wait 1");
                    player.Do("tap " + Next);
                }
                List<string> board = player.Do("look");
                Assert.DoesNotContain(board, line => line.Contains(Next));
                const string Rows = "Leaderboard/panel/rankView/scrollView/scaler/scroller/";
                PlayerSession.Line(board, Rows + "0_Ann/textName \"Ann\"");
                PlayerSession.Line(board, Rows + "2_Guest/textRank \"3\"");
                // closed and opened again: each player's row, whose tap opens that player's profile
                player.Do("tap Leaderboard/panel/closeBtn");
                player.Do("tap " + Hud + "leaderboardHudButton");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), Rows + "1_Bob/textName \"Bob\"");
                player.Do("tap " + Rows + "1_Bob");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), "RalteroMenuUIController(Clone)/panel/nameInputField \"Bob\"");
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }
    }
}
