/*
 * Backs a page that lists the accounts held by the weblog and second account controllers and lets
 * the user edit, remove and add them. LoadAccountList builds _accounts as wrapper objects whose ID
 * is their position, weblog accounts first, and the control handlers parse each control's Tag as
 * an index into that list to read or write password and image size. Removal deletes through the
 * matching controller and renumbers the IDs so they stay equal to the positions. UpdateAccounts is
 * a separate step that copies edited values from dirty wrappers back to the account objects and
 * saves them through the controllers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Controllers;
using Nokia.PCFramework.OviShareNet;
using Nokia.PCFramework.UI.Controls;
using System.Diagnostics;
using System.Windows.Input;
namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class WebAccountManagerDialog : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Wrappers shown in the list; list controls locate their wrapper by using their parsed Tag
        /// as an index here.
        /// </summary>
        List<NPWebAccountUIObject> _accounts;
        NPWeblogController _webBlogController;
        NPOviController _oviController;

        public List<NPWebAccountUIObject> Accounts { get { return _accounts; } }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
            // A List raises no change notifications, so for Accounts the items control's
            // DataContext is cleared and set again to make it rebind and regenerate its items.
            if (prop == "Accounts")
            {
                ictrl.DataContext = null;
                ictrl.DataContext = this;
            }
        }

        public WebAccountManagerDialog(NPWeblogController webBlogController, NPOviController oviController)
        {
            _webBlogController = webBlogController;
            _oviController = oviController;
            _accounts = new List<NPWebAccountUIObject>();
            this.InitializeComponent();
            this.DataContext = this;
            // Must follow InitializeComponent, which creates ictrl; LoadAccountList also relies on
            // ictrl through OnPropertyChanged.
            ictrl.DataContext = this;
            LoadAccountList();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PasswordBox box = (sender as System.Windows.Controls.PasswordBox);
            if (box != null)
            {
                // The Tag must hold an integer string within the list's range; int.Parse throws on
                // anything else.
                _accounts[int.Parse(box.Tag.ToString())].Password = box.Password;
            }
        }

        private void OnPasswordBoxLoaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PasswordBox box = (sender as System.Windows.Controls.PasswordBox);

            if (box != null)
            {
                // The box is filled from the wrapper here because PasswordBox.Password cannot be
                // data-bound in WPF.
                box.Password = _accounts[int.Parse(box.Tag.ToString())].Password;
            }
        }

        private void OnComboChanged(object sender, RoutedEventArgs e)
        {
            ComboBox box = (sender as ComboBox);
            if (box != null)
            {
                // Image size is stored as the combo box's selected index.
                _accounts[int.Parse(box.Tag.ToString())].ImageSize = box.SelectedIndex;
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            ComboBox box = (sender as ComboBox);
            if (box != null)
            {
                box.SelectedIndex = _accounts[int.Parse(box.Tag.ToString())].ImageSize;
            }
        }

        private void OnToolTipOpened(object sender, RoutedEventArgs e)
        {
            NToolTip toolTip = (sender as NToolTip);
            if (toolTip != null)
            {
                NButton btn = (NButton)toolTip.PlacementTarget;
                if (btn != null)
                {
                    // The tooltip names the action the button will take, hiding or showing
                    // details, based on the wrapper's current DetailVisibility.
                    if (_accounts[int.Parse(btn.Tag.ToString())].DetailVisibility == Visibility.Visible)
                    {
                        toolTip.Content = NPResourceUtilities.GetUIString("IDS_TOOLTIP_HIDE_DETAILS");
                    }
                    else
                    {
                        toolTip.Content = NPResourceUtilities.GetUIString("IDS_TOOLTIP_SHOW_DETAILS");
                    }
                }
            }

        }

        /// <summary>
        /// Handle removal
        /// </summary>
        public void On_Remove_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (sender as System.Windows.Controls.Button);
            bool modified = false;

            if (btn != null && NPMessageBox.Show(NPUIGlobals.MainWindow,
                                                 NPResourceUtilities.GetUIString("dia_pub_remove_account_conf_text"),
                                                NPResourceUtilities.GetUIString("dia_pub_remove_account_conf_title"),
                                                 MessageBoxButton.YesNo, ENPMessageBoxIcon.IconAlert) == MessageBoxResult.Yes)
            {
                // The button's DataContext is the wrapper item; exact type checks on its
                // AccountObject decide which controller deletes the underlying account.
                NPWebAccountUIObject account = (NPWebAccountUIObject)(sender as System.Windows.Controls.Button).DataContext;

                if (account.AccountObject.GetType() == typeof(NPWeblogAccount))
                {
                    _webBlogController.DeleteAccount((NPWeblogAccount)(account.AccountObject));
                    _accounts.Remove(account);
                    modified = true;
                }
                if (account.AccountObject.GetType() == typeof(NPOviAccount))
                {
                    _oviController.DeleteAccount((NPOviAccount)(account.AccountObject));
                    _accounts.Remove(account);
                    modified = true;
                }
                if (modified)
                {
                    // Keeps IDs equal to positions; removing ID 1 from IDs 0, 1, 2 leaves two
                    // wrappers renumbered 0 and 1.
                    RenumberIds();
                }
                OnPropertyChanged("Accounts");
            }
        }

        public void UpdateAccounts()
        {
            // Only wrappers flagged IsDirty are saved, and each passes its ServerConnectionNeeded
            // flag to the controller's UpdateAccount.
            foreach (NPWebAccountUIObject currentAccount in _accounts)
            {
                if (currentAccount.IsDirty)
                {
                    object accObject = currentAccount.AccountObject;
                    
                    if (accObject.GetType() == typeof(NPWeblogAccount))
                    {
                        
                            ((NPWeblogAccount)accObject).Password = currentAccount.Password;
                            ((NPWeblogAccount)accObject).Username = currentAccount.UserName;
                            ((NPWeblogAccount)accObject).ImageSize = currentAccount.ImageSize;
                            _webBlogController.UpdateAccount((NPWeblogAccount)accObject, currentAccount.ServerConnectionNeeded);
                    }
                    if (accObject.GetType() == typeof(NPOviAccount))
                    {
                        // A wait cursor is shown for the second controller's update and cleared
                        // after it, whether it succeeded or not.
                        Mouse.OverrideCursor = Cursors.Wait;
                        ((NPOviAccount)accObject).Password = currentAccount.Password;
                        ((NPOviAccount)accObject).UserName = currentAccount.UserName;
                        ((NPOviAccount)accObject).ImageSize = currentAccount.ImageSize;
                        try
                        {
                            _oviController.UpdateAccount((NPOviAccount)accObject, currentAccount.ServerConnectionNeeded);
                        }
                        catch (OviShareNetAPIException apiException)
                        {
                            // The cursor is cleared before the message box; the failure is
                            // reported and the loop goes on with the next account.
                            Mouse.OverrideCursor = null;
                            NPMessageBox.Show(NPUIGlobals.MainWindow,
                                apiException.Message,
                                NPResourceUtilities.GetUIString("IDS_ADD_OVI_ACCOUNT_FAIL"),
                                MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                        }
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers ID's of list items after removal of an account
        /// </summary>
        private void RenumberIds()
        {
            if (_accounts != null)
            {
                int count = 0;
                foreach (NPWebAccountUIObject currentAccount in _accounts)
                {
                    currentAccount.ID = count++;
                }
            }
        }

        public void On_Add_Account(object sender, RoutedEventArgs e)
        {
            NPAddNewWebServiceDialog dia = new NPAddNewWebServiceDialog(_webBlogController, _oviController);
            // A true result (OK or Yes) rebuilds the whole list from the controllers, replacing
            // the wrappers and any edits in them that UpdateAccounts has not yet saved.
            bool retVal = dia.NPShowDialog();
            if (retVal == true)
            {
                LoadAccountList();
            }
        }


        private void LoadAccountList()
        {
            _accounts.Clear();
            foreach (var current in _webBlogController.Accounts)
            {
                // The ID is _accounts.Count before the add, so IDs run 0, 1, 2 and onward in list
                // order.
                _accounts.Add(new NPWebAccountUIObject(_accounts.Count, current.Title, current.Username, current.Password, current.ImageSize, current));
            }
            foreach (var current in _oviController.Accounts)
            {           
                // The title is a fixed prefix followed by the account's user name.
                _accounts.Add(new NPWebAccountUIObject(_accounts.Count, "Share on Ovi - " + current.UserName, current.UserName, current.Password, current.ImageSize, current));
            }

            OnPropertyChanged("Accounts");
        }

        void OnClickLink(object sender, RoutedEventArgs e)
        {
            // Opens the address taken from the localized string resource with its default handler,
            // then marks the event handled.
            Process.Start(NPResourceUtilities.GetUIString("IDS_ADDBLOGACCOUNTDLG_LINK"));
            e.Handled = true;
        }

    }
}
