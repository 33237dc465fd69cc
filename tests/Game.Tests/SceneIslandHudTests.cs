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
    public class SceneIslandHudTests : IClassFixture<SceneIslandHudTests.ReturningPlayer>
    {
        const string Island = "IslandControllerInstance/IslandController(Clone)/islandPanel/";
        const string Inbox = "InboxUIControllerInstance/InboxUIController(Clone)/panel/";
        static readonly string[] Ranks = { "Ace", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King" };

        readonly ReturningPlayer returning;

        public SceneIslandHudTests(ReturningPlayer returning)
        {
            this.returning = returning;
        }

        // A device whose player has won level 1 (made once, copied for each test).
        public sealed class ReturningPlayer : IDisposable
        {
            public readonly string Folder;

            public ReturningPlayer()
            {
                using (var player = new PlayerSession())
                {
                    player.Do("wait 6");
                    PlayToTheEnd(player);
                    player.Do("tap exitBtn");
                    Folder = player.Folder;
                }
            }

            public void Dispose()
            {
            }
        }

        // The returning player's next start, on a copy of its device; the game server's address.
        PlayerSession Start(out string server)
        {
            string folder = Directory.CreateTempSubdirectory("player-").FullName;
            foreach (string file in Directory.GetFiles(Path.Combine(returning.Folder, "PlayerData")))
            {
                Directory.CreateDirectory(Path.Combine(folder, "PlayerData"));
                File.Copy(file, Path.Combine(folder, "PlayerData", Path.GetFileName(file)));
            }
            var player = new PlayerSession(folder);
            string started = PlayerSession.Line(player.Do("wait 6"), "game server stand-in at ");
            server = started.Substring(started.IndexOf(" at ") + 4).Trim();
            // the map's dialogs at the start (the daily bonus waiting in the inbox, the daily quests unlocked, …), each answered
            player.AnswerDialogs();
            return player;
        }

        // Plays the dealt level until its results show: a face-up card one rank from the open card, else the stock.
        static void PlayToTheEnd(PlayerSession player)
        {
            var seen = new HashSet<string>();
            string open = null;
            for (int i = 0; i < 300; i++)
            {
                List<string> look = player.Do("look");
                if (PlayerSession.Has(look, "TriPeaksResults(Clone)/panel/exitBtn"))
                {
                    return;
                }
                var atWaste = new HashSet<string>();
                var cards = new List<KeyValuePair<string, int>>();
                string stock = null;
                float stockX = float.MinValue;
                foreach (string line in look)
                {
                    Match m = Regex.Match(line, @"^\s+(\d+) TriPeaks/uiRoot/CardsRoot/Card\(Clone\) \[(.*?)\] at \((\S+), (\S+),");
                    if (!m.Success)
                    {
                        continue;
                    }
                    float x = float.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture);
                    float y = float.Parse(m.Groups[4].Value, System.Globalization.CultureInfo.InvariantCulture);
                    string face = m.Groups[2].Value;
                    if (Math.Abs(x - 0.39f) < 0.01f && Math.Abs(y + 1.19f) < 0.01f)
                    {
                        atWaste.Add(face);
                        if (!seen.Contains(face))
                        {
                            open = face;
                        }
                    }
                    else if (face == "face down")
                    {
                        if (Math.Abs(y + 1.19f) < 0.01f && x > stockX)
                        {
                            stockX = x;
                            stock = m.Groups[1].Value;
                        }
                    }
                    else
                    {
                        cards.Add(new KeyValuePair<string, int>(m.Groups[1].Value, Array.IndexOf(Ranks, face.Split(' ')[0])));
                    }
                }
                seen = atWaste;
                if (open == null)
                {
                    player.Do("wait 1");
                    continue;
                }
                string pick = Longest(cards, Array.IndexOf(Ranks, open.Split(' ')[0]), new HashSet<string>()).Value ?? stock ?? "HudBottom/moreCardsGrp/btn";
                Assert.False(PlayerSession.Has(player.Do("tap " + pick), "no active object"), "no card to play and no more cards to buy");
                player.Do("wait 0.5");
            }
            Assert.Fail("the level did not end");
        }

        // The playable card that starts the longest run of cards one rank apart, with that run's length.
        static KeyValuePair<int, string> Longest(List<KeyValuePair<string, int>> cards, int rank, HashSet<string> used)
        {
            var best = new KeyValuePair<int, string>(0, null);
            foreach (var card in cards)
            {
                int step = (card.Value - rank + 13) % 13;
                if (!used.Contains(card.Key) && (step == 1 || step == 12))
                {
                    used.Add(card.Key);
                    int length = Longest(cards, card.Value, used).Key + 1;
                    used.Remove(card.Key);
                    if (length > best.Key)
                    {
                        best = new KeyValuePair<int, string>(length, card.Key);
                    }
                }
            }
            return best;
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

                string me = Me(player);
                Send(server, "POST", "clubs/invite", "{\"userId\":\"member1\",\"clubId\":\"club1\",\"inviteeIds\":\"" + me + "\"}");
                player.Do("tap msgBtn");
                player.Do("wait 3");
                PlayerSession.Line(player.Do("look"), "msgTab/content/InboxListItem(Clone)/panel/invitationMsgUIController/cancelBtn");
                player.Do("tap " + Inbox + "msgTab/content/InboxListItem(Clone)/panel/invitationMsgUIController/cancelBtn");
                player.Do("wait 2");
                Assert.Contains("\"msgs\":[]", Send(server, "GET", "inbox?userId=" + me));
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
