namespace Nokia.NokiaPhotos.Utilities
{
    using System.Windows;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

    /// <summary>
    /// Help topic ids
    /// </summary>
    public enum NPHelpTopicIDs
    {
        /// <summary>
        /// Online guide for Nokia Photos main view
        /// </summary>
        ID_HELP_MAIN = 0,

        // Legacy IDs from Lifeblog, reserved 1201-1300
        /// <summary>
        /// Backup to media
        /// </summary>
        ID_HELP_BACKUP = 1201,

        /// <summary>
        /// Restore from media
        /// </summary>
        ID_HELP_RESTORE = 1202,

        /// <summary>
        /// Post to web log
        /// </summary>
        ID_HELP_WEBLOG_POST = 1203,

        /// <summary>
        /// Add folder
        /// </summary>
        ID_HELP_ADD_FOLDER = 1205,

        /// <summary>
        /// Add album
        /// </summary>
        ID_HELP_ADD_ALBUM = 1206,

        /// <summary>
        /// Add web feed
        /// </summary>
        ID_HELP_ADD_WEBFEED = 1207,

        /// <summary>
        /// Properties
        /// </summary>
        ID_HELP_PROPERTIES = 1208,

        /// <summary>
        /// Attaching a location tag
        /// </summary>
        ID_HELP_ATTACH_LOC_TAG = 1209,

        /// <summary>
        /// Attach a context tag
        /// </summary>
        ID_HELP_ATTACH_CONT_TAG = 1210,

        /// <summary>
        /// Slideshow settings
        /// </summary>
        ID_HELP_SLIDESHOW_SETTINGS = 1211,

        /// <summary>
        /// Settings
        /// </summary>
        ID_HELP_SETTINGS = 1212,

        // From NPText entries, reserved 1213-1300
        /// <summary>
        /// Order prints
        /// </summary>
        ID_HELP_ORDER_PRINTS = 1213,

        /// <summary>
        /// Optimise videos for various formats
        /// </summary>
        ID_HELP_OPTIMISE_VIDEOS = 1214,

        /// <summary>
        /// Talmedor create
        /// </summary>
        ID_HELP_TALMEDOR_MAKE = 1215,

        /// <summary>
        /// Talmedor settings
        /// </summary>
        ID_HELP_TALMEDOR_SETTINGS = 1216,

        /// <summary>
        /// Export selected item
        /// </summary>
        ID_HELP_EXPORT = 1217,

        /// <summary>
        /// Image editing
        /// </summary>
        ID_HELP_IMAGE_EDIT = 1218,
        
        /// <summary>
        /// Search by place help topic ID
        /// </summary>
        ID_HELP_SEARCH_PLACE = 1219,

        /// <summary>
        /// Stack viewer help topic ID
        /// </summary>
        ID_HELP_STACK_VIEWER = 1220
    };
}
