namespace Raltero.SideLoading
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Raltero.Utils;
    using Raltero.Utils.Events;
    using Raltero.Utils.Net;

    /// <summary>
    /// A group of download items that are started, paused and tracked together.
    /// </summary>
    public class DownloadSet
    {
        /// <summary>
        /// Aggregates specified directly and generated downloadItems.
        /// </summary>
        private Dictionary<string, DownloadItem> downloadItems;

        /// <summary>
        /// Floor to ensure listeners are only updated at regular intervals.
        /// </summary>
        private float lastUpdatePercent;

        /// <summary>
        /// Cached value only updated upon completeness
        /// </summary>
        private IDownloadStats downloadStats;

        /// <summary>
        /// Interested parties to be notified of completeness of this set.
        /// </summary>
        private EventHandler<EventArgs> setCompleteListeners;

        /// <summary>
        /// Interested parties to be notified of completion of individual items
        /// </summary>
        private EventHandler<EventArgs> itemCompleteListeners;

        /// <summary>
        /// Interested parties to be notified of intermittent progress.
        /// </summary>
        private EventHandler<EventArgs> updateListeners;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadSet"/> class.
        /// </summary>
        /// <param name="userData">userData object to bind to this instance</param>
        public DownloadSet(object userData)
        {
            this.UserData = userData;
        }

        /// <summary>
        /// Notification that progress may have changed.
        /// </summary>
        public event EventHandler<EventArgs> Update
        {
            add
            {
                this.updateListeners += value;
            }

            remove
            {
                this.updateListeners -= value;
            }
        }

        /// <summary>
        /// Notification that this set has completed
        /// </summary>
        public event EventHandler<EventArgs> DownloadComplete
        {
            add
            {
                this.setCompleteListeners += value;

                if (this.CheckComplete())
                {
                    value(this, EventArgs.Empty);
                }
            }

            remove
            {
                this.setCompleteListeners -= value;
            }
        }

        /// <summary>
        /// Notification that a member item of this set has finished.
        /// </summary>
        public event EventHandler<EventArgs> ItemComplete
        {
            add
            {
                this.itemCompleteListeners += value;
            }

            remove
            {
                this.itemCompleteListeners -= value;
            }
        }
        
        /// <summary>
        /// Gets user data that can be cast to application specific type
        /// </summary>
        public object UserData { get; private set; }

        /// <summary>
        /// Get enumerator of contained downloadItems.
        /// </summary>
        public IEnumerable<DownloadItem> DownloadItems
        {
            get
            {
                return this.InternalDownloadItems.Values;
            }
        }

        /// <summary>
        /// Gets Completeness flag
        /// </summary>
        public bool IsComplete { get; private set; }

        /// <summary>
        /// Gets IsIndeterminate flag
        /// </summary>
        public bool IsIndeterminate { get; private set; }

        /// <summary>
        /// Gets total size of this set in bytes, or -1 if unknown.
        /// </summary>
        public long TotalSize { get; private set; }
        
        /// <summary>
        /// Gets completeness between 0.0 and 1.0
        /// </summary>
        public float PercentComplete
        {
            get
            {
                if (this.IsIndeterminate)
                {
                    return 0.5f;
                }

                var result = 0.0f;
                if (this.TotalSize > 0)
                {
                    ulong total = 0;

                    lock (this)
                    {
                        foreach (var item in this.DownloadItems)
                        {
                            if (item.DownloadTracker != null)
                            {
                                if (item.DownloadTracker.IsFinal)
                                {
                                    if (item.DownloadTracker.State == DownloadTracker.DownloadState.Complete)
                                    {
                                        total += item.DownloadTracker.BytesRead;
                                    }
                                }
                                else
                                {
                                    total += item.DownloadTracker.BytesRead;
                                }
                            }
                        }
                    }

                    result = (float)total / this.TotalSize;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets time it took to download this thing
        /// </summary>
        public IDownloadStats DownloadStats
        {
            get
            {
                if (this.downloadStats == null)
                {
                    this.downloadStats = new DownloadStats();
                }

                return this.downloadStats;
            }
        }

        /// <summary>
        /// Get user data and cast to application specific type.
        /// </summary>
        /// <typeparam name="T">Type to be parsed from UserData</typeparam>
        /// <returns>UserData cast to T or exception</returns>
        public T GetUserData<T>()
        {
            return (T)this.UserData;
        }

        /// <summary>
        /// Add a new DownloadItem to this set.
        /// </summary>
        /// <param name="downloadItem">item being added to collection</param>
        /// <returns>Added item for convenience</returns>
        public DownloadItem Add(DownloadItem downloadItem)
        {
            this.InternalDownloadItems.Add(downloadItem.Url, downloadItem);
            this.CalculateTotalSize();

            return downloadItem;
        }

        /// <summary>
        /// Create a downloadItem and add it.
        /// </summary>
        /// <param name="url">Where to find resource</param>
        /// <param name="targetPath">Where to store resource</param>
        /// <param name="userData">Application specific data bound to resource</param>
        /// <returns>created instance (for convenience)</returns>
        public DownloadItem Add(string url, string targetPath, object userData)
        {
            return this.Add(new DownloadItem(url, null, targetPath, userData));
        }

        /// <summary>
        /// Download the items managed by this set
        /// </summary>
        public void Start()
        {
            if (this.InternalDownloadItems.Count == 0)
            {
                this.SendDownloadComplete();
                return;
            }

            foreach (var item in this.InternalDownloadItems.Values)
            {
                if (item.DataReceiver == null)
                {
                    item.DataReceiver = new FileReceiver(item.TargetPath);
                }

                var tracker = new DownloadTracker(item.Url, item, this);
                item.DownloadTracker = tracker;
                tracker.StateChanged += this.HandleStateChanged;
            }

            foreach (var item in this.InternalDownloadItems.Values)
            {
                IWebRequestState requestState = null;
                var uri = new Uri(item.Url);

                if (uri.Scheme == "jar")
                {
                    requestState = new UnityWebRequestState();
                }

                item.DownloadClient = HttpDownloadClient.Download(item.Url, item.DataReceiver, item.DownloadTracker, requestState);
            }
        }

        /// <summary>
        /// Pause a running download set.  This has no side effect.
        /// </summary>
        /// <param name="pause">true pauses, false resumes</param>
        public void Pause(bool pause)
        {
            foreach (var item in this.DownloadItems)
            {
                if (item.DownloadClient != null)
                {
                    item.DownloadClient.Pause(pause);
                }
            }
        }

        /// <summary>
        /// Handle pause state updated event
        /// </summary>
        /// <param name="sender">Original notification sender</param>
        /// <param name="e">Event arguments sent describing change</param>
        public void HandleGameDownloadPauseStateUpdated(object sender, ValueChangedEventArgs<bool> e)
        {
            this.Pause(e.Value);
        }
       
        /// <summary>
        /// Get count and size of dependencies in this set if at all possible.
        /// </summary>
        private void CalculateTotalSize()
        {
            long total = 0;
            foreach (var download in this.InternalDownloadItems.Values)
            {
                var size = download.Size;

                if (size <= 0)
                {
                    // size is unknown for at least one item, so we can't calculate a percentage
                    total = 0;
                    break;
                }

                total += size;
            }

            this.TotalSize = total;
            this.IsIndeterminate = this.TotalSize == 0;
        }

        /// <summary>
        /// Get initialized internal reference collection.  Lazy initialization.
        /// </summary>
        private Dictionary<string, DownloadItem> InternalDownloadItems
        {
            get
            {
                if (this.downloadItems == null)
                {
                    this.downloadItems = new Dictionary<string, DownloadItem>();
                }

                return this.downloadItems;
            }
        }

        /// <summary>
        /// Right now, this method does more work than it should until final downloadItems are available in set.
        /// </summary>
        /// <returns>value true iff set is complete</returns>
        private bool CheckComplete()
        {
            if (this.downloadItems == null || this.downloadItems.Count == 0)
            {
                return false;
            }

            foreach (var download in this.DownloadItems)
            {
                if (download.DownloadTracker == null || !download.DownloadTracker.IsFinal)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// notify interested parties that state has been updated.
        /// </summary>
        private void OnActive()
        {
            lock (this)
            {
                var percentDone = this.PercentComplete;
                if (percentDone >= this.lastUpdatePercent + 0.01f)
                {
                    this.lastUpdatePercent = percentDone;

                    if (this.updateListeners != null)
                    {
                        this.updateListeners(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// NOtify interested parties that the set has been finished
        /// </summary>
        private void SendDownloadComplete()
        {
            if (!this.IsComplete)
            {
                this.IsComplete = true;
                this.DownloadStats.WhenCompleted = DateTime.UtcNow;

                if (this.setCompleteListeners != null)
                {
                    this.setCompleteListeners(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Handle state change notification for respective downloadItem
        /// </summary>
        /// <param name="sender">DownloadItem whose state is changed</param>
        /// <param name="e">ignored</param>
        private void HandleStateChanged(object sender, EventArgs e)
        {
            var tracker = sender as DownloadTracker;
            if (tracker == null)
            {
                return;
            }

            DownloadItem downloadItem;
            var state = tracker.State;
            switch (state)
            {
                case DownloadTracker.DownloadState.Started:
                    this.CalculateTotalSize();
                    break;
                case DownloadTracker.DownloadState.Running:
                    this.OnActive();
                    break;
                case DownloadTracker.DownloadState.Complete:
                case DownloadTracker.DownloadState.Error:
                case DownloadTracker.DownloadState.Aborted:
                    tracker.StateChanged -= this.HandleStateChanged;
                    lock (this)
                    {
                        downloadItem = tracker.GetUserData<DownloadItem>();
                        this.DownloadStats.Add(downloadItem.DownloadStats);
                        if (this.itemCompleteListeners != null)
                        {
                            this.itemCompleteListeners(downloadItem, EventArgs.Empty);
                        }

                        if (this.CheckComplete())
                        {
                            this.SendDownloadComplete();
                        }
                    }

                    break;
            }
        }
    }
}
