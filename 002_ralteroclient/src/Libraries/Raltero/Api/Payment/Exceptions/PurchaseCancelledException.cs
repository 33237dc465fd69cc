using System;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a purchase the user cancelled
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class PurchaseCancelledException : StoreServiceException
    {
        /// <summary>
        /// Constructor for purchase cancelled exception.
        /// </summary>
        public PurchaseCancelledException()
            : base("The purchase was cancelled")
        { }
    }
}
