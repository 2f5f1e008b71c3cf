/*
 * Shows backup options and a size estimate while an owner drives the actual work through the
 * StartBackup and CancelBackup routed events it raises. The owner feeds per-type data sizes and
 * item counts through the setters, indexed like the backup type combo. Each count update
 * recomputes the label text and the CD/DVD estimate. Closing is locked while the Cancel button is
 * disabled, and CloseNow re-enables it first so it can close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;
using System.ComponentModel;

using Nokia.NokiaPhotos.NPResources;
namespace Nokia.NokiaPhotos.Dialogs
{
	/// <summary>
	/// Interaction logic for NPBackupDialog.xaml
	/// </summary>
	public partial class NPBackupDialog : NPDialogBase
	{
		#region event handler

        /// <summary>
        /// Both events bubble from the dialog, so an element or owner that adds a handler does the
        /// backup work; the dialog only raises the events.
        /// </summary>
        public static readonly RoutedEvent StartBackupEvent
            = EventManager.RegisterRoutedEvent("StartBackup", RoutingStrategy.Bubble,
                                               typeof(RoutedEventHandler), typeof(NPBackupDialog));

        public static readonly RoutedEvent CancelBackupEvent
            = EventManager.RegisterRoutedEvent("CancelBackup", RoutingStrategy.Bubble,
                                               typeof(RoutedEventHandler), typeof(NPBackupDialog));

        public event RoutedEventHandler StartBackup
        {
			 add { AddHandler(StartBackupEvent, value); }
			 remove { RemoveHandler(StartBackupEvent, value); }
        }

		public event RoutedEventHandler  CancelBackup
        {
			 add { AddHandler(CancelBackupEvent, value); }
			 remove { RemoveHandler(CancelBackupEvent, value); }
		}


		#endregion

		#region constructor and member variables

		public NPBackupDialog(NPBackupController controller)
        {
			InitializeComponent();
			backupController = controller;
            this.Loaded += new RoutedEventHandler(NPBackupDialog_Loaded);
		}
        
        /// <summary>
        /// The title-bar close button is found by name in this dialog's visual tree and disabled
        /// until SetDestinationRoot runs. If SetDestinationRoot runs before Loaded, closeBtn is
        /// still null at that point and the button stays disabled.
        /// </summary>
        void NPBackupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Visual closeButtonVisual = NPUIGlobals.MainWindow.SearchVisualTree(this, "closeButton");
            if (null != closeButtonVisual && closeButtonVisual is Button)
            {
                closeBtn = closeButtonVisual as Button;
            }
                
            if( null != closeBtn)
                closeBtn.IsEnabled = false;
        }
        
        /// <summary>
        /// Indexed by the backup type combo index, so only indices 0 to 2 fit. Sizes are in bytes,
        /// since the label code divides them by 1024 × 1024 to get megabytes.
        /// </summary>
        private double[] dataSize = new double[3];
		private int[] objectCount = new int[3];
		private string destinationRoot = "";

		private NPBackupController	backupController;
		private int					selectedDrive;
		private int                 backupType;
        private Button closeBtn;
        private string m_strAppendedInfo = "";

		#endregion

		#region methods

		// sets the size a selected content mode needs in the destination
		public void SetDataSize(double data, int index)
        {
			dataSize[index] = data;
		}

		// sets the number of content items for a given content mode
		public void SetObjectCount(int data, int index)
        {
			objectCount[index] = data;
			UpdateLabels();
		}

		// used to set additional information to the label
		public void SetDestinationRoot(string path)
        {
			destinationRoot = path;
            if (null != closeBtn)
                closeBtn.IsEnabled = true;
		}

	    public string AppendInfo
	    {
	        set
	        {
                m_strAppendedInfo = value;
	        }
	        
	    }

        // returns the ComboBox index of the selected drive
		public int SelectedDrive 
		{
			get 
			{
				return selectedDrive;
			}
			set 
			{				
				selectedDrive = value;
			}
		}

		// returns the ComboBox index of the selected backup type
		public int BackupType 
		{
			get 
			{
				return backupType;
			}
		}

		/// <summary>
		/// Cancel is enabled first because OnClosing refuses any close while it is disabled.
		/// </summary>
		public void CloseNow()
		{
			this.CancelButton.IsEnabled = true;
			Close();
		}


 		public void UpdateLabelInformation()
 		{
			String data = NPResourceUtilities.GetUIString("dia_backup_data");
			data = data.Replace("<size>", StringUtilities.FormatBytesValue(dataSize[BackupTypeCombo.SelectedIndex]
 			                                                 , NPUIGlobals.UserCultureInfo));

 			// Capacities are in megabytes, reduced by 1%. 651 × 0.99 truncates to 644 for a CD and
 			// 4700 × 0.99 to 4653 for a DVD.
 			double CDDVDStoreCoeff = (double)0.99;

			unchecked
			{
				UInt64 CDsize = (UInt64)(651 * CDDVDStoreCoeff);
 				UInt64 DVDsize = (UInt64)(4700 * CDDVDStoreCoeff); // 4.7 GB

				UInt64 OneKBinBytes = (UInt64)1024;
				UInt64 OneMBinBytes = (OneKBinBytes * OneKBinBytes);

				// For 1,000,000,000 bytes: 953.67 MB / 644 = 1.48, which truncates to 1, plus 1
				// gives 2 CDs; 953.67 / 4653 = 0.20 gives 0 + 1 = 1 DVD.
				UInt64 noCDs = (UInt64)((dataSize[BackupTypeCombo.SelectedIndex] / OneMBinBytes) / CDsize) + 1; // +1 = one for reserved space
				UInt64 noDVDs = (UInt64)((dataSize[BackupTypeCombo.SelectedIndex] / OneMBinBytes) / DVDsize) + 1; // +1 = one for reserved space
	
				String strCDs = "";
 				// number of cds
				if(noCDs == 1)
					strCDs = NPResourceUtilities.GetUIString("dia_backup_no_of_CDs_single");
				else
					strCDs = NPResourceUtilities.GetUIString("dia_backup_no_of_CDs");

				strCDs = strCDs.Replace("<CDnumber>", noCDs.ToString());

				String strDVDs = "";
 				// number of dvds
				if(noDVDs == 1)
					strDVDs = NPResourceUtilities.GetUIString("dia_backup_no_of_DVDs_single");
				else
					strDVDs = NPResourceUtilities.GetUIString("dia_backup_no_of_DVDs");				
				  
				strDVDs = strDVDs.Replace("<DVDnumber>",noDVDs.ToString());
				// Every "." in the DVD text is swapped for the user's decimal separator, not only
				// a period inside a number.
				strDVDs = strDVDs.Replace(".", NPUIGlobals.UserCultureInfo.NumberFormat.NumberDecimalSeparator);

				String sTemp = NPResourceUtilities.GetUIString("dia_backup_cd_or_dvd_count");
				sTemp = sTemp.Replace("<NoOfCDs>", strCDs);
				sTemp = sTemp.Replace("<NoOfDVDs>", strDVDs);
 				
				// complete label text
				String text = data;
				text += " ";
				text += sTemp;

				if (m_strAppendedInfo.Length > 0)
				{
                    text += "\n\n";
                    text += m_strAppendedInfo;
				}

                text = ConvertNewlinesTo(text, "\r\n");
				Info.Text = text;

				// OK is enabled only when the controller reports init done and the selected type
				// has a nonzero size.
				if (backupController.InitDone && dataSize[BackupTypeCombo.SelectedIndex] != 0)
					this.OKButton.IsEnabled = true;
				else
					this.OKButton.IsEnabled = false;
			}
 		}
        /// <summary>
        /// Order matters. Replacing "\r\n" first keeps it from turning into two line breaks, so
        /// "a\rb\nc\r\nd" ends with exactly three "\r\n" separators.
        /// </summary>
        public string ConvertNewlinesTo(String strTemp, String newLine)
        {
            string returnValue = strTemp;
            returnValue = returnValue.Replace("\r\n", "\n"); //first replace any windows enters,then mac or unix enters.
            returnValue = returnValue.Replace("\r", "\n");
            returnValue = returnValue.Replace("\n", newLine);
            return returnValue;
        }
		private void DriveCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// The shown path joins the chosen drive's root with the destination root set earlier.
			// The combo index must be valid in SupportedDrives.
			DestinationRootPath.Text = backupController.SupportedDrives[DriveCombo.SelectedIndex].RootPath + destinationRoot;
			SelectedDrive = DriveCombo.SelectedIndex;
		}

		private void BackupTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			backupType = BackupTypeCombo.SelectedIndex;
			UpdateLabels();
		}

		private void OKButton_Clicked(object sender, RoutedEventArgs e)
        {
			try
            {
				RaiseEvent(new RoutedEventArgs(StartBackupEvent, this));
			}
			catch(Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(App.Current.MainWindow, 
                                           NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), Title,
                                           MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
			}
		}

		/// <summary>
		/// If OK is still enabled or the selected type has no data, Cancel just closes. Otherwise
		/// it raises CancelBackup and leaves closing to whoever handles it.
		/// </summary>
		private void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
			if (OKButton.IsEnabled || dataSize[BackupTypeCombo.SelectedIndex] == 0)
				Close();
			else
				RaiseEvent(new RoutedEventArgs(CancelBackupEvent, this));
		}

		/// <summary>
		/// The title-bar close honours the same lock as OnClosing and does nothing while Cancel is
		/// disabled.
		/// </summary>
		private void OnClose(object sender, RoutedEventArgs e)
        {
			if (CancelButton.IsEnabled)
				Close();
		}

		private void OnHelp(object sender, RoutedEventArgs e)
        {
			WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_BACKUP);
		}

		/// <summary>
		/// Any close attempt, from the title bar or a Close call, is cancelled while Cancel is
		/// disabled.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
        {
			if (CancelButton.IsEnabled == false)
				e.Cancel = true;
		}
		
		private void UpdateLabels()
        {
			UpdateLabelInformation();
		}

		#endregion
	}
}
