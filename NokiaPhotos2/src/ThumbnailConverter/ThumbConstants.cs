/*
 * Defines string constants shared by code that reads or writes thumbnail records. They cover the
 * record and field names, the namespace URI that scopes those names, and the MIME types used with
 * thumbnail data. Because they are compile-time constants, referencing assemblies copy the values
 * at build time and must be rebuilt if one changes.
 */
namespace Nokia.NokiaPhotos.ThumbnailConverter
{
	/// <summary>
	/// Constants used for thumbnail data.
	/// </summary>
	public class ThumbConstants
	{
        public const string MTHUMBNAIL = "Thumbnail";
        public const string THUMB_GUID = "GUID";
        public const string THUMB_ITEMGUID = "ItemGUID";
        public const string THUMB_LASTMODIFIED = "LastModifiedDate";
        public const string THUMB_SOURCE = "Source";
        public const string THUMB_FORMAT = "Format";
        public const string THUMB_SIZE = "Size";
        public const string THUMB_DATA = "Data";
        public const string THUMB_WIDTH = "Width";
        public const string THUMB_HEIGHT = "Height";
        public const string THUMB_DRAFT = "Draft";
        
        public const string THUMB_NS = "http://www.nokia.com/Me2e/ns/thumbnail";

        public const string NPIMAGE_JPEG_MIME = "image/jpeg";
        public const string NPBLOG_MIME = "application/vnd.nokia.lifeblog.blogpost";
        public const string NPTEXT_PLAIN_MIME = "text/plain";
        public const string NPAUDIO_AMR_MIME = "audio/amr";
    }
}
