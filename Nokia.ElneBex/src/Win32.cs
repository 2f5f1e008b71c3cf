using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Windows calls used by the library: processor architecture, DLL search path, shutdown and
    /// 64-bit registry reads.
    /// </summary>
    public static class Win32
    {
        public enum ProcessorArchitecture
        {
            X86,
            AMD64,
            IA64,
            Unknown
        }

        /// <summary>
        /// Architecture of the operating system (not of the process).
        /// </summary>
        public static ProcessorArchitecture WindowsArchitecture
        {
            get { return Environment.Is64BitOperatingSystem ? ProcessorArchitecture.AMD64 : ProcessorArchitecture.X86; }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetDllDirectory(string lpPathName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        /// <summary>
        /// Ends the Windows session with the given EWX_ flags.
        /// </summary>
        public static void ExitWindows(uint flags)
        {
            ExitWindowsEx(flags, 0);
        }

        /// <summary>
        /// Reads a string value given as "HKEY_...\Key\Path\ValueName"; force64 reads the 64-bit
        /// view of the registry. Returns null when the key or value is missing.
        /// </summary>
        public static string GetWOW64RegistryValueString(bool force64, string fullPath)
        {
            int sep = fullPath.LastIndexOf('\\');
            int rootEnd = fullPath.IndexOf('\\');
            if (sep <= 0 || rootEnd <= 0)
                return null;
            RegistryHive hive;
            switch (fullPath.Substring(0, rootEnd).ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": hive = RegistryHive.LocalMachine; break;
                case "HKEY_CURRENT_USER": case "HKCU": hive = RegistryHive.CurrentUser; break;
                case "HKEY_CLASSES_ROOT": hive = RegistryHive.ClassesRoot; break;
                case "HKEY_USERS": hive = RegistryHive.Users; break;
                default: return null;
            }
            string subKey = sep > rootEnd ? fullPath.Substring(rootEnd + 1, sep - rootEnd - 1) : string.Empty;
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, force64 ? RegistryView.Registry64 : RegistryView.Default))
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(fullPath.Substring(sep + 1));
                return value == null ? null : value.ToString();
            }
        }
    }
}
