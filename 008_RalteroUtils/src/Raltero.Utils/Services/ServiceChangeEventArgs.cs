using System;

namespace Raltero.Utils.Services
{
    /// <summary>
    /// Event arguments for when a service is added or removed.
    /// </summary>
    public class ServiceChangeEventArgs : EventArgs
    {
        public ServiceChangeEventArgs(Type serviceType, object service)
        {
            this.ServiceType = serviceType;
            this.Service = service;
        }

        public Type ServiceType { get; private set; }
        public object Service { get; private set; }

        public TServiceType GetService<TServiceType>() where TServiceType : class
        {
            return Service as TServiceType;
        }
    }
}
