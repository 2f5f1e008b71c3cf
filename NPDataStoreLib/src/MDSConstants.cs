/*
 * Holds the fixed names the data store layer is addressed by: link, location tag and sync album
 * enums, then schema object names, each followed by its property names and often its items' MIME
 * type, plus namespaces, folders, sentinels and event codes. Every member except
 * LB_INVALID_DATETIME is a compile-time constant, so callers in other assemblies keep copies of
 * the values and must be rebuilt when one changes. Several strings recur under different names, so
 * a property name identifies a property only together with its schema.
 */
using System;

namespace Nokia.NokiaPhotos.DataStoreLib
{
    /// <summary>
    /// It has no instance fields, so an instance carries nothing and members are reached through
    /// the type name.
    /// </summary>
    public struct MDSConstants
    {
        public enum ENPDatastoreLinkTypes
        {
            /// <summary>
            /// Values run Normal 0, Dependent 1, NPCDSLTExtended 2, ListAlternativeItem 3; the
            /// aliases below take explicit values and leave this numbering alone.
            /// </summary>
            Normal = 0,
            Dependent,
            /// <summary>
            /// Copied with its item by the duplication; must differ from Normal.
            /// </summary>
            NPCDSLTExtended,
            /// <summary>
            /// Links an item to an alternative of it (e.g. its transcoded copy).
            /// </summary>
            ListAlternativeItem,
            // Names the callers use for ordinary links.
            kENPDatastoreLinkTypeWeak = Normal,
            /// <summary>
            /// All three aliases equal 0, so they compare equal to Normal, a switch may hold only
            /// one case label for that value, and ToString gives one name for all four.
            /// </summary>
            ELinkTypeCollection = Normal,
            /// <summary>
            /// A new member added after this line without an initializer would take 0 + 1 = 1 and
            /// collide with Dependent.
            /// </summary>
            GeoDataLink = Normal
        }
        
        public enum ENPLocationTagTypes
        {
            /// <summary>
            /// Numbering starts at 1, so default(ENPLocationTagTypes), which is 0, names no member;
            /// values run Normal 1, AutoLocation 2, kENPLocationTagType_Other 3.
            /// </summary>
            Normal = 1,
            AutoLocation,
            /// <summary>
            /// Location tags converted from the legacy store: home (a "where" keyword) and other.
            /// </summary>
            kENPLocationTagType_Other,
            /// <summary>
            /// Home is not a value of its own: it equals Normal (1), so a stored home tag cannot be
            /// told from a Normal one by its value.
            /// </summary>
            kENPLocationTagType_Home = Normal
        }

        public enum ENPSynchAlbumTypes
        {
            /// <summary>
            /// Also starts at 1 (SynchronizationAlbum 1, MCFavoriteAlbum 2), so a zero-initialised
            /// field holds no named album type.
            /// </summary>
            SynchronizationAlbum = 1,
            MCFavoriteAlbum
        }

        /// <summary>
        /// GUIDs as braced strings: compared with ==, a form in different case or without braces
        /// does not match, whereas NPCTHelper.GetMimeTypes parses GUIDs and accepts any notation.
        /// </summary>
        public const string NP_FAVOURITES_GUID = "{11414624-BEA4-48a8-B77A-A804B18736F3}";
        public const string NP_LATEST_IMAGES_AND_VIDEOS_GUID = "{110CBE99-AC70-475c-A589-13A123F2AEE9}";

        /// <summary>
        /// Each block gives a schema object name first and then the property names of that object.
        /// </summary>
        public const string M_ITEM = "Item";
        public const string M_ITEM_TITLE = "Title";
        public const string M_ITEM_DONOTEXPORT = "DoNotExport";
        public const string M_ITEM_CREATIONDATE = "CreationDate";
        public const string M_ITEM_IMPORTDATE = "ImportDate";
        public const string M_ITEM_LASTMODIFIEDDATE = "LastModifiedDate";
        public const string M_ITEM_URI = "URI";
        public const string M_ITEM_GUID = "GUID";
        public const string M_ITEM_SIZE = "Size";
        /// <summary>
        /// NPCTHelper reads ItemType under the M_MDE_NS namespace and maps its MIME type value to a
        /// schema type.
        /// </summary>
        public const string M_ITEM_ITEMTYPE = "ItemType";
        public const string M_ITEM_ORIGIN = "Origin";

