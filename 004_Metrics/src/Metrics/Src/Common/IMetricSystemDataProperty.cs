/*
 * Declares a stored metric property with an id, a value and a change event, updated from either
 * property kind.
 */
using System;

namespace Raltero.Metrics
{
    public interface IMetricSystemDataProperty
    {
        MetricId Id { get; }
        MetricValue Value { get; }
        event EventHandler<MetricSystemDataArgs> PropertyDataChanged;
        void UpdateValue(IMetricSystemDataProperty property);
        void UpdateValue(IGameEventProperty property);

    }
}
