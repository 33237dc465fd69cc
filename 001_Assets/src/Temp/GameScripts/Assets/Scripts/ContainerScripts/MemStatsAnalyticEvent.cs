/*
 * Builds a "MemStats" completion analytic holding the report count and quality label. It then
 * passes the memory collectors to StatsAnalyticEvent.AddCollectors, which adds their statistics to
 * the same event.
 */
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils.Diagnostics;

namespace ContainerScripts
{
	internal class MemStatsAnalyticEvent : GameAnalytic
	{
		public MemStatsAnalyticEvent(string gameId, IEnumerable<IStatsCollector> collectors, int reportInterval, string qualitySetting) : base(gameId, MemStatsEventType, AnalyticEventVerb.Complete)
		{
			ReportInterval = reportInterval;
			QualitySetting = qualitySetting;
			
			StatsAnalyticEvent.AddCollectors(this, collectors);
		}

		private static readonly AnalyticEventType MemStatsEventType = new AnalyticEventType("MemStats");
		
		/// <summary>
		/// The getter and setter share the key; the getter falls back to 0 when the value is unset.
		/// </summary>
		public int ReportInterval
		{
			get { return GetData("reportInterval", 0); }
			private set { this["reportInterval"] = value; }
		}
		
		public string QualitySetting
		{
			get { return GetData<string>("qualitySetting", null); }
			private set { this["qualitySetting"] = value; }
		}
	}
}
