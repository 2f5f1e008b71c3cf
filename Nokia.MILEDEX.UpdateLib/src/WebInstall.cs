namespace Nokia.MILEDEX.UpdateLib
{
    public delegate void SetupStartedEventHandler(NProgramConfig programConfig);
    /// <summary>
    /// requiresReboot matters only when the result is Success.
    /// </summary>
    public delegate void SetupFinishedEventHandler(NProgramConfig programConfig, SetupResult result, bool requiresReboot);

    /// <summary>
    /// Specifies the possible results of software update installation or uninstallation.
    /// </summary>
    public enum SetupResult
    {
        /// <summary>
        /// The operation was successful.
        /// </summary>
        Success = 0,

        /// <summary>
        /// An error occured during the operation.
        /// </summary>
        Failure,

        /// <summary>
        /// The operation was canceled by user or by Windows Update Manager for other reason.
        /// </summary>
        Canceled
    }


}
