using System;

namespace Nokia.PCFramework.OviShareNet
{
	/// <summary>
	/// Represets error occured when making HTTP request to OVIShare using .NET framework.
	/// This does not represts HTTP response code that is not equals to 200 OK.
	/// </summary>
	public class OviShareNetWebException:Exception
	{
		/// <summary>
		/// No message or inner exception is stored, so a caller can tell only that the error was a
		/// request failure.
		/// </summary>
		public OviShareNetWebException()
		{
		}
	}
}
