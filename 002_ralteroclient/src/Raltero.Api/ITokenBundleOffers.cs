using System;
using System.Collections.Generic;

namespace Raltero.Api
{
    /// <summary>
    /// Interface provides information about token bundle offers.
    /// </summary>
    public interface ITokenBundleOffers : IEnumerable<TokenBundle>, IEquatable<ITokenBundleOffers>
    {
        /// <summary>
        /// Token sale icon.
        /// </summary>
        string SaleImageUrl { get; }

        long TokenSaleSecondsRemaining { get; }

        bool HasTimer { get; }

        bool HasPlatformProducts { get; }
    }
}
