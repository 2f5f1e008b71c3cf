/*
 * Reads a device's product code from the device management native API. It initializes the API,
 * opens a handle, queries the product info for the given serial and copies the code out of the
 * structure. It then frees the structure, closes the handle and terminates the API, and each
 * cleanup step runs only if its matching setup step returned zero.
 */
using System;using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;

namespace Nokia.ElneBex
{
	public class CONADeviceHelpers  
	{
		private CONADeviceHelpers()
		{ }

		/// <summary>
		/// Gets Device product code.
		/// </summary>
		/// <param name="serial">The device serial code</param>
		/// <returns>Device Product code</returns>
		unsafe public static string GetDeviceProductCode(string serial)
		{
			// Stays an empty string if initialization, opening the handle or the info query
			// returns non-zero.
			string prodCode = "";
			uint r = CONADeviceManagement.DMAPI_Initialize(CONADeviceManagement.DMAPI_VERSION_31, null);
			if(r == 0) 
			{
				IntPtr dmhandle; r = CONADeviceManagement.CONAOpenDM(&dmhandle);
				if(r == 0) 
				{
					IntPtr di; r = CONADeviceManagement.CONAGetDeviceInfo(dmhandle, serial, DMAPIDefinitions.CONAPI_DEVICE_PRODUCT_INFO, &di);
					if(r == 0) 
					{
						prodCode = ((DMAPIDefinitions.CONAPI_DEVICE_INFO_PRODUCT)System.Runtime.InteropServices.Marshal.PtrToStructure(di,typeof(DMAPIDefinitions.CONAPI_DEVICE_INFO_PRODUCT))).strProductCode;
						r = CONADeviceManagement.CONAFreeDeviceInfoStructure(DMAPIDefinitions.CONAPI_DEVICE_PRODUCT_INFO, di);
					}
					CONADeviceManagement.CONACloseDM(dmhandle);
				}
				CONADeviceManagement.DMAPI_Terminate(null);
			}
			return prodCode;
		}
	}
}
