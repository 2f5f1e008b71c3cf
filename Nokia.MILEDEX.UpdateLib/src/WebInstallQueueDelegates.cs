namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>This delegate represents the callback method to be triggered once all queued installation requests are succeeded/failed.</summary>
    /// <param name="bAllSucceeded">true if and only if every queued installation request was installed successfully</param>
    /// <param name="bRebootRequested">true if reboot was requested by any successful installation request</param>
    public delegate void WebInstallQueueAllFinishedEventHandler(bool bAllSucceeded, bool bRebootRequested);

    /// <summary>This delegate represents the callback method to be triggered once the validity checks of downloaded file completed.</summary>
    /// <param name="config">Configuration object for the current software to install</param>
    /// <param name="result">Result of the download/check procedure</param>
    /// <param name="strTargetFilename">The location on the file system where the file was downloaded</param>
    public delegate void WebInstallQueueDownloadFinishedEventHandler(NProgramConfig config, DownloadResult result, string strTargetFilename);

    /// <summary>This delegate represents the callback method to be triggered once a single installation request completed.</summary>
    public delegate void WebInstallQueueTaskFinishedEventHandler();

    /// <summary>This delegate represents the callback method to be triggered once the installation queue started/stopped.</summary>
	public delegate void WebInstallQueueRunningChanged();

}
