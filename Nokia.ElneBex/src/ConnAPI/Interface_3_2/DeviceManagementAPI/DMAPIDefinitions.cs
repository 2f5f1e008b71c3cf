using System;
using System.Runtime.InteropServices;
using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;
using Nokia.ElneBex.ConnAPI.Interface_3_1;

namespace Nokia.ElneBex.ConnAPI.Interface_3_2.DeviceManagementAPI
{
    /// <summary>
    /// Inherits the 3.1 definitions, so earlier structures and constants stay reachable through
    /// this type.
    /// </summary>
    abstract class DMAPIDefinitions : Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions 
    {

        /// <summary>
        /// Uses a bit distinct from the other data type request flags, so it can be combined with
        /// them.
        /// </summary>
        internal const uint CONAPI_DEVICE_ICON_INFO = 0x10000000;  // This flag is used to request device's icon info


        internal struct CONAPI_DEVICE_INFO_ICON
        {
            // Size in bytes of the structure
            public int dwSize;
            // 0 = "Color bitmap", 1 = "Monochrome bitmap"
            public int dwParam;
            //  For future usage. 
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pstrTarget;
            //  Size of pData
            public int dwDataLength;
            //  Payload data
            public IntPtr pData;
        }
    }
}
