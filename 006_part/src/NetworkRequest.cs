/*
 * Base for requests that run as queue operations. The constructor validates the endpoint, gives
 * the request a new message id, and points the queue's completion routine at SetResponse so the
 * final result is stored on the request. Subclasses implement Send, and OnDisposing is their hook
 * for cleanup on an explicit Dispose.
 */
using System;
using System.Diagnostics;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus
{
    public abstract class NetworkRequest : QueueOperation, IDisposable
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Guid messageId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AsyncCallResult response;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        AsyncResultHandlerEx clientHandler;
        #endregion Fields

        #region Constructors

        protected NetworkRequest(Uri endpoint, AsyncResultHandlerEx clientHandler = null)
        {
            Validation.CheckNotNull(endpoint, "endpoint");

            // Without this routine, the result a finished operation reports would not be recorded
            // on the request.
            CompletionRoutine = new AsyncResultHandler(SetResponse);

            EndPoint = endpoint;
            ClientHandler = clientHandler;
            MessageId = Guid.NewGuid();
        }

        #endregion Constructors

        #region Operations

        private void SetResponse(AsyncCallResult result)
        {
            Response = result;
        }

        /// <summary>
        /// Sends a request to it's endpoint.
        /// </summary>
        public abstract AsyncCallResult Send(TimeSpan? timeout = default(TimeSpan?));

        protected virtual void OnDisposing()
        {
        }

        ~NetworkRequest()
        {
            // The finalizer passes false, so OnDisposing runs only for an explicit Dispose, never
            // during garbage collection.
            Dispose(false);
        }

        void Dispose(bool isDisposing)
        {
            if (isDisposing == true)
            {
                OnDisposing();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, so the cleanup path cannot
            // run a second time.
            GC.SuppressFinalize(this);
        }

        #endregion Operations

        #region Properties

        public Uri EndPoint { get; private set; }

        private Guid MessageId
        {
            set
            {
                messageId = value;
            }
        }

        private AsyncCallResult Response
        {
            set
            {
                response = value;
            }
        }

        private AsyncResultHandlerEx ClientHandler
        {
            set
            {
                clientHandler = value;
            }
        }

        #endregion Properties
    }
}
