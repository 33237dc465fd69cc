using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // The Treasure Shrine, played through the start's scene: opened from the free coins screen, a drop paid, its prize claimed.
    public class SceneShrineTests
    {
        const string Machine = "TreasureShrineUIControllerInstance/TreasureShrineUIController(Clone)/panel/tsMachine/";

        [Fact]
        public void ADropIsPaidAndThePrizeItsFallLandsInIsClaimed()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 6");
                player.Do("tap FreeCoinsHUD");
                player.Do("tap treasureShrineButton");
                player.Do("wait 5");
                // the board asks the game server for the last jackpot winner
                Assert.True(PlayerSession.Has(player.Log, "GameServer: GET treasureshrine/winner"));
                List<string> shrine = player.Do("look");
                Assert.Contains("\"1,000\"", PlayerSession.Line(shrine, Machine + "tsDropButton/coinCostObj/coinText"));
                Assert.Contains("\"12,500\"", PlayerSession.Line(shrine, Machine + "coinMeterText"));

                player.Do("tap tsDropButton");
                player.Do("wait 1");
                Assert.Contains("\"11,500\"", PlayerSession.Line(player.Do("look"), "RalteroHud/tokenBalanceText"));

                // the fall ends in a slot: its prize is shown on the board and claimed into the wallet
                player.Do("wait 7");
                List<string> won = player.Do("look");
                Assert.Contains("\"You've won!\"", PlayerSession.Line(won, Machine + "tsBoard/boardText/boardUpperText"));
                string prize = PlayerSession.Line(won, Machine + "tsBoard/boardText/winningsText");
                string balance = new Dictionary<string, string> { { "\"500\"", "12,000" }, { "\"2,000\"", "13,500" }, { "\"5,000\"", "16,500" }, { "\"50,000\"", "66,500" }, { "\"1\"", "11,500" } }[prize.Substring(prize.IndexOf('"'))];
                Assert.Contains("\"" + balance + "\"", PlayerSession.Line(won, "RalteroHud/tokenBalanceText"));

                player.Do("tap exitButton");
                player.Do("wait 4");
                Assert.DoesNotContain(Machine + "tsDropButton", string.Join("\n", player.Do("look")));
                Assert.False(PlayerSession.Has(player.Log, "EXCEPTION"));
            }
        }
    }
}
