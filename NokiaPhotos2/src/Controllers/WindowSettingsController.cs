/*
 * Holds the window layout and view preferences in memory and persists them as values under a Views
 * key in HKEY_CURRENT_USER. The constructor gives the two WindowPos instances their registry value
 * names and then loads everything through Init and ReadFromRegistry. SaveData writes everything
 * back through WriteToRegistry. In between, other code reads and sets the properties, most of
 * which only store the value. Main and floating tag window geometry lives in WindowPos objects
 * that clamp loaded values to the primary screen's working area. Booleans are stored as 1/0
 * DWORDs, map coordinates as invariant-culture strings and the closing time as a QWORD.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Forms;
using System.ComponentModel;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Object that has all window settings
    /// Also handles reading/writing window settings for registry
    /// </summary>
    public class WindowSettingsController : System.ComponentModel.INotifyPropertyChanged
    {
        // This mirrors the LB default value
        int _organizeViewZoomLevel = 20;

        /// <summary>
        /// Starting timeline zoom. It is also the fallback ReadFromRegistry uses when
        /// TimelineZoomLevel is absent, so a first run and a missing value both give 20.
        /// </summary>
        int _timelineZoomLevel = 20;

        /// <summary>
        /// Empty until loaded. After a read it becomes null if the CurrentSourceDirectory value is
        /// missing, because casting a missing value to string gives null. WriteValueToRegistry
        /// turns that null back into an empty string on save.
        /// </summary>
        string _currentSourceDir = "";

        /// <summary>
        /// Raised through OnPropertyChanged. Of the properties here, only TagManagerVisible calls
        /// it, so listeners get no notification when other settings change, including changes made
        /// by ReadFromRegistry.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #region Private helper classes

        /************************************************************************************************************************/
        /*                                                            WindowPos                                                 */
        /************************************************************************************************************************/
        class WindowPos
        {
            /// <summary>
            /// Holds one window's size and top-left corner, plus the registry value names it reads
            /// from and writes to. Both constructors overwrite these NaN initial values.
            /// </summary>
            double m_fWidth = double.NaN;
            double m_fHeight = double.NaN;
            double m_fX = double.NaN;
            double m_fY = double.NaN;

            public double Width
            {
                get
                {
                    return m_fWidth;
                }
                set
                {
                    m_fWidth = value;
                }
            }
            public double Height
            {
                get
                {
                    return m_fHeight;
                }
                set
                {
                    m_fHeight = value;
                }
            }
            public double X
            {
                get
                {
                    return m_fX;
                }
                set
                {
                    m_fX = value;
                }
            }
            public double Y
            {
                get
                {
                    return m_fY;
                }
                set
                {
                    m_fY = value;
                }
            }

            /// <summary>
            /// Builds a position with an explicit size and corner. The value names stay null until
            /// SetValueNames or RegRead assigns them.
            /// </summary>
            public WindowPos(double fWidth, double fHeight, double fX, double fY)
            {
                m_fWidth = fWidth;
                m_fHeight = fHeight;
                m_fX = fX;
                m_fY = fY;
            }

            /// <summary>
            /// Copies only the four coordinates, not the value names. A copy therefore needs
            /// SetValueNames or RegRead before its RegWrite targets any named values.
            /// </summary>
            public WindowPos(WindowPos pos)
            {
                m_fWidth = pos.m_fWidth;
                m_fHeight = pos.m_fHeight;
                m_fX = pos.m_fX;
                m_fY = pos.m_fY;
            }

            /// <summary>
            /// Registry value names for the four coordinates. RegWrite uses whatever names are held
            /// here at the time of the call.
            /// </summary>
            string m_strSubKeyWidth;
            string m_strSubKeyHeight;
            string m_strSubKeyX;
            string m_strSubKeyY;

            /// <summary>
            /// Sets the value names that RegWrite uses, without reading anything.
            /// </summary>
            public void SetValueNames(string strSubKeyWidth, string strSubKeyHeight, string strSubKeyX, string strSubKeyY)
            {
                m_strSubKeyWidth = strSubKeyWidth;
                m_strSubKeyHeight = strSubKeyHeight;
                m_strSubKeyX = strSubKeyX;
                m_strSubKeyY = strSubKeyY;
            }

            /// <summary>
            /// The value names are remembered here because RegWrite uses them, so RegRead or
            /// SetValueNames has to run on an instance before RegWrite can target the right names.
            /// </summary>
            public void RegRead(RegistryKey key, string strSubKeyWidth, string strSubKeyHeight, string strSubKeyX, string strSubKeyY)
            {
                // The names are recorded first, so they are in place for a later RegWrite even if
                // one of the reads below throws.
                SetValueNames(strSubKeyWidth, strSubKeyHeight, strSubKeyX, strSubKeyY);

                m_fWidth = Convert.ToDouble(key.GetValue(strSubKeyWidth));
                m_fHeight = Convert.ToDouble(key.GetValue(strSubKeyHeight));
                m_fX = Convert.ToDouble(key.GetValue(strSubKeyX));
                m_fY = Convert.ToDouble(key.GetValue(strSubKeyY));

                // Clamping uses the primary screen's working area only, in this order: size first,
                // then the left and top edges, then the right and bottom edges. Because width is
                // capped first, Right minus Width can never fall left of Left, so the right-edge
                // shift below cannot push the window past the left side.
                if (m_fWidth > Screen.PrimaryScreen.WorkingArea.Width)
                {
                    m_fWidth = Screen.PrimaryScreen.WorkingArea.Width;
                }
                if (m_fHeight > Screen.PrimaryScreen.WorkingArea.Height)
                {
                    m_fHeight = Screen.PrimaryScreen.WorkingArea.Height;
                }
                if (m_fX < Screen.PrimaryScreen.WorkingArea.Left)
                {
                    m_fX = Screen.PrimaryScreen.WorkingArea.Left;
                }
                if (m_fY < Screen.PrimaryScreen.WorkingArea.Top)
                {
                    m_fY = Screen.PrimaryScreen.WorkingArea.Top;
                }
                // Example with a working area from 0 to 1920 wide: width 800 and X 1500 reach
                // 2300, past the right edge, so X becomes 1920 - 800 = 1120. A stored width of
                // 2000 was already cut to 1920 above, so its X ends at 0.
                if (m_fX + m_fWidth > Screen.PrimaryScreen.WorkingArea.Right)
                {
                    m_fX = Screen.PrimaryScreen.WorkingArea.Right - m_fWidth;
                }
                if (m_fY + m_fHeight > Screen.PrimaryScreen.WorkingArea.Bottom)
                {
                    m_fY = Screen.PrimaryScreen.WorkingArea.Bottom - m_fHeight;
                }
            }
            /// <summary>
            /// Writes the current four coordinates under the names last set. It does no clamping,
            /// so whatever the properties hold is what gets saved.
            /// </summary>
            public void RegWrite(RegistryKey key)
            {
                // RegistryValueKind.DWord stores a 32-bit integer, so the double coordinates are
                // saved as whole numbers and come back to RegRead as ints.
                key.SetValue(m_strSubKeyWidth, m_fWidth, RegistryValueKind.DWord);
                key.SetValue(m_strSubKeyHeight, m_fHeight, RegistryValueKind.DWord);
                key.SetValue(m_strSubKeyX, m_fX, RegistryValueKind.DWord);
                key.SetValue(m_strSubKeyY, m_fY, RegistryValueKind.DWord);
            }
        };
        /// <summary>
        /// Default geometry used when nothing is read: an 800x600 main window and a 200x200
        /// floating tag window, both at the origin. RegRead overwrites these when the Views key
        /// exists.
        /// </summary>
        WindowPos m_MainWindowPos = new WindowPos(800, 600, 0, 0);
        WindowPos m_TagWindowPos = new WindowPos(200, 200, 0, 0);
        #endregion

        #region Reg keys & default values
        private const string NP_REGVAL_WND_SETTINGS_ROOT = "Views";
        /// <summary>
        /// These strings are the stored registry value names. Renaming one leaves earlier saved
        /// data under the old name, and the next read then falls back to a default or throws, as
        /// described in ReadFromRegistry.
        /// </summary>
        private const string NP_REGVAL_MAIN_WND_MAXIMIZED = "MainWndMaximized";
        private const string NP_REGVAL_MAIN_WND_WIDTH = "MainWndWidth";
        private const string NP_REGVAL_MAIN_WND_HEIGHT = "MainWndHeight";
        private const string NP_REGVAL_MAIN_WND_X = "MainWndX";
        private const string NP_REGVAL_MAIN_WND_Y = "MainWndY";
        private const string NP_REGVAL_WND_ACTIVE_VIEW = "ActiveView";
        private const string NP_REGVAL_WND_SOURCETREE_MODE = "SourceTreeMode";
        private const string NP_REGVAL_WND_CURRENT_SOURCE_DIRECTORY = "CurrentSourceDirectory";
        private const string NP_REGVAL_WND_CURRENT_SOURCE_NAME = "CurrentSourceName";
        private const string NP_REGVAL_WND_CLOSING_TIME = "LastClosingTime";
        private const string NP_REGVAL_WND_SOURCES_VIEW_WIDTH = "SourcesViewWidth";
        private const string NP_REGVAL_WND_SOURCES_VIEW_COLLAPSED = "SourcesViewCollapsed";
        private const string NP_REGVAL_WND_ORGANIZEVIEW_ZOOMLEVEL = "OrganizeZoomLevel";
        private const string NP_REGVAL_WND_TIMELINE_ZOOMLEVEL = "TimelineZoomLevel";
        private const string NP_REGVAL_WND_TIMELINE_STACKLEVEL = "TimelineStackLevel";
        /// <summary>
        /// Expanded flags for the source tree nodes. Each is read with a fallback of 1, so a node
        /// starts expanded unless 0 was saved.
        /// </summary>
        private const string NP_OV_PC_EXPANDED = "expandedPC";
        private const string NP_OV_ALBUMS_EXPANDED = "expandedAlbums";
        private const string NP_OV_FOLDERS_EXPANDED = "expandedFolders";
        private const string NP_OV_FEEDS_EXPANDED = "expandedFeeds";

        /// <summary>
        /// Type filter flags, read with a fallback of 1 and written as 1/0, so every content type
        /// is shown until it is switched off and saved.
        /// </summary>
        private const string NP_REGVAL_TYPEFILTER_IMAGES = "ShowImages";
        private const string NP_REGVAL_TYPEFILTER_VIDEOS = "ShowVideos";
        private const string NP_REGVAL_TYPEFILTER_TEXTNOTES = "ShowTextnotes";
        private const string NP_REGVAL_TYPEFILTER_AUDIOS = "ShowAudios";
        private const string NP_REGVAL_TYPEFILTER_BLOGPOSTS = "ShowBlogposts";
        private const string NP_REGVAL_TYPEFILTER_MMS = "ShowMMSs";
        private const string NP_REGVAL_TYPEFILTER_SMS = "ShowSMSs";

        private const string NP_REGVAL_WND_MAP_SCALE = "MapScale";
        private const string NP_REGVAL_WND_MAP_LATITUDE = "MapLatitude";
        private const string NP_REGVAL_WND_MAP_LONGITUDE = "MapLongitude";
        private const string NP_REGVAL_WND_MAP_DONT_SHOW_HOWTO_USE_MAP = "MapDontShowHowToUseMap";
        private const string NP_REGVAL_ORGANISE_VIEW_ORDER = "OrganiseViewOrder";
        private const string NP_REGVAL_TIMELINE_VIEW_ORDER = "TimelineViewOrder";
        private const string NP_REGVAL_TIMELINE_SHOW_EMPTY_DAYS = "ShowEmptyDays";
        private const string NP_REGVAL_WND_IMAGE_EDIT_ASPECT_RATIO = "ImageEditAspectRatio";
        private const string NP_REGVAL_WND_IMAGE_EDIT_ORIENTATION = "ImageEditOrientation";
        private const string NP_REGVAL_WND_IMAGE_EDIT_REDEYE_SENSITIVITY = "ImageEditRedEyeSensitivity";
        /// <summary>
        /// The text TagManagerVisible doubles as the property name passed to OnPropertyChanged.
        /// Bindings on that property depend on this string matching the property name.
        /// </summary>
        private const string NP_REGVAL_WND_TAG_MANAGER_VISIBLE = "TagManagerVisible";
        private const string NP_REGVAL_WND_TAG_MANAGER_DOCKED_WIDTH = "TagManagerDockedWidth";
        private const string NP_REGVAL_TAGWND_FLOATING = "TagWndFloating";
        private const string NP_REGVAL_TAGWND_COLLAPSED = "TagManagerCollapsed";
        private const string NP_REGVAL_TAG_WND_WIDTH = "TagWndWidth";
        private const string NP_REGVAL_TAG_WND_HEIGHT = "TagWndHeight";
        private const string NP_REGVAL_TAG_WND_X = "TagWndX";
        private const string NP_REGVAL_TAG_WND_Y = "TagWndY";

        /// <summary>
        /// These defaults serve as field initializers and as GetValue fallbacks in
        /// ReadFromRegistry, so a first run and a missing value give the same result.
        /// </summary>
        private const bool kDefault_bTagManagerVisible = true;
        private const double kDefault_fTagManagerDockedWidth = 200;
        private const bool kDefault_bTagManagerFloating = false;
        private const bool kDefault_bTagManagerCollapsed = false;

        private const double kDefault_fSourcesTreeWidth = 180;
        private const bool kDefault_bSourcesTreeCollapsed = false;
        #endregion

        #region variables
        /// <summary>
        /// Only Normal and Maximized come back from the registry. WriteToRegistry stores Minimized
        /// as not maximized, so it reloads as Normal.
        /// </summary>
        WindowState _mainWndState = WindowState.Normal;
        int _timelineStackLevel = 0;
        /// <summary>
        /// DetailedView is also the fallback when ActiveView is missing from the registry.
        /// </summary>
        ENPViewType _activeView = ENPViewType.DetailedView;
        bool _sourceTreeMode;
        /// <summary>
        /// Stays at default(DateTime) until a nonzero stored value is read. That default serializes
        /// through ToBinary to 0, which ReadFromRegistry treats as no saved time.
        /// </summary>
        DateTime _lastClosingTime;
        /// <summary>
        /// Property containing latest map scale.
        /// Note that this is NOT the actual map scale -- it's the scale at which
        /// street and satellite level detail is controlled.
        /// </summary>
        uint _mapScale = 10 * 1000;
        /// <summary>
        /// The same 9999 appears as the string fallback and as the catch-path value in
        /// ReadFromRegistry, so an unreadable coordinate and a fresh start hold the same number.
        /// </summary>
        double _mapLatitude = 9999;
        double _mapLongitude = 9999;
        bool _mapDontShowHowToUseMap;
        int _imageEditAspectRatio;
        int _imageEditOrientation;
        /// <summary>
        /// 25 is also the fallback when ImageEditRedEyeSensitivity is missing.
        /// </summary>
        int _imageEditRedEyeSensitivity = 25;

        bool _showImages = true;
        bool _showVideos = true;
        bool _showBlogposts = true;
        bool _showAudios = true;
        bool _showTextnotes = true;
        bool _showMMSs = true;
        bool _showSMSs = true;

        /// <summary>
        /// The PC, albums, folders and feeds flags are loaded and saved with expanded as the
        /// fallback.
        /// </summary>
        bool _pcNodeExpanded = true;
        bool _albumsNodeExpanded = true;
        bool _foldersNodeExpanded = true;
        bool _feedsNodeExpanded = true;
        bool _oviExpanded = true;

        /// <summary>
        /// Initialized from the kDefault constants, the same values ReadFromRegistry passes as
        /// fallbacks.
        /// </summary>
        bool m_bTagManagerVisible = kDefault_bTagManagerVisible;
        double m_fTagManagerDockedWidth = kDefault_fTagManagerDockedWidth;
        bool m_bTagManagerFloating = kDefault_bTagManagerFloating;
        bool m_bTagManagerCollapsed = kDefault_bTagManagerCollapsed;

        /// <summary>
        /// The SourcesTreeWidth setter ignores 0, so loading a stored zero keeps this 180.
        /// </summary>
        double m_fSourcesTreeWidth = kDefault_fSourcesTreeWidth;
        bool m_bSourcesTreeCollapsed = kDefault_bSourcesTreeCollapsed;
        #endregion

        #region Constructor & init
        /// <summary>
        /// The value names must be set before Init. If the Views key is missing, ReadFromRegistry
        /// returns without calling RegRead, and a later SaveData would otherwise call RegWrite with
        /// no names assigned.
        /// </summary>
        public WindowSettingsController()
        {
            m_MainWindowPos.SetValueNames(NP_REGVAL_MAIN_WND_WIDTH, NP_REGVAL_MAIN_WND_HEIGHT, NP_REGVAL_MAIN_WND_X, NP_REGVAL_MAIN_WND_Y);
            m_TagWindowPos.SetValueNames(NP_REGVAL_TAG_WND_WIDTH, NP_REGVAL_TAG_WND_HEIGHT, NP_REGVAL_TAG_WND_X, NP_REGVAL_TAG_WND_Y);
            Init();
        }

        /// <summary>
        /// Persists the current in-memory values. The bool from WriteToRegistry is discarded, so
        /// callers get no failure signal.
        /// </summary>
        public void SaveData()
        {
            WriteToRegistry();
        }

        /// <summary>
        /// Init window settings from registry.
        /// </summary>
        public void Init()
        {
            // The success flag is dropped. After a failed read, settings assigned before the
            // failure keep their loaded values and the rest keep what they held. Calling Init
            // again reloads from the registry.
            ReadFromRegistry();
        }
        #endregion


        /// <summary>
        /// LB view ordering key used in Timeline (flags: 0 = desc, CompareLastModifiedDate = asc)
        /// </summary>
        public ENPGetObjectFlags TimelineViewOrder
        {
            // Backed by _timelineViewOrder, declared at the end of the class. The setter accepts
            // any flags; normalization happens only when reading from the registry.
            get { return _timelineViewOrder; }
            set { _timelineViewOrder = value; }
        }

        /// <summary>
        /// A flag indicating whether empty days are shown in the Timeline view or not.
        /// </summary>
        public bool ShowEmptyDays
        {
            // Backed by m_bShowEmptyDays, declared at the end of the class.
            get { return m_bShowEmptyDays; }
            set { m_bShowEmptyDays = value; }
        }

        /// <summary>
        /// LB view ordering key used in Organise (flags: 0 = desc, CompareLastModifiedDate = asc)
        /// </summary>
        public ENPGetObjectFlags OrganiseViewOrder
        {
            // The setter stores any flag combination. ReadFromRegistry adds
            // CompareLastModifiedDate only while loading, so a value set here is saved exactly as
            // given.
            get { return _organiseViewOrder; }
            set { _organiseViewOrder = value; }
        }

        /// <summary>
        /// Property containing active view.
        /// </summary>
        public ENPViewType ActiveView
        {
            // Saved as the integer value of the enum through _activeView.
            get { return _activeView; }
            set { _activeView = value; }
        }

        /// <summary>
        /// Property containing main window state
        /// </summary>
        public WindowState MainWndState
        {
            get
            {
                return _mainWndState;
            }
            set
            {
                // Any WindowState is accepted. On save, only Maximized sets the maximized flag,
                // and Minimized also skips saving the main window geometry.
                _mainWndState = value;
            }
        }

        /// <summary>
        /// Property containing main window width
        /// </summary>
        public double MainWindowWidth
        {
            get
            {
                // The main window geometry properties forward to m_MainWindowPos, so values set
                // here are what RegWrite saves on SaveData. After Init they return the clamped
                // loaded values.
                return m_MainWindowPos.Width;
            }
            set
            {
                m_MainWindowPos.Width = value;
            }
        }

        /// <summary>
        /// Property containing main window height
        /// </summary>
        public double MainWindowHeight
        {
            get
            {
                return m_MainWindowPos.Height;
            }
            set
            {
                m_MainWindowPos.Height = value;
            }
        }

        /// <summary>
        /// Property containing main window x position
        /// </summary>
        public double MainWindowX
        {
            get
            {
                return m_MainWindowPos.X;
            }
            set
            {
                m_MainWindowPos.X = value;
            }
        }

        /// <summary>
        /// Property containing main window y position
        /// </summary>
        public double MainWindowY
        {
            get
            {
                return m_MainWindowPos.Y;
            }
            set
            {
                m_MainWindowPos.Y = value;
            }
        }

        /// <summary>
        /// Property containing floating tag window width
        /// </summary>
        public double FloatingTagWndWidth
        {
            get
            {
                // The floating tag window geometry properties forward to m_TagWindowPos. It is
                // clamped on load like the main window and saved in every window state.
                return m_TagWindowPos.Width;
            }
            set
            {
                m_TagWindowPos.Width = value;
            }
        }

        /// <summary>
        /// Property containing floating tag window height
        /// </summary>
        public double FloatingTagWndHeight
        {
            get
            {
                return m_TagWindowPos.Height;
            }
            set
            {
                m_TagWindowPos.Height = value;
            }
        }

        /// <summary>
        /// Property containing floating tag window x position
        /// </summary>
        public double FloatingTagWndX
        {
            get
            {
                return m_TagWindowPos.X;
            }
            set
            {
                m_TagWindowPos.X = value;
            }
        }

        /// <summary>
        /// Property containing floating tag window y position
        /// </summary>
        public double FloatingTagWndY
        {
            get
            {
                return m_TagWindowPos.Y;
            }
            set
            {
                m_TagWindowPos.Y = value;
            }
        }

        public bool TagManagerVisible
        {
            get
            {
                return m_bTagManagerVisible;
            }
            set
            {
                m_bTagManagerVisible = value;
                // The registry value name constant is passed as the property name. Its text equals
                // the property name, which is what bindings compare against.
                OnPropertyChanged(NP_REGVAL_WND_TAG_MANAGER_VISIBLE);
            }
        }

        public double TagManagerDockedWidth
        {
            get
            {
                return m_fTagManagerDockedWidth;
            }
            set
            {
                // No range check is done here.
                m_fTagManagerDockedWidth = value;
            }
        }

        public bool TagManagerFloating
        {
            get
            {
                return m_bTagManagerFloating;
            }
            set
            {
                m_bTagManagerFloating = value;
            }
        }

        public bool TagManagerCollapsed
        {
            get
            {
                return m_bTagManagerCollapsed;
            }
            set
            {
                m_bTagManagerCollapsed = value;
            }
        }

        /// <summary>
        /// True if the right pane (main panel) is in folder tree view mode
        /// </summary>
        public bool SourceTreeMode
        {
            get
            {
                return _sourceTreeMode;
            }
            set
            {
                // Saved as 1/0. The read passes no fallback, so a missing value ends the whole
                // load.
                _sourceTreeMode = value;
            }
        }

        string m_strCurrentSourceName;
        /// <summary>
        /// The name that should be displayed as selected
        /// </summary>
        public string CurrentSourceName
        {
            get
            {
                return m_strCurrentSourceName;
            }
            set
            {
                // Can become null after a read when the value is missing. It is then saved as an
                // empty string.
                m_strCurrentSourceName = value;
            }
        }

        /// <summary>
        ///  The directory containing to the selected source
        /// </summary>
        public string CurrentSourceDir
        {
            get
            {
                return _currentSourceDir;
            }
            set
            {
                _currentSourceDir = value;
            }
        }

        /// <summary>
        /// Saved last closing timestamp.
        /// Timestamp is used to added new items since last closing from LB to NP timeline view with NEW-bubbles.
        /// </summary>
        public DateTime LastClosingTime
        {
            get
            {
                return _lastClosingTime;
            }
            set
            {
                // Saved with ToBinary and restored with FromBinary, which keep the DateTimeKind
                // across the round trip.
                _lastClosingTime = value;
            }
        }

        /// <summary>
        /// Width of the folder/source tree in Organize
        /// </summary>
        public double SourcesTreeWidth
        {
            get
            {
                return m_fSourcesTreeWidth;
            }
            set
            {
                // Zero is ignored, so the tree keeps its last width. Example: a stored 0 leaves
                // the 180 default in place, while 250 replaces it.
                if (value != 0)
                {
                    m_fSourcesTreeWidth = value;
                }
            }
        }

        /// <summary>
        /// Is the source tree collapsed in Organize
        /// </summary>
        public bool SourcesTreeCollapsed
        {
            get
            {
                return m_bSourcesTreeCollapsed;
            }
            set
            {
                m_bSourcesTreeCollapsed = value;
            }
        }

        public int OrganizeViewZoomLevel
        {
            get
            {
                return _organizeViewZoomLevel;
            }
            set
            {
                // The zoom and stack setters store any int without range checks. WriteToRegistry
                // saves the backing fields directly.
                _organizeViewZoomLevel = value;
            }
        }

        public int TimelineZoomLevel
        {
            get
            {
                return _timelineZoomLevel;
            }
            set
            {
                _timelineZoomLevel = value;
            }
        }

        public int TimelineStackLevel
        {
            get
            {
                return _timelineStackLevel;
            }
            set
            {
                // Defaults to 0, matching the read fallback.
                _timelineStackLevel = value;
            }
        }

        public bool ShowImages
        {
            get
            {
                return _showImages;
            }
            set
            {
                // The filter flags are saved from their backing fields as 1/0 DWORDs.
                _showImages = value;
            }
        }

        public bool ShowVideos
        {
            get
            {
                return _showVideos;
            }
            set
            {
                _showVideos = value;
            }
        }

        public bool ShowBlogposts
        {
            get
            {
                return _showBlogposts;
            }
            set
            {
                _showBlogposts = value;
            }
        }

        public bool ShowAudios
        {
            get
            {
                return _showAudios;
            }
            set
            {
                _showAudios = value;
            }
        }

        public bool ShowMMSs
        {
            get
            {
                return _showMMSs;
            }
            set
            {
                _showMMSs = value;
            }
        }

        public bool ShowSMSs
        {
            get
            {
                return _showSMSs;
            }
            set
            {
                _showSMSs = value;
            }
        }

        public bool ShowTextnotes
        {
            get
            {
                return _showTextnotes;
            }
            set
            {
                _showTextnotes = value;
            }
        }

        public bool IsPCExpanded
        {
            get
            {
                return _pcNodeExpanded;
            }
            set
            {
                _pcNodeExpanded = value;
            }
        }

        public bool IsAlbumsExpanded
        {
            get
            {
                return _albumsNodeExpanded;
            }
            set
            {
                _albumsNodeExpanded = value;
            }
        }

        public bool IsFoldersExpanded
        {
            get
            {
                return _foldersNodeExpanded;
            }
            set
            {
                _foldersNodeExpanded = value;
            }
        }

        public bool IsFeedsExpanded
        {
            get
            {
                return _feedsNodeExpanded;
            }
            set
            {
                _feedsNodeExpanded = value;
            }
        }

        public bool IsOviExpanded
        {
            get
            {
                return _oviExpanded;
            }
            set
            {
                _oviExpanded = value;
            }
        }

        // in map scale pixels / meter. Default = map @ zoom level 12 = 10 km
        public uint MapScale
        {
            get
            {
                // Saved through an int cast as a DWORD and read back with Convert.ToUInt32. If
                // that conversion throws on a negative or non-numeric value, the read restores
                // 10000.
                return _mapScale;
            }
            set
            {
                _mapScale = value;
            }
        }

        public double MapLongitude
        {
            get
            {
                // Latitude and longitude are stored as invariant-culture strings, which keep the
                // fractional part that a DWORD would drop.
                return _mapLongitude;
            }
            set
            {
                _mapLongitude = value;
            }
        }

        public double MapLatitude
        {
            get
            {
                return _mapLatitude;
            }
            set
            {
                _mapLatitude = value;
            }
        }

        public bool MapDontShowHowToUseMap
        {
            get
            {
                return _mapDontShowHowToUseMap;
            }
            set
            {
                _mapDontShowHowToUseMap = value;
            }
        }

        public bool MapEnhancedFeatures
        {
            get
            {
                // Returns the constant false. It has no backing field and is not stored in the
                // registry.
                return false;
            }
        }

        public int ImageEditAspectRatio
        {
            get
            {
                return _imageEditAspectRatio;
            }
            set
            {
                // The image-edit setters store any int. The read fallbacks are 0, 0 and 25
                // respectively.
                _imageEditAspectRatio = value;
            }
        }

        public int ImageEditOrientation
        {
            get
            {
                return _imageEditOrientation;
            }
            set
            {
                _imageEditOrientation = value;
            }
        }

        public int ImageEditRedEyeSensitivity
        {
            get
            {
                return _imageEditRedEyeSensitivity;
            }
            set
            {
                _imageEditRedEyeSensitivity = value;
            }
        }

        /// <summary>
        /// The fallback bool becomes 1 or 0 when the value is missing, and only a stored 1 gives
        /// true, so a stored 2 reads as false. For a non-DWORD value such as a string, the int cast
        /// throws InvalidCastException, and ReadFromRegistry's catch turns that into a false
        /// result.
        /// </summary>
        private bool RegGetBool(RegistryKey key, string strKey, bool bDefault)
        {
            if ((int)key.GetValue(strKey, bDefault ? 1 : 0) == 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Reads window settings.
        /// </summary>
        bool ReadFromRegistry()
        {
            try
            {
                RegistryKey key = null;

                // The key is opened for writing although it is only read here. If it does not
                // exist, nothing is loaded and every setting keeps its initializer default, which
                // is the first-run path.
                key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos\\Views", true);

                if (key == null)
                {
                    return false;
                }

                // No fallback is given, so a missing MainWndMaximized value unboxes null and
                // throws. As the first read, that leaves every setting at its default. Any nonzero
                // value counts as maximized.
                MainWndState = (int)key.GetValue(NP_REGVAL_MAIN_WND_MAXIMIZED) == 0 ? WindowState.Normal : WindowState.Maximized;
                // Each RegRead also records the value names its RegWrite uses later, replacing the
                // identical names the constructor set.
                m_MainWindowPos.RegRead(key, NP_REGVAL_MAIN_WND_WIDTH, NP_REGVAL_MAIN_WND_HEIGHT, NP_REGVAL_MAIN_WND_X, NP_REGVAL_MAIN_WND_Y);
                m_TagWindowPos.RegRead(key, NP_REGVAL_TAG_WND_WIDTH, NP_REGVAL_TAG_WND_HEIGHT, NP_REGVAL_TAG_WND_X, NP_REGVAL_TAG_WND_Y);

                // The docked width comes back as a DWORD int and is widened here. A missing value
                // falls back to 200.
                TagManagerDockedWidth = Convert.ToDouble(key.GetValue(NP_REGVAL_WND_TAG_MANAGER_DOCKED_WIDTH, kDefault_fTagManagerDockedWidth));
                TagManagerVisible = RegGetBool(key, NP_REGVAL_WND_TAG_MANAGER_VISIBLE, kDefault_bTagManagerVisible);
                TagManagerFloating = RegGetBool(key, NP_REGVAL_TAGWND_FLOATING, kDefault_bTagManagerFloating);
                TagManagerCollapsed = RegGetBool(key, NP_REGVAL_TAGWND_COLLAPSED, kDefault_bTagManagerCollapsed);

                // The stored DWORD comes back as a boxed int and is cast to the view enum. The
                // boxed DetailedView is used when the value is absent.
                ActiveView = (ENPViewType)key.GetValue(NP_REGVAL_WND_ACTIVE_VIEW, ENPViewType.DetailedView);
                // There is no fallback here either, so a missing SourceTreeMode throws and stops
                // all the remaining reads.
                SourceTreeMode = ((int)key.GetValue(NP_REGVAL_WND_SOURCETREE_MODE) == 1 ? true : false);
                // A missing string value casts to null rather than throwing.
                CurrentSourceDir = (string)key.GetValue(NP_REGVAL_WND_CURRENT_SOURCE_DIRECTORY);
                CurrentSourceName = (string)key.GetValue(NP_REGVAL_WND_CURRENT_SOURCE_NAME);

                // The SourcesTreeWidth setter drops 0, so a stored zero keeps the current width.
                SourcesTreeWidth = Convert.ToDouble(key.GetValue(NP_REGVAL_WND_SOURCES_VIEW_WIDTH, kDefault_fSourcesTreeWidth));
                SourcesTreeCollapsed = RegGetBool(key, NP_REGVAL_WND_SOURCES_VIEW_COLLAPSED, kDefault_bSourcesTreeCollapsed);

                // Zoom and stack levels fall back to 20, 20 and 0, the same values as the field
                // initializers.
                OrganizeViewZoomLevel = (int)key.GetValue(NP_REGVAL_WND_ORGANIZEVIEW_ZOOMLEVEL, 20);
                TimelineZoomLevel = (int)key.GetValue(NP_REGVAL_WND_TIMELINE_ZOOMLEVEL, 20);
                TimelineStackLevel = (int)key.GetValue(NP_REGVAL_WND_TIMELINE_STACKLEVEL, 0);

                // The closing time is a QWORD, which GetValue returns as a long. A value of 0
                // means no time was saved and leaves LastClosingTime at default(DateTime).
                long closingTime = (long)key.GetValue(NP_REGVAL_WND_CLOSING_TIME, 0L);
                if (closingTime != default(long))
                {
                    LastClosingTime = DateTime.FromBinary(closingTime);
                }

                // Each filter is true only for a stored 1. Missing values fall back to 1, so every
                // type is shown.
                ShowImages = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_IMAGES, 1) == 1 ? true : false);
                ShowVideos = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_VIDEOS, 1) == 1 ? true : false);
                ShowAudios = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_AUDIOS, 1) == 1 ? true : false);
                ShowMMSs = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_MMS, 1) == 1 ? true : false);
                ShowSMSs = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_SMS, 1) == 1 ? true : false);
                ShowBlogposts = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_BLOGPOSTS, 1) == 1 ? true : false);
                ShowTextnotes = ((int)key.GetValue(NP_REGVAL_TYPEFILTER_TEXTNOTES, 1) == 1 ? true : false);

                IsPCExpanded = ((int)key.GetValue(NP_OV_PC_EXPANDED, 1) == 1 ? true : false);
                IsAlbumsExpanded = ((int)key.GetValue(NP_OV_ALBUMS_EXPANDED, 1) == 1 ? true : false);
                IsFoldersExpanded = ((int)key.GetValue(NP_OV_FOLDERS_EXPANDED, 1) == 1 ? true : false);
                IsFeedsExpanded = ((int)key.GetValue(NP_OV_FEEDS_EXPANDED, 1) == 1 ? true : false);

                // A missing value reads as FlagsNone. If none of the three ordering flags is set,
                // CompareLastModifiedDate is OR-ed in and other bits are kept. Example: FlagsNone
                // becomes CompareLastModifiedDate, while a value already holding OrderByHumanName
                // is left unchanged.
                OrganiseViewOrder = (ENPGetObjectFlags)key.GetValue(NP_REGVAL_ORGANISE_VIEW_ORDER, ENPGetObjectFlags.FlagsNone);
                if (((OrganiseViewOrder & ENPGetObjectFlags.OrderByDateTimeTaken) != ENPGetObjectFlags.OrderByDateTimeTaken) &&
                    ((OrganiseViewOrder & ENPGetObjectFlags.CompareLastModifiedDate) != ENPGetObjectFlags.CompareLastModifiedDate) &&
                    ((OrganiseViewOrder & ENPGetObjectFlags.OrderByHumanName) != ENPGetObjectFlags.OrderByHumanName))
                {
                    OrganiseViewOrder |= ENPGetObjectFlags.CompareLastModifiedDate;
                }

                try
                {
                    // The fallback and the catch both give 10000. A negative DWORD or a
                    // non-numeric value makes Convert.ToUInt32 throw, and the inner catch keeps
                    // that from ending the rest of the read.
                    MapScale = Convert.ToUInt32(key.GetValue(NP_REGVAL_WND_MAP_SCALE, 10 * 1000));
                }
                catch (Exception)
                {
                    MapScale = 10 * 1000;
                }

                // Both coordinates start at 9999. If latitude parses and longitude then throws,
                // latitude keeps its parsed value and longitude stays 9999.
                double latitude = 9999;
                double longitude = 9999;

                try
                {
                    // Parsing with the invariant culture matches WriteToRegistry, so a saved 60.17
                    // reads back as 60.17 even under a locale whose decimal separator is a comma.
                    latitude = Convert.ToDouble(key.GetValue(NP_REGVAL_WND_MAP_LATITUDE, "9999"), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                    longitude = Convert.ToDouble(key.GetValue(NP_REGVAL_WND_MAP_LONGITUDE, "9999"), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }
                catch (Exception)
                {
                    // Can leave as unknown - no biggy, user can manually pick location
                }

                MapLatitude = latitude;
                MapLongitude = longitude;

                // Only a stored 1 sets the flag true. A missing value falls back to 0.
                MapDontShowHowToUseMap = ((int)key.GetValue(NP_REGVAL_WND_MAP_DONT_SHOW_HOWTO_USE_MAP, 0) == 1 ? true : false);

                // A missing value falls back to CompareLastModifiedDate itself, which already
                // passes the check below.
                TimelineViewOrder = (ENPGetObjectFlags)key.GetValue(NP_REGVAL_TIMELINE_VIEW_ORDER, ENPGetObjectFlags.CompareLastModifiedDate);
                // Timeline accepts only two ordering flags (capture and import time), unlike Organise.
                // A stored OrderByHumanName alone therefore also gets CompareLastModifiedDate added.
                if (((TimelineViewOrder & ENPGetObjectFlags.OrderByImportDate) != ENPGetObjectFlags.OrderByImportDate) &&
                    ((TimelineViewOrder & ENPGetObjectFlags.CompareLastModifiedDate) != ENPGetObjectFlags.CompareLastModifiedDate))
                {
                    TimelineViewOrder |= ENPGetObjectFlags.CompareLastModifiedDate;
                }

                // Only a stored 1 turns empty days on. The fallback is 0, matching the field's
                // false default.
                ShowEmptyDays = ((int)key.GetValue(NP_REGVAL_TIMELINE_SHOW_EMPTY_DAYS, 0) == 1 ? true : false);

                // The image-edit values are cast straight to int, so a value stored as a non-DWORD
                // type throws into the outer catch.
                ImageEditAspectRatio = (int)key.GetValue(NP_REGVAL_WND_IMAGE_EDIT_ASPECT_RATIO, 0);
                ImageEditOrientation = (int)key.GetValue(NP_REGVAL_WND_IMAGE_EDIT_ORIENTATION, 0);
                ImageEditRedEyeSensitivity = (int)key.GetValue(NP_REGVAL_WND_IMAGE_EDIT_REDEYE_SENSITIVITY, 25);
            }
            catch (Exception)
            {
                // Any exception from the reads above lands here. Properties assigned before the
                // failure keep their loaded values, later ones keep whatever they held, and the
                // caller sees false.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Opens the subkey under HKEY_CURRENT_USER for writing and creates it only when the open
        /// returns null. CreateSubKey returns a writable key, so callers can call SetValue either
        /// way.
        /// </summary>
        private RegistryKey OpenAndCreateKey(string strKeyName)
        {
            RegistryKey key;
            key = Registry.CurrentUser.OpenSubKey(strKeyName, true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(strKeyName);
            }
            return key;
        }

        /// <summary>
        /// Null becomes an empty string so SetValue has a value to store. The read side then sees
        /// an empty string rather than null.
        /// </summary>
        private bool WriteValueToRegistry(RegistryKey key, string strValueName, string strValue)
        {
            try
            {
                if (strValue == null)
                {
                    strValue = "";
                }
                key.SetValue(strValueName, strValue, RegistryValueKind.String);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Booleans are saved as DWORD 1 or 0, the form that RegGetBool and the == 1 checks in
        /// ReadFromRegistry expect.
        /// </summary>
        private bool WriteValueToRegistry(RegistryKey key, string strValueName, bool bValue)
        {
            try
            {
                key.SetValue(strValueName, bValue ? 1 : 0, RegistryValueKind.DWord);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each overload catches its own exception and returns false, so one failing value does not
        /// stop WriteToRegistry from writing the rest.
        /// </summary>
        private bool WriteValueToRegistry(RegistryKey key, string strValueName, int nValue)
        {
            try
            {
                key.SetValue(strValueName, nValue, RegistryValueKind.DWord);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes window settings.
        /// </summary>
        bool WriteToRegistry()
        {
            try
            {
                RegistryKey key;
                // The parent key is opened or created first, then the Views subkey. Only the
                // second key is written to.
                key = OpenAndCreateKey("Software\\Nokia\\NokiaPhotos");
                key = OpenAndCreateKey("Software\\Nokia\\NokiaPhotos\\Views");

                // Only Maximized stores 1, so Minimized and Normal both store 0 and reload as
                // Normal.
                WriteValueToRegistry(key, NP_REGVAL_MAIN_WND_MAXIMIZED, MainWndState == WindowState.Maximized ? true : false);

                // Do not save position for minimized windows
                if (MainWndState != WindowState.Minimized)
                {
                    m_MainWindowPos.RegWrite(key);
                }
                // The floating tag window geometry is written in every state, unlike the main
                // window's.
                m_TagWindowPos.RegWrite(key);

                WriteValueToRegistry(key, NP_REGVAL_WND_TAG_MANAGER_VISIBLE, TagManagerVisible);
                // The cast truncates toward zero, so a docked width of 200.7 is saved and reloaded
                // as 200.
                WriteValueToRegistry(key, NP_REGVAL_WND_TAG_MANAGER_DOCKED_WIDTH, (int)TagManagerDockedWidth);
                WriteValueToRegistry(key, NP_REGVAL_TAGWND_FLOATING, TagManagerFloating);
                WriteValueToRegistry(key, NP_REGVAL_TAGWND_COLLAPSED, TagManagerCollapsed);

                // MapScale is cast to int to use the DWORD overload. ReadFromRegistry converts it
                // back with Convert.ToUInt32.
                WriteValueToRegistry(key, NP_REGVAL_WND_MAP_SCALE, (int)MapScale);
                // The invariant culture writes a period as the decimal separator whatever the
                // user's locale, matching the parse in ReadFromRegistry.
                WriteValueToRegistry(key, NP_REGVAL_WND_MAP_LATITUDE, Convert.ToString(MapLatitude, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                WriteValueToRegistry(key, NP_REGVAL_WND_MAP_LONGITUDE, Convert.ToString(MapLongitude, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                WriteValueToRegistry(key, NP_REGVAL_WND_MAP_DONT_SHOW_HOWTO_USE_MAP, _mapDontShowHowToUseMap);
                WriteValueToRegistry(key, NP_REGVAL_WND_IMAGE_EDIT_ASPECT_RATIO, ImageEditAspectRatio);
                WriteValueToRegistry(key, NP_REGVAL_WND_IMAGE_EDIT_ORIENTATION, ImageEditOrientation);
                WriteValueToRegistry(key, NP_REGVAL_WND_IMAGE_EDIT_REDEYE_SENSITIVITY, ImageEditRedEyeSensitivity);

                // The view enum is stored as its integer value, which ReadFromRegistry casts back.
                WriteValueToRegistry(key, NP_REGVAL_WND_ACTIVE_VIEW, (int)_activeView);
                WriteValueToRegistry(key, NP_REGVAL_WND_SOURCETREE_MODE, _sourceTreeMode);
                WriteValueToRegistry(key, NP_REGVAL_WND_CURRENT_SOURCE_DIRECTORY, CurrentSourceDir);
                WriteValueToRegistry(key, NP_REGVAL_WND_CURRENT_SOURCE_NAME, CurrentSourceName);

                // Written directly rather than through a wrapper, so an exception here goes to the
                // outer handler and the values after it are not written. ToBinary of
                // default(DateTime) is 0, the value ReadFromRegistry skips.
                key.SetValue(NP_REGVAL_WND_CLOSING_TIME, _lastClosingTime.ToBinary(), RegistryValueKind.QWord);

                // Don't store widths from DetailedView to reg
                if (NPUIGlobals.PageOrganise.CurrentSubView != ENPViewType.DetailedView)
                {
                    // When this is skipped, the width and collapsed state from an earlier save
                    // stay in the registry and are what the next read loads. The width is
                    // truncated to an int the same way as the docked width.
                    WriteValueToRegistry(key, NP_REGVAL_WND_SOURCES_VIEW_WIDTH, (int)SourcesTreeWidth);
                    WriteValueToRegistry(key, NP_REGVAL_WND_SOURCES_VIEW_COLLAPSED, SourcesTreeCollapsed);
                }

                // These writes mirror the corresponding reads in ReadFromRegistry, each stored as
                // a DWORD.
                WriteValueToRegistry(key, NP_REGVAL_WND_ORGANIZEVIEW_ZOOMLEVEL, _organizeViewZoomLevel);
                WriteValueToRegistry(key, NP_REGVAL_WND_TIMELINE_ZOOMLEVEL, _timelineZoomLevel);
                WriteValueToRegistry(key, NP_REGVAL_WND_TIMELINE_STACKLEVEL, _timelineStackLevel);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_IMAGES, _showImages);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_VIDEOS, _showVideos);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_AUDIOS, _showAudios);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_SMS, _showSMSs);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_MMS, _showMMSs);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_BLOGPOSTS, _showBlogposts);
                WriteValueToRegistry(key, NP_REGVAL_TYPEFILTER_TEXTNOTES, _showTextnotes);
                WriteValueToRegistry(key, NP_OV_PC_EXPANDED, IsPCExpanded);
                WriteValueToRegistry(key, NP_OV_ALBUMS_EXPANDED, IsAlbumsExpanded);
                WriteValueToRegistry(key, NP_OV_FOLDERS_EXPANDED, IsFoldersExpanded);
                WriteValueToRegistry(key, NP_OV_FEEDS_EXPANDED, IsFeedsExpanded);
                // Order flags are stored as integers. Normalization happens only on read, so the
                // stored value is exactly what the properties hold.
                WriteValueToRegistry(key, NP_REGVAL_ORGANISE_VIEW_ORDER, (int)OrganiseViewOrder);
                WriteValueToRegistry(key, NP_REGVAL_TIMELINE_VIEW_ORDER, (int)TimelineViewOrder);
                WriteValueToRegistry(key, NP_REGVAL_TIMELINE_SHOW_EMPTY_DAYS, ShowEmptyDays);
            }
            catch (Exception)
            {
                // Reached only by exceptions that escape the per-value wrappers, such as those
                // from OpenAndCreateKey, RegWrite or the closing-time SetValue. Values written
                // before the failure stay written.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initial order flags used until a read replaces them. Both start with
        /// CompareLastModifiedDate, the flag ReadFromRegistry adds when no ordering flag is
        /// present.
        /// </summary>
        ENPGetObjectFlags _timelineViewOrder = ENPGetObjectFlags.CompareLastModifiedDate;
        ENPGetObjectFlags _organiseViewOrder = ENPGetObjectFlags.CompareLastModifiedDate;

        /// <summary>
        /// Backing field for ShowEmptyDays. Its false default matches the read fallback of 0.
        /// </summary>
        bool m_bShowEmptyDays = false;
    }
}
