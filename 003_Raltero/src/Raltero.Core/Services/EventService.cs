/*
 * Routes named events to listeners using a case-insensitive map from event name to a combined
 * EventHandler delegate. AddListener combines handlers, RemoveListener takes them out and drops
 * the key when none remain, and Publish invokes the delegate stored for the name. Publishing a
 * name that has no listeners does nothing.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Events;

namespace Raltero.Core.Services
{
    public class EventService: IEventService
    {
        private Dictionary<string, EventHandler> eventListeners;

        public EventService()
        {
        }

        /// <summary>
        /// The map is created on first access and compares keys with invariant-culture ignore-case,
        /// so "Start" and "START" share the same listeners.
        /// </summary>
        private Dictionary<string, EventHandler> EventListeners
        {
            get
            {
                if (this.eventListeners == null)
                {
                    this.eventListeners = new Dictionary<string, EventHandler>(StringComparer.InvariantCultureIgnoreCase);
                }

                return this.eventListeners;
            }
        }       

        public void AddListener(string eventType, EventHandler listener)
        {
            Validation.CheckString(eventType, "eventType");
            Validation.CheckNotNull(listener, "listener");

            EventHandler listeners;
            // Adding the same handler twice registers it twice, so it is invoked twice per
            // publish.
            if (!EventListeners.TryGetValue(eventType, out listeners))
            {
                listeners = listener;
            }
            else
            {
                listeners += listener;
            }
            EventListeners[eventType] = listeners;
        }

        public void RemoveListener(string eventType, EventHandler listener)
        {
            Validation.CheckString(eventType, "eventType");
            Validation.CheckNotNull(listener, "listener");

            EventHandler listeners;
            if (EventListeners.TryGetValue(eventType, out listeners))
            {
                // Delegate subtraction removes the last matching registration; a handler that was
                // never added leaves listeners unchanged.
                listeners -= listener;
                // Removing the last handler makes the result null, so the key is removed rather
                // than left holding a null entry.
                if (listeners == null)
                {
                    EventListeners.Remove(eventType);
                }
                else
                {
                    EventListeners[eventType] = listeners;
                }
            }
        }

        public void Publish(string eventType, EventArgs eventArgs)
        {
            Validation.CheckString(eventType, "eventType");
            Validation.CheckNotNull(eventArgs, "eventArgs");

            EventHandler listeners;
            if (EventListeners.TryGetValue(eventType, out listeners))
            {
                listeners.FireEvent(this, eventArgs);
            }
        }
    }
}
