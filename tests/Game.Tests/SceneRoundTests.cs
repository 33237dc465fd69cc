using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // The round's jobs, played through the start's scene as a player types them.
    public class SceneRoundTests
    {
        const string Stock = "HudBottom/moreCardsGrp/btn";
        static readonly string[] Ranks = { "Ace", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King" };
        static readonly Regex CardLine = new Regex(@"^\s*(\d+) \S+CardsRoot/Card\(Clone\) \[(\w+) of \w+\] at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
        static readonly Regex StockLine = new Regex(@"^\s*(\d+) \S+CardsRoot/Card\(Clone\) \[face down\] at \(([-\d.]+), -1\.19, ");

        static float F(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // The line of the card to tap for one move: a face-up card one rank above or below the open card (at 0.39, -1.19),
        // else the stock's top card (each when asked for); null when there is none.
        static string Move(List<string> look, bool cards = true, bool stock = true)
        {
            var faceUp = new List<Match>();
            Match open = null, top = null;
            foreach (string line in look)
            {
                Match m = CardLine.Match(line), s = StockLine.Match(line);
                if (m.Success && m.Groups[4].Value == "-1.19" && m.Groups[3].Value == "0.39" && (open == null || F(m.Groups[5].Value) < F(open.Groups[5].Value)))
                    open = m;
                else if (m.Success && m.Groups[4].Value != "-1.19")
                    faceUp.Add(m);
                if (s.Success && (top == null || F(s.Groups[2].Value) > F(top.Groups[2].Value)))
                    top = s;
            }
            int rank = open == null ? -1 : Array.IndexOf(Ranks, open.Groups[2].Value);
            foreach (Match m in faceUp)
            {
                int r = Array.IndexOf(Ranks, m.Groups[2].Value);
                if (cards && rank >= 0 && r >= 0 && ((r - rank + 13) % 13 == 1 || (rank - r + 13) % 13 == 1))
                    return m.Value;
            }
            return top == null || !stock ? null : top.Value;
        }

        // Plays moves until none is left (buying 5 more cards when the stock is out, if asked) or the results show; returns the last look.
        static void Tap(PlayerSession player, string line)
        {
            player.Do("tap " + line.Trim().Split(' ')[0]);
        }

        static string Face(string line)
        {
            return line.Substring(line.IndexOf(" ["), line.IndexOf("] at") - line.IndexOf(" [") + 1);
        }

        static List<string> PlayOut(PlayerSession player, bool cards = true, bool stock = true, bool buyMore = false)
        {
            for (int i = 0; i < 200; i++)
            {
                List<string> look = player.Do("look");
                string move = Move(look, cards, stock);
                if (PlayerSession.Has(look, "TriPeaksResults(Clone)/panel/exitBtn") || (move == null && !buyMore))
                    return look;
                player.Do("tap " + (move == null ? Stock : move.Trim().Split(' ')[0]));
                player.Do("wait 0.2");
            }
            return player.Do("look");
        }

        [Fact]
        public void TheTutorialRefusesAWrongTapAndAWonLevelIsRetriedWithTappableCards()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 9");
                List<string> look = player.Do("look");
                Assert.Contains("Tap a card one higher or one lower", PlayerSession.Line(look, "tutorialTextField"));
                string open = PlayerSession.Line(look, "at (0.39, -1.19, ");
                Tap(player, Move(look, cards: false));      // the stock is not open yet
                look = player.Do("look");
                Assert.Equal(open, PlayerSession.Line(look, "at (0.39, -1.19, "));
                Tap(player, Move(look));
                player.Do("wait 1");
                Assert.Contains("Great! Keep going", PlayerSession.Line(player.Do("look"), "tutorialTextField"));

                look = PlayOut(player, buyMore: true);
                PlayerSession.Line(look, "panel/nextBtn");
                player.Do("tap retryBtn");
                player.Do("wait 4");
                string move = Move(player.Do("look"));
                Tap(player, move);
                player.Do("wait 1");
                Assert.Contains("at (0.39, -1.19, ", PlayerSession.Line(player.Do("look"), Face(move)));
            }
        }

        [Fact]
        public void AMoveIsUndoneForCoinsAndALevelIsLostWithTheEndGameButton()
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 9");
                string move = Move(player.Do("look"));
                Tap(player, move);
                player.Do("wait 1");
                List<string> look = player.Do("look");
                string coins = PlayerSession.Line(look, "tokenBalanceText");
                Assert.Contains("(0.39, -1.19", PlayerSession.Line(look, Face(move)));
                player.Do("tap HudBottom/undoGrp/btn");
                player.Do("wait 1");
                look = player.Do("look");
                Assert.Contains(move.Substring(move.IndexOf(" at (")), PlayerSession.Line(look, Face(move)));
                Assert.NotEqual(coins, PlayerSession.Line(look, "tokenBalanceText"));

                PlayOut(player, stock: false);
                PlayOut(player, cards: false);
                player.Do("wait 1");
                player.Do("tap HudBottom/endGameGrp/btn");
                player.Do("wait 10");
                look = player.Do("look");
                PlayerSession.Line(look, "panel/retryBtn");
                Assert.False(PlayerSession.Has(look, "panel/nextBtn"));
            }
        }
    }
}
