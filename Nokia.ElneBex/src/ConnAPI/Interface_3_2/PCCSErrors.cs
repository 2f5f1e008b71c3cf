using Nokia.ElneBex.ConnAPI.Interface_3_1;

namespace Nokia.ElneBex.ConnAPI.Interface_3_2
{
	// error codes
	internal class PCCSErrors : Nokia.ElneBex.ConnAPI.Interface_3_1.PCCSErrors
	{
		///<summary>
		/// No description from headers.
		/// Added based on CONAGrp_1.3.dll
		/// </summary>
		public const uint ECONA_DEVICE_BATTERY_LEVEL_TOO_LOW	= 2156920832;

		///<summary>
		/// No description from headers.
		/// Added based on CONAGrp_1.3.dll
		/// </summary>
		public const uint ECONA_DEVICE_BUSY						= 2156920833;
	}
}
