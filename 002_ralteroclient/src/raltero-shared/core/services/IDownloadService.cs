using System.IO;
using Raltero.Utils;

namespace Raltero.Api {
 /// <summary>
 /// Provides methods for downloading and managing content from remote locations.
 /// </summary>
 public interface IDownloadService {
  /// <summary>
  /// Download a file from a remote location.
  /// </summary>
  /// <param name="url">The URL where the download is.</param>
  /// <param name="targetName">The filename to use to store the content on this device.</param>
  /// <param name="clientHandler">A block of code to be executed after the download succeeds
  /// or fails.  The block should take one parameter of type FileInfo that contains
  /// the information about the file resulting from the download.</param>
  void DownloadContent(string url, string targetName, AsyncResultHandler<FileInfo> clientHandler);

  /// <summary>
  /// Does the service contain an existing download for the url and target file name?
  /// </summary>
  /// <param name="url">Remote url.</param>
  /// <param name="targetName">Target file name.</param>
  bool Contains(string url, string targetName);

  /// <summary>
  /// Remove the download that results in the specified target file name. This method deletes
  /// the associated file from the file system and removes the service's download
  /// information from persistant storage.
  /// </summary>
  /// <param name="targetName">The name of the downloaded file to remove.</param>
  void Remove(string targetName);

  /// <summary>
  /// Execute <see cref="Remove(string)"/> on all associated downloads.
  /// </summary>
  void Clear();
 }
}
