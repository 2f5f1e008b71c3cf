/*
 * Central table of string names for a schema-driven data store. It holds the namespace URIs, the
 * item type names, the property names of each type, the internal schema-description types and
 * their properties, and the lowercase tokens naming property value types. Every member is a public
 * const string with a BSTR MarshalAs attribute, and the class has no state or logic, so callers
 * read each value through the class name. C# copies const values into each consuming assembly at
 * compile time, so an edited value reaches other assemblies only after they are rebuilt. Many
 * values repeat across sections, so a bare string never shows which type's property is meant.
 */
using System;
using System.Runtime.InteropServices;

namespace Nokia.MPlatform.MDataStore
{
    /// <summary>
    /// The fixed GUID gives the class a stable identity when exposed to COM. Because the class is
    /// abstract it cannot be instantiated. Const members are implicitly static, so nothing is lost
    /// by that: every value is read as MSchemaConstants.NAME, and no instance or constructor is
    /// ever needed.
    /// </summary>
    [Guid("8A2D04DD-4F63-410D-9A4F-B919751E2AD1")]
    public abstract class MSchemaConstants
    {
        #region Namespaces

        /// <summary>
        /// Each constant in the class carries MarshalAs(UnmanagedType.BStr), which records in
        /// metadata that the string is marshaled as a COM BSTR. C# callers still see only the
        /// literal value. Any constant added here should carry the same attribute, so it is
        /// described the same way as its neighbours.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string MDE_NS = "http://sw.nokia.com/MdE";

        /// <summary>
        /// Base namespace of the data store. The next four constants are this same URI with a
        /// fragment appended, but each is written out as its own literal. For example, DATASTORE_NS
        /// + "#internal" equals DATASTORE_INTERNAL_NS. Because nothing links them at compile time,
        /// changing this value leaves the four fragment forms unchanged, so all five must be edited
        /// together.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_NS = "http://www.nokia.com/Me2e/ns/datastore";

        /// <summary>
        /// Same base as DATASTORE_NS with the fragment "#nostore". Comparing it against
        /// DATASTORE_NS by exact string equality gives false, so code that tests namespace
        /// membership by equality sees these as separate namespaces.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_NOSTORE_NS = "http://www.nokia.com/Me2e/ns/datastore#nostore";

        /// <summary>
        /// DATASTORE_NS with the fragment "#internal". The value is an exact literal, and a
        /// trailing slash or a difference in case would make an ordinal comparison against it fail.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_INTERNAL_NS = "http://www.nokia.com/Me2e/ns/datastore#internal";

        /// <summary>
        /// The fragments "#deleteinfo" here and "#deletehistory" below are the lowercase forms of
        /// SCHEMA_TYPE_DELETEINFO and SCHEMA_TYPE_DELETEHISTORY. That match is only textual:
        /// changing a type name does not change these fragments.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_DELETEINFO_NS = "http://www.nokia.com/Me2e/ns/datastore#deleteinfo";

        [MarshalAs(UnmanagedType.BStr)]
        public const string DATASTORE_DELETEHISTORY_NS = "http://www.nokia.com/Me2e/ns/datastore#deletehistory";

        /// <summary>
        /// Namespace of the Atom syndication format. The WebFeed property names further down ("id",
        /// "subtitle", "rights") are lowercase like Atom element names, unlike the PascalCase names
        /// used by every other item type in this class.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ATOM_NS = "http://www.w3.org/2005/Atom";

        [MarshalAs(UnmanagedType.BStr)]
        public const string NOS_NS = "http://sw.nokia.com/NOS";

        /// <summary>
        /// This URI ends in '#', so a local name can be appended directly. GEO_WGS84_NS +
        /// GEO_PROPERTY_LAT gives the namespace followed immediately by "lat", with no separator to
        /// add. Removing the trailing '#' would run the namespace and the local name together in
        /// any URI built that way.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string GEO_WGS84_NS = "http://www.w3.org/2003/01/geo/wgs84_pos#";

        #endregion // Namespaces

        #region Item types

