/*
 * Shows a modal dialog where the user picks album names, either by typing them into an edit box or
 * by selecting rows in a sortable list, and hands them back through SelectedAlbums. The list is
 * bound to the PC source's albums, or to a list the caller supplies, in which case typing is
 * disabled. OK parses the typed text, then reuses the double-click handler to add the selected
 * rows' names and close with a true DialogResult. Loading and column header clicks both re-sort
 * the list's default collection view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Windows.Data;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPAttachAlbumDialog : NPDialogBase
    {
        /// <summary>
        /// Stays null until SetAlbums first runs, so SelectedAlbums returns null after Cancel or
        /// the close button.
        /// </summary>
        private List<string> _selAlbums;
        private List<NPSourceItem> _dataContext;

        public NPAttachAlbumDialog()
        {
            InitializeComponent();
            _dataContext = NPUIGlobals.Sources.PCSource.Albums;
            AlbumList.DataContext = _dataContext;
            AlbumList.Focus();
        }

        /// <summary>
        /// With a caller-supplied list the edit box is disabled, so only selected rows supply
        /// names.
        /// </summary>
        public NPAttachAlbumDialog(List<NPSourceItem> albums)
        {
            InitializeComponent();
            _dataContext = albums;
            AlbumList.DataContext = _dataContext;
            AlbumEdit.IsEnabled = false;
            AlbumList.Focus();
        }

        public List<string> SelectedAlbums 
        { 
            get
            {
                return _selAlbums;
            }
        }

        /// <summary>
        /// Appends rather than replaces, so one OK click can add the typed names followed by the
        /// selected rows' names; duplicates are kept.
        /// </summary>
        private void SetAlbums(List<string> albums)
        {
            if (_selAlbums == null)
            {
                _selAlbums = new List<string>();
            }
            foreach (var item in albums)
            {
                _selAlbums.Add(item);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> albums = StringUtilities.StringToList(AlbumEdit.Text);

                SetAlbums(albums);
                // The sender here is the dialog, not a ListView, so the handler skips its hit test
                // and never reads the null event args.
                TagList_MouseDoubleClick(this, null);
            }
            catch (Exception exception)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(exception);
                NPMessageBox.Show(this, NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), this.Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Workaround for 'NP - 1274 - PC - C4 - Can't create new tag using cursor key UP and Down arrow'
            // The 'SelectionChanged' event subscribed in 'Loaded' event of the dialog because even though,
            // the list is cleared on initial loading, the event is raised and it makes the explicit user's
            // 'SelectedIndex = -1' assignment failing. Subscribing the event in the 'Loaded' event doesn't
            // make the selection change event to be raised to update the selection state in other operations.
            AlbumList.SelectionChanged += AlbumList_SelectionChanged;
            AlbumList.SelectedIndex = -1;

            Sort("Name", ListSortDirection.Ascending);
        }

        private void AlbumList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Unselect button is enabled only while at least one row is selected.
            Unselect.IsEnabled = AlbumList.SelectedIndex >= 0;
        }

        private void TagList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click inside the list closes the dialog only when the point under the
            // cursor is a TextBlock; double-clicks on anything else in the list are ignored.
            if (sender is ListView && !(AlbumList.InputHitTest(e.GetPosition(sender as ListView)) is TextBlock))
                return;

            List<string> albums = new List<string>();
            for (int index = 0; index < AlbumList.SelectedItems.Count; ++index)
            {
                albums.Add((AlbumList.SelectedItems[index] as NPPCAlbumSourceItem).Name);
            }

            SetAlbums(albums);
            
            this.DialogResult = true;
            this.Close();
        }

        private void Unselect_All_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises SelectionChanged, which disables the Unselect button
            // again.
            AlbumList.SelectedIndex = -1;
            AlbumList.Focus();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog report false.
            Close();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Sorting

        private GridViewColumnHeader _lastHeaderClicked = null;
        /// <summary>
        /// These remember the previous header click so a repeat click on the same header flips the
        /// direction. The sort done on load does not set them, so the first Title click still sorts
        /// ascending.
        /// </summary>
        private ListSortDirection _lastDirection;

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null && 
                headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // For example, Title gives Ascending, Title again gives Descending, then Count
                // gives Ascending.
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
                // Headers are matched against the two named columns; a click on any other header
                // sorts nothing but still updates the remembered header and direction.
                if (headerClicked.Column.Header == this.Col_Title.Header)
                {
                    Sort("Name", direction);
                }
                if (headerClicked.Column.Header == this.Col_Count.Header)
                {
                    Sort("ItemCount", direction);
                }
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(AlbumList.ItemsSource);
            // Clearing first keeps a single sort key, so the new column fully replaces the
            // previous order.
            dataView.SortDescriptions.Clear();

            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }
       
        #endregion
    }
}
