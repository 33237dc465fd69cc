/*
 * Records a boost purchase under the Boost purchase type with no origin; quantity defaults to 1.
 */
namespace Raltero.Api
{
    public class BoostBundlePurchaseAnalytic : PurchaseAnalytic
    {
        public BoostBundlePurchaseAnalytic(string username, string itemName, float price, float ralteroPrice, string currencyType, string transactionId, int quantity = 1)
            : base(PurchaseEventTypes.Boost, username, itemName, price, ralteroPrice, currencyType, transactionId, null, quantity)
        {
        }
    }
}
