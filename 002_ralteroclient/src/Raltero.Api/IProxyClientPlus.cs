using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Api
{
    public interface IProxyClientPlus
    {
        #region Analytics

        /// <summary>
        /// Enqueues analytics data
        /// </summary>
        /// <param name="userSession">The current session</param>
        /// <param name="analyticData">A sequence of data items</param>
        void ReportAnalytic(IUserSession userSession, IEnumerable<KeyValuePair<string, object>> analyticData);

        /// <summary>
        /// Enqueues analytics data
        /// </summary>
        /// <param name="userSession">The current session</param>
        /// <param name="analyticEvent">An event that can be placed in the analytics queue</param>
        void ReportAnalytic(IUserSession userSession, IAnalyticEvent analyticEvent);
        

        #endregion

        #region RESTful Requests

        /// <summary>
        /// Performs a RESTful GET
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestGetRequest(string restEndpoint, IUserSession userSession, AsyncResultHandler clientHandler);

        /// <summary>
        /// Performs a RESTful GET
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestGetRequest(string restEndpoint, IUserSession userSession, AsyncResultHandlerEx clientHandler);

        /// <summary>
        /// Performs a RESTful POST
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="postParams">POST parameters. Named items will turn into form values, and names beginning with <br />
        /// $ will be considered top-level parameters. All other names will be converted to a JsonData object.</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestPostRequest(string restEndpoint, IUserSession userSession, Dictionary<string, object> postParams, AsyncResultHandler clientHandler);

        /// <summary>
        /// Performs a RESTful POST
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="postParams">POST parameters. Named items will turn into form values, and names beginning with <br />
        /// $ will be considered top-level parameters. All other names will be converted to a JsonData object.</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestPostRequest(string restEndpoint, IUserSession userSession, Dictionary<string, object> postParams, AsyncResultHandlerEx clientHandler);

        /// <summary>
        /// Performs a RESTful PUT
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="requestBody">The content of the body of the request</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestPutRequest(string restEndpoint, IUserSession userSession, string requestBody, AsyncResultHandler clientHandler);

        /// <summary>
        /// Performs a RESTful PUT
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="requestBody">The content of the body of the request</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestPutRequest(string restEndpoint, IUserSession userSession, string requestBody, AsyncResultHandlerEx clientHandler);

        /// <summary>
        /// Performs a RESTful DELETE operation
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestDeleteRequest(string restEndpoint, IUserSession userSession, AsyncResultHandler clientHandler);

        /// <summary>
        /// Performs a RESTful DELETE operation
        /// </summary>
        /// <param name="restEndpoint">The endpoint to send the request to</param>
        /// <param name="userSession">The current session</param>
        /// <param name="clientHandler">The result handler to run when the request is complete</param>
        void RestDeleteRequest(string restEndpoint, IUserSession userSession, AsyncResultHandlerEx clientHandler);

        #endregion

        int GetMaxAnalyticsQueueCount();
        int GetCurrentAnalyticsQueueCount();
    }
}
