/*
 * Client for a proxy server that sends analytics reports and REST pass-through calls as signed
 * form requests over two network queues. OnStart must run before any request method, because it
 * creates both queues and starts a background reader thread for each. OnStop closes the queues,
 * which ends the reader loops. Each request method wraps a handler in a RalteroProxyFormRequest
 * and queues it. A reader thread then takes each finished request off its queue, audits the
 * outcome and dispatches the result to the client handler through the application.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Utils.Queue;
using Raltero.Utils.Audit;
using Raltero.Utils.Services;
using Raltero.Network;
using Raltero.Api;
using Raltero.NetworkPlus;
using MiniJSON;
using AnalyticalEvent = System.Collections.Generic.KeyValuePair<string, object>;

namespace Raltero.NetworkPlus.Proxy
{
    public class ProxyClientPlus : IProxyClientPlus, IServiceExtender
    {
        #region Fields

        AuditHelper auditHelper;
        NetworkQueue analyticsQueue;
        NetworkQueue proxyQueue;

        #endregion Fields

        #region Constructors

        public ProxyClientPlus(ClientContext clientContext)
        {
            Validation.CheckNotNull(clientContext, "clientContext");

            ClientContext = clientContext;
        }
        #endregion Constructors

        #region IServiceExtender

        public void OnStart(IServiceDiscovery serviceProvider)
        {
            StartAnalyticsQueue();
            StartProxyQueue();
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            StopAnalyticsQueue();
            StopProxyQueue();
        }

        #endregion IServiceExtender

        #region Proxy Queue

        void StartAnalyticsQueue()
        {
            // The queue field is assigned before the reader thread starts, because the thread
            // reads that field when it begins.
            analyticsQueue = new NetworkQueue("proxyAnalytics", new AnalyticsQueuePolicy());
            // Only the analytics queue is set to give up when full; the proxy queue keeps its
            // default.
            analyticsQueue.SetGiveUpWhenFull(true);
            Thread thread = CreateReaderThread("Analytics Queue Reader", delegate { ReaderThread(analyticsQueue, ResponseHandler); });
            thread.Start();
        }

        void StopAnalyticsQueue()
        {
            // Closing the queue ends its reader thread: ReadResponse then throws
            // QueueClosedException, which the loop treats as its exit signal.
            analyticsQueue.Close(false);
        }

        void StartProxyQueue()
        {
            proxyQueue = new NetworkQueue("proxyGeneral", new ProxyQueuePolicy());
            Thread thread = CreateReaderThread("Proxy Queue Reader", delegate { ReaderThread(proxyQueue, ResponseHandler); });
            thread.Start();
        }

        void StopProxyQueue()
        {
            proxyQueue.Close(false);
        }

        #endregion Proxy Queue

        #region Properties

        /// <summary>
        /// Created on first read and bound to this client.
        /// </summary>
        AuditHelper AuditHelper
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

        public ClientContext ClientContext { get; private set; }

        #endregion Properties

        #region Operations

        /// <summary>
        /// Rebuilds the call result from the proxy response that the request stored while it was
        /// sent. A result with a value is audited as a success at the handler's own severity, with
        /// the game response attached; otherwise an ERROR audit records the exception.
        /// </summary>
        private AsyncCallResult GenericProxyResponseHandler(RalteroProxyFormRequest proxyRequest)
        {
            string gameResponse;
            AsyncCallResult result = proxyRequest.RequestHandler.CreateResult(proxyRequest.ProxyResponse, out gameResponse);

            if (result.HasResult == true)
            {
                AuditHelper.Audit((AuditSeverity)proxyRequest.RequestHandler.AuditSeverity, proxyRequest.RequestHandler.AuditAction, (NamedAuditItem)AnalyticEventVerb.Success, gameResponse);
            }
            else
            {
                AuditHelper.Audit(AuditSeverity.ERROR, proxyRequest.RequestHandler.AuditAction, (NamedAuditItem)AnalyticEventVerb.Failed, result.Exception.ToString(), result.Exception);
            }

            return result;
        }

        /// <summary>
        /// Runs on a reader thread for each finished request. Any exception while the result is
        /// built becomes an Internal ProxyClientException result, so the client handler still gets
        /// an answer. A failure inside the dispatch is audited and not rethrown, which keeps the
        /// reader loop running.
        /// </summary>
        void CallResponseHandlers(RalteroProxyFormRequest proxyRequest)
        {
            AsyncCallResult asyncResult = null;

            try
            {
                asyncResult = GenericProxyResponseHandler(proxyRequest);
            }
            catch (Exception ex)
            {
                // The message carries the original error text, and the exception is kept as the
                // inner cause.
                asyncResult = new AsyncCallResult(new ProxyClientException(ProxyClientException.ProxyClientErrorCode.Internal, "Unexpected internal error: " + ex.Message, ex));
            }
 
            if (proxyRequest.RequestHandler.ClientHandler != null)
            {
                // If there is a handler, always send the result.  This is the best convenience for the
                // developer - so they can always get one run through of the dispatch queue inside of
                // the handler and to know when the call is done.
                try
                {
                    RalteroApplication.Instance.DispatchAsyncResult(proxyRequest.RequestHandler.ClientHandler, asyncResult, proxyRequest);
                }
                catch (Exception ex)
                {
                    AuditHelper.Audit(proxyRequest.RequestHandler.AuditAction, ProxyClient.ClientErrorVerb, ex);
                }
            }
        }

        /// <summary>
        /// No-op handler given to analytics requests.
        /// </summary>
        void DefaultHandler(AsyncCallResult result)
        {
        }

        /// <summary>
        /// Adapts the queue's NetworkRequest to the proxy form request; this client only ever
        /// queues RalteroProxyFormRequest instances.
        /// </summary>
        void ResponseHandler(NetworkRequest networkRequest)
        {
            CallResponseHandlers(networkRequest as RalteroProxyFormRequest);
        }

        /// <summary>
        /// Reader threads are named and run at normal priority. They are background threads, so
        /// they do not keep the process alive once the foreground threads end.
        /// </summary>
        static Thread CreateReaderThread(string name, ThreadStart threadStart)
        {
            Thread thread = new Thread(threadStart);
            thread.Name = name;
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Normal;
            return thread;
        }

        /// <summary>
        /// Signature of the per-queue callback that receives each finished request.
        /// </summary>
        delegate void NetworkResponseHandler (NetworkRequest response);

        /// <summary>
        /// ReadResponse blocks until a finished request is available. Only QueueClosedException
        /// leaves the loop; any other exception is logged, so the next response is still read.
        /// </summary>
        void ReaderThread(NetworkQueue queue, NetworkResponseHandler responseHandler)
        {
            // Continue looping until the queue is closed!
            while (true)
            {
                try
                {
                    // Wait for a response and handle it.
                    responseHandler(queue.ReadResponse());
                }
                catch (QueueClosedException)
                {
                    // Our queue was closed, time to exit the processing loop.
                    // Outside anyone that really cares knows that the queue is closed.  They already got
                    // their message on the service queue, and we can simply wrap up.
                    break;
                }
                catch (Exception ex)
                {
                    // Don't die due to exceptions in our client code.
                    RalteroApplication.LogWarning("Unexpected exception in ProxyClient: {0}", ex);
                }
            }
        }

        #endregion Operations

        #region Analytics Implementation

        /// <summary>
        /// Both counts come straight from the analytics queue, so OnStart must have run.
        /// </summary>
        public int GetMaxAnalyticsQueueCount()
        {
            return analyticsQueue.GetMaxQueueCount();
        }

        public int GetCurrentAnalyticsQueueCount()
        {
            return analyticsQueue.GetCurrentQueueCount();
        }

        /// <summary>
        /// Each call queues one signed request carrying all the given events, with the no-op
        /// DefaultHandler as its handler.
        /// </summary>
        public void ReportAnalytic(IUserSession userSession, IEnumerable<AnalyticalEvent> analyticData)
        {
            analyticsQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new ReportAnalyticRequestHandler(userSession, analyticData, DefaultHandler), auditHelper));
        }

        /// <summary>
        /// EventData must be a Dictionary&lt;string, object&gt;; any other type makes the cast
        /// throw before anything is queued.
        /// </summary>
        public void ReportAnalytic(IUserSession userSession, IAnalyticEvent analyticEvent)
        {
            ReportAnalytic(userSession, (Dictionary<string, object>)analyticEvent.EventData);
        }

        #endregion Analytics Implementation

        #region RESTPassthrough Implementation

        /// <summary>
        /// GET and DELETE send no parameters. Each REST method has one overload per handler type,
        /// and both overloads build the same request on the proxy queue.
        /// </summary>
        public void RestGetRequest(string restEndpoint, IUserSession userSession, AsyncResultHandler clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.GET, null, clientHandler), auditHelper));
        }

        public void RestGetRequest(string restEndpoint, IUserSession userSession, AsyncResultHandlerEx clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.GET, null, clientHandler), auditHelper));
        }

        /// <summary>
        /// POST passes the caller's dictionary on unchanged as the parameters.
        /// </summary>
        public void RestPostRequest(string restEndpoint, IUserSession userSession, Dictionary<string, object> postparams, AsyncResultHandler clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.POST, postparams, clientHandler), auditHelper));
        }

        public void RestPostRequest(string restEndpoint, IUserSession userSession, Dictionary<string, object> postparams, AsyncResultHandlerEx clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.POST, postparams, clientHandler), auditHelper));
        }

        /// <summary>
        /// PUT sends its raw body as the single "putpayload" parameter, so the body travels inside
        /// the signed form request.
        /// </summary>
        public void RestPutRequest(string restEndpoint, IUserSession userSession, string requestBody, AsyncResultHandler clientHandler)
        {
            Dictionary<string, object> parameters;
            parameters = new Dictionary<string, object>();
            parameters.Add("putpayload", requestBody);
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.PUT, parameters, clientHandler), auditHelper));
        }

        public void RestPutRequest(string restEndpoint, IUserSession userSession, string requestBody, AsyncResultHandlerEx clientHandler)
        {
            Dictionary<string, object> parameters;
            parameters = new Dictionary<string, object>();
            parameters.Add("putpayload", requestBody);
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.PUT, parameters, clientHandler), auditHelper));
        }

        public void RestDeleteRequest(string restEndpoint, IUserSession userSession, AsyncResultHandler clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.DELETE, null, clientHandler), auditHelper));
        }

        public void RestDeleteRequest(string restEndpoint, IUserSession userSession, AsyncResultHandlerEx clientHandler)
        {
            proxyQueue.SendRequest(new RalteroProxyFormRequest(ClientContext, new RestPassThroughRequestHandler(userSession, restEndpoint, RestPassThroughRequestHandler.RESTAction.DELETE, null, clientHandler), auditHelper));
        }

        #endregion RESTPassthrough Implementation
    }
}
