/*
 * Sends log messages to the Unity console, choosing the console method by severity level; opening,
 * flushing and closing need no work here.
 */
using UnityEngine;
using Raltero.Utils;
using Raltero.Utils.LogWriter;

namespace Raltero.Api
{
    [System.Serializable]
    public class UnityDebugLogWriter : AbstractLogWriter
    {
        /// <summary>
        /// Raises WriterOpened at once, since there is nothing to open.
        /// </summary>
        public UnityDebugLogWriter(string name)
            : base(name, LogSeverity.Debug)
        {
            // Go ahead and indicate we have "opened" a writer
            OnLogEvent(LogWriterEventType.WriterOpened);
        }

        public UnityDebugLogWriter(string name, LogSeverity logSeverity)
            : base(name, logSeverity)
        {
            // Go ahead and indicate we have "opened" a writer
            OnLogEvent(LogWriterEventType.WriterOpened);
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Levels up to 200 log as plain messages, 201 to 399 as warnings and 400 or above as
        /// errors; for example, level 300 becomes a warning.
        /// </summary>
        protected override void WriteMessage(string message, LogSeverity logSeverity)
        {
            if (logSeverity.Level <= 200)
            {
                Debug.Log(message);
            }
            else if (logSeverity.Level < 400)
            {
                Debug.LogWarning(message);
            }
            else
            {
                Debug.LogError(message);
            }
        }

        public override void Close()
        {
        }
    }
}
