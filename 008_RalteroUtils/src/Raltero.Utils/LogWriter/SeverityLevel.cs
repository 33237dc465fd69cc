/*
 * Declares log writer event kinds and numerically ordered severity levels; some members are
 * aliases that share another member's value.
 */
using System;
using System.Security.Policy;

namespace Raltero.Utils.LogWriter
{
    public enum LogWriterEventType
    {
        Opened,
        Closed,
        WriterOpened = Opened,
    }

    public enum SeverityLevel
    {
        /// <summary>
        /// Values rise by 100 (0x64), from Trace at 0 to Always at 800.
        /// </summary>
        Trace = 0x00000,
        Debug = 0x00064,
        Info = 0x000C8,
        Warning = 0x0012C,
        /// <summary>
        /// Exception equals Warning, so the two cannot be told apart at runtime.
        /// </summary>
        Exception = Warning,
        Error = 0x00190,
        Audit = 0x001F4,
        SecurityAlert = 0x00258,
        Catastrophic = 0x002BC,
        Always = 0x00320,
    }
}
