using System;
using System.Runtime.InteropServices;
using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;
using Nokia.ElneBex.ConnAPI.Interface_3_1;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI
{
    /// <summary>
    /// Managed mirror of the native device management definitions. Field order and types and
    /// constant values must match the native side.
    /// </summary>
    internal class DMAPIDefinitions
    {

        /// <summary>
        /// Without a StructLayout attribute, C# structs are laid out sequentially, so fields must
        /// stay in this order. LPWStr strings marshal as pointers to UTF-16 text.
        /// </summary>
        internal struct CONAPI_CONNECTION_INFO
        {
            internal UInt32 dwDeviceID; // Device ID

            internal UInt32 dwMedia; // The media used

            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strDeviceName; // Device name (retrieved from OS). Use  case - printing connection device list
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strAddress;// Bluetooth address or CoM port name
            /// <summary>
            /// Bit field read with the CONAPI_IS_* helpers below.
            /// </summary>
            internal UInt32 dwState;  // The flag specifying the state of connection
        };

        /// <summary>
        /// A delegate handed to native code must stay referenced from managed code for as long as
        /// native code may call it. Otherwise the garbage collector can collect it.
        /// </summary>
        internal delegate UInt32 CONASearchCallback(UInt32 dwState, System.IntPtr pConnInfoStructure);


        //-----------------------------------------------------------------------------
        // DMAPI device info structure item
        //---
        internal struct CONAPI_DEVICE
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strSerialNumber;  // Device serial number. Unique identifier
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strFriendlyName;  // Model name, from modem info
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strModel;  // Model name
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strManufacturer;  // Device's manufacturer
            internal UInt32 dwNumberOfItems;  // Number of connection instances
            /// <summary>
            /// Raw native pointer; its entries are read one at a time using dwNumberOfItems as the
            /// count.
            /// </summary>
            internal IntPtr pItems;  // Connection info array
        };

        /// <summary>
        /// All fields are private, so this type serves only as a marshaling layout.
        /// </summary>
        internal struct CONAPI_GET_PROPERTY
        {
            UInt32 dwSize;
            UInt32 dwTargetPropertyType;
            [MarshalAs(UnmanagedType.LPWStr)]
            string strPropertyName;  // dwTargetPropertyType
            UInt32 dwResult;
            [MarshalAs(UnmanagedType.LPWStr)]
            string strPropertyValue;
        };

        internal struct CONAPI_DEVICE_INFO_PROPERTIES 
        {
            UInt32 dwSize; //  Size in bytes of the structure
            UInt32 dwNumberOfStructs; //  Number of items in pGetPropertyInfoStructs
            IntPtr pGetPropertyInfoStructs; // An array of CONAPI_GET_PROPERTY items
        };

        // product info struct
        internal struct CONAPI_DEVICE_INFO_PRODUCT
        {
            internal UInt32 dwSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strProductCode;
        };

        // generic general info struct
        internal struct CONAPI_DEVICE_GEN_INFO 
        { 
            internal UInt32 dwSize;            
            internal UInt32 dwType;                    
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strTypeName;           
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strSWVersion;          
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string strUsedLanguage;       
            internal UInt32 dwSyncSupport;        
            internal UInt32 dwFileSystemSupport; 
        };


        // types for the CONAPI_GET_PROPERTY info data structure (PCCSITEM_GETPROPERTY_INFO:
        // -----------------
        // Common parameters
        // -----------------
        internal const UInt32 CONAPI_DEVICE_GET_PROPERTY                 =        0x00000001;
        internal const UInt32 CONAPI_DEVICE_IS_APP_SUPPORTED             =        0x00000002;
        
        // types for the CONAPI_DEVICE_INFO_PRODUCT info data structure:
        // ------------------------
        // Product info parameters
        // ------------------------
        
        internal const UInt32 CONAPI_DEVICE_GET_CURRENT_NETWORK          =        0x01000004;
        internal const UInt32 CONAPI_DEVICE_GET_COUNTRY_CODE             =        0x02000004;
        internal const UInt32 CONAPI_DEVICE_GET_NETWORK_ID               =        0x03000004;
        
        // types for the Options data structure:
        // ---------------------
        // General device info
        // ---------------------
        internal const UInt32 CONAPI_DEVICE_GET_VERSION                  =        0x00100004;
        /// <summary>
        /// These share their low bits with the product info types, so request types are compared
        /// whole, never tested as bit flags.
        /// </summary>
        internal const UInt32 CONAPI_DEVICE_GET_UUID                     =        0x00200004;
        internal const UInt32 CONAPI_DEVICE_GET_OBJTYPE                  =        0x00300004;
        
        internal const UInt32 CONAPI_DEVICE_GET_FILEPATH                 =        0x00400004;
        internal const UInt32 CONAPI_DEVICE_GET_FOLDERPATH               =        0x00500004;
        internal const UInt32 CONAPI_DEVICE_GET_FOLDERMEMTYPE            =        0x00600004;
        internal const UInt32 CONAPI_DEVICE_GET_FOLDEREXCLUDE            =        0x00700004;
        
        internal const UInt32 CONAPI_DEVICE_GET_ALL_VALUES               =        0x00800004;
        
        // types for the CONAPI_DEVICE_GEN_INFO info data structure dwSyncSupport members:
        // dwSyncSupport flags:
        internal const UInt32 CONAPI_SYNC_NOT_SUPPORTED			=	0x00000000; // Device support unknown	
        /// <summary>
        /// Sync support is a bit field. The zero value can only be checked by equality; the others
        /// are tested with a bitwise AND. Example: 0x11 means service attachment and Connectivity
        /// Interface support.
        /// </summary>
        internal const UInt32 CONAPI_SYNC_SA_DS					=	0x00000001; // service attachment support	
        internal const UInt32 CONAPI_SYNC_SA_DM					=	0x00000002; // device management support	
        internal const UInt32 CONAPI_SYNC_CI_DS					=	0x00000010; // Connectivity Interface support		

        // dwFileSystemSupport flags:
        internal const UInt32 CONAPI_FS_NOT_SUPPORTED			=	0x00000000; // device does not support file system	
        /// <summary>
        /// File system support works the same way. Example: 0x31 means file system plus Java and
        /// SIS installation.
        /// </summary>
        internal const UInt32 CONAPI_FS_SUPPORTED				=	0x00000001; // device supports file system	
        internal const UInt32 CONAPI_FS_INSTALL_JAVA_APPLICATIONS=	0x00000010; // device supports installing of Java application	
        internal const UInt32 CONAPI_FS_INSTALL_SIS_APPLICATIONS	=	0x00000020; // device supports installing of SIS application	
        internal const UInt32 CONAPI_FS_INSTALL_SISX_APPLICATIONS=	0x00000040; // device supports installing of SISX application (used with S60 3rd Edition )	
        internal const UInt32 CONAPI_FS_FILE_CONVERSION			=	0x00000100; // device supports file conversion	
        internal const UInt32 CONAPI_FS_LIST_APPLICATIONS        =   0x00000200; // device supports listing installed applications
        internal const UInt32 CONAPI_FS_UNINSTALL_APPLICATIONS   =   0x00000400; // device supports uninstalling applications

        // -------------------
        // Device info items
        // -------------------

        // Options flags used with ConnApiDM methods
        internal const UInt32 CONAPI_DEVICE_NOT_FUNCTIONAL = 0x00000000;  // Device doesn't work with other DMAPI functions
        /// <summary>
        /// State flags sit in the low four bits, SetDeviceStatus operations in 0x100 to 0x800 and
        /// GetConnections options in 0x1000 to 0x8000. Values from different groups never overlap
        /// when combined.
        /// </summary>
        internal const UInt32 CONAPI_DEVICE_UNPAIRED = 0x00000001;  // This flag is returned when the device is "unpaired",
        internal const UInt32 CONAPI_DEVICE_PAIRED = 0x00000002;  // This flags is returned when the device is "paired"
        internal const UInt32 CONAPI_DEVICE_PCSUITE_TRUSTED = 0x00000004;  // When this flag is returned "PCSuite" is trusted
        internal const UInt32 CONAPI_DEVICE_WRONG_MODE = 0x00000008;  // The device is not in correct mode (installation mode)

        /// <summary>
        /// GetConnections options, combined with bitwise OR.
        /// </summary>
        internal const UInt32 CONAPI_ALLOW_TO_USE_CACHE = 0x00001000;  // When calling ConApiDM::GetConnections, return info from cache or not
        internal const UInt32 CONAPI_GET_ALL_PHONES = 0x00002000;  // When calling ConApiDM::GetConnections, get all the devices  from the system
        internal const UInt32 CONAPI_GET_PAIRED_PHONES = 0x00004000;  // When calling ConApiDM::GetConnections, get only devices which are paired from the system
        internal const UInt32 CONAPI_GET_TRUSTED_PHONES = 0x00008000;  // When calling ConApiDM::GetConnections, get only devices whose security status is "Trusted", from the system system

        internal const UInt32 CONAPI_PAIR_DEVICE = 0x00000100;  // When calling ConApiDM::SetDeviceStatus, PAIR the given device	
        internal const UInt32 CONAPI_UNPAIR_DEVICE = 0x00000200;  // When calling ConApiDM::SetDeviceStatus, UNPAIR the given device
        internal const UInt32 CONAPI_SET_PCSUITE_TRUSTED = 0x00000400;  // When calling ConApiDM::SetDeviceStatus, set the PC Suite trusted  phone flag in local storage
        internal const UInt32 CONAPI_SET_PCSUITE_UNTRUSTED = 0x00000800;  // When calling ConApiDM::SetDeviceStatus, remove the PC Suite trusted phone flag in local storage


        // -------------------
        // Data type options
        // -------------------
        internal const UInt32 CONAPI_DEVICE_GENERAL_INFO = 0x00010000;  // This flag is used to request device's general info (PCCSItemGeneralInfo)
        /// <summary>
        /// Data type request flags each use a separate bit, so several kinds of info can be
        /// requested in one call.
        /// </summary>
        internal const UInt32 CONAPI_DEVICE_PRODUCT_INFO = 0x00100000;  // This flag is used to request Product Info  (PCCSIteamProductInfo)
        internal const UInt32 CONAPI_DEVICE_PROPERTIES_INFO = 0x01000000;  // This flag is used to request device's properties info (GetPropertyInfo)

        // -------------------
        // Service Master Service Type Identifiers
        // -------------------
        // ServiceMaster.h
        internal const UInt32 CONAPI_DS_SERVICE = 0x00001000; // Data Synchronization
        /// <summary>
        /// Service types step by 0x1000 and are not single bits (0x3000 sets two), so they are
        /// compared by equality. They reuse the GetConnections option values, so the two kinds
        /// cannot share one field.
        /// </summary>
        internal const UInt32 CONAPI_DM_SERVICE = 0x00002000; // Device Management
        internal const UInt32 CONAPI_NEF_SERVICE = 0x00003000; // Native Folder Explorer
        internal const UInt32 CONAPI_DS_SMS_SERVICE = 0x00004000; // Data Synchronization SMS
        internal const UInt32 CONAPI_DS_MMS_SERVICE = 0x00005000; // Data Synchronization MMS
        internal const UInt32 CONAPI_DS_BOOKMARKS_SERVICE = 0x00006000; // Data Synchronization Bookmarks
        internal const UInt32 CONAPI_FOLDER_BROWSING_SERVICE = 0x00007000; // Folder Browsing
        internal const UInt32 CONAPI_USER_DEFINED_SERVICE = 0x00008000; // User defined 

		//-----------------------------------------------------------------------------
		// DMAPI device values
		//---
		internal const UInt32	CONAPI_UNKNOWN_DEVICE			=    0x00000000;	// Device type is unset
		/// <summary>
		/// Device type values are compared whole; they are not flags to combine.
		/// </summary>
		internal const UInt32	CONAPI_SERIES40_DEVICE			=    0x01000001;	// Device type is Series 40
		internal const UInt32	CONAPI_SERIES60_2ED_DEVICE		=    0x02000010;	// Device type is Series 60 2nd Edition
		internal const UInt32	CONAPI_SERIES60_3ED_DEVICE		=    0x02000020;	// Device type is Series 60 3rd Edition
		internal const UInt32	CONAPI_SERIES80_DEVICE			=    0x02000200;	// Device type is Series 80
		internal const UInt32	CONAPI_NOKIA7710_DEVICE			=    0x02001000;	// Device type is Nokia 7710
    

		//-----------------------------------------------------------------------------
		// DMAPI OPTIONS for ConApiDM::PerformModemOperation
		//        
		// After loading CoNetworking library use flag CONAPI_DMAPI_SET_MANUFACTURER
		// to set the modem manufacturer name if it differs from "Nokia".
		// Actual usage to install modem files is achieved by using CONAPI_INSTALL_MODEM flag where array data
		// structure is used to define the modem files which are to be installed
		// Modem install example:
		// ConnApiDM.PerformModemOperation(CONAPI_INSTALL_MODEM, &modemInfo);
		// 
		// Using CONAPI_UNINSTALL_MODEM uninstalls the modem from the system
		// Using CONAPI_GET_ACTIVE_MODEM returns the modem used with device
		// Using CONAPI_EDIT_MODEM_USERINIT creates or appends modem user-init string by using
		//        parameter structure CONAPI_DMAPI_MODEM_SETTINGS_USERINIT
		//

		// Set the modem manufacturer
		// Any device connectivity SW product must set the manufacturer before installing
		// or using modem resource.
		internal const UInt32   DMAPI_OPTION_SET_MANUFACTURER				=	0x00000001;

		// Install the modem files to the device
		internal const UInt32	DMAPI_INSTALL_MODEM					=	0x00000001;  
  
		// Reinstall or update the modem response files to the device  
        internal const UInt32	DMAPI_UNINSTALL_MODEM				=	0x00000002;  
  
		// Get the modem manufacturer name which is defined in the registry 
		internal const UInt32	DMAPI_GET_ACTIVE_MODEM				=	0x00000003; 

		// Edit (create or append) modem user-init string
		// NOTE; This feature is supported only in ISAPI 3.1 (USB) version
		internal const UInt32	DMAPI_EDIT_MODEM_USERINIT			=	0x00000010; 

		/// <summary>
		/// Layout must match the native modem structure field for field, starting with dwSize.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct DMAPI_MODEM_INFO 
		{
			uint dwSize;
			[MarshalAs(UnmanagedType.LPWStr)]
			string strModemID; // Modem id to be installed
			[MarshalAs(UnmanagedType.LPWStr)]
			string strModemName; // [Out] The name the modem
			uint dwModemPort; // number of COM / CAPI / ..
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct DMAPI_MODEM_SETTINGS_USERINIT 
		{
			uint dwSize;
			[MarshalAs(UnmanagedType.LPWStr)]
			string strModemID; // Original modem ID (not Inf File) combined with specified user ID
			[MarshalAs(UnmanagedType.LPWStr)]
			string strUserInit; // The user-init string	
		}


		//-----------------------------------------------------------------------------
		// Macro's to determine the device state
		//---

		internal static UInt32 CONAPI_IS_DEVICE_UNPAIRED(UInt32 dwState)
		{
			// Each helper returns 0 or 1 for one state bit: bit 0 unpaired, bit 1 paired, bit 2
			// trusted, bit 3 wrong mode. These match the CONAPI_DEVICE_* state flags. Example:
			// state 0x6 gives unpaired 0, paired 1, trusted 1, wrong mode 0.
			return dwState & 0x00000001; 
		}

		internal static uint CONAPI_IS_DEVICE_PAIRED(uint dwState)
		{
			return (dwState >> 1) & 0x00000001; 

		}

		internal static uint CONAPI_IS_PCSUITE_TRUSTED(uint dwState)
		{
			return (dwState >> 2) & 0x00000001; 

		}

		internal static UInt32 CONAPI_IS_DEVICE_WRONG_MODE(UInt32 dwState)
		{
			return (dwState >> 3) & 0x00000001; 

		}

        internal static bool CONAPI_IS_DEVICE_UNPAIRED_BOOL(UInt32 dwState)
        {
            // Boolean forms of the bit helpers; a state of 0 yields false from all four.
            return CONAPI_IS_DEVICE_UNPAIRED(dwState) == 1 ? true : false;
        }

        internal static bool CONAPI_IS_DEVICE_PAIRED_BOOL(UInt32 dwState)
        {
            return CONAPI_IS_DEVICE_PAIRED(dwState) == 1 ? true : false;
        }

        internal static bool CONAPI_IS_PCSUITE_TRUSTED_BOOL(UInt32 dwState)
        {
            return CONAPI_IS_PCSUITE_TRUSTED(dwState) == 1 ? true : false;
        }

        internal static bool CONAPI_IS_DEVICE_WRONG_MODE_BOOL(UInt32 dwState)
        {
            return CONAPI_IS_DEVICE_WRONG_MODE(dwState) == 1 ? true : false;
        }




		//-----------------------------------------------------------------------------
		// ConApiDmNotify struct
		//---
		internal interface IDMAPIDeviceNotify
		{			
            /// <summary>
            /// Serial numbers arrive as raw character pointers, which is why these members are
            /// declared unsafe.
            /// </summary>
            void OnDeviceListUpdated();            
            unsafe void OnDeviceAdded(char* pstrSN, UInt32 dwStatus);            
            unsafe void OnDeviceRemoved(char* pstrSN, UInt32 dwStatus);            
            unsafe void OnDeviceUpdated(char* pstrSN, UInt32 dwStatus);                
        };
        /// <summary>
        /// The serial number is marshaled from a native UTF-16 string into a managed string for the
        /// callback.
        /// </summary>
        internal delegate UInt32 CONADeviceNotifyCallBack(UInt32 dwStatus, [MarshalAs(UnmanagedType.LPWStr)] string strSerialNumber);

        
        //-----------------------------------------------------------------------------
        // CONADeviceNotifySink::OnDeviceListUpdated                               
        // values returned in the uiBody                                           
        internal const UInt32 CONAPI_DEVICE_LIST_UPDATED = 0x00000000;  // Device list updated to OS


        //-----------------------------------------------------------------------------
        // CONApiDeviceNotifySink::OnDeviceAdded                               
        // values returned in the uiBody                                           
        internal const UInt32 CONAPI_DEVICE_ADDED     = 0x00000001;  // New device added to local storage


        //-----------------------------------------------------------------------------
        // CONApiDeviceNotifySink::OnDeviceRemoved                               
        // values returned in the uiBody                                           
        internal const uint CONAPI_DEVICE_REMOVED	= 0x00000002;  // Device removed


        //-----------------------------------------------------------------------------
        // CONApiDeviceNotifySink::OnDeviceUpdated                               
        // values returned in the uiBody                                           
        internal const UInt32 CONAPI_DEVICE_UPDATED = 0x00000004;  // Device info updated



        //-----------------------------------------------------------------------------
        // CONADeviceNotifyCallBack                               
        // values returned in the dwStatus                                           
        internal const UInt32 CONAPI_CONNECTION_ADDED   = 0x00000001;
        /// <summary>
        /// Connection status values are separate bits.
        /// </summary>
        internal const UInt32 CONAPI_CONNECTION_REMOVED = 0x00000002;
        internal const UInt32 CONAPI_DEVICE_RENAMED     = 0x00000004;

        //-----------------------------------------------------------------------------

        // macros to get wStatus and wInfo values
        internal static UInt32 GET_CONAPI_CB_STATUS(UInt32 Status)
        {
            // Low 16 bits. Example: 0x12340005 gives status 0x0005, info 0x34 and info data 0x12.
            return (0x0000FFFF & Status);
        }
        internal static UInt32 GET_CONAPI_CB_INFO(UInt32 Status)
        {
            return ((0x00FF0000 & Status) >> 16);
        }
        internal static UInt32 GET_CONAPI_CB_INFO_DATA(UInt32 Status)
        {
            return ((0xFF000000 & Status) >> 24);
        }
    }

}