        /// <summary>
        /// Item type names are bare PascalCase local names with no namespace prefix, and the 22
        /// values in this region are all distinct. Some of them also appear as property names
        /// elsewhere: "Album" equals AUDIO_PROPERTY_ALBUM and "Video" equals
        /// CONTACT_PROPERTY_VIDEO. A string match alone therefore cannot tell a type name from a
        /// property name.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_ITEM = "Item";
        /// <summary>
        /// The Link type's own properties, FromGUID and ToGUID, refer to two other records by GUID,
        /// so a link record stands between two records rather than holding data of its own.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_LINK = "Link";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_FILE = "File";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_MEDIAITEM = "MediaItem";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_AUDIO = "Audio"; 
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_IMAGE = "Image";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_VIDEO = "Video";
        /// <summary>
        /// "Message" and "MessageEx" are two separate type names with separate property regions
        /// below. A lookup by "Message" never matches "MessageEx", since the comparison is on whole
        /// strings, not on prefixes.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_MESSAGE = "Message";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_CONTACTCONTEXT = "ContactContext";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_CALENDARCONTEXT = "CalendarContext";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_LOCATIONCONTEXT = "LocationContext";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_TAG = "Tag";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_CALLOG = "CallLog";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_PLAYLIST = "Playlist";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_ALBUM = "Album";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_WEBFEED = "WebFeed";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_CONTACT = "Contact";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_CONTACTGROUP = "ContactGroup";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_MESSAGEEX = "MessageEx";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_DELETEINFO = "DeleteInfo";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_DELETEHISTORY = "DeleteHistory";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_GEOCOORDINATES = "GeoCoordinates";

        #endregion // Item types

        #region Item Type properties

        /// <summary>
        /// These four names begin with a double underscore, and none of the content type names
        /// above do. A prefix test on "__" therefore separates schema-description types from
        /// content types. Property names for the first three appear in the Schema Item Type
        /// properties region near the end; that region has no part for __SchemaPreCalc.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_ITEMTYPE_SCHEMAITEM = "__SchemaItem";

        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_ITEMTYPE_SCHEMAPROPERTY = "__SchemaProperty";

        /// <summary>
        /// The properties defined for this type near the end are SubjectGUID, ObjectGUID and
        /// InheritanceType. An inheritance record therefore refers to two records by GUID, in the
        /// same way a Link does with FromGUID and ToGUID.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_ITEMTYPE_SCHEMAINHERITANCE = "__SchemaInheritance";

        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_ITEMTYPE_SCHEMAPRECALC = "__SchemaPreCalc";

        #endregion // Item Type properties

        #region Item properties

        #region Item schema properties
        /// <summary>
        /// "GUID" here and LINK_PROPERTY_GUID hold the same string, as do
        /// ITEM_PROPERTY_LASTMODIFIEDDATE and LINK_PROPERTY_LASTMODIFIEDDATE. Code keyed on the
        /// string alone reads the same property name for both types, and renaming one constant's
        /// value without the other would split them.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_GUID                      = "GUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_URI                       = "URI";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_CREATIONDATE              = "CreationDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_LASTMODIFIEDDATE          = "LastModifiedDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_IMPORTDATE                = "ImportDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_TITLE                     = "Title";
        /// <summary>
        /// The value "ItemType" is also held by SCHEMA_PROPERTY_ITEMTYPE in the __SchemaItem
        /// region. The same name therefore appears both on ordinary items and on schema-description
        /// items.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_ITEMTYPE                  = "ItemType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_DONOTEXPORT               = "DoNotExport";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_SIZE                      = "Size";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_TIMEOFFSET                = "Origin";

        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_PROPERTY_ORIGIN = "Origin";

        #endregion


        #region Link schema properties
        /// <summary>
        /// A link is identified by its own GUID and joins the records named by FromGUID and ToGUID.
        /// Ordinal, Relation and LinkType are the other properties a link carries, and
        /// LastModifiedDate matches the Item property of the same name.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_GUID                      = "GUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_FROMGUID                  = "FromGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_TOGUID                    = "ToGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_LASTMODIFIEDDATE          = "LastModifiedDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_ORDINAL                   = "Ordinal";
        /// <summary>
        /// Relation is a PascalCase property name. The three LINK_RELATION_ constants below are
        /// lowercase strings, in contrast to every property name in the Link region.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_RELATION                  = "Relation";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_PROPERTY_LINKTYPE                  = "LinkType";
 
