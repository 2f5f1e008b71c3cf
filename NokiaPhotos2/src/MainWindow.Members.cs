/*
 * Gathers MainWindow members into plain declarations: routed commands in static auto-properties,
 * helper objects behind getters that build them on first read, fields that the window's handlers
 * share, and Win32 message and system-command numbers with the user32 imports that act on the
 * window handle. The private setters let only MainWindow code assign a command, and each command
 * stays null until then. A lazy getter and its backing field must be used consistently, because
 * only the getter creates the object. The Win32 parts work on raw handles, so they apply once the
 * window has a handle.
 */
using System;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Slideshow;
using Nokia.NokiaPhotos.Windows;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// The members the other MainWindow pieces use and none declares: the commands InitCommands
    /// creates (static, so MainWindow.xaml binds them with x:Static), the helpers the window
    /// creates on first use, its state fields and the Win32 calls of the window chrome.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Being static, each command object is shared by every MainWindow instance and by any
        /// markup that refers to it. Reassigning one later would leave earlier bindings holding the
        /// old object.
        /// </summary>
        public static RoutedCommand AboutNokiaPhotosCommand { get; private set; }
        public static RoutedCommand AddDuplicateItemCommand { get; private set; }
        public static RoutedCommand AddTextNoteCommand { get; private set; }
        public static RoutedCommand AddToAlbumCommand { get; private set; }
        public static RoutedCommand AlsoShowEmptyDaysCommand { get; private set; }
        public static RoutedCommand AttachContentTagCommand { get; private set; }
        public static RoutedCommand AttachLocationTagCommand { get; private set; }
        public static RoutedCommand BackupCommand { get; private set; }
        public static RoutedCommand BatchEditContentTagsCommand { get; private set; }
        public static RoutedCommand BatchEditDateTimeCommand { get; private set; }
        public static RoutedCommand BatchEditItemDescriptionCommand { get; private set; }
        public static RoutedCommand BatchEditLocationTagsCommand { get; private set; }
        public static RoutedCommand BurnDVDCommand { get; private set; }
        public static RoutedCommand ChooseProgramCommand { get; private set; }
        public static RoutedCommand CollapseStackCommand { get; private set; }
        public static RoutedCommand CopyToPCCommand { get; private set; }
        public static RoutedCommand DebugModeCommand { get; private set; }
        public static RoutedCommand DecreaseStackingCommand { get; private set; }
        public static RoutedCommand EditImageCommand { get; private set; }
        public static RoutedCommand ExpandStackCommand { get; private set; }
        public static RoutedCommand ExportCommand { get; private set; }
        public static RoutedCommand ResizeImagesCommand { get; private set; }
        public static RoutedCommand FlipItemCommand { get; private set; }
        public static RoutedCommand FolderSlideShowCommand { get; private set; }
        public static RoutedCommand GotoDateCommand { get; private set; }
        public static RoutedCommand GotoTodayCommand { get; private set; }
        public static RoutedCommand ImportCommand { get; private set; }
        public static RoutedCommand ImportFoldersCommand { get; private set; }
        public static RoutedCommand IncreaseStackingCommand { get; private set; }
        public static RoutedCommand ItemCountCommand { get; private set; }
        public static RoutedCommand LocateOnHardDiskCommand { get; private set; }
        public static RoutedCommand LocateOnHardDiskFromTimelineCommand { get; private set; }
        public static RoutedCommand MakeItemFavouriteCommand { get; private set; }
        public static RoutedCommand MakeTalmedorCommand { get; private set; }
        public static RoutedCommand MapCommand { get; private set; }
        public static RoutedCommand NewAlbumCommand { get; private set; }
        public static RoutedCommand NewChannelCommand { get; private set; }
        public static RoutedCommand NewFolderCommand { get; private set; }
        public static RoutedCommand NewItemSourceCommand { get; private set; }
        public static RoutedCommand NewWebFeedCommand { get; private set; }
        public static RoutedCommand NextCommand { get; private set; }
        public static RoutedCommand NokiaPhotosOnTheWebCommand { get; private set; }
        public static RoutedCommand OpenInItemViewCommand { get; private set; }
        public static RoutedCommand OpenItemCommand { get; private set; }
        public static RoutedCommand OpenItemFullScreenCommand { get; private set; }
        public static RoutedCommand OpenStackInSingleItemViewCommand { get; private set; }
        public static RoutedCommand OpenTagsWindowCommand { get; private set; }
        public static RoutedCommand OpenWithCommand { get; private set; }
        public static RoutedCommand OpenWithDefaultBrowserCommand { get; private set; }
        public static RoutedCommand OptionsCommand { get; private set; }
        public static RoutedCommand OrderPrintsCommand { get; private set; }
        public static RoutedCommand OrganizeViewCommand { get; private set; }
        public static RoutedCommand PostToWebCommand { get; private set; }
        public static RoutedCommand PrevCommand { get; private set; }
        public static RoutedCommand PrintImagesCommand { get; private set; }
        public static RoutedCommand PropertiesCommand { get; private set; }
        public static RoutedCommand RefreshAllWebFeedsCommand { get; private set; }
        public static RoutedCommand RefreshMCCommand { get; private set; }
        public static RoutedCommand RefreshWebFeedCommand { get; private set; }
        public static RoutedCommand RemoveFromAlbumCommand { get; private set; }
        public static RoutedCommand RemoveFromCopyToPhoneCommand { get; private set; }
        public static RoutedCommand RemoveTagCommand { get; private set; }
        public static RoutedCommand RenameTagCommand { get; private set; }
        public static RoutedCommand RestoreCommand { get; private set; }
        public static RoutedCommand RotateLeftCommand { get; private set; }
        public static RoutedCommand RotateRightCommand { get; private set; }
        public static RoutedCommand SaveLocationCommand { get; private set; }
        public static RoutedCommand SearchCommand { get; private set; }
        public static RoutedCommand SelectToBeCopiedToPhoneCommand { get; private set; }
        public static RoutedCommand SendByEmailCommand { get; private set; }
        public static RoutedCommand ShowAllCommand { get; private set; }
        public static RoutedCommand ShowItemInViewCommand { get; private set; }
        public static RoutedCommand SourcesDeleteCommand { get; private set; }
        public static RoutedCommand SourcesPropertiesCommand { get; private set; }
        public static RoutedCommand SyncCommand { get; private set; }
        public static RoutedCommand TimelineBackwardsCommand { get; private set; }
        public static RoutedCommand TimelineBeginCommand { get; private set; }
        public static RoutedCommand TimelineCommand { get; private set; }
        public static RoutedCommand TimelineEndCommand { get; private set; }
        public static RoutedCommand TimelineForwardsCommand { get; private set; }
        public static RoutedCommand TimelineNextCommand { get; private set; }
        public static RoutedCommand TimelinePreviousCommand { get; private set; }
        public static RoutedCommand ViewItemsByCaptureTimeCommand { get; private set; }
        public static RoutedCommand ViewItemsByDescriptionCommand { get; private set; }
        public static RoutedCommand ViewItemsByImportTimeCommand { get; private set; }
        public static RoutedCommand ViewItemsFromNetworkAreaCommand { get; private set; }
        public static RoutedCommand ViewItemsSortAscendingCommand { get; private set; }
        public static RoutedCommand ViewItemsSortDescendingCommand { get; private set; }
        public static RoutedCommand ViewSlideShowCommand { get; private set; }

        private NPMenuController _menuController;
        /// <summary>
        /// The controller is created on the first read of this property, and later reads return
        /// that same instance. Code in MainWindow that reads _menuController directly sees null
        /// until something has gone through the property.
        /// </summary>
        public NPMenuController MenuController
        {
            get
            {
                if (_menuController == null)
                    _menuController = new NPMenuController();
                return _menuController;
            }
        }

        private NPItemPropertiesController _propController;
        public NPItemPropertiesController PropController
        {
            get
            {
                // Same first-read creation as MenuController. The first read creates the
                // controller, whatever the call site, so any work in its constructor happens at
                // that point.
                if (_propController == null)
                    _propController = new NPItemPropertiesController();
                return _propController;
            }
        }

        private TagManager _tagManager;
        public TagManager TagManager
        {
            get
            {
                // One TagManager per window, created when first asked for. Read the property, not
                // _tagManager, unless a null check is wanted on purpose.
                if (_tagManager == null)
                    _tagManager = new TagManager();
                return _tagManager;
            }
        }

        private FloatingTagWindow _floatingTagWnd;
        public FloatingTagWindow FloatingTagWnd
        {
            get
            {
                // The floating tag window object is created on first access, not when MainWindow
                // is built. Any cost of building it is paid by the first caller.
                if (_floatingTagWnd == null)
                    _floatingTagWnd = new FloatingTagWindow();
                return _floatingTagWnd;
            }
        }

        private Slideshow.Slideshow _slideshowView;
        public Slideshow.Slideshow SlideshowView
        {
            get
            {
                // Reading this property creates the slideshow. To check whether one already exists
                // without creating it, test _slideshowView for null.
                if (_slideshowView == null)
                    _slideshowView = new Slideshow.Slideshow();
                return _slideshowView;
            }
        }

        /// <summary>
        /// Unlike the helpers above, this has no lazy creation. It is null until MainWindow code
        /// assigns it through the private setter.
        /// </summary>
        public NPSearchController SearchController { get; private set; }

        private NPFirstRunController frc;
        private NPUpdateController _updateController;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread unless a
        /// SynchronizingObject is set. Handler code that touches WPF elements from it has to go
        /// through the Dispatcher.
        /// </summary>
        private System.Timers.Timer clickTimer;
        private Point _lastPoint;
        private object lastMenu;
        private object lastOpened;
        private CheckBox _showHideAllCheckbox;
        private IMItem m_ItemToSelect;
        /// <summary>
        /// Fonts added to a PrivateFontCollection can be used only while the collection exists.
        /// Holding it in a field keeps it alive as long as the window.
        /// </summary>
        private PrivateFontCollection fontCollection;
        /// <summary>
        /// NPProgressNote is shown modelessly, so a note kept here stays on screen until
        /// CloseDialog is called on it.
        /// </summary>
        private NPProgressNote _progressNote;
        /// <summary>
        /// Unlike clickTimer, a DispatcherTimer raises Tick on the dispatcher thread it was created
        /// on, so its handler can use the window's controls directly.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private bool m_bAdjustingSourceTree;
        private bool m_bInitFilterSelectorsDone;
        private bool _isResisingFileBar;
        private bool _bInitializeNonUICriticalsCalled;

        /// <summary>
        /// WM_CLOSE asks a window to close, and sending it runs the same path as the caption's
        /// close button.
        /// </summary>
        private const int WM_CLOSE = 0x0010;
        /// <summary>
        /// WM_GETMINMAXINFO is sent before a window's size or position changes. It asks for the
        /// maximised size and position and the minimum and maximum tracking sizes.
        /// </summary>
        private const int WM_GETMINMAXINFO = 0x0024;
        /// <summary>
        /// For WM_SYSCOMMAND the command is in wParam. The system uses its low four bits, so wParam
        /// is compared with the SC_ values below after masking with 0xFFF0.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// For WM_MOUSEWHEEL the high word of wParam is the signed wheel delta, in steps of 120 per
        /// notch. It is positive when the wheel turns away from the user.
        /// </summary>
        private const int WM_MOUSEWHEEL = 0x020A;
        /// <summary>
        /// SC_ values are system-menu command numbers. They are used with WM_SYSCOMMAND and as menu
        /// item ids in the menu that GetSystemMenu returns.
        /// </summary>
        private const int SC_SIZE = 0xF000;
        private const int SC_MOVE = 0xF010;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_CLOSE = 0xF060;
        private const int SC_RESTORE = 0xF120;
        /// <summary>
        /// Makes MonitorFromWindow return the monitor nearest to the window when the window lies on
        /// none of them, so it never returns a null handle.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        /// <summary>
        /// Sends the message and waits until the target window's procedure has handled it. The
        /// return value is whatever that procedure returned.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// With bRevert false this returns the window's system menu handle, a copy the caller may
        /// change. With true it resets the menu to the default.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// uIDEnableItem is read as a command id or a position depending on the flags in uEnable,
        /// which also choose enabled, greyed or disabled.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Shows a popup menu at screen coordinates x and y for hWnd. With the return-command flag
        /// the chosen id is returned, and zero means nothing was picked.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int TrackPopupMenu(IntPtr hMenu, uint uFlags, int x, int y, int nReserved, IntPtr hWnd, IntPtr prcRect);

        /// <summary>
        /// Returns the handle of the monitor the window lies on, picked by dwFlags as with
        /// MONITOR_DEFAULTTONEAREST above.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        /// <summary>
        /// Fills the structure with the monitor's full rectangle and its work area, which leaves
        /// out docked bars such as the taskbar.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, out MONITORINFO lpmi);
    }
}
