using System;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a store request that got no answer in time
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class StoreServiceTimeoutException : StoreServiceException
    {
        /// <summary>
        /// Constructor for store service timeout exception.
        /// </summary>
        public StoreServiceTimeoutException()
            : base("The store did not respond in time")
        { }
    }
}
