using System.Collections.Generic;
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
            // the device's win of level 1 scored in the event running now
            using (var player = new PlayerSession(device.Copy()))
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
                const string Row = "Leaderboard/panel/rankView/scrollView/scaler/scroller/0_Guest";
                PlayerSession.Line(board, Row + "/textRank \"1\"");
                player.Do("tap " + Row);        // the player's own row: its profile
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), "RalteroMenuUIController(Clone)/panel/starCountTextUI");
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }
    }
}
