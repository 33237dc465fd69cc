using System;
using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Metrics
{
    /// <summary>
    /// A property of a node that groups the properties of the same name below it: its value is their sum.
    /// Groups are not updated directly by events.
    /// </summary>
    public class GroupMetricSystemDataProperty : IMetricSystemDataProperty
    {
        private List<IMetricSystemDataProperty> childProperties = new List<IMetricSystemDataProperty>();

        private EventHandler<MetricSystemDataArgs> dataChangedHandler;

        public GroupMetricSystemDataProperty(MetricId id)
        {
            Validation.CheckNotNull(id, "id");
            Id = id;
        }

        public MetricId Id { get; private set; }

        public MetricValue Value
        {
            get
            {
                if (childProperties.Count == 0)
                {
                    return null;
                }

                ulong total = 0;
                foreach (IMetricSystemDataProperty child in childProperties)
                {
                    if (child.Value != null)
                    {
                        total += child.Value.Current;
                    }
                }
                return new MetricValue(total);
            }
        }

        public event EventHandler<MetricSystemDataArgs> PropertyDataChanged
        {
            add { dataChangedHandler += value; }
            remove { dataChangedHandler -= value; }
        }

        public void AddChildProperty(IMetricSystemDataProperty property)
        {
            Validation.CheckNotNull(property, "property");

            childProperties.Add(property);
            property.PropertyDataChanged += HandleChildDataChanged;
        }

        public void UpdateValue(IMetricSystemDataProperty property)
        {
            Validation.CheckNotNull(property, "property");
        }

        public void UpdateValue(IGameEventProperty property)
        {
            Validation.CheckNotNull(property, "property");
        }

        private void HandleChildDataChanged(object sender, MetricSystemDataArgs e)
        {
            EventHelpers.FireEvent(dataChangedHandler, this, new MetricSystemDataArgs(this));
        }
    }
}