        /// <summary>
        /// "Link" is also the schema type NPCTHelper.IsLink tests for; GUID and LastModifiedDate
        /// repeat the Item property names.
        /// </summary>
        public const string M_LINK = "Link";
        public const string M_LINK_GUID = "GUID";
        public const string M_LINK_FROM = "FromGUID";
        public const string M_LINK_TO = "ToGUID";
        public const string M_LINK_RELATION = "Relation";
        public const string M_LINK_ORDINAL = "Ordinal";
        public const string M_LINK_LASTMODIFIEDDATE = "LastModifiedDate";
        public const string M_LINK_LINKTYPE = "LinkType";
        public const string M_LINK_RELATION_RELATED = "related";
        public const string M_LINK_RELATION_SENDER = "sender";
        public const string M_LINK_RELATION_RECIPIENT = "recipient";

        public const string M_MEDIAITEM = "MediaItem";
        public const string M_MEDIAITEM_HEIGHT = "Height";
        public const string M_MEDIAITEM_WIDTH = "Width";
        public const string M_MEDIAITEM_BITRATE = "Bitrate";
        public const string M_MEDIAITEM_DRM = "DRM";
        public const string M_MEDIAITEM_ARTIST = "Artist";
        public const string M_MEDIAITEM_DURATION = "Duration";
        public const string M_MEDIAITEM_ACCESSCOUNT = "AccessCount";
        public const string M_MEDIAITEM_RESIZED = "Resized";

        public const string M_FILE = "File";
        public const string M_FILE_HASH = "HashMD5";
        public const string M_FILE_FILEMODIFIEDDATE = "FileModifiedDate";
        public const string M_FILE_FOLDERPATH = "FolderPath";
        public const string M_FILE_DATASTORECONTROLLED = "DatastoreControlled";
        public const string M_FILE_PROPERTY_FILEMISSING = "FileMissing";

        /// <summary>
        /// The Image property names follow Exif tag names such as FNumber, ISOSpeedRatings and
        /// YCbCrPositioning.
        /// </summary>
        public const string M_IMAGE = "Image";
        public const string M_IMAGE_PIXELXDIMENSION = "PixelXDimension";
        public const string M_IMAGE_PIXELYDIMENSION = "PixelYDimension";
        public const string M_IMAGE_PIXELFORMAT = "PixelFormat";
        public const string M_IMAGE_MODEL = "Model";
        public const string M_IMAGE_MAKE = "Make";
        public const string M_IMAGE_FOCALPLANERESOLUTIONUNIT = "FocalPlaneResolutionUnit";
        public const string M_IMAGE_FOCALPLANEXRESOLUTION = "FocalPlaneXResolution";
        public const string M_IMAGE_FOCALPLANEYRESOLUTION = "FocalPlaneYResolution";
        public const string M_IMAGE_EXPOSURETIME = "ExposureTime";
        public const string M_IMAGE_EXPOSUREBIASVALUE = "ExposureBiasValue";
        public const string M_IMAGE_EXPOSUREPROGRAM = "ExposureProgram";
        public const string M_IMAGE_FNUMBER = "FNumber";
        public const string M_IMAGE_FOCALLENGTH = "FocalLength";
        public const string M_IMAGE_FOCALLENGTHIN35MMFILM = "FocalLengthIn35mmFilm";
        public const string M_IMAGE_APERTUREVALUE = "ApertureValue";
        public const string M_IMAGE_MAXAPERTURE = "MaxAperture";
        public const string M_IMAGE_SHUTTERSPEEDVALUE = "ShutterSpeedValue";
        public const string M_IMAGE_ISOSPEEDRATINGS = "ISOSpeedRatings";
        public const string M_IMAGE_METERINGMODE = "MeteringMode";
        public const string M_IMAGE_WHITEBALANCE = "WhiteBalance";
        public const string M_IMAGE_FLASH = "Flash";
        public const string M_IMAGE_EXIFVERSION = "ExifVersion";
        public const string M_IMAGE_COLOURSPACE = "ColourSpace";
        public const string M_IMAGE_RELATEDSOUNDFILE = "RelatedSoundFile";
        public const string M_IMAGE_DATETIME = "DateTime";
        public const string M_IMAGE_DATETIMEORIGINAL = "DateTimeOriginal";
        public const string M_IMAGE_DATETIMEDIGITIZED = "DateTimeDigitized";
        public const string M_IMAGE_ORIENTATION = "Orientation";
        public const string M_IMAGE_XRESOLUTION = "XResolution";
        public const string M_IMAGE_YRESOLUTION = "YResolution";
        public const string M_IMAGE_SAMPLESPERPIXEL = "SamplesPerPixel";
        public const string M_IMAGE_BITSPERSAMPLE = "BitsPerSample";
        /// <summary>
        /// The value has an s that the constant name lacks, so search for uses by the value.
        /// </summary>
        public const string M_IMAGE_COMPONENTCONFIGURATION = "ComponentsConfiguration";
        public const string M_IMAGE_FLASHPIXVERSION = "FlashPixVersion";
        public const string M_IMAGE_THUMBXRESOLUTION = "ThumbXResolution";
        public const string M_IMAGE_THUMBYRESOLUTION = "ThumbYResolution";
        public const string M_IMAGE_YCBCRPOSITIONING = "YCbCrPositioning";
        public const string M_IMAGE_THUMBCOMPRESSION = "ThumbCompression";
        public const string M_IMAGE_THUMBRESOLUTIONUNIT = "ThumbResolutionUnit";
        public const string M_IMAGE_THUMBORIENTATION = "ThumbOrientation";

