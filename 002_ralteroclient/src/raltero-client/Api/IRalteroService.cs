/*
 * Narrower RALTERO calls for news, token offers, products and purchases, with results arriving
 * through the handler. Of these, only GetNewsFeed drops the IUserSession that its IProxyClient
 * counterpart takes.
 */
namespace Raltero.Api
{
	/// <summary>
	/// RALTERO service provider.
	/// </summary>
	public interface IRalteroService
	{
		void GetNewsFeed(Raltero.Utils.AsyncResultHandler clientHandler);
		void PurchaseTokens(IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, Raltero.Utils.AsyncResultHandler clientHandler);
		void GetTokenOffers(IUserSession userSession, Raltero.Utils.AsyncResultHandler clientHandler);
		void GetProduct(string productId, IUserSession userSession, Raltero.Utils.AsyncResultHandler clientHandler);
	}
}
