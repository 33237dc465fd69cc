/*
 * Runs one HTTP call for a queued network request. Send asks the subclass for a configured
 * HttpWebRequest, applies the optional timeout and reads the response. It turns either the body
 * text or any exception into an AsyncCallResult through the overridable CreateResponse methods.
 * The class also keeps the case-insensitive header map and the lazily created cookie collection
 * that the request builders read, plus the list of headers that must be set through request
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Diagnostics;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus
{
    public abstract class HttpNetworkRequest : NetworkRequest
    {
        #region Fields

        /// <summary>
        /// Used as a case-insensitive set; the values are ignored. These names are skipped when
        /// headers are copied, because HttpWebRequest manages them through its own properties.
        /// </summary>
        protected static readonly Dictionary<string, object> RestrictedHeaders = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
        {
            { "Accept", null },
            { "Content-Type", null },
            { "Content-Length", null },
            { "Connection", null },
            { "Date", null },
            { "Expect", null },
            { "Host", null },
            { "If-Modified-Since", null },
            { "Range", null },
            { "Referer", null },
            { "Transfer-Encoding", null },
            { "User-Agent", null },
            { "Proxy-Connection", null }
        };

        Dictionary<string, object> headers;
        CookieCollection cookies;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        HttpStatusCode _statusCode;

        protected abstract HttpWebRequest CreateWebRequest(Uri endPoint);

        #endregion Fields

        #region Constructors

        protected HttpNetworkRequest(
            Uri endPoint,
            AsyncResultHandlerEx clientHandler = null,
            Dictionary<string, object> headers = null
            )
            : base (endPoint, clientHandler)
        {
            Headers = headers;
        }

        #endregion Constructors

        #region Operations

        protected virtual AsyncCallResult CreateResponse(Exception ex)
        {
            return new AsyncCallResult(ex);
        }

        /// <summary>
        /// The response body is read as UTF-8 text into the result; a failure while reading becomes
        /// an exception result instead of escaping.
        /// </summary>
        protected virtual AsyncCallResult CreateResponse(HttpWebResponse response)
        {
            StatusCode = response.StatusCode;

            try
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        return new AsyncCallResult(sr.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                return new AsyncCallResult(ex);
            }
        }

        /// <summary>
        /// Queue execution goes straight to Send with the timeout the queue supplies.
        /// </summary>
        protected override AsyncCallResult OnExecute(TimeSpan? timeout)
        {
            return Send(timeout);
        }

        public static bool IsRestricted(string header)
        {
            return HttpNetworkRequest.RestrictedHeaders.ContainsKey(header);
        }

        public override AsyncCallResult Send(TimeSpan? timeout)
        {
            HttpWebResponse response = null;
            AsyncCallResult webResult = null;

            try
            {
                HttpWebRequest requst = CreateWebRequest(EndPoint);
                // The timeout is converted to whole milliseconds, so 2.5 seconds becomes 2500;
                // without a value, the HttpWebRequest default stays.
                if (timeout.HasValue)
                {
                    requst.Timeout = (int)timeout.Value.TotalMilliseconds;
                }

                // GetResponse throws a WebException for non-success status codes, so those
                // responses reach CreateResponse(Exception) through the catch below rather than
                // this branch.
                using (response = (HttpWebResponse)requst.GetResponse())
                {
                    // If we were canceled by now, simply return.
                    if (IsCanceled == true)
                    {
                        webResult = CreateCancelResult();
                    }
                    else
                    {
                        webResult = CreateResponse(response);
                    }
                }
            }
            catch (Exception ex)
            {
                webResult = CreateResponse(ex);
            }

            return webResult;
        }

        /// <summary>
        /// Returns the stored value cast to T, or defaultValue when the key is absent. The lookup
        /// ignores case, and a stored value of another type makes the cast throw.
        /// </summary>
        protected T GetHeader<T>(string headerKey, T defaultValue)
        {
            T header = defaultValue;
            object tmpHeader;

            if (Headers.TryGetValue(headerKey, out tmpHeader) == true)
            {
                header = (T)tmpHeader;
            }

            return header;
        }

        #endregion Operations

        #region Properties

        protected Dictionary<string, object> Headers
        {
            get
            {
                if (headers == null)
                {
                    headers = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                }

                return headers;
            }

            // Copying into a new case-insensitive dictionary keeps later changes to the caller's
            // map out of this request. Input with keys that differ only in case makes that copy
            // throw. A null input leaves the field null until the getter creates an empty map.
            private set
            {
                if (value != null)
                {
                    value = new Dictionary<string, object>(value, StringComparer.InvariantCultureIgnoreCase);
                }

                headers = value;
            }
        }

        protected CookieCollection Cookies
        {
            get
            {
                if (cookies == null)
                {
                    cookies = new CookieCollection();
                }

                return cookies;
            }
        }

        protected bool HasCookies
        {
            get
            {
                return (cookies != null);
            }
        }

        private HttpStatusCode StatusCode
        {
            set
            {
                _statusCode = value;
            }
        }

        #endregion Properties
    }
}
