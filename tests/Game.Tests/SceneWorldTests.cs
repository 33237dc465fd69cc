using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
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

        // A device whose player finished levels 1-3 (the main track's three) and last played level 3: its start shows the
        // second island.
        static string DeviceAfterLevel3()
        {
            string folder;
            using (var player = new PlayerSession())
            {
                player.Do("wait 5");
                folder = player.Folder;
            }
            string data = Path.Combine(folder, "PlayerData");
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(data, "GamePrefs", "TriPeaksSavedData.json")));
            saved["data"]["levelData"] = new JArray(new[] { 1, 2, 3 }.Select(level => new JObject { ["levelID"] = level.ToString(), ["unlockedAnimationPlayed"] = true, ["completed"] = true, ["speeded"] = true, ["streaked"] = true, ["timesPlayed"] = 1, ["timesStarted"] = 1 }));
            saved["data"]["lastCompletedLevelId"] = 3;
            File.WriteAllText(Path.Combine(data, "GamePrefs", "TriPeaksSavedData.json"), saved.ToString());
            JObject server = JObject.Parse(File.ReadAllText(Path.Combine(data, "GameServer.json")));
            server["players"][0]["levelData"] = new JArray(new JObject { ["trackId"] = 0, ["unlocked"] = "//8=" });
            File.WriteAllText(Path.Combine(data, "GameServer.json"), server.ToString());
            JObject prefs = JObject.Parse(File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
            prefs[server["players"][0]["uuid"] + "LastPlayedTrack"] = 0;
            prefs[server["players"][0]["uuid"] + "LastPlayedLevel"] = 3;
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), prefs.ToString());
            return folder;
        }

        // The island's back button shows the world map with both islands; back on the second island, level 3 done unlocks
        // Tiki Skies for free: its dialog's Enter takes the player to world 2's map, its island, and a dealt level.
        [Fact]
        public void TheIslandsBackButtonShowsTheWorldMapAndLevel3OpensWorld2WhoseLevelIsDealt()
        {
            using (var player = new PlayerSession(DeviceAfterLevel3()))
            {
                const string Island2 = "IslandController_2Instance/IslandController_2(Clone)/islandPanel/";
                const string Map = "WorldMapControllerInstance/WorldMapController(Clone)/mapView/scrollView/content/";
                player.Do("wait 6");
                player.AnswerDialogs();
                player.Do("tap IslandBackButton/panel/backBtn");
                player.Do("wait 3");
                List<string> look = player.Do("look");
                Assert.Contains(look, line => line.EndsWith(Map + "Island_2/islandButton"));
                Assert.DoesNotContain(look, line => line.Contains("IslandBackButton/panel/backBtn"));
                player.Do("tap " + Map + "Island_2/islandButton");
                player.Do("wait 6");
                player.AnswerDialogs();
                player.OpenLevel(Island2 + "Level_3/Node");
                player.Do("tap TriPeaksPreGameInstance/TriPeaksPreGame(Clone)/panel/closeBtn");
                player.Do("wait 3");
                Assert.Contains(player.AnswerDialogs(), line => line.EndsWith("TriPeaksWorldUnlockEnterDialog(Clone)/unlockNowFreePanelAnim/enterBtn"));
                player.Do("tap enterBtn");
                player.Do("wait 8");
                player.Do("tap WorldMapController_TIKI_SKIESInstance/WorldMapController_TIKI_SKIES(Clone)/mapView/scrollView/content/Island_1/islandButton");
                player.Do("wait 6");
                player.AnswerDialogs();
                Assert.Contains("\"TIKI SKIES 1\"", PlayerSession.Line(player.OpenLevel("IslandController_Track4Instance/IslandController_Track4(Clone)/islandPanel/Level_1/Node"), "panel/levelText"));
                player.Do("tap playBtn");
                player.Do("wait 6");
                Assert.Matches(@"Card\(Clone\) \[(?!face down)\w+ of \w+\] at \(0\.39, -1\.19", PlayerSession.Line(player.Do("look"), "at (0.39, -1.19"));
                Assert.DoesNotContain(player.Log, line => line.StartsWith("EXCEPTION"));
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
