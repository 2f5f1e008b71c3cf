using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using LBDomainObjectsLib;
using LBResourceLib;
using LBDatabaseMapperLib;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.NPSearchLib;
using Microsoft.Win32;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.DataStoreLib;
using NPCOMUtilityObjectsLib;
using System.Globalization;

namespace Nokia.LifeblogLegacyLib
{
    /// <summary>
    /// LifeblogDBConverter class is used for converting lifeblog Old Database (3.0/4.0) to new Lifeblog database in Winnokia 4.0.
    /// Source database will be accessed in readonly mode, all conversion related data are copied to new datastore.
    /// 
    /// Note: 
    /// 1) Due to improvements in Album editing in Winnokia 4.0, Album objects of several Lifeblog Items 
    /// are lost in conversion. If you want to retain these Album objects, you should convert using Legacy Lifeblog migration.
    /// 2) Contact information is lost in conversion. If you have important data you can convert via Legacy Lifeblog migration.
    /// </summary>
    public class LifeblogDBConverter : NPWorkerClient, IDisposable
    {
        #region Private Constants

        private const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER\\Software\\Nokia\\Nokia Lifeblog 2.0";
        private const string PRODUCTLANG = "ProductLanguage";

        #endregion


        #region Private Interfaces
        private LBDomainObjectsLib.ILBConnectionInfo _lbConnectionInfo;
        private LBResourceLib.LBResourceLoaderClass _lbResLoader;
        private LBDatabaseMapperLib.LBDatabaseMapperClass _lbDBMapper;
        private Nokia.MPlatform.MDataStore.IMDataStore _datastore;

        #endregion Private Interfaces

        #region Public Interfaces
        // Delegate for single item conversion
        public delegate void ItemConvertedDelegate(IMItem item);
        public event ItemConvertedDelegate ItemConverted;
        /// <summary>
        /// The LifeblogDBMapper 
        /// </summary>
        public LBDatabaseMapperClass DatabaseMapper
        {
            get
            {
                // Created on first use and initialised from ConnectionInfo, which may itself be
                // built lazily at that point.
                if (_lbDBMapper == null)
                {
                    _lbDBMapper = new LBDatabaseMapperClass();
                    _lbDBMapper.Init(ConnectionInfo, 0);
                }
                return _lbDBMapper;
            }
            set
            {   // it is allowed to write new values to database mapper.
                _lbDBMapper = value;
            }
        }

        /// <summary>
        /// Connection Information
        /// </summary>
        public LBDomainObjectsLib.ILBConnectionInfo ConnectionInfo
        {
            get
            {
                if (_lbConnectionInfo == null)
                {
                    // The paths are fixed when first read; a later change to _databasePath does
                    // not rebuild them unless ConnectionInfo is reset to null.
                    _lbConnectionInfo = new LBConnectionInfoClass();
                    // databasepath and datastorepath will point to the Lifeblog data folder
                    string nokiaPhotosBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NokiaLifeblogData");
                    
                    string dbBasePath = _databasePath;
                    // A null or empty path falls back to the Lifeblog data folder under the user's
                    // Personal folder.
                    if ((dbBasePath != null) && (dbBasePath.Length > 0))
                    {
                        nokiaPhotosBasePath = dbBasePath;
                    }
                    
                    _lbConnectionInfo.DatabasePath = Path.Combine(nokiaPhotosBasePath, "DataBase_2\\NokiaLifeblogDataBase.db3");
                    _lbConnectionInfo.DataStorePath = Path.Combine(nokiaPhotosBasePath, "DataStore");
                    _lbConnectionInfo.ThumbnailDBPath = Path.Combine(nokiaPhotosBasePath, "Thumbnails_2\\NokiaLifeblogThumbnails.db3");
                    _lbConnectionInfo.TempPath = Path.Combine(Path.GetTempPath(), "Nokia Photos");
                    _lbConnectionInfo.RegistryKey = HKEY_CURRENT_USER;
                    Uri installDir = NPUtilities.GetInstallDirectory();
                    _lbConnectionInfo.ImageResourcePath = Path.Combine(installDir.LocalPath, "Resources\\Images");

                    // Language dll Path update
                    string dllPath = "";
                    int productLangID = GetLifeblogLangID();
                    // GetLifeblogLangID returns -1 when no positive language ID is stored, which
                    // skips the culture lookup.
                    if (productLangID > 0)
                    {
                        CultureInfo culture = new CultureInfo(productLangID);
                        dllPath = Path.Combine(installDir.LocalPath, string.Format("Resources\\Languages\\LBStrings{0}.dll", culture.Name));
                    }
                    // Falls back to the English strings DLL when no language was found or the
                    // culture-specific DLL file is absent.
                    if(dllPath.Length <= 0 || !File.Exists(dllPath) )
                    {
                        dllPath = Path.Combine(installDir.LocalPath, string.Format("Resources\\Languages\\LBStringsEN-GB.dll"));
                    }

                    _lbConnectionInfo.LanguageDLL = dllPath;
                }
                return _lbConnectionInfo;
            }
            set
            {
                _lbConnectionInfo = value;
            }
        }

