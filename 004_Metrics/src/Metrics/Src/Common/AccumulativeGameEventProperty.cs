using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// A game event property whose values add up (GameEventType.Accumulator)
    /// </summary>
    public class AccumulativeGameEventProperty : IGameEventProperty
    {
        public AccumulativeGameEventProperty(ulong value)
        {
            Value = new MetricValue(value);
        }

        public MetricValue Value { get; private set; }

        public void UpdateProperty(MetricValue value)
        {
            Validation.CheckNotNull(value, "value");

            Value.Add(value.Current);
        }

        public IGameEventProperty Copy()
        {
            return new AccumulativeGameEventProperty(Value.Current);
        }
    }
}
