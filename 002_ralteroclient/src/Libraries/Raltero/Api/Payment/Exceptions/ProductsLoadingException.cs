using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a store request made while the products are still loading
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class ProductsLoadingException : StoreServiceException
    {
        /// <summary>
        /// Constructor for products loading exception.
        /// </summary>
        public ProductsLoadingException()
            : base("The store is currently loading the products")
        { }

        #region Standard implementation
        /// <summary>
        /// Constructor for products loading exception.
        /// </summary>
        /// <param name="message">Exception message</param>
        public ProductsLoadingException(string message)
            : base(message)
        { }

        /// <summary>
        /// Serialization constructor necessary for serialization
        /// </summary>
        /// <param name="info">The info object that contains all the data to serialize</param>
        /// <param name="context">Determines the destination and source of a given serialization stream</param>
        protected ProductsLoadingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Serializes the exceptions to the given serialization stream
        /// </summary>
        /// <param name="info">The serialization info object to serialize into</param>
        /// <param name="context">Determines the destination and source of a given serialization stream</param>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
