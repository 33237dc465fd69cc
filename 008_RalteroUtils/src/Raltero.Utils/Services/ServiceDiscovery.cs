/*
 * Keeps at most one service instance per type in a dictionary and lets callers look it up by type.
 * Adding or removing a service calls OnStart or OnStop if the instance is an IServiceExtender, and
 * raises ServiceAdded or ServiceRemoved. Adding a type that is already present first removes the
 * old instance through the full removal path. Dependency callbacks go to a
 * ServiceDependencyTracker created on first use. That tracker listens to this instance's own
 * events, so it learns of every later change.
 */
using System;
using System.Collections.Generic;
using Raltero.Utils.Events;

namespace Raltero.Utils.Services
{
    public sealed class ServiceDiscovery : IServiceDependency, IServiceDiscovery, IServiceProvider
    {
        private Dictionary<Type, object> services;
        private ServiceDependencyTracker dependencyTracker;
        private EventHandler<ServiceChangeEventArgs> serviceAddedListeners;
        private EventHandler<ServiceChangeEventArgs> serviceRemovedListeners;

        public ServiceDiscovery()
        {
            this.services = new Dictionary<Type, object>();
        }

        /// <summary>
        /// The tracker subscribes to this object's events in its constructor, so creating it lazily
        /// adds no handlers until a dependency is first registered.
        /// </summary>
        private IServiceDependency DependencyTracker
        {
            get
            {
                if (dependencyTracker == null)
                {
                    dependencyTracker = new ServiceDependencyTracker(this);
                }
                return dependencyTracker;
            }
        }

        /// <summary>
        /// Callers must make sure the key exists, or the dictionary indexer throws. The entry is
        /// removed before OnStop, so the stopping service can no longer be found. The finally block
        /// still raises ServiceRemoved if OnStop throws.
        /// </summary>
        private void RemoveService(Type serviceType)
        {
            object service = services[serviceType];
            var lifecycle = service as IServiceExtender;
            services.Remove(serviceType);
            try
            {
                if (lifecycle != null)
                {
                    lifecycle.OnStop(this);
                }
            }
            finally
            {
                if (serviceRemovedListeners != null)
                {
                    EventHelpers.FireEvent(serviceRemovedListeners, this, new ServiceChangeEventArgs(serviceType, service));
                }
            }
        }

        #region IServiceCollection
        /// <summary>
        /// Adds a service to the service discovery collection.  If the service is also an IServiceExtender object
        /// then the service will be notified that it has been added.
        /// <seealso cref="IServiceExtender"/>
        /// </summary>
        /// <param name="serviceType">The type of the service to be associated with the instance.</param>
        /// <param name="service">The service instance.</param>
        public void Add(Type serviceType, object service)
        {
            Validation.CheckNotNull(serviceType, "serviceType");
            Validation.CheckNotNull(service, "service");
            // For example, registering a MemoryStream under IDisposable passes, but registering
            // the integer 5 under string throws ArgumentException.
            if (serviceType.IsAssignableFrom(service.GetType()) == false)
            {
                throw new ArgumentException("Expecting service to implement " + serviceType.FullName, "service");
            }

            // Replacing a service stops the old instance and raises its removed event before the
            // new instance starts.
            if (services.ContainsKey(serviceType))
            {
                RemoveService(serviceType);
            }

            var lifecycle = service as IServiceExtender;
            if (lifecycle != null)
            {
                // OnStart runs before the instance is stored. If it throws, the new service is not
                // stored and no added event fires, while any previous instance has already been
                // removed.
                lifecycle.OnStart(this);
            }

            // The service is stored before the event fires, so handlers that call GetService see
            // the new instance.
            services[serviceType] = service;
            if (serviceAddedListeners != null)
            {
                EventHelpers.FireEvent(serviceAddedListeners, this, new ServiceChangeEventArgs(serviceType, service));
            }
        }

