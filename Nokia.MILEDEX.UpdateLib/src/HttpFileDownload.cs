/*
 * Runs queued HTTP downloads one after another on a single web client. Each file is written to a
 * ".part" file, checked against an optional SHA-1 hash and size, and then moved to its final name.
 * AddRequest appends entries whose ID is their list position, and StartDownloading resets the
 * position and starts the first entry. Each completion event reports its result, advances the
 * position and starts the next entry. Once the position passes the end, the list is cleared and
 * AllDownloadsCompleted reports whether any request did not finish. Cancel reports the waiting
 * requests as cancelled, empties the list and aborts the active transfer.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Net.Cache;

using Nokia.ElneBex;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// General file downloader via http.
    /// </summary>
    public class HttpFileDownload : IDisposable
    {
        #region Constructor
        public HttpFileDownload()
        {
            webClient = new WebClientAsyncFixed();
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);            
            // Revalidate makes any cached copy be checked with the server before it is used.
            webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);
        }
        #endregion


        #region Downloads

        #region Add requests

        /// <summary>
        /// Adds a download request. Target filename is same as in the URL
        /// </summary>
        public int AddRequest(System.Uri uri, string strTargetDirectory)
        {
            string strPath = uri.ToString();
            return this.AddRequest(uri, strTargetDirectory, strPath.Substring(strPath.LastIndexOf('/') + 1));
        }

        /// <summary>
        /// Adds a download request
        /// </summary>
        public int AddRequest(System.Uri uri, string strTargetDirectory, string strTargetFilename)
        {
            // An empty hash and a size of 0 turn off both integrity checks in IsHashOK.
            return this.AddRequest(uri, strTargetDirectory, strTargetFilename, string.Empty, 0);
        }

        /// <summary>
        /// Adds a download request. Target filename is same as in the URL
        /// </summary>
        public int AddRequest(System.Uri uri, string strTargetDirectory, string strExpectedSHA1Hash, long nExpectedFileSize)
        {
            string strPath = uri.ToString();
            return this.AddRequest(uri, strTargetDirectory, strPath.Substring(strPath.LastIndexOf('/') + 1), strExpectedSHA1Hash, nExpectedFileSize);
        }

        /// <summary>
        /// Adds a download request
        /// </summary>
        public int AddRequest(System.Uri uri, string strTargetDirectory, string strTargetFilename, string strExpectedSHA1Hash, long nExpectedFileSize)
        {
            // The ID is the entry's index in the list. The list is cleared after each batch and on
            // Cancel, so IDs start again at 0 and are unique only within one batch.
            int nID = reqInfos.Count;
            reqInfos.Add(new RequestInfo(nID, uri, strTargetDirectory, strTargetFilename, strExpectedSHA1Hash, nExpectedFileSize));
            return nID;
        }

        #endregion        

        /// <summary>
        /// Check if the targetfile has the expected hash and/or filesize
        /// </summary>
        public static bool IsHashOK(string targetFile, string expectedSHA1Hash, long expectedFileSize)
        {
            bool checkHash = !string.IsNullOrEmpty(expectedSHA1Hash);
            // A size of 0 or less skips the size check, just as a null or empty hash skips the
            // hash check.
            bool checkSize = 0 < expectedFileSize;
            if (!checkHash && !checkSize)
            {
                // With nothing to check, the file is never opened, so even a missing file passes.
                return true;
            }

            string downloadedHash = null;
            long downloadedFileSize;

            //Calculating hash and comparing
            using (FileStream fs = new FileStream(targetFile, FileMode.Open, FileAccess.Read))
            {
                downloadedFileSize = fs.Length;
                if (checkHash)
                {
                    SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                    // The stream was just opened, so the hash covers the whole file from byte 0.
                    byte[] hash = sha1.ComputeHash(fs);
                    downloadedHash = StringUtils.ToHexString(hash);
                }
            }
            // The hex comparison ignores case, so "AB12" matches "ab12".
            bool hashMatches = !checkHash || expectedSHA1Hash.Equals(downloadedHash, StringComparison.OrdinalIgnoreCase);
            bool sizeMatches = !checkSize || downloadedFileSize == expectedFileSize;
            return hashMatches && sizeMatches;
        }

        /// <summary>
        /// Whether DownloadResult object indicates that the file download was successful 
        /// (DownloadResult.Finished or DownloadResult.FinishedUsingCachedFile)
        /// </summary>
        public static bool Succeeded(DownloadResult result)
        {
            return result == DownloadResult.Finished || result == DownloadResult.FinishedUsingCachedFile;
        }

        /// <summary>
        /// Starts downloading sequentially all the requests put in the checklist with AddRequest
        /// </summary>
        public void StartDownloading()
        {
            // Only the position and failure flag are reset; every request already in the list runs
            // again from index 0.
            nReqPos = 0;
            bFailures = false;
            StartSingleDownloadFromTheQueue();
        }

        /// <summary>
        /// Cancels the downloadin process in progress and removes all requests in waiting queue from the checklist
        /// </summary>
        /// <returns>If successful there will be no remaining downloads in the checklist, otherwise process complete aside</returns>
        public bool Cancel()
        {
            // Returns true only when nothing was queued. Otherwise the active transfer's
            // completion event still arrives afterwards.
            bool finishImmediately = reqInfos.Count == 0;

            if (null != DownloadCompleted)
            {
                // The loop starts after nReqPos because the active request is reported by the
                // completion handler, which sees e.Cancelled. Waiting requests are reported only
                // if a handler is attached.
                for (int i = nReqPos + 1; i < reqInfos.Count; i++)
                {
                    RequestInfo info = reqInfos[i];
                    DownloadCompleted(info.ID, DownloadResult.Cancelled, null);
                }
            }
            // Clearing the list before CancelAsync makes the later completion handler find the
            // position past the empty list. For example, with nReqPos 1 and a count of 0, it then
            // raises AllDownloadsCompleted with failures set, since Cancelled is not Finished.
            reqInfos.Clear();
            webClient.CancelAsync();
            return finishImmediately;
        }

        /// <summary>
        /// The count includes requests of the current batch that have already finished; it drops to
        /// 0 only when the batch ends or on Cancel.
        /// </summary>
        public int PendingRequestCount
        {
	        get
	        {
		        return reqInfos.Count;
	        }
        }
        
        #endregion

        #region Web Client Handling

        protected void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // UserState is the RequestInfo that StartSingleDownloadFromTheQueue passed to
                // DownloadFileAsync.
                RequestInfo reqinfo = (RequestInfo)e.UserState;
                if (null != DownloadProgress)
                {
                    // TotalBytesToReceive is -1 when the server sends no length.
                    DownloadProgress(reqinfo.ID, e.BytesReceived, e.TotalBytesToReceive);
                }
            }
            catch (Exception exc)
            {
                // Exceptions from subscribers are logged and not passed back into the web client.
                ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(exc);
            }
        }

        protected void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                RequestInfo reqinfo = (RequestInfo)e.UserState;
                string strTargetFile = UpdateManagerGlobals.MakeLocalPath(reqinfo.TargetDirectory, reqinfo.TargetFilename);
                // The ".part" path is rebuilt here by appending to the combined path, while the
                // start method appends the suffix to the file name before combining.
                string strTargetFilePart = strTargetFile + ".part";
                DownloadResult downloadResult;
                // Cancellation is checked first, so a cancelled transfer is reported as Cancelled
                // even if an error is also set.
                if (e.Cancelled)
                {
                    downloadResult = DownloadResult.Cancelled;
                }
                else if (null != e.Error)
                {
                    downloadResult =  DownloadResult.FailedHttpError;
                    e.Error.Data.Add("URL", reqinfo.Url);
                    ElneBex.ExceptionHelper.ProcessUnhandledExceptionLogOnly(e.Error);
                }
                else
                {

                    // The integrity check runs only when the transfer itself reported no error.
                    downloadResult = IsHashOK(strTargetFilePart, reqinfo.ExpectedSHA1Hash, reqinfo.ExpectedFileSize) ? DownloadResult.Finished : DownloadResult.FailedIntegrity;
                }
                try
                {
                    // An existing final file is deleted for every result, including failure and
                    // cancel.
                    if (File.Exists(strTargetFile))
                    {
                        File.Delete(strTargetFile);
                    }
                    if (DownloadResult.Finished == downloadResult)
                    {
                        File.Move(strTargetFilePart, strTargetFile);
                    }
                }
                catch (Exception exc)
                {
                    ElneBex.ExceptionHelper.ProcessUnhandledExceptionLogOnly(exc);
                    // A failed delete or move overrides any earlier result, including Cancelled.
                    downloadResult = DownloadResult.FailedWriteToDisk;
                }
                finally
                {
                    if (File.Exists(strTargetFilePart))
                    {
                        // Runs for every outcome, so no ".part" file is left behind; after a
                        // successful move it no longer exists.
                        File.Delete(strTargetFilePart);
                    }
                }
                
                if (null != DownloadCompleted)
                {
                    // The final path is passed even when the result is a failure, in which case no
                    // file exists there.
                    DownloadCompleted(reqinfo.ID, downloadResult, strTargetFile);
                }
                
                if (DownloadResult.Finished != downloadResult)
                {
                    // Any result other than Finished, including Cancelled, marks the batch as
                    // having failures.
                    bFailures = true;
                }

                nReqPos++;
                // The next transfer is started from inside this completion event, which keeps the
                // chain going. If starting it throws, the outer catch logs the exception and no
                // later request starts.
                StartSingleDownloadFromTheQueue();
            }
            catch (Exception exc)
            {
                Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(exc);
            }
        }

        private void StartSingleDownloadFromTheQueue()
        {
            if (nReqPos < reqInfos.Count)
            {
                RequestInfo reqinfo = reqInfos[nReqPos];
                if (!Directory.Exists(reqinfo.TargetDirectory))
                {
                    Directory.CreateDirectory(reqinfo.TargetDirectory);
                }
                if (null != DownloadStarted)
                {
                    DownloadStarted(reqinfo.ID);
                }

                string targetFile = UpdateManagerGlobals.MakeLocalPath(reqinfo.TargetDirectory, reqinfo.TargetFilename + ".part");
                // Passing the RequestInfo as user state is how both event handlers find out which
                // request they belong to.
                webClient.DownloadFileAsync(reqinfo.Url, targetFile, reqinfo);
            }
            else
            {
                // Clearing lets the next batch reuse IDs from 0 and makes PendingRequestCount drop
                // to 0.
                reqInfos.Clear();
                if (null != AllDownloadsCompleted)
                {
                    AllDownloadsCompleted(bFailures);
                }
            }
        }
        #endregion //Web Client Handling

        #region class RequestInfo

        /// <summary>
        /// Download request
        /// </summary>
        protected class RequestInfo
        {
            /// <summary>
            /// The values are set once in the constructor and only read afterwards.
            /// </summary>
            private int nID;
            private Uri uri;
            private string strTargetDirectory;
            private string strTargetFilename;
            private string strExpectedSHA1Hash;
            private long nExpectedFileSize;

            public RequestInfo(int nID, Uri uri, string strTargetDirectory, string strTargetFilename, string strExpectedSHA1Hash, long nExpectedFileSize)
            {
                this.nID = nID;
                this.uri = uri;
                this.strTargetDirectory = strTargetDirectory;
                this.strTargetFilename = strTargetFilename;
                this.strExpectedSHA1Hash = strExpectedSHA1Hash;
                this.nExpectedFileSize = nExpectedFileSize;
            }

            /// <summary>
            /// URL of the file to be downloaded
            /// </summary>
            public Uri Url
            {
                get { return uri; }
            }
            /// <summary>
            /// Target directory on local machine into which to save the download file
            /// </summary>
            public string TargetDirectory
            {
                get { return strTargetDirectory; }
            }
            /// <summary>
            /// Target file name save the download file (without path)
            /// </summary>
            public string TargetFilename
            {
                get { return strTargetFilename; }
            }
            /// <summary>
            /// Expected SHA1 hash of this file as it was indicated in the server
            /// </summary>
            public string ExpectedSHA1Hash
            {
                get { return strExpectedSHA1Hash; }
            }
            /// <summary>
            /// Expected byte length of this file as it was indicated in the server
            /// </summary>
            public long ExpectedFileSize
            {
                get { return nExpectedFileSize; }
            }
            /// <summary>
            /// ID for this file as it was returned by AddRequest
            /// </summary>
            public int ID
            {
                get { return nID; }
            }
        }
        #endregion //class RequestInfo

        #region Variables

        private WebClientAsyncFixed webClient;
        private List<RequestInfo> reqInfos = new List<RequestInfo>();
        /// <summary>
        /// Index into reqInfos of the request being downloaded; moves forward by one per completion
        /// event.
        /// </summary>
        private int nReqPos;
        /// <summary>
        /// True once any request in the current batch has ended with a result other than Finished.
        /// </summary>
        private bool bFailures;
        #endregion
        #region Events
        public event DownloadStartedEventHandler DownloadStarted;
        public event DownloadProgressEventHandler DownloadProgress;
        /// <summary>
        /// Raised once per request, with the request ID, its result and the final target path.
        /// </summary>
        public event DownloadRequestCompletedEventHandler DownloadCompleted;
        public event DownloadAllRequestsCompletedEventHandler AllDownloadsCompleted;
        #endregion
        #region Dispose
        // Track whether Dispose has been called.
        private bool disposed = false;
		
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the web client is disposed whatever
        /// the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                if (null != webClient)
                {
                    webClient.Dispose();
                }

                // Note disposing has been done.
                disposed = true;
            }
        }
        #endregion //Dispose

    }
}
