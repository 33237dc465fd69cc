using System;
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Network
{
    /// <summary>
    /// Provides access to information about RALTERO Proxy Remote Procedure Call (RPC) and notifications.
    /// It represents the response from the Proxy RPC service, which is what the Proxy client creates
    /// from the native message (e.g. HTTP Response).
    /// 
    /// Responses contain a status code value (an integer), which indicates success or failure in reference
    /// to the Proxy RPC service to which the RPC was sent.
    /// 
    /// If there is no error in calling the service (and receiving the response from the service), an RPC method's
    /// result can be obtained from the 'Result' property. If the proxy call fails, then an instance of a 
    /// ProxyClientException can be obtained from the 'Error' property.
    /// 
    /// The 'Succeeded' property can be used to check for success, and the 'Failed' property can be used to check for failure.
    /// 
    /// </summary>
    public class ProxyClientResponse
    {
        private const string ErrorKey = "error";
        private const string ErrorCodeKey = "errorCode";
        private const string ResultKey = "result";

        #region Constructors

        public ProxyClientResponse(string responseStr)
        {
            responseStr.CheckNotNull("responseStr");
            this.ParseResponse(responseStr);
        }

        public ProxyClientResponse(ProxyClientException pcex)
        {
            pcex.CheckNotNull("pcex");
            this.Error = pcex;
        }

        public ProxyClientResponse(byte[] responseBytes)
        {
            responseBytes.CheckNotNull("responseBytes");
            try
            {
                string responseStr = System.Text.Encoding.UTF8.GetString(responseBytes);

                this.ParseResponse(responseStr);
            }
            catch (Exception e)
            {
                this.Error = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse, "Error decoding UTF-8 response", e);
            }
        }

        private void ParseResponse(string responseStr)
        {
            this.RawResponse = responseStr;
            try
            {
                this.Response = MiniJSON.Json.Deserialize(responseStr) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                this.Error = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse,
                    string.Format("Error parsing response: '{0}'", responseStr), e);
                return;
            }

            if (this.Response == null)
            {
                this.Error = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse,
                    string.Format("Error parsing response: '{0}'", responseStr));
                return;
            }

            if (this.Response.ContainsKey(ErrorKey))
            {
                if (((string) this.Response[ErrorKey]).Equals("socialLinkNotFound"))
                {
                    this.Error = new SocialLinkNotFoundException((int) (long) this.Response[ErrorCodeKey],
                        (string) this.Response[ErrorKey]);
                }
                else
                {
                    this.Error = new ProxyClientException((int) (long) this.Response[ErrorCodeKey],
                        (string) this.Response[ErrorKey]);
                }
            }
            else if (this.Response.ContainsKey(ResultKey))
            {
                this.Result = this.Response[ResultKey] as Dictionary<string, object>;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the response as a dictionary.
        /// </summary>
        public Dictionary<string, object> Response { get; private set; }

        /// <summary>
        /// Gets the result of the Proxy call, if the call was successful; otherwise null.
        /// </summary>
        public Dictionary<string, object> Result { get; private set; }

        /// <summary>
        /// Gets the error details of the Proxy call, if the call failed; otherwise null.
        /// </summary>
        public ProxyClientException Error { get; private set; }

        /// <summary>
        /// Gets the response as received by the client from the client's data connection;
        /// this response has not been parsed by the Proxy service.
        /// </summary>
        public string RawResponse { get; private set; }

        /// <summary>
        /// Gets a value indicating if the response indicates success (i.e. !Failed).
        /// </summary>
        public bool Succeeded
        {
            get { return !this.Failed; }
        }

        /// <summary>
        /// Gets a value indicating if the response indicates failure (i.e. property Error is not null).
        /// </summary>
        public bool Failed
        {
            get { return this.Error != null; }
        }

        /// <summary>
        /// Gets a value indicating if there is a result for this response (i.e. property Result is not null).
        /// </summary>
        public bool HasResult
        {
            get { return this.Result != null; }
        }
        #endregion
    }
}
