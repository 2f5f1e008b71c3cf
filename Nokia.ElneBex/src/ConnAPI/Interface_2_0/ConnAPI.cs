/*
 * Declares the managed entry points into ConnAPI.dll for device management (DM), file system (FS),
 * device search and media management (MM). It also declares the structs and callback delegates
 * those imports exchange, and small helpers that decode the packed status, state, media and option
 * words the DLL returns. Handle-producing imports write an IntPtr through a pointer argument, and
 * later imports take that handle by value. Arrays and strings that come back from the DLL arrive
 * as IntPtr values, which are read with Marshal and passed back to a Free import with the same
 * parameter types. Any pointer parameter needs an unsafe context at the call site.
 */
using System;
using System.Runtime.InteropServices;

namespace Nokia.ElneBex.ConnAPI.Interface_2_0 {
    #region DLL Import ConnAPI.dll

    /// <summary>
    /// P/Invoke interface to the ConnAPI.dll. Should NOT be used outside this project.
    /// </summary>
    internal class ConnAPI {
        /// <summary>
        /// Native code calls back through these delegates. A delegate instance handed to one of the
        /// Register*Callback imports or to CONASearchDevices must stay referenced on the managed
        /// side for as long as native code may call it, or the garbage collector can reclaim it.
        /// The packed int status word can be split with GET_CONAPI_CB_STATUS, GET_CONAPI_CB_INFO
        /// and GET_CONAPI_CB_INFO_DATA below.
        /// </summary>
        internal delegate uint CallBack(int dwStatus, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber);

        /// <summary>
        /// All four values are 32-bit ints, so no byte count above int.MaxValue can be passed to
        /// the callee.
        /// </summary>
        internal delegate uint FSCallBack(int dwOperation, int dwStatus, int dwTransferredBytes, int dwAllBytes);

        internal delegate uint MediaCallback(int dwStatus, IntPtr pMedia);

        /// <summary>
        /// The native side hands over a raw pointer, not a marshalled struct, so the callee reads
        /// it itself with Marshal.PtrToStructure.
        /// </summary>
        internal delegate uint SearchCallBack(int dwState, IntPtr pConnInfoStructure);

        #region struct definitions

        /// <summary>
        /// Structs with only char* and plain numeric fields are blittable, so they can be passed by
        /// pointer without marshalling. Their strings are raw UTF-16 pointers; the code that fills
        /// the struct keeps that memory alive, and new string(char*) reads up to the terminating
        /// null.
        /// </summary>
        internal struct CONAPI_APPLICATION_JAVA {
            internal unsafe char* pstrFileNameJad;
            internal unsafe char* pstrFileNameJar;
        }

        internal struct CONAPI_APPLICATION_SIS {
            internal unsafe char* pstrFileNameSis;
        }

        /// <summary>
        /// C# structs default to sequential layout, so field order and field types must mirror the
        /// native struct: reordering or retyping one field shifts every later offset. Fields marked
        /// LPWStr are copied into managed strings when the struct is read with
        /// Marshal.PtrToStructure.
        /// </summary>
        internal struct CONAPI_CONNECTION_INFO {
            internal uint dwDeviceID;
            internal uint dwMedia;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrDeviceName;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrAddress;
            internal uint dwState;
        }

        internal struct CONAPI_DEVICE {
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrSerialNumber;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrFriendlyName;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrModel;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrManufacturer;
            /// <summary>
            /// To read the items, step from pItems by
            /// Marshal.SizeOf(typeof(CONAPI_CONNECTION_INFO)) per element; for example, the third
            /// element sits at pItems plus twice that size.
            /// </summary>
            internal uint dwNumberOfItems;
            internal IntPtr pItems; //PCONAPI_CONNECTION_INFO memory pointer
        }

        internal struct CONAPI_DEVICE_GEN_INFO {
            internal uint dwSize;
            internal uint dwType;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrTypeName;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrSWVersion;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrUsedLanguage;
            internal uint dwSyncSupport;
            internal uint dwFileSystemSupport;
        }

