using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Raltero.Utils.LogWriter;
using Xunit;

namespace Game.Tests
{
    public class UtilsLogWriterTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "utils-log-" + Guid.NewGuid().ToString("N"));

        public UtilsLogWriterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // Keeps what it is asked to write.
        class LinesLogWriter : AbstractLogWriter
        {
            public readonly List<string> Lines = new List<string>();
            public LinesLogWriter(LogSeverity baseSeverity) : base("lines", baseSeverity) { }
            protected override void WriteMessage(string message, LogSeverity logSeverity) { Lines.Add(logSeverity + " " + message); }
        }

        [Fact]
        public void LogWriterWritesFormattedMessagesAtOrAboveItsSeverity()
        {
            var writer = new LinesLogWriter(LogSeverity.Warning);
            var heard = new List<string>();

            writer.LogDebug("too low");
            writer.Log("disk is slow", LogSeverity.Warning);
            writer.LogError("disk is gone");
            writer.Enabled = false;
            writer.LogError("not written");

            Assert.Equal(2, writer.Lines.Count);
            Assert.StartsWith("Warning [", writer.Lines[0]);
            Assert.Contains("lines", writer.Lines[0]);                 // the writer's name is the category
            Assert.Contains(": disk is slow", writer.Lines[0]);
            Assert.EndsWith(": disk is gone", writer.Lines[1]);
        }

        [Fact]
        public void ListLogWriterKeepsMessagesUntilReplayed()
        {
            var list = new ListLogWriter("early");
            var target = new LinesLogWriter(LogSeverity.Info);

            list.Log("booting", LogSeverity.Info);
            list.LogDebug("details");
            list.WriteLine("plain line");
            list.Replay(target);
            list.Replay(target);                        // replay empties the list

            Assert.Equal(2, target.Lines.Count);        // the debug message stays below the target's severity
            Assert.EndsWith("booting", target.Lines[0]);
            Assert.Equal("Message plain line", target.Lines[1]);
        }

        [Fact]
        public void DataLogRoundTripsRecordsThroughAFile()
        {
            string path = Path.Combine(folder, "metrics.save");
            var writer = new DataLogWriter("writer", path, (byte)'\n');
            writer.WriteData("a|1");
            writer.WriteData(Encoding.UTF8.GetBytes("b|2"));
            writer.Flush();
            writer.Close();

            var reader = new DataLogReader(path, (byte)'\n');
            var records = new List<string>();
            while (reader.HasMoreData())
            {
                records.Add(reader.Read());
            }

            Assert.Equal(new[] { "a|1\n", "b|2\n" }, records);
        }

        [Fact]
        public void DataLogReaderRefusesATamperedFile()
        {
            string path = Path.Combine(folder, "metrics.save");
            var writer = new DataLogWriter("writer", path, (byte)'\n');
            writer.WriteData("a|1");
            writer.Close();
            byte[] bytes = File.ReadAllBytes(path);
            bytes[0] = (byte)'z';
            File.WriteAllBytes(path, bytes);

            var reader = new DataLogReader(path, (byte)'\n');

            Assert.False(reader.IsValid());
            Assert.False(reader.HasMoreData());
            Assert.Null(reader.Read());
        }
    }
}
