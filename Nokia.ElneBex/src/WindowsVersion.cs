/*
 * Wraps device capability and info data in read-only objects, and detects the Windows processor
 * architecture and the installed .NET Framework version. The capability classes take a raw bit
 * mask and test single flags on each property read. CONADeviceGeneralInfo.Create copies the
 * strings and both masks out of a CONAPI_DEVICE_GEN_INFO structure. WindowsVersion works out each
 * answer on first use and caches it in static fields behind one shared ReaderWriterLock.
 */
using System;
using Microsoft.Win32;
using System.Management;
using System.Threading;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Holds the sync bit mask exactly as the device reported it and decodes flags on demand, so
    /// the stored value never changes after construction.
    /// </summary>
    public class CONASyncSupport
    {
        uint syncSupport;
        internal CONASyncSupport(uint syncSupport)
        {
            this.syncSupport = syncSupport;
        }

        public bool IsSupported
        {
            get
            {
                // Counts any set bit as support, including bits that no flag property here tests.
                return syncSupport != 0;
            }
        }

        public bool IsSaDsSupported
        {
            get
            {
                return (syncSupport & 0x00000001) != 0;
            }
        }

        public bool IsSaDmSupported
        {
            get
            {
                return (syncSupport & 0x00000002) != 0;
            }
        }

        public bool IsCiDsSupported
        {
            get
            {
                // Example: a mask of 0x11 makes IsSaDsSupported and IsCiDsSupported true and
                // IsSaDmSupported false.
                return (syncSupport & 0x00000010) != 0;
            }
        }
    }
    public class CONAFileSystemSupport
    {
        uint fileSystemSupport;
        internal CONAFileSystemSupport(uint fileSystemSupport)
        {
            this.fileSystemSupport = fileSystemSupport;
        }
        public bool IsSupported
        {
            get
            {
                // Unlike the sync class, general support here is the single 0x1 bit, so a mask of
                // 0x10 reports Java install support while IsSupported is false.
                return (fileSystemSupport & 0x00000001) != 0;
            }
        }
        public bool IsInstallJavaSupported
        {
            get
            {
                return (fileSystemSupport & 0x00000010) != 0;
            }
        }
        public bool IsInstallSisSupported
        {
            get
            {
                return (fileSystemSupport & 0x00000020) != 0;
            }
        }
        public bool IsInstallSisXSupported
        {
            get
            {
                return (fileSystemSupport & 0x00000040) != 0;
            }
        }
        public bool IsFileConversionSupported
        {
            get
            {
                return (fileSystemSupport & 0x00000100) != 0;
            }
        }
        public bool IsListApplicationsSupported
        {
            get
            {
                return (fileSystemSupport & 0x00000200) != 0;
            }
        }
        public bool IsUninstallApplicationsSupported
        {
            get
            {
                return (fileSystemSupport & 0x00000400) != 0;
            }
        }
    }
    public class CONADeviceGeneralInfo
    {
        string usedLanguage;
        string typeName;
        string swVersion;
        CONASyncSupport syncSupport;
        CONAFileSystemSupport fileSystemSupport;


        public string UsedLanguage
        {
            get
            {
                // The fields can be null when the source structure had no string, so callers
                // always get a non-null value.
                return this.usedLanguage != null ? this.usedLanguage : string.Empty;
            }
        }
        public string TypeName
        {
            get
            {
                return this.typeName != null ? this.typeName : string.Empty;
            }
        }
        public string SoftwareVersion
        {
            get
            {
                return this.swVersion != null ? this.swVersion : string.Empty;
            }
        }
        /// <summary>
        /// Copies string references as they are, nulls included, and wraps the two raw masks
        /// without validating them.
        /// </summary>
        internal static CONADeviceGeneralInfo Create(Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions.CONAPI_DEVICE_GEN_INFO genInfo)
        {
            CONADeviceGeneralInfo info = new CONADeviceGeneralInfo();
            info.usedLanguage = genInfo.strUsedLanguage;
            info.typeName = genInfo.strTypeName;
            info.swVersion = genInfo.strSWVersion;

            info.syncSupport = new CONASyncSupport(genInfo.dwSyncSupport);
            info.fileSystemSupport = new CONAFileSystemSupport(genInfo.dwFileSystemSupport);

            return info;
        }
    }

    public class WindowsVersion
    {
        private WindowsVersion() { }

        /// <summary>
        /// One lock guards both cached statics, so filling one cache briefly blocks readers of the
        /// other.
        /// </summary>
        static ReaderWriterLock _rwl = new ReaderWriterLock();
        static Win32.ProcessorArchitecture _architecture = Win32.ProcessorArchitecture.Unknown;

        public static bool IsWindowsX64
        {
            get
            {
                // The cached value is copied under a reader lock and the lock is released before
                // any slow lookup, so readers are not held up.
                _rwl.AcquireReaderLock(Timeout.Infinite);
                Win32.ProcessorArchitecture arch = _architecture;
                _rwl.ReleaseReaderLock();

                // Unknown marks the cache as empty; two threads can both see it and both fill it
                // with the same lookup result, and a result of Unknown is looked up again on every
                // call.
                if (arch == Win32.ProcessorArchitecture.Unknown)
                {
                    _rwl.AcquireWriterLock(Timeout.Infinite);
                    _architecture = arch = Win32.WindowsArchitecture;
                    _rwl.ReleaseWriterLock();
                }
                // Only AMD64 counts as x64, so any other architecture, or one still unknown, gives
                // false.
                return arch == Win32.ProcessorArchitecture.AMD64;
            }
        }

        /// <summary>
        /// Returns the greater of defaultValue and the key's Version value, so chained calls keep
        /// the highest version seen.
        /// </summary>
        static private Version ReadDotNetVersion(string registryKey, Version defaultValue)
        {
            Version ver = defaultValue;
            // A missing key or value, or a value that is not a string, yields null and leaves the
            // default in place.
            string strVersion = Registry.GetValue(registryKey, "Version", null) as string;

            if (!String.IsNullOrEmpty(strVersion))
            {
                // A string that is not in version format throws from the Version constructor
                // instead of falling back to the default.
                Version frameworkVer = new Version(strVersion);
                // Example: default 2.0.50727 and a registry value of 3.5.30729.01 returns
                // 3.5.30729.1.
                if (frameworkVer > ver)
                {
                    ver = frameworkVer;
                }
            }
            return ver;
        }

        static Version _frameworkVersion = null;
        public static Version DotNetFrameworkVersion
        {
            get
            {
                _rwl.AcquireReaderLock(Timeout.Infinite);
                Version ver = _frameworkVersion;
                _rwl.ReleaseReaderLock();

                // A null cache means nothing has been read yet; the registry is read once and the
                // result reused.
                if (Object.ReferenceEquals(ver, null))
                {
                    // Starts from the running CLR version, then raises it through the v3.0, v3.5
                    // and v4.0 setup keys, so the highest version present wins.
                    ver = Environment.Version;
                    ver = ReadDotNetVersion(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0", ver);
                    ver = ReadDotNetVersion(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", ver);
                    ver = ReadDotNetVersion(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4.0", ver);

                    _rwl.AcquireWriterLock(Timeout.Infinite);
                    _frameworkVersion = ver;
                    _rwl.ReleaseWriterLock();
                }
                return ver;
            }
        }
    }
}
