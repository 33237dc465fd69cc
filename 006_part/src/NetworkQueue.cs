using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Services;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus
{
    public class NetworkQueue : OperationQueue
    {
        #region Fields

        ThreadSafeQueue<NetworkRequest> responseQueue;

        #endregion

        #region Constructors

        public NetworkQueue(string name, IOperationQueuePolicy queuePolicy)
            : base (name, queuePolicy)
        {
        }

        #endregion

        #region Operations

        public int GetMaxQueueCount()
        {
            return Queue.MaxItems;
        }

        public int GetCurrentQueueCount()
        {
            return Queue.Count;
        }

        public void SetGiveUpWhenFull(bool giveUp)
        {
            Queue.giveUpWhenFull = giveUp;
        }

        protected override void OnIdleChanged(bool isIdle)
        {
            if (isIdle == true && Queue.IsClosed == true)
            {
                // Once to the command queue above has been closed immediately
                // and all the queued items have been purged, all command
                // operations will be reported as complete.  It is now safe
                // to close the response queue.  As we noted above, we did not
                // close it when the main queue was closed because there
                // were operations in the queue at the time, and they would
                // still get reported as complete or canceled.
                ResponseQueue.Close(true);
            }
        }

        protected override void OnComplete(IQueueOperation operation)
        {
            ResponseQueue.Insert(operation as NetworkRequest);
        }

        #endregion

        #region Properties

        ThreadSafeQueue<NetworkRequest> ResponseQueue
        {
            get
            {
                // Lazy construction of response queue.
                lock (InternalLock)
                {
                    if (responseQueue == null)
                    {
                        responseQueue = new ThreadSafeQueue<NetworkRequest>(string.Format("{0}_responseQueue", Name), QueuePolicy.MaxItems);
                    }
                }

                return responseQueue;
            }
        }

        #endregion

        #region OperationQueue Overrides

        /// <summary>
        /// Closes this client.
        /// </summary>
        /// <param name="waitForPendingItems">If set to <c>true</c> will flush the command queue before closing the service.</param>
        public override void Close(bool waitForPendingItems)
        {
            base.Close(waitForPendingItems);

            if (waitForPendingItems == false)
            {
                // When both the command queue and response queue are closed simultaneously,
                // we get something of a race.  The command queue may be closed first and we'll
                // insert the response in the response queue, but then the response queue closes
                // unexpectedly.  If we allow the purge to go, we can simply close the response
                // queue now.
                ResponseQueue.Close(false);
            }
        }

        #endregion

        #region Operations Code

        // Send Message to Backend

        public void SendRequest(NetworkRequest request, TimeSpan? timeout = default(TimeSpan?))
        {
            Validation.CheckNotNull(request, "request");

            Queue.Insert(request, timeout);
        }

        public NetworkRequest ReadResponse(TimeSpan? timeout = default(TimeSpan?))
        {
            return ResponseQueue.GetItem(timeout);
        }

        #endregion
    }
}
