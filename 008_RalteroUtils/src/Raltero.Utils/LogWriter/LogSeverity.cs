/*
 * Represents a named severity whose integer level drives all ordering: the comparison operators
 * and the implicit int conversion look only at the level, and the name serves for display.
 * Predefined instances are built from SeverityLevel values, and callers can also build custom
 * levels from a raw int.
 */
using System;

namespace Raltero.Utils.LogWriter {
	[Serializable]
	public class LogSeverity {
		public LogSeverity() {}
		public LogSeverity(string name, int level) {
			this.name = name;
			this.level = level;
    }
		public LogSeverity(string name, SeverityLevel level) {
			this.name = name;
			this.level = (int)level;
		}
		public static readonly LogSeverity Trace = new LogSeverity("Trace", SeverityLevel.Trace);
		public static readonly LogSeverity Debug = new LogSeverity("Debug", SeverityLevel.Debug);
		public static readonly LogSeverity Info = new LogSeverity("Info", SeverityLevel.Info);
		public static readonly LogSeverity Warning = new LogSeverity("Warning", SeverityLevel.Warning);
		/// <summary>
		/// Exception is a separate name that shares the Warning level, so level comparisons treat
		/// the two alike.
		/// </summary>
		public static readonly LogSeverity Exception = new LogSeverity("Exception", SeverityLevel.Warning);
		public static readonly LogSeverity Error = new LogSeverity("Error", SeverityLevel.Error);
		public static readonly LogSeverity Audit = new LogSeverity("Audit", SeverityLevel.Audit);
		/// <summary>
		/// Pass and Fail share one level; only the name tells them apart.
		/// </summary>
		public static readonly LogSeverity SecurityPass = new LogSeverity("Security Pass", SeverityLevel.SecurityAlert);
		public static readonly LogSeverity SecurityFail = new LogSeverity("Security Fail", SeverityLevel.SecurityAlert);
		public static readonly LogSeverity Catastrophic = new LogSeverity("Catastrophic", SeverityLevel.Catastrophic);

		/// <summary>
		/// Always uses the raw level 1000 rather than a SeverityLevel value; LoggedMessageEventArgs
		/// gives it to entries created from text alone.
		/// </summary>
		public static readonly LogSeverity Always = new LogSeverity("Message", 1000);

		static readonly LogSeverity[] logSeverityLookup = new LogSeverity[] { Trace, Debug, Info, Warning, Exception, Error, Audit, SecurityPass, SecurityFail, Catastrophic, Always };
		public static implicit operator Int32(LogSeverity ls) { return ls.level; }
		public static bool operator ==(LogSeverity logSeverity, int level) {
			return logSeverity.level == level;
		}
		public static bool operator !=(LogSeverity logSeverity, int level) {
			return logSeverity.level != level;
		}
		/// <summary>
		/// Compares against the enum's underlying int, so a severity built from an int is ranked on
		/// the same scale as the enum-based ones.
		/// </summary>
		public static bool operator >(LogSeverity logSeverity, SeverityLevel level) {
			return logSeverity.level > (int)level;
		}
		public static bool operator <(LogSeverity logSeverity, SeverityLevel level) {
			return logSeverity.level < (int)level;
		}
		public static bool operator >(LogSeverity logSeverity, LogSeverity other) {
			return logSeverity.level > other.level;
		}
		public static bool operator <(LogSeverity logSeverity, LogSeverity other) {
			return logSeverity.level < other.level;
		}
		public static bool operator >=(LogSeverity logSeverity, LogSeverity other) {
			return logSeverity.level >= other.level;
		}
		public static bool operator <=(LogSeverity logSeverity, LogSeverity other) {
			return logSeverity.level <= other.level;
		}
		public override string ToString() {
			return name;
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (obj == null || !(obj is LogSeverity)) {
				return false;
			}
			return this == (LogSeverity)obj;
		}
		/// <summary>
		/// A severity made with the parameterless constructor has level 0 and a null name.
		/// </summary>
		public int Level {
			get { return level; }
		}
		string name;
		int level;
	}
}
