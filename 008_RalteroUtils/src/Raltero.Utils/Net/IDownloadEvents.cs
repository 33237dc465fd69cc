using System;

namespace Raltero.Utils.Net
{
    /// <summary>
    /// Generic callback for download event completion.
    /// </summary>
    public interface IDownloadEvents
    {
        /// <summary>
        /// Notification of an starting a download operation.
        /// </summary>
        /// <param name="url">Address being downloaded from</param>
        /// <param name="expectedSize">Expected number of bytes to download</param>
        void OnStart(string url, long expectedSize);

        /// <summary>
        /// Generic notification of completion of a download operation
        /// </summary>
        void OnComplete();

        /// <summary>
        /// Generic notification of cancellation of a download operation
        /// </summary>
        void OnCancel();

        void OnFailed(Exception error);
    }
}
