/*
 * Turns a logged-message event into one line: local timestamp, category and the id of the
 * formatting thread, then, depending on the case, severity, the calling type and method taken from
 * the stack frame, the message and the exception text. The exception part comes from the virtual
 * FormatException, so subclasses can replace only that piece.
 */
using System.Globalization;
using System.Threading;

namespace Raltero.Utils.LogWriter
{
    public class EventFormatter : IEventFormatter
    {
        /// <summary>
        /// The default gives only the type and message, e.g. "System.IO.IOException: disk full",
        /// with no stack trace or inner exceptions.
        /// </summary>
        protected virtual string FormatException(System.Exception exception, LogSeverity logSeverity) =>
            string.Format(CultureInfo.CurrentCulture, "{0}: {1}", exception.GetType(), exception.Message);

        public string FormatEvent(LoggedMessageEventArgs loggedMessage)
        {
            string result;
            // The id comes from the thread running FormatEvent, not necessarily the thread that
            // logged.
            var managedThreadId = Thread.CurrentThread.ManagedThreadId;
            if (loggedMessage.HasException)
            {
                // With a message, the exception text follows it in parentheses; without one, the
                // exception text takes the message's place.
                if (loggedMessage.Message != null)
                {
                    result = string.Format(
                        CultureInfo.CurrentCulture,
                        "[{0}] {1} [{2}] - {3}: {4}.{5}: {6} ({7})",
                        loggedMessage.Timestamp.ToLocalTime(),
                        loggedMessage.Category,
                        managedThreadId,
                        loggedMessage.LogSeverity,
                        loggedMessage.StackFrame.GetMethod().DeclaringType.FullName,
                        loggedMessage.StackFrame.GetMethod().Name,
                        loggedMessage.Message,
                        FormatException(loggedMessage.LogException, loggedMessage.LogSeverity));
                }
                else
                {
                    result = string.Format(
                        CultureInfo.CurrentCulture,
                        "[{0}] {1} [{2}] - {3}: {4}.{5}: {6}",
                        loggedMessage.Timestamp.ToLocalTime(),
                        loggedMessage.Category,
                        managedThreadId,
                        loggedMessage.LogSeverity,
                        loggedMessage.StackFrame.GetMethod().DeclaringType.FullName,
                        loggedMessage.StackFrame.GetMethod().Name,
                        FormatException(loggedMessage.LogException, loggedMessage.LogSeverity));
                }
            }
            else if (loggedMessage.LogSeverity == LogSeverity.Always || loggedMessage.LogSeverity == LogSeverity.Info)
            {
                // Always and Info entries leave out severity and caller, e.g. "[time] Cat [7]:
                // started".
                result = string.Format(CultureInfo.CurrentCulture, "[{0}] {1} [{2}]: {3}",
                    loggedMessage.Timestamp.ToLocalTime(),
                    loggedMessage.Category,
                    managedThreadId,
                    loggedMessage.Message);
            }
            else
            {
                // Other severities without an exception read StackFrame, so it must be set for
                // them.
                result = string.Format(
                    CultureInfo.CurrentCulture,
                    "[{0}] {1} [{2}] - {3}: {4}.{5}: {6}",
                    loggedMessage.Timestamp.ToLocalTime(),
                    loggedMessage.Category,
                    managedThreadId,
                    loggedMessage.LogSeverity,
                    loggedMessage.StackFrame.GetMethod().DeclaringType.FullName,
                    loggedMessage.StackFrame.GetMethod().Name,
                    loggedMessage.Message);
            }

            return result;
        }
    }
}
