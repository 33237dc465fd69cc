namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Operational parameters for the queue
    /// </summary>
    public interface IOperationQueuePolicy
    {
        /// <summary>
        /// Maximum number of operations executing in the queue
        /// </summary>
        int MaxItems { get; }

        /// <summary>
        /// Is the queue restricted to one executing operation at a time?
        /// </summary>
        bool IsSerial { get; }

        int MaxProcessors { get; }

        /// <summary>
        /// Default retry policy given the operation that failed
        /// </summary>
        IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation);

        System.Threading.ThreadPriority Priority { get; }

        RetryWaitSemantics RetryWait { get; }
    }

    public enum RetryWaitSemantics
    {
        /// <summary>
        /// Wait while retry requests happen on the execution thread of the queued operation.
        /// The queued operation is holding up the other operations because the processing
        /// thread is waiting for retry to finish.
        /// </summary>
        ExecutionThread,

        /// <summary>
        /// Defers the wait to the global request queue. The queued operation immediately retries
        /// in the queue.
        /// </summary>
        DeferredThread,

        Queued = DeferredThread,
    }

    public enum QueueState
    {
        /// <summary>
        /// Accepting requests
        /// </summary>
        Open,

        Closing,

        /// <summary>
        /// Not accepting invoke requests
        /// </summary>
        Closed,
    }
}
