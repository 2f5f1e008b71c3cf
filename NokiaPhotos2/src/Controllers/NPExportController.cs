/*
 * Exports chosen data-store items into a folder on disk on a BackgroundWorker, while a progress
 * dialog shows the percentage and the title of the current item. Init must run first. It stores
 * the data store, loads the last export folder from the registry, and creates the worker and the
 * transcoding controller. StartExport hands Items and the export path to the worker. DoWork
 * queries those items by GUID and sends each one to ExportImage, ExportVideo or ExportOtherItem
 * according to its schema type. Every route builds the target name through ModifyFileName and
 * makes it unique in the export folder; images may then be rescaled and videos transcoded to MP4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.MPlatform.MDataStore;
using System.ComponentModel;
using Nokia.NokiaPhotos.Dialogs;
using System.Windows;
using Nokia.NokiaPhotos.NPResources;
using Nokia.MPlatform.MItems;
using Microsoft.Win32;
using LBContentTypeUILib;
using LBContentTypeLib;
using Nokia.NokiaPhotos.ClassLibrary;
using System.IO;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.Controllers
{
    public class NPExportController
    {        
        /// <summary>
        /// Init overwrites this default with the stored registry value, which is null when nothing
        /// was saved and empty when the registry read fails.
        /// </summary>
        private string _exportPath = "C:\\";
        /// <summary>
        /// A .NET date pattern; ModifyFileName rewrites every lowercase m to M inside this field,
        /// so "yyyy-mm-dd" formats year-month-day and the rewritten pattern stays for later calls.
        /// </summary>
        private string _dateFormat = "yyyy-mm-dd";
        /// <summary>
        /// ModifyFileName rewrites h to H here, so "hh-mm-ss" becomes "HH-mm-ss", a 24-hour time
        /// such as 14-05-09.
        /// </summary>
        private string _timeFormat = "hh-mm-ss";
        private bool _useDescription = true;
        private bool _removeSpaces = true;
        private IMDataStore _ds;
        private bool _useDate;
        private bool _useTime;
        /// <summary>
        /// Read by GetScaleFactor to decide whether exported images are rescaled.
        /// </summary>
        private UserSettingsMC.ENPQuality _quality;
        private bool _ConvertToMP4;
        /// <summary>
        /// Builds content-type wrappers only for items that are neither images nor videos
        /// (ExportOtherItem).
        /// </summary>
        private ContentTypeFactoryHelper _contentTypeFactory = new ContentTypeFactoryHelper(false);
        /// <summary>
        /// GUIDs of the items to export; they must be set through Items before StartExport.
        /// </summary>
        private List<string> _itemGuids;

        private BackgroundWorker _backgroundWorker;
        private NPProgressDialog _progressDlg;
        /// <summary>
        /// Used only when ConvertToMP4 is set; created in Init and released in Dispose.
        /// </summary>
        private NPTranscodingController _trContoller;

        /// <summary>
        /// Must be called before StartExport, because it creates the worker and the transcoding
        /// controller that the later calls use without checking for null.
        /// </summary>
        public void Init(IMDataStore ds)
        {
            _ds = ds;

            _exportPath = GetLastExportDirectory();

            InitializeBackgoundWorker();
            InitializeTranscoding();
        }

        public void StartExport()
        {
            // A new dialog is made for each run, and its Cancel button only requests cancellation,
            // which DoWork honours after the current item is done.
            _progressDlg = new NPProgressDialog(false);
            _progressDlg.Cancel += new RoutedEventHandler(progress_Cancel);
            _progressDlg.Show();
            _progressDlg.ProgressMessage = NPResourceUtilities.GetUIString("IDS_EXPORTING");

            // DoWork unpacks this array by position, so index 0 must hold the GUID list and index
            // 1 the folder to open at the end.
            Object[] args = new Object[2];
            args[0] = Items;
            args[1] = _exportPath;

            // RunWorkerAsync throws InvalidOperationException if the previous run is still busy.
            _backgroundWorker.RunWorkerAsync(args);
            
        }

        public void progress_Cancel(object sender, RoutedEventArgs e)
        {
             _backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Reads the folder from the application's key under HKEY_CURRENT_USER and creates the key
        /// if it is missing; returns null when no value is stored and an empty string on any
        /// exception.
        /// </summary>
        public string GetLastExportDirectory()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos");
                }

                return (string)key.GetValue("FileExportDir");                
            }catch(Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// Writes to the same key and value name that GetLastExportDirectory reads; any failure is
        /// ignored.
        /// </summary>
        public void SaveExportDirectory(string strDir)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\Nokia\\NokiaPhotos");
                }

                key.SetValue("FileExportDir", strDir, RegistryValueKind.String);
                
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Picks a source file in this order: the single export file from a content type that
        /// supports ILBCTExport, and otherwise the item's URI property, which is also used when
        /// that file does not exist or when building the content type throws.
        /// </summary>
        private void ExportOtherItem(IMItem item)
        {
            string strFilePath = "";

            try
            {
                INPContentType contentType = _contentTypeFactory.CreateForCapability(item, false);
                contentType.ConnectionInfo = NPUIGlobals.ConnectionInfo;
                contentType.MItem = item;

                if (contentType is ILBCTExport)
                {
                    ILBCTExport ctexport = (ILBCTExport)contentType;
                    strFilePath = ctexport.GetSingleFileForExport();
                }

                if (!File.Exists(strFilePath))
                {
                    strFilePath = (string)item.Properties["URI", "http://sw.nokia.com/MdE"];
                }

                
            }
            catch (Exception)
            {
                strFilePath = (string)item.Properties["URI", "http://sw.nokia.com/MdE"];
            }

            // Nothing is copied unless one of the two candidates names an existing file; unlike
            // CreateNewFile, only the access time is set, to the current time.
            if (strFilePath != null && File.Exists(strFilePath))
            {
                string strFileName = Path.GetFileName(strFilePath);
                // Only a bare file name goes in, so the directory part stays empty and a bare name
                // comes back.
                ModifyFileName(ref strFileName, ref item);
                string strNewFullPath = Path.Combine(_exportPath, strFileName);
                strNewFullPath = FileUtilities.MakeFilenameUnique(strNewFullPath);
                File.Copy(strFilePath, strNewFullPath, true);
                File.SetLastAccessTime(strNewFullPath, DateTime.Now);
            }

        }

        /// <summary>
        /// Copies the original through CreateNewFile; for Low or Medium quality it then asks the
        /// image content type to rescale the copy in place to 640 or 1024, and Original leaves the
        /// copy as it is.
        /// </summary>
        private void ExportImage(IMItem item)
        {

            if (NPCTHelper.Instance.IsItemOfSchemaType(item, "Image"))
            {
                                
                LBContentTypeUILib.LBCTImageClass ctImage = new LBContentTypeUILib.LBCTImageClass();
                ctImage.ConnectionInfo = NPUIGlobals.ConnectionInfo;
                ctImage.MItem = item;

                ILBCTExport ctexport = (ILBCTExport)ctImage;
                // CreateNewFile copies only when CreationDate is set, but the target path comes
                // back in either case.
                string strNewFullPath = CreateNewFile(ref item);

                int sf = GetScaleFactor();

                if (sf > 0)
                {
                    ctexport.UpdateExportedFile(strNewFullPath, (double)sf);
                }
            }

            
        }
        /// <summary>
        /// Without ConvertToMP4 the video is copied as it is; otherwise the renamed, unique target
        /// is handed to the transcoder, and the name keeps the source extension because
        /// ModifyFileName preserves it.
        /// </summary>
        private void ExportVideo(IMItem item)
        {
            if (NPCTHelper.Instance.IsItemOfSchemaType(item, "Video"))
            {
                LBContentTypeUILib.LBCTVideoClass ctVideo = new LBContentTypeUILib.LBCTVideoClass();
                ctVideo.ConnectionInfo = NPUIGlobals.ConnectionInfo;
                ctVideo.MItem = item;


                string srcfile = (string)item.Properties["URI", "http://sw.nokia.com/MdE"];
                string strNewFilename = Path.GetFileName(srcfile);
                if (!ConvertToMP4)
                {                    
                    CreateNewFile(ref item);
                    return;
                }

                ModifyFileName(ref strNewFilename, ref item);
                string strNewFullPath = Path.Combine(_exportPath, strNewFilename);
                strNewFullPath = FileUtilities.MakeFilenameUnique(strNewFullPath);

                _trContoller.TranscodeVideoToMP4((IMItem)ctVideo.MItem, strNewFullPath);
                
            }
            
        }

        /// <summary>
        /// Low maps to 640 and Medium to 1024; Original and any other value give -1, which
        /// ExportImage takes as no rescaling.
        /// </summary>
        private int GetScaleFactor()
        {
            switch (_quality)
            {
                case UserSettingsMC.ENPQuality.Low:
                    return 640;

                case UserSettingsMC.ENPQuality.Medium:
                    return 1024;

                case UserSettingsMC.ENPQuality.Original:
                    return -1;

                default:
                    return -1;
            }
            
        }

        /// <summary>
        /// Renames the file, creates the export folder if needed, makes the target unique and
        /// copies the source over it; the access, write and creation times are all set to the
        /// item's CreationDate, and no copy happens when that date is null.
        /// </summary>
        private string CreateNewFile(ref IMItem item)
        {
            string strFullPath = (string)item.Properties["URI", "http://sw.nokia.com/MdE"];

            string strFileName = Path.GetFileName(strFullPath);

            ModifyFileName(ref strFileName, ref item);

                        
            string strNewFullPath = Path.Combine(_exportPath, strFileName);
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(strNewFullPath));
            strNewFullPath = FileUtilities.MakeFilenameUnique(strNewFullPath);
            object objDate = item.Properties["CreationDate", "http://sw.nokia.com/MdE"];
            if (objDate != null)
            {   
                File.Copy(strFullPath, strNewFullPath, true);
                File.SetLastAccessTime(strNewFullPath, Convert.ToDateTime(objDate));
                File.SetLastWriteTime(strNewFullPath, Convert.ToDateTime(objDate));
                File.SetCreationTime(strNewFullPath, Convert.ToDateTime(objDate));
            }
            return strNewFullPath;
        }
        /// <summary>
        /// Replaces the name with the selected parts (date, then time, then title) joined by "_",
        /// keeping the directory and extension; for example, with date and time off and title "My
        /// Trip", "IMG_1.jpg" becomes "MyTrip.jpg", and with every part empty only ".jpg" is left.
        /// </summary>
        private void ModifyFileName(ref string strOrgFullPath, ref IMItem item)
        {
            string dirname = Path.GetDirectoryName(strOrgFullPath);
            string ext = Path.GetExtension(strOrgFullPath);


            string newfilename = "";

            // Unboxing to DateTime throws NullReferenceException when CreationDate is missing, and
            // the exception propagates to the caller.
            DateTime dt = (DateTime)item.Properties["CreationDate", "http://sw.nokia.com/MdE"];

            if (_useDate && _dateFormat.Length > 0)
            {
                // The result is stored back in the field, so every lowercase m becomes M, and
                // minutes cannot be expressed in the date pattern.
                _dateFormat = _dateFormat.Replace("m", "M");
                newfilename += dt.ToString(_dateFormat);
            }

            if (_useTime && _timeFormat.Length > 0)
            {
                if (newfilename.Length > 0)
                {
                    newfilename += "_";
                }
                // Turns the 12-hour "hh" into 24-hour "HH"; the result is stored back in the field
                // like the date pattern.
                _timeFormat = _timeFormat.Replace("h", "H");
                newfilename += dt.ToString(_timeFormat);
            }
            

            if (_useDescription)
            {
                string description = (string)item.Properties["Title", "http://sw.nokia.com/MdE"];

                // A missing or empty title simply adds nothing.
                if (!string.IsNullOrEmpty(description))
                {
                    if (newfilename.Length > 0)
                    {
                        newfilename += "_";
                    }
                    newfilename += description;
                }
            }

            if (_removeSpaces)
            {
                newfilename = newfilename.Replace(" ", "");
            }

            // Characters that are invalid in file names are removed.
            char[] ch = Path.GetInvalidFileNameChars();
            // Each invalid character is removed everywhere, so a title containing ':' or '?'
            // simply loses those characters.
            foreach (char c in ch)
            {
                if (newfilename.Contains(c.ToString()))
                {
                    newfilename = newfilename.Replace(c.ToString(), "");
                }
            }
            
            // Slashes are removed here too, so a title can never add directory levels when the
            // name is combined below.
            newfilename = newfilename.Replace("/", "");
            newfilename = newfilename.Replace("\\", "");
            newfilename = newfilename + ext;
            // For a bare name, dirname is empty and Path.Combine returns just the new name.
            strOrgFullPath = Path.Combine(dirname, newfilename);
        }

        /// <summary>
        /// The handlers are attached before the controller's Init, so they are in place before that
        /// call runs.
        /// </summary>
        private void InitializeTranscoding()
        {
            _trContoller = new NPTranscodingController();
            _trContoller.ProgressChanged += new ProgressChangedEventHandler(_trContoller_ProgressChanged);
            _trContoller.TranscodingStarted += new NoParamDelegete(_trContoller_TranscodingStarted);
            _trContoller.TranscodingAborted += new TranscodingErrorDelgate(_trContoller_TranscodingAborted);
            _trContoller.TranscodingEnded += new NoParamDelegete(_trContoller_TranscodingEnded);
            _trContoller.TranscodingError += new TranscodingErrorDelgate(_trContoller_TranscodingError);
            _trContoller.Init();

        }

        /// <summary>
        /// Removal works with new delegate instances because delegates compare equal by target and
        /// method; any exception during teardown is ignored.
        /// </summary>
        private void DeInitializeTranscodeCtrl()
        {
            try
            {
                if (_trContoller != null)
                {
                    _trContoller.ProgressChanged -= new ProgressChangedEventHandler(_trContoller_ProgressChanged);
                    _trContoller.TranscodingStarted -= new NoParamDelegete(_trContoller_TranscodingStarted);
                    _trContoller.TranscodingAborted -= new TranscodingErrorDelgate(_trContoller_TranscodingAborted);
                    _trContoller.TranscodingEnded -= new NoParamDelegete(_trContoller_TranscodingEnded);
                    _trContoller.TranscodingError -= new TranscodingErrorDelgate(_trContoller_TranscodingError);
                    _trContoller.Dispose();
                    _trContoller = null;
                }
            }catch(Exception)
            {
            }
            
        }

        void _trContoller_TranscodingError(IMItem item)
        {
        }

        void _trContoller_TranscodingEnded()
        {
           
        }

        void _trContoller_TranscodingAborted(IMItem item)
        {
           
        }

        void _trContoller_TranscodingStarted()
        {
            
        }

        void _trContoller_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        public bool ConvertToMP4
        {
            get { return _ConvertToMP4; }
            set
            {
                _ConvertToMP4 = value;                
            }
        }

        /// <summary>
        /// Passed to the worker by StartExport and read there as an IList of GUID strings.
        /// </summary>
        public List<string> Items
        {
            get { return _itemGuids; }
            set
            {   
                _itemGuids = value;                
            }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            set
            {                
                _exportPath = value;
            }
        }
        public string DateFormat
        {
            get { return _dateFormat; }
            set
            {                
                _dateFormat = value;
            }
        }

        public string TimeFormat
        {
            get { return _timeFormat; }
            set
            {                
                _timeFormat = value;
            }
        }

        public bool UseDate
        {
            get { return _useDate; }
            set
            {
                _useDate = value;
            }
        }
        public bool UseTime
        {
            get { return _useTime; }
            set
            {
                _useTime = value;
            }
        }

        public bool RemoveSpaces
        {
            get { return _removeSpaces; }
            set
            {
                _removeSpaces = value;
            }
        }

        public bool UseDescription
        {
            get { return _useDescription; }
            set
            {
                _useDescription = value;
            }
        }
        /// <summary>
        /// Selects the scale applied to exported images: Low, Medium or Original.
        /// </summary>
        public UserSettingsMC.ENPQuality ImageQuality
        {
            get
            {
                return _quality;
            }
            set
            {
                _quality = value;
            }
        }


        #region backgroundworker
        /// <summary>
        /// Progress reporting and cancellation are both enabled, since DoWork reports progress and
        /// the dialog's Cancel requests cancellation.
        /// </summary>
        private void InitializeBackgoundWorker()
        {
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_Completed);
            
        }

        /// <summary>
        /// Runs off the UI thread; it fetches all items in one query with a GUID IN clause, exports
        /// them in turn, and then opens the export folder, even after a cancel; an exception from
        /// any export ends the loop and reaches RunWorkerCompleted.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Object[] args = e.Argument as object[];
            IList<string> itemGuids = args[0] as IList<string>;
            string strLocate = args[1] as string;    
            string query = "Item.GUID in ";
            query += MDataStoreUtils.GetGuidsForQuery(itemGuids);
            string strprops = "Item.Title, Item.URI, Item.ItemType, Item.CreationDate, TextNote.Text, Message.Received, Message.ToWhom, Message.Sender, Message.MessageText";
            IMEnum items = _ds.Get(strprops, query, "");

            int index = 0;
            string strTitle;
            foreach (IMItem item in items)
            {
                 strTitle = (string)item.Properties["Title", "http://sw.nokia.com/MdE"];
                // Progress is reported before and after each item; with 4 items, the second one
                // (index 1) reports 25 and then 50, and the integer cast truncates, so 1 of 3
                // gives 33.
                worker.ReportProgress((int)((double)index / (double)items.Count * 100), strTitle);

                if(NPCTHelper.Instance.IsItemOfSchemaType(item, "Image"))
                {
                    ExportImage(item);
                }
                else if(NPCTHelper.Instance.IsItemOfSchemaType(item, "Video"))
                {
                    ExportVideo(item);
                }
                else
                {
                    ExportOtherItem(item);
                }

                worker.ReportProgress((int)((double)(++index) / (double)items.Count * 100), strTitle);
           
            
                // Checked only after an item finishes, so a cancel never interrupts a copy or
                // transcode in progress.
                if (worker.CancellationPending)
                    break;
            }
            NPLocateFileController lc = new NPLocateFileController();
            lc.LocateFolder(strLocate);

        }
        

        /// <summary>
        /// If StartExport was called on the UI thread, this runs on that thread, so the dialog can
        /// be updated directly.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _progressDlg.ProgressValue = (double)e.ProgressPercentage;
            _progressDlg.ProgressText = (string)e.UserState;
        }
        /// <summary>
        /// Hides the dialog whether the run completed, was cancelled or threw; e.Error and
        /// e.Cancelled are not examined.
        /// </summary>
        private void backgroundWorker1_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            _progressDlg.Hide();
        }


        #endregion
        /// <summary>
        /// Releases only the transcoding controller; the worker and the dialog are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            DeInitializeTranscodeCtrl();
        }


    }
}
