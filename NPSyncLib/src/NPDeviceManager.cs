using System;
using System.Collections.Generic;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTransfer;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Finds the phones through the MPlatform transfer factory and makes devices of them: a
    /// "sync" or "lifeblog" transfer with the storage transfer of the same serial number is a
    /// sync device, a "storage" transfer alone is a file transfer device. Reports devices as they
    /// come and go.
    /// </summary>
    public static class NPDeviceManager
    {
        private static readonly object _locker = new object();
        private static MTransferFactory _factory;
        private static List<IMTransfer> _transfers = new List<IMTransfer>();

        public static event DeviceEventDelegate DeviceAddedEvent;
        public static event DeviceEventDelegate DeviceUpdatedEvent;
        public static event DeviceRemovedEventDelegate DeviceRemovedEvent;
        public static event NPSynchronizationDelegate DeviceManagerEvent;

        /// <summary>
        /// Reads the connected transfers and reports each new phone with DeviceAddedEvent and each
        /// vanished one with DeviceRemovedEvent (by transfer ID).
        /// </summary>
        public static void Init()
        {
            List<IMTransfer> added = new List<IMTransfer>();
            List<string> removed = new List<string>();
            lock (_locker)
            {
                if (_factory == null)
                {
                    _factory = new MTransferFactoryClass();
                    _factory.OnEvent += new IMEventListener_OnEventEventHandler(factory_OnEvent);
                }
                List<IMTransfer> current = new List<IMTransfer>();
                foreach (object tr in _factory.GetTransfers(new MItemClass(), Type.Missing))
                {
                    if (tr is IMTransfer)
                        current.Add((IMTransfer)tr);
                }
                foreach (IMTransfer tr in current)
                {
                    if (Find(_transfers, ((IMTransferInfo)tr).UID) == null)
                        added.Add(tr);
                }
                foreach (IMTransfer tr in _transfers)
                {
                    if (Find(current, ((IMTransferInfo)tr).UID) == null)
                        removed.Add(((IMTransferInfo)tr).UID);
                }
                _transfers = current;
            }

            foreach (string uid in removed)
            {
                if (DeviceRemovedEvent != null)
                    DeviceRemovedEvent(uid);
            }
            foreach (IMTransfer tr in added)
            {
                string type = ((IMTransferInfo)tr).Type;
                string serial = SerialOf(tr);
                // A phone is reported once: through its sync transfer when it has one, else
                // through its storage transfer.
                if (type == MTransferConstants.TRANSFER_TYPE_STORAGE &&
                    (GetTransfer(MTransferConstants.TRANSFER_TYPE_SYNC, serial) != null || GetTransfer(MTransferConstants.TRANSFER_TYPE_LIFEBLOG, serial) != null))
                    continue;
                if (type == MTransferConstants.TRANSFER_TYPE_LIFEBLOG && GetTransfer(MTransferConstants.TRANSFER_TYPE_SYNC, serial) != null)
                    continue;
                INPTransfer device = CreateDevice(tr);
                if (device != null && DeviceAddedEvent != null)
                    DeviceAddedEvent(device);
            }
        }

        /// <summary>
        /// The transfer of the given type ("lifeblog", "sync" or "storage") for the phone with
        /// this serial number, or null.
        /// </summary>
        public static IMTransfer GetTransfer(string type, string serial)
        {
            lock (_locker)
            {
                foreach (IMTransfer tr in _transfers)
                {
                    if (((IMTransferInfo)tr).Type == type && SerialOf(tr) == serial)
                        return tr;
                }
            }
            return null;
        }

        /// <summary>
        /// Makes the device for a transfer and connects it to the photo store.
        /// </summary>
        public static INPTransfer CreateDevice(IMTransfer tr)
        {
            if (tr == null)
                return null;
            string type = ((IMTransferInfo)tr).Type;
            INPStorage device;
            if (type == MTransferConstants.TRANSFER_TYPE_LIFEBLOG)
                device = new NPSyncDevice(tr, GetTransfer(MTransferConstants.TRANSFER_TYPE_STORAGE, SerialOf(tr)), ENPTransferType.Lifeblog);
            else if (type == MTransferConstants.TRANSFER_TYPE_SYNC)
                device = new NPSyncDevice(tr, GetTransfer(MTransferConstants.TRANSFER_TYPE_STORAGE, SerialOf(tr)), ENPTransferType.MDS);
            else if (type == MTransferConstants.TRANSFER_TYPE_STORAGE)
                device = new NPFileTransferDevice(tr);
            else
                return null;
            device.Init(MDataStoreUtils.DataStore);
            return device;
        }

        private static string SerialOf(IMTransfer tr)
        {
            return ((IMTransferInfo)tr).Configuration.Properties[MTransferConstants.TRANSFER_CONFIG_PROPERTY_SERIALNUMBER, MTransferConstants.TRANSFER_CONFIG_NS] as string;
        }

        private static IMTransfer Find(List<IMTransfer> list, string uid)
        {
            foreach (IMTransfer tr in list)
            {
                if (((IMTransferInfo)tr).UID == uid)
                    return tr;
            }
            return null;
        }

        /// <summary>
        /// A phone connected or disconnected: the transfer list is read again. Other factory
        /// events go to DeviceManagerEvent listeners.
        /// </summary>
        private static void factory_OnEvent(object evt)
        {
            IMItem item = evt as IMItem;
            if (item == null)
                return;
            try
            {
                if (item.Properties.KeyExists(MTransferConstants.TRANSFER_EVENT_PROPERTY_DEVICE, MTransferConstants.TRANSFER_EVENT_NS))
                {
                    Init();
                }
                else if (DeviceManagerEvent != null)
                {
                    DeviceManagerEvent(ENPSynchronizationEventType.UserInteractionNeeded, item);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }
    }
}
