using System;
using System.Net;
using System.Threading;
using UnityEngine;
using Raltero.Utils;
using ST = System.Threading;

namespace Raltero.Utils.Net
{
    internal class TripeaksHttpWebRequestState : IWebRequestState
    {
        private const long DefaultBufferSize = 64 * 1024;    // 64k

        private static class Statics
        {
            public static int maxSleepsPerCancel           = 1000;
            public static int preAbortThreadJoinTimeout    = 100;   
            public static int initialRequestTimeoutTicks   = 12 * 1000;
            public static int maxIdleTicks                 = 12 * 1000;
            public static int responseTimeoutTicks         = 15 * 1000; 
        }

        // public properties
        public Uri Uri { get; private set; }

        public ulong BytesRead
        {
            get { return bytesRead; }
        }

        public long TotalBytes
        {
            get { return totalBytes; }
        }
        
        public float PercentComplete
        {
            get 
            {
                if (totalBytes <= 0) 
                    return 0.0f;

                return bytesRead / (float)totalBytes;
            }
        }
        
        public float DataRate
        {
            get { return (float)((bytesRead / 1024.0f) / (DateTime.UtcNow - StartTime).TotalSeconds); }
        }

        // private properties
        private IDataReceiver DataReceiver { get; set; }
        private DateTime IfModifiedSince { get; set; }
        private bool PendingCancel { get; set; }
        private System.IO.Stream ResponseStream { get; set; }
        private DateTime StartTime { get; set; }
        private WebRequest WebRequest { get; set; }
        private WebResponse WebResponse { get; set; }
        
        // read from response stream
        private ulong bytesRead;
        private long totalBytes;

        // read to call into DataReceiver
        private byte[] readBuffer;

        // pauses download when cleared, resumes when set
        private ManualResetEvent mre;

        private Thread thread;

        public TripeaksHttpWebRequestState()
        {
        }

        public void Init(string url, IDataReceiver dataReceiver, long bufferSize)
        {
            Validation.CheckString(url, "url");
            Validation.CheckNotNull(dataReceiver, "dataReceiver");

            DataReceiver = dataReceiver;
            Uri = new Uri(url);

            if (Uri.Scheme != Uri.UriSchemeHttp && Uri.Scheme != Uri.UriSchemeHttps && Uri.Scheme != Uri.UriSchemeFile)
                throw new ArgumentException("Expecting HTTP(s) or FILE Url Scheme", "url");

            bufferSize = Math.Max(bufferSize, DefaultBufferSize);
            readBuffer = new byte[bufferSize];
            mre = new ManualResetEvent(true);
        }

        public void Init(string url, IDataReceiver dataReceiver)
        {
            Init(url, dataReceiver, DefaultBufferSize);
        }

        public void Init(string url, IDataReceiver dataReceiver, DateTime ifModifiedSince)
        {
            Init(url, dataReceiver, DefaultBufferSize);
            IfModifiedSince = ifModifiedSince;
        }

        public void Start()
        {
            try
            {
                if (thread != null)
                    Cancel();

                if (Uri.Scheme == Uri.UriSchemeHttp || Uri.Scheme == Uri.UriSchemeHttps)
                {
                    this.WebRequest = WebRequest.Create(Uri);
                    var httpRequest = this.WebRequest as HttpWebRequest;
                    if (httpRequest != null && IfModifiedSince != DateTime.MinValue)
                    {
                        httpRequest.IfModifiedSince = IfModifiedSince;
                    }

                    if (Uri.Scheme == Uri.UriSchemeHttps)
                    {
                        global::CertificateUtils.EnsureValidationHooked(); // for https
                    }
                }
                else if (Uri.Scheme == Uri.UriSchemeFile)
                {
                    this.WebRequest = WebRequest.Create(Uri);
                }
                else
                {
                    throw new InvalidOperationException("Use of unsupported Uri scheme");
                }
                
                // Try to solve a problem in Unity where every operation creates/consumes a Thread
                //		where WebRequests end up blocking until the netcore runtime spawns another
                //		thread for us.
                //		
                //		Remove the extra thread on each WebRequest (currently done by autodetection)
                WebRequest.Proxy = null;

                this.StartTime = DateTime.UtcNow;

                this.thread = new Thread(ResponseCallback);
                this.thread.IsBackground = true; // don't want thread to hold up application close in pathological case
                this.thread.Start();
            }
            catch (Exception ex)
            {
                OnError(ex);
                this.thread = null;
            }
        }
        
