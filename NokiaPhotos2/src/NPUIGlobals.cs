/*
 * Holds the photo UI's shared state in one static class: command-line options, paths, the main
 * window and pages, the current view, and controller objects created on first use. The static
 * constructor runs first. It creates the map-data and temporary folders and reads the registry to
 * fill APEPath. The host then stores the parsed arguments in CommandLineArgs and calls Init, which
 * reads the launch options, hands the connection info to the data store and captures the UI
 * dispatcher. Selection changes pass through SelectionChanged to the collection capability and the
 * main window, and Clear releases the data layer, two controllers and the temporary folder at
 * shutdown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;

namespace Nokia.NokiaPhotos
{
   public static class NPUIGlobals
   {

       #region list the supported commandline args.
       /// <summary>
       /// These constants are the keys looked up in CommandLineArgs. The three path keys are read
       /// only by GetInitialisedConnInfo.
       /// </summary>
       public const string DS_PATH_CMD_ARG = "DataStorePath";
       public const string THUMB_DS_PATH_CMD_ARG = "ThumbPath";
       public const string SEARCH_DS_PATH_CMD_ARG = "SearchPath";
       /// <summary>
       /// Init checks the three launch keys in the order view, import, rss. Only the first one
       /// found is applied, so "view" wins if several are given.
       /// </summary>
       public const string LAUNCH_TO_DETAILEDVIEW_CMD_ARG = "view"; //Key is 'view'
       public const string LAUNCH_TO_FOLDER_IMPORT = "import"; // Key is 'import'
       public const string LAUNCH_TO_ADD_RSS_FEED = "rss"; // Key is 'rss'
       
       #endregion

       #region Private Members

       /// <summary>
       /// Most controller fields below stay null until their property getter first builds the
       /// object. Clear disposes only the content and sync controllers.
       /// </summary>
       private static Nokia.NokiaPhotos.Controllers.NPContentController contentController = null;
       private static Nokia.NokiaPhotos.Controllers.NPZoomSliderController zoomSliderController = null;
       private static Nokia.NokiaPhotos.Controllers.NPTimelineController timelineController = null;
       private static NPCollectionCapability collectionCapability = null;
       private static Nokia.NokiaPhotos.Controllers.NPSyncController syncController = null;
       private static Nokia.NokiaPhotos.Controllers.NPEmailController emailController = null;
       private static Nokia.NokiaPhotos.Controllers.NPTagController tagController = null;
       private static LBResourceLib.ILBResourceLoader resourceLoader = null;
       private static Nokia.NokiaPhotos.Controls.NPStatusControl statusControl = null;
       private static Nokia.NokiaPhotos.Controllers.NPFileImportController importController = null;
       private static Nokia.NokiaPhotos.Controllers.NPExportController exportcontroller = null;

       private static Dialogs.NPGotoDateDialog gotoDateDlg = null;
       private static ClassLibrary.NPOptionsController optionsController = null;
       private static Nokia.NokiaPhotos.XpressPrint.XpressPrintController xpressPrintController = null;
       private static Nokia.NokiaPhotos.Controllers.WindowSettingsController windowSettings = null;
       private static Nokia.NokiaPhotos.Controllers.DataStoreChecker datastoreChecker = null;

       private static Data.NPMainLevelItemSources _sources = null;

       private static Nokia.NokiaPhotos.Controllers.NPFolderWatchController folderWatchController = null;
       private static Nokia.NokiaPhotos.Controllers.NPOviController oviController = null;
       private static Nokia.NokiaPhotos.Controllers.NPLayoutController layoutController = null;

       /// <summary>
       /// Set by Init to the dispatcher of the thread that called it. DataLayer reads it to get a
       /// culture, so Init must run before DataLayer is first used.
       /// </summary>
       private static Dispatcher uiDispatcher = null;

       private static Nokia.NokiaPhotos.Controllers.NPOrganizeViewVisibleItemController visibleItemController = null;
       private static Nokia.NokiaPhotos.Controllers.NPBatchEditController batchController = null;

       private static PageTimeline pageTimeline = null;
       private static PageOrganise pageOrganise = null;
       private static PageMap pageMap = null;
       /// <summary>
       /// Assigned only through the MainWindow setter, which also copies the window's status
       /// control into statusControl.
       /// </summary>
       private static MainWindow mainWindow = null;

       // CMD line args: This is indexed by the cmd line flag
       private static Dictionary<string, string> cmdLineArgs = new Dictionary<string, string>();

       /// <summary>
       /// Null until a view is assigned. CurrentViewType then falls back to the saved active view,
       /// but GetCurrentSelection and SelectionChanged call into it directly.
       /// </summary>
       private static INPView currentView = null;

       /// <summary>
       /// Filled by SetupAPE from the registry during static construction. It stays empty when no
       /// matching registry key exists, and IsAPEInstalled tests exactly that.
       /// </summary>
       public static string APEPath = "";

       private static string tempPath = "";
       private static string mapDataPath = "";

       // If new Photos is lauched from a file association
       // the Launch to path would be set to the path of the photo.
       // This is stored to be later used by the UI to launch into 
       // the detailview.
       public static string LaunchToData = "";
       /// <summary>
       /// Starts as LaunchToNoAction and is changed only by Init when one of the launch keys is
       /// present. LaunchToData then holds that key's value.
       /// </summary>
       public static eLaunchToType LaunchToType = eLaunchToType.LaunchToNoAction;

       public static bool DebugMode = false;

       private static bool _backupRestore;

       /// <summary>
       /// Starts as the invariant culture and is changed only through UserCultureInfo.
       /// </summary>
       private static System.Globalization.CultureInfo _userCultureInfo = System.Globalization.CultureInfo.InvariantCulture;

       #endregion

       #region public methods

       /// <summary>
       /// This must be called after the command line has been parsed, but before anything else 
       /// </summary>
       public static void Init()
       {
           try
           {
               // A null or empty argument table skips launch handling, but the rest of Init still
               // runs.
               if (CommandLineArgs != null && CommandLineArgs.Count > 0)
               {
                   // Process the launchto details
                   if (CommandLineArgs.ContainsKey(LAUNCH_TO_DETAILEDVIEW_CMD_ARG))
                   {
                       // The argument's value is stored as given. It is not checked here as a file
                       // path.
                       LaunchToData = CommandLineArgs[LAUNCH_TO_DETAILEDVIEW_CMD_ARG];
                       LaunchToType = eLaunchToType.LaunchToDetailedView;
                   }
                   // Process the launchto details
                   else if (CommandLineArgs.ContainsKey(LAUNCH_TO_FOLDER_IMPORT))
                   {
                       LaunchToData = CommandLineArgs[LAUNCH_TO_FOLDER_IMPORT];
                       LaunchToType = eLaunchToType.LaunchToFolderImport;
                   }
                   else if (CommandLineArgs.ContainsKey(LAUNCH_TO_ADD_RSS_FEED))
                   {
                       LaunchToData = CommandLineArgs[LAUNCH_TO_ADD_RSS_FEED];
                       LaunchToType = eLaunchToType.LaunchToRSSImport;
                   }
               }

               // Reading ConnectionInfo builds and caches the connection info from the
               // command-line path overrides if none exists yet. This is why the arguments must be
               // in place before Init.
               DataStoreLib.MDataStoreUtils.DataStoreInfo = NPUIGlobals.ConnectionInfo;

               // Setup the list of stores where we don't want to save changes
               List<string> noStoreList = null;

               // The "as" cast gives null if the configured value is not a string array. That case
               // is treated the same as an empty list.
               string[] initialList = DataStoreLib.MDataStoreUtils.DataStore.Config.NoStoreNamespaces as string[];

               if (initialList != null && initialList.Length > 0)
               {
                   // The existing entries are copied into a new list, so the configuration's array
                   // is replaced as a whole rather than edited in place.
                   noStoreList = new List<string>(initialList);
               }
               else
               {
                   noStoreList = new List<string>();
               }

               // Add ours to the list
               noStoreList.Add("http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore");
               // There is no check for an existing entry, so calling Init again appends the same
               // namespace a second time.
               DataStoreLib.MDataStoreUtils.DataStore.Config.NoStoreNamespaces = noStoreList.ToArray();

               // CurrentDispatcher returns (and creates if needed) the dispatcher of the calling
               // thread. Init therefore has to run on the UI thread for UiDispatcher to point
               // there.
               UiDispatcher = Dispatcher.CurrentDispatcher;
           }
           catch (Exception exp)
           {
               throw exp;
           }
       }

       /// <summary>
       /// NokiaPhotos.exe is shutting down
       /// </summary>
       public static void Clear()
       {
           // Outstanding data-layer work is cancelled first, before the controllers that may
           // depend on it are disposed.
           if (m_DataLayer != null)
               m_DataLayer.CancelAll();

           if (contentController != null)
               contentController.Dispose();

           if (syncController != null)
               syncController.Dispose();

           // Remove the temporary directory
           try
           {
               // Deletes the temporary folder recursively, and any failure is ignored so shutdown
               // continues. The disposed controller fields are not reset to null.
               if (System.IO.Directory.Exists(tempPath)) System.IO.Directory.Delete(tempPath, true);
           }
           catch (Exception) { }
       }

       public static void ClearSources()
       {
           // The next read of Sources builds a fresh instance.
           _sources = null;
       }

       #endregion

       #region public properties

       public static NPCollectionCapability CollectionCapability
       {
           get
           {
               // Built on first read and kept for the rest of the run. SelectionChanged feeds it
               // the current selection.
               if (collectionCapability == null)
               {
                   collectionCapability = new NPCollectionCapability();
               }
               return collectionCapability;
           }
       }

       /// <summary>
       /// Temporary directory path to use 
       /// </summary>
       public static string TempPath
       {
           get { return tempPath; }
           set { tempPath = value; }
       }

       /// <summary>
       /// Path where Map Wrapper saves the data
       /// </summary>
       public static string MapDataPath
       {
           get { return mapDataPath; }
           set { mapDataPath = value; }
       }   

       public static Nokia.NokiaPhotos.XpressPrint.XpressPrintController XpressPrintController
       {
           get
           {
               // Make sure the closed XpressPrintControllers are de-referenced
               if (xpressPrintController != null && xpressPrintController.IsClosed)
               {
                   // A closed controller is dropped here, so callers get null after closing and
                   // must set a new controller through the setter.
                   xpressPrintController = null;
               }

               return xpressPrintController;
           }

           set { xpressPrintController = value; }
       }

       public static Nokia.NokiaPhotos.Controllers.ENPGetObjectFlags ViewOrder
       {
           get
           {
               // Reading or writing either view order goes to WindowSettings, which is created on
               // first use if needed.
               return WindowSettings.TimelineViewOrder;
           }

           set
           {
               WindowSettings.TimelineViewOrder = value;
           }
       }

       public static Nokia.NokiaPhotos.Controllers.ENPGetObjectFlags OrganiseViewOrder
       {
           get
           {
               return WindowSettings.OrganiseViewOrder;
           }

           set
           {
               WindowSettings.OrganiseViewOrder = value;
           }
       }

       public static INPView CurrentView
       {
           get
           {
               return currentView;
           }
           set
           {
               // The interface-typed comparison is by reference, and nothing else happens on
               // change, so this acts as a plain assignment.
               if (value != currentView)
               {
                   currentView = value;
               }
           }
       }

       /// <summary>
       /// The currently active view - returns the View type
       /// </summary>
       public static ENPViewType CurrentViewType
       {
           get
           {
               // Before any view is assigned, the active view type saved in window settings is
               // reported instead.
               if (currentView == null)
               {
                   return NPUIGlobals.WindowSettings.ActiveView;
               }
               else
               {
                   return currentView.ViewType;
               }
           }
       }

       public static Data.NPMainLevelItemSources Sources
       {
           get
           {
               try
               {
                   // Any exception from the constructor is discarded. The getter then returns
                   // null, and a later read tries to build it again.
                   if (_sources == null)
                   {
                       _sources = new Data.NPMainLevelItemSources();
                   }
               }
               catch (Exception)
               {
               }
               return _sources;
           }
       }

       /// <summary>
       /// Dispatcher to be used to invoke functions to be executed on the main UI thread
       /// </summary>
       public static Dispatcher UiDispatcher
       {
           get
           {
               return uiDispatcher;
           }
           set
           {
               uiDispatcher = value;
           }
       }

       public static Nokia.NokiaPhotos.Controllers.DataStoreChecker DataStoreChecker
       {
           get
           {
               if (datastoreChecker == null)
               {
                   datastoreChecker = new Nokia.NokiaPhotos.Controllers.DataStoreChecker();
               }
               return datastoreChecker;
           }
           set
           {
               datastoreChecker = value;
           }
       }

       public static NPContentController ContentController
       {
           get
           {
               if (contentController == null)
               {
                   contentController = new Nokia.NokiaPhotos.Controllers.NPContentController();
                   // Init runs before the helper below, and the helper gets the shared
                   // ConnectionInfo. So the first read of ContentController also builds the
                   // connection info if it is still missing.
                   contentController.Init();

                   // This condition is always true right after construction, so the helper is
                   // initialised exactly once, together with the controller.
                   if (contentController != null) ClassLibrary.NPCTHelper.Init(ConnectionInfo);
               }

               return contentController;
           }
       }

       public static NPZoomSliderController ZoomSliderController
       {
           get
           {
               if (zoomSliderController == null)
               {
                   zoomSliderController = new Nokia.NokiaPhotos.Controllers.NPZoomSliderController();
               }
               return zoomSliderController;
           }
       }

       public static NPEmailController EmailController
       {
           get
           {
               if (emailController == null)
               {
                   emailController = new Nokia.NokiaPhotos.Controllers.NPEmailController();
               }
               return emailController;
           }
       }

       public static NPOrganizeViewVisibleItemController VisibleItemController
       {
           get
           {
               if (visibleItemController == null)
               {
                   visibleItemController = new Nokia.NokiaPhotos.Controllers.NPOrganizeViewVisibleItemController();
               }
               return visibleItemController;
           }
       }

       public static NPTagController TagController
       {
           get
           {
               if (tagController == null)
               {
                   tagController = new Nokia.NokiaPhotos.Controllers.NPTagController();
               }
               return tagController;
           }
       }

       /// <summary>
       /// Lets callers check whether the tag controller exists without creating it, which reading
       /// TagController would do.
       /// </summary>
       public static bool IsTagControllerCreated
       {
           get
           {
               if (tagController == null)
               {
                   return false;
               }
               else
               {
                   return true;
               }
           }
       }

       public static NPFileImportController FileImportController
       {
           get
           {
               if (importController == null)
               {
                   importController = new Nokia.NokiaPhotos.Controllers.NPFileImportController();
               }
               return importController;
           }
       }

       public static NPExportController ExportController
       {
           get
           {
               if (exportcontroller == null)
               {
                   exportcontroller = new Nokia.NokiaPhotos.Controllers.NPExportController();
               }
               return exportcontroller;
           }
       }

       public static NPOviController OviController
       {
           get
           {
               if (oviController == null)
               {
                   oviController = new Nokia.NokiaPhotos.Controllers.NPOviController();
               }
               return oviController;
           }
       }

       public static NPLayoutController LayoutController
       {
           get
           {
               if (layoutController == null)
               {
                   layoutController = new Nokia.NokiaPhotos.Controllers.NPLayoutController();
               }
               return layoutController;
           }
       }

       public static Dialogs.NPGotoDateDialog GotoDateDlg
       {
           get
           {
               /* There could only be one Go to Date Dialog not shown
                * When this propery is called, if _instance is not null, check if the 
                * the dialog is showing, if not get rid of the dialog.
                * Else reuse the existing dialog if showing. No need to set the date selected 
                * again, since they are same date.
                */
               if (gotoDateDlg == null)
               {
                   // With no dialog yet, a new one starts with its own default date.
                   gotoDateDlg = new Dialogs.NPGotoDateDialog();
               }
               else if (!gotoDateDlg.IsShowing)
               {
                   // A dialog that exists but is not showing is replaced by a new one. The new
                   // dialog takes over the old dialog's selected date, so reopening starts on the
                   // last chosen month.
                   DateTime DateAtWhichDlgReprsentsMonth = gotoDateDlg.DateSelected;
                   gotoDateDlg = new Dialogs.NPGotoDateDialog();
                   gotoDateDlg.DateSelected = DateAtWhichDlgReprsentsMonth;
               }
               return gotoDateDlg;
           }
       }

       public static Nokia.NokiaPhotos.Controllers.NPTimelineController TimelineController
       {
           get
           {
               if (timelineController == null)
               {
                   timelineController = new Nokia.NokiaPhotos.Controllers.NPTimelineController();
               }
               return timelineController;
           }
           set
           {
               // Assigning null makes the next read build a new timeline controller.
               timelineController = value;
           }
       }

       public static NPSyncController SyncController
       {
           get
           {
               if (syncController == null)
               {
                   syncController = new Nokia.NokiaPhotos.Controllers.NPSyncController();
               }
               return syncController;
           }
           set
           {
               // Assigning null makes the next read build a new sync controller. Clear disposes
               // whatever instance is held at shutdown.
               syncController = value;
           }
       }

       public static NPBatchEditController BatchEditController
       {
           get
           {
               if (batchController == null)
               {
                   batchController = new Nokia.NokiaPhotos.Controllers.NPBatchEditController();
               }
               return batchController;
           }
       }

       public static NPFolderWatchController FolderWatchController
       {
           get
           {
               if (folderWatchController == null)
               {
                   folderWatchController = new Nokia.NokiaPhotos.Controllers.NPFolderWatchController();
                   // The watcher is bound to the data store that Init configured from
                   // ConnectionInfo, so it should be first read after Init.
                   folderWatchController.Init(DataStoreLib.MDataStoreUtils.DataStore);
               }
               return folderWatchController;
           }
       }

       public static PageTimeline PageTimeline
       {
           get
           {
               return pageTimeline;
           }
           set
           {
               pageTimeline = value;
           }
       }

       public static PageOrganise PageOrganise
       {
           get
           {
               return pageOrganise;
           }
           set
           {
               pageOrganise = value;
           }
       }

       public static PageMap PageMap
       {
           get
           {
               return pageMap;
           }
           set
           {
               pageMap = value;
           }
       }

       public static Nokia.NokiaPhotos.Controls.NPStatusControl StatusControl
       {
           // There is no setter. The value comes only from the MainWindow setter, so it is null
           // until a main window is assigned.
           get { return statusControl; }
       }

       public static MainWindow MainWindow
       {
           get { return mainWindow; }
           set
           {
               mainWindow = value;
               // The window is dereferenced here, so assigning null throws a
               // NullReferenceException.
               statusControl = mainWindow.StatusControl;
           }
       }

       public static NPSearchController SearchController
       {
           // Returns null rather than throwing when no main window has been set.
           get { return mainWindow != null ? mainWindow.SearchController : null; }
       }

       public static TagManager TagManager
       {
           get { return mainWindow.TagManager; }
       }

       public static Dictionary<string, string> CommandLineArgs
       {
           get
           {
               // The default table uses the default string comparer, so flags are matched
               // case-sensitively. A dictionary assigned through the setter keeps its own
               // comparer.
               return cmdLineArgs;
           }
           set
           {
               cmdLineArgs = value;
           }
       }

       public static NPCOMUtilityObjectsLib.INPConnectionInfo ConnectionInfo
       {
           get
           {
               // Built once from the command-line paths and cached. Argument changes made after
               // the first read do not affect it unless the setter replaces it.
               if (m_DSInfo == null)
               {
                   m_DSInfo = GetInitialisedConnInfo();
               }
               return m_DSInfo;
           }
           set
           {
               m_DSInfo = value;
           }
       }

       public static LBResourceLib.ILBResourceLoader ResourceLoader
       {
           get
           {
               if (resourceLoader == null)
               {
                   resourceLoader = new LBResourceLib.LBResourceLoaderClass();
                   // The loader is initialised with the shared connection info, so its first use
                   // also builds ConnectionInfo if needed.
                   resourceLoader.Init(ConnectionInfo);
               }
               return resourceLoader;
           }
       }

       public static ClassLibrary.NPOptionsController OptionsController
       {
           get
           {
               if (optionsController == null)
               {
                   optionsController = new ClassLibrary.NPOptionsController();
                   // Init is called once, right after the options controller is created.
                   optionsController.Init();
               }
               return optionsController;
           }
       }

       public static Nokia.NokiaPhotos.Controllers.WindowSettingsController WindowSettings
       {
           get
           {
               if (windowSettings == null)
               {
                   windowSettings = new Nokia.NokiaPhotos.Controllers.WindowSettingsController();
               }
               return windowSettings;
           }
       }

       /// <summary>
       /// Culture Info for the language selected by the user
       /// This will be used for sorting.
       /// </summary>
       public static System.Globalization.CultureInfo UserCultureInfo
       {
           // The summary above says this culture is used for sorting.
           get { return _userCultureInfo; }
           set { _userCultureInfo = value; }
       }

       #endregion //public properties

       #region Selection events

       /// <summary>
       /// Return the current selection
       /// If on subview, return the selected items in that view
       /// else return the currentview
       /// </summary>
       /// <returns></returns>
       public static List<string> GetCurrentSelection()
       {
           // An active sub-view takes precedence. Otherwise the current view's selection is read
           // with false, whereas SelectionChanged passes true. Both calls assume currentView has
           // been set.
           if (currentView.GetActiveSubView() != null)
               return currentView.GetActiveSubView().GetSelectedItems();
           else
               return currentView.GetSelectedItems(false);
       }

       // delegate for selection changed event
       public delegate void SelectionChangedDelegate(List<string> oldSel, List<string> newSel);

       // the selection changed event
       public static event SelectionChangedDelegate SelectionChangedEvent;

       #endregion

       #region Control Statusevents
       /// <summary>
       /// Raise the selection changed event and enable/disable menu items
       /// </summary>
       public static void ObjectsChanged()
       {
           // Only refreshes the main window's selection status. No event is raised and no buttons
           // are re-enabled here.
           mainWindow.ShowSelectionStatus();
       }

       /// <summary>
       /// Raise the selection changed event and enable/disable menu items
       /// </summary>
       public static void SelectionChanged()
       {
           // Handlers always receive null as the old selection and the current view's items as the
           // new one, read with true and ignoring any sub-view.
           if (SelectionChangedEvent != null)
           {
               SelectionChangedEvent(null, currentView.GetSelectedItems(true));
           }
           
           // The capability is then given GetCurrentSelection, which may come from the active
           // sub-view, before the window refreshes its buttons and status.
           NPUIGlobals.CollectionCapability.SetSelectedGuids(NPUIGlobals.GetCurrentSelection());
           mainWindow.EnableButtons();
           mainWindow.ShowSelectionStatus();
       }

       #endregion

       public static bool IsAPEInstalled()
       {
           // True whenever SetupAPE found any command string, even if that program no longer
           // exists on disk.
           return APEPath.Length > 0;
       }

       public static bool IsAPERunning()
       {
           try
           {
               // The process name is the executable's file name without folder or extension, for
               // example C:\x\app.exe gives "app".
               string procName = System.IO.Path.GetFileNameWithoutExtension(NPUIGlobals.APEPath);
               System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName(procName);

               return (procs.Length > 0);
           }
           catch (Exception exp)
           {
               // These two exception types are reported as not running. Any other exception is
               // rethrown with its original stack.
               if (exp is ArgumentException) return false;
               if (exp is InvalidOperationException) return false;

               throw;
           }
       }

       public static void SetupAPE()
       {
           // Opens the shell open command registered for that project file class. If the key is
           // absent, APEPath keeps its previous value.
           Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Adobe.Premiere.Elements.Project\shell\open\command");

           if (key != null)
           {
               // A key with no default value gives an empty string here, so APEPath stays empty.
               APEPath = (string)key.GetValue("", "");

               // Remove the quotes in the begining and end
               APEPath = APEPath.Trim(new char[] { '"' });
               // For a command like "C:\x\app.exe" "%1", trimming the outer quotes leaves
               // C:\x\app.exe" "%1. Splitting on % then gives C:\x\app.exe" " as the first token.
               // A command with no % stays as one token.
               string[] tokens = APEPath.Split(new char[] { '%' });
               // Trimming quotes and spaces from that first token leaves C:\x\app.exe as APEPath.
               NPUIGlobals.APEPath = tokens[0].Trim(new char[] { '"', ' ' });
           }
       }

       static NPUIGlobals()
       {
           // All static field initialisers, including those declared lower in the class, run
           // before this body. So APEPath's empty initialiser cannot overwrite what SetupAPE
           // stores.
           mapDataPath = System.IO.Path.GetTempPath() + "Nokia Photos MapData\\";
           System.IO.Directory.CreateDirectory(mapDataPath);

           // GetTempPath ends with a separator, so this yields a folder under the user's temp
           // directory ending in a backslash. Clear deletes it, and GetInitialisedConnInfo names
           // the same folder.
           tempPath = System.IO.Path.GetTempPath() + "Nokia Photos\\";
           System.IO.Directory.CreateDirectory(tempPath);

           // The registry lookup happens once, before any static member of the class is first
           // used.
           SetupAPE();
       }

       #region private methods/accessors


       public static Nokia.Photos.INPDataLayer DataLayer
       {
           get
           {
               if (m_DataLayer == null)
               {
                   // Uses UiDispatcher.Thread, so Init must have set the dispatcher first, or this
                   // line throws a NullReferenceException.
                   m_DataLayer = new Nokia.Photos.NPDataLayer(DataStoreLib.MDataStoreUtils.DataStore, DataStoreLib.MDataStoreUtils.KeywordDataStore, NPUIGlobals.UiDispatcher.Thread.CurrentUICulture);
                   // The data layer gets a newly built connection info rather than the cached
                   // ConnectionInfo instance.
                   m_DataLayer.Init(GetInitialisedConnInfo());
               }
               return m_DataLayer;
           }
       }

       public static void UpdateViewSettings()
       {
           // Tree mode is stored as the opposite of the window's flat view flag.
           if (MainWindow.Sources.ViewModeFlat)
           {
               WindowSettings.SourceTreeMode = false;
           }
           else
           {
               WindowSettings.SourceTreeMode = true;
           }

           // The source directory and name are saved only when a folder or album item with a group
           // is selected. Other selections leave the previously saved values.
           if (MainWindow.Sources.SelectedItem != null && MainWindow.Sources.SelectedItem.ItemGroup != null)
           {
               if ((MainWindow.Sources.SelectedItem is Data.NPPCFolderSourceItem) ||
               (MainWindow.Sources.SelectedItem is Data.NPPCAlbumSourceItem))
               {
                   // A favourite item reaches this check only if it also passed the folder or
                   // album test above.
                   if (MainWindow.Sources.SelectedItem is Data.NPPCFavouriteSourceItem)
                   {
                       // Album GUIDs are joined with spaces. For example, {"a","b"} builds "a b "
                       // and the trim below stores "a b", while an empty list stores an empty
                       // string.
                       List<string> albumGuids = (MainWindow.Sources.SelectedItem as Data.NPPCFavouriteSourceItem).AlbumGuids;
                       string dataString = "";
                       foreach (string s in albumGuids)
                       {
                           dataString += s + " ";
                       }
                       // Trim removes the trailing space that the loop adds after the last GUID.
                       WindowSettings.CurrentSourceDir = dataString.Trim();
                   }
                   else
                   {
                       WindowSettings.CurrentSourceDir = MainWindow.Sources.SelectedItem.ItemGroup.UniqueId;
                   }

                   WindowSettings.CurrentSourceName = MainWindow.Sources.SelectedItem.ItemGroup.Name;
               }
           }
       }

       /// <summary>
       /// This initialises the given connectioninfo with all Photos specific values
       /// The passed on spInfo will have the Application Name/Directory/Resource/Language
       /// FileKey sets.
       /// </summary>
       /// <returns>Project SP connection info</returns>
       public static NPCOMUtilityObjectsLib.INPConnectionInfo GetInitialisedConnInfo()
       {
           NPCOMUtilityObjectsLib.INPConnectionInfo spInfo = new NPCOMUtilityObjectsLib.NPConnectionInfoClass();

           // Each call builds and returns a new connection info object. Only the ConnectionInfo
           // getter caches one.
           spInfo.ApplicationName = NPResources.NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME");
           spInfo.ApplicationDirectory = NPUtilities.GetInstallDirectory().LocalPath;
           spInfo.MDataStorePath = "";

           // Without a DataStorePath argument the data store path stays empty. Any override folder
           // is created if missing.
           if (CommandLineArgs.ContainsKey(DS_PATH_CMD_ARG))
           {
               string DSPath = CommandLineArgs[DS_PATH_CMD_ARG];
               // If creating the folder fails, the error is wrapped in an ArgumentException. Its
               // localised message names the path and keeps the original exception as the inner
               // one. The thumbnail and search overrides below work the same way.
               if (!System.IO.Directory.Exists(DSPath))
               {
                   try
                   {
                       System.IO.Directory.CreateDirectory(DSPath);
                   }
                   catch (Exception exp)
                   {
                       string msg = string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_INVALID_DATASTORE_PATH"), DSPath);
                       throw new ArgumentException(msg, exp);
                   }
               }
               spInfo.MDataStorePath = DSPath;
           }
           spInfo.MExtensionSchema = NPResources.NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotos.xml");
           // The default thumbnail and search stores sit under the user's local application-data
           // folder, unless ThumbPath or SearchPath overrides them.
           spInfo.MThumbnailPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ("Nokia\\NokiaPhotos\\Thumbnails"));

           if (CommandLineArgs.ContainsKey(THUMB_DS_PATH_CMD_ARG))
           {
               string ThumbPath = CommandLineArgs[THUMB_DS_PATH_CMD_ARG];
               if (!System.IO.Directory.Exists(ThumbPath))
               {
                   try
                   {
                       System.IO.Directory.CreateDirectory(ThumbPath);
                   }
                   catch (Exception exp)
                   {
                       string msg = string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_INVALID_THUMBNAIL_PATH"), ThumbPath);
                       throw new ArgumentException(msg, exp);
                   }
               }
               spInfo.MThumbnailPath = ThumbPath;
           }
           spInfo.MThumbnailExtensionSchema = NPResources.NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotosThumbnail.xml");

           spInfo.MSearchDataStorePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ("Nokia\\NokiaPhotos\\Keywords"));

           if (CommandLineArgs.ContainsKey(SEARCH_DS_PATH_CMD_ARG))
           {
               string SearchPath = CommandLineArgs[SEARCH_DS_PATH_CMD_ARG];
               if (!System.IO.Directory.Exists(SearchPath))
               {
                   try
                   {
                       System.IO.Directory.CreateDirectory(SearchPath);
                   }
                   catch (Exception exp)
                   {
                       string msg = string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_INVALID_SEARCH_PATH"), SearchPath);
                       throw new ArgumentException(msg, exp);
                   }
               }
               spInfo.MSearchDataStorePath = SearchPath;
           }
           spInfo.MSearchDataStoreExtensionSchema = NPResources.NPResourceUtilities.LoadembeddedResourceFile("NPResources.ClientSchema_NokiaPhotosSearch.xml");
           spInfo.ImageResourcePath = System.IO.Path.Combine(NPUtilities.GetInstallDirectory().LocalPath, "Resources\\Images");
           // A new culture is built from the name returned by NPUtilities.GetCultureInfo, and that
           // name forms the language DLL file name.
           System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(NPUtilities.GetCultureInfo().Name);
           // For a culture named fi-FI this gives Resources\Languages\LBStringsfi-FI.dll under the
           // install directory.
           spInfo.LanguageDLL = System.IO.Path.Combine(NPUtilities.GetInstallDirectory().LocalPath, (string.Format("Resources\\Languages\\LBStrings{0}.dll", culture.Name)));
           spInfo.RegistryKey = "Software\\Nokia\\NokiaPhotos";
           // Same folder the static constructor creates as tempPath, but without the trailing
           // separator.
           spInfo.TempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), ("Nokia Photos"));


           return spInfo;
       }

       public static bool IsBackupRestoreInProgress
       {
           get
           {
               // True while either flag is set. The two flags are stored separately.
               return (IsBackupInProgress || IsRestoreInProgress);
           }
       }

       public static bool IsBackupInProgress
       {
           get { return m_bIsBackupInProgress; }
           set { m_bIsBackupInProgress = value; }
       }

       public static bool IsRestoreInProgress
       {
           get { return m_bIsRestoreInProgress; }
           set
           {
               // Content event handling is stopped or restarted before the flag changes, so the
               // flag is left unchanged if that call throws. Setting this property also creates
               // the content controller if it does not exist yet.
               if (value)
               {
                   ContentController.StopEventHandling();
               }
               else
               {
                   ContentController.StartEventHandling();
               }

               // The flag is stored even when it already held the same value, and the start or
               // stop call above is repeated.
               m_bIsRestoreInProgress = value;
           }
       }

       /// <summary>
       /// An enum to capture all the different ways the UI would be launched
       /// </summary>
       public enum eLaunchToType
       {
           /// <summary>
           /// Default value, kept when none of the launch keys is on the command line.
           /// </summary>
           LaunchToNoAction,
           LaunchToDetailedView,
           LaunchToFolderImport,
           LaunchToRSSImport
       }

       /// <summary>
       /// Built by DataLayer on first read. Clear cancels its pending work if it was created.
       /// </summary>
       private static Nokia.Photos.INPDataLayer m_DataLayer = null;
       private static bool m_bIsBackupInProgress = false;
       private static bool m_bIsRestoreInProgress = false;

       /// <summary>
       /// Holds the cached connection info behind ConnectionInfo, which builds it on first read or
       /// replaces it through the setter.
       /// </summary>
       private static NPCOMUtilityObjectsLib.INPConnectionInfo m_DSInfo = null;
       #endregion
   }
}
