using System;

namespace Raltero.Utils.Diagnostics
{
    /// <summary>
    /// Keeps count, min, max, mean and standard deviation of the added samples (Welford's running variance).
    /// </summary>
    public class StatsCollector : IStatsCollector
    {
        private readonly object sync = new object();
        private long count;
        private double min;
        private double max;
        private double mean;
        private double sumSquares;

        public StatsCollector(string name)
            : this(name, AggregationType.Default)
        {
        }

        public StatsCollector(string name, AggregationType aggregation)
        {
            Name = name;
            Aggregation = aggregation;
        }

        public AggregationType Aggregation { get; private set; }

        public string Name { get; private set; }

        public double Min
        {
            get { lock (sync) { return min; } }
        }

        public double Max
        {
            get { lock (sync) { return max; } }
        }

        public double Mean
        {
            get { lock (sync) { return mean; } }
        }

        public double StandardDeviation
        {
            get { lock (sync) { return count > 1 ? Math.Sqrt(sumSquares / (count - 1)) : 0; } }
        }

        public void Add(double value)
        {
            lock (sync)
            {
                if (count == 0)
                {
                    min = max = value;
                }
                else
                {
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }

                ++count;
                double delta = value - mean;
                mean += delta / count;
                sumSquares += delta * (value - mean);
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                count = 0;
                min = max = mean = sumSquares = 0;
            }
        }
    }
}
