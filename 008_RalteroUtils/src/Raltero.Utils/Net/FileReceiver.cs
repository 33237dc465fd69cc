/*
 * Streams downloaded bytes into a file at TargetPath. OnStart must come first, since it creates or
 * truncates the file and opens the stream that OnDataReceived writes to and OnComplete closes;
 * cancel and failure both go through Fail.
 */
using System;
using Directory = System.IO.Directory;
using File = System.IO.File;
using FileStream = System.IO.FileStream;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;

namespace Raltero.Utils.Net {

  public class FileReceiver : IDataReceiver, IDownloadEvents {

    FileStream fileStream;

    
    public FileReceiver(string targetPath) {
      Validation.CheckString(targetPath, "targetPath");
      TargetPath = targetPath;
    }
    public string TargetPath { get; private set; }

    /// <summary>
    /// Errors from closing or deleting are swallowed. A partial file is removed only when a stream
    /// was opened, so a failure before OnStart leaves any existing file untouched.
    /// </summary>
    void Fail() {
      if (fileStream != null) {
        try {
          fileStream.Close();
        }
        catch {
        }
        finally {
          fileStream = null;
        }
        try {
          File.Delete(TargetPath);
        }
        catch {
        }
      }
    }
    #region IDownloadEvents Members

    public void OnStart(string url, long expectedSize) {
      fileStream = new System.IO.FileStream(TargetPath, FileMode.Create, FileAccess.Write);
    }

    public void OnComplete() {
      fileStream.Close();
      fileStream = null;
    }

    public void OnCancel() {
      Fail();
    }

    public void OnFailed(Exception error) {
      Fail();
    }

    #endregion

    #region IDataReceiver Members

    public void OnDataReceived(byte[] data, int bytesToRead) {
      fileStream.Write(data, 0, bytesToRead);
    }

    #endregion
  }
}
