/*
 * Queue policy for analytics reports: at most 500 queued items, processed in parallel by two
 * processors at below-normal thread priority, with retries waiting in the queue.
 */
using System.Threading;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus.Proxy
{
    internal class AnalyticsQueuePolicy : IOperationQueuePolicy
    {
        public AnalyticsQueuePolicy()
        {
        }

        public int MaxItems
        {
            get
            {
                return 500;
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
                return ThreadPriority.BelowNormal;
            }
        }

        public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation)
        {
            // A new policy per operation gives each analytics request its own retry count; the
            // same instance is stored on the operation as well as returned.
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
