/*
 * Implements IProxyClient by forwarding every call to an inner IProxyClient that is built on first
 * use from the stored ClientContext through the overridable CreateProxyClient factory. The
 * ProxyClient property creates that inner client under a lock and rejects a null result or the
 * service itself. Many calls give the inner client a wrapper's CallbackProxy instead of the
 * caller's handler. If the forwarded call throws synchronously, they cancel that wrapper before
 * rethrowing. The other calls pass the caller's handler straight through, and GetTokenOffers alone
 * picks its wrapper type at run time from the game and modal state of RalteroApplication.
 */
using System;
using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;

namespace Raltero.Core.Services
{
    public class ProxyClientService : IProxyClient
    {
        /// <summary>
        /// Inner client that receives every forwarded call; it stays null until the ProxyClient
        /// getter first assigns it, and the getter only assigns it while it is null.
        /// </summary>
        private IProxyClient proxyClient;
        
        /// <summary>
        /// Only stores the context and does not build the inner client here, so a subclass's
        /// CreateProxyClient override runs on first use, after the subclass constructor has
        /// finished, rather than from inside this base constructor.
        /// </summary>
        public ProxyClientService(ClientContext clientContext)
        {
            Validation.CheckNotNull(clientContext, "clientContext");
            ClientContext = clientContext;
        }
        
        /// <summary>
        /// Factory hook for the inner client, called by the ProxyClient getter whenever the field
        /// is still null. An override may return another implementation, but a null result or this
        /// same instance makes the getter throw InvalidOperationException.
        /// </summary>
        protected virtual IProxyClient CreateProxyClient(ClientContext clientContext)
        {
            return new ProxyClient(clientContext);
        }
        
        /// <summary>
        /// Kept for CreateProxyClient and read directly by ProxyServerUrl; within this class it is
        /// set only in the constructor.
        /// </summary>
        private ClientContext ClientContext { get; set; }
        
        /// <summary>
        /// Lazily creates the inner client with double-checked locking: the unlocked null test
        /// keeps later reads lock-free, and the second test inside the lock stops two threads that
        /// both saw null from each creating a client.
        /// </summary>
        private IProxyClient ProxyClient
        {
            get
            {
                if (proxyClient == null)
                {
                    lock (this)
                    {
                        if (proxyClient == null)
                        {
                            // The result is stored in the field before it is checked, so a null
                            // result leaves the field null and the next access calls the factory
                            // again.
                            proxyClient = CreateProxyClient(ClientContext);
                            if (proxyClient == null)
                                throw new InvalidOperationException("CreateProxyClient resulted in a null reference");
                            // A factory that returned this service would make each forwarded call
                            // land back in this class, so that result is turned into an exception
                            // on this access.
                            if (proxyClient == this)
                                throw new InvalidOperationException("CreateProxyClient resulted in an obvious circular reference");
                        }
                    }
                }
                
                return proxyClient;
            }
        }

        /// <summary>
        /// Read straight from ClientContext, so asking for the URL does not create the inner
        /// client.
        /// </summary>
        public string ProxyServerUrl
        {
            get { return ClientContext.ProxyServerUrl; }
        }

        /// <summary>
        /// Forwarded with no callback and no wrapper; any exception from the inner client reaches
        /// the caller unchanged.
        /// </summary>
        public void Logout (IUserSession userSession)
        {
            ProxyClient.Logout (userSession);
        }

        /// <summary>
        /// Pattern shared by the wrapped methods below: the caller's handler goes inside an
        /// AsyncActivityWrapper and the inner client receives wrapper.CallbackProxy, so results
        /// reach the caller through the wrapper.
        /// </summary>
        public void Login (string username, string password, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.Login (username, password, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                // The callback handed out may never be invoked once the inner call has thrown, so
                // the wrapper is cancelled, and this happens before the exception leaves the
                // method.
                wrapper.Cancel ();
                // A bare throw rethrows the original exception with its stack trace, so callers
                // see the inner client's failure rather than a new exception from this layer.
                throw;
            }
        }
        
