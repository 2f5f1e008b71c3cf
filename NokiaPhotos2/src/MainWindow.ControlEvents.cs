/*
 * Event handlers in the WPF main window for menus, the toolbar buttons, the item-type filter
 * checkboxes and combo, file bar resizing and the source tree. A combo item or slider that loads
 * pauses timeline rendering and records itself in lastOpened, and rendering resumes only when that
 * same element unloads. The checkbox states reach the content controller's item-type filter
 * through UpdateItemTypeFilter, and window settings are copied into the checkboxes once
 * beforehand. Selecting a source in the tree clears filters and selection, updates the shared
 * Sources.SelectedItem and notifies the current view. It then sets the data-layer filter and turns
 * search and tags on or off. Tree nodes that load or unload restore or save their expanded state
 * in window settings and attach or clear drag-and-drop targets.
 */
namespace Nokia.NokiaPhotos
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Input;
    using Nokia.NokiaPhotos;
    using Microsoft.Win32;
    using System.Printing;
    using System.Windows.Xps;
    using System.Windows.Xps.Packaging;
    using System.Windows.Threading;
    using System.Xml;
    using NPResources;
    using NPSearchLib;
    using NPSyncLib;
    using NPCOMUtilityObjectsLib;
    using Nokia.PCFramework.OviShareNet;
    using Nokia.MPlatform.MItems;
    using Nokia.NokiaPhotos.Controllers;
    using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
    using Nokia.NokiaPhotos.Data;
    using Nokia.NokiaPhotos.Menus;
    using Nokia.NokiaPhotos.ClassLibrary;
    using Nokia.NokiaPhotos.Dialogs;
    using Nokia.NokiaPhotos.Utilities;
    using Nokia.NokiaPhotos.Controls;
    using Nokia.NokiaPhotos.Slideshow;
    using Microsoft.VisualBasic;
    using System.Timers;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using LBTimelineUILib;

    #region Delegates

    /// <summary>
    /// delegate for stop framesource thread method.
    /// </summary>
	///
    public delegate void JoinThread();

    #endregion

    /// <summary>
    /// main window class.
    /// </summary>
    public partial class MainWindow : Window, INPCancelInterface
    {
		/// <summary>
		/// Configures menus only for a top-level item (one whose parent is the Menu) that is not
		/// yet configured. Any exception, including a failed cast of the original source, goes to
		/// the exception helper and is not rethrown.
		/// </summary>
		private void SubmenuOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                DependencyObject menu = (e.OriginalSource as MenuItem).Parent;
                if (menu is Menu && !(e.OriginalSource as NPMenuItem).IsConfigured)
                {
                    // ShowEmptyDays is refreshed from window settings before each configuration,
                    // so a changed setting takes effect the next time a menu opens.
                    MenuController.ShowEmptyDays = NPUIGlobals.WindowSettings.ShowEmptyDays;
                    MenuController.ConfigureMenus(this.MainMenu, NPUIGlobals.CurrentViewType == ENPViewType.TimelineView, sender as MenuItem, "");
                }

                // Clearing the flag after the check lets the next opening of this top-level item
                // pass the check above again, so the menu is rebuilt each time it opens.
                if (menu is Menu)
                {
                    (e.OriginalSource as NPMenuItem).IsConfigured = false;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionNoRethrow(ex);
            }
        }

        private void SubmenuClosed(object sender, RoutedEventArgs e)
        {
            // Rendering resumes only when the closed menu is the one held in lastMenu. Closing any
            // other menu leaves CanRender unchanged.
            if (this.lastMenu == sender)
            {
                NPUIGlobals.TimelineController.CanRender = true;
            }
        }

        private void organize_tab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The hit test succeeds only when the click lands on visible content of the tab. In
            // that case the tab takes focus and selection, and marking the event handled stops
            // further routing.
            if (organize_tab.InputHitTest(e.GetPosition(organize_tab)) != null)
            {
                organize_tab.Focus();
                organize_tab.IsSelected = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// find a item of menu that associated with command.
        /// </summary>
        /// <param name="menu">target menu</param>
        /// <param name="cmd">item's command</param>
        /// <returns>corresponding item of menu.</returns>
        private MenuItem FindItem(Menu menu, RoutedCommand cmd)
        {
            // Scans only the direct items of the menu, not submenus. Returns the first MenuItem
            // whose Command is the same instance as cmd, or null when none matches or the menu is
            // empty.
            for (int i = 0; i < menu.Items.Count; i++)
            {
                if (menu.Items[i] is MenuItem)
                {
                    MenuItem m = menu.Items[i] as MenuItem;
                    if (m.Command == cmd)
                    {
                        return m;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// enable or disable buttons.
        /// </summary>
        public void EnableButtons()
        {
            // When called from a thread other than the window's dispatcher thread, the method
            // queues itself at Normal priority and returns. The button update then runs later on
            // the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(() =>
                {
                    this.EnableButtons();
                }));
                return;
            }

            // Only direct children of ButtonPanel that are a Button or a ToggleButton with a
            // command are updated. While MenuController is not ready, their IsEnabled stays as it
            // was.
            foreach (UIElement elem in this.ButtonPanel.Children)
            {
                if (elem is Button)
                {
                    Button button = elem as Button;

                    if (button.Command != null && MenuController.IsReady)
                    {
                        button.IsEnabled = MenuController.IsCommandEnabled(button.Command as RoutedCommand, button.CommandParameter, false);
                    }
                }
                else if (elem is ToggleButton)
                {
                    ToggleButton button = elem as ToggleButton;

                    if (button.Command != null && MenuController.IsReady)
                    {
                        button.IsEnabled = MenuController.IsCommandEnabled(button.Command as RoutedCommand, button.CommandParameter, false);
                    }
                }
            }

            // Stacking is enabled only in timeline view outside the detail subview. Show/hide is
            // disabled in the detail subview and for web-feed sources. Zooming is enabled in every
            // view except map view, and map view enables it again only in its detail subview.
            this.stackingCombo.IsEnabled = NPUIGlobals.CurrentViewType == ENPViewType.TimelineView && !(NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview);
            this.ShowHideCombo.IsEnabled = !(NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview) && !(this.Sources.SelectedItem is NPWebFeedSourceItem);
            NPUIGlobals.MainWindow.zoomingCombo.IsEnabled = NPUIGlobals.CurrentViewType != ENPViewType.MapView || NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview;
        }
        /// <summary>
        /// handle the show&hide all check box checked event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Route event arguments</param>
        public void OnTopCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // Checking "show all" checks images and videos in every view, and the five other types
            // only in timeline view. The box then hides itself.
            if (sender == _showHideAllCheckbox)
            {
                this.cb_images.IsChecked = true;
                this.cb_videos.IsChecked = true;

                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    this.cb_mms.IsChecked = true;
                    this.cb_sms.IsChecked = true;
                    this.cb_blogposts.IsChecked = true;
                    this.cb_audio.IsChecked = true;
                    this.cb_textnote.IsChecked = true;
                }

                _showHideAllCheckbox.Visibility = Visibility.Collapsed;
            }
        }

        public void OnCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // Returns before the "show all" checkbox exists, so early Checked events and the
            // null-argument call from InitFilterSelectors do nothing at that point.
            if (_showHideAllCheckbox == null)
            {
                return;
            }

            bool timelineActive = NPUIGlobals.CurrentViewType == ENPViewType.TimelineView;
            bool isAllImageVideoAndTextNoteChecked = !(cb_images.IsChecked == true && cb_videos.IsChecked == true);
            // isAllChecked is true when at least one relevant type is unchecked: images or videos
            // in any view, or any of the other five in timeline view. Example: in timeline view
            // with everything checked except SMS, it is true and the "show all" box appears
            // unchecked. In organize view with images and videos checked, it is false and the box
            // is hidden whatever the other boxes hold.
            bool isAllChecked = isAllImageVideoAndTextNoteChecked || (timelineActive && !(cb_mms.IsChecked == true && cb_sms.IsChecked == true && cb_blogposts.IsChecked == true && cb_audio.IsChecked == true && cb_textnote.IsChecked == true));

            if (isAllChecked)
            {
                this._showHideAllCheckbox.IsChecked = false;
                _showHideAllCheckbox.Visibility = Visibility.Visible;
            }
            else
            {
                _showHideAllCheckbox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// handle selection changed event of item source selector
        /// It'll actually activate the item source change.
        /// </summary>
        /// <param name="bGetItems">whether need to get items</param>
        public void UpdateItemTypeFilter(bool bGetItems)
        {
            // Window settings are copied into the checkboxes on the first call only, so later
            // calls use whatever the user has checked since.
            this.InitFilterSelectorsIfRequired();

            NPItemTypeFilter filter = NPUIGlobals.ContentController.ItemTypeFilter;

            // All seven checkboxes are passed, including those hidden outside timeline view. An
            // indeterminate (null) IsChecked counts as false. bGetItems is passed as the last
            // argument.
            filter.SetAllFilterValues(this.cb_images.IsChecked == true,
                this.cb_videos.IsChecked == true,
                this.cb_mms.IsChecked == true,
                this.cb_sms.IsChecked == true,
                this.cb_blogposts.IsChecked == true,
                this.cb_audio.IsChecked == true,
                this.cb_textnote.IsChecked == true,
                bGetItems);
        }

        /// <summary>
        /// handle unloaded event of item source selector
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Route event arguments</param>
        private void OnComboUnloaded(object sender, RoutedEventArgs e)
        {
            // retrieve source items if the selection changed
            if (m_bFirstTimeFiltered)
            {
                // On the first filtering, whether items are fetched follows the selected source's
                // DisplaysObjects, so a source must already be selected. On every later call items
                // are always fetched.
                UpdateItemTypeFilter(NPUIGlobals.Sources.SelectedItem.DisplaysObjects);
                m_bFirstTimeFiltered = false;
            }
            else
            {
                UpdateItemTypeFilter(true);
            }

            // InitFilterSelectors calls this handler with a null sender, so rendering is then
            // resumed only if lastOpened is also null.
            if (sender == lastOpened)
            {
                NPUIGlobals.TimelineController.CanRender = true;
            }
        }

        /// <summary>
        /// handle loaded event of item source selector
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Route event arguments</param>
        private void OnComboLoaded(object sender, RoutedEventArgs e)
        {
            // Only ComboBoxItem senders are handled. Timeline view shows and enables every item.
            // Organize and map views enable the items named images and videos and collapse and
            // disable the rest. Other view types leave the item unchanged.
            ComboBoxItem item = sender as ComboBoxItem;

            if (item == null)
            {
                return;
            }

            if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
            {
                item.Visibility = Visibility.Visible;
                item.IsEnabled = true;
            }
            else if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView || NPUIGlobals.CurrentViewType == ENPViewType.MapView)
            {
                if (item.Name == "images" || item.Name == "videos")
                {
                    item.IsEnabled = true;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                    item.IsEnabled = false;
                }
            }

            // Rendering is paused for every loaded item, whatever the view. Since lastOpened ends
            // up as the last item loaded, OnComboUnloaded resumes rendering only when that item
            // unloads.
            NPUIGlobals.TimelineController.CanRender = false;
            lastOpened = sender;
        }

        /// <summary>
        /// set filter check boxes according to window settings.
        /// </summary>
        private void SetFilterCheckBoxes()
        {
            // Copies each stored Show flag from window settings into its checkbox. This is the
            // only place in this file where settings flow into the filter UI.
            this.cb_images.IsChecked = NPUIGlobals.WindowSettings.ShowImages;
            this.cb_videos.IsChecked = NPUIGlobals.WindowSettings.ShowVideos;
            this.cb_mms.IsChecked = NPUIGlobals.WindowSettings.ShowMMSs;
            this.cb_sms.IsChecked = NPUIGlobals.WindowSettings.ShowSMSs;
            this.cb_blogposts.IsChecked = NPUIGlobals.WindowSettings.ShowBlogposts;
            this.cb_audio.IsChecked = NPUIGlobals.WindowSettings.ShowAudios;
            this.cb_textnote.IsChecked = NPUIGlobals.WindowSettings.ShowTextnotes;
        }

        /// <summary>
        /// initialize filters for items according to window settings.
        /// </summary>
        private void InitFilterSelectorsIfRequired()
        {
            // Once the flag is set, nothing here clears it, so later calls never overwrite what
            // the user has checked.
            if (!m_bInitFilterSelectorsDone)
            {
                this.SetFilterCheckBoxes();

                m_bInitFilterSelectorsDone = true;
            }
        }

        /// <summary>
        /// initialize filters for items according to window settings.
        /// </summary>
        private void InitFilterSelectors()
        {
            // Copies settings unconditionally, then pushes them into the item-type filter through
            // the unload handler and updates the "show all" box. The checkboxes must hold the
            // settings before those two calls read them.
            this.SetFilterCheckBoxes();
            this.OnComboUnloaded(null, null);
            this.OnCheckBoxChecked(null, null);
        }

        /// <summary>
        /// called when the slider control is loaded.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void SliderLoaded(object sender, RoutedEventArgs e)
        {
            // Follows the same pattern as OnComboLoaded, but only when a timeline controller
            // exists: pause rendering and remember the slider as the last opened element.
            if (NPUIGlobals.TimelineController != null)
            {
                NPUIGlobals.TimelineController.CanRender = false;
                lastOpened = sender;
            }
        }

        /// <summary>
        /// called when the slider control is unloaded.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void SliderUnloaded(object sender, RoutedEventArgs e)
        {
            // Resumes rendering only when this slider is still the last element recorded in
            // lastOpened.
            if (sender == lastOpened)
            {
                NPUIGlobals.TimelineController.CanRender = true;
            }
        }

        /// <summary>
        /// Called when the application is going idle
        /// </summary>
        private void OnIdle()
        {
            try
            {
                // While SlideshowView.OnIdle returns true, the method queues itself again at
                // SystemIdle priority, so the slideshow work runs in steps whenever the dispatcher
                // is otherwise idle. A false result or an exception ends the loop, and the
                // exception is logged only as a warning.
                if (SlideshowView.OnIdle())
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new NoParamDelegate(this.OnIdle));
                }
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(e);
            }
        }

        /// <summary>
        /// Main page mouse move event handler
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void MainPageMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Handle size file bar event, make it moveable.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void OnStartSizeFileBar(object sender, MouseButtonEventArgs e)
        {
            // The resizing flag is set only when a ToggleButton is found under the sender and it
            // is checked or indeterminate. An unchecked or missing toggle leaves resizing off.
            // OnEndSizeFileBar clears the flag.
            ToggleButton button = ApplicationUtilities.FindNextChildElement(typeof(ToggleButton), sender as DependencyObject) as ToggleButton;
            if (button != null)
            {
                if (button.IsChecked == true || button.IsChecked == null)
                {
                    this._isResisingFileBar = true;
                }
            }
        }

        /// <summary>
        /// Handle end size file bar event, remove status of resizing.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void OnEndSizeFileBar(object sender, MouseButtonEventArgs e)
        {
            _isResisingFileBar = false;
        }

        /// <summary>
        /// Handle resize file bar event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void OnResizeFileBar(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Called when the parent of Sources.SelectedItem is collapsed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void OnStackpanelUnLoaded(object sender, RoutedEventArgs e)
        {
            // The sender is treated as a FrameworkElement whose Tag carries the source item.
            // Untagged elements are ignored.
            FrameworkElement element = sender as FrameworkElement;
            NPSourceItem npSourceItem = null;

            if (element.Tag == null)
            {
                return;
            }
            // IsSubclassOf is false for NPSourceItem itself, so only tags of derived types are
            // handled.
            if (element.Tag.GetType().IsSubclassOf(typeof(NPSourceItem)))
            {
                npSourceItem = element.Tag as NPSourceItem;
                TreeViewItem treeViewItem = ApplicationUtilities.FindParentFrameworkElement(element, typeof(TreeViewItem)) as TreeViewItem;
                if (treeViewItem != null)
                {
                    // Saves the expanded state of the containing tree item for five source kinds.
                    // LifeblogMobile and WebFeed are listed but store nothing, and any other kind
                    // falls through unchanged.
                    switch (npSourceItem.Type)
                    {
                        case ENPSourceItemType.LifeblogMobile:
                            break;
                        case ENPSourceItemType.WebFeed:
                            break;
                        case ENPSourceItemType.PCItem:
                            NPUIGlobals.WindowSettings.IsPCExpanded = treeViewItem.IsExpanded;
                            break;
                        case ENPSourceItemType.PCParentFolder:
                            NPUIGlobals.WindowSettings.IsFoldersExpanded = treeViewItem.IsExpanded;
                            break;
                        case ENPSourceItemType.PCParentAlbum:
                            NPUIGlobals.WindowSettings.IsAlbumsExpanded = treeViewItem.IsExpanded;
                            break;
                        case ENPSourceItemType.WebFeedMainItem:
                            NPUIGlobals.WindowSettings.IsFeedsExpanded = treeViewItem.IsExpanded;
                            break;
                        case ENPSourceItemType.OVIMainItem:
                            NPUIGlobals.WindowSettings.IsOviExpanded = treeViewItem.IsExpanded;
                            break;
                    }
                }

				// The drop target is cleared for every derived source item, even when no parent
				// tree item was found.
				NPDnDManager.ClearDropTarget(sender as DependencyObject);
            }
        }

        /// <summary>
        /// Called when the parent of Sources.SelectedItem is expanded
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void OnStackpanelLoaded(object sender, RoutedEventArgs e)
        {
            // Does the reverse of OnStackpanelUnLoaded: restores expansion from window settings
            // and attaches drop targets when a source node loads.
            FrameworkElement element = sender as FrameworkElement;
            NPSourceItem npSourceItem = null;

            if (element.Tag == null)
            {
                return;
            }

            // The first matching case wins. MCMDS and MC album sources get the MDS drop target and
            // no expansion restore. A PC item source restores IsPCExpanded but gets no drop target
            // here. Other derived source items restore folder, album or feed expansion and get the
            // generic drop target.
            if (element.Tag is NPMCMDSItemSource || element.Tag is NPMCAlbumSourceItem)
            {
                NPDnDManager.SetDropTarget(sender as DependencyObject, new NPMDSSourceItemDropTarget());
            }
            else if (element.Tag is NPPCItemSource)
            {
                TreeViewItem treeViewItem = ApplicationUtilities.FindParentFrameworkElement(element, typeof(TreeViewItem)) as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsExpanded = NPUIGlobals.WindowSettings.IsPCExpanded;
                }
            }
            else if (element.Tag.GetType().IsSubclassOf(typeof(NPSourceItem)))
            {
                TreeViewItem parentTreeViewItem = ApplicationUtilities.FindParentFrameworkElement(element, typeof(TreeViewItem)) as TreeViewItem;
                if (parentTreeViewItem != null)
                {
                    npSourceItem = element.Tag as NPSourceItem;
                    switch (npSourceItem.Type)
                    {
                        case ENPSourceItemType.WebFeed:
                            break;
                        case ENPSourceItemType.PCParentFolder:
                            parentTreeViewItem.IsExpanded = NPUIGlobals.WindowSettings.IsFoldersExpanded;
                            break;
                        case ENPSourceItemType.PCParentAlbum:
                            parentTreeViewItem.IsExpanded = NPUIGlobals.WindowSettings.IsAlbumsExpanded;
                            break;
                        case ENPSourceItemType.WebFeedMainItem:
                            parentTreeViewItem.IsExpanded = NPUIGlobals.WindowSettings.IsFeedsExpanded;
                            break;
                    }
                }

				NPDnDManager.SetDropTarget(sender as DependencyObject, new NPSourceItemDropTarget());
            }

            // Runs after the chain above for every derived source item, including those matched
            // earlier. It stores the containing TreeViewItem on the source item, linking the data
            // to its tree node.
            if (element.Tag.GetType().IsSubclassOf(typeof(NPSourceItem)))
            {
                TreeViewItem treeViewItem = ApplicationUtilities.FindParentElement(typeof(TreeViewItem), element) as TreeViewItem;
                if (treeViewItem != null)
                {
                    (element.Tag as NPSourceItem).TreeViewItem = treeViewItem;
                }
            }
        }

        /// <summary>
        /// Called when the Synchronize button in source tree is clicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event arguments</param>
        private void OnSyncButtonClicked(object sender, RoutedEventArgs e)
        {
            // The button's Tag must implement the synchronization interface. Sync starts only when
            // a device exists and is not already synchronizing, so clicks during a sync do
            // nothing.
            INPSynchronizationSourceItem npSyncSource = (sender as Button).Tag as INPSynchronizationSourceItem;
            if (npSyncSource != null && npSyncSource.Device != null && !npSyncSource.Device.IsSynchronizing)
            {
                npSyncSource.Synchronize();
            }

            // Marked handled in every case, so the click is not routed further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// update data layer filter
        /// </summary>
        public void UpdateDataLayerFilter()
        {
            // The overloads chain down to the two-argument form: missing arguments default to no
            // forced refresh and the currently selected source.
            UpdateDataLayerFilter(false);
        }

        /// <summary>
        /// update data layer filter
        /// </summary>
		///<param name="bForceRefresh">force refresh</param>
        public void UpdateDataLayerFilter(bool bForceRefresh)
        {
            UpdateDataLayerFilter(NPUIGlobals.Sources.SelectedItem, bForceRefresh);
        }

        /// <summary>
        /// update data layer filter
        /// </summary>
        /// <param name="si">source item</param>
		public void UpdateDataLayerFilter(NPSourceItem si)
		{
			UpdateDataLayerFilter(si, false);
		}
		
		/// <summary>
        /// update data layer filter
        /// </summary>
        /// <param name="si">source item</param>
		/// <param name="bForceRefresh">force refresh</param>
        public void UpdateDataLayerFilter(NPSourceItem si, bool bForceRefresh)
        {
            // Maps the source type to a data-layer filter. A multi-album item passes its list of
            // album GUIDs, and a single album passes its group's unique id. A folder uses its
            // group id, or its location when it has no group. Any type not listed resets the
            // filter to None.
            switch (si.Type)
            {
                // ------ PC Album ---------
                case ENPSourceItemType.PCAlbum:
                case ENPSourceItemType.PCAlbumFavourites:
                    if (si is NPPCAlbumMultiSourceItem)
                    {
                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Album, (si as NPPCAlbumMultiSourceItem).AlbumGuids, null, si.DisplaysObjects, bForceRefresh);
                    }
                    else
                    {
                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Album, si.ItemGroup.UniqueId, null, si.DisplaysObjects, bForceRefresh);
                    }
                    break;

                // ----- PC Album Latest Images --------
                case ENPSourceItemType.PCAlbumLatestImages:
                    // A constant album identifier is passed instead of an id taken from the source
                    // item.
                    NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Album, "{110cbe99-ac70-475c-a589-13a123f2aee9}", null, si.DisplaysObjects, bForceRefresh);
                    break;

                // ----- PC Folder ----------
                case ENPSourceItemType.PCFolder:
                    if (si.ItemGroup != null)
                    {
                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Folder, si.ItemGroup.UniqueId, null, si.DisplaysObjects, bForceRefresh);
                    }
                    else
                    {
                        NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.Folder, si.Location, null, si.DisplaysObjects, bForceRefresh);
                    }

                    break;

                // ----- PC ALL ---------
                case ENPSourceItemType.PCItem:
                    // The All filter always passes true for the displays-objects flag, whatever
                    // the source item's DisplaysObjects holds.
                    NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.All, null, null, true, bForceRefresh);
                    break;

                // Default - no filter
                default:
                    // The no-filter case passes false for both flags, so bForceRefresh is ignored
                    // here.
                    NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.None, null, null, false, false);
                    break;
            }
        }

        /// <summary>
        /// Setter only. While it is true, OnSourceSelectionChanged returns at once, so tree
        /// selection changes made in that time cause no filter, view or status updates.
        /// </summary>
        public bool AdjustingSourceTree { set { m_bAdjustingSourceTree = value; } }

        /// <summary>
        /// handles the event of selection of a source item in source combo.
        /// </summary>
        /// <param name="sender">sender object.</param>
        /// <param name="e">event parameter.</param>
        private void OnSourceSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (m_bAdjustingSourceTree)
            {
                return;
            }

            // Computed from the previous selection, before it is replaced below. When the old
            // source did not use the data layer, the new source's filter is forced to refresh.
            // Example: moving from a source with UsesDataLayer false to a PC folder forces a
            // refresh even if the folder filter is unchanged.
            bool bDataLayerChanged = false;

            if (NPUIGlobals.Sources != null && NPUIGlobals.Sources.SelectedItem != null && !NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
            {
                bDataLayerChanged = true;
            }

            TreeView treeView = (sender as TreeView);

            // Stops when the sender is not a TreeView or the selection was cleared (new value
            // null, old value not null). A null-to-null change continues, but selectedSource is
            // then usually null, so most steps below are skipped.
            if (treeView == null || (e.NewValue == null && e.OldValue != null))
            {
                return;
            }

            if (this.HasActiveFilters())
            {
                this.ClearAllFilters();
            }

            if (NPUIGlobals.CurrentView != null)
            {
                NPUIGlobals.CurrentView.ClearSelection();
            }

            // The new source is read from SourcesTree itself, not from e.NewValue.
            NPSourceItem selectedSource = SourcesTree.SelectedItem as NPSourceItem;

            // For a source that does not use the data layer, pending data-layer fetches are
            // cancelled and the view is emptied before the new source fills it.
            if (selectedSource != null && !selectedSource.UsesDataLayer)
            {
                NPUIGlobals.DataLayer.CancelGetItems();
                NPUIGlobals.CurrentView.ClearItems();
            }

            if (NPUIGlobals.PageOrganise != null)
            {
                NPUIGlobals.PageOrganise.SetBackgroundContextMenu();
            }

            if (selectedSource != null)
            {
                // The previous source is deselected and its Objects released before the new source
                // is marked selected.
                if (NPUIGlobals.Sources.SelectedItem != null)
                {
                    NPUIGlobals.Sources.SelectedItem.IsSelected = false;
                    NPUIGlobals.Sources.SelectedItem.Objects = null;
                }

                selectedSource.IsSelected = true;

                // Sources that do not use the data layer drop any item-source filter description
                // and hide the show-all button.
                if (!selectedSource.UsesDataLayer)
                {
                    if (NPUIGlobals.Sources != null)
                    {
                        NPUIGlobals.Sources.ItemSourceFilterDesc = null;
                    }

                    this.DisplayShowAllButton(false);
                }

                this.ShowHideCombo.IsEnabled = !(selectedSource is NPWebFeedSourceItem);

                if (NPUIGlobals.Sources != null)
                {
                    // The shared selection is updated before the view is notified and before the
                    // status and filter updates run.
                    NPUIGlobals.Sources.SelectedItem = selectedSource;
                }

                if (NPUIGlobals.CurrentView != null)
                {
                    NPUIGlobals.CurrentView.SourceSelectionChanged(sender, e);
                }

                // scroll the page return to its home offset
                if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView && NPUIGlobals.PageOrganise != null && NPUIGlobals.PageOrganise.Scroller != null)
                {
                    NPUIGlobals.PageOrganise.Scroller.ScrollToHome();
                }

                NPUIGlobals.SelectionChanged();

                ShowSelectionStatus();

                // bDataLayerChanged becomes the force-refresh flag for the new filter.
                this.UpdateDataLayerFilter(selectedSource, bDataLayerChanged);

                this.UpdateTagsAndSearch(selectedSource);
            }
        }

        /// <summary>
        /// update tags and search
        /// </summary>
        /// <param name="selectedSource">source item</param>
        public void UpdateTagsAndSearch(NPSourceItem selectedSource)
        {
            // Search and tags are disabled when the current view's data store is a remote data
            // store, or when the source does not use the data layer. Otherwise they are enabled,
            // including when selectedSource is null.
            if (NPUIGlobals.CurrentView.GetDS() is Nokia.MPlatform.MRemoteDataStore.IMRemoteDataStore)
            {
                SearchTextBox.IsEnabled = false;
                _tagManager.EnableTags = false;
            }
            else if (selectedSource != null && !selectedSource.UsesDataLayer)
            {
                SearchTextBox.IsEnabled = false;
                _tagManager.EnableTags = false;
            }
            else
            {
                SearchTextBox.IsEnabled = true;
                _tagManager.EnableTags = true;
            }
        }

        private void ShowSourcesContextMenu(Control ic, object param)
        {
            // A new controller and context menu are built on every call, and the result replaces
            // any context menu already on the control.
            NPMenuController controller = new NPMenuController();

            NPSourcesContextMenu menu = new NPSourcesContextMenu();

            ContextMenu context = menu.ContextMenu;
            context.Background = Application.Current.MainWindow.FindResource("MenuFillBrush") as Brush;

            // Only top-level MenuItems get the parameter, which is the source item and may be
            // null. Nested items keep their own CommandParameter.
            for (int i = 0; i < context.Items.Count; i++)
            {
                if (context.Items[i] is MenuItem)
                {
                    ((MenuItem)context.Items[i]).CommandParameter = param;
                }
            }

            context.Name = "SourcesContextMenu";

            // The menu is configured as not being in timeline view, with no parent item.
            controller.ConfigureMenus(context, false, null, "");

            ic.ContextMenu = context;
        }

        private void ShowAddSourcesContextMenu(object sender, ExecutedRoutedEventArgs e)
        {
            // Add New button event
            Popup popup = new Popup();
            // A new popup is created on each invocation and placed relative to addNewBtn. Because
            // StaysOpen is false, it closes when the user clicks outside it.
            popup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
            popup.HorizontalOffset = -14;
            popup.VerticalOffset = -10;
            popup.PlacementTarget = addNewBtn;
            popup.AllowsTransparency = true;

            ContentControl content = new ContentControl();
            System.Windows.Controls.ControlTemplate control = this.FindResource("AddNewPopupContent") as System.Windows.Controls.ControlTemplate;
            content.Template = control;
            popup.Child = content;

            popup.StaysOpen = false;
            popup.IsOpen = true;

            // The album, folder and feed buttons are found by name in the templated content after
            // the popup opens. Each popup has its own content, so handlers are attached to fresh
            // buttons every time.
            Button albumButton = ApplicationUtilities.FindNextChildElement(typeof(Button), content, "album") as Button;
            albumButton.Click += NPUIGlobals.PageOrganise.OnAddNewPCAlbum;

            Button folderButton = ApplicationUtilities.FindNextChildElement(typeof(Button), content, "folder") as Button;
            folderButton.Click += addFolder_Click;

            Button feedButton = ApplicationUtilities.FindNextChildElement(typeof(Button), content, "feed") as Button;
            feedButton.Click += addWebfeed_Click;
        }

        private void addFolder_Click(object sender, RoutedEventArgs e)
        {
            NPUIGlobals.PageOrganise.AddNewFolder();
        }

        private void addWebfeed_Click(object sender, RoutedEventArgs e)
        {
            // Passes null for the command arguments.
            this.NewWebFeedCommandHandler(sender, null);
            return;
        }

        private void SetCommandTarget(MenuItem item)
        {
            // Walks the items depth first and sets nested items before the item itself. Entries
            // that are not MenuItems are skipped.
            foreach (Control c in item.Items)
            {
                if (c is MenuItem)
                {
                    this.SetCommandTarget(c as MenuItem);
                }
            }

            item.CommandTarget = NPUIGlobals.MainWindow;
        }

        /// <summary>
        /// Points every MenuItem in the context menu, at any depth, at the main window, so WPF
        /// raises their routed commands there whatever element has focus.
        /// </summary>
        public void SetCommandTarget(ContextMenu cMenu)
        {
            foreach (Control c in cMenu.Items)
            {
                if (c is MenuItem)
                {
                    this.SetCommandTarget(c as MenuItem);
                }
            }
        }

        private void OnTreeViewMouseRightDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking an element whose data context is a source item selects its tree item
            // before the context menu opens. Clicks on anything else change nothing.
            FrameworkElement element = e.MouseDevice.DirectlyOver as FrameworkElement;
            NPSourceItem sourceItem = null;

            if (element != null && element.DataContext != null)
            {
                sourceItem = element.DataContext as NPSourceItem;
                if (sourceItem != null)
                {
                    TreeViewItem item = ApplicationUtilities.FindParentElement(typeof(TreeViewItem), e.OriginalSource as DependencyObject) as TreeViewItem;
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        private void OnSourcesTreeContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The source item comes from the original source's data context and is null when the
            // click was not on a source. The menu is always attached to SourcesTree.
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            NPSourceItem sourceItem = null;

            if (element != null && element.DataContext != null)
            {
                sourceItem = element.DataContext as NPSourceItem;
            }

            this.ShowSourcesContextMenu(SourcesTree, sourceItem);
        }

        private void OnTreeViewMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Does the same as the right-button handler, except that an item already selected is
            // left untouched.
            FrameworkElement element = e.MouseDevice.DirectlyOver as FrameworkElement;
            NPSourceItem sourceItem = null;

            if (element != null && element.DataContext != null)
            {
                sourceItem = element.DataContext as NPSourceItem;
                if (sourceItem != null)
                {
                    TreeViewItem item = ApplicationUtilities.FindParentElement(typeof(TreeViewItem), e.OriginalSource as DependencyObject) as TreeViewItem;
                    if (item != null && !item.IsSelected) // if already selected, trigger once.
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        private void PreviewTreeViewMouseDown(object sender, MouseEventArgs e)
        {
        }
    }
}
