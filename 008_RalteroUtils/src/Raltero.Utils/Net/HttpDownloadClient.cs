/*
 * Connects one transfer to its consumers: an IWebRequestState performs the request and calls back
 * into this client, which passes data and lifecycle events to the data receiver and, after it, to
 * the download tracker. Instances come only from the static Download methods, which start the
 * request at once; Cancel and Pause act on the running request.
 */
using System;

namespace Raltero.Utils.Net {
  public class HttpDownloadClient : IDataReceiver, IDownloadEvents {

    HttpDownloadClient(string url, IDataReceiver dataReceiver, IDownloadTrackerEvents downloadTracker) {
      Validation.CheckString(url, "url");
      Validation.CheckNotNull(dataReceiver, "dataReceiver");
      Validation.CheckNotNull(downloadTracker, "downloadTracker");

      DownloadTracker = downloadTracker;
      DataReceiver = dataReceiver;
      TargetUri = new Uri(url);
    }

    public IDownloadTrackerEvents DownloadTracker { get; private set; }
    public IDataReceiver DataReceiver { get; private set; }
    Uri TargetUri { get; set; }    
    IWebRequestState WebRequest { get; set; }
    DateTime IfModifiedSince { get; set; }
    void Start() {
      // A caller-supplied request state is reused; otherwise a new HttpWebRequestState is made.
      // IfModifiedSince stays DateTime.MinValue unless set, which HttpWebRequestState treats as no
      // header.
      if (WebRequest == null) {
        WebRequest = new HttpWebRequestState();
      }
      WebRequest.Init(TargetUri.ToString(), this, IfModifiedSince);
      WebRequest.Start();
    }
    public void Cancel() {
      if (WebRequest != null) {
        WebRequest.Cancel();
        WebRequest = null;
      }
    }
    public void Pause(bool pause) {
      if (WebRequest != null) {
        WebRequest.Pause(pause);
      }
    }
    public static HttpDownloadClient Download(string url, IDataReceiver dataReceiver, IDownloadTrackerEvents downloadTracker, IWebRequestState webRequestState) {
      var httpDownloadClient = new HttpDownloadClient(url, dataReceiver, downloadTracker);
      httpDownloadClient.WebRequest = webRequestState;
      httpDownloadClient.Start();
      return httpDownloadClient;
    }
    public static HttpDownloadClient Download(string url, IDataReceiver dataReceiver, IDownloadTrackerEvents downloadTracker, DateTime ifModifiedSince) {
      var httpDownloadClient = new HttpDownloadClient(url, dataReceiver, downloadTracker);
      httpDownloadClient.IfModifiedSince = ifModifiedSince;
      httpDownloadClient.Start();
      return httpDownloadClient;
    }
        #region IDownloadEvents Members

    void IDownloadEvents.OnStart(string url, long expectedSize) {
      DataReceiver.OnStart(url, expectedSize);
      DownloadTracker.OnStart(url, expectedSize); 
    }

    /// <summary>
    /// Clearing WebRequest in finally makes a later Cancel or Pause a no-op even if a callback
    /// throws.
    /// </summary>
    void IDownloadEvents.OnComplete() {
      try {
        DataReceiver.OnComplete();
        DownloadTracker.OnComplete(); 
      }
      finally {
        WebRequest = null;  
      }
    }

    void IDownloadEvents.OnCancel() {
      try {
        DataReceiver.OnCancel();
      }
      finally {
        DownloadTracker.OnCancel(); 
      }
    }

    /// <summary>
    /// The nested finally blocks make sure the tracker hears of the failure and the request is
    /// released even when the receiver throws.
    /// </summary>
    void IDownloadEvents.OnFailed(Exception error) {
      try {
        try {
          DataReceiver.OnFailed(error);
        }
        finally {
          DownloadTracker.OnFailed(error); 
        }
      }
      finally {
        WebRequest = null; 
      }
    }

    #endregion

    #region IDataReceiver Members

    void IDataReceiver.OnDataReceived(byte[] data, int bytesToRead) {
      DataReceiver.OnDataReceived(data, bytesToRead);
      // Progress is read from the request after the receiver has run; HttpWebRequestState adds the
      // block to BytesRead before this call, so the tracker sees the updated count.
      DownloadTracker.OnActive(WebRequest.BytesRead, WebRequest.PercentComplete);
    }
        #endregion

  }
}
