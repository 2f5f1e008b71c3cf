/*
 * Shared string keys for transfer configuration, events, items, progress and transfer types, each
 * group introduced by its own namespace constant. These are compile-time constants, so their
 * values are copied into every assembly that uses them, and changing one means rebuilding those
 * assemblies. The MarshalAs attribute on each constant asks for BSTR marshalling.
 */
namespace Nokia.MPlatform.MTransfer
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Abstract with only constants, so it is never instantiated and serves only as a holder for
    /// names.
    /// </summary>
    [Guid("E108C55C-9876-4EF0-8E56-1289F14F4EB9")]
    public abstract class MTransferConstants
    {
        /// <summary>
        /// Begins the configuration group; the TRANSFER_CONFIG_PROPERTY_* names below share this
        /// group's prefix.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_NS = "http://www.nokia.com/Me2e/ns/transfer#config";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_ACCEPTEDTYPES = "AcceptedTypes";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_BINARIESURL = "BinariesURL";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_CLIENTID = "ClientID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_CLIENTMAJORVERSION = "ClientMajorVersion";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_CLIENTMINORVERSION = "ClientMinorVersion";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_CLIENTNAME = "ClientName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_CLIENTREVISION = "ClientRevision";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_CONNECTIONTYPE = "ConnectionType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_DRMCERTIFICATE = "DRMCertificate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_DRMPRIVATEKEY = "DRMPrivateKey";
        /// <summary>
        /// Has the same value as TRANSFER_EVENT_PROPERTY_ERRORXML, so the same key string appears
        /// in both configuration and event data.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_ERRORXML = "ErrorXML";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_FIRMWAREVERSION = "FirmwareVersion";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_FREEMEMORY = "FreeMemory";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_LOCATION = "Location";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_MANUFACTURER = "Manufacturer";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_MCTYPE = "MCType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_MODEL = "Model";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_NAME = "Name";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_NUMBEROFSTORAGES = "NumberOfStorages";
        /// <summary>
        /// This value, like the url and username keys, is lower case while most keys here are
        /// capitalised. Matching on these strings may be case-sensitive, so use the constant
        /// instead of retyping it.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_PASSWORD = "password";
        /// <summary>
        /// Shares the value "PnPID" with TRANSFER_EVENT_PROPERTY_PLUGANDPLAYID.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_PLUGANDPLAYID = "PnPID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_PRODUCTCODE = "ProductCode";
        /// <summary>
        /// Shares its value with TRANSFER_EVENT_PROPERTY_SERIALNUMBER.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_SERIALNUMBER = "SerialNumber";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_STORAGEID = "StorageID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_STORAGENAME = "StorageName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_STORAGES = "Storages";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_SWVERSION = "SoftwareVersion";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_TARGETSTORAGEID = "TargetStorageID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_TOTALMEMORY = "TotalMemory";
        /// <summary>
        /// This key and TRANSFER_CONFIG_PROPERTY_TRANSFERENUMCLSID are separate keys with different
        /// values, so keep them apart.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_TRANSFERCLSID = "TransferCLSID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_TRANSFERENUMCLSID = "TransferEnumCLSID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_TRANSFERTYPE = "TransferType";
        /// <summary>
        /// The configuration key is "UID", while the matching event key
        /// TRANSFER_EVENT_PROPERTY_TRANSFERUID is "TransferUID". The two groups do not use the same
        /// string for this value.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_TRANSFERUID = "UID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_URL = "url";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_CONFIG_PROPERTY_USERNAME = "username";
        /// <summary>
        /// Begins the event group. Several of its keys reuse configuration strings, so a key's
        /// meaning depends on which group it is read in.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_NS = "http://www.nokia.com/Me2e/ns/transfer#event";
        /// <summary>
        /// This is the property that MTransferFactoryClass's documentation names for the device
        /// events that enumerators raise.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_DEVICE = "DeviceEvent";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_ERRORXML = "ErrorXML";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_EVENTTYPE = "EventType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_ITEM = "Item";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_ITEMSTATUS = "ItemStatus";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_METHOD = "Method";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_PLUGANDPLAYID = "PnPID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_SERIALNUMBER = "SerialNumber";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_TRANSFERMEDIA = "TransferMedia";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_TRANSFERNAME = "TransferName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_EVENT_PROPERTY_TRANSFERUID = "TransferUID";
        /// <summary>
        /// Begins the item group for per-item keys.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_NS = "http://www.nokia.com/Me2e/ns/transfer#item";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_DELETE = "Delete";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_DELETEMODE = "DeleteMode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_ENUMOPERAND = "EnumOperand";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_REMOTEID = "RemoteID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_REMOTELINKID = "RemoteLinkID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_REMOTELINKFROMID = "RemoteLinkFromID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_REMOTELINKTOID = "RemoteLinkToID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_STORAGEFOLDERPATH = "StorageFolderPath";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_STORAGEPATH = "StoragePath";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_ITEM_PROPERTY_THUMBNAILONLY = "ThumbnailOnly";
        /// <summary>
        /// The progress keys come in pairs: Done with Total, DoneItem with TotalItem, and
        /// DoneItemCount with TotalItemCount. There is no namespace constant for this group.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_PROGRESS_PROPERTY_DONE = "Done";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_PROGRESS_PROPERTY_DONEITEM = "DoneItem";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_PROGRESS_PROPERTY_DONEITEMCOUNT = "DoneItemCount";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_PROGRESS_PROPERTY_TOTAL = "Total";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_PROGRESS_PROPERTY_TOTALITEM = "TotalItem";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_PROGRESS_PROPERTY_TOTALITEMCOUNT = "TotalItemCount";
        /// <summary>
        /// The transfer type values below are all lower-case words, unlike the capitalised property
        /// keys.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_TYPE_LIFEBLOG = "lifeblog";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_TYPE_PUBLISH = "publish";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_TYPE_STORAGE = "storage";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFER_TYPE_SYNC = "sync";
        /// <summary>
        /// Used for events raised by the factory rather than by single transfers. It has one
        /// property key, "Type".
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFERFACTORY_EVENT_NS = "http://www.nokia.com/Me2e/ns/transferfactory#event";
        [MarshalAs(UnmanagedType.BStr)]
        public const string TRANSFERFACTORY_EVENT_PROPERTY_TYPE = "Type";
    }
}
