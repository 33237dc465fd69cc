/*
 * Log writer that collects raw bytes in memory and writes the whole buffer to a file through
 * FileIOHelper when flushed. Log messages become UTF-8 bytes, and each chunk can be followed by a
 * delimiter byte. The buffer is never cleared, so every flush rewrites the file with all the data
 * gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Raltero.Utils.LogWriter
{
    [Serializable]
    public class DataLogWriter : AbstractLogWriter
    {
        private IList<byte> dataToWrite;

        private string FilePath;

        private bool shouldFlush;

        /// <summary>
        /// Null means chunks are appended back to back with no separator.
        /// </summary>
        private byte? dataDelimiter;

        public DataLogWriter(string name, string filePath, byte? delimiter = null, bool autoFlush = false)
            : base(name, DefaultLogLevel)
        {
            dataToWrite = new List<byte>();
            FilePath = filePath;
            AutoFlush = autoFlush;
            OnLogEvent(LogWriterEventType.Opened);
            shouldFlush = false;
            if (delimiter.HasValue)
            {
                dataDelimiter = delimiter.Value;
            }
        }

        public void WriteData(byte[] data)
        {
            foreach (var item in data)
            {
                dataToWrite.Add(item);
            }

            if (dataDelimiter.HasValue)
            {
                dataToWrite.Add(dataDelimiter.Value);
            }

            // Marks the buffer as changed so the next Flush rewrites the file; Flush skips the
            // disk write when nothing new has arrived.
            shouldFlush = true;
            if (AutoFlush)
            {
                Flush();
            }
        }

        public void WriteData(string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            WriteData(bytes);
        }

        public override void Flush()
        {
            if (shouldFlush)
            {
                // Copies the buffer into an array because FileIOHelper takes a byte array.
                var array = new byte[dataToWrite.Count];
                dataToWrite.CopyTo(array, 0);
                FileIOHelper.WriteFile(FilePath, array);
                shouldFlush = false;
            }
        }

        protected override void WriteMessage(string message, LogSeverity logSeverity)
        {
            WriteData(message);
        }

        /// <summary>
        /// Close only flushes; it doesn't call the base Close.
        /// </summary>
        public override void Close()
        {
            Flush();
        }
    }
}
