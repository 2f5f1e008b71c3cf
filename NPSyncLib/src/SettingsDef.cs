/*
 * Holds the built-in defaults that the UserSettingsMC fields start from before RegExchange reads
 * the registry over them.
 */
namespace Nokia.NokiaPhotos.NPSyncLib {
    internal class SettingsDef {
        // items to copy from MC to PC
        public static readonly bool CopyPhotosData = true;
        public static readonly bool CopyPIMData = true;

        // transcoding preferences
        public static readonly UserSettingsMC.ENPQuality TransCodeQuality = UserSettingsMC.ENPQuality.Original;

        // user interface customizations
        public static readonly int ShowLogEntriesCount = 10;
        public static readonly bool StartOnStartup = true;
        public static readonly bool StartMinimised = true;
        public static readonly ENPUpdateCheckIntervalEnum UpdateCheckPace = ENPUpdateCheckIntervalEnum.Weekly;
        public static readonly bool ConnectedOnce = false;
        public static readonly bool AskBeforeTranscodeItems = true;

        public static readonly UserSettingsMC.ENPItemTypeFlags RemoveItemTypesFromMC = 0;
        /// <summary>
        /// 255 sets all eight low bits, which covers the seven defined item-type flags (1 to 64),
        /// so every item type is copied by default. RemoveItemTypesFromMC at 0 removes none.
        /// </summary>
        public static readonly UserSettingsMC.ENPItemTypeFlags CopyItemTypesFromMC = (UserSettingsMC.ENPItemTypeFlags)255;

        public static readonly bool CopyOnlyCaptured = false;
        public static readonly int DeviceType = 1;
    }
}
