using System;
using System.Configuration;
using System.Windows;

using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MTranscoder;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Windows;




namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    class NPFileTransferBrowseMCHelperMethods : INPBrowseRDSHelperMethods
    {
        INPSyncDevice _device;

        NPTranscodingController _trController;

        public NPFileTransferBrowseMCHelperMethods(INPSyncDevice dev)
        {
            _device = dev;
        }

        #region INPBrowseRDSHelperMethods Members

        /// <summary>
        /// Gets the transcode controller
        /// </summary>
        public INPTrancodeController Transcoder
        {
            get
            {
                if (_trController == null)
                {
                    _trController = new NPTranscodingController();
                    _trController.Init();
                }
                return _trController;
            }
        }

       
        /// <summary>
        /// Transcodes items if necessary
        /// </summary>
        /// <param name="items">Items</param>
        public MEnum TranscodeItems(MEnum items)
        {
            MEnum transcodedEnum = null;

            try
            {
                transcodedEnum = (MEnum)_trController.TranscodeItemsIfNeccessary(items, _device.SyncTransferInfo.Configuration);
            }
            catch (Exception exc)
            {
                // Do not show msgBox, only log a warning
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(exc); 
            }

            return transcodedEnum;
           
        }

        /// <summary>
        /// Loads the NPDevice settings for the device and sets the preferred memory
        /// </summary>
        public void PrepareTransfer()
        {
            // Load device settings
            _device.LoadDeviceSettings();

            // For storage devices, export to the preferred memory drive
            if (_device is INPStorage)            
            {

                string activeMemory = _device.DeviceSettings.arMemoryIDs[0];
                foreach (String memory in _device.DeviceSettings.arMemoryIDs)
                {
                    if (memory == _device.DeviceSettings.PreferredMemID)
                    {
                        activeMemory = memory;
                        break;
                    }
                }

                (_device as INPStorage).PreferredDrive = activeMemory;
            }
      
        }
        #endregion

        #region INPBrowseRDSHelperMethods Members


        public IMEnum ChekcAndRemoveUnsupportedItems(IMEnum items)
        {
            return new MEnumClass();
        }

        public bool HasUnsupportedItems(IMEnum items)
        {
            string[] appAcceptedTypes = _device.OriginalAcceptedTypes;

            for (int i = 0; i < items.Count; ++i )
            {
                IMItem p_item = (IMItem)items[i];
                bool mustTranscode = this.Transcoder.MustTranscode(_device.ProductCode, p_item);

                if (mustTranscode)
                    return true;
               
            }

            return false;        
        }

      
        /// <summary>
        /// Marks items which will be transcoded with Favorite GUID
        /// </summary>
        /// <param name="items">Items</param>
        /// <param name="favoriteGUID">favorite GUID</param>
        public void MakeItemsFavoriteIfNecessary(MEnum items, string favoriteGUID)
        {
            // Not needed in case of file transfer, as all favorites will be exported.
        }
        #endregion
    }
}
