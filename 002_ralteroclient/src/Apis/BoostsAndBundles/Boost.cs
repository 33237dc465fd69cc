/*
 * Wraps one boost entry, held as a dictionary of loosely typed values, and exposes its fields as
 * typed properties for purchase code. Each property looks up a fixed key through GetBoostValue and
 * returns a default when the key is absent. Purchasability depends on PlatformProduct being
 * assigned from outside.
 */
using System.Collections.Generic;

namespace Raltero.Api
{
    public class Boost : IBoost, IRalteroProduct
    {
        #region Const Fields

        private const string ProductIdKey = "product_id";
        private const string IdKey = "tbm_id";
        private const string PurchaseAmountKey = "purchase_amount";
        private const string DisplayDescriptionKey = "display_description";
        private const string PurchasedMessageKey = "purchased_message";
        private const string WarningCopyKey = "warning_copy";

        #endregion

        #region Constructor

        public Boost(Dictionary<string, object> boost)
        {
            // Keeps the caller's dictionary itself, not a copy, so later edits to it change what
            // the properties return.
            BoostData = boost;
        }

        #endregion

        #region Methods

        private T GetBoostValue<T>(string key, T defaultValue)
        {
            T result = defaultValue;
            if (BoostData.ContainsKey(key))
            {
                // This is an unboxing cast, so the stored value must be exactly T. An int under
                // "tbm_id" or a float under "purchase_amount" throws InvalidCastException, and a
                // null under either key throws NullReferenceException.
                result = (T) BoostData[key];
            }
            return result;
        }

        #endregion

        #region Properties

        public Dictionary<string, object> BoostData { get; private set; }

        public string ProductId
        {
            get
            {
                return this.GetBoostValue<string>(ProductIdKey, null);
            }
        }

        public int Id
        {
            get
            {
                // The stored long is narrowed to int. A value above int.MaxValue wraps rather than
                // throwing unless checked arithmetic is enabled.
                return (int)this.GetBoostValue<long>(IdKey, 0L);
            }
        }

        public float PurchaseAmount
        {
            get
            {
                return (float)this.GetBoostValue<double>(PurchaseAmountKey, 0);
            }
        }

        public float Price
        {
            get
            {
                // Price is another name for PurchaseAmount.
                return PurchaseAmount;
            }
        }

        public string Description
        {
            get
            {
                return this.GetBoostValue(DisplayDescriptionKey, string.Empty);
            }
        }

        public string WarningCopy
        {
            get
            {
                return this.GetBoostValue(WarningCopyKey, string.Empty);
            }
        }

        public string PurchasedMessage
        {
            get
            {
                return this.GetBoostValue(PurchasedMessageKey, string.Empty);
            }
        }

        public bool IsPurchaseable
        {
            get { return PlatformProduct != null; }
        }

        public RalteroProductType ProductType
        {
            get { return RalteroProductType.Boost; }
        }

        public IPlatformProduct PlatformProduct { get; set; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return this.Description;
        }

        #endregion
    }
}
