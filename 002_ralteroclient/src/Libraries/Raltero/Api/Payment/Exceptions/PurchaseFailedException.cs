using System;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a purchase the platform store refused
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class PurchaseFailedException : StoreServiceException
    {
        /// <summary>
        /// Constructor for purchase failed exception.
        /// </summary>
        /// <param name="message">Exception message</param>
        public PurchaseFailedException(string message)
            : base(message)
        { }
    }
}
