using System;
using Raltero.Utils;
using Raltero.Utils.Events;

namespace Raltero.Metrics
{
    public class MetricSystemDataProperty : IMetricSystemDataProperty {
        public MetricId Id { get; private set; }

        public MetricValue Value
        {
            get
            {
                if (value != null) {
                    return value.Value;                        
                }

                return null;
            }
        }

        private EventHandler<MetricSystemDataArgs> dataChangedHandler;
        private IGameEventProperty value;
        public MetricSystemDataProperty(MetricSystemDataProperty source) {
            Validation.CheckNotNull(source, "source");

            Id = source.Id;
            value = source.value.Copy();
        }
        public MetricSystemDataProperty(MetricId id, IGameEventProperty property) {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(property, "property");

            Id = id;
            this.value = property;
        }

        public MetricSystemDataProperty(MetricId id, IGameEventProperty property, EventHandler<MetricSystemDataArgs> currentHandler)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(property, "property");
            
            Id = id;
            this.value = property;
            dataChangedHandler = currentHandler;
            UpdateListeners();
        }
        /// <summary>
        /// This is called by the client when they want be notified when data is updated
        /// </summary>
        public event EventHandler<MetricSystemDataArgs> PropertyDataChanged
        {
            add
            {
                dataChangedHandler += value;
                //If we have data, notify the client
                if (Value != null) {
                    EventHelpers.FireEvent(value, this, new MetricSystemDataArgs(this));
                }
            }
            remove { dataChangedHandler -= value; }
        }

        public void UpdateValue(IMetricSystemDataProperty property) {
            Validation.CheckNotNull(property, "property");
            UpdateValue(property.Value);
        }
        
        /// <summary>
        /// This is called when the game event sends a new property to us.  It usually
        /// coems from the abstract metric system data property abstract function
        /// </summary>
        /// <param name="property"></param>
        public void UpdateValue(IGameEventProperty property)
        {
            Validation.CheckNotNull(property, "property");

            if (value == null)
            {
                value = property;
            }
            else
            {
                value.UpdateProperty(property.Value);
            }


            UpdateListeners();
        }

        /// <summary>
        /// Updates the stored game event property with a new metric value
        /// </summary>
        /// <param name="property"></param>
        public void UpdateValue(MetricValue property) {
            if (value != null) {
                value.UpdateProperty(property);
                UpdateListeners();
            }
        }

        private void UpdateListeners()
        {
            MetricSystemDataArgs args = new MetricSystemDataArgs(this);

            EventHelpers.FireEvent(dataChangedHandler,this, args);
        }

        public override string ToString()
        {
            //Use some type of markup format that is easy for the system to parse OOTB so that we 
            //do not have to write our own parser
            return string.Format("{0}[{1}]|{2}|", Id.Path, Id.Name, Value.Current);
        }
    }
}
