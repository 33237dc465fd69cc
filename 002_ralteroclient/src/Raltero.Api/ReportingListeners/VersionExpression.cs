using Raltero.Utils;
using System;

namespace Raltero.Api
{
    public class VersionExpression
    {
        public VersionExpression(Version version) : this(version, VersionCompare.Equal)
        {
        }

        public VersionExpression(Version version, VersionCompare compare)
        {
            Validation.CheckNotNull(version, "version");
            Version = version;
            Compare = compare;
        }

        /// <summary>
        /// The version of this expression.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// The comparison operator when evaluating an assumed version.
        /// </summary>
        public VersionCompare Compare { get; private set; }

        /// <summary>
        /// Evaluates the expression comparing the version of the expression
        /// and an assumed current version.
        /// </summary>
        /// <param name="version">The current version</param>
        /// <returns>true if the assuming version is equal to, less than, or greater than the version of the expression.</returns>
        public bool MeetsVersion(Version version)
        {
            Validation.CheckNotNull(version, "version");

            bool evaluates = false;
            switch (Compare)
            {
                case VersionCompare.Equal:
                    evaluates = (version == Version);
                    break;
                case VersionCompare.LessThan:
                    evaluates = (version < Version);
                    break;
                case VersionCompare.LessThanOrEqual:
                    evaluates = (version <= Version);
                    break;
                case VersionCompare.GreaterThan:
                    evaluates = (version > Version);
                    break;
                case VersionCompare.GreaterThanOrEqual:
                    evaluates = (version >= Version);
                    break;
            }
            return evaluates;
        }

        /// <summary>
        /// Parses a version string such as ">= 1.2.3.4" into a VersionExpression.
        /// </summary>
        /// <param name="exprString"></param>
        /// <returns>A new VersionExpression instance.</returns>
        public static VersionExpression Parse(string exprString)
        {
            Validation.CheckString(exprString, "exprString");

            exprString = exprString.Trim();

            char op = exprString[0];
            char eq = '\0';
            if (exprString.Length > 1)
            {
                eq = exprString[1];
            }
            
            int offset = (eq == '=') ? 2 : 1;

            VersionCompare compare = VersionCompare.Equal;

            switch (op)
            {
                case '<':
                    compare = (eq == '=') ? VersionCompare.LessThanOrEqual : VersionCompare.LessThan;
                    break;
                case '>':
                    compare = (eq == '=') ? VersionCompare.GreaterThanOrEqual : VersionCompare.GreaterThan;
                    break;
                case '=':
                    compare = VersionCompare.Equal;
                    break;
                default:
                    throw new ArgumentException("Expecting VersionExpression operator");
            }

            return new VersionExpression(new Version(exprString.Substring(offset).Trim()), compare);
        }

        /// <summary>
        /// Returns a string representation of this expression.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string op;

            switch (Compare)
            {
                case VersionCompare.Equal:
                    op = "==";
                    break;
                case VersionCompare.LessThan:
                    op = "<";
                    break;
                case VersionCompare.LessThanOrEqual:
                    op = "<=";
                    break;
                case VersionCompare.GreaterThan:
                    op = ">";
                    break;
                case VersionCompare.GreaterThanOrEqual:
                    op = ">=";
                    break;
                default:
                    throw new Exception("Unknown value for " + typeof(VersionCompare).Name);
            }

            return string.Format("{0}{1}", op, Version);
        }
    }
}
