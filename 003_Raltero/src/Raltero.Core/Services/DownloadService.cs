/*
 * Keeps a directory-based download cache and fetches URLs into it from a coroutine. Each target
 * name is hashed with MD5 into a file name, and beside each downloaded file an ".info" file holds
 * the source URL. A cached item counts as present only when both files exist and the URL matches.
 * DownloadContent schedules DownloadContentItem, which starts an HTTP download with a
 * DownloadObserver and polls the observer until it reports completion. On success or a
 * not-modified reply it writes the info file, then hands the result to the caller's handler.
 * Remove and Clear delete cache entries and log failures rather than throw.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Net;
using UnityEngine;

namespace Raltero.Core.Services
{
    public class DownloadService: IDownloadService
    {
        protected AuditHelper auditHelper = null;

        /// <summary>
        /// Creates the cache directory if it does not exist; the path itself must not be null.
        /// </summary>
        public DownloadService(string cachePath)
        {
            Validation.CheckNotNull(cachePath, "cachePath");

            // At the least make sure the directory is created
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            this.CachePath = cachePath;
        }

        public string CachePath { get; private set; }

        public void DownloadContent(string url, string targetName, AsyncResultHandler<FileInfo> clientHandler)
        {
            // The caller's name is hashed so that the download, Contains and Remove all map the
            // same name to the same cache file.
            var safeFileName = CryptoUtility.ComputeMd5HashString(targetName);
            var downloadCoroutine = DownloadContentItem(url, safeFileName, clientHandler);
            // The download runs later as a coroutine, so this method returns at once and the
            // result arrives only through clientHandler.
            RalteroApplication.Instance.CoroutineService.StartCoroutine("Download", String.Format("Download content to {0}", targetName), downloadCoroutine);
        }

        public bool Contains(string url, string targetName)
        {
            Validation.CheckString(url, "url");
            Validation.CheckString(targetName, "targetName");

            return ContainsTarget(url, CryptoUtility.ComputeMd5HashString(targetName));
        }

        /// <summary>
        /// Takes an already hashed name. A data file with no info file, an empty info file, or an
        /// info file whose first line is a different URL all count as absent.
        /// </summary>
        private bool ContainsTarget(string url, string targetName)
        {
            if (File.Exists(GetTargetPath(targetName)))
            {
                var targetInfoPath = GetTargetInfoPath(targetName);
                if (File.Exists(targetInfoPath))
                {
                    var lines = File.ReadAllLines(targetInfoPath);
                    // url.Equals is an ordinal, case-sensitive comparison, so the URL must match
                    // the stored line exactly.
                    if (lines.Length > 0 && url.Equals(lines[0]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Hashes the name as Contains does, then deletes the data file and its info file
        /// separately, so a failure on one does not stop the other.
        /// </summary>
        public void Remove(string targetName)
        {
            Validation.CheckString(targetName, "targetName");
            targetName = CryptoUtility.ComputeMd5HashString(targetName);

            var targetPath = GetTargetPath(targetName);
            if (File.Exists(targetPath))
            {
                try
                {
                    File.Delete(targetPath);
                }
                catch (Exception e)
                {
                    RalteroApplication.LogError(String.Format("Unable to delete file from download cache: {0}", targetPath), e);
                }
            }

            var targetInfoPath = GetTargetInfoPath(targetName);
            if (File.Exists(targetInfoPath))
            {
                try
                {
                    File.Delete(targetInfoPath);
                }
                catch (Exception e)
                {
                    RalteroApplication.LogError(String.Format("Unable to delete info file from download cache: {0}", targetInfoPath), e);
                }
            }
        }

        public void Clear()
        {
            // Deletes every file in the cache directory, data and info files alike; each failure
            // is logged and the loop continues.
            var fileNames = Directory.GetFiles(this.CachePath);
            foreach (var fileName in fileNames)
            {
                string fullName = Path.Combine(CachePath, fileName);
                try
                {
                    File.Delete(fullName);
                }
                catch (Exception e)
                {
                    RalteroApplication.LogError(String.Format("Unable to delete file from download cache: {0}", fileName), e);
                }
            }
        }

        protected string GetTargetPath(string targetName)
        {
            var filePath = Path.Combine(CachePath, targetName);
            return filePath;
        }

        protected string GetTargetInfoPath(string targetName)
        {
            return GetTargetPath(targetName) + ".info";
        }

        protected virtual IEnumerator DownloadContentItem(string url, string targetName, AsyncResultHandler<FileInfo> clientHandler)
        {
            // Yielding once first defers all the work until the coroutine is next resumed.
            yield return null;

            this.AuditHelper.AuditDebug("Request", "Download Content", String.Format("Downloading url '{0}', to target '{1}'", url, targetName));

            // DateTime.MinValue is passed to HttpDownloadClient.Download when there is no matching
            // cached copy; otherwise the cached file's creation time is passed.
            var timeStamp = DateTime.MinValue;
            if (this.ContainsTarget(url, targetName))
            {
                // 'Last-Modified' should be the timestamp of the Media we're caching up
                var targetInfo = new FileInfo(this.GetTargetPath(targetName));
                timeStamp = targetInfo.CreationTimeUtc;
                this.AuditHelper.AuditDebug("Request", "Check Target", String.Format("Target file '{0}' exists on disk with timestamp '{1}'", targetName, timeStamp));
            }

            // Start the download request within a try-catch block in case invalid arguments were passed in.
            DownloadObserver observer = null;
            string downloadTargetPath = null;
            // Errors thrown while starting the download are reported to the handler as a failed
            // result and the coroutine ends, so observer is set whenever execution passes this
            // block.
            try
            {
                downloadTargetPath = this.GetTargetPath(targetName);
                var fileReceiver = new FileReceiver(downloadTargetPath);
                
                observer = new DownloadObserver();
                HttpDownloadClient.Download(url.Trim(), fileReceiver, observer, timeStamp);
            }
            catch (Exception exception)
            {
                this.AuditHelper.AuditError("Request", "Download Content", exception, "Download error '{0}'", exception.Message);
                try
                {
                    clientHandler(new AsyncCallResult<FileInfo>(exception));
                }
                catch (Exception ex)
                {
                    RalteroApplication.LogError("Client response handler error", ex);
                }
                yield break;
            }

            // Loop until the observer indicates a download has finished
            while (!observer.DownloadComplete)
            {
                yield return new WaitForSeconds(0.5f);
            }

            AsyncCallResult<FileInfo> responseData = null;

            // When observer signals a DownloadComplete, check for an error, create the Data Cache Target 
            // info file, and then forward the download response Data
            //
            if (observer.DownloadError == null || this.ContentNotModified(observer.Url, observer.DownloadError))
            {
                // If a step here throws, the audit records it and responseData keeps what was set
                // before the failure. It stays null if OnAddToCache threw; it holds the FileInfo
                // if only writing the info file failed, and in that case ContainsTarget will not
                // find the entry next time.
                try
                {
                    RalteroApplication.Instance.PlatformProvider.OnAddToCache (downloadTargetPath);

                    responseData = new AsyncCallResult<FileInfo>(new FileInfo(downloadTargetPath));

                    this.CreateTargetInfoFile(url, targetName);
                }
                catch (Exception exception)
                {
                    this.AuditHelper.Audit("Request", "Create Target Info File", String.Format("An error occurred creating target info file '{0}'", exception));
                }
            }
            else
            {
                this.AuditHelper.AuditError("Request", "Download Content", observer.DownloadError, "An error occurred downloading '{0}'", observer.DownloadError.Message);
                responseData = new AsyncCallResult<FileInfo>(observer.DownloadError);
            }

            // The handler is called on both paths; its own exceptions are logged so they do not
            // escape the coroutine.
            try
            {
                clientHandler(responseData);
            }
            catch (Exception ex)
            {
                RalteroApplication.LogError("Client response handler error", ex);
            }
        }

        /// <summary>
        /// Returns true only for a WebException carrying an HttpWebResponse with status 304; any
        /// other exception, including null, gives false.
        /// </summary>
        protected bool ContentNotModified(string url, Exception exception)
        {
            var webError = exception as WebException;
            var httpResponse = webError != null ? webError.Response as HttpWebResponse : null;

            if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotModified)
            {
                this.AuditHelper.Audit("Request", "Download Content Not Modified", String.Format("The WebException indicates the content '{0}' has not been modified", url));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the URL as the whole file content, which ContainsTarget reads back as the first
        /// line.
        /// </summary>
        protected void CreateTargetInfoFile(string url, string targetName)
        {
            string targetInfoPath = this.GetTargetInfoPath(targetName);

            File.WriteAllText(targetInfoPath, url);

            RalteroApplication.Instance.PlatformProvider.OnAddToCache (targetInfoPath);
        }

        /// <summary>
        /// Created on first use and kept in the field.
        /// </summary>
        protected AuditHelper AuditHelper
        {
            get { return this.auditHelper ?? (this.auditHelper = new AuditHelper(this)); }
        }
    }
}
