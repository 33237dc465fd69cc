/*
 * Declares the contract for an updatable, copyable game event property value, and the kinds of
 * game event, where Instance shares MostRecent's value.
 */
using Raltero.Utils;

namespace Raltero.Metrics
{
    public interface IGameEventProperty
    {
        MetricValue Value { get; }
        void UpdateProperty(MetricValue value);
        IGameEventProperty Copy();
    }

    public enum GameEventType
    {
        Accumulator,
        Consecutive,
        Highest,
        Lowest,
        MostRecent,
        Instance = MostRecent
    }
}
