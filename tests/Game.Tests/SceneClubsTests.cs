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
        // A copy of the device, for a test of its own.
        public string Copy()
        {
            return PlayerSession.WonDevice();
        }
    }

    // The clubs' jobs, played through the start's scene as a player types them.
    public class SceneClubsTests : IClassFixture<ClubsDevice>
    {
        const string Entry = "ClubEntryControllerInstance/ClubEntryController(Clone)/panel/";
        const string Create = "ClubCreateControllerInstance/ClubCreateController(Clone)/panel/";
        const string Main = "ClubMainScreenControllerInstance/ClubMainScreenController(Clone)/panel/";
        const string House = "ClubhouseUIV2ControllerInstance/ClubhouseUIV2Controller(Clone)/panel/";
        const string Invite = "ClubInviteUIControllerInstance/ClubInviteUIController(Clone)/panel/";
        const string Level1 = "IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node";

        readonly ClubsDevice device;

        public SceneClubsTests(ClubsDevice device)
        {
            this.device = device;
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
                player.Do("tap RalteroHud/ralteroButton");  // the player's name, which the club's member list shows
                player.Do("type nameInputField Alice");
                player.Do("tap btnNoObj");                  // the first change is free: OK
                player.Do("tap RalteroMenuUIControllerInstance/RalteroMenuUIController(Clone)/panel/closeBtn");
                player.Do("tap " + Entry + "createBtn");
                player.Do("tap " + Create + "createBtn");
                PlayerSession.Line(player.Do("look"), "\"Please enter a club name and a motto.\"");
                player.Do("tap btnOKObj");
                player.Do("type " + Create + "nameInputField Fun & Games");
                player.Do("type " + Create + "mottoInputField We play together");
                Assert.Contains(player.Do("tap " + Create + "createBtn"), line => line.Contains("POST clubs -> 200"));
                player.Do("wait 2");
                PlayerSession.Line(player.Do("look"), Main + "clubNameTextUI \"Fun & Games\"");

                player.Do("type ChatUI/panel/chatInputField Hello club");
                Assert.Contains(player.Do("tap ChatUI/panel/sendBtn"), line => line.Contains("POST messages -> 200"));
                PlayerSession.Line(player.Do("look"), "msgTextUI \"Hello club\"");

                player.Do("tap " + Main + "clubhouseButton");
                player.Do("wait 1");
                List<string> house = player.Do("look");
                PlayerSession.Line(house, House + "rankTextUI \"1\"");
                PlayerSession.Line(house, House + "memberListRootNode/ClubMemberEntry(Clone)/nameTextUI \"Alice\"");
                // the invite screen: its close button closes it
                player.Do("tap " + House + "inviteBtn");
                PlayerSession.Line(player.Do("look"), Invite + "fbLoginText \"Log in with Facebook to invite your friends to your club.\"");
                player.Do("tap " + Invite + "closeBtn");
                Assert.DoesNotContain(player.Do("look"), line => line.Contains(Invite));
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
                PlayerSession.Line(player.Do("look"), Entry + "clubNameTextUI \"Fun & Games\"");     // the club the server keeps, recommended

                player.Do("tap " + Entry + "findBtn");
                player.Do("type " + House + "searchInputUI Fun & Games");
                PlayerSession.Line(player.Do("look"), House + "browseTabListRootNode/ClubEntryV2UI(Clone)/clubNameTextUI \"Fun & Games\"");   // the '&' reaches the server as part of the name
                player.Do("tap " + House + "browseTabListRootNode/ClubEntryV2UI(Clone)");
                Assert.Contains(player.Do("tap ClubInfoUIControllerInstance/ClubInfoUIController(Clone)/panel/joinBtn"), line => line.Contains("POST clubs/members -> 200"));
                player.Do("wait 2");
                PlayerSession.Line(player.Do("look"), Main + "clubNameTextUI \"Fun & Games\"");

                // a member's forfeit level: its results show the club points
                player.Do("tap " + Main + "exitBtn");
                player.Do("wait 2");
                player.Do("tap " + Level1);
                player.Do("wait 1");
                player.Do("tap AnnouncementController/announcementPanel/exitBtnObj");     // the island news after the won level
                player.OpenLevel(Level1);
                player.Do("tap playBtn");
                player.Do("wait 4");
                player.Do("back");
                player.Do("tap btnYesObj");
                player.Do("wait 7");
                List<string> results = player.Do("look");
                PlayerSession.Line(results, "TriPeaksResults(Clone)/panel/clubPoinsText \"Club Points\"");
                PlayerSession.Line(results, "TriPeaksResults(Clone)/panel/contributionText \"+0\"");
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

        [Fact]
        public void AWonLevelPostsALeaderboardScoreTheHudShowsTheRankAndTheEndedEventGivesItsReward()
        {
            // the device's won level 1 posted its score; it counted in last week's event, which is over
            string folder = device.Copy();
            string prefs = Path.Combine(folder, "PlayerData", "PlayerPrefs.json"), server = Path.Combine(folder, "PlayerData", "GameServer.json");
            Assert.Contains("\"lb_island_wins\"", File.ReadAllText(server));
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("lb_island_wins\\\"", "lb_island_wins_2019\\\""));
            File.WriteAllText(server, File.ReadAllText(server).Replace("\"lb_island_wins\"", "\"lb_island_wins_2019\""));
            using (var player = new PlayerSession(folder))
            {
                const string Hud = "LeaderboardHudUINewInstance/LeaderboardHudUINew(Clone)/panel/";
                player.Do("wait 6");
                player.AnswerDialogs();                     // clubs unlocked and the map's other dialogs: not now
                List<string> map = player.Do("look");
                PlayerSession.Line(map, Hud + "myRank \"# 1\"");
                PlayerSession.Line(map, Hud + "timeRemainingText \"Claim\"");
                player.Do("tap " + Hud + "leaderboardHudButton");
                player.Do("wait 1");
                List<string> reward = player.Do("look");
                PlayerSession.Line(reward, "LeaderboardReward/panel/rankText \"#1\"");
                PlayerSession.Line(reward, "LeaderboardReward/panel/rewardText \"5,000\"");
                player.Do("tap LeaderboardReward/panel/collectBtn");
                player.Do("tap " + Hud + "leaderboardHudButton");
                PlayerSession.Line(player.Do("look"), "LeaderboardEventStart");
            }
        }
    }
}
