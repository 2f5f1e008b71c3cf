/*
 * Tracks devices reported by NPDeviceManager in a dictionary keyed by transfer ID, and tells
 * listeners about additions and removals through the static OnDevicesChanged event. CreateInstance
 * builds the single instance and must run once the WPF main window exists, because Init captures
 * that window's dispatcher. Device-manager callbacks that arrive off the UI thread are re-posted
 * to that dispatcher, so the dictionary and the dialogs it opens are handled on the UI thread. A
 * new sync device goes through a first-connect dialog, validation and, depending on its settings,
 * an automatic or user-confirmed synchronization. Dispose announces each device as removed,
 * unhooks the handlers and clears the singleton.
 */
using System;
using Nokia.NokiaPhotos.NPSyncLib;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows;
using System.Collections.Specialized;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using System.Windows.Forms;

namespace Nokia.NokiaPhotos.Controllers
{
    public class NPDeviceController : IDisposable
    {
        /// <summary>
        /// Holds the instance made by CreateInstance; it is null before that call and again after
        /// Dispose.
        /// </summary>
        private static NPDeviceController _this = null;
        /// <summary>
        /// Maps a transfer ID, which is also the serial passed to the removal handler, to its
        /// device; null before Init and after Dispose.
        /// </summary>
        private Dictionary<String, INPTransfer> _devices = null;
        private Dispatcher _uiDispatcher = null;
        /// <summary>
        /// Static, so listeners can subscribe before the instance exists; the sender passed is the
        /// instance.
        /// </summary>
        public static event NotifyCollectionChangedEventHandler OnDevicesChanged;
        /// <summary>
        /// Protected so instances come from CreateInstance, which also runs Init.
        /// </summary>
        protected NPDeviceController()
        {
        }

        /// <summary>
        /// The handlers are attached before NPDeviceManager.Init, so device events raised during
        /// that call already reach this controller. The call is timed under the label
        /// "DeviceManager init.".
        /// </summary>
        protected void Init()
        {
            _devices = new Dictionary<string, INPTransfer>();

            // Fails when there is no main window yet, so the controller cannot be created before
            // it.
            _uiDispatcher = System.Windows.Application.Current.MainWindow.Dispatcher;
            NPDeviceManager.DeviceAddedEvent += new DeviceEventDelegate(NPDeviceManager_DeviceAddedEvent);
            NPDeviceManager.DeviceUpdatedEvent += new DeviceEventDelegate(NPDeviceManager_DeviceUpdatedEvent);
            NPDeviceManager.DeviceRemovedEvent += new DeviceRemovedEventDelegate(NPDeviceManager_DeviceRemovedEvent);
            NPDeviceManager.DeviceManagerEvent += new NPSynchronizationDelegate(NPDeviceManager_DeviceManagerEvent);
            using (new NPPerformanceTimer("DeviceManager init."))
            {
                NPDeviceManager.Init();
            }
        }

        /// <summary>
        /// Only the first call creates and initializes the instance; later calls do nothing until
        /// Dispose sets it back to null.
        /// </summary>
        public static void CreateInstance()
        {
            if (_this == null)
            {
                _this = new NPDeviceController();
                _this.Init();
            }
        }

        public static NPDeviceController Instance
        {
            get { return _this; }
        }

        /// <summary>
        /// Throws ArgumentNullException when the dictionary is missing, that is before Init or
        /// after Dispose.
        /// </summary>
        public Dictionary<String, INPTransfer> Devices
        {
            get 
            {
                if (_devices == null)
                {
                    throw new ArgumentNullException("Device");
                }
                return _devices;
            }
        }

