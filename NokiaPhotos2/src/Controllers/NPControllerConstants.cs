namespace Nokia.NokiaPhotos.Controllers
{
    using Nokia.MPlatform.MDataStore;
    using Nokia.NokiaPhotos.NPSearchLib;

    /// <summary>
    /// Names the content controller uses for the program's own item properties.
    /// </summary>
    public static class AppConstants
    {
        public const string NPNamespaceURI = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        public const string NPNamespaceURI_NoStore = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore";
        public const string NPGeoNamespaceURI = "http://www.w3.org/2003/01/geo/wgs84_pos#";
        public const string NPDataStoreNamespaceURI = "http://www.nokia.com/Me2e/ns/datastore";
        /// <summary>The no-store property that tells what happened to an item in a queued event.</summary>
        public const string NPEventType = "EventType";
        public const string IsFavorite = "Favorite";
        public const string Rotation = "AntiClockwiseRotationSteps";
        public const string Timezone = "Timezone";

        public enum ENPEventTypes
        {
            Created = 1,
            Deleted = 2,
            Modified = 3
        }

        public enum ENPDataStoreAlbumType
        {
            USERFAVORITES = EMAlbumType.EMAlbumType_SystemFavourite
        }
    }

    /// <summary>
    /// The data store's own names: its item namespace and the properties of its change events.
    /// </summary>
    public static class DataStoreConstants
    {
        public const string NativeDS = "http://sw.nokia.com/MdE";
        public const string ItemType = "ItemType";
        public const string DataMgrEventNsUri = MDataStoreConstants.DATASTORE_EVENT_NS;
        public const string DataMgrEvent = MDataStoreConstants.EVENT_PROPERTY_EVENTTYPE;
        public const string DataMgrEventItem = MDataStoreConstants.EVENT_PROPERTY_ITEM;
        public const string DataMgrEventItemXml = "ItemXML";
    }

    /// <summary>
    /// Platform namespaces and item types.
    /// </summary>
    public static class MPlatformConstants
    {
        public const string MdENamespace = "http://sw.nokia.com/MdE";

        public static class NokiaPhotosNamespaces
        {
            public const string NOSTORE = AppConstants.NPNamespaceURI_NoStore;
        }

        public static class ContentTypes
        {
            public const string TAG = NPStringConstants.ContentTagMimeType;
            public const string LOCATIONTAG = NPStringConstants.LocationTagMimeType;
        }

        public static class TransferEventNamespaces
        {
            /// <summary>Per-item events of the transfer services (EventType, Done, ErrorXML).</summary>
            public const string OLDWRAPPEREVENTS = "http://www.nokia.com/Me2e/ns/transfer#event";
        }
    }

    /// <summary>
    /// Item type names and the search index's keyword types.
    /// </summary>
    public static class NPContentTypeConstants
    {
        public const ENPKeywordType NP_TAGTYPE_CALENDARENTRY = ENPKeywordType.CalendarData;
        public const ENPKeywordType NP_TAGTYPE_CONTACT = ENPKeywordType.ContactContent;
        public const ENPKeywordType NP_TAGTYPE_IMAGE = ENPKeywordType.ImageContent;
        public const ENPKeywordType NP_TAGTYPE_VIDEO = ENPKeywordType.VideoContent;
        public const ENPKeywordType NP_TAGTYPE_AUDIO = ENPKeywordType.AudioContent;
        public const ENPKeywordType NP_TAGTYPE_SAVEDMUSICLIST = ENPKeywordType.FileContent;
        public const ENPKeywordType NP_TAGTYPE_MESSAGE = ENPKeywordType.MessageContent;

        public static class ENPTypes
        {
            public const string Item = "Item";
            public const string Link = "Link";
        }

        public static class EItemProperties
        {
            public const string GUID = "GUID";
        }

        public static class ELinkProperties
        {
            public const string ToGUID = "ToGUID";
        }
    }

    public static class NPPropertyNames
    {
        public const string PR_MD_URI = "URI";
        public const string PR_MD_FILEMISSING = "FileMissing";
        public const string PR_MD_FROMGUID = "FromGUID";
        public const string PR_MD_TOGUID = "ToGUID";
        public const string PR_MD_RELATION = "Relation";
        public const string PR_MD_LINKTYPE = "LinkType";
    }

    public static class ItemTypeConstants
    {
        public const string ITEM = "Item";
        public const string LINK = "Link";
    }

    /// <summary>
    /// Item types of the two kinds of tags.
    /// </summary>
    public static class NPStringConstants
    {
        public const string ContentTagMimeType = "application/vnd.nokia.mde.tag";
        public const string LocationTagMimeType = "application/vnd.nokia.nokiaphotos.locationtag";
    }

    /// <summary>
    /// Property names of device items.
    /// </summary>
    public static class NPDataConstants
    {
        public const string C_PROPERTY_FAVORITE = "Favorite";
        public const string C_PROPERTY_ALBUM_TYPE = "Type";
    }
}

namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    /// <summary>
    /// Schema types of the remote data store.
    /// </summary>
    public static class ContentType
    {
        public const string ITEM = "Item";
        public const string LINK = "Link";
    }
}
