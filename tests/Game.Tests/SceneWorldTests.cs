using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // The world's jobs, played through the start's scene as a player types them: the world map, Poi's Treasure,
    // the popup campaigns, and the notifications the game schedules on leaving.
    public class SceneWorldTests
    {
        const string Island = "IslandControllerInstance/IslandController(Clone)/islandPanel/";

        // A new player gives up level 1 (the forfeit's Yes) and leaves its results: the island map.
        static void ToTheIsland(PlayerSession player)
        {
            player.Do("wait 5");
            player.Do("back");
            player.Do("tap btnYesObj");
            player.Do("wait 8");
            player.Do("tap TriPeaksResultsInstance/TriPeaksResults(Clone)/panel/exitBtn");
            player.Do("wait 4");
        }

        [Fact]
        public void TheIslandsBackButtonShowsTheWorldMapWithBothIslands()
        {
            using (var player = new PlayerSession())
            {
                ToTheIsland(player);
                player.Do("tap IslandBackButton/panel/backBtn");
                player.Do("wait 3");
                List<string> look = player.Do("look");
                Assert.Contains(look, line => line.EndsWith("WorldMapController(Clone)/mapView/scrollView/content/Island_2/islandButton"));
                Assert.DoesNotContain(look, line => line.Contains("IslandBackButton/panel/backBtn"));
            }
        }

        [Fact]
        public void PoiOnTheIslandOpensHisGameWhosePrizeIsPaid()
        {
            using (var player = new PlayerSession())
            {
                ToTheIsland(player);
                Assert.Contains(player.Do("look"), line => line.Contains("\"Poi's Buried Treasure\""));
                player.Do("tap btnOKObj");
                player.Do("tap btnOKObj");
                player.Do("tap btnNoObj");
                string before = PlayerSession.Line(player.Do("look"), "tokenBalanceText");
                player.Do("tap " + Island + "Level_1/Node");
                player.Do("wait 6");
                for (int card = 1; card <= 4; card++)
                {
                    player.Do("tap TreasureCard" + card);
                }
                player.Do("wait 12");
                List<string> look = player.Do("look");
                Assert.Contains(look, line => line.Contains("\"Poi's Treasure!\""));
                Assert.NotEqual(before, PlayerSession.Line(look, "tokenBalanceText"));
            }
        }

        [Fact]
        public void AfterALevelTheIslandOffersACoinGiftWhoseYesPaysAndSkipsTheHighRollersPopup()
        {
            using (var player = new PlayerSession())
            {
                ToTheIsland(player);
                player.Do("tap btnOKObj");
                player.Do("tap btnOKObj");
                List<string> look = player.Do("look");
                Assert.Contains(look, line => line.Contains("\"A Gift for You!\""));
                Assert.DoesNotContain(look, line => line.Contains("High Roller"));
                player.Do("tap btnYesObj");
                player.Do("wait 3");
                Assert.Contains("\"12,750\"", PlayerSession.Line(player.Do("look"), "tokenBalanceText"));
            }
        }

        [Fact]
        public void LeavingTheAppSchedulesTheDailyBonusNotificationAndComesBack()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 5");
                Assert.Contains(player.Do("pause"), line => line.StartsWith("Device: notification 1 scheduled"));
                player.Do("resume");
                player.Do("wait 1");
                Assert.DoesNotContain(player.Log, line => line.StartsWith("EXCEPTION"));
            }
        }
    }
}
