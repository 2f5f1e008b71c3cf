/*
 * Coordinates photo and video synchronization between the application's data store and connected
 * phones, and turns synchronization-manager events into status-bar, dialog and property-change
 * updates on the UI thread. Init has to run first: it captures the dispatcher of the calling
 * thread, builds the connection-based data store and sets up three managers (Lifeblog, MDS and
 * file transfer), each with its own event handler. Every public operation calls CheckInit, which
 * blocks until Init has finished. The handlers move each event onto the UI thread and then, for
 * all but a few event types, pass it to CommonSyncEventHandler. That handler drives
 * IsSynchronizing, IsTranscoding, data-layer batching and the end-of-sync reporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Text;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Every sync-set operation gets its manager from NPSyncManagerFactory by device or transfer
    /// type. The three fields below only hold the managers whose events this controller subscribes
    /// to.
    /// </summary>
    public class NPSyncController : INotifyPropertyChanged, IDisposable
    {
        // variables
        public const string PROPERTY_CHANGED_TOPHONEITEMS = "ToPhoneItems";
        /// <summary>
        /// Property names passed to OnPropertyChanced; they must match the public property names so
        /// that bindings refresh.
        /// </summary>
        public const string PROPERTY_CHANGED_SYNCHRONIZING = "IsSynchronizing";
        public const string PROPERTY_CHANGED_TRANSCODING = "IsTranscoding";

        /// <summary>
        /// Data store built in Init from the connection info. It is the store whose Image and Video
        /// paths ConfigureDSPaths configures.
        /// </summary>
        private IMDataStore _datastore;
        /// <summary>
        /// Dispatcher of the thread that called Init. All event handlers and OnPropertyChanced
        /// compare against it and marshal to it, so Init must be called on the UI thread.
        /// </summary>
        private Dispatcher _uiDispatcher;
        private INPSynchronizationManager _syncMgr2X;
        private INPSynchronizationManager _syncMgrMDS;
        private INPSynchronizationManager _syncMgrFileTR;
        /// <summary>
        /// Backing flags for IsSynchronizing and IsTranscoding. They are only written through the
        /// property setters, so each real change raises PropertyChanged.
        /// </summary>
        private bool _synchronizing;
        private bool _isTranscoding;
        /// <summary>
        /// Manual-reset event: once Init sets it, it stays signalled, and every current and later
        /// CheckInit caller passes without blocking.
        /// </summary>
        private ManualResetEvent _waitInitEvent = new ManualResetEvent(false);
        /// <summary>
        /// Volatile, so a thread calling CheckInit sees the write made by Init on another thread
        /// without a lock.
        /// </summary>
        private volatile bool _initialized = false;
        /// <summary>
        /// Set by CloseStatusBar and cleared only by Synchronize. While set, ReportProgress ignores
        /// progress events, so late progress after a cancel or completion cannot reopen the bar.
        /// </summary>
        private bool _StatusBarClosed = false; // in order no to clear the status bar if status bar is closed by other events

        // delegates
        public delegate void OnPropertyChangedDelegate( string property );
        /// <summary>
        /// Raised by Synchronize before any work is done. A sync runs only if there is a subscriber
        /// and the delegate returns true; with several subscribers, the return value of the last
        /// one invoked decides.
        /// </summary>
        public delegate bool SynchronizationStartingDelegate( INPSyncDevice dev );
        /// <summary>
        /// Used only to marshal handler bodies onto the UI dispatcher, and to queue ReportProgress
        /// calls with their arguments.
        /// </summary>
        delegate void NoParamDelegate();
        delegate void ProgressDelegate( IMItem evntItem, string msg );

        // events 
        public event SynchronizationStartingDelegate SynchronizationStarting;
        /// <summary>
        /// Raised on the UI thread only; OnPropertyChanced posts to the dispatcher when called from
        /// another thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // properties
        #region IsSynchronizing
        [XmlIgnore]
        public bool IsSynchronizing
        {
            get
            {
                // Reflects the latest StatusChanged event, and is reset when a sync finishes or
                // commits.
                return _synchronizing;
            }

            // Private, so only manager events can change the flag. The equality check keeps
            // repeated status events from raising duplicate notifications.
            private set
            {
                if ( _synchronizing != value )
                {
                    _synchronizing = value;
                    OnPropertyChanced( PROPERTY_CHANGED_SYNCHRONIZING );
                }
            }
        }
        #endregion


        #region IsTranscoding
        public bool IsTranscoding
        {
            // True between a TranscodingStarted event and the matching aborted, error or finished
            // event.
            get
            {
                return _isTranscoding;
            }
            // Publicly settable. It notifies only when the value actually changes.
            set
            {
                if ( _isTranscoding != value )
                {
                    _isTranscoding = value;
                    OnPropertyChanced( PROPERTY_CHANGED_TRANSCODING );
                }
            }
        }
        #endregion

        // functions
        public NPSyncController()
        {     
        }

        /// <summary>
        /// Must complete before any other member is used: the public methods block in CheckInit
        /// until this method's finally block runs. If a manager fails to initialise, the finally
        /// block still marks the controller initialised and releases waiters, so later fields may
        /// stay null and the exception reaches the caller.
        /// </summary>
        public void Init( IMDataStore ds, NPCOMUtilityObjectsLib.INPConnectionInfo ci )
        {
            try
            {
                // Captured here, so the thread calling Init becomes the target of all later
                // marshalling.
                _uiDispatcher = Dispatcher.CurrentDispatcher;

                using ( var timer = new NPPerformanceTimer( "2x sync manager init." ) )
                {
                    // The Lifeblog manager is first initialised with the store passed in. It is
                    // re-initialised below with the connection-based store, once that store
                    // exists.
                    _syncMgr2X = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr( ENPTransferType.Lifeblog );
                    _syncMgr2X.Init( ds );
                }
                // Every manager initialised after this point works against this store rather than
                // the one passed in.
                _datastore = MDataStoreUtils.CreateDS( ci, ds, true );
                _syncMgr2X.Init( _datastore );
                _syncMgr2X.SynchronizationEvent += new NPSynchronizationDelegate( _syncMgr2X_SynchronizationEvent );

                using (var timer = new NPPerformanceTimer("MDS sync manager init."))
                {
                    _syncMgrMDS = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(ENPTransferType.MDS);
                    _syncMgrMDS.Init(_datastore);
                    _syncMgrMDS.SynchronizationEvent += new NPSynchronizationDelegate(_syncMgrMDS_SynchronizationEvent);
                }

                using ( var timer = new NPPerformanceTimer( "FileTransfer sync manager init." ) )
                {
                    _syncMgrFileTR = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr( ENPTransferType.File );
                    _syncMgrFileTR.Init(_datastore);
                    _syncMgrFileTR.SynchronizationEvent += new NPSynchronizationDelegate( _syncMgrFileTR_SynchronizationEvent );
                }
            }
            finally
            {
                // These steps run even on failure, so threads waiting in CheckInit are never left
                // blocked. The device controller is created only after initialization.
                _initialized = true;
                _waitInitEvent.Set();
                NPDeviceController.CreateInstance();
            }
        }

        /// <summary>
        /// Cancels the Lifeblog and MDS managers. The file-transfer manager is not cancelled here.
        /// </summary>
        public void CancelSync()
        {
            CheckInit();
            try
            {
                // Null checks matter because a failed Init still marks the controller initialised
                // and can leave managers unset.
                if (_syncMgr2X != null)
                {
                    _syncMgr2X.CancelSync();
                }
                if (_syncMgrMDS != null)
                {
                    _syncMgrMDS.CancelSync();
                }
            }
            catch ( Exception ex )
            {
                // A failed cancel is only logged. The finally block still closes the status bar
                // and restores the selection status, so the UI always leaves progress mode.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly( ex );
            }
            finally
            {
                CloseStatusBar();
                NPUIGlobals.MainWindow.ShowSelectionStatus();
            }
        }

        /// <summary>
        /// Flow: a SynchronizationStarting subscriber approves, settings load, data-store paths are
        /// checked, then a two-way sync starts. If ConfigureDSPaths returns false (the user
        /// declined after a path error), nothing starts and the status-bar flag stays as it was.
        /// </summary>
        public void Synchronize( INPSyncDevice dev )
        {
            CheckInit();
            if ( SynchronizationStarting != null && SynchronizationStarting( dev ) )
            {
                INPSynchronizationManager newSynMan = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(dev);
                dev.LoadDeviceSettings();
                if (!ConfigureDSPaths())
                {
                    return;
                }

                // Re-enables progress reporting, which the last CloseStatusBar disabled, just
                // before the sync that will produce new progress events.
                _StatusBarClosed = false;
                newSynMan.Synchronize( dev, ENPSynchronizationDirection.Both, null );
            }
        }
        /// <summary>
        /// Looks up the data-store items for the GUIDs, records the GUIDs in the device's sync set,
        /// and then asks the type's manager to add the items. Settings are loaded before the sync
        /// set is changed so the additions apply to the device's current settings.
        /// </summary>
        public void AddItemsToSyncSet( INPSyncDevice dev, List<string> guids )
        {
            CheckInit();
            INPSynchronizationManager newSynMan = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(dev.TransferType);
            // Builds a query of the form "Item.GUID IN " followed by the list text that
            // GetGuidsForQuery produces from the GUIDs.
            string strQuery = "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery( guids );
            IMEnum items = MDataStoreUtils.DataStore.Get( "Item", strQuery, "" );

            dev.LoadDeviceSettings();
            dev.SyncSet.AddRange( guids );
            newSynMan.AddItems(dev, items);
        }

        /// <summary>
        /// Same as the GUID overload, but starts from already-fetched items. Here the manager adds
        /// the items first, and then each item's GUID is recorded in the sync set.
        /// </summary>
        public void AddItemsToSyncSet( INPSyncDevice dev, IMEnum items )
        {
            CheckInit();
            INPSynchronizationManager syncMan = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(dev.TransferType);
            dev.LoadDeviceSettings();
            syncMan.AddItems(dev, items);
            foreach ( IMItem item in items )
            {
                dev.SyncSet.Add( item.GUID );
            }
        }

        /// <summary>
        /// Removes the items from the device through its manager, then drops each GUID from the
        /// local sync set. GUIDs not present in the set are skipped.
        /// </summary>
        public void RemoveItemsFromSyncSet( INPSyncDevice dev, List<string> guids )
        {
            CheckInit();
            INPSynchronizationManager syncMan = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(dev.TransferType);
            string strQuery = "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery( guids );
            IMEnum items = MDataStoreUtils.DataStore.Get( "Item*", strQuery, "" );

            syncMan.RemoveItems(dev, items);
            foreach ( string guid in guids )
            {
                if ( dev.SyncSet.Contains( guid ) )
                {
                    dev.SyncSet.Remove( guid );
                }
            }
        }

        /// <summary>
        /// Delegates to the manager for the device's transfer type, waiting first for
        /// initialization.
        /// </summary>
        public bool IsDeviceSynchronizing( INPSyncDevice device )
        {
            CheckInit();
            INPSynchronizationManager syncMan = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(device.TransferType);
            return syncMan.IsDeviceSynchronizing(device);
        }

        /// <summary>
        /// Returns the items linked to the device's transfer item, filtered by viewFilter. Returns
        /// null, not an empty collection, when the device has no transfer item.
        /// </summary>
        public ObservableCollection<NPObject> GetSyncSetItems( INPSyncDevice dev, ENPViewTypeFilter viewFilter )
        {
            CheckInit();
            ObservableCollection<NPObject> npObjs = null;
            IMItem item = GetTransferItem( dev );
            if ( item != null )
            {
                // The transfer item's GUID is quoted inside the query, so only items linked from
                // that one SyncTransfer record are returned.
                string strQuery = "links from SyncTransfer as toPhone where toPhone.GUID=\"" + item.GUID + "\"";
                npObjs = NPUIGlobals.ContentController.GetNPObjects( "Item", strQuery, "", viewFilter,MDataStoreUtils.DataStore );
            }
            return npObjs;
        }

        /// <summary>
        /// Loads the whole unfiltered sync set and scans it linearly for an exact GUID match. A
        /// device without a transfer item gives false.
        /// </summary>
        public bool IsItemInSyncSet( INPSyncDevice device, string itemGuid )
        {
            CheckInit();
            ObservableCollection<NPObject> npObjs = GetSyncSetItems( device, ENPViewTypeFilter.None );
            if ( npObjs != null )
            {
                foreach ( NPObject npObj in npObjs )
                {
                    if ( itemGuid == npObj.GUID )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the manager for the device's transfer type; GetSyncSetItems relies on this to find
        /// the link source.
        /// </summary>
        public IMItem GetTransferItem( INPSyncDevice device )
        {
            CheckInit();

            INPSynchronizationManager syncMgr = NPSyncManagerFactory.SyncMgrFactory.CreateSyncMgr(device.TransferType);
            return syncMgr.GetTransferItem( device );
        }

        /// <summary>
        /// Blocks the calling thread until Init has finished. Calling a public method on the Init
        /// thread before Init returns would wait forever.
        /// </summary>
        private void CheckInit()
        {
            if ( !_initialized )
            {
                NPLoggingHelper.WriteLogEntry( NPLoggingHelper.ENPLoggingLevel.ELogLevelInfoMax, "SyncController is waiting for initialization to complete!" );
                // Returns at once once the event has been set, and stays non-blocking for every
                // later call.
                _waitInitEvent.WaitOne();
            }
        }

        /// <summary>
        /// Returns true when the Image and Video paths of the data store configure without error.
        /// On failure it shows a Yes/No warning and returns true only if the user answers Yes, so
        /// the sync can go on with the paths unconfigured.
        /// </summary>
        private bool ConfigureDSPaths()
        {
            if ( NPUtilities.ConfigureDSPaths( _datastore, new string[] { "Image", "Video" } ) == false )
            {
                string msg = NPResourceUtilities.GetUIString( "IDS_SYNC_CONFIGURATION_ERROR" );
                string title = NPResourceUtilities.GetUIString( "IDS_SYNC_CONFIGURATION_ERROR_TITLE" );
                // The resource text has two format slots: the My Pictures folder and the path that
                // NPUtilities reports for My Videos.
                msg = string.Format( msg, Environment.GetFolderPath( Environment.SpecialFolder.MyPictures ), NPUtilities.GetMyVideosPath() );
                return NPMessageBox.Show( NPUIGlobals.MainWindow, msg, title, MessageBoxButton.YesNo, ENPMessageBoxIcon.IconExclamation ) == MessageBoxResult.Yes;
            }

            return true;
        }

        /// <summary>
        /// Updates the shared status control from a progress event item. It is a no-op after
        /// CloseStatusBar until Synchronize resets the flag, and that also applies to transcoding
        /// progress.
        /// </summary>
        private void ReportProgress( IMItem eventItem, string message )
        {
            if ( _StatusBarClosed )
            {
                // in order no to clear the status bar if status bar is closed by other events
                return;
            }

            if ( eventItem != null )
            {
                try
                {

                    // The percent is read as an integer property of the event item; the item
                    // currently being processed is an optional second property.
                    int progress = MDataStoreUtils.GetIntProperty( eventItem, NPSyncLib.NPConstants.SYNC_EVENT_PARAMETER_PROGRESSPERCENT, NPSyncLib.NPConstants.NPSYNC_SCHEMA_INTERNALURI );
                    IMItem item = (IMItem)eventItem.Properties[NPSyncLib.NPConstants.SYNC_EVENT_PARAMETER_ITEM, NPSyncLib.NPConstants.NPSYNC_SCHEMA_INTERNALURI];

                    NPUIGlobals.StatusControl.Status = message;
                    NPUIGlobals.StatusControl.Type = NPStatusControl.ENPStatusControlType.Progress;
                    NPUIGlobals.StatusControl.Visibility = Visibility.Visible;
                    NPUIGlobals.StatusControl.ProgressPercent = progress;

                    // A null item leaves the previously shown CurrentItem unchanged, so a progress
                    // event without an item keeps the last file on display.
                    if ( item != null )
                    {
                        NPUIGlobals.StatusControl.CurrentItem = item;
                    }

                    // Marks this controller as the owner of the shared status control.
                    NPUIGlobals.StatusControl.Owner = this;
                }
                catch ( Exception e )
                {
                    // Display errors are logged and swallowed, so a bad progress event cannot
                    // break the manager's event delivery.
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly( new Exception( "Error in Synchronization progress reporting.", e ) );
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread when a sync finishes or commits. It closes the progress bar, shows
        /// a result based on the status in the event, and always raises ToPhoneItems, even when the
        /// event carries no result.
        /// </summary>
        private void SyncCompleted( IMItem eventItem )
        {
            CloseStatusBar();
            if ( eventItem != null && eventItem.Properties.KeyExists( NPSyncLib.NPConstants.SYNC_EVENT_PARAMETER_SYNCRESULT, NPSyncLib.NPConstants.NPSYNC_SCHEMA_INTERNALURI ) )
            {
                NPSynchronizationResult syncRes = (NPSyncLib.NPSynchronizationResult)eventItem.Properties[NPSyncLib.NPConstants.SYNC_EVENT_PARAMETER_SYNCRESULT, NPSyncLib.NPConstants.NPSYNC_SCHEMA_INTERNALURI];
                switch ( syncRes.status )
                {
                    case ENPSynchronizationStatus.Error:
                    // Both error statuses go to ReportError, which chooses between a
                    // connection-error message and a failed-items report.
                    case ENPSynchronizationStatus.ESyncDone_FailedToSync:
                        ReportError( syncRes );
                        break;
                    case ENPSynchronizationStatus.AbortedByPC:
                    case ENPSynchronizationStatus.AbortedByDevice:
                        {
                            string msg = NPResourceUtilities.GetUIString( "IDS_SYNCHRONIZATION_CANCELLED" );
                            NPUIGlobals.MainWindow.ShowInformationNote( msg );
                            break;
                        }
                    
                    case ENPSynchronizationStatus.Completed:
                        {
                            // A sync counts as clean only when nothing failed or was ignored in
                            // either direction. Clean syncs get a short note; anything else opens
                            // the summary dialog listing every category.
                            if ( syncRes.FailedToMC.Count <= 0 
                                && syncRes.FailedToPC.Count <= 0 
                                && syncRes.IgnoredFromMC.Count <= 0
                                && syncRes.IgnoredFromPC.Count <= 0 )
                            {
                                string syncSuccessNote = GetSyncSuccessNote( syncRes );
                                NPUIGlobals.MainWindow.ShowInformationNote( syncSuccessNote );
                            }
                            else
                            {
                                string syncReport = GetFileReport( syncRes );
                                NPImportSummaryDialog nis = new NPImportSummaryDialog();
                                nis.PopulateItemsFromString( syncReport );
                                nis.Title = NPResourceUtilities.GetUIString("IDS_SYNC_MSG_REPORT_DLG_TITLE");
                                nis.ShowDialog();
                            }

                            //  Select latest album in album view
                            if (syncRes.AddedToPC.Count > 0)
                            {
                                // Example: with 3 items added to the PC, the view selects the
                                // latest album. Items added only to the phone do not change the
                                // selection.
                                NPUIGlobals.CurrentView.SelectLatestAlbum();
                            }

                            //  Refresh the pics if updated or added 
                            if (syncRes.AddedToPC.Count + syncRes.UpdatedToPC.Count > 0)
                            {
                                // Runs whenever something was added or updated on the PC; with 2
                                // added and 1 updated the sum is 3. The title refresh runs on a
                                // new thread so the UI thread is not blocked.
                                ThreadStart threadStartDelegate = new ThreadStart(DataStoreChecker.UpdateMessageTitles);
                                Thread thread = new Thread(threadStartDelegate);
                                thread.Start();
                            }
                            break;
                        }
                    case ENPSynchronizationStatus.DeviceIsBusy:
                        {
                            string msg = NPResourceUtilities.GetUIString( "IDS_SYNCHRONIZATION_BUSY" );
                            NPMessageBox.Show( NPUIGlobals.MainWindow, msg );
                            break;
                        }
                }
            }

            // Raised after every completion so views bound to the to-phone items reload.
            OnPropertyChanced( PROPERTY_CHANGED_TOPHONEITEMS );
        }

        /// <summary>
        /// Builds the success note line by line, skipping null or empty categories. Example: 2
        /// added to the phone and 1 removed from the PC produce the header text, then a line with
        /// 2, then a line with 1.
        /// </summary>
        string GetSyncSuccessNote( NPSynchronizationResult syncRes )
        {
            string syncSuccessNote = "";

            if ( syncRes.AddedToMC != null && syncRes.AddedToMC.Count > 0 )
            {
                syncSuccessNote += "\n" + string.Format( NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_COMPLETE_ADDED_TO_PHONE" ), syncRes.AddedToMC.Count );
            }
            if ( syncRes.AddedToPC != null && syncRes.AddedToPC.Count > 0 )
            {
                syncSuccessNote += "\n" + string.Format( NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_COMPLETE_ADDED_TO_PC" ), syncRes.AddedToPC.Count );
            }
            if ( syncRes.UpdatedToPC != null && syncRes.UpdatedToPC.Count > 0 )
            {
                syncSuccessNote += "\n" + string.Format( NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_ITEMS_UPDATED_PC" ), syncRes.UpdatedToPC.Count );
            }
            if ( syncRes.UpdatedToMC != null && syncRes.UpdatedToMC.Count > 0 )
            {
                syncSuccessNote += "\n" + string.Format( NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_ITEMS_UPDATED_MC" ), syncRes.UpdatedToMC.Count );
            }
            if ( syncRes.DeletedFromPC != null && syncRes.DeletedFromPC.Count > 0 )
            {
                syncSuccessNote += "\n" + string.Format( NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_ITEMS_REMOVED_PC" ), syncRes.DeletedFromPC.Count );
            }
            if ( syncRes.DeletedFromMC != null && syncRes.DeletedFromMC.Count > 0 )
            {
                syncSuccessNote += "\n" + string.Format( NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_ITEMS_REMOVED_MC" ), syncRes.DeletedFromMC.Count );
            }
            // No counted category produced a line, so the note is replaced by the single "no
            // items" text.
            if ( syncSuccessNote.Length <= 0 )
            {
                syncSuccessNote = NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_COMPLETE_NO_ITEMS" );
            }
            else
            {
                // Each line was added with a leading newline, so placing the header first puts
                // every count on its own line below it.
                syncSuccessNote = NPResourceUtilities.GetUIString( "IDS_SYNC_MSG_COMPLETE_TEXT" ) + syncSuccessNote;
            }
            return syncSuccessNote;
        }

        /// <summary>
        /// Adds one titled file list to the report, skipping null or empty sets. A newline is
        /// written only between sections, so the report never starts with a blank line.
        /// </summary>
        static void AppendReport( ref StringBuilder message, IMEnum items, string strTitleID )
        {
            if ( items != null && items.Count > 0 )
            {
                if ( message.Length > 0 )
                {
                    message.Append( "\n" );
                }
                message.Append( ApplicationUtilities.GetFileReport( items, NPResourceUtilities.GetUIString( strTitleID ) ) );
            }
        }

        /// <summary>
        /// Collects up to ten titled file lists in a fixed order: added, updated, deleted, ignored,
        /// then failed. Empty categories leave no trace, so a result with nothing in any list gives
        /// an empty string.
        /// </summary>
        string GetFileReport( NPSyncLib.NPSynchronizationResult syncRes )
        {
            StringBuilder message = new StringBuilder();
            AppendReport( ref message, syncRes.AddedToPC, "IDS_SYNC_MSG_COMPLETE_ADDED_TO_PC" );
            AppendReport( ref message, syncRes.AddedToMC, "IDS_SYNC_MSG_COMPLETE_ADDED_TO_PHONE" );
            AppendReport( ref message, syncRes.UpdatedToPC, "IDS_SYNC_MSG_ITEMS_UPDATED_PC" );
            AppendReport( ref message, syncRes.UpdatedToMC, "IDS_SYNC_MSG_ITEMS_UPDATED_MC" );
            AppendReport( ref message, syncRes.DeletedFromPC, "IDS_SYNC_MSG_ITEMS_REMOVED_PC" );
            AppendReport( ref message, syncRes.DeletedFromMC, "IDS_SYNC_MSG_ITEMS_REMOVED_MC" );
            AppendReport( ref message, syncRes.IgnoredFromPC, "IDS_SYNC_MSG_ITEMS_IGNORED_PC" );
            AppendReport( ref message, syncRes.IgnoredFromMC, "IDS_SYNC_MSG_ITEMS_IGNORED_MC" );
            AppendReport( ref message, syncRes.FailedToPC, "IDS_SYNC_MSG_ITEMS_FAILED_MC" );
            AppendReport( ref message, syncRes.FailedToMC, "IDS_SYNC_MSG_ITEMS_FAILED_PC" );
            return message.ToString();
        }
        /// <summary>
        /// A fixed set of connection-level error codes, together with memory, connection-loss,
        /// timeout and folder-exists codes, gets a message box followed by a log-only report. Every
        /// other code opens the failed-items dialog and is also logged.
        /// </summary>
        void ReportError( NPSynchronizationResult syncRes )
        {
            switch (syncRes.latestSyncErrorCode)
            {
                /* Connection API error handling. Connection API depracated. */
                case (int)ENPMPlatformSynchronizationErrors.CONAPI_ERROR:
                case (int)ENPMPlatformSynchronizationErrors.CONAPI_FUNC_NOT_FOUND:
                case (int)ENPMPlatformSynchronizationErrors.CONAPI_NOT_INITIALIZED:
                case (int)ENPMPlatformSynchronizationErrors.CONAPI_ALLOCATE_FAILED:
                case (int)ENPMPlatformSynchronizationErrors.DEVICE_OUT_OF_MEMORY:
                case (int)ENPMPlatformSynchronizationErrors.CONNECTION_LOST:
                case (int)ENPMPlatformSynchronizationErrors.TIMEOUT:
                case (int)ENPMPlatformSynchronizationErrors.FOLDER_ALREADY_EXISTS:
                    ReportCONAPIError(syncRes);
                    break;
                default:
                    ReportFailedObjects( syncRes, true );
                    break;
            }
        }

        void ReportCONAPIError( NPSynchronizationResult res )
        {
            string msg = "";
            string caption = NPResourceUtilities.GetUIString( "IDS_ERROR" );

            // Cast to uint so that the constant, which has its high bit set, can be compared with
            // the signed code it was stored as.
            uint errCode = (uint)res.latestConnAPIErrorCode;

            // This single code selects the out-of-memory text. Any other code shows the generic
            // failure message.
            if ( errCode == 0x80300001 )
            {
                msg = NPResourceUtilities.GetUIString( "IDS_SYNC_ERR_OUT_OF_MEMORY" );
            }
            else
            {
                msg = NPResourceUtilities.GetUIString( "msg_sync_err_failed" );
            }
            NPMessageBox.Show( NPUIGlobals.MainWindow, msg, caption, ENPMessageBoxIcon.IconAlert );

            // The message box has already told the user, so the failed-items report goes only to
            // the event log, without a second dialog.
            ReportFailedObjects( res, false );
        }

        /// <summary>
        /// The dialog shows the failure header and file lists. The event-log copy adds the last
        /// connection and SyncML error codes and messages, each code in decimal and hex; for
        /// example a code of 255 is written as "255 ( 0xFF )".
        /// </summary>
        void ReportFailedObjects( NPSyncLib.NPSynchronizationResult res, bool showDialogBox )
        {
            string report = NPResourceUtilities.GetUIString( "msg_sync_err_failed" ) + "\n\n";
            string caption = NPResourceUtilities.GetUIString( "IDS_ERROR" );
            report = report + GetFileReport( res );
            if ( showDialogBox )
            {
                NPImportSummaryDialog nis = new NPImportSummaryDialog();
                nis.PopulateItemsFromString( report );
                nis.Title = caption;
                nis.ShowDialog();
            }
            // These lines are appended only after the dialog has been shown, so the user never
            // sees the raw codes.
            report += "\n\nConnAPIError: " + res.latestConnAPIErrorCode + " ( 0x" + res.latestConnAPIErrorCode.ToString( "X" ) + " )";
            report += "\nConnAPIErrorMsg: " + res.latestConAPIErrorMsg;
            report += "\nSyncMLError: " + res.latestSyncErrorCode + " ( 0x" + res.latestSyncErrorCode.ToString( "X" ) + " )";
            report += "\nSyncMLErrorDesc: " + res.latestSyncErrorMsg;
            // Write to error log
            NPEventLogger log = new NPEventLogger( NPResourceUtilities.GetUIString( "IDS_APPLICATION_NAME" ) );
            log.Message = report;
            log.WriteLogEntry();
        }

        /// <summary>
        /// Hides and clears the shared status control, gives focus back to the main window, and
        /// blocks further ReportProgress updates until the next Synchronize.
        /// </summary>
        void CloseStatusBar()
        {
            NPUIGlobals.StatusControl.Visibility = Visibility.Collapsed;
            NPUIGlobals.StatusControl.Clear();
            NPUIGlobals.MainWindow.Focus();
            _StatusBarClosed = true;
        }

        // synchronize event handlers
        object Handle2xSyncEvent( ENPSynchronizationEventType type, IMItem npEventItem )
        {
            // Messages are gathered across all ignored items so the user gets a single message
            // box, not one per item.
            string ignoredFiles = "";
            string failedFiles = "";
            NPLoggingHelper.WriteLogEntry( NPLoggingHelper.ENPLoggingLevel.ELogLevelInfo, "NPSyncController Mgr2X event: {0}", type );
            switch ( type )
            {
                case ENPSynchronizationEventType.ItemsAdd_ItemsIgnored:
                    {
                        // The event carries the ignored items. Only items with an ignore reason
                        // are reported, and the unknown reason adds nothing.
                        IMEnum items = (IMEnum)npEventItem.Properties[NPConstants.SYNC_EVENT_PARAMETER_ITEMS, NPConstants.NPSYNC_SCHEMA_INTERNALURI];
                        foreach ( IMItem item in items )
                        {
                            if ( item.Properties.KeyExists( NPConstants.SYNC_EVENT_PARAMETER_IGNOREREASON, NPConstants.NPSYNC_SCHEMA_INTERNALURI ) )
                            {
                                // The event item may lack its URI, so the full item is loaded with
                                // Item.URI to get a file path.
                                IMItem fullItem = NPUIGlobals.ContentController.Populate( item, "Item.URI", ENPDataStorePopulateFlags.None, MDataStoreUtils.DataStore );
                                ENPSynchronizationItemIgnoreReasons reason = (ENPSynchronizationItemIgnoreReasons)MDataStoreUtils.GetIntProperty( item, NPConstants.SYNC_EVENT_PARAMETER_IGNOREREASON, NPConstants.NPSYNC_SCHEMA_INTERNALURI );
                                switch ( reason )
                                {
                                    case ENPSynchronizationItemIgnoreReasons.unknown:
                                        break;
                                    case ENPSynchronizationItemIgnoreReasons.file_missing:
                                        {
                                            string strfileName = MDataStoreUtils.GetStringProperty( fullItem, "URI", NPConstants.NPSYNC_SCHEMA_LOCAL );
                                            if ( strfileName != null )
                                            {
                                                FileInfo fileinfo = new FileInfo( strfileName );
                                                if ( failedFiles.Length > 0 )
                                                {
                                                    failedFiles += "\n";
                                                }
                                                failedFiles += NPResourceUtilities.GetUIString( "IDS_CT_ERROR_FILE_NOT_FOUND" );
                                                // The replacements act on the whole accumulated
                                                // text, but earlier lines already had their
                                                // placeholders filled. Example: for a path of
                                                // C:\Pics\a.jpg, only the new line gets "a.jpg" as
                                                // the file and "C:\Pics" as the folder.
                                                failedFiles = failedFiles.Replace( "<file>", fileinfo.Name );
                                                failedFiles = failedFiles.Replace( "<folder>", fileinfo.DirectoryName );
                                            }
                                        }
                                        break;
                                    case ENPSynchronizationItemIgnoreReasons.item_already_in_syncset:
                                        {
                                            string strfileName = (string)fullItem.Properties["URI", NPConstants.NPSYNC_SCHEMA_LOCAL];
                                            if ( strfileName != null )
                                            {
                                                FileInfo fileinfo = new FileInfo( strfileName );
                                                // Already-present files are listed by file name
                                                // only, each on its own line under a header added
                                                // later.
                                                ignoredFiles += "\n" + fileinfo.Name;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        if ( items.Count > 0 )
                        {
                            string completeMsg = null;
                            if ( ignoredFiles.Length > 0 )
                            {
                                completeMsg = NPResourceUtilities.GetUIString( "IDS_FILE_EXISTS_ALREADY_IN_ALBUM" );
                                completeMsg += ignoredFiles;
                            }
                            if ( failedFiles.Length > 0 )
                            {
                                // When both kinds exist, the already-in-album block comes first
                                // and a blank line separates it from the missing-file lines.
                                completeMsg = completeMsg != null ? completeMsg + "\n\n" + failedFiles : failedFiles;
                            }

                            if ( completeMsg != null )
                            {
                                // The cursor is forced to an arrow while the modal box is open, so
                                // any busy cursor set by the sync does not hide the fact that
                                // input is expected.
                                using ( new NPOverrideCursor( Cursors.Arrow ) )
                                {
                                    string title = NPResourceUtilities.GetUIString( "IDS_MSG_LBUI_ERROR_TITLE" );
                                    NPMessageBox.Show( NPUIGlobals.MainWindow, completeMsg, title, ENPMessageBoxIcon.IconAlert );
                                }
                            }
                        }
                        // The ignored-items event counts as handled even when nothing was shown.
                        // Every other event type falls through to the common handler.
                        return true;
                    }
                default:
                    return CommonSyncEventHandler( type, npEventItem );
            }
        }
        private object _syncMgr2X_SynchronizationEvent( ENPSynchronizationEventType type, IMItem npEventItem )
        {
            // Defaults to false, so if the handler throws during marshalling, the exception is
            // logged and the manager receives false.
            object syncEventResult = false;
            if ( _uiDispatcher.CheckAccess() == false )
            {
                // Synchronous Invoke at Send priority: the manager's thread waits for the UI
                // thread to handle the event, and the result comes back through the captured
                // variable.
                _uiDispatcher.Invoke( DispatcherPriority.Send, (NoParamDelegate)delegate
                {
                    try
                    {
                        syncEventResult = Handle2xSyncEvent( type, npEventItem );
                    }
                    catch ( Exception ex )
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly( ex );
                    }
                } );
            }
            else
            {
                // Already on the UI thread, so the handler runs directly and its exceptions are
                // not caught here.
                syncEventResult = Handle2xSyncEvent( type, npEventItem );
            }
            return syncEventResult;
        }

        /// <summary>
        /// Unlike the other handlers, this one re-invokes itself on the UI thread at Normal
        /// priority and returns that call's result. Exceptions are not caught.
        /// </summary>
        object _syncMgrMDS_SynchronizationEvent( ENPSynchronizationEventType type, IMItem npEventItem )
        {
            if ( _uiDispatcher.CheckAccess() == false )
            {
                return _uiDispatcher.Invoke( DispatcherPriority.Normal, new NPSynchronizationDelegate( this._syncMgrMDS_SynchronizationEvent ), type, npEventItem );
            }

            IMEnum items = null;
            NPLoggingHelper.WriteLogEntry( NPLoggingHelper.ENPLoggingLevel.ELogLevelInfo, "NPSyncController MgrMDS: {0}", type );
            switch ( type )
            {
                case ENPSynchronizationEventType.ItemsAdd_ItemsIgnored:
                    {
                        items = (IMEnum)npEventItem.Properties[NPConstants.SYNC_EVENT_PARAMETER_ITEMS, NPConstants.NPSYNC_SCHEMA_INTERNALURI];
                        // The message always starts with the already-in-album header but is shown
                        // only when the event lists at least one item.
                        string completeMsg = NPResourceUtilities.GetUIString("IDS_FILE_EXISTS_ALREADY_IN_ALBUM");
                        foreach (IMItem item in items)
                        {
                            IMItem fullItem = NPUIGlobals.ContentController.Populate(item.GUID, "Item.URI", ENPDataStorePopulateFlags.None, MDataStoreUtils.DataStore);
                            string URI = (string)fullItem.Properties["URI", NPConstants.NPSYNC_SCHEMA_LOCAL];
                            // Items whose full record has no URI fall back to their external title
                            // property. Items with neither are left out of the list.
                            if (URI != null && URI.Length > 0)
                            {
                                FileInfo fileinfo = new FileInfo(URI);
                                completeMsg += "\n" + fileinfo.Name;
                            }
                            else if (item.Properties.KeyExists(NPSyncLib.NPConstants.MDATASTORE_EXTERNAL_PROP_TITLE, NPConstants.NPSYNC_SCHEMA_LOCAL))
                            {
                                completeMsg += "\n" + (string)item.Properties[NPSyncLib.NPConstants.MDATASTORE_EXTERNAL_PROP_TITLE, NPConstants.NPSYNC_SCHEMA_LOCAL];
                            }
                        }
                        if (items.Count > 0)
                        {
                            NPUIGlobals.MainWindow.ShowInformationNote(completeMsg);
                        }
                        return true;
                    }
                default:
                    return CommonSyncEventHandler( type, npEventItem );
            }
        }
        /// <summary>
        /// Same marshalling pattern as the Lifeblog handler: synchronous at Send priority, with
        /// exceptions logged and false returned. It goes straight to the common handler and has no
        /// special cases.
        /// </summary>
        object _syncMgrFileTR_SynchronizationEvent( ENPSynchronizationEventType type, IMItem npEventItem )
        {
            object syncEventResult = false;
            if ( _uiDispatcher.CheckAccess() == false )
            {
                _uiDispatcher.Invoke( DispatcherPriority.Send, (NoParamDelegate)delegate
                {
                    try
                    {
                        syncEventResult = CommonSyncEventHandler( type, npEventItem );
                    }
                    catch ( Exception ex )
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly( ex );
                    }
                } );
            }
            else
            {
                syncEventResult = CommonSyncEventHandler( type, npEventItem );
            }
            return syncEventResult;
        }

        /// <summary>
        /// Shared handler for all three managers, always run on the UI thread. It returns true for
        /// handled events and null for DeviceContentChanged and for types it does not handle.
        /// </summary>
        object CommonSyncEventHandler( ENPSynchronizationEventType type, IMItem npEventItem )
        {
            string msg = "";
            switch ( type )
            {
                case ENPSynchronizationEventType.EDB_Transaction_Begin:
                    // Begins a data-layer batch. It is ended by the commit or finished event
                    // below, so data-store changes made during the sync are applied together.
                    NPUIGlobals.DataLayer.StartBatchOperation();
                    return true;

                case ENPSynchronizationEventType.EDB_Transaction_Commit:
                case ENPSynchronizationEventType.SynchronizationFinished:
                    try
                    {
                        // IsSynchronizing is reset in the finally block even if reporting throws.
                        // In that case the exception escapes and EndBatchOperation is skipped.
                        SyncCompleted( npEventItem );
                    }
                    finally
                    {
                        IsSynchronizing = false;
                    }

                    NPUIGlobals.DataLayer.EndBatchOperation();
                    return true;

                case ENPSynchronizationEventType.ESyncNotified_AlreadyExistingResults:
                    // Both values are read from the event and then not used; the event is only
                    // acknowledged.
                    INPSyncDevice dev1 = (INPSyncDevice)npEventItem.Properties[NPConstants.SYNC_EVENT_PARAMETER_DEVICE, NPConstants.NPSYNC_SCHEMA_INTERNALURI];
                    IMEnum transferedItems = (IMEnum)npEventItem.Properties[NPConstants.SYNC_EVENT_PARAMETER_ITEMS, NPConstants.NPSYNC_SCHEMA_INTERNALURI];                      
                    return true;

                case ENPSynchronizationEventType.DeviceContentChanged:
                    // Rebuilds the local sync set from the data store so it matches the device
                    // after an external change. If the device has no transfer item, the set is
                    // left untouched and no notification is raised.
                    INPSyncDevice dev = (INPSyncDevice)npEventItem.Properties[NPConstants.SYNC_EVENT_PARAMETER_DEVICE, NPConstants.NPSYNC_SCHEMA_INTERNALURI];                
                    ObservableCollection<NPObject> npObjs = GetSyncSetItems( dev, ENPViewTypeFilter.Timeline );
                    if ( npObjs != null )
                    {
                        dev.SyncSet.Clear();
                        foreach ( NPObject npObj in npObjs )
                        {
                            dev.SyncSet.Add( npObj.GUID );
                        }
                        OnPropertyChanced( PROPERTY_CHANGED_TOPHONEITEMS );
                    }
                    return null;

                case ENPSynchronizationEventType.StatusChanged:
                    // An event without a status leaves IsSynchronizing unchanged. Preparing and
                    // Synchronizing set it true; every other status, including completion and
                    // errors, clears it.
                    if ( npEventItem.Properties.KeyExists( NPConstants.SYNC_EVENT_PARAMETER_STATUS, NPConstants.NPSYNC_SCHEMA_INTERNALURI ) )
                    {
                        ENPSynchronizationStatus status = (ENPSynchronizationStatus)MDataStoreUtils.GetIntProperty( npEventItem, NPConstants.SYNC_EVENT_PARAMETER_STATUS, NPConstants.NPSYNC_SCHEMA_INTERNALURI );

                        switch ( status )
                        {
                            case ENPSynchronizationStatus.Preparing:
                            case ENPSynchronizationStatus.Synchronizing:
                                IsSynchronizing = true;
                                break;

                            default:
                                IsSynchronizing = false;
                                break;
                        }
                    }
                    return true;

                case ENPSynchronizationEventType.SynchronizationProgress:
                    INPSyncDevice dev2 = (INPSyncDevice)npEventItem.Properties[NPConstants.SYNC_EVENT_PARAMETER_DEVICE, NPConstants.NPSYNC_SCHEMA_INTERNALURI];
                    // The device name fills the resource's format slot; a missing device yields an
                    // empty name.
                    msg = string.Format( NPResourceUtilities.GetUIString( "IDS_SYNCHRONIZING_DEVICE" ), dev2 != null ? dev2.Name : "" );
                    // Posted with BeginInvoke instead of called directly, so the manager gets its
                    // reply without waiting for the status-bar redraw.
                    _uiDispatcher.BeginInvoke( DispatcherPriority.Normal, new ProgressDelegate( ReportProgress ), npEventItem, msg );
                    return true;

                case ENPSynchronizationEventType.ESyncCancelNotifyReply:
                    return true;

                case ENPSynchronizationEventType.EESKeyToPCHasChanged:
                    return true;

                case ENPSynchronizationEventType.UserInteractionNeeded:
                    {
                        // do not show a messagebox while doing restore (the dialog would mess up this process)
                        if ( !NPUIGlobals.IsBackupRestoreInProgress )
                        {
                            msg = NPResourceUtilities.GetUIString( "IDS_SYNCHRONIZE_USER_INTERACTION_NEEDED" );
                            NPMessageBox.Show( NPUIGlobals.MainWindow, msg );
                        }
                    }
                    return true;

                case ENPSynchronizationEventType.TranscodingAborted:
                    // Each terminal transcoding event clears IsTranscoding and closes the bar
                    // before telling the user. This also stops later progress updates until the
                    // next Synchronize.
                    IsTranscoding = false;
                    CloseStatusBar();
                    msg = NPResourceUtilities.GetUIString( "IDS_TRANSCODING_ABORTED" );
                    NPUIGlobals.MainWindow.ShowInformationNote( msg );
                    return true;

                case ENPSynchronizationEventType.TranscodingError:
                    IsTranscoding = false;
                    CloseStatusBar();
                    msg = NPResourceUtilities.GetUIString( "IDS_TRANSCODING_ERROR" );
                    NPMessageBox.Show( NPUIGlobals.MainWindow, msg );
                    return true;

                case ENPSynchronizationEventType.TranscodingFinished:
                    IsTranscoding = false;
                    CloseStatusBar();
                    msg = NPResourceUtilities.GetUIString( "IDS_TRANSCODING_FINISHED" );
                    NPUIGlobals.MainWindow.ShowInformationNote( msg );
                    return true;
                    
                case ENPSynchronizationEventType.TranscodingProgress:
                    msg = NPResourceUtilities.GetUIString( "IDS_TRANSCODING_PROGRESS" );
                    ReportProgress( npEventItem, msg );
                    return true;

                case ENPSynchronizationEventType.TranscodingStarted:
                    IsTranscoding = true;
                    // A placeholder event item with 0 percent and no current item, so the status
                    // bar opens at an empty bar. The current item shown does not change because
                    // the item is null.
                    IMItem fakeItem = new MItemClass();
                    fakeItem.Properties[NPSyncLib.NPConstants.SYNC_EVENT_PARAMETER_PROGRESSPERCENT, NPSyncLib.NPConstants.NPSYNC_SCHEMA_INTERNALURI] = 0;
                    fakeItem.Properties[NPSyncLib.NPConstants.SYNC_EVENT_PARAMETER_ITEM, NPSyncLib.NPConstants.NPSYNC_SCHEMA_INTERNALURI] = null;
                    msg = NPResourceUtilities.GetUIString( "IDS_TRANSCODING_PROGRESS" );
                    ReportProgress( fakeItem, msg );
                    return true;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Safe to call from any thread: off the UI thread it posts itself asynchronously and
        /// returns at once, so subscribers run later on the UI thread. It needs Init to have set
        /// the dispatcher.
        /// </summary>
        public void OnPropertyChanced( string property )
        {
            if ( _uiDispatcher.CheckAccess() == false )
            {
                _uiDispatcher.BeginInvoke( DispatcherPriority.Normal, new OnPropertyChangedDelegate( OnPropertyChanced ), property );
                return;
            }
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the three subscribed managers and the initialization event; managers obtained
        /// per call from the factory are not touched. Each manager is disposed, unsubscribed from
        /// this controller's handler and cleared, and null managers are skipped.
        /// </summary>
        public void Dispose()
        {
            _datastore = null;

            if ( _syncMgr2X != null )
            {
                _syncMgr2X.Dispose();
                _syncMgr2X.SynchronizationEvent -= new NPSynchronizationDelegate( _syncMgr2X_SynchronizationEvent );
                _syncMgr2X = null;
            }

            if (_syncMgrMDS != null)
            {
                _syncMgrMDS.Dispose();
                _syncMgrMDS.SynchronizationEvent -= new NPSynchronizationDelegate(_syncMgrMDS_SynchronizationEvent);
                _syncMgrMDS = null;
            }

            if ( _syncMgrFileTR != null )
            {
                _syncMgrFileTR.Dispose();
                _syncMgrFileTR.SynchronizationEvent -= new NPSynchronizationDelegate( _syncMgrFileTR_SynchronizationEvent );
                _syncMgrFileTR = null;
            }

            if ( _waitInitEvent != null )
            {
                // Closing the event and setting it to null means CheckInit must not be reached
                // after Dispose.
                _waitInitEvent.Close();
                _waitInitEvent = null;
            }
        }

        #endregion

    }
}
