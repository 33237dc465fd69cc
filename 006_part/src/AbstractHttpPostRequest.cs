/*
 * Base for HTTP POST requests: it builds the shared request with the POST method, then writes the
 * bytes a subclass returns from GetBody into the request stream before handing the request back to
 * Send, so each send calls GetBody once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Raltero.Utils;
using Raltero.Utils.Queue;
using Raltero.Api;

namespace Raltero.NetworkPlus
{
    public abstract class AbstractHttpPostRequest : GenericHttpNetworkRequest
    {
        #region Constructors

        protected AbstractHttpPostRequest(Uri endPoint, AsyncResultHandlerEx clientHandler = null, Dictionary<string, object> headers = null)
            : base (endPoint, clientHandler, headers)
        {
        }

        #endregion Constructors

        #region Operations

        protected override HttpWebRequest CreateWebRequest(Uri endPoint)
        {
            HttpWebRequest req = base.CreateWebRequest(endPoint, "POST");

            // Opening the request stream commits the headers, so the base call above must already
            // have set them.
            Stream stream = req.GetRequestStream();

            try
            {
                // Write the data
                byte [] data = GetBody();
                stream.Write(data, 0, data.Length);
            }
            finally
            {
                // Make sure it's closed
                stream.Close();
            }

            return req;
        }

        protected abstract byte[] GetBody();

        #endregion Operations
    }
}
