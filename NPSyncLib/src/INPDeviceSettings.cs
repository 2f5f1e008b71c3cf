using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Device settings of type <see cref="UserSettingsMC" />, with load and save.
    /// </summary>
    public interface INPDeviceSettings
    {
        /// <summary>
        /// Device settings.
        /// </summary>
        UserSettingsMC DeviceSettings { get; set; }

        /// <summary>
        /// Load <see cref="UserSettingsMC"/>.
        /// </summary>
        /// <returns>true if successfully loaded.</returns>
        bool LoadDeviceSettings();

        /// <summary>
        /// Save <see cref="UserSettingsMC"/>.
        /// </summary>
        void SaveDeviceSettings();
    }
}
