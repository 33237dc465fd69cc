/*
 * Chooses exception text by severity. Above Warning it uses the full ToString, stack trace
 * included. Otherwise it gives type and message for each exception in the inner chain, each on a
 * new tab-indented line.
 */
using System;

namespace Raltero.Utils.LogWriter
{
    public class ExceptionEventFormatter : EventFormatter
    {
        protected static string GetExceptionMessages(Exception exception)
        {
            var text = exception.GetType() + ": " + exception.Message;
            if (exception.InnerException != null)
            {
                text = text + "\n\t" + GetExceptionMessages(exception.InnerException);
            }

            return text;
        }

        protected override string FormatException(Exception exception, LogSeverity logSeverity) =>
            logSeverity > LogSeverity.Warning
                ? exception.ToString()
                : GetExceptionMessages(exception);
    }
}
