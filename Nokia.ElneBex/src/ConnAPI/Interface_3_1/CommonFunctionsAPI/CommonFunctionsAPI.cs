/*
 * Declares the entry points that ConnAPI.dll exports for library setup and teardown, version
 * queries and string or memory allocation, so managed code can call them through P/Invoke. The
 * imports that take raw pointers need an unsafe context at the call site.
 */
using System.Runtime.InteropServices;
namespace Nokia.ElneBex.ConnAPI.Interface_3_1.CommonFunctionsAPI
{

    class CommonFunctionsAPI
    {
        #region Version
        // API Version
        internal const uint CFAPI_VERSION_10 = 10;
        #endregion

        #region common functions
        [DllImport(@"ConnAPI.dll")]
        unsafe internal extern static uint CFAPI_Initialize(uint dwAPIVersion, uint* pdwParam);
        [DllImport(@"ConnAPI.dll")]
        unsafe internal extern static uint CFAPI_Terminate(uint* pdwParam);
        [DllImport(@"ConnAPI.dll")]
        internal extern static uint CFAPI_GetAPIVersion();
        [DllImport(@"ConnAPI.dll")]
        unsafe internal extern static char* CONAAllocString(
        [MarshalAs(UnmanagedType.LPWStr)]
        string strString);
        [DllImport(@"ConnAPI.dll")]
        unsafe internal extern static uint CONAFreeString(char* pString);
        [DllImport(@"ConnAPI.dll")]
        internal extern static System.IntPtr CONAAllocMemory(uint dwSize);
        [DllImport(@"ConnAPI.dll")]
        internal extern static uint CONAFreeMemory(System.IntPtr pBuffer, uint dwSize);
		/// <summary>
		/// Managed overload that forwards to the native free and passes a size of 0, so callers
		/// need not track the buffer length.
		/// </summary>
		internal static uint CONAFreeMemory(System.IntPtr pBuffer)
		{
			return CONAFreeMemory(pBuffer, 0);
		}
		#endregion
	}
}
