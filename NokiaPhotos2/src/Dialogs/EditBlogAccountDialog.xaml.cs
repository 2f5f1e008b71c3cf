/*
 * Lets the user edit a weblog account that is bound as the Grid's DataContext. On load, the
 * password box is filled from the account. On OK, the password is copied back only when the server
 * address, user name and password are all non-empty. Otherwise a message is shown and the dialog
 * stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.ClassLibrary;

namespace Nokia.NokiaPhotos.Dialogs
{
	/// <summary>
	/// Interaction logic for NPEditBlogAccount.xaml
	/// </summary>
	public partial class EditBlogAccountDialog : NPDialogBase
	{
		public EditBlogAccountDialog()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// The password is copied by hand because a PasswordBox's Password is not a bindable
        /// dependency property, so the DataContext must already hold an NPWeblogAccount by the time
        /// the window loads.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            NPWeblogAccount account = this.Grid.DataContext as NPWeblogAccount;
            this.Password.Password = account.Password;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((this.ServerAddress.Text.Length == 0) || (this.UserName.Text.Length == 0) || this.Password.Password.Length == 0)
                {
                    NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_WEBLOG_ADD_ACCOUNT_MSG_EMPTY_FIELD"), NPResourceUtilities.GetUIString("dia_pub_editweblogaccountdetails_error"));
                }
                else
                {
                    NPWeblogAccount account = this.Grid.DataContext as NPWeblogAccount;
                    // The password reaches the account only on a valid OK, so closing any other
                    // way leaves the stored password unchanged.
                    account.Password = this.Password.Password.ToString();
                    // The result goes in NPDialogResult, a Windows Forms DialogResult, rather than
                    // in the WPF DialogResult property.
                    this.NPDialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported with a generic alert, and the dialog stays
                // open.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), this.Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
