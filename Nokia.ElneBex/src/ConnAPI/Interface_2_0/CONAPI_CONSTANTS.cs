/*
 * Collects the numeric values passed to and read from the native connectivity library: version
 * numbers, option and notification bits, and codes for device state, type and capabilities. Most
 * groups give each value its own bit, so values are combined with OR and tested with AND. Numbers
 * recur across groups, so 0x00000001 means CONAPI_MEDIA_ALL in one parameter and
 * CONAPI_MEDIA_ACTIVE in another.
 */
namespace Nokia.ElneBex.ConnAPI.Interface_2_0
{
    /// <summary>
    /// Abstract and holding only constants, so it is never instantiated; const values are copied
    /// into calling code when that code is compiled.
    /// </summary>
    internal abstract class CONAPI_CONSTANTS
    {
        #region -------------  Constants  ------------

        internal const int CONA_API_VERSION_20 = 0x14;   // 20
        internal const int CONA_API_VERSION = 0x0B;      // 11

        // Port managing options
        internal const uint CONAPI_REGISTER = 0x00000000;
        internal const uint CONAPI_UNREGISTER = 0x00000001;

        // CONAGetDeviceList
        internal const uint CONAPI_MEDIA_ALL = 0x00000001;
        internal const uint CONAPI_MEDIA_IRDA = 0x00000002;
        internal const uint CONAPI_MEDIA_SERIAL = 0x00000004;
        internal const uint CONAPI_MEDIA_BLUETOOTH = 0x00000008;
        internal const uint CONAPI_MEDIA_USB = 0x00000010;
        /// <summary>
        /// These status values reuse bits 1, 2 and 0x10, which the media types above already take,
        /// so a single value mixing both groups would be ambiguous.
        /// </summary>
        internal const uint CONAPI_MEDIA_ACTIVE = 0x00000001;
        internal const uint CONAPI_MEDIA_NOT_ACTIVE = 0x00000002;
        internal const uint CONAPI_MEDIA_IC_SUPPORTED = 0x00000010;
        internal const uint CONAPI_MEDIA_IC_NOT_SUPPORTED = 0x00000020;

        // Notification definitions
        internal const int CONAPI_DEVICE_LIST_UPDATED = 0;
        /// <summary>
        /// List updated is 0, so it cannot be found with a bitwise AND; added, removed and updated
        /// use the separate bits 1, 2 and 4.
        /// </summary>
        internal const int CONAPI_DEVICE_ADDED = 1;
        internal const int CONAPI_DEVICE_REMOVED = 2;
        internal const int CONAPI_DEVICE_UPDATED = 4;
        /// <summary>
        /// Connection events restart at 0x1 as uint and overlap the int device codes above, so a
        /// value must be compared against the group of its own field.
        /// </summary>
        internal const uint CONAPI_CONNECTION_ADDED = 0x00000001;
        internal const uint CONAPI_CONNECTION_REMOVED = 0x00000002;
        internal const uint CONAPI_DEVICE_RENAMED = 0x00000004;

        // Folder deletion options
        internal const uint CONA_DELETE_FOLDER_EMPTY = 0x00000000;
        internal const uint CONA_DELETE_FOLDER_WITH_FILES = 0x00000001;

        // File transfer options
        internal const uint CONA_DIRECT_PHONE_TO_PC = 0x00000002;
        /// <summary>
        /// The transfer, find, permission, default-folder and messaging bits through
        /// CONA_WAIT_THAT_USER_ACTION_IS_DONE never overlap, so they can be combined:
        /// CONA_DIRECT_PC_TO_PHONE | CONA_OVERWRITE gives 0x00000014.
        /// </summary>
        internal const uint CONA_DIRECT_PC_TO_PHONE = 0x00000004;
        internal const uint CONA_DIRECT_PHONE_TO_PHONE = 0x00000008;
        internal const uint CONA_OVERWRITE = 0x00000010;
        internal const uint CONA_RENAME = 0x00000020;
        internal const uint CONA_TRANSFER_ALL = 0x00000040;

        // Find options
        internal const uint CONA_FIND_USE_CACHE = 0x00000080;

        // Access rights options
        internal const uint CONA_FPERM_READ = 0x00000100;
        internal const uint CONA_FPERM_WRITE = 0x00000200;
        internal const uint CONA_FPERM_DELETE = 0x00000400;
        internal const uint CONA_FPERM_FOLDER = 0x00000800;
        internal const uint CONA_FPERM_DRIVE = 0x00001000;

        // Certain folder options
        internal const uint CONA_DEFAULT_FOLDER = 0x00010000;

        // Messaging options
        internal const uint CONA_INFORM_IF_USER_ACTION_NEEDED = 0x00020000;
        internal const uint CONA_WAIT_THAT_USER_ACTION_IS_DONE = 0x00040000;

