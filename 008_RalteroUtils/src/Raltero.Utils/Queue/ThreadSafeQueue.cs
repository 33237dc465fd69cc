using System;
using System.Threading;

namespace Raltero.Utils.Queue
{
    /// <summary>
    /// Thread safe queue object.
    /// </summary>
    /// <typeparam name="T">The type of the items in the queue.</typeparam>
    public class ThreadSafeQueue<T> : MQueue<T>
    {
        private QueueStats queueStats;
        public bool giveUpWhenFull;
        private delegate void ActionCallback();
        public static readonly TimeSpan InfiniteTimeout = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// Creates a thread safe queue object.
        /// </summary>
        /// <param name="name">The name of the queue</param>
        /// <param name="maxItems">The queue depth.</param>
        public ThreadSafeQueue(string name, int maxItems = int.MaxValue)
            : base(name, maxItems)
        {
            queueStats = new QueueStats();
            ReadWriteLock = new ReaderWriterLock();
        }

        /// <summary>
        /// Gets or sets the read write Reader/Writer Lock mechanism.
        /// </summary>
        /// <value>The read write.</value>
        private ReaderWriterLock ReadWriteLock { get; set; }

        /// <summary>
        /// Inserts an item into the queue and waits for completion if requested.
        /// </summary>
        /// <param name="item">The item to be inserted.</param>
        /// <param name="timeout">The maximum amount of time to wait for an insert.</param>
        /// <exception cref="QueueClosedException">Insert queue has been closed.</exception>
        /// <exception cref="QueueFullException">Insert queue is full.</exception>
        public void Insert(T item, TimeSpan? timeout = null) { InsertQueueItem(item, timeout); }

        /// <summary>
        /// Inserts an item in a threadsafe manner.
        /// </summary>
        /// <param name="item">The item to insert into the queue.</param>
        /// <param name="timeout">[Optional] The maximum amount of time to wait for an insert.</param>
        /// <returns>The result.</returns>
        /// <exception cref="QueueClosedException">The queue is closed.</exception>
        /// <exception cref="QueueFullException">The queue is full.</exception>
        protected override bool InsertQueueItem(T item, TimeSpan? timeout = null)
        {
            var maxWaitTime = DateTime.MaxValue;

            // Convert our wait time to an absolute time.
            if (timeout.HasValue)
            {
                maxWaitTime = DateTime.UtcNow.Add(timeout.Value);
            }

            DateTime? startWaitTime = null;
            try
            {
                while (true)
                {
                    // Check if the queue has been closed.
                    if (IsOpen == false)
                    {
                        throw new QueueClosedException();
                    }

                    // Wait for the queue to become available.
                    ReadWriteLock.AcquireWriterLock(CalculateWaitTime(maxWaitTime, () =>
                    {
                        if (timeout.HasValue == false || timeout > TimeSpan.Zero)
                        {
                            throw new QueueFullException(string.Format("The queue '{0}' is full", Name));
                        }
                    }));

                    try
                    {
                        // Check if there is available space, and insert if available.
                        if (InsertQueueItemLocked(item))
                        {
                            queueStats.OnInsert(Count, startWaitTime);
                            return true;
                        }
                    }
                    finally
                    {
                        ReadWriteLock.ReleaseWriterLock();
                    }

                    // No insert happened, mark the start time if needed.
                    startWaitTime = startWaitTime ?? DateTime.UtcNow;

                    // Wait for maximum time, or until the queue is ready to insert.
                    if (giveUpWhenFull || WaitForQueueChange(TimeSpan.FromMilliseconds(CalculateWaitTime(maxWaitTime, () =>
                        {
                            throw new QueueFullException(string.Format("The queue '{0}' is full", Name));
                        }))) == false)
                    {
                        throw new QueueFullException(string.Format("The queue '{0}' is full", Name));
                    }
                }
            }
            catch (ApplicationException e)
            {
                throw new QueueFullException(string.Format("The queue '{0}' is full", Name), e);
            }
        }

        /// <summary>
        /// Gets the item from the queue and removes it.
        /// </summary>
        /// <param name="timeout">Optional maximum time to wait for an item.</param>
        /// <returns>The item.</returns>
        /// <exception cref="QueueClosedException">The queue has been closed.</exception>
        /// <exception cref="QueueEmptyException">Queue is empty.</exception>
        public T GetItem(TimeSpan? timeout = null)
        {
            T item;
            RemoveQueueItem(out item, timeout);
            return item;
        }

        /// <summary>
        /// Removes an item from the queue in a threadsafe manner.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <param name="timeout">[Optional] The maximum amount of time to wait.</param>
        /// <returns><c>true</c> if an item was removed, <c>false</c> otherwise.</returns>
        /// <exception cref="QueueClosedException">The queue has been closed.</exception>
        /// <exception cref="QueueEmptyException">The queue is empty.</exception>
        protected override bool RemoveQueueItem(out T item, TimeSpan? timeout)
        {
            item = default(T);
            var maxWaitTime = DateTime.MaxValue;

            // Convert our wait time to an absolute time.
            if (timeout.HasValue)
            {
                maxWaitTime = DateTime.UtcNow.Add(timeout.Value);
            }

            DateTime? startWaitTime = null;
            try
            {
                while (true)
                {
                    // Check if the queue has been closed.
                    if (IsClosed)
                    {
                        throw new QueueClosedException();
                    }

                    // Wait for the queue to become available.
                    ReadWriteLock.AcquireWriterLock(CalculateWaitTime(maxWaitTime, () =>
                    {
                        if (timeout.HasValue == false || timeout > TimeSpan.Zero)
                        {
                            throw new QueueEmptyException(string.Format("The queue '{0}' is empty", Name));
                        }
                    }));

                    try
                    {
                        // Remove an item if one is available.
                        if (RemoveQueueItemLocked(out item))
                        {
                            queueStats.OnGet(startWaitTime);
                            return true;
                        }
                    }
                    finally
                    {
                        ReadWriteLock.ReleaseWriterLock();
                    }

                    // No item was removed, mark the start time if needed.
                    startWaitTime = startWaitTime ?? DateTime.UtcNow;

                    // Wait for maximum time, or until an item is available.
                    if (WaitForQueueChange(TimeSpan.FromMilliseconds(CalculateWaitTime(maxWaitTime, () =>
                        {
                            throw new QueueEmptyException(string.Format("The queue '{0}' is empty", Name));
                        }))) == false)
                    {
                        throw new QueueEmptyException(string.Format("The queue '{0}' is empty", Name));
                    }
                }
            }
            catch (ApplicationException e)
            {
                throw new QueueEmptyException(string.Format("The queue '{0}' is empty", Name), e);
            }
        }

        private static int CalculateWaitTime(DateTime maxWaitTime, ActionCallback action)
        {
            if (maxWaitTime < DateTime.UtcNow && action != null)
            {
                action.Invoke();
            }

            double remaining = (maxWaitTime - DateTime.UtcNow).TotalMilliseconds;
            return (int)Math.Max(0, Math.Min(int.MaxValue, remaining));
        }

        #region Destructor
        ~ThreadSafeQueue()
        {
            Dispose(false);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.ReadWriteLock = null;
            }
        }
        #endregion
    }
}
