namespace Raltero.Utils.Diagnostics
{
    /// <summary>
    /// Collects samples of one value and keeps their statistics.
    /// </summary>
    public interface IStatsCollector
    {
        string Name { get; }

        double Min { get; }

        double Max { get; }

        double Mean { get; }

        double StandardDeviation { get; }

        void Add(double value);

        void Clear();
    }
}
