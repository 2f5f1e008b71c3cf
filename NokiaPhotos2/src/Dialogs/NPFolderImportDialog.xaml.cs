/*
 * Lets the user pick a folder to import from and manages the list of watched folders. The list is
 * bound to the shared folder watch controller's Folders. The browse button fills SelectedPath and
 * the path box, and WatchFolder reports the radio choice to the caller. Clicking a folder's remove
 * label asks for confirmation, then removes that folder through the controller and rebinds the
 * list.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;

using Nokia.NokiaPhotos;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Data;
using Nokia.PCFramework;
using Nokia.PCFramework.UI;
using Nokia.PCFramework.UI.Controls;
using Label = System.Windows.Controls.Label;

namespace Nokia.NokiaPhotos.Dialogs
{
	public partial class NPFolderImportDialog : NPDialogBase
	{
		private String _selectedPath = "";
		private NPFolderWatchController _watchController = NPUIGlobals.FolderWatchController;
		
		public NPFolderImportDialog()
		{
			this.InitializeComponent();
			this.DataContext = (this);
			_folderItems.ItemsSource = _watchController.Folders;
		}

		public string SelectedPath
		{
			get { return _selectedPath; }
			set { _selectedPath = value; }
		}

		public bool WatchFolder
		{
			get
			{
				bool? val = radioWatchFolder.IsChecked;
				// An unchecked radio button and an indeterminate (null) one both read as false.
				bool rVal = (val.GetValueOrDefault() && val.HasValue);

				return (rVal);
			}
		}


		public void OnBtnClicked(object sender, RoutedEventArgs e)
		{
			if (e.Source == _btnOk)
			{
				// Any other button closes the dialog without setting an OK result.
				this.NPDialogResult = System.Windows.Forms.DialogResult.OK;
			}
			this.Close();

		}

		private void OnBrowseClicked(object sender, RoutedEventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			// A previous choice seeds the browser so it opens at that folder.
			if (_selectedPath != null && _selectedPath.Length > 0)
			{
				folderBrowserDialog.SelectedPath = _selectedPath;
			}

			DialogResult dialogResult = folderBrowserDialog.ShowDialog();

			if (dialogResult == System.Windows.Forms.DialogResult.OK)
			{
				// DirectoryInfo turns the chosen path into its full form before it is stored and
				// shown.
				System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(folderBrowserDialog.SelectedPath);
				this.SelectedPath = dirInfo.FullName;
				_ImportPath.Text = dirInfo.FullName;
			}
		}


		// Mouse over the remove file label
		private void Label_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Label lbl = (Label)sender;
			lbl.Foreground = Brushes.Red;
		}

		// Mouse leaves the remove file label
		private void Label_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Label lbl = (Label)sender;
			lbl.Foreground = Brushes.Blue;
		}

		// Ask user if they really want to remove a watch folder
		private void Label_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The label's Tag carries the watched folder path; it is shown under the warning and
			// passed to RemoveFolder.
			Label lbl = (Label)sender;
			String warning = NPResourceUtilities.GetUIString("IDS_REMOVE_WATCH_FOLDER_WARNING");
			warning += "\r\n";
			warning += lbl.Tag.ToString();

			MessageBoxResult result = NPMessageBox.Show(
				this,
				warning,
				NPResourceUtilities.GetUIString("IDS_REMOVE_WATCH_FOLDER_DLG"),
				MessageBoxButton.YesNo,
				ENPMessageBoxIcon.IconExclamation
				);

			if(result == MessageBoxResult.Yes)
			{
				_watchController.RemoveFolder(lbl.Tag.ToString());

				// ensure the items are refreshed.
				_folderItems.ItemsSource = null;
				// Clearing to null first makes the reassignment take effect, because setting the
				// same collection instance again would not rebuild the list.
				_folderItems.ItemsSource = _watchController.Folders;
			}

		}
	}
}