        /// <summary>
        /// All three relation strings are lowercase. An ordinal, case-sensitive comparison of
        /// "sender" with MESSAGE_PROPERTY_SENDER or MESSAGEEX_PROPERTY_SENDER (both "Sender") is
        /// false, so a relation constant and a property constant cannot stand in for each other.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_RELATION_RELATED                   = "related";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_RELATION_SENDER                    = "sender";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LINK_RELATION_RECIPIENT                 = "recipient";
        #endregion

        #region File schema properties
        /// <summary>
        /// File property names. LocalFilePath, FolderPath and FileName are three independent
        /// strings, and nothing in this class ties one to another.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_LOCALFILEPATH             = "LocalFilePath";
        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_FOLDERPATH                = "FolderPath";
        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_HASHMD5                   = "HashMD5";
        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_FILEMODIFIEDDATE          = "FileModifiedDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_DATASTORECONTROLLED       = "DatastoreControlled";
        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_FILEMISSING               = "FileMissing";

        [MarshalAs(UnmanagedType.BStr)]
        public const string FILE_PROPERTY_FILENAME                  = "FileName";
        #endregion
        


        #region MediaItem schema property
        /// <summary>
        /// Properties under the MediaItem type name. Several are common words that occur in other
        /// sections: "Duration" equals CALLLOG_PROPERTY_DURATION, and "Description", "Comment" and
        /// "Rating" could easily collide with names added later. Search the whole class before
        /// adding a value.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_ACCESSCOUNT          = "AccessCount";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_PROTECTED            = "Protected";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_DRM                  = "DRM";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_ARTIST               = "Artist";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_AUTHOR               = "Author";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_COPYRIGHT            = "Copyright";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_RELEASEDATE          = "ReleaseDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_DESCRIPTION          = "Description";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_COMMENT              = "Comment";
        /// <summary>
        /// "ThumbnailPresent" differs from CONTACT_PROPERTY_THUMBNAIL ("Thumbnail"), so neither
        /// string matches the other in a lookup.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_THUMBNAILPRESENT     = "ThumbnailPresent";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_DURATION             = "Duration";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_BITRATE              = "Bitrate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_CAPTUREDATE          = "CaptureDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_GENRE                = "Genre";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_WIDTH                = "Width";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_HEIGHT               = "Height";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_RATING               = "Rating";
        /// <summary>
        /// "ResolutionUnit" is distinct from IMAGE_PROPERTY_FOCALPLANERESOLUTIONUNIT and
        /// IMAGE_PROPERTY_THUMBRESOLUTIONUNIT. The three are separate property names even though
        /// each contains ResolutionUnit.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_RESOLUTIONUNIT       = "ResolutionUnit";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_PRIVACY              = "Privacy";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MEDIAITEM_PROPERTY_RESIZED              = "Resized";
        #endregion

        #region Audio schema properties
        /// <summary>
        /// Audio property names. "Album" here is also the value of SCHEMA_TYPE_ALBUM, so the same
        /// string names both an item type and an Audio property. AlbumArtist and OriginalArtist are
        /// separate from MEDIAITEM_PROPERTY_ARTIST.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string AUDIO_PROPERTY_SAMPLINGFREQUENCY        = "SamplingFrequency";
        [MarshalAs(UnmanagedType.BStr)]
        public const string AUDIO_PROPERTY_ALBUM                    = "Album";
        [MarshalAs(UnmanagedType.BStr)]
        public const string AUDIO_PROPERTY_COMPOSER                 = "Composer";
        [MarshalAs(UnmanagedType.BStr)]
        public const string AUDIO_PROPERTY_TRACK                    = "Track";
        [MarshalAs(UnmanagedType.BStr)]
        public const string AUDIO_PROPERTY_ORIGINALARTIST           = "OriginalArtist";
        [MarshalAs(UnmanagedType.BStr)]
        public const string AUDIO_PROPERTY_ALBUMARTIST              = "AlbumArtist";
        #endregion

