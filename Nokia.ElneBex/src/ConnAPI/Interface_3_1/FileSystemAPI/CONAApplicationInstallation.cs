using System;
using System.Runtime.InteropServices;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI
{
	/// <summary>
	/// Application Installation API implementation.
	/// </summary>
	internal abstract class CONAApplicationInstallation
	{
		#region CONAINSTALLAPPLICATION DLL IMPORT
		/// <summary>
		/// The function installs one application to the device.
		/// </summary>
		/// <param name="hFSHandle">Handle received from function CONAOpenFileSystem.</param>
		/// <param name="dwApplicationType">Application type e.g CONA_APPLICATION_TYPE_SIS.</param>
		/// <param name="pApplicationStruct">ApplocationStruct : Structure includes file names of applications and some special values for installation.</param>
		/// <param name="dwOptions">Installation options e.g.</param>
		/// <param name="pstrSourcePath">Path of folder.</param>
		/// <param name="pstrTargetPath">Path of folder.</param>
		/// <remarks>
		/// The meaning of destination and source paths depends of option flags 
		/// that are used. The source path contains applications files and target path is
		/// path where application will be installed (it is used in currently only in java
		/// installation). For direct phone to pc operation the source path is referred to
		/// the phone file system and the target path is referred to the pc file system.
		/// </remarks>
		[DllImport("ConnAPI.dll",
			CallingConvention=CallingConvention.Winapi, CharSet=CharSet.Unicode)]
		public static extern uint CONAInstallApplication(
			IntPtr hFSHandle,
			uint dwApplicationType,
			IntPtr pApplicationStruct,
			uint dwOptions,
			string pstrSourcePath,
			string pstrTargetPath);
		#endregion


		#region CONALISTAPPLICATIONS DLLIMPORT
		/// <summary>
		/// The function lists installed applications on the device.
		/// </summary>
		/// <remarks>
		/// ApplicationInfo return structure contains the application type which
		/// can be used app compartmention e.g. types CONA_APPLICATION_TYPE_SIS and
		/// CONA_APPLICATION_TYPE_JAVA can't be combined but options CONA_LIST_ALL_APPLICATIONS
		/// CONA_LIST_JAVA_APPLICATIONS are sufficient.
		/// </remarks>
		/// <param name="hFSHandle">Handle received from function CONAOpenFileSystem.</param>
		/// <param name="dwOptions">Options like: CONA_LIST_ALL_APPLICATIONS or CONA_LIST_JAVA_APPLICATIONS.</param>
		/// <param name="pdwNumberOfAppInfoStructures">Number of all installed Application.</param>
		/// <param name="ppAppInfoStructures">Struct contains the detail information specified in a list :
		/// name, description, vendor, version, parent application name, application size, application type.</param>
		[DllImport("ConnAPI.dll",
			CallingConvention=CallingConvention.Winapi, CharSet=CharSet.Unicode)]
		public static extern uint CONAListApplications(
			IntPtr hFSHandle,
			uint dwOptions,
			out uint pdwNumberOfAppInfoStructures,
			out IntPtr ppAppInfoStructures);
		#endregion


		#region CONAUNINSTALLAPPLICATION DLL IMPORT
		/// <summary>
		/// Uninstall a Application.
		/// </summary>
		/// <remarks>
		/// The function uninstalls one application from the device.
		/// One of the application identifiers (name or UID) is mandatory and it is used
		/// for identifying the application which is removed from the device.CONAPI_CALLBACK_UNINSTALL_APP_INFO
		/// structure is returned to the client in order the client to get information about
		/// the application which is removed from the phone.
		/// </remarks>
		/// <param name="hFSHandle">Handle received from function CONAOpenFileSystem.</param>
		/// <param name="dwOptions">Option is CONA_DEFAULT_UNINSTALLATION or CONA_SILENT_UNINSTALLATION.</param>
		/// <param name="pstrAppName">pstrAppName Pointer to the unicode character presenting the application name.</param>
		/// <param name="pstrAppUID">Unique application identity.</param>
		[DllImport("ConnAPI.dll",
			CallingConvention=CallingConvention.Winapi, CharSet=CharSet.Unicode)]
		public static extern uint CONAUninstallApplication(
			IntPtr hFSHandle,
			uint dwOptions,
			string pstrAppName,
			string pstrAppUID);
		#endregion


		#region CONAFREEAPPLICATIONINFOSTRUCTURES DLL IMPORT
		/// <summary>
		/// Frees all structures allocated for application structures.
		/// </summary>
		/// <param name="dwNumberOfAppInfoStructures">Number of all installed Application.</param>
		/// <param name="ppAppInfoStructures">Struct contains the detail information specified in a list :
		/// name, description, vendor, version, parent application name, application size, application type.</param>
		[DllImport("ConnAPI.dll",
			CallingConvention=CallingConvention.Winapi, CharSet=CharSet.Unicode)]
		public static extern uint CONAFreeApplicationInfoStructures(
			int dwNumberOfAppInfoStructures,
			IntPtr ppAppInfoStructures);
		#endregion
	}
}
