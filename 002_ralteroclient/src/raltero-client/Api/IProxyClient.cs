/*
 * Declares the client calls made to the proxy server at ProxyServerUrl. They cover login,
 * registration and account upgrades, token balances and purchases, configuration, cohorts, news
 * and announcements, cloud sync, generic REST calls, and reports. Every call but Logout takes an
 * AsyncResultHandler last and returns void, so outcomes arrive only through that handler. Most
 * calls take an IUserSession; login, registration, configuration, cohorts, layout content and the
 * install and launch reports take none.
 */
using System;
using System.Collections.Generic;

using Raltero.Utils;

namespace Raltero.Api
{
	public interface IProxyClient
	{
		string ProxyServerUrl { get; }
		/// <summary>
		/// Logout takes no handler, so a caller cannot learn when or whether it finished.
		/// </summary>
		void Logout(IUserSession userSession);
		void Login(string username, string password, AsyncResultHandler responseHandler);
		void Login(string username, string password, LoginOptions loginOptions, AsyncResultHandler responseHandler);
		/// <summary>
		/// This overload also carries oldUsername and oldPassword alongside the new credentials and
		/// LoginOptions; the shorter overloads omit them.
		/// </summary>
		void Login(string username, string password, string oldUsername, string oldPassword, LoginOptions loginOptions, AsyncResultHandler responseHandler);
		void LoginExternal(IExternalUserData externalUserData, ProxyContextType context, AsyncResultHandler responseHandler);
		void LoginExternal(IExternalUserData externalUserData, AsyncResultHandler responseHandler);
		void LoginExternalLink(string username, string password, IExternalUserData externalUserData, AsyncResultHandler responseHandler);
		void ResetPassword(string email, AsyncResultHandler responseHandler);
		/// <summary>
		/// Each shorter overload drops a parameter of the longest form, first the context and then
		/// the external user data, so RegisterUser(name, pass, email, handler) passes neither.
		/// </summary>
		void RegisterUser(string username, string password, string email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler);
		void RegisterUser(string username, string password, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler);
		void RegisterUser(string username, string password, string email, AsyncResultHandler clientHandler);
		/// <summary>
		/// Every upgrade takes the current IUserSession. The variants differ in adding an external
		/// link, naming a provider, or registering with an email and the old password.
		/// </summary>
		void UpgradeRalteroUserAccount(IUserSession userSession, string username, string password, AsyncResultHandler clientHandler);
		void UpgradeRalteroUserAccountWithExternalLink(IUserSession userSession, string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler);
		void UpgradeProviderUserAccount(IUserSession userSession, string provider, IExternalUserData externalUserData, AsyncResultHandler clientHandler);
		void UpgradeWithRegister(IUserSession userSession, string username, string password, string oldPassword, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler);
		void AdjustPlayerTokenBalance(IUserSession userSession, long adjustment, string gameKeyword, AsyncResultHandler clientHandler);
		void GetConfiguration(AsyncResultHandler clientHandler);
		void GetCohorts(string userName, AsyncResultHandler clientHandler);
		void GetNewsFeed(IUserSession userSession, AsyncResultHandler clientHandler);
		void SyncCloudData(IUserSession userSession, String key, string jsonPayload, CloudSyncAction action, AsyncResultHandler clientHandler);
		/// <summary>
		/// Each REST helper takes a method URL and the session. Only RestPut takes a raw string
		/// body and only RestPost a Dictionary of parameters, while RestGet and RestDelete take no
		/// body.
		/// </summary>
		void RestGet(IUserSession userSession, string restMethodUrl, AsyncResultHandler clientHandler);
		void RestPut(IUserSession userSession, string restMethodUrl, string putPayload, AsyncResultHandler clientHandler);
		void RestPost(IUserSession userSession, string restMethodUrl, Dictionary<String, System.Object> postparams, AsyncResultHandler clientHandler);
		void RestDelete(IUserSession userSession, string restMethodUrl, AsyncResultHandler clientHandler);
		void GetAnnouncements(IUserSession userSession, AsyncResultHandler clientHandler);
        void GetPromoStatus(IUserSession userSession, AsyncResultHandler clientHandler);
		void GetTokenBalance(IUserSession userSession, long localBalance, AsyncResultHandler clientHandler);
		void GetTokenOffers(IUserSession userSession, AsyncResultHandler clientHandler);
		void GetProduct(string productId, IUserSession userSession, AsyncResultHandler clientHandler);
		void PurchaseTokens(IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, AsyncResultHandler clientHandler);
		/// <summary>
		/// Price is a float with a separate currencyCode string, so an amount such as 0.99 is held
		/// in binary floating point and is not exact.
		/// </summary>
		void ReportPurchase(IUserSession userSession, string productId, float price, String currencyCode, string transactionId, string origin, String fullEventName, RalteroProductType productType, AsyncResultHandler clientHandler);
		/// <summary>
		/// extraData accepts a Dictionary&lt;string, object&gt; directly, because that type
		/// implements IEnumerable&lt;KeyValuePair&lt;string, object&gt;&gt;.
		/// </summary>
		void ReportInstall(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);
		void ReportLaunch(Version appVersion, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);
		void ReportError(IUserSession userSession, String message, Exception exception, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);
		void ReportAnalytic(IUserSession userSession, IEnumerable<KeyValuePair<string, object>> analyticData, AsyncResultHandler clientHandler);
		void ReportResume(IUserSession userSession, string reason, AsyncResultHandler clientHandler);
		void ReportRegistration(IUserSession userSession, string registrationKey, AsyncResultHandler clientHandler);
		void ReportEvent(IUserSession userSession, String category, String action, string campaignIdentifier, String label, IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler);
		void GetLayoutContent(string layoutType , AsyncResultHandler clientHandler);
	}
}
