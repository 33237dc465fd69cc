namespace Raltero.Utils.Net
{
    /// <summary>
    /// Specialized callbacks for operations that track download progress
    /// </summary>
    public interface IDownloadTrackerEvents : IDownloadEvents
    {
        /// <summary>
        /// Periodic notification of progress during download
        /// </summary>
        /// <param name="totalBytesReceived">Number of bytes received so far</param>
        /// <param name="percentComplete">The percent complete</param>
        void OnActive(ulong totalBytesReceived, float percentComplete);

        /// <summary>
        /// Notification of a paused state during download
        /// </summary>
        void OnPaused();
    }
}