        #region Image schema properties
        /// <summary>
        /// Many image property names take the spelling of Exif tag names, such as FNumber,
        /// ISOSpeedRatings and ExposureBiasValue. Matching should use these exact strings rather
        /// than assuming Exif spelling, since ColourSpace, for one, is written with "ou".
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_PIXELXDIMENSION          = "PixelXDimension";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_PIXELYDIMENSION          = "PixelYDimension";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_PIXELFORMAT              = "PixelFormat";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_MODEL                    = "Model";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_MAKE                     = "Make";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FOCALPLANERESOLUTIONUNIT = "FocalPlaneResolutionUnit";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FOCALPLANEXRESOLUTION    = "FocalPlaneXResolution";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FOCALPLANEYRESOLUTION    = "FocalPlaneYResolution";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_EXPOSURETIME             = "ExposureTime";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_EXPOSUREBIASVALUE        = "ExposureBiasValue";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_EXPOSUREPROGRAM          = "ExposureProgram";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FNUMBER                  = "FNumber";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FOCALLENGTH              = "FocalLength";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FOCALLENGTHIN35MMFILM    = "FocalLengthIn35mmFilm";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_APERTUREVALUE            = "ApertureValue";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_MAXAPERTURE              = "MaxAperture";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_SHUTTERSPEEDVALUE        = "ShutterSpeedValue";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_ISOSPEEDRATINGS          = "ISOSpeedRatings";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_METERINGMODE             = "MeteringMode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_WHITEBALANCE             = "WhiteBalance";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FLASH                    = "Flash";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_EXIFVERSION              = "ExifVersion";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_COLOURSPACE              = "ColourSpace";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_RELATEDSOUNDFILE         = "RelatedSoundFile";
        /// <summary>
        /// DateTime, DateTimeOriginal and DateTimeDigitized are three separate image properties,
        /// and MEDIAITEM_PROPERTY_CAPTUREDATE is a fourth, distinct date name.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_DATETIME                 = "DateTime";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_DATETIMEORIGINAL         = "DateTimeOriginal";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_DATETIMEDIGITIZED        = "DateTimeDigitized";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_ORIENTATION              = "Orientation";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_XRESOLUTION              = "XResolution";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_YRESOLUTION              = "YResolution";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_SAMPLESPERPIXEL          = "SamplesPerPixel";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_BITSPERSAMPLE            = "BitsPerSample";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_COMPONENTSCONFIGURATION  = "ComponentsConfiguration";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FLASHPIXVERSION          = "FlashPixVersion";
        /// <summary>
        /// The Thumb-prefixed constants are separate from their unprefixed counterparts. For
        /// example, ThumbXResolution and XResolution are two names, so setting one never sets the
        /// other.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_THUMBXRESOLUTION         = "ThumbXResolution";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_THUMBYRESOLUTION         = "ThumbYResolution";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_YCBCRPOSITIONING         = "YCbCrPositioning";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_THUMBCOMPRESSION         = "ThumbCompression";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_THUMBRESOLUTIONUNIT      = "ThumbResolutionUnit";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_THUMBORIENTATION         = "ThumbOrientation";
        [MarshalAs(UnmanagedType.BStr)]
        public const string IMAGE_PROPERTY_FRAMECOUNT               = "FrameCount";
        #endregion

        #region Video schema properties

        /// <summary>
        /// "Framerate" uses a lowercase r, which sets it apart from the PascalCase compounds around
        /// it. Exact-case comparison against "FrameRate" would fail.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string VIDEO_PROPERTY_FRAMERATE                = "Framerate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string VIDEO_PROPERTY_AUDIOFOURCC              = "AudioFourCC";
        #endregion

        #region Message schema properties
        /// <summary>
        /// "Sender" is shared with MESSAGEEX_PROPERTY_SENDER, and "ToWhom" with
        /// CALLLOG_PROPERTY_TOWHOM. The Message and MessageEx types name their receiving side
        /// differently: ToWhom here, Receiver there.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGE_PROPERTY_RECEIVED               = "Received";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGE_PROPERTY_SENDER                 = "Sender";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGE_PROPERTY_TOWHOM                 = "ToWhom";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGE_PROPERTY_MESSAGETEXT            = "MessageText";
        #endregion

