namespace Raltero.Utils.Audit
{
    /// <summary>
    /// Severity of an audit, most severe first (as syslog).
    /// </summary>
    public enum AuditSeverity
    {
        Emergency,
        Alert,
        Critical,
        Error,
        ERROR = Error,
        Warning,
        Warn = Warning,
        Information,
        Info = Information,
        Debug,
        Verbose,
    }
}
