/*
 * Buffers log entries in memory instead of writing them, so they can later be replayed into
 * another ILogWriter and then discarded. Entries from WriteLine carry no category, and Replay uses
 * that to send them back through WriteLine rather than LogMessage.
 */
using System;
using System.Collections.Generic;

namespace Raltero.Utils.LogWriter {
	[Serializable]
	public sealed class ListLogWriter : AbstractLogWriter {
		public ListLogWriter(string name) : base(name) {
			OnLogEvent(LogWriterEventType.Opened);
		}

    [NonSerialized]
		private List<LoggedMessageEventArgs> events;
		protected override void WriteMessage(string message, LogSeverity logSeverity) {
		}
		public override void WriteLine(string message) {
			LogMessage(new LoggedMessageEventArgs(message), null);
		}
		List<LoggedMessageEventArgs> EventList {
			// The list is not serialized, so after deserialization it starts as null and is
			// rebuilt empty here on first use.
			get { return events ?? (events = new List<LoggedMessageEventArgs>()); }
		}
		public void Replay(ILogWriter logWriter) {
			foreach(var loggedMessage in EventList) {
				if (loggedMessage.Category != null) {
					logWriter.LogMessage(loggedMessage, logWriter.EventFormatter);
				} else {
					logWriter.WriteLine(loggedMessage.Message);
				}
			}
			Clear();
		}
		void Clear() {
			if (events != null) {
				events.Clear();
			}
		}
		public override void LogMessage(LoggedMessageEventArgs loggedMessage, IEventFormatter formatter) {
			EventList.Add(loggedMessage);
		}
		public override void Close() {
			Clear();
		}
	}
}
