using System;
using System.Collections.Generic;

namespace Raltero.Utils.Services
{
    /// <summary>
    /// Represents a provider with extended capabilities that review and scan for typed services from the host environment.
    /// </summary>
    public interface IServiceDiscovery : IServiceDependency, IServiceProvider
    {
        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">The type abject of the service to query for</param>
        object this[Type serviceType] { get; }

        /// <summary>
        /// Returns the typed service if an instance is available.
        /// </summary>
        TServiceType GetService<TServiceType>() where TServiceType : class;

        /// <summary>
        /// Returns the typed service if available else throws a NotSupported exception
        /// </summary>
        TServiceType GetRequiredService<TServiceType>() where TServiceType : class;

        /// <summary>
        /// Returns true if a service instance is provided for a specific type.
        /// </summary>
        bool HasService(Type serviceType);

        /// <summary>
        /// List of available service type
        /// </summary>
        IEnumerable<Type> Services { get; }

        /// <summary>
        /// Raised when a new service instance is found during service discovery
        /// </summary>
        event EventHandler<ServiceChangeEventArgs> ServiceAdded;

        /// <summary>
        /// Raised when a service instance is denied during service discovery.
        /// </summary>
        event EventHandler<ServiceChangeEventArgs> ServiceRemoved;
    }
}
