using System;
using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// Identifies a metric property: the path of its node and its name there.
    /// Two ids are equal iff their paths and names are equal.
    /// </summary>
    public class MetricId : IEquatable<MetricId>
    {
        public MetricId(MetricPath path, MetricName name)
        {
            Validation.CheckNotNull(path, "path");
            Validation.CheckNotNull(name, "name");

            Path = path;
            Name = name.ToString();
        }

        public MetricPath Path { get; private set; }

        public string Name { get; private set; }

        public bool Equals(MetricId other)
        {
            return !ReferenceEquals(other, null) && Name == other.Name && Path.ToString() == other.Path.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MetricId);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]", Path, Name);
        }
    }
}
