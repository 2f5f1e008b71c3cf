using System;using System.Runtime.InteropServices;using static Nokia.ElneBex.ConnAPI.Interface_3_1.PCCSTypeDefinitions;

namespace Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI
{
	/// <summary>
	/// Static P/Invoke declarations for PCCS_ABAPI.dll. Every call returns a DIAPI error code as
	/// uint, and callers must check it themselves because nothing here throws on failure.
	/// </summary>
	class DeviceInfoAPI
	{
		#region API Version
		/// <summary>
		/// Version values passed to DIAPI_Initialize. 0x0A is 10 and 0x0B is 11, matching the "11
		/// (DIAPI_VERSION_1_1)" that DIAPI_GetAPIVersion reports.
		/// </summary>
		public const uint DIAPI_VERSION_10										= 0x0000000A;
		public const uint DIAPI_VERSION_11										= 0x0000000B;
		#endregion


		#region API methods
		/// ======================================================================
		/// <summary>
		/// Initializes the API. 
		/// </summary>
		/// <param name="dwAPIVersion">[in] The supported API version.</param>
		/// <param name="pdwParam">[out] Should not be used. Pass NULL.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution. 
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter. 
		/// 		 DIAPI_ERROR_INITIALIZATION_FAILED	- Backend DLL initialization failed. 
		/// 		 DIAPI_ERROR_TERMINATING			- Device Info API is ini terminated state.
		/// 		 DIAPI_ERROR_VERSION_IS_NOT_SUPPORTED - Version not supported.</returns>
		/// <seealso cref="DIAPI_Terminate"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_Initialize(uint dwAPIVersion, uint* pdwParam);


		/// ======================================================================
		/// <summary>
		/// Terminates the DIAPI - releases used allocated objects and closes the log. After DIAPI_Termiante() is called,
		/// no DIAPI methods can be used (Except DIAPI_Initialize, of course).
		/// </summary>
		/// <param name="pdwParam">[out] Should not be used. Pass NULL.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution. 
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter. 
		/// 		 DIAPI_ERROR_FAIL - DIAPI internal failure.</returns>
		/// <seealso cref="DIAPI_Initialize"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_Terminate(uint *pdwParam);

		
		/// ======================================================================
		/// <summary>
		/// Returns the version that was set in the DIAPI_Initialize API function.
		/// </summary>
		/// <param name="dwAPIVersion">[out] The API version supported by the backends.
		///								   Equals to 11 (DIAPI_VERSION_1_1) in this version.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution. 
		///			 DIAPI_ERROR_NOT_INTIALIZED - API is not initialized.
		/// 		 DIAPI_ERROR_FAIL - DIAPI internal failure.</returns>
		/// <seealso cref="DIAPI_Initialize"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_GetAPIVersion(out uint dwAPIVersion);
		

