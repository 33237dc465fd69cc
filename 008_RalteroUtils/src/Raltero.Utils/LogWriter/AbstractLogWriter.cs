/*
 * Base for log writers. It filters each message by an enabled flag and a minimum severity, formats
 * it with an event formatter, passes the text to the subclass's WriteMessage, and notifies
 * listeners. Every convenience Log method funnels into the protected LogMessage, which stamps the
 * writer name, UTC time and calling frame before calling the public overload. Listeners on all
 * messages hear every message, even filtered ones; listeners on logged messages hear only the
 * messages that were written. The formatter falls back lazily to one shared default.
 */
using System;
using System.Diagnostics;
using Raltero.Utils.Events;

namespace Raltero.Utils.LogWriter
{
    [Serializable]
    public abstract class AbstractLogWriter : ILogWriter, IDisposable
    {
        /// <summary>
        /// Static, so the Opened and Closed notifications from every writer go to the same
        /// handlers.
        /// </summary>
        private static EventHandler<LogWriterEventArgs> logWriterListeners;

        private static IEventFormatter defaultEventFormatter;

        private IEventFormatter eventFormatter;

        /// <summary>
        /// Left out of serialization, so a deserialized writer starts with no message listeners.
        /// </summary>
        [NonSerialized]
        private EventHandler<LoggedMessageEventArgs> loggedEventListeners;

        [NonSerialized]
        private EventHandler<LoggedMessageEventArgs> allEventListeners;

        public static IEventFormatter DefaultEventFormatter
        {
            get
            {
                // Locks on the type object so the shared default formatter is created only once.
                lock (typeof(AbstractLogWriter))
                {
                    if (defaultEventFormatter == null)
                    {
                        defaultEventFormatter = new ExceptionEventFormatter();
                    }
                }

                return defaultEventFormatter;
            }
        }

        public static LogSeverity DefaultLogLevel => LogSeverity.Info;

        public virtual LogSeverity BaseSeverity { get; set; }

        public virtual IEventFormatter EventFormatter
        {
            get
            {
                // Resolved on first read and then kept, so a later change to the shared default
                // doesn't reach this writer.
                lock (this)
                {
                    if (eventFormatter == null)
                    {
                        eventFormatter = DefaultEventFormatter;
                    }
                }

                return eventFormatter;
            }
        }

        public bool Enabled { get; set; }

        public string Name { get; private set; }

        public virtual bool AutoFlush { get; protected set; }

        protected abstract void WriteMessage(string message, LogSeverity logSeverity);

        /// <summary>
        /// Leaves Name null and BaseSeverity at the enum's default value, because only Enabled is
        /// set.
        /// </summary>
        protected AbstractLogWriter()
        {
            Enabled = true;
        }

        protected AbstractLogWriter(string name)
            : this(name, DefaultLogLevel, null)
        {
        }

        protected AbstractLogWriter(string name, LogSeverity baseLogSeverity)
            : this(name, baseLogSeverity, null)
        {
        }

        protected AbstractLogWriter(string name, LogSeverity baseSeverity, IEventFormatter eventFormatter)
        {
            Enabled = true;
            Name = name;
            // A base severity above Error is lowered to Error, so the threshold never sits above
            // Error.
            if (baseSeverity > SeverityLevel.Error)
            {
                baseSeverity = LogSeverity.Error;
            }

            BaseSeverity = baseSeverity;
            this.eventFormatter = eventFormatter;
        }

        public void Log(string message, LogSeverity msgLevel)
        {
            LogMessage(null, message, msgLevel);
        }

        public void LogWarning(string message)
        {
            LogMessage(null, message, LogSeverity.Warning);
        }

        public void LogDebug(string message)
        {
            LogMessage(null, message, LogSeverity.Debug);
        }

        public void LogError(string message)
        {
            LogMessage(null, message, LogSeverity.Error);
        }

