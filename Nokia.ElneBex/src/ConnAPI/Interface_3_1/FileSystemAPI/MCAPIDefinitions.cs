using System;
using System.Runtime.InteropServices;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI
{
	/// <summary>
	/// Constants and bitmask helpers for the media-management calls; it holds only static members
	/// and is never instantiated.
	/// </summary>
	internal abstract class MCAPIDefinitions    
	{
		// media types
		public const uint CONAPI_MEDIA_ALL       = 0x01;
		public const uint CONAPI_MEDIA_IRDA      = 0x02;
		public const uint CONAPI_MEDIA_SERIAL    = 0x04;
		public const uint CONAPI_MEDIA_BLUETOOTH = 0x08;
		public const uint CONAPI_MEDIA_USB       = 0x10;

		// Values in the state bitmask
		public const uint CONAPI_MEDIA_ACTIVE     = 0x01;	// Media is active
		public const uint CONAPI_MEDIA_NOT_ACTIVE = 0x02;	// Media is not active
        
		
		public const uint CONAPI_MEDIA_IC_SUPPORTED	    = 0x10;  // Index card supported
		public const uint CONAPI_MEDIA_IC_NOT_SUPPORTED = 0x20;  // Index card not supported

		#region structs

		
		/// <summary>
		/// Field order and types must match the native layout exactly, because the structure is
		/// marshalled sequentially with Unicode strings.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		internal struct CONAPI_MEDIA
		{
			// Size of this structure
			private uint dwSize;
			
			// Media type: CONAPI_MEDIA_USB, etc.
			private uint dwMedia;

			// Pointer to the human-readable name
			[MarshalAs(UnmanagedType.LPTStr)]
			private String pstrDescription;

			// State bitmask
			private uint dwState;

			// Options bitmask
			private uint dwOptions;
			
			// media specific data:
			// 	N/A for BT
			// 	Connection speed for USB in Kilobytes/s
			private uint dwMediaData;

			// Pointer to the OEM name.
			private String pstrID;
		};
		#endregion structs
        
		
		#region static functions
		
		public static uint CONAPI_GET_MEDIA_TYPE(uint dwMedia)
		{
			// Keeps only the low byte, so bits above 0xFF in dwMedia do not affect the type
			// compared against the media constants.
			return 0xFF & dwMedia;
		}

		public static uint CONAPI_IS_MEDIA_ACTIVE(uint dwState)
		{
			return (CONAPI_MEDIA_ACTIVE & dwState);
		}

		public static uint CONAPI_IS_MEDIA_UNACTIVE(uint dwState)
		{
			// Shifts the 0x02 bit down so the result is 0 or 1, matching CONAPI_IS_MEDIA_ACTIVE.
			return (CONAPI_MEDIA_NOT_ACTIVE & dwState) >> 1;
		}

		public static uint CONAPI_IS_IC_SUPPORTED(uint dwOptions)
		{
			// The 0x10 flag shifted right by 4 gives 0 or 1; for example 0x30 yields 1.
			return (CONAPI_MEDIA_IC_SUPPORTED & dwOptions) >> 4;
		}

		public static uint CONAPI_IS_IC_UNSUPPORTED(uint dwOptions)
		{
			// The 0x20 flag shifted right by 5 gives 0 or 1, independent of the supported bit.
			return (CONAPI_MEDIA_IC_NOT_SUPPORTED & dwOptions) >> 5;
		}

		#endregion  static functions
	};
	
}
