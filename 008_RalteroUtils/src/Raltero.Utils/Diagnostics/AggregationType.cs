namespace Raltero.Utils.Diagnostics
{
    /// <summary>
    /// How a <see cref="StatsCollector"/> combines its samples.
    /// </summary>
    public enum AggregationType
    {
        /// <summary>
        /// Every sample added since the last Clear counts.
        /// </summary>
        Default,
    }
}
