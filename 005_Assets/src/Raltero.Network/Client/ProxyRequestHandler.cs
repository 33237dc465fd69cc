/*
 * Base for every server call made through the proxy client. A subclass fixes a method name, fills
 * a parameter dictionary in its constructor and overrides the result and audit hooks.
 * GetProxyRequest builds the outgoing request from the session, the required context and the
 * parameters. CreateResult then turns results, server errors and thrown exceptions into an
 * AsyncCallResult. Parameters live in one lazily created dictionary shared by AddParameter, the
 * AddParameters overloads, GetParameter and the ExternalUserData setter.
 */
using System;
using System.Collections.Generic;
using Raltero.Api;
using System.Collections;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Json;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a Game/User operation that is to be processed by the ProxyClient service. All game/user operations must be derived from this class.
    /// </summary>
    public abstract class ProxyRequestHandler
    {
        /// <summary>
        /// Backing field for ExternalUserData; writes go through the property so that the data's
        /// fields also reach the parameters.
        /// </summary>
        private IExternalUserData externalUserData;
        /// <summary>
        /// Request parameters; null until the first write through UserContextParams, so direct
        /// readers must allow for null.
        /// </summary>
        private Dictionary<string, object> userContextParams;

        #region Public Properties

        /// <summary>
        /// Gets the game/user operation 
        /// </summary>
        public abstract string AuditDescription { get; }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Called only when the response has a result; exceptions thrown here are caught by
        /// CreateResult and reported as an invalid response.
        /// </summary>
        protected abstract AsyncCallResult CreateResultHelper(ProxyClientResponse pcr);

        protected abstract string CreateResultAuditDescription(AsyncCallResult result);

        #endregion

        #region Protected/Private Methods

        /// <summary>
        /// Chooses the login provider recorded on a new session. With no external provider, Email
        /// context maps to Raltero and any other context to None. A Proxy provider in Social
        /// context becomes MyFourWheelTrail, and any other provider is kept.
        /// </summary>
        protected virtual LoginProviderType GetProviderType(ProxyContextType userContext)
        {
            var ctxType = this.ExternalUserData?.Provider;

            if (!ctxType.HasValue)
            {
                ctxType = userContext == ProxyContextType.Email ? LoginProviderType.Raltero : LoginProviderType.None;
            }
            else if ((ctxType == LoginProviderType.Proxy) && (userContext == ProxyContextType.Social))
            {
                ctxType = LoginProviderType.MyFourWheelTrail;
            }

            // Both branches above leave a value, so the cast from the nullable type cannot fail
            // here.
            return (LoginProviderType)ctxType;
        }

        #endregion

        #region Constructors

        public ProxyRequestHandler(string method, AsyncResultHandler clientHandler) : this(null, method, clientHandler)
        {
        }

        /// <summary>
        /// Adapts a single-argument handler to the two-argument form by ignoring userData; a null
        /// handler stays null rather than becoming an empty lambda.
        /// </summary>
        public ProxyRequestHandler(IUserSession userSession, string method, AsyncResultHandler clientHandler) :
            this(userSession, method,
                clientHandler == null
                    ? (AsyncResultHandlerEx) null
                    : (result, userData) => { clientHandler(result); })
        {
        }

        public ProxyRequestHandler(IUserSession userSession, string method, AsyncResultHandlerEx clientHandler = null) :
            base()
        {
            // The method name is passed through CheckString with its parameter name before being
            // stored.
            method.CheckString("method");
            this.Method = method;
            this.ClientHandler = clientHandler;

            this.UserSession = userSession;
        }

        protected string Method { get; private set; }

        /// <summary>
        /// Context the request must be sent under. Null means none was set, which GetProxyRequest
        /// handles differently with and without a session.
        /// </summary>
        protected ProxyContextType? RequiredContext { get; set; }

        public AsyncResultHandlerEx ClientHandler { get; private set; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Get the current session, if any
        /// </summary>
        public IUserSession UserSession { get; private set; }

        /// <summary>
        /// Gets the session Id, if known.
        /// </summary>
        public string SessionId
        {
            get { return this.UserSession != null ? this.UserSession.SessionId : null; }
        }

        /// <summary>
        /// Gets the sensitivity of the proxy request, default is 'Information' (can be overridden by derived classes).
        /// </summary>
        public virtual AuditSeverity AuditSeverity
        {
            get { return AuditSeverity.Information; }
        }

        /// <summary>
        /// Gets the action associated with the proxy request - would depend on the implementation provider
        /// but for RALTERO, would be the 'Method' value.
        /// If derived class provides a different value, then this can be overridden.
        /// </summary>
        public virtual string AuditAction
        {
            get { return this.Method; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual Dictionary<string, object> GetGameRequest()
        {
            return null;
        }

        #endregion

        #region Protected Properties

        protected IExternalUserData ExternalUserData
        {
            get { return externalUserData; }
            // Assigning non-null data also merges its serialized fields into the parameters
            // without overwriting existing keys. Values added before therefore win, and values
            // added afterwards with AddParameter replace them. Setting null clears the field but
            // leaves already merged parameters in place.
            set
            {
                externalUserData = value;
                if (value != null)
                    AddParameters(value);
            }
        }

        #endregion

        #region Private Properties

        private Dictionary<string, object> UserContextParams
        {
            // Creates the dictionary on first access. GetParameter and GetProxyRequest read the
            // field directly and so see null when nothing was added.
            get { return userContextParams ?? (userContextParams = new Dictionary<string, object>()); }
        }

        #endregion

        protected void AddParameter(string key, object value)
        {
            key.CheckString("key");

            // Indexer assignment replaces an earlier value under the same key, unlike
            // AddParameters, which keeps it unless told to overwrite.
            this.UserContextParams[key] = value;
        }

        protected void AddParameters(IEnumerable<KeyValuePair<string, object>> dataSet, bool overwriteParameters)
        {
            if (dataSet == null) return;
            
            foreach (var kvp in dataSet)
            {
                // With overwriteParameters false the first value stored under a key wins, e.g. an
                // existing key=1 plus an incoming key=2 leaves 1.
                if (!this.UserContextParams.ContainsKey(kvp.Key) || (overwriteParameters))
                {
                    this.UserContextParams[kvp.Key] = kvp.Value;
                }
            }
        }

        protected void AddParameters(IEnumerable<KeyValuePair<string, object>> dataSet)
        {
            AddParameters(dataSet, false);
        }

        protected void AddParameters(IJsonSerialization jsonData)
        {
            AddParameters(jsonData,false);
        }

        protected void AddParameters(IJsonSerialization jsonData, bool overwriteParameters)
        {
            // The serialized form must be a Dictionary<string, object>; any other type makes this
            // cast throw InvalidCastException.
            AddParameters((Dictionary<string, object>)jsonData.Serialize(), overwriteParameters);
        }

        protected T GetParameter<T> (string key, T defaultValue) 
        {
            object val;
            // A missing dictionary or key returns the default. A stored value of another type
            // makes the cast throw, and a stored null comes back as null for reference types.
            if (userContextParams == null || !userContextParams.TryGetValue(key, out val))
                return defaultValue;
            return (T)val; 
        }

        public virtual Dictionary<string, object> GetProxyRequest(ClientContext clientContext)
        {
            // With a session, the context given to MapProxyContextType may be null; without one it
            // defaults to None. The parameter field is passed as it is and may be null.
            return (this.UserSession != null)
                ? clientContext.CreateProxyRequest(this.UserSession, ProxyClientHelpers.MapProxyContextType(this.RequiredContext), this.Method,
                    this.userContextParams)
                : clientContext.CreateProxyRequest(this.Method,
                    ProxyClientHelpers.MapProxyContextType(this.RequiredContext ?? ProxyContextType.None), this.userContextParams);
        }

        public virtual AsyncCallResult CreateResult(ProxyClientResponse pcr, out string auditDescription)
        {
            // Stays null whenever no result was built, so callers get an audit description only on
            // success.
            auditDescription = null;
            try
            {
                if (pcr.HasResult)
                {
                    try
                    {
                        // Any exception from the subclass hooks, such as a missing field, ends in
                        // an InvalidResponse error that keeps the method name and the original
                        // exception.
                        var result = this.CreateResultHelper(pcr);
                        auditDescription = this.CreateResultAuditDescription(result);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        return
                            new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse,
                                "Unable to create result from response for " + this.Method, ex));
                    }
                }
                else
                {
                    // No result means either a success without payload or a server error.
                    return this.GetErrorResult(pcr);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as those raised while reading the
                // response or building the error result.
                return this.CreateErrorResult(ex);
            }
        }

        protected AsyncCallResult GetErrorResult(ProxyClientResponse pcr)
        {
            if (pcr.Succeeded)
            {
                // Succeeded (since no exception) but no result?
                return new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse,
                    "Expecting result or error"));
            }
            else
            {
                return new AsyncCallResult(pcr.Error);
            }
        }

        protected AsyncCallResult CreateErrorResult(Exception ex)
        {
            ProxyClientException proxyClientEx;
            // A ProxyClientException passes through unchanged. Anything else becomes an
            // InternalError whose message starts with "Unexpected internal error: " and keeps the
            // original as the inner exception.
            if (ex is ProxyClientException)
            {
                proxyClientEx = ex as ProxyClientException;
            }
            else
            {
                proxyClientEx = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InternalError,
                    "Unexpected internal error: " + ex.Message, ex);
            }
            return new AsyncCallResult(proxyClientEx);
        }

        protected IUserSession CreateUserSession( ProxyClientResponse pcr)
        {
            // The session is built from the raw response and then filled with what this handler
            // knows. That covers the provider from GetProviderType using the session's own
            // context, the method name, the external user data, and any "password" parameter
            // exactly as the request stored it.
            var userSession = new UserSession(pcr.Response);
            userSession.LoginProvider = GetProviderType(userSession.UserProxyContext);
            userSession.LoginMethod = this.Method;
            userSession.ExternalUserData = this.ExternalUserData;
            userSession.Password = this.GetParameter<string>("password", null);
            // The UTC time of this call is recorded as the last request time.
            userSession.LastRequestTime = DateTime.UtcNow;

            return userSession;
        }
    }
}
