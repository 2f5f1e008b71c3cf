/*
 * Declares the managed entry points into ConnAPI.dll's file system functions as static P/Invoke
 * externs on an abstract class that is only used through its static members. Native handles travel
 * as IntPtr: CONAOpenFS returns a file system handle through phFSHandle, and most other calls take
 * that handle as their first argument up to CONACloseFS. CONAFindBegin returns a find handle that
 * CONAFindNextFolder, CONAFindNextFile and CONAFindEnd take. Results come back as numeric codes,
 * so a failure shows only in the returned value and raises no exception.
 */
using System;
using System.Runtime.InteropServices;

using Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI;

namespace Nokia.ElneBex.ConnAPI.Interface_3_1.FileSystemAPI
{
    /// <summary>
    /// Operations related to FileSystemAPI_31 ConnAPI modules.
    /// </summary>
    internal abstract class CONAFileSystem
    {
        #region Variables

        /// <summary>
        /// Version numbers typed as uint, so they can be passed to FSAPI_Initialize's dwAPIVersion
        /// parameter without a cast.
        /// </summary>
        public const uint FSAPI_VERSION_30 = 30;
        public const uint FSAPI_VERSION_31 = 31;

        #endregion Variables
		
        #region Initializer

		/// <summary>
		/// These three declarations set no CharSet, which makes no difference because none of them
		/// passes a string.
		/// </summary>
		[DllImport("ConnAPI.dll")]
        public static extern uint FSAPI_Initialize(uint dwAPIVersion, IntPtr pdwParam);

        [DllImport("ConnAPI.dll")]
        public static extern uint FSAPI_Terminate(IntPtr pdwParam);

        [DllImport("ConnAPI.dll")]
        public static extern uint FSAPI_GetAPIVersion();

        #endregion
        #region General

        /// <summary>
        /// CharSet.Unicode marshals the serial number as UTF-16. pdwMedia and pdwDeviceID are ref,
        /// so the native side reads the caller's values and may overwrite them. The handle written
        /// to phFSHandle is what the later calls take as hFSHandle.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAOpenFS(string pstrSerialNumber, ref uint pdwMedia, out IntPtr phFSHandle, ref uint pdwDeviceID);

        [DllImport("ConnAPI.dll")]
        public static extern uint CONACloseFS(IntPtr hFSHandle);

        /// <summary>
        /// The marshaler turns the delegate into a native function pointer. The caller must keep a
        /// reference to that delegate for as long as it stays registered, or the garbage collector
        /// may reclaim it while native code can still call it.
        /// </summary>
        [DllImport("ConnAPI.dll")]
        public static extern uint CONARegisterFSNotifyCallback(IntPtr hFSHandle, uint dwState,
            FSAPIDefinitions.FileOperationCallbackFunction pFSNotify);

        [DllImport("ConnAPI.dll")]
        public static extern uint CONARefreshDeviceMemoryValues(IntPtr hFSHandle);

        /// <summary>
        /// The marshaler builds the out string from the native pointer the function writes back,
        /// reading it as UTF-16 because of CharSet.Unicode.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAGetMemoryTypes(IntPtr hFSHandle, out string ppstrMemoryTypes);

        /// <summary>
        /// Free, total and used sizes come back as 64-bit longs, so sizes above 4 GB fit without
        /// truncation.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAGetMemoryValues(IntPtr hFSHandle, string pstrMemoryType, out long pdlFree,
            out long pdlTotal, out long pdlUsed);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONASetCurrentFolder(IntPtr hFSHandle, string pstrPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAGetCurrentFolder(IntPtr hFSHandle, out string ppstrPath);

        #endregion

        #region Common

        /// <summary>
        /// The find handle written to phFindHandle is the one CONAFindNextFolder, CONAFindNextFile
        /// and CONAFindEnd take.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAFindBegin(IntPtr hFSHandle, int dwFindOptions, out IntPtr phFindHandle,
            string pstrTargetPath);

        /// <summary>
        /// The caller passes the address of a CONAPI_FOLDER_INFO it owns, and the native side fills
        /// it in. Taking that address needs an unsafe context in the calling code.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static unsafe extern uint CONAFindNextFolder(IntPtr hFindHandle,
            FSAPIDefinitions.CONAPI_FOLDER_INFO* pFolderInfo);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static unsafe extern uint CONAFindNextFile(IntPtr hFindHandle,
            FSAPIDefinitions.CONAPI_FILE_INFO* pFileInfo);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAFindEnd(IntPtr hFindHandle);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONACreateFolder(IntPtr hFSHandle, string pstrFolderName, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONADeleteFolder(IntPtr hFSHandle, string pstrFolderName, uint dwDeleteOptions,
            string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONARenameFolder(IntPtr hFSHandle, string pstrFolderName, string pstrFolderNameNew,
            string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAGetFolderInfo(IntPtr hFSHandle, uint dwOptions, string pstrFolderName,
            string pstrTargetPath, IntPtr pFolderContent, IntPtr pFSFolderInfoNotify);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAGetFileInfo(IntPtr hFSHandle, string pstrFileName, out IntPtr pFileInfo,
            string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONADeleteFile(IntPtr hFSHandle, string pstrFileName, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAMoveFile(IntPtr hFSHandle, uint dwOptions, string pstrFileName,
            string pstrSourcePath, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONACopyFile(IntPtr hFSHandle, uint dwOptions, string pstrFileName,
            string pstrSourcePath, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONARenameFile(IntPtr hFSHandle, string pstrFileName, string pstrNewFileName,
            string pstrTargetPath);

        /// <summary>
        /// pFileInfo points at a CONAPI_FILE_INFO on the caller's side. ppFileData is the address
        /// of a byte pointer the native side may set, and that byte* has the same type
        /// CONAFreeFileDataMemory accepts.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static unsafe extern uint CONAReadFile(IntPtr hFSHandle, FSAPIDefinitions.CONAPI_FILE_INFO* pFileInfo,
            byte** ppFileData, uint dwLimitedReadSize, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern int CONAWriteFile(IntPtr hFSHandle, IntPtr pFileInfo, IntPtr pFileData,
            string pstrTargetPath);

        /// <summary>
        /// pFileInfo is passed by ref, so the native side can replace the pointer as well as read
        /// it. The notify pointer and block size pass through unchanged as raw values.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAReadFileInBlocks(IntPtr hFSHandle, ref IntPtr pFileInfo, uint dwOptions,
            IntPtr pFSBlockDataNotify, uint dwFileDataBlockSize, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAWriteFileInBlocks(IntPtr hFSHandle, IntPtr pFileInfo, uint dwOptions,
            IntPtr pFSBlockDataNotify, uint dwFileDataBlockSize, string pstrTargetPath);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONACancel(IntPtr hFSHandle);

        #endregion

        #region Helper

        /// <summary>
        /// These helpers take the same pointer types that the Find, Read and GetFolderInfo
        /// declarations deal in, so natively filled structures can be passed back to ConnAPI.dll.
        /// </summary>
        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static unsafe extern uint CONAFreeFileInfoStructure(FSAPIDefinitions.CONAPI_FILE_INFO* pFileInfo);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static unsafe extern uint CONAFreeFolderInfoStructure(FSAPIDefinitions.CONAPI_FOLDER_INFO* pFolderInfo);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAFreeFolderContentStructure(IntPtr pFolder);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static extern uint CONAAllocFileDataMemory(uint dwDataSize);

        [DllImport("ConnAPI.dll", CharSet = CharSet.Unicode)]
        public static unsafe extern uint CONAFreeFileDataMemory(byte* pFileData);

        #endregion
    }
}