		/// ======================================================================
		/// <summary>
		/// OpenHandle - Opens a handle to the PC Suite server (PCCS_AS.exe). 
		/// </summary>
		/// <param name="pstrSN">[in] Serial number for the case where the user has several devices connected. 
		/// 					NULL for backward compatibility (the first device from the Device Manager's list).</param>
		///	<param name="pdwMedia">[in, out] The media to be opened. 
		///	 							  DIAPI_MEDIA_RAPUYAMA return value indicates that RapuyamaAS.exe is used. </param>
		/// <param name="dwParam"> [in] [optional] character set current code page. dwParam 20127 means ASCII.
		/// 					If dwParam = 0 then system ANSI code page is used. </param>
		/// <param name="phDIAPIHandle">[out] Pointer to a handle to the DIAPI_Handle object. The handle returned in 
		/// 							this variable must be passed to other API. The handle is actually a pointer.
		/// 							The upper 32 bits are the PCCS connection instance handle. 
		///								The lower 32 bits are the pointer to DIAPI_Handle.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution.
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter. 
		/// 		 DIAPI_ERROR_NOT_INTIALIZED_DEVICEINFOAPI - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_PCCS_SERVERNOTBOOTED - PCSuite NOT running
		/// 		 DIAPI_ERROR_PCCS_CLIENTCONNECTFAIL - PCCS connection error
		/// 		 DIAPI_ERROR_CONAPI_FAILED - PCCS CONAPI configuration related error
		/// 		 DIAPI_ERROR_DIAPI_FAILED - PCCS CMS related error
		/// 		 DIAPI_ERROR_CONAPI_DEVICE_NOT_CONNECTED - CONAPI cannot get the device configuration 
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - The phDIAPIHandle argument could not be created.
		/// 		 DIAPI_ERROR_OPEN_HANDLE_FAILED - DIAPI cannot obtain custom connection instance.
		/// 		 DIAPI_ERROR_MEDIA - The device is not connected and hence no media can be input. Or media is not available. 
		///									Attempted to open a handle with media DIAPI_MEDIA_USBCABLE, but device not connected by USB cable. 
		///									Attempted to open a handle with media DIAPI_MEDIA_IRDA, but device not connected by Infrared.
		///									Attempted to open a handle with media DIAPI_MEDIA_BT, but device not connected by Bluetooth.
		///									Attempted to open a handle with media DIAPI_MEDIA_WLAN, but device not connected by wireless local area network.
		///									Attempted to open a handle with media DIAPI_MEDIA_RAPUYAMA, but device not connected by RapuyamaAS.exe.
		///									Attempted to open a handle with media DIAPI_MEDIA_CUSTOM, but there is no backend which supports the media.
		/// 		 DIAPI_ERROR_UNSUPPORTED_MEDIA - Attempted to open a handle with media DIAPI_MEDIA_CUSTOM, but CONA instance opened fails (Unsupported media by Equuleus AS).
		/// 		 DIAPI_ERROR_SERVICE_ALREADY_INUSE - Service already in use.
		/// 		 DIAPI_ERROR_FAIL - Unknown error. E.g. serial number does not match with any connected device.</returns>
		/// <seealso cref="DIAPI_CloseHandle"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_OpenHandle(
				string pstrSN,
				ref uint pdwMedia,
				Int32 dwParam,
				out IntPtr phDIAPIHandle);


		/// ======================================================================
		/// <summary>
		/// CloseHandle - Closes a handle and clears the memory. If CloseHandle returns DIAPI_ERROR_FAIL, 
		/// the function sets the handle argument to NULL.
		/// </summary>
		/// <param name="phDIAPIHandle">[in] Pointer to a handle to the DIAPI_Handle object.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution.
		/// 		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_FAIL - Memory clearing failed.</returns>
		/// <seealso cref="DIAPI_OpenHandle"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_CloseHandle(IntPtr phDIAPIHandle);