        #region ContactContext schema properties
        /// <summary>
        /// "Company" and "JobTitle" in this region hold the same strings as
        /// CONTACT_PROPERTY_COMPANY and CONTACT_PROPERTY_JOBTITLE. ContactContext and Contact
        /// therefore share those two property names.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_NUMBER          = "Number";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_EMAILADDRESS    = "EmailAddress";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_COMPANY         = "Company";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_JOBTITLE        = "JobTitle";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_ADDRESS         = "Address";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_CONTACTURL      = "ContactURL";
        /// <summary>
        /// The value begins with a lowercase v ("vCard"), as does
        /// CALENDARCONTEXT_PROPERTY_VCALENDAR ("vCalendar"). Code that builds names by capitalising
        /// the first letter would not reproduce either one.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACTCONTEXT_PROPERTY_VCARD           = "vCard";
        #endregion

        #region CalendarContext schema properties
        /// <summary>
        /// Unlike most constants here, the name suffix and the value differ. The value is
        /// "CalendarType", not "Type", so it does not collide with ALBUM_PROPERTY_TYPE,
        /// MESSAGEEX_PROPERTY_TYPE or SCHEMA_PROPERTY_TYPE, which all hold "Type".
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALENDARCONTEXT_PROPERTY_TYPE           = "CalendarType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALENDARCONTEXT_PROPERTY_STARTTIME      = "StartTime";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALENDARCONTEXT_PROPERTY_ENDTIME        = "EndTime";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALENDARCONTEXT_PROPERTY_LOCATION       = "Location";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALENDARCONTEXT_PROPERTY_VCALENDAR      = "vCalendar";
        #endregion
        
        #region LocationContext schema properties
        /// <summary>
        /// LocationContext spells out Longitude, Latitude and Altitude, while GeoCoordinates
        /// further down uses "long", "lat" and "alt". Copying a position between the two types
        /// means mapping each name pair explicitly.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_LONGITUDE          = "Longitude";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_LATITUDE           = "Latitude";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_ALTITUDE           = "Altitude";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_SPEED              = "Speed";
        /// <summary>
        /// "Direction" is also the value of MESSAGEEX_PROPERTY_DIRECTION, so the same string is a
        /// property of both LocationContext and MessageEx.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_DIRECTION          = "Direction";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_QUALITY            = "Quality";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_SATELLITES         = "Satellites";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_COUNTRY            = "Country";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_CELLID             = "CellID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_CELLNAME           = "CellName";
        /// <summary>
        /// CountryCode/CountryCodeStr and NetworkCode/NetworkCodeStr are pairs of distinct property
        /// names that differ only by the "Str" suffix. Both members of each pair are defined, and
        /// neither is derived from the other here.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_COUNTRYCODE        = "CountryCode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_NETWORKCODE        = "NetworkCode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_COUNTRYCODESTR     = "CountryCodeStr";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_NETWORKCODESTR     = "NetworkCodeStr";
        [MarshalAs(UnmanagedType.BStr)]
        public const string LOCATIONCONTEXT_PROPERTY_LOCATIONAREACODE   = "LocationAreaCode";
        #endregion

        #region CallLog schema properties
        /// <summary>
        /// CallLog property names. "Duration" equals MEDIAITEM_PROPERTY_DURATION and "ToWhom"
        /// equals MESSAGE_PROPERTY_TOWHOM. The calling side is named "Caller" rather than "Sender".
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALLLOG_PROPERTY_DURATION = "Duration";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALLLOG_PROPERTY_DATE = "Date";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALLLOG_PROPERTY_CALLER = "Caller";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CALLLOG_PROPERTY_TOWHOM = "ToWhom";
        #endregion

        #region Album schema properties
        /// <summary>
        /// "Type" here is the same string as MESSAGEEX_PROPERTY_TYPE and SCHEMA_PROPERTY_TYPE.
        /// "Properties" is the only value in the class that is itself a generic word for property,
        /// and it belongs to Album alone.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ALBUM_PROPERTY_TYPE = "Type";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ALBUM_PROPERTY_PROPERTIES = "Properties";
        #endregion