        public const string M_AUDIO = "Audio";
        public const string M_AUDIO_TRACK = "Track";
        public const string M_AUDIO_COMPOSER = "Composer";
        public const string M_AUDIO_SAMPLINGFREQUENCY = "SamplingFrequency";
        /// <summary>
        /// This value is the same string as the M_ALBUM schema name, just as M_MEDIAITEM_DURATION
        /// and M_CALLLOG_CALLDURATION are both "Duration"; only the schema tells them apart.
        /// </summary>
        public const string M_AUDIO_ALBUM = "Album";
        public const string M_AUDIO_ORIGINALARTIST = "OriginalArtist";
        public const string M_AUDIO_ALBUMARTIST = "AlbumArtist";

        public const string M_VIDEO = "Video";
        public const string M_VIDEO_FRAMERATE = "Framerate";
        public const string M_VIDEO_AUDIOFOURCC = "AudioFourCC";

        /// <summary>
        /// LocationContext and LocationTag use the same cell property names: CellID, Country,
        /// CellName, CountryCode, NetworkCode and LocationAreaCode.
        /// </summary>
        public const string M_LOCATION = "LocationContext";
        public const string M_LOCATION_LONGITUDE = "Longitude";
        public const string M_LOCATION_LATITUDE = "Latitude";
        public const string M_LOCATION_ALTITUDE = "Altitude";
        public const string M_LOCATION_SPEED = "Speed";
        public const string M_LOCATION_DIRECTION = "Direction";
        public const string M_LOCATION_QUALITY = "Quality";
        public const string M_LOCATION_SATELLITES = "Satellites";
        public const string M_LOCATION_COUNTRY = "Country";
        public const string M_LOCATION_CELLID = "CellID";
        public const string M_LOCATION_CELLNAME = "CellName";
        public const string M_LOCATION_COUNTRYCODE = "CountryCode";
        public const string M_LOCATION_NETWORKCODE = "NetworkCode";
        public const string M_LOCATION_LOCATIONAREACODE = "LocationAreaCode";
        /// <summary>
        /// This, the calendar and contact context types, and the tag, album and location tag types
        /// are the six strings in NPCTHelper.NonVisualMimeTypes, and four of them also appear in
        /// MetadataStandards; those are separate literals, so a change here does not carry over to
        /// them.
        /// </summary>
        public const string M_LOCATION_MIMETYPE = "application/vnd.nokia.mde.locationcontext";

