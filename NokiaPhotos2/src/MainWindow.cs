using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Interop;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Printing;
using System.Windows.Threading;
using Microsoft.Win32;

using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Menus;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Utilities;
using Microsoft.VisualBasic.ApplicationServices;
using Nokia.NokiaPhotos.Windows;
using Nokia.MPlatform.MThumbnailService;
using Nokia.MPlatform.MRemoteDataStore;

using System.IO.Packaging;

using Nokia.NokiaPhotos.NPResources;



using LBTimelineUILib;

using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;


namespace Nokia.NokiaPhotos
{ 
    // This is the MainWindow for the app. Most things are located elsewhere and called from here.

    /// <summary>
    /// A window containing (among other things) a search bar, a library listing, and an image display area.
    /// </summary>
    public partial class MainWindow : Window, INPCancelInterface
    {
        Cursor _defCursor = Cursors.Arrow;// default cursor once splash screen unloaded

        /// <summary>
        /// Startup order matters: the tag manager and the filter selectors are wired up before the
        /// saved layout is restored, thumbnails start after the UI exists, and the splash screen is
        /// hidden only after the first selection update.
        /// </summary>
        private void LoadMainWindow()
        {
            bool bFolderImport = false;

            //Cant move to constructor as some properties may not be set for applying of tags
            using (NPPerformanceTimer timer = new NPPerformanceTimer("MainWindow.LoadMainWindow()"))
            {
                using (new NPPerformanceTimer("MainWindow.LoadLegacyFonts()"))
                {
                    LoadLegacyFonts();
                }
                using (new NPPerformanceTimer("MainWindow.InitializeCommands()"))
                {
                    InitializeCommands();
                }

                // Items dropped on a button of the button bar go to that button's job.
                foreach (UIElement button in this.ButtonPanel.Children)
                {
                    if (button is Button)
                    {
                        NPDnDManager.SetDropTarget(button, new NPButtonBarDropTarget());
                    }
                }

                using (new NPPerformanceTimer("Creating tag manager"))
                {
                    TagManager.PropertyChanged += tagManager_PropertyChanged;
                    this.TagFrame.Content = TagManager;
                }

                using (new NPPerformanceTimer("MainWindow.InitFilterSelectors()"))
                {
                    // The show/hide-all checkbox sits inside the combo template; if it is not
                    // found, its Checked handler is simply not attached.
                    this._showHideAllCheckbox = ApplicationUtilities.FindNextChildElement(typeof(CheckBox), this.ShowHideCombo) as CheckBox;

                    if (this._showHideAllCheckbox != null)
                    {
                        this._showHideAllCheckbox.Checked += this.OnTopCheckBoxChecked;
                    }
                    InitFilterSelectors();
                }
                SearchController = NPUIGlobals.ContentController.SearchController;
                
                this.SearchTextBox.AutoCompleteDataSource = SearchController;
                this.SearchTextBox.SearchBtnClicked += OnSearchBtnClick;

                using (new NPPerformanceTimer("Initialize floating tagwnd."))
                {
                    // Restore the tag manager window settings                        
                    TagManager.IsFloating = NPUIGlobals.WindowSettings.TagManagerFloating;
                    // The docked width is restored even when the panel floats, so re-docking gets
                    // the saved width back.
                    this.SidebarColumn.Width = new GridLength(NPUIGlobals.WindowSettings.TagManagerDockedWidth);

                    if (FloatingTagWnd != null)
                    {
                        FloatingTagWnd.Left = NPUIGlobals.WindowSettings.FloatingTagWndX;
                        FloatingTagWnd.Top = NPUIGlobals.WindowSettings.FloatingTagWndY;
                        FloatingTagWnd.Width = NPUIGlobals.WindowSettings.FloatingTagWndWidth;
                        FloatingTagWnd.Height = NPUIGlobals.WindowSettings.FloatingTagWndHeight;
                    }

                    if (TagManager.IsFloating)
                    {
                        if (NPUIGlobals.WindowSettings.TagManagerVisible)
                        {
                            // A floating panel saved as visible gets its window shown; a hidden
                            // one is only parented into the floating window, so its window stays
                            // unshown.
                            CreateFloatingTagWindow();
                        }
                        else
                        {
                            FloatingTagWnd.TagFrame.Content = TagManager;
                            this.TagFrame.Content = null;
                        }
                        // While the panel floats, the docked sidebar slot is hidden either way.
                        NPUIGlobals.LayoutController.HideTagSideBar(true);
                    }
                    else
                    {
                        // The docked panel gets its saved collapsed state through the toggle
                        // button, whose Toggled handler collapses or expands the sidebar.
                        SidebarToggleButton.IsChecked = NPUIGlobals.WindowSettings.TagManagerCollapsed;
                    }
                }
                NPUIGlobals.WindowSettings.PropertyChanged += WindowSettings_PropertyChanged;
                using (new NPPerformanceTimer("MainWindow.LoadMainWindow(): Thumbnails stuff"))
                {
                    // Load thumbnails after the UI has been initialised
                    NPThumbnailController.Start();
                    //Only get thumbs if in pc view.  Others get it on selection changed.
                    if (!Sources.SelectedItem.UsesDataLayer)
                    {
                        // Sources that use the data layer load their thumbnails on selection
                        // change, so only the other kind is fetched here.
                        NPUIGlobals.MainWindow.GetThumbnails();
                    }
                }

                this.SourcesTree.DataContext = NPUIGlobals.Sources;
                this.SourcesTree.Visibility = Visibility.Visible;
                this.ItemsFromLabel.DataContext = NPUIGlobals.Sources;

                using (new NPPerformanceTimer("PageOrganise.Init()"))
                {
                    ((PageOrganise)this.pageOrganizeFrm.Content).Init();
                }
                using (new NPPerformanceTimer("PageOrganise.Init() Misc stuff"))
                {

                    this.MouseDown += new MouseButtonEventHandler(MainWindow_MouseDown);
                    // this needs to be here for localisation
                    this.zoomin_menu.InputGestureText = "+";
                    this.zoomout_menu.InputGestureText = "-";

                    //When the application is launched from shortcut to View DetailView or Folder import
                    switch (NPUIGlobals.LaunchToType)
                    {
                        case NPUIGlobals.eLaunchToType.LaunchToDetailedView:
                            // The launch data is passed by ref, so the handler can clear it when
                            // the item cannot be shown.
                            LaunchDetailedView(ref NPUIGlobals.LaunchToData);
                            break;

                        case NPUIGlobals.eLaunchToType.LaunchToFolderImport:
                            //Folder import automatically changes the view to PC source. Populating the items
                            //before the view's done loading will cause the thumbnails to load slightly slower.
                            //The workaround is to perform the folder imports after non-UI criticals initialization
                            //which is executed asynchronously after the rendering.
                            bFolderImport = true;
                            break;
                        case NPUIGlobals.eLaunchToType.LaunchToRSSImport:
                            LaunchRssImport(ref NPUIGlobals.LaunchToData);
                            break;
                        case NPUIGlobals.eLaunchToType.LaunchToNoAction:
                            // With no launch action, any leftover launch data is cleared.
                            NPUIGlobals.LaunchToData = "";
                            break;
                    }

                    // The hook needs a window handle, so this must run after the native window
                    // exists.
                    HwndSource source = HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    source.AddHook(new HwndSourceHook(WndProc));

                    // Iimplement Caption is Right Click + Double Click
                    // this code is here because right and double click actions
                    // are available prior to initializing other platform services
                    // and we want to output an error to the user if that happens.
                    Visual visual = SearchVisualTree(this, "captionPanel");
                    if (visual is FrameworkElement)
                    {
                        (visual as FrameworkElement).ContextMenu = new ContextMenu();
                        (visual as FrameworkElement).ContextMenuOpening += new ContextMenuEventHandler(Caption_ContextMenuOpening);
                        Visual icon = SearchVisualTree(this, "icon");
                        if (icon is FrameworkElement)
                        {
                            (icon as FrameworkElement).PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Icon_MouseLeftButtonDown);
                        }
                        // Single and double clicks on the caption icon share this timer;
                        // Icon_MouseLeftButtonDown sets its interval each time it starts it.
                        clickTimer = new System.Timers.Timer();
                        clickTimer.Elapsed += new System.Timers.ElapsedEventHandler(clickTimer_Elapsed);
                    }
                }
                //end  PageOrganise.Init() Misc stuff
            } //end of using (NPPerformanceTimer timer = new NPPerformanceTimer("MainWindow.LoadMainWindow()"))

