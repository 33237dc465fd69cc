using System;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a purchase started while another purchase is still in progress
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class PurchaseInProgressException : StoreServiceException
    {
        /// <summary>
        /// Constructor for purchase in progress exception.
        /// </summary>
        /// <param name="message">Exception message</param>
        public PurchaseInProgressException(string message)
            : base(message)
        { }
    }
}