        public const string M_CALENDAR = "CalendarContext";
        public const string M_CALENDAR_CALENDARTYPE = "CalendarType";
        public const string M_CALENDAR_STARTTIME = "StartTime";
        public const string M_CALENDAR_ENDTIME = "EndTime";
        public const string M_CALENDAR_LOCATION = "Location";
        public const string M_CALENDAR_VCALENDAR = "vCalendar";
        public const string M_CALENDAR_MIMETYPE = "application/vnd.nokia.mde.calendarcontext";

        public const string M_CONTACT = "ContactContext";
        public const string M_CONTACTCONTEXT_NUMBER = "Number";
        public const string M_CONTACTCONTEXT_EMAILADDRESS = "EmailAddress";
        public const string M_CONTACTCONTEXT_COMPANY = "Company";
        public const string M_CONTACTCONTEXT_JOBTITLE = "JobTitle";
        public const string M_CONTACTCONTEXT_ADDRESS = "Address";
        public const string M_CONTACTCONTEXT_CONTACTURL = "ContactURL";
        public const string M_CONTACTCONTEXT_VCARD = "vCard";
        public const string M_CONTACTCONTEXT_MIMETYPE = "application/vnd.nokia.mde.contactcontext";

        public const string M_MESSAGE = "Message";
        public const string M_MESSAGE_RECEIVED = "Received";
        /// <summary>
        /// The constant names say To and From, but the stored names are ToWhom and Sender.
        /// </summary>
        public const string M_MESSAGE_TO = "ToWhom";
        public const string M_MESSAGE_FROM = "Sender";
        public const string M_MESSAGE_MESSAGETEXT = "MessageText";
        public const string M_MESSAGE_SMS_MIMETYPE = "application/vnd.nokia.mde.sms";
        public const string M_MESSAGE_MMS_MIMETYPE = "application/vnd.nokia.mde.mms";
        public const string M_MESSAGE_VMG_MIMETYPE = "application/vnd.nokia.nokiaphotos.vmg";

        /// <summary>
        /// lat, long and alt are the property names of the W3C WGS84 Basic Geo vocabulary in this
        /// namespace, which NP_LOCATION_NS and MetadataStandards.w3geoSchema repeat; NP_LATITUDE,
        /// NP_LONGITUDE and NP_ALTITUDE repeat the three names.
        /// </summary>
        public const string M_GEOLOCATION = "GeoLocations";
        public const string M_GEOLOCATION_LAT = "lat";
        public const string M_GEOLOCATION_LONG = "long";
        public const string M_GEOLOCATION_ALT = "alt";
        public const string M_GEOLOCATION_NS = "http://www.w3.org/2003/01/geo/wgs84_pos#";

        public const string M_TAG = "Tag";
        public const string M_TAG_MIMETYPE = "application/vnd.nokia.mde.tag";

        public const string M_ALBUM = "Album";
        public const string M_ALBUM_TYPE = "Type";
        public const string M_ALBUM_MIMETYPE = "application/vnd.nokia.mde.album";

        public const string M_CALLLOG = "CallLog";
        public const string M_CALLLOG_CALLDURATION = "Duration";
        public const string M_CALLLOG_MIMETYPE = "application/vnd.nokia.mde.callog";

        public const string M_PLAYLIST = "Playlist";
        public const string M_PLAYLIST_MIMETYPE = "application/vnd.nokia.mde.playlist";

        public const string M_WEBFEED = "WebFeed";
        /// <summary>
        /// The standard Atom and RSS MIME types; the lower-case property names id, subtitle and
        /// rights are Atom element names.
        /// </summary>
        public const string M_WEBFEED_MIMETYPE_ATOM = "application/atom+xml";
        public const string M_WEBFEED_MIMETYPE_RSS = "application/rss+xml";
        public const string M_WEBFEED_PROPERTY_ID = "id";
        public const string M_WEBFEED_PROPERTY_SUBTITLE = "subtitle";
        public const string M_WEBFEED_PROPERTY_RIGHTS = "rights";

