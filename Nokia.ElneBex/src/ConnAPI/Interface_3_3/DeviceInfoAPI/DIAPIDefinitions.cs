/*
 * Declares the native layouts for device, operator and platform information, a callback object
 * made of one pointer to a table of four function-pointer delegates, those delegate types, and
 * flag constants.
 */
using System;
using System.Runtime.InteropServices;

namespace Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI
{
	internal class DIAPIDefinitions
	{
		#region -------------  Structures and delegates  ------------
        /// <summary>
        /// Text fields are raw UTF-16 pointers, not marshaled strings, so reading one needs unsafe
        /// code such as new string(pstrSN).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DIAPI_DEVICE_INFO
        {
            public int dwSize;
            public unsafe char* pstrBTAddress;
            public unsafe char* pstrSN;
            public unsafe char* pstrDeviceType;
            public unsafe char* pstrSWVersion;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DIAPI_OPERATOR_INFO
        {
            public int dwSize;
            public int dwCountryCode;
            public int dwCountryCodeInter;
            public int dwNetworkCode;
            public unsafe char* pstrOperatorName;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DIAPI_PLATFORM_INFO
        {
            public int dwSize;
            public int dwPlatformID;
            public int dwPlatformVersion;
            public int dwPlatformSWBuild;
        }

        /// <summary>
        /// Its only field points at an IDIAPINotify_vtbl, giving the shape of an object whose first
        /// word locates its method table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct IDIAPINotify
        {
            internal IntPtr _vptr;
        }
		/// <summary>
		/// Field order fixes slot order: battery, network, operator, then connection lost. The
		/// delegates must stay referenced while native code holds their pointers, or the garbage
		/// collector may reclaim them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct IDIAPINotify_vtbl
		{
			[MarshalAs(UnmanagedType.FunctionPtr)]
			internal OnDIAPINotifyBattery OnDIAPINotifyBatteryCallback;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			internal OnDIAPINotifyNetwork OnDIAPINotifyNetworkCallback;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			internal OnDIAPINotifyOperator OnDIAPINotifyOperatorCallback;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			internal OnDIAPIConnectionLost OnDIAPIConnectionLostCallback;
		}

		internal delegate uint OnDIAPIConnectionLost();
		internal delegate uint OnDIAPINotifyBattery( uint dwParam, uint dwBatteryLevel, uint dwPowerStatus );
		internal delegate uint OnDIAPINotifyNetwork( uint dwParam, uint dwNetworkLevel );
		/// <summary>
		/// Operator details arrive by pointer and are read in place; the operator name is again a
		/// raw character pointer.
		/// </summary>
		internal unsafe delegate uint OnDIAPINotifyOperator( uint dwParam, DIAPI_OPERATOR_INFO* pOperatorInfo );
        #endregion
		#region -------------  Constants  --------------

		/// <summary>
		/// Notification kinds are separate bits, so battery | operator = 5.
		/// </summary>
		public const int DIAPI_NOTIFY_BATTERY	= 0x00000001;
		public const int DIAPI_NOTIFY_NETWORK	= 0x00000002;
		public const int DIAPI_NOTIFY_OPERATOR	= 0x00000004;

		public const int DIAPI_RUNNING_ON_BATTERY			= 0x00000001;
		public const int DIAPI_RUNNING_ON_EXTERNAL_SOURCE = 0x00000002;

		public const int DIAPI_CURRENT_OPERATOR	= 0x00000001;
		public const int DIAPI_HOME_OPERATOR	= 0x00000002;

        #endregion
    }
}
