using System;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a purchase that failed for no known reason
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class UnknownPurchaseFailureException : StoreServiceException
    {
        /// <summary>
        /// Constructor for unknown purchase failure exception.
        /// </summary>
        public UnknownPurchaseFailureException()
            : base("The purchase failed for an unknown reason")
        { }
    }
}
