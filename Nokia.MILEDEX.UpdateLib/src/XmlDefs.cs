namespace Nokia.MILEDEX.UpdateLib
{
    /// <summary>
    /// Definitions of strings used in XML tags (as attributes)
    /// </summary>
    internal class XmlDefs
    {
        /// <summary>
        /// Id of the program
        /// </summary>
        public const string ATTR_ID = "id";

        /// <summary>
        /// Hidden
        /// </summary>
        public const string ATTR_HIDDEN = "hidden";

        /// <summary>
        /// Language
        /// </summary>
        public const string ATTR_LANG = "lang";

        /// <summary>
        /// Name of language
        /// </summary>
        public const string ATTR_LANG_NAME = "lang-name";

        /// <summary>
        /// Acceptable value is "x64"
        /// </summary>
        public const string VALUE_X64 = "x64";

        /// <summary>
        /// Platform
        /// </summary>
        public const string ATTR_ARCH = "arch";

        /// <summary>
        /// Acceptable value is "x86"
        /// </summary>
        public const string VALUE_X86 = "x86";

        /// <summary>
        /// Setup type
        /// </summary>
        public const string ATTR_TYPE = "type";

        /// <summary>
        /// Acceptable value is "exe"
        /// </summary>
        public const string VALUE_EXE = "exe";

        /// <summary>
        /// Acceptable value is "msi"
        /// </summary>
        public const string VALUE_MSI = "msi";

        /// <summary>
        /// Path of setup file on download server (this is the .exe or .msi file)
        /// </summary>
        public const string ATTR_PATH = "path";

        /// <summary>
        /// SHA-1 hash usually of the installer (this is the .exe or .msi file)
        /// </summary>
        public const string ATTR_SHA1 = "sha1checksum";

        /// <summary>
        /// File size usually of the installer (this is the .exe or .msi file)
        /// </summary>
        public const string ATTR_FILE_SIZE = "filesize";

        /// <summary>
        /// Command line arguments to launch the setup
        /// </summary>
        public const string ATTR_ARG = "arg";

        /// <summary>
        /// These are MANDATORY for .exe installers but OPTIONAL for .msi installers.
        /// This is the COMMAND LINE ARGUMENTS to be used to the installer in SILENT installation when the type is 
        /// OLDER installation (IsOlderInstalled == true internally)
        /// </summary>
        public const string ATTR_ARG_SILENT = "arg-silent";

        /// <summary>
        /// These are MANDATORY for .exe installers but OPTIONAL for .msi installers.
        /// This is the COMMAND LINE ARGUMENTS to be used to the installer in SILENT installation when the type is 
        /// NEW installation (IsOlderInstalled == false internally)
        /// For backward compatibility NSU_SILENT_INIT will be used if this is not available AND IsOlderInstalled is TRUE
        /// </summary>
        public const string ATTR_ARG_SILENT_NEW = "arg-silent-new";

        /// <summary>
        /// Number of ticks in the program's installer
        /// Supported to discover real progress during installation
        /// Eg. MSIEXEC.EXE. This is the .MSI which eventually gets executed by MSIEXEC.EXE
        /// So, the ticks can be set to: number of total components in .MSI / number of file copy failures acceptable
        /// (Note the second operand of division there. It doesn't need to be 1. 
        /// Setting this it eg. 5 means Update Manager will report the progress as
        /// Total ticks / 5
        /// Setting this to higher than 1 will make it look easier to complete, because the change in progress as shown
        /// to the user is smaller
        /// </summary>
        public const string ATTR_TICKS = "ticks";

        /// <summary>
        /// Forces the program to get installed silently (no UI).
        /// (i.e. Force the program to get installed invisibly no matter if the "silent" flag is OFF)
        /// </summary>
        public const string ATTR_SILENT = "silent";

        /// <summary>
        /// Size of program installed on media
        /// </summary>
        public const string ATTR_INSTALLED_SIZE = "installed-size";

        /// <summary>
        /// Disable custom installation for setup
        /// </summary>
        public const string ATTR_DISABLE_CUSTOM = "disable-custom-inst";
    
        /// <summary>
        /// Minimum version of OS
        /// </summary>
        public const string ATTR_WIN_VER_MIN = "min-win-ver";

        /// <summary>
        /// Maximum version of OS
        /// </summary>
        public const string ATTR_WIN_VER_MAX = "max-win-ver";

        /// <summary>
        /// Force reboot after installation
        /// </summary>
        public const string ATTR_FORCE_REBOOT = "force-reboot";

        /// <summary>
        /// Text of license
        /// </summary>
        public const string ATTR_TEXT = "text";

        /// <summary>
        /// mandatory-update-for
        /// </summary>
        public const string ATTR_MANDATORY = "mandatory-update-for";

        /// <summary>
        /// Program category
        /// </summary>
        public const string ATTR_CATEGORY = "category";

        /// <summary>
        /// Indicates that the program is actually an MSI component and it must be installed from an .MSI package
        /// on Update Installer
        /// </summary>
        public const string ATTR_RUN_MSI_COMPONENT = "msi-component";

        /// <summary>
        /// Minimum version for this program to be installable
        /// </summary>
        public const string ATTR_VERSION_MIN = "min-version";

        /// <summary>
        /// Maximum version for this program to be installable. Normally not specified
        /// </summary>
        public const string ATTR_VERSION_MAX = "max-version";

        /// <summary>
        /// HKLM\SOFTWARE Registry version enty
        /// </summary>
        public const string ATTR_VERSION_CHECK_REG = "version-check-reg";

        /// <summary>
        /// Attribute name exactly as written in the XML. Changing the string means existing XML
        /// using the old name no longer matches.
        /// </summary>
        public const string ATTR_REG_FORCE_WIN32 = "wow64-32bit-only";

        /// <summary>
        /// Full path of the file to check its file installed version
        /// </summary>
        public const string ATTR_VERSION_CHECK_FILE_REG = "version-check-file";

        /// <summary>
        /// Registry key of installation path marked in XML
        /// Derives from version-check-reg
        /// </summary>
        public const string ATTR_VERSION_CHECK_DIR_REG = "ver-check-reg-dir";

        /// <summary>
        /// Registry key of filename with extension relative to the installation path where it is going to be looked for
        /// </summary>
        public const string ATTR_VERSION_CHECK_DIR_FILE = "filename";

        /// <summary>
        /// Check for version info but also whether there is a registry entry named same as version-check
        /// Yes / No. Default is NO
        /// </summary>
        public const string ATTR_VERSION_CHECK_REG_EXISTS = "installed-check-reg";

        /// <summary>
        /// Language from which to receive license text
        /// Default one is English
        /// </summary>
        public const string ATTR_LANG_FROM = "lang-from";

        /// <summary>
        /// Acceptable value for some such attributes
        /// </summary>
        public const string VALUE_TRUE = "true";

        /// <summary>
        /// Private constructor so the class only holds constants and is never instantiated.
        /// </summary>
        private XmlDefs() { }
    }//class XmlDefs
}
