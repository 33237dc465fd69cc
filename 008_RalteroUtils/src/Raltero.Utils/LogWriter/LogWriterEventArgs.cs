/*
 * Immutable event data naming which log writer raised a lifecycle event and what kind it was, such
 * as the Opened event the writers raise from their constructors.
 */
using System;

namespace Raltero.Utils.LogWriter {

	public class LogWriterEventArgs : EventArgs {
		public LogWriterEventArgs(ILogWriter logWriter, LogWriterEventType eventType) {
			this.logWriter = logWriter;
			this.eventType = eventType;
		}
		readonly LogWriterEventType eventType;
		readonly ILogWriter logWriter;
		public LogWriterEventType EventType { get { return eventType; } }
		public ILogWriter LogWriter { get { return logWriter; } }
	}
}
