/*
 * Writes nothing itself; each message is wrapped in a LoggedMessageEventArgs and handed to the
 * base LogMessage handling and then, if one is attached, to BaseLogWriter along with this writer's
 * formatter. Flush is passed on to the attached writer, and Close detaches it.
 */
using System;

namespace Raltero.Utils.LogWriter {
	[Serializable]
  public class ProxyLogWriter : AbstractLogWriter {
		protected ProxyLogWriter(string name, LogSeverity logSeverity) : base(name, logSeverity) {
			SetDefaultEventFormatter(new ExceptionEventFormatter());
			OnLogEvent(LogWriterEventType.Opened);
		}
		internal ILogWriter BaseLogWriter { get; private set; }
		public override bool AutoFlush {
			get {
				return base.AutoFlush;
			}
		}
		public override void Flush() {
			if (BaseLogWriter != null) {
				BaseLogWriter.Flush(); 
			}
		}
		protected override void WriteMessage(string message, LogSeverity logSeverity) {
			// do nothing - logging is delegated to secondary writers
		}
		protected override void LogMessage(Exception exception, string message, LogSeverity msgLevel) {
			var isLogged = ShouldLog(msgLevel);
			// Entries below the level are still built and forwarded, flagged through isLogged
			// rather than dropped.
			var llm = new LoggedMessageEventArgs(Name, exception, message, msgLevel, DateTime.UtcNow, FindStackFrame(), isLogged);
					LogMessage(llm, null);
			if (BaseLogWriter != null) {
				BaseLogWriter.LogMessage(llm, EventFormatter);
			}
		}
		public override void Close() {
			BaseLogWriter = null;
			base.Close();
		}
	}
}
