/*
 * Imports audio, image, video, text note and message files into the data store on a background
 * thread, and shows progress and results in the main window. The public entry points show a file
 * or folder picker, remember the last directory in the current user's registry, collect the
 * supported files, and pass an ImportInfo to a BackgroundWorker. Only one run is allowed at a
 * time; a file list that arrives during a run is kept as the single pending import and started
 * from the completion handler. The worker adds files inside data store transactions that it
 * commits about every four seconds. It then waits for the UI-side progress code to signal the end,
 * and only after that does the completion handler show results, offer to delete originals and set
 * up folder watching.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Shell;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.DataStoreLib;
using MDataStore = Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSearchLib;
using Nokia.PCFramework.UI.Windows;

namespace Nokia.NokiaPhotos.Controllers
{
    public class NPFileImportController
    {
        /// <summary>
        /// Extension lists use the "*.ext" form joined by ';'. The same strings feed the dialog
        /// filters, the FileExtensions lookup and the substring checks in IsFileOfType, so entries
        /// must keep this shape and stay lowercase.
        /// </summary>
        private const string FileExtSounds = "*.amr";
        private const string FileExtImages = "*.jpg;*.jpeg;*.jif";
        private const string FileExtVideos = "*.3gp;*.3gpp;*.avi;*.mp4;*.wmv;*.mpg;*.mpeg;*.mpe";
        private const string FileExtNotes = "*.txt";
        private const string FileExtSMS = "*.vmg";
        private const string FileExtMMS = "*.mms";

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds the FileImportDir and DirectoryImportDir
        /// values read and written by GetLastImportDirectory and SaveOldImportDirectory.
        /// </summary>
        private const string SoftwareKey = "Software\\Nokia\\NokiaPhotos";
        /// <summary>
        /// Namespace URIs paired with property names when item properties are read or written; the
        /// nostore one is used only for NoEventHandling.
        /// </summary>
        private const string NamespaceMdE = "http://sw.nokia.com/MdE";
        private const string NamespacePhotos = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        private const string NamespacePhotosNoStore = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore";
        private const string NamespaceDataStore = "http://www.nokia.com/Me2e/ns/datastore";
        private const string NamespaceGeo = "http://www.w3.org/2003/01/geo/wgs84_pos#";

        /// <summary>
        /// Lazily filled by the FileExtensions getter and shared by every instance of the class.
        /// </summary>
        private static List<string> _fileExtensions;
        /// <summary>
        /// Replaced with a new controller by Clear at the start of each run, so its counts and
        /// lists cover only the current run.
        /// </summary>
        private ImportStatusController _statuscontroller = null;
       
        /// <summary>
        /// Latest import or creation date seen among items imported in the current run. MinValue
        /// means nothing was recorded, and the completion handler then leaves the timeline date
        /// alone.
        /// </summary>
        DateTime m_LastDate = DateTime.MinValue;
        /// <summary>
        /// Created by the worker for each run and set to null in its finally block; AddItemKWs does
        /// nothing while it is null.
        /// </summary>
        private INPKeywordManager kwMgr = null;

        /// <summary>
        /// Recreated by every Init; its IsBusy state decides whether a file list starts a run or
        /// becomes the pending import.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Written by ShowImportRemovableMessage, possibly on the UI thread, and read by CheckFiles
        /// only after _removableWaitHandle has been set.
        /// </summary>
        private NMessageBoxResult _removableResult;
        private ManualResetEvent _removableWaitHandle;
        /// <summary>
        /// Both set from the folder dialog and read in the completion handler to add the imported
        /// folder to the watch list when at least one item was imported.
        /// </summary>
        private bool _makeWatchFolder;
        private string _importedFolder;

        /// <summary>
        /// Import guard. It goes false in InitializeBackgoundWorker and becomes true again in the
        /// worker's finally block or when a dialog is cancelled or fails.
        /// </summary>
        bool _canImport = true;
        public bool CanImport
        {
            get { return _canImport; }
        }
        /// <summary>
        /// Resets per-run state so a previous run's cancel flag, finishing flag and latest date do
        /// not leak into the next one. Callers run it right after Init and before RunWorkerAsync.
        /// </summary>
        private void Clear()
        {
            m_LastDate = DateTime.MinValue;
            bCancelImport = false;
            _ImportingFinished = false;
            _statuscontroller = new ImportStatusController();
        }

        public ImportStatusController StatusController
        {
            get { return _statuscontroller; }
        }

        /// <summary>
        /// Throws when a run is already active. Otherwise it builds a fresh worker, which also
        /// closes the guard, so every start path must call this before Clear and RunWorkerAsync.
        /// </summary>
        private void Init()
        {
            if (!CanImport)
            {
                throw new ApplicationException("Only one import is allowed.");
            }

            InitializeBackgoundWorker();
        }

        public void Close()
        {
        }


        /// <summary>
        /// Builds one "title (patterns)|patterns" pair for OpenFileDialog.Filter; for example,
        /// title T and "*.amr" give "T (*.amr)|*.amr".
        /// </summary>
        private string GetFilterString(string title, string extensions)
        {
            string filter;
            string s = extensions;
            s.Replace(";", ".");
            filter = title + " (" + s + ")|" + extensions;
            return filter;
        }

        /// <summary>
        /// ThumbGenComplete recovers this delegate from the AsyncResult to call EndInvoke.
        /// </summary>
        public delegate NPObject ThumbGenDelegate(NPObject obj);
        /// <summary>
        /// Set by CancelSynching and polled before each file in the worker loops; Clear resets it
        /// for the next run.
        /// </summary>
        bool bCancelImport = false;

        /// <summary>
        /// Holds at most one queued file list; a second call while the worker is busy overwrites
        /// the first.
        /// </summary>
        ImportInfo pendingImport = null;
       #region File import

        /// <summary>
        /// Shows a multi-select file dialog and starts a file-list import with the
        /// preserve-original-location flag, unless CheckFiles reports that the removable-drive
        /// prompt was cancelled. The two-argument overload it calls leaves the default coordinates
        /// as NaN, so no default location is applied.
        /// </summary>
        public void ImportFilesToDataStore()
        {
            try
            {
                // Joined into one pattern so the last filter entry matches every supported type at
                // once.
                string all_extensions = FileExtSounds + ";" + FileExtImages + ";" + FileExtVideos + ";" +
                    FileExtNotes + ";" + FileExtSMS + ";" + FileExtMMS;
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter =
                    GetFilterString(NPResourceUtilities.GetUIString("IDS_LABEL_AUDIO"), FileExtSounds) + "|" + 
                    GetFilterString(NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_IMAGE"), FileExtImages) + "|" +
                    GetFilterString(NPResourceUtilities.GetUIString("IDS_CONTENT_TYPE_VIDEO"), FileExtVideos) + "|" +
                    GetFilterString(NPResourceUtilities.GetUIString("IDS_TEXT_NOTE"), FileExtNotes) + "|" +
                    GetFilterString(NPResourceUtilities.GetUIString("IDS_LABEL_SHORT_MESSAGE_SERVICE"), FileExtSMS) + "|" + 
                    GetFilterString(NPResourceUtilities.GetUIString("IDS_LABEL_MULTIMEDIA_MESSAGE"), FileExtMMS) + "|" +
                    NPResourceUtilities.GetUIString("IDS_IMPORT_FILTER_ALL_TYPES") + "|" + all_extensions;
                dialog.Multiselect = true;
                // WinForms filter indexes start at 1, so 7 selects the seventh pair, the combined
                // all-types entry built last.
                dialog.FilterIndex = 7;
                string sLastDir = GetLastImportDirectory(ENPDirectoryType.FileImport);
                if (sLastDir != null) {
                    dialog.InitialDirectory = sLastDir;
                }
                System.Windows.Forms.DialogResult res = dialog.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    NPDiagnosticsHelper.Instance.StartTiming(NPDiagnosticsHelper.ETiming.Import);

                    List<string> filenames = new List<string>(dialog.FileNames);
                    
                    MDataStore.EMDataStoreAddFlags fileCopyFlag = MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation;
                    FileInfo i = new FileInfo(filenames[0]);
                    // The directory of the first selected file becomes the starting directory next
                    // time.
                    SaveOldImportDirectory(i.DirectoryName, ENPDirectoryType.FileImport);
                    // A true result means the user chose Cancel in the removable-drive prompt, so
                    // nothing is started; otherwise fileCopyFlag holds the user's Yes or No
                    // choice.
                    if (!CheckFiles(filenames, ref fileCopyFlag)) {
                        NPUIGlobals.StatusControl.Clear();
                        ImportFilesToDataStore(filenames, fileCopyFlag);
                    }
                }
                else
                {
                    // The dialog was dismissed, so the guard is reopened.
                    _canImport = true;
                }
            }
            catch 
            {
                // Any exception from the dialog or from starting the run stops the timing with
                // "failed" and reopens the guard.
                NPDiagnosticsHelper.Instance.StopTiming(NPDiagnosticsHelper.ETiming.Import, "failed");
                _canImport = true;
            }
        }

        /// <summary>
        /// Returns true and appends the supported files found recursively when path is an existing
        /// directory; it returns false otherwise, so the caller treats the path as a file.
        /// </summary>
        private bool AddFilesInPath(string path, List<string> files)
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                GetFilesFromFolderRecursively(dir, ref files);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets the user pick a folder and optionally mark it as watched, then starts a recursive
        /// import that keeps originals in place. The worker may still change the flag through
        /// CheckFiles.
        /// </summary>
        public void ImportFoldersToDataStore()
        {
            try
            {
                NPFolderImportDialog dlg = new NPFolderImportDialog();
                string sLastDir = GetLastImportDirectory(ENPDirectoryType.DirectoryImport);
                if (sLastDir != null) {
                    dlg.SelectedPath = sLastDir;
                }
                if (dlg.NPShowDialog()) {
                    NPDiagnosticsHelper.Instance.StartTiming(NPDiagnosticsHelper.ETiming.Import);

                    // _importedFolder keeps the path as the dialog returned it for the watch list,
                    // while the copy passed on gets a trailing backslash.
                    string strSelectedPath = _importedFolder = dlg.SelectedPath;
                    _makeWatchFolder = dlg.WatchFolder;
                    if (!strSelectedPath.EndsWith("\\"))
                        strSelectedPath += "\\";

                    ImportFolderToDataStore(strSelectedPath, false);
                }
                else
                {
                    _canImport = true;
                }
            }
            catch 
            {
                NPDiagnosticsHelper.Instance.StopTiming(NPDiagnosticsHelper.ETiming.Import, "failed");
                // The guard is reopened only when no worker is running, so an exception raised
                // after RunWorkerAsync cannot let a second import start beside the first.
                if (backgroundWorker == null || !backgroundWorker.IsBusy)
                {
                    _canImport = true;
                }
            }
            finally
            {
                // Clears any cursor override whatever the outcome.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Starts a non-recursive import of one folder that keeps originals in place. It saves no
        /// last directory, and the worker can still show the removable-drive prompt because the
        /// flag is not move-original.
        /// </summary>
        public void ImportSingleFolderToDataStore(string strSelectedPath)
        {
            Init();
            Clear();

            NPUIGlobals.StatusControl.Clear();
            backgroundWorker.RunWorkerAsync(new ImportInfo(strSelectedPath, MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation, false));
        }

        /// <summary>
        /// With bForceCopy true, the move-original flag skips CheckFiles in the worker and makes
        /// the completion handler offer to delete originals. With false, originals stay in place
        /// and the worker may prompt.
        /// </summary>
        public void ImportFolderToDataStore(string strSelectedPath, bool bForceCopy)
        {
            Init();
            Clear();

            NPUIGlobals.StatusControl.Clear();
            SaveOldImportDirectory(strSelectedPath, ENPDirectoryType.DirectoryImport);
            MDataStore.EMDataStoreAddFlags fileCopyFlag = bForceCopy ? MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsMoveOriginal :
                MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation;
            backgroundWorker.RunWorkerAsync(new ImportInfo(strSelectedPath, fileCopyFlag, true));
        }

        private void GetFilesFromFolder(DirectoryInfo di, ref List<string> fileList)
        {
            GetFilesFromFolderImpl(di, ref fileList, false);
        }
       
        private void GetFilesFromFolderRecursively(DirectoryInfo di, ref List<string> fileList)
        {
            GetFilesFromFolderImpl(di, ref fileList, true);
        }

        /// <summary>
        /// Appends the full paths of supported files in di and optionally descends into subfolders.
        /// A hidden or system folder is skipped together with its whole subtree, but a folder with
        /// no parent, a drive root, is always scanned.
        /// </summary>
        private void GetFilesFromFolderImpl(DirectoryInfo di,
            ref List<string> fileList, bool bRecursive)
        {
            // Ignore "hidden" and "system" folders
            if (di.Parent != null) { // check if it isn't outside import root folder
                if ((di.Attributes & FileAttributes.Hidden) > 0 || (di.Attributes & FileAttributes.System) > 0) {
                    return;
                }
            }

            foreach (FileInfo fiObj in di.GetFiles())
            {
                // Only files whose lowercase extension is in FileExtensions are collected; others
                // are ignored silently.
                if (IsFileSupported(fiObj))
                {                   
                    fileList.Add(fiObj.FullName);                   
                }             
            }

            if (bRecursive)
            {
                foreach (DirectoryInfo di2 in di.GetDirectories())
                {
                    // Recursion goes through the recursive wrapper, so each subfolder passes the
                    // hidden/system check and is itself scanned in full.
                    GetFilesFromFolderRecursively(di2, ref fileList);
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread when posted by CheckFiles. Any exception from the message box
        /// counts as Cancel, and the finally block always sets the wait handle so a blocked worker
        /// wakes.
        /// </summary>
        private void ShowImportRemovableMessage()
        {
            try
            {
                _removableResult = NMessageBox.Show(NPUIGlobals.MainWindow,
                    NPResourceUtilities.GetUIString("IDS_IMPORT_REMOVABLE_DRIVE"),
                    NPResourceUtilities.GetUIString("IDS_MSG_LBUI_ERROR_TITLE"),
                    NMessageBoxButtons.YesNoCancel, NMessageBoxIcon.Question);
            }
            catch (Exception)
            {
                _removableResult = NMessageBoxResult.Cancel;
            }
            finally
            {
                _removableWaitHandle.Set();
            }
        }

        /// <summary>
        /// Returns true only when the user chose Cancel, which means abort. It scans files until
        /// the first one that is on a UNC or non-fixed drive or under the temp path, then asks
        /// Yes/No/Cancel: Yes selects move-original, and No or any other result keeps preserve.
        /// With no such file, the flag is reset to preserve whatever was passed in. Example: for
        /// C:\Pics\a.jpg and E:\DCIM\b.jpg with E removable, the loop stops at the second file and
        /// the prompt appears.
        /// </summary>
        public bool CheckFiles(List<string> fileList, ref MDataStore.EMDataStoreAddFlags addFlag)
        {
            addFlag = MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation;
            bool bRemovable = false;
            foreach (string strFilename in fileList) {
                if (IsFileOnRemovableDrive(strFilename)) {
                    bRemovable = true;
                    break;
                }
                // don't delete original if the file is located inside temp cache folder
                String tempPath = Path.GetTempPath().ToLower().Trim();
                // Both paths are lowercased and trimmed so the prefix test ignores case.
                String filename = Path.GetFullPath(strFilename).ToLower().Trim();                
                if (filename.StartsWith(tempPath))
                {
                    bRemovable = true;
                    break;
                }
            }
            if (bRemovable) {
                // A new event is made for each prompt. Off the UI thread, the worker posts the box
                // to the dispatcher and blocks until it is answered. On the UI thread the box is
                // shown directly, because waiting there would block the dispatcher that has to
                // show it.
                _removableWaitHandle = new ManualResetEvent(false);
                if (!NPUIGlobals.UiDispatcher.CheckAccess())
                {
                    NPUIGlobals.UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new ShowMessageBoxDelegate(ShowImportRemovableMessage));
                    _removableWaitHandle.WaitOne();
                }
                else
                {
                    ShowImportRemovableMessage();
                }
                // Cancel aborts; the other results only set the flag and fall through to return
                // false.
                switch (_removableResult)
                {
                    case NMessageBoxResult.Cancel:
                        return true;
                    case NMessageBoxResult.Yes:
                        addFlag = MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsMoveOriginal;
                        break;
                    case NMessageBoxResult.No:
                        addFlag = MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation;
                        break;
                }
            }
            return false;
        }

        bool _AskDeleteAfterImport = false;

        /// <summary>
        /// Comparison is case-insensitive because the extension is lowercased first; for example,
        /// IMG.JPG yields ".jpg", which is in the list.
        /// </summary>
        internal static bool IsFileSupported(FileInfo fileInfo)
        {
            if (FileExtensions.Contains(fileInfo.Extension.ToLower())) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds "*" plus the lowercased extension and searches for it in the filter string; for
        /// example, clip.MP4 gives "*.mp4", found in FileExtVideos.
        /// </summary>
        private bool IsFileOfType(string strFilename, string strFilter) {
            string sExt = Path.GetExtension(strFilename).ToLower();
            string fileterWithWildcard = "*" + sExt;
            return strFilter.Contains(fileterWithWildcard);
        }

        private bool IsFileImage(string strFilename) {
            return IsFileOfType(strFilename, FileExtImages);
        }

        private bool IsFileMMS(string strFilename) {
            return IsFileOfType(strFilename, FileExtMMS);
        }

        private bool IsFileTextNote(string strFilename) {
            return IsFileOfType(strFilename, FileExtNotes);
        }

        private bool IsFileSMS(string strFilename) {
            return IsFileOfType(strFilename, FileExtSMS);
        }

        private bool IsFileSound(string strFilename) {
            return IsFileOfType(strFilename, FileExtSounds);
        }

        private bool IsFileVideo(string strFilename) {
            return IsFileOfType(strFilename, FileExtVideos);
        }

        /// <summary>
        /// A path starting with two backslashes (UNC) counts as removable. Otherwise the text
        /// before the first colon names the drive, and any drive type other than Fixed counts, so
        /// network and optical drives do too. Example: E:\DCIM\a.jpg checks drive "E". CheckFiles
        /// uses this to prompt, and FileAllreadyInDataStore uses it to choose the hash-based
        /// duplicate test.
        /// </summary>
        private bool IsFileOnRemovableDrive(string filename)
        {
            if (filename.StartsWith("\\\\")) return true;
            string driveLetter = filename.Substring(0, filename.IndexOf(":"));
            DriveInfo newInfo = new DriveInfo(driveLetter);
            if (newInfo.DriveType != DriveType.Fixed) return true;
            return false;
        }

        /// <summary>
        /// Built once by splitting the joined patterns on ';' and stripping the leading '*', which
        /// gives entries such as ".amr" and ".jpg" that match the form of
        /// Path.GetExtension(...).ToLower().
        /// </summary>
        private static List<string> FileExtensions
        {
            get
            {
                if (_fileExtensions == null)
                {
                    _fileExtensions = new List<string>();
                    string all_extensions = FileExtSounds + ";" + FileExtImages + ";" + FileExtVideos + ";" +
                    FileExtNotes + ";" + FileExtSMS + ";" + FileExtMMS;
                    foreach (string filter in all_extensions.Split(';'))
                    {
                        string ext = filter.TrimStart('*');
                        _fileExtensions.Add(ext);
                    }
                }
                return _fileExtensions;
           }        
        }

        /// <summary>
        /// Main entry for file lists. It changes the caller's list in place: folders are replaced
        /// by their supported files, and entries with unsupported extensions are dropped. It then
        /// either queues the list as pending or starts a run. The coordinates become the default
        /// location for images and videos without geo EXIF.
        /// </summary>
        public void ImportFilesToDataStore(List<string> fileNames, MDataStore.EMDataStoreAddFlags fileCopyFlag, double fDefaultLatitude, double fDefaultLongitude)
        {
            List<string> filesInFolders = new List<string>();
            for (int i = 0; i < fileNames.Count; ++i)
            {
                // If the name is actually a folder then the files are under it, instead of adding the folder.
                if (AddFilesInPath(fileNames[i], filesInFolders))
                {
                    // Decrementing i makes the element that shifted into slot i get checked next;
                    // removing index 2 of 5 moves old index 3 to 2, and the loop's ++i returns to
                    // 2.
                    fileNames.RemoveAt(i--);
                }
                else if (!FileExtensions.Contains(Path.GetExtension(fileNames[i]).ToLower())) // doesn't have extension in the filelist
                {
                    fileNames.RemoveAt(i--);
                }
            }
            if (filesInFolders.Count > 0)
            {
                // Folder contents are appended after the loop, so they are not checked against the
                // extension filter a second time; AddFilesInPath already filtered them.
                fileNames.AddRange(filesInFolders);
            }
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                // The pending flag is kept so that, when the completion handler restarts this
                // list, the worker appends to the latest-items list instead of replacing it.
                pendingImport = new ImportInfo(fileNames, fileCopyFlag, false, fDefaultLatitude, fDefaultLongitude);
                pendingImport.IsPending = true; // so we will handle things differently (no newly imported album)
            }
            else
            {
                // Init must come before Clear; Init throws if a run is still marked active.
                Init();
                Clear();
                NPUIGlobals.StatusControl.Clear();
                backgroundWorker.RunWorkerAsync(new ImportInfo(fileNames, fileCopyFlag, false, fDefaultLatitude, fDefaultLongitude));
            }
        }
        public void ImportFilesToDataStore(List<string> fileNames, MDataStore.EMDataStoreAddFlags fileCopyFlag)
        {
            // NaN fails the range checks in ImportSingleFile, so no default location is written.
            ImportFilesToDataStore(fileNames, fileCopyFlag, double.NaN, double.NaN);
        }

        private bool ImportSingleDirectory(string filename)
        {
            return true;
        }

        /// <summary>
        /// Reads the whole file and renders the 16-byte MD5 as 32 lowercase hex characters, two per
        /// byte ("x2" turns 0x0A into "0a"). Any exception returns an empty string.
        /// </summary>
        private string GetMd5Hash(string strFileName) {
                try
                {
                    // Calculate hash
                    MD5 md5 = MD5.Create();
                    Stream stream = new FileStream(strFileName, FileMode.Open, FileAccess.Read);
                    byte[] hashBytes = md5.ComputeHash(stream);
                    StringBuilder hashStrBuilder = new StringBuilder();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        hashStrBuilder.Append(hashBytes[i].ToString("x2"));
                    }
                    stream.Close();
                    return hashStrBuilder.ToString();
                }
                catch (Exception)
                {
                    return "";
                }
        }



        /// <summary>
        /// Returns true when the data store already holds the file, and false on no match or on any
        /// exception, which lets the import go ahead. For fixed drives any item whose URI matches
        /// the full path counts. For UNC or removable paths, items with the same size and a URI
        /// ending in the same file name are candidates, and the stored HashMD5 of each is compared
        /// with the file's hash.
        /// </summary>
        private bool FileAllreadyInDataStore(string strFileName)
        {

            if (!IsFileOnRemovableDrive(strFileName))
            {
                try
                {
                    string query = "Item.URI LIKE \"" + strFileName + "\"";
                    // The query text passes through ConvertBackSlashes before it reaches the data
                    // store.
                    string newQuery = MDataStoreUtils.ConvertBackSlashes(query);
                    IMEnum Items = MDataStoreUtils.DataStore.Get("Item.URI", newQuery, "");
                    if (Items.Count == 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(strFileName);

                    // Example: E:\DCIM\a.jpg of 2048 bytes produces Item.Size = 2048 AND Item.URI
                    // LIKE "%\a.jpg", which matches a copy stored under any folder.
                    string query = "Item.Size = " + fileInfo.Length + " AND Item.URI LIKE \"%\\" + fileInfo.Name + "\"";

                    string newQuery = MDataStoreUtils.ConvertBackSlashes(query);
                    IMEnum FileProps = MDataStoreUtils.DataStore.Get("File.HashMD5", newQuery, "");
                    if (FileProps.Count == 0)
                    {
                        return false;
                    }
                    else
                    {
                        foreach (IMItem fileProp in FileProps)
                        {
                            string HashMD5 = (String)fileProp.Properties["HashMD5", NamespaceDataStore];
                            // The source file's hash is recomputed for each candidate, and the
                            // first equal hash ends the search.
                            if (HashMD5 == GetMd5Hash(strFileName))
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        // returns: "" (failed for some reason), null (one doesn't exist), otherwise folder
        public string GetLastImportDirectory(ENPDirectoryType type)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(SoftwareKey, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(SoftwareKey);
                }

                if (type == ENPDirectoryType.FileImport) {
                    return (String)key.GetValue("FileImportDir");
                } else {
                    return (String)key.GetValue("DirectoryImportDir");
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Stores the directory under the value chosen by type; all errors are swallowed, so
        /// failing to remember a directory never stops an import.
        /// </summary>
        public void SaveOldImportDirectory(string strDir, ENPDirectoryType type)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(SoftwareKey, true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(SoftwareKey);
                }

                if (type == ENPDirectoryType.FileImport)
                {
                    key.SetValue("FileImportDir", strDir, RegistryValueKind.String);
                } else {
                    key.SetValue("DirectoryImportDir", strDir, RegistryValueKind.String);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Produces a multi-line dump: a first line with the GUID, Changed and SchemaType, then one
        /// tab-indented "namespace/name = value [Changed=…]" line per property.
        /// </summary>
        private static string ToString(IMItem item)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0} Changed={1} SchemaType={2}\n", item.GUID, item.Changed, item.SchemaType);
            foreach (MProperty prop in item.Properties)
            {
                sb.AppendFormat("\t{0}/{1} = {2} [Changed={3}]\n", prop.Namespace, prop.Name, prop.Value, prop.Changed);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Returns true only when the item was added to the store. A duplicate or an oversized note
        /// returns false without setting bExceptionCaught, so the current transaction goes on. On
        /// an exception the file and the transaction are reported as failed, the thumbnail request
        /// is withdrawn and the flag is set, and DoWork then begins a new transaction.
        /// </summary>
        private bool ImportSingleFile(string filename, NPObject ImportItem, ImportInfo info, int transactionId, ref bool bExceptionCaught)
        {
            using (NPPerformanceTimer timer = new NPPerformanceTimer(String.Format("ImportSingleFile({0}, ..., ..., {1})", filename, transactionId)))
            {
                MDataStore.EMDataStoreAddFlags fileCopyFlag = info.m_eFileCopyFlags;
                // Cleared first so an item from an earlier file is never reused.
                ImportItem.Item = null;
                try
                {
                    if (FileAllreadyInDataStore(filename))
                    {
                        StatusController.ItemImportDuplicate(filename);
                        return false;
                    }
                    ImportItem.Item = new MItemClass();

                    ImportItem.Item.GUID = MDataStoreUtils.NewGUID();
                    // Text notes get no URI; their content is stored in the Text property below
                    // instead.
                    if (!IsFileTextNote(filename)) {
                        ImportItem.Item.Properties["URI", NamespaceMdE] = filename;
                    }
                    ImportItem.Item.Properties["Favorite", NamespacePhotos] = false;
                    ImportItem.Item.Properties["AntiClockwiseRotationSteps", NamespacePhotos] = 0;
                    ImportItem.Item.Properties["Timezone", NamespacePhotos] = 0;
                    ImportItem.Item.Properties["NoEventHandling", NamespacePhotosNoStore] = true;

                    if (IsFileImage(filename) || IsFileVideo(filename))
                    {
                        // Defaults apply only when both coordinates are numbers in range and the
                        // file has no geo EXIF; for example, latitude 95 or NaN leaves the item
                        // without a location.
                        if (!Double.IsNaN(info.DefaultLatitude) && info.DefaultLatitude >= -90 && info.DefaultLatitude <= 90 &&
                            !Double.IsNaN(info.DefaultLongitude) && info.DefaultLongitude >= -180 && info.DefaultLongitude <= 180 &&
                            !ApplicationUtilities.HasGeoEXIF(filename))
                        {
                            ImportItem.Item.Properties["lat", NamespaceGeo] = info.DefaultLatitude;
                            ImportItem.Item.Properties["long", NamespaceGeo] = info.DefaultLongitude;
                        }
                    }
                    if (IsFileTextNote(filename))
                    {
                        FileInfo f = new FileInfo(filename);
                        // Notes longer than 1024 bytes are reported as failed; exactly 1024 bytes
                        // is accepted.
                        if (f.Length > 1024)
                        {
                            // OTA max: 1 kilobytes (1 024 bytes)
                            StatusController.ItemImportFailed(filename);
                            return false;
                        }
                        ImportItem.Item.Properties["ItemType", NamespaceMdE] = "text/plain";
                        TextReader tr = File.OpenText(filename);
                        ImportItem.Item.Properties["Text", NamespacePhotos] = tr.ReadToEnd();
                        tr.Close();
                        ImportItem.Item.Properties["Title", NamespaceMdE] = Path.GetFileNameWithoutExtension(filename);
                    }

                    // The thumbnail callback is registered before Add, and ThumbPopulated shows
                    // the finished thumbnail as the status preview.
                    NPThumbnailController.ThumbPopulatedCallback d = new NPThumbnailController.ThumbPopulatedCallback(ThumbPopulated);
                    NPThumbnailController.AddThumbToBePopulated(ImportItem, d);

                    ImportItem.Item = DataStoreLib.MDataStoreUtils.DataStore.Add(ImportItem.Item, fileCopyFlag) as MItem;

                    // The file is recorded against transactionId, the same id later passed to
                    // TransactionOk or TransactionFailed.
                    StatusController.ItemWaitingForCommit(filename, ImportItem.Item.GUID, (string)ImportItem.Item.Properties["ItemType", NamespaceMdE], transactionId);

                    // Re-calculate the last date of imported files
                    DateTime cur;
                    // The date tracked follows the current view order: import date when sorting by
                    // import, creation date otherwise. Both are read from the item that Add
                    // returned.
                    if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
                    {
                        cur = (DateTime)ImportItem.Item.Properties["ImportDate", NamespaceDataStore];
                    }
                    else
                    {
                        cur = (DateTime)ImportItem.Item.Properties["CreationDate", NamespaceMdE];
                    }
                    // Keeps the maximum; an equal date just overwrites with the same value.
                    if (cur >= m_LastDate)
                    {
                        m_LastDate = cur;
                    }

                    return true;
                }
                catch (Exception e)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                    StatusController.ItemImportFailed(filename);
                    StatusController.TransactionFailed(transactionId);
                    NPThumbnailController.RemoveThumbToBePopulated(ImportItem.Item.GUID);
                    bExceptionCaught = true;
                    return false;
                }
            }
        }

        private DateTime GetLastDate()
        {
            return m_LastDate;
        }
#endregion

        #region BackgroundWorker

        /// <summary>
        /// Builds a fresh worker for each run, with progress reporting and the three handlers.
        /// Cancellation itself goes through bCancelImport rather than the worker's cancel support.
        /// </summary>
        private void InitializeBackgoundWorker()
        {
            _canImport = false;  
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_Completed);
        }

        /// <summary>
        /// Runs after DoWork has returned, which includes its wait on ProgressDone. In order it
        /// hides the status control, shows a count note or the summary dialog, updates the
        /// timeline, selects the latest album, sets up watching, stops timing and starts any
        /// pending import.
        /// </summary>
        void backgroundWorker1_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            NPUIGlobals.StatusControl.Visibility = System.Windows.Visibility.Collapsed;
            NPUIGlobals.StatusControl.Owner = null;
            NPUIGlobals.StatusControl.Clear();

            // The note appears only for a clean run that imported something and is not asking
            // about deletion; 1 item uses the ONE string, and 5 items format the MANY string with
            // 5.
            if (!StatusController.ImportingFailed() && !_AskDeleteAfterImport && StatusController.ImportedGuids.Count > 0)
            {
                string message = (StatusController.ImportedGuids.Count == 1) ? NPResourceUtilities.GetUIString("IDS_FILE_IMPORT_FINISHED_ONE") :
                    String.Format(NPResourceUtilities.GetUIString("IDS_FILE_IMPORT_FINISHED_MANY"), StatusController.ImportedGuids.Count);
                NPUIGlobals.MainWindow.ShowInformationNote(message);
            }

            if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
            {
                NPUIGlobals.TimelineController.SetCurrentSelection(StatusController.TimelineFilteredImportedItems);
                // The timeline date moves only when ImportSingleFile recorded a date during this
                // run.
                if (GetLastDate() != DateTime.MinValue)
                {
                    NPUIGlobals.TimelineController.SetCurrentDate(GetLastDate());
                }
            }

            if (StatusController.ImportingFailed() || _AskDeleteAfterImport)
            {
                // Show dialog that tells user that processing of files completed.
                // Some files failed to process, show details to user in a separate dialog.
                // Ask if original files should be removed
                NPImportSummaryDialog dlg = new NPImportSummaryDialog();
                // The delete checkbox is shown only when deletion is being offered and the status
                // controller reports partial success.
                dlg.ShowDeleteCheckBox = _AskDeleteAfterImport && StatusController.ImportingPartialSuccess() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                dlg.DeleteOriginals = false;
                dlg.PopulateItemsFromList(StatusController.ImportItems);
                dlg.ShowDialog();
                if (dlg.DeleteOriginals)
                {
                    List<ImportItem> successfullyImportedItems = StatusController.GetSuccessfullyImportedItems();
                    foreach (ImportItem item in successfullyImportedItems)
                    {
                        // Deletes the original file of every successfully imported item;
                        // exceptions from File.Delete are not caught here.
                        File.Delete(item.OriginalUrl);
                    }
                }
            }

            if (StatusController.ImportedGuids.Count > 0)
            {
                NPUIGlobals.CurrentView.SelectLatestAlbum();
                // Watch-folder setup happens only for folder imports where the dialog requested it
                // and at least one item was imported.
                if (_makeWatchFolder)
                {
                    NPUIGlobals.FolderWatchController.AddFolder(_importedFolder);
                    NPUIGlobals.Sources.PCSource.FolderItemSource.WatchChanged();
                    NPUIGlobals.Sources.OnAllItemPropertyChanged("IsWatched");
                    NPUIGlobals.Sources.OnAllItemPropertyChanged("SubItems");
                }
            }

            NPDiagnosticsHelper.Instance.StopTiming(NPDiagnosticsHelper.ETiming.Import);
            // If import pending then start it
            if (pendingImport != null)
            {
                // DoWork's finally block has already reopened the guard, so Init succeeds here.
                Init();
                Clear();
                NPUIGlobals.StatusControl.Clear();
                // this is pending item import, so we must save the pending state
                var pi = new ImportInfo(pendingImport.m_FileNames, pendingImport.m_eFileCopyFlags, false, pendingImport.DefaultLatitude, pendingImport.DefaultLongitude);
                pi.IsPending = true;
                backgroundWorker.RunWorkerAsync(pi);
                // The field is cleared only after the restart, so a list queued during this
                // handler is lost only if another arrives later.
                pendingImport = null;
            }
        }

        /// <summary>
        /// Callback from the thumbnail controller; it updates the preview only when a thumbnail
        /// exists.
        /// </summary>
        private void ThumbPopulated(NPObject obj)
        {
            if (obj != null && obj.Thumbnail != null)
            {
                NPUIGlobals.StatusControl.CurrentPreview = obj.Thumbnail;
            }
        }

        /// <summary>
        /// Carries one run's input: either a file list, or a folder and a recursive flag, plus the
        /// add flags and default coordinates. A null m_FileNames tells the worker to scan
        /// m_strFolder.
        /// </summary>
        private class ImportInfo
        {
            public string m_strFolder;
            public bool m_bRecursive;
            public MDataStore.EMDataStoreAddFlags m_eFileCopyFlags;
            private double m_fDefaultLatitude = Double.NaN;
            private double m_fDefaultLongitude = Double.NaN;

            private bool _pending = false;

            public double DefaultLatitude
            {
                get { return m_fDefaultLatitude; }
                set { m_fDefaultLatitude = value; }
            }
            public double DefaultLongitude
            {
                get { return m_fDefaultLongitude; }
                set { m_fDefaultLongitude = value; }
            }
            private void Init(List<string> fileNames, string strFolder, MDataStore.EMDataStoreAddFlags eFileCopyFlags, bool bRecusive,
                double fDefaultLatitude, double fDefaultLongitude)
            {
                m_FileNames = fileNames;
                m_strFolder = strFolder;
                m_eFileCopyFlags = eFileCopyFlags;
                m_bRecursive = bRecusive;
                DefaultLatitude = fDefaultLatitude;
                DefaultLongitude = fDefaultLongitude;
            }
            /// <summary>
            /// Every constructor overwrites this initializer through Init, so folder mode leaves it
            /// null.
            /// </summary>
            public List<string> m_FileNames = new List<string>();
            public ImportInfo(List<string> fileNames, MDataStore.EMDataStoreAddFlags eFileCopyFlags) {
                Init(fileNames, null, eFileCopyFlags, false, Double.NaN, Double.NaN);
            }
            public ImportInfo(List<string> fileNames, MDataStore.EMDataStoreAddFlags eFileCopyFlags, bool bRecusive,
                double fDefaultLatitude, double fDefaultLongitude)
            {
                Init(fileNames, null, eFileCopyFlags, false, fDefaultLatitude, fDefaultLongitude);
            }
            public ImportInfo(string strFolder, MDataStore.EMDataStoreAddFlags eFileCopyFlags, bool bRecusive)
            {
                Init(null, strFolder, eFileCopyFlags, bRecusive, Double.NaN, Double.NaN);

            }

            /// <summary>
            /// Set for runs started from a queued list; the worker then appends to the latest-items
            /// list instead of replacing it.
            /// </summary>
            public bool IsPending
            {
                set { _pending = value; }
                get { return _pending; }
            }
        }

        /// <summary>
        /// Worker body, running on a pool thread. It resolves the file list and the copy flags,
        /// imports each file inside transactions, retries the files listed as rolled back, updates
        /// the latest-items list, and waits for the UI to finish showing progress. The finally
        /// block commits and releases state whichever way the body exits.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            int transactionId = 0;
            try
            {
                // Set for the whole run and reset in finally; keywords for new items reach kwMgr
                // through AddItemKWs instead.
                NPUIGlobals.ContentController.SearchController.IgnoreKWManagerCalls = true;
                ImportInfo info = e.Argument as ImportInfo;

                if (info.m_FileNames == null)
                {
                    DirectoryInfo di = new DirectoryInfo(info.m_strFolder);
                    
                    info.m_FileNames = new List<string>();
                    if (info.m_bRecursive)
                    {
                        GetFilesFromFolderRecursively(di, ref info.m_FileNames);
                    }
                    else
                    {
                        GetFilesFromFolder(di, ref info.m_FileNames);
                    }

                    // Move-original skips the prompt and offers deletion afterwards. Otherwise
                    // CheckFiles may prompt, and a true result returns through finally, where no
                    // transaction is open, so nothing is committed.
                    if (MDataStore.EMDataStoreAddFlags.EMDataStoreAddFlagsMoveOriginal == info.m_eFileCopyFlags)
                    {
                        _AskDeleteAfterImport = true;
                    }
                    else
                    {
                        bool success = CheckFiles(info.m_FileNames, ref info.m_eFileCopyFlags);
                        if (success)
                        {
                            return; // Exited via Cancel button
                        }
                        _AskDeleteAfterImport = false;
                    }
                }
                // else file names are already defined (import been started single file imports)

                if (info.m_FileNames.Count > 0)
                {                    
                    kwMgr = NPKeywordMgrFactory.CreateKeywordManager(MDataStoreUtils.DataStore, MDataStoreUtils.KeywordDataStore, NPUIGlobals.ConnectionInfo);

                    // The total used for the progress text and the percentage; the done count
                    // comes from the status controller.
                    m_totalItemsForProgressText = info.m_FileNames.Count;
                    currentItemForProgressText = 0;
                    // The first report shows the status control at zero before any file is
                    // processed.
                    worker.ReportProgress(0, null);

                    // The first transaction gets id 1, since the counter starts at 0.
                    transactionId = BeginTransaction(transactionId);

                    Stopwatch sw = Stopwatch.StartNew();
                    IMItem noItem = null;
                    NPObject ImportItem = null; 
                    for (int i = 0; i < info.m_FileNames.Count; ++i)
                    {
                        // Commits what is done and reports 100, which makes Progress start the
                        // finishing timer that later releases ProgressDone.
                        if (bCancelImport) {
                            CommitTransaction(transactionId);
                            worker.ReportProgress(100, null);
                            break;
                        }

                        ImportItem = new NPObject(noItem);
                        bool bExceptionCaught = false;
                        if (ImportSingleFile(info.m_FileNames[i], ImportItem, info, transactionId, ref bExceptionCaught)) {
                            // Send newly imported item with a delegate that updates keywords
                            ThreadPool.QueueUserWorkItem(new WaitCallback(AddItemKWs), ImportItem.Item.Clone());
                        }
                        // After a failure a new transaction with the next id is begun and the
                        // commit timer restarts.
                        if (bExceptionCaught) {
                            transactionId = BeginTransaction(transactionId);
                            sw.Reset();
                            sw.Start();
                        }

                        // The last file always commits, whatever time has passed.
                        if (i == info.m_FileNames.Count - 1)
                        {
                            CommitTransaction(transactionId);
                        }
                        else
                        {
                            // Example: after 4.1 s the transaction is committed, and a new one is
                            // begun only if a transaction was actually open.
                            if (sw.ElapsedMilliseconds > 4000)
                            {
                                // Commit, start new transaction
                                if (CommitTransaction(transactionId))
                                {
                                    transactionId = BeginTransaction(transactionId);
                                }
                                sw.Reset();
                                sw.Start();
                            }
                        }

                        // The percentage argument is ignored: Progress works out the real
                        // percentage from ProcessedItems.
                        worker.ReportProgress(0, null);
                    }

                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.Info, "*** Process rollbacked files");

                    // Retry pass over the files the status controller lists as rolled back. It
                    // uses one transaction, stops early on cancel, and starts a new transaction
                    // after an exception. Whatever is still pending afterwards is marked failed.
                    IList<string> rollbackedFiles = StatusController.RollbackedFiles;
                    if (rollbackedFiles.Count > 0) {
                        transactionId = BeginTransaction(transactionId);
                        for (int i = 0; i < rollbackedFiles.Count && !bCancelImport; ++i) {
                            ImportItem = new NPObject(noItem);
                            bool bExceptionCaught = false;
                            ImportSingleFile(rollbackedFiles[i], ImportItem, info, transactionId, ref bExceptionCaught);
                            if (bExceptionCaught) {
                                transactionId = BeginTransaction(transactionId);
                            }
                        }
                        CommitTransaction(transactionId);
                        StatusController.MarkPendingAsFailed();
                    }

                    // imported files list must be updated (when not pending)
                    if (StatusController.ImportedImagesAndVideos.Count > 0) {
                        // A normal run replaces the latest-items list directly from this thread. A
                        // pending run posts an append to the UI dispatcher and only logs its
                        // exceptions.
                        if (!info.IsPending) {
                            NPUIGlobals.Sources.PCSource.LatestItemsSourceItem.ReplaceContents(StatusController.ImportedImagesAndVideos, null);
                        } else {
                            NPUIGlobals.UiDispatcher.BeginInvoke(DispatcherPriority.Normal, (NoParamDelegete)(delegate {
                                try
                                {
                                    NPUIGlobals.Sources.PCSource.LatestItemsSourceItem.AddItemsFromGUIDs(StatusController.ImportedImagesAndVideos);
                                }
                                catch (Exception ex)
                                {
                                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                }
                            }));
                        }
                    }

                    // Blocks until ProgressFinishing sets the event, so RunWorkerCompleted is not
                    // raised before the finishing status has been shown.
                    ProgressDone.WaitOne();
                }
                else
                {
                    // An empty list after filtering or scanning just shows the nothing-imported
                    // note.
                    NPUIGlobals.MainWindow.ShowInformationNote(NPResourceUtilities.GetUIString("IDS_FILE_IMPORT_FINISHED_NONE"));
                }
            }
            finally
            {
                // Commits any transaction still open (a no-op otherwise), drops the keyword
                // manager, withdraws thumbnail requests for every GUID of the run, and reopens the
                // guard before the completion handler runs.
                CommitTransaction(transactionId);

                kwMgr = null;
                NPUIGlobals.ContentController.SearchController.IgnoreKWManagerCalls = false;
                foreach (string guid in StatusController.AllGuids)
                {
                    NPThumbnailController.RemoveThumbToBePopulated(guid);
                }
                _canImport = true;
            }
        }

        /// <summary>
        /// Commits only when the data store reports an open transaction, marks that id as OK, and
        /// returns whether a commit happened.
        /// </summary>
        private bool CommitTransaction(int transactionId) {
            bool inTransaction = false;
            DataStoreLib.MDataStoreUtils.DataStore.Transaction.IsInTransaction(ref inTransaction);
            if (inTransaction) {
                DataStoreLib.MDataStoreUtils.DataStore.Transaction.CommitTransaction();
                StatusController.TransactionOk(transactionId);
            }
            return inTransaction;
        }
        private int BeginTransaction(int transactionId) {
            DataStoreLib.MDataStoreUtils.DataStore.Transaction.BeginTransaction();
            // The returned id is one greater than the id passed in, so every transaction gets its
            // own id.
            return transactionId + 1;
        }
       
        /// <summary>
        /// Runs on a pool thread for each imported item. Work items that arrive after finally has
        /// cleared kwMgr do nothing.
        /// </summary>
        private void AddItemKWs(object item){
            if (kwMgr != null) {
                kwMgr.ItemAdded((IMItem)item);
            }
        }

        /// <summary>
        /// Passes the thumbnail as UserState with percentage 0, so Progress refreshes the preview
        /// without triggering the finishing step.
        /// </summary>
        public void ThumbGenComplete(IAsyncResult result)
        {
            // the asynchronous result is really a wrapper around our delegate
            AsyncResult ar = (AsyncResult)result;

            // get our delegate from the wrapper
            ThumbGenDelegate d = (ThumbGenDelegate)ar.AsyncDelegate;

            // Call EndInvoke to get the return value from our delegate
            NPObject obj = d.EndInvoke(result);

            // create our progress object and pass it to the report handler
            ProgressChangedEventArgs e = new ProgressChangedEventArgs(
                                             0,
                                             obj.Thumbnail
                                         );

            // use the Dispatcher to invoke our method back on the UI thread
            // We have to handle this because EndInvoke will call the 
            // complete handler of this delegate on the background worker 
            // thread. We use the dispatcher to pass control back to the
            // UI thread since WPF objects can only be accessed within the 
            // thread that they were created.
            NPUIGlobals.UiDispatcher.BeginInvoke(DispatcherPriority.Background, new ProgressDelegate(Progress), e);
        }

        private delegate void ShowMessageBoxDelegate();
        private delegate void ProgressDelegate(ProgressChangedEventArgs e);
        /// <summary>
        /// Auto-reset handshake between the worker, which waits, and ProgressFinishing on the UI
        /// thread, which sets it.
        /// </summary>
        private AutoResetEvent ProgressDone = new AutoResetEvent(false);
        /// <summary>
        /// Set per run by the worker; currentItemForProgressText is only reset to zero.
        /// </summary>
        int m_totalItemsForProgressText = 0;
        int currentItemForProgressText = 0;
        /// <summary>
        /// Ensures only one finishing timer starts per run; Clear resets it.
        /// </summary>
        bool _ImportingFinished = false;

        /// <summary>
        /// Runs on the UI thread and redraws the status control from the status controller's
        /// processed count. Example: 3 of 4 done gives "3" and "4" in the text and 75 percent. A
        /// thumbnail in UserState becomes the preview.
        /// </summary>
        private void Progress(ProgressChangedEventArgs e)
        {
            int done = StatusController.ProcessedItems();

            string message = NPResourceUtilities.GetUIString("IDS_FILE_IMPORT_PROGRESS_TEXT");
            // "n0" formats with the user culture's group separators and no decimals, so 12345
            // shows grouped rather than as raw digits.
            message = message.Replace("{0}", "{0:n0}");
            message = message.Replace("{1}", "{1:n0}");
            string statusString = String.Format(NPUIGlobals.UserCultureInfo, message, done, m_totalItemsForProgressText);
            NPUIGlobals.StatusControl.Status = statusString;
            NPUIGlobals.StatusControl.Type = NPStatusControl.ENPStatusControlType.Progress;
            NPUIGlobals.StatusControl.Visibility = System.Windows.Visibility.Visible;
            NPUIGlobals.StatusControl.Owner = this;
            NPUIGlobals.StatusControl.ProgressPercent = (int)((done) * 100.0 / m_totalItemsForProgressText);
            if (e.UserState != null)
            {
                NPUIGlobals.StatusControl.CurrentPreview = (BitmapSource)e.UserState;
            }

            // As ReportProgress won't necessary get called at 100%, we must check the progress manually
            if (NPUIGlobals.StatusControl.ProgressPercent == 100 || e.ProgressPercentage == 100)
            {
                if (!_ImportingFinished)
                {
                    _ImportingFinished = true;
                    // The last item shall be shown for a while
                    dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background);
                    dispatcherTimer.Tick += new EventHandler(ProgressFinishing);
                    // One-second single-shot interval: ProgressFinishing stops the timer on its
                    // first tick.
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                    dispatcherTimer.Start();                    
                }
            }
        }

        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Switches the status control to the simple finishing text and then releases the worker
        /// blocked on ProgressDone.
        /// </summary>
        private void ProgressFinishing(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            dispatcherTimer = null;

            NPUIGlobals.StatusControl.Status = NPResourceUtilities.GetUIString("IDS_FINISHING_TEXT");
            NPUIGlobals.StatusControl.Type = NPStatusControl.ENPStatusControlType.Simple;
            NPUIGlobals.StatusControl.Visibility = System.Windows.Visibility.Visible;
            NPUIGlobals.StatusControl.Owner = this;
            NPUIGlobals.StatusControl.ProgressPercent = 0;
            ProgressDone.Set();
        }

        // Runs on the main thread
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Update Progress bar here
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new ProgressDelegate(Progress), e);
        }

        /// <summary>
        /// Sets the flag the worker checks before each file; the file being imported still
        /// finishes, and the loop then commits and ends.
        /// </summary>
        public void CancelSynching()
        {
            bCancelImport = true;
        }

        #endregion
    }
}
