/*
 * Runs IQueueOperation items on background worker threads that pull from a bounded
 * ThreadSafeQueue. Each worker executes an operation, then asks the operation's retry policy, or
 * else the queue policy's, whether the result is acceptable; accepted results run the completion
 * routine, rejected ones are retried after a sleep on the same thread or put back on the queue.
 * OnIdleChanged reports idle transitions.
 */
using ManualResetEvent = System.Threading.ManualResetEvent;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;
using TimeSpan = System.TimeSpan;

namespace Raltero.Utils.Queue {
  public class OperationQueue {
		#region Ctors
    public OperationQueue(string name, IOperationQueuePolicy queuePolicy) {
      Validation.CheckString(name, "name");
      Validation.CheckNotNull(queuePolicy, "queuePolicy");

      Name = name;
      QueuePolicy = queuePolicy;      
      suspendEvent = new ManualResetEvent(true);
      // Name, policy, suspend event and lock must all exist before Init, because Init starts the
      // workers and they use them immediately.
      InternalLock = new object();
      Init();
		}

		void Init() {
			InitializeQueues();
			CreateRequestThreads();
		}
		void InitializeQueues() {
      operationQueue = new ThreadSafeQueue<IQueueOperation>(string.Format("{0}_queue", Name), QueuePolicy.MaxItems);
		}
		protected virtual void OnIdleChanged(bool isIdle) {
		}
		void CreateRequestThreads() {
      // A serial policy gets exactly one worker, regardless of MaxProcessors.
      var processors = QueuePolicy.IsSerial ? 1 : QueuePolicy.MaxProcessors;
			for(int i = 0; i < processors; i++) {
        CreateThread(ProcessRequests).Start();
			}
		}

		Thread CreateThread(ThreadStart threadStart) {
			// Background threads do not keep the process alive; a queue named jobs gets threads
			// named OperationQueue["jobs"].
			return new Thread(threadStart) {
				IsBackground = true,
        Priority = this.QueuePolicy.Priority,
        Name = string.Format("{0}[\"{1}\"]", GetType().Name, Name)
			};
		}
		#endregion
		#region Thread Activity Monitoring
		void AddActiveRequest() {
			lock(InternalLock) {
				// Only the 0-to-1 and 1-to-0 transitions call OnIdleChanged, and they do so while
				// holding InternalLock.
				if (activeRequests++ == 0) {
					OnIdleChanged(false);
				}
			}
		}
		void CompleteActiveRequest() {
			lock(InternalLock) {
				if (activeRequests > 0) {
					if (--activeRequests == 0) {
						OnIdleChanged(true);
					}
				}
			}
		}

		#endregion
		protected IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation) {
			var retryPolicy = operation.RetryPolicy;
			if (retryPolicy == null) {
				retryPolicy = QueuePolicy.GetRetryPolicy(operation);
			}

			return retryPolicy;
		}
		protected virtual void OnComplete(IQueueOperation operation) {
		}
		protected virtual bool CompleteOperation(IQueueOperation operation, AsyncCallResult result) {
			var retryPolicy = GetRetryPolicy(operation);
			TimeSpan? delayTime = null;
			bool requestAccepted = true;
			// Without a retry policy every result is accepted.
			if (retryPolicy != null) {
				requestAccepted = retryPolicy.CanAccept(result, out delayTime);
			}
			if (requestAccepted) {
				try {
          operation.CompletionRoutine(result);
				}
				finally {
					operation.Complete();
				}
        OnComplete(operation);
			}
			else {
        operation.BeginRetries();
				// Waiting retries sleep on this worker and return false, so ProcessRequests
				// executes the same operation again; requeued retries return true so the worker
				// moves on and the operation runs again when next taken from the queue.
				if (QueuePolicy.IsSerial || QueuePolicy.RetryWait == RetryWaitSemantics.ExecutionThread) { // Wait
					Thread.Sleep(delayTime.Value);
				}
				else { // Requeue
					operationQueue.Insert(operation);
					requestAccepted = true;
				}
			}
			return requestAccepted;
		}
		#region Thread Worker Implementation
		void ProcessRequests() {
			while (true) {
				try {
					suspendEvent.WaitOne();
          var request = operationQueue.GetItem();
          if (request.IsCanceled) {
            continue;
          }
					try {
						AddActiveRequest();
						AsyncCallResult response = null;
						do {
							response = request.Execute();
						} while (false == CompleteOperation(request, response));
					}
					finally {
						CompleteActiveRequest();
					}
				}
				catch (QueueClosedException) {
					// Closing the queue ends a worker through QueueClosedException; any other
					// exception is written to the console and the worker keeps running.
					break;
				}
				catch (System.Exception ex) {
          System.Console.Out.WriteLine(ex);
				}
			}
		}
		#endregion
		#region Properties
		protected object InternalLock { get; private set; }
		protected ThreadSafeQueue<IQueueOperation> Queue { get { return operationQueue; } }
    public string Name { get; private set; }
		public IOperationQueuePolicy QueuePolicy { get; private set; }
    #endregion

    #region Instance Data
    ThreadSafeQueue<IQueueOperation> operationQueue;
    ManualResetEvent suspendEvent;
    int suspendResumeCount;
    int activeRequests;
    #endregion

    #region Implementation
    public virtual void Close(bool waitForPendingItems) {
      operationQueue.Close(waitForPendingItems);
    }
    #endregion
  }
}
