/*
 * MIME type strings for the kinds of items the store holds: standard image, audio, video and text
 * types, and vnd. vendor types for albums, tags, messages, contacts, call logs and context items.
 * Like the other constant class, these are compiled into every caller, and the exact spelling
 * matters wherever they are compared as ordinary strings.
 */
namespace Nokia.MPlatform.MDataStore
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("7E84B8E4-9360-4F52-AC8F-04BF53E5C378")]
    public abstract class MItemTypeConstants
    {
        /// <summary>
        /// The vendor types use two sub-prefixes, mde and nos, and each type must carry the right
        /// one: ITEM_TYPE_CONTACT uses nos while ITEM_TYPE_CONTACTCONTEXT uses mde.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_ALBUM = "application/vnd.nokia.mde.album";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_AUDIO_AMR = "audio/amr";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_CALENDARCONTEXT = "application/vnd.nokia.mde.calendarcontext";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_CALLOG = "application/vnd.nokia.mde.callog";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_CONTACT = "application/vnd.nokia.nos.contact";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_CONTACTCONTEXT = "application/vnd.nokia.mde.contactcontext";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_CONTACTGROUP = "application/vnd.nokia.nos.contactgroup";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_IMAGE_BMP = "image/bmp";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_IMAGE_GIF = "image/gif";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_IMAGE_JPEG = "image/jpeg";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_IMAGE_PNG = "image/png";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_IMAGE_TIFF = "image/tiff";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_LOCATIONCONTEXT = "application/vnd.nokia.mde.locationcontext";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_MESSAGEEX = "application/vnd.nokia.nos.messageex";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_MMS = "application/vnd.nokia.mde.mms";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_SMS = "application/vnd.nokia.mde.sms";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_TAG = "application/vnd.nokia.mde.tag";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_TEXT_PLAIN = "text/plain";
        /// <summary>
        /// The generic binary type, for content that has no more specific kind.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_UNKNOWN_BINARY = "application/octet-stream";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_3GPP = "video/3gpp";
        /// <summary>
        /// A separate type from ITEM_TYPE_VIDEO_3GPP, not an alias of it.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_3GPP2 = "video/3gpp2";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_AVI = "video/avi";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_MP4 = "video/mp4";
        /// <summary>
        /// Keeps its mixed case as written, unlike the lower-case values around it.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_MP4V_ES = "video/MP4V-ES";
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_MPEG = "video/mpeg";
        /// <summary>
        /// The x- prefix marks an unregistered subtype.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public const string ITEM_TYPE_VIDEO_WMV = "video/x-ms-wmv";
    }
}