        public void Cancel()
        {
            try 
            {
                Thread.MemoryBarrier();
                PendingCancel = true;   
                Thread.MemoryBarrier();

                // resume web request if paused; otherwise, it will not wake up!
                if (mre != null)
                    Pause(false);
                
                int i = 0;
                while (WebRequest == null && i++ < Statics.maxSleepsPerCancel)
                    System.Threading.Thread.Sleep(1);

                Thread thread = this.thread;
                if (thread != null && thread.IsAlive)
                {
                    // Timeout Needs Graceful Shutdown
                    thread.Join(Statics.preAbortThreadJoinTimeout);

                    // Time Out
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                        UnityEngine.Debug.LogWarning("Had to abort download thread...\n" + Uri);
                    }
                }

                this.thread = null;
                PendingCancel = false;
            }
            catch (Exception ex) 
            {
                UnityEngine.Debug.LogException(new Exception("Failed to cancel " + Uri, ex));
            }
        }
        
        public void Pause(bool pause)
        {
            if (pause)
                mre.Reset();
            else
                mre.Set();
        }
        
        private void CheckCancel()
        {
            if (PendingCancel)
                throw new WebException("HttpWebRequest cancelled", WebExceptionStatus.RequestCanceled);
        }
        
        private void OnError(Exception ex)
        {
            global::OutOfDiskSpace.ShowErrorIfFullDisk(ex);
            try
            {
                // A cancel is signalled by a WebException with the RequestCanceled
                //		status (thrown by CheckCancel); anything else is a failure.
                WebException wex = ex as WebException;
                if (wex != null && wex.Status == WebExceptionStatus.RequestCanceled)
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
                WebRequest = null;
            }
        }
        
        private void ResponseCallback() // blocking IO read
        {
            try
            {
                // first milestone: we can be cancelled
                CheckCancel();

                // getting from www.dropbox.com takes 5 - 10s...we don't have an aggresive timout so build one in here
                WebRequest.Timeout = Statics.initialRequestTimeoutTicks;

                var httpRequest = this.WebRequest as HttpWebRequest;
                if (httpRequest != null)
                {
                    httpRequest.ServicePoint.MaxIdleTime = Statics.maxIdleTicks;
                    httpRequest.ReadWriteTimeout = Statics.responseTimeoutTicks; // this one is per read/write op (which it should be)
                }

                // blocks while waiting for the internet to shake out
                this.WebResponse = WebRequest.GetResponse();
                try
                {
                    // Second milestone canceling from this point out means
                    //		this event has been seen and it has stuff to clean up!
                    CheckCancel();

                    totalBytes = WebResponse.ContentLength;
                    DataReceiver.OnStart(Uri.ToString(), totalBytes);

                    ResponseStream = WebResponse.GetResponseStream();
                    try
                    {
                        while (true)
                        {
                            // Manages pausing and shutting down
                            CheckCancel();
                            mre.WaitOne();

                            int bytesReadTick = ResponseStream.Read(readBuffer, 0, readBuffer.Length);
                            if (bytesReadTick <= 0)
                                break;

                            bytesRead += (ulong)bytesReadTick;

                            DataReceiver.OnDataReceived(readBuffer, bytesReadTick);

                            // 'naturally exhausted all bytes'
                            //		by knowning how many bytes we are supposed to get
                            if ((long)bytesRead == totalBytes)
                                break;
                        }
                    }
                    finally
                    {
                        // close response stream
                        if (ResponseStream != null)
                        {
                            ResponseStream.Close();
                            ResponseStream = null;
                        }
                    }
                }                
                finally
                {
                    if (WebResponse != null)
                    {
                        WebResponse.Close();
                        WebResponse = null;
                    }
                }

                CheckCancel();
                DataReceiver.OnComplete();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                WebRequest = null;
                thread = null;
            }
        }
    }
}
