/*
 * Lets the user enter a link and accepts it only when the text parses as a URI, then sets
 * DialogResult to true. The caret starts after any preset text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using System;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPHyperlinkDialog : NPDialogBase
    {
		public NPHyperlinkDialog()
        {
            this.InitializeComponent();
            
            LinkText.CaretIndex = LinkText.Text.Length;
            LinkText.Focus();
		}

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                // The Uri is built only to validate the text. Text that is not an absolute URI,
                // such as "example", throws UriFormatException and leaves the dialog open with no
                // message, while other errors are logged and reported.
                Uri link = new Uri(LinkText.Text);
            }
            catch (UriFormatException)
            {
                return;
            }
            catch (Exception ex1)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex1);
                NPMessageBox.Show(this,
                                           NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), Title,
                                           MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                return;
            }
            this.DialogResult = true;
            Close();
        }
    }
}
