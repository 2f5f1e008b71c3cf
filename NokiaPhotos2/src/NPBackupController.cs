/*
 * Runs a backup of the photo library through an LBBackupService and mirrors its progress in an
 * NPBackupDialog. Init builds the dialog, subscribes to its start and cancel events and to the
 * service's OnEvent, initialises the service with the shared data store and then shows the dialog
 * modally. The service reports drives, date ranges, sizes, counts, progress and outcomes through
 * backupService_OnEvent. That handler stores plain values in fields and pushes each change to the
 * dialog onto the dialog's dispatcher. The dialog calls back through StartBackup and CancelBackup
 * and reads SupportedDrives and InitDone. At the end a ShowReportDialog method builds a message
 * from the stored values, and flags keep most reports from appearing twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;

using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.ClassLibrary;
using LBEnumLib;
using Nokia.PCFramework.UI.Windows;
using LBBackupServiceLib;

using Nokia.NokiaPhotos.NPResources;


namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Holds the state of one backup run. Init creates a new dialog and service but does not clear
    /// the report flags, m_bCancelling or the per-index arrays, so these carry over if Init is
    /// called again on the same instance.
    /// </summary>
    public class NPBackupController
    {
        /// <summary>
        /// Parameterless delegate type used to cast the anonymous methods passed to
        /// Dispatcher.Invoke, because Invoke takes a Delegate and an anonymous method must first be
        /// converted to a concrete delegate type.
        /// </summary>
        public delegate void NoParamDelegate();

        // Repeated to prevent dependency with native code
        public const UInt16 FACILITY_HOOVERDB            = 0x0040;
        /// <summary>
        /// Each value is compared in ShowReportDialogFailure with the facility field taken from
        /// bits 16 to 28 of an HRESULT, so each must fit in 13 bits.
        /// </summary>
        public const UInt16 FACILITY_HOOVERTM            = 0x0080;
        public const UInt16 FACILITY_HOOVERFM            = 0x00C0;
        public const UInt16 FACILITY_HOOVER_INIT         = 0x0100;
        public const UInt16 FACILITY_HOOVER_IMPORT       = 0x0140;
        public const UInt16 FACILITY_HOOVER_RESIZE       = 0x0180;
        public const UInt16 FACILITY_HOOVER_SYNC         = 0x01C0; 
        public const UInt16 FACILITY_HOOVER_GENERAL      = 0x0200;
        public const UInt16 FACILITY_HOOVER_BACKUP       = 0x0240;
        public const UInt16 FACILITY_HOOVER_COMPRESSION  = 0x0280;

        /// <summary>
        /// Standard unspecified-failure HRESULT, passed when the service sends
        /// EventTypeBackupFailure without a code. Its facility bits are 0 (0x80004005 &gt;&gt; 16
        /// is 0x8000, and 0x8000 &amp; 0x1fff is 0), so it always yields the general error text.
        /// </summary>
        public const UInt32 E_FAIL = 0x80004005;

        /// <summary>
        /// Created in Init and set to null in Dispose. Every backup and progress event handled
        /// below comes from its OnEvent.
        /// </summary>
        LBBackupService                     backupService;
        /// <summary>
        /// Filled from the last EventTypeAvailableDrives event in the same order as DriveCombo's
        /// items, so a combo index is also an index into this list.
        /// </summary>
        private List<ILBBackupDrive>        supportedDrives = new List<ILBBackupDrive>();

        /// <summary>
        /// Modal dialog created in Init. Set to null after CloseNow once the backup completes, is
        /// cancelled, ends with verification errors or finds no items.
        /// </summary>
        private NPBackupDialog              dialog; 
        /// <summary>
        /// Each report flag is set the first time its message box is shown and blocks that box
        /// afterwards. The success report is also blocked once a cancelled or failure report has
        /// been shown.
        /// </summary>
        private bool                        m_bReportDialogCancelledShown;
        private bool                        m_bReportDialogSuccessShown;
        private bool                        m_bReportDialogFailureShown;
        /// <summary>
        /// Set when the user cancels and never cleared here. While it is true, progress events are
        /// ignored, so the cancelling title stays on screen.
        /// </summary>
        private bool                        m_bCancelling;
        /// <summary>
        /// Becomes true on EventTypeStartOperation, after the service's start-up information has
        /// arrived. The dialog reads it through InitDone.
        /// </summary>
        private bool                        m_bInitDone;

        public string                       DestinationRootPath = "";
        /// <summary>
        /// OLE Automation dates (days as a double) for the start and end of the backed-up range.
        /// They are converted with DateTime.FromOADate for the success message and stay 0 until
        /// their events arrive.
        /// </summary>
        private double                      m_dtBackupDateRangeStart;
        private double                      m_dtBackupDateRangeEnd;

        /// <summary>
        /// Per-index values sent by the service and indexed by the event's Index. dataSizes is read
        /// at m_eBackupType, so the size in the success report is the one sent with Index equal to
        /// the chosen backup type.
        /// </summary>
        private double[]                    dataSizes = new double[3];
        private int[]                       objectCount = new int[3];
        /// <summary>
        /// Marks which of the three indices have received an object count. The zero-count test at
        /// the end of backupService_OnEvent treats the data as incomplete until all three are true.
        /// </summary>
        private bool[]                      infoReturned = new bool[3];
        /// <summary>
        /// Disc count from EventTypeDiscCount. It stays -1 until that event arrives, and only the
        /// value 1 selects the singular media word.
        /// </summary>
        private int                         m_nDiskCount = -1;
        /// <summary>
        /// Starts as full backup and is overwritten with the dialog's choice in dialog_StartBackup.
        /// ShowReportDialogSuccess uses it to index dataSizes.
        /// </summary>
        private int                         m_eBackupType = (int)BackupTypes.FullBackup;
        /// <summary>
        /// UI string keys indexed by a progress event's DescriptionID. The array has eight entries,
        /// so only IDs 0 to 7 map to a key.
        /// </summary>
        private string[]                    resourceIDs = { "", "dia_backup_DescAdding", "dia_backup_DescFormatting", "dia_backup_DescBurning", "dia_backup_DescCaching", "dia_backup_DescVerifying", "dia_backup_DescClosing", "dia_backup_DescComplete" };
        /// <summary>
        /// Destination reported by EventTypeBackupPath. The success report shows it for any drive
        /// whose type is not DriveTypeOptical.
        /// </summary>
        private string                      m_strBackupPath = "";

        /// <summary>
        /// Does nothing; the dialog and service are created in Init.
        /// </summary>
        public NPBackupController()
        {
        }

        /// <summary>
        /// Connects the backup service to the library, fills the dialog from the service's first
        /// events and shows it; returns once the dialog has closed.
        /// </summary>
        public void Init()
        {
            // The dialog receives this controller so it can read SupportedDrives and InitDone and
            // fire StartBackup and CancelBackup back into it.
            dialog = new NPBackupDialog(this);
            dialog.StartBackup += dialog_StartBackup;
            dialog.CancelBackup += dialog_CancelBackup;

            backupService = new LBBackupService();
            // OnEvent is attached before the service's Init, so any event raised from inside Init
            // already reaches backupService_OnEvent.
            backupService.OnEvent += backupService_OnEvent;
            backupService.Init(Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.DataStore);

            // Setting Owner before ShowDialog ties the modal dialog to the main window. ShowDialog
            // then blocks this call while events keep updating the dialog through its dispatcher.
            dialog.Owner = NPUIGlobals.MainWindow;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Only clears the two references through Dispose; it releases nothing else.
        /// </summary>
        ~NPBackupController()
        {
            Dispose();
        }

        /// <summary>
        /// Only drops the references to the dialog and the service. It does not close the dialog,
        /// cancel the backup or detach any event handler.
        /// </summary>
        public void Dispose()
        {
            dialog = null;         
            backupService = null;
        }

        /// <summary>
        /// Puts the dialog into a cancelling state and asks the service to stop. The outcome
        /// arrives later as EventTypeOperationCancelled, which shows the cancelled report and
        /// closes the dialog. The disc prompts also call this method directly, with this as sender
        /// and null arguments.
        /// </summary>
        private void dialog_CancelBackup(object sender, RoutedEventArgs e)
        {
            dialog.ProgressTitle.Text = NPResourceUtilities.GetUIString("dia_imp_from_pc_status_cancelling");
            dialog.ProgressText.Text = "";
            dialog.ProgressText.Visibility  = Visibility.Hidden;
            dialog.CancelButton.IsEnabled    = false;

            // Set before Cancel so that progress events raised from now on no longer overwrite the
            // cancelling title written above.
            m_bCancelling = true;
            backupService.Cancel();
        }

        /// <summary>
        /// Saves the map places and watch folders to XML files in the temp folder and passes their
        /// paths to the service. It then locks the selection controls and starts the backup on the
        /// selected drive with the selected type.
        /// </summary>
        private void dialog_StartBackup(object sender, RoutedEventArgs e)
        {
            string strBackupMapPlaces = System.IO.Path.Combine(NPUIGlobals.TempPath,"BackupMapPlaces.xml");
            // When saving fails, the property is set to null, so the service receives no path for
            // that data.
            if (NPUIGlobals.PageMap.SavePlaces(strBackupMapPlaces))
            {
                backupService.MapPlaces = strBackupMapPlaces;
            }
            else
            {
                backupService.MapPlaces = null;
            }
            string strBackupWatchFolders = System.IO.Path.Combine(NPUIGlobals.TempPath, "BackupWatchFolders.xml");
            if (NPUIGlobals.FolderWatchController.SaveWatchFolders(strBackupWatchFolders))
            {
                backupService.WatchFolders = strBackupWatchFolders;
            }
            else
            {
                backupService.WatchFolders = null;
            }

            // Locks the selection controls so the drive and type passed to Backup below cannot be
            // changed while the backup runs. EventTypeStartOperation unlocks the combos again.
            dialog.OKButton.IsEnabled = false;
            dialog.BackupTypeCombo.IsEnabled = false;
            dialog.DriveCombo.IsEnabled   = false;
            // Stored for ShowReportDialogSuccess, which picks the matching dataSizes entry with
            // it.
            m_eBackupType = dialog.BackupType;

            // SelectedDrive indexes SupportedDrives, which was filled in the same order as
            // DriveCombo.
            backupService.Backup(SupportedDrives[dialog.SelectedDrive].RootPath, dialog.BackupType);
        }

        /// <summary>
        /// Returns the live list rather than a copy. It is cleared and refilled in place on each
        /// available-drives event.
        /// </summary>
        public List<ILBBackupDrive> SupportedDrives
        {
            get
            {
                return this.supportedDrives;
            }
        }

        /// <summary>
        /// Tells the dialog whether EventTypeStartOperation has already been processed.
        /// </summary>
        public bool InitDone
        {
            get
            {
                return this.m_bInitDone;
            }
        }

        /// <summary>
        /// Handles every service event. Backup events are decoded by Type. Values needed only later
        /// are stored directly on the calling thread, and any work on the dialog goes through
        /// dialog.Dispatcher.Invoke, which blocks the calling thread until the delegate has run on
        /// the dialog's thread. Progress events update the title and bar unless a cancel is under
        /// way.
        /// </summary>
        private void backupService_OnEvent(object piEvent)
        {
           
            // An event that is neither a backup event nor a progress event falls through both
            // branches and is ignored.
            if (piEvent is ILBBackupEvent)
            {
                try
                {
                    ILBBackupEvent backupEvt = (ILBBackupEvent)piEvent;

                    // A Type that matches no case skips the switch and goes straight to the
                    // zero-count test below.
                    switch (backupEvt.Type)
                    {
                        case (int)ILBBackupEventTypes.EventTypeBackupDateRangeStart:
                            // Data must be a boxed double. Unboxing anything else throws, and the
                            // outer catch logs the exception.
                            m_dtBackupDateRangeStart = (double)backupEvt.Data;
                            break;
                        case (int)ILBBackupEventTypes.EventTypeBackupDateRangeEnd:
                            m_dtBackupDateRangeEnd = (double)backupEvt.Data;
                            break;
                        case (int)ILBBackupEventTypes.EventTypeDateOfLastBackup:
                            {
                                double dLastBackupDate = (double)backupEvt.Data;
                                
                                dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                         (NoParamDelegate)delegate
                                                         {
                                                             try
                                                             {
                                                                 // Zero is treated as "no earlier backup" and clears
                                                                 // the label. Any other value is converted from an
                                                                 // OLE Automation date into the <date> placeholder in
                                                                 // full date/time format ("F"). ToLocalTime treats
                                                                 // the Unspecified kind returned by FromOADate as
                                                                 // UTC.
                                                                 if (dLastBackupDate != 0)
                                                                 {
                                                                     string sLastBackup = NPResourceUtilities.GetUIString("dia_backup_last_backup");
                                                                     sLastBackup = sLastBackup.Replace("<date>", System.DateTime.FromOADate(dLastBackupDate).ToLocalTime().ToString("F"));
                                                                     dialog.LastBackup.Text = sLastBackup; 
                                                                 }
                                                                 else
                                                                 {
                                                                     dialog.LastBackup.Text = "";
                                                                 }
                                                             }
                                                             catch (Exception ex)
                                                             {
                                                                 NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                             }
                                                         });
                            }
                            break;
                        case (int)ILBBackupEventTypes.EventTypeAvailableDrives:
                            // The drive list is rebuilt only when DataPtr is an ILBObjectEnum;
                            // otherwise the combo and supportedDrives keep their current contents.
                            if (backupEvt.DataPtr is ILBObjectEnum)
                            {
                                dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                         (NoParamDelegate)delegate
                                                         {
                                                             try
                                                             {
                                                                 // The combo and the list are cleared and refilled
                                                                 // together, so combo item i is always
                                                                 // supportedDrives[i].
                                                                 dialog.DriveCombo.Items.Clear();
                                                                 this.supportedDrives.Clear();
                                                                 ILBObjectEnum driveList = (ILBObjectEnum)backupEvt.DataPtr;
                                                                 for (int i = 0; i < driveList.GetCount(); i++)
                                                                 {
                                                                     ILBBackupDrive backuptDrive = driveList.GetAt(i) as ILBBackupDrive;

                                                                     dialog.DriveCombo.Items.Add(backuptDrive.DisplayName);
                                                                     this.supportedDrives.Add(backuptDrive);
                                                                 }
                                                                 // Preselects the first drive and enables the combo
                                                                 // so the user can choose another one.
                                                                 dialog.DriveCombo.SelectedIndex = 0;
                                                                 dialog.DriveCombo.IsEnabled     = true;
                                                             }
                                                             catch (Exception ex)
                                                             {
                                                                 NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                             }
                                                         });
                            }
                            break;
                        case (int)ILBBackupEventTypes.EventTypeSupportFolder:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {
                                                              // The folder from the service may begin with a
                                                              // backslash, which is dropped before the folder is
                                                              // appended to the drive root. For example, "\Backup"
                                                              // becomes "Backup", and with a root of E:\ the shown
                                                              // path is E:\Backup.
                                                              string strDestinationRoot = (string)backupEvt.Data;
                                                              if (strDestinationRoot[0] == '\\')
                                                              {
                                                                  strDestinationRoot = strDestinationRoot.Substring(1);
                                                              }
                                                              dialog.SetDestinationRoot(strDestinationRoot);
                                                              // Joined by plain concatenation with no separator
                                                              // added. The drive is the one currently selected in
                                                              // DriveCombo.
                                                              dialog.DestinationRootPath.Text = supportedDrives[dialog.DriveCombo.SelectedIndex].RootPath + strDestinationRoot;
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                        case (int)ILBBackupEventTypes.EventTypeBackupPath:
                            // Only stored here; ShowReportDialogSuccess reads it later as the
                            // backup location for non-optical drives.
                            m_strBackupPath = (string)(backupEvt.Data);
                            break;
                        case (int)ILBBackupEventTypes.EventTypeTotalDataSize:
                            {
                                // The stored copy is bounds-checked against the three slots. The
                                // dialog still receives the value with its Index whatever that
                                // Index is.
                                double dDataSize = (double)backupEvt.Data;
                                if (backupEvt.Index < 3)
                                {
                                    dataSizes[backupEvt.Index] = dDataSize;
                                }

                                dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                         (NoParamDelegate)delegate
                                                         {
                                                             try
                                                             {
                                                                 dialog.SetDataSize(dDataSize, backupEvt.Index);
                                                                 dialog.UpdateLabelInformation();
                                                             }
                                                             catch (Exception ex)
                                                             {
                                                                 NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                             }
                                                         });
                            }
                            break;
                        case (int)ILBBackupEventTypes.EventTypeTotalObjectCount:
                            {
                                // Records the count and marks the slot as reported. The zero-count
                                // test below needs all three slots marked before it can conclude
                                // that there is nothing to back up.
                                objectCount[backupEvt.Index] = Convert.ToInt32(backupEvt.Data);
                                infoReturned[backupEvt.Index] = true;
                                
                                dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                        (NoParamDelegate)delegate
                                                        {
                                                            try
                                                            {
                                                                dialog.SetObjectCount(Convert.ToInt32(backupEvt.Data), backupEvt.Index);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                            }
                                                        });
                            }
                            break;
                        case (int)ILBBackupEventTypes.EventTypeInsufficientUserRights:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {
                                                              dialog.AppendInfo = NPResourceUtilities.GetUIString("dia_backup_insufficient_user_rights");
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                        // Marks the end of the start-up information. It clears the title, unlocks
                        // the drive and type choices and sets m_bInitDone before
                        // UpdateLabelInformation, so InitDone already reads true during that call.
                        // Cancel is enabled last.
                        case (int)ILBBackupEventTypes.EventTypeStartOperation:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {
                                                              dialog.ProgressTitle.Text = "";
                                                              dialog.DriveCombo.IsEnabled    = true;
                                                              dialog.BackupTypeCombo.IsEnabled = true;

                                                              m_bInitDone = true;
                                                              dialog.UpdateLabelInformation();

                                                              dialog.CancelButton.IsEnabled = true;
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                        // The logo is made visible only when the drive in the combo is optical or
                        // DVD-RAM. The progress bar is shown for every drive type.
                        case (int)ILBBackupEventTypes.EventTypeDiscRecordingStarted:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {
                                                              if (supportedDrives[dialog.DriveCombo.SelectedIndex].Type == (int)(ILBBackupDriveTypes.DriveTypeOptical) ||
                                                                  supportedDrives[dialog.DriveCombo.SelectedIndex].Type == (int)(ILBBackupDriveTypes.DriveTypeDvdRam))
                                                              {
                                                                  dialog.NeroLogo.Visibility = Visibility.Visible;
                                                              }
                                                              dialog.Progress.Visibility = Visibility.Visible;
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                        // The message box runs modally inside the Invoke, so the service's calling
                        // thread waits here until the user answers.
                        case (int)ILBBackupEventTypes.EventTypeDiscFull:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {
                                                              NMessageBoxResult nMsgResult = NMessageBox.Show(NPUIGlobals.MainWindow,
                                                                                                            NPResourceUtilities.GetUIString("tdb_backup_insert_disk"),
                                                                                                            NPResourceUtilities.GetUIString("tdb_backup_insert_disk_title"),
                                                                                                            NMessageBoxButtons.OKCancel);

                                                              // Cancel reuses dialog_CancelBackup, which sets
                                                              // m_bCancelling and calls backupService.Cancel
                                                              // before Continue is called below.
                                                              if (nMsgResult == NMessageBoxResult.Cancel)
                                                              {
                                                                  dialog_CancelBackup(this, null);
                                                              }
                                                              // Continue though so that the recording operation can be
                                                              // cancelled by the backup service
                                                              backupService.Continue();
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                        // Follows the same prompt-and-continue flow as a full disc, using the
                        // media-too-small text.
                        case (int)ILBBackupEventTypes.EventTypeDiscInvalid:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {
                                                              NMessageBoxResult nMsgResult = NMessageBox.Show(NPUIGlobals.MainWindow,
                                                                                                            NPResourceUtilities.GetUIString("tdb_backup_media_too_small"),
                                                                                                            NPResourceUtilities.GetUIString("tdb_backup_media_too_small_title"),
                                                                                                            NMessageBoxButtons.OKCancel);

                                                              if (nMsgResult == NMessageBoxResult.Cancel)
                                                              {
                                                                  dialog_CancelBackup(this, null);
                                                              }
                                                              // Continue though so that the recording operation can be
                                                              // cancelled by the backup service
                                                              backupService.Continue();
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                        // Data is a result code. Zero or more counts as success. A negative value
                        // is reinterpreted bit for bit as a UInt32 in the default unchecked
                        // context; for example, -2147467259 becomes 0x80004005.
                        case (int)ILBBackupEventTypes.EventTypeOperationCompleted:
                                dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                         (NoParamDelegate)delegate
                                                         {
                                                             try
                                                             {
                                                                 dialog.ProgressTitle.Text = "";
                                                                 if (Convert.ToInt32(backupEvt.Data) >= 0)
                                                                 {
                                                                     // Success
                                                                     ShowReportDialogSuccess();
                                                                     
                                                                 }
                                                                 else
                                                                 {
                                                                     // Failure
                                                                     ShowReportDialogFailure((UInt32)Convert.ToInt32(backupEvt.Data));
                                                                     
                                                                 }
                                                                 // The report box returns before the dialog is
                                                                 // closed. The field is then cleared so that later
                                                                 // handlers no longer see this dialog.
                                                                 dialog.CloseNow();
                                                                 dialog = null;
                                                             }
                                                             catch (Exception ex)
                                                             {
                                                                 NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                             }
                                                         });
                            break;
                        // Both this case and EventTypeOperationCompleted call
                        // ShowReportDialogSuccess. Whichever runs first shows the message, and the
                        // flag makes the second call return without showing anything.
                        case (int)ILBBackupEventTypes.EventTypeBackupSuccess:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                     (NoParamDelegate)delegate
                                                     {
                                                         try
                                                         {
                                                             // Success
                                                             ShowReportDialogSuccess();
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                         }
                                                     });
                            break;
                        // No code comes with this event, so E_FAIL is passed and yields the
                        // general error text. A later OperationCompleted with a negative code is
                        // then blocked by the failure flag.
                        case (int)ILBBackupEventTypes.EventTypeBackupFailure:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                     (NoParamDelegate)delegate
                                                     {
                                                         try
                                                         {
                                                             // Failure
                                                             ShowReportDialogFailure(E_FAIL);
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                         }
                                                     });
                            break;
                        // Closes the dialog first, then shows the failed line followed by the
                        // service's text. If Data is not a string, "as" yields null, which appends
                        // nothing.
                        case (int)ILBBackupEventTypes.EventTypeVerificationFinishedWithErrors:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                     (NoParamDelegate)delegate
                                                     {
                                                         try
                                                         {
                                                             dialog.CloseNow();
                                                             dialog = null;
                                                             string strErrorMsg = NPResourceUtilities.GetUIString("tdb_backup_failed");
                                                             strErrorMsg += "\n";
                                                             strErrorMsg += backupEvt.Data as string;
                                                             NMessageBox.Show(NPUIGlobals.MainWindow,
                                                                             strErrorMsg,
                                                                             NPResourceUtilities.GetUIString("tdb_backup_failed_title"));
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                         }
                                                     });
                            break;
                        // ShowReportDialogCancelled has its own flag. Once it has run, the success
                        // report is also blocked.
                        case (int)ILBBackupEventTypes.EventTypeOperationCancelled:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                     (NoParamDelegate)delegate
                                                     {
                                                         try
                                                         {
                                                             // Cancelled
                                                             ShowReportDialogCancelled();
                                                             dialog.CloseNow();
                                                             dialog = null;
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                         }
                                                     });
                            break;
                        // Only stored here; the success report uses it for the <number>
                        // placeholder and to choose between disk and disks.
                        case (int)ILBBackupEventTypes.EventTypeDiscCount:
                            m_nDiskCount = Convert.ToInt32(backupEvt.Data);
                            break;
                        // The no-items report is shown and the dialog closed.
                        // ShowReportDialogNoItems has no flag of its own.
                        case (int)ILBBackupEventTypes.EventTypeNoItems:
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                                      (NoParamDelegate)delegate
                                                      {
                                                          try
                                                          {

                                                              // No items that can be backup
                                                              ShowReportDialogNoItems();
                                                              dialog.CloseNow();
                                                              dialog = null;
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                                          }
                                                      });
                            break;
                    }

                    // Check if object counts are zero
                    bool bTest = false;
                    // bTest stays false only when all three slots have reported and every count is
                    // 0 or less. For example, reported counts {0,0,0} leave it false. Counts
                    // {0,5,0}, or any slot not yet reported, set it to true.
                    for (int i = 0; i < 3; ++i)
                    {
                        if (!infoReturned[i])
                        {
                            bTest = true;
                            break;
                        }
                        if (objectCount[i] > 0)
                        {
                            bTest = true;
                            break;
                        }
                    }
                    if (!bTest)
                    {
                        // With nothing to back up, only an event whose Index is 0 and whose Data
                        // converts to 0 shows the no-items report; every other event returns here.
                        // For example, if slots 1 and 2 report 0 first, the final count for slot 0
                        // with value 0 triggers the report.
                        if (backupEvt.Index == 0 &&
                            Convert.ToInt32(backupEvt.Data) == 0)
                        {
                            dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                         (NoParamDelegate)delegate
                                         {
                                             try
                                             {
                                                 // No items that can be backup
                                                 ShowReportDialogNoItems();
                                             }
                                             catch (Exception ex)
                                             {
                                                 NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                             }
                                         });
                            return;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs any exception from decoding or dispatching a backup event without
                    // rethrowing it, so nothing from this branch propagates back to the service's
                    // caller.
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
            }
            else if (piEvent is LBEventLib.ILBProgressEvent && !m_bCancelling)
            {
                LBEventLib.ILBProgressEvent progressEvt = (LBEventLib.ILBProgressEvent)piEvent;

                dialog.Dispatcher.Invoke(DispatcherPriority.Normal,
                                         (NoParamDelegate)delegate
                                         {
                                             try
                                             {
                                                 // DescriptionID selects the phase title from
                                                 // resourceIDs.
                                                 dialog.ProgressTitle.Text = NPResourceUtilities.GetUIString(resourceIDs[progressEvt.DescriptionID]);
                                                 // The bar is updated only when both Done and Total
                                                 // are non-negative. The bar shows a percentage; for
                                                 // example, Done 30 of Total 120 sets it to 25.
                                                 if (progressEvt.Done >= 0 && progressEvt.Total >= 0)
                                                 {
                                                     dialog.Progress.Value = (double)progressEvt.Done 
                                                                             / 
                                                                             (double)progressEvt.Total * 100;
                                                 }
                                             }
                                             catch (Exception ex)
                                             {
                                                 NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                             }
                                         });
            }
        }

        /// <summary>
        /// Shows the cancelled message at most once per controller. Setting the flag also blocks
        /// any later success report.
        /// </summary>
        private void ShowReportDialogCancelled()
        {
            if (m_bReportDialogCancelledShown) return;
            m_bReportDialogCancelledShown = true;
            NMessageBox.Show(NPUIGlobals.MainWindow,
                            NPResourceUtilities.GetUIString("tdb_backup_cancelled"),
                            NPResourceUtilities.GetUIString("tdb_backup_cancelled_title"));
        }

        /// <summary>
        /// Has no guard, so it shows the no-items message each time it is called, using the
        /// backup-complete title.
        /// </summary>
        private void ShowReportDialogNoItems()
        {
            NMessageBox.Show(NPUIGlobals.MainWindow,
                            NPResourceUtilities.GetUIString("tdb_backup_no_items"),
                            NPResourceUtilities.GetUIString("tdb_backup_complete_title"));
        }

        /// <summary>
        /// Builds the completion text from stored event values: the date range, the location, the
        /// size for the chosen backup type and the disc count fill placeholders in the resource
        /// strings. It returns without showing anything once any of the three flagged reports has
        /// been shown.
        /// </summary>
        private void ShowReportDialogSuccess()
        {
            if (m_bReportDialogSuccessShown || m_bReportDialogCancelledShown || m_bReportDialogFailureShown) return;
            m_bReportDialogSuccessShown = true;
            string strSuccessMsg = NPResourceUtilities.GetUIString("tdb_backup_complete");
            strSuccessMsg += "\n\n";

            strSuccessMsg += NPResourceUtilities.GetUIString("tdb_backup_data_backed_up");
            strSuccessMsg += "\n\n";

            string sBackupLocation;

            // Only DriveTypeOptical reports the drive root. Every other type, DVD-RAM included,
            // reports the path from EventTypeBackupPath.
            if ((int)(ILBBackupDriveTypes.DriveTypeOptical) != SupportedDrives[dialog.SelectedDrive].Type)
            {
                sBackupLocation = m_strBackupPath;
            }
            else
            {
                sBackupLocation = SupportedDrives[dialog.SelectedDrive].RootPath;
            }
            // Each Replace acts on the whole accumulated message, so a placeholder is filled
            // wherever it appears in any of the appended strings.
            strSuccessMsg += NPResourceUtilities.GetUIString("tdb_backup_amount_backed_up");
            // If no date-range event arrived, the value is 0, which FromOADate maps to its base
            // date.
            DateTime dtFirst = DateTime.FromOADate(m_dtBackupDateRangeStart);
            string localDtFirst = dtFirst.ToLocalTime().ToString("F");
            strSuccessMsg = strSuccessMsg.Replace("<first_date>",localDtFirst);
            DateTime dtSecond = DateTime.FromOADate(m_dtBackupDateRangeEnd);
            // localDtFirst is reused here to hold the end date.
            localDtFirst = dtSecond.ToLocalTime().ToString("F"); 
            strSuccessMsg = strSuccessMsg.Replace("<second_date>",localDtFirst);
            strSuccessMsg = strSuccessMsg.Replace("<drive>", sBackupLocation);
            // The size is taken from the slot matching the backup type chosen at start and is
            // formatted with the user's culture.
            strSuccessMsg = strSuccessMsg.Replace("<size_of_data>", StringUtilities.FormatBytesValue(dataSizes[m_eBackupType], NPUIGlobals.UserCultureInfo));
            strSuccessMsg = strSuccessMsg.Replace("<number>", (m_nDiskCount).ToString());
            // Only exactly 1 uses the singular. A count of 0, the initial -1, or 2 or more uses
            // the plural.
            if (m_nDiskCount == 1)
            {
                strSuccessMsg = strSuccessMsg.Replace("<media_type>", NPResourceUtilities.GetUIString("dia_backup_media_disk"));
            }
            else
            {
                strSuccessMsg = strSuccessMsg.Replace("<media_type>", NPResourceUtilities.GetUIString("dia_backup_media_disks"));
            }
            NMessageBox.Show(NPUIGlobals.MainWindow,
                            strSuccessMsg,
                            NPResourceUtilities.GetUIString("tdb_backup_complete_title"));
        }

        /// <summary>
        /// Shows the failure message at most once. The text is the failed line, then a reason
        /// chosen by the HRESULT facility, then the try-again line.
        /// </summary>
        private void ShowReportDialogFailure(UInt32 nError)
        {
            if (m_bReportDialogFailureShown) return;
            m_bReportDialogFailureShown = true;
            // The mask keeps bits 16 to 28, the facility field. For example, 0x82400010 >> 16 is
            // 0x8240, and masking with 0x1fff gives 0x0240, which is FACILITY_HOOVER_BACKUP.
            UInt32 nErrorFacility = (nError >> 16) & 0x1fff;

            string strFailureMsg = NPResourceUtilities.GetUIString("tdb_backup_failed");
            strFailureMsg += "\n";
            strFailureMsg += "\n";

            // Only the database, backup and compression facilities get their own text. Every other
            // facility, including the remaining constants above and 0, falls to the general
            // message.
            switch (nErrorFacility)
            {
                case FACILITY_HOOVERDB:
                    strFailureMsg += NPResourceUtilities.GetUIString("err_backup_database");
                    break;
                case FACILITY_HOOVER_BACKUP:
                    strFailureMsg += NPResourceUtilities.GetUIString("err_backup_engine");
                    break;
                case FACILITY_HOOVER_COMPRESSION:
                    strFailureMsg += NPResourceUtilities.GetUIString("err_backup_compression");
                    break;
                default:
                    strFailureMsg += NPResourceUtilities.GetUIString("err_backup_general");
                    break;
            }
            strFailureMsg += "\n";
            strFailureMsg += "\n";
            strFailureMsg += NPResourceUtilities.GetUIString("tdb_backup_try_again");

            NMessageBox.Show(NPUIGlobals.MainWindow,
                            strFailureMsg,
                            NPResourceUtilities.GetUIString("tdb_backup_failed_title"));
        }
    }
}
