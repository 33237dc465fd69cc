namespace Raltero.SideLoading
{
    using System;
    using Raltero.Utils;
    using Raltero.Utils.Net;

    /// <summary>
    /// Represents a source downloadable thing how and where to download it.
    /// </summary>
    public class DownloadItem
    {
        /// <summary>
        /// Cached value that will never be checked after final state.
        /// </summary>
        private IDownloadStats downloadStats;

        /// <summary>
        /// Backing for DownloadTracker property
        /// </summary>
        private DownloadTracker downloadTracker;

        /// <summary>
        /// Create a download item with essential details
        /// </summary>
        /// <param name="url">Source URI to pull from</param>
        /// <param name="dataReceiver">Place to store content</param>
        /// <param name="targetPath">Write to file (alternate)</param>
        /// <param name="userData">Application specific context.</param>
        public DownloadItem(string url, IDataReceiver dataReceiver, string targetPath, object userData)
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

        /// <summary>
        /// Gets Url of download
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Gets arbitrary data associated with this instance.  No side effects in this library.
        /// </summary>
        public object UserData { get; private set; }

        /// <summary>
        /// Gets data receiver associated with this instance
        /// </summary>
        public IDataReceiver DataReceiver { get; protected internal set; }

        /// <summary>
        /// Gets target path to write to (if specified in constructor)
        /// </summary>
        public string TargetPath { get; protected internal set; }

        /// <summary>
        /// Gets and sets download tracker.  Can't be null and can't be set more than once.
        /// </summary>
        public DownloadTracker DownloadTracker
        {
            get
            {
                return this.downloadTracker;
            }

            protected internal set
            {
                Validation.CheckNotNull(value, "value");

                if (this.downloadTracker != null)
                {
                    throw new InvalidOperationException("DownloadTracker already established for DownloadItem");
                }

                this.downloadTracker = value;
                this.downloadTracker.StateChanged += this.HandleStateChanged;
            }
        }

        /// <summary>
        /// Gets download statistics, created on first access.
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
        /// Gets and sets the cached expected file size for this download item
        /// </summary>
        public long ExpectedSize { get; protected internal set; }

        /// <summary>
        /// Gets size of actual asset being downloaded or -1 if unknown.
        /// </summary>
        public long Size
        {
            get
            {
                var result = this.ExpectedSize;
                if (this.DownloadTracker != null)
                {
                    if (this.DownloadTracker.IsFinal && this.DownloadTracker.State == DownloadTracker.DownloadState.Complete)
                    {
                        result = (long)this.DownloadTracker.BytesRead;
                    }
                    else if (this.DownloadTracker.Size > 0)
                    {
                        result = this.DownloadTracker.Size;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets download client that started downloading this set item
        /// </summary>
        protected internal HttpDownloadClient DownloadClient { get; set; }

        /// <summary>
        /// Gets user data cast to application specific type.  Helper method.
        /// </summary>
        /// <typeparam name="T">Type being cast, if possible</typeparam>
        /// <returns>User data cast to type, or throw exception.</returns>
        public T GetUserData<T>()
        {
            return (T)this.UserData;
        }

        /// <summary>
        /// Callback given to tracker to respond to state changes
        /// </summary>
        /// <param name="sender">DownloadTracker instance</param>
        /// <param name="e">unused</param>
        private void HandleStateChanged(object sender, EventArgs e)
        {
            var tracker = (DownloadTracker)sender;
            switch (tracker.State)
            {
                case DownloadTracker.DownloadState.Started:
                    this.DownloadStats.WhenStarted = DateTime.UtcNow;
                    break;
                case DownloadTracker.DownloadState.Complete:
                    this.DownloadStats.WhenCompleted = DateTime.UtcNow;
                    this.DownloadStats.CompletedItems++;
                    this.DownloadStats.TotalBytes += tracker.BytesRead;
                    tracker.StateChanged -= this.HandleStateChanged;
                    break;
                case DownloadTracker.DownloadState.Error:
                case DownloadTracker.DownloadState.Aborted:
                    this.DownloadStats.NonCompletedItems++;
                    tracker.StateChanged -= this.HandleStateChanged;
                    break;
            }
        }
    }
}
