using System.Collections.Generic;

namespace Raltero.Api
{
    /// <summary>
    /// Represents a valid token bundle.
    /// </summary>
    public interface ITokenBundle
    {
        /// <summary>
        /// Raw data of the bundle.
        /// </summary>
        Dictionary<string, object> Bundle { get; }
        /// <summary>
        /// Gets the product ID corresponding to the given platform.
        /// </summary>
        string ProductId { get; }
        /// <summary>
        /// A unique number representing the product ID.
        /// </summary>
        int Id { get; }
        /// <summary>
        /// The real world price of the product in USD.
        /// </summary>
        float PurchaseAmount { get; }
        /// <summary>
        /// The number tokens purchased.
        /// </summary>
        int PaidTokens { get; }
        /// <summary>
        /// The number of tokens given free.
        /// </summary>
        int FreeTokens { get; }
        /// <summary>
        /// The total number of tokens in the bundle.
        /// </summary>
        int TotalTokens { get; }
        /// <summary>
        /// The total wagering power of the token bundle (paid token wager multiplier * token bundle + free token bundle wager multiplier * free tokens).
        /// </summary>
        int Oodles { get; }
        /// <summary>
        /// Product description.
        /// </summary>
        string Description { get; }
    }
}
