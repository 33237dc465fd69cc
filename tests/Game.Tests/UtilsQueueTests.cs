using System;
using System.Collections.Generic;
using System.Threading;
using Raltero.Utils;
using Raltero.Utils.Queue;
using Xunit;

namespace Game.Tests
{
    public class UtilsQueueTests
    {
        class Policy : IOperationQueuePolicy
        {
            public bool Serial;
            public RetryWaitSemantics Wait;
            public int MaxItems { get { return 20; } }
            public bool IsSerial { get { return Serial; } }
            public int MaxProcessors { get { return 2; } }
            public ThreadPriority Priority { get { return ThreadPriority.Normal; } }
            public RetryWaitSemantics RetryWait { get { return Wait; } }
            public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation) { return operation.RetryPolicy = new UpTo3Tries(); }
        }

        // Accepts a result, or the third failure (one per operation, as the queue policies of 006 attach it).
        class UpTo3Tries : IQueueRetryPolicy
        {
            int failures;
            public bool CanAccept(AsyncCallResult result, out TimeSpan? retryWaitTime)
            {
                retryWaitTime = TimeSpan.FromMilliseconds(10);
                return result.HasResult || ++failures >= 3;
            }
        }

        class TestQueue : OperationQueue
        {
            public TestQueue(IOperationQueuePolicy policy) : base("test", policy) { }
            public void Send(IQueueOperation operation) { Queue.Insert(operation); }
        }

        // Fails its first `failures` runs, then answers its id.
        class Op : QueueOperation
        {
            readonly int id;
            int failures;
            public int Runs;
            public AsyncCallResult Result;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public Op(int id, int failures, List<int> completed)
            {
                this.id = id;
                this.failures = failures;
                CompletionRoutine = result =>
                {
                    lock (completed) { completed.Add(id); }
                    Result = result;
                    Done.Set();
                };
            }

            protected override AsyncCallResult OnExecute(TimeSpan? timeout)
            {
                Runs++;
                return failures-- > 0 ? new AsyncCallResult(new InvalidOperationException("down")) : new AsyncCallResult(id);
            }
        }

        [Fact]
        public void ThreadSafeQueueIsFifoAndReportsEmptyFullAndClosed()
        {
            var queue = new ThreadSafeQueue<int>("q", 2);
            queue.Insert(1);
            queue.Insert(2);
            Assert.Throws<QueueFullException>(() => queue.Insert(3, TimeSpan.Zero));
            Assert.Equal(1, queue.GetItem());
            Assert.Equal(2, queue.GetItem(TimeSpan.Zero));
            Assert.Throws<QueueEmptyException>(() => queue.GetItem(TimeSpan.FromMilliseconds(20)));

            queue.Insert(4);
            queue.Close(true);                          // closing: no inserts, pending items still served
            Assert.Throws<QueueClosedException>(() => queue.Insert(5));
            Assert.Equal(4, queue.GetItem());
            Assert.True(queue.IsClosed);
            Assert.Throws<QueueClosedException>(() => queue.GetItem());
        }

        [Fact]
        public void SerialQueueRunsOperationsInOrder()
        {
            var completed = new List<int>();
            var queue = new TestQueue(new Policy { Serial = true });
            var ops = new List<Op>();
            for (int i = 0; i < 5; i++)
            {
                ops.Add(new Op(i, 0, completed));
                queue.Send(ops[i]);
            }

            Assert.True(ops[4].Done.Wait(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, completed);
            Assert.Equal(3, ops[3].Result.GetResult<int>());
            queue.Close(false);
        }

        [Theory]
        [InlineData(true, RetryWaitSemantics.ExecutionThread)]
        [InlineData(false, RetryWaitSemantics.Queued)]
        public void FailedOperationIsRetriedByItsPolicy(bool serial, RetryWaitSemantics wait)
        {
            var completed = new List<int>();
            var queue = new TestQueue(new Policy { Serial = serial, Wait = wait });
            var recovers = new Op(1, 2, completed);
            var staysDown = new Op(2, 10, completed);

            queue.Send(recovers);
            queue.Send(staysDown);

            Assert.True(recovers.Done.Wait(5000));
            Assert.True(staysDown.Done.Wait(5000));
            Assert.Equal(3, recovers.Runs);
            Assert.Equal(1, recovers.Result.GetResult<int>());
            Assert.Equal(3, staysDown.Runs);            // the policy gives up after the third failure
            Assert.IsType<InvalidOperationException>(staysDown.Result.Exception);
            queue.Close(false);
        }
    }
}
