/*
 * Loads update settings from the registry and keeps them in memory. The configuration URL and icon
 * age limit come from one machine-wide key, the install directory and version from another, and
 * the check interval from a per-user key. Initialize reads them once and marks the object ready,
 * and Reload clears that mark and reads them again. Only the check interval is written back,
 * through the UpdateCheckInterval setter and SaveHKCU. Two static methods keep a last-check
 * timestamp per URL under a separate per-user key, stored as text in one fixed format so that
 * writer and reader agree.
 */
using System;
using Microsoft.Win32;
using System.IO;
using Nokia.MILEDEX.NSUpdate;

namespace Nokia.MILEDEX.UpdateLib.Config
{
    /// <summary>
    /// Wraps the configuration options for UpdateManager.
    /// </summary>
    public class UpdateManagerConfig
        : IEquatable<UpdateManagerConfig>
    {
        /// <summary>
        /// Shared by GetLastChecked and SetLastChecked so that text written by one parses in the
        /// other; the K specifier adds the time zone part, such as Z for UTC or an offset for local
        /// time.
        /// </summary>
        private const string MILEDEX_16_DATE_FORMAT = "yyyy-MM-ddTHH:mm:ssK";

        /// <summary>
        /// GetConfigURL returns this only when the machine-wide config key exists but lacks the URL
        /// value; if the key itself is missing, ConfigURL stays null.
        /// </summary>
        public const string HARDCODED_UPDATE_URL_FALLBACK = "http://vendor.example/files/support/phones/software/internetupdate30.xml";

        /// <summary>
        /// Default for IconMaxAge when the machine-wide config key has no such value; if that key
        /// is missing altogether, IconMaxAge stays 0 instead.
        /// </summary>
        public const int HARDCODED_LOCAL_ICON_FILE_MAX_AGE = 7;

        /// <summary>
        /// Makes repeated Initialize calls return without rereading the registry; Reload clears it.
        /// </summary>
        private bool m_bInitialized = false;

        private string m_strConfigURL = null;
        /// <summary>
        /// Stays None when the per-user key has not been created yet.
        /// </summary>
        private UpdateCheckIntervalEnum m_checkInterval = UpdateCheckIntervalEnum.None;
        private string m_strUpdateManagerInstallDir = null;
        private Version m_updateManagerInstalledVersion = null;
        private int m_iconMaxAge;
        
        public UpdateManagerConfig()
        {
        }

        public bool IsInitialized 
        {
            get { return m_bInitialized; }
        }
      
        public string ConfigURL
        {
            get { return m_strConfigURL; }
        }

        public int IconMaxAge
        {
            get { return m_iconMaxAge; }
        }

        public UpdateCheckIntervalEnum UpdateCheckInterval
        {
            get { return m_checkInterval; }
            set 
            { 
                // Writing only on a change avoids touching the registry when the same interval is
                // assigned again; each real change is saved at once, even before Initialize has
                // run.
                if (m_checkInterval != value)
                {
                    m_checkInterval = value;
                    SaveHKCU();
                }
            }
        }

        /// <summary>
        /// The path of the folder where Update Manager is installed
        /// </summary>
        public string UpdateManagerInstallDir
        {
            get { return m_strUpdateManagerInstallDir; }
        }

        /// <summary>
        /// The path of the executable file for NSUpdateMgrUI.exe.
        /// </summary>
        public string UpdateManagerExePath
        {
            get
            {
                // With no install directory recorded there is no executable to point at, so
                // callers get null rather than a bare file name.
                if (String.IsNullOrEmpty(m_strUpdateManagerInstallDir))
                {
                    return null;
                }
                else
                {
                    return Path.Combine(m_strUpdateManagerInstallDir, "NSUpdateMgrUI.exe");
                }
            }
        }

        /// <summary>
        /// The installed version number of Update Manager
        /// </summary>
        public Version UpdateManagerInstalledVersion
        {
            get { return m_updateManagerInstalledVersion; }
        }
             
        /// <summary>
        /// Gets the URL from which the updated XML configuration can be downloaded
        /// from HKLM, falling back to a hardcoded default.
        /// </summary>
        private static string GetConfigURL(RegistryKey key)
        {
            // A value stored with a non-string registry type comes back as null through the as
            // cast, not as the fallback.
            return key.GetValue(RegistryDefs.HVALUE_UPDATE_URL, HARDCODED_UPDATE_URL_FALLBACK) as string;
        }

        private static int GetIconMaxAge(RegistryKey key)
        {
            // The direct int cast expects a DWORD value; a value of any other registry type makes
            // the cast throw.
            return (int)key.GetValue(RegistryDefs.HVALUE_ICON_MAX_AGE, HARDCODED_LOCAL_ICON_FILE_MAX_AGE);
        }

        private static UpdateCheckIntervalEnum GetUpdateCheckInterval(RegistryKey key)
        {
            // Same DWORD expectation as the icon age; the stored number is cast to the enum
            // without a range check, so an unknown number yields an undefined enum value.
            return (UpdateCheckIntervalEnum)key.GetValue(RegistryDefs.HVALUE_UPDATE_INTERVAL, (int)UpdateCheckIntervalEnum.None);
        }

        private static void SetUpdateCheckInterval(RegistryKey key, UpdateCheckIntervalEnum value)
        {
            // Stored as a DWORD so GetUpdateCheckInterval can cast it straight back to the enum.
            key.SetValue(RegistryDefs.HVALUE_UPDATE_INTERVAL, value, RegistryValueKind.DWord);
        }

        private static string GetUpdateManagerInstallDir(RegistryKey key)
        {
            return key.GetValue(RegistryDefs.HVALUE_UPDATE_MANAGER_INSTALL_DIR) as string;
        }

        private static Version GetUpdateManagerInstalledVersion(RegistryKey key)
        {
            // The primary value name is tried first; the second name is read only when the first
            // is missing or empty.
            string text = key.GetValue(RegistryDefs.HVALUE_UPDATE_MANAGER_VERSION) as string;
            if (String.IsNullOrEmpty(text))
            {
                text = key.GetValue(RegistryDefs.HVALUE_UPDATE_MANAGER_VERSION_MILEDEX2) as string;
            }

            if (String.IsNullOrEmpty(text))
            {
                return null;
            }
            else
            {
                // Version parses dotted text such as "1.2.3"; malformed text throws, which leaves
                // Initialize without setting its initialized flag.
                return new Version(text);
            }
        }
 
        public void Initialize()
        {
            if (m_bInitialized)
                return;

            // The same variable is reused for each of the three keys opened below.
            RegistryKey key = null;

            try
            {
                // Missing keys are tolerated: each field whose key is absent keeps its previous
                // value, which is null, None or 0 on the first run.
                key = Registry.LocalMachine.OpenSubKey(RegistryDefs.HKLM_UPDATELIBCONFIG_REGPATH);
                if (key != null)
                {
                    m_strConfigURL = GetConfigURL(key);
                    m_iconMaxAge = GetIconMaxAge(key);
                }

                key = Registry.LocalMachine.OpenSubKey(RegistryDefs.HKLM_UPDATE_MANAGER_INST_STATUS_REGPATH);
                if (key != null)
                {
                    m_strUpdateManagerInstallDir = GetUpdateManagerInstallDir(key);
                    m_updateManagerInstalledVersion = GetUpdateManagerInstalledVersion(key);
                }

                key = Registry.CurrentUser.OpenSubKey(RegistryDefs.HKCU_UPDATELIBCONFIG_REGPATH);
                if (key != null)
                {
                    m_checkInterval = GetUpdateCheckInterval(key);
                }
                
            }
            finally
            {
                if (key != null)
                    key.Close();
            }

            // Reached only when no read above threw, so a failed read lets a later Initialize try
            // again.
            m_bInitialized = true;
        }

        public void Reload()
        {
            // Clearing the flag first is what makes Initialize read again instead of returning at
            // once.
            m_bInitialized = false;
            Initialize();
        }

        protected void SaveHKCU()
        {
            RegistryKey key = null;

            try
            {
                // CreateSubKey opens the key or creates it, so the first save on a new user
                // profile still works.
                key = Registry.CurrentUser.CreateSubKey(RegistryDefs.HKCU_UPDATELIBCONFIG_REGPATH);
                if (key != null)
                {  
                    SetUpdateCheckInterval(key, m_checkInterval);
                }
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }

        #region IEquatable<UpdateManagerConfig> Members

        /// <summary>
        /// Indicates whether the current instance is equal to another instance of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>true if the current object is equal to the other parameter; otherwise, false.</returns>
        public bool Equals(UpdateManagerConfig other)
        {
            // Only ConfigURL and UpdateCheckInterval take part; install directory, version and
            // icon age are ignored, so configs read on different machines can still compare equal.
            if (other != null)
            {
                if (!String.Equals(this.ConfigURL, other.ConfigURL))
                {
                    return false;
                }
                if (this.UpdateCheckInterval != other.UpdateCheckInterval)
                {
                    return false;
                }
                
                
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        public static DateTime GetLastChecked(string xmlConfigUrl)
        {
            string oviDateTime = "";
            RegistryKey key = null;

            try
            {
                key = Registry.CurrentUser.OpenSubKey(RegistryDefs.HKCU_UPDATELIB_TIMESTAMPS_REGPATH);
                if (key != null)
                {
                    // The value name is the configuration URL itself, so each URL keeps its own
                    // timestamp.
                    oviDateTime = key.GetValue(xmlConfigUrl) as string;
                }
            }
            finally
            {
                if (key != null)
                    key.Close();
            }

            // MinValue means never checked: it is returned when the key or value is missing or
            // when the stored text does not match the format.
            DateTime lastChecked = DateTime.MinValue;
            if (!String.IsNullOrEmpty(oviDateTime))
            {
                try
                {
                    lastChecked = DateTime.ParseExact(oviDateTime, MILEDEX_16_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
            }
            return lastChecked;
        }

        /// <summary>
        /// Saves the time of the last check for the given configuration URL to the registry in a predefined format.
        /// </summary>
        /// <param name="value">the time of the last check</param>
        public static void SetLastChecked(string xmlConfigUrl, DateTime value)
        {
            RegistryKey key = null;

            try
            {
                key = Registry.CurrentUser.CreateSubKey(RegistryDefs.HKCU_UPDATELIB_TIMESTAMPS_REGPATH);
                if (key != null)
                {
                    // Written in the invariant culture so the text parses back whatever the user's
                    // regional settings are.
                    string text = value.ToString(MILEDEX_16_DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
                    key.SetValue(xmlConfigUrl, text, RegistryValueKind.String);
                }
            }
            finally
            {
                if (key != null)
                    key.Close();
            }
        }
    }
}
