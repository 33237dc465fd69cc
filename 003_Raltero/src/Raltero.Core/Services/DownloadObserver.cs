/*
 * Receives download progress callbacks, turns them into audit records, and keeps state that a
 * poller can read. OnStart records the URL used in later messages. OnComplete, OnCancel and
 * OnFailed all set DownloadComplete, and the last two also store DownloadError, so a caller waits
 * on DownloadComplete and then checks DownloadError to tell success from failure. IsPaused makes
 * the pause and resume audits fire once per transition.
 */
using System;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Net;

namespace Raltero.Core.Services
{
    public class DownloadObserver : IDownloadEvents, IDownloadTrackerEvents
    {
        public DownloadObserver()
        {
            this.DownloadComplete = false;
            this.AuditHelper = new AuditHelper(this);
        }

        private AuditHelper AuditHelper { get; set; }

        public string Url { get; private set; }

        public bool DownloadComplete { get; private set; }

        /// <summary>
        /// Stays null after a normal completion; cancellation stores an OperationCanceledException
        /// and failure stores the reported exception.
        /// </summary>
        public Exception DownloadError { get; private set; }

        public bool IsPaused { get; private set; }

        public void OnActive(ulong totalBytesReceived, float percentComplete)
        {
            // An active callback that arrives after a pause is the only sign of resumption, so the
            // flag is cleared here and the resume is audited once.
            if (this.IsPaused)
            {
                this.AuditHelper.Audit("Resume", "Download Resumed", String.Format("Download resumed for {0}", this.Url));
                this.IsPaused = false;
            }

            // Progress is audited at debug level on every callback; {0:P} formats the fraction as
            // a percentage, so 0.25 prints as 25 with a percent sign.
            AuditHelper.AuditDebug("Update", "Download Active", String.Format("Download {0:P} complete ({1:N} bytes) for {2}", percentComplete, totalBytesReceived, this.Url));
        }

        public void OnPaused()
        {
            // Repeated pause callbacks produce a single audit entry.
            if (!this.IsPaused)
            {
                this.AuditHelper.Audit("Pause", "Download Paused", String.Format("Download paused for {0}", this.Url));
                this.IsPaused = true;
            }
        }

        public void OnStart(string url, long expectedSize)
        {
            this.Url = url;

            this.AuditHelper.Audit("Start", "Download Started", String.Format("Download starting for {0}", this.Url));
        }

        public void OnComplete()
        {
            this.DownloadComplete = true;
            this.AuditHelper.Audit("Complete", "Download Complete", String.Format("Download complete for {0}", this.Url));
        }

        public void OnCancel()
        {
            this.DownloadComplete = true;
            this.DownloadError = new OperationCanceledException(String.Format("Download cancelled for {0}", this.Url));
            this.AuditHelper.Audit("Cancel", "Download Cancelled", String.Format("Download cancelled for {0}", this.Url));
        }

        public void OnFailed(Exception error)
        {
            this.DownloadComplete = true;
            this.DownloadError = error;
            AuditHelper.AuditError("Download", "Download Failed", error, "Download failed for {0}: {1}", this.Url, error.Message);
        }
    }
}
