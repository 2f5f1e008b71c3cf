// Stand-in for the MPlatform data store server (the native store behind the COM classes of
// Nokia.MPlatform.MDataStore, part 012, and Nokia.MPlatform.MRemoteDataStore, part 009).
// One engine per store folder: items live in memory and are persisted in the SQLite file
// <folder>\DataBase\MDataStore.db3 (table MDSItem holds each item as XML; each schema type also
// gets a plain table, e.g. Link and SearchKeyword, whose columns are the item's properties, for
// readers that run raw SQL on the file). Listeners get add, update and delete events. A commit by
// another connection to the file (another process) is noticed before each read and write, and the
// items are read again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;
using Nokia.MPlatform.MEvent;
using Nokia.MPlatform.MItems;

namespace MDataStoreEngine
{
    public sealed class DataStoreEngine
    {
        public const string MdeNs = "http://sw.nokia.com/MdE";
        public const string DatastoreNs = "http://www.nokia.com/Me2e/ns/datastore";
        public const string EventNs = "http://www.nokia.com/Me2e/ns/datastore#event";
        public const string EventTypeProperty = "DataStoreEventType";
        public const string EventItemProperty = "Item";
        /// <summary>Event type codes carried in EventTypeProperty; equal to Nokia.MPlatform.MDataStore.EMEventType.</summary>
        public const int EventItemAdded = 2;
        public const int EventItemUpdated = 4;
        public const int EventItemDeleted = 6;
        /// <summary>The database file under the store folder, written as the callers write it.</summary>
        public const string DatabaseFileName = "DataBase\\MDataStore.db3";

        private static readonly Dictionary<string, DataStoreEngine> s_engines = new Dictionary<string, DataStoreEngine>(StringComparer.OrdinalIgnoreCase);

        private readonly object _lock = new object();
        private readonly List<MItemClass> _list = new List<MItemClass>();
        private readonly Dictionary<string, MItemClass> _items = new Dictionary<string, MItemClass>(StringComparer.OrdinalIgnoreCase);
        private readonly List<IMEventListener> _listeners = new List<IMEventListener>();
        private readonly Dictionary<string, HashSet<string>> _tables = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _storagePaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private SqliteConnection _db;
        private SqliteTransaction _tx;
        private long _dataVersion;
        private string[] _noStoreNamespaces = new string[0];

        public string StorePath { get; private set; }
        public string DatabaseFile { get; private set; }
        public string StoreGuid { get; private set; }

