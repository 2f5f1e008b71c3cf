using System;
using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;
using Nokia.ElneBex.ConnAPI.Interface_3_1;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Specifies information about a connection to Connection Framework.
    /// </summary>
    public class CONAConnectionInfo
    {
        

        /// <summary>
        /// A long holds every UInt32 device ID without a sign change.
        /// </summary>
        long deviceId;
        private string deviceName;
        private string address;
        private MediaType mediaType;
        private uint state;

        /// <summary>
        /// Gets the device ID.
        /// </summary>
        public long DeviceId
        {
            get { return this.deviceId; }
        }


        /// <summary>
        /// Gets the media type.
        /// </summary>
        public MediaType MediaType
        {
            get { return this.mediaType; }
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string DeviceName
        {
            // Never null; a missing name reads as an empty string.
            get { return this.deviceName ?? String.Empty; }
        }

        /// <summary>
        /// Gets the device address.
        /// </summary>
        public string Address
        {
            get { return this.address ?? String.Empty; }
        }

        /// <summary>
        /// Gets whether the device is paired.
        /// </summary>
        public bool IsPaired
        {
            // Paired and unpaired are separate bits, so both can be false, for example when the
            // state is 0.
            get { return ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_IS_DEVICE_PAIRED_BOOL(this.state); }
        }

        /// <summary>
        /// Gets whether the device is unpaired.
        /// </summary>
        public bool IsUnpaired
        {
            get { return ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_IS_DEVICE_UNPAIRED_BOOL(this.state); }
        }

        /// <summary>
        /// Gets whether the device is trusted by PC Suite.
        /// </summary>
        public bool IsPCSuiteTrusted
        {
            get { return ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_IS_PCSUITE_TRUSTED_BOOL(this.state); }
        }

        /// <summary>
        /// Gets whether the device is a wrong mode.
        /// </summary>
        public bool IsWrongMode
        {
            get { return ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_IS_DEVICE_WRONG_MODE_BOOL(this.state); }
        }

        /// <summary>
        /// Copies one marshaled connection record. The raw state is kept and decoded on each flag
        /// read.
        /// </summary>
        internal static CONAConnectionInfo Create(ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_CONNECTION_INFO info)
        {
            CONAConnectionInfo csci = new CONAConnectionInfo();
            csci.deviceId = info.dwDeviceID;
            csci.deviceName = info.strDeviceName;
            csci.address = info.strAddress;
            // The media type is derived from dwMedia, not copied as is.
            csci.mediaType = (MediaType)PCCSTypeDefinitions.CONAPI_GET_MEDIA_TYPE(info.dwMedia);
            csci.state = info.dwState;
            
            return csci;
        }

      
    }
}
