/*
 * Sends a token purchase for the session user. The payment context, billing version and game
 * keyword become parameters, and then the purchase's own fields are merged in. The reply must
 * carry both balance and product_ids before CreateResultHelper wraps it in a VerifiedReceipt. The
 * receipt's token balance feeds the result audit text.
 */
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a request to purchase tokens using an IAP purchase receipt.
    /// </summary>
    class PurchaseTokensRequestHandler : ProxyRequestHandler
    {
        private const string RalteroPurchaseTokens = "purchaseTokens";

        private const string PaymentContextKey = "paymentContext";
        private const string InAppBillingVersionKey = "inAppBillingVersion";
        private const string BalanceKey = "balance";
        private const string ProductIdsKey = "product_ids";
        private const string GameKeywordKey = "game_keyword";

        #region Constructors

        public PurchaseTokensRequestHandler(IUserSession userSession, string paymentContext,
            IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword,
            AsyncResultHandler clientHandler) : base(userSession, RalteroPurchaseTokens, clientHandler)
        {
            this.AddParameter(PaymentContextKey, paymentContext);
            // Stored as an int, so reading this key with GetParameter<string> would throw.
            this.AddParameter(InAppBillingVersionKey, inAppBillingVersion);
            this.AddParameter(GameKeywordKey, gameKeyword);
            // Merged last without overwrite, so purchase fields named like the three keys above
            // are dropped.
            AddParameters(purchase);
        }

        #endregion

        #region Private Properties

        private string PaymentContext
        {
            // Falls back to an empty string if no payment context was stored.
            get { return GetParameter(PaymentContextKey, string.Empty); }
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            // Throwing here is the failure path: CreateResult catches it and returns an
            // InvalidResponse error naming the method.
            if (!pcr.Result.ContainsKey(BalanceKey))
            {
                throw new System.ArgumentException(string.Format("Expecting response/result to contain field '{0}'",
                    BalanceKey));
            }
            if (!pcr.Result.ContainsKey(ProductIdsKey))
            {
                throw new System.ArgumentException(string.Format("Expecting response/result to contain field '{0}'",
                    ProductIdsKey));
            }
            return new AsyncCallResult(new VerifiedReceipt(pcr.Result));
        }

        protected override string CreateResultAuditDescription (AsyncCallResult result)
        {
            var vr = result.GetResult<VerifiedReceipt>();
            return string.Format("User's new token balance = {0}", vr.TokenBalance.ToString());
        }

        public override string AuditDescription
        {
            get
            {
                // Reads UserSession.Username, so this handler expects a non-null session.
                return string.Format("Purchase Tokens: user={0}, paymentContext={1}", UserSession.Username,
                       PaymentContext);
            }
        }
    }
}