            // Menus are marked ready only after the commands and controls above exist.
            MenuController.IsReady = true;

            NPUIGlobals.SelectionChanged();
            NPUIGlobals.TimelineController.CanRender = true;         
            btnTags.IsChecked = NPUIGlobals.MainWindow.IsTagWindowExpanded;

            using (new NPPerformanceTimer("PageOrganise.Init() HideSplashScreen"))
            {
                HideSplashScreen();
            }
            // Runs after the splash screen is closed.
            FirstRunSecondPart();

            if (bFolderImport)
            {
                //For folder import, don't defer the init of NonUI Criticals
                //The non-UI criticals will be executed in the background thread
                //in parallel with the import
                InitializeNonUICriticals();
                // The folder import starts right after the non-UI initialisation, which is guarded
                // so it runs only once.
                LaunchFolderImport(ref NPUIGlobals.LaunchToData);
            }
            else
            {
                //Defer initializaton of Non UI Criticals to when the app is idle..
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new LoadMainDelegate(this.InitializeNonUICriticals));
            }
            using (new NPPerformanceTimer("PageOrganise.Init() StartWebUpdateCheck"))
            {
                //Launch the update web check thread and the update check on start thread
                _updateController = new NPUpdateController();
                _updateController.StartWebUpdateCheck();
            }
        }

        // Initial view set here
        private void InitFirstView()
        {
            switch (NPUIGlobals.WindowSettings.ActiveView)
            {
                case ENPViewType.TimelineView:
                    this.TabControl.SelectedItem = timeline_tab;
                    break;

                case ENPViewType.OrganizeView:
                    this.TabControl.SelectedItem = organize_tab;
                    break;

                case ENPViewType.MapView:
                    this.TabControl.SelectedItem = map_tab;
                    break;
            }

            // The tag controller is read here but not used further in this method.
            NPTagController tcontroller = NPUIGlobals.TagController; 

            //move the zoom slider initialize here because files associated calls
            //still ahve a main window. the zoo slider should be init before the
            //timeline is executed.
            NPUIGlobals.ZoomSliderController.Init(zoomingSlider);
        }

        //Command to handle the display of the system context menu in the caption bar
        private void clickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread, so the system menu is shown through the
            // dispatcher on the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new RenderDelegate(
                delegate()
                {                    
                    try
                    {
                        ShowSystemMenu();
                    }
                    catch (Exception ex)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    }
                })
            );
        }

        private void Icon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A running timer means a second click came within 400 ms; that is taken as a double
            // click and closes the window through the normal system-close path.
            if (clickTimer.Enabled) //its a double click
            {
                //disable the timer
                clickTimer.Stop();
                //simulate close button click to save some setting. 
                SendMessage(
                    new WindowInteropHelper(this).Handle,
                    WM_SYSCOMMAND,
                    (IntPtr)SC_CLOSE,
                    IntPtr.Zero);
            }
            else // wait to see if its a double click or only one single click.
            {
                // One-shot 400 ms wait; if no second click arrives, clickTimer_Elapsed shows the
                // system menu.
                clickTimer.Interval = 400;
                clickTimer.AutoReset = false;
                clickTimer.Start();

            }
            // Marked handled so the click does not reach the caption's drag or button handling.
            e.Handled = true; //eat this message  
        }

        private void Caption_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ShowSystemMenu();
            e.Handled = true;
        }

        private void ShowSystemMenu()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            IntPtr systemMenuHandle = GetSystemMenu(handle, false);

            //Enable or disable relevent Menu items for the current state of the window.
            EnableMenuItem(systemMenuHandle, SC_RESTORE, (uint)( this.WindowState==WindowState.Normal ?  1:0)); 
            EnableMenuItem(systemMenuHandle, SC_MAXIMIZE, (uint)(this.WindowState == WindowState.Maximized ? 1 : 0)); 
            EnableMenuItem(systemMenuHandle, SC_MINIMIZE, (uint)(this.WindowState == WindowState.Minimized ? 1 : 0)); 
            EnableMenuItem(systemMenuHandle, SC_MOVE, (uint)(this.WindowState == WindowState.Minimized || this.WindowState == WindowState.Maximized ? 1 : 0)); 
            EnableMenuItem(systemMenuHandle, SC_SIZE, (uint)(this.WindowState == WindowState.Minimized || this.WindowState == WindowState.Maximized ? 1 : 0)); 
           

            // The menu opens at the mouse position in screen coordinates.
            Point mousePos = this.PointToScreen(Mouse.GetPosition(this));
            TrackPopupMenu(systemMenuHandle,0,
                (int)mousePos.X,(int)mousePos.Y,0, //default flags and location
                handle,IntPtr.Zero );  
        }


        static private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:                    
                    // Without this, a maximized custom-chrome window would cover the whole
                    // monitor, taskbar included, or size itself against the wrong monitor.
                    MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                    
                    // Adjust the maximized size and position to fit the work area of the correct monitor
                    IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                    if (monitor != IntPtr.Zero)
                    {
                        MONITORINFO monitorInfo = new MONITORINFO();
                        monitorInfo.cbSize = Marshal.SizeOf(monitorInfo);
                        GetMonitorInfo(monitor, out monitorInfo);
                        RECT rcWorkArea = monitorInfo.rcWork;
                        RECT rcMonitorArea = monitorInfo.rcMonitor;
                        if (!rcMonitorArea.isEmpty && !rcWorkArea.isEmpty)
                        {
                            // The maximized position is the work area's offset within its monitor;
                            // for example, a work area starting at 0,0 with the taskbar at the
                            // bottom gives 0,0 and a size of the monitor height minus the taskbar.
                            mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                            mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                            mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                            mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
                            // The minimum track size comes from the window's MinWidth and
                            // MinHeight, truncated to whole pixels.
                            mmi.ptMinTrackSize.x = (int)NPUIGlobals.MainWindow.MinWidth;
                            mmi.ptMinTrackSize.y = (int)NPUIGlobals.MainWindow.MinHeight;
                            mmi.ptMaxTrackSize = mmi.ptMaxSize;
                            handled = true;
                        }
                    }
                    // The structure is written back even when no monitor was found; in that case
                    // it is unchanged.
                    Marshal.StructureToPtr(mmi, lParam, true);
                    break;

                case 0x0111: // WM_COMMAND
                    // Picture uploader sets the windows to maximized mode by using Window's API, WindowState property doesn't get updated in that case
                    // Below check fixes Photos misbehave after Picture Uploader sets photos to maximized mode which can be seem during TV reconnect
                    if (lParam.ToInt32() == 0)
                    {
                        if (((wParam.ToInt32() >> 16) & 0xffff) == 0)
                        {
                            switch( wParam.ToInt32())
                            {
                                case SC_CLOSE :
                                case SC_MAXIMIZE:
                                case SC_MINIMIZE :
                                case SC_RESTORE :
                                case SC_MOVE :
                                case SC_SIZE :                                
                                    SendMessage(hwnd, WM_SYSCOMMAND, wParam, IntPtr.Zero);
                                    handled = true;
                                    break;
                            }                        
                        }            
                    }                   
                    break;
                case WM_MOUSEWHEEL:
                    if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView && NPUIGlobals.PageTimeline.CurrentSubView != ENPViewType.DetailedView && NPUIGlobals.ZoomSliderController != null)  //for timeline
                    {
                        // The high word of wParam is the wheel delta; a value above 32767 is a
                        // negative signed delta, which zooms in, and a positive one zooms out.
                        int scrollValue = wParam.ToInt32()>>16 & ushort.MaxValue;
                        if (scrollValue > Int16.MaxValue)
                        {
                            NPUIGlobals.ZoomSliderController.ZoomInLargeChange();
                        }
                        else
                            NPUIGlobals.ZoomSliderController.ZoomOutLargeChange();
                    }
                    break;
                default:
                    break;
            }

            return IntPtr.Zero;
        }

        private void InitializeNonUICriticals()
        {
            // Guard so this runs once, whether it is reached directly for folder import or from
            // the idle-time dispatcher call.
            if (_bInitializeNonUICriticalsCalled)
            {
                return;
            }
            _bInitializeNonUICriticalsCalled = true;

            using (new NPPerformanceTimer("StatusControl.Init()"))
            {
                if (!NPUIGlobals.WindowSettings.SourcesTreeCollapsed)
                {
                    // Populate the PC Sources will be based upon user input
                    //can't push folder creation to a different thread because the presence of 'nodes' is checked when the FolderView changes
                    //and that can occur before the background worker runs
                    NPUIGlobals.Sources.PCSource.FolderItemSource.InvalidateSourceItems();
                    // This runs on the UI thread because folder nodes can be checked when the
                    // folder view changes, before a background worker would have run.
                    NPDataLayerController.PopulateFolders();
                    NPDataLayerController.HasPopulatedTreeView = true;
                }
                // If this is the first import, set up the backup timer
                StatusControl.Init();
            }


            using (new NPPerformanceTimer("SyncController.Init()"))
            {

                // SYNC
                NPUIGlobals.SyncController.Init(MDataStoreUtils.DataStore, NPUIGlobals.ConnectionInfo);
            }

            // Populate the tag UI in the bg
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                          new NoParamDelegate(delegate()
                          {
                              // Tag and album population wait for a second idle pass, and each is
                              // skipped while its panel is saved as collapsed.
                              if (!NPUIGlobals.WindowSettings.TagManagerCollapsed)
                              {
                                  NPDataLayerController.PopulateTagView();
                              }
                              if (!NPUIGlobals.WindowSettings.SourcesTreeCollapsed)
                              {
                                  NPDataLayerController.PopulateAlbums();
                              }
                          }));

            NPUIGlobals.DataStoreChecker.StartWithDelay();
        }

        /// <summary>
        /// To read the command line argument of LaunchDetailedView in cases
        /// where the DetailedView is not consumed to launch the application
        /// </summary>
        /// <param name="launchGUID">GUID of the MItem to be displayed in 
        /// Detailed view</param>
        public void LaunchDetailedView(ref string launchGUID)
        {
            // An empty GUID means there is nothing to launch.
            if (launchGUID != "")
            {
                /// Always Populate the Item before launching DetailView
                IMItem item = NPUIGlobals.ContentController.Populate(launchGUID,
                    NPDomainObjects.LBGrammar.KLBItem, ENPDataStorePopulateFlags.All, 
                    Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.DataStore);
                if (item != null)
                {
                    List<string> selectedItems = new List<string>();
                    selectedItems.Add(launchGUID);

                    //Save on close if an active view is already in DetailView.
                    INPSubView activeSubView = NPUIGlobals.CurrentView.GetActiveSubView();
                    if (activeSubView != null && (activeSubView is PageDetailview))
                    {
                        //check if currently saving by checking the SavePending property. 
                        //If it is, then wait for it to complete
                        if (((PageDetailview)activeSubView).SavePending == true)
                        {
                            launchGUID = "";
                            return;
                        }
                        else
                        {
                            ((PageDetailview)activeSubView).OnCloseCmd(null, null);
                            NPUIGlobals.CurrentView.ShowMainView();
                        }
                    }
                    NPUIGlobals.CurrentView.SetSelectedItems(selectedItems);
                    NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
                }
                else
                {
                    // An unknown GUID is cleared so the launch request is not acted on later.
                    launchGUID = "";
                }
            }
        }

        /// <summary>
        /// To read the command line argument of LaunchFolderImport in cases
        /// where the Folder Import is not consumed to launch the application
        /// </summary>
        /// <param name="launchPath">Folder path to be imported</param>
        public void LaunchFolderImport(ref string launchPath)
        {
            if (launchPath != "")
            {
                NPUIGlobals.FileImportController.ImportFolderToDataStore(launchPath, true);
            }
        }

        /// <summary>
        /// To read the command line argument of LaunchRssImport in cases
        /// where the Rss Import is not consumed to launch the application
        /// </summary>
        /// <param name="rssFeed">Rss Feed to be imported</param>
        public void LaunchRssImport(ref string rssFeed)
        {
            if (rssFeed != "")
            {
                NPUIGlobals.PageOrganise.AddNewWebfeed(rssFeed, true);
            }
        }

        #region Font Handling
        /// <summary>
        /// Empty body; font files passed here are not registered.
        /// </summary>
        public static void AddFontResource(string FileName)
        {
        }

        #endregion

        #region Splash Screen Handling
        public static IntPtr FindWindow(string ClassName, string WindowName)
        {
            return Win32PInvoke.FindWindow(ClassName, WindowName);
        }

        public static void HideSplashScreen()
        {
            //send a message to the splash screen to hide itself.
            IntPtr iHwndSplash = FindWindow("Nokia Photos Splash", null);
            if (iHwndSplash != IntPtr.Zero)
            {
                Win32PInvoke.SendMessage(iHwndSplash, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                Debug.Assert(false);
            }
        }
        #endregion

        void WindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the floating window follows TagManagerVisible; the docked panel ignores it.
            if (e.PropertyName == "TagManagerVisible" &&
                TagManager.IsFloating)
            {
                if (NPUIGlobals.WindowSettings.TagManagerVisible)
                {
                    FloatingTagWnd.Visibility = Visibility.Visible;
                }
                else
                {
                    FloatingTagWnd.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void CreateFloatingTagWindow()
        {
            // A control can have only one parent, so the tag manager is placed into the floating
            // frame and cleared from the docked frame, and never stays in both.
            FloatingTagWnd.TagFrame.Content = this.TagManager;
            FloatingTagWnd.Show();
            // Focus goes back to the main window after Show.
            this.Focus();
            this.TagFrame.Content = null;
        }

        void tagManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFloating")
            {
                //Open the tagWnd
                TagManager tm = sender as TagManager;
                if (tm != null)
                {
                    if (tm.IsFloating)
                    {
                        NPUIGlobals.LayoutController.HideTagSideBar(true);
                        CreateFloatingTagWindow();
                    }
                    else
                    {
                        // On re-docking the content is moved back before the floating frame is
                        // cleared and hidden.
                        this.TagFrame.Content = TagManager;
                        FloatingTagWnd.TagFrame.Content = null;
                        FloatingTagWnd.Visibility = Visibility.Collapsed;
                        NPUIGlobals.LayoutController.HideTagSideBar(false);
                    }
                }
            }
        }

        private void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (NPUIGlobals.CurrentView != null)
            {
                // Any mouse press in the window stops the current view's playback or activity.
                NPUIGlobals.CurrentView.Stop();
            }
        }

        private void OnResize(object sender, RoutedEventArgs e)
        {
            // Maximized sizes are not saved, so the last normal size is kept for restore; sizes
            // before load and zero sizes are ignored as well.
            if (this.WindowState == WindowState.Maximized)
            {
                return;
            }

            if (this.IsLoaded)
            {                
                if (this.Width > 0)
                {
                    NPUIGlobals.WindowSettings.MainWindowWidth = this.Width;
                }

                if (this.Height > 0)
                {
                    NPUIGlobals.WindowSettings.MainWindowHeight = this.Height;
                }
            }
        }

        // Open/close the side bar
        private void SidebarToggleButton_Toggled(object sender, RoutedEventArgs args)
        {
            ToggleButton toggle_sender = sender as ToggleButton;

            // Checked means the sidebar is collapsed; IsChecked can also be null, which is treated
            // as expand.
            if (toggle_sender.IsChecked == true)
            {
                NPUIGlobals.LayoutController.CollapseSideBar();
            }
            else
            {
                NPUIGlobals.LayoutController.ExpandSideBar();
            }

            btnTags.IsChecked = NPUIGlobals.MainWindow.IsTagWindowExpanded;
        }

        private void SourcesTreeSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Prevent column collision
            sources_column.MaxWidth = main_wnd_grid.ActualWidth - SidebarColumn.ActualWidth - 50;
        }

        private void SidebarSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Prevent column collision
            SidebarColumn.MaxWidth = main_wnd_grid.ActualWidth -  sources_column.ActualWidth - 50;
        }

        void TabControl_OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Attached as PreviewKeyDown, so it runs before a text box in the page: that keeps its keys.
            if (e.OriginalSource is TextBoxBase)
                return;
            INPSubView activeSubView = NPUIGlobals.CurrentView.GetActiveSubView();
            // In the detail view Home and End are swallowed so the tab control does not switch
            // tabs.
            if (activeSubView != null && (activeSubView is PageDetailview))
            {
                if (e.Key == Key.Home || e.Key == Key.End)
                    e.Handled = true;
            }
            else
            {
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    switch (e.Key)
                    {
                        case Key.End: TimelineEndCommandHandler(sender, e); break;
                        case Key.Home: TimelineBeginCommandHandler(sender, e); break;
                        case Key.Left: TimelineBackwardsCommandHandler(sender, e); break;
                        case Key.Right: TimelineForwardsCommandHandler(sender, e); break;
                    }
                }
                else
                {
                    switch (e.Key)
                    {
                        case Key.Home:
                        case Key.End:
                            // Outside the timeline, Home and End are swallowed only while focus is
                            // on the tab strip or the map, so they do not change tabs there.
                            e.Handled = Keyboard.FocusedElement is TabControl
                                            || Keyboard.FocusedElement is TabItem
                                            || Keyboard.FocusedElement is PageMap;
                            break;
                    }
                }
            }
        }


        #region Information Note / Status Text   
        public void ShowInformationNote(string msg)
        {
            // Posted through the dispatcher, so it can be called from any thread.
            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ShowInfoNoteDelegate( NPInformationNote.Show), msg);
        }
      
         
        //Updates the status bar with the text supplied. Does not do any processing on the text.
         //Called by statuscontroller to update the status region of the main app and directly by
        //the pages to update the status text when the text doesn't reflect the current selection state
         public void ShowStatusText(string text)
        {
            // Posted through the dispatcher; calls made close together are applied in the order
            // they were made.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new NoParamDelegate(delegate()
                { StatusText.Text = text; 
                }));
        }

        // This shows the status text in main window and also notifies the SideBarWindow about the
        // change in selection.
        public void ShowSelectionStatus()
        {
            List<string> selectedItems = NPUIGlobals.GetCurrentSelection();            
            string sConstructedText = "";

       
            if (selectedItems.Count == 0)
            {
                // To avoid crash (stack overflow) when
                // EventController.ShowSelectionStatus() is called from
                // some SelectionchangedHandler if the PageOrganise is not yet 
                // initialized. This is the root cause of a crash in OnTopPanel_MouseDown
                if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                {
                    // During startup the timeline view can be current before PageOrganise exists;
                    // the early return keeps ShowSelectionStatus from recursing until the stack
                    // overflows.
                    if (NPUIGlobals.PageOrganise == null)
                    {
                        //this will happen given that the view resets the current view to Timeline view
                        //on the initialization of the app.  This is here to stop a crash during init
                        return;
                    }
                }

                int iCount = 0;
                // A PC parent folder always reports a count of zero, whatever the view holds.
                if (NPUIGlobals.Sources.SelectedItem.Type == ENPSourceItemType.PCParentFolder)
                {
                    iCount = 0;
                }
                else
                {
                    iCount = NPUIGlobals.CurrentView.ItemCount;
                }

                if (NPUIGlobals.CurrentViewType == ENPViewType.MapView && iCount == 0)
                {
                    NPUIGlobals.PageMap.ClearCounts();
                }

                // Only exactly 1 uses the singular text; 0 uses the plural. Counts are formatted
                // with group separators in the user's culture, so 1234 becomes "1,234" in English.
                if (iCount == 1)
                {
                    sConstructedText = NPResourceUtilities.GetUIString("IDS_SINGULAR_STATUS_BAR");
                }
                else
                {
                    sConstructedText = NPResourceUtilities.GetUIString("IDS_PLURAL_STATUS_BAR");
                }
                sConstructedText = sConstructedText.Replace("<COUNT>", iCount.ToString("N0", NPUIGlobals.UserCultureInfo));
            }
            else
            {
                if (selectedItems.Count == 1)
                {
                    sConstructedText = NPResourceUtilities.GetUIString("IDS_ONE_ITEM_SELECTED");
                }
                else
                {
                    sConstructedText = NPResourceUtilities.GetUIString("IDS_MANY_ITEM_SELECTED");
                }
                sConstructedText = sConstructedText.Replace("<TOTAL>", selectedItems.Count.ToString("N0", NPUIGlobals.UserCultureInfo));
            }            
            ShowStatusText(sConstructedText);           
        }

        #region Window Drag
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            FrameworkElement source = e.OriginalSource as FrameworkElement;

            //the split button clicked
            if (source != null && source.Name != "closeButton")
            {
                //Restore will automatically be handled
                if (source.Name == "minimizeButton")
                {
                    WindowState = System.Windows.WindowState.Minimized;
                }
                else if (source.Name == "maximizeButton")
                {
                    WindowState = System.Windows.WindowState.Maximized;
                }
                else if (source.Parent is DockPanel)
                {//if someone clicks the caption..
                    DockPanel dp = source.Parent as DockPanel;
                    if (dp.Name == "captionPanel")
                    {
                        //start dragging
                        base.OnMouseLeftButtonDown(e);
                        // DragMove returns when the drag ends; returning right after it avoids
                        // calling the base handler twice.
                        DragMove();
                        return;
                    }
                }
                else if (source.Parent is System.Windows.Controls.Grid)
                {

                    System.Windows.Controls.Grid childGrid = source.Parent as System.Windows.Controls.Grid;
                    if (childGrid.Name == "captiongrid")
                    {
                        //start dragging
                        base.OnMouseLeftButtonDown(e);
                        DragMove();
                        return;
                    }
                }
                else
                {
                    //if the cursor isn't something other than standard_cursor
                    // "source" might not be the ResizeWindow or one it's children 
                    // since the size_grip labels don't look at all "close enough" 
                    base.OnMouseLeftButtonDown(e);
                    // An unchanged cursor means the press was not on a resize edge, so the mouse
                    // is not captured.
                    if (this.Cursor == _defCursor) return;

                    _lastPoint = e.GetPosition(this);
                    // capture the mouse so the cursor stays set while 
                    // the user drags the window around
                    CaptureMouse();
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

     
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Releases the capture taken for an edge drag.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }


        #endregion
    }
    #endregion
}
