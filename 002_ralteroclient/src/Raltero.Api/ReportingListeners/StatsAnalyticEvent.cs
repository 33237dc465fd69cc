/*
 * Fills analytics events with summary statistics from IStatsCollector objects, adding four values
 * per collector keyed by the collector's name.
 */
using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Utils.Diagnostics;

namespace Raltero.Api
{
    public class StatsAnalyticEvent : AnalyticEvent
    {
        public StatsAnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType, IEnumerable<IStatsCollector> collectors)
            : base(eventClass, eventType, AnalyticEventVerb.Complete)
        {
            AddCollectors(this, collectors);
        }

        /// <summary>
        /// Static so it can also fill an existing AnalyticEvent of another type; a collector named
        /// fps adds fps.Mean, fps.Min, fps.Max and fps.StdDev, so two collectors sharing a name
        /// write to the same four keys.
        /// </summary>
        public static void AddCollectors(AnalyticEvent analyticEvent, IEnumerable<IStatsCollector> collectors)
        {
            Validation.CheckNotNull(analyticEvent, "analyticEvent");
            Validation.CheckEnumerable(collectors, "collectors");

            foreach (var collector in collectors)
            {
                analyticEvent.Set(string.Format("{0}.Mean", collector.Name), collector.Mean);
                analyticEvent.Set(string.Format("{0}.Min", collector.Name), collector.Min);
                analyticEvent.Set(string.Format("{0}.Max", collector.Name), collector.Max);
                analyticEvent.Set(string.Format("{0}.StdDev", collector.Name), collector.StandardDeviation);
            }
        }
    }
}
