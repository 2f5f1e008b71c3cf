using System.Runtime.InteropServices;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1
{
	/// <summary>
	/// Summary description for PCCSTypeDefinitions.
	/// </summary>
	internal class PCCSTypeDefinitions
	{
		#region ENUMS

		internal const uint API_REGISTER  = 0x10;
		internal const uint API_UNREGISTER = 0x20;
	
		//Media Types 
		internal const uint API_MEDIA_ALL      = 0x1;
		internal const uint API_MEDIA_IRDA     = 0x2;
		internal const uint API_MEDIA_SERIAL   = 0x4;
		internal const uint API_MEDIA_BLUETOOTH= 0x8;
		internal const uint API_MEDIA_USB      = 0x10;

		#endregion	         	

		#region STRUCTS
	
		/// <summary>
		/// Pack=1 puts each field straight after the previous one with no padding, which the native
		/// layout requires.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		internal struct API_DATE_TIME 
		{
			public int  dwSize;
			public short  wYear;
			public byte  bMonth;
			public byte	 bDay;
			public byte  bHour;
			public byte  bMinute;
			public byte  bSecond;
			/// <summary>
			/// C# int is 32 bits wide like the native bias fields, and this width together with Pack=1 fixes the struct size.
			/// </summary>
			public int lTimeZoneBias;
			public int lDaylightBias;
		};


		#endregion STRUCTS

		#region macros
		internal static uint CONAPI_GET_MEDIA_TYPE(uint iMedia)
		{
			// Low byte only, the same mask that MCAPIDefinitions applies.
			return ( iMedia & 0xFF );
		}
		
		#endregion
		public PCCSTypeDefinitions()
		{
			// no implementation	
		}
	
	}

}
