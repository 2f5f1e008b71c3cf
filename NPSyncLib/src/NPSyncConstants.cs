/*
 * Holds constants shared by the sync code: a timeout, item and MIME type names, and the parameter
 * keys and namespaces carried by sync events.
 */
using System;

//
// this class contains the constants needed for the synchronization process
//
namespace Nokia.NokiaPhotos.NPSyncLib
{
    public class NPSyncConstants
    {
        public const Int32 NP_CLIENT_TIMEOUT = 300000;

        public const string M_ITEM_TYPE_2XDEVICE = "application/vnd.nokia.me2e.2xdevice";

        // LBIMPORT_MODDED - jump start
    	public const string LBMIMETYPE_3GPP		= "video/3gpp";
    	/// <summary>
    	/// Standard MIME type names for MP4 video and JPEG images, alongside the 3GPP one above.
    	/// </summary>
    	public const string LBMIMETYPE_MP4		= "video/mp4";
        public const string LBMIMETYPE_JPG		= "image/jpeg";
        // LBIMPORT_MODDED - jump end

        //
        // constants for communication between EventManagers and ExchangeManagers
        //
        public const string NP_SYNCH_EVENT_PARAM_PROGRESSPERCENT = "sync_event_parameter_progresspercent";
        /// <summary>
        /// These values are keys shared by the senders and readers of sync events, so each must be
        /// spelled the same on both sides. As consts they are copied into calling code when it is
        /// compiled, so a changed value reaches other assemblies only after they are rebuilt.
        /// </summary>
        public const string NP_SYNCH_EVENT_PARAM_TOTAL = "sync_event_parameter_total";
        public const string NP_SYNCH_EVENT_PARAM_DONE = "sync_event_parameter_done";
        public const string NP_SYNCH_EVENT_PARAM_STATUS = "sync_event_parameter_status";
        public const string NP_SYNCH_EVENT_PARAM_DEVICE = "sync_event_parameter_devive";
        public const string NP_SYNCH_EVENT_PARAM_ITEM = "sync_event_parameter_item";
        public const string NP_SYNCH_EVENT_PARAM_ITEMS = "sync_event_parameter_items";
        public const string NP_SYNCH_EVENT_PARAM_SYNCDIRECTION = "sync_event_parameter_syncdirection";
        public const string NP_SYNCH_EVENT_PARAM_SYNCRESULT = "sync_event_parameter_syncresult";
        public const string NP_SYNCH_EVENT_PARAM_IGNOREREASON = "sync_event_parameter_ignorereason";
        public const string NP_SYNCH_EVENT_EMCLIENTSYNCDIRECTION = "sync_event_emclientsyncdirection";
        public const string NP_SYNCH_EVENT_PARAM_ITEMEVENTTYPE = "sync_event_parameter_itemseventtype";

        /// <summary>
        /// This is the namespace paired with the NP_SYNCH_EVENT_PARAM_* keys, and it is distinct
        /// from NP_SYNCEVENT_NAMESPACE below.
        /// </summary>
        public const string NP_SYNCH_EVENT_NS = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore";

        // The names the 2.x sync manager reads: the sync service's event namespace and the same
        // parameter keys as above.
        public const string NP_SYNCEVENT_NAMESPACE = Nokia.MPlatform.MSynchronizationService.MSyncConstants.SYNC_EVENT_NS;
        /// <summary>
        /// Only four of the keys above have aliases: DONE, ITEM, PROGRESSPERCENT and TOTAL.
        /// NP_SYNCEVENT_PARAM_DONE, for example, is "sync_event_parameter_done".
        /// </summary>
        public const string NP_SYNCEVENT_PARAM_DONE = NP_SYNCH_EVENT_PARAM_DONE;
        public const string NP_SYNCEVENT_PARAM_ITEM = NP_SYNCH_EVENT_PARAM_ITEM;
        public const string NP_SYNCEVENT_PARAM_PROGRESSPERCENT = NP_SYNCH_EVENT_PARAM_PROGRESSPERCENT;
        public const string NP_SYNCEVENT_PARAM_TOTAL = NP_SYNCH_EVENT_PARAM_TOTAL;


        /// <summary>
        /// Instances carry no state, since every member is a constant read through the type name.
        /// </summary>
        public NPSyncConstants()
        {
        }

    }
}