        public LBResourceLoaderClass ResourceLoader
        {
            get
            {
                if (_lbResLoader == null)
                {
                    _lbResLoader = new LBResourceLoaderClass();
                    _lbResLoader.Init(ConnectionInfo);
                }
                return _lbResLoader;
            }
            set
            {   // it is allowed to write new values to resource loader.
                _lbResLoader = value;
            }
        }
        /// <summary>
        /// Gets the default DataStore instance.
        /// </summary>
        public IMDataStore DataStore
        {
            get
            {
                if (_datastore == null)
                {
                    _datastore = MDataStoreUtils.DataStore;
                }
                return _datastore;
            }
        }
        /// <summary>
        /// Keyword manager instance used in new DB conversion.
        /// </summary>
        public INPKeywordManager KeywordManager
        {
            get
            {
                if (_kwManager == null)
                {
                    // Set only by Init, which must be called before this property is read.
                    throw new ArgumentNullException("LifeblogDBConverters keyword manager property is null. Have you initialized the class properly?");
                }
                return _kwManager;
            }
        }
        #endregion


        #region Private Variables
        private INPKeywordManager _kwManager;
        string _databasePath;
        #endregion

        #region Public Interfaces

        /// <summary>
        /// Constructor
        /// </summary>
        public LifeblogDBConverter() : this(null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LifeblogDBConverter(string databasePath)
        {
            _databasePath = databasePath;
            // clear cached interfaces, since maybe new values arrive.
            DatabaseMapper = null;
            ResourceLoader = null;
            _datastore = null;
        }

        /// <summary>
        /// Dispose method that is called from background worker to enable proper
        /// destruction of COM interfaces
        /// </summary>
        public override void Dispose()
        {
            // Only drops the references; the next property read recreates the objects.
            _databasePath = null;
            DatabaseMapper = null;
            ResourceLoader = null;
            _datastore = null;
        }

        public void Init(ILBConnectionInfo lbInfo, INPConnectionInfo dsInfo, IMDataStore datastore, IMDataStore keywordDatastore)
        {
            if (lbInfo != null)
            {
                ConnectionInfo = lbInfo;
            }

            // Runs on every call, even when lbInfo is null and the existing connection info is
            // kept.
            _kwManager = NPKeywordMgrFactory.CreateKeywordManager(datastore, keywordDatastore, dsInfo);    
        }
         

        public TimeSpan Convert(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // e.Argument carries the batch size; System.Convert.ToInt32 throws if it is null or
            // not numeric, before any work starts.
            return Convert(System.Convert.ToInt32(e.Argument), worker, e);
        }
        /// <summary>
        /// Converts all objects of the source database to the new datastore.
        /// </summary>
        /// <param name="nItemsInTransaction">Number of objects converted in one transaction.</param>
        /// <param name="worker">The background worker that runs the conversion.</param>
        /// <param name="e">The work event arguments.</param>
        /// <returns>The time the conversion took.</returns>
        public virtual TimeSpan Convert(
            int nItemsInTransaction,
            BackgroundWorker worker, DoWorkEventArgs e)
        {
            object result = Work(nItemsInTransaction, worker, e);
            object[] values = result as object[];
            // Work returns either a bare TimeSpan (no source objects, or an exception was logged)
            // or an object array whose first element is the TimeSpan, so both shapes must be
            // unwrapped here.
            return (TimeSpan)(values != null ? values[0] : result);
        }

        #endregion


        /// <summary>
        /// This method is called on workers thread to convert LB items to MDS.
        /// </summary>
        public override object Work(object nItemsInTransaction,
            BackgroundWorker worker,
            DoWorkEventArgs e)
        {
            DateTime startTime = DateTime.Now;

            string progressText = NPResourceUtilities.GetUIString("IDS_OLDDB_CONVERSION_GETOLDDATA");

            worker.ReportProgress(0, progressText);

            LBEnumLib.ILBObjectEnum objectEnum = GetLBObjects();

            if (objectEnum == null)
            {
                // No source enumeration, so no progress beyond 0 is reported and only the elapsed
                // time is returned.
                return DateTime.Now - startTime;
            }

            // Uses _kwManager directly rather than KeywordManager, so no exception is thrown here
            // if Init was never called.
            LB2MDSConverter Converter = new LB2MDSConverter(DataStore, DatabaseMapper, _kwManager);

            int total = 0;
            int converted = 0;
            string progressUpdateText;

            try
            {
                progressUpdateText = "";
                // Passing this lets the converter call back into ReportConvertedItem for each item
                // it stores.
                Converter.Initialize(this);
                total = objectEnum.GetCount();

                // Progresses only by the count ConvertNextObjects returns; if a batch returns zero
                // while items remain, the loop never ends unless cancellation is requested.
                while (converted < total)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    progressUpdateText = string.Format(NPResourceUtilities.GetUIString("IDS_OLDDB_CONVERSION_PROGRESS"), converted, total);
                    // Integer percentage, for example 37 converted of 150 gives 3700 / 150 = 24.
                    // Total cannot be zero inside the loop because the loop condition requires
                    // converted < total.
                    worker.ReportProgress((converted * 100) / total, progressUpdateText);
                    // Create and commit the  mds items for this round
                    converted += ConvertNextObjects(Converter, objectEnum, converted, (Int32)nItemsInTransaction);
                }

                // at this point the progress goes epicly fast, so lets set it to  it's end and let DS to 
                // catch up. Objects are already stored on DS, but icons are async and we need to wait for them.
                progressUpdateText = NPResourceUtilities.GetUIString("IDS_OLDDB_CONVERSION_PROGRESS_FINALIZING");
                // Progress is set to 100 before the flush, so the finalizing message shows while
                // FlushEvents waits up to 2000 for asynchronous work.
                worker.ReportProgress(100, progressUpdateText);
                DataStore.Tools.FlushEvents(2000);

                // Failed items come first, then items whose files were missing, and the list is
                // returned as the second array element.
                List<ILBObject> notConvertedObjects = new List<ILBObject>();
                notConvertedObjects.AddRange(Converter.FailedObjects);
                notConvertedObjects.AddRange(Converter.FileMissingObjects);

                object[] returnValue = new object[] 
                              {
                                  DateTime.Now - startTime,
                                  notConvertedObjects
                              };
                return returnValue;
            }
            catch (Exception exp)
            {
                string msg = NPResourceUtilities.GetUIString("IDS_PROBLEM_DURING_OLD_DB_CONVERISON");
                msg += "\n\n";
                // total - converted counts whole batches only, so items in a batch that was in
                // progress when the exception was thrown are reported as not converted.
                msg += string.Format("{0} objects of {1} was not converted.", (total - converted), total);

                string caption = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");

                NPEventLogger log = new NPEventLogger(caption, msg, exp);
                log.WriteLogEntry();

            }

            // Reached only after an exception, so callers get the elapsed time without the
            // failed-items list.
            return DateTime.Now - startTime;
        }
       
