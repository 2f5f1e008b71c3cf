// Stands in for the legacy-store backup COM service (LBBackupServiceLib). The real service burnt
// the library to CD/DVD (or wrote it to a drive); this plain stand-in writes the backup into a
// folder on the chosen drive: the data store's items and links as XML, a copy of each item's
// file, and the map places and watch folder files it is given. Restore puts them back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using LBEnumLib;
using LBEventLib;
using Microsoft.Win32;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

namespace LBBackupServiceLib
{
    /// <summary>
    /// Init has to run first: it binds the data store that every later call reads and reports,
    /// through OnEvent, the ready drives, the last backup date, the folder name and the size and
    /// item count of each backup type. Backup copies MapPlaces and WatchFolders before it starts a
    /// background thread, so a later change to them does not reach a running backup, and its events
    /// arrive on that thread, while Init and Restore raise theirs on the caller's thread. Plain
    /// events are BackupEvent objects whose Type is the enum value as an int; progress is sent as
    /// LBProgressEventClass objects. The last backup time is kept as a binary DateTime under the
    /// current user's registry key: Backup sets it, and an incremental selection keeps only items
    /// whose LastModifiedDate is later than it. Cancel only sets a flag that the worker checks
    /// before each item, and a cancelled run, like one with no items, returns before
    /// OperationCompleted is raised.
    /// </summary>
    public enum ILBBackupEventTypes
    {
        EventTypeAvailableDrives,
        EventTypeBackupDateRangeStart,
        EventTypeBackupDateRangeEnd,
        EventTypeDateOfLastBackup,
        EventTypeSupportFolder,
        EventTypeBackupPath,
        EventTypeTotalDataSize,
        EventTypeTotalObjectCount,
        EventTypeInsufficientUserRights,
        EventTypeStartOperation,
        EventTypeDiscRecordingStarted,
        EventTypeDiscFull,
        EventTypeDiscInvalid,
        EventTypeOperationCompleted,
        EventTypeBackupSuccess,
        EventTypeBackupFailure,
        EventTypeVerificationFinishedWithErrors,
        EventTypeOperationCancelled,
        EventTypeDiscCount,
        EventTypeNoItems,
    }

    public enum ILBBackupDriveTypes
    {
        DriveTypeHardDisk,
        DriveTypeRemovable,
        DriveTypeOptical,
        DriveTypeDvdRam,
        DriveTypeNetwork,
    }

    /// <summary>
    /// What a backup holds: everything, or only what changed since the last backup.
    /// </summary>
    public enum BackupTypes
    {
        FullBackup = 0,
        IncrementalBackup = 1,
    }

    public interface ILBBackupDrive
    {
        string DisplayName { get; }
        string RootPath { get; }
        int Type { get; }
    }

    public interface ILBBackupEvent
    {
        int Type { get; }
        object Data { get; }
        object DataPtr { get; }
        int Index { get; }
    }

    public delegate void ILBBackupServiceEvents_OnEventEventHandler(object piEvent);

    internal class BackupDrive : ILBBackupDrive
    {
        public string DisplayName { get; set; }
        public string RootPath { get; set; }
        public int Type { get; set; }
    }

    internal class BackupEvent : ILBBackupEvent
    {
        public BackupEvent(ILBBackupEventTypes type, object data, int index, object dataPtr)
        {
            Type = (int)type;
            Data = data;
            Index = index;
            DataPtr = dataPtr;
        }

        public int Type { get; private set; }
        public object Data { get; private set; }
        public object DataPtr { get; private set; }
        public int Index { get; private set; }
    }

    public class LBBackupService
    {
        /// <summary>The folder the backup is written to, below the drive's root.</summary>
        public const string SupportFolder = "NokiaPhotosBackup";
        private const string ItemsFile = "Items.xml";
        private const string FilesFolder = "Files";
        private const string MapPlacesFile = "MapPlaces.xml";
        private const string WatchFoldersFile = "WatchFolders.xml";
        private const string RegistryKeyPath = @"Software\Nokia\NokiaPhotos\Backup";
        private const string MdeNs = "http://sw.nokia.com/MdE";
        // Progress description ids (the caller's table): adding, burning, verifying, complete.
        private const int DescAdding = 1, DescBurning = 3, DescVerifying = 5, DescComplete = 7;

        private IMDataStore _ds;
        private volatile bool _cancel;

        public event ILBBackupServiceEvents_OnEventEventHandler OnEvent;

        /// <summary>The map places file to put into the backup; after a restore, the restored one.</summary>
        public string MapPlaces { get; set; }

        /// <summary>The watch folders file to put into the backup; after a restore, the restored one.</summary>
        public string WatchFolders { get; set; }

