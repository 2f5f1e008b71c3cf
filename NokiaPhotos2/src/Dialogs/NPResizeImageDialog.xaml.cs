using System;
using System.Windows;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Windows.Forms;
using Nokia.NokiaPhotos.NPSyncLib;
using static Nokia.NokiaPhotos.NPSyncLib.UserSettingsMC;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Controls;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;


namespace Nokia.NokiaPhotos.Dialogs
{
	public partial class NPResizeImageDialog : NPDialogBase, INotifyPropertyChanged
	{
       /// <summary>
        /// Selected output folder.
        /// </summary>
        public string Folder
        {
            // Reads the text box directly, so the value is whatever is typed there, not only a
            // path picked through Browse.
            get { return _folder.Text; }
        }
		
       /// <summary>
        /// Resize quality
        /// </summary>
        private ENPQuality _quality = ENPQuality.Original;
        
		/// <summary>
        /// Constructor
        /// </summary>
		public NPResizeImageDialog() : base()
		{
			// InitializeComponent must run before DataContext is set, because the radio buttons it
			// creates bind to ImageQuality through this DataContext.
			this.InitializeComponent();
			this.DataContext = this;
		}
	
		/// <summary>
		/// Quality property which is used in settings binding.
		/// </summary>
		public ENPQuality ImageQuality
		{
			get { return _quality; }
			// Raising the change notification lets all three radio buttons re-evaluate their
			// converter, so exactly one shows as checked after a change from code.
			set { _quality = value; OnPropertyChanced("ImageQuality"); }
	    }
		
		/// <summary>
		/// Handle "Ok" and "Cancel"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnBtnClicked(object sender, RoutedEventArgs e)
		{
			//Save data
			if (e.Source.Equals(_btnOk))
			{
				// On failed validation the method returns before Close, so the dialog stays open
				// and the user can correct the folder.
				if(this.ValidateFolderName(_folder.Text))
				{
				    // Setting DialogResult on a modal WPF window also closes it; the explicit
				    // Close below covers the cancel path and any non-modal use.
				    this.DialogResult = true;
				}
				else
				{
					return;
				}
			}
			else
			{   //cancel
				this.DialogResult = false;
			}
			
			this.Close();
		}

        /// <summary>
        /// Handle Browse button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBrowseClicked(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            // if we already have a folder selected
            // appear the browse dialog with currently selected folder 
            if (_folder.Text != null && _folder.Text.Length > 0)
            {
                // Starting the browser at the typed path lets the user adjust the current choice
                // instead of navigating from the default location.
                folderDialog.SelectedPath = _folder.Text;
            }

            DialogResult result = folderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // DirectoryInfo.FullName normalizes the chosen path before it is written back to
                // the text box.
                DirectoryInfo info = new DirectoryInfo(folderDialog.SelectedPath);
                _folder.Text = info.FullName;
                
            }
        }
        
		/// <summary>
		/// Validate a folder name.
		/// </summary>
		/// <param name="folder">folder name string.</param>
		/// <returns>true if validation is passed. false if invalid.</returns>
        private bool ValidateFolderName(string folder)
        {
            try
            {
            	// Directory.Exists returns false for an empty string, so an empty text box is
            	// reported as not found rather than as invalid.
            	if(!Directory.Exists(folder))
            	{
                    NPMessageBox.Show(this,
                    NPResourceUtilities.GetUIString("IDS_FOLDER_NOT_FOUND"),
                    this.Title,
                    MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                    
				    return false;
            	}
            	else
            		return true;
            }
            catch (ArgumentException)
            {
                // Handles the ArgumentException path; that exception is listed before the general
                // catch so it gets its own message.
                NPMessageBox.Show(this,
                NPResourceUtilities.GetUIString("IDS_INVALID_FOLDER_NAME"),
                this.Title,
                MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                
                return false;
            }
            catch (PathTooLongException)
            {
                // PathTooLongException gets a distinct message; it must stay above the general
                // Exception catch or it would never be reached.
                NPMessageBox.Show(this,
                NPResourceUtilities.GetUIString("IDS_FOLDER_NAME_TOO_LONG"),
                this.Title,
                MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                
                return false;
            }
            catch (Exception)
            {
                // The catch-all keeps any other failure from escaping the click handler and shows
                // the generic invalid-name message.
                NPMessageBox.Show(this,
                NPResourceUtilities.GetUIString("IDS_INVALID_FOLDER_NAME"),
                this.Title,
                MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                
                return false;
            }
        }
        
        #region INotifyPropertyChanged Members
        /// <summary>
        /// PropertyChanged handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Property changed event.
        /// </summary>
        /// <param name="property"></param>
        public void OnPropertyChanced(string property)
        {
            // The handler is null until a binding subscribes, so the check avoids a
            // NullReferenceException before the first subscription.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
		
		
		        /// <summary>
        /// Handle close event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Bound to ApplicationCommands.Close, so the command closes the window without setting
            // DialogResult.
            this.Close();
        }
		
	}
}
