/*
 * Code-behind for a properties dialog for a source item, with a name box and optional location,
 * contents, creation date and watch-folder rows. Callers create it, optionally with a name-check
 * callback, and call the setters before showing it. Each text setter reveals its row only for a
 * non-empty string. Pressing OK runs the callback on the entered name and keeps the dialog open if
 * the name is refused. Any other close source closes without setting an OK result.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Nokia.PCFramework.UI;
using Nokia.PCFramework.UI.Controls;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Interaction logic for NPSourceItemPropertiesDialog.xaml
    /// </summary>
    public partial class NPSourceItemPropertiesDialog : NPDialogBase 
    {
        /// <summary>
        /// When null, any name is accepted on OK.
        /// </summary>
        private VerifyNameCallBack _callback;
        /// <summary>
        /// The parameterless constructor keeps this true, so the whole name starts selected.
        /// </summary>
        private bool selectAll = true;
        NPHelpTopicIDs _helptopic;

        public NPSourceItemPropertiesDialog()
        {
            InitializeComponent();
        }
        public NPSourceItemPropertiesDialog(VerifyNameCallBack cb, bool selAll)
        {
            InitializeComponent();
            _callback = cb;
            selectAll = selAll;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SourceName.Focus();
            if (selectAll)
            {
                SourceName.SelectAll();
            }
            else
            {
                // The caret is placed after the last character so that typing appends to the
                // existing name.
                SourceName.CaretIndex = SourceName.Text.Length;
            }
        }

        void OnClose(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == ok_btn)
            {
                // Marking the event handled stops it from routing further, and the return skips
                // Close so the user can correct the name.
                if (_callback != null && !_callback(SourceName.Text))
                {
                    e.Handled = true;
                    SourceName.SelectAll();
                    SourceName.Focus();
                    return;
                }
                // NPDialogResult is set only on this path; Cancel or any other source closes
                // without setting it.
                NPDialogResult = System.Windows.Forms.DialogResult.OK;
            }
            Close();
        }
        public void SetLocation(string loc)
        {
            if (loc != null && loc.Length > 0)
            {
                LocationTxt.Text = loc;
                LocationTxt.Visibility = Visibility.Visible;
                location_caption.Visibility = Visibility.Visible;
            }
        }
        public void SetItemCounts(string counts)
        {
            if (counts != null && counts.Length > 0)
            {
                ContainsTxt.Text = counts;
                ContainsTxt.Visibility = Visibility.Visible;
                contains_caption.Visibility = Visibility.Visible;
            }
        }
        public void SetCreationDate(string creation)
        {
            if (creation != null && creation.Length > 0)
            {
                CreatedTxt.Text = creation;
                CreatedTxt.Visibility = Visibility.Visible;
                creation_caption.Visibility = Visibility.Visible;
            }
        }
        public void SetHelpTopic(NPHelpTopicIDs topic)
        {
            _helptopic = topic;
            // Help is bound only when a topic is set. Each call adds another binding, and the Help
            // command, which is F1 by default, opens the stored topic.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnHelp));
        }
        public void HideCancel()
        {
            CancelButton.Visibility = Visibility.Hidden;
        }
        public void ShowWatchCheckBox()
        {
            CheckboxWatchFolder.Visibility = Visibility.Visible;
        }
        public void DisableWatchCheckBox()
        {
            CheckboxWatchFolder.IsEnabled = false;
            // Hidden rather than collapsed keeps the checkbox's space in the layout, and the
            // explanatory message is shown in its place.
            CheckboxWatchFolder.Visibility = Visibility.Hidden;

            MessageWatchFolder.Visibility = Visibility.Visible;
        }
        public bool IsWatched
        {
            get 
            { 
                // IsChecked is a nullable bool, so an indeterminate (null) state reads as not
                // watched, just like unchecked.
                return (CheckboxWatchFolder.IsChecked==true && CheckboxWatchFolder.IsChecked!=null);
            }
            set
            {
                CheckboxWatchFolder.IsChecked = value;
            }
        }
        private void OnHelp(object sender, RoutedEventArgs e)
        {
            Nokia.NokiaPhotos.Utilities.WinHelp.ShowNokiaPhotosHelp(_helptopic);
        }
    }
}
