using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Raltero.Api
{
	/// <summary>
    /// An Exception representing a Wager amount exceeding the current balance
    /// </summary>
#if !UNITY_IPHONE && !UNITY_ANDROID
    [Serializable]
#endif
    public class InsufficientFundsException : Exception
    {
        /// <summary>
        /// Constructor for insufficient funds exception.
        /// </summary>
        public InsufficientFundsException()
            : base("Insufficient Funds for Wager")
        { }

        /// <summary>
        /// Constructor for insufficient funds exception.
        /// </summary>
        /// <param name="wagerAmount">The resulting wager amount in tokens (must be > 1)</param>
        public InsufficientFundsException(long wagerAmount)
            : this(string.Format(CultureInfo.CurrentCulture, "Insufficient Funds. Wager of '{0:#,#}' tokens exceeds current token balance", wagerAmount))
        { }

        #region Standard implementation
        /// <summary>
        /// Constructor for insufficient funds exception.
        /// </summary>
        /// <param name="message">Exception message</param>
        public InsufficientFundsException(string message)
            : base(message)
        { }

        /// <summary>
        /// Constructor for insufficient funds exception.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="innerException">Inner exception for nested exception</param>
        public InsufficientFundsException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor necessary for serialization
        /// </summary>
        /// <param name="info">The info object that contains all the data to serialize</param>
        /// <param name="context">Determines the destination and source of a given serialization stream</param>
        protected InsufficientFundsException(SerializationInfo info, StreamingContext context)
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
