using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// This class builds a Purchase/{Action} event with a payload including transaction data.
    /// It is sortable via <see cref="AnalyticEvent.IsEventClass(AnalyticEventClass)"/> with <see cref="AnalyticEventClass.Purchase"/> as the target class.
    /// It is sortable via <see cref="AnalyticEvent.IsEventType(AnalyticEventType)"/> with <see cref="PurchaseEventTypes.Bundle"/> or <see cref="PurchaseEventTypes.Boost"/> as the target type.
    /// </summary>
    public class PurchaseAnalytic : AnalyticEvent
    {
        /// <summary>
        /// Builds a Purchase analytic with AnalyticEventVerb.Success
        /// </summary>
        /// <param name="eventType">Product type being purchased</param>
        /// <param name="username">The username making the purchase</param>
        /// <param name="bundleId">The product id being purchased</param>
        /// <param name="price">The price of the purchase</param>
        /// <param name="ralteroPrice">The RALTERO price of the purchase</param>
        /// <param name="currencyCode">The 3 letter currency code of the price</param>
        /// <param name="transactionId">The store provided transaction id</param>
        /// <param name="origin">The origin of the event</param>
        /// <param name="quantity">The quantity purchased</param>
        public PurchaseAnalytic(AnalyticEventType eventType, string username, string bundleId, float price, float ralteroPrice, string currencyCode, string transactionId, string origin = null, int quantity = 1)
            :this(eventType, AnalyticEventVerb.Success, username, bundleId, price, ralteroPrice, currencyCode, transactionId, origin, quantity)
        { }

        /// <summary>
        /// Builds a Purchase analytic
        /// </summary>
        /// <param name="eventType">Product type being purchased</param>
        /// <param name="eventVerb">What state was the transaction in</param>
        /// <param name="username">The username making the purchase</param>
        /// <param name="bundleId">The product id being purchased</param>
        /// <param name="price">The price of the purchase</param>
        /// <param name="ralteroPrice">The RALTERO price of the purchase</param>
        /// <param name="currencyCode">The 3 letter currency code of the price</param>
        /// <param name="transactionId">The store provided transaction id</param>
        /// <param name="origin">The origin of the event</param>
        /// <param name="quantity">The quantity purchased</param>
        public PurchaseAnalytic(AnalyticEventType eventType, AnalyticEventVerb eventVerb, string username, string bundleId, float price, float ralteroPrice, string currencyCode, string transactionId, string origin = null, int quantity = 1)
            : base(AnalyticEventClass.Purchase, eventType, eventVerb)
        {
            Validation.CheckString(username, "username");
            Validation.CheckString(bundleId, "bundleId");
            if (eventVerb == AnalyticEventVerb.Success) Validation.CheckString(transactionId, "transactionId");

            if (currencyCode == null) currencyCode = "USD";

            Username = username;
            BundleId = bundleId;
            CurrencyCode = currencyCode;
            Price = price;
            RalteroPrice = ralteroPrice;
            TransactionId = transactionId;
            Origin = origin;
            Quantity = quantity;
        }

        /// <summary>
        /// Gets the username of the purchase.
        /// </summary>
        public string Username
        {
            get { return GetData<string>("username", null); }
            private set { this["username"] = (string)value; }
        }

        /// <summary>
        /// Gets the bundle id of the purchase.
        /// </summary>
        public string BundleId
        {
            get { return GetData<string>("bundleId", null); }
            private set { this["bundleId"] = (string)value; }
        }

        /// <summary>
        /// Gets the currency code of the purchase.
        /// </summary>
        public string CurrencyCode 
        {
            get { return GetData<string>("currencyCode", "USD"); }
            private set { this["currencyCode"] = (string)value; }
        }

        /// <summary>
        /// Gets the transaction id of the purchase.
        /// </summary>
        public string TransactionId
        {
            get { return GetData<string>("transactionId", null); }
            private set { this["transactionId"] = (string)value; }
        }

        /// <summary>
        /// Gets the price of the purchase.
        /// </summary>
        public float Price 
        {
            get { return GetData<float>("price", 0); }
            private set { this["price"] = (float)value; }
        }
        
        /// <summary>
        /// Gets the RALTERO price of the purchase.
        /// </summary>
        public float RalteroPrice 
        {
            get { return GetData<float>("ralteroPriceUsd", 0); }
            private set { this["ralteroPriceUsd"] = (float)value; }
        }

        public int Quantity
        {
            get { return GetData<int>("quantity", 1); }
            private set { this["quantity"] = (int)value; }
        }

        /// <summary>
        /// Gets the origin of the purchase.
        /// </summary>
        public string Origin
        {
            get { return GetData<string>("origin", null); }
            private set { this["origin"] = (string)value; }
        }
    }
}
