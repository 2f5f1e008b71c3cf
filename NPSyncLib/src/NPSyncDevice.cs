/*
 * Represents a device with two transfers: a sync transfer that the base class reads identity and
 * settings from, and a storage transfer that supplies the storage list, the preferred drive and
 * the remote data store. Construction loads settings from the sync transfer, then copies the
 * storage list into them. Init must then be called with a local data store before DataStore or
 * ToString can be used. While the sync manager reports the device as synchronizing, Name,
 * SerialNumber and Model return only cached fields instead of querying the transfer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// Hold everything about the sychrnoization: 
    /// - sync set for the devices that registered for the sychronization
    /// - DataStore objects for the sync
    /// </summary>
    public class NPSyncDevice : NPDeviceBase, INPFileStorage,  INPSyncDevice, INPSynchronize
    {
        #region private data members
        private IMTransfer _trSync = null;
        IMRemoteDataStore _ds = null;
        IMTransfer _trStorage = null;
         
        /// <summary>
        /// Only Init sets this flag, and CheckInitialization throws while it is false.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// The list is created with the object and returned itself by SyncSet, not copied, so
        /// callers change it in place.
        /// </summary>
        private List<string> _syncSet = new List<string>();

        #endregion
        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public NPSyncDevice(IMTransfer device, IMTransfer transferStorage, ENPTransferType type)
            : base(device, type)
        {
            // The base constructor has already run with this same transfer. Its virtual calls
            // reached the overrides below while _trSync and _trStorage were still null.
            _trSync = device;
            _trStorage = transferStorage;

            // This must follow the assignment of _trStorage, since the storage list is read
            // through StorageTransfer.
            ReadMemInfos(true);
        }
        #endregion

        #region public methods
        public bool IsSynchronizing
        {
            get
            {
                INPSynchronizationManager syncmgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(TransferType);
                return syncmgr.IsDeviceSynchronizing(this);
            }
        }

        public string Type
        {
            get
            {
                

                // SyncTransferInfo throws if _trSync is null, so this check only covers a sync
                // transfer that does not implement IMTransferInfo.
                if (SyncTransferInfo != null)
                {
                    return SyncTransferInfo.Type;
                }

                return null;
            }
        }

        public override string Name
        {
            get
            {
                // The sync manager is asked only while _name is still null. During a sync, a null
                // name stays null instead of being read from the transfer.
                if (_name == null && IsSynchronizing == false)
                {
                    return base.Name;
                }

                return _name;

            }
        }

        public override string SerialNumber
        {
            get
            {
                // This follows the same pattern as Name. The base getter returns the same field,
                // since _serial is set in the base constructor.
                if (_serial == null && IsSynchronizing == false)
                {
                    return base.SerialNumber;
                }
                return _serial;
            }
        }

        public override string Model
        {
            get
            {
                if (_model == null && IsSynchronizing == false)
                {
                    // This falls back to the base getter, which reads and caches the Model
                    // property; during a sync, an uncached model reads as null.
                    return base.Model;
                }

                return _model;
            }
        }

        public IMTransfer SyncTransfer
        {
            get
            {
                // Throws instead of returning null when no sync transfer was given.
                if (_trSync == null)
                {
                    throw new ArgumentNullException("_trDevice");
                }

                return _trSync;
            }
        }


        public IMTransferInfo SyncTransferInfo
        {
            get
            {
                // The result is null when the sync transfer does not implement IMTransferInfo.
                return SyncTransfer as IMTransferInfo;
            }
        }

        public List<string> SyncSet
        {
            get
            {
                return _syncSet;
            }
        }

        #endregion

        public void Init(IMDataStore datastore)
        {
            _ds = new MRemoteDataStoreClass();
            // The remote data store is bound to the storage transfer, not the sync transfer, and
            // calling Init again replaces it.
            _ds.Init(StorageTransfer, datastore);

            // The flag is set last, so DataStore stays guarded if the steps above throw.
            _initialized = true;
        }

        public void ReadMemInfos(bool saveSettings)
        {
            try
            {
                // The storage list is read the same way as in the file-transfer device: refresh
                // when possible, replace the ID and name arrays index by index, then save if
                // asked.
                if (StorageTransferInfo.Configuration.Properties.KeyExists("Storages", "http://www.nokia.com/Me2e/ns/transfer#config"))
                {
                    IMTransferInfo2 tr = StorageTransfer as IMTransferInfo2;
                    if (tr != null)
                        tr.Refresh();
                    IMEnum storages = (IMEnum)StorageTransferInfo.Configuration.Properties["Storages", "http://www.nokia.com/Me2e/ns/transfer#config"];
                    if (storages != null)
                    {
                        DeviceSettings.arMemoryIDs = new string[storages.Count];
                        DeviceSettings.arMemoryLetters = new string[storages.Count];
                        for (int i = 0; i < storages.Count; i++)
                        {
                            IMItem storageItem = (IMItem)storages[i];
                            DeviceSettings.arMemoryIDs[i] = (string)storageItem.Properties["StorageID", "http://www.nokia.com/Me2e/ns/transfer#config"];
                            DeviceSettings.arMemoryLetters[i] = (string)storageItem.Properties["StorageName", "http://www.nokia.com/Me2e/ns/transfer#config"];
                        }

                        if (saveSettings == true)
                        {
                            SaveDeviceSettings();
                        }
                    }
                }
            }
            catch (Exception)
            {
                new Exception(string.Format("Reading the memory information of device {0} faled.", Name));
            }
        }

        public IMRemoteDataStore DataStore
        {
            get
            {
                // Throws until Init has run, instead of handing out a null store.
                CheckInitialization();  // other fields should be initailized along with _ds.

                return _ds;
            }
        }

        public IMTransfer StorageTransfer
        {
            get
            {
                return _trStorage;
            }
        }

        public IMTransferInfo StorageTransferInfo
        {
            get
            {
                return (IMTransferInfo)StorageTransfer;
            }
        }

        public string PreferredDrive
        {
            get
            {
                return DeviceSettings.PreferredMemID;
            }
            set
            {
                DeviceSettings.PreferredMemID = value;
                // The choice is not saved here; keeping it needs SaveDeviceSettings.
                StorageTransferInfo.Configuration.Properties["TargetStorageID", "http://www.nokia.com/Me2e/ns/transfer#config"] = value;
            }
        }

        protected void CheckInitialization()
        {
            if (_initialized == false)
            {
                throw new Exception("The class is not initialized.");
            }
        }

        public override string ToString()
        {
            // Each line is 'label = value' ending in \n, and accepted types and no-store
            // namespaces are listed one per line after a tab. For example, a storage transfer
            // accepting two types yields two tab-indented lines after its UID.
            StringBuilder sbResult = new StringBuilder();
            sbResult.AppendFormat("Name = {0}\n", Name);
            sbResult.AppendFormat("Model = {0}\n", Model);
            sbResult.AppendFormat("SerialNumber = {0}\n", SerialNumber);
            sbResult.AppendFormat("PreferredDrive = {0}\n", PreferredDrive);
            sbResult.AppendFormat("IsSynchronizing = {0}\n", IsSynchronizing);
            sbResult.AppendFormat("Type = {0}\n", Type);
            sbResult.AppendFormat("StorageTransferInfo.Name = {0}\n", StorageTransferInfo.Name);
            sbResult.AppendFormat("StorageTransferInfo.Type = {0}\n", StorageTransferInfo.Type);
            sbResult.AppendFormat("StorageTransferInfo.UID = {0}\n", StorageTransferInfo.UID);
            string[] saStorageAcceptedTypes = (string[])StorageTransferInfo.AcceptedTypes;
            foreach (string s in saStorageAcceptedTypes)
                sbResult.AppendFormat("\t{0}\n", s);

            sbResult.AppendFormat("SyncTransferInfo.Name = {0}\n", SyncTransferInfo.Name);
            sbResult.AppendFormat("SyncTransferInfo.Type = {0}\n", SyncTransferInfo.Type);
            sbResult.AppendFormat("SyncTransferInfo.UID = {0}\n", SyncTransferInfo.UID);
            string[] saSyncAcceptedTypes = (string[])SyncTransferInfo.AcceptedTypes;
            foreach (string s in saSyncAcceptedTypes)
                sbResult.AppendFormat("\t{0}\n", s);

            // DataStore throws before Init, so the whole dump needs an initialized device. The
            // result is cast to the MRemoteDataStore class to reach its Config.
            MRemoteDataStore ds = DataStore as MRemoteDataStore;
            sbResult.AppendFormat("DataStore.Config.Cookie = {0}\n", ds.Config.Cookie);
            sbResult.AppendFormat("DataStore.Config.DataStoreGUID = {0}\n", ds.Config.DataStoreGUID);
            sbResult.AppendFormat("DataStore.Config.DataStorePath = {0}\n", ds.Config.DataStorePath);            
            sbResult.AppendFormat("DataStore.Config.DefaultCollate = {0}\n", ds.Config.DefaultCollate);
            sbResult.AppendFormat("DataStore.Config.DisconnectTimeout = {0}\n", ds.Config.DisconnectTimeout);
            sbResult.AppendFormat("DataStore.Config.InitFlags = {0}\n", ds.Config.InitFlags);
            sbResult.AppendFormat("DataStore.Config.NoStoreNamespaces = {0}\n", ds.Config.NoStoreNamespaces);
            sbResult.AppendFormat("DataStore.Config.Version = {0}\n", ds.Config.Version);
            string[] saDatastoreNoStoreNamespaces = (string[])ds.Config.NoStoreNamespaces;
            foreach (string s in saDatastoreNoStoreNamespaces)
                sbResult.AppendFormat("\t{0}\n", s);
            
            return sbResult.ToString();
        }

    }
}
