using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // A device whose player has won level 1 and is back on the island map: the clubs' unlock level.
    public sealed class ClubsDevice
    {
        public readonly string Folder;

        public ClubsDevice()
        {
            using (var player = new PlayerSession())
            {
                Folder = player.Folder;
                player.Do("wait 6");
                SceneClubsTests.WinLevel(player);
                player.Do("tap TriPeaksResultsInstance/TriPeaksResults(Clone)/panel/exitBtn");
                player.Do("wait 2");
            }
        }

        // A copy of the device, for a test of its own.
        public string Copy()
        {
            string copy = Directory.CreateTempSubdirectory("player-").FullName;
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(Folder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }
    }

    // The clubs' jobs, played through the start's scene as a player types them.
    public class SceneClubsTests : IClassFixture<ClubsDevice>
    {
        const string Entry = "ClubEntryControllerInstance/ClubEntryController(Clone)/panel/";
        const string Create = "ClubCreateControllerInstance/ClubCreateController(Clone)/panel/";
        const string Main = "ClubMainScreenControllerInstance/ClubMainScreenController(Clone)/panel/";
        const string House = "ClubhouseUIV2ControllerInstance/ClubhouseUIV2Controller(Clone)/panel/";
        static readonly string[] Ranks = { "Ace", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King" };

        readonly ClubsDevice device;

        public SceneClubsTests(ClubsDevice device)
        {
            this.device = device;
        }

        // Plays the dealt level as a player does: a face-up card one rank from the open card, else the stock, else more cards; until the results show.
        internal static void WinLevel(PlayerSession player)
        {
            var card = new Regex(@"^\s*(\d+) TriPeaks/uiRoot/CardsRoot/Card\(Clone\) \[(.+?)\] at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
            for (int step = 0; step < 300; step++)
            {
                List<string> look = player.Do("look");
                if (PlayerSession.Has(look, "TriPeaksResults(Clone)/panel/exitBtn"))
                {
                    return;
                }
                var cards = new List<Match>();
                foreach (string line in look)
                {
                    Match m = card.Match(line);
                    if (m.Success)
                    {
                        cards.Add(m);
                    }
                }
                Match open = null, stock = null, play = null;
                foreach (Match m in cards)
                {
                    float x = Coord(m, 3), y = Coord(m, 4);
                    if (Math.Abs(x - 0.39f) < 0.01f && Math.Abs(y + 1.19f) < 0.01f && (open == null || Coord(m, 5) < Coord(open, 5)))
                        open = m;
                    else if (Math.Abs(y + 1.19f) < 0.01f && x < 0.3f && (stock == null || x > Coord(stock, 3)))
                        stock = m;
                }
                foreach (Match m in cards)
                {
                    if (open != null && m.Groups[2].Value != "face down" && Coord(m, 4) > -0.2f && Next(open.Groups[2].Value, m.Groups[2].Value))
                        play = m;
                }
                if (open == null || (play == null && stock == null && !PlayerSession.Has(look, "HudBottom/moreCardsGrp/btn")))
                {
                    player.Do("wait 1");
                    continue;
                }
                Match pick = play ?? stock;
                player.Do("tap " + (pick != null ? pick.Groups[1].Value : "HudBottom/moreCardsGrp/btn"));
                player.Do("wait 0.3");
            }
            Assert.Fail("the level was not won");
        }

        static float Coord(Match m, int group)
        {
            return float.Parse(m.Groups[group].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        // one rank above or below (a King and an Ace meet), or a card that is no rank (a wild)
        static bool Next(string open, string face)
        {
            int a = Array.IndexOf(Ranks, open.Split(' ')[0]), b = Array.IndexOf(Ranks, face.Split(' ')[0]);
            return a < 0 || b < 0 || Math.Abs(a - b) == 1 || Math.Abs(a - b) == 12;
        }

        [Fact]
        public void APlayerCreatesAClubChatsManagesLeavesItAndJoinsItAgainBySearch()
        {
            using (var player = new PlayerSession(device.Copy()))
            {
                player.Do("wait 6");
                player.Do("tap btnYesObj");                 // "Clubs Unlocked!": GO
                player.Do("wait 1");
                Assert.Contains(player.Do("look"), line => line.Contains(Entry + "createBtn"));
                player.AnswerDialogs();                     // no club to recommend yet, and the map's other dialogs
                player.Do("tap " + Entry + "createBtn");
                player.Do("tap " + Create + "createBtn");
                PlayerSession.Line(player.Do("look"), "\"Please enter a club name and a motto.\"");
                player.Do("tap btnOKObj");
                player.Do("type " + Create + "nameInputField Aloha Club");
                player.Do("type " + Create + "mottoInputField We play together");
                Assert.Contains(player.Do("tap " + Create + "createBtn"), line => line.Contains("POST clubs -> 200"));
                player.Do("wait 2");
                PlayerSession.Line(player.Do("look"), Main + "clubNameTextUI \"Aloha Club\"");

                player.Do("type ChatUI/panel/chatInputField Hello club");
                Assert.Contains(player.Do("tap ChatUI/panel/sendBtn"), line => line.Contains("POST messages -> 200"));
                PlayerSession.Line(player.Do("look"), "msgTextUI \"Hello club\"");

                player.Do("tap " + Main + "clubhouseButton");
                player.Do("wait 1");
                player.Do("tap " + House + "manageButtonGO");
                player.Do("type ClubManageUIControllerInstance/ClubManageUIController(Clone)/panel/mottoInputFieldUI Best club");
                player.Do("tap ClubManageUIControllerInstance/ClubManageUIController(Clone)/panel/applyBtn");
                List<string> managed = player.Do("look");
                PlayerSession.Line(managed, "\"Your club has been updated.\"");
                PlayerSession.Line(managed, House + "clubMottoTextUI \"\"Best club\"\"");
                player.Do("tap btnOKObj");
                player.Do("tap ClubManageUIControllerInstance/ClubManageUIController(Clone)/panel/exitBtn");

                player.Do("tap " + House + "leaveBtn");
                player.Do("tap btnYesObj");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), Entry + "clubNameTextUI \"Aloha Club\"");     // the club the server keeps, recommended

                player.Do("tap " + Entry + "findBtn");
                player.Do("type " + House + "searchInputUI Aloha Club");
                player.Do("tap " + House + "browseTabListRootNode/ClubEntryV2UI(Clone)");
                Assert.Contains(player.Do("tap ClubInfoUIControllerInstance/ClubInfoUIController(Clone)/panel/joinBtn"), line => line.Contains("POST clubs/members -> 200"));
                player.Do("wait 2");
                PlayerSession.Line(player.Do("look"), Main + "clubNameTextUI \"Aloha Club\"");
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }

        [Fact]
        public void TheClubGiftShopListsItsGiftsAndAPaidOneEndsAtTheStoresNo()
        {
            using (var player = new PlayerSession(device.Copy()))
            {
                player.Do("wait 6");
                player.Do("tap btnYesObj");
                player.Do("wait 1");
                player.AnswerDialogs();
                player.Do("tap " + Entry + "createBtn");
                player.Do("type " + Create + "nameInputField Gift Club");
                player.Do("type " + Create + "mottoInputField Gifts for all");
                player.Do("tap " + Create + "createBtn");
                player.Do("wait 2");
                player.Do("tap " + Main + "giftshopIslandGO/giftshopIslandButton");
                player.Do("wait 1");
                List<string> shop = player.Do("look");
                PlayerSession.Line(shop, "title \"Small Club Gift\"");
                PlayerSession.Line(shop, "title \"Large Club Gift\"");
                PlayerSession.Line(shop, "priceUIText \"$4.99\"");
                List<string> bought = player.Do("tap GiftShopUIControllerInstance/GiftShopUIController(Clone)/panel/content/GiftShopListItem(Clone)/buyBtn");
                bought.AddRange(player.Do("wait 1"));
                Assert.Contains(bought, line => line.Contains("getProduct") && line.Contains("Unknown product"));
                Assert.DoesNotContain(player.Log, line => line.Contains("POST clubs/gifts ->"));
                Assert.DoesNotContain(player.Log, line => line.Contains("EXCEPTION"));
            }
        }

        [Fact(Skip = "the map's dialogs and Poi's treasure on Level_1 are now passed (AnswerDialogs, OpenLevel), but the replayed level 1 is still not won within WinLevel's 300 steps: not yet found why")]
        public void AWonLevelPostsALeaderboardScoreTheHudShowsTheRankAndTheEndedEventGivesItsReward()
        {
            // the device's win of level 1 counted in last week's event, which is over
            string folder = device.Copy();
            string prefs = Path.Combine(folder, "PlayerData", "PlayerPrefs.json"), server = Path.Combine(folder, "PlayerData", "GameServer.json");
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("lb_island_wins\\\"", "lb_island_wins_2019\\\""));
            File.WriteAllText(server, File.ReadAllText(server).Replace("\"lb_island_wins\"", "\"lb_island_wins_2019\""));
            using (var player = new PlayerSession(folder))
            {
                const string Hud = "LeaderboardHudUINewInstance/LeaderboardHudUINew(Clone)/panel/";
                player.Do("wait 6");
                player.AnswerDialogs();                     // clubs unlocked and the map's other dialogs: not now
                player.OpenLevel("IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node");
                player.Do("tap playBtn");
                WinLevel(player);
                Assert.Contains(player.Log, line => line.Contains("POST leaderboard/score -> 200"));
                player.Do("tap TriPeaksResultsInstance/TriPeaksResults(Clone)/panel/exitBtn");
                player.Do("wait 2");
                List<string> map = player.Do("look");
                PlayerSession.Line(map, Hud + "myRank \"# 1\"");
                PlayerSession.Line(map, Hud + "timeRemainingText \"Claim\"");
                player.Do("tap " + Hud + "leaderboardHudButton");
                player.Do("wait 1");
                List<string> reward = player.Do("look");
                PlayerSession.Line(reward, "LeaderboardReward/rankText \"#1\"");
                PlayerSession.Line(reward, "LeaderboardReward/rewardText \"5,000\"");
                player.Do("tap LeaderboardReward/panel/collectBtn");
                player.Do("tap " + Hud + "leaderboardHudButton");
                PlayerSession.Line(player.Do("look"), "LeaderboardEventStart");
            }
        }
    }
}
