using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Lets the user pick one of the feeds found on a page; GetSelection returns its address.
    /// Entries without an address (the "no feeds" line) cannot be chosen.
    /// </summary>
    public partial class NPWebFeedSelectorDialog : NPDialogBase
    {
        public NPWebFeedSelectorDialog(List<NPFeedCandidate> candidates)
        {
            InitializeComponent();
            feedList.ItemsSource = candidates;
            if (candidates.Count > 0)
                feedList.SelectedIndex = 0;
        }

        public string GetSelection()
        {
            NPFeedCandidate selected = feedList.SelectedItem as NPFeedCandidate;
            return selected != null ? selected.Address : "";
        }

        private void FeedList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            OKButton.IsEnabled = !string.IsNullOrEmpty(GetSelection());
        }

        private void FeedList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OKButton.IsEnabled)
                OKButton_Click(sender, e);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            NPDialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
