/*
 * Shows geotagged items as MapItem overlays on a MapWrapper map drawn into MapImage, and lists the
 * items without coordinates in the photos list below it. Data-layer add, update and delete events
 * arrive off the UI thread. Each passes through per-GUID ignore lists under m_IgnoreEventsLock and
 * is then invoked on the dispatcher into GeoObjectsManager (geo items) or objectList (the rest).
 * Any change to the view calls StartRendering, which queues OnIdle; Render then draws, polls map
 * data and repositions overlays until the map stops being invalidated. Set-up is split across
 * OnLoaded, Init, InitializeMapObjects and dispatcher posts, and the _initDone, mapInitialised and
 * canRender flags gate drawing. Selection is one GUID list, selectedItems, shared by map stacks,
 * stack viewers and the photos list; visited places persist as XML under local application data.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.PCFramework.UI.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Nokia.NokiaPhotos.Menus;
using System.Xml.Serialization;
using System.Threading;
using Nokia.NokiaPhotos.Utilities;
using System.Net.NetworkInformation;
using System.Diagnostics;
using Nokia.NokiaPhotos.Controllers;
using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.Data;
using Nokia.Photos;
using MapWrapper;

namespace Nokia.NokiaPhotos
{
	/// <summary>
	/// Interaction logic for the map view
	/// </summary>
	public partial class PageMap : INPView, INPPlay, INotifyPropertyChanged
	{
		#region Private members

		/// <summary>
		/// Registry path under the current user whose "Nation" value holds the Windows geographic
		/// location id; InitializeMapObjects reads it only when no valid stored map position
		/// exists.
		/// </summary>
		private const string WIN_GEOLOCATION = "Control Panel\\International\\Geo";
		private const ENPViewType m_eViewType = ENPViewType.MapView;
		/// <summary>
		/// Items without coordinates, bound as the photos list DataContext in Init;
		/// PopulateListBoxThumbnails keeps thumbnails only for the visible window of this
		/// collection.
		/// </summary>
		private NPObjectObservableCollection objectList = new NPObjectObservableCollection();
		private MapWrapper.Map map;
		private MapWrapper.MapModel mapModel;

		// state information
		private double currLat = 9999.9;
		/// <summary>
		/// Both coordinates start outside the valid range; InitializeMapObjects and every Render
		/// that yields a bitmap overwrite them, and OnUnloaded and the finalizer write them to
		/// window settings.
		/// </summary>
		private double currLon = 9999.9;
		private uint currScale = 10000;
		/// <summary>
		/// True while an OnIdle pass is queued or running; StartRendering tests it so that at most
		/// one render loop is queued at a time.
		/// </summary>
		private bool renderingOn;
		/// <summary>
		/// When this and renderingOn are both true, new map items are parked far off-canvas and
		/// UpdateMapItemsList is skipped by the data handlers; a wheel zoom resets it to false.
		/// </summary>
		private bool doNotRender = false;
		private bool _mapMode3D = false;
		private bool _mapModeNormal = true;
		private bool _mapModeHybrid = false;
		private bool _mapModeSatellite = false;
		/// <summary>
		/// None while the map itself is shown, DetailedView while a PageDetailview covers it; key,
		/// wheel and resize handlers check it so that they leave the hidden map alone.
		/// </summary>
		private ENPViewType currentSubView = ENPViewType.None;
		/// <summary>
		/// lastMPos is the previous mouse position during a drag pan and firstMPos the press
		/// position; if both are still equal on release, no drag took place and a long press
		/// recentres the map.
		/// </summary>
		Point lastMPos;
		private Point firstMPos;
		private Nokia.NokiaPhotos.Dialogs.MapFinderDialog FinderBox;
		/// <summary>
		/// _initDone becomes true only at the end of the Normal-priority post in Init, and then
		/// only if InitializeMapObjects succeeded; until then OnLoaded does not start rendering
		/// itself.
		/// </summary>
		private bool _initDone = false;
		private bool mapInitialised = false;
		/// <summary>
		/// GUIDs of every selected item; selecting a map item adds all GUIDs of its stack, so for a
		/// stack of three, one click adds three entries.
		/// </summary>
		private List<String> selectedItems = new List<String>();
		public GeoObjectsManager itemsManager = new GeoObjectsManager();
		MapWrapper.Finder finder;
		MapWrapper.FinderListener listener;
		MapWrapper.GeoCoordinates contextMenuPoint = null;
		/// <summary>
		/// Footprint of one map item in pixels; Render passes it to UpdateMapRelatedData, and
		/// GetMapItemGeoSize turns it into degrees at the current zoom.
		/// </summary>
		private Size mapItemPixelSize = new Size(80, 80);
		/// <summary>
		/// Measures the time from press to release on the empty map: at most 400 ms after a
		/// previous quick release counts as a double click, and more than 400 ms without movement
		/// recentres the map.
		/// </summary>
		private Stopwatch stopwatch = new Stopwatch();
		/// <summary>
		/// uint.MaxValue means nothing is pending; a double click stores the target slider step
		/// here and Render applies it to the scale slider once drawing has settled.
		/// </summary>
		private uint scaleWhenReady = uint.MaxValue;
		private Nokia.NokiaPhotos.Controls.MapItem _activeMapItem;
		private PageDetailview _detailview;
		private MapVisitedPlaces m_Places;
		private string m_strPlacesDir;
		private string m_strPlacesFile;
		/// <summary>
		/// Set true by a plain release on the empty map; if the next press is released within 400
		/// ms, the release handler treats the pair as a double click.
		/// </summary>
		private bool fastclick;
		private bool rubberbanding = false;
		private Rectangle selRect = new Rectangle();
		private Point mouseLeftDownPoint;
		private bool selectall = false;
		/// <summary>
		/// lastGoodScale and lastGoodCenter record the last view in which neither pole came too far
		/// into the canvas; CheckMap animates back to them when a pan or zoom overshoots.
		/// </summary>
		private uint lastGoodScale = MapWrapper.Map.IGNORE_SCALE;
		private bool allSelected = false;
		private GeoCoordinates lastGoodCenter;
		/// <summary>
		/// One-shot 2 s timer armed on the first load; when it fires it sets canRender, so the map
		/// can draw even if other start-up work is still pending.
		/// </summary>
		private System.Timers.Timer iniTimer = new System.Timers.Timer();
		/// <summary>
		/// 50 ms repeating timer; its handler posts Background work that polls map data for overlay
		/// and satellite maps and restarts rendering when the map was invalidated while idle.
		/// </summary>
		private System.Timers.Timer pollTimer = new System.Timers.Timer();
		/// <summary>
		/// Set by programmatic moves (search, item, double click) so that CheckMap does not pull
		/// the view back during the animation; Render clears it once rendering stops.
		/// </summary>
		private bool checkDisabled = false;
		/// <summary>
		/// True after a wheel zoom has moved transform_center to the cursor; Render moves it back
		/// to the image centre when rendering stops.
		/// </summary>
		private bool transformCenterSet = false;
		private double lastGoodSliderValue;
		/// <summary>
		/// Index of the selected image inside an open stack viewer, -1 for none; Render uses it to
		/// restore the selection when a stack viewer is reopened after the detail view.
		/// </summary>
		private int selectedItemStackViewer = -1;
		private bool copyrightRefreshed = true;
		/// <summary>
		/// Set by data changes; the next UpdateMapItemsList clears the whole selection first, since
		/// the items behind the selected GUIDs may have moved or gone.
		/// </summary>
		private bool clrSel = false;
		private bool firstMove = false;
		/// <summary>
		/// Render draws nothing while this is false; it becomes true on a reload of the page or
		/// when iniTimer fires.
		/// </summary>
		private bool canRender = false;
		/// <summary>
		/// Black band covering the part of the canvas beyond a pole; UpdateSky resizes it on each
		/// 2D render.
		/// </summary>
		private Rectangle skyArea = new Rectangle();
		/// <summary>
		/// Map item whose popup Render toggles once rendering stops, so that the popup opens only
		/// after any pan needed to make room for it has finished.
		/// </summary>
		private MapItem togglePopup = null;
		/// <summary>
		/// GUID that the photos list should scroll to when it arrives in a non-geo add event; it is
		/// cleared once matched.
		/// </summary>
		private string shownListItem = null;
		/// <summary>
		/// When the item with GUID showOnTop arrives or moves, it is put in front of nextGeoObj in
		/// the manager's order instead of being appended; both fields are cleared afterwards.
		/// </summary>
		public string showOnTop = null;
		public GeoObject nextGeoObj = null;
		/// <summary>
		/// Points just short of the poles; UpdateSky projects them to find where the sky band
		/// starts.
		/// </summary>
		GeoCoordinates NorthCoords = new GeoCoordinates(89.99, 0);
		GeoCoordinates SouthCoords = new GeoCoordinates(-89.99, 0);
		/// <summary>
		/// Remember the stack viewer that OpenSubView closed, so that ShowMainView and Render can
		/// reopen it with the same image selected.
		/// </summary>
		private string openedStackViewerGUID;
		private MapItem openedMapItem;
		private bool reopenStackViewer = false;

		/// <summary>
		/// Coordinates of the search pin, set by FinderBox_MoveTo; StartRendering reprojects them
		/// on each call to keep SearchPin in place.
		/// </summary>
		double pinLat = 0.0;
		double pinLon = 0.0;

		/// <summary>
		/// Full source tree as it was before this view was loaded; OnLoaded fills it and OnUnloaded
		/// puts its items back into NPUIGlobals.Sources.
		/// </summary>
		private ObservableCollection<Nokia.NokiaPhotos.Data.NPSourceItem> m_PrevSourceItems = new ObservableCollection<Nokia.NokiaPhotos.Data.NPSourceItem>();

		/// <summary>
		/// Ids returned by the two GetAllItems requests; event handlers compare args.m_Guid with
		/// them to tell geo results from non-geo results.
		/// </summary>
		private System.Guid m_GetItemsGeoGuid = System.Guid.Empty;
		private System.Guid m_GetItemsNoGeoGuid = System.Guid.Empty;
		/// <summary>
		/// Null means stale: UpdateObjectsListCount then fetches the count synchronously from the
		/// data layer before it builds the list header.
		/// </summary>
		private int? nonGeoItemsCount = null;
		/// <summary>
		/// Result counts of a keyword search for each request; once both are known and add up to
		/// zero, the user is told that nothing was found.
		/// </summary>
		private int? m_nSearchCountNonGeo = null;
		private int? m_nSearchCountGeo = null;

		/// <summary>
		/// OnIdle only keeps queuing render passes while this is true, so without a network the
		/// loop stops after one pass.
		/// </summary>
		private bool networkAvailable;
		/// <summary>
		/// List item that should take focus once the detail view closes; ShowSelectedItem consumes
		/// it.
		/// </summary>
		private UIElement focusAfterSubView = null;
		private bool scrollbarInitialised = false;
		private bool loadedBefore = false;

		private double _photosListSavedHeight = 180;
		private double _photosListSavedMinHeight;

		/// <summary>
		/// Guards m_IgnoreEvents, which the Instantly methods fill and the data-layer handlers
		/// drain, possibly on different threads.
		/// </summary>
		private object m_IgnoreEventsLock = new object();
		/// <summary>
		/// One IgnoreList per EEventType, created lazily by GetIgnoreEvents; _COUNT fixes the array
		/// length at three.
		/// </summary>
		private IgnoreList[] m_IgnoreEvents = new IgnoreList[(int)EEventType._COUNT];

		#endregion // Private members

		#region Public properties
		/// <summary>
		/// When true, ShowOpenInItemView returns false, so OpenCommand opens the detail view
		/// instead of a stack viewer.
		/// </summary>
		public bool MapImageViewerMenu;

		/// <summary>
		/// Loaded from PlacesFile on first use; GetPlaces gives an empty list when the file is
		/// missing or cannot be read, so this never returns null.
		/// </summary>
		private MapVisitedPlaces Places
		{
			get
			{
				if (m_Places == null)
				{
					m_Places = GetPlaces(PlacesFile);
				}
				return m_Places;
			}
		}

		/// <summary>
		/// The directory where the Map Tools information is stored
		/// </summary>
		private string PlacesDir
		{
			get
			{
				// Built once per instance: local application data plus two subfolders, created
				// when missing so that later writes of the places file find the directory.
				if (m_strPlacesDir == null)
				{
					// get application data directory
					m_strPlacesDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

					// create directories where necessary
					m_strPlacesDir = System.IO.Path.Combine(m_strPlacesDir, "Nokia");
					m_strPlacesDir = System.IO.Path.Combine(m_strPlacesDir, "NokiaPhotos");

					if (!Directory.Exists(m_strPlacesDir))
					{
						Directory.CreateDirectory(m_strPlacesDir);
					}
				}
				return m_strPlacesDir;
			}
		}

		/// <summary>
		/// The file path to store the Map Tools information in
		/// </summary>
		private string PlacesFile
		{
			get
			{
				if (m_strPlacesFile == null)
				{
					// Cached full path of the places XML; SavePlaces writes its backup next to it
					// with ".bak" appended.
					m_strPlacesFile = System.IO.Path.Combine(PlacesDir, "MapVisitedPlaces.xml");
				}
				return m_strPlacesFile;
			}
		}

		/// <summary>
		/// Hands out the saved source items, so other code can see the full tree while this view
		/// shows only PC items.
		/// </summary>
		ObservableCollection<NPSourceItem> INPView.SourceItems
		{
			get { return m_PrevSourceItems; }
		}
		#endregion // Public properties

		#region InitFunctions

		/// <summary>
		/// System.Timers raises Elapsed on a pool thread, so only the flag is set here and the
		/// rendering start is posted to the UI dispatcher.
		/// </summary>
		private void iniTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// if init isn't finished by now - then render!
			canRender = true;
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new NoParamDelegate(() =>
			{
				try
				{
					// The post may run before Init's Normal-priority post has set _initDone;
					// rendering then starts later, from OnLoaded or another StartRendering.
					if (_initDone == true && mapInitialised == true)
					{
						StartRendering();
					}
				}
				catch (Exception ex)
				{
					NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
				}
			}));

		}

		/// <summary>
		/// Event handler, invoked when view is shown
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			NPUIGlobals.CurrentView = this;

			NPUIGlobals.MainWindow.OnCheckBoxChecked(null, null);

			// True when the page was loaded before or when the stored active view is not the map,
			// that is, when the user switched to the map rather than the application starting in
			// it.
			loadedBefore = loadedBefore || NPUIGlobals.WindowSettings.ActiveView != ENPViewType.MapView;
			if (loadedBefore)
			{
				NPSourceItem item = NPUIGlobals.Sources.SelectedItem;
			}

			if (loadedBefore)
			{
				NPUIGlobals.MainWindow.ShowSourceTree();
			}
			else
			{
				NPUIGlobals.LayoutController.ShowHideSourceTree(true);
			}
			loadedBefore = true;

			// always show SourceTree, this is not 100% true if I/F has been in cell view
			NPUIGlobals.MainWindow.ShowSourceTree();

			//Preserve the tree that was set before this view
			m_PrevSourceItems.Clear();

			// restore sources tree state and select correct item in it (AFTER connecting ContentChanged handler)
			NPUIGlobals.MainWindow.AdjustingSourceTree = true;

			//Keep track of the source tree for unloading it in a few lines
			NPSourceItem oldTreeItem = NPUIGlobals.Sources.SelectedItem;

			// Any source type that is not a PC folder, album or item sets this, and the PC source
			// root is then selected, because the map filters only PC content.
			bool IgnoreSetCellView = false;

			//In cases of no PC item, skip  this part so we don't add stuff to srctree
			switch (NPUIGlobals.Sources.SelectedItem.Type)
			{
				case ENPSourceItemType.PCItem:
				case ENPSourceItemType.PCParentAlbum:
				case ENPSourceItemType.PCAlbum:
				case ENPSourceItemType.PCAlbumFavourites:
				case ENPSourceItemType.PCAlbumLatestImages:
				case ENPSourceItemType.PCParentFolder:
				case ENPSourceItemType.PCFolder:
				case ENPSourceItemType.PCFolderEmpty:
					IgnoreSetCellView = false;
					break;
				case ENPSourceItemType.LifeblogMobile:
				case ENPSourceItemType.WebFeed:
				case ENPSourceItemType.MCToPhone:
				case ENPSourceItemType.PCSyncAlbum:
				case ENPSourceItemType.MCAlbumFavourites:
				case ENPSourceItemType.MCAlbumCaptured:
				case ENPSourceItemType.MDSMobile:
                case ENPSourceItemType.MCUserPredefinedAlbum:
				case ENPSourceItemType.OVIMainItem:
				case ENPSourceItemType.OVIItem:
                case ENPSourceItemType.FileTransfer:
				default:
					IgnoreSetCellView = true;
					break;

			}

			//Copy everything to the saved source list and keep only the PC items in the real source tree
			for (int i = 0; i < NPUIGlobals.Sources.Items.Count; i++)
			{
				// Every item is copied to m_PrevSourceItems, but only PCItem entries stay in the
				// live tree; the i-- keeps the index on the element that RemoveAt shifted down.
				// For [PC, B, C], B is removed at i = 1 and i = 1 then checks C.
				var item = NPUIGlobals.Sources.Items[i];
				m_PrevSourceItems.Add(item);
				if (ENPSourceItemType.PCItem != item.Type)
				{
					NPUIGlobals.Sources.Items.RemoveAt(i);
					i--; // don't interate this item again! Items are removed at collection counting from 0
				}
			}

			//Reselect the previously selected source item without activating it
			if (oldTreeItem.Location != NPUIGlobals.Sources.SelectedItem.Location)
			{
				// The old item is reselected without activating it, so no reload of data is
				// started by the tree change.
				oldTreeItem.SelectSourceItem(false);
			}

			// The flag is raised around the edits above so that source tree handlers can tell
			// these changes from user selections.
			NPUIGlobals.MainWindow.AdjustingSourceTree = false;
			if (IgnoreSetCellView)
			{
				NPUIGlobals.Sources.PCSource.SelectSourceItem(false);
			}

			// one time initialisation
			if (!_initDone)
			{
				// Done once: options changes redraw the POI layers, and the 2 s one-shot iniTimer
				// lets the first render start even if start-up is slow.
				NPUIGlobals.OptionsController.OptionChanged += OptionsController_OptionChanged;
				iniTimer.Elapsed += iniTimer_Elapsed;
				iniTimer.AutoReset = false;
				iniTimer.Interval = 2000;
				iniTimer.Enabled = true;
				Init();
			}
			else
			{
				// On later loads the map already exists, so drawing is allowed at once.
				canRender = true;
			}


			// An open detail view keeps the zoom slider; otherwise the map registers itself.
			NPUIGlobals.MainWindow.EnableButtons();

			// register client for zoom slider events; an open detail view keeps the slider
			NPUIGlobals.ZoomSliderController.Activate((GetActiveSubView() as Page) ?? this);

			// update sel state (is not automatically updated as it is done in other views at as different point of time)
			NPUIGlobals.SelectionChanged();

			// On the first load _initDone is still false here because Init finishes in dispatcher
			// posts; iniTimer and later StartRendering calls start drawing then.
			if (_initDone)
			{
				StartRendering();
			}

			// Plain source selections refresh through the filter; any other filter, such as a
			// keyword search, makes the data layer run the current query again.
			switch (NPDataLayerController.CurrentFilterType)
			{
				case NPDataLayerController.EFilterType.None:
				case NPDataLayerController.EFilterType.Album:
				case NPDataLayerController.EFilterType.Folder:
					{
						// refresh DataLayer filter settings
						NPUIGlobals.MainWindow.UpdateDataLayerFilter();
					}
					break;

				default:
					{
						// refresh grid according to current Source selection
						// (select defaults to OTB filter or keyword the user selected)
						NPDataLayerController.Refresh();

					}
					break;
			}


			NPUIGlobals.MainWindow.UpdateTagsAndSearch(NPUIGlobals.Sources.SelectedItem);
			NPUIGlobals.LayoutController.RestoreSourcesTreeWidth();

			// Clearing FocusVisualStyle stops a focus rectangle around the whole page; the page
			// takes focus so that arrow keys pan the map.
			FocusVisualStyle = null;
			Focusable = true;
			Focus();

			// Posted at Normal priority so that the item is shown after the load work above and
			// the data requests it sets off.
			if (NPUIGlobals.MainWindow.ItemToSelect != null)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(() =>
				{
					try
					{
						ShowItemOnMapCommand(NPUIGlobals.MainWindow.ItemToSelect);
					}
					catch (Exception ex)
					{
						NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
					}
				}));
			}

			// When the tree has no content yet, the layout controller shows the contents of the
			// last source.
			if (NPDataLayerController.HasPopulatedTreeView == false)
			{
				NPUIGlobals.LayoutController.ShowLastSourceContents();
			}
		}
		#endregion

		#region Initialisation functions (one time initialisation)

		/// <summary>
		/// The handlers return at once unless the map is the current view, so subscribing in the
		/// constructor is enough and other views are not affected.
		/// </summary>
		public PageMap()
		{
			NPUIGlobals.DataLayer.OnNewItems += DataLayer_OnNewItems;
			NPUIGlobals.DataLayer.OnUpdatedItems += DataLayer_OnUpdatedItems;
			NPUIGlobals.DataLayer.OnDeletedItems += DataLayer_OnDeletedItems;
			NPUIGlobals.DataLayer.OnInfo += DataLayer_OnInfo;
			NPThumbnailController.ThumbnailUpdatedEvent += NPThumbnailController_ThumbnailUpdatedEvent;

			// Registers the instance globally, and makes it the current view at once when the
			// stored settings say the map is active.
			NPUIGlobals.PageMap = this;
			if (ENPViewType.MapView == NPUIGlobals.WindowSettings.ActiveView)
			{
				NPUIGlobals.CurrentView = this;
			}
		}

		/// <summary>
		/// Initialise()
		/// </summary>
		public void Init()
		{
			if (!_initDone)
			{

				// Runs on the first load instead of in the constructor, so the XAML tree exists
				// only once the map view is first shown.
				InitializeComponent();

				if (NPUIGlobals.WindowSettings.MapEnhancedFeatures)
				{
					modebox.Visibility = Visibility.Visible;
				}
				// The wait image stays until the first Render with a bitmap, which swaps it for
				// the map canvases.
				waitimage.Visibility = Visibility.Visible;
				ImageCanvas.Visibility = Visibility.Hidden;
				extras_canvas.Visibility = Visibility.Hidden;
				errorimage.Visibility = Visibility.Collapsed;



				// The closures share this local; Send runs before Normal priority, so the wiring
				// post sees whether map creation failed and stops early.
				bool mapFailed = false;
				Dispatcher.BeginInvoke(DispatcherPriority.Send, new NoParamDelegate(() =>
				{
					try
					{

						using (new NPPerformanceTimer("InitializeMapObjects"))
						{
							// The assignment also sets mapInitialised; on failure the error image
							// replaces every map surface.
							if (!(mapInitialised = InitializeMapObjects()))
							{
								errorimage.Visibility = Visibility.Visible;
								ImageCanvas.Visibility = Visibility.Collapsed;
								extras_canvas.Visibility = Visibility.Collapsed;
								waitimage.Visibility = Visibility.Collapsed;
								mapFailed = true;
							}
							else
							{
								errorimage.Visibility = Visibility.Collapsed;

							}
						}
					}
					catch (Exception ex)
					{
						NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
					}
				}));
				// Render priority is lower than Normal, so this runs after the event wiring below;
				// it places the search dialog at the page's left edge and 30 px below the
				// navigator.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new NoParamDelegate(() =>
				{
					try
					{

						if (mapInitialised)
						{
							FinderBox.Init(map, mapModel, Places);
							FinderBox.WindowStartupLocation = WindowStartupLocation.Manual;
							FinderBox.Left = this.PointToScreen(new Point(0, 0)).X;
							FinderBox.Top = Nav.PointToScreen(new Point(0, Nav.ActualHeight)).Y + 30;
						}
					}
					catch (Exception ex)
					{
						NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
					}
				}));


				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoParamDelegate(() =>
				{
					try
					{

						// After a failed map set-up no handlers are hooked and _initDone stays
						// false.
						if (mapFailed)
						{
							return;
						}
						NPUIGlobals.MainWindow.SourcesTree.SelectedItemChanged += SourceTree_SelectedItemChanged;
						PhotosListExpander.Checked += PhotosListExpander_Checked;
						PhotosListExpander.Unchecked += PhotosListExpander_Checked;

						PhotosList.SelectionChanged += PhotosList_SelectionChanged;

						PhotosList.ListBox.PreviewKeyDown += ListBox_PreviewKeyDown;

						// setup content menu for map
						NPMapViewContextMenu cmView = new NPMapViewContextMenu();
						MapImage.ContextMenu = cmView.ContextMenu;
						MapImage.ContextMenu.Name = "MapViewContextMenu";
						MapImage.ContextMenuOpening += MapImage_ContextMenuOpening;

						// also implement context menu for the thumbnail listbox
						PhotosList.ContextMenu = cmView.ContextMenu;
						// The list shares the map's context menu object;
						// MapImage_ContextMenuOpening disables "SaveLocationMenu" when it opens
						// from the list.
						PhotosList.ContextMenu.Name = "MapViewContextMenu";
						PhotosList.ContextMenuOpening += MapImage_ContextMenuOpening;

						PhotosList.MouseDoubleClick += PhotosList_MouseDoubleClick;
						this.PreviewKeyDown += PageMap_PreviewKeyDown;

						// setup double click handler of map
						ImageCanvas.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(Image_MouseDoubleClick));

						// Zoom slider
						NPUIGlobals.ZoomSliderController.RegisterClient(this,
							0,
							Nav.ScaleMax, 10, 1, 1,
							Nav.ScaleMax - Nav.ScaleSlider.Value,
							ZoomSliderHandler);

						// register client for zoom slider events
						NPUIGlobals.ZoomSliderController.Activate(this);

						// The slider starts at ScaleMax minus the navigator's slider value,
						// mirroring the two sliders as ZoomSliderHandler and Nav_ScaleChanged do.
						DragInit();

						PhotosList.DataContext = objectList;


						// Translucent rubber-band rectangle, hidden until Alt plus a left press
						// starts a band selection.
						selRect.Fill = Brushes.LightSlateGray;
						selRect.Opacity = 0.5;
						selRect.Width = 1;
						selRect.Height = 1;
						selRect.Stroke = Brushes.DarkGray;
						selRect.StrokeThickness = 1;
						selRect.Visibility = Visibility.Hidden;
						if (!ImageCanvas.Children.Contains(selRect))
						{
							ImageCanvas.Children.Add(selRect);
						}

						// Set only here: the map must be up and every handler wired before
						// OnLoaded starts rendering on its own.
						this._initDone = mapInitialised;
						// Polling starts only now because its handler uses map and mapModel.
						pollTimer.Interval = 50;
						pollTimer.Elapsed += pollTimer_Elapsed;
						pollTimer.Enabled = true;
					}
					catch (Exception ex)
					{
						NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
					}
				}));
				// Added before the Send post runs, so the sky band lies beneath all map items
				// created later.
				skyArea.Fill = new SolidColorBrush(System.Windows.Media.Colors.Black);
				if (!ImageCanvas.Children.Contains(skyArea))
				{
					ImageCanvas.Children.Add(skyArea);
				}

				if (!NPUIGlobals.WindowSettings.MapDontShowHowToUseMap)
				{
					// Loaded priority runs after the posts above, so the help dialog opens over a
					// page that is already laid out; its checkbox value is stored back into the
					// settings.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new NoParamDelegate(() =>
					{
						try
						{
							NPHowToUseMapDialog dlg = new NPHowToUseMapDialog(NPUIGlobals.WindowSettings.MapDontShowHowToUseMap);
							dlg.ShowDialog();
							NPUIGlobals.WindowSettings.MapDontShowHowToUseMap = dlg.DontShowAgain;
						}
						catch (Exception ex)
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
						}
					}));

				}

			}
		}

		/// <summary>
		/// Creates the map objects and moves the map to the last known or the home location
		/// </summary>
		/// <returns>true if the map could be initialised</returns>
		public bool InitializeMapObjects()
		{
			// Any failure, including the explicit throws after a failed native init, ends in the
			// catch and gives false, which makes Init show the error image.
			try
			{
				FinderBox = new Nokia.NokiaPhotos.Dialogs.MapFinderDialog();
				// Resizes, navigator actions and search dialog actions are hooked before the map
				// exists; each handler checks for a null map or runs only after success.
				ImageCanvas.SizeChanged += PageMap_SizeChanged;
				Nav.ScaleChanged += Nav_ScaleChanged;
				Nav.MoveTo += Nav_MoveTo;
				Nav.DirectionChanged += Nav_DirectionChanged;
				Nav.FinderClick += Nav_FinderClick;
				FinderBox.MapFinderControl.MoveTo += FinderBox_MoveTo;
				FinderBox.MapFinderControl.SaveLocation += MapFinderControl_SaveLocation;
				FinderBox.IsVisibleChanged += FinderBox_IsVisibleChanged;

				// copy the map data files when they are missing or older than the installed ones
				string installedCdtFile = NPUtilities.GetInstallDirectory().LocalPath + "/MapData/empty.cdt";
				string installedResourceFile = NPUtilities.GetInstallDirectory().LocalPath + "/MapData/resource.db";
				string cdtFile = NPUIGlobals.MapDataPath + "/empty.cdt";
				string resourceFile = NPUIGlobals.MapDataPath + "/resource.db";

				// The copies are refreshed when either file is missing or an installed file is
				// newer. For example, an installed file dated later than the user copy makes
				// CompareTo give 1, so both files are copied again.
				bool upToDate = File.Exists(cdtFile) && File.Exists(resourceFile)
					&& File.GetLastWriteTime(installedCdtFile).CompareTo(File.GetLastWriteTime(cdtFile)) <= 0
					&& File.GetLastWriteTime(installedResourceFile).CompareTo(File.GetLastWriteTime(resourceFile)) <= 0;
				if (!upToDate)
				{
					File.Copy(installedCdtFile, cdtFile, true);
					File.Copy(installedResourceFile, resourceFile, true);
				}

				using (new NPPerformanceTimer("InitializeMapObjects:MapModel-Init"))
				{
					mapModel = new MapWrapper.MapModel();
					// Default of 32 MiB (33,554,432 bytes); a registry value replaces it, and if
					// the value is not an int the cast throws inside the try and the default
					// stays.
					int cacheSize = 32 * 1024 * 1024;
					try
					{
						RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Nokia\\NokiaPhotos");
						if (key != null)
						{
							object value = key.GetValue("MapCacheSize");
							if (value != null)
							{
								cacheSize = (int)value;
							}
						}
					}
					catch (Exception)
					{
					}

					// An empty message is enough here, since the outer catch turns any exception
					// into a false return.
					if (mapModel.init(cdtFile, NPUIGlobals.MapDataPath, cacheSize, "nokia_photos") != ErrorCode.none)
					{
						throw new Exception("");
					}
				}

				using (new NPPerformanceTimer("InitializeMapObjects:Map-Init"))
				{
					map = new MapWrapper.Map();
					if (map.init(mapModel, new MapOptions(NPUIGlobals.MapDataPath, resourceFile, MapOptions.MapType.eSingleView)) != ErrorCode.none)
					{
						throw new Exception("");
					}
				}

				using (new NPPerformanceTimer("InitializeMapObjects:Other-Init"))
				{
					// Availability is read once here and then kept current by the change event,
					// which OnIdle relies on.
					networkAvailable = NetworkInterface.GetIsNetworkAvailable();
					NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

					map.color_scheme = new MapColorScheme(MapColorScheme.Name.eDay);
					map.display_sun_clock(false);
					// The buffer takes the canvas's current pixel size; PageMap_SizeChanged
					// creates it again when the canvas changes.
					map.create_render_buffer((uint)ImageCanvas.ActualWidth, (uint)ImageCanvas.ActualHeight);
					map.set_orientation(0, MapWrapper.Map.Movement.eAnimated);
					// The overview map takes the bottom-right tenth of the canvas. On an 800 x 600
					// canvas it starts at (720, 540) and is 80 x 60 px.
					map.overview_rect = new PixelRect((int)ImageCanvas.ActualWidth * 9 / 10, (int)ImageCanvas.ActualHeight * 9 / 10,
						(uint)ImageCanvas.ActualWidth / 10, (uint)ImageCanvas.ActualHeight / 10);

					finder = new MapWrapper.Finder(mapModel);
					listener = new MapWrapper.FinderListener();

					double lat = NPUIGlobals.WindowSettings.MapLatitude;
					double lon = NPUIGlobals.WindowSettings.MapLongitude;
					uint scale = NPUIGlobals.WindowSettings.MapScale;

					// A stored latitude outside -90..90 or longitude outside -180..180 counts as
					// having no saved position.
					if (lat > 90 || lat < -90 || lon > 180 || lon < -180)
					{
						// no stored location: try to show the country set in the windows region settings
						bool found = false;
						// Geocoding the home country needs the network; offline the fixed fallback
						// below is used.
						if (networkAvailable)
						{
							MapWrapper.LocationInfo country = new MapWrapper.LocationInfo();
							RegionInfo region = RegionInfo.CurrentRegion;
							RegistryKey geoKey = Registry.CurrentUser.OpenSubKey(WIN_GEOLOCATION, true);
							if (geoKey != null)
							{
								try
								{
									// Maps the Windows geo id to a region by checking every
									// specific culture; cultures without a region throw and are
									// skipped, and any failure keeps the current-culture region.
									int nation = Convert.ToInt32((string)geoKey.GetValue("Nation"));
									foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
									{
										try
										{
											RegionInfo cultureRegion = new RegionInfo(culture.LCID);
											if (cultureRegion.GeoId == nation)
											{
												region = cultureRegion;
												break;
											}
										}
										catch (Exception)
										{
										}
									}
								}
								catch (Exception)
								{
								}
							}

							country.set(MapWrapper.LocationInfo.Field.eCountryCode, region.ThreeLetterISORegionName);
							// The coordinates passed here are a reference point for the search;
							// the listener collects the results.
							if (finder.begin_geocoding(country, new GeoCoordinates(60.1, 24), listener) == ErrorCode.none)
							{
								Stopwatch timeout = new Stopwatch();
								timeout.Start();
								// Blocks the UI thread, polling every 50 ms, until the listener is
								// done or 30 s have passed.
								while (listener.done() == false)
								{
									finder.poll_geocoding();
									Thread.Sleep(50);
									if (timeout.ElapsedMilliseconds > 30000)
									{
										break;
									}
								}
								timeout.Stop();

								MapWrapper.LocationInfo[] locations = listener.location;
								GeoCoordinates[] coordinates = listener.coordinates;
								// The first coordinate found is shown at scale 100000.
								if (locations != null && coordinates != null && locations.Length == coordinates.Length)
								{
									lat = coordinates[0].latitude;
									lon = coordinates[0].longitude;
									scale = 100000;
									found = true;
								}
							}
						}

						// Without a geocoding result the map opens at a fixed location at scale
						// 1000000.
						if (!found)
						{
							lat = 53.54942321777344;
							lon = 9.962217807769775;
							scale = 1000000;
						}
					}

					// Makes CheckObjectCounts skip its first jump to an item once, so this start
					// position is not overridden at once.
					firstMove = true;
					map.move_to(new GeoCoordinates(lat, lon), MapWrapper.Map.Movement.eAnimated, scale, MapWrapper.Map.IGNORE_ORIENTATION);
					// Keeps the navigator and the saved fields in line with the move just started,
					// so the values hold even before the first render.
					Nav.Scale = scale;
					currLat = lat;
					currLon = lon;
					currScale = scale;
				}

				// POI layers follow the options only when enhanced features are on;
				// OptionsController_OptionChanged also starts rendering.
				if (NPUIGlobals.WindowSettings.MapEnhancedFeatures)
				{
					OptionsController_OptionChanged();
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// May be raised on another thread; it only refreshes the flag that OnIdle reads.
		/// </summary>
		private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			networkAvailable = NetworkInterface.GetIsNetworkAvailable();
		}

		void pollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Background priority keeps the polling below input and layout work.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(() =>
			{
				try
				{
					// Check if there is any pending data
					if (map != null && mapModel != null && map.type != MapOptions.MapType.eSingleView && map.need_map_data())
					{
						// Single-view maps are polled in Render instead, so this only serves
						// overlay and satellite maps.
						mapModel.poll_map_data();
					}
					// In case of two of more consecutive holds, this will keep the map updated until image is rendered on screen
					if (renderingOn == false && map != null && map.is_invalidated() == true)
					{
						StartRendering();
					}
				}
				catch (Exception ex)
				{
					NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
				}
			}));
		}

		private void OptionsController_OptionChanged()
		{
			if (map != null)
			{
				// Each option switches one or more POI categories; for example the parking option
				// drives three parking categories.
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryAttractions, PlaceCategories.TouristAttrcation);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryAmusementParks, PlaceCategories.AmusementPark);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryAirport, PlaceCategories.Airport);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryAtTheWater, PlaceCategories.Beach);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryBarsAndPubs, PlaceCategories.BarsCafes);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryBarsAndPubs, PlaceCategories.BarDisco);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryBusinesses, PlaceCategories.Company);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCamping, PlaceCategories.Camping);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCarDealer, PlaceCategories.CarDealer);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCarRental, PlaceCategories.RentACarFacility);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCarRepair, PlaceCategories.Carrepair);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCashDispenser, PlaceCategories.CashDispenser);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCasino, PlaceCategories.Casino);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryCinema, PlaceCategories.Cinema);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryEducation, PlaceCategories.Education);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryEducation, PlaceCategories.University);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryFairs, PlaceCategories.ExhibitionCentre);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryFerries, PlaceCategories.FerryTerminal);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryGolfCourse, PlaceCategories.GolfCourse);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryGovernment, PlaceCategories.GovernmentOffice);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryHospital, PlaceCategories.Hospital);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryHotel, PlaceCategories.Hotel);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryLibrary, PlaceCategories.Library);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryMalls, PlaceCategories.ShoppingCentre);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryMuseum, PlaceCategories.Museum);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryParking, PlaceCategories.Parking);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryParking, PlaceCategories.ParkingArea);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryParking, PlaceCategories.ParkingGarage);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryPetrolStation, PlaceCategories.PetrolStation);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryPolice, PlaceCategories.Police);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryPostOffice, PlaceCategories.PostOffice);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryPublicTransport, PlaceCategories.UndergroundStation);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryPublicTransport, PlaceCategories.MetroAccess);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryRailwayStation, PlaceCategories.RailwayStation);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryRecreation, PlaceCategories.ParkRecreation);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryReligion, PlaceCategories.PlaceOfWorship);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryRestArea, PlaceCategories.RestArea);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryRestaurant, PlaceCategories.Restaurant);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryShop, PlaceCategories.Shop);
				map.display_pois(NPUIGlobals.OptionsController.MapCategorySports, PlaceCategories.SportOutdoor);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryStadium, PlaceCategories.Stadium);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryTheatre, PlaceCategories.Theatre);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryTheatre, PlaceCategories.CulturalCentre);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryTheatre, PlaceCategories.Opera);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryTouristInfo, PlaceCategories.TouristInformationCentre);
				map.display_pois(NPUIGlobals.OptionsController.MapCategoryZoo, PlaceCategories.Zoo);

				StartRendering();
			}
		}

		void View_3D()
		{
			if ((map != null))
			{
				// Changes perspective with animation; the animation frames come from the render
				// loop.
				map.set_perspective(MapWrapper.Map.PERSPECTIVE_3D_DEFAULT, MapWrapper.Map.Movement.eAnimated);
				StartRendering();
			}
		}
		void View_2D()
		{
			if ((map != null))
			{
				map.set_perspective(0, MapWrapper.Map.Movement.eAnimated);
				StartRendering();
			}
		}

		/// <summary>
		/// PhotosListDoubleCLick handler
		/// </summary>
		private void PhotosList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Opens the detail view only when the double click hit the selected item's container,
			// so clicks on empty list area or scrollbars do nothing.
			if (PhotosList.PhotosList.SelectedIndex >= 0)
			{
				ListBoxItem item = PhotosList.PhotosList.ItemContainerGenerator.ContainerFromItem(PhotosList.PhotosList.SelectedItem) as ListBoxItem;
				if (item != null && item.InputHitTest(e.GetPosition(item)) != null)
				{
					CloseMapItemPopups(null);
					OpenSubView(ENPViewType.DetailedView);
					// Stored after OpenSubView, which resets the field, so the item gets focus
					// back when the detail view closes.
					focusAfterSubView = item;

				}
			}
		}

		private void PageMap_PreviewKeyDown(object sender, KeyEventArgs e)
		{


			ListBoxItem item = null;
			if (PhotosList.PhotosList.SelectedIndex >= 0)
			{
				item = PhotosList.PhotosList.ItemContainerGenerator.ContainerFromItem(PhotosList.PhotosList.SelectedItem) as ListBoxItem;
			}


			// Arrow keys pan the map only when the page itself has focus, no popup is open, the
			// detail view is not shown and neither Ctrl nor Shift is held.
			if (IsPopupOpen() || (PhotosList.PhotosList.IsFocused ||
				(item != null && item.IsFocused) || CurrentSubView == ENPViewType.DetailedView || !IsFocused ||
				(Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0))
			{
				return;
			}


			if (e.Key == Key.Down)
			{
				// Each key press pans 2 px in the arrow's direction and starts a redraw.
				map.pan(new PixelCoordinates(0, 2));
				StartRendering();
				e.Handled = true;
			}
			if (e.Key == Key.Up)
			{
				map.pan(new PixelCoordinates(0, -2));
				StartRendering();
				e.Handled = true;
			}
			if (e.Key == Key.Left)
			{

				map.pan(new PixelCoordinates(-2, 0));
				StartRendering();
				e.Handled = true;
			}
			if (e.Key == Key.Right)
			{

				map.pan(new PixelCoordinates(2, 0));
				StartRendering();
				e.Handled = true;
			}
		}
		private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.A)
			{
				// Only sets a flag; PhotosList_SelectionChanged then treats the next selection
				// change as select-all.
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					selectall = true;
				}

			}
		}

		/// <summary>
		/// The inverse of the mirror in Nav_ScaleChanged: the main slider moves the map's scale slider.
		/// </summary>
		private void ZoomSliderHandler(object sender, ZoomSliderEventArgs e)
		{
			// For example, with ScaleMax 20 and e.Current 5 the map's slider moves to 15.
			Nav.ScaleSlider.Value = Nav.ScaleMax - e.Current;
		}

		public void RemoveStackData(string GUID, List<string> toRemove)
		{
		}

		public List<string> GetStackGUIDS(string GUID)
		{
			return itemsManager.GetStackGUIDs(GUID);
		}

		/// <summary>
		/// Creates a single-item marker; during deferred rendering it is parked at -10000000 so
		/// that it stays invisible until UpdateMapItemsList positions it.
		/// </summary>
		public void CreateMapItem(string GUID, double lon, double lat, System.Windows.Media.Imaging.BitmapSource thumb)
		{
			MapItem mi = new MapItem(GUID, 1, lon, lat, thumb);

			ImageCanvas.Children.Add(mi);
			if (renderingOn && doNotRender)
			{
				Canvas.SetLeft(mi, -10000000);
				Canvas.SetTop(mi, -10000000);
			}
			else
			{
				UpdateMapItemPosition(mi);
			}
		}
		/// <summary>
		/// Unlike the void overload it does not position the item; callers call
		/// UpdateMapItemPosition themselves.
		/// </summary>
		public MapItem CreateMapItem(string GUID, int itemsCount, double lon, double lat, System.Windows.Media.Imaging.BitmapSource thumb)
		{
			MapItem mi = new MapItem(GUID, itemsCount, lon, lat, thumb);
			ImageCanvas.Children.Add(mi);
			if (renderingOn && doNotRender)
			{
				Canvas.SetLeft(mi, -10000000);
				Canvas.SetTop(mi, -10000000);
			}
			return mi;
		}
		public void UpdateMapItemPosition(MapItem item)
		{
			// The item's top-left corner is placed at the projected pixel of its coordinates, and
			// the item is told that position.
			PixelCoordinates pc = map.to_pixel(new GeoCoordinates(item.lat, item.lon));
			Canvas.SetLeft(item, pc.x);
			Canvas.SetTop(item, pc.y);
			item.SetItemPos(pc.x, pc.y);
		}
		public void RemoveAllMapItems()
		{
			// remove all map items
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				// Index loop with i-- because RemoveAt shifts later children down; each map item
				// is disposed before removal.
				if (ImageCanvas.Children[i] is MapItem)
				{
					(ImageCanvas.Children[i] as MapItem).Dispose();
					ImageCanvas.Children.RemoveAt(i);
					i--;
				}
			}
			ClearSelection();
		}
		/// <summary>
		/// Compares only each marker's own GUID; FindMapItemStack also searches stack members.
		/// </summary>
		public MapItem FindMapItem(string GUID)
		{
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = (MapItem)ImageCanvas.Children[i];
					if (mi.GUID == GUID)
						return mi;
				}
			}
			return null;
		}
		public MapItem FindMapItemStack(string GUID)
		{
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = (MapItem)ImageCanvas.Children[i];
					// A GUID inside a stack resolves to the marker that represents the stack.
					if (mi.GUID == GUID)
						return mi;
					else if (GetStackGUIDS(mi.GUID).Contains(GUID))
						return mi;
				}
			}
			return null;
		}
		/// <summary>
		/// Updates the first marker with this GUID and stops.
		/// </summary>
		public void UpdateMapItemsCount(string GUID, int itemsCount)
		{
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = (MapItem)ImageCanvas.Children[i];
					if (mi.GUID == GUID)
					{
						mi.Count = itemsCount;
						return;
					}
				}
			}
		}
		public void AddToStack(string parentGUID, MItem item)
		{
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = (MapItem)ImageCanvas.Children[i];
					if (mi.GUID == parentGUID)
					{
						mi.AddItem(item);
						return;
					}
				}
			}
		}

		private void UpdateMapItemsPositions()
		{
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					UpdateMapItemPosition(c as MapItem);
					// Reapplies the selected look after a move, using selectedItems or
					// allSelected.
					SelectMapItem(c as MapItem);
				}
			}
		}
		public void CloseMapItemPopups(MapItem notMe)
		{
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					// A null argument closes every popup.
					if (notMe == null || notMe != (c as MapItem))
					{
						(c as MapItem).ClosePopup();
					}
				}
			}
		}

		public bool CloseMapItemPopup()
		{
			// Only the first open popup is recorded and closed; the true result tells OpenSubView
			// to reopen it when the detail view closes.
			openedStackViewerGUID = null;
			selectedItemStackViewer = -1;
			openedMapItem = null;
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem && (c as MapItem).MapImageBalloon.IsPopupOpen)
				{
					openedStackViewerGUID = (c as MapItem).GUID;
					openedMapItem = (c as MapItem);
					selectedItemStackViewer = (c as MapItem).StackViewer.imageBox.SelectedIndex;
					(c as MapItem).ClosePopup();
					return true;
				}
			}
			return false;
		}

		private void SelectMapItems(Rectangle srect)
		{
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					MapItem mi = (c as MapItem);
					// Uses canvas positions and actual sizes; each marker is selected exactly when
					// its rectangle meets the band, so shrinking the band deselects again.
					Rect miRect = new Rect(Canvas.GetLeft(mi), Canvas.GetTop(mi), mi.ActualWidth, mi.ActualHeight);
					Rect sRect = new Rect(Canvas.GetLeft(srect), Canvas.GetTop(srect), srect.ActualWidth, srect.ActualHeight);
					mi.IsSelected = miRect.IntersectsWith(sRect);
					UpdateItemSelection(mi);
				}
			}
			NPUIGlobals.SelectionChanged();
		}

		private bool IsPopupOpen()
		{
			foreach (HwndSource hwndSource in PresentationSource.CurrentSources.OfType<HwndSource>())
			{
				// Any presentation source whose root is neither the main window nor an
				// NPDialogBase counts as an open popup.
				if (!((hwndSource.RootVisual is MainWindow) || hwndSource.RootVisual is NPDialogBase))
				{
					return true;
				}
			}
			return false;
		}

		public bool PopupHitTest(MouseEventArgs args)
		{
			foreach (HwndSource hwndSource in PresentationSource.CurrentSources.OfType<HwndSource>())
			{
				RECTANGLE hwndRect = new RECTANGLE();
				if (!((hwndSource.RootVisual is MainWindow) || hwndSource.RootVisual is NPDialogBase))
				{
					// Floating tag windows are skipped while hidden, and their extent is computed
					// from the window's WPF Width and Height from its screen position.
					if (hwndSource.RootVisual is Nokia.NokiaPhotos.Windows.FloatingTagWindow)
					{
						if (!(hwndSource.RootVisual as Nokia.NokiaPhotos.Windows.FloatingTagWindow).IsVisible)
							continue;
						GetWindowRect(hwndSource.Handle, out hwndRect);
						hwndRect.Bottom = hwndRect.Y + (int)(hwndSource.RootVisual as Nokia.NokiaPhotos.Windows.FloatingTagWindow).Height;
						hwndRect.Right = hwndRect.X + (int)(hwndSource.RootVisual as Nokia.NokiaPhotos.Windows.FloatingTagWindow).Width;
					}
					else
					{
						GetWindowRect(hwndSource.Handle, out hwndRect);
					}
					// The mouse position is converted to screen coordinates so that it can be
					// compared with the screen rectangle of each window.
					Point screenp = this.PointToScreen(args.GetPosition(this));
					if (screenp.X >= hwndRect.X && screenp.X <= hwndRect.Right && screenp.Y >= hwndRect.Y && screenp.Y <= hwndRect.Bottom)
					{
						return true;
					}
				}
			}
			return false;
		}
		public void CloseAllPopups()
		{
			CloseMapItemPopups(null);
		}
		private void UpdateMapItemsList()
		{
			// Reconciles the canvas with the objects currently visible: markers whose GUID is
			// still in visibles are updated and struck off, the rest are disposed, and each
			// visible object left over gets a new marker.
			List<GeoObject> visibles = itemsManager.GetVisibleGeoObjs();

			bool foundSel = false;
			// foundSel is true when a selection was actually cleared; selection is then not
			// reapplied below and listeners are told once at the end.
			if (clrSel)
				foundSel = SimpleClearSelection();

			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = ImageCanvas.Children[i] as MapItem;
					bool found = true;
					foreach (GeoObject gen in visibles)
					{
						if (mi.GUID.Equals(gen.GUID))
						{
							found = false;
							UpdateMapItemPosition(mi);
							if (!foundSel)
							{
								SelectMapItem(mi);
							}
							// Markers with an open popup keep their visibility here; the others
							// are made visible.
							if ((mi.Visibility != Visibility.Visible) && ((mi.IsOpen == false)))
							{
								mi.Visibility = Visibility.Visible;
							}
							// For an open stack the viewer gains the GUIDs it does not show yet,
							// each inserted at the top and selected, so items added while it is
							// open appear at once.
							if (mi.IsOpen)
							{
								// add items that were added to the stack while its popup is open
								List<String> stackGUIDS = NPUIGlobals.PageMap.GetStackGUIDS(mi.GUID);
								foreach (NPObject npo in mi.StackViewer.imageBox.Items)
								{
									stackGUIDS.Remove(npo.GUID);
								}
								if (stackGUIDS != null && stackGUIDS.Count > 0)
								{
									ObservableCollection<NPObject> obs = MapItem.GetNPObjects(stackGUIDS);
									foreach (NPObject npo in obs)
									{
										if (npo.Thumbnail == null)
											npo.Thumbnail = Nokia.NokiaPhotos.Controllers.NPThumbnailController.GetThumbnailBitmap(npo.GUID);
										mi.NPObjects.Insert(0, npo);
										mi.StackViewer.imageBox.SelectedItem = npo;
									}
								}
								mi.Count = gen.count;
							}
							else
							{
								// Marking a closed marker invalid lets it rebuild its contents for
								// the new count.
								mi.Count = gen.count;
								mi.IsValid = false;
							}
							// Removing the match here leaves only objects without a marker for the
							// creation loop below.
							visibles.Remove(gen);
							break;
						}
					}
					// No visible object matched, so this marker is disposed and removed, with i--
					// for the shifted index.
					if (found)
					{
						(ImageCanvas.Children[i] as MapItem).Dispose();
						ImageCanvas.Children.RemoveAt(i);
						i--;
					}
				}
			}
			foreach (GeoObject go in visibles)
			{
				MapItem mi = CreateMapItem(go);
				UpdateMapItemPosition(mi);
			}
			if (foundSel)
			{
				NPUIGlobals.SelectionChanged();
			}
			return;
		}

		private BitmapSource GetThumbnail(GeoObject go)
		{
			return NPThumbnailController.GetThumbnailBitmap(go.GUID);
		}

		private MapItem CreateMapItem(GeoObject go)
		{
			return CreateMapItem(go.GUID, go.count, go.longitude, go.latitude, GetThumbnail(go));
		}

		/// <summary>
		/// Matches a marker only when GUID and count both agree.
		/// </summary>
		private MapItem GetOldItem(List<MapItem> oldItems, GeoObject go)
		{
			foreach (MapItem mi in oldItems)
			{
				if (mi.GUID == go.GUID && mi.Count == go.count)
					return mi;
			}
			return null;
		}

		private Size GetMapItemGeoSize()
		{
			Size size = new Size();
			// The size in degrees of mapItemPixelSize is measured from the canvas origin, so it
			// depends on the current zoom and projection.
			GeoCoordinates topLeft = map.to_geo(new PixelCoordinates(0, 0));
			GeoCoordinates bottomRight = map.to_geo(new PixelCoordinates((int)mapItemPixelSize.Width, (int)mapItemPixelSize.Height));
			size.Height = Math.Abs(topLeft.latitude - bottomRight.latitude);
			size.Width = Math.Abs(bottomRight.longitude - topLeft.longitude);
			return size;
		}

		/// <summary>
		/// Empties the list, the geo manager and the canvas markers, and clears the selection,
		/// before data is requested again.
		/// </summary>
		private void InvalidateCache()
		{
			objectList.Clear();
			itemsManager.RemoveAllGeoObjs();
			RemoveAllMapItems();
			UpdateObjectsListCount();
		}
		#endregion

		#region INPView
		/// <summary>
		/// Provides with information about how much data does this view have
		/// </summary>
		int INPView.ItemCount
		{
			get
			{
				// When the selected source has populated folders or albums, its own count is used;
				// otherwise the count is geo objects plus photos list rows.
				switch (NPDataLayerController.CurrentFilterType)
				{
					case NPDataLayerController.EFilterType.All:
					case NPDataLayerController.EFilterType.Folder:
						if (NPDataLayerController.HasPopulatedFolders)
						{
							return NPUIGlobals.Sources.SelectedItem.ItemCount;
						}
						else
						{
							if (itemsManager != null && PhotosList != null && PhotosList.PhotosList != null && PhotosList.PhotosList.Items != null)
							{
								return itemsManager.GeoObjsCount + PhotosList.PhotosList.Items.Count;
							}
							else
							{
								return 0;
							}
						}
					case NPDataLayerController.EFilterType.Album:
						if (NPDataLayerController.HasPopulatedAlbums)
						{
							return NPUIGlobals.Sources.SelectedItem.ItemCount;
						}
						else
						{
							if (itemsManager != null && PhotosList != null && PhotosList.PhotosList != null && PhotosList.PhotosList.Items != null)
							{
								return itemsManager.GeoObjsCount + PhotosList.PhotosList.Items.Count;
							}
							else
							{
								return 0;
							}
						}

					// Network areas and any other filter add both counts; this branch has no null
					// checks for the photos list.
					case NPDataLayerController.EFilterType.NetworkArea:
					default:
						if (itemsManager != null)
						{
							return itemsManager.GeoObjsCount + PhotosList.PhotosList.Items.Count;
						}
						else
						{
							return 0;
						}
				}
			}
		}

		/// <summary>
		/// This is called when the view is told to refresh the view of its data. <see cref="INPView.ClearItems"/>
		/// </summary>
		void INPView.ClearItems()
		{
			InvalidateCache();
		}

		/// <summary>
		/// This is called when the view is told to refresh the view of its data. <see cref="INPView.GetDataLayerItems"/>
		/// </summary>
		void INPView.GetDataLayerItems()
		{
			// Both requests pass their previous id and store the new one, so results that arrive
			// later are routed by id to geo or non-geo handling.
			InvalidateCache();
			nonGeoItemsCount = null;

			m_GetItemsGeoGuid = NPUIGlobals.DataLayer.GetAllItems(m_GetItemsGeoGuid, DateTime.MinValue, Nokia.Photos.ENPSortTypes.eAscending, false,
				false, true); // get geo items

			m_GetItemsNoGeoGuid = NPUIGlobals.DataLayer.GetAllItems(m_GetItemsNoGeoGuid, DateTime.MinValue, Nokia.Photos.ENPSortTypes.eAscending, false,
				false, false); // get nogeo items
		}

		public void OnNewGeoItemsImpl(MEnum items)
		{
			foreach (MItem item in items)
			{
				// A null item ends processing of the whole batch.
				if (item == null)
					break;
				try
				{
					// Items without a longitude property are not geotagged and are skipped.
					if (item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"] == null)
						continue;
					// The item to select was already added by ShowItemOnMapCommand, so adding it
					// again is avoided.
					if (NPUIGlobals.MainWindow.ItemToSelect != null && NPUIGlobals.MainWindow.ItemToSelect.GUID.Equals(item.GUID))
						continue;
					// Any added item clears the selection on the next list update.
					clrSel = true;
					if (showOnTop != null && showOnTop.Equals(item.GUID))
					{
						itemsManager.AddGeoObjBefore(new GeoObject(item.GUID, (double)(item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"]), (double)(item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"])), nextGeoObj);
						showOnTop = null;
						nextGeoObj = null;
					}
					else
						itemsManager.AddGeoObj(new GeoObject(item.GUID, (double)(item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"]), (double)(item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"])));
				}
				catch (Exception)
				{
				}
			}

			// The marker update is skipped only while deferred rendering is active; the next
			// render rebuilds the markers anyway.
			if (!renderingOn || !doNotRender)
				UpdateMapItemsList();

			// CheckObjectCounts may move the map to the first item when items exist but none is on
			// screen.
			CheckObjectCounts();
			UpdateObjectsListCount();
		}

		public void RefreshMapItems()
		{
			if (!renderingOn || !doNotRender)
				UpdateMapItemsList();
		}

		public void OnUpdatedGeoItemsImpl(MEnum items)
		{
			foreach (MItem item in items)
			{
				if (item == null)
					break;
				try
				{
					// Only objects the manager already knows are updated; unknown GUIDs are
					// ignored.
					GeoObject go = itemsManager.GetGeoObj(item.GUID);
					if (go != null)
					{
						double lat = (double)(item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"]);
						double lon = (double)(item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"]);

						// Coordinates count as equal within 1e-9 degrees, so tiny float
						// differences do not move an item.
						if (!CompareCoord(go.latitude, lat) || !CompareCoord(go.longitude, lon))
						{
							go.latitude = lat;
							go.longitude = lon;

							// A moved item named in showOnTop is put back in front of nextGeoObj.
							if (showOnTop != null && showOnTop.Equals(item.GUID))
							{
								itemsManager.RemoveGeoObj(go);
								itemsManager.AddGeoObjBefore(go, nextGeoObj);
								showOnTop = null;
								nextGeoObj = null;
							}
							MapItem mi = GetMapItem(go.GUID);
							if (mi != null)
							{
								mi.UpdateItem(item);
							}
							clrSel = true;
						}
						else
						{
							// update item on stack
							GeoObject parent = itemsManager.GetParent(go);
							// Without a move the change is passed to the marker of the stack that
							// holds the item, so its thumbnail and details refresh.
							if (parent != null)
							{
								MapItem mi = GetMapItem(parent.GUID);
								if (mi != null)
								{
									mi.UpdateItem(item);
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}

			if (!renderingOn || !doNotRender)
				UpdateMapItemsList();

			UpdateObjectsListCount();
		}

		/// <summary>
		/// Setting zero stops UpdateObjectsListCount from asking the data layer, so the header
		/// shows the empty or single form.
		/// </summary>
		public void ClearCounts()
		{
			nonGeoItemsCount = 0;
			UpdateObjectsListCount();
		}

		private void UpdateObjectsListCount()
		{
			// A stale count is fetched synchronously before the header is built.
			if (!nonGeoItemsCount.HasValue)
			{
				nonGeoItemsCount = NPUIGlobals.DataLayer.GetNonGeoItemsCountSync();
			}

			if (nonGeoItemsCount.HasValue)
			{
				// For a count of 0 or 1 the wording follows the rows in objectList: one row
				// selects the singular text, anything else the empty text.
				if (nonGeoItemsCount.GetValueOrDefault() <= 1 && nonGeoItemsCount.HasValue == true)
				{
					if (objectList.Count == 1)
					{
						photosListHeader.Text = string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_PHOTOSLIST_HEADER_1"));
					}
					else
					{
						photosListHeader.Text = string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_PHOTOSLIST_HEADER_0"));
					}
				}
				else
				{
					string strPhotoListHeaderID = NPResources.NPResourceUtilities.GetUIString("IDS_PHOTOSLIST_HEADER");
					// "{0}" becomes "{0:N0}" so large counts get group separators; 12345 shows as
					// "12,345" in an English culture.
					strPhotoListHeaderID = strPhotoListHeaderID.Replace("{0}", "{0:N0}");
					photosListHeader.Text = string.Format(NPUIGlobals.UserCultureInfo, strPhotoListHeaderID, nonGeoItemsCount);
				}
			}
		}

		private bool CompareCoord(double p, double p2)
		{
			return Math.Abs(p - p2) < 0.000000001;
		}

		public void OnDeletedGeoItemsImpl(MEnum items)
		{
			foreach (MItem item in items)
			{
				if (item == null)
					break;
				try
				{
					// Each deleted item is removed from the manager, and the selection is cleared
					// on the next update.
					itemsManager.RemoveGeoObj(item.GUID);
					clrSel = true;
				}
				catch (Exception)
				{
				}
			}
			if (!renderingOn || !doNotRender)
				UpdateMapItemsList();
			UpdateObjectsListCount();
		}

		public MapItem GetMapItem(string guid)
		{
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					MapItem mi = (c as MapItem);
					if (mi.GUID.Equals(guid))
					{
						return mi;
					}
				}
			}
			return null;
		}

		private void MapItemUpdate(string guid, MItem item)
		{
			MapItem mi = GetMapItem(guid);
			if (mi == null)
				return;
			// The old marker is taken off the canvas first, and a new one with the same count,
			// position and selection is built around the new thumbnail.
			ImageCanvas.Children.Remove(mi);

			NPObject npo = new NPObject(item);
			NPThumbnailController.PopulateThumbnail(npo);

			MapItem newmi = CreateMapItem(guid, mi.Count, mi.lon, mi.lat, npo.Thumbnail);
			newmi.IsSelected = mi.IsSelected;
			newmi.UpdateItem(item);

			// The old marker is disposed only after its values have been copied to the new one.
			mi.Dispose();
			if (!renderingOn || !doNotRender)
				UpdateMapItemPosition(newmi);
		}

		private void NPThumbnailController_ThumbnailUpdatedEvent(string GUID, System.Windows.Media.Imaging.BitmapSource bitmap)
		{
			for (int i = 0; i < objectList.Count; i++)
			{
				if (objectList[i].GUID == GUID)
				{
					// Only the first row with this GUID gets the new thumbnail.
					objectList[i].Thumbnail = bitmap;
					break;
				}
			}
		}

		public void OnNewNoGeoItemsImpl(MEnum items)
		{
			// Any add invalidates the cached non-geo count.
			nonGeoItemsCount = null;
			int scrollTo = -1;
			foreach (MItem item in items)
			{
				if (item == null)
					break;

				var npItem = new NPObject(item);

				if (item.GUID.Equals(this.shownListItem))
				{
					this.shownListItem = null;
					// Add returns the new row index, which is used to scroll to the row requested
					// by ShowItemInPhotosListCommand.
					scrollTo = objectList.Add(npItem);
				}
				else
				{
					objectList.Add(npItem);
				}
			}
			// Without a requested row the list returns to the scroll offset saved on unload.
			if (scrollTo > -1)
				PhotosList.BringIntoView(scrollTo);
			else
				PhotosList.RestoreHorizontalOffset();

			CheckObjectCounts();
			UpdateObjectsListCount();
		}

		/// <summary>
		/// Updates of non-geo items only invalidate the count; the rows are not refreshed here.
		/// </summary>
		public void OnUpdatedNoGeoItemsImpl(MEnum items)
		{
			nonGeoItemsCount = null;
		}

		public void OnDeletedNoGeoItemsImpl(MEnum items)
		{
			nonGeoItemsCount = null;
			foreach (MItem item in items)
			{
				if (item == null)
					break;
				try
				{
					// Removes the first row with the item's GUID and marks the selection for
					// clearing.
					for (int i = 0; i < objectList.Count; i++)
					{
						if (objectList[i].GUID == item.GUID)
						{
							objectList.RemoveAt(i);
							clrSel = true;
							break;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			UpdateObjectsListCount();
		}

		private void CheckObjectCounts()
		{
			// objectlist collection may not be populated yet when there are
			// items on the map and when moving to previously
			// empty map in very rare cases
			// fix by checking counts and moving to first item if needed
			if (itemsManager.GeoObjsCount > 0)
			{
				bool mapVisible = false;
				for (int i = 0; i < ImageCanvas.Children.Count; i++)
				{
					if (ImageCanvas.Children[i] is MapItem)
					{
						mapVisible = true;
						break;
					}
				}
				if (!mapVisible)
				{
					// The first call after InitializeMapObjects only resets firstMove, so the
					// start position is kept; later calls jump to the first geo object.
					if (!firstMove && mapInitialised)
					{
						map.move_to(new GeoCoordinates(itemsManager.GeoObjects[0].latitude, itemsManager.GeoObjects[0].longitude), MapWrapper.Map.Movement.eAnimated,
									MapWrapper.Map.IGNORE_SCALE, MapWrapper.Map.IGNORE_ORIENTATION);
						StartRendering();
					}
					else
					{
						firstMove = false;
					}
				}
			}
		}
		#endregion

		#region Event handlers

		public void SetContextMenuPoint(GeoCoordinates geoPoint)
		{
			// With no point given, the geo position under the mouse on MapImage is used;
			// SaveLocation falls back to it when nothing is selected.
			if (geoPoint == null)
			{
				Point pt = Mouse.GetPosition(MapImage);
				contextMenuPoint = map.to_geo(new PixelCoordinates((int)pt.X, (int)pt.Y));
			}
			else
			{
				contextMenuPoint = geoPoint;
			}
		}

		private void MapImage_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			SetContextMenuPoint(null);

			// The menu is configured for the sender; the command target is then set to the
			// sender's menu.
			NPMenuController menuController = new NPMenuController();
			FrameworkElement fe = sender as FrameworkElement;
			if (fe != null)
			{
				menuController.ConfigurePopupMenu(fe.ContextMenu, null, "");
			}
			NPUIGlobals.MainWindow.SetCommandTarget(fe.ContextMenu);

			// From the photos list, the "SaveLocationMenu" entry is disabled, since list rows have
			// no map position; the search stops at the first match.
			if (sender is NPPhotosListBox)
			{
				System.Windows.Controls.Primitives.MenuBase cm = (sender as NPPhotosListBox).ContextMenu;
				for (int i = 0; i < cm.Items.Count; i++)
				{
					if (cm.Items[i] is System.Windows.Controls.MenuItem && (cm.Items[i] as System.Windows.Controls.MenuItem).Name == "SaveLocationMenu")
					{
						(cm.Items[i] as System.Windows.Controls.MenuItem).IsEnabled = false;
						return;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Unhooks the data-layer events and saves places (with a backup) and the last map position
		/// to the settings store.
		/// </summary>
		~PageMap()
		{
			NPUIGlobals.DataLayer.OnNewItems -= DataLayer_OnNewItems;
			NPUIGlobals.DataLayer.OnUpdatedItems -= DataLayer_OnUpdatedItems;
			NPUIGlobals.DataLayer.OnDeletedItems -= DataLayer_OnDeletedItems;
			NPUIGlobals.DataLayer.OnInfo -= DataLayer_OnInfo;

			SavePlaces(true);

			NPUIGlobals.WindowSettings.MapScale = currScale;
			NPUIGlobals.WindowSettings.MapLatitude = currLat;
			NPUIGlobals.WindowSettings.MapLongitude = currLon;
			NPUIGlobals.UpdateViewSettings();
			NPUIGlobals.WindowSettings.SaveData();
		}

		private enum EEventType
		{
			Add = 0,
			Delete,
			Update,
			/// <summary>
			/// Not an event kind; its value 3 sizes m_IgnoreEvents.
			/// </summary>
			_COUNT
		}
		void INPView.RemoveItems(IMEnum items)
		{
			foreach (IMItem item in items)
			{
				// Items with a lat or long property are handled as results of the geo request, the
				// rest as results of the non-geo request, by reusing the stored request ids.
				if (item.Properties.KeyExists("lat", "http://www.w3.org/2003/01/geo/wgs84_pos#") || item.Properties.KeyExists("long", "http://www.w3.org/2003/01/geo/wgs84_pos#"))
				{
					DataLayer_OnDeletedItems(null, new NPNewItemEventArgs(item as MItem, m_GetItemsGeoGuid));
				}
				else
				{
					DataLayer_OnDeletedItems(null, new NPNewItemEventArgs(item as MItem, m_GetItemsNoGeoGuid));
				}
			}
		}

		void INPView.AddItems(IMEnum items)
		{
			foreach (IMItem item in items)
			{
				if (item.Properties.KeyExists("lat", "http://www.w3.org/2003/01/geo/wgs84_pos#") || item.Properties.KeyExists("long", "http://www.w3.org/2003/01/geo/wgs84_pos#"))
				{
					DataLayer_OnNewItems(null, new NPNewItemEventArgs(item as MItem, m_GetItemsGeoGuid));
				}
				else
				{
					DataLayer_OnNewItems(null, new NPNewItemEventArgs(item as MItem, m_GetItemsNoGeoGuid));
				}
			}
		}


		#region IgnoreList class
		/// <summary>
		/// Multiset of GUIDs: each key maps to the number of data-layer events still to be skipped
		/// for that item.
		/// </summary>
		private class IgnoreList : Dictionary<string, int>
		{
			/// <summary>
			/// Decrements and drops the key at zero; true only when the key was dropped. After two
			/// Adds of x, the first Remove leaves 1 and gives false, the second removes x and gives
			/// true.
			/// </summary>
			new public bool Remove(string strKey)
			{
				if (ContainsKey(strKey))
				{
					this[strKey]--;
					return this[strKey] <= 0 && base.Remove(strKey);
				}
				return false;
			}

			new public void Add(string strKey)
			{
				if (ContainsKey(strKey))
				{
					this[strKey]++;
				}
				else
				{
					base.Add(strKey, 1);
				}
			}

			/// <summary>
			/// Debug summary grouped by outstanding count. {a:1, b:1, c:2} gives "items = 3", then
			/// "2 items with 1 events outstanding" and "1 items with 2 events outstanding" on new
			/// lines.
			/// </summary>
			public override string ToString()
			{
				string strReturn = string.Format("items = {0}", this.Count);
				Dictionary<int, int> intStats = new Dictionary<int, int>();
				foreach (int nCount in this.Values)
				{
					if (!intStats.ContainsKey(nCount))
					{
						intStats.Add(nCount, 0);
					}
					intStats[nCount]++;
				}

				foreach (int nCount in intStats.Keys)
				{
					strReturn += string.Format("\n\t{0} items with {1} events outstanding", intStats[nCount], nCount);
				}

				return strReturn;
			}
		}
		#endregion

		private IgnoreList GetIgnoreEvents(EEventType eEvent)
		{
			if (m_IgnoreEvents[(int)eEvent] == null)
			{
				m_IgnoreEvents[(int)eEvent] = new IgnoreList();
			}
			return m_IgnoreEvents[(int)eEvent];
		}

		/// <summary>
		/// True when any GUID of this kind is pending, so the handlers build a filtered copy only
		/// in that case.
		/// </summary>
		private bool IsEventsToBeIgnored(EEventType eEventType)
		{
			return GetIgnoreEvents(eEventType).Count > 0;
		}

		/// <summary>
		/// Consumes one pending event for the GUID, so each registered Add skips exactly one
		/// matching event.
		/// </summary>
		private bool IsThisEventToBeIgnored(EEventType eEventType, string strGuid)
		{
			if (GetIgnoreEvents(eEventType).ContainsKey(strGuid))
			{
				GetIgnoreEvents(eEventType).Remove(strGuid);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Dispatcher.Invoke blocks the calling thread until the UI thread has run func at
		/// Background priority.
		/// </summary>
		private void DispatcherInvoke(ItemsDelegate func, MEnum items)
		{
			Dispatcher.Invoke(DispatcherPriority.Background, func, items);
		}

		/// <summary>
		/// Moves items from the photos list to the map right away and ignores the data layer events that follow
		/// </summary>
		public void InstantlyAddGeo(MEnum items)
		{
			// Each GUID gets one Add and one Delete ignore entry, so the data layer's later
			// new-geo and deleted-non-geo events for these items are skipped after the direct
			// update below.
			using (new NPPerformanceTimer("InstantlyAddGeo"))
			{
				lock (m_IgnoreEventsLock)
				{
					foreach (MItem item in items)
					{
						GetIgnoreEvents(EEventType.Add).Add(item.GUID);
						GetIgnoreEvents(EEventType.Delete).Add(item.GUID);
					}
				}
				// Adds to the map before removing from the list, so the item is on the map before
				// it leaves the list.
				DispatcherInvoke(OnNewGeoItemsImpl, items);
				DispatcherInvoke(OnDeletedNoGeoItemsImpl, items);
			}
		}

		/// <summary>
		/// Moves items from the map to the photos list right away and ignores the data layer events that follow
		/// </summary>
		public void InstantlyRemoveGeo(MEnum items)
		{
			// Mirror of InstantlyAddGeo: the later new-non-geo and deleted-geo events are skipped.
			lock (m_IgnoreEventsLock)
			{
				foreach (MItem item in items)
				{
					GetIgnoreEvents(EEventType.Add).Add(item.GUID);
					GetIgnoreEvents(EEventType.Delete).Add(item.GUID);
				}
			}
			DispatcherInvoke(OnNewNoGeoItemsImpl, items);
			DispatcherInvoke(OnDeletedGeoItemsImpl, items);
		}

		/// <summary>
		/// Updates items on the map right away and ignores the data layer events that follow
		/// </summary>
		public void InstantlyUpdateGeo(MEnum items)
		{
			// Only the update event is skipped; the map is updated at once below.
			lock (m_IgnoreEventsLock)
			{
				foreach (MItem item in items)
				{
					GetIgnoreEvents(EEventType.Update).Add(item.GUID);
				}
			}
			DispatcherInvoke(OnUpdatedGeoItemsImpl, items);
		}

		public void TagsChanged()
		{
		}

		private void DataLayer_OnNewItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
		{
			// handles the data view only
			// the source tree content views can be handled only
			// after filter changes

			// check if event has been handled
			// if event is handled it shouldn't be handled anymore,
			// although some other sources may not yet have realised situation...

			try
			{
				// Events are dropped while another view is current or when the controller says the
				// event is not for the current request.
				if (ENPViewType.MapView != NPUIGlobals.CurrentViewType)
				{
					return;
				}
				if (!NPDataLayerController.HandleEvent(args))
				{
					return;
				}

				// During a keyword search the result count of each request is recorded; when both
				// are known and add up to 0, a note is shown and the selected source is
				// reselected, so the search ends.
				if (NPUIGlobals.DataLayer.Keywords != null)
				{
					if (args.m_Guid.Equals(m_GetItemsGeoGuid))
					{
						m_nSearchCountGeo = args.m_Items.Count;
					}
					else if (args.m_Guid.Equals(m_GetItemsNoGeoGuid))
					{
						m_nSearchCountNonGeo = args.m_Items.Count;
					}

					if (m_nSearchCountGeo != null && m_nSearchCountNonGeo != null && ((m_nSearchCountGeo + m_nSearchCountNonGeo) == 0))
					{
						NPUIGlobals.MainWindow.ShowInformationNote(
							string.Format(NPResources.NPResourceUtilities.GetUIString("IDS_NO_SEARCH_RESULTS"),
							NPUIGlobals.DataLayer.Keywords));

						// if nothing is found reselect currently selected source
						// in other words refresh source
						NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
							new NoParamDelegate(() =>
							{
								try
								{
									NPUIGlobals.Sources.SelectedItem.SelectSourceItem(true);
								}
								catch (Exception ex)
								{
									NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
								}
							}));

						return;
					}
				} // if Keywords != null
				else
				{
					// clear counts
					m_nSearchCountGeo = null;
					m_nSearchCountNonGeo = null;
				}

				// Empty batches stop here, after the search counting above.
				if (args.m_Items.Count == 0)
				{
					return;
				}


				// Routing is by request id; an event from another request is classified by whether
				// its first item has a longitude.
				bool bIsGeo = args.m_Guid.Equals(m_GetItemsGeoGuid);
				bool bIsNoGeo = args.m_Guid.Equals(m_GetItemsNoGeoGuid);

				if (!bIsGeo && !bIsNoGeo)
				{
					object objGeo = (args.m_Items[0] as IMItem).Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"]; // use longitude to tell geo items
					if (objGeo == null)
					{
						bIsNoGeo = true;
					}
					else
					{
						bIsGeo = true;
					}
				}

				MEnum eventItems = null;
				// Under the lock, a filtered copy drops each GUID with a pending Add; without
				// pending entries the original batch is used unchanged.
				lock (m_IgnoreEventsLock)
				{
					EEventType eEventType = EEventType.Add;

					if (IsEventsToBeIgnored(eEventType))
					{
						eventItems = new MEnumClass();
						foreach (MItem item in args.m_Items)
						{
							if (IsThisEventToBeIgnored(eEventType, item.GUID))
							{
								continue;
							}
							eventItems.Add(item, item.GUID);
						}
					}
					else
					{
						eventItems = args.m_Items;
					}
				} // end lock


				// The batch is applied synchronously on the UI thread, and the status bar refresh
				// is posted for later.
				if (eventItems != null && eventItems.Count > 0)
				{
					if (bIsGeo)
					{
						DispatcherInvoke(OnNewGeoItemsImpl, eventItems);
					}
					else if (bIsNoGeo)
					{
						DispatcherInvoke(OnNewNoGeoItemsImpl, eventItems);
					}

					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoParamDelegate(() =>
						{
							try
							{
								NPUIGlobals.MainWindow.ShowSelectionStatus();
							}
							catch (Exception ex)
							{
								NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
							}
						}));

				}
				else
				{
					// When everything was filtered out, only the cached count is invalidated and
					// the header rebuilt.
					nonGeoItemsCount = null;
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoParamDelegate(() =>
					{
						try
						{
							UpdateObjectsListCount();
						}
						catch (Exception ex)
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
			}
		}

		private void DataLayer_OnUpdatedItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
		{
			// handles the data view only
			// the source tree content views can be handled only
			// after filter changes
			// check if event has been handled
			// if event is handled it shouldn't be handled anymore,
			// although some other sources may not yet have realised situation...


			try
			{
				if (ENPViewType.MapView != NPUIGlobals.CurrentViewType)
				{
					return;
				}
				if (!NPDataLayerController.HandleEvent(args))
				{
					return;
				}

				// Same pattern as DataLayer_OnNewItems without the search counting or the
				// longitude fallback, so update events from other requests are dropped after
				// filtering.
				bool bIsGeo = args.m_Guid.Equals(m_GetItemsGeoGuid);
				bool bIsNoGeo = args.m_Guid.Equals(m_GetItemsNoGeoGuid);

				MEnum eventItems = null;
				lock (m_IgnoreEventsLock)
				{
					EEventType eEventType = EEventType.Update;
					if (IsEventsToBeIgnored(eEventType))
					{
						eventItems = new MEnumClass();
						foreach (MItem item in args.m_Items)
						{
							if (IsThisEventToBeIgnored(eEventType, item.GUID))
							{
								continue;
							}
							eventItems.Add(item, item.GUID);
						}
					}
					else
					{
						eventItems = args.m_Items;
					}
				} // end lock


				if (eventItems != null && eventItems.Count > 0)
				{
					if (bIsGeo)
					{
						DispatcherInvoke(OnUpdatedGeoItemsImpl, eventItems);
					}
					else if (bIsNoGeo)
					{
						DispatcherInvoke(OnUpdatedNoGeoItemsImpl, eventItems);
					}

					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoParamDelegate(() =>
						{
							try
							{
								NPUIGlobals.MainWindow.ShowSelectionStatus();
							}
							catch (Exception ex)
							{
								NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
							}
						}));
				}
				else
				{
					nonGeoItemsCount = null;
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoParamDelegate(() =>
					{
						try
						{
							UpdateObjectsListCount();
						}
						catch (Exception ex)
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
			}
		}

		private void DataLayer_OnDeletedItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
		{
			// handles the data view only
			// the source tree content views can be handled only
			// after filter changes
			// check if event has been handled
			// if event is handled it shouldn't be handled anymore,
			// although some other sources may not yet have realised situation...

			try
			{
				if (ENPViewType.MapView != NPUIGlobals.CurrentViewType)
				{
					return;
				}
				if (!NPDataLayerController.HandleEvent(args))
				{
					return;
				}

				// Same routing as the update handler; Delete ignore entries are consumed here.
				bool bIsGeo = args.m_Guid.Equals(m_GetItemsGeoGuid);
				bool bIsNoGeo = args.m_Guid.Equals(m_GetItemsNoGeoGuid);

				MEnum eventItems = null;
				lock (m_IgnoreEventsLock)
				{
					EEventType eEventType = EEventType.Delete;

					if (IsEventsToBeIgnored(eEventType))
					{
						eventItems = new MEnumClass();
						foreach (MItem item in args.m_Items)
						{
							if (IsThisEventToBeIgnored(eEventType, item.GUID))
							{
								continue;
							}
							eventItems.Add(item, item.GUID);
						}
					}
					else
					{
						eventItems = args.m_Items;
					}
				} // end lock


				if (eventItems != null && eventItems.Count > 0)
				{
					if (bIsGeo)
					{
						DispatcherInvoke(OnDeletedGeoItemsImpl, eventItems);
					}
					else if (bIsNoGeo)
					{
						DispatcherInvoke(OnDeletedNoGeoItemsImpl, eventItems);
					}

					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoParamDelegate(() =>
						{
							try
							{
								NPUIGlobals.MainWindow.ShowSelectionStatus();
							}
							catch (Exception ex)
							{
								NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
							}
						}));
				}
				else
				{
					nonGeoItemsCount = null;
					Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoParamDelegate(() =>
					{
						try
						{
							UpdateObjectsListCount();
						}
						catch (Exception ex)
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
			}
		}


		private void DataLayer_OnInfo(System.Guid guidGetItems, ENPDataLayerInfo eInfo)
		{
			try
			{
				if (ENPViewType.MapView != NPUIGlobals.CurrentViewType)
				{
					return;
				}
				// Only info for the geo request counts, and only the fully populated notice is
				// acted on.
				if (!NPDataLayerController.HandleEvent(guidGetItems, m_GetItemsGeoGuid))
				{
					return;
				}

				if (eInfo == (Nokia.Photos.ENPDataLayerInfo.eFullyPopulated))
				{
					// ApplicationIdle lets the pending UI work run first, and Invoke blocks the
					// data-layer thread until it has finished.
					Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NoParamDelegate(() =>
					{
						try
						{
							UpdateObjectsListCount();

							if (NPUIGlobals.MainWindow.ItemToSelect != null)
							{
								// The marker for the item to show gets its popup toggled once
								// rendering settles; the request is cleared either way.
								MapItem mi = FindMapItem(NPUIGlobals.MainWindow.ItemToSelect.GUID);
								togglePopup = mi;
								StartRendering();
							}
							NPUIGlobals.MainWindow.ItemToSelect = null;
						}
						catch (Exception ex)
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
						}
					}));
				}
			}
			catch (Exception ex)
			{
				NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
			}
		}

		void INPView.SelectLatestAlbum()
		{
			((INPView)NPUIGlobals.PageOrganise).SelectLatestAlbum();
		}

		/// <summary>
		/// Event handler, invoked when view is hidden
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Saves the list scroll offset for RestoreHorizontalOffset, empties caches, stops
			// polling and puts back the full source tree saved in OnLoaded.
			PhotosList.SaveHorizontalOffset();
			InvalidateCache();
			showOnTop = null;
			shownListItem = null;
			pollTimer.Enabled = false;
			NPUIGlobals.Sources.Items.Clear();
			foreach (NPSourceItem item in m_PrevSourceItems)
			{
				NPUIGlobals.Sources.Items.Add(item);
			}
			m_PrevSourceItems.Clear();
			// Places are saved with a backup, and the current map position goes to the settings
			// for the next start.
			SavePlaces(true);
			NPUIGlobals.WindowSettings.MapScale = currScale;
			NPUIGlobals.WindowSettings.MapLatitude = currLat;
			NPUIGlobals.WindowSettings.MapLongitude = currLon;
			NPUIGlobals.LayoutController.SaveSourcesTreeWidth();

			// An open detail view is closed and the map layout restored, so the next load starts
			// on the map.
			INPSubView activeSubView = GetActiveSubView();
			if (activeSubView != null && activeSubView is PageDetailview)
			{
				((PageDetailview)activeSubView).OnCloseCmd(null, null);
				ShowMainView();
			}
		}

		/// <summary>
		/// Wheel zoom is ignored under the detail view; it centres on the marker under the cursor,
		/// or on the cursor itself.
		/// </summary>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs args)
		{
			base.OnPreviewMouseWheel(args);
			if (CurrentSubView == ENPViewType.DetailedView)
			{
				return;
			}

			MapItem overItem = null;
			Point c;
			if ((overItem = GetMouseItem(args)) != null)
			{
				PixelCoordinates pc = map.to_pixel(new GeoCoordinates(overItem.Latitude, overItem.Longitude));
				c = new Point(pc.x, pc.y);
			}
			else
				c = args.GetPosition(MapImage);

			// The zoom pivot moves to that point; Render moves it back to the image centre when
			// rendering stops.
			map.transform_center = new PixelCoordinates((int)c.X, (int)c.Y);
			if (args.Delta > 0)
			{
				Nav.MapSlider.Value -= 1;
			}
			else
			{
				Nav.MapSlider.Value += 1;
			}
			transformCenterSet = true;
			StartRendering();
			doNotRender = false;
		}

		/// <summary>
		/// Returns the first marker, in canvas order, that hit-tests at the mouse position.
		/// </summary>
		private MapItem GetMouseItem(MouseEventArgs args)
		{
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = ImageCanvas.Children[i] as MapItem;
					if (mi.InputHitTest(args.GetPosition(mi)) != null)
					{
						return mi;
					}
				}
			}
			return null;
		}

		public MapItem GetItemFromPoint(Point pt)
		{
			for (int i = 0; i < ImageCanvas.Children.Count; i++)
			{
				if (ImageCanvas.Children[i] is MapItem)
				{
					MapItem mi = ImageCanvas.Children[i] as MapItem;
					if (mi.InputHitTest(pt) != null)
					{
						return mi;
					}
				}
			}
			return null;
		}

		#region DRAGANDDROP

		public void DragInit()
		{
			// The list's drag source is made draggable and its drag events hooked.
			NPListDragSource drag = PhotosList.DragSource as NPListDragSource;
			drag.IsDraggable = true;
			if (drag != null)
			{
				drag.DragStarted += new NPListDragSource.DragStartedDelegate(drag_DragStarted);
				drag.DragEnded += new NPListDragSource.DragEndedDelegate(drag_DragEnded);
			}
		}

		void drag_DragEnded(DragDropEffects eff)
		{
		}

		void drag_DragStarted(IDataObject data)
		{
		}

		#endregion
		/// <summary>
		/// Checked collapses the list row to zero height after saving its height and minimum;
		/// unchecked puts both back, the height defaulting to 180 px.
		/// </summary>
		private void PhotosListExpander_Checked(object sender, RoutedEventArgs e)
		{
			ToggleButton expander = sender as ToggleButton;
			RowDefinition rd = expander.Tag as RowDefinition;

			if (expander.IsChecked == true)
			{
				// make photolist tiny
				PhotosList.Visibility = Visibility.Collapsed;
				_photosListSavedHeight = rd.ActualHeight;
				_photosListSavedMinHeight = rd.MinHeight;
				rd.MinHeight = 0;
				rd.Height = new GridLength(0);
				PhotosListSplitter.Visibility = Visibility.Hidden;
			}
			else
			{
				// restore layout attributes
				rd.Height = new GridLength(_photosListSavedHeight);
				rd.MinHeight = _photosListSavedMinHeight;
				PhotosListSplitter.Visibility = Visibility.Visible;
				PhotosList.Visibility = Visibility.Visible;
			}
		}

		#region IMAP
		public MapItem ActiveMapItem
		{
			get
			{
				return _activeMapItem;
			}
			set
			{
				_activeMapItem = value;
			}
		}
		/// <summary>
		/// A new GeoCoordinates is built on each read from the pin fields.
		/// </summary>
		public GeoCoordinates PinLocation
		{
			get
			{
				return new GeoCoordinates(pinLat, pinLon);
			}
		}
		/// <summary>
		/// Turning 3D on also forces single-view data, stops polling and clears the other three
		/// flags; turning it off only clears its flag. All four notifications fire every time, so
		/// bound toggles stay consistent.
		/// </summary>
		public bool MapMode3D
		{
			get
			{
				return _mapMode3D;
			}
			set
			{
				_mapMode3D = value;
				if (_mapMode3D)
				{
					pollTimer.Enabled = false;
					View_3D();
					if ((map != null))
					{
						map.type = MapOptions.MapType.eSingleView;
					}
					_mapModeNormal = _mapModeHybrid = _mapModeSatellite = false;
					ResetCopyrightBackground();
				}
				OnPropertyChanged("MapMode3D");
				OnPropertyChanged("MapModeHybrid");
				OnPropertyChanged("MapModeNormal");
				OnPropertyChanged("MapModeSatellite");
			}
		}
		public bool MapModeNormal
		{
			get
			{
				return _mapModeNormal;
			}
			set
			{
				_mapModeNormal = value;
				if (_mapModeNormal && (map != null))
				{
					pollTimer.Enabled = false;
					map.type = MapOptions.MapType.eSingleView;
					View_2D();
					_mapMode3D = _mapModeHybrid = _mapModeSatellite = false;
					ResetCopyrightBackground();
				}
				OnPropertyChanged("MapMode3D");
				OnPropertyChanged("MapModeHybrid");
				OnPropertyChanged("MapModeNormal");
				OnPropertyChanged("MapModeSatellite");
			}
		}
		public bool MapModeHybrid
		{
			get
			{
				return _mapModeHybrid;
			}
			set
			{
				_mapModeHybrid = value;
				if (_mapModeHybrid && (map != null))
				{
					map.type = MapOptions.MapType.eOverlayLabels;
					View_2D();
					_mapMode3D = _mapModeNormal = _mapModeSatellite = false;
					SetCopyrightBackground();
					pollTimer.Enabled = true;
				}
				OnPropertyChanged("MapMode3D");
				OnPropertyChanged("MapModeHybrid");
				OnPropertyChanged("MapModeNormal");
				OnPropertyChanged("MapModeSatellite");
			}
		}
		public bool MapModeSatellite
		{
			get
			{
				return _mapModeSatellite;
			}
			set
			{
				_mapModeSatellite = value;
				if (_mapModeSatellite && (map != null))
				{
					map.type = MapOptions.MapType.eSatellite;
					View_2D();
					_mapMode3D = _mapModeNormal = _mapModeHybrid = false;
					SetCopyrightBackground();
					pollTimer.Enabled = true;
				}
				OnPropertyChanged("MapMode3D");
				OnPropertyChanged("MapModeHybrid");
				OnPropertyChanged("MapModeNormal");
				OnPropertyChanged("MapModeSatellite");
			}
		}

		private void SetCopyrightBackground()
		{
			SolidColorBrush scb = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
			scb.Opacity = 0.2;
			Copyright.Background = scb;
		}

		private void ResetCopyrightBackground()
		{
			Copyright.Background = Brushes.Transparent;
		}

		/// <summary>
		/// Writes the metric label and draws the imperial bar. Metric: 2500 m becomes "2.5 km"
		/// because 2.5 has a fraction, 3000 m becomes "3 km", 800 stays "800 m".
		/// </summary>
		private void SetScaleText(uint scale, double scaleImp)
		{
			string sl = NPResources.NPResourceUtilities.GetUIString("IDS_ABBREV_METRE");
			double llen = (double)scale;
			string format = "{0:n0} {1}";

			if (llen >= 1000)
			{
				llen = llen / 1000;
				if (Math.Floor(llen) != llen)
					format = "{0:n1} {1}";
				sl = NPResources.NPResourceUtilities.GetUIString("IDS_ABBREV_KILOMETRE");
			}
			ScaleText.Text = string.Format(format, llen, sl);

			format = "{0:n0} {1}";
			// Below 1500 m scaleImp is taken as feet, otherwise as miles, and converted to metres
			// for the bar length.
			if (scale < 1500)
			{
				sl = NPResources.NPResourceUtilities.GetUIString("IDS_ABBREV_FEET");
				llen = scaleImp * 0.3048;
			}
			else
			{
				sl = NPResources.NPResourceUtilities.GetUIString("IDS_ABBREV_MILES");
				llen = scaleImp * 1609.344;
			}

			// Bar length in pixels, relative to a 100 px reference for the metric scale. For scale
			// 1000 and scaleImp 3000 ft: 3000 * 0.3048 = 914.4 m, 914.4 / 1000 * 100 = 91.44,
			// rounded to 91 px.
			double fl = llen / scale * 100;
			fl = Math.Floor(fl + 0.5);

			PathFigure pathFigure = new PathFigure();
			pathFigure.Segments.Add(new LineSegment(new Point(0, 0), false));
			pathFigure.Segments.Add(new LineSegment(new Point(fl, 0), true));
			pathFigure.Segments.Add(new LineSegment(new Point(fl, -10), true));
			PathGeometry pg = new PathGeometry();
			pg.Figures.Add(pathFigure);
			imperialScale.Data = pg;

			if (Math.Floor(scaleImp) != scaleImp)
				format = "{0:n1} {1}";
			ScaleTextMiles.Text = string.Format(format, scaleImp, sl);
		}

		/// <summary>
		/// Adds the item to the manager at once, marks it as the item to select, expands the tree
		/// to it and animates the map there; the later data-layer add for it is skipped by
		/// OnNewGeoItemsImpl.
		/// </summary>
		public void ShowItemOnMapCommand(IMItem item)
		{
			NPUIGlobals.MainWindow.ItemToSelect = item;
			clrSel = true;
			itemsManager.AddGeoObj(new GeoObject(item.GUID,
					(double)(item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"]),
					(double)(item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"])));
			if (!renderingOn || !doNotRender)
				UpdateMapItemsList();
			CheckObjectCounts();
			UpdateObjectsListCount();
			MainWindow.ExpandTree(NPUIGlobals.MainWindow.ItemToSelect);
			MoveToItem(item);
		}

		public void ShowItemInPhotosListCommand(String guid)
		{
			shownListItem = guid;
		}

		private void Nav_ScaleChanged(object sender, RoutedEventArgs e)
		{
			if (map != null)
			{
				uint newScale = ((e as ScaleChangedEventArgs).Scale);
				// Above 30000 the 3D mode is left for normal and its switch disabled.
				bool god = newScale > 30000;
				if (god && MapMode3D)
				{
					MapModeNormal = true;
				}
				Mode3DBox.IsEnabled = !god;
				// Keeps the main window slider mirrored to the navigator slider.
				NPUIGlobals.MainWindow.ZoomSlider.Value = Nav.ScaleMax - Nav.ScaleSlider.Value;
				uint curScale = map.scale;
				map.set_scale(newScale, MapWrapper.Map.Movement.eAnimated);
				if (doNotRender == false)
				{
					StartRendering();
				}
				SetScaleText(newScale, (e as ScaleChangedEventArgs).ScaleImp);
				ClearSelection();
			}
		}

		/// <summary>
		/// While a detail view is shown, resizes leave the render buffer alone; it is created again
		/// on the next resize with the map visible.
		/// </summary>
		private void PageMap_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			if (map != null && currentSubView == ENPViewType.None)
			{
				map.create_render_buffer((uint)ImageCanvas.ActualWidth, (uint)ImageCanvas.ActualHeight);
				map.invalidate();
				StartRendering();
			}
		}

		/// <summary>
		/// Returns true and animates back to the last good view when a pole comes too far in: north
		/// pole below half height, or south pole above two thirds of it. On a 600 px canvas, north
		/// at y 301 or south at y 399 triggers this.
		/// </summary>
		private bool CheckMap()
		{
			GeoCoordinates topLeft = new GeoCoordinates(89.9, 0);
			PixelCoordinates topPos = map.to_pixel(topLeft);
			if (topPos.y > ImageCanvas.ActualHeight / 2 && MapMode3D == false)
			{
				if (lastGoodCenter != null)
				{
					if (lastGoodScale != MapWrapper.Map.IGNORE_SCALE)
						Nav.MapSlider.Value = lastGoodSliderValue;
					map.move_to(lastGoodCenter, MapWrapper.Map.Movement.eAnimated, lastGoodScale, MapWrapper.Map.IGNORE_ORIENTATION);
				}
				return true;
			}

			topLeft = new GeoCoordinates(-89.9, 0);
			topPos = map.to_pixel(topLeft);
			if (topPos.y < ImageCanvas.ActualHeight - ImageCanvas.ActualHeight / 3 && MapMode3D == false)
			{
				if (lastGoodCenter != null)
				{
					if (lastGoodScale != MapWrapper.Map.IGNORE_SCALE)
						Nav.MapSlider.Value = lastGoodSliderValue;
					map.move_to(lastGoodCenter, MapWrapper.Map.Movement.eAnimated, lastGoodScale, MapWrapper.Map.IGNORE_ORIENTATION);
				}
				return true;
			}

			// Otherwise the current centre, scale and slider value become the new last good view;
			// IGNORE_SCALE does not overwrite the slider value.
			lastGoodCenter = map.center;
			lastGoodScale = Nav.Scale;
			if (lastGoodScale != MapWrapper.Map.IGNORE_SCALE)
				lastGoodSliderValue = Nav.MapSlider.Value;

			return false;

		}

		public GeoCoordinates ConvertToGeo(Point pt)
		{
			if (map != null)
			{
				return map.to_geo(new PixelCoordinates((int)pt.X, (int)pt.Y));
			}
			return null;
		}

		/// <summary>
		/// Moves only when both lat and long exist, keeping the scale, and disables CheckMap until
		/// the animation settles.
		/// </summary>
		public void MoveToItem(IMItem item)
		{
			if (item.Properties.KeyExists("lat", "http://www.w3.org/2003/01/geo/wgs84_pos#")
				&& item.Properties.KeyExists("long", "http://www.w3.org/2003/01/geo/wgs84_pos#"))
			{
				double lat = (double)(item.Properties["lat", "http://www.w3.org/2003/01/geo/wgs84_pos#"]);
				double lon = (double)(item.Properties["long", "http://www.w3.org/2003/01/geo/wgs84_pos#"]);
				GeoCoordinates gc = new GeoCoordinates(lat, lon);
				checkDisabled = true;
				map.move_to(gc, MapWrapper.Map.Movement.eAnimated, MapWrapper.Map.IGNORE_SCALE, MapWrapper.Map.IGNORE_ORIENTATION);
				StartRendering();
			}
		}

		/// <summary>
		/// The popup needs 300 px above the marker on screen, 250 for a single item. If the marker
		/// is higher, the map pans first, and Render toggles the popup afterwards.
		/// </summary>
		public void OpenStackViewer(MapItem m)
		{
			PixelCoordinates pc = map.to_pixel(new GeoCoordinates(m.lat, m.lon));
			Point pt = ImageCanvas.TranslatePoint(new Point(pc.x, pc.y), NPUIGlobals.MainWindow);
			Point sc = NPUIGlobals.MainWindow.PointToScreen(pt);
			double delta = 300;
			if (m.Count == 1)
				delta = 250;
			// With the marker at screen y 100 and delta 300 the map pans by (0, -200), which moves
			// the marker 200 px down.
			if (sc.Y - delta < 0)
			{
				map.pan(new PixelCoordinates(0, (int)-(delta - sc.Y)));
				StartRendering();
				togglePopup = m;
			}
			else
			{
				m.TogglePopup();
			}
		}

		private void MapFinderControl_SaveLocation(object sender, RoutedEventArgs e)
		{
			SaveLocation(false);
		}

		void FinderBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (FinderBox.Visibility == Visibility.Hidden)
			{
				SearchPin.Visibility = Visibility.Hidden;
			}
		}
		void FinderBox_MoveTo(object sender, RoutedEventArgs e)
		{
			if (e is MoveToEventArgs)
			{
				// GeoLocation carries latitude in X and longitude in Y; the pin is drawn with its
				// bottom-right corner at the canvas centre, where the map is moving to.
				Point p = (e as MoveToEventArgs).GeoLocation;

				checkDisabled = true;
				pinLat = p.X;
				pinLon = p.Y;
				map.move_to(new GeoCoordinates(p.X, p.Y), MapWrapper.Map.Movement.eAnimated, (e as MoveToEventArgs).Scale, MapWrapper.Map.IGNORE_ORIENTATION);

				double cwidth = extras_canvas.ActualWidth / 2;
				double cheight = extras_canvas.ActualHeight / 2;

				Canvas.SetTop(SearchPin, cheight - SearchPin.ActualHeight);
				Canvas.SetLeft(SearchPin, cwidth - SearchPin.ActualWidth);
				SearchPin.Visibility = Visibility.Visible;

				StartRendering();
			}
		}
		/// <summary>
		/// Shows or hides the search dialog, and initialises it the first time if Init's
		/// Render-priority post has not yet done so.
		/// </summary>
		private void Nav_FinderClick(object sender, RoutedEventArgs e)
		{
			if (FinderBox.IsVisible == true)
			{
				FinderBox.Hide();
			}
			else
			{
				FinderBox.Show();
			}
			if (FinderBox.InitDone == false)
				FinderBox.Init(map, mapModel, Places);
		}

		/// <summary>
		/// If guid is in some marker's ordered stack, that stack is returned. If a marker's own
		/// GUID matches, all geo object GUIDs are returned. Otherwise the photos list's full GUID
		/// list is returned if it contains guid, or an empty list.
		/// </summary>
		public List<String> GetItemsForSlideshow(String guid)
		{
			bool afterPin = false;
			List<String> res = new List<String>();
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					MapItem mi = (MapItem)c;
					List<String> stackGUIDS = mi.GetOrderedGUIDS();
					if (stackGUIDS.Contains(guid))
					{
						return stackGUIDS;
					}
					if (mi.GUID.Equals(guid))
					{
						afterPin = false;
						foreach (GeoObject g in itemsManager.GeoObjects)
						{
							if (afterPin == false && g.GUID.Equals(guid))
							{
								afterPin = true;
							}
							res.Add(g.GUID);
						}
						if (afterPin == false)
						{
							res = new List<String>();
						}
						return res;
					}
				}
			}
			afterPin = false;
			foreach (NPObject c in PhotosList.ListBox.Items)
			{
				if (afterPin == false && c.GUID.Equals(guid))
				{
					afterPin = true;
				}
			}
			if (afterPin == true)
			{
				foreach (NPObject c in PhotosList.ListBox.Items)
				{
					res.Add(c.GUID);
				}
			}
			return res;
		}

		private void Nav_DirectionChanged(object sender, RoutedEventArgs e)
		{
			if (e is DirectionChangedEventArgs)
			{
				MapNavigator.Direction dir = ((e as DirectionChangedEventArgs).Dir);
				PixelCoordinates pan = null;
				switch (dir)
				{
					case MapNavigator.Direction.Up:
						pan = new PixelCoordinates(0, -(int)MapImage.ActualHeight / 4);
						break;
					case MapNavigator.Direction.Down:
						pan = new PixelCoordinates(0, (int)MapImage.ActualHeight / 4);
						break;
					case MapNavigator.Direction.Left:
						// Each navigator arrow pans by a quarter of the image height, on both
						// axes.
						pan = new PixelCoordinates(-(int)MapImage.ActualHeight / 4, 0);
						break;
					case MapNavigator.Direction.Right:
						pan = new PixelCoordinates((int)MapImage.ActualHeight / 4, 0);
						break;
				}
				if (pan != null)
				{
					map.pan(pan);
					StartRendering();
				}
			}
		}

		/// <summary>
		/// The joystick gives fractions of the image size, scaled here to pixels; steps under 1 px
		/// are ignored, and nothing moves while a render is in progress.
		/// </summary>
		private void Nav_MoveTo(object sender, RoutedEventArgs e)
		{
			if (e is MoveToEventArgs && Nav.JoyStickDragging == true && !renderingOn)
			{
				Point p = (e as MoveToEventArgs).PointTo;
				p.X = p.X * MapImage.ActualWidth;
				p.Y = p.Y * MapImage.ActualHeight;
				if (Math.Abs(p.X) < 1 && Math.Abs(p.Y) < 1)
				{
					return;
				}
				map.pan(new PixelCoordinates((int)p.X, (int)p.Y));
				StartRendering();
			}
		}

		private void StartRendering()
		{
			CloseMapItemPopups(null);
			// Hidden means the search was closed; visible or collapsed means a pin exists, and it
			// is shown only while its bottom-right anchor lies inside extras_canvas.
			if (SearchPin.Visibility == Visibility.Visible || SearchPin.Visibility == Visibility.Collapsed)
			{
				PixelCoordinates pinCoordinates = map.to_pixel(PinLocation);

				if (pinCoordinates.x - SearchPin.Width < 0 || pinCoordinates.y - SearchPin.Height < 0 || pinCoordinates.x > extras_canvas.ActualWidth || pinCoordinates.y > extras_canvas.ActualHeight)
				{
					SearchPin.Visibility = Visibility.Collapsed;
				}
				else
				{
					SearchPin.Visibility = Visibility.Visible;
				}

				Canvas.SetTop(SearchPin, pinCoordinates.y - SearchPin.ActualHeight);
				Canvas.SetLeft(SearchPin, pinCoordinates.x - SearchPin.ActualWidth);
			}

			// Only the first request queues OnIdle; later calls while renderingOn is set only
			// update the pin and close popups.
			if (renderingOn == false)
			{
				renderingOn = true;
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new RenderDelegate(OnIdle));
			}
		}

		/// <summary>
		/// The callback for the maps rendering.
		/// </summary>
		public void OnIdle()
		{
			// After the first pass at Normal priority, further passes go at ApplicationIdle, so
			// input and layout run between frames; without a network the loop ends after one pass.
			try
			{
				Render();
				if (renderingOn && networkAvailable)
				{
					Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new RenderDelegate(OnIdle));
				}
				if (renderingOn && !networkAvailable)
				{
					renderingOn = false;
				}
			}
			catch (Exception ex)
			{
				NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
			}
		}

		public delegate void RenderDelegate();

		/// <summary>
		/// <see cref="OnIdle"/>
		/// </summary>
		private void Render()
		{
			// Nothing is drawn before the map exists and canRender is set.
			if (map == null || canRender == false)
			{
				return;
			}
			if (waitimage.Visibility == Visibility.Visible)
			{
				waitimage.Visibility = Visibility.Collapsed;
				ImageCanvas.Visibility = Visibility.Visible;
				extras_canvas.Visibility = Visibility.Visible;
			}
			// The invalidated state is read before draw, which resets it; it decides whether the
			// item layout data is recomputed.
			bool invalid = map.is_invalidated();
			// Skipped after programmatic moves, so an animation to a place near a pole is not
			// pulled back.
			if (checkDisabled == false)
			{
				CheckMap();
			}

			map.draw();

			if (invalid == true)
			{
				itemsManager.UpdateMapRelatedData(map, new Size(ImageCanvas.ActualWidth, ImageCanvas.ActualHeight), mapItemPixelSize);
			}

			// Single-view maps that still need data keep the loop running; otherwise rendering is
			// marked done and a pending double-click zoom is applied to the slider.
			if (map.type == MapOptions.MapType.eSingleView && map.need_map_data())
			{
				mapModel.poll_map_data();
			}
			else
			{
				renderingOn = false;

				if (scaleWhenReady != uint.MaxValue)
				{
					Nav.ScaleSlider.Value = scaleWhenReady;
					scaleWhenReady = uint.MaxValue;
				}
			}
			// Animations leave the map invalidated, which keeps the loop running for another pass.
			if (map.is_invalidated())
			{
				renderingOn = true;
			}

			// Once idle, the pole check is allowed again.
			if (!renderingOn)
				checkDisabled = false;

			// get the map image
			BitmapSource src = map.bitmap_source;

			// and finally show it...
			if (src != null)
			{
				// The sky band is only meaningful in 2D. Each frame updates the navigator scale,
				// the saved centre and the markers.
				if (!MapMode3D)
				{
					UpdateSky();
				}
				MapImage.Source = src;
				Nav.Scale = map.scale;
				currScale = Nav.Scale;
				GeoCoordinates c = map.center;
				currLat = c.latitude;
				currLon = c.longitude;
				UpdateMapItemsList();
			}
			if (renderingOn == false)
			{
				if (transformCenterSet)
				{
					map.transform_center = new PixelCoordinates((int)MapImage.ActualWidth / 2, (int)MapImage.ActualHeight / 2);
					transformCenterSet = false;
				}

				if (togglePopup != null)
				{
					togglePopup.TogglePopup();
					if (reopenStackViewer && selectedItemStackViewer >= 0)
					{
						togglePopup.StackViewer.SelectImage(selectedItemStackViewer);
						selectedItemStackViewer = -1;
						reopenStackViewer = false;
					}
					togglePopup = null;
				}
				if (copyrightRefreshed && Mouse.LeftButton == MouseButtonState.Released)
				{
					copyrightRefreshed = false;
					Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new CopyrightDelegate(OnIdleCopyright));
				}
			}
		}

		/// <summary>
		/// If the north pole lies on or below the top edge, the band covers 0..y; for example, a
		/// pole at y 120 gives a 120 px band at the top. Otherwise the band runs from the south
		/// pole down to the bottom, or has height 0.
		/// </summary>
		private void UpdateSky()
		{
			skyArea.Width = ImageCanvas.ActualWidth;
			PixelCoordinates pc = map.to_pixel(NorthCoords);
			if (pc.y >= 0)
			{
				skyArea.Height = pc.y;
				Canvas.SetLeft(skyArea, 0);
				Canvas.SetTop(skyArea, 0);
			}
			else
			{
				pc = map.to_pixel(SouthCoords);
				if (pc.y <= ImageCanvas.ActualHeight)
				{
					skyArea.Height = ImageCanvas.ActualHeight - pc.y;
					Canvas.SetLeft(skyArea, 0);
					Canvas.SetTop(skyArea, pc.y);
				}
				else
				{
					skyArea.Height = 0;
				}
			}

		}
		public delegate void CopyrightDelegate();

		/// <summary>
		/// <see cref="OnIdle"/>
		/// </summary>
		private void OnIdleCopyright()
		{
			// Runs at ApplicationIdle; the flag is set again so that the next settled render can
			// queue another refresh.
			Copyright.Text = map.view_copyright;
			copyrightRefreshed = true;
		}

		/// <summary>
		/// Handles the listbox selectionchanged event.
		/// </summary>
		private void PhotosList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A change that removed nothing just after Ctrl+A selects everything, map markers
			// included, and copies all list GUIDs into selectedItems.
			if (e.RemovedItems.Count == 0 && selectall)
			{
				SelectAll();
				selectall = false;
				foreach (NPObject npo in PhotosList.ListBox.Items)
				{
					if (!selectedItems.Contains(npo.GUID))
					{
						selectedItems.Add(npo.GUID);
					}
				}
			}
			else
			{
				selectall = false;
				// A single plain click replaces the selection and clears the map markers; with
				// Ctrl or Shift the list changes are merged into selectedItems.
				if (e.AddedItems.Count == 1 &&
					!Keyboard.IsKeyDown(Key.RightCtrl) &&
					!Keyboard.IsKeyDown(Key.LeftCtrl) &&
					!Keyboard.IsKeyDown(Key.RightShift) &&
					!Keyboard.IsKeyDown(Key.LeftShift))
				{
					selectedItems.Clear();
					ClearMapSelection(false);
				}
				foreach (NPObject npo in e.AddedItems)
				{
					if (!selectedItems.Contains(npo.GUID))
					{
						selectedItems.Add(npo.GUID);
					}
				}
				foreach (NPObject npo in e.RemovedItems)
				{
					if (selectedItems.Contains(npo.GUID))
					{
						selectedItems.Remove(npo.GUID);
					}
				}
			}
			NPUIGlobals.SelectionChanged();
		}

		private void Image_MouseDoubleClick(object sender, RoutedEventArgs e)
		{
			stopwatch.Reset();
			fastclick = false;
			Point point = (e as MouseEventArgs).GetPosition(ImageCanvas);
			uint s = 0;
			// Zooms in four slider steps around the clicked point, but not below step 0. Slider 10
			// gives step 6, slider 3 gives step 0; the slider is set when rendering settles.
			if (Nav.ScaleSlider.Value >= 4)
			{
				s = (uint)Nav.ScaleSlider.Value - 4;
			}

			map.move_to(new PixelCoordinates((int)point.X, (int)point.Y), MapWrapper.Map.Movement.eAnimated, Nav.GetScale(s), MapWrapper.Map.IGNORE_ORIENTATION);
			scaleWhenReady = s;
			StartRendering();
		}

		private void Image_MouseMove(object sender, MouseEventArgs e)
		{
			fastclick = false;
			if (MapImage.IsMouseCaptured == true)
			{
				// With a band active the rectangle spans from the press point to the cursor, and
				// markers are reselected live.
				if (rubberbanding == true)
				{
					Point p = e.GetPosition(MapImage);
					double ex = Math.Abs(mouseLeftDownPoint.X - p.X);
					double why = Math.Abs(mouseLeftDownPoint.Y - p.Y);
					double left = Math.Min(mouseLeftDownPoint.X, p.X);
					double top = Math.Min(mouseLeftDownPoint.Y, p.Y);
					selRect.Width = ex;
					selRect.Height = why;
					Canvas.SetLeft(selRect, left);
					Canvas.SetTop(selRect, top);
					SelectMapItems(selRect);
				}
				else
				{
					stopwatch.Reset();
					CloseMapItemPopups(null);
					// Pans by the mouse movement since the last event, so the map follows the
					// cursor; any open popup is closed first.
					double x = lastMPos.X - (e.GetPosition(MapImage)).X;
					double y = lastMPos.Y - (e.GetPosition(MapImage)).Y;
					lastMPos = e.GetPosition(MapImage);
					PixelCoordinates panAmount = new PixelCoordinates((int)x, (int)y);
					map.pan(panAmount);
					StartRendering();
				}
			}
		}

		/// <summary>
		/// Alt plus a press starts a band selection with mouse capture, and nothing else happens.
		/// </summary>
		private void Image_MouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
			{
				rubberbanding = true;
				mouseLeftDownPoint = e.GetPosition(MapImage);
				Canvas.SetTop(selRect, mouseLeftDownPoint.Y);
				Canvas.SetLeft(selRect, mouseLeftDownPoint.X);
				selRect.Width = 1;
				selRect.Height = 1;
				selRect.Visibility = Visibility.Visible;
				e.Handled = true;
				MapImage.CaptureMouse();
				return;
			}
			// Presses over a popup window are left to it; a press on a marker selects it alone
			// unless Ctrl is held, and Ctrl is handled on release.
			if (PopupHitTest(e))
				return;
			this.Focus();
			MapItem mi = GetMouseItem(e);
			if (mi != null)
			{
				if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
				{
					ClearSelection();
					mi.IsSelected = true;
				}
				else
				{
					fastclick = false;
					return;
				}
				UpdateItemSelection(mi);

				NPUIGlobals.SelectionChanged();
				fastclick = false;
				lastMPos = e.GetPosition(MapImage);
			}
			else
			{
				ClearSelection();

				// Empty map: the first press of a possible double click captures the mouse and
				// starts timing; when fastclick is set, the press is not reset, so the release can
				// measure both clicks.
				if (!fastclick)
				{
					lastMPos = firstMPos = e.GetPosition(MapImage);
					MapImage.CaptureMouse();
					stopwatch.Reset();
					stopwatch.Start();
				}
			}
		}

		/// <summary>
		/// Release order: end a band, Ctrl-toggle a marker, ignore popups, treat a fast second
		/// release as a double click, treat a long press without movement as a recentre, otherwise
		/// arm fastclick.
		/// </summary>
		private void Image_MouseLeftButtonUp(object sender, MouseEventArgs e)
		{
			MapImage.ReleaseMouseCapture();
			if (rubberbanding == true)
			{
				selRect.Visibility = Visibility.Hidden;
				rubberbanding = false;
				return;
			}
			MapItem mi = GetMouseItem(e);
			if (mi != null && !PopupHitTest(e))
			{
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					mi.IsSelected = !mi.IsSelected;
					UpdateItemSelection(mi);
					NPUIGlobals.SelectionChanged();
					fastclick = false;
				}
				return;
			}
			if (PopupHitTest(e))
			{
				fastclick = false;
				stopwatch.Reset();
				return;
			}
			// Elapsed time runs from the first press, so both clicks must fit within 400 ms.
			if (fastclick && stopwatch.ElapsedMilliseconds <= 400)
			{
				Image_MouseDoubleClick(sender, e);
				return;
			}
			// A press held longer than 400 ms without a drag moves the clicked point to the
			// centre.
			if (lastMPos == firstMPos && stopwatch.ElapsedMilliseconds > 400 && mi == null && !PopupHitTest(e))
			{
				GeoCoordinates g = map.to_geo(new PixelCoordinates((int)lastMPos.X, (int)lastMPos.Y));
				map.move_to(g, MapWrapper.Map.Movement.eAnimated, MapWrapper.Map.IGNORE_SCALE, MapWrapper.Map.IGNORE_ORIENTATION);
				StartRendering();
				return;
			}
			fastclick = true;

			if (copyrightRefreshed)
			{
				copyrightRefreshed = false;
				Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new CopyrightDelegate(OnIdleCopyright));
			}
		}

		private void Image_MouseRightButtonDown(object sender, MouseEventArgs e)
		{
			MapItem mi = GetMouseItem(e);
			bool popupOpen = PopupHitTest(e);
			if (mi != null && !popupOpen)
			{
				// Right-clicking an unselected marker without Ctrl selects it alone, its stack
				// GUIDs are added, and the context menu opens on the map.
				if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !mi.IsSelected)
				{
					ClearSelection();
					mi.IsSelected = true;
				}
				if (mi.IsSelected && !selectedItems.Contains(mi.GUID))
				{
					selectedItems.AddRange(GetStackGUIDS(mi.GUID));
				}
				else if (!mi.IsSelected)
				{
					foreach (String guid in GetStackGUIDS(mi.GUID))
					{
						selectedItems.Remove(guid);
					}
				}

				NPUIGlobals.SelectionChanged();
				fastclick = false;
				MapImage_ContextMenuOpening(MapImage, null);
				MapImage.ContextMenu.IsOpen = true;
				return;
			}
			if (!popupOpen)
				ClearSelection();
		}

		#region SourceTree
		/// <summary>
		/// A new source drops all map and list data and any pending show requests; the list scroll
		/// resets when the page is loaded.
		/// </summary>
		private void SourceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			showOnTop = null;
			shownListItem = null;
			InvalidateCache();
			e.Handled = true;
			if (IsLoaded)
				PhotosList.ResetHorizontalOffset();
		}

		public IMDataStore GetDS()
		{
			return DataStoreLib.MDataStoreUtils.DataStore;
		}

		/// <summary>
		/// Handles the selection changed event of the source treeview
		/// </summary>
		public void SourceSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
		}

		private void SelectionChanged(object sender, SelectionChangedEventArgs args)
		{
		}



		#endregion // SourceTree

		public void SaveLocation(bool fromContextMenu)
		{
			GeoCoordinates center;
			// From the context menu the first selected geo object wins, then the right-click
			// point; otherwise the map centre. If the selected GUID has no geo object, nothing is
			// saved.
			if (fromContextMenu)
			{
				if (selectedItems != null && selectedItems.Count > 0)
				{
					GeoObject go = itemsManager.GetGeoObj(selectedItems[0]);
					if (go != null)
						center = new GeoCoordinates(go.latitude, go.longitude);
					else
						return;
				}
				else
					center = contextMenuPoint;
			}
			else
				center = map.center;
			contextMenuPoint = null;



			MapWrapper.LocationInfo locationinfo = null;
			listener.Clear();
			// Reverse geocoding blocks like the start-up geocoding; without a result the
			// description stays the coordinate string.
			ErrorCode error = finder.begin_reverse_geocoding(center, listener);
			if (error == ErrorCode.none)
			{
				// Blocks the UI thread with 50 ms sleeps until reverse geocoding has finished, for at
				// most 30 s.
				Stopwatch timeout = Stopwatch.StartNew();
				while (listener.done() == false && timeout.ElapsedMilliseconds <= 30000)
				{
					finder.poll_reverse_geocoding();
					Thread.Sleep(50);
				}

				MapWrapper.LocationInfo[] li = listener.location;
				if (li != null)
				{
					locationinfo = li[0];
				}
			}

			string checkDesc = ApplicationUtilities.GetLatitudeString(center.latitude) + " " + ApplicationUtilities.GetLongitudeString(center.longitude);
			if (locationinfo != null)
			{
				uint curScale = map.scale;
				MapSearchResult res = new MapSearchResult(locationinfo, center);
				string tempDesc;
				// Detail follows zoom: above scale 500 the city, above 100 the street, otherwise
				// the full address; a country code is appended when both parts are present.
				if (curScale > 500)
					tempDesc = res.Addr_CityName;
				else if (curScale > 100)
					tempDesc = res.FormattedAddressStreet;
				else
					tempDesc = res.FormattedAddress;

				if (tempDesc != "" && res.Addr_CountryCode != "")
				{
					tempDesc = tempDesc + ", " + res.Addr_CountryCode;
				}
				if (tempDesc.Length > 0)
				{
					checkDesc = tempDesc;
				}
			}

			// Nothing is saved when an entry has the same description, coordinates and scale.
			foreach (MapVisitedPlace prevPlace in Places)
			{
				if (prevPlace.Description == checkDesc && prevPlace.Latitude == center.latitude && prevPlace.Longitude == center.longitude && prevPlace.Scale == map.scale)
					return;
			}
			Places.Add(new MapVisitedPlace(checkDesc, center, map.scale, DateTime.Now));
		}

		/// <summary>
		/// Same lookup and naming as SaveLocation, returned without storing.
		/// </summary>
		public string GetLocationDescription(GeoCoordinates center)
		{
			MapWrapper.LocationInfo locationinfo = null;
			listener.Clear();
			ErrorCode error = finder.begin_reverse_geocoding(center, listener);
			if (error == ErrorCode.none)
			{
				Stopwatch timeout = Stopwatch.StartNew();
				while (listener.done() == false && timeout.ElapsedMilliseconds <= 30000)
				{
					finder.poll_reverse_geocoding();
					Thread.Sleep(50);
				}

				MapWrapper.LocationInfo[] li = listener.location;
				if (li != null)
				{
					locationinfo = li[0];
				}
			}

			string checkDesc = ApplicationUtilities.GetLatitudeString(center.latitude) + " " + ApplicationUtilities.GetLongitudeString(center.longitude);
			if (locationinfo != null)
			{
				uint curScale = map.scale;
				MapSearchResult res = new MapSearchResult(locationinfo, center);
				string tempDesc;
				if (curScale > 500)
					tempDesc = res.Addr_CityName;
				else if (curScale > 100)
					tempDesc = res.FormattedAddressStreet;
				else
					tempDesc = res.FormattedAddress;

				if (tempDesc != "" && res.Addr_CountryCode != "")
				{
					tempDesc = tempDesc + ", " + res.Addr_CountryCode;
				}
				if (tempDesc.Length > 0)
				{
					checkDesc = tempDesc;
				}
			}
			return checkDesc;
		}

		private static MapVisitedPlaces GetPlaces(string path)
		{
			MapVisitedPlaces places;
			XmlSerializer SerializerObj = new XmlSerializer(typeof(MapVisitedPlaces));
			try
			{
				// A missing or unreadable file gives an empty list, so callers always get a
				// collection.
				if (File.Exists(path))
				{
					// Read the existing file
					FileStream ReadFileStream = new FileStream(path, FileMode.Open);

					// Load the object saved above by using the Deserialize function
					places = (MapVisitedPlaces)SerializerObj.Deserialize(ReadFileStream);
					ReadFileStream.Close();
					ReadFileStream = null;
				}
				else
				{
					places = new MapVisitedPlaces();
				}
			}
			catch (Exception)
			{
				// the file could not be read -> start with an empty list
				places = new MapVisitedPlaces();
			}
			return places;
		}

		/// <summary>
		/// Merges by Guid. A loaded place is added when it is unknown, and replaces the present one
		/// when newer by LastModifiedTime. The additions are posted to the dispatcher so that the
		/// bound collection changes on the UI thread.
		/// </summary>
		public void LoadPlaces(string strPlacesFile)
		{
			MapVisitedPlaces newPlaces = GetPlaces(strPlacesFile);

			MapVisitedPlaces toAddPlaces = new MapVisitedPlaces();
			// The dictionary also takes in accepted entries, so a Guid repeated in the file is
			// added again only if the later copy is newer.
			MapVisitedPlaceDict currentPlaces = new MapVisitedPlaceDict(Places);
			foreach (MapVisitedPlace loadedPlace in newPlaces)
			{
				if (!currentPlaces.ContainsKey(loadedPlace.Guid) || loadedPlace.LastModifiedTime > currentPlaces[loadedPlace.Guid].LastModifiedTime)
				{
					toAddPlaces.Add(loadedPlace);
					currentPlaces[loadedPlace.Guid] = loadedPlace;
				}
			}

			Dispatcher.BeginInvoke(DispatcherPriority.Background, new NoParamDelegate(() =>
			{
				try
				{
					foreach (MapVisitedPlace placeToAdd in toAddPlaces)
					{
						// A newer copy replaces the place with its Guid.
						int index = Places.IndexOf(Places.FirstOrDefault(p => p.Guid == placeToAdd.Guid));
						if (index >= 0)
							Places[index] = placeToAdd;
						else
							Places.Add(placeToAdd);
					}
				}
				catch (Exception ex)
				{
					NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
				}
			}));
		}

		private bool SavePlaces()
		{
			return SavePlaces(PlacesFile, Places, false);
		}

		private bool SavePlaces(bool bCreateBackup)
		{
			return SavePlaces(PlacesFile, Places, bCreateBackup);
		}

		public bool SavePlaces(string strPlacesFile)
		{
			return SavePlaces(strPlacesFile, Places, false);
		}
		public bool SavePlaces(string strPlacesFile, bool bCreateBackup)
		{
			return SavePlaces(strPlacesFile, Places, bCreateBackup);
		}

		private static bool SavePlaces(string path, MapVisitedPlaces placesToSave, bool bCreateBackup)
		{
			// Writes the XML only for a non-empty list and a non-empty path, copying the old file
			// to path + ".bak" first when asked; true only after a write.
			if (placesToSave.Count > 0 && path != null && path.Length > 0)
			{
				if (bCreateBackup == true)
				{
					try
					{
						if (File.Exists(path))
						{
							File.Copy(path, path + ".bak", true);
						}
					}
					catch (FileNotFoundException)
					{
					}
				}
				XmlSerializer serializer = new XmlSerializer(typeof(MapVisitedPlaces));
				TextWriter textWriter = new StreamWriter(path);
				serializer.Serialize(textWriter, placesToSave);
				textWriter.Close();
				return true;
			}
			else if (placesToSave.Count <= 0)
			{
				// check if places file existed and delete it if it did
				if (File.Exists(path))
				{
					try
					{
						File.Delete(path);
					}
					catch (FileNotFoundException)
					{
					}
				}
			}
			// An empty list deletes the places file instead of writing an empty one.
			return false;
		}

		/// <summary>
		/// Only ever sets the selected look; clearing is left to ClearMapSelection.
		/// </summary>
		private void SelectMapItem(MapItem item)
		{
			if (allSelected || selectedItems.Contains(item.GUID))
			{
				item.IsSelected = true;
			}
		}

		/// <summary>
		/// A selected marker whose GUID is not yet listed adds its whole stack. For a stack of A,
		/// B, C, selecting adds three GUIDs and deselecting removes all three.
		/// </summary>
		private void UpdateItemSelection(MapItem item)
		{
			if (item.IsSelected && !selectedItems.Contains(item.GUID))
			{
				selectedItems.AddRange(GetStackGUIDS(item.GUID));
			}
			else if (!item.IsSelected)
			{
				foreach (String guid in GetStackGUIDS(item.GUID))
				{
					selectedItems.Remove(guid);
				}
			}
		}

		/// <summary>
		/// Gets the items that are currently selected
		/// </summary>
		/// <param name="justOne">Requests for only one selected item to be returned</param>
		/// <returns>A list of the guids of the selected items</returns>
		public List<string> GetSelectedItems(bool justOne)
		{
			// Depend on active view to determine how to get the selected items...
			switch (currentSubView)
			{
				// With the map shown, justOne gives a copy of the first GUID, and otherwise the
				// selectedItems field itself is returned; under the detail view its own selection
				// is used.
				case ENPViewType.None:
					if (justOne && selectedItems.Count > 0)
					{
						return selectedItems.GetRange(0, 1);
					}
					else
					{
						return selectedItems;
					}
				case ENPViewType.DetailedView:
					if (DetailView != null)
					{
						return DetailView.GetSelectedItems();
					}
					break;
			}

			// else return empty list
			return new List<String>();
		}

		/// <summary>
		/// Selects all of the items in the photoslist
		/// </summary>
		public void SelectAll()
		{
			// allSelected makes markers created later show as selected too; selectedItems takes
			// every geo object GUID, and the list selection adds the list rows through its change
			// handler.
			allSelected = true;
			// just select all items in the first column
			selectedItems.Clear();
			foreach (GeoObject go in itemsManager.GeoObjects)
			{
				selectedItems.Add(go.GUID);
			}
			PhotosList.ListBox.SelectAll();
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					(c as MapItem).IsSelected = true;
				}
			}
			NPUIGlobals.SelectionChanged();
		}

		/// <summary>
		/// Clears the map selection
		/// </summary>
		/// <param name="fromList"></param>
		public void ClearMapSelection(bool fromList)
		{
			// Unselects every marker; with fromList true, the stack GUIDs of each marker are
			// removed from selectedItems too.
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					(c as MapItem).IsSelected = false;
					if (fromList)
					{
						List<String> guids = GetStackGUIDS((c as MapItem).GUID);
						foreach (String guid in guids)
						{
							if (selectedItems.Contains(guid))
							{
								selectedItems.Remove(guid);
							}
						}
					}
				}
			}
		}

		public void SelectMapItem(string guid, bool clearStackSelection)
		{
			foreach (UIElement c in ImageCanvas.Children)
			{
				if (c is MapItem)
				{
					MapItem mi = (c as MapItem);
					if (mi.GUID == guid)
					{
						mi.IsSelected = true;
					}
					List<String> guids = GetStackGUIDS(mi.GUID);
					// In a stack viewer that contains the GUID, its image is selected and its
					// index stored in selectedItemStackViewer.
					if (guids.Contains(guid) && mi.StackViewer.imageBox.Items != null)
					{
						if (clearStackSelection)
							mi.StackViewer.imageBox.SelectedItems.Clear();
						int count = 0;
						foreach (NPObject npo in mi.StackViewer.imageBox.Items)
						{
							if (npo.GUID == guid)
							{
								selectedItemStackViewer = count;
								mi.StackViewer.imageBox.SelectedItems.Add(npo);
								break;
							}
							count++;
						}
					}
				}
			}
		}



		/// <summary>
		/// Clears the selection when the map selection and the photoslist selection differ
		/// </summary>
		public void ClearMapSelection()
		{
			if (selectedItems.Count != PhotosList.ListBox.SelectedItems.Count)
			{
				ClearSelection();
			}
		}

		/// <summary>
		/// Clears the selected items
		/// </summary>
		public void ClearSelection()
		{
			// Listeners are told only when something was actually cleared.
			if (SimpleClearSelection() == true)
			{
				NPUIGlobals.SelectionChanged();
			}
		}

		public void ShowSelectedItem()
		{
			if (selectedItems.Count > 0)
			{
				// Compared in lower case. A GUID present in the list scrolls it into view and sets
				// focus; otherwise the map moves to the geo object unless a marker already shows
				// it.
				string guid = selectedItems[0].ToLower();
				bool found = false;
				foreach (NPObject obj in PhotosList.ListBox.Items)
				{
					if (obj.GUID.ToLower() == guid)
					{
						PhotosList.ListBox.ScrollIntoView(obj);
						found = true;
						if (focusAfterSubView != null)
						{
							if (PhotosList.PhotosList.SelectedIndex >= 0)
							{
								ListBoxItem item = PhotosList.PhotosList.ItemContainerGenerator.ContainerFromItem(PhotosList.PhotosList.SelectedItem) as ListBoxItem;
								item.Focus();
							}
							focusAfterSubView = null;
						}
						else
						{
							MapImage.Focus();
						}
						break;
					}
				}
				if (found)
				{
					return;
				}
				foreach (GeoObject go in itemsManager.GeoObjects)
				{
					if (go.GUID.ToLower() == guid && FindMapItemStack(guid) == null)
					{
						map.move_to(new GeoCoordinates(go.latitude, go.longitude), MapWrapper.Map.Movement.eAnimated, MapWrapper.Map.IGNORE_SCALE, MapWrapper.Map.IGNORE_ORIENTATION);
						StartRendering();
						break;
					}
				}

			}
		}

		public void OpenCommand()
		{
			if (ShowOpenInItemView())
			{
				contextMenuPoint = null;
				// Acts on the most recently added GUID, opening the marker of its parent stack: an
				// open popup leads to the detail view, otherwise the stack viewer opens.
				string guid = selectedItems[selectedItems.Count - 1];
				if (guid == null)
					return;

				GeoObject go = itemsManager.GetGeoObj(guid);
				if (go == null)
					return;

				go = itemsManager.GetParent(go);
				if (go == null)
					return;
				MapItem mi = GetMapItem(go.GUID);
				if (mi == null)
					return;
				if (mi.IsOpen)
				{
					OpenSubView(ENPViewType.DetailedView);

				}
				else
				{
					if (CurrentSubView != ENPViewType.DetailedView)
						OpenStackViewer(mi);
				}
			}
			else
			{
				OpenSubView(ENPViewType.DetailedView);
				if (PhotosList.PhotosList.SelectedIndex >= 0)
				{
					ListBoxItem item = PhotosList.PhotosList.ItemContainerGenerator.ContainerFromItem(PhotosList.PhotosList.SelectedItem) as ListBoxItem;
					if (item != null)
						focusAfterSubView = item;
				}
			}
		}

		/// <summary>
		/// Items are opened through the map only when something is selected on the map and nothing
		/// in the list.
		/// </summary>
		public bool ShowOpenInItemView()
		{
			return (selectedItems.Count > 0 && PhotosList.ListBox.SelectedItems.Count <= 0 && !MapImageViewerMenu);
		}

		public bool SimpleClearSelection()
		{
			clrSel = false;
			// Returns false when nothing is selected, so callers can skip the notification.
			if (!allSelected && selectedItems.Count < 1)
			{
				return false;
			}
			allSelected = false;
			selectedItems.Clear();
			ClearMapSelection(false);
			PhotosList.ListBox.SelectedItems.Clear();
			return true;
		}

		public void SetSelectedItems(List<string> itemsToSelect)
		{
			SimpleClearSelection();
			foreach (string guid in itemsToSelect)
			{
				bool found = false;
				foreach (NPObject obj in PhotosList.ListBox.Items)
				{
					if (obj.GUID.ToLower() == guid.ToLower())
					{
						PhotosList.ListBox.SelectedItems.Add(obj);
						found = true;
						break;
					}
				}
				if (!found)
				{
					SelectMapItem(guid, true);
				}
			}
			// After selecting, the caller's list object itself becomes selectedItems.
			selectedItems = itemsToSelect;
			return;
		}

		public void SetSelectedItems(IMEnum itemsToSelect)
		{
			return;
		}

		public void SelectAfterRemoval()
		{
			return;
		}

		public void SaveLastDateFromSelection()
		{
		}

		public bool IsAlbumSelected()
		{
			return false;
		}
		#endregion

		#region ScrollingMouseWheel

		/// <summary>
		/// Keeps the photoslist scroll buttons out of the focus chain and loads
		/// the thumbnails of the visible part of the photoslist
		/// </summary>
		public void PhotoList_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (!scrollbarInitialised)
			{
				// repeat buttons should not take focus now since they
				// are not accessible by keyboard and focus will be out
				// of sight...
				DependencyObject linkedcontentplaceholder = null;
				linkedcontentplaceholder = ApplicationUtilities.FindNextChildElement(typeof(RepeatButton),
				PhotosList.PhotosList, "DecreaseRepeat");
				if (linkedcontentplaceholder != null)
				{
					(linkedcontentplaceholder as FrameworkElement).Focusable = false;
					scrollbarInitialised = true;
				}

				linkedcontentplaceholder = ApplicationUtilities.FindNextChildElement(typeof(RepeatButton),
					PhotosList.PhotosList, "IncreaseRepeat");
				if (linkedcontentplaceholder != null)
				{
					(linkedcontentplaceholder as FrameworkElement).Focusable = false;
				}

			}

			// Thumbnail loading follows the visible part of the list.
			if (objectList == null)
			{
				return;
			}

			// scrolling handles thumbnail fetching
			PopulateListBoxThumbnails((int)e.HorizontalOffset, (int)e.ViewportWidth);
		}

		private int lastOffset = 0;
		private int lastWidth = 0;
		public delegate void PopulateListBoxThumbnailsDelegate(int offset, int width);

		public void PopulateListBoxThumbnails(int offset, int width)
		{
			// Drops thumbnails of the previous window, then requests width + 3 entries from
			// offset. Offset 10 and width 5 load entries 10 to 17.
			for (int i = lastOffset; i < lastOffset + lastWidth + 3 && i < objectList.Count; i++)
			{
				objectList[i].Thumbnail = null;
			}
			List<NPObject> thumbs = new List<NPObject>();
			for (int i = offset; i < offset + width + 3 && i < objectList.Count; i++)
			{
				thumbs.Add(objectList[i]);
			}
			NPThumbnailController.PopulateThumbnails(thumbs);
			lastOffset = offset;
			lastWidth = width;
		}

		#endregion

		#region States etc.

		public bool IsFolderSelected()
		{
			return false;
		}
		public bool IsWebFeedSelected()
		{
			return false;
		}
		public bool IsMDSSourceSelected()
		{
			return false;
		}
		#endregion

		#region SUB-VIEWS

		public void OpenSubView(ENPViewType subView)
		{
			if (subView == ENPViewType.DetailedView && CurrentSubView == ENPViewType.None)
			{
				focusAfterSubView = null;
				NPUIGlobals.LayoutController.SaveSourcesTreeWidth();
				Utilities.Detailview.INPDetailviewObjectProvider objProvider = null;
				if (ActiveMapItem != null)
				{
					objProvider = ActiveMapItem.ObjectProvider;
					ActiveMapItem = null;
				}
				else
				{
					// One list row selected shows the whole list starting at that row; otherwise
					// the selected GUIDs from the first one.
					if (selectedItems.Count == 1 && PhotosList.ListBox.SelectedItems.Count == 1)
					{
						List<String> tempList = new List<string>();
						foreach (NPObject npo in objectList)
						{
							tempList.Add(npo.GUID);
						}
						objProvider = new NPMapGUIDSelectionObjectProvider(tempList, PhotosList.ListBox.SelectedIndex, this);
					}
					else
					{
						objProvider = new NPMapGUIDSelectionObjectProvider(selectedItems, 0, this);
					}
				}
				// An open stack viewer takes precedence over any of the providers above: its
				// ordered GUIDs are shown starting at its selected image.
				reopenStackViewer = CloseMapItemPopup();
				if (reopenStackViewer && openedMapItem != null)
				{
					objProvider = new NPMapGUIDSelectionObjectProvider(openedMapItem.GetOrderedGUIDS(), (selectedItemStackViewer >= 0 ? selectedItemStackViewer : 0), this);
				}
				// Any running slideshow is stopped and an old detail view cleared before a new one
				// is created and shown.
				Stop();
				if (DetailView != null)
				{
					DetailView.Clear();
				}
				DetailViewFrame.Content = null;
				DetailView = null;

				DetailView = new NokiaPhotos.PageDetailview();
				DetailView.ParentView = this; // set reference to us

				DetailViewFrame.Content = DetailView;
				DetailView.SetObjectProvider(objProvider);
				currentSubView = subView;
				DetailView.Focus();
				DetailView.Show();
				HideMainView();
				DetailViewFrame.Visibility = Visibility.Visible;
			}
		}

		public INPSubView GetActiveSubView()
		{
			if (CurrentSubView != ENPViewType.None)
			{
				return DetailView;
			}
			else
			{
				return null;
			}
		}

		public void HideMainView()
		{
			PhotosList.Visibility = Visibility.Collapsed;
			NPUIGlobals.LayoutController.HideMainView();
		}

		public void ShowMainView()
		{
			NPUIGlobals.LayoutController.ShowMainView();
			DetailViewFrame.Visibility = Visibility.Hidden;
			currentSubView = ENPViewType.None;
			NPUIGlobals.ZoomSliderController.Activate(this);
			PhotosList.Visibility = Visibility.Visible;
			// The stack viewer closed for the detail view is marked for reopening; Render toggles
			// its popup once the map has drawn again.
			if (reopenStackViewer)
			{
				foreach (UIElement c in ImageCanvas.Children)
				{
					if (c is MapItem && (c as MapItem).GUID.Equals(openedStackViewerGUID))
					{
						togglePopup = c as MapItem;
						break;
					}
				}
				openedMapItem = null;
				openedStackViewerGUID = null;
			}
		}

		public void SetFocus()
		{
			this.Focus();
		}

		public void OnDeleteCommand()
		{
		}

		public void AddNewItem(string ItemType)
		{
		}

		/// <summary>
		/// Returns the same count as INPView.ItemCount.
		/// </summary>
		public int ItemsInView()
		{
			return ((INPView)this).ItemCount;
		}

		#endregion

		#region INPPlay
		/// <summary>
		/// The map itself plays nothing; Play, Stop and IsPlaying go to the open detail view.
		/// </summary>
		public void Play()
		{
			INPSubView subView = GetActiveSubView();
			if (subView != null)
			{
				subView.Play();
			}
		}

		public void Stop()
		{
			INPSubView subView = GetActiveSubView();
			if (subView != null)
			{
				subView.Stop();
			}
		}

		public bool IsPlaying
		{
			get
			{
				INPSubView subView = GetActiveSubView();
				return subView != null && subView.IsPlaying;
			}
		}
		#endregion INPPlay



		public PageDetailview DetailView
		{
			get
			{
				return _detailview;
			}
			set
			{
				_detailview = value;
			}
		}
		/// <summary>
		/// Read-only; OpenSubView and ShowMainView are the only places that change the sub view.
		/// </summary>
		public ENPViewType CurrentSubView
		{
			get { return currentSubView; }
		}
		public ENPViewType ViewType
		{
			get
			{
				return m_eViewType;
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		private delegate void ItemsDelegate(MEnum items);
		public delegate void NoParamDelegate();
		public delegate void gettingDataDelegate();

		#region Win32 functions
		/// <summary>
		/// Same layout as the Win32 RECT: X and Y hold left and top, so width is Right - X.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECTANGLE
		{
			public int X;
			public int Y;
			public int Right;
			public int Bottom;
		};

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool GetWindowRect(IntPtr hWnd, out RECTANGLE lpRect);

		/// <summary>
		/// Win32 SetWindowPos flags that keep the size and Z order.
		/// </summary>
		const UInt32 SWP_NOSIZE = 0x0001;
		const UInt32 SWP_NOZORDER = 0x0004;

		[DllImport("user32.dll")]
		static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		#endregion
	}
}
