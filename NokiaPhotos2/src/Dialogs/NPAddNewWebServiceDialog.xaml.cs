/*
 * Adds one web account and closes with NPDialogResult OK only when the chosen path reports
 * success; otherwise an error is shown and the dialog stays open for another try.
 */
using System;
using System.Windows;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Adds a web account: a weblog account through AddBlogAccountDialog and the weblog
    /// controller, or a sharing-service account (user name and password, checked by logging in)
    /// through the Ovi controller. NPDialogResult is OK when an account was added.
    /// </summary>
    public partial class NPAddNewWebServiceDialog : NPDialogBase
    {
        private readonly NPWeblogController _weblogController;
        private readonly NPOviController _oviController;

        public NPAddNewWebServiceDialog(NPWeblogController weblogController, NPOviController oviController)
        {
            InitializeComponent();
            _weblogController = weblogController;
            _oviController = oviController;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool added;
                if (OviChoice.IsChecked == true)
                {
                    // The user name is trimmed, but the password is passed exactly as typed.
                    added = _oviController.AddAccount(OviUserName.Text.Trim(), OviPassword.Password, 0);
                }
                else
                {
                    NPWeblogAccount account = new NPWeblogAccount();
                    AddBlogAccountDialog dlg = new AddBlogAccountDialog();
                    dlg.DataContext = account;
                    // Short-circuit: the weblog controller stores the account only when the user
                    // confirmed the blog dialog, so cancelling it counts as not added and shows
                    // the error.
                    added = dlg.NPShowDialog() && _weblogController.UpdateAccount(account, true);
                }
                if (!added)
                {
                    NPMessageBox.Show(this, NPResourceUtilities.GetUIString("dia_pub_add_weblog_error"), Title);
                    return;
                }
                NPDialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported with a generic message; NPDialogResult stays
                // unset and the dialog stays open.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Closes without setting NPDialogResult.
            Close();
        }
    }
}
