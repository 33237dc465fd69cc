using System;
using System.Collections.Generic;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Defines an asynchronous operation to be invoked late by the underlying work queue
    /// </summary>
    /// <remarks>
    /// Derived operations must clean-up state in the destructor. Cancel any asynchronous operations waiting on this object first.
    /// </remarks>
    public interface IQueueOperation
    {
        /// <summary>
        /// The invoked operation. This should block and wait for the operation result.
        /// </summary>
        /// <param name="timeout">Blocks the current thread, in addition to any calls made internally, for a certain amount of time.</param>
        AsyncCallResult Execute(TimeSpan? timeout = null);

        /// <summary>
        /// Indicates whether the operation is in the cancel state.
        /// </summary>
        bool IsCanceled { get; }

        IQueueRetryPolicy RetryPolicy { get; set; }


        AsyncResultHandler CompletionRoutine { get; }

        /// <summary>
        /// Called just before calling ExecuteOperation and occurs when a retry request gets queued.
        /// Derived classes can use this to maintain retry counters.
        /// </summary>
        void BeginRetries();

        void Complete();
    }
}
