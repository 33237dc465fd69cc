using System;
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Metrics
{
    /// <summary>
    /// A '/' separated path into the metric tree, e.g. "Type/GameId"
    /// </summary>
    public class MetricPath
    {
        private const char PathSeparator = '/';

        private string[] parts;

        public MetricPath(string path)
        {
            Validation.CheckString(path, "path");

            parts = path.Split(new char[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                throw new ArgumentException("Expecting at least one name in the metric path", "path");
            }
        }

        public IEnumerable<string> Parts
        {
            get { return parts; }
        }

        public override string ToString()
        {
            return string.Join(PathSeparator.ToString(), parts);
        }
    }
}
