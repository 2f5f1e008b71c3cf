using System;
using System.Threading;
using System.IO;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Raised once per check with the final result, from the pool thread for a started download, or
    /// from the calling thread when the scheduled check is satisfied from the cache.
    /// </summary>
    public delegate void UpdateCheckFinishedEventHandler(UpdateCheckResult result);

    ///<summary>
    ///Provides access to checking for and downloading of software updates.
    ///</summary>
    public class WebUpdate : IDisposable
    {
        ///<summary>
        ///Initializes a new instance of the <see cref="WebUpdate" /> class.
        ///</summary>
        public WebUpdate() : this(true) { }

        ///<summary>
        ///Initializes a new instance of the <see cref="WebUpdate" /> class.
        ///</summary>
        ///<param name="commonUpdatesSeenList">
        ///<c>true</c> to share the "highest version seen" list with other applications
        ///     using UpdateLibNet on this machine.
        ///</param>
        public WebUpdate(bool commonUpdatesSeenList)
        {
            // One downloader serves both stages: the software list request first and then any icon
            // requests, all reported through the same completion handler.
            m_Download = new HttpFileDownload();
            m_Download.AllDownloadsCompleted += new DownloadAllRequestsCompletedEventHandler(download_AllDownloadsCompleted);
            m_bCommonUpdatesSeenList = commonUpdatesSeenList;
        }

        /// <summary>
        /// Loads the seen-updates list at most once per instance and holds the machine-wide named
        /// mutex while doing so, so it never reads the file while another process is saving it.
        /// </summary>
        private void LoadIgnoredUpdatesIfNeeded()
        {
            if (miledexIgnoredUpdates == null)
            {
                try
                {
                    WaitForDownloadLock();
                    miledexIgnoredUpdates = IgnoredUpdates.Load(m_bCommonUpdatesSeenList);
                }
                finally
                {
                    downloadLock.ReleaseMutex();
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by an instance of the <see cref="WebUpdate" /> class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (m_Download != null)
                    m_Download.Dispose();

                disposed = true;
            }
        }

        #endregion


        /// <summary>
        /// Gets an <see cref="UpdateCheckResult"/> value indicating
        ///     whether it has succeeded in checking for updates.
        /// </summary>
        /// <param name="result">The update check result to determine success for.</param>
        /// <returns>
        /// True if the result indicates success, false otherwise.
        /// </returns>
        public static bool Succeeded(UpdateCheckResult result)
        {
            switch (result)
            {
                case UpdateCheckResult.Finished:
                case UpdateCheckResult.FinishedNotScheduledYet:
                case UpdateCheckResult.FinishedSomeIconsMissing:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Gets the Installation Config object containing information about
        /// available software updates.
        /// </summary>
        public NInstallConfig InstCfg
        {
            get
            {
                return MiledexInstConfig;
            }
        }

        /// <summary>
        /// Schedules an update check unconditionally.
        /// Starts the actions immediately, but downloads are performed in
        /// background.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        public bool StartUpdateCheck()
        {
            return StartUpdateCheck(false);
        }

        /// <summary>
        /// Schedules an update check unconditionally.
        /// Starts the actions immediately, but downloads are performed in
        /// background.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="downloadIcons">Indicates whether to download icons for UI.</param>
        /// <param name="xmlConfigUrl">The software list URL to download from.</param>
        public bool StartUpdateCheck(bool downloadIcons, string xmlConfigUrl)
        {
            // The last URL segment becomes the local file name, so two list URLs ending in the
            // same segment share one cached file in the temp directory.
            Uri cfgUri = new Uri(xmlConfigUrl);
            MiledexInstConfig.ProgramListLocalFilename = cfgUri.Segments[cfgUri.Segments.Length - 1];
            m_Download.AddRequest(cfgUri, NInstallConfig.UpdateManagerTempDir, MiledexInstConfig.ProgramListLocalFilename);
            // Each start overwrites the per-check fields, so two checks running at once on one
            // instance would share a single result and completion state.
            m_bDownloadIcons = downloadIcons;
            m_UriDownloadingFrom = xmlConfigUrl;
            m_UpdCheckResult = UpdateCheckResult.Unknown;
            // The caller returns at once; the pool thread owns the download, and the result
            // arrives through UpdateCheckFinished or the sync wait handle.
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadWorkItem));
            return true;
        }

        /// <summary>
        /// Schedules an update check unconditionally.
        /// Starts the actions immediately, but downloads are performed in
        /// background.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="downloadIcons">Indicates whether to download icons for UI.</param>
        public bool StartUpdateCheck(bool downloadIcons)
        {
            return StartUpdateCheck(downloadIcons, UpdateManagerGlobals.Configuration.ConfigURL);
        }

        /// <summary>
        /// Runs on a pool thread and blocks until the completion handler signals m_EvDownloadDone,
        /// covering both the list stage and the optional icon stage.
        /// </summary>
        private void DownloadWorkItem(object state)
        {
            try
            {
                // The wait handle has to exist before StartDownloading, because the completion
                // handler calls Set on it and would fail on null if downloads finished first.
                using (m_EvDownloadDone = new EventWaitHandle(false, EventResetMode.AutoReset))
                {
                    try
                    {
                        // Holding the named mutex during the whole download keeps other processes
                        // from reading or replacing the shared list and seen-updates files while a
                        // check runs.
                        WaitForDownloadLock();
                        m_Download.StartDownloading();
                        m_EvDownloadDone.WaitOne();
                    }
                    finally
                    {
                        downloadLock.ReleaseMutex();
                    }
                }

                // The event fires only after the mutex is released, so handlers can call methods
                // that take the same lock.
                if (UpdateCheckFinished != null)
                    UpdateCheckFinished(m_UpdCheckResult);
            }
            catch (Exception ex)
            {
                Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(ex);
            }
            finally
            {
                // trigger the synchronous event handle if in sync mode
                // to unblock DoUpdateCheck
                if (m_EvSyncCheck != null)
                    m_EvSyncCheck.Set();
            }
        }

        /// <summary>
        /// Schedules a software list update check only if the specified
        /// number of days has passed since the last successful update
        /// check.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>If the update check scheduling method determines that an update
        /// check is not required yet, the value <see cref="UpdateCheckResult.FinishedNotScheduledYet"/> is
        /// returned from the update check and software list is loaded
        /// from the local cache, if available.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="nIntervalDays">The update check interval in days.</param>
        public bool StartUpdateCheckScheduledCustom(int nIntervalDays)
        {
            return StartUpdateCheckScheduledCustom(nIntervalDays, UpdateManagerGlobals.Configuration.ConfigURL);
        }

        /// <summary>
        /// Schedules a software list update check only if the specified
        /// number of days has passed since the last successful update
        /// check.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>If the update check scheduling method determines that an update
        /// check is not required yet, the value <see cref="UpdateCheckResult.FinishedNotScheduledYet"/> is
        /// returned from the update check and software list is loaded
        /// from the local cache, if available.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="nIntervalDays">The update check interval in days.</param>
        /// <param name="xmlConfigUrl">The software list URL to download from.</param>
        public bool StartUpdateCheckScheduledCustom(int nIntervalDays, string xmlConfigUrl)
        {
            // Loads the cached list first, so an unexpired check can still report from it and a
            // missing or badly signed cache forces a fresh download.
            bool bStartedNewUpdCheck = false;
            m_UriDownloadingFrom = xmlConfigUrl;
            Uri cfgUri = new Uri(xmlConfigUrl);
            MiledexInstConfig.ProgramListLocalFilename = cfgUri.Segments[cfgUri.Segments.Length - 1];
            // Starts as a failure, so an abandoned mutex during the cache load also leads to a
            // fresh download.
            UpdateCheckResult cachedResult = UpdateCheckResult.NetworkError;

            try
            {
                downloadLock.WaitOne();
                cachedResult = TryLoadXMLConfigFile(UpdateCheckResult.FinishedNotScheduledYet);
            }
            catch (AbandonedMutexException ex)
            {
                Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(ex);
            }
            finally
            {
                downloadLock.ReleaseMutex();
            }

            DateTime last = Config.UpdateManagerConfig.GetLastChecked(xmlConfigUrl);
            // The timestamp is saved per list URL, so each software list keeps its own schedule.
            TimeSpan dt = DateTime.Now - last;

            // Also downloads again when the saved time is in the future, for example after the
            // clock was set back, so a bad timestamp cannot postpone checks forever.
            if (dt.TotalDays > nIntervalDays || last > DateTime.Now || !Succeeded(cachedResult))
            {
                // The time is saved before the download starts and whatever its outcome, so a
                // failed network check still counts toward the interval.
                Config.UpdateManagerConfig.SetLastChecked(xmlConfigUrl, DateTime.Now);
                // Scheduled checks never download icons.
                bStartedNewUpdCheck = StartUpdateCheck(false, xmlConfigUrl);
            }
            else
            {
                // The cache was fresh enough, so the event fires on the calling thread with
                // FinishedNotScheduledYet or a failure result from the cached file.
                m_UpdCheckResult = cachedResult;

                if (UpdateCheckFinished != null)
                    UpdateCheckFinished(m_UpdCheckResult);
            }

            return bStartedNewUpdCheck;
        }

        /// <summary>
        /// Schedules a software list update check only if the period
        /// specified in the update configuration has passed since the last
        /// successful update check.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>If the update check scheduling method determines that an update
        /// check is not required yet, the value <see cref="UpdateCheckResult.FinishedNotScheduledYet"/> is
        /// returned from the update check and software list is loaded
        /// from the local cache, if available.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        public bool StartUpdateCheckScheduled()
        {
            return StartUpdateCheckScheduled(UpdateManagerGlobals.Configuration.UpdateCheckInterval, 
                UpdateManagerGlobals.Configuration.ConfigURL);
        }

        /// <summary>
        /// Schedules a software list update check only if the specified
        /// update interval has passed since the last successful update
        /// check.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>If the update check scheduling method determines that an update
        /// check is not required yet, the value <see cref="UpdateCheckResult.FinishedNotScheduledYet"/> is
        /// returned from the update check and software list is loaded
        /// from the local cache, if available.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="interval">The update check interval.</param>
        public bool StartUpdateCheckScheduled(Config.UpdateCheckIntervalEnum interval)
        {
            return StartUpdateCheckScheduled(interval, UpdateManagerGlobals.Configuration.ConfigURL);
        }

        /// <summary>
        /// Schedules a software list update check only if the specified
        /// update interval has passed since the last successful update
        /// check.
        /// <para></para>
        /// <para>Note that the update check process consists of two stages:
        /// - Downloading and parsing of the software list - always done.
        /// - Downloading of icons for UI - optional.</para>
        /// <para>If the update check scheduling method determines that an update
        /// check is not required yet, the value <see cref="UpdateCheckResult.FinishedNotScheduledYet"/> is
        /// returned from the update check and software list is loaded
        /// from the local cache, if available.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="interval">The update check interval.</param>
        /// <param name="xmlConfigUrl">The software list URL to download from.</param>
        public bool StartUpdateCheckScheduled(Config.UpdateCheckIntervalEnum interval, string xmlConfigUrl)
        {
            int intervaldays;
            switch (interval)
            {
                case Config.UpdateCheckIntervalEnum.Monthly:
                    // Monthly is treated as a fixed 30 days, not as a calendar month.
                    intervaldays = 30;
                    break;

                case Config.UpdateCheckIntervalEnum.Never:
                    // Int32.MaxValue days can never pass, so Never only downloads when the cache
                    // is missing, fails the signature check, or has a future timestamp.
                    intervaldays = Int32.MaxValue;
                    break;

                case Config.UpdateCheckIntervalEnum.Daily:
                    intervaldays = 1;
                    break;

                case Config.UpdateCheckIntervalEnum.Weekly:
                default:
                    // Any unknown enum value falls back to the weekly interval.
                    intervaldays = 7;
                    break;
            }

            return StartUpdateCheckScheduledCustom(intervaldays, xmlConfigUrl);
        }

        /// <summary>
        /// Does a synchronous software list update check.
        /// <para></para>
        /// <para>Note that the synchronous update check does the complete
        /// update check process, including downloading of icons for UI,
        /// which is a part of update check not required by some update
        /// check models, such as silent update check. If such functionality is needed,
        /// consider using the asynchronous update check model performed
        /// by <see cref="WebUpdate.StartUpdateCheck()"/> or similar methods, where
        /// you can subscribe to <see cref="UpdateCheckFinished"/> event
        /// to get the update check notification.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="downloadIcons">Indicates whether to download icons for UI.</param>
        public UpdateCheckResult DoUpdateCheck(bool downloadIcons)
        {
            return DoUpdateCheck(downloadIcons, UpdateManagerGlobals.Configuration.ConfigURL);
        }

        /// <summary>
        /// Does a synchronous software list update check.
        /// <para></para>
        /// <para>Note that the synchronous update check does the complete
        /// update check process, including downloading of icons for UI,
        /// which is a part of update check not required by some update
        /// check models, such as silent update check. If such functionality is needed,
        /// consider using the asynchronous update check model performed
        /// by <see cref="WebUpdate.StartUpdateCheck()"/> or similar methods, where
        /// you can subscribe to <see cref="UpdateCheckFinished"/> event
        /// to get the update check notification.</para>
        /// <para>When an icon download fails, the check process still ends
        /// with a result of "finished", but with some icons missing. It can be
        /// determined programmatically from the returned <see cref="UpdateCheckResult"/>
        /// value using the <see cref="WebUpdate.Succeeded"/> 
        /// method.</para>
        /// </summary>
        /// <param name="downloadIcons">Indicates whether to download icons for UI.</param>
        /// <param name="xmlConfigUrl">The software list URL to download from.</param>
        public UpdateCheckResult DoUpdateCheck(bool downloadIcons, string xmlConfigUrl)
        {
            // The handle is set before the check starts, so the worker's finally block can always
            // release this wait.
            using (m_EvSyncCheck = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                StartUpdateCheck(downloadIcons, xmlConfigUrl);
                // wait for the (background thread) download to finish
                m_EvSyncCheck.WaitOne();
            }

            // Cleared after disposal, so a later asynchronous check does not call Set on a
            // disposed handle.
            m_EvSyncCheck = null;
            return m_UpdCheckResult;
        }

        /// <summary>
        /// Called once for the list stage and once more for the icon stage if icons were queued;
        /// m_UriDownloadingFrom being null is what marks the call as the icon stage.
        /// </summary>
        internal void download_AllDownloadsCompleted(bool bFailures)
        {
            UpdateCheckResult result = UpdateCheckResult.Finished;
            bool bAsyncDownload = false;

            try
            {
                if (!String.IsNullOrEmpty(m_UriDownloadingFrom))  // is not icons dl
                {
                    if (bFailures)
                    {
                        result = UpdateCheckResult.NetworkError;
                    }
                    else
                    {
                        result = TryLoadXMLConfigFile(UpdateCheckResult.Finished);

                        // Cleared before icon requests are queued, so their completion takes the
                        // icons branch below.
                        m_UriDownloadingFrom = null;

                        // Icons are fetched only after a fully successful, signature-checked list
                        // load, and only once per check.
                        if (m_bDownloadIcons && result == UpdateCheckResult.Finished)
                        {
                            m_bDownloadIcons = false;
                            foreach (NProgramConfigMap config in MiledexInstConfig.ListPrograms)
                            {
                                if (config.ConfigSel == null)
                                    continue;
                                string path = config.ConfigSel.ImagePathRelative;
                                if (!String.IsNullOrEmpty(path))
                                {
                                    // Icons still cached and younger than IconMaxAge days are not
                                    // downloaded again.
                                    if (!NewerLocalFileAvailable(path, UpdateManagerGlobals.Configuration.IconMaxAge))
                                    {
                                        Uri uri = new Uri(MiledexInstConfig.DownloadsBaseUrl, config.ConfigSel.ImagePathRelative);
                                        m_Download.AddRequest(uri, NInstallConfig.UpdateManagerTempDir, path);
                                    }
                                }
                            }

                            if (m_Download.PendingRequestCount > 0)
                            {
                                bAsyncDownload = true;
                                m_Download.StartDownloading();
                            }
                            // When no icon request was queued, this return still reaches the
                            // finally block with result Finished and ends the check.
                            return;
                        }
                    }
                }
                else
                {
                    if (bFailures)
                        result = UpdateCheckResult.FinishedSomeIconsMissing;
                }
            }
            catch (Exception ex)
            {
                result = UpdateCheckResult.NetworkError;
                Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(ex);
            }
            finally
            {
                // While icons are downloading, the worker must stay blocked; the icon-stage call
                // sets the final result and the signal.
                if (!bAsyncDownload)
                {
                    m_UpdCheckResult = result;
                    m_EvDownloadDone.Set();
                }
            }
        }

        /// <summary>
        /// Uses whole days. With a maximum age of 7, a file 6.9 days old counts as fresh and one
        /// 7.0 days old does not; a maximum age of 0 or less makes every cached file stale.
        /// </summary>
        private static bool NewerLocalFileAvailable(string tempDirRelPath, int maxAgeDays)
        {
            string fullPath = Path.Combine(Nokia.MILEDEX.UpdateLib.NInstallConfig.UpdateManagerTempDir, tempDirRelPath);

            bool bExists = File.Exists(fullPath);

            if (bExists)
                bExists = (DateTime.UtcNow - File.GetLastWriteTimeUtc(fullPath)).Days < maxAgeDays;

            return bExists;
        }

        /// <summary>
        /// Returns resultOK only when the file exists, passes the signature check and was loaded;
        /// an unsigned or tampered file is never loaded.
        /// </summary>
        private UpdateCheckResult TryLoadXMLConfigFile(UpdateCheckResult resultOK)
        {
            UpdateCheckResult result = resultOK;

            string xmlListFilePath = UpdateManagerGlobals.MakeLocalPath(Nokia.MILEDEX.UpdateLib.NInstallConfig.UpdateManagerTempDir,
                MiledexInstConfig.ProgramListLocalFilename);

            if (!File.Exists(xmlListFilePath))
            {
                result = UpdateCheckResult.NetworkError;
            }
            else if (!ConfigIntergrityOK(xmlListFilePath))
                result = UpdateCheckResult.SignatureMismatch;
            else
                MiledexInstConfig.LoadConfigFile(xmlListFilePath, m_UriDownloadingFrom);

            return result;
        }

        #region Load
        /// <summary>
        /// Checks whether the specified file is a properly signed
        /// software list.
        /// </summary>
        /// <param name="strXmlFilePath">The path of the software list file to check.</param>
        /// <returns>
        /// <c>true</c> if and only if the signature is OK, otherwise <c>false</c>.
        /// </returns>
        public bool ConfigIntergrityOK(string strXmlFilePath)
        {
            return NXMLRSig.VerifyXMLFile(strXmlFilePath);
        }
        
        #endregion

        #region State

        /// <summary>
        /// Gets information about update status for specified software in currently selected language.
        /// <para></para>
        /// Use <see cref="WebUpdate.DoUpdateCheck(bool)"/> to do an update check in
        /// the specified language.
        /// </summary>
        /// <param name="strProgramID">The program id to check for.</param>
        /// <returns>Information about the specified software in currently selected language.
        /// <para></para>
        /// Use <see cref="WebUpdate.DoUpdateCheck(bool)"/> to do an update check in
        /// the specified language.</returns>
        public ProgramUpdateInfo GetUpdateStatus(string strProgramID)
        {
            // Uses the main language of the loaded list, so the result depends on the last
            // successful load.
            return GetUpdateStatus(strProgramID, InstCfg.MainLangID);
        }

        /// <summary>
        /// Gets information about update status for specified software in specified language.
        /// <para></para>
        /// Use <see cref="WebUpdate.DoUpdateCheck(bool)"/> to do an update check in
        /// the specified language.
        /// </summary>
        /// <param name="strProgramID">The program id to check for.</param>
        /// <param name="strLangID">The language id to check for.</param>
        /// <returns>Information about the specified software in specified language.
        /// <para></para>
        /// Use <see cref="WebUpdate.DoUpdateCheck(bool)"/> to do an update check in
        /// the specified language.</returns>
        public ProgramUpdateInfo GetUpdateStatus(string strProgramID, string strLangID)
        {
            ProgramUpdateStatus status = ProgramUpdateStatus.UnknownSoftware;
            Version newVer = null;

            NProgramConfigMap configMap = MiledexInstConfig.GetProgram(strProgramID);
            if (configMap != null)
            {
                NProgramConfig programConfig = configMap.GetNewestConfig(strLangID);
                if (programConfig != null)
                {
                    newVer = programConfig.PackageVersionNumber;

                    // is equal to or older than installed
                    if (programConfig.IsSameOrNewerInstalled)
                        status = ProgramUpdateStatus.LatestAlreadyInstalled;

                    // is mandatory
                    else if (programConfig.IsMandatoryUpdate)
                        status = ProgramUpdateStatus.MandatoryUpdateAvailable;

                    // is optional
                    else
                    {
                        LoadIgnoredUpdatesIfNeeded();

                        // it is still in the ignored list of unseen updates
                        if (miledexIgnoredUpdates.IsProgramIgnored(strProgramID, newVer))
                        {
                            status = ProgramUpdateStatus.MarkedAsSeenBefore;
                        }
                        else
                        {
                            // is newer than installed
                            if (programConfig.IsOlderInstalled)
                                status = ProgramUpdateStatus.UpdateAvailable;

                            // is new program, not currently installed
                            else
                                status = ProgramUpdateStatus.NewSoftware;
                        }
                    }
                }
                else
                    status = ProgramUpdateStatus.UnsupportedLanguage;
            }

            return new ProgramUpdateInfo(status, newVer);
        }

        /// <summary>
        /// Gets the overall update status in the specified language
        /// </summary>
        /// <param name="strLangID">The language id to check for.</param>
        /// <param name="bUpdatesAvailable">
        /// Whether there are updates in software list, newer than versions
        /// in the local deployment database and not in the list of updates already seen
        /// </param>
        /// <param name="bNewSoftwareAvailable">
        /// Whether there is software in the software list, not present
        /// in the local deployment database and not in the list of updates already seen.
        /// </param>
        public void GetUpdateStatus(string strLangID, out bool bUpdatesAvailable, out bool bNewSoftwareAvailable)
        {
            bool bUpdAvail = false;
            bool bNewSWAvail = false;
            LoadIgnoredUpdatesIfNeeded();

            foreach (NProgramConfigMap configMap in MiledexInstConfig.ListPrograms)
            {
                NProgramConfig programConfig = configMap.GetNewestConfig(strLangID);
                if (programConfig != null && !programConfig.IsHidden)
                {
                    if (programConfig.IsMandatoryUpdate || !miledexIgnoredUpdates.IsProgramIgnored(programConfig.Parent.ProgramID, programConfig.PackageVersionNumber))
                    {
                        // is newer than installed
                        if (programConfig.IsOlderInstalled)
                            bUpdAvail = true;

                        // is equal to or less new installed
                        else if (!programConfig.IsSameOrNewerInstalled)
                            bNewSWAvail = true;
                    }
                }
            }

            bUpdatesAvailable = bUpdAvail;
            bNewSoftwareAvailable = bNewSWAvail;
        }

        #endregion

        #region Mark/SyncSeenUpdates

        /// <summary>
        /// Marks the newest currently available version of the specified software
        /// as already seen.
        /// <para></para>
        /// Software found in the available software list and marked as already
        /// seen will not be shown as a new update when querying for updates
        /// using methods such as <see cref="WebUpdate.GetUpdateStatus(string, string)"/>
        /// .
        /// </summary>
        /// <param name="strProgramID">The program id to mark as seen.</param>
        public void MarkUpdateSeen(string strProgramID)
        {
            MarkUpdateSeen(strProgramID, false);
        }

        /// <summary>
        /// ignoreCompletely adds the program without a version, so every later version is ignored
        /// as well.
        /// </summary>
        private void MarkUpdateSeen(string strProgramID, bool ignoreCompletely)
        {
            NProgramConfigMap configMap = MiledexInstConfig.GetProgram(strProgramID);
            if (configMap != null)
            {
                NProgramConfig programConfig = configMap.GetNewestConfig(InstCfg.MainLangID);
                if (programConfig != null)
                {
                    LoadIgnoredUpdatesIfNeeded();
                    if (ignoreCompletely)
                        miledexIgnoredUpdates.AddIgnoredProgram(strProgramID);
                    else
                        miledexIgnoredUpdates.AddIgnoredProgram(strProgramID, programConfig.PackageVersionNumber);

                    // Saving takes the named mutex, so it cannot overlap another process loading
                    // the list or running a download.
                    try
                    {
                        WaitForDownloadLock();
                        miledexIgnoredUpdates.Save();
                    }
                    finally
                    {
                        downloadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Marks all available software as already seen.
        /// </summary>
        /// <remarks>
        /// This method can be used to reset the overall update notification
        /// after querying for updates using <see cref="WebUpdate.GetUpdateStatus(string, out bool, out bool)"/> .
        /// <para></para>
        /// Note that software that is newer locally than in the software
        /// list, will also be marked as seen and never appear again
        /// implicitly, until it turns out there have been released new
        /// updates in the list.
        /// </remarks>
        public void MarkAllUpdatesSeen()
        {
            // Uses the main language, so programs with no build in that language are left
            // unmarked.
            LoadIgnoredUpdatesIfNeeded();
            foreach (NProgramConfigMap configMap in MiledexInstConfig.ListPrograms)
            {
                NProgramConfig programConfig = configMap.GetNewestConfig(InstCfg.MainLangID);
                if (programConfig != null)
                {
                    miledexIgnoredUpdates.AddIgnoredProgram(configMap.ProgramID, programConfig.PackageVersionNumber);
                }
            }

            try
            {
                WaitForDownloadLock();
                miledexIgnoredUpdates.Save();
            }
            finally
            {
                downloadLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Marks the specified software as already seen in all present and future versions
        /// available in the software list.
        /// </summary>
        /// <param name="strProgramID">The program id to mark as seen.</param>
        public void MarkProgramIgnored(string strProgramID)
        {
            MarkUpdateSeen(strProgramID, true);
        }

        #endregion

        /// <summary>
        /// Gets the result of the last scheduled or forced update check.
        /// </summary>
        public UpdateCheckResult LastCheckResult
        {
            get
            {
                return m_UpdCheckResult;
            }
        }

        /// <summary>
        /// Occurs when the (asynchronous) update check is completed,
        /// indicating whether it has succeeded in checking for updates
        /// or failed due to network error or signature check fail.
        /// </summary>
        public event UpdateCheckFinishedEventHandler UpdateCheckFinished;

        public const string MILEDEX_XML_PROGRAM_ID = "n-ovi-suite";

        /// <summary>
        /// Static and shared by every WebUpdate in the process, so one instance's check replaces
        /// the list that all instances read.
        /// </summary>
        private static NInstallConfig MiledexInstConfig = new NInstallConfig();
        private IgnoredUpdates miledexIgnoredUpdates;
        /// <summary>
        /// The Local\ prefix makes this mutex shared by every process in the same session, not only
        /// this process.
        /// </summary>
        private static Mutex downloadLock = new Mutex(false, @"Local\MiledexWebUpdate");

        /// <summary>
        /// Takes downloadLock. An AbandonedMutexException still grants ownership, so it is logged
        /// and the caller goes on with its work and releases the mutex as usual.
        /// </summary>
        private static void WaitForDownloadLock()
        {
            try
            {
                downloadLock.WaitOne();
            }
            catch (AbandonedMutexException ex)
            {
                Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(ex);
            }
        }
        private HttpFileDownload m_Download;
        private EventWaitHandle m_EvSyncCheck;
        private EventWaitHandle m_EvDownloadDone;
        private UpdateCheckResult m_UpdCheckResult;
        private bool m_bDownloadIcons;
        private bool m_bCommonUpdatesSeenList;
        private string m_UriDownloadingFrom;
        private bool disposed;
    }
}
