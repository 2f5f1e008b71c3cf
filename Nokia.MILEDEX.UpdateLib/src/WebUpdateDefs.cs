using Nokia.MILEDEX.UpdateLib.Config;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Specifies the possible update statuses for a software.
    /// </summary>
    public enum ProgramUpdateStatus
    {
        /// <summary>
        /// The numeric values are fixed, so callers that store or compare them keep working.
        /// </summary>
        UnknownSoftware = 0,
        LatestAlreadyInstalled = 1,
        UpdateAvailable = 2,
        MandatoryUpdateAvailable = 3,
        NewSoftware = 4,
        MarkedAsSeenBefore = 5,
        UnsupportedLanguage = 6
    };

    /// <summary>
    /// Specifies the result of an update check.
    /// </summary>
    public enum UpdateCheckResult
    {
        /// <summary>
        /// Only Finished, FinishedNotScheduledYet and FinishedSomeIconsMissing count as success in
        /// WebUpdate.Succeeded; Unknown marks a check that is still running.
        /// </summary>
        Finished = 0,
        NetworkError,
        SignatureMismatch,
        FinishedNotScheduledYet,
        FinishedSomeIconsMissing,
        Unknown
    };

    /// <summary>
    /// Specifies the values of initial installation queues and current state of programs
    /// </summary>
    public enum InstallationState
    {
        Undefined = 0,
        ToBeInstalled = 1,
        Downloading,
        Downloaded,
        Installing,
        Done,
        Cancelled,
        /// <summary>
        /// Failure states are negative, so any value below zero means the install did not succeed.
        /// </summary>
        Failed = -1,
        FailedNetworkError = -2,
        FailedDownloadCorrupted = -3,
        FailedFileError = -4
    };
}
