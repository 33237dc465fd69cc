/*
 * Runs one asynchronous HTTP, HTTPS or file request as a chain of callbacks: Start begins the
 * response, ResponseCallback reports the length and starts the first read, and each ReadCallback
 * passes a block to the data receiver and starts the next read until the stream ends. Pause and
 * cancel work through a ManualResetEvent and a flag checked in each callback, and errors end in
 * OnError. Init must be called before Start.
 */
using Math = System.Math;
using AsyncCallback = System.AsyncCallback;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
using Stream = System.IO.Stream;
using IAsyncResult = System.IAsyncResult;
using IOException = System.IO.IOException;
using ManualResetEvent = System.Threading.ManualResetEvent;
using Uri = System.Uri;
using WebClient = System.Net.WebClient;
using DateTime = System.DateTime;
using Thread = System.Threading.Thread;
using ThreadStart = System.Threading.ThreadStart;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using Chain = System.Security.Cryptography.X509Certificates.X509Chain;
using SslPolicyErrors = System.Net.Security.SslPolicyErrors;
using WebExceptionStatus = System.Net.WebExceptionStatus;
using WebException = System.Net.WebException;
using HttpWebRequest = System.Net.HttpWebRequest;
using RemoteCertificateValidationCallback = System.Net.Security.RemoteCertificateValidationCallback;
using WebRequest = System.Net.WebRequest;
using WebResponse = System.Net.WebResponse;
using ServicePointManager = System.Net.ServicePointManager;
using Exception = System.Exception;
using ArgumentException = System.ArgumentException;
using InvalidOperationException = System.InvalidOperationException;



namespace Raltero.Utils.Net {
  class HttpWebRequestState : IWebRequestState {

    #region Constants
    const long DefaultBufferSize = 1024 * 64;
    #endregion



    #region Instance Data
    ulong bytesRead;
    long totalBytes;
    byte[] readBuffer;
    ManualResetEvent mre;
    #endregion

    #region Ctors
    public HttpWebRequestState() {
    }
    #endregion

    #region IWebRequestState Members
    public void Init(string url, IDataReceiver dataReceiver, long bufferSize) {
      Validation.CheckString(url, "url");
      Validation.CheckNotNull(dataReceiver, "dataReceiver");
      
      DataReceiver = dataReceiver;
      Uri = new Uri(url);
      if (Uri.Scheme != Uri.UriSchemeHttp && Uri.Scheme != Uri.UriSchemeHttps && Uri.Scheme != Uri.UriSchemeFile) {
        throw new ArgumentException("Expecting HTTP(s) or FILE Url Scheme", "url");
      }
      // The buffer is never smaller than the default: asking for 4096 bytes gives 65536, while
      // 1048576 is kept.
      bufferSize = Math.Max(bufferSize, DefaultBufferSize);
      readBuffer = new byte[bufferSize];
      mre = new System.Threading.ManualResetEvent(true);
    }
    public void Init(string url, IDataReceiver dataReceiver) {
      Init(url, dataReceiver, DefaultBufferSize);
    }
    public void Init(string url, IDataReceiver dataReceiver, DateTime ifModifiedSince) {
      Init(url, dataReceiver, DefaultBufferSize);
      IfModifiedSince = ifModifiedSince;
    }
    public bool ServerCertificateValidationCallback(object sender,
                                         Certificate certificate,
                                         Chain chain,
                                         SslPolicyErrors sslPolicyErrors) {
      if (sslPolicyErrors == SslPolicyErrors.None) {
        return true;
      }
      return false;
    }
    public void Start() {
      try {
        if (Uri.Scheme == Uri.UriSchemeHttp || Uri.Scheme == Uri.UriSchemeHttps) {
          var httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri);
          // MinValue, the default when no date was given, means no If-Modified-Since header is
          // sent.
          if (IfModifiedSince != DateTime.MinValue) {
            httpWebRequest.IfModifiedSince = IfModifiedSince;
          }
          if (Uri.Scheme == Uri.UriSchemeHttps) {
            // This sets a process-wide callback on ServicePointManager, so it applies to HTTPS
            // connections made elsewhere in the process too; it accepts a certificate only when
            // there are no policy errors.
            ServicePointManager.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
          }
          WebRequest = httpWebRequest;
        }
        else if (Uri.Scheme == Uri.UriSchemeFile) {
          WebRequest = WebRequest.Create(Uri);
        }
        else {
          throw new InvalidOperationException("Use of unsupported Uri scheme");
        }
        StartTime = DateTime.UtcNow;
        WebRequest.BeginGetResponse(ResponseCallback, this);
      }
      catch (Exception ex) {
        OnError(ex);          
      }
    }
    public void Cancel() {
      // Cancel does not abort the request in flight; it takes effect at the next callback, and
      // setting the event wakes a paused read so it can see the flag.
      PendingCancel = true;
      mre.Set();
    }
    public void Pause(bool pause) {
      if (pause) {
        // A reset event makes the next ReadCallback block before EndRead, holding the read chain
        // until Pause(false) or Cancel sets it.
        mre.Reset();
      }
      else {
        mre.Set();
      }
    }
    public Uri Uri { get; private set; }
    public ulong BytesRead {
      get { return this.bytesRead; }
    }
    public long TotalBytes {
      get { return this.totalBytes; }
    }
    public float PercentComplete {
      get {
        if (totalBytes <= 0)
          return 0;
        // A fraction from 0 to 1, not a percentage: 32768 of 131072 bytes gives 0.25. An unknown
        // length (ContentLength -1) or zero gives 0.
        return (float)bytesRead / totalBytes;
      }
    }
    public float DataRate {
      get {
        // Kilobytes per second since Start: 2048000 bytes after 10 seconds gives 2000 / 10 = 200.
        return ((float)bytesRead / 1024)/(float)(DateTime.UtcNow - StartTime).TotalSeconds;
      }
    }
        #endregion