        public virtual void LogMessage(LoggedMessageEventArgs loggedMessage, IEventFormatter formatter)
        {
            // IsLogged was fixed when the arguments were built, and ShouldLog is checked again
            // here; both must pass before anything is written.
            if (loggedMessage.IsLogged && ShouldLog(loggedMessage.LogSeverity))
            {
                if (formatter == null)
                {
                    formatter = EventFormatter;
                }

                WriteMessage(formatter.FormatEvent(loggedMessage), loggedMessage.LogSeverity);
                if (loggedEventListeners != null)
                {
                    EventHelpers.FireEvent(loggedEventListeners, this, loggedMessage);
                }
            }

            if (allEventListeners != null)
            {
                EventHelpers.FireEvent(allEventListeners, this, loggedMessage);
            }
        }

        public virtual void WriteLine(string message)
        {
            // Writes with Always severity straight to the subclass, bypassing the filter, the
            // formatter and the listeners.
            WriteMessage(message, LogSeverity.Always);
        }

        public virtual void Flush()
        {
        }

        public virtual void Close()
        {
            OnLogEvent(LogWriterEventType.Closed);
        }

        protected void SetDefaultEventFormatter(IEventFormatter eventFormatter)
        {
            this.eventFormatter = eventFormatter;
        }

        protected void OnLogEvent(LogWriterEventType eventType)
        {
            if (logWriterListeners != null)
            {
                EventHelpers.FireEvent(logWriterListeners, this, new LogWriterEventArgs(this, eventType));
            }
        }

        protected virtual void LogMessage(Exception exception, string message, LogSeverity msgLevel)
        {
            var shouldLog = ShouldLog(msgLevel);
            LogMessage(
                new LoggedMessageEventArgs(
                    Name,
                    exception,
                    message,
                    msgLevel,
                    DateTime.UtcNow,
                    FindStackFrame(),
                    shouldLog),
                null);
        }

        /// <summary>
        /// Inclusive comparison: a message at exactly BaseSeverity is logged.
        /// </summary>
        protected virtual bool ShouldLog(LogSeverity msgLevel) => Enabled && msgLevel >= BaseSeverity;

        protected virtual StackFrame FindStackFrame()
        {
            var stackTrace = new StackTrace();
            // Starts at 2 to skip this method and the protected LogMessage that calls it.
            var num = 2;
            while (num < stackTrace.FrameCount)
            {
                var stackFrame = new StackFrame(num++);
                if (stackFrame.GetMethod().DeclaringType == null || stackFrame.GetMethod().DeclaringType.Namespace == null)
                {
                    continue;
                }

                if (stackFrame.GetMethod().DeclaringType.Namespace.Equals(typeof(ILogWriter).Namespace))
                {
                    continue;
                }

                // Only frames whose namespace starts with Raltero qualify; frames from logging
                // code and methods named like Log… are skipped.
                if (!stackFrame.GetMethod().DeclaringType.Namespace.StartsWith("Raltero") &&
                    !stackFrame.GetMethod().DeclaringType.Namespace.StartsWith("Raltero"))
                {
                    continue;
                }

                if (stackFrame.GetMethod().DeclaringType.Name.Equals("ComponentException"))
                {
                    continue;
                }

                if (stackFrame.GetMethod().Name.StartsWith("Log") || stackFrame.GetMethod().Name.StartsWith("_Log") ||
                    stackFrame.GetMethod().Name.StartsWith("WriteLog") ||
                    stackFrame.GetMethod().Name.StartsWith("InternalLog"))
                {
                    continue;
                }

                return stackFrame;
            }

            // When no frame qualifies, the outermost frame of the stack is returned.
            return new StackFrame(stackTrace.FrameCount - 1);
        }

        protected virtual void Dispose(bool isDirectDispose)
        {
            lock (this)
            {
                // Only a direct Dispose closes the writer; the finalizer path does nothing.
                if (isDirectDispose)
                {
                    Close();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AbstractLogWriter()
        {
            Dispose(false);
        }
    }
}
