using Raltero.Api;
using Raltero.Network;
using Raltero.Utils;
using System;

namespace Raltero.Core
{
    public class RalteroRetryingTaskHelper : IRetryPolicy
    {
        /// <summary>
        /// Number of seconds before the task should be retried
        /// </summary>
        private float waitTime = 0.5f;
        /// <summary>
        /// Maximum amount of time that can be waited before retrying
        /// </summary>
        private const float maxWaitTime = 32.0f;
        /// <summary>
        /// The registered on complete event handler
        /// </summary>
        private AsyncResultHandler onCompleteHandler;

        /// <summary>
        /// IRetryPolicy Constructor
        /// </summary>
        /// <param name="onCompleteHandler">The method to call when the call is complete. This is guaranteed to not be called until either the CanAccept is not set or CanAccept returns a True value</param>
        public RalteroRetryingTaskHelper(AsyncResultHandler onCompleteHandler)
        {
            this.onCompleteHandler = onCompleteHandler;
        }

        /// <summary>
        /// Called to determine if the asyncResult is acceptable
        /// </summary>
        /// <param name="result">THe AsyncCallResult instance to determine if its acceptable</param>
        /// <param name="retryWaitTime">If this method returns false the retryWaitTime should be set for when the call is to be retried</param>
        /// <returns></returns>
        public bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime)
        {
            retryWaitTime = null;

            //Do retrying on connection lost
            var protException = result.Exception as ProxyClientException;
            if (protException != null && protException.ErrorCode == -1)
            {
                retryWaitTime = TimeSpan.FromSeconds(RetryWaitTime());
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method gets invoked once the method reports that it is acceptable
        /// </summary>
        /// <param name="result">The result of the call</param>
        public void OnCompleteHandler(AsyncCallResult result)
        {
            this.onCompleteHandler(result);
        }

        /// <summary>
        /// Gets the retry wait time in seconds
        /// </summary>
        private float RetryWaitTime()
        {
            float returnValue = this.waitTime;
            this.waitTime *= 2;
            if (this.waitTime > RalteroRetryingTaskHelper.maxWaitTime)
            {
                this.waitTime = RalteroRetryingTaskHelper.maxWaitTime;
            }

            return returnValue;
        }
    }
}