        /// <summary>
        /// Binds the service to the library and reports the drives, the last backup date, the
        /// support folder and the size of each backup type, then the start of the operation.
        /// </summary>
        public void Init(IMDataStore dataStore)
        {
            _ds = dataStore;
            ILBObjectEnum drives = new LBNormalObjectEnumClass();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                int type;
                switch (drive.DriveType)
                {
                    case DriveType.Fixed: type = (int)ILBBackupDriveTypes.DriveTypeHardDisk; break;
                    case DriveType.Removable: type = (int)ILBBackupDriveTypes.DriveTypeRemovable; break;
                    case DriveType.CDRom: type = (int)ILBBackupDriveTypes.DriveTypeOptical; break;
                    case DriveType.Network: type = (int)ILBBackupDriveTypes.DriveTypeNetwork; break;
                    default: continue;
                }
                if (drive.IsReady)
                    drives.Add(new BackupDrive { DisplayName = drive.Name, RootPath = drive.RootDirectory.FullName, Type = type });
            }
            Raise(ILBBackupEventTypes.EventTypeAvailableDrives, null, 0, drives);
            Raise(ILBBackupEventTypes.EventTypeDateOfLastBackup, LastBackup.ToOADate() == 0 ? 0.0 : LastBackup.ToUniversalTime().ToOADate(), 0, null);
            Raise(ILBBackupEventTypes.EventTypeSupportFolder, "\\" + SupportFolder, 0, null);
            foreach (BackupTypes t in Enum.GetValues(typeof(BackupTypes)))
            {
                List<IMItem> items = SelectItems((int)t);
                Raise(ILBBackupEventTypes.EventTypeTotalDataSize, (double)DataSize(items), (int)t, null);
                Raise(ILBBackupEventTypes.EventTypeTotalObjectCount, items.Count, (int)t, null);
            }
            Raise(ILBBackupEventTypes.EventTypeStartOperation, null, 0, null);
        }

        /// <summary>
        /// Writes the backup in the background and reports its progress and result.
        /// </summary>
        public void Backup(string rootPath, int type)
        {
            _cancel = false;
            string mapPlaces = MapPlaces, watchFolders = WatchFolders;
            Thread worker = new Thread(delegate() { BackupImpl(rootPath, type, mapPlaces, watchFolders); });
            worker.IsBackground = true;
            worker.Start();
        }

