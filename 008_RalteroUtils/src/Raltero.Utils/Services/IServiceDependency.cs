using System;

namespace Raltero.Utils.Services
{
    /// <summary>
    /// Delegate type for notification of dependency changes
    /// </summary>
    public delegate void ServiceDependencyDelegate<T>(T service, bool isAdded);

    /// <summary>
    /// Interface for setting dependencies on services of a specific type.
    /// </summary>
    public interface IServiceDependency
    {
        /// <summary>
        /// Adds a dependency of type T.
        /// </summary>
        void AddDependency<T>(ServiceDependencyDelegate<T> callback);

        /// <summary>
        /// Removes a dependency on type T.
        /// </summary>
        void RemoveDependency<T>(ServiceDependencyDelegate<T> callback);
    }
}
