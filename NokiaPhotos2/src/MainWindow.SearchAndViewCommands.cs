/*
 * Gives the main window its own edge-drag resizing, caption double-click maximize, visual-tree
 * lookup by name, a search box and the routed-command handlers for opening, slideshows, rotation,
 * sync, import, date navigation, tagging, filtering and showing an item in another view. Resizing
 * keeps state in _lastPoint and _defCursor: the cursor shape chosen while the pointer hovers
 * decides which dimension a captured drag changes. Search and filter state flow through
 * FilteringChanged, HasActiveFilters, ClearAllFilters and ShowAll, which keep _showAllBtn visible
 * only while something is filtered. Most command handlers act on NPUIGlobals.GetCurrentSelection()
 * and the current view, and pass any exception to NPExceptionHelper instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Nokia.NokiaPhotos;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Slideshow;
using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Controls;
using Nokia.PCFramework.UI.Controls;

namespace Nokia.NokiaPhotos
{
    public partial class MainWindow : Window, INPCancelInterface
    {
        /// <summary>
        /// While the window holds mouse capture, the window is resized by the pointer's movement,
        /// along the axis named by the current cursor. Otherwise only the cursor shape is updated
        /// from the pointer's distance to the right and bottom edges.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point p = e.GetPosition(this);

            if (this.IsMouseCaptured)
            {
                // The delta is taken from the last accepted point. For example, _lastPoint
                // (500,300) and p (510,295) give newX 10 and newY -5.
                double newX = p.X - _lastPoint.X;
                double newY = p.Y - _lastPoint.Y;

                if (this.Cursor == Cursors.SizeWE)
                {
                    // Returning here skips the _lastPoint update, so the next delta is still
                    // measured from the earlier point.
                    if (this.Width + newX < 0)
                        return;

                    this.Width += newX;
                }
                else if (this.Cursor == Cursors.SizeNS)
                {
                    if (this.Height + newY < 0)
                        return;

                    this.Height += newY;
                }
                else if (this.Cursor == Cursors.SizeNWSE)
                {
                    // If either dimension would go negative, neither is changed.
                    if (this.Width + newX < 0 || this.Height + newY < 0)
                        return;

                    this.Width += newX;
                    this.Height += newY;
                }

                // The next delta is measured from this mouse position.
                _lastPoint = p;
            }
            else
            {
                // The corner is tested first and uses a 10-pixel band, wider than the 5-pixel edge
                // bands, so it wins near the corner. With an 800x600 window, (795,595) gives
                // SizeNWSE, (796,300) gives SizeWE and (400,300) gives the default cursor.
                if (p.Y > this.ActualHeight - 10 && p.X > this.ActualWidth - 10)
                    this.Cursor = Cursors.SizeNWSE;
                else if (p.X < this.ActualWidth - 5 && p.Y < this.ActualHeight - 5)
                    this.Cursor = _defCursor;
                else if (p.X > this.ActualWidth - 5)
                    this.Cursor = Cursors.SizeWE;
                else if (p.Y > this.ActualHeight - 5)
                    this.Cursor = Cursors.SizeNS;
            }
        }

        /// <summary>
        /// Without this, a resize cursor set near an edge would stay after the pointer leaves the
        /// window.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (this.Cursor != _defCursor)
                this.Cursor = _defCursor;
        }

        /// <summary>
        /// Toggles between maximized and normal only when the double-clicked element's immediate
        /// parent is the DockPanel "captionPanel" or the Grid "captiongrid". Deeper descendants of
        /// those panels do nothing, and the base handler runs in every case.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;

            if (element != null)
            {
                if (element.Parent is DockPanel)
                {
                    DockPanel t = element.Parent as DockPanel;

                    if (t.Name == "captionPanel")
                    {
                        if (WindowState == WindowState.Maximized)
                            WindowState = WindowState.Normal;
                        else
                            WindowState = WindowState.Maximized;
                    }
                }
                else if (element.Parent is Grid)
                {
                    Grid t = element.Parent as Grid;

                    if (t.Name == "captiongrid")
                    {
                        if (WindowState == WindowState.Maximized)
                            WindowState = WindowState.Normal;
                        else
                            WindowState = WindowState.Maximized;
                    }
                }
            }

            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first FrameworkElement whose Name equals
        /// name. Children are searched in index order, and the result is null when nothing matches.
        /// </summary>
        public Visual SearchVisualTree(Visual visual, string name)
        {
            if (visual != null && visual is FrameworkElement && ((FrameworkElement)visual).Name == name)
                return visual;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                Visual match;

                // The first match found in a child's subtree ends the whole search.
                if ((match = SearchVisualTree((Visual)VisualTreeHelper.GetChild(visual, i), name)) != null)
                    return match;
            }

            return null;
        }

        /// <summary>
        /// The event is forwarded only when both the timeline page and its controller's Timeline
        /// exist.
        /// </summary>
        private void StackSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            //Prevents crash from occuring when scrolling files before timeline is created.
            if ((NPUIGlobals.PageTimeline != null) && ((NPUIGlobals.TimelineController.Timeline != null)))
            {
                NPUIGlobals.PageTimeline.StackSlider_ValueChanged(sender, e);
            }
        }

        /// <summary>
        /// Enter takes the same path as the search button. Marking it handled keeps the key from
        /// being processed further.
        /// </summary>
        private void OnSearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnSearchBtnClick(this, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Text of any length above zero is searched, including text made only of spaces. An empty
        /// box clears the search and restores the full view through ShowAll.
        /// </summary>
        public void OnSearchBtnClick(object sender, RoutedEventArgs args)
        {
            if (SearchTextBox.Text.Length > 0)
            {
                SearchController.Search(SearchTextBox.Text);
            }
            else
            {
                SearchController.ClearSearch();
                ShowAll();
            }
            // Marked handled in both branches, including when called from the key handler with the
            // KeyEventArgs.
            args.Handled = true;
        }

        /// <summary>
        /// Recomputes whether a search or a datastore filter is active and shows or collapses the
        /// Show All button to match. It does nothing once the application's dispatcher thread is no
        /// longer alive.
        /// </summary>
        public void FilteringChanged()
        {
            if( !Application.Current.Dispatcher.Thread.IsAlive )
            {
                return;
            }

            {
                bool bActiveFilters = false;

                if (SearchController != null)
                {
                    bActiveFilters |= SearchController.IsFiltered();
                    // When the search controller reports no filtering, the box is emptied so it
                    // does not show text that no longer filters anything.
                    if (!bActiveFilters)
                    {
                        SearchTextBox.Text = "";
                    }
                }

                // The datastore filter is consulted only when the content controller is ready and
                // has a filter. Here it is asked with ENPViewTypeFilter.None.
                if (NPUIGlobals.ContentController.IsReady &&
                    NPUIGlobals.ContentController.DatastoreFilter != null)
                {
                    bActiveFilters |= NPUIGlobals.ContentController.DatastoreFilter.IsFiltered(
                                      ENPViewTypeFilter.None);
                }

                if (bActiveFilters)
                {
                    _showAllBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    _showAllBtn.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Each command's gestures are cleared before new ones are added, so only the keys listed
        /// here trigger them. The Left and Right arrow keys, and Backspace, navigate back and
        /// forward.
        /// </summary>
        private void InitializeCommands()
        {
            NavigationCommands.IncreaseZoom.InputGestures.Clear();
            NavigationCommands.IncreaseZoom.InputGestures.Add(new KeyGesture(Key.Add));
            NavigationCommands.IncreaseZoom.InputGestures.Add(new KeyGesture(Key.OemPlus));

            NavigationCommands.DecreaseZoom.InputGestures.Clear();
            NavigationCommands.DecreaseZoom.InputGestures.Add(new KeyGesture(Key.Subtract));
            NavigationCommands.DecreaseZoom.InputGestures.Add(new KeyGesture(Key.OemMinus));

            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseBack.InputGestures.Add(new KeyGesture(Key.BrowserBack));
            NavigationCommands.BrowseBack.InputGestures.Add(new KeyGesture(Key.Left));
            NavigationCommands.BrowseBack.InputGestures.Add(new KeyGesture(Key.Back));

            NavigationCommands.BrowseForward.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Add(new KeyGesture(Key.BrowserForward));
            NavigationCommands.BrowseForward.InputGestures.Add(new KeyGesture(Key.Right));
        }
        
        /// <summary>
        /// An empty selection does nothing. In the map view the map page handles opening, and every
        /// other view opens the detailed sub view.
        /// </summary>
        private void OpenItemCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.GetCurrentSelection().Count < 1)
                {
                    return;
                }
                if (NPUIGlobals.CurrentView.ViewType == ENPViewType.MapView)
                {
                    NPUIGlobals.PageMap.OpenCommand();
                }
                else
                {
                    NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Unlike OpenItemCommandHandler, this opens the detailed sub view in every view type, the
        /// map view included.
        /// </summary>
        private void OpenInItemViewCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.GetCurrentSelection().Count < 1)
                {
                    return;
                }
                NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        private void SearchCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Only moves keyboard focus to the search box. The search itself runs on Enter or the
            // button.
            SearchTextBox.SetKeyboardFocus();
        }

        /// <summary>
        /// Flips the global debug flag and copies it to the timeline, which must already exist.
        /// </summary>
        private void DebugModeCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            NPUIGlobals.DebugMode = !NPUIGlobals.DebugMode;
            NPUIGlobals.TimelineController.Timeline.DebugMode = NPUIGlobals.DebugMode;
        }
        
        private void OpenItemFullScreenCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.GetCurrentSelection().Count < 1)
                {
                    return;
                }
                // The item opens in the detail view with the window filling the screen.
                NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
                WindowState = WindowState.Maximized;
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Returns the GUIDs a slideshow should play, chosen by the current view. Timeline returns
        /// the selection unchanged, Map defers to GetMapSelection, and any other view gets an empty
        /// list.
        /// </summary>
        private List<string> GetSlideShowSelection()
        {
            if (NPUIGlobals.CurrentView is PageTimeline)
            {
                return NPUIGlobals.GetCurrentSelection();
            }
            else if (NPUIGlobals.CurrentView is PageOrganise)
            {
                // With fewer than two items selected in Organise, every sorted item in view is
                // played, and a selected item missing from the view is put first. For example,
                // view [a,b,c] with selection [x] gives [x,a,b,c], and selection [b] gives
                // [a,b,c].
                if (NPUIGlobals.GetCurrentSelection().Count < 2)
                {
                    List<string> selection = NPUIGlobals.GetCurrentSelection();

                    List<string> list = new List<string>();

                    foreach (string item in NPUIGlobals.PageOrganise.SortedItemsInView)
                    {
                        list.Add(item);
                    }

                    foreach (string item in selection)
                    {
                        if (!list.Contains(item))
                        {
                            list.Insert(0, item);
                        }
                    }

                    return list;
                }
                else
                {
                    // With two or more selected, only the selected items that are in view are
                    // kept, in view order. For example, view [a,b,c] with selection [c,a] gives
                    // [a,c]. An empty view falls back to the raw selection.
                    if (NPUIGlobals.PageOrganise.SortedItemsInView.Count > 0)
                    {
                        List<string> itemsInView = new List<string>();

                        foreach (string guidForView in NPUIGlobals.PageOrganise.SortedItemsInView)
                        {
                            foreach (string guidForSelection in NPUIGlobals.GetCurrentSelection())
                            {
                                if (guidForSelection == guidForView)
                                {
                                    itemsInView.Add(guidForView);
                                    break;
                                }
                            }
                        }

                        return itemsInView;
                    }
                    else
                    {
                        return NPUIGlobals.GetCurrentSelection();
                    }
                }
            }
            else if (NPUIGlobals.CurrentView is PageMap)
            {
                 return GetMapSelection();
            }

            return new List<string>();
        }

        /// <summary>
        /// An empty selection comes back as the same empty list. A single item lets the map page
        /// build the slideshow list around it. Several items are fetched from the data store and
        /// returned sorted by creation date, not in selection order.
        /// </summary>
        private List<string> GetMapSelection()
        {
            List<string> items = NPUIGlobals.GetCurrentSelection();

            if (items.Count == 0)
            {
                return items;
            }
            else if (items.Count == 1)
            {
                return NPUIGlobals.PageMap.GetItemsForSlideshow(items[0]);
            }
            else
            {
                // Produces a query of the form "Item.GUID IN " followed by the GUID list as
                // formatted by MDataStoreUtils.GetGuidsForQuery.
                string query = "Item.GUID IN ";
                query += MDataStoreUtils.GetGuidsForQuery(items);
                string sortCriteria = "ORDER BY Item.CreationDate ASC";

                IMEnum itemsEnum = MDataStoreUtils.DataStore.Get("Item", query, sortCriteria);

                List<string> newItems = new List<string>();

                foreach (IMItem item in itemsEnum)
                {
                    newItems.Add(item.GUID);
                }
                
                return newItems;
            }
        }

        /// <summary>
        /// Calls StopCommandHandler first, with null arguments. In Map and Organise views, the
        /// first selected GUID is passed on as the item to start from.
        /// </summary>
        private void ViewSlideShowCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                StopCommandHandler(null, null);

                string strSelectedItem = "";

                if (NPUIGlobals.CurrentView is PageMap ||
                    NPUIGlobals.CurrentView is PageOrganise)
                {
                    List<string> items = NPUIGlobals.GetCurrentSelection();
                    if (items.Count > 0)
                    {
                        strSelectedItem = items[0];
                    }
                }

                List<string> slideShowSelection = GetSlideShowSelection();

                // The timeline always plays its list directly. Other views play directly only with
                // more than one item; otherwise the folder handler is used. For example, Organise
                // with an empty view and one selected item yields [x], count 1, which goes through
                // the folder handler.
                if (slideShowSelection.Count > 1 ||
                    NPUIGlobals.CurrentView is PageTimeline)
                {
                    SlideShow(slideShowSelection, strSelectedItem);
                }
                else
                {
                    FolderSlideShowCommandHandler(sender, e);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }

        /// <summary>
        /// Rebuilds the selection itself and plays it with no starting item. An empty list starts
        /// nothing.
        /// </summary>
        private void FolderSlideShowCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                StopCommandHandler(null, null);

                List<string> selection = GetSlideShowSelection();

                if (selection.Count > 0)
                {
                    SlideShow(selection, "");
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }

        /// <summary>
        /// Synchronizes only when the command parameter is an INPSyncDevice that is not already
        /// synchronizing. Any other parameter, or null, is ignored.
        /// </summary>
        private void SyncCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                INPSyncDevice deviceId = e.Parameter as INPSyncDevice;
                if (deviceId != null)
                {
                    if (!deviceId.IsSynchronizing)
                    {
                        NPUIGlobals.SyncController.Synchronize(deviceId);
                    }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// The override cursor lasts for the using block. In the timeline view the timeline
        /// controller also rotates, and then in every view the selected items of the current view's
        /// data store are rotated left (false).
        /// </summary>
        public void RotateSelectedLeft()
        {
            using (NPOverrideCursor cursor = new NPOverrideCursor())
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.TimelineController.RotateSelectedLeft();
                }
                
                NPRotationController rotationController = new NPRotationController(NPUIGlobals.CurrentView.GetDS());
                
                // Second parameter is for choosing where to rotate:
                // - true = right
                // - false = left.  
                rotationController.Rotate(NPUIGlobals.CurrentView.GetSelectedItems(false), false);
            }
                     
        }

        /// <summary>
        /// When the command is not a RoutedCommand or the menu controller is not ready, CanExecute
        /// keeps its default of false.
        /// </summary>
        private void RotateCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RoutedCommand command = e.Command as RoutedCommand;

            if (command != null && MenuController.IsReady)
            {
                e.CanExecute = MenuController.IsCommandEnabled(command, e.Parameter, false);
            }
        }

        private void RotateLeftCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                RotateSelectedLeft();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        public void RotateSelectedRight()
        {
            using (NPOverrideCursor cursor = new NPOverrideCursor())
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.TimelineController.RotateSelectedRight();
                }
                
                NPRotationController rotationController = new NPRotationController(NPUIGlobals.CurrentView.GetDS());
                
                // Second parameter is for choosing where to rotate:
                // - true = right
                // - false = left.  
                rotationController.Rotate(NPUIGlobals.CurrentView.GetSelectedItems(false), true);
            }
        }

        private void RotateRightCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                RotateSelectedRight();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        private void MakeItemFavouriteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Adds the selected GUIDs to the PC source's favourites item.
                NPUIGlobals.Sources.PCSource.FavouriteSourceItem.AddItemsFromGUIDs(NPUIGlobals.GetCurrentSelection());
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Refuses to exit while the email controller reports unsent mail, showing a warning.
        /// Otherwise it stores the timeline's current date and calls Close, which leads to
        /// OnClosing.
        /// </summary>
        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.EmailController.OKToExit() == false)
                {
                    MessageBox.Show(NPResourceUtilities.GetUIString("msg_exit_err_emails_unsent"),
                        NPResourceUtilities.GetUIString("IDS_MSG_LBUI_ERROR_TITLE"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    return;
                }

                //Save current date on timeline when exiting program.
                NPUIGlobals.TimelineController.SaveLastDate();
                Close();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// The base call raises Closing first. After that, a slideshow view is cleared and a
        /// garbage collection is forced.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_slideshowView != null)
            {
                _slideshowView.Clear();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// All of the import work, including any file choice, is left to the import controller.
        /// </summary>
        private void ImportCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Import files to data store
                NPUIGlobals.FileImportController.ImportFilesToDataStore();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }

        /// <summary>
        /// Same as ImportCommandHandler, but for folders.
        /// </summary>
        private void ImportFoldersCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Import folders to data store
                NPUIGlobals.FileImportController.ImportFoldersToDataStore();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }

        /// <summary>
        /// Same rule as RotateCommandCanExecute: it stays disabled until the menu controller is
        /// ready, and then the controller decides.
        /// </summary>
        private void GotoDateCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RoutedCommand command = e.Command as RoutedCommand;

            if (command != null && MenuController.IsReady)
            {
                e.CanExecute = MenuController.IsCommandEnabled(command, e.Parameter, false);
            }
        }

        private void GotoDateCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Shown only when not already showing, so repeating the command does not open it
                // again.
                if (!NPUIGlobals.GotoDateDlg.IsShowing)
                {
                    NPUIGlobals.GotoDateDlg.Show();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }
       
        private void GotoTodayCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Moves the timeline to the current local date and time.
                NPUIGlobals.TimelineController.GoToDate(DateTime.Now);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }

        private void SaveLocationCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Any non-null parameter gives true, even a boxed false. Only a missing parameter
                // gives false.
                NPUIGlobals.PageMap.SaveLocation(e.Parameter != null);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };           
        }

        /// <summary>
        /// Check for active filters.
        /// </summary>
        /// <returns>True - search or filter(s) active, False - no search or filters active.</returns>
        public bool HasActiveFilters()
        {
            if (NPUIGlobals.SearchController != null && NPUIGlobals.SearchController.IsFiltered())
            {
                return true;
            }

            if (NPUIGlobals.ContentController.DatastoreFilter.IsFiltered(ENPViewTypeFilter.Organize))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears all active filters, including search and tag filters.
        /// </summary>
        public void ClearAllFilters()
        {
            try
            {

                NPUIGlobals.SearchController.ClearSearch();
                NPUIGlobals.TagManager.ClearSelection();
                NPUIGlobals.ContentController.DatastoreFilter.ClearFilters(false);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        public void DisplayShowAllButton(bool bShow)
        {
            // Visible when bShow is true; collapsed, taking no layout space, when false.
            _showAllBtn.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Ignored while the detailed view is current.
        /// </summary>
        private void ShowAllCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if( NPUIGlobals.CurrentViewType != ENPViewType.DetailedView )
            {
                ShowAll();
            }
        }

        /// <summary>
        /// Cancels the status control's operation first. Source reselection happens only while the
        /// Show All button is visible, and the button is then hidden. A visible detail sub view is
        /// closed in either case.
        /// </summary>
        public void ShowAll()
        {
            NPUIGlobals.StatusControl.Cancel();
            
            if (_showAllBtn.Visibility == Visibility.Visible)
            {
                NPUIGlobals.Sources.SelectedItem.IsSelected = true;
                NPUIGlobals.Sources.SelectedItem.SelectSourceItem(true);

                DisplayShowAllButton(false);

                // For sources that do not use the data layer, the Organise page's visible items
                // are invalidated so they are redrawn unfiltered.
                if (!NPUIGlobals.Sources.SelectedItem.UsesDataLayer &&
                    NPUIGlobals.CurrentView is PageOrganise)
                {                    
                    (NPUIGlobals.CurrentView as PageOrganise).InvalidateVisibleItems();
                }
            }


            INPSubView activeSubView = NPUIGlobals.CurrentView.GetActiveSubView();

            if (activeSubView != null && activeSubView is PageDetailview &&
                (activeSubView as PageDetailview).IsVisible)
            {
                (activeSubView as PageDetailview).Close();
            }
        }
        
        private void AddTextNoteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The current view creates the item, given the type name "TextNote".
                NPUIGlobals.CurrentView.AddNewItem("TextNote");
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Timeline and Map use their own SelectAll, Organise goes straight to its items control,
        /// and other view types do nothing.
        /// </summary>
        private void SelectAllCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    NPUIGlobals.CurrentView.SelectAll();
                }
                else if (NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
                {
                    NPUIGlobals.PageOrganise._itemsControl.SelectAll();
                }
                else if (NPUIGlobals.CurrentViewType == ENPViewType.MapView)
                {
                    NPUIGlobals.PageMap.SelectAll();
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        
        private void AttachContentTagCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {                
                // The dialog is shown modally with false; AttachLocationTagCommandHandler passes
                // true.
                NPAttachTagDialog dlg = new NPAttachTagDialog(false);
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        private void AttachLocationTagCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                NPAttachTagDialog dlg = new NPAttachTagDialog(true);
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// Set by ShowItemOnTimeline and ShowItemOnOrganiseView to record the item to be selected
        /// after a view switch.
        /// </summary>
        public IMItem ItemToSelect
        {
            get { return m_ItemToSelect; }
            set { m_ItemToSelect = value; }
        }

        /// <summary>
        /// Get actual viewType from friendly name
        /// </summary>
        /// <param name="strView"></param>
        /// <returns></returns>
        private ENPViewType GetViewType(string strView)
        {
            if (strView == NPResourceUtilities.GetUIString("IDS_GEN_ORGANISE_LABEL"))
                return ENPViewType.OrganizeView;
            else if (strView == NPResourceUtilities.GetUIString("IDS_GEN_TIMELINE_LABEL"))
                return ENPViewType.TimelineView;
            else if (strView == NPResourceUtilities.GetUIString("IDS_GEN_MAP_LABEL"))
                return ENPViewType.MapView;

            return ENPViewType.None;
        }

        /// <summary>
        /// Get an IMItem that is currently selected and gives original IMItem
        /// </summary>
        /// <returns></returns>
        private IMItem GetSelectedItem()
        {
            List<string> selection = new List<string>();
            selection.AddRange(NPUIGlobals.GetCurrentSelection());
            IMItem imItem = NPUIGlobals.ContentController.Populate(selection[0], "Item", ENPDataStorePopulateFlags.None, MDataStoreUtils.DataStore);
            return imItem;
        }
        
        /// <summary>
        /// Failures here are only logged as warnings, unlike the command handlers.
        /// </summary>
        public void ShowOrganiseView()
        {
            try
            {
                OrganizeViewCommandHandler(null, null);
                NPUIGlobals.PageOrganise.SetFocus();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
            }
        }

        /// <summary>
        /// The date used follows ViewOrder: the import date when ordering by import, otherwise the
        /// creation date. Each property is read by name and namespace URI and cast to DateTime. The
        /// timeline view is shown first, then ItemToSelect is set and the date saved.
        /// </summary>
        public void ShowItemOnTimeline(IMItem item)
        {
            DateTime itemValue;
            if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
            {
                itemValue = (DateTime)item.Properties["ImportDate", "http://www.nokia.com/Me2e/ns/datastore"];
            }
            else
            {
                itemValue = (DateTime)item.Properties["CreationDate", "http://sw.nokia.com/MdE"];
            }

            TimelineCommandHandler(null, null);
            ItemToSelect = item;

            NPUIGlobals.TimelineController.SaveLastDate(itemValue);
        }

        /// <summary>
        /// Items whose ItemType is not among the Organize filter's item types are ignored. Here
        /// ItemToSelect is set before the view switch, while ShowItemOnTimeline sets it after.
        /// </summary>
        public void ShowItemOnOrganiseView(IMItem item)
        {
            NPItemTypeFilter itemTypeFilter = new NPItemTypeFilter();
            List<string> itemTypeList = itemTypeFilter.GetItemTypes(ENPViewTypeFilter.Organize);
            if (!itemTypeList.Contains((string)item.Properties["ItemType", "http://sw.nokia.com/MdE"]))
            {
                return;
            }

            UpdateTimelinePrevSelectedItemIfRequired(item);

            ItemToSelect = item;
            OrganizeViewCommandHandler(null, null);
            NPUIGlobals.PageOrganise.SetFocus();
        }

        /// <summary>
        /// Read command's parameters to get the correct item types, also select the current item to be shown on that view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowItemInViewCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ENPViewType viewType = GetViewType(Convert.ToString(e.Parameter));
                switch (viewType)
                {
                    case ENPViewType.OrganizeView:
                        ShowItemOnOrganiseView(GetSelectedItem());
                        break;
                    case ENPViewType.TimelineView:
                        ShowItemOnTimeline(GetSelectedItem());
                        break;
                    case ENPViewType.MapView:
                        ShowItemOnTheMap(GetSelectedItem());
                        break;
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
        /// <summary>
        /// Looks up the PC source folder from the item's FolderPath and expands every ancestor of
        /// that folder, but not the folder itself. A null item or an unknown folder does nothing.
        /// </summary>
        public static void ExpandTree(IMItem item)
        {
            if (item != null)
            {
                NPSourceItem src = NPUIGlobals.Sources.PCSource.GetFolder((string)item.Properties["FolderPath", "http://www.nokia.com/Me2e/ns/datastore"]);
                if (src != null)
                {
                    NPSourceItem parent = src.ParentSource;
                    while (parent != null)
                    {
                        if (!parent.IsExpanded)
                            parent.IsExpanded = true;
                        parent = parent.ParentSource;
                    }
                }
            }
        }
        
        /// <summary>
        /// Data-layer sources get a network-area filter built from the selection. Other sources
        /// first clear any active search, tags and filters, then reapply the copied selection
        /// before adding NPNetworkAreaFilter.
        /// </summary>
        private void ViewItemsFromNetworkAreaCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                List<string> selection = new List<string>();
                selection.AddRange(NPUIGlobals.GetCurrentSelection());

                if (NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
                {
                    NPDataLayerController.SetFilter(NPDataLayerController.EFilterType.NetworkArea, selection, null);
                }
                else
                {
                    // Clear all active filters before show by subnet is fired
                    if (HasActiveFilters())
                    {
                        ClearAllFilters();
                    }

                    NPUIGlobals.CurrentView.SetSelectedItems(selection);
                    NPNetworkAreaFilter networkAreaFilter = new NPNetworkAreaFilter();
                    NPUIGlobals.ContentController.DatastoreFilter.AddFilter(networkAreaFilter);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            };
        }
        
        private void PropertiesCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // With nothing selected, no properties are shown.
                if (NPUIGlobals.GetCurrentSelection().Count == 0)
                    return;

                PropController.ShowItemProperties();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        private void ExpandStackCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Opens the stacks selected on the timeline, which must already exist.
                NPUIGlobals.TimelineController.Timeline.OpenSelectedStacks();
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }
    }
}
