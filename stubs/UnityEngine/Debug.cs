// Stand-in for the Unity engine: Debug (logging to the console, errors and exceptions marked), LogType and UnityException.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        public static bool isDebugBuild { get { return false; } }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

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

        public static void Log(object message) { Write(LogType.Log, Str(message), Environment.StackTrace); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), Environment.StackTrace); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), Environment.StackTrace); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message), Environment.StackTrace); }
    }
}