        private int GetLifeblogLangID()
        {
            try
            {
                // OpenSubKey opens the key under HKLM read-only and returns null if it is
                // missing. Only ArgumentException is caught, so other registry errors
                // reach the caller.
                RegistryKey HKLM = Registry.LocalMachine;
                RegistryKey MyKey = HKLM.OpenSubKey("SOFTWARE\\Nokia\\Lifeblog");
                if (MyKey == null)
                {
                    return -1;
                }
                // A value that is not an int makes this cast throw InvalidCastException, which the
                // catch does not handle.
                int? prodLangID = (int?)MyKey.GetValue(PRODUCTLANG);
                return (prodLangID != null && prodLangID > 0) ? prodLangID.Value : -1;

            }
            catch (ArgumentException)
            {
                return -1;
            }
        }


        /// <summary>
        /// Gets the objects from the database and returns them in object enum
        /// </summary>
        public virtual LBEnumLib.ILBObjectEnum GetLBObjects()
        {
            try
            {
                LBDataFetcher fetcher = new LBDataFetcher(ConnectionInfo, ResourceLoader);
                return fetcher.FetchAllLBObjectIDs();
            }
            catch (Exception exp)
            {
                string msg = NPResourceUtilities.GetUIString("IDS_PROBLEM_WITH_OLD_DB_CONNECTION");
                msg += "\n\n";

                string caption = NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");

                NPEventLogger log = new NPEventLogger(caption, msg, exp);
                log.WriteLogEntry();
            }

            return null;

        }

        /// <summary>
        /// Converts next set of objects. (One transaction)
        /// </summary>
        protected virtual int ConvertNextObjects( LB2MDSConverter converter, LBEnumLib.ILBObjectEnum lbObjects, Int32 startFrom, Int32 count )
        {
            // The final true argument is the only difference from LifeblogOldDBConverter, which
            // passes false.
            return converter.ConvertAndAdd(lbObjects, startFrom, count, true);
        }

        /// <summary>
        /// Raised synchronously on whatever thread the converter calls from, normally the worker
        /// thread.
        /// </summary>
        public void ReportConvertedItem(IMItem item)
        {
            if (ItemConverted != null)
            {
                ItemConverted(item);
            }

        }
    }
}
