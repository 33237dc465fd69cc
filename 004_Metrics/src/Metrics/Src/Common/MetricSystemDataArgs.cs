using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// Event trigger args for when the property value changes
    /// </summary>
    public class MetricSystemDataArgs : System.EventArgs {

        private MetricValue data;
        private MetricId id;

        public MetricSystemDataArgs(IMetricSystemDataProperty property) {
            Validation.CheckNotNull(property, "property");

            this.Id = property.Id;
            this.Data = property.Value;

        }

        private MetricValue Data {
            set { data = value; }
        }

        private MetricId Id {
            set { id = value; }
        }
    }
}
