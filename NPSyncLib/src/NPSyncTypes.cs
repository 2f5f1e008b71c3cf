using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// A phone as the sync managers see it: a device with a sync set and its own settings.
    /// </summary>
    public interface INPSyncDevice : INPDevice, INPSynchronize, INPDeviceSettings
    {
    }

    /// <summary>
    /// A phone whose files are reached through a storage transfer.
    /// </summary>
    public interface INPFileStorage : INPStorage, INPDevice
    {
    }

    /// <summary>
    /// Keys and namespaces of the sync event items, and the item namespaces the sync code reads.
    /// </summary>
    public static class NPConstants
    {
        public const string NPSYNC_SCHEMA_INTERNALURI = NPSyncConstants.NP_SYNCH_EVENT_NS;
        public const string NPSYNC_SCHEMA_LOCAL = "http://sw.nokia.com/MdE";
        public const string MDATASTORE_EXTERNAL_PROP_TITLE = "Title";

        // Item fields and namespaces the photo program's controllers read through this class.
        public const string NS_MdE = "http://sw.nokia.com/MdE";
        public const string UPnP_item_namespace = NS_MdE;
        public const string NokiaPhotosSchemaUri = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        public const string UPnP_nokia_photos_namespace = NokiaPhotosSchemaUri;
        public const string PropName_Title = "Title";
        public const string PropName_ItemType = "ItemType";
        public const string NPItemPropertyGuid = "Item.GUID";
        public const string NPItemPropertyTitle = "Item.Title";
        public const string NPProperties_FileFolderPath = "File.FolderPath";
        public const string NPProperties_PlainFileFolderPath = "FolderPath";

        public static class ENPItemSchema
        {
            public const string Item = "Item";
            public const string MediaItem = "MediaItem";
        }

        public const string SYNC_EVENT_PARAMETER_PROGRESSPERCENT = NPSyncConstants.NP_SYNCH_EVENT_PARAM_PROGRESSPERCENT;
        public const string SYNC_EVENT_PARAMETER_ITEM = NPSyncConstants.NP_SYNCH_EVENT_PARAM_ITEM;
        public const string SYNC_EVENT_PARAMETER_ITEMS = NPSyncConstants.NP_SYNCH_EVENT_PARAM_ITEMS;
        public const string SYNC_EVENT_PARAMETER_SYNCRESULT = NPSyncConstants.NP_SYNCH_EVENT_PARAM_SYNCRESULT;
        public const string SYNC_EVENT_PARAMETER_STATUS = NPSyncConstants.NP_SYNCH_EVENT_PARAM_STATUS;
        public const string SYNC_EVENT_PARAMETER_DEVICE = NPSyncConstants.NP_SYNCH_EVENT_PARAM_DEVICE;
        public const string SYNC_EVENT_PARAMETER_IGNOREREASON = NPSyncConstants.NP_SYNCH_EVENT_PARAM_IGNOREREASON;

        public static class ItemProperty
        {
            /// <summary>Namespace of the transcode service's events and item flags.</summary>
            public const string NP_TRANSCODE_NAMESPACE = Nokia.MPlatform.MTranscoder.MTranscodeConstants.TRANSCODE_NS;
            /// <summary>Namespace of the TranscodingJobID the sync service puts on queued items.</summary>
            public const string TRANSCODING_NAMESPACE = Nokia.MPlatform.MSynchronizationService.MSyncConstants.SYNC_NS;
        }
    }

    /// <summary>
    /// Property names and namespaces of the MPlatform sync service's events and items.
    /// </summary>
    internal static class ConstantsMC
    {
        public const string NP_NS_MPLATFORM_SYNC_EVENT = Nokia.MPlatform.MSynchronizationService.MSyncConstants.SYNC_EVENT_NS;
        public const string NP_PROPERTY_ITEM = "Item";
        public const string NP_PROPERTY_TYPE = "Type";
        public const string NP_NS_MPLATFORM = "http://sw.nokia.com/MdE";
        public const string NP_PROPERTY_ITEM_TYPE = "ItemType";
        public const string NP_PROPERTY_FROMGUID = "FromGUID";
        public const string NP_PROPERTY_TOGUID = "ToGUID";
        public const string NP_MIME_ALBUM = "application/vnd.nokia.mde.album";
        public const string NP_MIME_MMS = "application/vnd.nokia.mde.mms";
        public const string NP_MIME_SMS = "application/vnd.nokia.mde.sms";
        public const string NP_MIME_VMG = "application/vnd.nokia.nokiaphotos.vmg";
        public const string NP_PROPERTY_ACCEPTED_TYPES = Nokia.MPlatform.MTransfer.MTransferConstants.TRANSFER_CONFIG_PROPERTY_ACCEPTEDTYPES;
        public const string NP_NS_MPLATFORM_TRANSFER_CONFIG = Nokia.MPlatform.MTransfer.MTransferConstants.TRANSFER_CONFIG_NS;
        public const string NP_EXTENSION_NAMESPACE_MRDS = Nokia.MPlatform.MRemoteDataStore.MRemoteDataStoreConstants.REMOTE_DATASTORE_NS;
    }

    /// <summary>
    /// The event types as plain ints, for switches over Convert.ToInt32(type).
    /// </summary>
    public static class NPSynchronizationEventType
    {
        public const int ProgressChanged = (int)ENPSynchronizationEventType.SynchronizationProgress;
        public const int Completed = (int)ENPSynchronizationEventType.SynchronizationFinished;
        public const int SyncEvent = (int)ENPSynchronizationEventType.ItemEvent;
    }

    /// <summary>
    /// The item event types (ENPSynchronizationItemEventType) as plain ints.
    /// </summary>
    public static class NPSynchronizationMessageType
    {
        public const int ItemAdded = (int)ENPSynchronizationItemEventType.ItemAdded;
        public const int ItemUpdated = (int)ENPSynchronizationItemEventType.ItemUpdated;
        public const int InformSkipped = (int)ENPSynchronizationItemEventType.ItemIgnored;
        public const int ItemDeleted = (int)ENPSynchronizationItemEventType.ItemDeleted;
        public const int InformFailure = (int)ENPSynchronizationItemEventType.ItemError;
    }

    /// <summary>
    /// The state of one sync run: the device, the direction, the current item and what went where.
    /// </summary>
    internal class NPSyncParams
    {
        public INPSyncDevice syncDev;
        public ENPSynchronizationDirection currentSyncDirection;
        public IMItem CurrentItem;
        public IMEnum AddedToPC = new MEnumClass();
        public IMEnum AddedToMC = new MEnumClass();
        public IMEnum UpdatedToPC = new MEnumClass();
        public IMEnum UpdatedToMC = new MEnumClass();
        public IMEnum DeletedFromPC = new MEnumClass();
        public IMEnum DeletedFromMC = new MEnumClass();
        public IMEnum FailedToPC = new MEnumClass();
        public IMEnum FailedToMC = new MEnumClass();
        public IMEnum IgnoredFromPC = new MEnumClass();
        public IMEnum IgnoredFromMC = new MEnumClass();
    }

    /// <summary>
    /// Builds the event items the sync managers pass to their listeners. Values go under the
    /// no-store namespace so the datastore never keeps them.
    /// </summary>
    internal static class NPSyncHelper
    {
        public static IMItem CreateEventItem(string key, object value)
        {
            IMItem item = new MItemClass();
            AddProp(item, key, value);
            return item;
        }

        public static void AddProp(IMItem item, string key, object value)
        {
            item.Properties[key, NPSyncConstants.NP_SYNCH_EVENT_NS] = value;
        }

        public static IMItem CreateProgressParam(INPSyncDevice device, ENPSynchronizationDirection direction, IMItem current)
        {
            IMItem item = CreateEventItem(NPSyncConstants.NP_SYNCH_EVENT_PARAM_DEVICE, device);
            AddProp(item, NPSyncConstants.NP_SYNCH_EVENT_PARAM_SYNCDIRECTION, direction);
            AddProp(item, NPSyncConstants.NP_SYNCH_EVENT_PARAM_ITEM, current);
            return item;
        }

        public static IMItem CreateProgressParam(INPSyncDevice device, ENPSynchronizationDirection direction, IMItem current, int percent, double done, double total)
        {
            IMItem item = CreateProgressParam(device, direction, current);
            AddProp(item, NPSyncConstants.NP_SYNCH_EVENT_PARAM_PROGRESSPERCENT, percent);
            AddProp(item, NPSyncConstants.NP_SYNCH_EVENT_PARAM_DONE, done);
            AddProp(item, NPSyncConstants.NP_SYNCH_EVENT_PARAM_TOTAL, total);
            return item;
        }
    }
}