        /// <summary>
        /// CONAFindNextFile writes into this struct through a pointer, which is possible only
        /// because every field is blittable. Replacing a char* with a string field would break that
        /// call.
        /// </summary>
        internal struct CONAPI_FILE_INFO {
            internal unsafe char* pstrName;
            internal uint dwAttributes;
            internal System.Runtime.InteropServices.ComTypes.FILETIME tFolderTime;
            internal uint dwFileSize;
            internal unsafe char* pstrMIMEType;
        }

        internal struct CONAPI_FOLDER_INFO {
            internal unsafe char* pstrName;
            internal uint dwAttributes;
            internal System.Runtime.InteropServices.ComTypes.FILETIME tFolderTime;
            internal unsafe char* pstrLabel;
            internal unsafe char* pstrMemoryType;
        }

        internal struct CONAPI_MEDIA {
            internal uint dwSize;
            internal uint dwMedia;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrDescription;
            internal uint dwState;
            internal uint dwOptions;
            internal uint dwMediaData;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pstrID;
        }

        #endregion struct definitions

        #region ConnAPI core functions

        /// <summary>
        /// DllImport without a CharSet marshals strings as ANSI by default, so every string
        /// parameter in this class carries an explicit LPWStr to send UTF-16 text. Each import
        /// returns a uint result code rather than throwing.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAInitialize(int dwVersion, [MarshalAs(UnmanagedType.LPWStr)] string pstrManufacturer, IntPtr pValue);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAUninitialize(int dwValue);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAGetConnAPIVersion();

        #endregion ConnAPI core functions

        #region DM ConnAPI functions

        /// <summary>
        /// For pointer parameters, the caller passes the address of a local, e.g. IntPtr h;
        /// CONAOpenDM(&amp;h), and the DLL reads or writes through it. The handle obtained this way
        /// is then passed by value to CONAGetDeviceCount, CONAGetDevices and the other DM imports.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAOpenDM(IntPtr* phDMHandle);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONACloseDM(IntPtr phDMHandle);

        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAGetDeviceCount(IntPtr phDMHandle, int* dwDeviceCount);

        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAGetDevices(IntPtr hDMHandle, int* dwDeviceCount, IntPtr pDevices);

        /// <summary>
        /// Takes a count and a pointer, the same pair CONAGetDevices works with, so the count
        /// passed here has to describe the memory behind pDevices.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAFreeDeviceStructure(int dwCount, IntPtr pDevices);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARefreshDeviceList(IntPtr hDMHandle, int uiValue);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARenameFriendlyName(IntPtr hDMHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, [MarshalAs(UnmanagedType.LPWStr)] string pstrNewFriendlyName);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARegisterNotifyCallback(IntPtr hDMHandle, uint dwState, CallBack pfnNotify);

        #endregion DM ConnAPI functions