        // DeviceState
        internal const uint CONAPI_DEVICE_NOT_FUNCTIONAL = 0x00000000;
        /// <summary>
        /// Not functional is zero, so it is tested by equality; the other states each take one bit.
        /// </summary>
        internal const uint CONAPI_DEVICE_UNPAIRED = 0x00000001;
        internal const uint CONAPI_DEVICE_PAIRED = 0x00000002;
        internal const uint CONAPI_DEVICE_PCSUITE_TRUSTED = 0x00000004;
        internal const uint CONAPI_DEVICE_WRONG_MODE = 0x00000008;

        // OperationCode
        internal const uint CONAPI_ALLOW_TO_USE_CACHE = 0x00001000;
        /// <summary>
        /// Actions (0x100 to 0x800) and the list and cache bits (0x1000 to 0x8000) do not overlap,
        /// e.g. CONAPI_PAIR_DEVICE | CONAPI_ALLOW_TO_USE_CACHE = 0x00001100.
        /// </summary>
        internal const uint CONAPI_GET_ALL_PHONES = 0x00002000;
        internal const uint CONAPI_GET_PAIRED_PHONES = 0x00004000;
        internal const uint CONAPI_GET_TRUSTED_PHONES = 0x00008000;
        internal const uint CONAPI_PAIR_DEVICE = 0x00000100;
        internal const uint CONAPI_UNPAIR_DEVICE = 0x00000200;
        internal const uint CONAPI_SET_PCSUITE_TRUSTED = 0x00000400;
        internal const uint CONAPI_SET_PCSUITE_UNTRUSTED = 0x00000800;

        // OperationCode
        internal const uint CONAPI_DEVICE_GENERAL_INFO = 0x00010000;

        // DeviceInfoStructure.dwDeviceType
        internal const uint CONAPI_UNKNOWN_DEVICE = 0x00000000;
        /// <summary>
        /// Device types are multi-bit codes matched by equality; OR-ing SERIES60_2ED and
        /// SERIES60_3ED gives 0x02000030, which matches neither.
        /// </summary>
        internal const uint CONAPI_SERIES40_DEVICE = 0x01000001;
        internal const uint CONAPI_SERIES60_2ED_DEVICE = 0x02000010;
        internal const uint CONAPI_SERIES60_3ED_DEVICE = 0x02000020;
        internal const uint CONAPI_SERIES80_DEVICE = 0x02000200;
        internal const uint CONAPI_NOKIA7710_DEVICE = 0x02001000;

        // DeviceInfoStructure.dwSupportedSyncs
        internal const uint CONAPI_SYNC_NOT_SUPPORTED = 0x00000000;
        /// <summary>
        /// Capability values are single bits with 0 meaning none, so one field can report several
        /// services.
        /// </summary>
        internal const uint CONAPI_SYNC_SA_DS = 0x00000001;
        internal const uint CONAPI_SYNC_SA_DM = 0x00000002;
        internal const uint CONAPI_SYNC_CI_DS = 0x00000010;

        // DeviceInfoStructure.dwSupportedFileSystemServices
        internal const uint CONAPI_FS_NOT_SUPPORTED = 0x00000000;
        internal const uint CONAPI_FS_SUPPORTED = 0x00000001;
        internal const uint CONAPI_FS_INSTALL_JAVA_APPLICATIONS = 0x00000010;
        internal const uint CONAPI_FS_INSTALL_SIS_APPLICATIONS = 0x00000020;
        internal const uint CONAPI_FS_FILE_CONVERSION = 0x00000100;

        // Notification events
        internal const uint CONARefreshDeviceMemoryValuesNtf = 0x00000001;
        /// <summary>
        /// Each event takes one bit, from 0x1 to 0x8000, so any set of them fits in one mask.
        /// </summary>
        internal const uint CONASetCurrentFolderNtf = 0x00000002;
        internal const uint CONAFindBeginNtf = 0x00000004;
        internal const uint CONACreateFolderNtf = 0x00000008;
        internal const uint CONADeleteFolderNtf = 0x00000010;
        internal const uint CONARenameFolderNtf = 0x00000020;
        internal const uint CONAGetFileInfoNtf = 0x00000040;
        internal const uint CONADeleteFileNtf = 0x00000080;
        internal const uint CONAMoveFileNtf = 0x00000100;
        internal const uint CONACopyFileNtf = 0x00000200;
        internal const uint CONARenameFileNtf = 0x00000400;
        internal const uint CONAReadFileNtf = 0x00000800;
        internal const uint CONAWriteFileNtf = 0x00001000;
        internal const uint CONAConnectionLostNtf = 0x00002000;
        internal const uint CONAInstallApplicationNtf = 0x00004000;
        internal const uint CONAConvertFileNtf = 0x00008000;

        // Application installation parameters
        internal const uint CONA_APPLICATION_TYPE_SIS = 0x00000001;
        internal const uint CONA_APPLICATION_TYPE_JAVA = 0x00000002;

        #endregion
    }
}
