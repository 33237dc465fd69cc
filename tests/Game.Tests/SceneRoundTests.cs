using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // The round's jobs, played through the start's scene as a player types them.
    public class SceneRoundTests
    {
        const string MoreCards = "HudBottom/moreCardsGrp/btn";
        static void Tap(PlayerSession player, string line)
        {
            player.Do("tap " + line.Trim().Split(' ')[0]);
            player.Do("wait 0.5");
        }

        static string Face(string line)
        {
            return line.Substring(line.IndexOf(" ["), line.IndexOf("] at") - line.IndexOf(" [") + 1);
        }

        // The look once a line holds the text (looking each second, up to 30); fails the test when none does.
        static List<string> Await(PlayerSession player, string text)
        {
            List<string> look = player.Do("look");
            for (int i = 0; i < 30 && !PlayerSession.Has(look, text); i++)
            {
                player.Do("wait 1");
                look = player.Do("look");
            }
            PlayerSession.Line(look, text);
            return look;
        }

        // The look once a line holds the text, answering the popups on the way (No, else OK, else their close button), else tapping that object.
        static List<string> AwaitPast(PlayerSession player, string text, string tap = null)
        {
            List<string> look = player.Do("look");
            for (int i = 0; i < 30 && !PlayerSession.Has(look, text); i++)
            {
                string answer = Array.Find(new[] { "btnNoExitObj", "btnNoObj", "btnOKObj" }, button => PlayerSession.Has(look, "GenericDialog/panel/" + button));
                string popup = look.Find(line => line.Contains("Popup") && line.EndsWith("/closeBtn") || line.EndsWith("/exitBtnObj") || line.EndsWith("/exitButton"));
                player.Do(answer != null ? "tap " + answer : popup != null ? "tap " + popup.Trim().Split(' ')[1] : tap != null ? "tap " + tap : "wait 1");
                player.Do("wait 1");
                look = player.Do("look");
            }
            PlayerSession.Line(look, text);
            return look;
        }

        // Plays moves until none is left or the results show.
        static void PlayOut(PlayerSession player, bool cards = true, bool stock = true)
        {
            for (int i = 0; i < 200; i++)
            {
                string move = PlayerSession.Move(player.Do("look"), cards, stock);
                if (move == null)
                    break;
                player.Do("tap " + move.Trim().Split(' ')[0]);
                player.Do("wait 0.2");
            }
        }

        [Fact]
        public void TheTutorialGuidesLevelOneAndAWonLevelIsReplayedWithAPowerUpAndItsBottomBarAndForfeited()
        {
            using (var first = new PlayerSession())
            {
                List<string> look = Await(first, "\"Tap a card one higher or one lower");
                Assert.False(PlayerSession.Has(look, "holdCardGrp/btn"));     // level 1 offers no hold
                first.Do("wait 1.5");
                string open = PlayerSession.Line(look, "at (0.39, -1.19, ");
                Tap(first, PlayerSession.Move(look, cards: false));       // the stock is not open yet
                look = first.Do("look");
                Assert.Equal(open, PlayerSession.Line(look, "at (0.39, -1.19, "));
                string card = PlayerSession.Move(look, stock: false);     // the right one, if the deal has one, moves the tutorial on
                if (card != null)
                    Tap(first, card);
                Await(first, card != null ? "\"Great! Keep going" : "\"No more moves?");
            }
            // level 1 won (PlayerSession.WonDevice: played on through the tutorial to its win) and replayed from the island map of the next start
            using (var player = new PlayerSession(PlayerSession.WonDevice()))
            {
                AwaitPast(player, "panel/slot3PowerUpPrefab", "IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node");
                player.AnswerDialogs();
                // a power-up chosen in the pre-game, bought with coins
                player.Do("tap slot3PowerUpPrefab");
                List<string> look = Await(player, "powerUpTitle \"More Time\"");
                string coins = PlayerSession.Line(look, "tokenBalanceText");
                player.Do("tap buyBtn");
                Assert.NotEqual(coins, PlayerSession.Line(player.Do("look"), "tokenBalanceText"));
                player.Do("tap playBtn");
                Await(player, "HudBottom/wildGrp/panel/btn");
                player.Do("wait 3");                       // the power-up's time added
                // the replay: no tutorial, the wild and volcano cards on sale (billing: no), undo, a hold card slot
                foreach (string button in new[] { "HudBottom/wildGrp/panel/btn", "HudBottom/volcanoGrp/btn" })
                {
                    player.Do("tap " + button);
                    Await(player, "\"Purchasing Not Available\"");
                    player.Do("tap btnOKObj");
                }
                // a move undone: the card back in its place, its price paid
                string move = PlayerSession.Move(player.Do("look"));
                Tap(player, move);
                look = player.Do("look");
                coins = PlayerSession.Line(look, "tokenBalanceText");
                player.Do("tap HudBottom/undoGrp/btn");
                player.Do("wait 1");
                look = player.Do("look");
                Assert.Contains(move.Substring(move.IndexOf(" at (")), PlayerSession.Line(look, move.Contains("face down") ? move.Substring(move.IndexOf(" at (")) : Face(move)));
                Assert.NotEqual(coins, PlayerSession.Line(look, "tokenBalanceText"));

                string held = Face(PlayerSession.Line(look, "at (-0.51, -1.19, -0.10)"));
                player.Do("tap TriPeaks/uiRoot/CardsRoot/holdCardGrp/btn");
                player.Do("wait 1");
                Assert.Contains("at (0.39, -1.19, ", PlayerSession.Line(player.Do("look"), held));

                // Peek-a-Boo bought in the level: the stock shows its faces, a drawn card lies face up and a fitting one is taken
                player.Do("tap booster2");
                Await(player, "powerUpTitle \"Peek-a-Boo\"");
                player.Do("tap buyBtn");
                player.Do("wait 1");
                look = player.Do("look");
                Assert.DoesNotContain(look, line => line.Contains("[face down] at (-") && line.Contains(", -1.19, "));
                string top = look.FindAll(line => Regex.IsMatch(line, @"\] at \(-[1-9]\.\d+, -1\.19, ")).Find(line => line.Contains("at (-1.41, "));
                Tap(player, top);
                look = player.Do("look");
                Assert.Contains("at (-0.51, -1.19, -0.10)", PlayerSession.Line(look, Face(top)));
                string fits = PlayerSession.Move(look, stock: false);
                if (fits != null)
                {
                    Tap(player, fits);
                    Assert.Contains("at (-0.51, -1.19, -0.10)", PlayerSession.Line(player.Do("look"), Face(fits)));
                }

                // back: the forfeit question; No plays on, Yes ends the level with its results
                player.Do("back");
                Await(player, "\"Leave this level?");
                player.Do("tap btnNoObj");
                PlayerSession.Line(player.Do("look"), "CardsRoot/Card(Clone) [");
                player.Do("back");
                Await(player, "\"Leave this level?");
                player.Do("tap btnYesObj");
                Await(player, "panel/retryBtn");
                // its retry (the level's node where an after-level popup sent it to the map): the pre-game, no bottom bar; the level dealt
                // without Peek-a-Boo, which was not bought again
                player.Do("tap retryBtn");
                look = AwaitPast(player, "TriPeaksPreGame(Clone)/panel/playBtn", "IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node");
                Assert.False(PlayerSession.Has(look, "HudBottom/"));
                player.Do("tap playBtn");
                Await(player, "[face down] at (-1.41, -1.19, ");

                // forfeited again and left for the map: the red star HUD button's dialog, which No closes and whose Yes ends at
                // billing's no; the next level's cards still take taps
                player.Do("back");
                Await(player, "\"Leave this level?");
                player.Do("tap btnYesObj");
                Await(player, "TriPeaksResults(Clone)/panel/exitBtn");
                player.Do("tap exitBtn");
                const string RedStar = "LeaderboardHudUINewInstance/LeaderboardHudUINew(Clone)/panel/rsbHudButton";
                AwaitPast(player, "\"Free Red Star Booster\"", RedStar);
                player.Do("tap btnNoExitObj");
                player.Do("wait 1");
                Assert.False(PlayerSession.Has(player.Do("look"), "\"Free Red Star Booster\""));
                player.Do("tap " + RedStar);
                Await(player, "\"Free Red Star Booster\"");
                player.Do("tap btnYesObj");
                Await(player, "\"Purchasing Not Available\"");
                player.Do("tap btnOKObj");
                AwaitPast(player, "TriPeaksPreGame(Clone)/panel/playBtn", "IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node");
                player.Do("tap playBtn");
                look = Await(player, "at (-0.51, -1.19, -0.10)");
                int waste = look.FindAll(line => line.Contains("at (-0.51, -1.19, ")).Count;
                Tap(player, PlayerSession.Move(look));
                Assert.Equal(waste + 1, player.Do("look").FindAll(line => line.Contains("at (-0.51, -1.19, ")).Count);
            }
        }

        [Fact]
        public void ALevelIsLostWithTheEndGameButton()
        {
            using (var player = new PlayerSession())
            {
                Await(player, "\"Tap a card one higher or one lower");
                PlayOut(player, stock: false);
                PlayOut(player, cards: false);
                Await(player, "HudBottom/endGameGrp/btn");
                player.Do("tap HudBottom/endGameGrp/btn");
                List<string> look = Await(player, "panel/retryBtn");
                Assert.False(PlayerSession.Has(look, "panel/nextBtn"));
            }
        }

        [Fact]
        public void APlayerShortOfCoinsGetsTheGamesOwnAnswer()
        {
            string folder;
            using (var first = new PlayerSession())
            {
                Await(first, "tokenBalanceText \"12,500\"");
                folder = first.Folder;
            }
            // the game server's record of this player now holds 30 coins
            string records = Path.Combine(folder, "PlayerData", "GameServer.json");
            File.WriteAllText(records, Regex.Replace(File.ReadAllText(records), "\"tokenBalance\": *\\d+", "\"tokenBalance\": 30"));
            using (var player = new PlayerSession(folder))
            {
                Await(player, MoreCards);
                player.Do("tap " + MoreCards);
                List<string> look = Await(player, "\"Purchasing Not Available\"");
                Assert.Contains("\"30\"", PlayerSession.Line(look, "tokenBalanceText"));
            }
        }

        [Fact]
        public void APlayRefusedForItsEntryCostLeavesThePreGameWithoutTheBottomBar()
        {
            string folder = PlayerSession.WonDevice();
            string records = Path.Combine(folder, "PlayerData", "GameServer.json");
            File.WriteAllText(records, Regex.Replace(File.ReadAllText(records), "\"tokenBalance\": *\\d+", "\"tokenBalance\": 30"));
            using (var player = new PlayerSession(folder))
            {
                AwaitPast(player, "panel/playBtn", "IslandControllerInstance/IslandController(Clone)/islandPanel/Level_1/Node");
                player.AnswerDialogs();
                player.Do("tap playBtn");
                List<string> look = Await(player, "\"Purchasing Not Available\"");
                PlayerSession.Line(look, "TriPeaksPreGame(Clone)/panel/playBtn");
                Assert.False(PlayerSession.Has(look, "HudBottom/"));
            }
        }
    }
}