        public const string NP_TEXTNOTE = "TextNote";
        public const string NP_TEXTNOTE_TEXT = "Text";
        public const string NP_TEXTNOTE_MIMETYPE = "text/plain";

        public const string NP_BLOGENTRY = "BlogEntry";
        public const string NP_BLOGENTRY_PERMALINK = "Permalink";
        public const string NP_BLOGENTRY_BODY = "Body";
        public const string NP_BLOGENTRY_SUMMARY = "Summary";
        public const string NP_BLOGENTRY_MIMETYPE = "application/vnd.nokia.lifeblog.blogpost";

        public const string NP_NPITEM = "NokiaPhotosItem";
        public const string NP_NPITEM_FAVOURITE = "Favorite";
        public const string NP_NPITEM_TIMEZONE = "Timezone";
        public const string NP_NPITEM_ANTICLOCKWISEROTATIONSTEPS = "AntiClockwiseRotationSteps";

        public const string NP_NO_EVENT_HANDLING = "NoEventHandling";

        public const string NP_LOCATIONTAG = "LocationTag";
        public const string NP_LOCATIONTAG_CELLID = "CellID";
        public const string NP_LOCATIONTAG_COUNTRY = "Country";
        public const string NP_LOCATIONTAG_CELLNAME = "CellName";
        public const string NP_LOCATIONTAG_COUNTRYCODE = "CountryCode";
        public const string NP_LOCATIONTAG_NETWORKCODE = "NetworkCode";
        public const string NP_LOCATIONTAG_LOCATIONAREACODE = "LocationAreaCode";
        public const string NP_LOCATIONTAG_TYPE = "Type";
        public const string NP_LOCATIONTAG_MIMETYPE = "application/vnd.nokia.nokiaphotos.locationtag";

        /// <summary>
        /// The value ContactsEntries has an s that the constant name NP_CONTACTENTRIES lacks.
        /// </summary>
        public const string NP_LOCATIONTAGS = "LocationTags";
        public const string NP_TAGS = "Tags";
        public const string NP_CONTACTENTRIES = "ContactsEntries";
        public const string NP_CALENDARENTRIES = "CalendarEntries";
        public const string NP_LOCATIONENTRIES = "LocationEntries";

        public const string NP_SYNCALBUM = "SyncAlbum";
        public const string NP_SYNCALBUM_SYNCHTYPE = "SynchronizationType";
        public const string NP_SYNCALBUM_IMEI = "IMEI";
        public const string NP_SYNCALBUM_DEVICENAME = "DeviceName";
        /// <summary>
        /// The same sync album properties under the names the sync library uses.
        /// </summary>
        public const string ifile_guid_Imei_mce = NP_SYNCALBUM_IMEI;
        /// <summary>
        /// As const aliases these always equal the NP_SYNCALBUM values, so changing an NP_SYNCALBUM
        /// value changes them too.
        /// </summary>
        public const string ifile_guid_AlbumType_mce = NP_SYNCALBUM_SYNCHTYPE;
        public const string ifile_guid_DeviceName_mce = NP_SYNCALBUM_DEVICENAME;

        public const string NP_THUMBNAIL = "Thumbnail";
        public const string NP_THUMBNAIL_GUID = "GUID";
        public const string NP_THUMBNAIL_CREATIONDATE = "CreationDate";
        public const string NP_THUMBNAIL_DATA = "Data";
        public const string NP_THUMBNAIL_DATASIZE = "DataSize";
        public const string NP_THUMBNAIL_ITEMGUID = "ItemGUID";
        public const string NP_THUMBNAIL_WIDTH = "Width";
        public const string NP_THUMBNAIL_HEIGHT = "Height";
        public const string NP_THUMBNAIL_TEXT = "Text";
        public const string NP_THUMBNAIL_TYPE = "Type";
        public const string NP_THUMBNAIL_MIMETYPE = "MimeType";
        public const string NP_THUMBNAIL_ISRECEIVED = "IsReceived";

