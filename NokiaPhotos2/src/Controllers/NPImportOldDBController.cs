/*
 * Locates and converts a Lifeblog database in the older DataBase layout (NokiaLifeblogDataBase.db)
 * and serves as the base for the DataBase_2 converter. The virtual FindOldDatabaseAndDataStore
 * resolves the paths, and OldDatabaseExists and GetOldDatabaseLastModified both go through it, so
 * an override changes what they test. ImportOldDB runs the converter held in lbc inside a progress
 * dialog, shows failed items, writes an event log entry and then disposes the converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;
using System.Windows;

using Nokia.LifeblogLegacyLib;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Controllers
{
    public class NPImportOldDBController
    {
        /// <summary>
        /// Passed to the progress dialog's StartWorking by this class and the subclass; it is
        /// static and not readonly, so a change affects every instance.
        /// </summary>
        protected static int CONVERSION_TRANSACTION_COUNT = 25;
        /// <summary>
        /// Created by the constructor, replaced by the subclass constructor, and disposed at the
        /// end of ImportOldDB.
        /// </summary>
        protected LifeblogDBConverter lbc;
        /// <summary>
        /// Holds the LBDatabasePath command-line value, or null when it was not given, in which
        /// case the default folder under the Personal folder is used.
        /// </summary>
        protected string _strDBPath;

        public NPImportOldDBController()
        {
            if (NPUIGlobals.CommandLineArgs.ContainsKey("LBDatabasePath"))
                _strDBPath = NPUIGlobals.CommandLineArgs["LBDatabasePath"];
            lbc = new LifeblogOldDBConverter(_strDBPath);

        }
        private void Init()
        {

        }

        public virtual bool FindOldDatabaseAndDataStore(out string strDatabase, out string strDataStore)
        {
            try
            {
                string strBasePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (_strDBPath != null && _strDBPath.Length > 0)
                    strBasePath = _strDBPath;
                else
                    strBasePath += "\\NokiaLifeblogData";

                // With the default base this resolves to
                // <Personal>\NokiaLifeblogData\DataBase\NokiaLifeblogDataBase.db, with DataStore
                // as a sibling folder of DataBase.
                string strDBPath = strBasePath + "\\DataBase\\NokiaLifeblogDataBase.db";

                if (File.Exists(strDBPath))
                {
                    strDatabase = strDBPath;
                    strDataStore = strBasePath + "\\DataStore";

                    return true;
                }
                else
                {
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

        /// <summary>
        /// The found paths are discarded; only the bool from the virtual lookup is returned.
        /// </summary>
        public bool OldDatabaseExists()
        {
            try
            {
                string strDatabase;
                string strDataStore;
                return FindOldDatabaseAndDataStore(out strDatabase, out strDataStore);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DateTime GetOldDatabaseLastModified()
        {
            try
            {
                string strDatabase;
                string strDataStore;
                if (!FindOldDatabaseAndDataStore(out strDatabase, out strDataStore))
                    return Nokia.LifeblogLegacyLib.Constants.LB_INVALID_DATETIME;
                return File.GetLastWriteTime(strDatabase);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public virtual bool ImportOldDB(string strDB, string strDataStore)
        {
           
            NPProgressDialog npProgress = new NPProgressDialog();
            npProgress.SetClient(lbc);
            npProgress.Title = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_TITLE");
            npProgress.ProgressMessage = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_CONVERTING");
            npProgress.StartWorking(CONVERSION_TRANSACTION_COUNT);
            // ShowDialog returns a nullable bool; reading Value throws InvalidOperationException
            // if the dialog closed with a null result.
            bool converted = npProgress.ShowDialog().Value;
            object[] result = npProgress.Result as object[];
            if (result != null && result.Length > 1)
            {
                NPEventLogger eventLogger = new NPEventLogger(NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
                List<LBDomainObjectsLib.ILBObject> failedItems = result[1] as List<LBDomainObjectsLib.ILBObject>;
                // Only a non-empty failed-item list produces the message box and a Warning entry;
                // otherwise the entry is Information.
                if (failedItems != null && failedItems.Count > 0)
                {
                    string title = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_TITLE");
                    string message = NPResourceUtilities.GetUIString("IDS_IMPORT_REPORT_FAIL");
                    string failedReport = NPResourceUtilities.GetUIString("IDS_IMPORT_OLD_DB_REPORT_FAILED_ITEMS");
                    string failedList = "";
                    foreach (LBDomainObjectsLib.ILBObject failedItem in failedItems)
                    {
                        failedList = failedList + "\n" + failedItem.Name + " (" + failedItem.FullPath + ")";
                    }
                    failedReport = string.Format(failedReport, failedList);
                    message = message + "\n\n" + failedReport;
                    NPMessageBox.Show((Window)null, message, title, ENPMessageBoxIcon.IconAlert);
                    eventLogger.Message = message;
                    eventLogger.LogEntryType = EventLogEntryType.Warning;
                }
                else
                {
                    eventLogger.LogEntryType = EventLogEntryType.Information;
                }
                TimeSpan conversionTime = (TimeSpan)result[0];
                // The conversion time line is placed before the failure message, if any.
                eventLogger.Message = "\nConversion time: " + conversionTime + eventLogger.Message;
                eventLogger.WriteLogEntry(ENPEventLoggerFormat.Default);
            }
            // Disposed after every run whether or not conversion succeeded; the returned value is
            // the dialog result, not the failed-item count.
            lbc.Dispose();
            return converted;
        }
    }
}
