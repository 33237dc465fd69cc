/*
 * Wraps a dictionary of token bundle data as an ITokenBundle product, reading each property from
 * it by a fixed key on every access. Missing keys yield defaults such as zero, null or an empty
 * string, and IsPurchaseable depends on PlatformProduct being assigned from outside.
 */
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Api
{
    public class TokenBundle : IRalteroProduct, ITokenBundle
    {
        public TokenBundle(Dictionary<string, object> bundleData)
        {
            Bundle = bundleData;
        }

        /// <summary>
        /// Keys expected in the bundle dictionary; if a key differs from the data, the matching
        /// property silently returns its default.
        /// </summary>
        private const string ProductIdKey = "product_id";
        private const string IdKey = "tbm_id";
        private const string PurchaseAmountKey = "purchase_amount";
        private const string PaidTokensKey = "paid_tokens";
        private const string FreeTokensKey = "free_tokens";
        private const string TotalTokensKey = "total_tokens";
        private const string OodlesKey = "oodles";
        private const string DisplayDescriptionKey = "display_description";
        private const string PurchasedMessageKey = "purchased_message";
        private const string DisplayOrderKey = "display_order";

        /// <summary>
        /// The cast unboxes the stored object, so it must hold exactly T: the numeric properties
        /// pass 0L and 0.0, so their values must be stored as long and double or an
        /// InvalidCastException is thrown.
        /// </summary>
        private T GetBundleValue<T>(string key, T defaultValue)
        {
            // Get bundle value, or the default value if key not found
            T prop = defaultValue;

            if (Bundle.ContainsKey(key))
            {
                prop = (T) Bundle[key];
            }

            return prop;
        }

        //
        // ITokenBundle accessors
        //

        public Dictionary<string, object> Bundle { get; private set; }

        public string ProductId
        {
            get
            {
                return GetBundleValue<string>(ProductIdKey, null);
            }
        }

        /// <summary>
        /// Read as a long and then narrowed to int, as are the token counts and Oodles.
        /// </summary>
        public int Id
        {
            get
            {
                return (int) GetBundleValue(IdKey, 0L);
            }
        }

        public float PurchaseAmount
        {
            get
            {
                // Stored as a double and narrowed to float; Price returns this same value.
                return (float) GetBundleValue(PurchaseAmountKey, 0.0);
            }
        }

        public float Price
        {
            get
            {
                return PurchaseAmount;
            }
        }

        public int PaidTokens
        {
            get
            {
                return (int) GetBundleValue(PaidTokensKey, 0L);
            }
        }

        public int FreeTokens
        {
            get
            {
                return (int) GetBundleValue(FreeTokensKey, 0L);
            }
        }

        public int TotalTokens
        {
            get
            {
                return (int) GetBundleValue(TotalTokensKey, 0L);
            }
        }

        public int Oodles
        {
            get
            {
                return (int) GetBundleValue(OodlesKey, 0L);
            }
        }

        public string Description
        {
            get
            {
                return GetBundleValue(DisplayDescriptionKey, string.Empty);
            }
        }

        /// <summary>
        /// Always empty, since the bundle data has no key for warning text.
        /// </summary>
        public string WarningCopy
        {
            get { return string.Empty; }
        }

        public string PurchasedMessage
        {
            get {
                return GetBundleValue(PurchasedMessageKey, string.Empty);
            }
        }

        /// <summary>
        /// Becomes purchasable only once a platform product has been attached through the settable
        /// PlatformProduct property.
        /// </summary>
        public bool IsPurchaseable
        {
            get
            {
                return (PlatformProduct != null);
            }
        }

        public RalteroProductType ProductType
        {
            get
            {
                return RalteroProductType.TokenBundle;
            }
        }

        public IPlatformProduct PlatformProduct { get; set; }

        /// <summary>
        /// Returns ProductId, which is null when the bundle has no product_id entry.
        /// </summary>
        public override string ToString()
        {
            return ProductId;
        }
    }
}
