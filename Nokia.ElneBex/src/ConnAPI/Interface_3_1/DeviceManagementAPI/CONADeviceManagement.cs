/*
 * Declares the device-management entry points of ConnAPI.dll for P/Invoke: setup and teardown with
 * an API version, a handle opened by CONAOpenDM that most other calls take as their first
 * argument, device listing and lookup, search, renaming, trust changes, modem configuration and
 * per-device information queries. The class is abstract and has only static members, so it is
 * never instantiated and just groups the imports. String parameters are marshalled as UTF-16
 * LPWStr; each call returns a uint status and hands back data through pointer arguments.
 */
using Nokia.ElneBex.ConnAPI.Interface_3_2.DeviceManagementAPI;
using System;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI
{
    abstract internal class CONADeviceManagement
    {
        #region Version
        // API Version
        internal const int DMAPI_VERSION_30 = 30;
        internal const int DMAPI_VERSION_31 = 31;
        #endregion

        #region Device Mngmt functions
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        extern unsafe static internal uint DMAPI_Initialize(uint dwAPIVersion, uint* pdwParam);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        extern unsafe static internal uint DMAPI_Terminate(UInt32* pdwParam);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        extern static internal uint DMAPI_GetAPIVersion();

        /// <summary>
        /// The handle is written through the pointer, so the caller passes the address of a local
        /// IntPtr from an unsafe context.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        unsafe internal extern static uint CONAOpenDM(
            System.IntPtr* phDMHandle);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONACloseDM(
            System.IntPtr hDMHandle);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONASetDeviceListOption(
            IntPtr hDMHandle,
            uint dwOptions,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string pstrValue);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        unsafe internal extern static uint CONAGetDeviceCount(
            IntPtr hDMHandle,
            uint* pdwCount);

        /// <summary>
        /// pdwCount is passed by pointer so the native side can read and write it, while pDevices
        /// is a plain address, so the caller owns that buffer and any marshalling of the structures
        /// in it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        unsafe internal extern static uint CONAGetDevices(
            IntPtr hDMHandle,
            uint* pdwCount,
            System.IntPtr pDevices);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONAGetDevice(
            IntPtr hDMHandle,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string strSerialNumber,
            System.IntPtr pDevice);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONAFreeDeviceStructure(
            uint dwCount,
            System.IntPtr pDevices);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONARefreshDeviceList(
            IntPtr hDMHandle,
            uint dwValue);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONARenameFriendlyName(
            IntPtr hDMHandle,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string strSerialNumber,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]string strNewFriendlyName);

        /// <summary>
        /// The delegate is turned into a native function pointer; if the library keeps that pointer
        /// after the call returns, the caller must hold a reference to the delegate so the garbage
        /// collector cannot reclaim it while it is registered.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONARegisterNotifyCallback(
            IntPtr hDMHandle,
            uint dwState,
            DMAPIDefinitions.CONADeviceNotifyCallBack pfnNotify);

        /// <summary>
        /// Unlike the callback variant, the notification target is an untyped IntPtr, so any
        /// interface-pointer marshalling is up to the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONARegisterDMNotifyIF(
            IntPtr hDMHandle,
            uint dwState,
            IntPtr pINotify); //IDMNotify*

        /// <summary>
        /// Results come back through two pointers, a structure count and the address of a native
        /// array, which is the same count-and-pointer pair that CONAFreeConnectionInfoStructures
        /// takes; the delegate lifetime rule above applies here too.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        unsafe internal extern static uint CONASearchDevices(
            IntPtr hDMHandle,
            uint dwSearchOptions,
            uint dwSearchTime,
            DMAPIDefinitions.CONASearchCallback pfnSearchNotify,
            uint* pdwNumberOfStructures,
            System.IntPtr* ppConnInfoStructures);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        unsafe internal extern static uint CONAFreeConnectionInfoStructures(
            uint dwNumberOfStructures,
            System.IntPtr* ppConnInfoStructures);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONAChangeDeviceTrustedState(
            IntPtr hDMHandle,
            uint dwTrustedOperation,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)
            ]string strAddress,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)
            ]string strPassword,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)
            ]string strUserName);

        /// <summary>
        /// The Guid is passed by value as a 16-byte structure, and pConfigData is an untyped
        /// address whose buffer the caller owns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONAModemConfig(IntPtr hDMHandle,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string pstrID,
            uint dwMedia,
            Guid gMediaID,
            uint dwOperation,
            System.IntPtr pConfigData
            );

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint CONAFreeModemConfigData(
            uint dwOperationData,
            System.IntPtr pConfigData);

        /// <summary>
        /// The structure address is written through ppStructure; the free import below takes a
        /// structure type and that address as a plain IntPtr.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        unsafe internal extern static uint CONAGetDeviceInfo(
            IntPtr hDMHandle,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            string strSerialNumber,
            uint dwStructureType,
            System.IntPtr* ppStructure);

        [System.Runtime.InteropServices.DllImport("ConnAPI.dll")]
        internal extern static uint  CONAFreeDeviceInfoStructure(
            uint dwStructureType,
            IntPtr pStructure);
        #endregion

    }
}
