using System.Security.Principal;

namespace Nokia.ElneBex {
    /// <summary>
    /// The ExitWindows flags below sum to 22 (0x02 + 0x04 + 0x10) for reboot and 21 (0x01 + 0x04 +
    /// 0x10) for shutdown.
    /// </summary>
    public class SystemUtils {
        private SystemUtils() { }

        /// <summary>
        /// Reboots the computer.
        /// </summary>
        public static void Reboot() {
            // EWX_REBOOT | EWX_FORCE | EWX_FORCEIFHUNG
            Win32.ExitWindows(22u);
        }

        /// <summary>
        /// Shuts down the computer.
        /// </summary>
        public static void Shutdown() {
            // EWX_SHUTDOWN | EWX_FORCE | EWX_FORCEIFHUNG
            Win32.ExitWindows(21u);
        }
    }
}
