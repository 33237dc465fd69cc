/*
 * Wraps a verified receipt dictionary as typed values: product IDs, token balance and a duplicate
 * flag. The product ID and balance keys are required and checked first, and the duplicate flag is
 * optional. Every value is set once in the constructor and is read-only from outside.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    public class VerifiedReceipt : IVerifiedReceipt
    {
        private const string ProductIdsKey = "product_ids";
        private const string TokenBalanceKey = "balance";
        private const string DuplicateKey = "duplicate";

        public VerifiedReceipt(Dictionary<string, object> receiptData)
        {
            Validation.CheckNotNull(receiptData, "receiptData");
            Validation.CheckContainsKey(receiptData, ProductIdsKey);
            Validation.CheckContainsKey(receiptData, TokenBalanceKey);

            IList<string> productIds = new List<string>();
            // The value must be an IList<object> whose entries are all strings; anything else
            // throws InvalidCastException.
            foreach (string productId in ((IList<object>)receiptData[ProductIdsKey]))
            {
                productIds.Add(productId);
            }
            this.ProductIds = productIds;

            // Unboxing needs exactly a boxed long, so an int or double value throws
            // InvalidCastException.
            this.TokenBalance = (long)receiptData[TokenBalanceKey];

            object duplicateValue = null;
            if (!receiptData.TryGetValue(DuplicateKey, out duplicateValue))
            {
                this.Duplicate = false;
            }
            // A missing key leaves duplicateValue null, and Convert.ToBoolean(null) returns false,
            // so an absent flag reads as not duplicate.
            this.Duplicate = Convert.ToBoolean(duplicateValue);
        }

        public long TokenBalance { get; private set; }

        public IList<string> ProductIds { get; private set; }

        public bool Duplicate { get; private set; }
    }
}
