/*
 * Wraps one unit of queued work: the queue calls the explicit Execute, which runs the subclass's
 * OnExecute unless the operation is canceled, and moves State through Executing, PendingComplete,
 * then Retrying or Complete as the queue calls BeginRetries and Complete. State is the only shared
 * progress flag.
 */
using System;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Base class for an operation that is executed from a queue.
    /// </summary>
    public abstract class QueueOperation : IQueueOperation
    {
        #region QueueOpState enum
        protected enum QueueOpState
        {
            None,
            Canceled,
            Executing,
            PendingComplete,
            Complete,
            Retrying
        }
        #endregion

        protected abstract AsyncCallResult OnExecute(TimeSpan? timeout);

        protected QueueOpState State { get; set; }

        protected virtual AsyncCallResult CreateCancelResult()
        {
            return new AsyncCallResult(new OperationCanceledException(GetCancelMessage()));
        }

        protected virtual string GetCancelMessage()
        {
            return null;
        }

        /// <summary>
        /// A canceled operation never reaches OnExecute and yields an OperationCanceledException
        /// result instead.
        /// </summary>
        AsyncCallResult IQueueOperation.Execute(TimeSpan? timeout)
        {
            if (this.IsCanceled)
            {
                return CreateCancelResult();
            }

            this.State = QueueOpState.Executing;
            try
            {
                return OnExecute(timeout);
            }
            finally
            {
                // Runs in finally, so State leaves Executing even when OnExecute throws.
                this.State = QueueOpState.PendingComplete;
            }
        }

        public bool IsCanceled
        {
            get { return State == QueueOpState.Canceled; }
        }

        void IQueueOperation.BeginRetries()
        {
            State = QueueOpState.Retrying;
        }

        void IQueueOperation.Complete()
        {
            State = QueueOpState.Complete;
        }

        public IQueueRetryPolicy RetryPolicy { get; set; }
        public AsyncResultHandler CompletionRoutine { get; protected set; }
    }
}
