/*
 * Lets the user enter or edit a weblog account held in MainGrid's DataContext as an
 * NPWeblogAccount. On load, the stored password is copied into the password box and focus moves to
 * the server address. OK accepts only when all three fields are filled: it writes the password
 * back to the account, sets NPDialogResult to OK and closes. A help link opens its address in the
 * system browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Forms;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class AddBlogAccountDialog : NPDialogBase
    {
        public AddBlogAccountDialog()
        {            
            InitializeComponent();
            try
            {
                // The link target comes from a localized string. If the lookup or the Uri
                // constructor throws, for example on null or malformed text, a fixed fallback
                // address is used so the dialog still opens.
                HypLink.NavigateUri = new Uri(NPResourceUtilities.GetUIString("IDS_ADDBLOGACCOUNTDLG_LINK"));
            }
            catch
            {
                HypLink.NavigateUri = new Uri("http://support.example/photos");
            }
        }
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The password is copied by hand because PasswordBox.Password is not a dependency
            // property and cannot be data-bound.
            NPWeblogAccount theAccount = MainGrid.DataContext as NPWeblogAccount;
            Password.Password = theAccount.Password;
            ServerAddress.Focus();
        }
        
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each of the three fields must be non-empty. If any is empty, a message is shown,
                // the dialog stays open and the account is left untouched.
                if (ServerAddress.Text.Length == 0 ||
                            UserName.Text.Length == 0 ||
                            Password.Password.Length == 0
                    )
                {
                    NPMessageBox.Show(this,
                       NPResources.NPResourceUtilities.GetUIString("IDS_WEBLOG_ADD_ACCOUNT_MSG_EMPTY_FIELD"),
                       NPResources.NPResourceUtilities.GetUIString("dia_pub_add_weblog_error"));
                }
                else
                {
                    NPWeblogAccount theAccount = MainGrid.DataContext as NPWeblogAccount;
                    // The password is written back only on accept, so closing by any other route
                    // keeps the account's old Password.
                    theAccount.Password = Password.Password.ToString();
                    // NPDialogResult is set before Close so that OK is already in place when the
                    // dialog finishes closing.
                    NPDialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown to the user. The dialog stays open and no result
                // is set.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), NPResourceUtilities.GetUIString("ida_pub_add_weblog_error"), MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                return;
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyplink_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start on a URL hands it to the shell's default handler. A failure is
                // logged and shown rather than thrown.
                System.Diagnostics.Process.Start(HypLink.NavigateUri.AbsoluteUri); // Launch the URL in a browser
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), NPResourceUtilities.GetUIString("ida_pub_add_weblog_error"), MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                return;
            }            
        }
        
    }
}
