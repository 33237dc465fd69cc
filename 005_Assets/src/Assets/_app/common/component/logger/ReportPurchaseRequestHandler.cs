/*
 * Reports a completed purchase for the session user. The product id, formatted price, optional
 * currency and origin, event name, transaction id, product type and a fresh random marker become
 * request parameters. A reply that contains an ack field is a success, and the audit text names
 * the product.
 */
using System;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    class ReportPurchaseRequestHandler : ProxyRequestHandler
    {
        private const string RalteroReportPurchaseMethod = "notifyPurchase";

        private const string PriceKey = "price";
        private const string CurrencyKey = "currency";
        private const string BundleIdKey = "bundleId";
        private const string OriginKey = "origin";
        private const string FullEventNameKey = "fullEventName";
        private const string TransactionKey = "transaction";
        private const string PurchaseTypeKey = "purchaseType";
        private const string UniqueKey = "unique";
        private const string AckKey = "ack";

        #region Constructors


        public ReportPurchaseRequestHandler(IUserSession userSession, string productId, float price, string currencyCode, string transactionId, string origin, string fullEventName,
            RalteroProductType productType, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportPurchaseMethod, clientHandler)
        {
            this.AddParameter(BundleIdKey, productId);
            // Price is sent as text with two decimals, e.g. 4.5f becomes "4.50" and 1.999f becomes
            // "2.00".
            this.AddParameter(PriceKey, string.Format("{0:0.00}", price));
            // Currency and origin are left out entirely when null, whereas the other fields are
            // stored even if null.
            if (currencyCode != null)
            {
                this.AddParameter(CurrencyKey, currencyCode);
            }
            if (origin != null)
            {
                this.AddParameter(OriginKey, origin);
            }
            this.AddParameter(FullEventNameKey, fullEventName);
            this.AddParameter(TransactionKey, transactionId);
            // Product type is sent as its enum member name.
            this.AddParameter(PurchaseTypeKey, productType.ToString());
            // A new Guid per request with the hyphens stripped gives a 32-character hex string, so
            // two reports of the same transaction still differ in this field.
            this.AddParameter(UniqueKey, Guid.NewGuid().ToString().Replace("-",string.Empty));
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            return pcr.Result.ContainsKey(AckKey) ? AsyncCallResult.True : AsyncCallResult.False;
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            return result.GetResult<bool>() ? "Succeeded" : "Failed";
        }

        public override string AuditDescription
        {
            // Reads the product id back from the bundleId parameter, so a null product id prints
            // as empty text.
            get { return string.Format("ProductId={0}", GetParameter<string>(BundleIdKey, null)); }
        }
    }
}
