/*
 * Code-behind for the application's main window. It creates every routed command, some with
 * keyboard gestures, and runs window start-up in a fixed order. It dims the caption and closes map
 * popups as the window loses focus or moves. On closing it saves window, tag-manager and
 * media-filter settings through NPUIGlobals.WindowSettings. It also shows or hides the tag manager
 * in floating or docked mode, and loads embedded TrueType fonts. Most state is shared through the
 * static NPUIGlobals, which holds the data layer, the current view, the layout and timeline
 * controllers and the settings object.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos
{
    public partial class MainWindow : Window, INPCancelInterface
    {
        private bool m_bFirstTimeFiltered = true;
        /// <summary>
        /// Assigns each command property a new RoutedCommand owned by MainWindow. A command's
        /// gestures fire only where a CommandBinding for that command lies on the route of the key
        /// event. The constructor calls this before InitializeComponent, so the properties are
        /// already set when the markup is loaded.
        /// </summary>
        private void InitCommands()
        {
            #region Commands
            // Plain Return opens the item, while Alt+Return at PropertiesCommand is told apart
            // only by the Alt modifier.
            OpenItemCommand = new RoutedCommand("OpenItemCommand", typeof(MainWindow), new InputGestureCollection(new [] {new KeyGesture(Key.Return)}));
            OpenInItemViewCommand = new RoutedCommand("OpenInItemViewCommand", typeof(MainWindow));
            OpenItemFullScreenCommand = new RoutedCommand("OpenItemFullScreenCommand", typeof(MainWindow));
            ViewSlideShowCommand = new RoutedCommand("ViewSlideShowCommand", typeof(MainWindow));
            FolderSlideShowCommand = new RoutedCommand("FolderSlideShowCommand", typeof(MainWindow));
            RotateLeftCommand = new RoutedCommand("RotateLeftCommand", typeof(MainWindow), new InputGestureCollection(new [] { new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Shift) }));
            RotateRightCommand = new RoutedCommand("RotateRightCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.R, ModifierKeys.Control) }));
            MakeItemFavouriteCommand = new RoutedCommand("MakeItemFavouriteCommand", typeof(MainWindow));
            ImportCommand = new RoutedCommand("ImportCommand", typeof(MainWindow));
            ImportFoldersCommand = new RoutedCommand("ImportFoldersCommand", typeof(MainWindow));
            GotoDateCommand = new RoutedCommand("GotoDateCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.G, ModifierKeys.Control) }));
            GotoTodayCommand = new RoutedCommand("GotoTodayCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.D, ModifierKeys.Control) }));
            // Escape with no modifier triggers ShowAllCommand.
            ShowAllCommand = new RoutedCommand("ShowAllCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Escape) }));
            AddTextNoteCommand = new RoutedCommand("AddTextNoteCommand", typeof(MainWindow));
            SyncCommand = new RoutedCommand("SyncCommand", typeof(MainWindow));
            AttachContentTagCommand = new RoutedCommand("AttachContentTagCommand", typeof(MainWindow));
            AttachLocationTagCommand = new RoutedCommand("AttachLocationTagCommand", typeof(MainWindow));
            ViewItemsFromNetworkAreaCommand = new RoutedCommand("ViewItemsFromNetworkAreaCommand", typeof(MainWindow));
            PropertiesCommand = new RoutedCommand("PropertiesCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Return, ModifierKeys.Alt) }));
            ExpandStackCommand = new RoutedCommand("ExpandStackCommand", typeof(MainWindow));
            CollapseStackCommand = new RoutedCommand("CollapseStackCommand", typeof(MainWindow));
            OpenStackInSingleItemViewCommand = new RoutedCommand("OpenStackInSingleItemViewCommand", typeof(MainWindow));
            LocateOnHardDiskCommand = new RoutedCommand("LocateOnHardDiskCommand", typeof(MainWindow));
            LocateOnHardDiskFromTimelineCommand = new RoutedCommand("LocateOnHardDiskFromTimelineCommand", typeof(MainWindow));
            AddToAlbumCommand = new RoutedCommand("AddToAlbumCommand", typeof(MainWindow));
            RemoveFromAlbumCommand = new RoutedCommand("RemoveFromAlbumCommand", typeof(MainWindow));
            OpenWithCommand = new RoutedCommand("OpenWithCommand", typeof(MainWindow));
            OpenWithDefaultBrowserCommand = new RoutedCommand("OpenWithDefaultBrowserCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.W, ModifierKeys.Control) }));
            ChooseProgramCommand = new RoutedCommand("ChooseProgramCommand", typeof(MainWindow));
            SelectToBeCopiedToPhoneCommand = new RoutedCommand("SelectToBeCopiedToPhoneCommand", typeof(MainWindow));
            CopyToPCCommand = new RoutedCommand("CopyToPCCommand", typeof(MainWindow));
            RemoveFromCopyToPhoneCommand = new RoutedCommand("RemoveFromCopyToPhoneCommand", typeof(MainWindow));
            ExportCommand = new RoutedCommand("ExportCommand", typeof(MainWindow));
            ResizeImagesCommand = new RoutedCommand("ResizeImagesCommand", typeof(MainWindow));
            EditImageCommand = new RoutedCommand("EditImageCommand", typeof(MainWindow));
            FlipItemCommand = new RoutedCommand("FlipItemCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.M, ModifierKeys.Control) }));
            SearchCommand = new RoutedCommand("SearchCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.F, ModifierKeys.Control) }));
            MakeTalmedorCommand = new RoutedCommand("MakeTalmedorCommand", typeof(MainWindow));
            BatchEditDateTimeCommand = new RoutedCommand("BatchEditDateTimeCommand", typeof(MainWindow));
            BatchEditItemDescriptionCommand = new RoutedCommand("BatchEditItemDescriptionCommand", typeof(MainWindow));
            BatchEditLocationTagsCommand = new RoutedCommand("BatchEditLocationTagsCommand", typeof(MainWindow));
            BatchEditContentTagsCommand = new RoutedCommand("BatchEditLocationTagsCommand", typeof(MainWindow));
            OpenTagsWindowCommand = new RoutedCommand("OpenTagsWindowCommand", typeof(MainWindow));
            SendByEmailCommand = new RoutedCommand("SendByEmailCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.E, ModifierKeys.Control) }));
            PostToWebCommand = new RoutedCommand("PostToWebCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.B, ModifierKeys.Control) }));
            PrintImagesCommand = new RoutedCommand("PrintImagesCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.P, ModifierKeys.Control) }));
            AddDuplicateItemCommand = new RoutedCommand("AddDuplicateItemCommand", typeof(MainWindow));
            OrganizeViewCommand = new RoutedCommand("OrganizeViewCommand",typeof(MainWindow));
            TimelineCommand = new RoutedCommand("TimelineCommand", typeof(MainWindow));
            MapCommand = new RoutedCommand("MapCommand", typeof(MainWindow));
            OpenTagsWindowCommand = new RoutedCommand("OpenTagsWindowCommand", typeof(MainWindow));
            AlsoShowEmptyDaysCommand = new RoutedCommand("AlsoShowEmptyDaysCommand", typeof(MainWindow));
            ViewItemsByCaptureTimeCommand = new RoutedCommand("ViewItemsByCaptureTimeCommand", typeof(MainWindow));
            ViewItemsByImportTimeCommand = new RoutedCommand("ViewItemsByImportTimeCommand", typeof(MainWindow));
            ViewItemsByDescriptionCommand = new RoutedCommand("ViewItemsByDescriptionCommand", typeof(MainWindow));
            ViewItemsSortAscendingCommand = new RoutedCommand("ViewItemsSortAscendingCommand", typeof(MainWindow));
            ViewItemsSortDescendingCommand = new RoutedCommand("ViewItemsSortDescendingCommand", typeof(MainWindow));
            ShowItemInViewCommand = new RoutedCommand("ShowItemInViewCommand", typeof(MainWindow));
            IncreaseStackingCommand = new RoutedCommand("IncreaseStackingCommand", typeof(MainWindow));
            DecreaseStackingCommand = new RoutedCommand("DecreaseStackingCommand", typeof(MainWindow));
            OrderPrintsCommand = new RoutedCommand("OrderPrintsCommand", typeof(MainWindow));
            BurnDVDCommand = new RoutedCommand("BurnDVDCommand", typeof(MainWindow));
            BackupCommand = new RoutedCommand("BackupCommand", typeof(MainWindow));
            RestoreCommand = new RoutedCommand("RestoreCommand", typeof(MainWindow));
            OptionsCommand = new RoutedCommand("OptionsCommand", typeof(MainWindow));
            ItemCountCommand = new RoutedCommand("ItemCountCommand", typeof(MainWindow));
            RefreshMCCommand = new RoutedCommand("RefreshMCCommand", typeof(MainWindow));
            RefreshAllWebFeedsCommand = new RoutedCommand("RefreshAllWebFeedsCommand", typeof(MainWindow));
            // F5 is listed here as a gesture, and MainWindow_PreviewKeyDown also calls
            // RefreshWebFeedCommandHandler directly for F5.
            RefreshWebFeedCommand = new RoutedCommand("RefreshWebFeedCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.F5) }));
            NewAlbumCommand = new RoutedCommand("NewAlbumCommand", typeof(MainWindow));
            NewFolderCommand = new RoutedCommand("NewFolderCommand", typeof(MainWindow));
            NewWebFeedCommand = new RoutedCommand("NewWebFeedCommand", typeof(MainWindow));
            NewChannelCommand = new RoutedCommand("NewChannelCommand", typeof(MainWindow));
            NewItemSourceCommand = new RoutedCommand("NewItemSourceCommand", typeof(MainWindow));
            NokiaPhotosOnTheWebCommand = new RoutedCommand("NokiaPhotosOnTheWebCommand", typeof(MainWindow));
            AboutNokiaPhotosCommand = new RoutedCommand("AboutNokiaPhotosCommand", typeof(MainWindow));
            SourcesPropertiesCommand = new RoutedCommand("SourcesPropertiesCommand", typeof(MainWindow));
            SourcesDeleteCommand = new RoutedCommand("SourcesDeleteCommand", typeof(MainWindow));
            RenameTagCommand = new RoutedCommand("RenameTagCommand", typeof(MainWindow));
            RemoveTagCommand = new RoutedCommand("RemoveTagCommand", typeof(MainWindow));

            // The timeline commands use unmodified Home, End, Right, Left, Next and Prior;
            // Key.Next is Page Down and Key.Prior is Page Up.
            TimelineBeginCommand = new RoutedCommand("TimelineBeginCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Home, ModifierKeys.None) }));
            TimelineEndCommand = new RoutedCommand("TimelineEndCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.End, ModifierKeys.None) }));
            TimelineForwardsCommand = new RoutedCommand("TimelineForwardsCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Right, ModifierKeys.None) }));
            TimelineBackwardsCommand = new RoutedCommand("TimelineBackwardsCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Left, ModifierKeys.None) }));
            TimelineNextCommand = new RoutedCommand("TimelineNextCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Next, ModifierKeys.None) }));
            TimelinePreviousCommand = new RoutedCommand("TimelinePreviousCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Prior, ModifierKeys.None) }));
            // Right and Left also appear on TimelineForwardsCommand and TimelineBackwardsCommand.
            // Which command a press runs depends on which of them has a binding on the route of
            // the key event.
            NextCommand = new RoutedCommand("NextCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Right), new KeyGesture(Key.BrowserForward) }));
            // Key.Back is the Backspace key, so Backspace, Left and the browser-back key all map
            // to PrevCommand.
            PrevCommand = new RoutedCommand("PrevCommand", typeof(MainWindow), new InputGestureCollection(new[] { new KeyGesture(Key.Left),  new KeyGesture(Key.BrowserBack), new KeyGesture(Key.Back) }));
            DebugModeCommand = new RoutedCommand("DebugModeCommand",typeof(MainWindow),new InputGestureCollection(new[] { new KeyGesture(Key.F11, ModifierKeys.Control) }));
            SaveLocationCommand = new RoutedCommand("SaveLocationCommand", typeof(MainWindow));
            #endregion
        }

        /// <summary>
        /// The start-up steps run in this order: commands, first-run step, markup, first view,
        /// global registration, then UI wiring. Each timed step is wrapped in an NPPerformanceTimer
        /// using block, so timing stops when the block is disposed.
        /// </summary>
        public MainWindow()
        {
            // Subscribed before anything else is built so that a completion raised during start-up
            // is still seen. The handler removes itself, so it reacts only once.
            NPUIGlobals.DataLayer.GetItemsCompleteEvent += NPDataLayer_GetItemsCompleteEvent;
            using (new NPPerformanceTimer("MainWindow.InitCommands()"))
            {
                InitCommands();
            }
            FirstRunFirstPart();
            using (new NPPerformanceTimer("MainWindow.InitializeComponent()"))
            {
                InitializeComponent();
            }
            using (new NPPerformanceTimer("MainWindow.InitFirstView()"))
            {
                InitFirstView();
            }
            // Until this line NPUIGlobals.MainWindow does not refer to this instance.
            // InitFirstView therefore runs before the window is published globally, and
            // InitUserInterface runs after.
            NPUIGlobals.MainWindow = this;

            using (new NPPerformanceTimer("MainWindow.InitUserInterface()"))
            {
                InitUserInterface();
            }

            Activated += MainWindow_Activated;
            Deactivated += MainWindow_Deactivated;
            LocationChanged += MainWindow_LocationChanged;
            NPDeviceController.OnDevicesChanged += Devices_CollectionChanged;
            // Sends BrowseBack commands raised within the organize frame to
            // BrowseBackCommandHandler.
            pageOrganizeFrm.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, BrowseBackCommandHandler));
        }
        /// <summary>
        /// Cleanup, stop all background processing
        /// </summary>
        ~MainWindow()
        {
            // A finalizer runs on the garbage collector's thread at some point after the object
            // becomes unreachable, not when the window closes. NPUIGlobals.Clear therefore runs at
            // an unspecified later time.
            NPUIGlobals.Clear();
        }


        private void NPDataLayer_GetItemsCompleteEvent()
        {
            // Removes itself from the event, so only the first GetItemsComplete notification
            // reaches this handler.
            NPUIGlobals.DataLayer.GetItemsCompleteEvent -= NPDataLayer_GetItemsCompleteEvent;
        }

        /// <summary>
        /// Called from the constructor after InitializeComponent, so Icon and the named sliders
        /// from the markup exist when it runs.
        /// </summary>
        private void InitUserInterface()
        {
            // Hands the window's icon, as loaded from markup, to the shared ResourceManager as the
            // application icon.
            Nokia.PCFramework.UI.ResourceManager.ApplicationIcon = Icon;
            // DataContext for main window
            DataContext = NPUIGlobals.WindowSettings;

            Closing += MainWindow_Closing;
            KeyUp += MainWindow_KeyUp;
            PreviewKeyDown += MainWindow_PreviewKeyDown;

            // With snapping on, slider values land only on tick marks. The stacking slider starts
            // at the saved TimelineStackLevel.
            zoomingSlider.IsSnapToTickEnabled = true;
            stackingSlider.IsSnapToTickEnabled = true;
            stackingSlider.Value = NPUIGlobals.WindowSettings.TimelineStackLevel;
        }
        /// <summary>
        /// This method is invoked when the Tree is loaded.
        /// Makes sure initial styling is correct.
        /// </summary>
        private void OnSourcesTreeLoaded(object sender, RoutedEventArgs e)
        {
            ((INotifyCollectionChanged)SourcesTree.Items).CollectionChanged += Restyle;
        }

        /// <summary>
        /// Styles the left sourcesview item based on it's position.
        /// </summary>
        private void Restyle(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Assigning the same selector again would not change the property, so nothing would be
            // restyled. Clearing it to null first and then putting it back makes the tree run the
            // selector again for every container. After an insert, each item therefore gets the
            // style chosen for its new position.
            StyleSelector styleSelector = SourcesTree.ItemContainerStyleSelector;
            SourcesTree.ItemContainerStyleSelector = null;
            SourcesTree.ItemContainerStyleSelector = styleSelector;
        }

        /// <summary>
        /// Sets the window border transparency to full
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Searches the window's visual children for a Border named "caption". If none is found
            // the opacity stays as it was.
            Border title = ApplicationUtilities.FindNextChildElement(typeof(Border), this, "caption") as Border;
            if (title != null)
            {
                title.Opacity = 1;
            }
        }

        /// <summary>
        /// To distinguish mainwindow is in foreground, transparency of window border is reduced when you switch to background.
        /// </summary>
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            Border title = ApplicationUtilities.FindNextChildElement(typeof(Border), this, "caption" ) as Border;
            if (title != null)
            {
                // A caption at 0.6 opacity while inactive returns to 1 in MainWindow_Activated.
                title.Opacity = 0.6;
            }

            // Open map popups are closed when the window loses focus, but only while the map view
            // is the current view.
            if (NPUIGlobals.CurrentView != null && NPUIGlobals.CurrentViewType == ENPViewType.MapView)
            {
                (NPUIGlobals.CurrentView as PageMap).CloseAllPopups();
            }
        }

        /// <summary>
        /// Close all the map popups when the window changes the postion(Located)
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            if (NPUIGlobals.CurrentView != null && NPUIGlobals.CurrentViewType == ENPViewType.MapView)
            {
                (NPUIGlobals.CurrentView as PageMap).CloseAllPopups();
            }
        }

        /// <summary>
        /// Save window settings when main window closes
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Search-pane settings are saved first, then the current view and the window's
            // position, closing time and tag-manager state.
            SavePageSettings(); // Save search pane settings first.
            
            NPUIGlobals.WindowSettings.ActiveView = NPUIGlobals.CurrentViewType;

            NPUIGlobals.WindowSettings.MainWindowX = Left;
            NPUIGlobals.WindowSettings.MainWindowY = Top;

            NPUIGlobals.WindowSettings.LastClosingTime = DateTime.Now;

            NPUIGlobals.WindowSettings.TagManagerFloating = TagManager.IsFloating;
            NPUIGlobals.WindowSettings.TagManagerVisible = IsTagManagerVisible();
            // The tag manager's docked width and floating-window geometry are saved only when the
            // active subview is not the detail view. Otherwise the values saved earlier are kept.
            if (!(NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview))
            {
                NPUIGlobals.LayoutController.SaveTagManagerDockedWidth();
                // The floating window's bounds are saved only when it exists and the tag manager
                // is floating; Left, Top, Width and Height are saved together.
                if (FloatingTagWnd != null && TagManager.IsFloating)
                {
                    NPUIGlobals.WindowSettings.FloatingTagWndX = FloatingTagWnd.Left;
                    NPUIGlobals.WindowSettings.FloatingTagWndY = FloatingTagWnd.Top;
                    NPUIGlobals.WindowSettings.FloatingTagWndWidth = FloatingTagWnd.Width;
                    NPUIGlobals.WindowSettings.FloatingTagWndHeight = FloatingTagWnd.Height;
                }
            }
            NPUIGlobals.LayoutController.SaveSourcesTreeWidth();

            // IsChecked.Value needs each checkbox to hold true or false; an indeterminate (null)
            // state would throw. The seven checkboxes map one-to-one onto the Show* filter
            // settings.
            NPUIGlobals.WindowSettings.ShowImages = cb_images.IsChecked.Value;
            NPUIGlobals.WindowSettings.ShowVideos = cb_videos.IsChecked.Value;
            NPUIGlobals.WindowSettings.ShowMMSs = cb_mms.IsChecked.Value;
            NPUIGlobals.WindowSettings.ShowSMSs = cb_sms.IsChecked.Value;
            NPUIGlobals.WindowSettings.ShowAudios = cb_audio.IsChecked.Value;
            NPUIGlobals.WindowSettings.ShowBlogposts = cb_blogposts.IsChecked.Value;
            NPUIGlobals.WindowSettings.ShowTextnotes = cb_textnote.IsChecked.Value;

            NPUIGlobals.TimelineController = null;
                        
            // SaveData comes after every assignment above, so all values set in this handler are
            // included in what is saved.
            NPUIGlobals.WindowSettings.SaveData();

            // When window closing has completed, sliseshow needs to be destroyed in order not to use any of the GDI or other resources from other windows.
            if (SlideshowView != null)
                SlideshowView.Destroy();
        }

        #region TagManager
        /// <summary>
        /// A true bHide hides the tag manager and a false one shows it, and btnTags is enabled
        /// exactly when it is shown. Floating mode toggles the floating window between Visible and
        /// Hidden. Docked mode asks the layout controller to hide or restore the sidebar.
        /// </summary>
        public void SetTagManagerVisible(bool bHide)
        {
            if (TagManager.IsFloating)
            {
                if (!bHide)
                {
                    btnTags.IsEnabled = true;
                    FloatingTagWnd.Visibility = Visibility.Visible;
                }
                else
                {
                    btnTags.IsEnabled = false;
                    FloatingTagWnd.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (!bHide)
                {
                    btnTags.IsEnabled = true;
                    NPUIGlobals.LayoutController.HideTagSideBar(false);
                }
                else
                {
                    btnTags.IsEnabled = false;
                    NPUIGlobals.LayoutController.HideTagSideBar(true);
                }
            }
        }
        /// <summary>
        /// Flips the sidebar toggle button's checked state on each call. A null IsChecked negates
        /// to null.
        /// </summary>
        private void ExpandTagSideBar(bool bCollapse)
        {
            SidebarToggleButton.IsChecked = !SidebarToggleButton.IsChecked;
        }
        /// <summary>
        /// In floating mode only a Visible floating window counts as visible, so Hidden or
        /// Collapsed both return false. In docked mode the result is IsTagWindowExpanded.
        /// MainWindow_Closing saves this result as TagManagerVisible.
        /// </summary>
        public bool IsTagManagerVisible()
        {
            if (TagManager.IsFloating)
            {
                if (FloatingTagWnd.Visibility == Visibility.Visible)
                {
                    return true;
                }
            }
            else
            {
                return IsTagWindowExpanded;
            }

            return false;
        }
        #endregion

        #region PreviewKeyDown / KeyUp
  
        /// <summary>
        /// Releasing Right or Left sets the timeline scroll speed to 0, which stops scrolling
        /// started while the key was held. Other keys leave the speed unchanged.
        /// </summary>
        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || e.Key == Key.Left)
            {
                NPUIGlobals.TimelineController.SetScrollSpeed(0);
            }
        }

        /// <summary>
        /// Preview the keydown event for main window
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Refresh
            if (e.Key == Key.F5)
            {
                // Passes null sender and null args, so the refresh handler must work without them.
                // Setting Handled stops the F5 key event from routing further.
                RefreshWebFeedCommandHandler(null,null);
                e.Handled = true;
            }

            // Set focus to item view
            if( NPUIGlobals.CurrentView.GetActiveSubView() is PageDetailview)
            {
                // Focus is moved to the detail view unless a menu item has focus or the view
                // already holds focus. The outer check admits only a PageDetailview, so the cast
                // here does not give null.
                if ((Keyboard.FocusedElement as MenuItem) == null && !(NPUIGlobals.CurrentView.GetActiveSubView() as PageDetailview).IsKeyboardFocusWithin)
                {
                   (NPUIGlobals.CurrentView.GetActiveSubView() as PageDetailview).Focus();
                }
            }
        }

        #endregion


        /// <summary>
        /// Load the contents of main window after all data and settings are retrieved and main window is opened.
        /// </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The layout controller sets up the layout before the main content loads.
            NPUIGlobals.LayoutController.InitLayoyt();

            // BeginInvoke queues LoadMainWindow instead of calling it, so this Loaded handler
            // returns first. Send is the highest dispatcher priority, so the load runs ahead of
            // other queued work of lower priority.
            LoadMainDelegate loadMainDelegate = LoadMainWindow;
            Dispatcher.BeginInvoke(DispatcherPriority.Send, loadMainDelegate);
        }

        private void SourcesTreeToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // A checked button (true) collapses the sources tree. Unchecked (false) or
            // indeterminate (null) restores it.
            if (SourcesTreeToggleButton.IsChecked == true && SourcesTreeToggleButton.IsChecked.HasValue)
            {
                NPUIGlobals.LayoutController.CollapseSourceTree();
            }
            else
            {
                NPUIGlobals.LayoutController.RestoreSourceTree();
            }
        }
        
        /// <summary>
        /// Registers each embedded TrueType resource twice: in the PrivateFontCollection, for
        /// System.Drawing use, and with GDI through AddFontMemResourceEx. A font that GDI adds this
        /// way is private to this process.
        /// </summary>
        private void LoadLegacyFonts()
        {
            fontCollection = new PrivateFontCollection();
            // GetCallingAssembly returns the assembly of the method that called LoadLegacyFonts,
            // and that assembly's manifest resources are searched.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
            String[] resources = assembly.GetManifestResourceNames();
            foreach (String name in resources)
            {
                // The name is matched in lower case against a "ttf" suffix. A resource named
                // "Fonts.Legacy.TTF" is therefore picked up, and so is any name that merely ends
                // in those three letters.
                if (name.ToLower().EndsWith("ttf"))
                {
                    System.IO.Stream str = assembly.GetManifestResourceStream(name);
                    // The buffer is sized from the stream's Length, and the data is read with a
                    // single Read call into it.
                    byte[] rawData = new byte[str.Length];
                    str.Read(rawData, 0, (int)str.Length);
                    str.Close();

                    unsafe
                    {
                        // The array is pinned only for the duration of this block; the collection
                        // receives a copy in unmanaged memory that stays valid after the block.
                        fixed (byte* pFontData = rawData)
                        {
                            // The unmanaged block is the same size as the font data, e.g. 50,000
                            // bytes for a 50,000-byte resource, and receives a full copy of it.
                            IntPtr pFontMemory = Marshal.AllocCoTaskMem(rawData.Length);
                            Marshal.Copy(rawData, 0, pFontMemory, rawData.Length);
                            fontCollection.AddMemoryFont(pFontMemory, rawData.Length);

                            uint cFonts = 0;
                            // The pinned managed array is passed to GDI. cFonts is passed by
                            // reference and receives the number of fonts added.
                            MainWindow.Win32PInvoke.AddFontMemResourceEx((IntPtr)pFontData, (uint)rawData.Length, IntPtr.Zero, ref cFonts);
                        }
                    }
                }
            }
        }
    }
}
