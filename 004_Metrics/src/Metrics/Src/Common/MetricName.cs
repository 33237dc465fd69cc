using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// The name of a metric property within its metric path
    /// </summary>
    public class MetricName
    {
        private string name;

        public MetricName(string name)
        {
            Validation.CheckString(name, "name");
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
