/*
 * Holds the string and number constants that the store classes and their callers share: folder and
 * lock names, collation names, the property names put on events, items and watch folders, and the
 * event namespaces. Being const, each value is compiled into every assembly that uses it, so a
 * change here reaches a caller only when that caller is rebuilt. The C_ names near the end give
 * other names to some of these values.
 */
namespace Nokia.MPlatform.MDataStore
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Abstract and made only of const members, so it is never instantiated and only groups the
    /// names.
    /// </summary>
    [Guid("DE71B77C-CE69-49D9-B981-68AEE211A3B2")]
    public abstract class MDataStoreConstants
    {
        [MarshalAs(UnmanagedType.BStr)]
        public const string APPDATA_SUBFOLDER = "Nokia";
        /// <summary>
        /// Config.Version returns this number unchanged.
        /// </summary>
        public const int CURRENT_DATASTORE_DBVERSION = 14;
        /// <summary>
        /// Config.DefaultCollate returns this name. The two LocaleAware names are the other
        /// collations, and Tools.FindFileItems writes LocaleAware_NoCase into its query text
        /// directly, not through this class.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_COLLATIONSEQUENCE_BINARY = "BINARY";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_COLLATIONSEQUENCE_LocaleAware_Case = "LocaleAware_Case";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_COLLATIONSEQUENCE_LocaleAware_NoCase = "LocaleAware_NoCase";
        /// <summary>
        /// EventRelay looks up EVENT_PROPERTY_EVENTTYPE in this namespace on every store event;
        /// C_EVENT_NAMESPACE_URI below holds the same value.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_EVENT_NS = "http://www.nokia.com/Me2e/ns/datastore#event";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_FOLDER = "Nokia Data Store";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_GLOBAL_LOCK_NAME = "MDataStore";
        /// <summary>
        /// %s is a C-style placeholder, not a .NET format item, so string.Format leaves it as
        /// written and a caller must replace it itself.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_LOCAL_LOCK_NAME = "MDataStore_%s";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_PROPERTY_ITEMASPECTS = "DSItemAspects";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_PROPERTY_OLD_URI = "OldURI";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_PROPERTY_SCHEMATYPES = "SchemaTypes";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_SUBFOLDER_FILES = "Files";
        /// <summary>
        /// Written in hex; 0x7530 is 30000 in decimal.
        /// </summary>
        public const int DATASTORE_TRANSACTION_TIMEOUT = 0x7530;
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETED_DATASTORE_FOLDER_NAME = "Deleted";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_CLIENTCOOKIE = "ClientCookie";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_CLIENTCOUNT = "ClientCount";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_DATASTOREGUID = "DataStoreGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_DATASTOREPATH = "DataStorePath";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_DONE = "Done";
        /// <summary>
        /// The property whose value EventRelay converts to EMEventType before handlers see it.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_EVENTTYPE = "DataStoreEventType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_ITEM = "Item";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_PROCESSID = "ProcessID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string EVENT_PROPERTY_TOTAL = "Total";
        [MarshalAs(UnmanagedType.BStr)]
        public const string WATCHFOLDER_PROPERTY_FILTER = "Filter";
        [MarshalAs(UnmanagedType.BStr)]
        public const string WATCHFOLDER_PROPERTY_FOLDER = "Folder";
        [MarshalAs(UnmanagedType.BStr)]
        public const string WATCHFOLDER_PROPERTY_OWNER = "Owner";
        [MarshalAs(UnmanagedType.BStr)]
        public const string WATCHFOLDER_PROPERTY_SUBFOLDERS = "Subfolders";
        /// <summary>
        /// Names under which the callers (027 BrowseRDS) read the same namespaces and keys.
        /// </summary>
        public const string C_DATASTORE_NAMESPACE_URI = "http://www.nokia.com/Me2e/ns/datastore";
        /// <summary>
        /// These are aliases of the constants above, so each pair always holds the same text.
        /// C_PROPERTY_RDS_ITEM repeats the literal "Item" instead of aliasing, so it would not
        /// follow a change to EVENT_PROPERTY_ITEM.
        /// </summary>
        public const string C_EVENT_NAMESPACE_URI = DATASTORE_EVENT_NS;
        public const string C_RDS_EVENT_NAMESPACE_URI = "http://www.nokia.com/Me2e/ns/rds#event";
        public const string C_MOBILE_DEVICE_NAMESPACE_URI = "http://sw.nokia.com/MdE";
        public const string C_NOKIA_PHOTOS_NAMESPACE_URI = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        public const string C_PROPERTY_DATASTORE_EVENT_TYPE = EVENT_PROPERTY_EVENTTYPE;
        public const string C_PROPERTY_ITEM = EVENT_PROPERTY_ITEM;
        public const string C_PROPERTY_RDS_EVENT_TYPE = "RemoteDataStoreEventType";
        public const string C_PROPERTY_RDS_ITEM = "Item";
        public const string C_PROPERTY_FILE_MISSING = "FileMissing";
        public const string C_PROPERTY_ITEMTYPE = "ItemType";
        public const string C_PROPERTY_URI = "URI";
        /// <summary>
        /// GUID of the phone's picture-message album, which the album lists leave out.
        /// </summary>
        public const string C_PICTURE_MESSAGE_GUID = "{5d3b8e6a-2f4c-4c1e-9a57-0c8e2b7f41d3}";
    }
}
