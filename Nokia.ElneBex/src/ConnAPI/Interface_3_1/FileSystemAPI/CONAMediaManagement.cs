/*
 * Declares ConnAPI.dll entry points for media management: starting and ending the API, opening and
 * closing a media handle, and getting, setting and freeing media structures, each returning a uint
 * result code.
 */
using System;
using System.Runtime.InteropServices;


namespace Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI
{
	internal abstract class CONAMediaManagement
	{		
        // Enums
		public const uint MCAPI_VERSION_30		= 0x1E;
		public const uint MCAPI_VERSION_31		= 0x1F;
			
				
		// Methods 
		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint MCAPI_Initialize( uint dwAPIVersion, IntPtr pdwParam );

		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint MCAPI_Terminate( IntPtr pdwParam );
			
		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint MCAPI_GetAPIVersion();

		/// <summary>
		/// The handle is returned as an out IntPtr and is passed unchanged to the other CONAMM
		/// calls and to CONACloseMM.
		/// </summary>
		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint CONAOpenMM( out IntPtr phMCHandle, uint dwValue );

		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint CONACloseMM( IntPtr hMCHandle );

		/// <summary>
		/// Outputs a media count and a pointer to unmanaged memory, and that pair matches the
		/// parameters of CONAMMFreeMediaStructures.
		/// </summary>
		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint CONAMMGetMedia(
			IntPtr hMCHandle, out uint pdwCountOfMedia, out IntPtr ppMedia);
		
		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint CONAMMSetMedia( IntPtr hMCHandle, IntPtr pMedia);

		[DllImport("ConnAPI.dll", CharSet=CharSet.Unicode)]
		public static extern uint CONAMMFreeMediaStructures(uint dwCountOfMedia, IntPtr pMedia );
       
	};
}
