using System;
using System.Collections;
using System.Windows.Threading;
using System.Windows;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;
using System.Globalization;
using Microsoft.Win32;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

using Nokia.NokiaPhotos.Dialogs;
using Nokia.PCFramework.UI.Controls;

// Web update namespaces

using Nokia.MILEDEX.UpdateLib;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// This class handles web update checking, downloading and 
    /// installation.
    /// </summary>
    internal class NPUpdateController
    {
        private const int CHECK_INTERVAL_DAYS = 7;

        #region Web Update
        // Program ID defines which program is updated.
        private const string PROGRAM_WEB_UPDATE_ID = "n-photos";
        // Release update server URL
        private const string RELEASE_UPDATE_SERVER_URL = "http://updates.example/files/support/software/";
        private const string UPDATE_FILE_PHOTOS = "nokia_photos_update.xml";
        // Registry value (under HKCU\Software\Nokia\NokiaPhotos) overriding the list URL above
        private const string UPDATE_URL_OVERRIDE = "UpdateUrlOverride";

        // WebUpdate instance
        WebUpdate update;

        // Used when updating
        WebInstallQueue installer;

        // Progress note shown while the update is downloaded and installed
        private NPProgressNote _progressNote;

        /// <summary>
        /// Starts web update check, if it is necessary.
        /// </summary>
        public void StartWebUpdateCheck()
        {
            try
            {
                string szReleaseUpdateURL = RELEASE_UPDATE_SERVER_URL + UPDATE_FILE_PHOTOS;

                // The program's registry key may name another list URL (for example a local server)
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos"))
                {
                    string szOverride = key != null ? key.GetValue(UPDATE_URL_OVERRIDE) as string : null;
                    if (!String.IsNullOrEmpty(szOverride))
                    {
                        szReleaseUpdateURL = szOverride;
                    }
                }

                if (!String.IsNullOrEmpty(szReleaseUpdateURL))
                {
                    // Initialize web update component (call only once per process stance)
                    update = new WebUpdate();

                    if (update != null)
                    {
                        // Add update callbacks
                        update.UpdateCheckFinished += new UpdateCheckFinishedEventHandler(update_UpdateCheckFinished);
                        
                        // Start the web update check in own thread
                        //
                        // First parameter is in days, and it defines how rarely an update check is done
                        // Second parameter defines the place where to check for the
                        //      configuration file. It expects a string parameter with a full URL address to 
                        //      a file.
                        update.StartUpdateCheckScheduledCustom(CHECK_INTERVAL_DAYS, szReleaseUpdateURL);
                    }
                }
            }
            catch (Exception e)
            {
                
            }
        }


        /// <summary>
        /// Completion handler for update checking.
        /// 
        /// When called, web update checking has finished. This function checks if a
        /// mandatory update is available, informs the user and starts the download
        /// and installation.
        /// </summary>
        /// <param name="result">Result of update check, helper function WebUpdate.Succeeded() can be
        /// used to determine, if the check succeeded, or some errors occurred. Additionally even if
        /// the check succeeded, it doesn't mean that an update is available. GetUpdateStatus()-function
        /// is used for that purpose.</param>
        void update_UpdateCheckFinished(UpdateCheckResult result)
        {
            try
            {
                // If result is SUCCESS
                if (WebUpdate.Succeeded(result))
                {
                    // If successful, proceed to check what was the result of update check
                    // If a mandatory update is available, proceed to tell user about that.

                    // Determine preferred language (assume it's ok use current UI language for all programs)
                    string szISOLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;

                    // Save new preferred language to configuration
                    update.InstCfg.SetPreferredLanguages(new string[] { szISOLanguage });

                    // Get status of one program known by it's ID string
                    ProgramUpdateInfo installStatus = update.GetUpdateStatus(PROGRAM_WEB_UPDATE_ID);

                    // See status
                    if (installStatus.UpdateStatus == ProgramUpdateStatus.MandatoryUpdateAvailable)                // Mandatory update is available, inform the user
                    {
                        NPUIGlobals.UiDispatcher.Invoke(DispatcherPriority.Normal, new NoParamDelegete(delegate()
                        {
                            // Launch dialog to inform the user about the mandatory update
                            NMessageBox.Show(NPUIGlobals.MainWindow, NPResourceUtilities.GetUIString("IDS_MANDATORY_UPDATE"),
                                NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.OK, NMessageBoxIcon.Information);
                        }));

                        StartUpdateInstallation();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Start Web Update installation process.
        /// 
        /// This method is called when it's determinated that an update (or programs) must be
        /// downloaded and installed. 
        /// </summary>
        private void StartUpdateInstallation()
        {
            try
            {
                // Show the progress indicator

                NPUIGlobals.UiDispatcher.Invoke(DispatcherPriority.Normal, new NoParamDelegete(delegate()
                {
                    _progressNote = Dialogs.NPProgressNote.ShowWithoutFade(NPUIGlobals.MainWindow,
                        NPResourceUtilities.GetUIString("IDS_MANDATORY_UPDATE_DOWNLOADING"),
                        false);
                }));

                // Create new installqueue instance
                installer = new WebInstallQueue();

                // Add download finished progress callback
                installer.DownloadFinished += new WebInstallQueueDownloadFinishedEventHandler(installer_DownloadFinished);

                // Add all finished callback
                installer.AllFinished += new WebInstallQueueAllFinishedEventHandler(installer_AllFinished);

                // Create NProgramConfig list of programs to be updated
                ArrayList listToBeUpdated = new ArrayList();

                // Add the program to be updated
                NProgramConfigMap c360Program = update.InstCfg.GetProgram(PROGRAM_WEB_UPDATE_ID);
                listToBeUpdated.Add(c360Program);

                // Start installation (downloading and installing files)
                // (second parameter indicates if manual sync is needed)
                installer.Start(listToBeUpdated, false);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Install queue handler for "all finished".
        /// 
        /// When called, installation has finished. The progress note and the
        /// main window are closed.
        /// </summary>
        void installer_AllFinished(bool bAllSucceeded, bool bRebootRequested)
        {
            try
            {
                // Close the progress note and the main window
                 NPUIGlobals.UiDispatcher.Invoke(DispatcherPriority.Normal, new NoParamDelegete(delegate()
                 {
                     _progressNote.CloseDialog();
                     _progressNote = null;
                     NPUIGlobals.MainWindow.Close();
                 }));

            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Install queue handler for "download finished".
        /// 
        /// This function is called when download of one file has finished. The progress
        /// note is then changed to tell that the update is being installed.
        /// </summary>
        void installer_DownloadFinished(NProgramConfig config, DownloadResult result, string strTargetFilename)
        {
            try
            {
                NPUIGlobals.UiDispatcher.Invoke(DispatcherPriority.Normal, new NoParamDelegete(delegate()
                {
                    if (_progressNote != null)
                    {
                        _progressNote.WndMessageTxt.Text = NPResourceUtilities.GetUIString("IDS_MANDATORY_UPDATE_INSTALLING");
                    }
                }));
            }
            catch (Exception e)
            {

            }
        }

        #endregion
    }
}
