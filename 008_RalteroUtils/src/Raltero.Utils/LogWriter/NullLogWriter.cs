/*
 * A proxy writer with a fixed name and the default level, plus a shared Default instance;
 * ProxyLogWriter writes nothing itself, so its own output is discarded.
 */
using System;

namespace Raltero.Utils.LogWriter {
	[Serializable]
	public sealed class NullLogWriter : ProxyLogWriter {
		public static readonly NullLogWriter Default = new NullLogWriter();

		public NullLogWriter() : this("(logwriter/null)", DefaultLogLevel) {
		}
		public NullLogWriter(string name, LogSeverity baseSeverity) : base(name, baseSeverity) {
			OnLogEvent(LogWriterEventType.Opened);
		}

	}
}
