/*
 * Maps a device name string to a memory kind with one exact-match switch, sorting names into
 * device, card or mass memory and sending everything else to Unknown.
 */
using System.Security.Principal;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MSynchronizationService;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    public class NPDriveUtilities
    {
        public static ENPDeviceMemoryType DeviceNameToMemoryType(string devName)
        {
            // Matching is exact and case-sensitive, so "mmc" or "DEV " falls through to Unknown,
            // as does a null name.
            switch (devName)
            {
                case "DEV":
                    return ENPDeviceMemoryType.Device;
                case "MMC3":
                case "MMC4":
                case "MMC":
                    return ENPDeviceMemoryType.Card;
                case "DEV2":
                case "DEV1":
                case "MMC2":
                    return ENPDeviceMemoryType.Mass;
                default:
                    return ENPDeviceMemoryType.Unknown;
            }
        }
    }
}
