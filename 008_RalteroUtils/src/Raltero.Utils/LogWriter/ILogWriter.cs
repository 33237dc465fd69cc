using System;

namespace Raltero.Utils.LogWriter
{
    /// <summary>
    /// A file, stream, event, or other consumer of a log message event.
    /// </summary>
    public interface ILogWriter : IDisposable
    {
        /// <summary>
        /// All messages below this level should be ignored.
        /// </summary>
        LogSeverity BaseSeverity { get; set; }

        bool Enabled { get; set; }

        IEventFormatter EventFormatter { get; }

        string Name { get; }

        bool AutoFlush { get; }

        void Log(string message, LogSeverity msgLevel);

        void LogDebug(string message);

        void LogWarning(string message);

        void LogError(string message);

        void LogMessage(LoggedMessageEventArgs loggedMessage, IEventFormatter formatter);

        void WriteLine(string message);

        void Flush();

        void Close();
    }
}
