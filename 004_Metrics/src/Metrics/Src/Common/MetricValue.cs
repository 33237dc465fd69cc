/*
 * Unsigned metric counter that keeps its starting value and compares with plain numbers by its
 * current value.
 */
using System;
using Raltero.Utils;

namespace Raltero.Metrics {
    public class MetricValue : IEquatable<ulong> {
        public MetricValue(ulong value) {
            Base = Current = value;
        }

        public ulong Base { get; private set; }

        public ulong Current { get; private set; }

        /// <summary>
        /// Growth since construction; e.g. built with 10, then Add(2.6f) gives Current 13, Delta 3
        /// and ToString "13 (+3)".
        /// </summary>
        public ulong Delta {
            get { return Current - Base; }
        }

        public void Add(float amount) {
            Validation.CheckNotNegative(amount, "amount");
        
            // Math.Round sends halves to the even neighbour, so 2.5 adds 2 and 3.5 adds 4.
            Current += (ulong)System.Math.Round(amount);
        }

        public static bool operator ==(MetricValue value, ulong other) {
            if (ReferenceEquals(value, null)) {
                return false;
            }
            
            return value.Current == other;
        }

        public static bool operator !=(MetricValue value, ulong other) {
            return !(value == other);
        }

        public override bool Equals(object obj) {
            // Only a boxed ulong can be equal; an int with the same number returns false.
            if (obj != null && obj is ulong) {
                return this == (ulong)obj;
            }

            return false;
        }

        public override string ToString() {
            return String.Format("{0} (+{1})", Current, Delta);
        }

        public override int GetHashCode() {
        return base.GetHashCode();
    }

    public bool Equals(ulong other) {
            return this == other;
        }
    }
}
