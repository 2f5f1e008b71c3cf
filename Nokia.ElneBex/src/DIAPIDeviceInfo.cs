/*
 * Read-only snapshot, from outside, of a device's Bluetooth address, serial number, type and
 * software version. It is built only through Create or a subclass, since the constructor and
 * setters are protected.
 */
using System;
using Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI;

namespace Nokia.ElneBex
{
    public class DIAPIDeviceInfo
    {
        private string bluetoothAddress;
        private string serialNumber;
        private string deviceType;
        private string softwareVersion;

        protected DIAPIDeviceInfo()
        {
		
        }

        public String BluetoothAddress
        {
            get { return bluetoothAddress; }
            protected set { bluetoothAddress = value; }
        }

        public String SerialNumber
        {
            get { return serialNumber; }
            protected set { serialNumber = value; }
        }

        public String DeviceType
        {
            get { return deviceType; }
            protected set { deviceType = value; }
        }

        public String SoftwareVersion
        {
            get { return softwareVersion; }
            protected set { softwareVersion = value; }
        }


        #region Static members

		internal static unsafe DIAPIDeviceInfo Create(ConnAPI.Interface_3_3.DeviceInfoAPI.DIAPIDefinitions.DIAPI_DEVICE_INFO devInfo)
        {
            DIAPIDeviceInfo result = new DIAPIDeviceInfo();
            // new string(char*) copies characters up to the first null terminator into a managed
            // string, so the result no longer depends on the native buffer. Each pointer must be
            // valid and terminated.
            result.BluetoothAddress = new string(devInfo.pstrBTAddress);
            result.DeviceType = new string(devInfo.pstrDeviceType);
            result.SerialNumber = new string(devInfo.pstrSN);
            result.SoftwareVersion = new string(devInfo.pstrSWVersion);
            return result;
        }

        #endregion
    }
}
