using Raltero.Utils.Json;
using System;
using System.Collections.Generic;
using System.Text;
using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// AnalyticEvent serves as a base class for all analytic events. An analytic event is a set of event data associated with an event.
    /// An event occurrence consists of two components:
    ///   An Analytic Event that defines the event type and the event data that is uncovered as a result of the event occurrence
    /// The client application is responsible for filling in the event data, the analytic subsystem will take care of augmenting the
    ///   event with additional information such as event date and current player information.
    /// </summary>
    public class AnalyticEvent : IJsonSerialization, IAnalyticEvent
    {
        private Dictionary<string, object> eventData;

        /// <summary>
        /// Constructs
        /// </summary>
        public AnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType, AnalyticEventVerb eventVerb, Dictionary<string, object> eventData) 
        {
            eventClass.CheckNotNull("eventClass");
            eventType.CheckNotNull("eventType");

            EventClass = eventClass;
            EventType = eventType;
            EventVerb = eventVerb;
            When = DateTime.UtcNow;

            if (eventData != null)
            {
                Add(eventData);
            }
        }

		public AnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType, AnalyticEventVerb eventVerb) : this(eventClass, eventType, eventVerb, null)
		{
		}

		public AnalyticEvent(AnalyticEventClass eventClass, AnalyticEventType eventType) : this(eventClass, eventType, AnalyticEventVerb.Open, null)
        {
        }

        /// <summary>
        /// Returns the analytic event class
        /// </summary>
        public AnalyticEventClass EventClass { get; private set; }

        /// <summary>
        /// Returns the event type
        /// </summary>
        public AnalyticEventType EventType { get; private set; }

        /// <summary>
        /// Returns the event verb
        /// </summary>
        public AnalyticEventVerb EventVerb { get; private set; }

        /// <summary>
        /// Returns the GMT date at which this event occurred.
        /// </summary>
        public DateTime When { get; private set; }

        /// <summary>
        /// Returns the core event data
        /// </summary>
        public Dictionary<string, object> EventData
        {
            get
            {
                return new Dictionary<string, object>(this.InternalEventData, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Adds a key-value pair to the event data associated with this event
        /// type.   
        /// 
        /// The key is a string identifying the data and any key data specified
        /// will be transmitted to the analyticsServer with the event. 
        /// 
        /// The key may be a simple key or a multipart key joined by periods. 
        /// Using a multipart key is valuable for event groups that will have different event keys, in 
        /// particular, It identifies the event key of each 'zone' of events. 
        /// i.e. "intro.movie.played"
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, object value)
        {
            key.CheckString("key");
            this.InternalEventData.Add(key, value);
        }

        protected internal void Set(string key, object value)
        {
            key.CheckString("key");
            this.InternalEventData[key] = value;
        }

        /// <summary>
        /// Adds each entry of the specified collection of event data
        /// </summary>
        public void Add(IEnumerable<KeyValuePair<string, object>> eventData)
        {
            eventData.CheckNotNull("eventData");
            foreach (var entry in eventData)
            {
                this.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Returns the name of this analytic event
        /// </summary>
        public string Name
        {
            get
            {
                return string.Format("{0}/{1}", EventClass, EventType);
            }
        }

        /// <summary>
        /// Returns the fully qualified name of this analytic event
        /// </summary>
        public string FullName
        {
            get
            {
                return string.Format("{0}/{1}/{2}", EventClass, EventType, EventVerb);
            }
        }

        /// <summary>
        /// Indexer accessor.
        /// </summary>
        protected object this[string key]
        {
            get
            {
                return this.InternalEventData[key];
            }
            set 
            {
                this.InternalEventData[key] = value;
            }
        }

        /// <summary>
        /// Safe TryGetValue accessor
        /// </summary>
        public object this[string key, object defaultValue]
        {
            get 
            {
                key.CheckString("key");

                object returnValue;
                if(!InternalEventData.TryGetValue(key, out returnValue))
                {
                    returnValue = defaultValue;
                }
                return returnValue;
            }
        }

        public T GetData<T>(string key, T defaultValue)
        {
            key.CheckString("key");

            object value;
            if (InternalEventData.TryGetValue(key, out value))
            {
                return (T)value;
            }
            else
            {
                return defaultValue;
            }
        }

        public bool IsEventType(AnalyticEventType eventType)
        {
            return EventType == eventType;
        }

        /// <summary>
        /// Returns the core event data
        /// </summary>
        private Dictionary<string, object> InternalEventData
        {
            get
            {
                if (eventData == null)
                {
                    eventData = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                }
                return eventData;
            }
        }

        public Dictionary<string, object> Serialize()
        {
            var result = new Dictionary<string, object> {
                { "class", this.EventClass.Name},
                { "type", this.EventType.Name},
                { "verb", this.EventVerb.Name},
                { "data", this.EventData},
                { "when", this.When}
            };

            return result;
        }

        public void Deserialize(Dictionary<string, object> values)
        {
            EventClass = new AnalyticEventClass(values["class"] as string);
            EventType = new AnalyticEventType(values["type"] as string);
            EventVerb = new AnalyticEventVerb(values["verb"] as string);
            eventData = values["data"] as Dictionary<string, object>;
            var whenText = values["when"] as string;

            if (whenText != null)
            {
                DateTime when;
                if (DateTime.TryParse(whenText, out when))
                {
                    When = when;
                }
                else
                {
                    When = DateTime.UtcNow;
                }
            }
            else
            {
                When = JsonEncoder.DecodeDateTime(values["when"]);
            }
        }

        /// <summary>
        /// Override ToString
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendFormat("Analytic[{0}]: {1}", FullName, MiniJSON.Json.Serialize(EventData));
            return result.ToString();
        }
    }
}
