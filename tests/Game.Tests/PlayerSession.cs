using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    // The start as a player runs it: `dotnet Player.dll` in a device folder of its own, typed commands, and
    // the lines it prints back. A job's test goes through the start's own scene this way.
    public sealed class PlayerSession : IDisposable
    {
        const string Prompt = "commands:";      // the start's answer to a line it doesn't know marks a command's end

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
