/*
 * Declares native entry points in ConnAPI.dll for USB personality handling. Each one returns a
 * uint status code. Strings are marshalled as UTF-16, and SetLastError is false, so no Win32
 * last-error value is captured after these calls. The IntPtr handle written by
 * UPAPI_OpenUSBPersonality is the first argument of the query, descriptor, set and command calls,
 * and it is released with UPAPI_CloseUSBPersonality.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI
{
    internal class USBPersonalityAPI
    {
        public const uint UPAPI_VERSION_10 = 10;

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_Initialize")]
        public static extern uint UPAPI_Initialize(uint dwAPIVersion, IntPtr pdwParam);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_Terminate")]
        public static extern uint UPAPI_Terminate(IntPtr pdwParam);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_GetAPIVersion")]
        public static extern uint UPAPI_GetAPIVersion();

        /// <summary>
        /// On success the native side writes the session handle to phUPHandle, so the out IntPtr
        /// needs no initial value.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_OpenUSBPersonality")]
        public static extern uint UPAPI_OpenUSBPersonality(int dwVendorId, out IntPtr phUPHandle);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_CloseUSBPersonality")]
        public static extern uint UPAPI_CloseUSBPersonality(IntPtr hUPHandle);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_QueryDeviceCount")]
        public static extern uint UPAPI_QueryDeviceCount(IntPtr hUPHandle, out int pdwDeviceCount);

        /// <summary>
        /// pdwDeviceCount is passed by ref, so the native side can read the count the caller
        /// supplies and write back a count. pDeviceDescriptor is a raw pointer, so its memory must
        /// stay fixed for the whole call.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_QueryDevices")]
        public static unsafe extern uint UPAPI_QueryDevices(IntPtr hUPHandle, ref int pdwDeviceCount, void* pDeviceDescriptor);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_FreeDeviceDescriptor")]
        public static unsafe extern uint UPAPI_FreeDeviceDescriptor(int dwDeviceCount, void* pDeviceDescriptor);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_GetConfigurationDescriptor")]
        public static unsafe extern uint UPAPI_GetConfigurationDescriptor(IntPtr hUPHandle, string pstrDeviceId, void* pConfigurationDescriptor);

        /// <summary>
        /// dwDescriptorIndex and dwLanguageID choose which string descriptor is written through
        /// pStringDescriptor. The same kind of pointer is what UPAPI_FreeStringDescriptor takes.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_GetStringDescriptor")]
        public static unsafe extern uint UPAPI_GetStringDescriptor(IntPtr hUPHandle, string pstrDeviceId, int dwDescriptorIndex, int dwLanguageID, void* pStringDescriptor);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_FreeStringDescriptor")]
        public static unsafe extern uint UPAPI_FreeStringDescriptor(void* pStringDescriptor);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_GetPersonalityDescriptors")]
        public static unsafe extern uint UPAPI_GetPersonalityDescriptors(IntPtr hUPHandle, string pstrDeviceId, void* pPersonalityDescriptors);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_FreePersonalityDescriptors")]
        public static unsafe extern uint UPAPI_FreePersonalityDescriptors(void* pPersonalityDescriptors);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_SetPersonality")]
        public static extern uint UPAPI_SetPersonality(IntPtr hUPHandle, string pstrDeviceId, int dwPersonalityCode);

        /// <summary>
        /// pDataBuffer is a raw pointer to a UP_DATA_BUFFER, so the caller passes the address of a
        /// local or fixed struct. dwDataDirection is passed as a raw uint.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "UPAPI_SendCommandToDevice")]
        public static unsafe extern uint UPAPI_SendCommandToDevice(IntPtr hUPHandle, string pstrDeviceId, uint dwDataDirection, UPAPIDefinitions.UP_DATA_BUFFER* pDataBuffer);
   }

}
