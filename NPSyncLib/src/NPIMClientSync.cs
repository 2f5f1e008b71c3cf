/*
 * Exposes a COM-visible client-sync component that synchronizes images and video with a device
 * chosen by serial number and reports back to listeners through OnEvent. Init must run before
 * StartSync. It builds connection info, configures the shared data store, creates two
 * synchronization managers and two transfers, builds the Configuration item and subscribes to both
 * managers' events. StartSync picks one transfer, starts a two-way sync and blocks on
 * m_syncCompletedEvent until a handler sees a Completed event. The handlers turn manager events
 * into client-sync event items and, after a successful sync, pass the added and updated items to
 * the keyword manager.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MEvent;
using Microsoft.Win32;
using Nokia.MPlatform.MSynchronizationService;
using System.Runtime.InteropServices;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Globalization;
using Nokia.NokiaPhotos.NPResources;
using System.IO;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MTransfer;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPSearchLib;
using NPCOMUtilityObjectsLib;

namespace Nokia.NokiaPhotos.NPSyncLib
{
    /// <summary>
    /// COM clients create this class by the GUID below. ComSourceInterfaces exposes IMEventListener
    /// as its event source, and ClassInterfaceType.None means callers reach it only through the
    /// interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("944422BE-074F-46f9-AB9A-B8B8512FBFA1")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IMEventListener))]
    public class NPIMClientSync : IMClientSync
    {
        /// <summary>
        /// Created as the last step of Init, so it stays null when an earlier step throws;
        /// UpdateKeyWords then does nothing.
        /// </summary>
        private NPKeywordManager _kwMgr;
        /// <summary>
        /// Set from MDataStoreUtils.DataStore in Init and shared with both managers and with
        /// PopulateContextItems.
        /// </summary>
        private IMDataStore _datastore = null;
        /// <summary>
        /// Starts unsignalled, and each terminal branch of both handlers calls Set. A Set with no
        /// waiter leaves the event signalled, so a completion raised before StartSync reaches
        /// WaitOne is kept, and the next WaitOne returns at once.
        /// </summary>
        private AutoResetEvent m_syncCompletedEvent = new AutoResetEvent(false);

        /// <summary>
        /// The client-sync config and event namespaces key the properties written for the host. The
        /// nostore namespace keys the parameters the sync managers put on their event items.
        /// </summary>
        class Constants
        {
            public const String REGKEY_NP_CLIENT_SYNC = @"Software\Nokia\MPlatform\ClientSync";
            public const string NP_HKEY_LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE\Software\Nokia\NokiaPhotos";
            public const string NP_NOSTORE_NAMESPACE = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore";
            public const string MDE_NAMESPACE = "http://sw.nokia.com/MdE";
            public const string CLIENTSYNC_CONFIG_NAMESPACE = "http://www.nokia.com/Me2e/ns/clientsync#config";
            public const string CLIENTSYNC_EVENT_NAMESPACE = "http://www.nokia.com/Me2e/ns/clientsync#event";
            public const string SYNC_NAME = "Nokia Photos Sync";
        }

        /// <summary>
        /// Holds the combined listener delegate. The dispatch methods invoke it directly and skip
        /// the call when it is null.
        /// </summary>
        OnEventDelegate _onEvent;
        public event OnEventDelegate OnEvent
        {
            // Synchronized makes add and remove lock on the instance, so concurrent subscribe and
            // unsubscribe calls do not overwrite each other. Delegate.Combine with a null current
            // value returns the new handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _onEvent = (OnEventDelegate)Delegate.Combine(_onEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _onEvent = (OnEventDelegate)Delegate.Remove(_onEvent, value);
            }
        }

        /// <summary>
        /// One manager per transfer kind. Init creates and subscribes both, but StartSync drives
        /// only one of them per call.
        /// </summary>
        INPSynchronizationManager _syncMgr2X;
        INPSynchronizationManager _syncMgrMDS;
        /// <summary>
        /// Transfers looked up by serial number in Init, and either may be null. Which ones exist
        /// decides the MIME types in the configuration and which manager StartSync uses.
        /// </summary>
        private IMTransfer _transfer2X;
        private IMTransfer _transferMDS;
        /// <summary>
        /// Built by InitConfig and returned by Configuration; null until Init reaches InitConfig.
        /// </summary>
        private MItem m_config = null;
        private bool m_bConfigInitialized = false;

        /// <summary>
        /// Asks every manager that exists to cancel, not only the one StartSync started. A blocked
        /// StartSync wakes only when the running manager raises Completed, where AbortedByDevice
        /// and AbortedByPC become an Aborted event.
        /// </summary>
        public void AbortSync()
        {
            if (_syncMgrMDS != null)
            {
                _syncMgrMDS.CancelSync();
            }
            if (_syncMgr2X != null)
            {
                _syncMgr2X.CancelSync();
            }
        }

        public void Clear()
        {
        }

        public MItem Configuration
        {
            get { return m_config; }
        }

        /// <summary>
        /// Every capability value, listed or not, yields false.
        /// </summary>
        public bool QueryCapability(int nCapability)
        {
            switch ((EMClientSyncCapability)nCapability)
            {
                case EMClientSyncCapability.EMClientSyncCapability_Restore:
                    {
                        return false;
                    }
                case EMClientSyncCapability.EMClientSyncCapability_SyncItem:
                    {
                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when every step completes. Any exception is logged and turned into
        /// false, and fields set before the failing step keep their values.
        /// </summary>
        public bool Init(string strSerialNumber)
        {
            try
            {
                INPConnectionInfo npConnectionInfo = InitializeConnectionInfo();
                // Connection info is assigned before MDataStoreUtils.DataStore is read on the next
                // line. NPCTHelper and the keyword manager later receive the same instance.
                MDataStoreUtils.DataStoreInfo = npConnectionInfo;
                // Copies the store's current no-store namespace array into a list, appends the
                // nostore namespace and writes the result back, so the existing entries are kept.
                List<string> noStoreNamespaces = new List<string>((string[])MDataStoreUtils.DataStore.Config.NoStoreNamespaces);
                // Hack for NoStoreItemA
                noStoreNamespaces.Add(Constants.NP_NOSTORE_NAMESPACE);
                MDataStoreUtils.DataStore.Config.NoStoreNamespaces = noStoreNamespaces.ToArray();

                NPCTHelper.Init(npConnectionInfo);
                _datastore = MDataStoreUtils.DataStore;
                NPUtilities.ConfigureDSPaths(_datastore, new string[] { "Image", "Video" });

                // Create Sync Manager
                _syncMgr2X = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(ENPTransferType.Lifeblog);
                // Each manager is initialized only when the factory returned one.
                if (_syncMgr2X != null)
                {
                    _syncMgr2X.Init(_datastore);
                }
                _syncMgrMDS = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(ENPTransferType.MDS);
                if (_syncMgrMDS != null)
                {
                    _syncMgrMDS.Init(_datastore);
                }

                // Initialize the device mgr
                NPDeviceManager.Init();
                // Get transfer
                _transfer2X = NPDeviceManager.GetTransfer ("lifeblog", strSerialNumber);
                _transferMDS = NPDeviceManager.GetTransfer("sync", strSerialNumber);

                // Initialize Configuration MItem 
                string[] suppTypes = null;
                // MIME types come from the 2X transfer when it exists, otherwise from the MDS
                // transfer, otherwise they stay null. StartSync uses the opposite preference, MDS
                // first.
                if (_transfer2X != null)
                {
                    suppTypes = (string[])((IMTransferInfo)_transfer2X).AcceptedTypes;
                }
                else if (_transferMDS != null)
                {
                    suppTypes = (string[])((IMTransferInfo)_transferMDS).AcceptedTypes;
                }
                InitConfig(strSerialNumber, suppTypes);
                // Both managers are subscribed, though StartSync runs only one per call. Each
                // handler forwards to the same OnEvent listeners and signals the same completion
                // event.
                _syncMgr2X.SynchronizationEvent += new NPSynchronizationDelegate (_syncMgr2X_SynchronizationEvent);

                _syncMgrMDS.SynchronizationEvent += new NPSynchronizationDelegate(_syncMgrMDS_SynchronizationEvent);

                // The keyword manager receives both the main and the keyword data store plus the
                // shared connection info.
                _kwMgr = new NPKeywordManager();
                _kwMgr.Init(MDataStoreUtils.DataStore,MDataStoreUtils.KeywordDataStore, npConnectionInfo);
            }
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown, so the caller sees only the false
                // result.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exp);
                return false;
            }
            return true;
        }

        public void ShowConfig()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ShowLog()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Creates a sync device from the chosen transfer and starts a two-way sync. Unlike Init,
        /// exceptions here are logged and then rethrown to the caller.
        /// </summary>
        public void StartSync()
        {
            try
            {
                if (_transferMDS != null)
                {
                    // The cast expects CreateDevice to return an NPSyncDevice. Any other type
                    // throws InvalidCastException, which the catch logs and rethrows.
                    NPSyncDevice device = (NPSyncDevice)NPDeviceManager.CreateDevice (_transferMDS);
                    _syncMgrMDS.Synchronize(device, ENPSynchronizationDirection.Both, null);
                }
                else if (_transfer2X != null)
                {
                    NPSyncDevice device = (NPSyncDevice)NPDeviceManager.CreateDevice (_transfer2X);
                    _syncMgr2X.Synchronize(device, ENPSynchronizationDirection.Both, null);
                }
                else
                {
                    return;
                }
                // StartSync blocks with no timeout until one of the Completed branches in either
                // synchronization handler sets this event; if no Completed event ever arrives, the
                // calling thread waits forever. When neither transfer exists it returns at once.
                m_syncCompletedEvent.WaitOne(Timeout.Infinite, false);
            }
            catch (Exception exc)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exc);
                throw;
            }
        }

        /// <summary>
        /// Maps the 2X manager's events to client-sync events and returns true boxed as object. The
        /// event type is compared as an integer against the NPSynchronizationEventType constants.
        /// </summary>
        object _syncMgr2X_SynchronizationEvent(ENPSynchronizationEventType type, IMItem npEventItem)
        {
            switch (Convert.ToInt32(type))
            {
                case NPSynchronizationEventType.Completed:
                    {
                        // The cast expects an NPSynchronizationResult stored under
                        // sync_event_parameter_syncresult in the nostore namespace.
                        NPSynchronizationResult npSyncRes = (NPSynchronizationResult)npEventItem.Properties["sync_event_parameter_syncresult", Constants.NP_NOSTORE_NAMESPACE];
                        // Every status branch sets m_syncCompletedEvent. Only Completed and
                        // unlisted statuses also update keywords, so aborts and errors leave
                        // keywords unchanged.
                        switch (npSyncRes.status)
                        {
                            case ENPSynchronizationStatus.Completed:
                                {
                                    // Listeners hear of completion before keywords are updated and
                                    // before StartSync is released, because all three steps run in
                                    // this order on the same thread.
                                    DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Completed);
                                    UpdateKeyWords(npSyncRes);
                                    m_syncCompletedEvent.Set();
                                }
                                break;
                            case ENPSynchronizationStatus.AbortedByDevice:
                            case ENPSynchronizationStatus.AbortedByPC:
                                {
                                    DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Aborted);
                                    m_syncCompletedEvent.Set();
                                }
                                break;
                            case ENPSynchronizationStatus.Error:
                                {
                                    DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Error);
                                    m_syncCompletedEvent.Set();
                                }
                                break;
                            // Any status not listed is reported as Completed and handled like a
                            // normal completion.
                            default:
                                {
                                    DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Completed);
                                    UpdateKeyWords(npSyncRes);
                                    m_syncCompletedEvent.Set();
                                }
                                break;
                        }
                    }
                    break;
                case NPSynchronizationEventType.ProgressChanged:
                    {
                        // Progress is reported only when both counts are present. The stored
                        // doubles are truncated toward zero, so a total of 10.0 and a done count
                        // of 3.9 arrive as Total 10 and Done 3.
                        if (npEventItem.Properties.KeyExists("sync_event_parameter_total", Constants.NP_NOSTORE_NAMESPACE) &&
                            npEventItem.Properties.KeyExists("sync_event_parameter_done", Constants.NP_NOSTORE_NAMESPACE))
                        {
                            double total = (double)npEventItem.Properties["sync_event_parameter_total", Constants.NP_NOSTORE_NAMESPACE];
                            double done = (double)npEventItem.Properties["sync_event_parameter_done", Constants.NP_NOSTORE_NAMESPACE];
                            DispatchEventProgress ((long)total, (long)done);
                        }
                    }
                    break;
                case NPSynchronizationEventType.SyncEvent:
                    {
                        // Per-item sync messages become Log events.
                        CreateAndDispatchLogEvent (npEventItem);
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Handles the MDS manager's events with the same mapping as the 2X handler, so a change to
        /// one mapping belongs in both.
        /// </summary>
        object _syncMgrMDS_SynchronizationEvent(ENPSynchronizationEventType type, IMItem npEventItem)
        {
            switch (Convert.ToInt32(type))
            {
                case NPSynchronizationEventType.Completed:
                    {
                        NPSynchronizationResult npSyncRes = (NPSynchronizationResult)npEventItem.Properties["sync_event_parameter_syncresult", Constants.NP_NOSTORE_NAMESPACE];
                        switch (npSyncRes.status)
                        {
                            case ENPSynchronizationStatus.Completed:
                            {
                                DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Completed);
                                UpdateKeyWords(npSyncRes);
                                m_syncCompletedEvent.Set();
                            }
                            break;
                        case ENPSynchronizationStatus.AbortedByDevice:
                        case ENPSynchronizationStatus.AbortedByPC:
                            {
                                DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Aborted);
                                m_syncCompletedEvent.Set();
                            }
                            break;
                        case ENPSynchronizationStatus.Error:
                            {
                                DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Error);
                                m_syncCompletedEvent.Set();
                            }
                            break;
                        default:
                            {
                                DispatchEventType(EMClientSyncEventType.EMClientSyncEventType_Completed);
                                UpdateKeyWords(npSyncRes);
                                m_syncCompletedEvent.Set();
                            }
                            break;
                        }
                    }
                    break;
                case NPSynchronizationEventType.ProgressChanged:
                    {
                        if (npEventItem.Properties.KeyExists("sync_event_parameter_total", Constants.NP_NOSTORE_NAMESPACE) &&
                            npEventItem.Properties.KeyExists("sync_event_parameter_done", Constants.NP_NOSTORE_NAMESPACE))
                        {
                            double total = (double)npEventItem.Properties["sync_event_parameter_total", Constants.NP_NOSTORE_NAMESPACE];
                            double done = (double)npEventItem.Properties["sync_event_parameter_done", Constants.NP_NOSTORE_NAMESPACE];
                            DispatchEventProgress ((long)total, (long)done);
                        }
                    }
                    break;
                case NPSynchronizationEventType.SyncEvent:
                    {
                        CreateAndDispatchLogEvent(npEventItem);
                    }
                    break;
                default:
                    break;
            }
            return true;
        }


        /// <summary>
        /// Builds the connection info shared by the data store, NPCTHelper and the keyword manager.
        /// It uses install-relative resource and language paths, a keyword store under per-user
        /// local application data, schemas from embedded resources and a folder under the system
        /// temp path.
        /// </summary>
        private INPConnectionInfo InitializeConnectionInfo()
        {
            INPConnectionInfo npConnectionInfo = new NPConnectionInfoClass();

            npConnectionInfo.ApplicationName = "Nokia Photos Single Click Sync";
            npConnectionInfo.ApplicationDirectory = NPUtilities.GetInstallDirectory().LocalPath;
            npConnectionInfo.MDataStorePath = "";

            npConnectionInfo.MExtensionSchema = NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotos.xml");
            npConnectionInfo.MSearchDataStorePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Nokia\NokiaPhotos\Keywords");
            npConnectionInfo.MSearchDataStoreExtensionSchema = NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotosSearch.xml");
            npConnectionInfo.ImageResourcePath = Path.Combine(NPUtilities.GetInstallDirectory().LocalPath, @"Resources\Images");
            int lcid = NPUtilities.GetCultureInfo().LCID;
            // The culture name picks the language DLL. For LCID 1033 the name is en-US, which
            // gives Resources\Languages\LBStringsen-US.dll under the install directory.
            CultureInfo ci = new CultureInfo(lcid);
            npConnectionInfo.LanguageDLL = Path.Combine(NPUtilities.GetInstallDirectory().LocalPath, String.Format(@"Resources\Languages\LBStrings{0}.dll", ci.Name));
            npConnectionInfo.RegistryKey = @"Software\Nokia\NokiaPhotos";
            npConnectionInfo.TempPath = Path.Combine(Path.GetTempPath(), "NokiaPhotos");
            return npConnectionInfo;
        }

        /// <summary>
        /// Later calls keep the first item, including the MIME types from the first call. The flag
        /// is set on the first call that has a non-null serial number.
        /// </summary>
        private void InitConfig(string strSerialNumber, string[] suppTypes)
        {
            // Populate static data only the first time
            if (m_config == null)
            {
				m_config = new Nokia.MPlatform.MItems.MItemClass();
                IMEnumProperty ienumProp = m_config.Properties;
                // The CLSID value repeats the class Guid attribute and the registry subkey name,
                // so all three must change together.
                ienumProp["CLSID", Constants.CLIENTSYNC_CONFIG_NAMESPACE] = "{944422BE-074F-46f9-AB9A-B8B8512FBFA1}";
                ienumProp["Name", Constants.CLIENTSYNC_CONFIG_NAMESPACE] = Constants.SYNC_NAME;
                ienumProp["Support", Constants.CLIENTSYNC_CONFIG_NAMESPACE] = EMClientSyncSupportState.EMClientSyncSupportState_Supported;
                ienumProp["MimeTypes", Constants.CLIENTSYNC_CONFIG_NAMESPACE] = suppTypes;
                Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                ienumProp["Version", Constants.CLIENTSYNC_CONFIG_NAMESPACE] = ver.ToString(3);
            }
            if (!m_bConfigInitialized)
            {
                if (strSerialNumber != null)
                {
                    m_bConfigInitialized = true;
                }
            }
        }
        /// <summary>
        /// Takes each item the sync added or updated on the PC, fills in its context items from the
        /// data store under the nostore namespace, then reports it to the keyword manager. Does
        /// nothing when the keyword manager or data store was not set up, or when the result is
        /// null.
        /// </summary>
        private void UpdateKeyWords(NPSynchronizationResult res)
        {
            if (null == _kwMgr || null == _datastore || null == res)
            {
                return;
            }

            foreach (IMItem eItem in res.AddedToPC)
            {
                MDataStoreUtils.PopulateContextItems(eItem, ENPDataStorePopulateFlags.All, Constants.NP_NOSTORE_NAMESPACE, _datastore);
                _kwMgr.ItemAdded(eItem);
            }

            foreach (IMItem eItem in res.UpdatedToPC)
            {
                MDataStoreUtils.PopulateContextItems(eItem, ENPDataStorePopulateFlags.All, Constants.NP_NOSTORE_NAMESPACE, _datastore);
                _kwMgr.ItemUpdated(eItem);
            }
        }
        /// <summary>
        /// Sends an event item that carries only the Type, as an int, in the client-sync event
        /// namespace. No item is built when nobody listens.
        /// </summary>
        private void DispatchEventType(EMClientSyncEventType nType)
        {
            if (_onEvent != null)
            {
                MItem eventMItem = new MItemClass();
                IMEnumProperty ienumProp = eventMItem.Properties;
                ienumProp["Type", Constants.CLIENTSYNC_EVENT_NAMESPACE] = (int)nType;
                _onEvent(eventMItem);
            }
        }
        /// <summary>
        /// Progress events carry Type, Done and Total as longs in the event namespace.
        /// </summary>
        private void DispatchEventProgress(long nTotal, long nDone)
        {
            if (_onEvent != null)
            {
                MItem eventMItem = new MItemClass();
                IMEnumProperty ienumProp = eventMItem.Properties;
                ienumProp["Type", Constants.CLIENTSYNC_EVENT_NAMESPACE] = (int)EMClientSyncEventType.EMClientSyncEventType_Progress;
                ienumProp["Done", Constants.CLIENTSYNC_EVENT_NAMESPACE] = nDone;
                ienumProp["Total", Constants.CLIENTSYNC_EVENT_NAMESPACE] = nTotal;
                _onEvent(eventMItem);
            }
        }
        /// <summary>
        /// Unlike the other dispatchers, this builds the Log item before checking for listeners.
        /// Type is always set. MimeType, Title and DataStoreGUID come from the synced item, and
        /// Direction and Status come from the event item, each only when its source key exists.
        /// </summary>
        private void CreateAndDispatchLogEvent(IMItem npEventItem)
        {
            MItem emClientSyncEventItem = new MItemClass();
            IMEnumProperty ienumProp = emClientSyncEventItem.Properties;
            ienumProp["Type", Constants.CLIENTSYNC_EVENT_NAMESPACE] = (int)EMClientSyncEventType.EMClientSyncEventType_Log;
            if (npEventItem.Properties.KeyExists("sync_event_parameter_item", Constants.NP_NOSTORE_NAMESPACE))
            {
                IMItem item = (IMItem)npEventItem.Properties["sync_event_parameter_item", Constants.NP_NOSTORE_NAMESPACE];
                string mimeType = MDataStoreUtils.GetStringProperty(item, "ItemType", Constants.MDE_NAMESPACE);
                string title = MDataStoreUtils.GetStringProperty(item, "Title", Constants.MDE_NAMESPACE);
                ienumProp["MimeType", Constants.CLIENTSYNC_EVENT_NAMESPACE] = mimeType;
                ienumProp["Title", Constants.CLIENTSYNC_EVENT_NAMESPACE] = title;
                ienumProp["DataStoreGUID", Constants.CLIENTSYNC_EVENT_NAMESPACE] = item.GUID;
            }

            if (npEventItem.Properties.KeyExists("sync_event_emclientsyncdirection", Constants.NP_NOSTORE_NAMESPACE))
            {
                int dir = MDataStoreUtils.GetIntProperty(npEventItem, "sync_event_emclientsyncdirection", Constants.NP_NOSTORE_NAMESPACE);
                ienumProp["Direction", Constants.CLIENTSYNC_EVENT_NAMESPACE] = dir;
            }
            if (npEventItem.Properties.KeyExists("sync_event_parameter_itemseventtype", Constants.NP_NOSTORE_NAMESPACE))
            {
                // Status holds the translated log status, which is -1 for message types the
                // mapping does not recognize.
                ienumProp["Status", Constants.CLIENTSYNC_EVENT_NAMESPACE] = NPSyncItemTypeToEMClientSyncStatus(MDataStoreUtils.GetIntProperty(npEventItem, "sync_event_parameter_itemseventtype", Constants.NP_NOSTORE_NAMESPACE));
            }
            if (_onEvent != null)
            {
                _onEvent(emClientSyncEventItem);
            }
        }

        /// <summary>
        /// Maps a sync message type to a client-sync log status. Added becomes Success, updated and
        /// deleted are reported as skipped kinds, failure becomes Error and skipped becomes
        /// Skipped. Any other value yields -1.
        /// </summary>
        private int NPSyncItemTypeToEMClientSyncStatus(int itemStatus)
        {
            switch (itemStatus)
            {
                case NPSynchronizationMessageType.ItemAdded:
                    {
                        return (int)EMClientSyncLogStatus.EMClientSyncSyncLogStatus_Success;
                    }
                case NPSynchronizationMessageType.ItemUpdated:
                    {
                        return (int)EMClientSyncLogStatus.EMClientSyncSyncLogStatus_SkippedUpdate;
                    }
                case NPSynchronizationMessageType.ItemDeleted:
                    {
                        return (int)EMClientSyncLogStatus.EMClientSyncSyncLogStatus_SkippedDelete;
                    }
                case NPSynchronizationMessageType.InformFailure:
                    {
                        return (int)EMClientSyncLogStatus.EMClientSyncSyncLogStatus_Error;
                    }
                case NPSynchronizationMessageType.InformSkipped:
                    {
                        return (int)EMClientSyncLogStatus.EMClientSyncSyncLogStatus_Skipped;
                    }
            }
            return -1;
        }

#region REGISTRATION
        /// <summary>
        /// Runs during COM registration. It opens the client-sync key under HKEY_LOCAL_MACHINE for
        /// writing, creating the key if it is missing, then creates a subkey named by this class's
        /// CLSID and stores the display name in it.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterCOM(Type t)
        {
            //// Open SubKey
            RegistryKey regKey;
            regKey = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_NP_CLIENT_SYNC, /* writable */ true);
            if(null == regKey)
            {
                regKey = Registry.LocalMachine.CreateSubKey(Constants.REGKEY_NP_CLIENT_SYNC);
            }

            //// Create CLSID entry
            regKey = regKey.CreateSubKey("{944422BE-074F-46f9-AB9A-B8B8512FBFA1}");
			regKey.SetValue("Name", Constants.SYNC_NAME);
        }
        /// <summary>
        /// Removes the CLSID subkey and everything beneath it, leaving the parent client-sync key
        /// in place. Nothing happens when the parent key does not exist.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterCOM(Type t)
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_NP_CLIENT_SYNC, /* writable */ true);
            if(null != regKey)
            {
                regKey.DeleteSubKeyTree("{944422BE-074F-46f9-AB9A-B8B8512FBFA1}");
            }
        }
#endregion
    }
}
