using System;

namespace Raltero.Utils.Audit
{
    /// <summary>
    /// Where every audit goes: listeners subscribe to <see cref="Audits"/>.
    /// </summary>
    public static class AuditLog
    {
        public static event EventHandler<AuditEventArgs> Audits;

        internal static void Write(object source, AuditEventArgs audit)
        {
            EventHandler<AuditEventArgs> handler = Audits;
            if (handler != null)
            {
                handler(source, audit);
            }
        }
    }

    public class AuditEventArgs : EventArgs
    {
        public AuditEventArgs(AuditSeverity severity, string action, string title, string details, Exception exception)
        {
            Severity = severity;
            Action = action;
            Title = title;
            Details = details;
            Exception = exception;
        }

        public AuditSeverity Severity { get; private set; }

        public string Action { get; private set; }

        public string Title { get; private set; }

        public string Details { get; private set; }

        public Exception Exception { get; private set; }
    }
}