        #region WebFeed schema properties
        /// <summary>
        /// WebFeed names are lowercase ("id", "subtitle", "rights"), matching Atom element names
        /// under ATOM_NS. The lowercase "id" is distinct from ITEM_PROPERTY_GUID ("GUID") and from
        /// every other identifier-style name in the class.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string WEBFEED_PROPERTY_ID         = "id";
        [MarshalAs(UnmanagedType.BStr)]
        public const string WEBFEED_PROPERTY_SUBTITLE   = "subtitle";
        [MarshalAs(UnmanagedType.BStr)]
        public const string WEBFEED_PROPERTY_RIGHTS     = "rights";
        #endregion

        #region Contact schema properties
        /// <summary>
        /// Name-part properties of Contact, running from Prefix to FormalName. Each value is the
        /// PascalCase form of its role, and NickName keeps a capital N in the middle.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_PREFIX                         = "Prefix";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GIVENNAME                      = "GivenName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_MIDDLENAME                     = "MiddleName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_LASTNAME                       = "LastName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SUFFIX                         = "Suffix";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_FIRSTNAMEPRONUCIATION          = "FirstNamePronunciation";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_LASTNAMEPRONUCIATION           = "LastNamePronunciation";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_NICKNAME                       = "NickName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_FORMALNAME                     = "FormalName";


        /// <summary>
        /// The first slot of each numbered group has no digit. With n = 1, "GeneralMobile" + n
        /// gives "GeneralMobile1", which is not defined; the defined names are GeneralMobile,
        /// GeneralMobile2 and GeneralMobile3. GeneralEmail through GeneralEmail3 follow the same
        /// pattern.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALMOBILE                  = "GeneralMobile";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALMOBILE2                 = "GeneralMobile2";        
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALMOBILE3                 = "GeneralMobile3";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALPHONE                   = "GeneralPhone";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_FAX                            = "Fax";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_VIDEO                          = "Video";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALEMAIL                   = "GeneralEmail";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALEMAIL2                  = "GeneralEmail2";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALEMAIL3                  = "GeneralEmail3";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_POC                            = "PoC";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_WIRELESSVILLAGEID              = "WirelessVillageID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SWIS                           = "SWIS";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_VOIP                           = "VOIP";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SIP                            = "SIP";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_WWW                            = "WWW";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_PAGER                          = "Pager";
        /// <summary>
        /// The General, Home and Business address groups each define the same seven fields: POBox,
        /// Street, PostalCode, City, State, Country and ExtendedData. Each value is the group
        /// prefix plus "Address" plus the field; for example, "Home" + "Address" + "City" gives
        /// CONTACT_PROPERTY_HOMEADDRESSCITY.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSPOBOX            = "GeneralAddressPOBox";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSSTREET           = "GeneralAddressStreet";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSPOSTALCODE       = "GeneralAddressPostalCode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSCITY             = "GeneralAddressCity";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSSTATE            = "GeneralAddressState";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSCOUNTRY          = "GeneralAddressCountry";
        /// <summary>
        /// The constant name ends in EXDATA, but the value spells out "GeneralAddressExtendedData".
        /// The same holds for the Home and Business variants, so a value cannot be rebuilt from the
        /// constant name.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_GENERALADDRESSEXDATA           = "GeneralAddressExtendedData";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_NOTES                          = "Notes";

        /// <summary>
        /// Home contact fields. Unlike the General group, Home has a single mobile, phone and email
        /// each, with no numbered 2 or 3 slots.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEMOBILE                     = "HomeMobile";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEPHONE                      = "HomePhone";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEFAX                        = "HomeFax";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEVIDEO                      = "HomeVideo";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEEMAIL                      = "HomeEmail";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEWWW                        = "HomeWWW";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEVOIP                       = "HomeVOIP";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSPOBOX               = "HomeAddressPOBox";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSSTREET              = "HomeAddressStreet";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSPOSTALCODE          = "HomeAddressPostalCode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSCITY                = "HomeAddressCity";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSSTATE               = "HomeAddressState";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSCOUNTRY             = "HomeAddressCountry";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_HOMEADDRESSEXDATA              = "HomeAddressExtendedData";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BIRTHDAY                       = "Birthday";

