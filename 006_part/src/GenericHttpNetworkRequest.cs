/*
 * Builds the HttpWebRequest shared by the network requests. It applies the method, takes Accept
 * and Content-Type from the header map with JSON as the default, copies every other header, and
 * attaches cookies; the one-argument override defaults to GET.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Raltero.Utils;
using Raltero.Api;


namespace Raltero.NetworkPlus
{
    public class GenericHttpNetworkRequest : HttpNetworkRequest
    {
        #region Constructor

        public GenericHttpNetworkRequest(Uri endPoint, AsyncResultHandlerEx clientHandler = null, Dictionary<string, object> headers = null)
            : base(endPoint, clientHandler, headers)
        {
        }

        #endregion Constructor

        #region Operations

        protected virtual HttpWebRequest CreateWebRequest(Uri endPoint, string method)
        {
            HttpWebRequest wr = (HttpWebRequest)HttpWebRequest.Create(endPoint);
            wr.Method = method;
            // Accept and Content-Type are restricted, so they are set through properties here and
            // skipped in the loop below; a non-string value for either makes the cast in GetHeader
            // throw.
            wr.Accept = GetHeader<string>("Accept", "application/json");
            wr.ContentType = GetHeader<string>("Content-Type", "application/json");

            foreach (KeyValuePair<string, object> header in Headers)
            {
                if (HttpNetworkRequest.IsRestricted(header.Key) == true)
                {
                    // These headers can only be set at the class instance level
                    continue;
                }

                // The .NET framework throws an exception if the value is explicitly set to NULL
                if (header.Value != null)
                {
                    wr.Headers.Add(header.Key, header.Value.ToString());
                }
                else
                {
                    wr.Headers.Add(header.Key, string.Empty);
                }
            }

            // HasCookies is only true once the Cookies property has been read, so a request that
            // never touched cookies gets no container.
            if (HasCookies == true)
            {
                wr.CookieContainer = new CookieContainer();
                wr.CookieContainer.Add(Cookies);
            }

            return wr;
        }

        protected override HttpWebRequest CreateWebRequest(Uri endPoint)
        {
            return CreateWebRequest(endPoint, "GET");
        }

        #endregion Operations
    }
}
