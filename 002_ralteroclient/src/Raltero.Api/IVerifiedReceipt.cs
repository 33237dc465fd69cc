using System.Collections.Generic;

namespace Raltero.Api
{
    /// <summary>
    /// Represents an receipt response from the verify receipt endpoint
    /// </summary>
    public interface IVerifiedReceipt
    {
        /// <summary>
        /// The new balance of the user
        /// </summary>
        long TokenBalance { get; }

        /// <summary>
        /// A list of the verified products
        /// </summary>
        IList<string> ProductIds { get; }

        /// <summary>
        /// Indicates whether the receipt is a duplicate.
        /// </summary>
        bool Duplicate { get; }
    }
}
