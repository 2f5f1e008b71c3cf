/*
 * Converts a Lifeblog database in the DataBase_2 layout (a .db3 file) by reusing the base
 * controller's flow with a different converter and file name. The constructor swaps in a
 * LifeblogDBConverter, FindOldDatabaseAndDataStore resolves the .db3 file and its DataStore
 * folder, and ImportOldDB hands both paths to the converter, runs it in a progress dialog, reports
 * failed items and logs the result. The inherited OldDatabaseExists and GetOldDatabaseLastModified
 * call the override here, so they test the .db3 file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;
using System.Diagnostics;
using Nokia.LifeblogLegacyLib;


namespace Nokia.NokiaPhotos.Controllers
{
    public class NPImport2xDBController:NPImportOldDBController
    {
        /// <summary>
        /// The base constructor has already run, reading LBDatabasePath and creating a
        /// LifeblogOldDBConverter; this constructor reads the argument again and replaces lbc with
        /// a LifeblogDBConverter.
        /// </summary>
        public NPImport2xDBController()
        {
            if (NPUIGlobals.CommandLineArgs.ContainsKey("LBDatabasePath"))
                _strDBPath = NPUIGlobals.CommandLineArgs["LBDatabasePath"];
            lbc = new LifeblogDBConverter(_strDBPath);
        }

        private void Init()
        {

        }

        public override bool FindOldDatabaseAndDataStore(out string strDatabase, out string strDataStore)
        {
            try
            {
                string strBasePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // A non-empty LBDatabasePath argument is used as the base folder as is; otherwise
                // the base is the user's Personal folder plus NokiaLifeblogData, giving for
                // example <Personal>\NokiaLifeblogData\DataBase_2\NokiaLifeblogDataBase.db3.
                if (_strDBPath != null && _strDBPath.Length > 0)
                    strBasePath = _strDBPath;
                else
                    strBasePath += "\\NokiaLifeblogData";

                string strDBPath = strBasePath + "\\DataBase_2\\NokiaLifeblogDataBase.db3";

                if (File.Exists(strDBPath))
                {
                    strDatabase = strDBPath;
                    strDataStore = strBasePath + "\\DataStore";

                    return true;
                }
                else
                {
                    // When the file is absent both outputs are empty strings, not null.
                    strDatabase = "";
                    strDataStore = "";
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override bool ImportOldDB(string strDB, string strDataStore)
        {


            NPProgressDialog npProgress = new NPProgressDialog();
            npProgress.Title = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_TITLE");
            npProgress.SetClient(lbc);
            npProgress.ProgressMessage = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_CONVERTING");
            
            // The connection info must carry both paths before Init, and Init must run before
            // StartWorking starts the conversion.
            LBDomainObjectsLib.LBConnectionInfoClass lbci = (LBDomainObjectsLib.LBConnectionInfoClass)lbc.ConnectionInfo;
            lbci.DatabasePath = strDB;
            lbci.DataStorePath = strDataStore;

            lbc.Init(lbci, NPUIGlobals.ConnectionInfo, Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.DataStore, Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.KeywordDataStore);
            npProgress.StartWorking(NPImportOldDBController.CONVERSION_TRANSACTION_COUNT);
            bool converted = npProgress.NPShowDialog();
            object[] result = npProgress.Result as object[];
            // The result is expected as object[] with a TimeSpan conversion time at index 0 and
            // the failed-item list at index 1; any other shape skips both the report and the event
            // log entry.
            if (result != null && result.Length > 1)
            {
                NPEventLogger eventLogger = new NPEventLogger(NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                List<LBDomainObjectsLib.ILBObject> failedItems = result[1] as List<LBDomainObjectsLib.ILBObject>;
                if (failedItems != null && failedItems.Count > 0)
                {
                    string title = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_TITLE");
                    string message = NPResourceUtilities.GetUIString("IDS_IMPORT_REPORT_FAIL");
                    string failedReport = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_REPORT_FAILED_ITEMS");
                    string failedList = "";
                    foreach (LBDomainObjectsLib.ILBObject failedItem in failedItems)
                    {
                        // Each failed item adds a line such as "\nName (FullPath)", and the joined
                        // list is passed to string.Format with the
                        // IDS_IMPORT_OLD_DB_REPORT_FAILED_ITEMS string.
                        failedList = failedList + "\n" + failedItem.Name + " (" + failedItem.FullPath + ")";
                    }
                    failedReport = string.Format(failedReport, failedList);
                    message = message + "\n\n" + failedReport;
                    NPMessageBox.Show((System.Windows.Window)null, message, title, ENPMessageBoxIcon.IconAlert);
                    eventLogger.Message = message;
                    eventLogger.LogEntryType = EventLogEntryType.Warning;
                }
                else
                {
                    eventLogger.LogEntryType = EventLogEntryType.Information;
                }

                TimeSpan conversionTime = (TimeSpan)result[0];
                // Here the conversion time is appended after any failure message; the base class
                // puts it first.
                eventLogger.Message = eventLogger.Message + "\nConversion time: " + conversionTime;
                eventLogger.WriteLogEntry(ENPEventLoggerFormat.Default);
            }
            // The converter is disposed and not recreated, so a second ImportOldDB call on the
            // same instance would reach the disposed lbc.
            lbc.Dispose();
           
            return converted;
        }
    }
}
