/*
 * Carries a device event's info together with the media type it came on.
 */
namespace Nokia.ElneBex
{
    public class CONADeviceEventArgs
    {
        private MediaType mediaType;
        private DeviceEventInfo eventInfo;

        public CONADeviceEventArgs(DeviceEventInfo eventInfo, MediaType mediaType)
        {
            this.eventInfo = eventInfo;
            this.mediaType = mediaType;
        }

        public MediaType MediaType { get { return this.mediaType; } }


        public DeviceEventInfo EventInfo { get { return this.eventInfo; } }

    }
}