        private void BackupImpl(string rootPath, int type, string mapPlaces, string watchFolders)
        {
            int result = 0;
            try
            {
                List<IMItem> items = SelectItems(type);
                if (items.Count == 0)
                {
                    Raise(ILBBackupEventTypes.EventTypeNoItems, null, 0, null);
                    return;
                }
                string folder = Path.Combine(rootPath, SupportFolder);
                Directory.CreateDirectory(Path.Combine(folder, FilesFolder));
                Raise(ILBBackupEventTypes.EventTypeBackupPath, folder, 0, null);
                Raise(ILBBackupEventTypes.EventTypeDiscRecordingStarted, null, 0, null);

                // Links between items travel with a full backup only.
                IMEnum links = type == (int)BackupTypes.FullBackup ? _ds.Get("Link*", Type.Missing, Type.Missing) : new MEnumClass();
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateElement("Backup"));
                DateTime first = DateTime.MaxValue, last = DateTime.MinValue;
                int done = 0;
                foreach (IMItem item in items)
                {
                    if (_cancel)
                    {
                        Raise(ILBBackupEventTypes.EventTypeOperationCancelled, null, 0, null);
                        return;
                    }
                    string uri = StringProperty(item, "URI");
                    if (uri != null && File.Exists(uri))
                    {
                        string target = Path.Combine(Path.Combine(Path.Combine(folder, FilesFolder), Guid(item)), Path.GetFileName(uri));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(uri, target, true);
                    }
                    if (item.Properties.KeyExists("CreationDate", MdeNs))
                    {
                        DateTime created = Convert.ToDateTime(item.Properties["CreationDate", MdeNs]);
                        if (created < first) first = created;
                        if (created > last) last = created;
                    }
                    AppendItem(doc, item);
                    Raise(new LBProgressEventClass(DescBurning, ++done, items.Count));
                }
                foreach (IMItem link in links)
                    AppendItem(doc, link);
                doc.Save(Path.Combine(folder, ItemsFile));
                CopyIfGiven(mapPlaces, Path.Combine(folder, MapPlacesFile));
                CopyIfGiven(watchFolders, Path.Combine(folder, WatchFoldersFile));
                Raise(new LBProgressEventClass(DescVerifying, items.Count, items.Count));

                LastBackup = DateTime.Now;
                if (first <= last)
                {
                    Raise(ILBBackupEventTypes.EventTypeBackupDateRangeStart, first.ToUniversalTime().ToOADate(), 0, null);
                    Raise(ILBBackupEventTypes.EventTypeBackupDateRangeEnd, last.ToUniversalTime().ToOADate(), 0, null);
                }
                Raise(ILBBackupEventTypes.EventTypeDiscCount, 1, 0, null);
                Raise(new LBProgressEventClass(DescComplete, items.Count, items.Count));
            }
            catch (UnauthorizedAccessException)
            {
                Raise(ILBBackupEventTypes.EventTypeInsufficientUserRights, null, 0, null);
                result = unchecked((int)0x80004005);
            }
            catch (Exception)
            {
                result = unchecked((int)0x80004005);
            }
            Raise(ILBBackupEventTypes.EventTypeOperationCompleted, result, 0, null);
        }

        /// <summary>
        /// Puts a backup folder (the SupportFolder written by Backup) back into the library: item
        /// files missing from their place are copied back, then the items and links are added
        /// with their own GUIDs. MapPlaces and WatchFolders then name the restored files.
        /// </summary>
        public void Restore(string backupFolder)
        {
            int result = 0;
            MapPlaces = null;
            WatchFolders = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(backupFolder, ItemsFile));
                IMEnum items = new MEnumClass();
                IMEnum links = new MEnumClass();
                int done = 0, total = doc.DocumentElement.ChildNodes.Count;
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element == null)
                        continue;
                    MItemClass item = new MItemClass();
                    item.LoadFrom(element);
                    string uri = StringProperty(item, "URI");
                    if (uri != null && !File.Exists(uri))
                    {
                        string saved = Path.Combine(Path.Combine(Path.Combine(backupFolder, FilesFolder), Guid(item)), Path.GetFileName(uri));
                        if (File.Exists(saved))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(uri));
                            File.Copy(saved, uri);
                        }
                    }
                    if (string.Equals(item.SchemaType, "Link", StringComparison.OrdinalIgnoreCase))
                        links.Add(item);
                    else
                        items.Add(item);
                    Raise(new LBProgressEventClass(DescAdding, ++done, total));
                }
                if (items.Count > 0)
                    _ds.Add(items, EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation);
                if (links.Count > 0)
                    _ds.Add(links, Type.Missing);
                string places = Path.Combine(backupFolder, MapPlacesFile);
                string watch = Path.Combine(backupFolder, WatchFoldersFile);
                MapPlaces = File.Exists(places) ? places : null;
                WatchFolders = File.Exists(watch) ? watch : null;
            }
            catch (Exception)
            {
                result = unchecked((int)0x80004005);
            }
            Raise(ILBBackupEventTypes.EventTypeOperationCompleted, result, 0, null);
        }

        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Goes on after a disc prompt; a folder never fills up or is the wrong medium, so there
        /// is nothing to wait for.
        /// </summary>
        public void Continue()
        {
        }

        private static DateTime LastBackup
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    object value = key == null ? null : key.GetValue("LastBackup");
                    return value == null ? DateTime.FromOADate(0) : DateTime.FromBinary(Convert.ToInt64(value));
                }
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                    key.SetValue("LastBackup", value.ToBinary(), RegistryValueKind.QWord);
            }
        }

        /// <summary>
        /// The items a backup of the type holds: all, or those changed since the last backup.
        /// </summary>
        private List<IMItem> SelectItems(int type)
        {
            List<IMItem> items = new List<IMItem>();
            DateTime since = LastBackup;
            foreach (IMItem item in _ds.Get("Item*", Type.Missing, Type.Missing))
            {
                if (type == (int)BackupTypes.IncrementalBackup && item.Properties.KeyExists("LastModifiedDate", MdeNs)
                    && Convert.ToDateTime(item.Properties["LastModifiedDate", MdeNs]) <= since)
                    continue;
                items.Add(item);
            }
            return items;
        }

        private static long DataSize(List<IMItem> items)
        {
            long size = 0;
            foreach (IMItem item in items)
            {
                string uri = StringProperty(item, "URI");
                if (uri != null && File.Exists(uri))
                    size += new FileInfo(uri).Length;
            }
            return size;
        }

        private static string StringProperty(IMItem item, string name)
        {
            return item.Properties.KeyExists(name, MdeNs) ? Convert.ToString(item.Properties[name, MdeNs]) : null;
        }

        private static string Guid(IMItem item)
        {
            return item.GUID.Trim('{', '}');
        }

        private static void AppendItem(XmlDocument doc, IMItem item)
        {
            XmlDocument one = new XmlDocument();
            one.LoadXml(item.ToString(0));
            doc.DocumentElement.AppendChild(doc.ImportNode(one.DocumentElement, true));
        }

        private static void CopyIfGiven(string source, string target)
        {
            if (!string.IsNullOrEmpty(source) && File.Exists(source))
                File.Copy(source, target, true);
        }

        private void Raise(ILBBackupEventTypes type, object data, int index, object dataPtr)
        {
            Raise(new BackupEvent(type, data, index, dataPtr));
        }

        private void Raise(object piEvent)
        {
            ILBBackupServiceEvents_OnEventEventHandler handler = OnEvent;
            if (handler != null)
                handler(piEvent);
        }
    }
}
