/*
 * Downloads and then installs a selected set of packages, or uninstalls them, reporting progress
 * through each config's State and through events. For installs, Start orders packages with
 * dependencies first and bundle dependencies after, moves the updater's own package to the end,
 * and queues one download per package keyed by request id. Each finished download either hands its
 * file to the setup runner or removes the package from the queue. Each finished setup updates
 * state and removes its package too. When the queue empties, AllFinished fires once, and the
 * IsRunning flag, shared by all instances, blocks a second Start until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Diagnostics;
using Nokia.MILEDEX.UpdateLib;
using Nokia.ElneBex;
using System.ComponentModel;

namespace Nokia.MILEDEX.UpdateLib
{
    public class WebInstallQueue : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so only one queue in the process can run at a time; it is reset to false only by
        /// CallAllFinished.
        /// </summary>
        protected static bool _isRunning;
        protected HttpFileDownload download;
        protected SetupRunner setupRunner;
        /// <summary>
        /// Maps each download request id to its program map, so download callbacks can find the
        /// config they belong to.
        /// </summary>
        protected Dictionary<int, NProgramConfigMap> downloads;
        /// <summary>
        /// Packages not yet finished; it reaching zero is what ends a run.
        /// </summary>
        protected ArrayList queuedPrograms;
        protected Uri baseUri;
        protected bool rebootRequired;
        /// <summary>
        /// Stays false once any download or setup fails, until the next Start resets it.
        /// </summary>
        protected bool allSucceeded = true;

        private bool disposed;

        public WebInstallQueue()
        {
            download = new HttpFileDownload();
            download.DownloadCompleted += new DownloadRequestCompletedEventHandler(download_DownloadCompleted);
            download.DownloadProgress += new DownloadProgressEventHandler(download_DownloadProgress);
            download.DownloadStarted += new DownloadStartedEventHandler(download_DownloadStarted);
            // The running-changed event is static, so a change made through any instance raises
            // PropertyChanged("IsRunning") on each instance that subscribed here.
            IsRunningChanged += new WebInstallQueueRunningChanged(WebInstallQueue_IsRunningChanged);
        }

        public event WebInstallQueueAllFinishedEventHandler AllFinished;
        public event WebInstallQueueTaskFinishedEventHandler TaskFinished;
        public event WebInstallQueueDownloadFinishedEventHandler DownloadFinished;
        /// <summary>
        /// Implemented interface event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected static event WebInstallQueueRunningChanged IsRunningChanged;

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
                if (IsRunningChanged != null)
                {
                    IsRunningChanged();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts downloading and installing the packages (if not already installed) the
        /// user wanted to install in the order they are stored in the array.
        /// If another installation is already running, an InvalidOperationException is thrown.
        /// </summary>
        /// <param name="listSelProgramConfigMaps"></param>
        public ArrayList Start(ArrayList listSelProgramConfigMaps)
        {
            return Start(listSelProgramConfigMaps, true, false, true, true, string.Empty);
        }

        public ArrayList Start(ArrayList listSelProgramConfigMaps, bool silent)
        {
            return Start(listSelProgramConfigMaps, silent, false, true, true, string.Empty);
        }

        public ArrayList Start(ArrayList listSelProgramConfigMaps, bool silent, bool uninstall)
        {
            return Start(listSelProgramConfigMaps, silent, uninstall, true, true, string.Empty);
        }

        public ArrayList Start(ArrayList listSelProgramConfigMaps, bool silent, bool uninstall,
            bool dropAlreadyInstalledSW, bool addDependenciesIfNotPresent, string programIDSelf)
        {
            // The check uses the shared static flag, so a run on another instance also blocks this
            // one.
            if (IsRunning)
            {
                throw ExceptionHelper.NewInvalidOperationException("Another installation is already running.");
            }
            IsRunning = true;
            allSucceeded = true;
            rebootRequired = false;

            downloads = new Dictionary<int, NProgramConfigMap>();
            ArrayList orderedSelectedPackages = new ArrayList();//currently used as ordered
            setupRunner = new SetupRunner(silent, uninstall);
            setupRunner.SetupFinishedEvent += new SetupFinishedEventHandler(setupRunner_SetupFinishedEvent);
            setupRunner.SetupStartedEvent += new SetupStartedEventHandler(setupRunner_SetupStartedEvent);

            // Uninstall skips downloads. Only programs that are installed and have an upgrade code
            // are passed straight to the setup runner; others are silently dropped from the
            // returned list.
            if (uninstall)
            {
                foreach (NProgramConfigMap cfgMap in listSelProgramConfigMaps)
                {
                    NProgramConfig cfg = cfgMap.ConfigSel;
                    if (cfg.IsInstalled && !String.IsNullOrEmpty(cfg.UpgradeCode))
                    {
                        setupRunner.AddProgram(cfg, string.Empty);
                        orderedSelectedPackages.Add(cfgMap);
                    }
                }
                queuedPrograms = orderedSelectedPackages.Clone() as ArrayList;
            }
            else
            {
                //2. determine the order of exections
                foreach (NProgramConfigMap cfgMap in listSelProgramConfigMaps)
                {
                    // Dependencies are expanded recursively here, so the returned list can be
                    // longer than the selection.
                    AddPackageForInstallation(orderedSelectedPackages, cfgMap, dropAlreadyInstalledSW, addDependenciesIfNotPresent);
                }

                //move self to the end if our package is here
                int indexSelf = -1;
                for (int i = 0; i < orderedSelectedPackages.Count; i++)
                {
                    NProgramConfigMap cfgMap = (NProgramConfigMap)orderedSelectedPackages[i];
                    // The first package whose ProgramID matches programIDSelf case-insensitively
                    // is moved last and flagged IsSilentForcedMSIBasic; with an empty
                    // programIDSelf nothing normally matches.
                    if (cfgMap.ProgramID.Equals(programIDSelf, StringComparison.OrdinalIgnoreCase))
                    {
                        indexSelf = i;
                        break;
                    }
                }
                if (indexSelf >= 0)
                {
                    NProgramConfigMap cfgMap = (NProgramConfigMap)orderedSelectedPackages[indexSelf];
                    orderedSelectedPackages.RemoveAt(indexSelf);
                    orderedSelectedPackages.Add(cfgMap);
                    cfgMap.ConfigSel.IsSilentForcedMSIBasic = true;
                }

                //3. populate the download queue
                foreach (NProgramConfigMap cfgMap in orderedSelectedPackages)
                {
                    NProgramConfig cfg = cfgMap.ConfigSel;
                    // Each package downloads into its own folder named by ProgramID under the
                    // updater temp directory; PackageSize throws here if a package lacks filesize.
                    int reqId = download.AddRequest(cfg.PackageUri, Path.Combine(NInstallConfig.UpdateManagerTempDir, cfgMap.ProgramID),
                        cfg.PackagePathRelative, cfg.PackageHash, cfg.PackageSize);
                    downloads.Add(reqId, cfgMap);
                }

                // Set before the download starts, since a quick failure already removes its program.
                queuedPrograms = orderedSelectedPackages.Clone() as ArrayList;

                //4. Start the download
                if (orderedSelectedPackages.Count > 0)
                {
                    download.StartDownloading();
                }
            }

            // An empty list, e.g. everything already installed or unsupported, finishes the run at
            // once so IsRunning is cleared.
            if (orderedSelectedPackages.Count > 0)
            {
                setupRunner.StartInstall();
            }
            else
            {
                CallAllFinished();
            }

            // The caller receives the final order, including added dependencies and the moved self
            // package.
            return orderedSelectedPackages;
        }

        public void Cancel()
        {
            bool res = true;
            if (download != null)
            {
                res = download.Cancel();
            }
            if (setupRunner != null)
            {
                // The setup runner is cancelled even when the download cancel failed. AllFinished
                // is raised only when both report success, or when a part was never created.
                res = setupRunner.Cancel() && res;
            }
            if (res)
            {
                CallAllFinished();
            }
        }

        public void Cancel(ProgramCfgMapList listProgs)
        {
            Cancel();
        }

        protected void setupRunner_SetupStartedEvent(NProgramConfig cfg)
        {
            if (cfg.State != null)
            {
                cfg.State.CurrentState = InstallationState.Installing;
            }
        }

        protected void setupRunner_SetupFinishedEvent(NProgramConfig cfg, SetupResult result, bool requiresReboot)
        {
            // Once any setup asks for a reboot, the flag stays set for the rest of the run.
            rebootRequired = rebootRequired ? true : requiresReboot;
            allSucceeded = allSucceeded && (result == SetupResult.Success);
            if (cfg.State != null)
            {
                // Progress is filled to its maximum whatever the result, so the bar shows complete
                // for failed and cancelled setups as well.
                cfg.State.Progress = cfg.State.ProgressMax;
                switch (result)
                {
                    case SetupResult.Failure:
                        cfg.State.CurrentState = InstallationState.Failed;
                        break;
                    case SetupResult.Canceled:
                        cfg.State.CurrentState = InstallationState.Cancelled;
                        break;
                    case SetupResult.Success:
                        cfg.State.CurrentState = InstallationState.Done;
                        break;
                }
            }
            CleanUpQueuedProgram(cfg);
        }

        protected void CleanUpQueuedProgram(NProgramConfig cfg)
        {
            // Invalidating the stored version makes the next InstalledVersionNumber read repeat
            // the lookup and see the new install state.
            queuedPrograms.Remove(cfg.Parent);
            cfg.Parent.InvalidateVersion();
            if (TaskFinished != null)
            {
                TaskFinished();
            }
            // Called for both download failures and finished setups, so the last package to finish
            // in either way ends the run.
            if (queuedPrograms.Count == 0)
            {
                CallAllFinished();
            }
        }

        protected void download_DownloadProgress(int requestID, long receivedBytes, long totalBytes)
        {
            // The indexer throws for an unknown request id, so each id must have been added in
            // Start.
            NProgramConfigMap cfgMap = downloads[requestID];
            if (cfgMap.ConfigSel.State != null)
            {
                cfgMap.ConfigSel.State.ProgressMax = totalBytes;
                cfgMap.ConfigSel.State.Progress = receivedBytes;
            }
        }

        protected void download_DownloadStarted(int requestID)
        {
            if (downloads[requestID] != null)
            {
                NProgramConfigMap cfgMap = downloads[requestID];
                if (cfgMap.ConfigSel.State != null)
                {
                    cfgMap.ConfigSel.State.CurrentState = InstallationState.Downloading;
                }
            }
        }

        protected void download_DownloadCompleted(int requestID, DownloadResult result, string strTargetFilename)
        {
            NProgramConfigMap cfgMap = downloads[requestID];
            NProgramConfig cfg = cfgMap.ConfigSel;

            // A missing target file leaves long.MaxValue, which is written as both progress and
            // maximum.
            long actualBytes = long.MaxValue;
            if (System.IO.File.Exists(strTargetFilename))
            {
                FileInfo fi = new FileInfo(strTargetFilename);
                actualBytes = fi.Length;
            }

            if (cfg.State != null)
            {
                cfg.State.Progress = cfg.State.ProgressMax = actualBytes;
                switch (result)
                {
                    case DownloadResult.FailedHttpError:
                        cfg.State.CurrentState = InstallationState.FailedNetworkError;
                        break;
                    case DownloadResult.FailedIntegrity:
                        cfg.State.CurrentState = InstallationState.FailedDownloadCorrupted;
                        break;
                    case DownloadResult.FailedWriteToDisk:
                        cfg.State.CurrentState = InstallationState.FailedFileError;
                        break;
                    case DownloadResult.Cancelled:
                        cfg.State.CurrentState = InstallationState.Cancelled;
                        break;
                    default:
                        cfg.State.CurrentState = InstallationState.Downloaded;
                        break;
                }
            }

            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Application {0} finished downloading with result {1}.", cfg.Parent.ProgramID, result));
            if (DownloadFinished != null)
            {
                DownloadFinished(cfg, result, strTargetFilename);
            }
            // Only a successful download reaches the setup runner; any failure counts against
            // allSucceeded and removes the package at once.
            if (HttpFileDownload.Succeeded(result))
            {
                setupRunner.AddProgram(cfg, strTargetFilename);
            }
            else
            {
                allSucceeded = false;
                CleanUpQueuedProgram(cfg);
            }
        }

        /// <summary>
        /// Used to indicate that a property has changed.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        protected void OnPropertyChanged(string name)
        {
            // Get a local reference to the event.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            // If the event has an event handler, then trigger the event.
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        protected void WebInstallQueue_IsRunningChanged()
        {
            OnPropertyChanged("IsRunning");
        }

        /// <summary>
        /// See IDisposable
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the downloader is released, and a second call does nothing.
            if (!disposed)
            {
                if (download != null)
                {
                    download.Dispose();
                }
                disposed = true;
            }
        }

        private void CallAllFinished()
        {
            // Guarded by IsRunning, so AllFinished fires once per run even if Cancel and the last
            // completion both call this.
            if (IsRunning)
            {
                IsRunning = false;
                if (AllFinished != null)
                {
                    AllFinished(allSucceeded, rebootRequired);
                }
            }
        }

        private void AddPackageForInstallation(ArrayList actualPackages, NProgramConfigMap map,
            bool dropAlreadyInstalledSW, bool addDependenciesIfNotPresent)
        {
            if (map == null)
            {
                return;
            }
            NProgramConfig cfg = map.ConfigSel;
            // A package that does not fit the current Windows version is skipped together with all
            // its dependencies.
            if (cfg.IsSupportedByCurrentWindowsVer)
            {
                // The Contains check keeps each map only once, e.g. a dependency shared by two
                // selected packages is queued a single time.
                if (!actualPackages.Contains(map))
                {
                    // With dropAlreadyInstalledSW, a package whose installed version is the same
                    // or newer is skipped, and so are its dependencies.
                    if (!dropAlreadyInstalledSW || !cfg.IsSameOrNewerInstalled)
                    {
                        if(addDependenciesIfNotPresent)
                        {
                            foreach (NProgramConfigMap fmap in cfg.Dependencies)
                            {
                                AddPackageForInstallation(actualPackages, fmap, dropAlreadyInstalledSW, addDependenciesIfNotPresent);
                            }
                        }
                        // The package is added after its plain dependencies and before its bundle
                        // dependencies. If A depends on B and bundles C, the order is B, A, C.
                        actualPackages.Add(map);
                        if(addDependenciesIfNotPresent)
                        {
                            foreach (NProgramConfigMap fmap in cfg.BundleDependencies)
                            {
                                AddPackageForInstallation(actualPackages, fmap, dropAlreadyInstalledSW, addDependenciesIfNotPresent);
                            }
                        }
                    }
                }
            }
        }
    }
}