        /// <summary>The folder used when a store is opened with an empty path.</summary>
        public static string DefaultPath
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(Path.Combine(path, "Nokia"), "Nokia Data Store");
            }
        }

        /// <summary>Opens (creating if needed) the store in a folder; one shared engine per folder.</summary>
        public static DataStoreEngine Open(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = DefaultPath;
            path = Path.GetFullPath(path);
            lock (s_engines)
            {
                DataStoreEngine engine;
                if (!s_engines.TryGetValue(path, out engine))
                {
                    engine = new DataStoreEngine(path);
                    s_engines[path] = engine;
                }
                return engine;
            }
        }

        /// <summary>Closes every open store (their files stay); the next Open reads them again.</summary>
        public static void CloseAll()
        {
            lock (s_engines)
            {
                foreach (DataStoreEngine e in s_engines.Values)
                {
                    lock (e._lock)
                        e._db.Dispose();
                }
                s_engines.Clear();
            }
        }

        private DataStoreEngine(string path)
        {
            StorePath = path;
            DatabaseFile = Path.Combine(path, DatabaseFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(DatabaseFile));
            _db = new SqliteConnection("Data Source=" + DatabaseFile + ";Version=3;");
            _db.Open();
            Exec("PRAGMA synchronous=OFF");
            Exec("CREATE TABLE IF NOT EXISTS MDSItem (GUID TEXT PRIMARY KEY COLLATE NOCASE, SchemaType TEXT, Xml TEXT NOT NULL)");
            Exec("CREATE TABLE IF NOT EXISTS MDSInfo (Name TEXT PRIMARY KEY, Value TEXT)");
            EnsureTable("Link", new[] { "FromGUID", "ToGUID", "Relation", "LinkType", "LastModifiedDate" });
            Load();
            StoreGuid = ReadInfo("DataStoreGUID");
            if (StoreGuid == null)
            {
                StoreGuid = NewGuid();
                WriteInfo("DataStoreGUID", StoreGuid);
            }
        }

        private void Load()
        {
            _items.Clear();
            _list.Clear();
            _tables.Clear();
            _dataVersion = DataVersion();
            using (SqliteCommand cmd = new SqliteCommand("SELECT Xml FROM MDSItem ORDER BY rowid", _db))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    MItemClass item = new MItemClass();
                    item.LoadXML(r.GetString(0));
                    _items[item.GUID] = item;
                    _list.Add(item);
                }
            }
        }

        /// <summary>Changes when another connection to the file (another process) commits.</summary>
        private long DataVersion()
        {
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA data_version", _db, _tx))
                return Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
        }

        /// <summary>Reads the items again when another connection has committed since they were read.</summary>
        private void ReloadIfChanged()
        {
            if (_tx == null && DataVersion() != _dataVersion)
                Load();
        }

        public static string NewGuid() { return Guid.NewGuid().ToString("B"); }

        /// <summary>Properties in these namespaces are kept on the caller's items but never stored.</summary>
        public string[] NoStoreNamespaces
        {
            get { return (string[])_noStoreNamespaces.Clone(); }
            set { _noStoreNamespaces = value == null ? new string[0] : (string[])value.Clone(); }
        }

        /// <summary>Folder where content of a MIME type is kept ("" = every type).</summary>
        public void SetItemStoragePath(string mimeType, string path)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(mimeType) && string.IsNullOrEmpty(path))
                    _storagePaths.Clear();
                else
                    _storagePaths[mimeType ?? ""] = path;
            }
        }

        public string GetItemStoragePath(string mimeType)
        {
            lock (_lock)
            {
                string p;
                return _storagePaths.TryGetValue(mimeType ?? "", out p) || _storagePaths.TryGetValue("", out p) ? p : null;
            }
        }

        /// <summary>Records a client schema extension with the store.</summary>
        public void ExtendSchema(string schemaXml)
        {
            if (string.IsNullOrEmpty(schemaXml))
                return;
            lock (_lock)
            {
                string all = ReadInfo("Schemas") ?? "";
                if (all.IndexOf(schemaXml, StringComparison.Ordinal) < 0)
                    WriteInfo("Schemas", all + schemaXml);
            }
        }

        public void AddListener(IMEventListener listener)
        {
            lock (_listeners)
                _listeners.Add(listener);
        }

        public void RemoveListener(IMEventListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        // ----------------------------------------------------------------- writes

        /// <summary>
        /// Adds an item or every item of an enum (an item without GUID gets one in place) and
        /// returns the stored items, an item for an item and an enum for an enum. An item of a local
        /// file gets what the file tells (FileMetadata) where it has no value; with moveFiles or
        /// copyFiles the file is first moved or copied into the storage folder of its MIME type.
        /// </summary>
        public object Add(object itemOrEnum, bool moveFiles = false, bool copyFiles = false)
        {
            List<IMItem> events = new List<IMItem>();
            MEnumClass added = new MEnumClass();
            lock (_lock)
            {
                ReloadIfChanged();
                foreach (IMItem item in ItemsOf(itemOrEnum))
                {
                    if (string.IsNullOrEmpty(item.GUID))
                        item.GUID = NewGuid();
                    MItemClass stored = new MItemClass();
                    stored.GUID = item.GUID;
                    stored.SchemaType = item.SchemaType;
                    foreach (IMProperty p in item.Properties)
                    {
                        object v = Normalise(p.Value);
                        if (v != null && !IsNoStore(p.Namespace))
                            stored.Properties[p.Name, p.Namespace] = v;
                    }
                    string file = stored.Properties["URI", MdeNs] as string;
                    if (file != null && Path.IsPathRooted(file) && File.Exists(file))
                    {
                        if (moveFiles || copyFiles)
                            stored.Properties["URI", MdeNs] = file = KeepFile(file, stored.Properties["ItemType", MdeNs] as string, moveFiles);
                        MItemClass read = FileMetadata.Read(file);
                        if (stored.SchemaType == null)
                            stored.SchemaType = read.SchemaType;
                        foreach (IMProperty p in read.Properties)
                        {
                            if (!stored.Properties.KeyExists(p.Name, p.Namespace))
                                stored.Properties[p.Name, p.Namespace] = Normalise(p.Value);
                        }
                    }
                    DateTime now = DateTime.Now;
                    if (!stored.Properties.KeyExists("LastModifiedDate", MdeNs))
                        stored.Properties["LastModifiedDate", MdeNs] = now;
                    if (stored.SchemaType != "Link" && !stored.Properties.KeyExists("ImportDate", DatastoreNs))
                        stored.Properties["ImportDate", DatastoreNs] = now;
                    // An item of a content type without a file of its own (a text note) is dated when added.
                    if (stored.Properties.KeyExists("ItemType", MdeNs) && !stored.Properties.KeyExists("CreationDate", MdeNs))
                        stored.Properties["CreationDate", MdeNs] = now;
                    // An item of a local file tells whether the file is there (File.FileMissing).
                    string uri = stored.Properties["URI", MdeNs] as string;
                    if (uri != null && Path.IsPathRooted(uri) && !stored.Properties.KeyExists("FileMissing", DatastoreNs))
                        stored.Properties["FileMissing", DatastoreNs] = !File.Exists(uri);
                    MItemClass old;
                    if (_items.TryGetValue(stored.GUID, out old))
                        _list.Remove(old);
                    _items[stored.GUID] = stored;
                    _list.Add(stored);
                    Persist(stored, old);
                    events.Add(MakeEvent(EventItemAdded, stored.Clone()));
                    added.Add(stored.Clone(), Type.Missing);
                }
            }
            Raise(events);
            return itemOrEnum is IMItem ? added[0] : added;
        }

        /// <summary>
        /// Moves or copies a file into the storage folder of its MIME type (by default that of its
        /// extension) and returns where it is; without such a folder the file stays where it is.
        /// </summary>
        public string KeepFile(string file, string mimeType, bool move)
        {
            string folder = GetItemStoragePath(mimeType ?? FileMetadata.MimeOf(file));
            if (string.IsNullOrEmpty(folder) || string.Equals(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFullPath(folder)))
                return file;
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(file));
            for (int n = 2; File.Exists(target); n++)
                target = Path.Combine(folder, Path.GetFileNameWithoutExtension(file) + " (" + n + ")" + Path.GetExtension(file));
            if (move)
                File.Move(file, target);
            else
                File.Copy(file, target);
            return target;
        }

        /// <summary>Merges the properties of each given item into the stored item with its GUID.</summary>
        public object Update(object itemOrEnum, bool touchLastModified)
        {
            List<IMItem> events = new List<IMItem>();
            lock (_lock)
            {
                ReloadIfChanged();
                foreach (IMItem item in ItemsOf(itemOrEnum))
                {
                    MItemClass stored;
                    if (item.GUID == null || !_items.TryGetValue(item.GUID, out stored))
                        throw new InvalidOperationException("Update: no item with GUID " + item.GUID + " in the data store.");
                    MItemClass old = (MItemClass)stored.Clone();
                    MItemClass changes = new MItemClass();
                    changes.GUID = stored.GUID;
                    // An item keeps the schema type it was added with; a partial item may carry another.
                    changes.SchemaType = stored.SchemaType;
                    foreach (IMProperty p in item.Properties)
                    {
                        if (IsNoStore(p.Namespace))
                            continue;
                        object v = Normalise(p.Value);
                        object was = stored.Properties[p.Name, p.Namespace];
                        if (v == null)
                        {
                            if (was != null)
                                stored.Properties.Remove(p.Name, p.Namespace);
                        }
                        else if (!Equals(was, v))
                        {
                            stored.Properties[p.Name, p.Namespace] = v;
                            changes.Properties[p.Name, p.Namespace] = v;
                            if (p.Name == "URI" && was != null)
                                changes.Properties["OldURI", DatastoreNs] = was;
                        }
                    }
                    if (touchLastModified)
                        stored.Properties["LastModifiedDate", MdeNs] = DateTime.Now;
                    stored.Changed = false;
                    Persist(stored, old);
                    events.Add(MakeEvent(EventItemUpdated, changes));
                }
            }
            Raise(events);
            return itemOrEnum;
        }

        /// <summary>Deletes each given item (by GUID) and the links from or to it.</summary>
        public void Delete(object itemOrEnum)
        {
            List<IMItem> events = new List<IMItem>();
            lock (_lock)
            {
                ReloadIfChanged();
                List<string> guids = new List<string>();
                foreach (IMItem item in ItemsOf(itemOrEnum))
                    guids.Add(item.GUID);
                foreach (string guid in guids)
                {
                    MItemClass stored;
                    if (guid == null || !_items.TryGetValue(guid, out stored))
                        continue;
                    Remove(stored, events);
                    if (stored.SchemaType == "Link")
                        continue;
                    foreach (MItemClass link in _list.ToArray())
                    {
                        if (link.SchemaType == "Link" && (SameGuid(link.Properties["FromGUID", MdeNs], guid) || SameGuid(link.Properties["ToGUID", MdeNs], guid)))
                            Remove(link, events);
                    }
                }
            }
            Raise(events);
        }

        private void Remove(MItemClass stored, List<IMItem> events)
        {
            _items.Remove(stored.GUID);
            _list.Remove(stored);
            Persist(null, stored);
            events.Add(MakeEvent(EventItemDeleted, stored.Clone()));
        }

        // ----------------------------------------------------------------- reads

        /// <summary>
        /// Runs a query: fields is a schema type or a field list (T.F, COUNT(T.F), DISTINCT ...),
        /// where a condition, order a GROUP BY / ORDER BY / LIMIT / OFFSET clause.
        /// </summary>
        public MEnum Get(string fields, object where, object order)
        {
            Query q = Query.Parse(fields, AsText(where), AsText(order));
            lock (_lock)
            {
                ReloadIfChanged();
                return q.Run(_list, _items);
            }
        }

        public int GetCount(string fields, object where)
        {
            return Get(fields, where, null).Count;
        }

        /// <summary>Escapes a value for use inside a double-quoted query string.</summary>
        public static string QueryStringEscape(string s)
        {
            return s == null ? null : s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        // ----------------------------------------------------------------- transactions

        public void BeginTransaction()
        {
            lock (_lock)
            {
                if (_tx == null)
                    _tx = _db.BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            lock (_lock)
            {
                if (_tx != null)
                {
                    _tx.Commit();
                    _tx = null;
                }
            }
        }

        /// <summary>Rolls back the file and reloads the items from it.</summary>
        public void AbortTransaction()
        {
            lock (_lock)
            {
                if (_tx == null)
                    return;
                _tx.Rollback();
                _tx = null;
                Load();
            }
        }

        public bool IsInTransaction
        {
            get { lock (_lock) return _tx != null; }
        }

        // ----------------------------------------------------------------- helpers

        private static string AsText(object o)
        {
            if (o == null || o == Type.Missing || o is DBNull)
                return "";
            if (o is string)
                return (string)o;
            return Convert.ToInt64(o, CultureInfo.InvariantCulture) == 0 ? "" : Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<IMItem> ItemsOf(object itemOrEnum)
        {
            IMItem item = itemOrEnum as IMItem;
            if (item != null)
                return new[] { item };
            IMEnum en = itemOrEnum as IMEnum;
            if (en == null)
                throw new ArgumentException("Expected an item or an enum of items.", "piItemOrEnum");
            List<IMItem> list = new List<IMItem>();
            foreach (object o in en)
            {
                if (o is IMItem)
                    list.Add((IMItem)o);
            }
            return list;
        }

        /// <summary>The configured no-store namespaces and the store's own computed one (#internal).</summary>
        private bool IsNoStore(string ns)
        {
            return Array.IndexOf(_noStoreNamespaces, ns) >= 0 || ns == DatastoreNs + "#internal";
        }

        /// <summary>Integers and enums are stored as Int64, other floats as double.</summary>
        internal static object Normalise(object v)
        {
            if (v == null || v is DBNull)
                return null;
            if (v is Enum || v is int || v is short || v is byte || v is sbyte || v is ushort || v is uint || v is ulong)
                return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is float || v is decimal)
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return v;
        }

        internal static bool SameGuid(object a, object b)
        {
            return a != null && b != null && string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private static IMItem MakeEvent(int type, IMItem item)
        {
            MItemClass e = new MItemClass();
            e.SchemaType = "Event";
            e.Properties[EventTypeProperty, EventNs] = type;
            e.Properties[EventItemProperty, EventNs] = item;
            return e;
        }

        private void Raise(List<IMItem> events)
        {
            IMEventListener[] listeners;
            lock (_listeners)
                listeners = _listeners.ToArray();
            foreach (IMItem e in events)
                foreach (IMEventListener l in listeners)
                    l.OnEvent(e);
        }

        // ----------------------------------------------------------------- SQLite

        private void Exec(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, _db, _tx))
                cmd.ExecuteNonQuery();
        }

        private string ReadInfo(string name)
        {
            using (SqliteCommand cmd = new SqliteCommand("SELECT Value FROM MDSInfo WHERE Name = @n", _db, _tx))
            {
                cmd.Parameters.AddWithValue("@n", name);
                object o = cmd.ExecuteScalar();
                return o == null || o is DBNull ? null : (string)o;
            }
        }

        private void WriteInfo(string name, string value)
        {
            using (SqliteCommand cmd = new SqliteCommand("INSERT OR REPLACE INTO MDSInfo (Name, Value) VALUES (@n, @v)", _db, _tx))
            {
                cmd.Parameters.AddWithValue("@n", name);
                cmd.Parameters.AddWithValue("@v", value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Writes (or, with item null, deletes) an item in MDSItem and its schema type's table.</summary>
        private void Persist(MItemClass item, MItemClass old)
        {
            if (old != null)
            {
                using (SqliteCommand cmd = new SqliteCommand("DELETE FROM MDSItem WHERE GUID = @g", _db, _tx))
                {
                    cmd.Parameters.AddWithValue("@g", old.GUID);
                    cmd.ExecuteNonQuery();
                }
                if (IsName(old.SchemaType) && _tables.ContainsKey(old.SchemaType))
                {
                    using (SqliteCommand cmd = new SqliteCommand("DELETE FROM [" + old.SchemaType + "] WHERE GUID = @g", _db, _tx))
                    {
                        cmd.Parameters.AddWithValue("@g", old.GUID);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            if (item == null)
                return;
            using (SqliteCommand cmd = new SqliteCommand("INSERT INTO MDSItem (GUID, SchemaType, Xml) VALUES (@g, @t, @x)", _db, _tx))
            {
                cmd.Parameters.AddWithValue("@g", item.GUID);
                cmd.Parameters.AddWithValue("@t", item.SchemaType);
                cmd.Parameters.AddWithValue("@x", item.ToString(0));
                cmd.ExecuteNonQuery();
            }
            if (!IsName(item.SchemaType))
                return;
            List<string> cols = new List<string>();
            List<object> vals = new List<object>();
            foreach (IMProperty p in item.Properties)
            {
                object v = p.Value;
                if (!IsName(p.Name) || p.Name == "GUID" || cols.Contains(p.Name))
                    continue;
                if (v is DateTime)
                    v = ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                else if (v is bool)
                    v = (bool)v ? 1L : 0L;
                else if (!(v is string || v is long || v is double))
                    continue;
                cols.Add(p.Name);
                vals.Add(v);
            }
            EnsureTable(item.SchemaType, cols);
            StringBuilder sql = new StringBuilder("INSERT OR REPLACE INTO [" + item.SchemaType + "] (GUID");
            foreach (string c in cols)
                sql.Append(", [").Append(c).Append(']');
            sql.Append(") VALUES (@p0");
            for (int i = 0; i < cols.Count; i++)
                sql.Append(", @p").Append(i + 1);
            sql.Append(')');
            using (SqliteCommand cmd = new SqliteCommand(sql.ToString(), _db, _tx))
            {
                cmd.Parameters.AddWithValue("@p0", item.GUID);
                for (int i = 0; i < vals.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + (i + 1), vals[i]);
                cmd.ExecuteNonQuery();
            }
        }

        private void EnsureTable(string table, IEnumerable<string> columns)
        {
            HashSet<string> known;
            if (!_tables.TryGetValue(table, out known))
            {
                Exec("CREATE TABLE IF NOT EXISTS [" + table + "] (GUID TEXT PRIMARY KEY COLLATE NOCASE)");
                known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SqliteCommand cmd = new SqliteCommand("PRAGMA table_info([" + table + "])", _db, _tx))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        known.Add(r.GetString(1));
                }
                _tables[table] = known;
            }
            foreach (string c in columns)
            {
                if (known.Add(c))
                    Exec("ALTER TABLE [" + table + "] ADD COLUMN [" + c + "]");
            }
        }

        private static bool IsName(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            foreach (char c in s)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return false;
            }
            return true;
        }
    }
}
