/*
 * Keeps a list of watched folders in a registry multi-string value under the current user, with
 * one FileSystemWatcher for each listed folder that exists. New or renamed files in those folders
 * or their subfolders are added to the data store. Init stores the data store and calls Refresh,
 * which rebuilds the list from the registry. AddFolder, RemoveFolder and RemoveAllFolders change
 * the list, write it back through Save and start or stop watchers. Watcher events arrive on
 * thread-pool threads and call ImportFile, which shares _lock with the list and watcher code.
 */
namespace Nokia.NokiaPhotos.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using Nokia.MPlatform.MDataStore;
    using Nokia.MPlatform.MItems;
    using Nokia.NokiaPhotos.ClassLibrary;
    using Nokia.NokiaPhotos.DataStoreLib;

    /// <summary>
    /// One watched folder (ToString gives the path, which the folder list binds to).
    /// </summary>
    public class NPWatchFolder
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor to read the folders back.
        /// </summary>
        public NPWatchFolder()
        {
        }

        public NPWatchFolder(string path)
        {
            Path = path;
        }

        /// <summary>
        /// A public read-write property, so XmlSerializer writes and reads it.
        /// </summary>
        public string Path { get; set; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// The watched folders; saved as XML for the backup.
    /// </summary>
    public class NPWatchFolders : List<NPWatchFolder>
    {
    }

    /// <summary>
    /// Keeps the watched folders (in the user's settings) and imports files that appear in them
    /// or in their subfolders into the data store, leaving the files where they are.
    /// </summary>
    public class NPFolderWatchController : IDisposable
    {
        /// <summary>
        /// A key under HKEY_CURRENT_USER, so each Windows user has their own list.
        /// </summary>
        private const string RegistryKeyPath = @"Software\Nokia\NokiaPhotos";
        private const string RegistryValueName = "WatchFolders";
        /// <summary>
        /// The same namespace strings as NativeDS and NPNamespaceURI in the constants file, written
        /// out here for the properties of imported items.
        /// </summary>
        private const string NamespaceMdE = "http://sw.nokia.com/MdE";
        private const string NamespacePhotos = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        /// <summary>
        /// How long a new file may stay locked by the program writing it before it is skipped.
        /// </summary>
        private const int FileReadyTimeoutMs = 10000;

        private IMDataStore _ds;
        /// <summary>
        /// Folder paths in saved order with no duplicates ignoring case; AddFolder normalizes them,
        /// while Refresh keeps them as stored.
        /// </summary>
        private readonly List<string> _folders = new List<string>();
        /// <summary>
        /// Keys ignore case so a folder finds its watcher whatever its spelling; only folders that
        /// existed when watching began have an entry.
        /// </summary>
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards _folders and _watchers and also serializes imports, so the duplicate check and
        /// the Add happen together.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Reads the saved folders and starts watching them.
        /// </summary>
        public void Init(IMDataStore ds)
        {
            _ds = ds;
            Refresh();
        }

        /// <summary>
        /// A copy of the folder list, so a list bound to it is rebuilt when it is read again.
        /// </summary>
        public NPWatchFolders Folders
        {
            get
            {
                // A fresh list of new objects on every read, so changes to it never reach the
                // controller.
                NPWatchFolders folders = new NPWatchFolders();
                lock (_lock)
                {
                    foreach (string folder in _folders)
                    {
                        folders.Add(new NPWatchFolder(folder));
                    }
                }
                return folders;
            }
        }

        public void AddFolder(string path)
        {
            // Gives the full path without a trailing separator, so "C:\Photos\" and "c:\photos"
            // count as one folder; an empty or invalid path throws from GetFullPath.
            string folder = Normalize(path);
            lock (_lock)
            {
                if (IndexOf(folder) >= 0)
                {
                    return;
                }
                _folders.Add(folder);
                // The folder is saved even if it does not exist; it gets a watcher only when a
                // later Refresh finds it on disk.
                Save();
                StartWatching(folder);
            }
        }

        public void RemoveFolder(string path)
        {
            string folder = Normalize(path);
            lock (_lock)
            {
                int index = IndexOf(folder);
                if (index < 0)
                {
                    return;
                }
                _folders.RemoveAt(index);
                Save();
                StopWatching(folder);
            }
        }

        public void RemoveAllFolders()
        {
            lock (_lock)
            {
                _folders.Clear();
                Save();
                // Disposing stops further events from these folders; the cleared list is already
                // saved as empty.
                foreach (FileSystemWatcher watcher in _watchers.Values)
                {
                    watcher.Dispose();
                }
                _watchers.Clear();
            }
        }

        /// <summary>
        /// Reads the folders again from the settings and watches exactly those.
        /// </summary>
        public void Refresh()
        {
            lock (_lock)
            {
                // A value of another registry kind fails the string[] cast, leaving the list
                // empty. Empty entries and case-insensitive duplicates are skipped.
                _folders.Clear();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    string[] saved = key == null ? null : key.GetValue(RegistryValueName) as string[];
                    if (saved != null)
                    {
                        foreach (string folder in saved)
                        {
                            if (folder.Length > 0 && IndexOf(folder) < 0)
                            {
                                _folders.Add(folder);
                            }
                        }
                    }
                }
                // Iterates over a copy of the keys, because StopWatching removes entries and
                // changing a dictionary while enumerating it throws.
                foreach (string folder in new List<string>(_watchers.Keys))
                {
                    if (IndexOf(folder) < 0)
                    {
                        StopWatching(folder);
                    }
                }
                // StartWatching skips folders already watched, so only new folders, or ones that
                // now exist, get a watcher.
                foreach (string folder in _folders)
                {
                    StartWatching(folder);
                }
            }
        }

        /// <summary>
        /// RootFolder when the path itself is watched, SubFolder when it lies below a watched
        /// folder, both when both hold.
        /// </summary>
        public NPWatchFolderType GetWatchType(string path)
        {
            // Flags are combined with |=. With C:\A and C:\A\B watched, the path C:\A\B gives
            // RootFolder from the second and SubFolder from the first.
            NPWatchFolderType type = NPWatchFolderType.None;
            // Null or empty returns None before Normalize, which would throw on them.
            if (string.IsNullOrEmpty(path))
            {
                return type;
            }
            string folder = Normalize(path);
            lock (_lock)
            {
                foreach (string watched in _folders)
                {
                    if (string.Equals(watched, folder, StringComparison.OrdinalIgnoreCase))
                    {
                        type |= NPWatchFolderType.RootFolder;
                    }
                    else if (IsBelow(folder, watched))
                    {
                        type |= NPWatchFolderType.SubFolder;
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// Writes the folder list as XML (for the backup); false when it cannot be written.
        /// </summary>
        public bool SaveWatchFolders(string xmlPath)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(NPWatchFolders));
                // Creates the file or overwrites an existing one; the list comes from Folders,
                // which takes the lock.
                using (StreamWriter file = new StreamWriter(xmlPath))
                {
                    writer.Serialize(file, Folders);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, whether in the path, access or serialization, is only logged and
                // reported as false.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                return false;
            }
        }

        /// <summary>
        /// Stops the watchers but keeps the list and the registry value, so a later Refresh starts
        /// watching again.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                foreach (FileSystemWatcher watcher in _watchers.Values)
                {
                    watcher.Dispose();
                }
                _watchers.Clear();
            }
        }

        private void Save()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
            {
                // Writes the whole list each time, replacing the stored value; CreateSubKey opens
                // the key or creates it.
                key.SetValue(RegistryValueName, _folders.ToArray(), RegistryValueKind.MultiString);
            }
        }

        private void StartWatching(string folder)
        {
            if (_watchers.ContainsKey(folder) || !Directory.Exists(folder))
            {
                return;
            }
            FileSystemWatcher watcher = new FileSystemWatcher(folder);
            watcher.IncludeSubdirectories = true;
            // Only file-name changes are reported: files created or renamed anywhere in the tree,
            // but not content edits or new directories.
            watcher.NotifyFilter = NotifyFilters.FileName;
            watcher.Created += Watcher_Changed;
            // A rename counts as a new file, and its FullPath is the new name; for example, a
            // temporary file renamed to .jpg once written.
            watcher.Renamed += Watcher_Changed;
            // Raising starts only after both handlers are attached, so no early event is lost to a
            // missing handler.
            watcher.EnableRaisingEvents = true;
            _watchers[folder] = watcher;
        }

        private void StopWatching(string folder)
        {
            FileSystemWatcher watcher;
            if (_watchers.TryGetValue(folder, out watcher))
            {
                watcher.Dispose();
                _watchers.Remove(folder);
            }
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Runs on a thread-pool thread, where an uncaught exception would end the process,
                // so every failure is logged here instead.
                ImportFile(e.FullPath);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        /// <summary>
        /// Adds a supported file that is not in the data store yet, once the program writing it
        /// has let go of it.
        /// </summary>
        private void ImportFile(string filename)
        {
            FileInfo info = new FileInfo(filename);
            // Each check can drop the file. Waiting happens outside the lock, so a slowly written
            // file does not hold up folder changes or other imports.
            if (!info.Exists || !NPFileImportController.IsFileSupported(info) || !WaitUntilReadable(filename))
            {
                return;
            }
            lock (_lock)
            {
                // Under the lock, so two events for one path, such as a create and a rename,
                // cannot both add an item.
                if (_ds.Tools.FindFileItems(filename, 0).Count > 0)
                {
                    return;
                }
                IMItem item = new MItemClass();
                item.GUID = MDataStoreUtils.NewGUID();
                // The item only points at the file through its URI. The other properties start as
                // not a favorite, no rotation and time zone 0.
                item.Properties["URI", NamespaceMdE] = filename;
                item.Properties["Favorite", NamespacePhotos] = false;
                item.Properties["AntiClockwiseRotationSteps", NamespacePhotos] = 0;
                item.Properties["Timezone", NamespacePhotos] = 0;
                _ds.Add(item, EMDataStoreAddFlags.EMDataStoreAddFlagsPreserveOriginalLocation);
            }
        }

        private static bool WaitUntilReadable(string filename)
        {
            // Tries every 200 ms for up to 10000 ms, which is 50 tries. A file locked for 1.1 s
            // fails at 0 to 1000 ms and opens on the seventh try, at about 1200 ms.
            for (int waited = 0; waited < FileReadyTimeoutMs; waited += 200)
            {
                try
                {
                    // FileShare.None succeeds only when no other handle is open on the file, so
                    // the writer has finished.
                    using (File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (FileNotFoundException)
                {
                    // FileNotFoundException derives from IOException, so it must be caught first;
                    // a file that vanished ends the wait at once.
                    return false;
                }
                catch (IOException)
                {
                    // Other I/O errors, such as a sharing violation, wait and retry; exceptions
                    // that are not I/O errors reach the log in Watcher_Changed.
                    Thread.Sleep(200);
                }
            }
            return false;
        }

        private int IndexOf(string folder)
        {
            // A linear search ignoring case that returns -1 when the folder is absent.
            return _folders.FindIndex(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase));
        }

        private static string Normalize(string path)
        {
            // A relative path resolves against the current directory.
            string full = System.IO.Path.GetFullPath(path);
            string root = System.IO.Path.GetPathRoot(full);
            // The root keeps its separator, because "C:\" trimmed to "C:" would mean the current
            // directory on drive C.
            return full.Length > root.Length ? full.TrimEnd('\\', '/') : full;
        }

        private static bool IsBelow(string folder, string parent)
        {
            // The character after the prefix must be a separator, so "C:\Photos2" is not below
            // "C:\Photos". A parent such as "C:\" that ends in a separator needs no such check.
            return folder.Length > parent.Length
                && folder.StartsWith(parent, StringComparison.OrdinalIgnoreCase)
                && (folder[parent.Length] == '\\' || folder[parent.Length] == '/' || parent.EndsWith("\\") || parent.EndsWith("/"));
        }
    }
}
