/*
 * Represents a file-transfer device reached through a single storage transfer. The base
 * constructor loads its settings, then ReadMemInfos copies the transfer's storage list into those
 * settings and saves them. Init builds a remote data store on the same transfer, and DataStore
 * returns it afterwards. PreferredDrive keeps the chosen storage both in the settings and in the
 * transfer configuration, and IsSynchronizing asks a sync manager built for this transfer type.
 */
using System;
using System.Collections.Generic;
using Nokia.MPlatform.MTransfer;
using Nokia.MPlatform.MSynchronizationService;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MRemoteDataStore;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    public class NPFileTransferDevice : NPDeviceBase, INPFileStorage, INPSyncDevice, INPSynchronize
    {
        private IMTransfer _storageTr;
        private IMRemoteDataStore _ds;
      
        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public NPFileTransferDevice(IMTransfer storageTr)
            : base(storageTr, ENPTransferType.File)
        {
            _storageTr = storageTr;
            // This must follow the assignment above, since ReadMemInfos reads the storage list
            // through StorageTransfer.
            ReadMemInfos( true);
        }
        #endregion

        #region public methods
        public IMRemoteDataStore DataStore
        {
            get
            {
                // The store is null until Init has run, and nothing checks for that here.
                return _ds;
            }
        }        

        public IMTransfer StorageTransfer
        {
            get
            {
                return _storageTr;
            }
        }

        public IMTransferInfo StorageTransferInfo
        {
            get
            {
                return (IMTransferInfo)StorageTransfer;
            }
        }

        public void ReadMemInfos(bool saveSettings)
        {
            try
            {
                if (StorageTransferInfo.Configuration.Properties.KeyExists("Storages", "http://www.nokia.com/Me2e/ns/transfer#config"))
                {
                    IMTransferInfo2 tr = StorageTransfer as IMTransferInfo2;
                    // When the transfer supports IMTransferInfo2, its info is refreshed first so
                    // the storage list read next is current.
                    if (tr != null)
                        tr.Refresh();
                    IMEnum storages = (IMEnum)StorageTransferInfo.Configuration.Properties["Storages", "http://www.nokia.com/Me2e/ns/transfer#config"];
                    if (storages != null)
                    {
                        // DeviceSettings was created by the base constructor's LoadDeviceSettings.
                        // Both arrays are replaced, so storages no longer reported drop out.
                        DeviceSettings.arMemoryIDs = new string[storages.Count];
                        DeviceSettings.arMemoryLetters = new string[storages.Count];
                        // Index i pairs an ID with its name: with two storages, arMemoryIDs[1] and
                        // arMemoryLetters[1] both describe the second one.
                        for (int i = 0; i < storages.Count; i++)
                        {
                            IMItem storageItem = (IMItem)storages[i];
                            DeviceSettings.arMemoryIDs[i] = (string)storageItem.Properties["StorageID", "http://www.nokia.com/Me2e/ns/transfer#config"];
                            DeviceSettings.arMemoryLetters[i] = (string)storageItem.Properties["StorageName", "http://www.nokia.com/Me2e/ns/transfer#config"];
                        }

                        if( saveSettings == true ) 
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

        public string PreferredDrive
        {
            get
            {
                return DeviceSettings.PreferredMemID;
            }
            set
            {
                DeviceSettings.PreferredMemID = value;
                // The setter updates the settings object and the transfer's TargetStorageID but
                // does not save; SaveDeviceSettings must be called to keep the choice.
                StorageTransferInfo.Configuration.Properties["TargetStorageID", "http://www.nokia.com/Me2e/ns/transfer#config"] = value;
            }
        }
        #endregion

        public void Init(Nokia.MPlatform.MDataStore.IMDataStore datastore)
        {
            // Each call builds a new remote data store, replacing any earlier one.
            _ds = new MRemoteDataStoreClass();
            _ds.Init(StorageTransfer, datastore);
        }

        public IMTransfer SyncTransfer
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public IMTransferInfo SyncTransferInfo
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public List<string> SyncSet
        {
            get
            {
                // Each read returns a new empty list, so items a caller adds are not kept.
                return new List<string>();
            }
        }

        public bool IsSynchronizing
        {
            get
            {
                // A sync manager is requested from the factory on every read, for this device's
                // transfer type, which is File here.
                INPSynchronizationManager syncmgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(TransferType);
                return syncmgr.IsDeviceSynchronizing(this);
            }
        }
    }
}
