/*
 * Holds compile-time constants shared across the application: MIME type strings that identify
 * kinds of stored items, namespace URIs for online-sharing tags and GeoRSS data, and a size limit
 * for text notes.
 */
namespace Nokia.NokiaPhotos
{
    internal class Constants
    {
        //Constants for MDE/LB types
        public const string LBMIMETYPE_BLOG = "application/vnd.nokia.lifeblog.blogpost";
        public const string LBMIMETYPE_LBMMS = "application/vnd.nokia.lifeblog.mms";
        public const string LBMIMETYPE_LBSMS = "application/vnd.nokia.lifeblog.sms";
        public const string LBMIMETYPE_LBVMG = "application/vnd.nokia.lifeblog.vmg";
        public const string LBMIMETYPE_PCMMS = "application/vnd.nokia.pcsuite.mms";
        public const string LBMIMETYPE_AUDIO = "audio/amr";
        public const string LBMIMETYPE_JPG = "image/jpeg";
        public const string LBMIMETYPE_TEXT = "text/plain";
        public const string LBMIMETYPE_3GPP = "video/3gpp";
        public const string LBMIMETYPE_MP4 = "video/mp4";

        /// <summary>
        /// Image MIME types listed separately from the MDE/LB group above; each is a standard
        /// registered type string.
        /// </summary>
        public const string LBMIMETYPE_GIF = "image/gif";
        public const string LBMIMETYPE_BMP = "image/bmp";
        public const string LBMIMETYPE_TIFF = "image/tiff";

        public const string NPMIMETYPE_VMW = "video/x-ms-wmv";

        public const string NPMIMETYPE_AVI = "video/avi";

        /// <summary>
        /// Unlike GEORSS_NS, this URI ends in a fragment, so callers get the exact category scheme
        /// string and need not append anything.
        /// </summary>
        public const string NOKIA_ONLINE_SHARING_TAGS_NS = "http://schemas.nokia.com/onlinesharing/2006/category#tags";
        public const string GEORSS_NS = "http://www.georss.org/georss";     // "http://www.georss.org/georss/point" for < 2.0

        public const int MAX_TEXT_NOTE_SIZE = 1024;
    }
}