        #region FS ConnAPI functions

        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAInstallApplication(IntPtr hFSHandle, uint dwApplicationType, IntPtr pApplicationStruct, uint dwOptions, char* pstrSourcePath, char* pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAOpenFS([MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber, uint* pdwMedia, IntPtr* phFSHandle, uint* pdwDeviceID);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONACloseFS(IntPtr hFSHandle);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARegisterFSNotifyCallback(IntPtr hFSHandle, uint dwState, FSCallBack pFSNotify);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARefreshDeviceMemoryValues(IntPtr hFSHandle);

        /// <summary>
        /// Memory figures come back as 64-bit values, so sizes above 4 GB fit without truncation.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAGetMemoryValues(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrMemoryType, long* pdlFree, long* pdlTotal, long* pdlUsed);

        /// <summary>
        /// The handle written through phFindHandle is the one CONAFindNextFolder and
        /// CONAFindNextFile take by value. Each of those fills a caller-owned struct through a
        /// pointer.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAFindBegin(IntPtr hFSHandle, uint dwFindOptions, IntPtr* phFindHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAFindNextFolder(IntPtr hFindHandle, CONAPI_FOLDER_INFO* pFolderInfo);

        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAFindNextFile(IntPtr hFindHandle, CONAPI_FILE_INFO* pFileInfo);

        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAFreeFileInfoStructure(CONAPI_FILE_INFO* pFileInfo);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONACreateFolder(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARenameFolder(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderNameNew, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARenameFile(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderNameNew, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONADeleteFolder(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFolderName, uint dwDeleteOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONADeleteFile(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAMoveFile(IntPtr hFSHandle, uint dwOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrSourcePath, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONACopyFile(IntPtr hFSHandle, uint dwOptions, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string pstrSourcePath, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        #endregion FS ConnAPI functions

        #region SEARCH ConnAPI functions

        /// <summary>
        /// The search results come back as a count and a pointer written through
        /// puiNumberOfStructures and ppConnInfoStructures. CONAFreeConnectionInfoStructures takes
        /// exactly that uint and IntPtr* pair.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONASearchDevices(IntPtr hDMHandle, uint uiSearchOptions, uint uiSearchTime,
                                                  SearchCallBack pfnSearchNotify, uint* puiNumberOfStructures, IntPtr* ppConnInfoStructures);

        [DllImport("ConnAPI.dll")]
        internal static unsafe extern uint CONAFreeConnectionInfoStructures(uint uiNumberOfStructures, IntPtr* ppConnInfoStructures);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAChangeDeviceTrustedState(IntPtr hDMHandle, uint uiTrustedOperation,
            [MarshalAs(UnmanagedType.LPWStr)] string pstrAddress,
            [MarshalAs(UnmanagedType.LPWStr)] string pstrPassword,
            [MarshalAs(UnmanagedType.LPWStr)] string pstrName);

        /// <summary>
        /// The structure is returned through ppStructure. CONAFreeDeviceInfoStructure takes the
        /// same uiStructureType together with that pointer.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAGetDeviceInfo(IntPtr hDMHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrSerialNumber,
                   uint uiStructureType, IntPtr* ppStructure);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAFreeDeviceInfoStructure(uint uiStructureType, IntPtr pStructure);

        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAConvertFile(IntPtr hFSHandle, [MarshalAs(UnmanagedType.LPWStr)] string pstrFileName,
                          IntPtr* ppstrSerialNumber, [MarshalAs(UnmanagedType.LPWStr)] string pstrTargetPath);

        #endregion SEARCH ConnAPI functions

        #region MM ConnAPI functions

        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAOpenMM(IntPtr* phMMHandle, uint uiValue);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONACloseMM(IntPtr hMMHandle);

        /// <summary>
        /// CONAMMGetMedia writes a count and an array pointer. CONAMMFreeMediaStructures takes the
        /// same int count and IntPtr.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static extern unsafe uint CONAMMGetMedia(IntPtr hMMHandle, int* dwCountOfMedia, IntPtr* ppMedia);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAMMSetMedia(IntPtr hMMHandle, IntPtr pMedia);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONARegisterMMNotifyCallback(IntPtr hMMHandle, int dwState, MediaCallback pfnNotify);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAMMFreeMediaStructures(int dwCountOfMedia, IntPtr pMedia);

        #endregion MM ConnAPI functions

        #region Utility functions

        /// <summary>
        /// Returns a native string pointer that CONAFreeString accepts; such pointers can fill the
        /// char* fields of the blittable structs above.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        internal static extern IntPtr CONAAllocString([MarshalAs(UnmanagedType.LPWStr)] string pstrString);

        [DllImport("ConnAPI.dll")]
        internal static extern uint CONAFreeString(IntPtr pstrString);

        #endregion Utility functions

        /// <summary>
        /// The cases compare against Media values cast to uint, so a code that still carries bits
        /// above the low byte falls through to "Unknown Media" unless it is first reduced with
        /// CONAPI_GET_MEDIA_TYPE.
        /// </summary>
        internal static string GetMediaString(uint media) {
            switch (media) {
                case (uint)Media.CONAPI_MEDIA_IRDA:
                    return "IrDA";

                case (uint)Media.CONAPI_MEDIA_SERIAL:
                    return "Serial";

                case (uint)Media.CONAPI_MEDIA_BT:
                    return "Bluetooth";

                case (uint)Media.CONAPI_MEDIA_USB:
                    return "USB";

                default:
                    return "Unknown Media";
            }
        }

        /// <summary>
        /// Builds the label from independent flag tests. The pairing text is added first, and the
        /// paired test wins when both pairing bits are set; with neither bit set, no pairing text
        /// is added. The trust text follows, with "Untrusted" as the fallback. For example, paired
        /// plus trusted bits give "Paired, Trusted", and a zero state gives just "Untrusted".
        /// </summary>
        internal static string GetTrustedStateString(uint uiTrustedState) {
            string trustedState = "";

            // Paired or unpaired
            if (CONAPI_IS_DEVICE_PAIRED(uiTrustedState))
                trustedState = trustedState + "Paired, ";
            else if (CONAPI_IS_DEVICE_UNPAIRED(uiTrustedState))
                trustedState = trustedState + "Unpaired, ";

            // Trusted or not
            if (CONAPI_IS_DEVICE_PCSUITE_TRUSTED(uiTrustedState))
                trustedState = trustedState + "Trusted";
            else
                trustedState = trustedState + "Untrusted";

            return trustedState;
        }

        /// <summary>
        /// A callback status word packs three fields: the low 16 bits, bits 16 to 23, and the top 8
        /// bits. For 0x12345678, this helper returns 0x5678, GET_CONAPI_CB_INFO returns 0x34 and
        /// GET_CONAPI_CB_INFO_DATA returns 0x12.
        /// </summary>
        internal static int GET_CONAPI_CB_STATUS(int dwStatus) {
            return (0x0000FFFF & dwStatus);
        }

        internal static int GET_CONAPI_CB_INFO(int dwStatus) {
            return ((0x00FF0000 & dwStatus) >> 16);
        }

        /// <summary>
        /// Casting to uint before masking makes the shift logical. A negative status whose top byte
        /// is 0xFF therefore yields 255 rather than a sign-extended value, and the result is
        /// widened to long.
        /// </summary>
        internal static long GET_CONAPI_CB_INFO_DATA(int dwStatus) {
            return ((0xFF000000 & (uint)dwStatus) >> 24);
        }

        /// <summary>
        /// Each CONAPI_IS_* helper masks the word with one State or Options value and is true when
        /// any of that mask's bits is set. Paired and unpaired, active and inactive, and IC and
        /// no-IC are tested as separate bits, not as opposites of one bit.
        /// </summary>
        internal static bool CONAPI_IS_DEVICE_PAIRED(uint iState) {
            return ((iState & (int)State.CONAPI_STATE_PAIRED_DEVICE) != 0);
        }

        internal static bool CONAPI_IS_DEVICE_UNPAIRED(uint iState) {
            return ((iState & (int)State.CONAPI_STATE_UNPAIRED_DEVICE) != 0);
        }

        internal static bool CONAPI_IS_DEVICE_PCSUITE_TRUSTED(uint iState) {
            return ((iState & (int)State.CONAPI_STATE_PCSUITE_TRUSTED) != 0);
        }

        internal static bool CONAPI_IS_DEVICE_WRONG_MODE(uint iState) {
            return ((iState & (int)State.CONAPI_STATE_DEVICE_WRONG_MODE) != 0);
        }

        /// <summary>
        /// Keeps only the low 8 bits, e.g. 0x00000102 becomes 0x02.
        /// </summary>
        internal static uint CONAPI_GET_MEDIA_TYPE(uint iMedia) {
            return (iMedia & 0x000000FF); // See Media enum
        }

        internal static bool CONAPI_IS_MEDIA_ACTIVE(uint iState) {
            return ((iState & (int)State.CONAPI_STATE_MEDIA_ACTIVE) != 0);
        }

        internal static bool CONAPI_IS_MEDIA_UNACTIVE(uint iState) {
            return ((iState & (int)State.CONAPI_STATE_MEDIA_UNACTIVE) != 0);
        }

        internal static bool CONAPI_IS_IC_SUPPORTED(uint iOptions) {
            return ((iOptions & (int)Options.CONAPI_OPTION_IC) != 0);
        }

        internal static bool CONAPI_IS_IC_UNSUPPORTED(uint iOptions) {
            return ((iOptions & (int)Options.CONAPI_OPTION_NO_IC) != 0);
        }
    }

    #endregion DLL Import ConnAPI.dll
}