        /// <summary>
        /// These two strings equal CONTACTCONTEXT_PROPERTY_COMPANY and
        /// CONTACTCONTEXT_PROPERTY_JOBTITLE, so Contact and ContactContext read and write the same
        /// names for company and job title.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_COMPANY                        = "Company";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_JOBTITLE                       = "JobTitle";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_DEPARTMENT                     = "Department";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_ASSTNAME                       = "AsstName";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_ASSTPHONE                      = "AsstPhone";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SPOUSE                         = "Spouse";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_CHILDREN                       = "Children";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_ANNIVERSARY                    = "Anniversary";

        /// <summary>
        /// The Business group mirrors Home field for field: mobile, phone, fax, video, email, WWW,
        /// VOIP and the seven address fields. Each value carries the "Business" prefix in place of
        /// "Home".
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSMOBILE                 = "BusinessMobile";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSPHONE                  = "BusinessPhone";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSFAX                    = "BusinessFax";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSVIDEO                  = "BusinessVideo";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSEMAIL                  = "BusinessEmail";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSWWW                    = "BusinessWWW";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSVOIP                   = "BusinessVOIP";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSPOBOX           = "BusinessAddressPOBox";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSSTREET          = "BusinessAddressStreet";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSPOSTALCODE      = "BusinessAddressPostalCode";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSCITY            = "BusinessAddressCity";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSSTATE           = "BusinessAddressState";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSCOUNTRY         = "BusinessAddressCountry";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_BUSINESSADDRESSEXDATA          = "BusinessAddressExtendedData";

        /// <summary>
        /// Six service-provider slots, each with an Id and a Name constant, twelve in all, numbered
        /// 1 to 6 with no unnumbered first slot. For example, "ServiceProviderId" + 3 gives
        /// CONTACT_PROPERTY_SEVICEPROVIDERID3's value, and there is no slot 7.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERID1              = "ServiceProviderId1";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERNAME1            = "ServiceProviderName1";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERID2              = "ServiceProviderId2";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERNAME2            = "ServiceProviderName2";       
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERID3              = "ServiceProviderId3";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERNAME3            = "ServiceProviderName3";       
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERID4              = "ServiceProviderId4";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERNAME4            = "ServiceProviderName4";        
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERID5              = "ServiceProviderId5";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERNAME5            = "ServiceProviderName5";        
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERID6              = "ServiceProviderId6";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_SEVICEPROVIDERNAME6            = "ServiceProviderName6";

        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_LASTCONTACTTIMESTAMP           = "LastContactTimestamp";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_NUMBEROFCONTACTS               = "NumberOfContacts";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_NUMBERORDER                    = "NumberOrder";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_TOPCONTACTORDER                = "TopContactOrder";
        [MarshalAs(UnmanagedType.BStr)]
        public const string CONTACT_PROPERTY_THUMBNAIL                      = "Thumbnail";

        #endregion // Contact schema properties

        #region MessageEx schema properties

        /// <summary>
        /// MessageEx property names. "Sender", "Type" and "Direction" also occur in other sections,
        /// while "MessageUUID", "Coding", "Receiver", "IMEI" and "SentReceivedTimestamp" occur only
        /// here.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_MESSAGEUUID = "MessageUUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_TEXT = "Text";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_CODING = "Coding";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_BODY = "Body";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_SENDER = "Sender";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_RECEIVER = "Receiver";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_TYPE = "Type";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_DIRECTION = "Direction";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_STATUS = "Status";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_IMEI = "IMEI";
        [MarshalAs(UnmanagedType.BStr)]
        public const string MESSAGEEX_PROPERTY_SENTRECEIVEDTIMESTAMP = "SentReceivedTimestamp";

        #endregion // MessageEx schema properties

        #region DeleteInfo schema properties

