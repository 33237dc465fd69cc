/*
 * Carries one log entry from the writer that created it to writers that store or forward it,
 * holding category, message, severity, timestamp, optional exception and stack frame, and whether
 * the entry passed the severity filter.
 */
using System;
using System.Diagnostics;

namespace Raltero.Utils.LogWriter {
	public class LoggedMessageEventArgs : EventArgs {
		public LoggedMessageEventArgs(string category, Exception logException, string message, LogSeverity logSeverity, DateTime timestamp, StackFrame stackFrame, bool isLogged)
			: this(category, logException, message, logSeverity, timestamp, stackFrame, isLogged, null) {
		}
		public LoggedMessageEventArgs(string category, Exception logException, string message, LogSeverity logSeverity, DateTime timestamp, StackFrame stackFrame, bool isLogged, Object customEventData) {
			Category = category;
			LogException = logException;
			LogSeverity = logSeverity;
			Message = message;
			Timestamp = timestamp;
			StackFrame = stackFrame;
			IsLogged = isLogged;
			CustomEventData = customEventData;
		}
		/// <summary>
		/// Text-only entries keep a null Category and get the Always severity; ListLogWriter.Replay
		/// relies on the null Category to route them to WriteLine.
		/// </summary>
		public LoggedMessageEventArgs(string message) {
			Message = message;
			LogSeverity = LogSeverity.Always;
		}

				public string Category { get; private set; }
		
				public DateTime Timestamp { get; private set; }
		
				public string Message { get; private set; }

		public Exception LogException { get; private set; }
		public bool HasException { get { return LogException != null; } }
		public LogSeverity LogSeverity { get; private set; }
		/// <summary>
		/// Private, so extra data passed to the constructor is kept but not readable from outside.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Object CustomEventData { set; get; }
		public StackFrame StackFrame { get; private set; }
		public bool IsLogged { get; private set; }
	}

}
