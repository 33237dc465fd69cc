using Raltero.Utils;

namespace Raltero.Api
{
	public interface IPlatformStore
	{
		/// <summary>
		/// Gets the ios in-app billing version.
		/// </summary>
		int BillingVersion { get; }
	
		/// <summary>
		/// Gets the payment context.
		/// </summary>
		string PaymentContext { get; }
	
		void GetProducts(string[] productIds);

		void PurchaseProduct(string productId);

		void CompletePurchase(IPlatformPurchase transaction);

		/// <summary>
		/// Opens the iOS app store to prompt your
		/// to rate your game - for ios development only.
		/// </summary>
		void OpenRatingPage();

		IStoreHelper StoreHelper {get; set;}
	}
}
