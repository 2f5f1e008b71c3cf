using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Diagnostics;
using Nokia.ElneBex;
using System.IO;
using System.Globalization;

namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Runs the setup programs of the programs (NProgramConfig objects) added with AddProgram
    /// </summary>
    public class SetupRunner
    {
        public event SetupStartedEventHandler SetupStartedEvent;
        public event SetupFinishedEventHandler SetupFinishedEvent;

        protected object lockPrograms = new object();

        public SetupRunner(bool silent, bool uninstaller)
        {
            listLocalPaths = new List<string>();
            listPrograms = new List<NProgramConfig>();
            this.silent = silent;
            this.uninstaller = uninstaller;
            canceled = false;
        }

        /// <summary>
        /// Adds a program to be installed
        /// </summary>
        /// <param name="cfg">Config of the program</param>
        /// <param name="localPath">local, unverified FULL path of the existing setup file (.exe or .msi)
        /// to be installed</param>
        public void AddProgram(NProgramConfig cfg, string localPath)
        {
            lock (lockPrograms)
            {
                listPrograms.Add(cfg);
                listLocalPaths.Add(localPath);
            }//lock
            //state of the program can be null when the manager has already finished with this program 
            //but for some reason it is scheduled to be installed (eg. program installed by updater was left behind and it is to be installed again,
            //user gave the command and manager did not get a chance to get rid of this process).
            if (cfg.State != null)
            {
                cfg.State.InstPath = cfg.DesiredInstallPath;
            }            
        }

        /// <summary>
        /// Starts the installation on background thread
        /// </summary>
        public void StartInstall()
        {
            canceled = false;
            ThreadPool.QueueUserWorkItem(new WaitCallback(InstallWorkItem));
        }

        protected static SetupResult GetSetupResult(int exitCode)
        {
            switch (exitCode)
            {
                case 0:
                case 1641:
                case 3010:
                    return SetupResult.Success;
                case 1602:
                case 1:
                case 2:
                case -1:
                    return SetupResult.Canceled;
                default:
                    return SetupResult.Failure;
            }
        }

        protected static bool RequiresReboot(int exitCode)
        {
            switch (exitCode)
            {
                case 1641:
                case 3010:
                    return true;
                default:
                    return false;
            }
        }

        private void InstallWorkItem(object state)
        {
            try
            {
                do
                {
                    if (canceled)
                    {
                        while (listPrograms.Count > 1)
                        {
                            SetupEndedHelper(SetupResult.Canceled, false, listPrograms.Count - 1);
                        }
                    }
                    if (null != currentSetup)
                    {
                        if (currentSetup.HasExited)
                        {
                            SetupEndedHelper(GetSetupResult(currentSetup.ExitCode), RequiresReboot(currentSetup.ExitCode));

                            this.currentSetup = null;
                            if (canceled)
                            {
                                //drop whatever is still queued and stop
                                while (listPrograms.Count > 0)
                                {
                                    SetupEndedHelper(SetupResult.Canceled, false, listPrograms.Count - 1);
                                }
                                return;
                            }
                        }
                        else
                        {
                            //update the "progress" to indicate installation progress
                            if (null != listPrograms[0].State)
                                listPrograms[0].State.Progress += 1;
                        }
                    }
                    NProgramConfig setupToStart = (listPrograms.Count > 0) ? listPrograms[0] : null;
                    //start installing the next package
                    while (null == currentSetup && null != setupToStart)
                    {
                        if (null != SetupStartedEvent)
                        {
                            SetupStartedEvent(setupToStart);
                        }
                        currentSetup = StartPackage(setupToStart, listLocalPaths[0]);
                        if (null == currentSetup)
                        {
                            SetupEndedHelper(SetupResult.Failure, false);
                            setupToStart = (listPrograms.Count > 0) ? listPrograms[0] : null;
                        }
                        else
                        {
                            if (setupToStart.State != null)
                            {
                                setupToStart.State.Progress = 0;
                                setupToStart.State.ProgressMax = setupToStart.Ticks;
                            }
                        }
                    }
                    Thread.Sleep(100);
                }
                while (true);
            }
            catch (Exception exc)
            {
                Nokia.ElneBex.ExceptionHelper.ProcessUnhandledExceptionEventLogNoConf(exc);
            }
        }

        protected void SetupEndedHelper(SetupResult result, bool requiresReboot, int index)
        {
            if (null != SetupFinishedEvent)
            {
                SetupFinishedEvent(listPrograms[index], result, requiresReboot);
            }
            lock (lockPrograms)
            {
                listPrograms.RemoveAt(index);
                listLocalPaths.RemoveAt(index);
            }
        }

        protected void SetupEndedHelper(SetupResult result, bool requiresReboot)
        {
            SetupEndedHelper(result, requiresReboot, 0);
        }

        /// <summary>
        /// Starts installation.
        /// </summary>
        /// <param name="cfg">The program to install</param>
        /// <param name="packageLocalFilename">The full local path of the setup file (.exe or .msi)</param>
        protected Process StartPackage(NProgramConfig cfg, string packageLocalFilename)
        {
            if (this.uninstaller)
            {
                return StartMsiPackageUnInstallation(cfg.UpgradeCode);
            }

            string args;
            if (silent && !cfg.IsSilentForcedVisible)
            {
                if (cfg.IsOlderInstalled)
                {
                    args = cfg.ArgSilent;
                }
                else
                {
                    args = cfg.ArgSilentNew;
                }

                if (cfg.IsSilentForcedMSIBasic)
                {
                    args = args.Replace("/qn", "/qb");
                    args = args.Replace("/s ", " ");
                }
            }
            else
            {
                args = cfg.ArgInteractive;
            }

            //Use msiexec to invoke Windows Installer appropriately
            if (cfg.SetupProgType.Equals(XmlDefs.VALUE_MSI, StringComparison.OrdinalIgnoreCase))
            {
                return StartMsiPackageInstallation(packageLocalFilename, args);
            }

            ProcessStartInfo proc = new ProcessStartInfo(packageLocalFilename, args);
            
            proc.CreateNoWindow = true;
            proc.WindowStyle = ProcessWindowStyle.Hidden;
            return Process.Start(proc);            
        }

        protected Process StartMsiPackageInstallation(string msiPackageFilename, string cmdLineArguments)
        {
            string args = string.Format(CultureInfo.InvariantCulture, "/i \"{0}\" {1}", msiPackageFilename, cmdLineArguments);
            return Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe"), args);
        }

        protected Process StartMsiPackageUnInstallation(string upgradeCode)
        {
            Collection<string> prods = MsiHelpers.GetRelatedProducts(upgradeCode);
            if (prods.Count > 0)
            {
                string args = string.Format(CultureInfo.InvariantCulture, "/qn /x {0} REBOOT=ReallySuppress", prods[0]);
                return Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe"), args);
            }
            else
            {
                return null;//program not found
            }
        }

        protected bool silent;
        protected bool canceled;
        protected bool uninstaller;
        protected List<string> listLocalPaths;
        protected List<NProgramConfig> listPrograms;

        /// <summary>
        /// Tries to cancel installation
        /// Call this after receiving notification from SetupFinishedEvent in order to be able to remove all setups in the queue successfully
        /// </summary>
        /// <returns>true if there were no programs in the queue</returns>
        public bool Cancel()
        {
            bool finishImmediately;
            lock (lockPrograms)
            {
                canceled = true;
                finishImmediately = listPrograms.Count == 0;
            }
            return finishImmediately;
        }

        protected Process currentSetup;
    }
}
