/*
 * Holds the string names shared by thumbnail events and thumbnail items: namespace strings plus
 * property names such as Type, GUID, Size, Width and Draft. The class is abstract and only has
 * constants, so it is never instantiated. C# const values are copied into the callers that use
 * them, so changing one means rebuilding those callers.
 */
namespace Nokia.MPlatform.MThumbnailService
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("8D6E90D4-F379-4C17-87E6-C70AA91A089D")]
    public abstract class MThumbnailServiceConstants
    {
        /// <summary>
        /// Together with THUMBNAIL_EVENT_PROPERTY_TYPE, this forms the key that
        /// MThumbnailServiceClass uses to read and rewrite an event's type.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_EVENT_NS = "http://www.nokia.com/Me2e/ns/thumbnail#event";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_EVENT_PROPERTY_TYPE = "Type";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_EVENT_PROPERTY_THUMBNAIL = "Thumbnail";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_NS = "http://www.nokia.com/Me2e/ns/thumbnail";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_GUID = "GUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_ITEMGUID = "ItemGUID";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_LASTMODIFIEDDATE = "LastModifiedDate";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_SOURCE = "Source";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_FORMAT = "Format";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_SIZE = "Size";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_DATA = "Data";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_WIDTH = "Width";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_HEIGHT = "Height";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_DRAFT = "Draft";
        /// <summary>
        /// Has the same text as THUMBNAIL_EVENT_PROPERTY_THUMBNAIL but is a separate constant, so
        /// editing one leaves the other unchanged.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string SCHEMA_TYPE_THUMBNAIL = "Thumbnail";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_INTERNAL_NS = "http://www.nokia.com/Me2e/ns/thumbnail#internal";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PROPERTY_CREATEDRAFT = "CreateDraft";
        [MarshalAs(UnmanagedType.BStr)]
        public const string THUMBNAIL_PLUGIN_SOURCE_MPLATFORM = "MPlatform";
    }
}
