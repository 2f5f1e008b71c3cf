/*
 * Shows and edits the properties of one item in a dialog whose DataContext is an
 * NPItemPropertiesController. The controller supplies the current item and receives dirty flags
 * and the save call. When the window loads, PopulateData fills the title and description, creation
 * date, tags and albums, the location tab and the EXIF row shading. It makes fields read-only when
 * the selected source's data store is remote or the content type does not allow editing. Change
 * handlers are attached only after the fields are filled and then mark the controller dirty. OK
 * and Apply save and take a new snapshot of the tag and album text; every path that closes the
 * dialog clears the controller first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Controllers;
using LBContentTypeLib;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Data;
using System.Collections.Generic;
using Nokia.NokiaPhotos.Controls;

namespace Nokia.NokiaPhotos.Dialogs
{
    /// <summary>
    /// Interaction logic for NPItemPropertiesDialog.xaml
    /// </summary>
    public partial class NPItemPropertiesDialog : NPDialogBase
    {
        private NPItemPropertiesController _controller;
        /// <summary>
        /// Snapshots of the tag and album text as filled by PopulateTags or as last saved by
        /// OK/Apply, exposed through the GetOriginal* methods so callers can compare them with the
        /// current text.
        /// </summary>
        private string _origContentTags;
        private string _origLocationTags;
        private string _origAlbums;
        /// <summary>
        /// PC albums that passed CanAddToAlbum; set in PopulateTags and read by OnAddAlbums to
        /// choose how the album picker is built.
        /// </summary>
        private List<NPSourceItem> albumsThatCanBeAddedTo;
        private ContentTypeFactoryHelper contentTypeFactory = new ContentTypeFactoryHelper(false);

        public NPItemPropertiesDialog(NPItemPropertiesController controller)
        {
            InitializeComponent();
            _controller = controller;
            DataContext = _controller;

            Loaded += NPItemPropertiesDialog_Loaded;
        }

        /// <summary>
        /// Returns false when the controller has no current item, so callers can skip showing a
        /// dialog with nothing to display.
        /// </summary>
        public bool Init()
        {
            if (_controller.CurrentItem == null)
                return false;

            return true;
        }

        private void NPItemPropertiesDialog_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PopulateData();
                // Hooked after PopulateData so that filling the boxes does not reach
                // OnDescriptionChanged.
                txtTitle.TextChanged += OnDescriptionChanged;
                txtDescription.TextChanged += OnDescriptionChanged;
            }
            catch (Exception ex)
            {
                ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResources.NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), this.Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
            }
        }

        public void PopulateData()
        {
            try
            {
                INPContentType contentType = contentTypeFactory.CreateForCapability(_controller.CurrentItem.Item, true);
                // Editing is turned off whenever the selected source's data store is a remote
                // store, whatever the content type allows.
                bool bEditable = (NPUIGlobals.Sources.SelectedItem.DataStore is Nokia.MPlatform.MRemoteDataStore.IMRemoteDataStore) ? false : true;
                // Title and description are both gated by the same display-name capability and the
                // same editable flag.
                txtTitle.IsReadOnly = (contentType.QueryCapability((int)ENPContentTypeCapability.kNPCanEditDisplayName) == true && bEditable == true) ? false : true;
                txtDescription.IsReadOnly = (contentType.QueryCapability((int)ENPContentTypeCapability.kNPCanEditDisplayName) == true && bEditable == true) ? false : true;
                PopulateDateTime(bEditable);
                // Tags are unavailable for an MC source; in that case PopulateTags does not run,
                // so the original-text snapshots and albumsThatCanBeAddedTo stay unset.
                tags_tab.IsEnabled = (NPUIGlobals.Sources.IsMCSourceSelected() == false) ? true : false;
                if (tags_tab.IsEnabled == true)
                    PopulateTags(bEditable);
                PopulateLocationContext();
                // Shading is applied here only if the EXIF tab is already selected when the data
                // is filled.
                if (exif_tab.IsSelected == true)
                {
                    UpdateExifColors(exif_col1);
                    UpdateExifColors(exif_col2);
                }
                PopulateDescription();
            }
            catch (Exception ex)
            {
                ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void PopulateDescription()
        {
            txtDescription.Text = "";

            var item = _controller.CurrentItem.Item;
            foreach (Nokia.MPlatform.MItems.MProperty prop in item.Properties)
            {
                // Writes every property of the item to the debug log as namespace, name and value
                // separated by tabs.
                ClassLibrary.NPLoggingHelper.WriteLogEntry(ClassLibrary.NPLoggingHelper.ENPLoggingLevel.kDEBUG, string.Format("{0}\t{1}\t{2}",
                                                         prop.Namespace, prop.Name, prop.Value));
            }

            // Both flags are reset so that at most one of them is set afterwards, telling the
            // controller which field to write on save.
            _controller.UseFieldComment = false;
            _controller.UseFieldDescription = false;

            string comment = null;
            // Comment takes precedence over Description. With Comment "Sunset" the box shows
            // "Sunset" and UseFieldComment is set; with only Description "Beach" it shows "Beach"
            // and UseFieldDescription is set; with neither, the box stays empty and
            // UseFieldComment is set.
            if (item.Properties.KeyExists("Comment", "http://sw.nokia.com/MdE"))
                comment = Convert.ToString(item.Properties["Comment", "http://sw.nokia.com/MdE"]);

            if (comment == null)
            {
                string description = null;
                if (item.Properties.KeyExists("Description", "http://sw.nokia.com/MdE"))
                    description = Convert.ToString(item.Properties["Description", "http://sw.nokia.com/MdE"]);

                if (description == null)
                    _controller.UseFieldComment = true;
                else
                {
                    _controller.UseFieldDescription = true;
                    txtDescription.Text = description;
                }
            }
            else
            {
                _controller.UseFieldComment = true;
                txtDescription.Text = comment;
            }
        }

        private void PopulateDateTime(bool bEditable)
        {
            // When editable, handlers are attached before the date and time boxes are filled
            // below, so filling them raises OnDateTextChanged.
            if (bEditable == true)
            {
                set_to_date.TextChanged += OnDateTextChanged;
                set_to_time.TextChanged += OnDateTextChanged;
                move_forward_days.TextChanged += OnDateTextChanged;
                move_forward_hours.TextChanged += OnDateTextChanged;
                move_forward_minutes.TextChanged += OnDateTextChanged;
                move_back_days.TextChanged += OnDateTextChanged;
                move_back_hours.TextChanged += OnDateTextChanged;
                move_back_minutes.TextChanged += OnDateTextChanged;
                set_to.Checked += OnDateTextChanged;
                move_forward.Checked += OnDateTextChanged;
                move_backward.Checked += OnDateTextChanged;
            }
            
            DateTime dt = this._controller.CurrentItem.CreationDate;
            // "d" and "T" give the short date and long time in the current culture.
            set_to_date.Text = dt.ToString("d");
            set_to_time.Text = dt.ToString("T");

            set_to.IsEnabled = bEditable;
            set_to_date.IsReadOnly = !bEditable;
            set_to_time.IsReadOnly = !bEditable;

            move_forward.IsEnabled = bEditable;
            move_forward_days.IsReadOnly = !bEditable;
            move_forward_hours.IsReadOnly = !bEditable;
            move_forward_minutes.IsReadOnly = !bEditable;
                
            move_backward.IsEnabled = bEditable;
            move_back_days.IsReadOnly = !bEditable;
            move_back_hours.IsReadOnly = !bEditable;
            move_back_minutes.IsReadOnly = !bEditable;
        }

        private static List<NPPCAlbumSourceItem> GetAlbumsByGUIDs(List<string> guids)
        {
            // Null or empty input gives an empty list and skips scanning the albums.
            if (guids == null || guids.Count == 0)
                return new List<NPPCAlbumSourceItem>();

            List<NPPCAlbumSourceItem> list = new List<NPPCAlbumSourceItem>();
            // Picks the PC albums whose group UniqueId is in guids, in the order of
            // PCSource.Albums.
            foreach (NPSourceItem si in NPUIGlobals.Sources.PCSource.Albums)
            {
                if (guids.Contains(si.ItemGroup.UniqueId))
                    list.Add(si as NPPCAlbumSourceItem);
            }
            return list;
        }


        private void PopulateTags(bool bEditable)
        {
            // location tags
            string locationTags = "";
            // Titles are joined with a trailing comma that TrimEnd removes: tags "Home" and
            // "Paris" give "Home,Paris", and no tags give "".
            foreach (Nokia.NokiaPhotos.Controllers.NPTagData tag in NPUIGlobals.TagController.GetLocationTagsLinkedToObject(_controller.CurrentItem.GUID))
            {
                locationTags += tag.Title + ',';
            }
            this.location_tags.Text = locationTags.TrimEnd(new[] { ',' });

            // content tags
            string contentTags = "";
            foreach (Nokia.NokiaPhotos.Controllers.NPTagData tag in NPUIGlobals.TagController.GetContentTagsLinkedToObject(_controller.CurrentItem.GUID))
            {
                contentTags += tag.Title + ',';
            }
            this.content_tags.Text = contentTags.TrimEnd(new[] { ',' }); 
            // albums
            string albums = "";

            List<string> guids = new List<string>();
            guids.Add(_controller.CurrentItem.GUID);

            List<string> albumGUIDs = new List<string>();
            // Asks for the album GUIDs containing this one item, within the data store of the
            // current view.
            albumGUIDs = NPUIGlobals.ContentController.GetGUIDsFromAlbumsContainingItems(guids, NPUIGlobals.CurrentView.GetDS());

            if (guids.Count == 0 || albumGUIDs.Count>0)
            {
                List<NPPCAlbumSourceItem> albumsSI = GetAlbumsByGUIDs(albumGUIDs);           
                foreach (NPPCAlbumSourceItem album in albumsSI)
                {
                    albums += album.Name + ',';
                }
            }
            this.belongs_to_albums.Text = albums.TrimEnd(new[] { ',' });

            NPMenuController menucontroller = new NPMenuController();
            bool bCanAdd = false;
            albumsThatCanBeAddedTo = new List<NPSourceItem>();
            // Collects every PC album the menu controller allows adding to; bCanAdd records
            // whether any passed.
            foreach (NPPCAlbumSourceItem album in NPUIGlobals.Sources.PCSource.Albums)
            {
                if (menucontroller.CanAddToAlbum(album) == true)
                {
                    bCanAdd = true;
                    albumsThatCanBeAddedTo.Add(album);
                }
            }
            // The add button is enabled only when at least one album can take the item and the
            // item is editable.
            add_albums.IsEnabled = (bCanAdd == true) ? bEditable : false;

            // The album box is read-only only when the sole addable album is Favourites and the
            // item is not editable; otherwise it can be typed into.
            belongs_to_albums.IsReadOnly = (albumsThatCanBeAddedTo.Count == 1 && albumsThatCanBeAddedTo[0].Type == ENPSourceItemType.PCAlbumFavourites && bEditable == false) ? true : false;
            // hook up change events
            if (bEditable == true)
            {
                location_tags.TextChanged += OnTagsChanged;
                content_tags.TextChanged += OnTagsChanged;
                belongs_to_albums.TextChanged += OnAlbumsChanged;
            }
            // Snapshot taken after filling, so a later comparison sees only the user's edits.
            _origContentTags = this.content_tags.Text;
            _origLocationTags = this.location_tags.Text;
            _origAlbums = this.belongs_to_albums.Text;

            location_tags.IsReadOnly = !bEditable;
            content_tags.IsReadOnly = !bEditable;
            add_content_tags.IsEnabled = bEditable;
            add_location_tags.IsEnabled = bEditable;

        }

        private void PopulateLocationContext()
        {
            // HasGPSData is a Visibility value, compared directly against Visible.
            if (_controller.HasGPSData == Visibility.Visible)
                location_tab.Visibility = Visibility.Visible;
            else
            {
                // A selected tab is moved to the file tab before being collapsed, so a hidden tab
                // is not left selected.
                if (location_tab.IsSelected)
                    file_tab.IsSelected = true;
                location_tab.Visibility = Visibility.Collapsed;
            }
        }

        public string GetOriginalContentTags()
        {
            return _origContentTags;
        }
        public string GetOriginalLocationTags()
        {
            return _origLocationTags;
        }
        public string GetOriginalAlbums()
        {
            return _origAlbums;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The controller is cleared before the base closing logic runs, and the main window is
            // brought back to the front afterwards.
            _controller.Clear();
            base.OnClosing(e);
            NPUIGlobals.MainWindow.Activate();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            try
            {
                // OK and Apply both save and re-snapshot the text, so later comparisons start from
                // the saved state.
                if (e.OriginalSource == apply_btn || e.OriginalSource == ok_btn)
                {
                    _controller.OnSaveItemPropertiesChanges();
                    _origContentTags = this.content_tags.Text;
                    _origLocationTags = this.location_tags.Text;
                    _origAlbums = this.belongs_to_albums.Text;
                }
                // Every button except Apply closes the dialog; Apply keeps it open after saving.
                if (e.OriginalSource != apply_btn)
                {
                    _controller.Clear();
                    Close();
                    NPUIGlobals.MainWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                NPMessageBox.Show(this, NPResources.NPResourceUtilities.GetUIString("IDS_AN_ERROR_OCCURRED"), this.Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
                // On any error the message is shown and the dialog is still cleared and closed.
                _controller.Clear();
                Close();
                NPUIGlobals.MainWindow.Activate();
            }
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            Utilities.WinHelp.ShowNokiaPhotosHelp(Nokia.NokiaPhotos.Utilities.NPHelpTopicIDs.ID_HELP_PROPERTIES);
        }

        private void OnAddAlbums(object sender, RoutedEventArgs e)
        {
            NPAttachAlbumDialog ada;
            // When Favourites is the only album that can be added to, the picker receives that
            // one-item list; otherwise it is built with its default constructor.
            if (albumsThatCanBeAddedTo.Count == 1 && albumsThatCanBeAddedTo[0].Type == ENPSourceItemType.PCAlbumFavourites)
                ada = new NPAttachAlbumDialog(albumsThatCanBeAddedTo);
            else
                ada = new NPAttachAlbumDialog();

            if (ada.ShowDialog() == true)
            {
                if (this.belongs_to_albums.Text != null)
                {
                    foreach (string album in ada.SelectedAlbums)
                    {
                        // Null or empty names are skipped, and each name goes through
                        // AddToCommaSeparatedList.
                        if (album != null && album.Length > 0)
                            this.belongs_to_albums.Text = AddToCommaSeparatedList(this.belongs_to_albums.Text, album);
                    }
                }
            }
        }

        /// <summary>
        /// Appends insert only when it is not already in the list that StringToList returns:
        /// "Trips" plus "Pets" gives "Trips,Pets", "Trips" plus "Trips" stays "Trips", and "" plus
        /// "Pets" gives "Pets".
        /// </summary>
        private string AddToCommaSeparatedList(string list, string insert)
        {
            List<string> slist = ClassLibrary.StringUtilities.StringToList(list);
            if (!slist.Contains(insert))
            {
                if (list.Length > 0)
                    list += ",";
                list += insert;
            }
            return list;
        }

        private void OnMoreLessClicked(object sender, RoutedEventArgs e)
        {
            // Toggles the controller flag, then updates the caption to match.
            if (_controller.IsShowingCalendarData == false)
                _controller.IsShowingCalendarData = true;
            else
                _controller.IsShowingCalendarData = false;

            UpdateMoreLessButtonCaption();
        }

        public void UpdateMoreLessButtonCaption()
        {

            // The button reads "Less" while calendar data is shown and "More" otherwise.
            if (_controller.IsShowingCalendarData == true)
            {
                more_less_btn.Content = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_LESS");
            }
            else
            {
                more_less_btn.Content = Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_MORE");
            }

        }

        private void OnAddContentTags(object sender, RoutedEventArgs e)
        {
            // The content and location pickers differ only in their first constructor argument.
            NPAttachTagDialog atd = new NPAttachTagDialog(false, true);
            if (atd.ShowDialog() == true)
            {
                foreach(Nokia.NokiaPhotos.Controllers.NPTagData tag in atd.SelectedTags)
                {
                    // Names are appended without a duplicate check, so a tag picked again appears
                    // twice in the text.
                    if (content_tags.Text != null && content_tags.Text.Length > 0)
                        content_tags.Text += ',';

                    content_tags.Text += tag.Title;
                }
            }
        }

        private void OnAddLocationTags(object sender, RoutedEventArgs e)
        {
            NPAttachTagDialog atd = new NPAttachTagDialog(true,true);
            if (atd.ShowDialog() == true)
            {
                foreach (Nokia.NokiaPhotos.Controllers.NPTagData tag in atd.SelectedTags)
                {
                    if (location_tags.Text != null && location_tags.Text.Length > 0)
                        location_tags.Text += ',';

                    location_tags.Text += tag.Title;
                }
            }
        }

        private void OnDateTextChanged(object sender, RoutedEventArgs e)
        {
            // Checks in order: set-to (only while the date tab is selected), then move forward,
            // then move backward. The date is dirty when any box of the first matching mode has
            // text. If no mode matches, IsDateDirty keeps its earlier value.
            if (set_to.IsChecked.Value == true && date_tab.IsSelected == true)
            {
                if (set_to_date.Text != "" || set_to_time.Text != "")
                    _controller.IsDateDirty = true;
                else
                    _controller.IsDateDirty = false;
            }
            else
                if (move_forward.IsChecked.Value == true)
                {
                    if (move_forward_days.Text != "" || move_forward_hours.Text != "" || move_forward_minutes.Text != "")
                        _controller.IsDateDirty = true;
                    else
                        _controller.IsDateDirty = false;
                }
                else
                    if (move_backward.IsChecked.Value == true)
                    {
                        if (move_back_days.Text != "" || move_back_hours.Text != "" || move_back_minutes.Text != "")
                            _controller.IsDateDirty = true;
                        else
                            _controller.IsDateDirty = false;
                    }
        }

        private void OnTagsChanged(object sender, RoutedEventArgs e)
        {
            _controller.IsTagsDirty = true;
        }

        private void OnAlbumsChanged(object sender, RoutedEventArgs e)
        {
            _controller.IsAlbumsDirty = true;
        }

        private void OnDescriptionChanged(object sender, RoutedEventArgs e)
        {
            // Only edits made while one of the two boxes has keyboard focus count, so text set
            // from code does not mark the file info dirty.
            if (txtTitle.IsKeyboardFocused == true || txtDescription.IsKeyboardFocused == true)
                _controller.IsFileInfoDirty = true;
        }

        /// <summary>
        /// Applies the row shading to whichever container raised the event.
        /// </summary>
        private void SetEXIFRowColors(object sender, RoutedEventArgs e)
        {
            UpdateExifColors(sender as DependencyObject);
        }

        private void UpdateExifColors(DependencyObject containerObject)	
        {
            List<DependencyObject> childs = new List<DependencyObject>();

            // FindChildItems gathers the TextBlocks under the container; nothing is shaded when it
            // returns false.
            if (Utilities.ApplicationUtilities.FindChildItems(typeof(TextBlock), containerObject, ref childs) == true)
            {
                int localCounter = 0;
                foreach (var child in childs)
                {
                    // We want to color only on every second row (the visible data rows)
                    if ((child as TextBlock).Visibility == Visibility.Visible)
                    {
                        // The counter advances only for visible blocks, so hidden ones do not
                        // break the pattern: with visible, hidden, visible, visible, the first
                        // gets DarkRowBrush, the hidden one is left as it is, the next is made
                        // transparent, and the last is dark.
                        if (localCounter % 2 == 0)
                            (child as TextBlock).Background = FindResource("DarkRowBrush") as System.Windows.Media.SolidColorBrush;
                        else
                            (child as TextBlock).Background = System.Windows.Media.Brushes.Transparent;

                        localCounter++;
                    }
                }
            }
        }
    }
}
