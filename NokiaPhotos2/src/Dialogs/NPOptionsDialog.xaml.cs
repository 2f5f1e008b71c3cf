/*
 * Binds the option pages directly to the shared options controller, so edits land on it as they
 * are made and become permanent only when OK saves them. The web account manager runs inside a
 * frame on its own weblog controller and the shared Ovi controller. OK commits the manager's
 * changes after the options are saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.PCFramework.UI.Windows;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// The program options, edited on NPUIGlobals.OptionsController: OK saves them to the registry
    /// and tells the map of its categories; Cancel reads them back from the registry. The web
    /// accounts tab hosts the web account manager, whose edits OK saves.
    /// </summary>
    public partial class NPOptionsDialog : NPDialogBase
    {
        private readonly NPOptionsController _options;
        private readonly WebAccountManagerDialog _webAccounts;

        public NPOptionsDialog()
        {
            InitializeComponent();
            _options = NPUIGlobals.OptionsController;
            // The coordinate format combo offers exactly these three formats.
            CoordinateFormatCombo.ItemsSource = new[] {
                NPOptionsController.ENPCoordinateFormat.DegreesOnly,
                NPOptionsController.ENPCoordinateFormat.DegMin,
                NPOptionsController.ENPCoordinateFormat.DegMinSec };
            DataContext = _options;
            NPWeblogController weblogController = new NPWeblogController();
            // Init gets no arguments here; this controller is used only by the hosted account
            // manager.
            weblogController.Init(null, null);
            _webAccounts = new WebAccountManagerDialog(weblogController, NPUIGlobals.OviController);
            WebAccountsFrame.Content = _webAccounts;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The options are saved first, then the accounts, then the steps that read the
                // saved options; the timeline gets a copy of the phonebook search flag.
                _options.SaveData();
                _webAccounts.UpdateAccounts();
                _options.SetMapCategories();
                NPUIGlobals.TimelineController.SearchPhonebookEntries = _options.SearchPhonebookEntries;
                NPDialogResult = System.Windows.Forms.DialogResult.OK;
                // Setting DialogResult closes the dialog; after a logged failure it also closes,
                // with false.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                DialogResult = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Drops the edits still held in memory.
            _options.Init();
            Close();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            string property = (string)((FrameworkElement)sender).Tag;
            // The button's Tag names the option: SyncImageFolder picks the image box, and any
            // other tag picks the video box.
            TextBox box = property == "SyncImageFolder" ? SyncImageFolderBox : SyncVideoFolderBox;
            NFolderBrowserDialog dlg = new NFolderBrowserDialog();
            dlg.SelectedPath = box.Text;
            if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                box.Text = dlg.SelectedPath;
                // Pushes the chosen path to the bound option at once, instead of waiting for the
                // box to lose focus.
                box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
    }
}
