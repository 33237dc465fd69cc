/*
 * Forwards a REST call through the server. The target URL, the HTTP verb name and the post
 * parameters travel as request parameters under one fixed method. Whatever the server returns
 * under restresponse becomes the result as an untyped object. The URL is also kept in a field for
 * both audit strings.
 */
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Represents a 'RestPassThrough' request to the server.
    /// Requires an active user session with a valid session ticket.
    /// Returns the unspecified REST response passed back by the server.
    /// </summary>
    public class RestPassThroughRequestHandler : ProxyRequestHandler
    {
        /// <summary>
        /// Copy of the target URL, read only by the audit text.
        /// </summary>
        private string restmethodurl;

        public enum RESTAction
        {
            GET,
            PUT,
            POST,
            DELETE
        }

        #region Constructors

        public RestPassThroughRequestHandler(IUserSession userSession, string restmethodurl, RESTAction action, 
            Dictionary<string, object> postparams, AsyncResultHandlerEx clientHandler = null)
            : base(userSession, "RestPassThrough", clientHandler)
        {
            this.restmethodurl = restmethodurl;
            AddParameter("restmethodurl", restmethodurl);
            // The verb is sent as its enum name, e.g. RESTAction.POST as "POST".
            AddParameter("action", action.ToString());
            // The dictionary itself is stored as one parameter value, not merged into this
            // request's own parameters; null is stored as null.
            AddParameter("postparams", postparams);
        }

        /// <summary>
        /// Same as the first constructor but takes a single-argument handler, which the base wraps
        /// into the two-argument form.
        /// </summary>
        public RestPassThroughRequestHandler(IUserSession userSession, string restmethodurl, RESTAction action,
                        Dictionary<string, object> postparams, AsyncResultHandler clientHandler)
            : base(userSession, "RestPassThrough", clientHandler)
        {
            this.restmethodurl = restmethodurl;
            AddParameter("restmethodurl", restmethodurl);
            AddParameter("action", action.ToString());
            AddParameter("postparams", postparams);
        }

        #endregion

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            // If reading restresponse throws, CreateResult turns that into an InvalidResponse
            // error.
            object restresponse = pcr.Result["restresponse"];
            return new AsyncCallResult(restresponse);
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("RestPassThrough {0} for '{1}'", result.HasResult ? "Succeeded" : "Failed", restmethodurl);
        }

        public override string AuditDescription
        {
            get { return "RestPassThrough for " + restmethodurl; }
        }
    }


}
