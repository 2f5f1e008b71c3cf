/*
 * Turns a native device record from the device management interface into a managed, read-only
 * description of a phone. Create copies the name, manufacturer, model and serial strings. It
 * unpacks the record's native array of connection entries into managed objects. It then attaches
 * either the general, product and icon info passed in or new empty ones. IsPCSuiteConnected
 * answers from the unpacked connections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Instances come only from Create or a subclass, since the constructor is protected and none
    /// of the fields has a setter.
    /// </summary>
    public class CONADeviceInfo
    {
        private string deviceName;
        private string manufacturer;
        private string model;
        private string serialNumber;
        private List<CONAConnectionInfo> connectionInfo;
        private CONADeviceProductInfo productInfo;
        private CONADeviceGeneralInfo generalInfo;
        private CONAIconInfo iconInfo;

        /// <summary>
        /// Constructor for CONADeviceInfo class 
        /// </summary>
        protected CONADeviceInfo() { }

        public string Name { get { return deviceName; } }
        public string Manufacturer { get { return manufacturer; } }
        public string Model { get { return model; } }
        public string SerialNumber { get { return serialNumber; } }
        public List<CONAConnectionInfo> ConnectionInfo { get { return connectionInfo; } }
        public CONADeviceProductInfo ProductInfo { get { return productInfo; } }
        public CONADeviceGeneralInfo GeneralInfo { get { return generalInfo; } }
        public CONAIconInfo IconInfo { get { return iconInfo; } }

        /// <summary>
        /// True as soon as one connection reports IsPCSuiteTrusted; with no connections the loop
        /// never runs and the result is false.
        /// </summary>
        public bool IsPCSuiteConnected
        {
            get
            {
                foreach (CONAConnectionInfo connection in connectionInfo)
                {
                    if (connection.IsPCSuiteTrusted)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Convenience overload that pairs the device with freshly constructed general, product and
        /// icon info objects.
        /// </summary>
        internal static CONADeviceInfo Create(DMAPIDefinitions.CONAPI_DEVICE device)
        {
            return CONADeviceInfo.Create(device, new CONADeviceGeneralInfo(), new CONADeviceProductInfo(), new CONAIconInfo());
        }

        internal static CONADeviceInfo Create(DMAPIDefinitions.CONAPI_DEVICE device, CONADeviceGeneralInfo generalInfo, CONADeviceProductInfo productInfo, CONAIconInfo iconInfo)
        {
            CONADeviceInfo deviceInfo = new CONADeviceInfo();
            deviceInfo.deviceName = device.strFriendlyName;
            deviceInfo.manufacturer = device.strManufacturer;
            deviceInfo.model = device.strModel;
            deviceInfo.serialNumber = device.strSerialNumber;
            deviceInfo.connectionInfo = GetConnectionInfos(device);
            deviceInfo.productInfo = productInfo;
            deviceInfo.generalInfo = generalInfo;
            deviceInfo.iconInfo = iconInfo;
            return deviceInfo;
        }

        /// <summary>
        /// Reads dwNumberOfItems structures laid out back to back starting at pItems. Entries for
        /// which CONAConnectionInfo.Create returns null are dropped, so the list can be shorter
        /// than the native count, and a count of zero gives an empty list.
        /// </summary>
        private static List<CONAConnectionInfo> GetConnectionInfos(DMAPIDefinitions.CONAPI_DEVICE device)
        {
            List<CONAConnectionInfo> items = new List<CONAConnectionInfo>();
            IntPtr ptr = device.pItems;
            for (int i = 0; i < device.dwNumberOfItems; i++)
            {
                DMAPIDefinitions.CONAPI_CONNECTION_INFO connInfo = (DMAPIDefinitions.CONAPI_CONNECTION_INFO)Marshal.PtrToStructure(
                ptr, typeof(DMAPIDefinitions.CONAPI_CONNECTION_INFO));
                CONAConnectionInfo connection = CONAConnectionInfo.Create(connInfo);
                if (connection != null)
                {
                    items.Add(connection);
                }
                // Advances by the marshalled structure size, so with a size of 40 the third entry
                // is read at pItems plus 80.
                ptr = (IntPtr)((int)ptr + Marshal.SizeOf(typeof(DMAPIDefinitions.CONAPI_CONNECTION_INFO)));
            }
            return items;

        }
    }
}
