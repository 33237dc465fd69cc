// Stand-in for the Unity engine: Debug (logging to the console), LogType and UnityException.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class UnityException : Exception

    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public class MissingReferenceException : Exception

    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public interface ILogHandler

    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler

    {
        ILogHandler logHandler { get; set; }
        void Log(object message);
        void Log(LogType logType, object message);
        void LogError(string tag, object message);
        void LogWarning(string tag, object message);
    }

    public class Logger : ILogger

    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType) { return logEnabled && (logType == LogType.Exception || logType <= filterLogType); }
        public void Log(object message) { Log(LogType.Log, message); }
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Debug.Str(message)); }
        public void LogError(string tag, object message) { if (IsLogTypeAllowed(LogType.Error)) logHandler.LogFormat(LogType.Error, null, "{0}: {1}", tag, Debug.Str(message)); }
        public void LogWarning(string tag, object message) { if (IsLogTypeAllowed(LogType.Warning)) logHandler.LogFormat(LogType.Warning, null, "{0}: {1}", tag, Debug.Str(message)); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public static class Debug

    {
        class ConsoleHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                Write(logType, args == null || args.Length == 0 ? format : string.Format(format, args), Environment.StackTrace);
            }
            public void LogException(Exception exception, Object context)
            {
                Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.ToString());
            }
        }

        static readonly object s_Lock = new object();
        static readonly ILogger s_Logger = new Logger(new ConsoleHandler());
        public static bool isDebugBuild { get { return false; } }

        internal static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(LogType type, string text, string stackTrace)
        {
            string line;
            switch (type)
            {
                case LogType.Error: line = "ERROR: " + text; break;
                case LogType.Assert: line = "ASSERT: " + text; break;
                case LogType.Warning: line = "WARNING: " + text; break;
                case LogType.Exception: line = "EXCEPTION: " + stackTrace; break;
                default: line = text; break;
            }
            lock (s_Lock) Console.WriteLine(line);
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message) { s_Logger.Log(LogType.Log, message); }
        public static void Log(object message, Object context) { s_Logger.Log(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Log, null, format, args); }
        public static void LogFormat(Object context, string format, params object[] args) { s_Logger.LogFormat(LogType.Log, context, format, args); }
        public static void LogWarning(object message) { s_Logger.Log(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { s_Logger.Log(LogType.Warning, message); }
        public static void LogError(object message) { s_Logger.Log(LogType.Error, message); }
        public static void LogError(object message, Object context) { s_Logger.Log(LogType.Error, message); }
        public static void LogException(Exception exception) { s_Logger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { s_Logger.LogException(exception, context); }
        public static void LogAssertion(object message) { s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) s_Logger.Log(LogType.Assert, message); }
    }
}
