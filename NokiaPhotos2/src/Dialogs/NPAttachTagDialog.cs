/*
 * Lets the user pick existing tags from a list or type new ones, and collects every chosen tag in
 * SelectedTags. Unless the don't-store flag is set, each chosen tag is also attached to the items
 * that were selected when the dialog was built. The list binds to either the location or the
 * content tag collection of the shared tag controller. It can be re-sorted by clicking the Title
 * or LinkCount headers. The OK button creates tags from the typed text and then reuses the
 * double-click handler, which adds the list's selected tags and closes the dialog.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;

using Nokia.NokiaPhotos.NPResources;
namespace Nokia.NokiaPhotos.Dialogs
{
	public partial class NPAttachTagDialog : NPDialogBase
	{
		// constructor
		public NPAttachTagDialog(bool bLocationTagDlg)
		{
            // The flag chooses which tag collection the list binds to. The current selection is
            // captured here, so later selection changes in the main window do not affect which
            // items the tags are attached to.
            NPDataLayerController.PopulateTagViewSync();
            InitializeComponent();

            selection = NPUIGlobals.GetCurrentSelection();

            NPDataLayerController.PopulateTagViewSync();
            TagList.DataContext = NPUIGlobals.TagController;
            _isLocationTagDlg = bLocationTagDlg;
            if (bLocationTagDlg)
            {
                this.Title = NPResourceUtilities.GetUIString("IDS_EDIT_ATTACHLOCATION");
                TagList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LocationTags"));
            }
            else
            {
                TagList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ContentTags"));
            }
            TagList.SelectedIndex = -1;
            TagList.Focus();
        }

        /// <summary>
        /// With bDontStoreValues true, chosen tags are only gathered in SelectedTags and never
        /// attached to the selection. Finishing through the list or OK also sets DialogResult to
        /// true so the caller can read SelectedTags.
        /// </summary>
        public NPAttachTagDialog(bool bLocationTagDlg, bool bDontStoreValues)
        {
            NPDataLayerController.PopulateTagViewSync();
            _DontStore = bDontStoreValues;
            InitializeComponent();

            selection = NPUIGlobals.GetCurrentSelection();

            TagList.DataContext = NPUIGlobals.TagController;
            _isLocationTagDlg = bLocationTagDlg;
            if (bLocationTagDlg)
            {
                this.Title = NPResourceUtilities.GetUIString("IDS_EDIT_ATTACHLOCATION");
                TagList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LocationTags"));
            }
            else
            {
                TagList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ContentTags"));
            }
            TagList.SelectedIndex = -1;
            TagList.Focus();
        }

        /// <summary>
        /// Only ever appended to, so typed tags and list picks from one OK click both end up here,
        /// and a second SetTags call adds to rather than replaces earlier tags.
        /// </summary>
        List<Controllers.NPTagData> _selTags = new List<Controllers.NPTagData>();
        public List<Controllers.NPTagData> SelectedTags
        {
            get { return _selTags;}
        } 

        /// <summary>
        /// GUIDs of the items selected at construction; SetTags links each chosen tag to all of
        /// these.
        /// </summary>
        private List<string> selection = null;

        private Boolean _isLocationTagDlg;
        private Boolean _DontStore;
        /// <summary>
        /// The last header and direction are remembered so that a repeat click on the same header
        /// flips the order instead of starting over.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Appends each tag to SelectedTags and, unless storing is off, links it to every GUID in
        /// the captured selection. An empty list changes nothing.
        /// </summary>
        private void SetTags(List<NPTagData> tags)
        {
            foreach (NPTagData tag in tags)
            {
                _selTags.Add(tag);
                //Add the tag to the selected items
                if (!_DontStore)
                {
                    tag.AddItemsFromGUIDs(selection);
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reset the selection
            TagList.SelectedIndex = -1;
            // Disable un-select button
            Unselect.IsEnabled = false;
            // Sort in Ascending ordered by title on init
            Sort("Title", ListSortDirection.Ascending);

            // The handler is attached after the reset, so Unselect starts disabled and is only
            // enabled by a later selection.
            TagList.SelectionChanged += new SelectionChangedEventHandler(TagList_SelectionChanged);
        }

        /// <summary>
        /// Selection change event handler.
        /// Control the Unselect button status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TagList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Unselect.IsEnabled = TagList.SelectedIndex >= 0;
        }

        /// <summary>
        /// OK button click event handler.
        /// Verify input tags and return the selected
        /// tags with adding the selection items.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Typed text is split into names by StringToList, and each name becomes a new empty
            // tag of the dialog's kind, location or content.
            List<string> inputTags = StringUtilities.StringToList(TagEdit.Text);
            List<NPTagData> selTags = new List<NPTagData>();
            foreach (string inputTag in inputTags)
            {
                string tagName;
                // A name longer than 255 characters is cut to its first 254. For example, a
                // 300-character name becomes 254 characters.
                if (inputTag.Length > 255)
                {
                    tagName = inputTag.Substring(0, 254);
                }
                else
                {
                    tagName = inputTag;
                }

                ENPTagType type = _isLocationTagDlg ?
                    ENPTagType.LocationTag : ENPTagType.ContentTag;

                NPTagData tag = NPUIGlobals.TagController.CreateNewEmptyTag(tagName, type, null);

                // CreateNewEmptyTag can return null, and such names are skipped rather than added.
                if (tag != null)
                {
                    selTags.Add(tag);
                }
            }

            SetTags(selTags);
            // Passing the dialog instead of the ListView as sender skips every hit-test check, so
            // the null event args are never read. The list's current selection is then added and
            // the dialog closes, even when nothing is selected.
            TagList_MouseDoubleClick(this, null);
        }

        /// <summary>
        /// Unselect button click event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Unselect_All_Click(object sender, RoutedEventArgs e)
        {
            TagList.SelectedIndex = -1;
            Unselect.IsEnabled = false;
            TagList.Focus();
        }

        /// <summary>
        /// Column click handler. Sort by indivudual column.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Clicks bubble up from every header. The padding header beyond the last column is
            // ignored, so clicking empty header space does not sort.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // A new header always starts ascending. Clicking Title, Title, then LinkCount
                    // gives Ascending, Descending, then Ascending.
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // Headers are matched by reference against the named columns. Another column
                    // sorts nothing but still becomes the last header clicked.
                    if (headerClicked.Column.Header == Col_Title.Header)
                    {
                        Sort("Title", direction);
                    }

                    if (headerClicked.Column.Header == Col_LinkCount.Header)
                    {
                        Sort("LinkCount", direction);
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        /// <summary>
        /// A helper sorting method.
        /// </summary>
        /// <param name="sortBy"></param>
        /// <param name="direction"></param>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Sorting works on the default collection view of the bound tag collection, so only
            // the display order changes. Clearing first keeps a single sort key, and sortBy must
            // name an NPTagData property.
            ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(TagList.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void TagList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // For a double-click on the list, only a hit on a TextBlock counts; double-clicks on
            // empty space or other elements are ignored.
            if (sender is ListView && !(TagList.InputHitTest(e.GetPosition(sender as ListView)) is TextBlock))
            
                return;
            List<NPTagData> tags = new List<NPTagData>();
            if (sender is ListView)
            {
                GridView headerGridView = (sender as ListView).View as GridView;
                TextBlock HeaderText = TagList.InputHitTest(e.GetPosition(sender as ListView)) as TextBlock;
                // A TextBlock whose text equals a column header's text is treated as a header
                // double-click and ignored, so header double-clicks do not close the dialog.
                foreach (GridViewColumn c in headerGridView.Columns)
                {
                    if ((string)c.Header == HeaderText.Text)
                        return;
                }
            }
            // An empty selection only aborts a list double-click. The OK path continues and closes
            // with whatever typed tags it already stored.
            if (TagList.SelectedItems.Count == 0 && sender is ListView)
            {
                return;
            }
            else
            {
               
                for (int i = 0; i < TagList.SelectedItems.Count; ++i)
                {
                    tags.Add(TagList.SelectedItems[i] as NPTagData);
                }
                SetTags(tags);
                // DialogResult is only set in don't-store mode. In normal mode the tags are
                // already attached by SetTags, and the dialog closes without a result.
                if (_DontStore)
                    DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Cancel button event handler.
        /// Close the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Dialog Close event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The help topic matches the dialog's kind, location or content tags.
        /// </summary>
        private void OnHelp(object sender, RoutedEventArgs e)
        {
            if (_isLocationTagDlg)
            {
                WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_ATTACH_LOC_TAG);
            }
            else
            {
                WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_ATTACH_CONT_TAG);
            }
        }
    }
}
