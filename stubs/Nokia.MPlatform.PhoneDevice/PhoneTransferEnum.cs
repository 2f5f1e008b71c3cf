// Stand-in for the phones connected to the PC and the MPlatform transfer plug-ins that reach
// them (MTP, mass storage, PC Suite sync). A phone is a folder: phone.xml holds its
// configuration item (transfer#config SerialNumber, Model, ProductCode, Name, and TransferTypes,
// a comma separated list such as "storage" or "sync,storage"); each sub folder is one of its
// memories, holding its files. This enumerator is registered like a transfer plug-in (027's
// NokiaPhotos.reg), and the folder that holds the phones is its registry value "Folder"; it watches
// that folder and raises a device event when a phone folder appears or goes away.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;

namespace Nokia.MPlatform.PhoneDevice
{
    [Guid("6D1C4E2A-8B3F-4F1A-9C5D-2E7B8A9F0C31"), ComVisible(true)]
    public class PhoneTransferEnum : IMTransferEnum, IMTransferEnum2, IMEventListener_Event
    {
        public const string CLSID = "{6D1C4E2A-8B3F-4F1A-9C5D-2E7B8A9F0C31}";
        private const string TransfersKey = @"Software\Nokia\MPlatform\Transfers\" + CLSID;

        private FileSystemWatcher _watcher;

        /// <summary>A phone folder appeared or went away (transfer#event DeviceEvent).</summary>
        public event IMEventListener_OnEventEventHandler OnEvent;

        /// <summary>Watches the folder that holds the phones for phone folders and their phone.xml.</summary>
        private void Watch(string root)
        {
            lock (this)
            {
                if (_watcher != null && _watcher.Path == root)
                    return;
                if (_watcher != null)
                    _watcher.Dispose();
                _watcher = new FileSystemWatcher(root) { IncludeSubdirectories = true };
                FileSystemEventHandler changed = (sender, e) =>
                {
                    IMEventListener_OnEventEventHandler handler = OnEvent;
                    if (handler == null || (Path.GetDirectoryName(e.FullPath) != root && Path.GetFileName(e.FullPath) != PhoneTransfer.ConfigFileName))
                        return;
                    MItem evt = new MItemClass();
                    evt.Properties[MTransferConstants.TRANSFER_EVENT_PROPERTY_DEVICE, MTransferConstants.TRANSFER_EVENT_NS] =
                        (int)(e.ChangeType == WatcherChangeTypes.Deleted ? EMTransferDeviceEvent.EMTransferDeviceEvent_Disconnected : EMTransferDeviceEvent.EMTransferDeviceEvent_Connected);
                    handler(evt);
                };
                _watcher.Created += changed;
                _watcher.Deleted += changed;
                _watcher.Renamed += (sender, e) => changed(sender, e);
                _watcher.EnableRaisingEvents = true;
            }
        }

        public MEnum GetTransfers(MItem piConf)
        {
            return GetTransfers2(piConf, null);
        }

        /// <summary>
        /// One transfer per phone folder and transfer type; a TransferType in piConf selects one
        /// type.
        /// </summary>
        public MEnum GetTransfers2(MItem piConf, object nFlags)
        {
            MEnum result = new MEnumClass();
            string root = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TransfersKey) ?? Registry.LocalMachine.OpenSubKey(TransfersKey))
            {
                if (key != null)
                    root = key.GetValue("Folder") as string;
            }
            if (root == null || !Directory.Exists(root))
                return result;
            root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
            Watch(root);
            string wanted = piConf == null ? null : piConf.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_TRANSFERTYPE, MTransferConstants.TRANSFER_CONFIG_NS] as string;
            foreach (string folder in Directory.GetDirectories(root))
            {
                string configFile = Path.Combine(folder, PhoneTransfer.ConfigFileName);
                if (!File.Exists(configFile))
                    continue;
                MItem config = new MItemClass();
                config.LoadXML(File.ReadAllText(configFile));
                string types = config.Properties["TransferTypes", MTransferConstants.TRANSFER_CONFIG_NS] as string ?? MTransferConstants.TRANSFER_TYPE_STORAGE;
                foreach (string type in types.Split(','))
                {
                    if (wanted == null || wanted == type.Trim())
                        result.Add(new PhoneTransfer(folder, config, type.Trim()), Type.Missing);
                }
            }
            return result;
        }

        public void Cancel(object nFlags)
        {
        }

        public bool QueryCapability(int nCapability)
        {
            return false;
        }
    }
}
