namespace Nokia.MPlatform.MOviShareTransfer
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class contains all Ovi Share (http://share.ovi.com) specific constants
    /// </summary>
    [ComVisible(true)]
    public class MOviShareConstants
    {
        /// <summary>
        /// This is the Ovi Share meta data namespace. 
        /// </summary>
        public const string OVI_SHARE_NS = "http://www.nokia.com/Me2e/ns/ovisharetransfer";

        /// <summary>
        /// Ovi Share channel transfer items have as their format MIME-type "application/vnd.nokia.ovishare.channel"
        /// </summary>
        public const string ITEM_TYPE_CHANNEL = "application/vnd.nokia.ovishare.channel";

        /// <summary>
        /// Property name for channel publishing rights
        /// </summary>
        public const string CHANNEL_PROPERTY_ACCESS = "ChannelAccess";
    }
}
