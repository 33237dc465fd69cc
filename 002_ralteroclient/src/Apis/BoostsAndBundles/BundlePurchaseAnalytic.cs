/*
 * Records a bundle purchase under the Bundle purchase type, with an optional origin and a quantity
 * that defaults to 1.
 */
namespace Raltero.Api
{
    public class BundlePurchaseAnalytic : PurchaseAnalytic
    {
        public BundlePurchaseAnalytic(string username, string bundleId, float price, float ralteroPrice, string currencyCode, string transactionId, string origin = null, int quantity = 1)
            : base(PurchaseEventTypes.Bundle, username, bundleId, price, ralteroPrice, currencyCode, transactionId, origin, quantity)
        {
        }

        /// <summary>
        /// Same as the first constructor, but lets the caller choose the verb; the first
        /// constructor leaves the verb to the base class.
        /// </summary>
        public BundlePurchaseAnalytic(AnalyticEventVerb eventVerb, string username, string bundleId, float price, float ralteroPrice, string currencyCode, string transactionId, string origin = null, int quantity = 1)
            : base(PurchaseEventTypes.Bundle, eventVerb, username, bundleId, price, ralteroPrice, currencyCode, transactionId, origin, quantity)
        {
        }

	}
}