        #region INPDeviceManagerListener Members
        /// <summary>
        /// Handles Lifeblog, MDS and File transfers; any other transfer type is ignored.
        /// </summary>
        void NPDeviceManager_DeviceAddedEvent(INPTransfer transfer)
        {
            // On another thread the handler posts itself with the same argument to the UI
            // dispatcher and returns at once; the posted call then does the work on the UI thread.
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new DeviceEventDelegate(NPDeviceManager_DeviceAddedEvent), transfer);
                return;
            }
            switch (transfer.TransferType)
            {
                case ENPTransferType.Lifeblog:
                case ENPTransferType.MDS:
                case ENPTransferType.File:
                    INPSyncDevice dev = transfer as INPSyncDevice;
                    // A device whose ID is already known replaces the stored entry without a
                    // dialog and without an OnDevicesChanged event.
                    if (!_devices.ContainsKey(dev.TransferID))
                    {
                        SyncTransferDeviceAdded(dev);
                    }
                    else
                    {
                        _devices[dev.TransferID] = dev;
                    }
                    break;               
            }
        }

        /// <summary>
        /// An unknown serial is ignored; for a known one, listeners receive the serial string
        /// itself as the changed item, not the device object.
        /// </summary>
        void NPDeviceManager_DeviceRemovedEvent(string serial)
        {
            if (!_uiDispatcher.CheckAccess())
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new DeviceRemovedEventDelegate(NPDeviceManager_DeviceRemovedEvent), serial);
                return;
            }
            if (_devices.ContainsKey(serial))
            {
                _devices.Remove(serial);
                DevicesChanged(serial, NotifyCollectionChangedAction.Remove);           
            }
        }

        void NPDeviceManager_DeviceUpdatedEvent(INPTransfer dev)
        {
        }

        /// <summary>
        /// Off the UI thread the return value is the DispatcherOperation from BeginInvoke, not the
        /// boolean returned when the event is handled on the UI thread.
        /// </summary>
        object NPDeviceManager_DeviceManagerEvent(ENPSynchronizationEventType type, IMItem npEventItem)
        {
            if (!_uiDispatcher.CheckAccess())
            {
                return _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new NPSynchronizationDelegate(NPDeviceManager_DeviceManagerEvent), type, npEventItem);
            }
            switch (type)
            {
                // The message is suppressed during backup or restore, but true is returned either
                // way.
                case ENPSynchronizationEventType.UserInteractionNeeded:
                    if (NPUIGlobals.IsBackupRestoreInProgress == false)
                    {
                        string info = NPResourceUtilities.GetUIString("IDS_SYNCHRONIZE_USER_INTERACTION_NEEDED");
                        NPMessageBox.Show(NPUIGlobals.MainWindow, info);
                    }
                    return true;
                // These events need no action here and end with false.
                case ENPSynchronizationEventType.NP_STARTED_EVENT:
                    break;
                case ENPSynchronizationEventType.NP_SENDWAITCOMPLETED_EVENT:
                    break;
                case ENPSynchronizationEventType.NP_ITEMPROCESSED_EVENT:
                    break;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Wraps the changed object and the action in collection-changed arguments and raises the
        /// static event with this instance as sender.
        /// </summary>
        void DevicesChanged(object changed, NotifyCollectionChangedAction action)
        {
            if (null != OnDevicesChanged)
            {
                OnDevicesChanged(this, new NotifyCollectionChangedEventArgs(action, changed));
            }
        }

        /// <summary>
        /// Order matters: the first-connect dialog must be accepted first, then the sync set is
        /// filled, and only a device that passes ValidateDevice is stored and announced. A
        /// cancelled first-connect dialog leaves the device unregistered and its settings unsaved.
        /// </summary>
        void SyncTransferDeviceAdded(INPSyncDevice dev)
        {
             bool isFirstTimeUserDefinedSettingsChanged = false;
            // show first time dialog, even if the device is DSA 
            if (!dev.DeviceSettings.ConnectedOnce)
            {
                NPNewDeviceConnectedDialog newDevConnected = new NPNewDeviceConnectedDialog(dev.DeviceSettings);
                newDevConnected.ShowDialog();
                if (newDevConnected.NPDialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // Remembers that the user just confirmed the settings, so the copy prompt
                    // below is skipped for this connection.
                    isFirstTimeUserDefinedSettingsChanged = true;
                    dev.SaveDeviceSettings();
                }
                else
                {
                    return;
                }
            }
            
            SetSyncSetItems(dev);
            if (ValidateDevice(dev))
            {
                // A device with this ID stored in the meantime is replaced without a new Add
                // event.
                if (_devices.ContainsKey(dev.TransferID))
                {
                    _devices[dev.TransferID] = dev;
                    return;
                }
                _devices.Add(dev.TransferID, dev);
                DevicesChanged(dev, NotifyCollectionChangedAction.Add);
                // Automatic copying is tried only when no backup or restore is running and the
                // device settings ask for it.
                if (NPUIGlobals.IsBackupRestoreInProgress == false
                    && dev.DeviceSettings.StartCopyAutomatic )
                {
                    try
                    {
                        // Synchronizes at once when no confirmation is wanted or when the user has
                        // just confirmed the settings in the first-connect dialog.
                        if (dev.DeviceSettings.AlwaysAskBeforeCopy == false || isFirstTimeUserDefinedSettingsChanged)
                        {
                            NPUIGlobals.SyncController.Synchronize(dev);
                        }
                        else
                        {
                            bool dontShowAgain = false;
                            // dontShowAgain is set by the dialog's checkbox through the ref
                            // argument.
                            MessageBoxResult always = NPMessageBox.ShowWithCheckBox(NPUIGlobals.MainWindow,
                                                                                    NPResourceUtilities.GetUIString("IDS_START_AUTO_ITEM_TRANSFER"),
                                                                                    NPResourceUtilities.GetUIString("IDS_AUTO_ITEM_TRANSFER"), MessageBoxButton.YesNo, ENPMessageBoxIcon.IconNone,
                                                                                    NPResourceUtilities.GetUIString("IDS_DONT_SHOW_AGAIN"), ref dontShowAgain);
                            // With the checkbox ticked the answer becomes permanent: asking is
                            // turned off and StartCopyAutomatic takes the Yes or No answer, so a
                            // No stops later automatic copies for this device.
                            if (dontShowAgain == true)
                            {
                                dev.DeviceSettings.AlwaysAskBeforeCopy = false;
                                if (always == MessageBoxResult.Yes)
                                {
                                    dev.DeviceSettings.StartCopyAutomatic = true;
                                }
                                else
                                {
                                    dev.DeviceSettings.StartCopyAutomatic = false;
                                }
                                dev.SaveDeviceSettings();
                            }
                            // The device is validated again after the modal prompt returns and
                            // before synchronizing.
                            if (always == MessageBoxResult.Yes && ValidateDevice(dev))
                            {
                                NPUIGlobals.SyncController.Synchronize(dev);
                            }
                        }
                    }
                    catch (ApplicationException ae)
                    {
                        // An ApplicationException from the prompt or the synchronization is only
                        // logged as a warning; other exception types reach the caller.
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ae);
                    }
                }
            }
        }

        void FileTransferDeviceAdded(INPFileStorage storage)
        {
            _devices.Add(storage.TransferID, storage);
            DevicesChanged(storage, NotifyCollectionChangedAction.Add);
        }


        /// <summary>
        /// Applies only to Lifeblog (2.x) devices. It appends the GUIDs of timeline items to the sync
        /// set. A null list adds nothing.
        /// </summary>
        void SetSyncSetItems(INPSyncDevice device)
        {
            if (device.TransferType == ENPTransferType.Lifeblog)
            {
                // Sync set items are taken from the Timeline view.
                ObservableCollection<NPObject> itemsizeCalcList = NPUIGlobals.SyncController.GetSyncSetItems(device, ENPViewTypeFilter.Timeline);
                List<string> tempGUIDList = new System.Collections.Generic.List<string>();
                if (itemsizeCalcList != null)
                {
                    foreach (NPObject obj in itemsizeCalcList)
                    {
                        tempGUIDList.Add(obj.GUID);
                    }
                }
                device.SyncSet.AddRange(tempGUIDList);
            }
        }

        /// <summary>
        /// Lifeblog and MDS devices are valid only when the sync controller returns a transfer item
        /// for them; File transfers are always valid and any other type never is.
        /// </summary>
        private bool ValidateDevice(INPTransfer dev)
        {
            switch (dev.TransferType)
            {
                case ENPTransferType.Lifeblog:
                case ENPTransferType.MDS:
                    INPSyncDevice device = dev as INPSyncDevice;
                    IMItem item = NPUIGlobals.SyncController.GetTransferItem(device);
                    if (item == null)
                    {
                        return false;                        
                    }
                    return true;
                case ENPTransferType.File:
                    return true;
                default:
                    return false;
            }
        }

        private bool ShowFirstSyncDialogIfNecessary(INPSyncDevice device,IMEnum items)
        {
            bool deviceSupportsMediaTypes= false;
            if(device.DeviceSettings.AskBeforeTranscodeItems)
            {
              deviceSupportsMediaTypes=  EnumContainsItemTypes(items, "Image");
              deviceSupportsMediaTypes |= EnumContainsItemTypes(items, "Video");
            }
            return !deviceSupportsMediaTypes || ShowFirstSyncDialog(device);
        }

        private bool ShowFirstSyncDialog(INPSyncDevice dev)
        {
            NPFirstSyncDialog showFirstSync =
                                         new NPFirstSyncDialog(dev.DeviceSettings);
            bool? dialogResult = showFirstSync.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                if (showFirstSync.SettingsNeedsSaving)
                {
                    dev.SaveDeviceSettings();
                }
                return true;
            }
            return false;
        }

        private bool EnumContainsItemTypes(IMEnum items, string ItemType)
        {
            foreach (IMItem item in items)
            {
                if (NPCTHelper.Instance.IsItemOfSchemaType(item, ItemType))
                {
                    return true;
                }
            }
            return false;
        }

        #region IDisposable Members

        /// <summary>
        /// Each device is announced as removed with the device object as the changed item; an
        /// exception from a listener is swallowed so the remaining devices are still announced.
        /// </summary>
        public void Dispose()
        {
            if (_devices != null)
            {
                foreach (string serial in _devices.Keys)
                {
                    try
                    {
                        INPTransfer device = _devices[serial];
                        DevicesChanged(device, NotifyCollectionChangedAction.Remove);
                    }
                    catch (Exception)
                    {
                    }
                }
                // From here on the Devices property throws.
                _devices = null;
            }
            if (_this != null)
            {
                // Removing with new delegate instances works because delegates compare equal when
                // their target and method match.
                NPDeviceManager.DeviceAddedEvent -= new DeviceEventDelegate(NPDeviceManager_DeviceAddedEvent);
                NPDeviceManager.DeviceUpdatedEvent -= new DeviceEventDelegate(NPDeviceManager_DeviceUpdatedEvent);
                NPDeviceManager.DeviceRemovedEvent -= new DeviceRemovedEventDelegate(NPDeviceManager_DeviceRemovedEvent);
                NPDeviceManager.DeviceManagerEvent -= new NPSynchronizationDelegate(NPDeviceManager_DeviceManagerEvent);
                // Clearing the singleton lets a later CreateInstance build a fresh controller.
                _this = null;
            }
        }

        #endregion
    }
}
