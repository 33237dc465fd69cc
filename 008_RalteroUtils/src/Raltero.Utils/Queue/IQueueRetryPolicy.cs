using System;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Interface for determining whether an operation can be retried
    /// </summary>
    /// <remarks>
    /// It is possible that a retry policy is immutable and could be shared globally.
    /// If multiple queue operations are derived from one another with the same policies,
    /// a global policy could handle both.  A policy that counts the number of trials
    /// will likely need to assume a lifetime equal to the associated operation.
    /// </remarks>
    public interface IQueueRetryPolicy
    {
        bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime);
    }
}
