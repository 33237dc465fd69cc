using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Raltero.Utils.Services
{
    /// <summary>
    /// Exception that occurs when a required service is not available.
    /// </summary>
    /// <seealso cref="System.Exception" />
    [Serializable]
    public class ServiceNotAvailableException : Exception
    {
        /// <summary>
        /// Creates a <see cref="ServiceNotAvailableException"/> object.
        /// </summary>
        public ServiceNotAvailableException()
            : base("Service Not Found")
        {
        }

        /// <summary>
        /// Creates a <see cref="ServiceNotAvailableException"/> object.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        public ServiceNotAvailableException(Type serviceType)
            : this(string.Format(CultureInfo.CurrentCulture, "Service '{0}' Not Found", serviceType.FullName))
        {
        }

        /// <summary>
        /// Creates a <see cref="ServiceNotAvailableException"/> object.
        /// </summary>
        /// <param name="message">The message.</param>
        public ServiceNotAvailableException(string message)
            : base(message)
        {
        }

        protected ServiceNotAvailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
