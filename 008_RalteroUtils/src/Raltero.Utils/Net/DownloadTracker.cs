/*
 * Keeps the observable state of one download: the download driver calls its IDownloadEvents and
 * IDownloadTrackerEvents methods, each of which records size, progress or error and moves State,
 * and every state change is announced to StateChanged subscribers under a lock that callers may
 * share across trackers.
 */
using System;
using System.Diagnostics;

namespace Raltero.Utils.Net {

  public class DownloadTracker : IDownloadEvents, IDownloadTrackerEvents {
    public enum DownloadState {
      Pending,
      Started,
      Active,
      Paused,
      Complete,
      Cancelled,
      Failed,
      Running = Active,
      Error = Failed,
      Aborted = Cancelled,
      Initialized = Started,
      Completed = Complete
    }
    DownloadState state;
    EventHandler<EventArgs> stateChangeListeners;
    readonly object stateChangeLockObject;
    public DownloadTracker(string url, object userData, object stateChangeLockObj) {
      Validation.CheckString(url, "url");
      Url = url;
      UserData = userData;
      // state already defaults to Pending, so this assignment returns early without taking the
      // lock, which matters because the lock object is only assigned a few lines below.
      State = DownloadState.Pending;
      Size = -1;
      this.stateChangeLockObject = stateChangeLockObj ?? this;
    }
    
    public DownloadState State {
      get {
        return state;
      }
      private set {
        // Repeated Active assignments still notify, so subscribers see one event per received data
        // block; other repeats are ignored.
        if (state == value && value != DownloadState.Active) {
          return;
        }
        lock (this.stateChangeLockObject) {
          this.state = value;
          if (this.stateChangeListeners != null) {
            this.stateChangeListeners(this, EventArgs.Empty);
          }
        }
      }
    }
    public event EventHandler<EventArgs> StateChanged {
      add {
        this.stateChangeListeners += value;
        // A new subscriber is called at once so it can read the current state without waiting for
        // a change.
        value(this, EventArgs.Empty);
      }
      remove { this.stateChangeListeners -= value; }
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string Url { set; get; }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public object UserData { get; private set; }

    public long Size { get; private set; }

    public ulong BytesRead { get; private set; }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    Exception Error { set; get; }

    public T GetUserData<T>() {
      return (T)this.UserData;
    }
        #region IDownloadEvents Members

    void IDownloadEvents.OnStart(string url, long expectedSize) {
      Size = expectedSize;
      State = DownloadState.Started;
    }

    void IDownloadEvents.OnComplete() {
      State = DownloadState.Complete;
    }

    void IDownloadEvents.OnCancel() {
      State = DownloadState.Cancelled;
    }

    void IDownloadEvents.OnFailed(Exception error) {
      Error = error;
      State = DownloadState.Failed;
    }
    #endregion

    public bool IsFinal {
      get {
        // Complete, Cancelled and Failed are the last three enum values, so this holds for exactly
        // those end states and their aliases.
        return State >= DownloadState.Complete;
      }
    }

    #region IDownloadTrackerEvents Members

    void IDownloadTrackerEvents.OnActive(ulong bytesReceived, float percentComplete) {
      BytesRead = bytesReceived;
      State = DownloadState.Active;
    }

    void IDownloadTrackerEvents.OnPaused() {
      State = DownloadState.Paused;
    }

    #endregion
  }
}
