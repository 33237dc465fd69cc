/*
 * Turns each public API call into a request-handler object and posts it as a signed form to the
 * proxy server named by ClientContext. A public method checks its arguments, then PostProxyRequest
 * audits the start and wraps any synchronous failure. PostRequest serializes the handler's game
 * and proxy payloads into form fields, signs them with the context secret, and starts a coroutine
 * on the "proxyClient" manager that the constructor registered. WaitForResponse waits on a WWW
 * post, wraps the bytes or the error in a ProxyClientResponse, and passes it to
 * CallResponseHandlers, which builds the result and calls the caller's handler.
 * ProxyClientException carries an integer error code through this cycle, and ProxyClientHelpers
 * maps ProxyContextType values to context strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using MiniJSON;
using UnityEngine;

namespace Raltero.Network
{
	/// <summary>
	/// Holds no per-request state; everything a request needs travels inside its
	/// ProxyRequestHandler, so several requests can be in flight as separate coroutines sharing
	/// only ClientContext and the audit helper.
	/// </summary>
	public class ProxyClient : IProxyClient
	{
		/// <summary>
		/// Verb for the debug audit of the full outgoing string: payloads and signature as built in
		/// PostRequest.
		/// </summary>
		public static readonly AnalyticEventVerb RawRequestVerb = new AnalyticEventVerb("RawRequest");
		/// <summary>
		/// Verb for the debug audit of the raw reply text, logged before any result is built from
		/// it.
		/// </summary>
		public static readonly AnalyticEventVerb RawResponseVerb = new AnalyticEventVerb("RawResponse");
		/// <summary>
		/// Verb used when the caller's own AsyncResultHandler throws; such exceptions are audited
		/// and swallowed so they never reach the coroutine.
		/// </summary>
		public static readonly AnalyticEventVerb ClientErrorVerb = new AnalyticEventVerb("ClientError");
		
		/// <summary>
		/// Length bounds handed to Validation.CheckString; which bound applies differs per method,
		/// e.g. Login bounds usernames by MaxUserNameLength while RegisterUser passes no bound for
		/// its username.
		/// </summary>
		private const int MaxEmailLength = 256;
		private const int MaxUserNameLength = 32;
		private const int MaxRegisterUsernameLength = 15;
		private const int MaxPasswordLength = 256;

		public ClientContext ClientContext { get; private set; }
		
		private AuditHelper auditHelper;
		
		/// <summary>
		/// Creates the AuditHelper on first use, passing this client to it, and reuses that one
		/// instance for every later audit call.
		/// </summary>
		private AuditHelper AuditHelper
		{
			get
			{
				if (auditHelper == null)
				{
					auditHelper = new AuditHelper(this);
				}
				
				return auditHelper;
			}
		}
		
		/// <summary>
		/// RalteroApplication.Instance must already provide an ICoroutineService here. The manager
		/// name "proxyClient" registered now is the same name PostRequest uses to start each
		/// response coroutine, so the two strings must stay equal.
		/// </summary>
		public ProxyClient(ClientContext clientContext)
		{
			Validation.CheckNotNull(clientContext, "clientContext");
			
			ClientContext = clientContext;

            var svc = RalteroApplication.Instance.GetService<ICoroutineService>();
            svc.AddManager("proxyClient");
		}
		
		/// <summary>
		/// Builds and sends one request; returns as soon as the coroutine is started, and the
		/// outcome arrives later through the handler's ClientHandler.
		/// </summary>
		void PostRequest(ProxyRequestHandler proxyRequest)
		{
			//Create payloads for the proxy request and the game request
			var gameRequest = proxyRequest.GetGameRequest();
			// The proxy payload takes the client context so it can carry context-wide data; its
			// "timestamp" entry is read again below as part of the signing key material.
			var proxyPayload = proxyRequest.GetProxyRequest(ClientContext);
			
			//Create the form data for the request
			var form = new WWWForm();
			
			//Define method to insert the post data
			var requestString = new StringBuilder();
			
			//Check if game request has contents,
			//If so add it to the forum and build the request string
			if (gameRequest != null)
			{
				string payload = Json.Serialize(gameRequest);
				// requestString mirrors the form fields as "name=value&" pairs and is both hashed
				// and audited. With both payloads present it reads
				// game_request={...}&raltero_request={...}&, and that order is the order hashed,
				// so reordering these blocks changes every signature.
				requestString.AppendFormat("game_request={0}&", payload);
				form.AddField("game_request", payload);
			}
			
			//Check if the proxy request is good to go,
			//If so add it to the forum and build the request string
			if (proxyPayload != null)
			{
				string payload = Json.Serialize(proxyPayload);
				// Same pattern as the game payload; the trailing "&" stays in the hashed string
				// even when this is the last field.
				requestString.AppendFormat("raltero_request={0}&", payload);
				form.AddField("raltero_request", payload);
			}
			
			//Create a signed request hash, this is very important to avoid tampering
			StringBuilder sb = new StringBuilder();
			// sb collects the key material: secret key, then the session id when there is one,
			// then the payload timestamp. The timestamp makes the material differ per request even
			// for identical payloads.
			sb.Append(ClientContext.SecretKey);
			if (proxyRequest.SessionId != null)
			{
				sb.Append(proxyRequest.SessionId);
			}
			// After this, requestString plus the key material is MD5-hashed and hex-encoded, and
			// that hex digest is passed with the key material to CryptoUtility.HMACUsingSHA256;
			// the resulting string is sent as the "signature" field.
			sb.Append(proxyPayload["timestamp"]);
			
			//create MD5 of the /raltero parameter, 
			//We need to compute the hash of the request
			//We will use the resulting hex string as the let half of the signed request
			byte[] firstResult = CryptoUtility.ComputeMd5Hash(requestString.ToString() + sb.ToString());
			
			//Convert md5hash to a hex string
			string hexHash = CryptoUtility.ByteArrayToHexString(firstResult);
			
			//Compute a SHA256 HMAC of the secret key and the actual users encrypted session key
			var signedRequest = CryptoUtility.HMACUsingSHA256(sb.ToString(), hexHash, false);
			
			//add the signature to the form request
			form.AddField("signature", signedRequest);
			// Added only after hashing, so the signature is not part of its own input, but it is
			// included in the audited string.
			requestString.AppendFormat("signature={0}", signedRequest);
			
			//send request details to analytic handler
			AuditHelper.AuditDebug(proxyRequest.AuditAction, RawRequestVerb, requestString.ToString());

			//Start coroutine in Unity to get a response from the proxy
			var svc = RalteroApplication.Instance.GetService<ICoroutineService>();
            // The coroutine label includes the handler's AuditAction so running requests can be
            // told apart in the coroutine service.
            svc.StartCoroutine("proxyClient", string.Format("Proxy Request: {0}", proxyRequest.AuditAction), WaitForResponse(ClientContext.ProxyServerUrl, form, proxyRequest));
		}
		
		/// <summary>
		/// Virtual so a subclass can replace the transport. Headers come from in_headers when
		/// given, otherwise from the form; a User-Agent from the platform info is then set on
		/// whichever dictionary was chosen, creating one if both were null.
		/// </summary>
		protected virtual IEnumerator WaitForResponse(string proxyServerUrl, WWWForm form, ProxyRequestHandler proxyRequestHandler, Dictionary<string, string> in_headers = null)
		{
			// Build functor for response handler.
			string userAgent = RalteroApplication.Instance.PlatformInfo.UserAgentHTTPHeader;
			Dictionary<string, string> headers = in_headers == null ? form.headers : in_headers;
			if( userAgent != null )
			{
				if( headers == null )
				{
					headers = new Dictionary<string, string>();
				}
				headers["User-Agent"] = userAgent;
			}
			// The using block disposes the WWW only after the response has been handled, because
			// the handlers below still read its bytes and error.
			using( WWW www = new WWW( proxyServerUrl, form.data, headers ) )
			{
				// Wait for response
				yield return www;

				// Handle error
				ProxyClientResponse pcr = www.error == null ?
                    new ProxyClientResponse(www.bytes) : new ProxyClientResponse(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.NoResponse, www.error));
				
				// Only a response that produced a result refreshes the session's LastRequestTime,
				// stored in UTC; a transport error leaves it unchanged.
				if (pcr.HasResult && proxyRequestHandler.UserSession != null)
				{
					proxyRequestHandler.UserSession.LastRequestTime = DateTime.UtcNow;
				}

				// Log response
				AuditHelper.AuditDebug(proxyRequestHandler.AuditAction, RawResponseVerb, pcr.RawResponse);
				
				// Called while still inside the coroutine, so handler callbacks run on the
				// coroutine service's schedule and not on the caller's stack.
				CallResponseHandlers(proxyRequestHandler, pcr);
			}

		}
		
		/// <summary>
		/// Guarantees the caller's handler gets exactly one result when a handler is set: if
		/// building the result throws, the exception becomes an InternalError result instead of
		/// ending the coroutine.
		/// </summary>
		private void CallResponseHandlers(ProxyRequestHandler proxyRequestHandler, ProxyClientResponse pcr)
		{
			AsyncCallResult ar = null;
			try
			{
				ar = GenericProxyResponseHandler(proxyRequestHandler, pcr);
			}
			catch (Exception e)
			{
				ar = new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InternalError, "Unexpected internal error: " + e.Message, e));
			}
			if (proxyRequestHandler.ClientHandler != null)
			{
				try
				{
					// The second argument is always passed as null here.
					proxyRequestHandler.ClientHandler(ar, null);
				}
				catch (Exception e)
				{
					// Exceptions from caller code are audited under ClientErrorVerb and not
					// rethrown, so one faulty callback cannot stop the coroutine's cleanup.
					AuditHelper.Audit(proxyRequestHandler.AuditAction, ClientErrorVerb, e);
				}
			}
		}
		
		/// <summary>
		/// Lets the request-specific handler turn the raw response into an AsyncCallResult and then
		/// audits the outcome. Successes use the handler's own severity and message; failures are
		/// always audited at Error level with the exception.
		/// </summary>
		private AsyncCallResult GenericProxyResponseHandler(ProxyRequestHandler proxyRequestHandler, ProxyClientResponse pcr)
		{
			string resultMessage;
			var result = proxyRequestHandler.CreateResult(pcr, out resultMessage);
			
			//log analytics
			if (result.HasResult)
			{
				AuditHelper.Audit(proxyRequestHandler.AuditSeverity, proxyRequestHandler.AuditAction, AnalyticEventVerb.Success, resultMessage);
			}
			else
				AuditHelper.Audit(AuditSeverity.Error, proxyRequestHandler.AuditAction, AnalyticEventVerb.Failed, result.Exception);
			
			return result;
		}
		
		/// <summary>
		/// Wraps only the synchronous sending stage. Anything thrown while building or signing is
		/// audited with the full exception text and rethrown as a ProxyClientException: an existing
		/// one is rethrown as is, any other is wrapped as InternalError with the original as inner
		/// exception. Failures after the coroutine starts go to the callback instead.
		/// </summary>
		private void PostProxyRequest(ProxyRequestHandler proxyRequestHandler)
		{
			try
			{
				AuditHelper.Audit(proxyRequestHandler.AuditSeverity, proxyRequestHandler.AuditAction, AnalyticEventVerb.Start, proxyRequestHandler.AuditDescription);
				PostRequest(proxyRequestHandler);
			}
			catch (Exception e)
			{
				AuditHelper.Audit(AuditSeverity.Error, proxyRequestHandler.AuditAction, AnalyticEventVerb.Error, string.Format("Proxy Client API Error: {0}", e));
				if (e is ProxyClientException)
					throw;
				else
					throw new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InternalError, "Unexpected internal error: " + e.Message, e);
			}
		}

        /// <summary>
        /// Read-through to the context, so it reflects the context's current value on each read.
        /// </summary>
        public string ProxyServerUrl
        {
            get { return ClientContext.ProxyServerUrl; }
        }

        //This login method expects the following parameters
        //username we want to log in as
        //password for that user
        //optional options for login
        public void Login(string username, string password, LoginOptions options, AsyncResultHandler clientHandler)
		{
			// The handler is checked first so a call without a callback fails before any request
			// is built or audited.
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckString(username, "username", MaxUserNameLength);
			Validation.CheckString(password, "password");
			PostProxyRequest(new AccountLoginRequestHandler(username, password, options, clientHandler));
		}
		
		/// <summary>
		/// Takes a second pair of credentials, checked under the same rules as the first pair, and
		/// hands both pairs to the login handler.
		/// </summary>
		public void Login(string username, string password, string oldUsername, string oldPassword, LoginOptions options, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(clientHandler, "clientHandler"); 
			Validation.CheckString(username, "username", MaxUserNameLength);
			Validation.CheckString(password, "password");
			Validation.CheckString(oldUsername, "oldUsername", MaxUserNameLength);
			Validation.CheckString(oldPassword, "oldPassword");
			
			PostProxyRequest(new AccountLoginRequestHandler(username, password, oldUsername, oldPassword, options, clientHandler));
		}
		
		public void Login(string username, string password, AsyncResultHandler clientHandler)
		{
			// The password is bounded by MaxPasswordLength here before delegating; the delegated
			// overload checks it again without that bound.
			Validation.CheckString(password, "password", MaxPasswordLength);
			Login(username, password, LoginOptions.None, clientHandler);
		}
		
		//This login method is used for users using a third part provider to do their user management
		//for example google or facebook
		public void LoginExternal(IExternalUserData externalUserData, ProxyContextType loginContext, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(externalUserData, "externalUserData");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new AccountLoginExternalRequestHandler(externalUserData, loginContext, clientHandler));
		}
		/// <summary>
		/// Same as the three-argument form with the Raltero login context.
		/// </summary>
		public void LoginExternal(IExternalUserData externalUserData, AsyncResultHandler clientHandler)
		{
			LoginExternal(externalUserData, ProxyContextType.Raltero, clientHandler);
		}
		/// <summary>
		/// Combines a username and password login with external user data in a single request
		/// handler.
		/// </summary>
		public void LoginExternalLink(string username, string password, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckString(username, "userName", MaxUserNameLength);
			Validation.CheckString(password, "password");
			Validation.CheckNotNull(externalUserData, "externalUserData");
			PostProxyRequest(new AccountLoginExternalLinkRequestHandler(username, password, externalUserData, clientHandler));
		}
		//This methods logs out a user, you pass it the user session
		public void Logout(IUserSession userSession)
		{
			// Takes no callback, and only the session is checked before the logout request is
			// posted.
			Validation.CheckNotNull(userSession, "userSession");
			PostProxyRequest(new AccountLogoutRequestHandler(userSession));
		}
		
		//This method sends a forgot password request to the proxy
		public void ResetPassword(string email, AsyncResultHandler clientHandler)
		{
			// The email is bounded by MaxEmailLength; the callback is checked after it.
			Validation.CheckString(email, "email", MaxEmailLength);
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ForgotPasswordRequestHandler(email, clientHandler));
		}
		
		//This method registers a new user with the proxy system
		//It takes as its parameters, a username, password, email, login context, and clientHadnler
		//if your game does not need to specify a login context we have provided a method overload that will
		//default to the 'raltero' login context.
		//The externalUserData is optional and may be passed as null.
		//The login context should only be provided for games who are transfering users from one proxy system to another.
		public void RegisterUser(string username, 
		                         string password, 
		                         string email, 
		                         ProxyContextType context, 
		                         IExternalUserData externalUserData,
		                         AsyncResultHandler clientHandler)
		{
			// Username is checked without a length bound, unlike the login methods, while password
			// and email get their maximum lengths.
			Validation.CheckString(username, "username");
			Validation.CheckString(password, "password", MaxPasswordLength);
			Validation.CheckString(email, "email", MaxEmailLength);
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			PostProxyRequest(new RegisterUserRequestHandler(username, password, email, context, externalUserData, clientHandler));
		}
		
		public void RegisterUser(string username, string password, string email, IExternalUserData externalUserData, AsyncResultHandler clientHandler)
		{
			// Keeps the external data but fixes the context to Raltero.
			RegisterUser(username, password, email, ProxyContextType.Raltero, externalUserData, clientHandler);
		}
		
		//Overload that defaults to the raltero login context
		public void RegisterUser(string username, string password, string email, AsyncResultHandler clientHandler)
		{
			// Passes null external data, which the full overload accepts since it does not check
			// that argument.
			RegisterUser(username, password, email, ProxyContextType.Raltero, null, clientHandler);
		}
		
		//This method currently is set to upgrade a RALTERO user account to a new user account
		public void UpgradeRalteroUserAccount(IUserSession userSession, 
		                                  string username, 
		                                  string password, 
		                                  AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckString(username, "userName", MaxUserNameLength);
			Validation.CheckString(password, "password");

			// The session, new username and password travel together in the upgrade handler; the
			// username is bounded by MaxUserNameLength as in Login.
			PostProxyRequest(new UpgradeRalteroUserAccount(userSession, username, password, clientHandler));
		}

		public void UpgradeRalteroUserAccountWithExternalLink(IUserSession userSession,
		                                                  string username,
		                                                  string password,
		                                                  IExternalUserData externalUserData,
		                                                  AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(externalUserData, "externalUserData");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckString(username, "username", MaxUserNameLength);
			Validation.CheckString(password, "password");

			// Same checks as the plain upgrade plus non-null external data, bundled into the
			// link-provider handler.
			PostProxyRequest(new UpgradeRalteroUserAccountLinkProvider(userSession, username, password, externalUserData, clientHandler));
		}
		
		public void UpgradeProviderUserAccount(IUserSession userSession, 
		                                       string provider, 
		                                       IExternalUserData externalUserData, 
		                                       AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckString(provider, "provider");
			Validation.CheckNotNull(externalUserData, "externalUserData");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			// The provider name must pass CheckString; the handler receives it unchanged together
			// with the external data.
			PostProxyRequest(new UpgradeWithProviderLoginRequestHandler(userSession, provider, externalUserData, clientHandler));
			
		}
		
		public void UpgradeWithRegister(IUserSession userSession, 
		                                string username, 
		                                string password, 
		                                string oldPassword, 
		                                string email, 
		                                IExternalUserData externalUserData, 
		                                AsyncResultHandler clientHandler)
		{
			// Requires both the new password, bounded by MaxPasswordLength, and the old password;
			// the external data is passed through unchecked.
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckString(username, "username");
			Validation.CheckString(password, "password", MaxPasswordLength);
			Validation.CheckString(oldPassword, "oldPassword");
			Validation.CheckString(email, "email", MaxEmailLength);
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			PostProxyRequest(new UpgradeRegisterUserRequestHandler(userSession, 
			                                                       username, 
			                                                       password, 
			                                                       oldPassword, 
			                                                       email, 
			                                                       externalUserData,
			                                                       clientHandler));
		}
		
		/// <summary>
		/// The adjustment is a signed long passed through unchanged, so one method serves both
		/// credits and debits.
		/// </summary>
		public void AdjustPlayerTokenBalance(IUserSession userSession, 
		                                     long adjustment, 
		                                     string gameKeyword, 
		                                     AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckString(gameKeyword, "gameKeyword");
			PostProxyRequest(new AdjustTokenBalanceRequestHandler(userSession, adjustment, gameKeyword, clientHandler));
		}
		
		/// <summary>
		/// The caller's local balance travels with the request inside the handler.
		/// </summary>
		public void GetTokenBalance(IUserSession userSession, long localBalance, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new GetTokenBalanceRequestHandler(userSession, localBalance, clientHandler));
		}
		
		/// <summary>
		/// Takes no arguments beyond the callback and performs no checks before posting.
		/// </summary>
		public void GetConfiguration(AsyncResultHandler clientHandler)
		{
			PostProxyRequest(new GetConfigurationRequestHandler(clientHandler));
		}

		public void GetCohorts(string userName, AsyncResultHandler clientHandler)
		{
			// The user name is passed to the handler without any check.
			PostProxyRequest(new GetCohortsRequestHandler(userName, clientHandler));
		}
		
		public void GetNewsFeed(IUserSession userSession, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(clientHandler, "clientHandler");
			// Only the callback is checked; the session is passed on as given.
			PostProxyRequest(new GetRalteroNewsfeedRequestHandler(userSession, clientHandler));
		}
		
		/// <summary>
		/// Key and payload must be non-null; the payload is handed on as a string, and action
		/// selects the sync operation inside the handler.
		/// </summary>
		public void SyncCloudData(IUserSession userSession, string key, string jsonPayload, 
		                          CloudSyncAction action, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckNotNull(jsonPayload, "jsonPayload");
			Validation.CheckNotNull(key, "key");
			
			PostProxyRequest(new SyncCloudDataRequestHandler(userSession, key, jsonPayload, action, clientHandler));
		}
		
		public void GetAnnouncements(IUserSession userSession, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new GetAnnouncementsRequestHandler(userSession, clientHandler));
		}

		public void GetPromoStatus(IUserSession userSession, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			PostProxyRequest(new GetRalteroPromoStatusRequestHandler(userSession, clientHandler));
		}
		
		/// <summary>
		/// The layout type must pass CheckString; the callback is not checked here.
		/// </summary>
		public void GetLayoutContent(string type, AsyncResultHandler clientHandler)
		{
			Validation.CheckString(type, "type");

			PostProxyRequest(new GetLayoutContentRequestHandler(type, clientHandler));
		}
		
		public void GetTokenOffers(IUserSession userSession, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			PostProxyRequest(new GetTokenOffersRequestHandler(userSession, clientHandler));
		}
		
		/// <summary>
		/// Product id, session and callback must all be non-null before the product request is
		/// built.
		/// </summary>
		public void GetProduct(string productId, IUserSession userSession, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(productId, "productId");
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			PostProxyRequest(new GetProductRequestHandler(productId, userSession, clientHandler));
		}
		
		/// <summary>
		/// Everything the purchase handler needs, including the billing version and game keyword,
		/// is forwarded unchanged after the checks.
		/// </summary>
		public void PurchaseTokens(IUserSession userSession, 
		                           string paymentContext, 
		                           IPlatformPurchase purchase, 
		                           int inAppBillingVersion, 
		                           string gameKeyword, 
		                           AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(paymentContext, "paymentContext");
			Validation.CheckNotNull(purchase, "purchase");
			Validation.CheckNotNull(inAppBillingVersion, "inAppBillingVersion");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			
			PostProxyRequest(new PurchaseTokensRequestHandler(userSession, 
			                                                  paymentContext, 
			                                                  purchase, 
			                                                  inAppBillingVersion, 
			                                                  gameKeyword, 
			                                                  clientHandler));
		}
		
		//Traditional REST Call
		public void RestGet(IUserSession userSession, string restmethodurl, AsyncResultHandler clientHandler)
		{
			// GET and DELETE send no parameters, so null is passed as postparams.
			RestPassThrough(userSession, restmethodurl, RestPassThroughRequestHandler.RESTAction.GET, null, clientHandler);
		}

		public void RestPut(IUserSession userSession, string restmethodurl, string putpayload, AsyncResultHandler clientHandler)
		{
			// The PUT body is wrapped in a dictionary under the key "putpayload" so it can travel
			// through the same postparams parameter that RestPost uses.
			Dictionary<string, object> dummyplaceholder = new Dictionary<string, object>();
			dummyplaceholder.Add("putpayload", putpayload);
			
			RestPassThrough(userSession, restmethodurl, RestPassThroughRequestHandler.RESTAction.PUT, dummyplaceholder, clientHandler);
		}

		public void RestPost(IUserSession userSession, string restmethodurl, Dictionary<string, object> postparams, AsyncResultHandler clientHandler)
		{
			RestPassThrough(userSession, restmethodurl, RestPassThroughRequestHandler.RESTAction.POST, postparams, clientHandler);
		}

		public void RestDelete(IUserSession userSession, string restmethodurl, AsyncResultHandler clientHandler)
		{
			RestPassThrough(userSession, restmethodurl, RestPassThroughRequestHandler.RESTAction.DELETE, null, clientHandler);
		}
	
		/// <summary>
		/// All four REST verbs funnel here, so the session, callback and URL checks apply to each;
		/// the handler receives the verb as an enum.
		/// </summary>
		private void RestPassThrough(IUserSession userSession, 
		                             string restmethodurl, 
		                             RestPassThroughRequestHandler.RESTAction action,
		                             Dictionary<string, object> postparams, AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckNotNull(restmethodurl, "restmethodurl");
			
			
			PostProxyRequest(new RestPassThroughRequestHandler(userSession, restmethodurl, action, postparams, clientHandler));
		}

		public void ReportPurchase(IUserSession userSession, string productId, float price, 
		                           string currencyCode, string transactionId, string origin, 
		                           string fullEventName, RalteroProductType productType, AsyncResultHandler clientHandler)
		{
			// Product id and currency code are checked, the price must pass CheckPositive, and the
			// session is passed on as given.
			Validation.CheckString(productId, "productId");
			Validation.CheckNotEmpty(currencyCode, "currencyCode");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			Validation.CheckPositive(price, "price");
			Validation.CheckNotNull(productType, "productType");
			PostProxyRequest(new ReportPurchaseRequestHandler(userSession, productId, price, currencyCode, transactionId, origin, fullEventName, productType, clientHandler));
		}
		
		public void ReportInstall(Version appVersion, 
		                          IEnumerable<KeyValuePair<string, object>> extraData, 
		                          AsyncResultHandler clientHandler)
		{
			// Install and launch reports take no session; the app version is required and
			// extraData is passed on as given.
			Validation.CheckNotNull(appVersion, "appVersion");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ReportInstallRequestHandler(appVersion, extraData, clientHandler));
		}
		
		public void ReportLaunch(Version appVersion, 
		                         IEnumerable<KeyValuePair<string, object>> extraData, 
		                         AsyncResultHandler clientHandler)
		{
			Validation.CheckNotNull(appVersion, "appVersion");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ReportLaunchRequestHandler(appVersion, extraData, clientHandler));
		}

		/// <summary>
		/// The reason string must pass CheckString; the session is passed on as given.
		/// </summary>
		public void ReportResume(IUserSession userSession, string reason, AsyncResultHandler clientHandler)
		{
			Validation.CheckString(reason, "reason");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ReportResumeRequestHandler(userSession, reason, clientHandler));
		}
		
		public void ReportRegistration(IUserSession userSession, string registrationKey, AsyncResultHandler clientHandler)
		{
			Validation.CheckString(registrationKey, "registrationKey");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ReportRegistrationRequestHandler(userSession, registrationKey, clientHandler));
		}
		
		public void ReportError(IUserSession userSession, string message, Exception exception, 
		                        IEnumerable<KeyValuePair<string, object>> extraData, AsyncResultHandler clientHandler)
		{
			// The message must pass CheckString; the exception and extra data go to the handler as
			// given.
			Validation.CheckString(message, "message");
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ReportErrorRequestHandler(userSession, message, exception, extraData, clientHandler));
		}
		
		public void ReportAnalytic(IUserSession userSession, 
		                           IEnumerable<KeyValuePair<string, object>> analyticData, 
		                           AsyncResultHandler clientHandler)
		{
			// Only the callback is checked; the analytic pairs are forwarded as given.
			Validation.CheckNotNull(clientHandler, "clientHandler");
			PostProxyRequest(new ReportAnalyticRequestHandler(userSession, analyticData, clientHandler));
		}	
		
		public void ReportEvent(IUserSession userSession, 
		                        string category, 
		                        string action, 
		                        string campaignIdentifier, 
		                        string label, 
		                        IEnumerable<KeyValuePair<string, object>> extraData, 
		                        AsyncResultHandler clientHandler)
		{
			// Session, category and action are checked; campaign identifier, label and extra data
			// are forwarded as given.
			Validation.CheckNotNull(userSession, "userSession");
			Validation.CheckString(category, "category");
			Validation.CheckString(action, "action");
			PostProxyRequest(new ReportEventRequestHandler(userSession, category, action, campaignIdentifier, label, extraData, clientHandler));
		}
	}
	
	//This is the exception type that will be thrown by your ProxyClient.
	//It will be used to report an error generated by the whole proxy request cycle.
	[Serializable]
	public class ProxyClientException : Exception
	{
		//now our constructors
		public ProxyClientException() :
			this(-1, "Network Proxy Client Exception")
		{
		}
		
		/// <summary>
		/// The int overloads let callers pass codes outside ProxyClientErrorCode; the enum
		/// overloads store the enum's numeric value.
		/// </summary>
		public ProxyClientException(int errorCode, string message) :
			this(errorCode, message, null)
		{
		}
		
		public ProxyClientException(ProxyClientErrorCode errorCode, string message) :
			this((int)errorCode, message, null)
		{
		}
		
		public ProxyClientException(int errorCode, string message, Exception innerException) :
			base(message, innerException)
		{
			ErrorCode = errorCode;
		}
		
		/// <summary>
		/// Casts the enum to int, so ErrorCode always holds a plain number, e.g. InternalError is
		/// stored as -3.
		/// </summary>
		public ProxyClientException(ProxyClientErrorCode errorCode, string message, Exception innerException) :
			base(message, innerException)
		{
			ErrorCode = (int)errorCode;
		}

		/// <summary>
		/// Sets no code, so ErrorCode stays at its default of 0 for exceptions built this way; the
		/// parameterless constructor instead uses -1.
		/// </summary>
		public ProxyClientException(string message, Exception innerException) :
			base(message, innerException)
		{
		}
		
		/// <summary>
		/// Serialization constructor; it only restores what the base Exception stores.
		/// </summary>
		protected ProxyClientException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
			base(info, context)
		{
		}
		
		
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			
		}
		
		//error code to set our error within the exception
		public int ErrorCode
		{
			get; private set;
		}
		
		/// <summary>
		/// All codes are negative. Internal and LoginCancelled are aliases sharing the values of
		/// InternalError and Cancelled, so a switch may name only one of each pair.
		/// </summary>
		public enum ProxyClientErrorCode
		{
			//issue with server proxy response
			NoResponse = -1,
			InvalidResponse = -2,
			//unexpected error
			InternalError = -3,
			//user cancelled request
			Cancelled = -4,
			Internal = InternalError,
			LoginCancelled = Cancelled
		}
	}
	
	//In this helper class I have created consts for all login strings supported by the proxy.
	public static class ProxyClientHelpers
	{
		public const string RalteroContext = "raltero";
		
		public const string ProxyContext = "proxy";
		
		public const string GartaniaContext = "gartania";
		
		public const string GuestContext = "guest";
		
		/// <summary>
		/// Starts from the "raltero" string, so Raltero and any value not matched below, including
		/// an out-of-range cast, map to it; only Proxy, Gartania and Guest get their own strings.
		/// </summary>
		public static string MapProxyContextType(ProxyContextType context)
		{
			var result = RalteroContext;
			switch(context)
			{
			case ProxyContextType.Proxy:
				result = ProxyContext;
				break;
			case ProxyContextType.Gartania:
				result = GartaniaContext;
				break;
			case ProxyContextType.Guest:
				result = GuestContext;
				break;

			}
			return result;
		}

		/// <summary>
		/// A missing value maps to null rather than to the default context string, so callers can
		/// tell "not given" apart from Raltero.
		/// </summary>
		public static string MapProxyContextType(ProxyContextType? context)
		{
			return context.HasValue ? MapProxyContextType(context.Value) : null;
		}
	}
	
    
}