		/// ======================================================================
		/// <summary>
		/// GetDeviceInfo - Returns information about the device. View DIAPI_DEVICE_INFO. 
		/// </summary>
		/// <param name="hDIAPIHandle">[in] Pointer to a valid handle. Obtained from DIAPI_OpenHandle</param>
		/// <param name="dwParam">[in] [optional] Character set current code page. dwParam 20127 means ASCII. 
		/// 						example for Russian character set CP1251 dwParam 1251.
		/// 						If dwParam = 0 then system ANSI code page is used. </param>
		/// <param name="pDeviceInfo">[out] A pointer to the DIAPI_DEVICE_INFO structure that receives 
		///								the device information. Memory is allocated by DIAPI and the pointer to DIAPI_DEVICE_INFO is
		///								returned. The application cannot access this memory after it is closed 
		///								with the DIAPI_FreeDeviceInfo. The data is not guaranteed to be in valid memory after 
		///								DIAPI_FreeDeviceInfo has been called.</param>
        /// <remarks>
        /// The deviceinfo output using DIAPI_GetDeviceInfo mainly only fill in the following:
        ///	MediaType
        ///	InternalVersion
        ///	ProductVersion
        ///	ProductCode
        ///	Language
        ///	Model
        ///	Imei
        ///	Revision 
        ///	SerialNumber
        /// but 
        /// Status
        /// is NA and has no valid data.
        /// </remarks>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_PCCS_SERVERNOTBOOTED - PCSuite NOT running
		/// 		 DIAPI_ERROR_PCCS_CLIENTCONNECTFAIL - PCCS connection error
		/// 		 DIAPI_ERROR_CONAPI_FAILED - PCCS CONAPI configuration related error
		/// 		 DIAPI_ERROR_DIAPI_FAILED - PCCS CMS related error
		/// 		 DIAPI_ERROR_CONAPI_DEVICE_NOT_CONNECTED - CONAPI cannot get the device configuration 
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - If the pDeviceInfo argument could not be created.
		/// 		 DIAPI_ERROR_INVALID_HANDLE - No connection available or invalid DIAPI handle.
		/// 		 DIAPI_ERROR_OPEN_HANDLE_FAILED - DIAPI cannot obtain custom connection instance.
		/// 		 DIAPI_ERROR_MEDIA - The device is not connected and hence no media can be input. Or media is not available. 
		///									Attempted to open a handle with media DIAPI_MEDIA_USBCABLE, but device not connected by USB cable. 
		///									Attempted to open a handle with media DIAPI_MEDIA_IRDA, but device not connected by Infrared.
		///									Attempted to open a handle with media DIAPI_MEDIA_BT, but device not connected by Bluetooth.
		///									Attempted to open a handle with media DIAPI_MEDIA_WLAN, but device not connected by wireless local area network.
		///									Attempted to open a handle with media DIAPI_MEDIA_RAPUYAMA, but device not connected by RapuyamaAS.exe.
		///									Attempted to open a handle with media DIAPI_MEDIA_CUSTOM, but there is no backend which supports the media.
		/// 		 DIAPI_ERROR_UNSUPPORTED_MEDIA - Attempted to open a handle with media DIAPI_MEDIA_CUSTOM, but CONA instance opened fails (Unsupported media by Equuleus AS). 
		/// 		 DIAPI_ERROR_NOT_IMPLEMENTED - The backend does not implement the method
		/// 		 DIAPI_ERROR_NODATA - The device information is not available
		///			 DIAPI_ERROR_IRDA - Infrared related error.
		/// 		 DIAPI_ERROR_FAIL - Unknown error, e.g. device not responded.</returns>
		/// <seealso cref="DIAPI_FreeDeviceInfo"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_GetDeviceInfo(
				IntPtr hDIAPIHandle,
				Int32 dwParam,
				DIAPIDefinitions.DIAPI_DEVICE_INFO * pDeviceInfo);


		/// ======================================================================
		/// <summary>
		/// FreeDeviceInfo - Frees the memory allocated for the device info pointer.
		/// </summary>
		/// <param name="pDeviceInfo">[in] Pointer to a valid DIAPI_DEVICE_INFO instance</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_FAIL - Unknown error</returns>
		/// <seealso cref="DIAPI_GetDeviceInfo"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_FreeDeviceInfo(DIAPIDefinitions.DIAPI_DEVICE_INFO * pDeviceInfo);


		/// ======================================================================		
		/// <summary>
		/// GetPlatformInfo - To retrieve platform information.
		/// Only for Equuleus or higher devices.
		/// </summary>
		/// <param name="hDIAPIHANDLE">[in] Pointer to a valid DIAPI Handle</param>
		/// <param name="dwParam">[in] reserved</param>
		/// <param name="pPlatformInfo">[out] Pointer to a DIAPI_PLATFORM_INFO structure </param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_NOT_IMPLEMENTED - The backend does not implement the method
		/// 		 DIAPI_ERROR_NOT_INTIALIZED_DEVICEINFOAPI - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_INVALID_HANDLE - No connection available or invalid DIAPI Handle.
		/// 		 DIAPI_ERROR_PCCS_SERVERNOTBOOTED - PCSuite NOT running
		/// 		 DIAPI_ERROR_PCCS_CLIENTCONNECTFAIL - PCCS connection error
		/// 		 DIAPI_ERROR_CONAPI_FAILED - PCCS CONAPI configuration related error
		/// 		 DIAPI_ERROR_DIAPI_FAILED - PCCS CMS related error
		/// 		 DIAPI_ERROR_CONAPI_DEVICE_NOT_CONNECTED - CONAPI cannot get the device configuration 
		/// 		 DIAPI_ERROR_OPEN_HANDLE_FAILED - DIAPI cannot obtain custom connection instance.
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - Memory allocation failed.
		/// 		 DIAPI_ERROR_USB_COMMUNICATION - USB error (usbser.sys)
		/// 		 DIAPI_ERROR_OPERATION_NOT_ALLOWED - phone is locked 
		/// 		 DIAPI_ERROR_FAIL - Unknown error, e.g. device not responded.</returns>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_GetPlatformInfo(
				IntPtr hDIAPIHANDLE,
				Int32 dwParam,
				ref DIAPIDefinitions.DIAPI_PLATFORM_INFO pPlatformInfo);
		
	
		/// ======================================================================		
		/// <summary>
		/// GetBatteryInfo - To retrieve battery information.
		/// For Taurus it could only return less or empty...
		/// </summary>
		/// <param name="hDIAPIHANDLE">[in] Pointer to a valid DIAPI Handle</param> 
		/// <param name="dwParam">[in] reserved</param>
		/// <param name="pdwBatteryLevel">[out] battery level 0-max 100 (%)</param>
		/// <param name="pdwBatteryPowered">[out] If the device is battery operated.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution.
		/// 		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_PCCS_SERVERNOTBOOTED - PCSuite NOT running
		/// 		 DIAPI_ERROR_PCCS_CLIENTCONNECTFAIL - PCCS connection error
		/// 		 DIAPI_ERROR_CONAPI_FAILED - PCCS CONAPI configuration related error
		/// 		 DIAPI_ERROR_DIAPI_FAILED - PCCS CMS related error
		/// 		 DIAPI_ERROR_CONAPI_DEVICE_NOT_CONNECTED - CONAPI cannot get the device configuration 
		/// 		 DIAPI_ERROR_INVALID_HANDLE - No connection available or invalid DIAPI Handle.
		/// 		 DIAPI_ERROR_OPEN_HANDLE_FAILED - DIAPI cannot obtain custom connection instance.
		/// 		 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - Memory allocation failed.
		/// 		 DIAPI_ERROR_USB_COMMUNICATION - USB error (usbser.sys)
		/// 		 DIAPI_ERROR_OPERATION_NOT_ALLOWED - phone is locked 
		///			 DIAPI_ERROR_USB_NODATA - USB error, no data available
		///			 DIAPI_ERROR_FAIL - Unknown failure</returns>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_GetBatteryInfo(
				IntPtr hDIAPIHANDLE,
				Int32 dwParam,
				out Int32 pdwBatteryLevel,
				out Int32 pdwBatteryPowered);
		

		/// ======================================================================		
		/// <summary>
		/// GetNetWorkLevel - Returns network level information.
		/// Supported for Equuleus and above devices.
		/// </summary>
		/// <param name="hDIAPIHANDLE">[in] Pointer to a valid DIAPI Handle</param>
		/// <param name="dwParam">[in] reserved</param>
		/// <param name="pdwNetworkLevel">[out] Network level in percentage.</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution.
		///   		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_PCCS_SERVERNOTBOOTED - PCSuite NOT running
		/// 		 DIAPI_ERROR_PCCS_CLIENTCONNECTFAIL - PCCS connection error
		/// 		 DIAPI_ERROR_CONAPI_FAILED - PCCS CONAPI configuration related error
		/// 		 DIAPI_ERROR_DIAPI_FAILED - PCCS CMS related error
		/// 		 DIAPI_ERROR_CONAPI_DEVICE_NOT_CONNECTED - CONAPI cannot get the device configuration 
		///			 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_INVALID_HANDLE - No connection available or invalid DIAPI Handle.
		/// 		 DIAPI_ERROR_OPEN_HANDLE_FAILED - DIAPI cannot obtain custom connection instance.
		/// 		 DIAPI_ERROR_SERVICE_ALREADY_INUSE - Device is already in use
		/// 		 DIAPI_ERROR_NOT_FEATURE_UNAVAILABLE - This feature is unavailable. For devices prior to Equuleus this two phase initialization is required.
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - Memory allocation failed.
		/// 		 DIAPI_ERROR_USB_COMMUNICATION - USB error (usbser.sys)
		/// 		 DIAPI_ERROR_OPERATION_NOT_ALLOWED - phone is locked
		/// 		 DIAPI_ERROR_NODATA - The network level is not available
		/// 		 DIAPI_ERROR_FAIL - Unknown failure</returns>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_GetNetworkLevel(
				IntPtr hDIAPIHANDLE,
				Int32	dwParam,
				out Int32 pdwNetworkLevel);
		

		/// ======================================================================		
		/// <summary>
		/// GetOperatorInfo - Returns the network operator information.
		/// </summary>
		/// <param name="hDIAPIHANDLE">[in] Pointer to a valid DIAPI Handle</param>
		/// <param name="dwOperatorType">[in] DIAPI_GETOPERATOR_CURRENT or DIAPI_GETOPERATOR_HOME. Home is the SIM registered operator</param>
		/// <param name="pOperator">[out] pointer to DIAPI_OPERATOR_INFO structure. Structure has been allocated by SIMLock server
		/// 					to DIAPI and test application will free this memory by calling DIAPI_FreeOperatorInfo. </param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution.
		///   		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_PCCS_SERVERNOTBOOTED - PCSuite NOT running
		/// 		 DIAPI_ERROR_PCCS_CLIENTCONNECTFAIL - PCCS connection error
		/// 		 DIAPI_ERROR_CONAPI_FAILED - PCCS CONAPI configuration related error
		/// 		 DIAPI_ERROR_DIAPI_FAILED - PCCS CMS related error
		/// 		 DIAPI_ERROR_CONAPI_DEVICE_NOT_CONNECTED - CONAPI cannot get the device configuration 
		///			 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_INVALID_HANDLE - No connection available or invalid DIAPI Handle.
		/// 		 DIAPI_ERROR_SIMLOCK_NOTSUPPORTED - Sim lock server does not support this model
		/// 		 DIAPI_ERROR_SIMLOCK_FILE_NOT_FOUND - SIMlock archievefile not found
		/// 		 DIAPI_ERROR_OPEN_HANDLE_FAILED - DIAPI cannot obtain custom connection instance.
		/// 		 DIAPI_ERROR_INVALID_KEY - Device security key does not match with one on the device
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - Memory allocation failed.
		/// 		 DIAPI_ERROR_USB_COMMUNICATION - USB error (usbser.sys)
		/// 		 DIAPI_ERROR_OPERATION_NOT_ALLOWED - phone is locked
		/// 		 DIAPI_ERROR_NODATA - There is No Data / no operator available
		/// 		 DIAPI_ERROR_FAIL - Unknown failure</returns>
		/// <seealso cref="DIAPI_FreeOperatorInfo"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_GetOperatorInfo(
				IntPtr hDIAPIHANDLE,
				Int32 dwOperatorType,
				DIAPIDefinitions.DIAPI_OPERATOR_INFO * pOperator);
		

		/// ======================================================================		
		/// <summary>
		/// FreeOperatorInfo - Frees the memory allocated for the operator info pointer.
		/// </summary>
		/// <param name="pOperator">[in] Pointer to a valid DIAPI_OPERATOR_INFO instance</param>
		/// <returns>DIAPI_ERROR_SUCCESS - Successful execution.
		///   		 DIAPI_ERROR_NOT_INTIALIZED - DIAPI is not initialized.
		/// 		 DIAPI_ERROR_INSUFICIENT_MEMORY - Memory allocation failed for test-application
		/// 		 DIAPI_ERROR_INVALID_HANDLE - No connection available or invalid DIAPI Handle.
		///			 DIAPI_ERROR_INVALID_PARAMETER - Invalid parameter.
		/// 		 DIAPI_ERROR_FAIL - Unknown failure</returns> 
		/// <seealso cref="DIAPI_GetOperatorInfo"/>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_FreeOperatorInfo(DIAPIDefinitions.DIAPI_OPERATOR_INFO * pOperator);


		/// ======================================================================
		/// <summary>
		/// GetDeviceTime - Returns the device time. Supported for Equuleus and above devices.
		/// </summary>
		/// <param name="hDIAPIHandle">[in] Pointer to a valid DIAPI Handle</param>
		/// <param name="dwParam">[in] Reserved</param>
		/// <param name="pDateTime">[out] Pointer to an API_DATE_TIME structure.</param>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern unsafe uint DIAPI_GetDeviceTime(
				IntPtr hDIAPIHandle,
				Int32 dwParam,
				API_DATE_TIME* pDateTime);


		/// ======================================================================
		/// <summary>
		/// RegisterNotifyIF - Register for Battery, Network, Sim notifications. Notifications are 
		/// sent via a COM interface through a callback method.
		/// </summary>
		/// <param name="hDIAPIHANDLE">[in] Pointer to a valid DIAPI Handle</param>
		/// <param name="dwState">[in] Indicates what kind of notification type is used in registration. 
		/// 	List of notification type can be found in DIAPIUtility.h. Like Battery level, Network Level, SIM status
		/// </param>
		/// <param name="dwTarget">[in] Target of whom you want to get the notification. 
        /// This is used to handle multiple device case, reserved for to use at a time when multiple device is connected. Nowadays, there is only one device connected.
		/// </param> 
		/// <param name="pINotify">[in] Pointer to an instance of the struct which includes a base class object pointer. 
		/// The base class should contain a virtual method "Notify" which is overrided by the subclass (notification handler) you derived. 
		/// DIAPI Utility server will call this method later on after receiving a notification event from phone.</param>
		///	<returns>DIAPI_ERROR_NOT_INTIALIZED - API is not initialized.
		///			 DIAPI_ERROR_INVALID_PARAMETER - DIAPI_RegisterNotifyA pINotify is null.
		///			 DIAPI_ERROR_FAIL - Unknown failure.
		///			 DIAPI_ERROR_SUCCESS - Returns successfully.
		///			 DIAPI_ERROR_NOT_IMPLEMENTED - Not implemented.
		///			 DIAPI_ERROR_UNKNOWN - Unknown Error.
		///			 DIAPI_ERROR_INCORRECT_PARAMETER - Incorrect parameter.
		///			 DIAPI_ERROR_IRDA - Infrared related error.
		///			 DIAPI_ERROR_TARGET_NOT_FOUND - Target not found.
		///			 DIAPI_ERROR_NODATA - There is no such data for GetData.</returns>
        [DllImport("PCCS_ABAPI.dll", CharSet = CharSet.Unicode)]
		public static extern uint DIAPI_RegisterNotifyIF(
				IntPtr hDIAPIHANDLE,
				uint dwState,
				Int32 dwTarget,
				IntPtr pINotify);
		#endregion
	}
}
