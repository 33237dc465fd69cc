/*
 * Builds an "FPS" completion analytic. At construction it copies a stats collector's min, max,
 * mean and standard deviation as floats, plus the report count and quality label, into the base
 * event's keyed data.
 */
using Raltero.Api;
using Raltero.Utils.Diagnostics;

namespace ContainerScripts
{
	internal class FpsAnalyticEvent : GameAnalytic
	{
		/// <summary>
		/// The values are read out and stored when the event is built, so clearing the collector
		/// afterwards leaves this event's numbers as they were.
		/// </summary>
		public FpsAnalyticEvent(string gameId, IStatsCollector statsCollector, int reportInterval, string qualitySetting) : base(gameId, FpsEventType, AnalyticEventVerb.Complete)
		{
			Min = (float)statsCollector.Min;
			Max = (float)statsCollector.Max;
			Mean = (float)statsCollector.Mean;
			StandardDeviation = (float)statsCollector.StandardDeviation;
			ReportInterval = reportInterval;
			QualitySetting = qualitySetting;
		}

		private static readonly AnalyticEventType FpsEventType = new AnalyticEventType("FPS");
		
		/// <summary>
		/// Each getter and its private setter share one key string; changing only one of them makes
		/// the getter return its default (0 or null).
		/// </summary>
		public float Min
		{
			get { return GetData("min", 0f); }
			private set { this["min"] = value; }
		}
		
		public float Max
		{
			get { return GetData("max", 0f); }
			private set { this["max"] = value; }
		}
		
		public float Mean
		{
			get { return GetData("mean", 0f); }
			private set { this["mean"] = value; }
		}
		
		public float StandardDeviation
		{
			get { return GetData("stddev", 0f); }
			private set { this["stddev"] = value; }
		}
		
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
