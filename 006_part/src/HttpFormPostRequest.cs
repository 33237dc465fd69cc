/*
 * Sends a dictionary of form fields as a URL-encoded POST body. The constructor sets Content-Type
 * to form encoding after the base copies the headers, replacing any value the caller passed.
 * GetBody encodes the built string as UTF-8 for the POST base to write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus
{
    public class HttpFormPostRequest : AbstractHttpPostRequest
    {
        #region Constructor

        public HttpFormPostRequest(string endPoint, Dictionary<string, object> formParams, AsyncResultHandlerEx clientHandler = null, Dictionary<string, object> headers = null)
            : this (new Uri(endPoint), formParams, clientHandler, headers)
        {
        }

        public HttpFormPostRequest(Uri endPoint, Dictionary<string, object> formParams, AsyncResultHandlerEx clientHandler = null, Dictionary<string, object> headers = null)
            : base (endPoint, clientHandler, headers)
        {
            FormParams = formParams;
            Headers["Content-Type"] = "application/x-www-form-urlencoded";
        }

        #endregion Constructor

        #region Operations

        protected virtual StringBuilder CreateFormBody()
        {
            StringBuilder builder = new StringBuilder();

            // FormParams must be set before the body is built. Keys and values are escaped with
            // Uri.EscapeDataString and pairs are joined by '&': for {"a": "x y", "b": null} the
            // body is "a=x%20y&b=", because a null value leaves only the key and '='.
            foreach (KeyValuePair<string, object> item in FormParams)
            {
                if (builder.Length > 0)
                {
                    builder.Append('&');
                }

                builder.AppendFormat("{0}=", Uri.EscapeDataString(item.Key));

                if (item.Value != null)
                {
                    // Nested dictionaries are sent as escaped JSON text; all other values use
                    // ToString.
                    if (item.Value is IDictionary)
                    {
                        builder.AppendFormat("{0}", Uri.EscapeDataString(Json.Serialize(item.Value)));
                    }
                    else
                    {
                        builder.AppendFormat("{0}", Uri.EscapeDataString(item.Value.ToString()));
                    }
                }
            }

            return builder;
        }

        override protected byte [] GetBody()
        {
            return Encoding.UTF8.GetBytes(CreateFormBody().ToString());
        }

        #endregion Operations


        #region Properties

        protected Dictionary<string, object> FormParams { get; set; }

        #endregion Properties
    }
}
