using System;

namespace Nokia.MILEDEX.UpdateLib.Config
{
    /// <summary>
    /// Interval at which UpdateLib should check for update by default when
    /// using silent update alerts.
    /// </summary>
    public enum UpdateCheckIntervalEnum
    {
        /// <summary>
        /// Automatic silent check once a week
        /// </summary>
        Weekly = 0,

        /// <summary>
        /// Automatic silent check once a month
        /// </summary>
        Monthly = 1,

        /// <summary>
        /// No automatic initiated update checks, only manual ones
        /// </summary>
        Never = 2,

        /// <summary>
        /// Automatic silent check once a day
        /// </summary>
        Daily = 3,

        /// <summary>
        /// No interval stored; scheduled checks take the weekly default
        /// </summary>
        None = -1
    };

    /// <summary>
    /// Holds only constant names and cannot be created.
    /// </summary>
    public class RegistryDefs
    {
        private RegistryDefs()
        {
        }

        /// <summary>HKLM software list config key path.</summary>
        public static readonly string HKLM_UPDATELIBCONFIG_REGPATH = "Software\\Nokia\\Update Manager";

        /// <summary>Update software list URL value name.</summary>
        public static readonly string HVALUE_UPDATE_URL = "UpdateURL";

        /// <summary>Max age for icons cache value name.</summary>
        public static readonly string HVALUE_ICON_MAX_AGE = "IconMaxAge";

        /// <summary>Known mobile device device PC connectivity code-names registry value name.</summary>
        public static readonly string HVALUE_KNOWN_MCS = "knownMCs";

        /// <summary>NSLauncher install status path.</summary>
        public static readonly string HKLM_UPDATE_MANAGER_INST_STATUS_REGPATH = "Software\\Nokia\\NSLauncher";

        /// <summary>Update Manager installation directory registry value name.</summary>
        public static readonly string HVALUE_UPDATE_MANAGER_INSTALL_DIR = "INSTALLDIR";

        /// <summary>Update Manager 2.6x registry version value name.</summary>
        public static readonly string HVALUE_UPDATE_MANAGER_VERSION_MILEDEX2 = "Version";

        /// <summary>Update Manager 3.x registry version value name.</summary>
        public static readonly string HVALUE_UPDATE_MANAGER_VERSION = "Nokia_Ovi_Suite_Version";

        /// <summary>HKCU software list config key path.</summary>
        public static readonly string HKCU_UPDATELIBCONFIG_REGPATH = "Software\\Nokia\\Nseries Update Manager";

        /// <summary>HKCU software list timestamps config key path.</summary>
        public static readonly string HKCU_UPDATELIB_TIMESTAMPS_REGPATH = @"Software\Nokia\Nseries Update Manager\LastCheck";

        /// <summary>User update check interval registry value name.</summary>
        public static readonly string HVALUE_UPDATE_INTERVAL = "Interval";

        /// <summary>User update check needed registry value name.</summary>
        public static readonly string HVALUE_ADVERTISE_NEW_SW = "ReportNewSW";

        /// <summary>Last software list update check timestamp registry value name.</summary>
        public static readonly string HVALUE_UPDATE_CHECK_TIME_STAMP_MILEDEX = "LastChecked";

        /// <summary>Connected mobile devices configuration store registry root.</summary>
        public static readonly string HKCU_CONNECTED_MCS_REGPATH = @"Software\Nokia\MILEDEX\MC";

        /// <summary>TransferComplete configuration store registry root.</summary>
        public static readonly string HKCU_TCSTAT_REGPATH = @"Software\Nokia\MILEDEX\TCStat";

        /// <summary>TransferComplete configuration store registry root.</summary>
        public static readonly string HKCU_SYNCSTAT_REGPATH = @"Software\Nokia\MILEDEX\SyncStat";

        /// <summary>Transfer complete trials registry value name.</summary>
        public static readonly string HKCU_TCSTAT_TRIALS = "trials";

        /// <summary>Seconds per megabyte registry value name.</summary>
        public static readonly string HKCU_S_PER_M = "SecsPerM";

        /// <summary>Transfer to mobile device speed registry value name.</summary>
        public static readonly string HKCU_XFER_TO_TC = "XFToTC";

        /// <summary>Transfer latency registry value name.</summary>
        public static readonly string HKCU_XFER_LAT = "xflat";

        /// <summary>History weight registry value name.</summary>
        public static readonly string HKCU_SYNCSTAT_WEIGHT = "Weight";

        /// <summary>Average seconds per megabytes for sync time calculation.</summary>
        public static readonly string HKCU_SYNCSTAT_AVERAGE = "Average";
    }
}
