using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // The island HUD's jobs (inbox, daily bonus, free coins, daily quests), played through the start's scene by a
    // returning player: one who won level 1 and comes back to the island map.
    public class SceneIslandHudTests
    {
        const string Island = "IslandControllerInstance/IslandController(Clone)/islandPanel/";
        const string Inbox = "InboxUIControllerInstance/InboxUIController(Clone)/panel/";

        // The returning player's next start, on a copy of its device; the game server's address.
        PlayerSession Start(out string server)
        {
            var player = new PlayerSession(PlayerSession.WonDevice());
            string started = PlayerSession.Line(player.Do("wait 6"), "game server stand-in at ");
            server = started.Substring(started.IndexOf(" at ") + 4).Trim();
            // the map's dialogs at the start (the daily bonus waiting in the inbox, the daily quests unlocked, …), each answered
            player.AnswerDialogs();
            return player;
        }

        static long Coins(List<string> look)
        {
            string line = PlayerSession.Line(look, "RalteroHud/tokenBalanceText");
            return long.Parse(Regex.Match(line, "\"([0-9,]+)\"").Groups[1].Value.Replace(",", ""));
        }

        string Me(PlayerSession player)
        {
            string data = File.ReadAllText(Path.Combine(player.Folder, "PlayerData", "GameServer.json"));
            return Regex.Match(data, "\"uuid\":\"([^\"]+)\"").Groups[1].Value;
        }

        static string Send(string server, string method, string path, string body = null)
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(new HttpMethod(method), server + path);
                if (body != null)
                {
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }
                return http.Send(request).Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void TheInboxListsTheDailyBonusToClaimAndAMessagePostedToThePlayer()
        {
            string server;
            using (var player = Start(out server))
            {
                long before = Coins(player.Do("look"));
                player.Do("tap InboxHudButton");
                player.Do("wait 3");
                PlayerSession.Line(player.Do("look"), "rewardsTab/content/InboxListItem(Clone)/panel/dailyCoinsUIController/okBtn");
                Assert.Contains("POST player/dailybonus/claim -> 200", string.Join("\n", player.Do("tap " + Inbox + "rewardsTab/content/InboxListItem(Clone)/panel/dailyCoinsUIController/okBtn")));
                player.Do("wait 3");
                Assert.Equal(before + 3000, Coins(player.Do("look")));

                // Ann, a player the server keeps, invites the player to her club: the invite names her and her club, its accept joins it
                string me = Me(player), invite = Inbox + "msgTab/content/InboxListItem(Clone)/panel/invitationMsgUIController/";
                string ann = Regex.Match(Send(server, "POST", "player/v1", "{\"playerName\":\"Ann\",\"deviceId\":\"ann\"}"), "\"uuid\":\"([^\"]+)\"").Groups[1].Value;
                string club = Regex.Match(Send(server, "POST", "clubs", "{\"userId\":\"" + ann + "\",\"clubName\":\"Aloha Club\",\"motto\":\"Hi\"}"), "\"clubId\":\"([^\"]+)\"").Groups[1].Value;
                Send(server, "POST", "clubs/invite", "{\"userId\":\"" + ann + "\",\"clubId\":\"" + club + "\",\"inviteeIds\":\"" + me + "\"}");
                player.Do("tap msgBtn");
                player.Do("wait 3");
                List<string> invites = player.Do("look");
                PlayerSession.Line(invites, invite + "title \"Ann\"");
                PlayerSession.Line(invites, invite + "text \"invites you to join the club Aloha Club.\"");
                Assert.Contains("POST clubs/members -> 200", string.Join("\n", player.Do("tap " + invite + "okBtn")));
                player.Do("wait 2");
                PlayerSession.Line(player.Do("look"), "ClubMainScreenController(Clone)/panel/clubNameTextUI \"Aloha Club\"");
            }
        }

        [Fact]
        public void ADailyBonusClaimedAlreadyTodayIsRefused()
        {
            string server;
            using (var player = Start(out server))
            {
                player.Do("tap InboxHudButton");
                player.Do("wait 3");
                Send(server, "POST", "player/dailybonus/claim", "{\"userId\":\"" + Me(player) + "\"}");     // the player's other device claims it first
                player.Do("tap " + Inbox + "rewardsTab/content/InboxListItem(Clone)/panel/dailyCoinsUIController/okBtn");
                player.Do("wait 2");
                PlayerSession.Line(player.Do("look"), "GenericDialog/panel/messageTextUI \"This reward has already been collected today.\"");
            }
        }

        [Fact]
        public void TheDailyVIPRewardsGiveAGiftBoxThatOpensInTheInboxIntoCoins()
        {
            string server;
            using (var player = Start(out server))
            {
                player.Do("tap InboxHudButton");
                player.Do("wait 3");
                player.Do("tap " + Inbox + "rewardsTab/content/InboxListItem(Clone)/panel/dailyVIPUIController/collectBtn");
                player.Do("wait 5");
                PlayerSession.Line(player.Do("look"), "cardReward(Clone)/totalTxt \"chest\"");
                player.Do("tap ExitButtonObj");
                player.Do("wait 3");
                List<string> look = player.Do("look");
                PlayerSession.Line(look, "giftboxUIController/text \"Wooden Chest\"");
                long before = Coins(look);
                player.Do("tap " + Inbox + "rewardsTab/content/InboxListItem(Clone)/panel/giftboxUIController/okBtn");
                player.Do("wait 5");
                look = player.Do("look");
                long won = Coins(look) - before;
                Assert.InRange(won, 1000, 2000);
                PlayerSession.Line(look, "cardReward(Clone)/totalTxt \"" + won.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "\"");
                Assert.Contains("\"wood_box\":{\"_t_\":\"SyncIntData\",\"_v_\":{\"data\":0}}", Send(server, "GET", "syncdata/v1?uuid=" + Me(player) + "&namespaces=StoreInventory"));
                Assert.False(PlayerSession.Has(player.Log, "EXCEPTION"));
            }
        }

        [Fact]
        public void TheFreeCoinsScreenCollectsTheChestAndAnswersThatNoAdIsAvailable()
        {
            string server;
            using (var player = Start(out server))
            {
                long before = Coins(player.Do("look"));
                player.Do("tap FreeCoinsHUD");
                player.Do("tap treasureChestButton");
                player.Do("wait 3");
                List<string> look = player.Do("look");
                Assert.Equal(before + 1000, Coins(look));
                PlayerSession.Line(look, "TreasureChest/timerText \"19:");
                player.Do("tap adWatchButton");
                player.Do("wait 1");
                PlayerSession.Line(player.Do("look"), "GenericDialog/panel/messageTextUI \"No video is available right now. Please try again later.\"");
            }
        }

        [Fact]
        public void TheDailyQuestsScreenShowsTheDaysQuest()
        {
            string server;
            using (var player = Start(out server))
            {
                player.Do("tap DCHudButton");
                player.Do("wait 4");
                List<string> look = player.Do("look");
                PlayerSession.Line(look, "questDisplay/title \"Play 1 game\"");
                PlayerSession.Line(look, "questDisplay/reward \"500 Coins\"");
                PlayerSession.Line(look, "questDisplay/status \"0/1\"");
                player.Do("tap DCBaseUIControllerInstance/DCBaseUIController(Clone)/panel/exitButton");
                player.Do("wait 3");
                PlayerSession.Line(player.Do("look"), Island + "Level_2/Node");
            }
        }
    }
}
