/*
 * Placeholder property with no value that ignores updates while gathering change subscribers for
 * MetricSystemData to move onto a real property.
 */
using System;
using Raltero.Utils;

namespace Raltero.Metrics
{
    public class UndefinedMetricSystemDataProperty : IMetricSystemDataProperty
    {
        public MetricId Id { get; }
        
        public MetricValue Value
        {
            get { return null; }
        }

        public event EventHandler<MetricSystemDataArgs> PropertyDataChanged
        {
            add { dataChangedHandler += value; }
            remove { dataChangedHandler -= value; }
        }

        /// <summary>
        /// Public so MetricSystemData can pass the gathered subscribers to the property that
        /// replaces this one.
        /// </summary>
        public EventHandler<MetricSystemDataArgs> dataChangedHandler;

        public void UpdateValue(IMetricSystemDataProperty property)
        {
            Validation.CheckNotNull(property, "property");
        }

        /// <summary>
        /// Checks only for null; nothing is stored, so Value stays null.
        /// </summary>
        public void UpdateValue(IGameEventProperty property)
        {
            Validation.CheckNotNull(property, "property");
        }


    }
}
