/*
 * Game event that copies a stats collector's minimum, maximum, mean and standard deviation at
 * construction, with verb Complete.
 */
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Diagnostics;

namespace Raltero.Api
{
    public class GameStatsAnalyticEvent : GameAnalytic
    {
        /// <summary>
        /// The four values are read once and cast to float, so later changes to the collector do
        /// not reach this event. A null collector fails on the first read, after the base
        /// constructor has already run.
        /// </summary>
        public GameStatsAnalyticEvent(string gameId, AnalyticEventType eventType, IStatsCollector statsCollector) : base(gameId, eventType, AnalyticEventVerb.Complete)
        {
            this.Min = (float)statsCollector.Min;
            this.Max = (float)statsCollector.Max;
            this.Mean = (float)statsCollector.Mean;
            this.StandardDeviation = (float)statsCollector.StandardDeviation;
        }

        public float Min
        {
            // Each getter passes 0 to GetData as the default for its key.
            get { return this.GetData<float>("min", 0); }
            private set { this["min"] = value; }
        }

        public float Max
        {
            get { return this.GetData<float>("max", 0); }
            private set { this["max"] = value; }
        }

        public float Mean
        {
            get { return this.GetData<float>("mean", 0); }
            private set { this["mean"] = value; }
        }

        public float StandardDeviation
        {
            get { return this.GetData<float>("stddev", 0); }
            private set { this["stddev"] = value; }
        }
    }
}
