/*
 * Runs one-time start-up work and records its progress as DWORD flags under
 * HKCU\Software\Nokia\NokiaPhotos. Init first notes whether the application has run before. It
 * then either converts old thumbnails and location data for an existing datastore or, for a newly
 * created datastore, removes all watched folders, and finally offers to import an older database.
 * Each step sets its flag only when it succeeds or when the user declines further reminders, so an
 * unfinished step is tried again on the next start. The detection flags set along the way feed
 * StartedOnceNoLB.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Nokia.NokiaPhotos.Controllers.ThumbnailConversion;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using System.Windows.Threading;

namespace Nokia.NokiaPhotos.Controllers
{
    public class NPFirstRunController
    {
        private bool bStartedOnce;
        private bool bOlderVersionDetected;
        private bool b2xDBDetected;
        /// <summary>
        /// True only when the started-once flag was unset at Init and the import check found
        /// neither database. The detection flags are set only while the import is unfinished, so
        /// once the import flag is set they stay false.
        /// </summary>
        public bool StartedOnceNoLB
        {
            get { return !bStartedOnce && !b2xDBDetected && !bOlderVersionDetected; }
        }

        /// <summary>
        /// The old value of the started-once flag is read before it is written, so bStartedOnce
        /// tells whether an earlier run had set it.
        /// </summary>
        public void Init()
        {
            bStartedOnce = StartedOnce;
            if (!bStartedOnce)
            {
                StartedOnce = true;
            }

            // A newly created datastore has nothing to convert, so existing folder watches are
            // cleared instead.
            if (!MDataStoreUtils.NewDatastoreCreated)
            {
                ConvertOldThumbnailsIfNecessary();
            }
            else
            {
                NPUIGlobals.FolderWatchController.RemoveAllFolders();
            }

            ImportOldDBIfNecessary();
        }

        /// <summary>
        /// Opens the key read-only. A missing key or value reads as false; otherwise only a value
        /// whose text is "1" reads as true, which matches the DWORD 1 written by SetRegKey.
        /// </summary>
        bool ReadRegKey(string strValueName)
        {
            RegistryKey rk = Registry.
                    CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos");
            if (null == rk)
            {
                return false;
            }

            Object oStarted = rk.GetValue(strValueName);
            if (null == oStarted)
            {
                return false;
            }
            return ("1"  == oStarted.ToString());
        }

        /// <summary>
        /// Opens the key writable and creates it when absent; true is stored as DWORD 1 and false
        /// as 0.
        /// </summary>
        void SetRegKey(string strValueName, bool bVal)
        {
            RegistryKey rk = Registry.
                    CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos", true);
            if (null == rk)
            {
                rk = Registry.
                 CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos");

            }

            rk.SetValue(strValueName,
               bVal ? 1 : 0, RegistryValueKind.DWord);
        }

       

        bool StartedOnce
        {
            get
            {
                return ReadRegKey("NokiaPhotos started once");
            }
            set
            {
                SetRegKey("NokiaPhotos started once", value);
            }
        }

        /// <summary>
        /// Finding no old database counts as success, so the import flag can be set without any
        /// work.
        /// </summary>
        public bool ImportOldDB(NPImportOldDBController controller)
        {
            string strPath;
            string strDataStore;
            if (controller.FindOldDatabaseAndDataStore(out strPath, out strDataStore))
            {
                bool bSuccess =
                    controller.ImportOldDB(strPath, strDataStore);

                return bSuccess;
            }

            return true;
        }

        private bool ImportOldDBFinished
        {
            get
            {
                return ReadRegKey("Import old db finished");
            }
            set
            {
                SetRegKey("Import old db finished", value);
            }
        }

        private bool ConvertOldThumbsFinished
        {
            get
            {
                return ReadRegKey("Convert old thumbs finished");
            }
            set
            {
                SetRegKey("Convert old thumbs finished", value);
            }
        }

        /// <summary>
        /// The check runs only while the import flag is unset. The 2.x database is looked for
        /// first, and the older format only when no 2.x database exists. Without either database
        /// nothing is shown and the flag stays unset, so the check repeats on the next start.
        /// </summary>
        private void ImportOldDBIfNecessary()
        {
            bool bImportOldDB = ImportOldDBFinished;
            if (!bImportOldDB)
            {
                NPImportOldDBController controller;
                NPImport2xDBController controllerNew = new NPImport2xDBController();
                // check for the new database
                b2xDBDetected = controllerNew.OldDatabaseExists();
                if (b2xDBDetected)
                {
                    controller = controllerNew;
                }
                else
                {
                    // check for the really old database
                    controller = new NPImportOldDBController();
                    bOlderVersionDetected = controller.OldDatabaseExists();
                }

                if (bOlderVersionDetected || b2xDBDetected)
                {
                    // hide the slash screen
                    MainWindow.HideSplashScreen();
                    // ask the user if he wants to import
                    if (NMessageBox.Show(NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_TEXT"),
                        NPResourceUtilities.GetUIString("dia_import_old_db_title"),
                        NMessageBoxButtons.YesNo, NMessageBoxIcon.Information) == NMessageBoxResult.Yes)
                    {
                        // Declining the import leaves bImportOldDB false, which leads to the
                        // reminder question below.
                        bImportOldDB = ImportOldDB(controller);
                    }

                    // if the import did not succeed, ask the user if he wants to remember for the next time
                    if (!bImportOldDB)
                    {
                        // After a failed or declined import, Yes keeps the flag false so the offer
                        // returns on the next start, while No sets it true and the offer is not
                        // made again.
                        if (NMessageBox.Show(NPResourceUtilities.GetUIString("IDS_MSG_REMIND_IMPORT_NEXT_TIME"),
                            NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                            NMessageBoxButtons.YesNo, NMessageBoxIcon.Information) == NMessageBoxResult.Yes)
                        {
                            bImportOldDB = false;
                        }
                        else
                        {
                            bImportOldDB = true;
                        }
                    }

                    // The decision is stored only when an old database was detected.
                    ImportOldDBFinished = bImportOldDB;
                }
            }
        }

        private bool LocationContextsConverted 
        {
            get
            {
                return ReadRegKey("Converting geotags finished");
            }
            set
            {
                SetRegKey("Converting geotags finished", value);
            }
        }

        /// <summary>
        /// Each conversion is needed only when its flag is unset and its source file exists:
        /// thumbnails need the old thumbnail database, locations the old main database. Both are
        /// handed to one worker in a single run.
        /// </summary>
        private void ConvertOldThumbnailsIfNecessary()
        {
            bool bConvert = !ConvertOldThumbsFinished;


            bool bConvertLocations = !LocationContextsConverted;

            Boolean hasOldDatabase = HasOldDatabase;
            Boolean hasOldThumbnailDatabase = HasOldThumbnailDatabase;

            bool bNeedToConvert = bConvert && hasOldThumbnailDatabase;
            bool bNeedToConvertLocations = bConvertLocations && hasOldDatabase;

            if (bNeedToConvert || bNeedToConvertLocations)
            {
                ThumbWorkerClient worker = null;

                try
                {
                    // hide the slash screen
                    MainWindow.HideSplashScreen();
                    // Loaded from the application resources and used as both the window icon and
                    // the dialog icon.
                    Uri iconUri = new Uri("pack://application:,,,/camera.ico", UriKind.RelativeOrAbsolute);
                    worker = new ThumbWorkerClient();
                    worker.Init(NPUIGlobals.ConnectionInfo.MDataStorePath, NPUIGlobals.ConnectionInfo.MThumbnailPath,
                        NPUIGlobals.ConnectionInfo.ApplicationName, bNeedToConvert, bNeedToConvertLocations);
                    NPProgressDialog progressDialog = new NPProgressDialog();
                    progressDialog.SetClient(worker);
                    progressDialog.Title = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");
                    progressDialog.ProgText.Text = NPResourceUtilities.GetUIString("IDS_CONVERT_OLD_THUMBS_TEXT");
                    progressDialog.ProgText.TextAlignment = System.Windows.TextAlignment.Left;
                    progressDialog.ProgressMessage = NPResourceUtilities.GetUIString("IDS_CONVERT_OLD_THUMBS_PROGRESS");
                    progressDialog.CancelButton.Content = NPResourceUtilities.GetUIString("IDS_MENU_STOP");
                    progressDialog.ShowInTaskbar = true;
                    progressDialog.ResizeMode = System.Windows.ResizeMode.CanMinimize;
                    progressDialog.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
                    progressDialog.DialogIcon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
                    progressDialog.IsModal = false;
                    // Work starts before the dialog is shown; ShowDialog then waits until the
                    // dialog closes.
                    progressDialog.StartWorking(null);
                    bool? bResult = progressDialog.ShowDialog();
                    // The result array holds success in slot 0, the elapsed TimeSpan in slot 1 and
                    // the exception in slot 2. A successful run writes the conversion time to the
                    // event log; a failed one logs the exception.
                    object[] aResult = progressDialog.Result as object[];
                    if (null != aResult && aResult.Length > 0)
                    {
                        bResult = (bool?)aResult[0];
                        if (bResult.HasValue && bResult.Value)
                        {
                            TimeSpan stopWatch = (TimeSpan)aResult[1];
                            NPEventLogger logger = new NPEventLogger(NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                            logger.Message = "Thumbnail conversion time: " + stopWatch;
                            logger.LogEntryType = EventLogEntryType.Information;
                            logger.WriteLogEntry();
                        }
                        else
                        {
                            NPExceptionHelper.ProcessUnhandledExceptionLogOnly(aResult[2] as Exception);
                        }
                    }
                    else
                    {
                        // A missing or empty result counts as failure.
                        bResult = false;
                    }
                    // ThumbnailsConverter passes the value through unchanged.
                    bResult = ThumbnailsConverter(bResult.Value);
                    // Only the flags of conversions that were needed are written, so a failure
                    // keeps them unset and the conversion is tried again on the next start.
                    if (bNeedToConvert)
                    {
                        ConvertOldThumbsFinished = bResult.Value;
                    }
                    if (bNeedToConvertLocations)
                    {
                        LocationContextsConverted = bResult.Value;
                    }
                }
                catch (Exception ex)
                {
                    // An exception skips the flag updates, so the conversion is also retried on
                    // the next start; the worker is still disposed in the finally block.
                    NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                }
                finally
                {
                    if (worker != null)
                    {
                        worker.Dispose();
                        worker = null;
                    }
                }

            }
        }

        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        private bool ThumbnailsConverter(bool succeeded)
        {
            return succeeded;
        }

        private bool HasOldDatabase
        {
            get
            {
                // Both checks look for the same relative file, DataBase\MDataStore.db3, under
                // different roots: the datastore path here and the thumbnail path below.
                string oldDBFile = Path.Combine( NPUIGlobals.ConnectionInfo.MDataStorePath, "DataBase\\MDataStore.db3");
                return File.Exists(oldDBFile);
            }
        }

        private bool HasOldThumbnailDatabase
        {
            get
            {
                string oldThumbDBFile = Path.Combine( NPUIGlobals.ConnectionInfo.MThumbnailPath, "DataBase\\MDataStore.db3");
                return File.Exists(oldThumbDBFile);
            }
        }
    }
}
