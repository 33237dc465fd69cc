/*
 * Runs one download for the ContentDownload system as a Unity coroutine over a WWW request and
 * reports the outcome to an IDataReceiver. Init must come first: it stores the receiver, accepts
 * only jar URLs and records the expected size. Start launches DownloadItem through the
 * application's coroutine service. The coroutine polls progress, honours Cancel, and normally ends
 * in OnComplete, OnCancel or OnFailed before the WWW reference is dropped.
 */
namespace Raltero.SideLoading
{
    using System;
    using System.Collections;
    using System.Net;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Net;
    using UnityEngine;

    /// <summary>
    /// This implementation of <see cref="IWebRequestState"/> plugs a Unity WWW request
    /// and its response data into the ContentDownload system.
    /// </summary>
    public class UnityWebRequestState : IWebRequestState
    {
        /// <summary>
        /// Downloads an item via http.
        /// </summary>
        private IEnumerator DownloadItem()
        {
            // Get
            WWW = new WWW(Uri.ToString());

            DataReceiver.OnStart(Uri.ToString(), TotalBytes);

            // Polls every half second until the request finishes, fails or a cancel is requested,
            // so Cancel takes effect at the next poll, not immediately.
            while (!WWW.isDone && WWW.error == null)
            {
                if (PendingCancel)
                {
                    break;
                }

                if (TotalBytes >= 0)
                {
                    float progress = WWW.progress;
                    BytesRead = (ulong)(TotalBytes * progress);
                }

                yield return new WaitForSeconds(0.5f);
            }

            try
            {
                // A transport error takes precedence over a pending cancel. Both become
                // WebException, so the single catch below routes them to OnError.
                if (WWW.error != null)
                {
                    throw new WebException(WWW.error);
                }

                CheckCancel();
                try
                {
                    // The whole body is delivered at once after completion, followed by
                    // OnComplete. An exception from the receiver that is not a WebException leaves
                    // the coroutine after Close runs.
                    DataReceiver.OnDataReceived(
                        WWW.bytes,
                        WWW.size);

                    DataReceiver.OnComplete();
                }
                finally
                {
                    // NOTE: Close not currently exposed by Unity.
                    Close();
                }

            }
            catch (WebException wex)
            {
                OnError(wex);
            }
        }

        /// <summary>
        /// Throws if a cancel is pending for the current request.
        /// </summary>
        /// <exception cref="WebException">With Status set to cancelled if cancelled is called</exception>
        private void CheckCancel()
        {
            if (PendingCancel)
            {
                throw new WebException("HttpWebRequest cancelled", WebExceptionStatus.RequestCanceled);
            }
        }

        /// <summary>
        /// Closes all of the given connection resources.
        /// </summary>
        private void Close()
        {
            WWW = null;
        }

        /// <summary>
        /// Called when an error occurs.
        /// </summary>
        private void OnError(Exception ex)
        {
            // A RequestCanceled WebException, as thrown by CheckCancel, is reported as a
            // cancellation. Anything else, including errors caught in Start, is reported as a
            // failure, and Close runs either way.
            try
            {
                var cex = ex as WebException;
                if (cex != null && cex.Status == WebExceptionStatus.RequestCanceled)
                {
                    DataReceiver.OnCancel();
                }
                else
                {
                    DataReceiver.OnFailed(ex);
                }
            }
            finally
            {
                Close();
            }
        }

        #region Properties

        private IDataReceiver DataReceiver { get; set; }

        private bool PendingCancel { get { return pendingCancel; } }

        #endregion

        #region IWebRequestState Members

        public Uri Uri { get; private set; }
        public ulong BytesRead { get; private set; }
        public long TotalBytes { get; private set; }

        public float PercentComplete
        {
            get
            {
                // An unknown size (-1) or a size of 0 gives 0 instead of being used as a divisor.
                if(TotalBytes <= 0)
                {
                    return 0f;
                }

                return (float)BytesRead / TotalBytes;
            }
        }

        public float DataRate
        {
            get
            {
                // Kilobytes per second since Start: 10240 bytes read after 5 seconds gives 2.
                return ((float)BytesRead / 1024) / (float)(DateTime.UtcNow - startTime).TotalSeconds;
            }
        }

        /// <summary>
        /// Initializes the state.
        /// </summary>
        public void Init(
            string url,
            IDataReceiver dataReceiver,
            long totalBytes)
        {
            Validation.CheckString( url, "url" );
            Validation.CheckNotNull( dataReceiver, "dataReceiver" );

            DataReceiver = dataReceiver;

            // Get
            Uri = new Uri(url);


            // Only jar URLs are accepted. The URL is parsed before this check, so a malformed URL
            // throws from the Uri constructor first.
            if (Uri.Scheme != "jar")
            {
                throw new ArgumentException(@"Expecting JAR Url Scheme", "url");
            }

            TotalBytes = totalBytes;

        }

        public void Init(
            string url,
            IDataReceiver dataReceiver)
        {
            Init(url, dataReceiver, -1);
        }

        public void Init(
            string url,
            IDataReceiver dataReceiver,
            DateTime ifModifiedSince)
        {
            Init(url, dataReceiver, -1);
        }

        public void Start()
        {
            try
            {
                StartTime = DateTime.UtcNow;

                RalteroApplication.Instance.CoroutineService.StartCoroutine(
                    "Download",
                    "Download via UnityWebRequest",
                    DownloadItem
                    );

            }
            catch (Exception ex)
            {
                // A failure to launch is reported to the receiver through OnError instead of
                // propagating to the caller.
                this.OnError(ex);
            }
        }

        public void Cancel()
        {
            // Only sets a flag; the running coroutine sees it at its next poll or, after the loop
            // ends, in CheckCancel.
            pendingCancel = true;
        }

        public void Pause(bool pause)
        {
            // WWW has no pause mechanism that I know of at this time.
            Debug.Log("Womp womp");
        }

        #endregion

        private bool pendingCancel = false;

        private DateTime StartTime { set { startTime = value; } }

        private WWW WWW { get; set; }

        private DateTime startTime;

    }
}