        /// <summary>
        /// DeleteInfo and DeleteHistory share the values "DeletedTime" and "SchemaTypes". They name
        /// their GUID reference differently: OriginalGUID here, ItemGUID in DeleteHistory.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEINFO_PROPERTY_ORIGINALFILEURL     = "OriginalFileURL";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEINFO_PROPERTY_DELETEDTIME         = "DeletedTime";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEINFO_PROPERTY_ORIGINALGUID        = "OriginalGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEINFO_PROPERTY_SCHEMATYPES         = "SchemaTypes";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEINFO_PROPERTY_ITEMASPECTS         = "ItemAspects";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEINFO_PROPERTY_DELETESTATUS        = "DeleteStatus";

        #endregion // DeleteInfo schema properties

        #region DeleteHistory schema properties

        /// <summary>
        /// The DeleteHistory type has three properties, a subset of DeleteInfo's in meaning but
        /// with "ItemGUID" in place of "OriginalGUID". Code that copies a DeleteInfo into a
        /// DeleteHistory must rename that one property.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEHISTORY_PROPERTY_ITEMGUID         = "ItemGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEHISTORY_PROPERTY_DELETEDTIME      = "DeletedTime";
        [MarshalAs(UnmanagedType.BStr)]
        public const string DELETEHISTORY_PROPERTY_SCHEMATYPES      = "SchemaTypes";

        #endregion // DeleteHistory schema properties

        #region GeoCoordinates schema properties

        /// <summary>
        /// Lowercase local names lat, long and alt, as used in the W3C WGS84 position vocabulary
        /// that GEO_WGS84_NS names. Appending one to that namespace gives the full property URI.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string GEO_PROPERTY_LAT        = "lat";
        [MarshalAs(UnmanagedType.BStr)]
        public const string GEO_PROPERTY_LONG       = "long";
        [MarshalAs(UnmanagedType.BStr)]
        public const string GEO_PROPERTY_ALT        = "alt";

        #endregion // GeoCoordinates schema properties

        #endregion // Item properties

        #region Schema Item Type properties

        #region __SchemaItem schema item type properties

        /// <summary>
        /// Properties of the __SchemaItem type. "ItemType" here holds the same string as
        /// ITEM_PROPERTY_ITEMTYPE, while "Name" and "Namespace" occur nowhere else in the class.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_ISABSTRACT = "IsAbstract";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_ISROOT = "IsRoot";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_ITEMTYPE = "ItemType";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_NAME = "Name";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_NAMESPACE = "Namespace";

        #endregion

        #region __SchemaProperty item type properties

        /// <summary>
        /// Properties of the __SchemaProperty type. ItemTypeGUID refers by GUID to the owning item
        /// type, and CanBeNull and DefaultValue sit alongside Type.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_ITEMTYPEGUID = "ItemTypeGUID";
        /// <summary>
        /// "Type" is also the value of ALBUM_PROPERTY_TYPE and MESSAGEEX_PROPERTY_TYPE, so the type
        /// of a schema record has to be checked before this property is read.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE = "Type";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_CANBENULL = "CanBeNull";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_DEFAULTVALUE = "DefaultValue";

        #endregion

        #region __SchemaInheritance item type properties

        /// <summary>
        /// __SchemaInheritance relates two records through SubjectGUID and ObjectGUID, and
        /// InheritanceType records the kind of relation. Both ends are referenced by GUID rather
        /// than by type name.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_SUBJECTGUID = "SubjectGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_OBJECTGUID = "ObjectGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_INHERITANCETYPE = "InheritanceType";

        #endregion

        #endregion // Item Type properties

        #region Schema Property Types

        /// <summary>
        /// Seven lowercase type tokens are defined: date, bool, int, float, guid, string and blob.
        /// They are compared as whole strings, so "Date" or "Int" with a capital letter would not
        /// match any of them.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_DATE = "date";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_BOOL = "bool";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_INT = "int";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_FLOAT = "float";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_GUID = "guid";
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_STRING = "string";
        /// <summary>
        /// "blob" is the last of the seven tokens. A new property type added here needs a new
        /// lowercase token distinct from these seven.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_PROPERTY_TYPE_BLOB = "blob";

        #endregion // Schema Property Types


    }
}
