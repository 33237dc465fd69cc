using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Collections;
using Raltero.Utils.Events;
using Raltero.Utils.Services;

namespace Raltero.Core.Services
{    
    /// <summary>
    /// Analytic event service.
    /// </summary>
    public class AnalyticEventService : IAnalyticEventService, IServiceExtender
    {
        #region IAnalyticEventService properties
        public event AnalyticEventDelegate AllEvents
        {
            add { this.allEventListeners += value; }
            remove { this.allEventListeners -= value; }
        }
        public event AnalyticEventDelegate AllExtenders
        {
            add { this.allExtenders += value; }
            remove { this.allExtenders -= value; }
        }
        #endregion

        #region IAnalyticEventService fields
        /// <summary>
        /// Contains the event listeners
        /// </summary>
        private Dictionary<AnalyticEventClass, IList<AnalyticEventDelegate>> eventListeners;

        /// <summary>
        /// All events delegate to call whenever a new event is triggered.
        /// </summary>
        private AnalyticEventDelegate allEventListeners;

        /// <summary>
        /// All extenders delegate to call whenever a new event is triggered.
        /// </summary>
        private AnalyticEventDelegate allExtenders;
        #endregion

        private ThreadSafeList<IAnalyticEvent> analyticEventList;
        private Dictionary<AnalyticEventClass, IList<AnalyticEventDelegate>> classExtenderLookup;

        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Services.AnalyticEventService"/> class.
        /// </summary>
        public AnalyticEventService()
            : base()
        {
        }

        #region IServiceExtender
        public void OnStart(IServiceDiscovery serviceProvider)
        {
            this.eventListeners = new Dictionary<AnalyticEventClass, IList<AnalyticEventDelegate>>();
            this.classExtenderLookup = new Dictionary<AnalyticEventClass, IList<AnalyticEventDelegate>>();
            this.analyticEventList = new ThreadSafeList<IAnalyticEvent>();

            serviceProvider.AddDependency<ICoroutineService>(OnCoroutineService);
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            serviceProvider.RemoveDependency<ICoroutineService>(OnCoroutineService);
        }
        #endregion

        #region CoroutineService
        /// <summary>
        /// Called when a [coroutine service] is added or removed from the service provider
        /// </summary>
        /// <param name="coroutineService">The coroutine service instance</param>
        /// <param name="isAdded">Whether or not it was added or removed from the ServiceDiscovery</param>
        private void OnCoroutineService(ICoroutineService coroutineService, bool isAdded)
        {
            if (isAdded)
            {
                coroutineService.StartCoroutine(this.GetType().Name, this.PublishCoroutine);
            }
            else
            {
                coroutineService.StopCoroutines(this.GetType().Name);
            }
        }
        #endregion

        #region IAnalyticEventService Methods

        public void RegisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventDelegate eventListener)
        {
            Validation.CheckNotNull(eventClass, "eventClass");
            Validation.CheckNotNull(eventListener, "eventListener");

            this.GetListeners(eventClass).Add(eventListener);
        }

        public void UnregisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventDelegate eventListener)
        {
            Validation.CheckNotNull(eventClass, "eventClass");
            Validation.CheckNotNull(eventListener, "eventListener");

            if (this.eventListeners.ContainsKey(eventClass))
            {
                IList<AnalyticEventDelegate> listeners = this.GetListeners(eventClass);
                listeners.Remove(eventListener);
            }
        }

        public void RegisterExtender(AnalyticEventClass eventClass, AnalyticEventDelegate extender)
        {
            Validation.CheckNotNull(eventClass, "eventClass");
            Validation.CheckNotNull(extender, "extender");

            this.GetClassExtenders(eventClass).Add(extender);
        }

        public void UnregisterExtender(AnalyticEventClass eventClass, AnalyticEventDelegate extender)
        {
            Validation.CheckNotNull(eventClass, "eventClass");
            Validation.CheckNotNull(extender, "extender");

            if (classExtenderLookup.ContainsKey(eventClass))
            {
                IList<AnalyticEventDelegate> classExtenders = this.GetClassExtenders(eventClass);
                classExtenders.Remove(extender);
            }
        }

        public void Publish(IAnalyticEvent analyticEvent)
        {
            Validation.CheckNotNull(analyticEvent, "analyticEvent");

            this.analyticEventList.Add(analyticEvent);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets all the event listeners subscribed by eventClass.
        /// </summary>
        /// <param name="eventClass">The event class to look for listeners</param>
        /// <returns>IList<AnalyticEventDelegate></returns>
        private IList<AnalyticEventDelegate> GetListeners(AnalyticEventClass eventClass)
        {
            IList<AnalyticEventDelegate> listeners;
            if (!this.eventListeners.TryGetValue(eventClass, out listeners))
            {
                listeners = new List<AnalyticEventDelegate>();
                this.eventListeners[eventClass] = listeners;
            }

            return listeners;
        }

        private IList<AnalyticEventDelegate> GetClassExtenders(AnalyticEventClass eventClass)
        {
            IList<AnalyticEventDelegate> extenders;

            if (!this.classExtenderLookup.TryGetValue(eventClass, out extenders))
            {
                extenders = new List<AnalyticEventDelegate>();
                this.classExtenderLookup[eventClass] = extenders;
            }

            return extenders;
        }

        /// <summary>
        /// Dispatch the analytic event on all its listeners.
        /// </summary>
        /// <param name="analyticEvent">The event to send to the listeners</param>
        /// <param name="listeners">The collection of listeners to notify</param>
        private void PublishToListeners(IAnalyticEvent analyticEvent, IList<AnalyticEventDelegate> listeners)
        {
            foreach (var targetListener in new List<AnalyticEventDelegate>(listeners))
            {
                try
                {
                    targetListener(analyticEvent);
                }
                catch (Exception ex)
                {
                    RalteroApplication.LogWarning("Analytic Event Handler Exception: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Dispatch the analytic event on all its listeners. It fires event on this order:
        /// 1. allExtenders
        /// 2. listeners that belong to the class of analyticEvent param
        ///   2.1 Extenders of this listener fires first
        ///   2.2 listener.
        /// 3. allEvents
        /// 
        /// This way, All the extenders are called before the listeners.
        /// </summary>
        /// <param name="analyticEvent">The event to send to the listeners</param>
        private void PublishAnalyticEvent(IAnalyticEvent analyticEvent)
        {
            // All extenders are guaranteed to be called before any other events
            if (this.allExtenders != null)
            {
                EventHelpers.FireEvent(this.allExtenders, analyticEvent);
            }
            
            this.PublishToListeners(analyticEvent, this.GetClassExtenders(analyticEvent.EventClass));
            this.PublishToListeners(analyticEvent, this.GetListeners(analyticEvent.EventClass));

            // Finally all the 'watchers' are called
            if (this.allEventListeners != null)
            {
                EventHelpers.FireEvent(this.allEventListeners, analyticEvent);
            }
        }

        /// <summary>
        /// Publishs the coroutine.
        /// </summary>
        /// <returns>The coroutine.</returns>
        private IEnumerator PublishCoroutine()
        {
            while (true)
            {
                yield return null;

                var analyticEvent = this.analyticEventList.GetNext();
                if (analyticEvent != null)
                {
                    this.PublishAnalyticEvent(analyticEvent);
                }
            }
        }
        #endregion
    }
}
