using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // The start as a player runs it: `dotnet Player.dll` in a device folder of its own, typed commands, and
    // the lines it prints back. A job's test goes through the start's own scene this way.
    public sealed class PlayerSession : IDisposable
    {
        const string Prompt = "commands:";      // the start's answer to a line it doesn't know marks a command's end
        static readonly string[] Ranks = { "Ace", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Jack", "Queen", "King" };
        static readonly Regex CardLine = new Regex(@"^\s*(\d+) \S+CardsRoot/Card\(Clone\) \[(\w+) of \w+\] at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
        static readonly Regex StockLine = new Regex(@"^\s*(\d+) \S+CardsRoot/Card\(Clone\) \[face down\] at \(([-\d.]+), -1\.19, ");
        // a device whose player won level 1 and left its results for the island map: made once per test run, copied for each start
        static readonly Lazy<string> won = new Lazy<string>(() =>
        {
            using (var player = new PlayerSession())
            {
                player.Do("wait 6");
                player.WinLevel();
                player.Do("tap TriPeaksResultsInstance/TriPeaksResults(Clone)/panel/exitBtn");
                player.Do("wait 2");
                return player.Folder;
            }
        });

        readonly Process process;
        readonly BlockingCollection<string> output = new BlockingCollection<string>();
        public readonly string Folder;
        public readonly List<string> Log = new List<string>();

        // A start on a fresh device, or in the folder of an earlier start (the same device).
        public PlayerSession(string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("player-").FullName;
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
            {
                WorkingDirectory = Folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        // Types the command and returns what the start printed until it waits for the next one.
        public List<string> Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine("?");
            var lines = new List<string>();
            string line;
            while (output.TryTake(out line, TimeSpan.FromSeconds(60)))
            {
                if (line.StartsWith(Prompt))
                {
                    return lines;
                }
                lines.Add(line);
                Log.Add(line);
            }
            throw new TimeoutException("no answer to " + command + ":\n" + string.Join("\n", lines));
        }

        // The line of the last look (or of these lines) that holds the text; fails the test when none does.
        public static string Line(IEnumerable<string> lines, string text)
        {
            foreach (string line in lines)
            {
                if (line.Contains(text))
                {
                    return line;
                }
            }
            Assert.Fail("no line holds \"" + text + "\"");
            return null;
        }

        public static bool Has(IEnumerable<string> lines, string text)
        {
            foreach (string line in lines)
            {
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        // Answers whatever GenericDialog is up (a question No, the rate prompt's Feedback its close, a message OK), in turn,
        // until two looks a second apart show none; returns the last look.
        public List<string> AnswerDialogs()
        {
            List<string> look = Do("look");
            for (int i = 0, idle = 0; i < 12 && idle < 2; i++)
            {
                string button = Array.Find(new[] { "btnNoExitObj", "btnNoObj", "btnOKObj" }, b => Has(look, "GenericDialog/panel/" + b));
                idle = button == null ? idle + 1 : 0;
                Do(button == null ? "wait 1" : "tap GenericDialog/panel/" + button);
                Do("wait 0.5");
                look = Do("look");
            }
            return look;
        }

        // Taps an island's level node and returns the look once its pre-game shows; when Poi's treasure sits on the node,
        // his game opens first: it is dug to the skull (the scene's fourth card), which leads on to the pre-game.
        public List<string> OpenLevel(string node)
        {
            Do("tap " + node);
            List<string> look = Do("look");
            for (int i = 0, dug = 0; i < 30 && !Has(look, "TriPeaksPreGame(Clone)/panel/playBtn"); i++)
            {
                if (dug == 0 && Has(look, "\"Poi found buried treasure!"))
                {
                    Do("wait 6");
                    for (dug = 1; dug <= 4; dug++)
                    {
                        Do("tap TreasureCard" + dug);
                    }
                }
                Do("wait 1");
                look = Do("look");
            }
            return look;
        }

        // A fresh copy of the device whose player won level 1, for a returning start of a test's own.
        public static string WonDevice()
        {
            string copy = Directory.CreateTempSubdirectory("player-").FullName;
            foreach (string file in Directory.GetFiles(won.Value, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(won.Value, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        static float F(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // The look's line of what to tap for one move: a face-up card one rank above or below the open card (at 0.39, -1.19;
        // at -0.51 beside a hold card slot), else the stock's top card (each when asked for), else 5 more cards (when asked
        // for); null while no card is open or when none of these is left.
        public static string Move(List<string> look, bool cards = true, bool stock = true, bool more = false)
        {
            string wasteX = Has(look, "CardsRoot/holdCardGrp") ? "-0.51" : "0.39";
            var faceUp = new List<Match>();
            Match open = null, top = null;
            foreach (string line in look)
            {
                Match m = CardLine.Match(line), s = StockLine.Match(line);
                if (m.Success && m.Groups[4].Value == "-1.19" && m.Groups[3].Value == wasteX && (open == null || F(m.Groups[5].Value) < F(open.Groups[5].Value)))
                    open = m;
                else if (m.Success && m.Groups[4].Value != "-1.19")
                    faceUp.Add(m);
                if (s.Success && (top == null || F(s.Groups[2].Value) > F(top.Groups[2].Value)))
                    top = s;
            }
            if (open == null)
                return null;
            int rank = Array.IndexOf(Ranks, open.Groups[2].Value);
            foreach (Match m in faceUp)
            {
                int r = Array.IndexOf(Ranks, m.Groups[2].Value);
                if (cards && rank >= 0 && r >= 0 && (r - rank + 13) % 13 is 1 or 12)
                    return m.Value;
            }
            return top != null && stock ? top.Value : more ? look.Find(line => line.EndsWith(" HudBottom/moreCardsGrp/btn")) : null;
        }

        // Plays the dealt level as a player does (a move, buying 5 more cards once the stock is out) until its results show;
        // fails the test unless they show it won. Returns the results' look.
        public List<string> WinLevel()
        {
            List<string> look = Do("look");
            for (int i = 0; i < 300 && !Has(look, "TriPeaksResults(Clone)/panel/exitBtn"); i++)
            {
                string move = Move(look, more: true);
                Do(move != null ? "tap " + move.Trim().Split(' ')[0] : "wait 1");
                look = Do("look");
            }
            Assert.True(Has(look, "TriPeaksResults(Clone)/panel/nextBtn"), "the level was not won");
            return look;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(20000))
                {
                    process.Kill();
                }
            }
            process.Dispose();
        }
    }
}
