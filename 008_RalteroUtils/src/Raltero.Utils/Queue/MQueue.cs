/*
 * A list-backed queue with an item limit and an Open, Closing, Closed lifecycle, on which
 * subclasses build their own insert and remove calls. Every accepted insert or removal signals an
 * auto-reset event that WaitForQueueChange waits on, and becoming non-empty, empty or full raises
 * events. Closing happens at once or after removals drain the remaining items.
 */
using System.Collections.Generic;
using Raltero.Utils.Events;
using Exception = System.Exception;
using AutoResetEvent = System.Threading.AutoResetEvent;
using ManualResetEvent = System.Threading.ManualResetEvent;
using TimeSpan = System.TimeSpan;
using Int32 = System.Int32;
using EventHandler = System.EventHandler;
using EventArgs = System.EventArgs;

namespace Raltero.Utils.Queue {
	public class MQueue<T> : System.IDisposable {
		public MQueue(string name, int maxItems = Int32.MaxValue) {
			Validation.CheckString(name, "name");
      Name = name;
      this.MaxItems = maxItems;
      queue = new List<T>();
      WaitForClose = new ManualResetEvent(false);
      ResetEvent = new AutoResetEvent(false);
		}
    IList<T> queue;		
		#region Properties
		public string Name { get; private set; }
		public int MaxItems { get; private set; }
		public int Count {
			get { return queue.Count; }
		}
		public bool IsOpen {
			get { return State == QueueState.Open;}
		}
		public bool IsClosed {
			get { return State == QueueState.Closed; }
		}
    public bool IsClosing {
      get { return State == QueueState.Closing; }
    }
    public bool IsEmpty {
      get { return Count == 0; }
    }
		#endregion

		#region Public Methods
		public void Close(bool waitForPendingItems) {
			// Takes the list lock before this, the same order RemoveQueueItemLocked uses, so the
			// two paths never wait on each other in reverse.
			lock (queue) lock (this) {
				if (State == QueueState.Open) {
					// Example: Open with 3 items and Close(true) gives Closing; a later
					// Close(false) forces Closed and clears the 3 items. Close(true) on an empty
					// queue closes at once.
					State = waitForPendingItems && !IsEmpty? QueueState.Closing : QueueState.Closed;
				}
				if (State == QueueState.Closing && !waitForPendingItems) {
					State = QueueState.Closed;
				}
			}
		}
		#endregion

		#region Native Event Methods
		protected virtual bool RemoveQueueItem(out T item, TimeSpan? timeout = null) {
      lock (queue) {
        return RemoveQueueItemLocked(out item);
      }
    }
    protected bool RemoveQueueItemLocked(out T item) {
      lock (queue) {
        bool hasItem;
        item = default(T);
        // An empty queue returns false and signals nothing. Removal is allowed in any state, which
        // is how a Closing queue drains.
        if (hasItem = queue.Count > 0) {
          item = SelectItemToRemove();
          if (queue.Count == 0) {
            bool isClosing = false;
            lock (this) {
              if (isClosing = IsClosing) {
                State = QueueState.Closed;
              }
            }
            if (!isClosing) {
              OnEmpty();
            }
          }
          SetQueueChanged();
        }
        return hasItem;
      }
    }
    /// <summary>
    /// Default order is first in, first out; an override must also take the item out of the list,
    /// since the count is checked right after.
    /// </summary>
    protected virtual T SelectItemToRemove() {
      var item = queue[0];
      queue.RemoveAt(0);
      return item; ;
    }
		protected virtual bool InsertQueueItem(T item, TimeSpan? timeout = null) {
      lock (queue) {
        return InsertQueueItemLocked(item);
      }
		}
    protected bool InsertQueueItemLocked(T item) {
      lock (queue) {
        bool hasItem;
        // With MaxItems 2: the first insert raises the not-empty event, the second raises the full
        // event, and a third returns false. State is not checked here.
        if (hasItem = MaxItems > queue.Count) {
          InsertItemIntoQueue(item);
          if (queue.Count == 1) {
            OnNotEmpty();
          }
          if (MaxItems == queue.Count) {
            OnFull();
          }
          SetQueueChanged();
        }
        return hasItem;
      }
    }
    protected virtual void InsertItemIntoQueue(T item) {
      queue.Add(item);
    }
		protected bool WaitForQueueChange(TimeSpan? timeout = null) {
			// A null timeout becomes -1 ms, an infinite wait. Being auto-reset, each Set releases
			// one waiter, and a Set with no waiter stays pending for the next one.
			return ResetEvent.WaitOne(timeout.HasValue ? timeout.Value : TimeSpan.FromMilliseconds(-1));
		}
		protected void SetQueueChanged() {
			ResetEvent.Set();
		}
		#endregion

		#region Native Events
    EventHandler closedListeners;
		EventHandler closingListeners;
    EventHandler queueEmptyListeners;
		EventHandler queueItemListeners;
    EventHandler queueFullListeners;
		void OnClosing() {
			if (closingListeners != null) {
				EventHelpers.FireEvent(closingListeners, this, EventArgs.Empty);
			}
		}
    void OnClosed() {
      if (closedListeners != null) {
        EventHelpers.FireEvent(closedListeners, this, EventArgs.Empty);
      }
		}
		void OnNotEmpty() {
			if (queueItemListeners != null) {
				EventHelpers.FireEvent(queueItemListeners, this, EventArgs.Empty);
			}
		}
    void OnEmpty() {
      if (queueEmptyListeners != null) {
        EventHelpers.FireEvent(queueEmptyListeners, this, EventArgs.Empty);
      }
    }
    void OnFull() {
      if(queueFullListeners != null) {
        EventHelpers.FireEvent(queueFullListeners, this, EventArgs.Empty);
      }
    }
		#endregion

		#region Implmentation
    QueueState state;
    QueueState State {
      get { lock (this) {  return state; } }
      set {
        if (state != value) {
          state = value;
          // On Closed the close waiters are released and listeners notified before the items are
          // cleared, and the change event is set so one blocked waiter wakes to see the closed
          // state.
          if (state == QueueState.Closed) {
            WaitForClose.Set();
            OnClosed();
            queue.Clear();
            ResetEvent.Set();
          } else if (state == QueueState.Closing) {
            OnClosing();
          }
        }
      }
    }
    ManualResetEvent WaitForClose { get; set; }
    AutoResetEvent ResetEvent { get; set; }
		#endregion

		#region IDisposable
		~MQueue() {
			Dispose(false);
		}
		protected virtual void Dispose(bool isDisposing) {
			// Only an explicit Dispose releases the list and wait handles; the finalizer path does
			// nothing.
			if (isDisposing) {
        queue = null;
        WaitForClose.Close();
        WaitForClose = null;
        ResetEvent.Close();
        ResetEvent = null;
			}
		}
		#region IDisposable Members
		public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
		}
		#endregion
		#endregion
	}
}
