/*
 * Queues a set of URL downloads, starts them from a coroutine under concurrency limits, and
 * reports progress, per-item completion and set completion to subscribers. In Start each
 * TriPeaksDownloadItem gets a DownloadTracker. Both the item and the set listen to its state
 * changes: the item times its own stats, and the set counts running downloads, merges stats and
 * raises events. Start must follow every Add, since it only wires up items already present. The
 * queue is one list split by pausedIndex and priorityBumpInsertIndex into paused, background and
 * bumped ranges, popped from the end, and a RetryingDownloadTracker restarts failed transfers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Raltero.Utils;
using Raltero.Utils.Net;
using Ixviro.V1_1;

namespace Raltero.SideLoading
{
    /// <summary>
    /// One URL to fetch, with its destination (receiver and/or file path), caller data, queue flags
    /// and timing stats; the set decides ordering, and these flags only record where the item sits.
    /// </summary>
    public class TriPeaksDownloadItem
    {
        /// <summary>
        /// Shared by every item in the process, so sequence numbers rise across all download sets
        /// in the order items are popped for download.
        /// </summary>
        public static int nextSequenceIndex = 0;
        /// <summary>
        /// Stays -1 until the set's download loop starts this item.
        /// </summary>
        public int sequenceIndex = -1;
        /// <summary>
        /// Set by BumpPriority and never cleared in this code.
        /// </summary>
        public bool bumped = false;
        public string bumpedMsg = null;
        /// <summary>
        /// True while the item sits in the paused range at the front of the queue; paused items are
        /// left out of EstimatedSize and PercentComplete.
        /// </summary>
        public bool paused = false;
        /// <summary>
        /// Counts retries over the whole life of the item and drives the growing retry delay in
        /// RetryingDownloadTracker.OnFailed.
        /// </summary>
        public int retryCounter = 0;

        /// <summary>
        /// At least one destination is required; when only targetPath is given, Start creates a
        /// BetterFileReceiver for it.
        /// </summary>
        public TriPeaksDownloadItem(string url, IDataReceiver dataReceiver, string targetPath, object userData)
        {
            Validation.CheckString(url, "url");

            if (dataReceiver == null && targetPath == null)
            {
                throw new ArgumentException("Either DataReceiver and/or TargetPath must be specified");
            }

            this.Url = url;
            this.DataReceiver = dataReceiver;
            this.TargetPath = targetPath;
            this.UserData = userData;
        }

        private IDownloadStats downloadStats;
        private DownloadTracker downloadTracker;

        public string Url
        {
            get;
            private set;
        }

        public object UserData
        {
            get;
            private set;
        }

        public IDataReceiver DataReceiver
        {
            get;
            protected internal set;
        }

        public string TargetPath
        {
            get;
            protected internal set;
        }

        /// <summary>
        /// Can be assigned only once; the setter also subscribes the item's own stats handler,
        /// before Start subscribes the set's handler to the same tracker.
        /// </summary>
        public DownloadTracker DownloadTracker
        {
            get
            {
                return downloadTracker;
            }

            protected internal set
            {
                Validation.CheckNotNull(value, "value");
                if (downloadTracker != null)
                {
                    throw new InvalidOperationException("DownloadTracker already established for TriPeaksDownloadItem");
                }

                downloadTracker = value;
                downloadTracker.StateChanged += new EventHandler<EventArgs>(HandleStateChanged);
            }
        }

        /// <summary>
        /// Created lazily on first read, so an item that never started still returns a stats
        /// object.
        /// </summary>
        public IDownloadStats DownloadStats
        {
            get
            {
                return downloadStats ?? (downloadStats = new DownloadStats());
            }
        }


        public long ExpectedSize
        {
            get;
            protected internal set;
        }

        /// <summary>
        /// Best known byte count: ExpectedSize, replaced by the bytes actually read once the
        /// tracker has completed, or by the tracker's reported size while that is positive.
        /// Example: ExpectedSize 500 and an active tracker reporting 480 gives 480; after
        /// completion with 490 bytes read it gives 490.
        /// </summary>
        public long Size
        {
            get
            {
                long size = ExpectedSize;
                if (DownloadTracker != null)
                {
                    if (DownloadTracker.IsFinal && DownloadTracker.State == DownloadTracker.DownloadState.Completed)
                    {
                        size = (long)DownloadTracker.BytesRead;
                    }
                    else if (DownloadTracker.Size > 0)
                    {
                        size = DownloadTracker.Size;
                    }
                }
                return size;
            }
        }

        /// <summary>
        /// Replaced each time a transfer or retry starts; null means the item has not started yet,
        /// which Cancel, Pause and IsStarted rely on.
        /// </summary>
        protected internal HttpDownloadClient DownloadClient
        {
            get;
            set;
        }

        /// <summary>
        /// Plain cast, so a wrong T throws InvalidCastException.
        /// </summary>
        public T GetUserData<T>()
        {
            return (T)UserData;
        }

        /// <summary>
        /// Stamps start and completion times on the item's stats and unsubscribes once the tracker
        /// completes, aborts or fails, so each outcome is counted once per tracker.
        /// </summary>
        private void HandleStateChanged(object sender, EventArgs e)
        {
            DownloadTracker tracker = (DownloadTracker)sender;
            switch (tracker.State)
            {
                case DownloadTracker.DownloadState.Initialized:
                    this.DownloadStats.WhenStarted = DateTime.UtcNow;
                    break;
                case DownloadTracker.DownloadState.Completed:
                    this.DownloadStats.WhenCompleted = DateTime.UtcNow;
                    this.DownloadStats.CompletedItems += 1;
                    this.DownloadStats.TotalBytes += tracker.BytesRead;
                    tracker.StateChanged -= HandleStateChanged;
                    break;
                case DownloadTracker.DownloadState.Aborted:
                case DownloadTracker.DownloadState.Failed:
                    this.DownloadStats.NonCompletedItems += 1;
                    tracker.StateChanged -= HandleStateChanged;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Event data for ItemComplete; the item itself is passed as sender, and this carries the
    /// owning set.
    /// </summary>
    public class ItemCompleteArgs : EventArgs
    {
        public TriPeaksDownloadSet downloadSet;
    }

    public class TriPeaksDownloadSet
    {
        /// <summary>
        /// Keyed by URL, so adding two items with the same URL throws from Dictionary.Add.
        /// </summary>
        private Dictionary<string, TriPeaksDownloadItem> downloadItems;

        /// <summary>
        /// Progress value at the last Update event; OnActive fires again only after a rise of at
        /// least 0.01.
        /// </summary>
        private float lastUpdatePercent;

        private IDownloadStats downloadStats;

        /// <summary>
        /// Delegates behind the custom events below, invoked directly by the private handlers.
        /// </summary>
        private EventHandler<EventArgs> setCompleteListeners;
        private EventHandler<EventArgs> itemCompleteListeners;
        private EventHandler<EventArgs> updateListeners;

        /// <summary>
        /// Handle of the DoDownloadItems coroutine, passed by ref in Start and stopped by Cancel.
        /// </summary>
        private CoroutineHandle downloadCoro = null;

        public TriPeaksDownloadSet() : this(null)
        {

        }

        public TriPeaksDownloadSet(object userData)
        {
            this.UserData = userData;
        }

        /// <summary>
        /// Popped from the end. Indexes 0 up to pausedIndex hold paused items, pausedIndex up to
        /// priorityBumpInsertIndex hold background items, and priorityBumpInsertIndex to the end
        /// hold bumped items, which are taken first.
        /// </summary>
        private List<TriPeaksDownloadItem> downloadQueue = new List<TriPeaksDownloadItem>();
        /// <summary>
        /// Downloads started and not yet final; raised by DoDownloadItems and lowered by the set's
        /// state handler, each time under numCurrentlyDownloadingLock.
        /// </summary>
        private int numCurrentlyDownloading = 0;
        private object numCurrentlyDownloadingLock = new object();
        private int priorityBumpInsertIndex = 0;
        private int pausedIndex = 0;

        /// <summary>
        /// Cached result of the manager's dependency check; see AreDependenciesReady for why it
        /// lags one call.
        /// </summary>
        private bool dependenciesReady = false;

        /// <summary>
        /// Tuning values shared by every set, read by the download loop and by
        /// RetryingDownloadTracker.
        /// </summary>
        private static class Statics
        {
            public static int maxConcurrentHighPriorityDownloads = 3;        // Download up to this many assets at a time, if any are high priority
            public static int maxConcurrentBackgroundDownloads = 1;          // Never download more than this many assets at a time
            public static float delayBetweenBackgroundDownloads = 0.1f;      // The time to wait between starting background asset downloads in seconds
            public static bool disableBackgroundDownloadsUntilDependenciesKnown = true;   // Don't start downloading background items until after we've downloaded the dependency list
            public static float initialDelayBetweenRetries = 0.40f;               // The time to wait between retrying downloads in seconds
            public static float additionalDelayBetweenSubsequentRetries = 0.40f;  // Each subsequent retry adds this much more delay (0.10f = (if initial is 1.0f) wait 1,2,3,... delay after each retry
            public static float maxDelayBetweenRetries = 12.0f;                    // Wait a maximum of this much time between retries

            public static int numRetries = int.MaxValue;                     // Keep retrying forever
            public static int numRetriesForHighPriority = int.MaxValue;      // Keep retrying forever
        }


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
        /// A handler added after every item has reached a final state is invoked at once, so late
        /// subscribers still see completion; on a set with no items it is not invoked here.
        /// </summary>
        public event EventHandler<EventArgs> DownloadComplete
        {
            add
            {
                this.setCompleteListeners += value;
                if (CheckComplete())
                {
                    value(this, System.EventArgs.Empty);
                }
            }

            remove
            {
                this.setCompleteListeners -= value;
            }
        }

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

        public object UserData
        {
            get;
            private set;
        }

        public T GetUserData<T>()
        {
            return (T)this.UserData;
        }

        /// <summary>
        /// Reads the field directly, so it needs at least one prior Add; before that downloadItems
        /// is null.
        /// </summary>
        public IEnumerable<TriPeaksDownloadItem> DownloadItems
        {
            get
            {
                return this.downloadItems.Values;
            }
        }

        public bool IsComplete
        {
            get;
            private set;
        }

        public bool IsIndeterminate
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by CalculateTotalSize; 0 whenever any item's size is still unknown.
        /// </summary>
        public long TotalSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Sums only the positive ExpectedSize values of unpaused items, unlike TotalSize, which
        /// drops to 0 on any unknown size.
        /// </summary>
        public long EstimatedSize
        {
            get
            {
                long estimatedSize = 0;

                foreach (TriPeaksDownloadItem item in this.InternalDownloadItems.Values)
                {
                    if (item.ExpectedSize > 0 && !item.paused)
                    {
                        estimatedSize += item.ExpectedSize;
                    }
                }

                return estimatedSize;
            }
        }

        /// <summary>
        /// Byte-weighted fraction over unpaused items: finished items add their bytes only if
        /// completed, running ones add bytes read so far. Example: sizes 1000 and 3000, the first
        /// completed and the second at 1500 bytes, gives 2500/4000 = 0.625. Returns 1 when no size
        /// is known.
        /// </summary>
        public float PercentComplete
        {
            get
            {
                ulong currentTotal = 0;
                ulong sizeTotal = 0;
                // Same lock OnActive and the completion handler hold; Monitor locks are reentrant,
                // so OnActive can read this while already holding it.
                lock (this)
                {                    
                    foreach (TriPeaksDownloadItem item in DownloadItems)
                    {
                        if (item == null || item.paused)
                        {
                            continue;
                        }

                        sizeTotal += ((ulong)item.Size);
                        if (item.DownloadTracker != null)
                        {
                            if (item.DownloadTracker.IsFinal)
                            {
                                if (item.DownloadTracker.State == DownloadTracker.DownloadState.Completed)
                                {
                                    currentTotal += item.DownloadTracker.BytesRead;
                                }
                            }
                            else
                            {
                                currentTotal += item.DownloadTracker.BytesRead;
                            }
                        }
                    }                    
                }

                if (sizeTotal > 0)
                {
                    return (float)((double)currentTotal / sizeTotal);
                }

                return 1f;
            }
        }

        public IDownloadStats DownloadStats
        {
            get
            {
                return downloadStats ?? (downloadStats = new DownloadStats());
            }
        }

        /// <summary>
        /// Recomputes TotalSize on every add.
        /// </summary>
        public TriPeaksDownloadItem Add(TriPeaksDownloadItem downloadItem)
        {
            this.InternalDownloadItems.Add(downloadItem.Url, downloadItem);
            CalculateTotalSize();
            return downloadItem;
        }

        public TriPeaksDownloadItem Add(string url, string targetPath, object userData)
        {
            return Add(new TriPeaksDownloadItem(url, null, targetPath, userData));
        }

        public TriPeaksDownloadItem Add(string url, IDataReceiver dataReceiver, object userData)
        {
            return Add(new TriPeaksDownloadItem(url, dataReceiver, null, userData));
        }

        public TriPeaksDownloadItem Add(string url, IDataReceiver dataReceiver, string targetPath, object userData)
        {
            return Add(new TriPeaksDownloadItem(url, dataReceiver, targetPath, userData));
        }

        /// <summary>
        /// Wires every added item to a new tracker and, if needed, a file receiver, builds the
        /// queue and launches DoDownloadItems; with no items it reports completion at once. It can
        /// run only once per set, since an item's tracker can be assigned only once.
        /// </summary>
        public void Start()
        {
            if (this.InternalDownloadItems.Count == 0)
            {
                SendDownloadComplete();
                return;
            }

            foreach (TriPeaksDownloadItem item in this.InternalDownloadItems.Values)
            {
                if (item.DataReceiver == null)
                {
                    item.DataReceiver = new BetterFileReceiver(item.TargetPath);
                }

                // The item is the tracker's user data; the set's handler reads it back with
                // GetUserData to know which item finished.
                DownloadTracker downloadTracker = new DownloadTracker(item.Url, item, this);
                item.DownloadTracker = downloadTracker;
                // Subscribed after the item's own handler, which the DownloadTracker setter added,
                // so the item stamps its stats before the set merges them.
                downloadTracker.StateChanged += new EventHandler<EventArgs>(HandleStateChanged);
            }

            //Create the queue

            downloadQueue.Clear();

            // Reversing puts the first-added item at the end, where the loop pops, so items start
            // in insertion order.
            downloadQueue.AddRange(downloadItems.Values);

            //Reverse it so it works like a stack
            downloadQueue.Reverse();

            // Nothing is bumped or paused yet, so both boundaries sit at the edges of one
            // background range.
            priorityBumpInsertIndex = downloadQueue.Count;
            pausedIndex = 0;

            UpdateMgr.InstGuaranteed.StartSequence(ref downloadCoro, DoDownloadItems());

        }

        /// <summary>
        /// Moves each queued item below the high-priority range whose file name starts with
        /// assetName (ignoring case) to just under that range's lower edge, then lowers the edge.
        /// Example: [A,B,C] with edge 3, bumping B inserts it at 3 and removes it from 1, giving
        /// [A,C,B] with edge 2. Scanning downward keeps matches in their pop order, and paused
        /// matches leave the paused range.
        /// </summary>
        public void BumpPriority(string assetName)
        {
            //We queuing pushes to the back for each asset that has the same stem. This relys on the assumption
            //that the list of downloaded assets is in the correct order (dependency graph).
            for (int i = priorityBumpInsertIndex - 1; i >= 0; i--)
            {
                string assetFullName = downloadQueue[i].Url;
                //Guard against assets that have dependencies with the same stem
                if (Path.GetFileName(assetFullName).StartsWith(assetName, StringComparison.OrdinalIgnoreCase))
                {
                    TriPeaksDownloadItem realitem = downloadQueue[i];
                    downloadQueue.Insert(priorityBumpInsertIndex, realitem);
                    downloadQueue.RemoveAt(i);
                    priorityBumpInsertIndex--;
                    //if this item was paused because it was paused adjust down
                    if (i < pausedIndex)
                    {
                        pausedIndex--;
                        realitem.paused = false;
                    }
                    if (!realitem.bumped)
                    {
                        realitem.bumped = true;
                    }
                }
            }
        }
        /// <summary>
        /// Moves each matching background item to index 0 and grows the paused range, so the loop
        /// won't start it until UnpauseAsset or BumpPriority takes it out. Items already in the
        /// bumped range are not touched.
        /// </summary>
        public void PauseAsset(string assetName)
        {

            for (int i = pausedIndex; i < priorityBumpInsertIndex; i++)
            {
                string assetFullName = downloadQueue[i].Url;
                if (Path.GetFileName(assetFullName).StartsWith(assetName, StringComparison.OrdinalIgnoreCase))
                {

                    TriPeaksDownloadItem realitem = downloadQueue[i];

                    downloadQueue.RemoveAt(i);
                    downloadQueue.Insert(0, realitem);

                    pausedIndex++;
                    realitem.paused = true;
                }
            }

        }

        /// <summary>
        /// Moves matching paused items to the low end of the background range, where they are
        /// popped after the other background items, and shrinks the paused range.
        /// </summary>
        public void UnpauseAsset(string assetName)
        {
            for (int i = pausedIndex - 1; i >= 0; i--)
            {
                string assetFullName = downloadQueue[i].Url;
                //Guard against assets that have dependencies with the same stem
                if (Path.GetFileName(assetFullName).StartsWith(assetName, StringComparison.OrdinalIgnoreCase))
                {
                    TriPeaksDownloadItem realitem = downloadQueue[i];
                    downloadQueue.Insert(pausedIndex, realitem);
                    downloadQueue.RemoveAt(i);
                    pausedIndex--;
                    realitem.paused = false;
                }
            }
        }


        /// <summary>
        /// True when nothing is running and the queue is empty or holds only paused items.
        /// </summary>
        public bool IsDoneOrPaused()
        {
            lock (numCurrentlyDownloadingLock)
            {
                if (numCurrentlyDownloading != 0)
                    return false;
            }

            int count = downloadQueue.Count;
            return (!(pausedIndex < count) && !(priorityBumpInsertIndex < count));
        }

        /// <summary>
        /// Each pass either starts the item at the end of the queue or yields the background delay,
        /// and it keeps looping while anything is queued, paused items included. The concurrency
        /// limit is the high-priority one while any bumped item waits, otherwise the background
        /// one.
        /// </summary>
        IEnumerator DoDownloadItems()
        {
            lock (numCurrentlyDownloadingLock)
            {
                numCurrentlyDownloading = 0;
            }

            while (downloadQueue.Count != 0)
            {
                bool addDownload = false;
                bool highPriority = false;
                lock (numCurrentlyDownloadingLock)
                {
                    int count = downloadQueue.Count;
                    // Bumped items sit at the end, so when any exist the next pop is one of them.
                    highPriority = priorityBumpInsertIndex < count;
                    // When only paused items are left, pausedIndex equals count, so nothing starts
                    // and the loop only waits.
                    if (pausedIndex < count || highPriority)
                    {
                        if (numCurrentlyDownloading < (highPriority ? Statics.maxConcurrentHighPriorityDownloads : Statics.maxConcurrentBackgroundDownloads))
                        {
                            addDownload = true;
                        }
                    }
                }

                //Assets have not yet been loaded in from the bundles, so it does not yet know about dependenceies.  Do not 
                //start any lower priority background downloads
                if (addDownload && (!highPriority) && !AreDependenciesReady()
                    && Statics.disableBackgroundDownloadsUntilDependenciesKnown
                    && !Path.GetFileName(downloadQueue[downloadQueue.Count - 1].Url).StartsWith(Ixviro.V1_1.IxviroAssetBundleManager.manifestAssetBundleName, StringComparison.OrdinalIgnoreCase))
                {
                    // The manifest bundle is exempt, so it can still start while other background
                    // items wait.
                    addDownload = false;
                }

                if (!addDownload)
                {
                    yield return Statics.delayBetweenBackgroundDownloads;
                }
                else
                {
                    // Pops the top item. If it was in the bumped range, the edge drops to its
                    // index, so the edge never exceeds the queue length. Example: 3 items with
                    // edge 3 (nothing bumped); popping index 2 lowers the edge to 2, so
                    // highPriority stays false.
                    int index = downloadQueue.Count - 1;
                    TriPeaksDownloadItem downloadItem = downloadQueue[index];
                    downloadQueue.RemoveAt(index);
                    if (priorityBumpInsertIndex > index)
                    {
                        priorityBumpInsertIndex = index;
                    }

                    lock (numCurrentlyDownloadingLock)
                    {
                        numCurrentlyDownloading++;
                    }
                    downloadItem.sequenceIndex = TriPeaksDownloadItem.nextSequenceIndex++;

                    // Wraps the item's tracker in a RetryingDownloadTracker, giving bumped items
                    // the high-priority retry count. jar URLs get UnityWebRequestState and the
                    // rest TripeaksHttpWebRequestState. new Uri throws UriFormatException for a
                    // URL that is not absolute.
                    downloadItem.DownloadClient = HttpDownloadClient.Download(
                        downloadItem.Url,
                        downloadItem.DataReceiver,
                        new RetryingDownloadTracker(highPriority ? Statics.numRetriesForHighPriority : Statics.numRetries, downloadItem.DownloadTracker, downloadItem), (new Uri(downloadItem.Url).Scheme=="jar")?new UnityWebRequestState():(IWebRequestState)new TripeaksHttpWebRequestState());


                }
            }
        }

        /// <summary>
        /// Returns the value cached by the previous call and then stores the manager's current
        /// answer, so a change shows up one loop pass later; the first call returns false.
        /// </summary>
        bool AreDependenciesReady()
        {
            bool oldValue = dependenciesReady;
            dependenciesReady = Ixviro.V1_1.IxviroAssetBundleManager.AreDependenciesReady();
            return oldValue;
        }

        /// <summary>
        /// Stops the loop coroutine when UpdateMgr.Inst is available and cancels each started
        /// transfer; queued items that never started keep a null client.
        /// </summary>
        public void Cancel()
        {
            if (UpdateMgr.Inst)
            {
                UpdateMgr.Inst.StopSequence(downloadCoro, true);
            }
            downloadCoro = null;

            foreach (TriPeaksDownloadItem item in DownloadItems)
            {
                if (item.DownloadClient != null)
                {
                    item.DownloadClient.Cancel();
                }
            }
        }

        /// <summary>
        /// Pauses or resumes only transfers already started; the loop coroutine keeps running and
        /// may start more.
        /// </summary>
        public void Pause(bool pause)
        {
            foreach (TriPeaksDownloadItem item in DownloadItems)
            {
                if (item.DownloadClient != null)
                {
                    item.DownloadClient.Pause(pause);
                }
            }
        }

        /// <summary>
        /// The event's bool value becomes the pause flag.
        /// </summary>
        public void HandleGameDownloadPauseStateUpdated(Object sender, Raltero.Utils.Events.ValueChangedEventArgs<bool> e)
        {
            Pause(e.Value);
        }

        /// <summary>
        /// Sums every item's Size, but any item with a non-positive size makes the total 0.
        /// Example: sizes 100, 0 and 50 give 0; 100 and 50 give 150.
        /// </summary>
        private void CalculateTotalSize()
        {
            long tempSize = 0;
            foreach (TriPeaksDownloadItem item in this.InternalDownloadItems.Values)
            {
                long size = item.Size;
                if (size <= 0)
                {
                    tempSize = 0;
                    break;
                }

                tempSize += size;
            }

            TotalSize = tempSize;
            IsIndeterminate = (TotalSize < 0);
        }

        /// <summary>
        /// Lazily creates the dictionary so Add and the size properties work before any item
        /// exists.
        /// </summary>
        private Dictionary<string, TriPeaksDownloadItem> InternalDownloadItems
        {
            get
            {
                if (downloadItems == null)
                {
                    downloadItems = new Dictionary<string, TriPeaksDownloadItem>();
                }
                return downloadItems;
            }
        }

        /// <summary>
        /// True only when there are items and each has a download client.
        /// </summary>
        private bool IsStarted()
        {
            if (downloadItems == null || downloadItems.Count == 0)
            {
                return false;
            }

            foreach (TriPeaksDownloadItem item in DownloadItems)
            {
                if (item.DownloadClient == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// False with no items; otherwise true only when every item has a tracker in a final state.
        /// </summary>
        private bool CheckComplete()
        {
            if (downloadItems == null || downloadItems.Count == 0)
            {
                return false;
            }

            foreach (TriPeaksDownloadItem item in DownloadItems)
            {
                if (item.DownloadTracker == null || !item.DownloadTracker.IsFinal)
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Raises Update only when progress has grown by at least 0.01 since the last event.
        /// Example: last 0.30 and now 0.305 raises nothing; 0.312 raises it and becomes the new
        /// baseline.
        /// </summary>
        private void OnActive()
        {
            lock (this)
            {
                float percentComplete = this.PercentComplete;
                if (percentComplete >= (this.lastUpdatePercent + 0.01f))
                {
                    lastUpdatePercent = percentComplete;
                    if (updateListeners != null)
                    {
                        updateListeners(this, System.EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Guarded by IsComplete, so the completion timestamp and listeners fire once per set.
        /// </summary>
        private void SendDownloadComplete()
        {
            if (!IsComplete)
            {
                IsComplete = true;
                DownloadStats.WhenCompleted = DateTime.UtcNow;
                if (setCompleteListeners != null)
                {
                    setCompleteListeners(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The set's side of each tracker: on start it recomputes the total size, while active it
        /// throttles progress events, and on any final state it frees the concurrency slot, merges
        /// the item's stats, announces the item and possibly the whole set.
        /// </summary>
        private void HandleStateChanged(object sender, EventArgs e)
        {
            DownloadTracker downloadTracker = sender as DownloadTracker;
            if (downloadTracker == null)
            {
                return;
            }

            switch (downloadTracker.State)
            {
                case DownloadTracker.DownloadState.Initialized:
                    CalculateTotalSize();
                    break;

                case DownloadTracker.DownloadState.Active:
                    OnActive();
                    break;

                case DownloadTracker.DownloadState.Completed:
                case DownloadTracker.DownloadState.Aborted:
                case DownloadTracker.DownloadState.Failed:
                    // Unsubscribing here means this tracker can free its slot only once.
                    downloadTracker.StateChanged -= HandleStateChanged;
                    lock (numCurrentlyDownloadingLock)
                    {
                        numCurrentlyDownloading--;
                    }
                    //hack to maintain ownership
                    lock (this)
                    {
                        TriPeaksDownloadItem item = downloadTracker.GetUserData<TriPeaksDownloadItem>();
                        DownloadStats.Add(item.DownloadStats);

                        if (itemCompleteListeners != null)
                        {
                            ItemCompleteArgs args = new ItemCompleteArgs();
                            args.downloadSet = this;
                            // The item, not the set, is the sender; handlers reach the set through
                            // ItemCompleteArgs.
                            itemCompleteListeners(item, args);
                        }

                        // Checked after each final item, so the last one to finish triggers
                        // DownloadComplete.
                        if (CheckComplete())
                        {
                            SendDownloadComplete();
                        }
                    }

                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// File receiver whose failure path waits briefly for the target file to disappear before
        /// returning.
        /// </summary>
        public class BetterFileReceiver : FileReceiver, IDownloadEvents, IDataReceiver
        {
            public BetterFileReceiver(string targetPath)
                : base(targetPath)
            {
            }

            /// <summary>
            /// After the base handling, it checks up to 100 times, sleeping 1 ms between checks, so
            /// the calling thread is blocked until the file is gone or the checks run out.
            /// </summary>
            void IDownloadEvents.OnFailed(Exception error)
            {
                base.OnFailed(error);

                for (int i = 0; i < 100; i++)
                {
                    if (!File.Exists(TargetPath))
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(1);
                }
            }
        }


        /// <summary>
        /// Sits between the HTTP client and the item's real tracker and turns failures and size
        /// mismatches into retries until the retry budget runs out. Only then, or on cancel or a
        /// good completion, does the wrapped tracker see a final event. The wrapped object must
        /// also implement IDownloadEvents, since several calls cast it.
        /// </summary>
        public class RetryingDownloadTracker : IDownloadTrackerEvents, IDownloadEvents
        {
            private IDownloadTrackerEvents wrapped;
            private TriPeaksDownloadItem downloadItem;
            private int retryCount;
            /// <summary>
            /// started lets OnStart reach the wrapped tracker only once across retries; canceled
            /// stops pending retries from launching.
            /// </summary>
            private bool started = false;
            private bool canceled = false;

            public RetryingDownloadTracker(int retryCount, IDownloadTrackerEvents wrap, TriPeaksDownloadItem downloadItem)
            {
                this.wrapped = wrap;
                this.downloadItem = downloadItem;
                this.retryCount = retryCount;
            }

            /// <summary>
            /// Each retry logs, spends one retryCount, tells the receiver about the failure, and
            /// replaces a null or file receiver with a fresh one for the same path (other receiver
            /// types are reused). It then schedules a new download that reuses this tracker. Delay
            /// example: retryCounter 1 waits 0.40 s, 2 waits 0.80 s, and from 30 on the wait stays
            /// at the 12 s cap.
            /// </summary>
            public void OnFailed(Exception error)
            {
                if (this.retryCount <= 0)
                {
                    ((IDownloadEvents)wrapped).OnFailed(error);
                }
                else 
                {
                    UnityEngine.Debug.LogWarning("Download failed; will retry. (" + this.retryCount + " left)\n" + this.downloadItem.Url + "\n" + error);
                    this.retryCount--;
                    this.downloadItem.retryCounter++;

                    IDownloadEvents receiverEvents = this.downloadItem.DataReceiver as IDownloadEvents;
                    if (receiverEvents != null)
                    {
                        receiverEvents.OnFailed(error);
                    }

                    if (this.downloadItem.DataReceiver == null || this.downloadItem.DataReceiver is BetterFileReceiver)
                    {
                        this.downloadItem.DataReceiver = new BetterFileReceiver(this.downloadItem.TargetPath);
                    }


                    // Calculate a progressive and repeatable retry time
                    float retrywaittime = Statics.initialDelayBetweenRetries + Statics.additionalDelayBetweenSubsequentRetries * (downloadItem.retryCounter - 1);

                    // Maximum wait (protection against infinite retry times)
                    if (retrywaittime > Statics.maxDelayBetweenRetries) {
                        retrywaittime = Statics.maxDelayBetweenRetries;
                    }

                    // If OnCancel ran during the wait, the retry is skipped; otherwise
                    // DownloadClient is replaced so Cancel and Pause reach the new transfer.
                    CoroutineHelper.RunAfter(YieldValues.WaitForSeconds(retrywaittime), () => {
                        if (!canceled) {
                            this.downloadItem.DownloadClient = HttpDownloadClient.Download(this.downloadItem.Url, this.downloadItem.DataReceiver, (IDownloadTrackerEvents)this, (new Uri(this.downloadItem.Url).Scheme=="jar")?new UnityWebRequestState():(IWebRequestState)new TripeaksHttpWebRequestState());

                        }
                    });
                }
            }

            public void OnActive(ulong totalBytesReceived, float percentComplete)
            {
                this.wrapped.OnActive(totalBytesReceived, percentComplete);
            }

            public void OnCancel() {
                this.canceled = true;
                ((IDownloadEvents)this.wrapped).OnCancel();
            }

            /// <summary>
            /// When ExpectedSize is positive and differs from the item's Size, the completion goes
            /// through OnFailed instead and is retried like any other failure; with no expected
            /// size the check is skipped.
            /// </summary>
            public void OnComplete()
            {
                long expectedSize = this.downloadItem.ExpectedSize;
                if (expectedSize > 0)
                {
                    long actualSize = downloadItem.Size;
                    if (actualSize != expectedSize)
                    {
                        this.OnFailed(new Exception("FileSize Mismatch: " + actualSize + " != " + expectedSize + " expected from " + downloadItem.Url));
                        return;
                    }
                }
                ((IDownloadEvents)this.wrapped).OnComplete();
            }

            public void OnPaused()
            {
                this.wrapped.OnPaused();
            }

            public void OnStart(string url, long expectedSize)
            {
                if (!this.started)
                {
                    this.started = true;
                    ((IDownloadEvents)this.wrapped).OnStart(url, expectedSize);
                }
            }
        }

    }
}
