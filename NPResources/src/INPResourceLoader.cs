/*
 * Declares a COM-visible interface with one dispatch method that returns a string for an
 * identifier.
 */
using System;
using System.Runtime.InteropServices;

namespace Nokia.NokiaPhotos.NPResources
{
	[ComVisible(true)]
	[Guid("4266025E-5A83-4591-930A-3711EBD934E1")]
	public interface INPResourceLoader
	{
		[DispId(1)]
		string GetString(string strID);
	}
}
