/*
 * Code-behind for a folder picker dialog that wraps an NExplorerControl. SelectedFolder reads and
 * writes the control's selection. Cancel and Ok record their outcome in
 * NFolderBrowserDialog.result before closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Nokia.PCFramework.UI.Controls;

namespace Nokia.PCFramework.UI.Windows
{
#pragma warning disable 1591

    // Interaction logic for FolderBrowse.xaml
    internal partial class FolderBrowse : NDialog
    {
        public string SelectedFolder
        {
            get
            {
                return ExplorerControl.SelectedFolder;
            }
            set
            {
                ExplorerControl.SelectedFolder = value;
            }
        }

        public FolderBrowse()
        {
            InitializeComponent();
            // Opening a folder in the control closes the dialog without setting result.
            ExplorerControl.FolderOpenedEvent += new NExplorerControl.FolderOpenedEventHandler(ExplorerControl_FolderOpenedEvent);
        }

        void ExplorerControl_FolderOpenedEvent()
        {
            this.Close();
        }
      
        private void New_Folder(object sender, RoutedEventArgs e)
        {
            ExplorerControl.CreateNewFolder();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            NFolderBrowserDialog.result = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Syncs the control's selection before it is checked.
            ExplorerControl.UpdateSelectedFolder();
            // While the "Computer" root is selected, Ok does nothing and the dialog stays open.
            if (ExplorerControl.SelectedFolder != "Computer")
            {
                NFolderBrowserDialog.result = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }
    }

#pragma warning restore 1591
}
