using System;
using System.Reflection;

namespace Raltero.Utils.Audit
{
    /// <summary>
    /// Writes the audits of one source object to the <see cref="AuditLog"/>.
    /// </summary>
    public class AuditHelper
    {
        private readonly object source;

        public AuditHelper(object source)
        {
            this.source = source;
        }

        /// <summary>
        /// Hands this helper to the AuditHelper fields of the target, so that it audits through it.
        /// </summary>
        public void SetAuditHelper(object target)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType == typeof(AuditHelper))
                    {
                        field.SetValue(target, this);
                    }
                }
            }
        }

        public void Audit(string action, string title, string details)
        {
            Write(AuditSeverity.Information, action, title, details, null);
        }

        public void Audit(string action, string title, Exception exception)
        {
            Write(AuditSeverity.Error, action, title, exception.Message, exception);
        }

        public void Audit(string action, NamedAuditItem verb, Exception exception)
        {
            Write(AuditSeverity.Error, action, (string)verb, exception.Message, exception);
        }

        public void Audit(AuditSeverity severity, string action, string title, string details)
        {
            Write(severity, action, title, details, null);
        }

        public void Audit(AuditSeverity severity, string action, string title, Exception exception)
        {
            Write(severity, action, title, exception.Message, exception);
        }

        public void Audit(AuditSeverity severity, string action, NamedAuditItem verb, string format, params object[] args)
        {
            Write(severity, action, (string)verb, Format(format, args), null);
        }

        public void Audit(AuditSeverity severity, string action, NamedAuditItem verb, string details, Exception exception)
        {
            Write(severity, action, (string)verb, details, exception);
        }

        public void Audit(AuditSeverity severity, string action, NamedAuditItem verb, Exception exception)
        {
            Write(severity, action, (string)verb, exception.Message, exception);
        }

        public void Audit(AuditSeverity severity, NamedAuditItem type, NamedAuditItem verb, string details)
        {
            Write(severity, (string)type, (string)verb, details, null);
        }

        public void Audit(NamedAuditItem type, NamedAuditItem verb, string format, params object[] args)
        {
            Write(AuditSeverity.Information, (string)type, (string)verb, Format(format, args), null);
        }

        public void AuditDebug(string action, string title, string details)
        {
            Write(AuditSeverity.Debug, action, title, details, null);
        }

        public void AuditDebug(string action, NamedAuditItem verb, string details)
        {
            Write(AuditSeverity.Debug, action, (string)verb, details, null);
        }

        public void AuditError(string action, string title, Exception exception, string format, params object[] args)
        {
            Write(AuditSeverity.Error, action, title, Format(format, args), exception);
        }

        public void AuditError(NamedAuditItem type, NamedAuditItem verb, Exception exception, string details)
        {
            Write(AuditSeverity.Error, (string)type, (string)verb, details, exception);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(AuditSeverity severity, string action, string title, string details, Exception exception)
        {
            AuditLog.Write(source, new AuditEventArgs(severity, action, title, details, exception));
        }
    }
}
