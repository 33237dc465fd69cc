using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a failed store request
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class StoreServiceException : Exception
    {
        #region Standard implementation
        /// <summary>
        /// Constructor for store service exception.
        /// </summary>
        /// <param name="message">Exception message</param>
        public StoreServiceException(string message)
            : base(message)
        { }

        /// <summary>
        /// Serialization constructor necessary for serialization
        /// </summary>
        /// <param name="info">The info object that contains all the data to serialize</param>
        /// <param name="context">Determines the destination and source of a given serialization stream</param>
        protected StoreServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
