/*
 * Declares a service that adds a value to a metric picked by id.
 */
namespace Raltero.Metrics
{
    public interface IMetricSystemService
    {
        void AddValueToMetric(MetricId id, MetricValue value);
    }
}
