/*
 * Thin advapi32 wrappers that turn a nonzero return code into a Win32Exception carrying that code.
 * A key is opened with OpenKeyEx, change notification is armed on that handle with
 * NotifyChangeKeyValueAsync, and the handle is released with CloseKey, whose result is not
 * checked.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Registry calls of advapi32 that RegistryWatcher needs to wait for changes of a key.
    /// </summary>
    internal static class Win32Registry
    {
        internal enum HKey : uint
        {
            INVALID = 0,
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_PERFORMANCE_DATA = 0x80000004,
            HKEY_CURRENT_CONFIG = 0x80000005,
            HKEY_DYN_DATA = 0x80000006
        }

        /// <summary>
        /// Filters combine with OR; NAME | LAST_SET = 5 reports added or removed subkeys and
        /// changed values.
        /// </summary>
        [Flags]
        internal enum NotifyFilter
        {
            REG_NOTIFY_CHANGE_NAME = 1,
            REG_NOTIFY_CHANGE_ATTRIBUTES = 2,
            REG_NOTIFY_CHANGE_LAST_SET = 4,
            REG_NOTIFY_CHANGE_SECURITY = 8
        }

        internal enum SecurityAccessMask
        {
            /// <summary>
            /// This access includes KEY_NOTIFY, which RegNotifyChangeKeyValue needs on the handle.
            /// </summary>
            KEY_READ = 0x20019
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, NotifyFilter notifyFilter, IntPtr hEvent, bool asynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        internal static IntPtr OpenKeyEx(HKey hKey, string subKey, SecurityAccessMask mask)
        {
            IntPtr result;
            int error = RegOpenKeyEx(new UIntPtr((uint)hKey), subKey, 0, (int)mask, out result);
            if (error != 0)
                throw new Win32Exception(error);
            return result;
        }

        internal static void NotifyChangeKeyValueAsync(IntPtr hKey, bool watchSubtree, NotifyFilter filter, IntPtr hEvent, bool asynchronous)
        {
            // With asynchronous true the call returns at once and hEvent is signalled on the next
            // change; each arming reports one change only, so it must be repeated after every
            // signal.
            int error = RegNotifyChangeKeyValue(hKey, watchSubtree, filter, hEvent, asynchronous);
            if (error != 0)
                throw new Win32Exception(error);
        }

        internal static void CloseKey(IntPtr hKey)
        {
            RegCloseKey(hKey);
        }
    }
}
