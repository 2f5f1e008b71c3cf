using System.Windows;
using System.Windows.Input;
using Nokia.NokiaPhotos.Controllers;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Batch edit of the location tags (locationTags true) or content tags of the selection: the
    /// caller fills tag_list with the shared tags as a comma-separated list and reads it back when
    /// NPDialogResult is OK. Existing tags of the kind can be added from the list.
    /// </summary>
    public partial class NPCommonTagsDialog : NPDialogBase
    {
        public NPCommonTagsDialog(bool locationTags)
        {
            InitializeComponent();
            existingTags.ItemsSource = locationTags ? NPUIGlobals.TagController.LocationTags : NPUIGlobals.TagController.ContentTags;
            this.Loaded += delegate { tag_list.Focus(); tag_list.CaretIndex = tag_list.Text.Length; };
        }

        private void ExistingTags_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            NPTagData tag = existingTags.SelectedItem as NPTagData;
            if (tag == null)
                return;
            string text = tag_list.Text.TrimEnd(' ', ',');
            tag_list.Text = text.Length == 0 ? tag.Title : text + "," + tag.Title;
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
