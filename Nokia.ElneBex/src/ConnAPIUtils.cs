/*
 * Static helpers that find the installed connectivity software through the Windows registry and
 * decide whether its ConnAPI.dll is recent enough. ApiVersion first points the DLL search path at
 * the install directory, then asks the DLL for its version, and returns -1 when the DLL cannot be
 * found. CheckApiVersion runs a PC Suite build check, or a CONADeviceManager probe when no build
 * is recorded, and then adds that version test.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Nokia.ElneBex.ConnAPI.Interface_2_0;

namespace Nokia.ElneBex
{
    public class ConnAPIUtils
    {
        public const int CONNAPI_VERSION_33 = 33;

        public const int CONNAPI_NOT_INSTALLED = -1;

        /// <summary>
        /// The constructor is private because the class has only static members.
        /// </summary>
        ConnAPIUtils() { 
          // prevent someone from making an cs code instance of this class
        }
        
        public static string PccsInstallDirectory
        {
            // Registry.GetValue returns the string.Empty default when the value is missing but
            // null when the key itself is absent, so callers test the result with IsNullOrEmpty.
            get { return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\PC Connectivity Solution", @"PlatformPath", string.Empty); }
        }

        public static Version PcSuiteInstalledVersion
        {
            get {
                var ver = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Nokia", "PCSuiteBuildNumber", string.Empty);
                // new Version throws on a string it cannot parse, such as a lone number like "6",
                // so a malformed build number surfaces here as an exception.
                if (!string.IsNullOrEmpty(ver))  return new Version(ver);
                return null;
            }
        }

        public static void FixConnApiDllLoadLibraryIssue()
        {
            // Fix ConnAPI.dll does no found some 3rd-party at specified directory issue
            string platformPath = ConnAPIUtils.PccsInstallDirectory;
            if (!string.IsNullOrEmpty(platformPath))
            {
                Win32.SetDllDirectory(ConnAPIUtils.PccsInstallDirectory);
            }
        }

        public static int ApiVersion
        {
            get
            {
                int res = CONNAPI_NOT_INSTALLED;
                try
                {
                    // The DLL directory must be set before the first call into ConnAPI.dll,
                    // because the library is loaded when that call is made.
                    ConnAPIUtils.FixConnApiDllLoadLibraryIssue();
                    uint version = Nokia.ElneBex.ConnAPI.Interface_2_0.ConnAPI.CONAGetConnAPIVersion();
                    // Convert.ToInt32 throws OverflowException for a version above int.MaxValue.
                    // Only DllNotFoundException is caught, so any other failure propagates to the
                    // caller.
                    res = System.Convert.ToInt32(version);
                }
                catch (DllNotFoundException)
                {
                    // API not found, and return -1.
                }
                return res;
            }
        }

        public static bool CheckApiVersion()
        {
            return CheckApiVersion(CONNAPI_VERSION_33);
        }

        public static bool CheckApiVersion(int requiredVersion)
        {
            bool res = true;  // True if API version is not less than 'requiredVersion' value.

            Version currentVer = PcSuiteInstalledVersion;
            if (!object.ReferenceEquals(currentVer, null))
            {
                Version supportedVersion = new Version("6.6"); // PCSUITE version with 6.6 Release
                Version supportedVersionMr = new Version("6.41.7"); // PCSUITE version with 6.6 Maintenance Release (PC S60 component 31.1.011)
                // Worked examples: 6.5 and 6.6 give false. 6.41.7 is greater than 6.6 because its
                // minor part 41 exceeds 6, so only the equality test rejects it. 6.7 and 6.41.8
                // give true. 6.6.0 also counts as greater than 6.6, because an undefined build
                // component compares lower than 0.
                res = ((currentVer <= supportedVersion) || (currentVer == supportedVersionMr)) ? false : true;
            }
            else
            {
                CONADeviceManager deviceManager = null;
                try
                {
                    deviceManager = new CONADeviceManager(false);
                }
                catch (System.Exception ex)
                {
                    ExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
                // With no PC Suite build recorded, the result depends only on whether a
                // CONADeviceManager could be constructed. An exception is logged and turns into
                // false.
                res = !object.ReferenceEquals(deviceManager, null);
            }
            
            // && short-circuits, so ApiVersion is read only when the earlier check passed. A
            // missing DLL gives -1, which fails any non-negative requirement.
            res = ((res) && (ApiVersion >= requiredVersion)); // If previous statement returned true, verify ConnAPI components version.
            return res;
        }
    }  
}
