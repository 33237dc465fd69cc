/*
 * Queue policy for REST pass-through calls: at most 50 queued items, processed in parallel by two
 * processors at normal thread priority, with retries waiting in the queue.
 */
using System.Threading;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus.Proxy
{
    internal class ProxyQueuePolicy : IOperationQueuePolicy
    {
        public ProxyQueuePolicy()
        {
        }

        public int MaxItems
        {
            get
            {
                return 50;
            }
        }

        public bool IsSerial
        {
            get
            {
                return false;
            }
        }

        public int MaxProcessors
        {
            get
            {
                return 2;
            }
        }

        public ThreadPriority Priority
        {
            get
            {
                return ThreadPriority.Normal;
            }
        }

        public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation)
        {
            // Each operation gets a fresh retry policy, so retry counts are never shared between
            // requests; the same instance is stored on the operation as well as returned.
            IQueueRetryPolicy retryPolicy = new SimpleRetryPolicy();

            operation.RetryPolicy = retryPolicy;

            return retryPolicy;
        }

        public RetryWaitSemantics RetryWait
        {
            get
            {
                return RetryWaitSemantics.Queued;
            }
        }
    }
}
