namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Specifies the result of a concluded file download request.
    /// </summary>
    public enum DownloadResult
    {
        /// <summary>
        /// FinishedUsingCachedFile is also a success; only the Failed values and Cancelled mean no
        /// usable file.
        /// </summary>
        Finished = 0,
        FinishedUsingCachedFile,
        FailedHttpError,
        FailedIntegrity,
        FailedWriteToDisk,
        Cancelled
    };

    /// <summary>
    /// Download progress event handler
    /// </summary>
    /// <param name="requestID">Unique request identifier.</param>
    /// <param name="receivedBytes">Received bytes since the connection was established.</param>
    /// <param name="totalBytes">The total bytes in the requested file.</param>
    public delegate void DownloadProgressEventHandler(int requestID, long receivedBytes, long totalBytes);

    /// <summary>
    /// Download request completed event handler
    /// </summary>
    /// <param name="requestID">Unique request identifier.</param>
    /// <param name="result">The result of the request.</param>
    /// <param name="strTargetFilename">The Windows file system path of the downloaded file.</param>
    public delegate void DownloadRequestCompletedEventHandler(int requestID, DownloadResult result, string strTargetFilename);

    /// <summary>
    /// Download all requests completed event handler
    /// </summary>
    /// <param name="bFailures">Is set <c>true</c> if any of the download requests failed.</param>
    public delegate void DownloadAllRequestsCompletedEventHandler(bool bFailures);

    /// <summary>
    /// Download started event handler
    /// </summary>
    /// <param name="requestID">The id of the download request that just started.</param>
    public delegate void DownloadStartedEventHandler(int requestID);
}
