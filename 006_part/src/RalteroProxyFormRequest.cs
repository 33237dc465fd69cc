/*
 * Signed form request sent to the proxy server for a ProxyRequestHandler. The constructor fills
 * the form with the handler's optional game request and its required proxy request. When the body
 * is built, a signature over both is added first. Both CreateResponse overrides wrap the HTTP
 * outcome in a ProxyClientResponse, keep it in ProxyResponse for the reader thread, and return the
 * handler's own result.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Raltero.Network;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using MiniJSON;

namespace Raltero.NetworkPlus.Proxy
{
    public class RalteroProxyFormRequest : HttpFormPostRequest
    {
        #region Constructors

        public RalteroProxyFormRequest(ClientContext clientContext, ProxyRequestHandler requestHandler, AuditHelper auditHelper)
            : base(clientContext.ProxyServerUrl, null/*params*/, requestHandler.ClientHandler, null /*headers*/)
        {
            ClientContext = clientContext;
            RequestHandler = requestHandler;
            AuditHelper = auditHelper;
            // The base received null params, so the form dictionary is created here;
            // CreateFormBody adds the signature later.
            FormParams = new Dictionary<string, object>();

            Dictionary<string, object> gameRequest = requestHandler.GetGameRequest();

            if (gameRequest != null)
            {
                FormParams.Add("game_request", gameRequest);
            }

            var ralteroRequest = requestHandler.GetProxyRequest(clientContext);
            // The proxy request is required, because the signature treats it as an IDictionary and
            // reads its timestamp entry.
            Validation.CheckNotNull(ralteroRequest, "ralteroRequest");

            FormParams.Add("raltero_request", ralteroRequest);
        }

        #endregion Constructors

        #region Operations

        protected override AsyncCallResult CreateResponse(HttpWebResponse response)
        {
            AsyncCallResult webResult = base.CreateResponse(response);

            if (webResult.HasResult)
            {
                ProxyResponse = new ProxyClientResponse(webResult.GetResult<string>());
            }
            else
            {
                // A failure while the body was read in the base becomes a response holding a
                // ProxyClientException that names the handler type.
                ProxyResponse = new ProxyClientResponse(new ProxyClientException("Proxy Request Error: " + RequestHandler.GetType().Name, webResult.Exception));
            }

            string gameResponse;

            AsyncCallResult result = RequestHandler.CreateResult(ProxyResponse, out gameResponse);

            // Auditing is optional: the raw response is logged at debug level only when a helper
            // was given.
            if (AuditHelper != null)
            {
                AuditHelper.AuditDebug(RequestHandler.AuditAction, ProxyClient.RawResponseVerb, ProxyResponse.RawResponse);
            }

            return result;
        }

        /// <summary>
        /// Transport failures, including non-success status codes reported as WebException, get the
        /// same wrapping, so the handler decides the result on both paths.
        /// </summary>
        protected override AsyncCallResult CreateResponse(Exception ex)
        {
            ProxyResponse = new ProxyClientResponse(new ProxyClientException("Proxy Request Error: " + RequestHandler.GetType().Name, ex));

            string gameResponse;

            return RequestHandler.CreateResult(ProxyResponse, out gameResponse);
        }

        /// <summary>
        /// The signed text is "game_request=&lt;json&gt;&amp;raltero_request=&lt;json&gt;&amp;",
        /// without the game part when it is absent, and it uses the same Json.Serialize output the
        /// body carries. The key string is the secret key, then the session id if there is one,
        /// then the proxy request's timestamp. The hex MD5 of the signed text plus the key string
        /// then goes with the key string to the HMAC-SHA256 helper.
        /// </summary>
        string CreateSignature()
        {
            StringBuilder inputString = new StringBuilder();

            ////  The ordering of these parameters is critical! It needs to correspond to the order
            ////  in the proxy code that builds its verification string.
            //// Equally critical is the lack of any extraneous spaces or other characters not specified
            //// by the spec.

            // Start by walking through the necessary parameters, which are the ones that end up
            // inside the signed request
            object obj = null;
            if (FormParams.TryGetValue("game_request", out obj) == true)
            {
                inputString.AppendFormat("game_request={0}&", Json.Serialize(obj));
            }

            obj = FormParams["raltero_request"];

            object stamp = ((IDictionary)obj)["timestamp"];
            inputString.AppendFormat("raltero_request={0}&", Json.Serialize(obj));

            if (AuditHelper != null)
            {
                AuditHelper.AuditDebug(RequestHandler.AuditAction, ProxyClient.RawRequestVerb, inputString.ToString());
            }

            // Calculate Hash!
            StringBuilder authString = new StringBuilder();
            
            // Step 1: Prefix with security key.
            authString.Append(ClientContext.SecretKey);
            if (RequestHandler.SessionId != null)
            {
                authString.Append(RequestHandler.SessionId);
            }

            authString.Append(stamp);

            // Step 2: Compute MD5 hash on the POST string followed by the auth string.
            string postStringMd5 = CryptoUtility.ByteArrayToHexString(CryptoUtility.ComputeMd5Hash(inputString.ToString() + authString.ToString()));

            // Step 3: Sign the MD5 value with HMAC-SHA256 using the auth string.
            return CryptoUtility.HMACUsingSHA256(authString.ToString(), postStringMd5, false);
        }

        /// <summary>
        /// The signature is added only when missing, so rebuilding the body on a retry reuses the
        /// first one. It is computed before it is added, so it never covers itself.
        /// </summary>
        protected override StringBuilder CreateFormBody()
        {
            if (FormParams.ContainsKey("signature") == false)
            {
                FormParams.Add("signature", CreateSignature());
            }

            return base.CreateFormBody();
        }

        #endregion Operations

        #region Properties

        private ClientContext ClientContext { get; set; }
        public ProxyRequestHandler RequestHandler { get; private set; }
        public ProxyClientResponse ProxyResponse { get; private set; }
        AuditHelper AuditHelper { get; set; }

        #endregion Properties
    }
}
