/*
 * Event data holding a property's id and value as they are when the change event is raised.
 */
using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// Event trigger args for when the property value changes
    /// </summary>
    public class MetricSystemDataArgs : System.EventArgs {

        private MetricValue data;
        private MetricId id;

        /// <summary>
        /// Reads Id and Value once; Data keeps the MetricValue object returned at that moment, not
        /// a copy, so later changes to that object show through.
        /// </summary>
        public MetricSystemDataArgs(IMetricSystemDataProperty property) {
            Validation.CheckNotNull(property, "property");

            this.Id = property.Id;
            this.Data = property.Value;

        }

        public MetricValue Data {
            get { return data; }
            private set { data = value; }
        }

        public MetricId Id {
            get { return id; }
            private set { id = value; }
        }
    }
}
