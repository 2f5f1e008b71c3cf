/*
 * Wraps a FolderBrowse window behind a dialog-style API that mirrors the Windows Forms folder
 * browser.
 */
using System.Windows.Forms;
using System.Windows;

namespace Nokia.PCFramework.UI.Windows
{
    public class NFolderBrowserDialog
    {
        FolderBrowse m_objFolderBrowse;
        public NFolderBrowserDialog()
        {
            m_objFolderBrowse = new FolderBrowse();
        }
        public DialogResult ShowDialog()
        {
            m_objFolderBrowse.ShowDialog();
            // The result comes from the static field shared by all instances, not from the
            // window's own ShowDialog; it starts as Cancel.
            return result;
        }

        public DialogResult ShowDialog(System.Windows.Window owner)
        {
            m_objFolderBrowse.Owner = owner;
            m_objFolderBrowse.ShowDialog();
            return result;
        }
        /// <summary>
        /// Internal and static, so code elsewhere in the assembly can set it, and every instance
        /// reads the same value.
        /// </summary>
        internal static DialogResult result = DialogResult.Cancel;
        #region Properties
       
     
        public string SelectedPath
        {
            get { return this.m_objFolderBrowse.SelectedFolder; }
            set { this.m_objFolderBrowse.SelectedFolder = value; }
        }
        public bool ShowNewFolderButton
        {
            get
            {
                // Reads true only when the button is Visible; Hidden or Collapsed both read as
                // false.
                if (this.m_objFolderBrowse.New_Folder_NButton.Visibility == Visibility.Visible)
                return true;
                else
                    return false;
            }
            set
            {
                // Setting false collapses the button, so it also gives up its layout space.
                if (value)
                    this.m_objFolderBrowse.New_Folder_NButton.Visibility = Visibility.Visible;
                else
                    this.m_objFolderBrowse.New_Folder_NButton.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
