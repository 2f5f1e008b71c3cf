/*
 * A dialog for entering a tag name that focuses and selects the text when loaded. OK is enabled
 * only while the trimmed text is non-empty; it trims the text and closes with a true result. If
 * that fails, it logs the error, shows a message and closes with false. Cancel and the close
 * command close without setting a result.
 */
using System.Windows;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Utilities;
using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Interaction logic for NPRenameTagDialog.xaml
    /// </summary>
    public partial class NPRenameTagDialog : NPDialogBase
    {
        public NPRenameTagDialog()
        {
            this.InitializeComponent();

            this.Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            TagName.Focus();
            TagName.SelectAll();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimmed before closing so the caller reads the name without surrounding spaces.
                TagName.Text = TagName.Text.Trim();
                DialogResult = false;
                DialogResult = true;
                Close();
            }
            catch (System.Exception x)
            {
                // Logged only, then the user gets the generic error text with this dialog as
                // owner.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(x);

                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), this.Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                DialogResult = false;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TagName_Changed(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text keeps OK disabled.
            OKButton.IsEnabled = (e.OriginalSource as TextBox).Text.Trim().Length > 0;
        }
    }
}
