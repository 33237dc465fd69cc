/*
 * Inspects AsyncCallResult values, reports an optional retry wait time through an out parameter,
 * and receives completed results.
 */
using System;
using Raltero.Utils;

namespace Raltero.Api
{
    public interface IRetryPolicy
    {
        bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime);

        void OnCompleteHandler(AsyncCallResult result);
    }
}
