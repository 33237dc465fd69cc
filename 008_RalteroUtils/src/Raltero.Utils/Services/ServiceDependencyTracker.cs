/*
 * Lets callers register typed callbacks that are told when a service of that type is added to or
 * removed from an IServiceDiscovery. Callbacks are grouped by type in a dictionary. The
 * constructor subscribes to the discovery's add and remove events, which route through
 * NotifyDependencies to every callback for the changed type. Registering or unregistering also
 * fires the callback at once if the service is already present.
 */
using System;
using System.Collections.Generic;

namespace Raltero.Utils.Services
{
    public class ServiceDependencyTracker : IServiceDependency
    {
        private Dictionary<Type, IList<object>> dependencies;

        /// <summary>
        /// Creates a service tracker and adds it to the list of dependent services.
        /// </summary>
        /// <param name="serviceDiscovery">The service discovery object.</param>
        public ServiceDependencyTracker(IServiceDiscovery serviceDiscovery)
        {
            Validation.CheckNotNull(serviceDiscovery, "serviceDiscovery");

            this.ServiceDiscovery = serviceDiscovery;
            serviceDiscovery.ServiceAdded += HandleServiceAdded;
            serviceDiscovery.ServiceRemoved += HandleServiceRemoved;
        }

        private void HandleServiceRemoved(object sender, ServiceChangeEventArgs e)
        {
            NotifyDependencies(e.ServiceType, e.Service, false);
        }

        private void HandleServiceAdded(object sender, ServiceChangeEventArgs e)
        {
            NotifyDependencies(e.ServiceType, e.Service, true);
        }

        /// <summary>
        /// The ContainsKey check stops a change to an unwatched type from creating an empty list
        /// via GetDependencyList. Callbacks are stored as object because their generic delegate
        /// types differ, so they are invoked through DynamicInvoke with (service, isAdded).
        /// </summary>
        private void NotifyDependencies(Type serviceType, object service, bool isAdded)
        {
            if (Dependencies.ContainsKey(serviceType))
            {
                IList<object> dependency = GetDependencyList(serviceType);
                foreach (object value in dependency)
                {
                    ((Delegate)value).DynamicInvoke(service, isAdded);
                }
            }
        }

        private IServiceDiscovery ServiceDiscovery { get; set; }
        /// <summary>
        /// Created on first access, so a tracker with no callbacks holds no dictionary.
        /// </summary>
        private Dictionary<Type, IList<object>> Dependencies
        {
            get
            {
                if (dependencies == null)
                {
                    dependencies = new Dictionary<Type, IList<object>>();
                }
                return dependencies;
            }
        }

        /// <summary>
        /// Returns the existing list for the type or inserts an empty one, so callers can always
        /// add to the result.
        /// </summary>
        private IList<object> GetDependencyList(Type t)
        {
            IList<object> depList;
            if (Dependencies.TryGetValue(t, out depList) == false)
            {
                depList = new List<object>();
                Dependencies[t] = depList;
            }
            return depList;
        }

        #region IServiceDependency Implementation
        /// <summary>
        /// Calling back at once with true means a late subscriber still learns of a service that is
        /// already registered. The list allows duplicates, so adding the same callback twice makes
        /// it fire twice per change.
        /// </summary>
        public void AddDependency<T>(ServiceDependencyDelegate<T> callback)
        {
            IList<object> dependency = GetDependencyList(typeof(T));
            dependency.Add(callback);

            object service = ServiceDiscovery.GetService(typeof(T));
            if (service != null)
            {
                callback((T)service, true);
            }
        }

        /// <summary>
        /// List.Remove drops only the first matching entry. The callback then gets a final false
        /// call if the service is present.
        /// </summary>
        public void RemoveDependency<T>(ServiceDependencyDelegate<T> callback)
        {
            IList<object> dependency = GetDependencyList(typeof(T));
            dependency.Remove(callback);

            object service = ServiceDiscovery.GetService(typeof(T));
            if (service != null)
            {
                callback((T)service, false);
            }
        }
        #endregion
    }
}
