/*
 * Accepts any result with a value. Each failed result waits five seconds, and the third failure is
 * accepted because the count falls from 3 to 0.
 */
using System;
using Raltero.Utils;
using Raltero.Utils.Queue;

namespace Raltero.NetworkPlus.Proxy
{
    internal class SimpleRetryPolicy : IQueueRetryPolicy
    {
        const int MaxRetries = 3;
        const float DefaultTimeout = 5;

        private int retryCount = MaxRetries;

        public bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime)
        {
            retryWaitTime = TimeSpan.FromSeconds(DefaultTimeout);
            return (result.HasResult || (--retryCount <= 0));
        }
    }
}