    #region Private Properties
    IDataReceiver DataReceiver { set; get; }
    DateTime IfModifiedSince { set; get; }
    bool PendingCancel { set; get; }
    Stream ResponseStream { set; get; }
    DateTime StartTime { set; get; }
    WebRequest WebRequest { set; get; }
    WebResponse WebResponse { set; get; }
    #endregion

    #region Private Methods
    void CheckCancel() {
      if (PendingCancel) {
        // Thrown as RequestCanceled so that OnError routes it to OnCancel rather than OnFailed.
        throw new WebException("HttpWebRequest cancelled", WebExceptionStatus.RequestCanceled);
      }
    }
    void Close() {
      if (ResponseStream != null) {
        try {
          ResponseStream.Close();
        }
        catch {
        }
      }
      if (WebResponse != null) {
        try {
          WebResponse.Close();
        }
        catch {
        }
      }
    }
    void OnError(Exception ex) {
      try {
          var webEx = ex as WebException;
          if (webEx != null && webEx.Status == WebExceptionStatus.RequestCanceled) {
            DataReceiver.OnCancel();
          }
          else {
          DataReceiver.OnFailed(ex);
          }
      }
      finally {
        Close();
      }
    }
    void ResponseCallback(IAsyncResult asyncResult) {
      try {
        CheckCancel();
        WebResponse = WebRequest.EndGetResponse(asyncResult);
        // ContentLength is -1 when the server sends no length, and that value is passed on to
        // OnStart and used by PercentComplete.
        totalBytes = WebResponse.ContentLength;
        DataReceiver.OnStart(Uri.ToString(), totalBytes);
        ResponseStream = WebResponse.GetResponseStream();
        ResponseStream.BeginRead(readBuffer, 0, readBuffer.Length, ReadCallback, null);
      }
      catch (Exception e) {
        OnError(e);
      }
    }
    void ReadCallback(IAsyncResult asyncResult) {

      try {
        CheckCancel();
        mre.WaitOne();
        // This second check catches a Cancel that arrived while this thread was waiting on the
        // pause event.
        CheckCancel();
        var readCount = ResponseStream.EndRead(asyncResult);
        // Each positive read is counted before the receiver sees it, then the next read is
        // chained; a zero count means the stream has ended.
        if (readCount > 0) {
          bytesRead += (ulong)readCount;
          // The receiver gets the shared buffer and must consume the first readCount bytes before
          // returning, because the next BeginRead reuses it.
          DataReceiver.OnDataReceived(readBuffer, readCount);
          ResponseStream.BeginRead(readBuffer, 0, readBuffer.Length, ReadCallback, null);
        }
        else {
          try {
            // A late cancel still wins over completion; if OnComplete throws, the outer handler
            // reports it through OnFailed.
            CheckCancel();
            DataReceiver.OnComplete();
          }
          finally {
            Close();
          }
        }
      }
      catch (Exception ex) {
        OnError(ex);
      }
    }
    #endregion
  }
}
