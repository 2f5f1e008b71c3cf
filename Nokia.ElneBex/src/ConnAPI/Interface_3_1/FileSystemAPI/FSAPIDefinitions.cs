using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI
{
	/// <summary>
	/// Handle structures of CONAG.DLL (internal use only).
	/// </summary>
	internal abstract class FSAPIDefinitions
	{
		#region EXISTING: KEEP AS YOU SEE IT
		#region CONSTS DEFINITIONS FOR FOLDER PATHS
		/// <summary>
		/// In C# this literal is two backslash characters. The parent-folder string below is two
		/// dots and one backslash.
		/// </summary>
		public const string GO_TO_ROOT_FOLDER = "\\\\";
		public const string GO_TO_PARENT_FOLDER = "..\\";
		public const string FOLDER_SEPARATOR = "\\";
		#endregion

		#region CONSTS DEFINITIONS FOR USER DEFINED CALLBACK
		//Defined callback notifications
		public const uint CONARefreshDeviceMemoryValuesNtf	   = 0x00000001;
		/// <summary>
		/// Each notification is one bit, doubling from 0x1 up to 0x100000. Several can be ORed into
		/// one mask and tested with &amp;. A new notification needs the next unused bit.
		/// </summary>
		public const uint CONASetCurrentFolderNtf			   = 0x00000002;
		public const uint CONAFindBeginNtf					   = 0x00000004;
		public const uint CONACreateFolderNtf				   = 0x00000008;
		public const uint CONADeleteFolderNtf				   = 0x00000010;
		public const uint CONARenameFolderNtf				   = 0x00000020;
		public const uint CONAGetFileInfoNtf				   = 0x00000040;
		public const uint CONADeleteFileNtf					   = 0x00000080;
		public const uint CONAMoveFileNtf					   = 0x00000100;
		public const uint CONACopyFileNtf					   = 0x00000200;
		public const uint CONARenameFileNtf					   = 0x00000400;
		public const uint CONAReadFileNtf					   = 0x00000800;
		public const uint CONAWriteFileNtf					   = 0x00001000;
		public const uint CONAConnectionLostNtf				   = 0x00002000;
		public const uint CONAInstallApplicationNtf			   = 0x00004000;
		public const uint CONAConvertFileNtf			       = 0x00008000;
		public const uint CONAGetFolderInfoNtf				   = 0x00010000;
		public const uint CONAListApplicationNtf			   = 0x00020000;
		public const uint CONAUninstallApplicationNtf		   = 0x00040000;
		public const uint CONAReadFileInBlocksNtf			   = 0x00080000; //This notification is called during reading file if entire file data is read in several blocks.Total number of blocks cannot be calculated beforehand because of this the number of block is set to 100 when notification is sent for first time (nTransferredBytes is 0). 
		public const uint CONAWriteFileInBlocksNtf			   = 0x00100000; //This notification is called during writing file if entire file data is written in several blocks.Total number of blocks cannot be calculated beforehand because of this the number of block is set to 100 when notification is sent for first time (nTransferredBytes is 0). 
		#endregion

		#region CONSTS DEFINITIONS FOR CONAPI_APPLICATION_INFO DWAPPLICATIONTYPE
		//The values about applications which can be received from last parameter of CallBack function which is assigned to CONACALLBACKNOTIFICATION. 
		//Callback notifications are CONAListApplicationNtf. 
		//Functions CONAInstallApplication. 
		//CONAListApplicationsand CONAUninstallApplicationfor details.

		public const uint CONA_APPLICATION_TYPE_SIS				= 0x00000001;
		/// <summary>
		/// Application types are single bits too, so a mask can hold more than one. UNKNOWN has a
		/// bit of its own and is not zero.
		/// </summary>
		public const uint CONA_APPLICATION_TYPE_JAVA			= 0x00000002;
		public const uint CONA_APPLICATION_TYPE_THEMES			= 0x00000004;
		public const uint CONA_APPLICATION_TYPE_UNKNOWN			= 0x00000008;
		#endregion

		#region CONST DEFINITIONS FOR CONAINSTALLAPPLICATION CONALISTAPPLICATIONS CONAUNISTALLAPPLICATION DWOPTIONS
		//Constants for dwOption parameter of CONAUninstallApplication
		public const uint CONA_DEFAULT_UNINSTALLATION			= 0x00000100;
		/// <summary>
		/// Uninstall options sit at 0x100 and 0x200, and list options start at 0x1000, so the two
		/// ranges never overlap. 0x100 is also CONA_FPERM_READ and
		/// CONA_COMPARE_AND_UPDATE_IF_NEEDED, so a value means something only in the parameter it
		/// is passed in.
		/// </summary>
		public const uint CONA_SILENT_UNINSTALLATION			= 0x00000200;
		#endregion

		#region CONST DEFINITIONS FOR CONALISTAPPLICATIONS DWOPTIONS
		public const uint CONA_LIST_ALL_APPICATIONS				= 0x00001000;
		public const uint CONA_LIST_JAVA_APPICATIONS			= 0x00002000;
		public const uint CONA_LIST_THEMES_APPICATIONS			= 0x00004000;
		#endregion

		#region CONSTS DEFINITIONS FOR FILE OPERATION AND FOLDER FUNCTION
		/// <summary>
		/// Delete empty folder. deletes empty folder, without file or sub-folder. If folder contains file or sub-folder the function fails.
		/// </summary>
		public const uint CONA_DELETE_FOLDER_EMPTY    = 0x00000000;
		/// <summary>
		/// Delete folder. deletes folder, sub-folder if folder contains sub-folder.
		/// </summary>
		public const uint CONA_DELETE_FOLDER_WITH_FILES= 0x00000001;

		//Flags in CONAFINDHANDLE structure (member dwFlags)

		/// <summary>
		/// File or folder copy function is executed from phone to PC.
		/// </summary>
		public const uint CONA_DIRECT_PHONE_TO_PC			= 0x00000002;
		/// <summary>
		/// File or folder copy function is executed from PC to phone.
		/// </summary>
		public const uint CONA_DIRECT_PC_TO_PHONE			= 0x00000004;
		/// <summary>
		/// File or folder copy function is executed inside phone.
		/// </summary>
		public const uint CONA_DIRECT_PHONE_TO_PHONE		= 0x00000008;
		/// <summary>
		/// Existing file or folder will be overwritten.
		/// </summary>
		public const uint CONA_OVERWRITE					= 0x00000010;
		/// <summary>
		/// Existing file or folder will be renamed.
		/// </summary>
		public const uint CONA_RENAME						= 0x00000020;
		/// <summary>
		/// If device has two mass memories all file will be copied from first memory to second.
		/// </summary>
		public const uint CONA_TRANSFER_ALL					= 0x00000040;
		/// <summary>
		/// Cache will be used to read file information (size, name, location and attributes). If this flag isn't set cache will be refreshed.
		/// </summary>
		public const uint CONA_FIND_USE_CACHE				= 0x00000080;

		//Flags in CONAFILEINFO structure (member dwAttributes) or CONAFOLDERINFO (member dwAttributes)
		public const uint CONA_FPERM_READ					= 0x00000100;
		/// <summary>
		/// Permission bits start at 0x100, above the direction, overwrite and cache flags that end
		/// at 0x80. They belong to dwAttributes, not dwFlags.
		/// </summary>
		public const uint CONA_FPERM_WRITE					= 0x00000200;
		public const uint CONA_FPERM_DELETE					= 0x00000400;
		public const uint CONA_FPERM_FOLDER					= 0x00000800;
		public const uint CONA_FPERM_DRIVE					= 0x00001000;
		public const uint CONA_FPERM_HIDDEN					= 0x00002000; //hidden file or a directory
		public const uint CONA_FPERM_ROOT					= 0x00004000; // a root directory file

		//Flags in CONAFOLDERCONTENT
		public const uint CONA_GET_FOLDER_INFO				= 0x00000001;
		/// <summary>
		/// These reuse bits 0x1 to 0x4, the same bits as CONA_DELETE_FOLDER_WITH_FILES and the
		/// direction flags. Keep them to their own parameter.
		/// </summary>
		public const uint CONA_GET_FOLDER_CONTENT			= 0x00000002;
		public const uint CONA_GET_FOLDER_AND_SUB_FOLDERS_CONTENT = 0x00000004;

		public const uint CONA_COMPARE_AND_UPDATE_IF_NEEDED	= 0x00000100;

		/// <summary>
		/// CONA_DEFAULT_FOLDER lies above the content flags and can be ORed with them. For example,
		/// CONA_GET_FOLDER_CONTENT | CONA_DEFAULT_FOLDER is 0x10002.
		/// </summary>
		public const uint CONA_DEFAULT_FOLDER				= 0x00010000; //If CONA_GET_FOLDER_CONTENT or CONA_GET_FOLDER_AND_SUB_FOLDERS_CONTENT flag isn't given only folder information are returned. 
		//if CONA_GET_FOLDER_CONTENT is set folder information and content information are returned
		//if CONA_GET_FOLDER_AND_SUB_FOLDERS_CONTENT is set folder information, content information and content information of sub-folders are returned


		/// <summary>
		/// If you give CONA_INFORM_IF_USER_ACTION_NEEDED and this flag.
		/// SMART 2.0 informs user and waits for user input.
		/// </summary>
		public const uint CONA_WAIT_THAT_USER_ACTION_IS_DONE= 0x00040000;

		/// <summary>
		/// INFORM is 0x20000 and WAIT is 0x40000, so passing both gives 0x60000.
		/// </summary>
		public const uint CONA_INFORM_IF_USER_ACTION_NEEDED	= 0x00020000;
		/// <summary>
		/// These flags use bits 24 to 27, clear of every lower option, so they can be ORed onto any
		/// of them.
		/// </summary>
		public const uint CONA_USE_IF_NOTICATION			= 0x01000000;
		public const uint CONA_USE_CB_NOTICATION			= 0x02000000; //This option can be used to optimise speed of FS API functions. It means that SMART doesn't notify user losing of connection if like these response is received. In this case function returns error CONA_FSRESULT_CONNECTION_LOST to host application (application must initiate freeing of memories allocated by FSAPI function).
		public const uint CONA_NOT_SET_FILE_DETAILS			= 0x04000000;
		public const uint CONA_ALL_DATA_SENT				= 0x08000000;
		#endregion // CONSTS DEFINITIONS




        /// <summary>
		/// Application structure used by the CONAPI_APPLICATION_INFO.
		/// </summary>
		internal unsafe struct CONAPI_APPLICATION_SIS
		{
			/// <summary>
			/// The marshaller copies char* fields as raw addresses and does not convert them.
			/// Whatever they point to must stay valid for as long as native code reads it.
			/// </summary>
			public char* pstrFileNameSis;
		};
		/// <summary>
		/// Application structure used by the CONAPI_APPLICATION_INFO.
		/// </summary>
		internal unsafe struct CONAPI_APPLICATION_JAVA
		{
			public char* pstrFileNameJad;
			public char* pstrFileNameJar;
		};


        //MAIN INTERFACE STRUCTURES for FSAPI v3.1, CONAPI v3.1 + some extra fields in v3.1 from v3.0
        /// <summary>
		/// Array of applications included in the structure CONAPI_APPLICATION_INFO.
		/// </summary>
		internal struct CONAPI_APPLICATION_FILE
		{
			string pstrFileName; //Absolute name of file with path, e.g. C:\Others\app\java.sis.
			int dwOptions;
		}

        
		/// <summary>
		/// Application structure used by the CONAPI_APPLICATION_INFO and xx.
		/// </summary>
		internal struct CONAPI_APPLICATION_INFO
		{
			/// <summary>
			/// Structs lay out sequentially by default, so the field order here is the native
			/// layout. Reordering, adding or removing a field shifts every later offset.
			/// </summary>
			int dwSize;
			string pstrName;
			string pstrDescription;
			string pstrVendor;
			string pstrVersion;
			string pstrParentAppNam;
			int dwApplicationSize;
			int dwApplicationType; // Mainly CONA_APPLICATION_TYPE_SIS | CONA_APPLICATION_TYPE_JAVA
			string pstrUID;
			int dwOptions;
			string pstrValue;
		};

		/// <summary>
		/// Application structure, structure which contains application information.
		/// </summary>
		internal struct CONAPI_CONVERT_FILE_TYPE
		{
			string pstrFileExtension;  //Input file extension. For example: .TXT
			string pstrFileMIMEType; //Type of input file. For example: text/plain
			string pstrOutputFileExtension; //Output file extension, conversion result file extension.
		};



        /// <summary>
        /// Callback function of file operations (e.g. copying files). 
        /// This callback function can be written in client application. 
        /// The function returns value after checked notification.
        /// </summary>
        public unsafe delegate uint FileOperationCallbackFunction(
            uint dwFSFunction,
            uint dwState,
            uint dwTransferredBytes,
            uint dwAllBytes);


        /// <summary>
        /// Nested data is held as IntPtr, so the arrays, sub-folders and parent link have to be
        /// read from native memory by hand. Field order is the native layout.
        /// </summary>
        public unsafe struct CONAPI_FOLDER_CONTENT
		{
			int dwSize;          
			IntPtr pFolderInfo;
			string pstrPath;
			int dwNumberOfFileInfo;
			IntPtr pFileInfo;
			int dwNumberOfSubFolderContent;
			IntPtr pSubFolderContent;
			IntPtr pParentFolder;
			string pstrValue;
		}

		/// <summary>
		/// Folder structure used by the CONAPI_FILE_INFO and CONAPI_FOLDER_CONTENT.
		/// 
		/// "pstrName" e.g. Z:/
		/// </summary>
		public unsafe struct CONAPI_FOLDER_INFO
		{
			public char* pstrName;
			public int dwAttributes;//folders permissions
			/// <summary>
			/// FILETIME is two signed 32-bit halves counting 100 ns ticks since 1601 UTC. Join them
			/// as ((long)dwHighDateTime &lt;&lt; 32) | (uint)dwLowDateTime before
			/// DateTime.FromFileTimeUtc. Without the uint cast, a low half of 0x80000000 or more
			/// sign-extends and corrupts the high bits.
			/// </summary>
			public System.Runtime.InteropServices.ComTypes.FILETIME tFolderTime;//time the folder was last modified 
			public char* pstrLabel;
			public char* pstrMemoryType;
		}

        /// <summary>
        /// File or folder structure (name, attributes, permissions, size, time, mime type).
        /// 
        /// This structure contains information of device memory, free space, total space,
        /// memory card serial number, which are included in CONAPI_FOLDER_INFO.
        /// </summary>
        public unsafe struct CONAPI_FILE_INFO
        {
            public char* pstrName;
            public int dwAttributes; // permissions
            public System.Runtime.InteropServices.ComTypes.FILETIME tFileTime; // last modified
            public int dwFileSize;
            public char* pstrMIMEType; 
        }








		public struct CONAPI_FOLDER_INFO2
		{
			int dwSize;
			string pstrName;
			string pstrLocation;
			int dwAttributes;
			System.Runtime.InteropServices.ComTypes.FILETIME tFolderTime;
			string pstrLabel;
			string pstrMemoryType;
			string pstrID;
			/// <summary>
			/// The memory and total-size fields are 64-bit, so values above 4 GB fit, unlike the
			/// 32-bit size fields elsewhere.
			/// </summary>
			long dlFreeMemory;
			long dlTotalMemory;
			long dlUsedMemory;
			int dwContainFiles;
			int dwContainFolders;
			long dlTotalSize;
			string pstrValue;
		};
		#endregion
	}
}