        /// <summary>
        /// Same wrap, cancel and rethrow steps as the two-argument Login; loginOptions is passed
        /// through untouched.
        /// </summary>
        public void Login (string username, string password, LoginOptions loginOptions, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.Login (username, password, loginOptions, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        /// <summary>
        /// Also carries the previous username and password to the inner client; the wrapper
        /// handling matches the other Login overloads.
        /// </summary>
        public void Login (string username, string password, string oldUsername, string oldPassword, LoginOptions loginOptions, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.Login (username, password, oldUsername, oldPassword, loginOptions, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        /// <summary>
        /// External-login variant with an explicit ProxyContextType; the overload below passes no
        /// context, so the inner client's own overload decides it.
        /// </summary>
        public void LoginExternal(IExternalUserData externalUserData, ProxyContextType context, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.LoginExternal(externalUserData, context, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }  
        }

        public void LoginExternal(IExternalUserData externalUserData, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.LoginExternal(externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }
        
        public void LoginExternalLink(string username, string password, IExternalUserData externalUserData, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.LoginExternalLink(username, password, externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        /// <summary>
        /// Wrapped like the logins; the email goes through unchanged, with no check of it at this
        /// layer.
        /// </summary>
        public void ResetPassword (string email, AsyncResultHandler responseHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (responseHandler);

            try
            {
                ProxyClient.ResetPassword (email, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        /// <summary>
        /// The three RegisterUser overloads differ only in whether a context and external user data
        /// are passed; each wraps clientHandler the same way.
        /// </summary>
        public void RegisterUser (string username, string password, string email, ProxyContextType context, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.RegisterUser (username, password, email, context, externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }
        
        public void RegisterUser (string username, string password, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.RegisterUser (username, password, email, externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }
        
        public void RegisterUser (string username, string password, string email, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.RegisterUser (username, password, email, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        /// <summary>
        /// The account-upgrade methods below all take an existing userSession and use the same
        /// wrap, cancel and rethrow steps.
        /// </summary>
        public void UpgradeRalteroUserAccount (IUserSession userSession, string username, string password, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.UpgradeRalteroUserAccount (userSession, username, password, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }
        
        public void UpgradeRalteroUserAccountWithExternalLink(IUserSession userSession, string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.UpgradeRalteroUserAccountWithExternalLink(userSession, username, password, externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }             
        }

        public void UpgradeProviderUserAccount (IUserSession userSession, string provider, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.UpgradeProviderUserAccount (userSession, provider, externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        public void UpgradeWithRegister (IUserSession userSession, string username, string password, string oldPassword, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);

            try
            {
                ProxyClient.UpgradeWithRegister (userSession, username, password, oldPassword, email, externalUserData, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

		/// <summary>
		/// From here down to GetAnnouncements the calls are pass-throughs: the caller's handler
		/// goes to the inner client with no wrapper, so nothing is cancelled on a synchronous
		/// exception.
		/// </summary>
		public void AdjustPlayerTokenBalance (IUserSession userSession, long adjustment, string gameKeyword, AsyncResultHandler clientHandler)
		{
			ProxyClient.AdjustPlayerTokenBalance (userSession, adjustment, gameKeyword, clientHandler);
		}
        
        public void GetConfiguration (AsyncResultHandler clientHandler)
        {
            ProxyClient.GetConfiguration (clientHandler);
        }
        
        public void GetCohorts (string userName, AsyncResultHandler clientHandler)
        {
            ProxyClient.GetCohorts(userName, clientHandler);
        }
        
        public void GetNewsFeed (IUserSession userSession, AsyncResultHandler clientHandler)
        {
            ProxyClient.GetNewsFeed (userSession, clientHandler);
        }
        
        /// <summary>
        /// jsonPayload and action are forwarded as given; this layer does not parse the payload.
        /// </summary>
        public void SyncCloudData(IUserSession userSession, string key, string jsonPayload, CloudSyncAction action, AsyncResultHandler clientHandler)
        {
            ProxyClient.SyncCloudData(userSession, key, jsonPayload, action, clientHandler);
        }        
        
        /// <summary>
        /// The REST helpers pass restmethodurl and any payload through unchanged; this layer
        /// neither builds nor checks the URL.
        /// </summary>
        public void RestGet(IUserSession userSession, string restmethodurl, AsyncResultHandler clientHandler)
        {
            ProxyClient.RestGet(userSession, restmethodurl, clientHandler);
        }
        
        public void RestPut(IUserSession userSession, string restmethodurl, string putpayload, AsyncResultHandler clientHandler)
        {
            ProxyClient.RestPut(userSession, restmethodurl, putpayload, clientHandler);
        }
        
        public void RestPost(IUserSession userSession, string restmethodurl, System.Collections.Generic.Dictionary<string, object> postparams, AsyncResultHandler clientHandler)
        {
            ProxyClient.RestPost(userSession, restmethodurl, postparams, clientHandler);
        }
        
        public void RestDelete(IUserSession userSession, string restmethodurl, AsyncResultHandler clientHandler)
        {
            ProxyClient.RestDelete(userSession, restmethodurl, clientHandler);
        }
        
        /// <summary>
        /// Announcements and promo status return to the wrapped pattern, using AsyncActivityWrapper
        /// as the logins do.
        /// </summary>
        public void GetAnnouncements (IUserSession userSession, Raltero.Utils.AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);
            
            try
            {
                ProxyClient.GetAnnouncements (userSession, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }

        public void GetPromoStatus (IUserSession userSession, AsyncResultHandler clientHandler)
        {
            AsyncActivityWrapper wrapper = new AsyncActivityWrapper (clientHandler);
            
            try
            {
                ProxyClient.GetPromoStatus (userSession, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                wrapper.Cancel ();
                throw;
            }
        }      
        
        public void GetTokenOffers (IUserSession userSession, AsyncResultHandler clientHandler)
        {
            // Declared as AsyncResultHandlerProxy so that either wrapper kind chosen below can be
            // stored here; both expose the CallbackProxy and Cancel members used afterwards.
            AsyncResultHandlerProxy wrapper;
            
            IGameService gameService = RalteroApplication.Instance.GetService<IGameService>();
            // The plain AsyncResultHandlerProxy is used only when a game service exists, it has an
            // active game, and the application is not modal. For example, with no active game, or
            // with a game active while IsModal is true, the AsyncActivityWrapper branch runs
            // instead.
            if (gameService != null && gameService.ActiveGame != null && !RalteroApplication.Instance.IsModal)
            {
                wrapper = new AsyncResultHandlerProxy (clientHandler);
            }
            else
            {
                wrapper = new AsyncActivityWrapper (clientHandler);
            }
            
            try
            {
                ProxyClient.GetTokenOffers (userSession, wrapper.CallbackProxy);
            }
            catch (Exception)
            {
                // Whichever wrapper kind was chosen is cancelled on a synchronous failure, as in
                // the other wrapped methods.
                wrapper.Cancel ();
                throw;
            }
        }

		/// <summary>
		/// The remaining product, purchase and reporting calls are pass-throughs again, handing
		/// clientHandler straight to the inner client.
		/// </summary>
		public void GetProduct (string productId, IUserSession userSession, AsyncResultHandler clientHandler)
		{
			ProxyClient.GetProduct (productId, userSession, clientHandler);
		}

		public void GetTokenBalance (IUserSession userSession, long localBalance, AsyncResultHandler clientHandler)
		{
			ProxyClient.GetTokenBalance (userSession, localBalance, clientHandler);
		}

        /// <summary>
        /// inAppBillingVersion and gameKeyword are forwarded as given; the purchase object is not
        /// examined at this layer.
        /// </summary>
        public void PurchaseTokens (IUserSession userSession, string paymentContext, IPlatformPurchase purchase, int inAppBillingVersion, string gameKeyword, AsyncResultHandler clientHandler)
        {
			ProxyClient.PurchaseTokens (userSession, paymentContext, purchase, inAppBillingVersion, gameKeyword, clientHandler);
        }

		public void ReportPurchase (IUserSession userSession, string productId, float price, string currencyCode, string transactionId, string origin, string fullEventName, RalteroProductType productType, AsyncResultHandler clientHandler)
		{
			ProxyClient.ReportPurchase (userSession, productId, price, currencyCode, transactionId, origin, fullEventName, productType, clientHandler);
		}

		/// <summary>
		/// extraData is not enumerated here, so a lazily built sequence is evaluated only when the
		/// inner client reads it.
		/// </summary>
		public void ReportLaunch (System.Version appVersion, System.Collections.Generic.IEnumerable< System.Collections.Generic.KeyValuePair<string, object> > extraData, AsyncResultHandler clientHandler)
        {
	    	ProxyClient.ReportLaunch (appVersion, extraData, clientHandler);
        }

		public void ReportInstall (System.Version appVersion, System.Collections.Generic.IEnumerable< System.Collections.Generic.KeyValuePair<string, object> > extraData, AsyncResultHandler clientHandler)
        {
	    	ProxyClient.ReportInstall (appVersion, extraData, clientHandler);
        }
        
		public void ReportResume (IUserSession userSession, string reason, AsyncResultHandler clientHandler)
		{
	    	ProxyClient.ReportResume (userSession, reason, clientHandler);
		}

        public void ReportRegistration (IUserSession userSession, string registrationKey, AsyncResultHandler clientHandler)
        {
	    	ProxyClient.ReportRegistration (userSession, registrationKey, clientHandler);
        }
        
		/// <summary>
		/// The exception object is forwarded as data; this layer neither logs nor rethrows it.
		/// </summary>
		public void ReportError (IUserSession userSession, string message, Exception exception, System.Collections.Generic.IEnumerable < System.Collections.Generic.KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
		{
			ProxyClient.ReportError (userSession, message, exception, extraData, clientHandler);
		}
		
		public void ReportAnalytic (IUserSession userSession, System.Collections.Generic.IEnumerable < System.Collections.Generic.KeyValuePair<string, object>> analyticData, AsyncResultHandler clientHandler)
		{
			ProxyClient.ReportAnalytic (userSession, analyticData, clientHandler);
		}

		public void ReportEvent (IUserSession userSession, string category, string action, string campaignIdentifier, string label, System.Collections.Generic.IEnumerable< System.Collections.Generic.KeyValuePair<string, object> > extraData, AsyncResultHandler clientHandler)
        {
			ProxyClient.ReportEvent (userSession, category, action, campaignIdentifier, label, extraData, clientHandler);
        }
        
        /// <summary>
        /// layoutType is passed as-is; as with any forwarded call, the first one made on a new
        /// service is what triggers creation of the inner client.
        /// </summary>
        public void GetLayoutContent (string layoutType, AsyncResultHandler clientHandler)
        {
            ProxyClient.GetLayoutContent (layoutType, clientHandler);
        }
    }
}