        /// <summary>
        /// Adds a service to the service discovery collection.  If the service is also an IServiceExtender object
        /// then the service will be notified that it has been added.
        /// </summary> 
        /// <param name="service">The service instance.</param>
        public T Add<T>(T service) where T : class
        {
            Validation.CheckNotNull(service, "service");
            // The key is the static type T, not the runtime type of the instance, so no
            // assignability check is needed.
            Type serviceType = typeof(T);

            if (services.ContainsKey(serviceType))
            {
                RemoveService(serviceType);
            }

            var lifecycle = service as IServiceExtender;
            if (lifecycle != null)
            {
                lifecycle.OnStart(this);
            }

            services[serviceType] = service;
            if (serviceAddedListeners != null)
            {
                EventHelpers.FireEvent(serviceAddedListeners, this, new ServiceChangeEventArgs(serviceType, service));
            }

            return service;
        }

        /// <summary>
        /// Removes a service from the service discover collection.  If the service is also an 
        /// IServiceExtender object, that service will be notified that it is being removed.
        /// <seealso cref="IServiceExtender"/>
        /// </summary>
        /// <param name="serviceType">The service type to remove.</param>
        public void Remove(Type serviceType)
        {
            Validation.CheckNotNull(serviceType, "serviceType");
            // Removing a type that is not registered does nothing.
            if (services.ContainsKey(serviceType))
            {
                RemoveService(serviceType);
            }
        }

        public void RemoveService<T>()
        {
            Remove(typeof(T));
        }
        #endregion

        #region IServiceDiscovery
        public object GetService(Type serviceType)
        {
            Validation.CheckNotNull(serviceType, "serviceType");
            object service;
            // TryGetValue leaves service null when the type is absent, so callers get null rather
            // than an exception.
            services.TryGetValue(serviceType, out service);
            return service;
        }

        public object this[Type serviceType]
        {
            get
            {
                return GetService(serviceType);
            }
        }

        public TServiceType GetService<TServiceType>() where TServiceType : class
        {
            // If the type is missing or the stored object is not a TServiceType, the as cast
            // returns null.
            return GetService(typeof(TServiceType)) as TServiceType;
        }

        public TServiceType GetRequiredService<TServiceType>() where TServiceType : class
        {
            // A missing service raises ServiceNotAvailableException instead of returning null.
            TServiceType service = GetService(typeof(TServiceType)) as TServiceType;
            if (service == null)
            {
                throw new ServiceNotAvailableException(typeof(TServiceType));
            }

            return service;
        }

        public bool HasService(Type serviceType)
        {
            Validation.CheckNotNull(serviceType, "serviceType");
            return services.ContainsKey(serviceType);
        }

        public IEnumerable<Type> Services
        {
            // Returns the dictionary's live key collection. Enumerating it while services are
            // being added or removed throws InvalidOperationException.
            get { return this.services.Keys; }
        }

        /// <summary>
        /// Explicit accessors keep the handlers in private fields, which Add and RemoveService
        /// check for null before firing.
        /// </summary>
        public event EventHandler<ServiceChangeEventArgs> ServiceAdded
        {
            add { serviceAddedListeners += value; }
            remove { serviceAddedListeners -= value; }
        }

        public event EventHandler<ServiceChangeEventArgs> ServiceRemoved
        {
            add { serviceRemovedListeners += value; }
            remove { serviceRemovedListeners -= value; }
        }
        #endregion

        #region IServiceDependency implementation
        /// <summary>
        /// Forwarding through DependencyTracker creates the tracker on the first registration.
        /// </summary>
        public void AddDependency<T>(ServiceDependencyDelegate<T> callback)
        {
            DependencyTracker.AddDependency(callback);
        }

        public void RemoveDependency<T>(ServiceDependencyDelegate<T> callback)
        {
            DependencyTracker.RemoveDependency(callback);
        }
        #endregion
    }
}