        public const string NP_SEARCH = "SearchKeyword";
        public const string NP_SEARCH_GUID = "GUID";
        public const string NP_SEARCH_ITEMGUID = "ItemGUID";
        public const string NP_SEARCH_LASTMODIFIEDDATE = "LastModifiedDate";
        public const string NP_SEARCH_KEYWORD = "Keyword";
        public const string NP_SEARCH_TYPE = "Type";

        public const string NP_GEOCOORDINATES = "GeoCoordinates";
        public const string NP_LATITUDE = "lat";
        public const string NP_LONGITUDE = "long";
        public const string NP_ALTITUDE = "alt";

        /// <summary>
        /// M_MDE_NS has the same value as NPCTHelper.NS_MdE and MetadataStandards.me2eSchema;
        /// M_DS_EVENT_NS is M_DATASTORE_NS with an #event fragment added.
        /// </summary>
        public const string M_MDE_NS = "http://sw.nokia.com/MdE";
        public const string M_DATASTORE_NS = "http://www.nokia.com/Me2e/ns/datastore";
        public const string M_DS_EVENT_NS = "http://www.nokia.com/Me2e/ns/datastore#event";
        public const string NP_NOKIAPHOTOS_NS = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";
        public const string NP_THUMBNAIL_NS = "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail";
        public const string NP_SEARCH_NS = "http://www.nokia.com/nokiaphotos/ns/nokiaphotossearch";
        public const string NP_LOCATION_NS = "http://www.w3.org/2003/01/geo/wgs84_pos#";

        /// <summary>
        /// These are NP_THUMBNAIL_NS and NP_NOKIAPHOTOS_NS with a #nostore fragment added;
        /// DATASTORE_NOSTORE_NS does the same for M_DATASTORE_NS.
        /// </summary>
        public const string NP_THUMBNAIL_NS_NOSTORE = "http://www.nokia.com/nokiaphotos/ns/nokiaphotosthumbnail#nostore";
        public const string NP_NOKIAPHOTOS_NS_NOSTORE = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore";

        public const string NP_DB_SUBDIR = @"";
        public const string NP_THUMBNAILDB_SUBDIR = @"Nokia\NokiaPhotos\Thumbnails";
        public const string NP_SEARCHDB_SUBDIR = @"Nokia\NokiaPhotos\Keywords";

        /// <summary>
        /// 255 is 2^8 − 1 and 65535 is 2^16 − 1.
        /// </summary>
        public const int MAX_SHORT_STRING_LENGHT = 255;
        public const int MAX_LONG_STRING_LENGHT = 65535;
        /// <summary>
        /// A DateTime cannot be const, so this sentinel is static readonly and cannot be a case
        /// label or a default parameter value; it is OLE Automation date 0, the same point in time
        /// as LB_INVALID_DATE.
        /// </summary>
        public static readonly DateTime LB_INVALID_DATETIME = DateTime.FromOADate(0);
        /// <summary>
        /// Two sentinels, int.MinValue + 1 and int.MinValue; a check against only one of them
        /// misses the other.
        /// </summary>
        public const int LB_INVALID_LONG = -2147483647;
        public const int LB_INVALID_LONG2 = -2147483648;
        public const double LB_INVALID_DATE = 0;

        public const string M_DS_EVENT_TYPE = "DataStoreEventType";
        public const string M_EVENT_HANDLING_EVENT_TYPE = "EventType";
        /// <summary>
        /// The event codes run 1 to 3, so 0 matches no event type; two property names,
        /// DataStoreEventType and EventType, carry them.
        /// </summary>
        public const int M_EVENT_TYPE_DELETED = 1;
        public const int M_EVENT_TYPE_ADDED = 2;
        public const int M_EVENT_TYPE_UPDATED = 3;

        public const string DATASTORE_NOSTORE_NS = "http://www.nokia.com/Me2e/ns/datastore#nostore";

        public const string WATCHFOLDER_PROPERTY_FOLDER = "Folder";
        public const string WATCHFOLDER_PROPERTY_SUBFOLDERS = "Subfolders";
        public const string WATCHFOLDER_PROPERTY_FILTER = "Filter";
        public const string WATCHFOLDER_PROPERTY_OWNER = "Owner";
    }

}
