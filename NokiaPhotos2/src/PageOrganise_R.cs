/*
 * Runs the organise page: it requests the selected source's items from the data layer, keeps them
 * as sorted view data, and mirrors that data into an observable collection of tile containers
 * bound to the list. Sources that do not use the data layer bind their own Objects collection
 * instead. Data layer events are checked against the request id in m_GetItemsGuid, then add,
 * update or delete view data under m_objViewDataLock and refresh the containers on the UI thread.
 * Selection is held as a GUID list that SelectionChanged rewrites. currentSubView routes
 * selection, playback and focus calls to either the tile list or a detail page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Automation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Timers;

using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;
using Nokia.Photos;
using Nokia.NokiaPhotos;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Menus;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Utilities.Detailview;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Converters;
using Nokia.PCFramework.UI.Windows;

using WF = System.Windows.Forms;

namespace Nokia.NokiaPhotos
{
	/// <summary>
	/// Organise user page 
	/// </summary>
	public partial class PageOrganise : INPView, INPPlay, INotifyPropertyChanged
	{

		#region Organise page members

		/// <summary>
		/// View of the page.
		/// </summary>
		private const ENPViewType m_eViewType = ENPViewType.OrganizeView;

		/// <summary>
		/// Common signature of AddObjectsToView, UpdateObjectsInView and DeleteObjectsFromView.
		/// HandleDataLayerEvent runs the same view and request-id checks for all three before
		/// handing any of them the event's items and the selected source.
		/// </summary>
		public delegate void NPUpdateObjectsDispatcher(MEnum spEnum, NPSourceItem si);

		/// <summary>
		/// Dispatcher.Invoke and BeginInvoke take a Delegate, so the anonymous methods passed to
		/// them are wrapped in this concrete parameterless type.
		/// </summary>
		private delegate void NoParamDelegate();
		/// <summary>
		/// Signatures match FadeIn and FadeOut (one UIElement) and GrowSize (one Transform).
		/// </summary>
		private delegate void FadeDelegate(UIElement elem);
		private delegate void GrowSizeDelegate(Transform trans);
		private delegate void InitPageDelegate();
	
		/// <summary>
		/// String Comparizion results.
		/// </summary>
		private const int k_Equals = 0;
		/// <summary>
		/// Values match the -1, 0 and 1 that NPSortHelper.SortCompare returns as literals.
		/// </summary>
		private const int k_LessThan = -1;
		private const int k_MoreThan = 1;

	/// <summary>
	/// Save last added / deleted / selected items so that they are reselected
    /// after reloading
	/// </summary>
		private List<string> selectedItems = new List<string>();
	
		/// <summary>
		/// Newest import or creation date among the items selected when SaveLastDateFromSelection
		/// ran. SelectAfterRemoval uses it as a fallback and then resets it; DateTime.MinValue
		/// means nothing is recorded.
		/// </summary>
		private DateTime lastDeleted = DateTime.MinValue;
		/// <summary>
		/// True while no filter session is open. FilteringStarted saves lastSelected only when this
		/// is true, so a series of filter additions and changes keeps the source chosen before the
		/// first one; FilteringEnded sets it back to true.
		/// </summary>
		private bool filteringWasEnded = true;
		/// <summary>
		/// None while the tile list is shown, DetailedView once OpenSubView has opened the detail
		/// page. GetSelectedItems, SetSelectedItems, Play, Stop and IsPlaying branch on it, and
		/// ShowMainView resets it.
		/// </summary>
		private ENPViewType currentSubView = ENPViewType.None;
    /// <summary>
    /// Tile to select after a deletion. SaveLastDateFromSelection picks it as a neighbour of the
    /// newest selected tile, and SelectAfterRemoval selects it only if it is still in the list.
    /// </summary>
    private NPObjectContainer selectThis;


		/// <summary>
		/// Mapping between MediaElement objects and ObjectContainers.
		/// </summary>
		private Dictionary<MediaElement, NPObjectContainer> media_element_dictionary = 
			new Dictionary<MediaElement,NPObjectContainer>();

		/// <summary>
		/// Context menu for Organise source selection.
		/// </summary>
		private Control bkMenu = new NPOrganiseBackgroundMenu();

		/// <summary>
		/// Context menu for selected objects.
		/// </summary>
		private Control objMenu = new NPObjectContextMenu();

		/// <summary>
		/// Context menu for selected objects on remote data stores.
		/// </summary>
		private Control mcObjMenu = new NPMCObjectContextMenu();

		/// <summary>
		/// Context menu for selected web feed objects.
		/// </summary>
		private Control webfeedMenu = new NPWebFeedContextMenu();

		/// <summary>
		/// Main scroll viewer.
		/// </summary>
		private ScrollViewer _scroller = null;

		/// <summary>
		/// Left scroll of the source view.
		/// </summary>
		private ScrollViewer _sourcesscroller = null;

		/// <summary>
		/// Saved offset.
		/// </summary>
		double _scrollPos = 0.0;

		/// <summary>
		/// Mouse down position.
		/// </summary>
		private Point _mouseDownPoint;

		/// <summary>
		/// Timer for scrolling the source tree.
		/// </summary>
		private Timer scrollTimer = null;

		/// <summary>
		/// Scroll direction of the source tree.
		/// </summary>
		private bool scrollingUp;

		/// <summary>
		/// Item types handled by Organize
		/// </summary>
		private List<string> itemTypes;

		/// <summary>
		/// Identified of the current get item guid.
		/// </summary>
		private Guid m_GetItemsGuid = Guid.Empty;

		/// <summary>
		/// Lock for the list access.
		/// </summary>
		private object m_objViewDataLock = new object();

		/// <summary>
		/// All objects in selected source.
		/// </summary>
		private List<NPObjectViewData> m_ObjViewData = new List<NPObjectViewData>();

		/// <summary>
		/// All sorted NPObjectContainers in view.
		/// </summary>
		private ObservableCollection<NPObjectContainer> m_ObjectContainers = new ObservableCollection<NPObjectContainer>();

		/// <summary>
		/// Current context menu opened item.
		/// </summary>
		private ListViewItem _contextMenuOpenedItem = null;

		/// <summary>
		/// Flip animation rotate transform.
		/// </summary>
		private RotateTransition _rotateTransform = null;

		/// <summary>
		/// Edit timer.
		/// </summary>
		private Timer _edittimer = new Timer();

		/// <summary>
		/// Last filter event received while the view was not active.
		/// </summary>
		private string lastFilterEvent;

		/// <summary>
		/// Drag source handlers registered.
		/// </summary>
		private bool dragInitialised;

		/// <summary>
		/// Scroll bar buttons initialised.
		/// </summary>
		private bool scrollbarInitialised;

		/// <summary>
		/// Page has been loaded before.
		/// </summary>
		private bool loadedBefore;

		/// <summary>
		/// Detail view for this object.
		/// </summary>
		private PageDetailview _detailview;
		/// <summary>
		/// Null until OpenSubView first runs ReCreateDetailView, which replaces the page each time;
		/// callers that use it test for null first.
		/// </summary>
		public PageDetailview DetailView
		{
			set { _detailview = value; }
			get { return _detailview; }
		}

		/// <summary>
		/// Read-only from outside; OpenSubView and ShowMainView are the only places that change the
		/// backing field.
		/// </summary>
		public ENPViewType CurrentSubView
		{
			get
			{
				return currentSubView;
			}
		}

		#endregion Organise page members

		/// <summary>
		/// Property changed event.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Notifies bindings of a property change; the IsPlaying setter is the caller here.
		/// </summary>
		protected void OnPropertyChanged(string prop)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
			}
		}


		#region Public organise interface

		/// <summary>
		/// Constructor.
		/// </summary>
		public PageOrganise ()
		{
			// Must run first, because _itemsControl is created by the markup it loads and is used
			// at the end of the constructor.
			InitializeComponent();

			// Register to event handling
			NPUIGlobals.DataLayer.OnNewItems 		+= DataLayer_OnNewItems;
			NPUIGlobals.DataLayer.OnUpdatedItems 	+= DataLayer_OnUpdatedItems;
			NPUIGlobals.DataLayer.OnDeletedItems 	+= DataLayer_OnDeletedItems;
			NPUIGlobals.DataLayer.OnInfo 			+= DataLayer_OnInfo;
			// Publishes this page globally; the flip animation handlers resolve their styles
			// through NPUIGlobals.PageOrganise.FindResource rather than through their sender.
			NPUIGlobals.PageOrganise = this;

			// The page only becomes the current view here when the saved settings name the
			// organise view as active; otherwise OnLoaded sets it when the page is shown.
			if(NPUIGlobals.WindowSettings.ActiveView == ENPViewType.OrganizeView)
			{
				NPUIGlobals.CurrentView = this;
			}

			// The drag source belongs to the tile panel, which only exists once the list control
			// has loaded, so the hook-up waits for Loaded.
			_itemsControl.Loaded += new RoutedEventHandler(itemsControl_Loaded);			
		}

		/// <summary>
		/// Loaded may fire on every reload of the list. dragInitialised makes the drag start and
		/// end handlers attach only once. If the panel has no drag source yet, the flag stays false
		/// and the next Loaded tries again.
		/// </summary>
		private void itemsControl_Loaded(object sender, RoutedEventArgs e)
		{
			if(null != TilePanel)
			{
				if(false == dragInitialised)
				{
					NPDragSource ds = NPDnDManager.GetDragSource(TilePanel) as NPDragSource;
					if(null != ds)
					{
						ds.DragStarted += new NPDragSource.DragStartedDelegete(drag_DragStarted);
						ds.DragEnded += new NPDragSource.DragEndedDelegete(drag_DragEnded);
						dragInitialised = true;
					}
				}
			}
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~PageOrganise()
		{
			// Unregister to event handling
			NPUIGlobals.DataLayer.OnNewItems 		-= DataLayer_OnNewItems;
			NPUIGlobals.DataLayer.OnUpdatedItems 	-= DataLayer_OnUpdatedItems;
			NPUIGlobals.DataLayer.OnDeletedItems 	-= DataLayer_OnDeletedItems;
			NPUIGlobals.DataLayer.OnInfo			-= DataLayer_OnInfo;

			// After the page detaches from the data layer, the current view settings are collected
			// and the window settings are written out when the object is finalised.
			NPUIGlobals.UpdateViewSettings();
			NPUIGlobals.WindowSettings.SaveData();
		}

		/// <summary>
		/// Picks where the count comes from. The all and folder filters use the selected source's
		/// ItemCount once folders are populated, and the album filter does so once albums are
		/// populated; before that, m_ObjViewData is counted. For any other filter type, data-layer
		/// sources count m_ObjViewData under the view data lock and other sources report their own
		/// ItemCount.
		/// </summary>
		int INPView.ItemCount
		{
			get
			{
				switch(NPDataLayerController.CurrentFilterType)
				{
				case NPDataLayerController.EFilterType.All:
				case NPDataLayerController.EFilterType.Folder:
					if(NPDataLayerController.HasPopulatedFolders)
					{
						return NPUIGlobals.Sources.SelectedItem.ItemCount;
					}
					else
					{
						return m_ObjViewData.Count;
					}

				case NPDataLayerController.EFilterType.Album:
					if(NPDataLayerController.HasPopulatedAlbums)
					{
						return NPUIGlobals.Sources.SelectedItem.ItemCount;
					}
					else
					{
						return m_ObjViewData.Count;
					}
				default:
					if(NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
					{
						lock(m_objViewDataLock)
						{
							return m_ObjViewData.Count;
						}
					}
					else
					{
						return NPUIGlobals.Sources.SelectedItem.ItemCount;
					}
				}
			}
		}

		/// <summary>
		/// Clear the items of the view.
		/// </summary>
		void INPView.ClearItems()
		{
			// Forgets the request id that each data layer event is passed with to
			// NPDataLayerController.HandleEvent, then drops the cached view data and containers.
			m_GetItemsGuid = Guid.Empty;
			InvalidateCache();
			// Invalidate current visible indeces on new search
			NPUIGlobals.VisibleItemController.SetVisibleItemIndex(-1, -1);
		}

		/// <summary>
		/// Get Items from DataLayer
		/// </summary>
		void INPView.GetDataLayerItems()
		{
			// Prepares a fresh request. Cached data is dropped and the status bar updated before
			// the sort type and start value are derived from the organise view order flags.
			InvalidateCache();
			NPUIGlobals.MainWindow.ShowSelectionStatus();

			ENPGetObjectFlags eGetFlags = NPUIGlobals.OrganiseViewOrder;

			ENPSortTypes eSortType = ENPSortTypes.NPDefaultSort;
			bool bSetSortTypeToFlags = true;

			// Flag precedence: NotDefaultSort gives a title sort and makes the start value a
			// string. OrderByImportDate comes next, then OrderByMetadataModified; with none of
			// these the default sort type is kept.
			if(ENPGetObjectFlags.NotDefaultSort == (eGetFlags & ENPGetObjectFlags.NotDefaultSort))
			{
				eSortType = ENPSortTypes.NPTitleSort;
				bSetSortTypeToFlags = false;
			}
			else if(ENPGetObjectFlags.OrderByImportDate == (eGetFlags & ENPGetObjectFlags.OrderByImportDate))
			{
				eSortType = ENPSortTypes.NPImportDateSort;
			}
			else if(ENPGetObjectFlags.OrderByMetadataModified == (eGetFlags & ENPGetObjectFlags.OrderByMetadataModified))
			{
				eSortType = ENPSortTypes.NPMDModifiedDateSort;
			}


			// Ascending unless the OrderDescending bit is set; this decides which end the fallback
			// start value is taken from.
			bool bAscendingOrder = (ENPGetObjectFlags.OrderDescending != (eGetFlags & ENPGetObjectFlags.OrderDescending));
			object pStartValue = null;
			// Date sorts start from the item the main window wants selected. That is its import
			// date when ordering by import date and its creation date otherwise, in each case only
			// if the property exists.
			if(bSetSortTypeToFlags)
			{
				if((NPUIGlobals.MainWindow.ItemToSelect != null) &&
					(ENPGetObjectFlags.OrderByImportDate == (eGetFlags & ENPGetObjectFlags.OrderByImportDate)))
				{
					if(NPUIGlobals.MainWindow.ItemToSelect.Properties.KeyExists("ImportDate", "http://www.nokia.com/Me2e/ns/datastore"))
						pStartValue = ((IMEnumProperty)NPUIGlobals.MainWindow.ItemToSelect.Properties)["ImportDate", "http://www.nokia.com/Me2e/ns/datastore"];
				}

				else if((NPUIGlobals.MainWindow.ItemToSelect != null) &&
					!(ENPGetObjectFlags.OrderByImportDate == (eGetFlags & ENPGetObjectFlags.OrderByImportDate)))
				{
					if(NPUIGlobals.MainWindow.ItemToSelect.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
						pStartValue = ((IMEnumProperty)NPUIGlobals.MainWindow.ItemToSelect.Properties)["CreationDate", "http://sw.nokia.com/MdE"];
				}
            
				// Lets use MinValue to select all items if the Startvalue is null
				if( pStartValue == null )
				{
					// Example: a descending import-date view with no item to select starts at
					// DateTime.MaxValue, and an ascending one starts at DateTime.MinValue.
					if(bAscendingOrder)
					{
						pStartValue = DateTime.MinValue;
					}
					else
					{
						pStartValue = DateTime.MaxValue;
					}
				}
			}
			else
			{
				// For the title sort, the start value is the title of the item to select, when it
				// has one.
				if((NPUIGlobals.MainWindow.ItemToSelect != null) &&
					NPUIGlobals.MainWindow.ItemToSelect.Properties.KeyExists("Title", "http://sw.nokia.com/MdE"))
				{
					pStartValue = ((IMEnumProperty)NPUIGlobals.MainWindow.ItemToSelect.Properties)["Title", "http://sw.nokia.com/MdE"];
				}
            
				// Without a title, the start falls back to a single space for ascending order and
				// a tilde for descending order.
				if( pStartValue == null )
				{
					if(bAscendingOrder)
					{
						pStartValue = " ";
					}
					else
					{
						pStartValue = "~";
					}
				}
			}

			// Thumbnails are cleared and the list rebound to ObjectContainers, which is empty
			// after InvalidateCache, so tiles of the previous source disappear before new items
			// arrive.
			NPThumbnailController.Clear();
			_itemsControl.ItemsSource = ObjectContainers;
			
			// The previous id goes in and the returned id is stored. HandleDataLayerEvent and
			// DataLayer_OnInfo pass this id to NPDataLayerController.HandleEvent with each event.
			m_GetItemsGuid = NPUIGlobals.DataLayer.GetAllItems(
			                                                m_GetItemsGuid, 
			                                                pStartValue,
			                                                eSortType,
			                                                false,	// Exclude owned items = false. No filtering otherwise possible
			                                                bAscendingOrder);
		}

		/// <summary> 
		/// Invalidate the cached NPObjectContainers.
		/// </summary>
		private void InvalidateCache()
		{
			// Empties the view data under its lock, resets the last applied order and clears the
			// containers, so the next ObjectContainers read starts from nothing.
			lock(m_objViewDataLock)
			{
				m_ObjViewData.Clear();
			}
			// Resetting to OrderAscending makes the ObjectContainers getter re-sort and rebuild as
			// soon as data exists and the current view order is anything else.
			m_ePreviousViewOrder = ENPGetObjectFlags.OrderAscending;
			m_ObjectContainers.Clear();
		}

		/// <summary>
		/// Flags last applied by SortObjViewData. The ObjectContainers getter compares them with
		/// NPUIGlobals.OrganiseViewOrder; on a difference it re-sorts m_ObjViewData and rebuilds
		/// the containers from scratch.
		/// </summary>
		private ENPGetObjectFlags m_ePreviousViewOrder = ENPGetObjectFlags.OrderAscending;

		/// <summary>
		/// Sort the current view.
		/// </summary>
		/// <param name="eGetObjflags"></param>
		private void SortObjViewData(ENPGetObjectFlags eGetObjflags)
		{
			// Both callers, AddObjectsToView and the ObjectContainers getter, hold
			// m_objViewDataLock while this reorders m_ObjViewData in place.
			Comparison<NPObjectViewData> pCompareFunc = null;

			// The comparer follows the same flag precedence that GetDataLayerItems uses to pick
			// the requested sort type.
			if(ENPGetObjectFlags.NotDefaultSort == (eGetObjflags & ENPGetObjectFlags.NotDefaultSort))
			{
				pCompareFunc = NPObjectViewData.SortCompareDescription;
			}
			else if(ENPGetObjectFlags.OrderByImportDate == (eGetObjflags & ENPGetObjectFlags.OrderByImportDate))
			{
				pCompareFunc = NPObjectViewData.SortCompareImportDate;	
			}
			else if(ENPGetObjectFlags.OrderByMetadataModified == (eGetObjflags & ENPGetObjectFlags.OrderByMetadataModified))
			{
				pCompareFunc = NPObjectViewData.SortCompareLastModifiedDate;
			}

			// With no comparer, the list stays in arrival order. Each comparer breaks ties by
			// GUID, so repeated sorts of the same data always give the same order.
			if(null != pCompareFunc)
			{
				m_ObjViewData.Sort(pCompareFunc);
			}

			// Descending order is made by reversing the ascending result, so GUID tie-breaks
			// reverse as well. Example: import times t1 < t2 for items A and B give A, B ascending
			// and B, A descending.
			if(ENPGetObjectFlags.OrderDescending == (eGetObjflags & ENPGetObjectFlags.OrderDescending))
			{
				m_ObjViewData.Reverse();
			}
			// Recorded even when no comparer matched, so the ObjectContainers getter does not sort
			// again for the same flags.
			m_ePreviousViewOrder = eGetObjflags;
		}

		/// <summary>
		/// Refresh NPObjectContainers after sort or when initializing.
		/// </summary>
		private void RefreshObjectContainers()
		{
			// Brings m_ObjectContainers in line with m_ObjViewData. An empty container list is
			// filled with one new container per view data entry, in order. Otherwise the two lists
			// are walked side by side and containers are only appended or inserted, never removed
			// here.
			lock(m_objViewDataLock)
			{
				if(0 == m_ObjectContainers.Count)
				{
					m_ObjectContainers.Clear();
					foreach(NPObjectViewData rOVD in m_ObjViewData)
					{
						m_ObjectContainers.Add(new NPObjectContainer(rOVD.m_NPObject,NPUIGlobals.Sources.SelectedItem));

						// When exactly one GUID is stored as selected, the new container for it is
						// selected and scrolled into view, which restores a single selection after
						// a reload.
						if (selectedItems.Count == 1 && 
						    selectedItems[0] == rOVD.m_NPObject.GUID)
						{
							_itemsControl.SelectedIndex = m_ObjectContainers.Count-1;
							_itemsControl.ScrollIntoView(m_ObjectContainers[_itemsControl.SelectedIndex]);
						}
					}
				}
				else
				{
					// Sort the new m_ObjectContainers to stay in sync with
					// m_ObjViewData
					int nElemToProcess = 0;
					// Merge example: containers A, C and view data A, B, C. At position 0 the
					// GUIDs match and A is kept. At position 1 B differs from C, so B is inserted.
					// At position 2 C now matches, giving A, B, C.
					foreach(NPObjectViewData rOVD in m_ObjViewData)
					{
						// Past the end of the existing containers, the remaining view data entries
						// are appended.
						if(nElemToProcess >= m_ObjectContainers.Count)
						{
							m_ObjectContainers.Add(new NPObjectContainer(rOVD.m_NPObject, NPUIGlobals.Sources.SelectedItem));

							if (selectedItems.Count == 1 && 
						    	selectedItems[0] == rOVD.m_NPObject.GUID)
							{
								_itemsControl.SelectedIndex = m_ObjectContainers.Count-1;
								_itemsControl.ScrollIntoView(m_ObjectContainers[_itemsControl.SelectedIndex]);
							}
						}
						else if(rOVD.m_NPObject.GUID != m_ObjectContainers[nElemToProcess].Object.GUID)
						{
							// A GUID mismatch inserts the view data entry at this position; GUIDs
							// are compared with exact case here.
							m_ObjectContainers.Insert(nElemToProcess, new NPObjectContainer(rOVD.m_NPObject,NPUIGlobals.Sources.SelectedItem));
							if (selectedItems.Count == 1 && 
						    	selectedItems[0] == rOVD.m_NPObject.GUID)
							{
								_itemsControl.SelectedIndex = nElemToProcess;
								_itemsControl.ScrollIntoView(m_ObjectContainers[_itemsControl.SelectedIndex]);
							}
						}

						nElemToProcess ++;
					}
				}
			}
		}

		/// <summary>
		/// Get the lock for the m_ObjectContainers.
		/// </summary>
		public object ObjectContainersLock
		{
			// Returns m_objViewDataLock itself, so outside code that locks on it is serialised
			// with each change to m_ObjViewData and with container rebuilds.
			get
			{
				return m_objViewDataLock;
			}
		}

		/// <summary>
		/// Snapshot of GUIDs in the current sorted order of m_ObjViewData, built fresh on each
		/// read.
		/// </summary>
		public List<string> SortedItemsInView
		{
			get
			{
				List<string> sortedItems = new List<string>();
				foreach(NPObjectViewData rOVD in m_ObjViewData)
				{
					sortedItems.Add(rOVD.m_NPObject.GUID);
				}
				return sortedItems;
			}
		}

		/// <summary>
		/// This property will get the new sorted observablecollection of 
		/// all of the currently visible items.
		/// </summary>
		/// <returns></returns>
		public ObservableCollection<NPObjectContainer> ObjectContainers
		{
			get
			{


				// Runs under the view data lock. With data present and a view order that differs
				// from the last sort, the containers are cleared, the data re-sorted and the
				// containers rebuilt from the empty state. With no data, the containers are simply
				// cleared.
				lock(m_objViewDataLock)
				{
					if(0 < m_ObjViewData.Count)
					{
						ENPGetObjectFlags eviewOrder = NPUIGlobals.OrganiseViewOrder;
						if(m_ePreviousViewOrder != eviewOrder)
						{
							m_ObjectContainers.Clear();
							SortObjViewData(eviewOrder);
							RefreshObjectContainers();
						}
					}
					else
					{
						m_ObjectContainers.Clear();
					}

					// The same collection instance is always returned, so the list's ItemsSource
					// keeps observing it across rebuilds. C# locks are re-entrant on one thread,
					// so the nested lock in RefreshObjectContainers does not block.
					return m_ObjectContainers;
				}
			}
		}

		/// <summary>
		/// Handles a batch of new items from the data layer. An empty batch while search keywords
		/// are set shows a no-results note, queues a reselection of the current source on the
		/// dispatcher, and leaves the view as it was.
		/// </summary>
		private void AddObjectsToView(MEnum spEnum, NPSourceItem si)
		{
			if(spEnum.Count == 0 && NPUIGlobals.DataLayer.Keywords != null)
			{
				NPUIGlobals.MainWindow.ShowInformationNote(
					String.Format(NPResourceUtilities.GetUIString("IDS_NO_SEARCH_RESULTS"),
					NPUIGlobals.DataLayer.Keywords));
				NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, 
					new NoParamDelegate(delegate()
					{
						try
						{
							NPUIGlobals.Sources.SelectedItem.SelectSourceItem( true );
						}
						catch( Exception expt )
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly( expt );
						}
					}
					));
				return;
			}

			// The order is read once so the sort below uses the order in effect when the batch
			// arrived.
			ENPGetObjectFlags m_viewOrder = NPUIGlobals.OrganiseViewOrder;
			// True when this is the first batch since the cache was cleared; the tile panel is
			// then scrolled back to the top.
			bool bIsRefresh = (0 == m_ObjViewData.Count);
			lock(m_objViewDataLock)
			{
				// Under the lock, each item is wrapped, added to the view data and registered with
				// the thumbnail controller, and the whole list is re-sorted once per batch.
				foreach(MItem spItem in( IMEnum )spEnum)
				{
					NPObjectViewData rOVD = new NPObjectViewData(spItem, si);
					m_ObjViewData.Add( rOVD );
					NPThumbnailController.AddObject(rOVD.m_NPObject);
				}
				SortObjViewData(m_viewOrder);
			}

			// UI work runs synchronously on the page dispatcher, so the caller waits until the
			// merge, rebinding and scrolling are done.
			this.Dispatcher.Invoke(DispatcherPriority.DataBind, 
				new NoParamDelegate(delegate()
				{
					try
					{
						RefreshObjectContainers();
						_itemsControl.ItemsSource = ObjectContainers;
						if(bIsRefresh)
						{
							TilePanel.SetVerticalOffset(0);
						}
						// If the main window names an item to select, list entries whose GUID
						// matches it without regard to case are tried in turn. The loop stops at
						// the first one MakeVisible succeeds on.
						if (NPUIGlobals.MainWindow.ItemToSelect != null &&
							NPUIGlobals.MainWindow.ItemToSelect.GUID.Length > 0)
						{
							for (int i = 0; i < _itemsControl.Items.Count; i++)
							{
								NPObjectContainer container = _itemsControl.Items[i] as NPObjectContainer;

								if (container.Object.GUID.ToLower() == NPUIGlobals.MainWindow.ItemToSelect.GUID.ToLower())
								{
									if (TilePanel.MakeVisible(container))
									{
										break;
									}
								}
							}
						}
						NPUIGlobals.MainWindow.ShowSelectionStatus();
					}
					catch( Exception expt )
					{
						NPExceptionHelper.ProcessUnhandledExceptionLogOnly( expt );
					}
				}
				));
		}

		/// <summary>
		/// Replaces changed items without re-sorting, so each keeps its position. Replaced
		/// containers are new objects, so the current selection is captured first and restored
		/// without scrolling in the finally block.
		/// </summary>
		private void UpdateObjectsInView(MEnum spEnum, NPSourceItem si)
		{
			// IMItem properties are COM objects - Need to do the locking / update with the dispatcher -thread
			this.Dispatcher.Invoke(DispatcherPriority.Normal, 
				new NoParamDelegate(delegate()
				{
			List<string> selectedGuids = GetSelectedItems(false);
			try
			{
				int i, j;
				lock(m_objViewDataLock)
				{
			foreach(MItem spItem in (IMEnum)spEnum)
			{
				// GUIDs are compared without regard to case. Each matching view data entry gets a
				// new wrapper, and each container with that GUID is swapped for a new one.
				for(i = 0; i < m_ObjViewData.Count; i++)
				{
					if(m_ObjViewData[i].m_NPObject.GUID.ToLower() == spItem.GUID.ToLower())
					{
						m_ObjViewData[i] = new NPObjectViewData(spItem, si);

						// Also update the NPObjectContainers
						for(j = 0; j < m_ObjectContainers.Count; j++)
						{
							if(m_ObjectContainers[j].Object.GUID.ToLower() == 
								spItem.GUID.ToLower())
							{
								// The flip state is carried over so a flipped tile stays on its
								// back side. The old element is handed to TilePanel.Unload and the
								// thumbnail controller is told about the new object.
								bool isFlipped = m_ObjectContainers[j].Flip;

								TilePanel.Unload(m_ObjectContainers[j].UIElement);
								m_ObjectContainers[j] = new NPObjectContainer(m_ObjViewData[i].m_NPObject, si);
								m_ObjectContainers[j].Flip = isFlipped;
								NPThumbnailController.UpdateObject(m_ObjViewData[i].m_NPObject);
							}
						}
					}
				}
			}
				}
			}
			finally
			{
				if(0 < selectedGuids.Count)
				{
					SelectItems(selectedGuids, false);
				}
			}
				}
				)
			);
		}

		/// <summary>
		/// Removal happens in two stages. Under the lock, each deleted item's view data entry and
		/// thumbnail are removed and its container is collected; then, on the dispatcher thread,
		/// the collected containers are removed from the bound collection.
		/// </summary>
		private void DeleteObjectsFromView(MEnum spEnum, NPSourceItem si)
		{
			List<NPObjectContainer> removeObjects = new List<NPObjectContainer>();
			lock(m_objViewDataLock)
			{
				foreach(MItem removeItem in (IMEnum)spEnum)
				{
					foreach(NPObjectViewData rOVD in m_ObjViewData)
					{
						// Only the first entry with the item's GUID is removed. The break right
						// after Remove leaves the foreach before the modified list is enumerated
						// again.
						if(rOVD.m_Item.GUID == removeItem.GUID)
						{
							m_ObjViewData.Remove(rOVD);
							NPThumbnailController.RemoveObject(rOVD.m_NPObject);

							// Gather the NPObjectContainers we need to remove
							string removeGuid = removeItem.GUID;
							foreach(NPObjectContainer npoc in m_ObjectContainers)
							{
								if(npoc.Object.GUID == removeGuid)
								{
									removeObjects.Add(npoc);
									break;
								}
							}
							break;
						}
					}
				}
			}

			// Rebinding to ObjectContainers after the removals also lets the getter re-sort if the
			// view order changed in the meantime.
			this.Dispatcher.Invoke(DispatcherPriority.DataBind, 
				new NoParamDelegate(delegate()
				{
					try
					{
						foreach(NPObjectContainer npoc in removeObjects)
						{
							m_ObjectContainers.Remove(npoc);
						}
						_itemsControl.ItemsSource = ObjectContainers;
						NPUIGlobals.MainWindow.ShowSelectionStatus();
					}
					catch( Exception expt )
					{
						NPExceptionHelper.ProcessUnhandledExceptionLogOnly( expt );
					}
				}
				));

		}

		void INPView.RemoveItems(IMEnum items)
		{
			// The interface reference is cast to the concrete MEnum that the view methods take,
			// and the removal runs against the selected source.
			DeleteObjectsFromView((object)items as Nokia.MPlatform.MItems.MEnum,
				NPUIGlobals.Sources.SelectedItem);
		}

		void INPView.AddItems(IMEnum items)
		{
			// Routes the items through the same path as a data layer new-items event, tagged with
			// the current request id so they face the same checks as a real batch.
			DataLayer_OnNewItems(null,
				new NPNewItemEventArgs(items, m_GetItemsGuid));
		}

		/// <summary>
		/// Single gate for add, update and delete events. Nothing happens unless the organise view
		/// is current and NPDataLayerController.HandleEvent accepts the event for the stored
		/// request id. Exceptions are logged and not rethrown, so a failing update never reaches
		/// the code that raised the event.
		/// </summary>
		private void HandleDataLayerEvent(NPUpdateObjectsDispatcher dispFunc, NPNewItemEventArgs args)
		{
			try
			{
				if(NPUIGlobals.CurrentViewType != ENPViewType.OrganizeView)
				{
					return;
				}

				if(false == NPDataLayerController.HandleEvent(args, m_GetItemsGuid))
				{
					return;
				}

				// This API has to return to its client notifying about success of dispatching / discarding operation
				dispFunc.Invoke(args.m_Items, NPUIGlobals.Sources.SelectedItem);
			}
			catch( Exception expt )
			{
				NPExceptionHelper.ProcessUnhandledExceptionLogOnly( expt );
			}
		}

		/// <summary>
		/// New, updated and deleted item events differ only in which view method the shared gate
		/// calls.
		/// </summary>
		private void DataLayer_OnNewItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
		{
			HandleDataLayerEvent(new NPUpdateObjectsDispatcher(AddObjectsToView), args);
		}

		private void DataLayer_OnUpdatedItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
		{
			HandleDataLayerEvent(new NPUpdateObjectsDispatcher(UpdateObjectsInView), args);
		}

		private void DataLayer_OnDeletedItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
		{
			HandleDataLayerEvent(new NPUpdateObjectsDispatcher(DeleteObjectsFromView), args);
		}

		/// <summary>
		/// Only the CompletedUpdateCycle notice matters here. When it arrives for the current
		/// request, the main window's item to select is cleared on the UI thread, so
		/// AddObjectsToView stops searching for it and the next GetDataLayerItems no longer uses it
		/// as a start value.
		/// </summary>
		private void DataLayer_OnInfo(Guid guidGetItems, ENPDataLayerInfo eInfo)
		{
			try
			{
				if(NPUIGlobals.CurrentViewType != ENPViewType.OrganizeView)
				{
					return;
				}

				if(!NPDataLayerController.HandleEvent(guidGetItems, m_GetItemsGuid))
				{
					return;
				}

				if(ENPDataLayerInfo.CompletedUpdateCycle == eInfo)
				{
					this.Dispatcher.Invoke(DispatcherPriority.DataBind,
						new NoParamDelegate(delegate()
					{
						try
						{
							NPUIGlobals.MainWindow.ItemToSelect = null;
						}
						catch( Exception expt )
						{
							NPExceptionHelper.ProcessUnhandledExceptionLogOnly( expt );
						}
					}
					));
				}
		}
		catch( Exception expt )
		{
		NPExceptionHelper.ProcessUnhandledExceptionLogOnly( expt );
		}
		}

		#endregion Public organise interface

		
		#region Event handlers

		/// <summary>
		/// Sources.
		/// </summary>
		public NPMainLevelItemSources Sources
		{
			get
			{
				return NPUIGlobals.Sources;
			}
		}

		/// <summary>
		/// Returns the active subview.
		/// </summary>
		/// <returns></returns>
		public INPSubView GetActiveSubView()
		{

			// Any open sub view is the detail page. OnLoaded, ShowEditLabel and OnUnloaded treat a
			// null result as meaning the tile list is shown.
			if(CurrentSubView != ENPViewType.None)
				return _detailview;

			return null;
		}

		/// <summary>
		/// Handler for source selection changed event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void SourceSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// A change of source drops the visible range and reloads items or thumbnails through
			// InvalidateVisibleItems.
			InvalidateVisibleItems();
		}

			#region datalayer event handling

		/// <summary>
		/// Tile panel of the item list.
		/// </summary>
		public NPVirtualizingTilePanel TilePanel
		{
			get
			{
				// The panel is found through the list control's Tag; a null Tag gives null, which
				// callers check before use.
				return (NPVirtualizingTilePanel)_itemsControl.Tag;
			}
		}

		/// <summary>
		/// Init members of organise page.
		/// </summary>
		public void Init()
		{
			// Page members are set up first, and itemTypes must be filled before FilterTypes can
			// run.
			using(new NPPerformanceTimer("PageOrganize.InitPageMembers()"))
			{
				InitPageMembers();
			}
			using(new NPPerformanceTimer("PageOrganize.Init: itemtype filter init."))
			{
				//**Get supported itemtypes. Now also temporarily hardcoded albums should be added to the list.
				NPItemTypeFilter datastoreItemTypeFilter = new NPItemTypeFilter();
				itemTypes = datastoreItemTypeFilter.GetItemTypes(ENPViewTypeFilter.Organize);
				// The album item type is appended to whatever the organise filter reports.
				itemTypes.Add("application/vnd.nokia.mde.album");
			}
		}

		/// <summary>
		/// Set keyboard focus to this page.
		/// </summary>
		public void SetFocus()
		{
			_itemsControl.Focus();
		}

		/// <summary>
		/// Gives keyboard focus to the selected tile's own element rather than to the list. It does
		/// nothing when nothing is selected or the tile has no element yet.
		/// </summary>
		public void SetFocusOnItemsControl()
		{
			if(_itemsControl.SelectedItem != null && 
				_itemsControl.SelectedItem is NPObjectContainer &&
				(_itemsControl.SelectedItem as NPObjectContainer).UIElement!=null)
			{
				(_itemsControl.SelectedItem as NPObjectContainer).UIElement.Focus();
			}

		}

		/// <summary>
		/// Handler for drag end.
		/// </summary>
		/// <param name="data"></param>
		void drag_DragEnded(IDataObject data)
		{
			// Undoes the drop target set by drag_DragStarted, using the tree item remembered
			// there.
			if(_mdsDragDropSource != null)
			{
				NPDnDManager.ClearDropTarget(_mdsDragDropSource);
				_mdsDragDropSource = null;
			}
		}

		/// <summary>
		/// Source
		/// </summary>
		private DependencyObject _mdsDragDropSource = null;

		/// <summary>
		/// Handler for drag start.
		/// </summary>
		/// <param name="data"></param>
		void drag_DragStarted(IDataObject data)
		{
			// Only drags carrying device clipboard data turn source tree PC items into drop
			// targets; any other data is ignored.
			if(null == data)
			{
				return;
			}

			if(false == data.GetDataPresent(NPDeviceClipBoardData.Format.Name))
			{
				return;
			}

			List<DependencyObject> groups = new List<DependencyObject>();
			ApplicationUtilities.FindChildItems(typeof(TreeViewItem), NPUIGlobals.MainWindow.SourcesTree, ref groups);

			// Each PC item in the tree gets its data context copied into Tag and a new PC drop
			// target. _mdsDragDropSource keeps the last such item, which drag_DragEnded later
			// clears.
			foreach(DependencyObject child in groups)
			{
				TreeViewItem item = child as TreeViewItem;
				if((item.DataContext as NPSourceItem).Type == ENPSourceItemType.PCItem)
				{
					item.Tag = item.DataContext;
					NPDnDManager.SetDropTarget(child, new NPPCSourceItemDropTarget());
					_mdsDragDropSource = child;
				}
			}
		}

		/// <summary>
		/// Handler for _itemsControl size change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _itemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// While the page is visible, a resize keeps the selected tile, or else the first
			// visible tile, in the top row through ScrollToItem's row arithmetic.
			if(IsVisible)
			{
				// try to restore the scroll position after resize
				if (_itemsControl.SelectedItem != null)
				{
					ScrollToItem(_itemsControl.SelectedIndex);
				}
				else
				{
					if (null != TilePanel)
					{
						int firstIndex, lastIndex;
						TilePanel.GetVisibleRange(out firstIndex, out lastIndex);
						ScrollToItem(firstIndex);
					}
				}
			}
		}

		/// <summary>
		/// Handler for zoom slider event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ZoomSliderHandler(object sender, ZoomSliderEventArgs e)
		{
			// Stores the slider value as the saved zoom level, then keeps the same tile at the top
			// as after a resize, because the tile size changes with the zoom.
			if(IsVisible)
			{
				NPUIGlobals.WindowSettings.OrganizeViewZoomLevel = (int)NPUIGlobals.MainWindow.ZoomSlider.Value;

				// try to restore the scroll position after resize
				if (_itemsControl.SelectedItem != null)
				{
					ScrollToItem(_itemsControl.SelectedIndex);
				}
				else
				{
					if(null != TilePanel)
					{
						int firstIndex, lastIndex;
						TilePanel.GetVisibleRange(out firstIndex, out lastIndex);
						ScrollToItem(firstIndex);
					}
				}
			}
		}

		public double ContentAreaWidth
		{
			get
			{
				// The usable width is the list's actual width less a fixed 13.
				return (_itemsControl.ActualWidth - 13);
			}
		}

		public double ContentAreaHeight
		{
			get
			{
				return _itemsControl.ActualHeight;
			}
		}

		/// <summary>
		/// Builds a new enumeration holding only the items whose ItemType property is listed in
		/// itemTypes, so Init must have run first. Example: if itemTypes held only the album type,
		/// every other item would be left out.
		/// </summary>
		private IMEnum FilterTypes(IMEnum items)
		{
			IMEnum retEnum = new MEnumClass();
			foreach(IMItem item in items)
			{
				if(itemTypes.Contains((string)((IMEnumProperty)item.Properties)["ItemType", "http://sw.nokia.com/MdE"]))
				{
					retEnum.Add(item, System.Type.Missing);
				}
			}
			return retEnum;
		}

		/// <summary>
		/// After the content controller reports a finished delete, the view is reloaded before
		/// SelectAfterRemoval, so that method searches the list without the deleted tiles.
		/// </summary>
		private void ContentController_DeleteDoneEvent()
		{
			InvalidateVisibleItems();
			SelectAfterRemoval();
		}

		/// <summary>
		/// Reacts to datastore filter changes. While the organise view is current, the property
		/// name picks the action: item type change, filtering started, or filtering ended.
		/// Otherwise only FiltersChanged and the latest event name are kept, and OnLoaded replays
		/// that single event, not the earlier ones.
		/// </summary>
		private void DatastoreFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			NPDatastoreFilterHost filter = sender as NPDatastoreFilterHost;
			if(null != filter)
			{
				filter.GetDescription(ENPViewTypeFilter.Organize);
			}

			if(NPUIGlobals.CurrentViewType==ENPViewType.OrganizeView)
			{
				if (e.PropertyName == "FilterChangedItemType")
				{
					// The item type reload runs inside an override cursor object that is disposed
					// when it finishes.
					using(new NPOverrideCursor())
					{
						FilterItemTypes(e.PropertyName);
					}
				}
				else if (e.PropertyName == "FiltersChanged" ||
					     e.PropertyName == "FilterAdded")
				{
					FilteringStarted();
				}
				else if (e.PropertyName == "FiltersCleared" ||
					     e.PropertyName == "FilterRemoved")
				{
					FilteringEnded();
				}
			}
			else
			{
				FiltersChanged = true;
				lastFilterEvent = e.PropertyName;
			}
		}

		/// <summary>
		/// Apply an item type filter change.
		/// </summary>
		/// <param name="filterEvent"></param>
		private void FilterItemTypes(string filterEvent)
		{
			// Passes the organise filter description and the event name to the sources. The
			// selected source's objects are cleared before being bound again, and the list scrolls
			// to the top.
			Sources.FilterChanged(NPUIGlobals.ContentController.DatastoreFilter.GetDescription(ENPViewTypeFilter.Organize), filterEvent);
			Sources.SelectedItem.Objects = null;
			_itemsControl.ItemsSource = Sources.SelectedItem.Objects;
			NPUIGlobals.MainWindow.ShowSelectionStatus();

			Scroller.ScrollToHome();
			InvalidateVisibleItems();
		}
		
	/// <summary>
	/// Source selected before filtering started.
	/// </summary>
	private NPSourceItem lastSelected;
	
	/// <summary>
	/// Filtering started: show the filtered items of the PC source.
	/// </summary>
	private void FilteringStarted()
	{
		// While filtering, the PC source becomes the selected source, with its objects cleared
		// first. The previous tree item is deselected both in the model and in its TreeViewItem
		// container.
		Sources.PCSource.Objects = null;
		if (this.filteringWasEnded)
		{
			lastSelected = Sources.SelectedItem;
			filteringWasEnded = false;
		}
		Sources.SelectedItem.IsSelected = false;

		// A TreeView's own generator only produces its top-level containers, so a search of the
		// tree is the fallback for nested items.
		DependencyObject dp = NPUIGlobals.MainWindow.SourcesTree.ItemContainerGenerator.ContainerFromItem(Sources.SelectedItem);
		if (dp == null) 
		{
			dp = ApplicationUtilities.FindObject(NPUIGlobals.MainWindow.SourcesTree,Sources.SelectedItem);
		}
		if (dp!=null) 
		{
			((TreeViewItem)dp).IsSelected = false;
		}

		Sources.SelectedItem = Sources.PCSource;
		Scroller.ScrollToHome();
		NPUIGlobals.MainWindow.ShowSelectionStatus();
		InvalidateVisibleItems();
	}

		/// <summary>
		/// Filtering ended: restore the previously selected source.
		/// </summary>
		private void FilteringEnded()
		{
			// Reselects the source that was active before filtering began, if one was saved, and
			// sets the flag at the end so the next filter start saves again.
			Sources.PCSource.Objects = null;
			if (lastSelected != null)
			{
				Sources.SelectedItem = lastSelected;
			}

		// The TreeViewItem is only reselected when the tree has no selection at all, so a
		// selection made in the meantime is left alone.
		if (NPUIGlobals.MainWindow.SourcesTree.SelectedItem == null)
		{
			DependencyObject dp = NPUIGlobals.MainWindow.SourcesTree.ItemContainerGenerator.ContainerFromItem(Sources.SelectedItem);
			if (dp == null) 
			{
				dp = ApplicationUtilities.FindObject(NPUIGlobals.MainWindow.SourcesTree,Sources.SelectedItem);
			}
			if (dp!=null) 
			{
				((TreeViewItem)dp).IsSelected = true;
			}
		}

			Sources.SelectedItem.IsSelected = true;
			Scroller.ScrollToHome();
			NPUIGlobals.MainWindow.ShowSelectionStatus();
			InvalidateVisibleItems();
			filteringWasEnded = true;
		}

		/// <summary>
		/// After the filter is flushed, an already selected latest album would raise no tree
		/// change. That case asks the main window directly, and any other album goes through
		/// SetSelectedTreeItem.
		/// </summary>
		void INPView.SelectLatestAlbum()
		{
			NPUIGlobals.DataLayer.FlushFilter();

			if(Sources.SelectedItem == Sources.PCSource.GetLatestAlbum())
			{
				// We'll nonetheless need to notify the Datalayer that we've flushed
				NPUIGlobals.MainWindow.UpdateDataLayerFilter(true);
			}
			else
			{
				// This will notify the datalayer
				SetSelectedTreeItem(Sources.PCSource.GetLatestAlbum());
			}
		}

		/// <summary>
		/// Select the given item in the sources tree.
		/// </summary>
		/// <param name="selitem"></param>
		public void SetSelectedTreeItem(object selitem) 
		{
			// Finds the TreeViewItem for selitem. If it is already selected, setting IsSelected
			// would raise no change, so a visibility change is forced to reload the items. An item
			// not found in the tree is ignored.
			DependencyObject dp = ApplicationUtilities.FindObject(NPUIGlobals.MainWindow.SourcesTree,selitem);
			TreeViewItem item = dp as TreeViewItem;

			if (dp != null) 
			{
				if(item.IsSelected)
				{
					NPUIGlobals.VisibleItemController.ForceVisibilityChange();
				}
				else
				{
					item.IsSelected = true;
				}
			}

		}

		public void ReloadCurrentFolderOrAlbum()
		{
			NPSourceItem newselitem = Sources.SelectedItem;

			// For PC folders, albums, favourites, latest items and PC items, the containers are
			// cleared and the list rebound. Other sources have their objects reset and their tree
			// item reselected through SetSelectedTreeItem.
			if (newselitem is NPPCFolderSourceItem ||
				newselitem is NPPCAlbumSourceItem ||
				newselitem is NPPCFavouriteSourceItem ||
				newselitem is NPPCLatestItemsSourceItem ||
				newselitem is NPPCItemSource)
			{
				m_ObjectContainers.Clear();
				_itemsControl.ItemsSource = ObjectContainers;
				InvalidateVisibleItems();
			}
			else
			{
				Sources.SelectedItem.Objects = null;
				SetSelectedTreeItem(Sources.SelectedItem);
			}
		}

		public void UpdateOviSources()
		{
			Sources.UpdateOviSources(); 
		}

		/// <summary>
		/// Reload main view.
		/// </summary>
		public void Reload()
		{
			// Rebuilds the main view. Sources are cleared, a transfer is added for each known
			// device, the list is rebound to the selected source, selection listeners are told,
			// the saved tree or flat mode is applied, and thumbnails are requested.
			NPUIGlobals.ClearSources();
			
			if(null != NPDeviceController.Instance.Devices && 0 < NPDeviceController.Instance.Devices.Count)
			{
				foreach(INPSyncDevice device in NPDeviceController.Instance.Devices.Values)
				{
					NPUIGlobals.MainWindow.AddNewTransfer(device);
				}
			}
			_itemsControl.ItemsSource = Sources.SelectedItem.Objects;
			NPUIGlobals.SelectionChanged();

			if(NPUIGlobals.WindowSettings.SourceTreeMode)
			{
				OnSetTree(null, null);
			}
			else
			{
				OnSetFlat(null, null);
			}
			NPUIGlobals.MainWindow.GetThumbnails();
		}

		/// <summary>
		/// Show selected item.
		/// </summary>
		public void ShowSelectedItem()
		{
			AsyncScrollSelectedIntoView();
		}

		private delegate void ScrollSelectedIntoViewDelegate();

		/// <summary>
		/// Try to scroll into view asynchronously.
		/// </summary>
		private void AsyncScrollSelectedIntoView()
		{
			// ApplicationIdle priority runs the scroll only after layout, rendering and input work
			// already queued on the dispatcher.
			this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, 
				new ScrollSelectedIntoViewDelegate(ScrollSelectedIntoView));
		}

		/// <summary>
		/// Scroll selected into view.
		/// </summary>
		private void ScrollSelectedIntoView()
		{

			// Nothing happens when the list has no selection.
			if( _itemsControl.SelectedItem != null )
				TilePanel.MakeVisible((NPObjectContainer)_itemsControl.SelectedItem);
		}
		#endregion datalayer event handling

		#region View-specific implementation

		/// <summary>
		/// Select items with given guids.
		/// </summary>
		/// <param name="guids"></param>
		public void SelectItems(List<string> guids)
		{
			SelectItems(guids, true);
		}

		/// <summary>
		/// Select items with given guids.
		/// </summary>
		/// <param name="guids"></param>
		/// <param name="bScrollIntoView"></param>
		public void SelectItems(List<string> guids, bool bScrollIntoView)
		{
			// Cannot select items if there is no items on the view
			if(false == _itemsControl.HasItems)
			{
				return;
			}

			// Adds to the current selection without clearing it. Each GUID selects the first list
			// entry matching it without regard to case, and GUIDs with no tile are skipped. With
			// bScrollIntoView, each match is scrolled to in turn, so the last match ends up in
			// view.
			foreach(string uuid in guids)
			{
				foreach(NPObjectContainer container in _itemsControl.Items)
				{
					if(container.Object.GUID.ToLower() == uuid.ToLower())
					{
						if(true == bScrollIntoView)
						{
							_itemsControl.ScrollIntoView(container);
						}
						_itemsControl.SelectedItems.Add(container);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Clear current selection.
		/// </summary>
		public void ClearSelection()
		{
			_itemsControl.SelectedItems.Clear();
		}

		/// <summary>
		/// Get selected items.
		/// </summary>
		/// <param name="justOne">Get only one item.</param>
		/// <returns></returns>
		public List<string> GetSelectedItems(bool justOne)
		{
			// On the tile list the stored list itself is returned, not a copy, while justOne
			// returns a new list holding just the first GUID. The detail page answers for itself;
			// other sub view types, or a missing detail page, give an empty list.
			switch(currentSubView)
			{
				case ENPViewType.None:
				if(justOne && 0 < selectedItems.Count)
				{
					return selectedItems.GetRange(0, 1);
				}
				return selectedItems;
	
				case ENPViewType.DetailedView:
					if(null != DetailView)
					{
						return DetailView.GetSelectedItems();
					}
					return new List<string>();
			}
			return new List<string>();
		}

		/// <summary>
		/// Save the last selected item.
		/// </summary>
		/// <remarks>
		/// We can only have DeviceOrganizer tiles selected in this view,
		/// therefore we don't need to bother about the DateModified of 
		/// the old albums.
		/// </remarks>
		public void SaveLastDateFromSelection()
		{
			// Records, before a deletion, where the selection should land afterwards. The newest
			// selected tile is found by import date when the view order compares import dates, and
			// by creation date otherwise.
			DateTime latestSelected = DateTime.MinValue;
			NPObjectContainer selectedContainerForLatest = null;
		
			foreach(NPObjectContainer child in _itemsControl.SelectedItems)
			{
				if(ENPGetObjectFlags.CompareImportDate == NPUIGlobals.ViewOrder)
				{
					if ( child.Object.ImportDate > latestSelected)
					{
						latestSelected = child.Object.ImportDate;
						selectedContainerForLatest = child;
					}
				}
				else
				{
					if ( child.Object.CreationDate > latestSelected)
					{
						latestSelected = child.Object.CreationDate;
						selectedContainerForLatest = child;
					}
				}
			}
			// The tile after the newest one becomes selectThis. If the newest is the last tile,
			// the list is scanned backwards for the nearest unselected tile.
			int selectedIdx = _itemsControl.Items.IndexOf(selectedContainerForLatest);
			// With nothing selected, IndexOf returns -1. In a non-empty list the first tile is
			// then chosen; in an empty list the backward scan finds nothing and selectThis stays
			// null.
			if(selectedIdx == _itemsControl.Items.Count - 1)
			{
				// this one is the last item, use the one before it, except if the
				// one before it is also selected, in which case we'll have to 
				// scan the list for something not selected
				selectThis = null;
				// Example: tiles A, B, C, D with B and D selected and D newest. C is not selected,
				// so C is chosen.
				for(int i = _itemsControl.Items.Count - 2; i >= 0; --i)
				{
					if(false == _itemsControl.SelectedItems.Contains(_itemsControl.Items[i]))
					{
						selectThis = (NPObjectContainer) (_itemsControl.Items[i]);
						break;
					}
				}
			}
			else
			{
				selectThis = (NPObjectContainer) (_itemsControl.Items[selectedIdx + 1]);
			}
			lastDeleted = latestSelected;
		}

		/// <summary>
		/// Try to select something after item removal.
		/// All removed items shoudl be on the same view at the same time.
		/// </summary>
		public void SelectAfterRemoval()
		{
			// Chooses the tile to select after items were removed: selectThis if it is still in
			// the list, otherwise a date-based fallback. It then returns keyboard focus.
			bool selectedItem = false;

      // focus may change when removing items, so always set it.
      if ((selectThis!=null) &&
          (_itemsControl.Items.Contains(selectThis)))
      {
        _itemsControl.SelectedIndex = _itemsControl.Items.IndexOf(selectThis);
		selectedItem = true;
      }
			else if(lastDeleted != DateTime.MinValue &&
					0 < _itemsControl.Items.Count)
			{
				// we should focus to the item with the newest creationdate that's
				// older than the last selected one
				bool focused = false;
				// Fallback when selectThis is gone. The first tile in list order whose date is
				// later than lastDeleted is selected, using import or creation date as in
				// SaveLastDateFromSelection; if none qualifies, the last tile is selected.
				foreach(NPObjectContainer child in _itemsControl.Items)
				{
					if(ENPGetObjectFlags.CompareImportDate == NPUIGlobals.ViewOrder)
					{
						if(child.Object.ImportDate > lastDeleted)
						{
							_itemsControl.SelectedItem = child;
							focused = true;
							break;
						}
					}
					else
					{
						if(child.Object.CreationDate > lastDeleted)
						{
							_itemsControl.SelectedItem = child;
							focused = true;
							break;
						}
					}
				}

				if(false == focused)
				{
					// we couldn't find anything with an older create date so
					// the last thing in the list is the best we can offer
                    _itemsControl.SelectedIndex = _itemsControl.Items.Count - 1;
				}
				selectedItem = true;
			}
			// Reset so that a later removal without a fresh SaveLastDateFromSelection does not
			// reuse this date.
			lastDeleted = DateTime.MinValue;

			// Focus moves only while the organise view is current. It goes to the selected tile's
			// container when a tile was chosen, or to the organise tab when the list is empty.
			if(NPUIGlobals.CurrentViewType == ENPViewType.OrganizeView)
			{
				if(0 < _itemsControl.Items.Count)
				{
					if(selectedItem)
					{
						// return focus to list box item
						if (_itemsControl.SelectedIndex >= 0)
					    {
						    DependencyObject container = _itemsControl.ItemContainerGenerator.ContainerFromIndex(_itemsControl.SelectedIndex);
						    if ((container!=null) &&
							    (container is UIElement))
							{
							    (container as UIElement).Focus();
							}
						}
					}
				}
				else
				{
					NPUIGlobals.MainWindow.organize_tab.Focus();
				}
			}
		}

		/// <summary>
		/// Return size of current view.
		/// </summary>
		/// <returns></returns>
		public int ItemsInView()
		{
			// Reports the selected source's own ItemCount, not the number of loaded view data
			// entries.
			return Sources.SelectedItem.ItemCount;	
		}

		/// <summary>
		/// Select all items in view.
		/// </summary>
		public void SelectAll()
		{
		}

		/// <summary>
		/// Set selected items.
		/// </summary>
		/// <param name="itemsToSelect"></param>
		public void SetSelectedItems(List<string> itemsToSelect)
		{
			// On the tile list, the stored GUIDs are replaced and the list selection is rebuilt
			// with scrolling. The detail page receives the GUIDs with index 0.
			switch(currentSubView)
			{
				case ENPViewType.None:
					selectedItems.Clear();
					selectedItems.AddRange(itemsToSelect);
					ClearSelection();
					SelectItems(itemsToSelect);
					break;

				case ENPViewType.DetailedView:
					if(null != DetailView)
					{
						DetailView.SetSelectedItems(itemsToSelect, 0, true);
					}
					break;
			}
		}

		public void SetSelectedItems(IMEnum itemsToSelect)
		{
			// Converts the items to GUIDs and takes the same path.
			SetSelectedItems(MDataStoreUtils.GetItemGuids(itemsToSelect));
		}

		/// <summary>
		/// Is an album selected.
		/// </summary>
		public bool IsAlbumSelected()
		{
			// A missing source counts as not selected; the folder, web feed and remote store
			// checks below follow the same pattern.
			if(NPUIGlobals.Sources.SelectedItem == null ||
				false == (NPUIGlobals.Sources.SelectedItem is NPPCAlbumSourceItem))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Is a folder selected.
		/// </summary>
		/// <returns></returns>
		public bool IsFolderSelected()
		{
			if(NPUIGlobals.Sources.SelectedItem == null ||
				false == (NPUIGlobals.Sources.SelectedItem is NPPCFolderSourceItem))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Is a web feed selected.
		/// </summary>
		/// <returns></returns>
		public bool IsWebFeedSelected()
		{
			if(NPUIGlobals.Sources.SelectedItem == null ||
				false == (NPUIGlobals.Sources.SelectedItem is NPWebFeedSourceItem))
			{
				return false;
			}
			return true;
		}

		public bool IsMDSSourceSelected()
		{
			// True when the selected source's data store implements IMRemoteDataStore. OpenSubView
			// refuses the detail view for such sources, and SelectionChanged uses the same test
			// when choosing a menu.
			if(NPUIGlobals.Sources.SelectedItem == null ||
				false == (NPUIGlobals.Sources.SelectedItem.DataStore is Nokia.MPlatform.MRemoteDataStore.IMRemoteDataStore))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hide main view.
		/// </summary>
		public void HideMainView()
		{
			// The vertical offset is saved so ShowMainView can restore it at the next size change.
			NPUIGlobals.LayoutController.HideMainView();
			_scrollPos = Scroller.VerticalOffset;
		}

		/// <summary>
		/// Show main view.
		/// </summary>
		public void ShowMainView()
		{
			// Returning from the detail view: the zoom slider and layout go back to the page, the
			// detail frame is hidden, the sub view is reset, and a one-time size handler restores
			// the saved offset.
			NPUIGlobals.ZoomSliderController.Activate(this);
			NPUIGlobals.LayoutController.ShowMainView();

			// hide the DetailViewSource - we're already here.
			DetailViewFrame.Visibility = Visibility.Hidden;

			currentSubView = ENPViewType.None;

			Scroller.SizeChanged += new SizeChangedEventHandler(Scroller_SizeChanged);
		}

		/// <summary>
		/// scroll to last browsing offset
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Scroller_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Restores the offset saved by HideMainView at the first size change after showing,
			// then detaches. Removal with a new delegate works because delegates with the same
			// target and method compare equal.
			Scroller.ScrollToVerticalOffset(_scrollPos);
			
			// Unregister event handler
			Scroller.SizeChanged -= new SizeChangedEventHandler(Scroller_SizeChanged);
		}

		/// <summary>
		/// Handle delete command.
		/// </summary>
		public void OnDeleteCommand()
		{
		}

		/// <summary>
		///  add a new item - which represents an album @ datastore
		/// </summary>
		/// <param name="ItemType"></param>
		/// <remark>
		///   currently this is not implem for organize view
		/// </remark>
		public void AddNewItem(string ItemType)
		{
			// Always throws, whatever the item type.
			throw new ArgumentOutOfRangeException(String.Format("Not implemented for ItemType: {0}", ItemType));
		}

		/// <summary>
		/// Open web feed item with default browser.
		/// </summary>
		public void OpenWithDefaultBrowser()
		{
			// Opens each selected object of the selected web feed in the default browser. A link
			// that is not an absolute http or https address, or a failed start, shows a warning
			// and ends the loop, so later selected items are not opened.
			if(NPUIGlobals.Sources.SelectedItem is NPWebFeedSourceItem)
			{
				NPWebFeedSourceItem feed = NPUIGlobals.Sources.SelectedItem as NPWebFeedSourceItem;
				foreach(NPObjectContainer container in feed.Objects)
				{
					if(container.IsSelected)
					{
						try
						{
							Process.Start(GetWebLink((container.Object as NPObjectItemless).Link));
						}
						catch(Exception)
						{
							MessageBox.Show(NPResourceUtilities.GetUIString("IDS_FAILED_TO_START_PROCESS"), 
								NPResourceUtilities.GetUIString("IDS_MSG_LBUI_ERROR_TITLE"), 
							MessageBoxButton.OK, MessageBoxImage.Warning);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the link if it is a web address, otherwise throws.
		/// </summary>
		/// <param name="link"></param>
		/// <returns></returns>
		private static string GetWebLink(string link)
		{
			Uri uri;
			// Accepts only absolute URIs with the http or https scheme and returns their canonical
			// form. A relative path or a file URI throws ArgumentException.
			if(Uri.TryCreate(link, UriKind.Absolute, out uri) &&
				(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				return uri.AbsoluteUri;
			}
			throw new ArgumentException("Not a web link.");
		}

		/// <summary>
		/// Open a different view.
		/// </summary>
		/// <param name="subView">View to open.</param>
		public void OpenSubView(ENPViewType subView)
		{
			// Only the detail view can be opened, only from the tile list, and not while a remote
			// store source is selected; any other request is ignored.
			if(subView == ENPViewType.DetailedView && CurrentSubView == ENPViewType.None && !NPUIGlobals.CurrentView.IsMDSSourceSelected())
			{
				NPUIGlobals.LayoutController.SaveSourcesTreeWidth();
				using(NPPerformanceTimer pftimer = new NPPerformanceTimer("PageOrganize.OpenSubView()"))
				{
					// Playback on the tile list stops before a fresh detail page replaces any old
					// one.
					Stop();
					ReCreateDetailView();

					ObservableCollection<NPObjectContainer> collection = Sources.SelectedItem.Objects;
					INPDetailviewObjectProvider provider = null;
					ENPSourceItemType eType = Sources.SelectedItem.Type;
					provider = CreateObjectProvider(collection);

					// The context menu item is cleared only after the provider is built, because
					// CreateObjectProvider reads it through GetSelectedIndex to pick the starting
					// object.
					_contextMenuOpenedItem = null;
		
					DetailView.SetObjectProvider(provider);

					// Open the view.
					currentSubView = subView;
					// currentSubView is set before Show, so from this point the view's selection
					// and playback calls go to the detail page.
					DetailView.Show();

					// Must hide the organize view!
					HideMainView();
					DetailViewFrame.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Unload flipped items so that changed tags are shown.
		/// </summary>
		public void TagsChanged()
		{
			// Runs synchronously on the dispatcher and hands the element of each flipped container
			// to TilePanel.Unload; any exception is swallowed.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, 
				new NoParamDelegate(delegate()
				{
					try
					{
						for(int i = 0; i < m_ObjectContainers.Count; i ++)
						{
							if(m_ObjectContainers[i].Flip)
							{
								TilePanel.Unload(m_ObjectContainers[i].UIElement);
							}
						}
					}
					catch(Exception)
					{
					}
				}
				));
		}

		/// <summary>
		/// Builds the object source for the detail view together with the index to open at.
		/// </summary>
		private INPDetailviewObjectProvider CreateObjectProvider(ObservableCollection<NPObjectContainer> sel)
		{
			ObservableCollection<NPObjectContainer> collection;

			int selIndex = 0;

			// If this is a LaunchToDetailView command, get the selected item info from data layer
			if(NPUIGlobals.LaunchToType == NPUIGlobals.eLaunchToType.LaunchToDetailedView && NPUIGlobals.LaunchToData != "")
			{
				// Get the specific item into the collection. This will set the 
				// flip status of the item according to the data flag
				string sQueryString = "Item.GUID = \"" + NPUIGlobals.LaunchToData.Replace("\\", "").Replace("\"", "") + "\"";
				// For a launch straight into the detail view, backslashes and double quotes are
				// removed from the GUID before it is placed in the query. The first returned
				// object becomes the only entry, tied to the PC source.
				ObservableCollection<NPObject> objects =
					NPUIGlobals.ContentController.GetNPObjects("Item", sQueryString, "",
					ENPViewTypeFilter.None, MDataStoreUtils.DataStore);

				// NOTE: There will only ever be one item returned, do we can make this assumption!!
				NPObject npo = objects[0];
				collection = new ObservableCollection<NPObjectContainer>();
				collection.Add(new NPObjectContainer(npo, Sources.PCSource));
			
				// Clear the launch to data just in case
				NPUIGlobals.LaunchToData = "";
			}

				// Otherwise use the current view to be selected and the current selection
			else
			{
				// With exactly one selected tile, the whole collection is passed so the detail
				// view can page through every item. Data-layer sources pass ObjectContainers and
				// others pass the given collection. Otherwise only the selected containers are
				// passed, which is an empty collection when none are selected.
				if(1 == selectedItems.Count)
				{
					if(NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
					{
						collection = ObjectContainers;	// Cannot optimize this, the collection will be returned to the DetailView and stored there
					}
					else
					{
						collection = sel;
					}
				}
				else
				{
					if(NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
					{
						collection = GetSelectedNPObjects(ObjectContainers);
					}
					else
					{
						collection = GetSelectedNPObjects(sel);
					}
				}
				// The start index is looked up within whichever collection was chosen.
				selIndex = GetSelectedIndex(collection);
			}

			return new NPOrganizeSelectionObjectProvider(collection, selIndex);
		}

		/// <summary>
		/// Same one-or-many rule as CreateObjectProvider, for web feeds. One stored GUID passes the
		/// whole feed; otherwise only containers flagged IsSelected are passed.
		/// </summary>
		private INPDetailviewObjectProvider CreateWebFeedProvider(ObservableCollection<NPObjectContainer> sel)
		{
			INPDetailviewObjectProvider provider = null;

			if(1 == selectedItems.Count)
			{
				provider = new NPWebFeedObjectProvider(sel);
			}
			else
			{
				ObservableCollection<NPObjectContainer> collection = new ObservableCollection<NPObjectContainer>();
				foreach(NPObjectContainer container in sel)
				{
					if(container.IsSelected)
					{
						collection.Add(container);
					}
				}
				provider = new NPWebFeedObjectProvider(collection);
			}
			return provider;
		}

		/// <summary>
		/// When a context menu was opened on a tile, that tile's position is returned, matched by
		/// creation date for web feeds and by GUID otherwise. Without one, the first container
		/// flagged IsSelected wins. Example: X, Y, Z with only Y selected gives 1; no match gives
		/// 0.
		/// </summary>
		public int GetSelectedIndex(ObservableCollection<NPObjectContainer> selection)
		{
			if(null != _contextMenuOpenedItem && _contextMenuOpenedItem.DataContext is NPObjectContainer)
			{
				// use creation date to identify web feed items
				NPObjectContainer container = _contextMenuOpenedItem.DataContext as NPObjectContainer;
				if(NPUIGlobals.MainWindow.SourcesTree.SelectedItem is NPWebFeedSourceItem  ||
				   NPUIGlobals.MainWindow.SourcesTree.SelectedItem is NPWebFeedItemSource)
				{
					for(int i = 0; i < selection.Count; i ++)
					{
						if(selection[i].Object.CreationDate == container.Object.CreationDate)
						{
							return i;
						}
					}
				}
				else
				{
					for(int i = 0; i < selection.Count; i ++)
					{
						if(selection[i].Object.GUID == container.Object.GUID)
						{
							return i;
						}
					}
				}
			}
			else
			{
				for(int i = 0; i < selection.Count; i ++)
				{
					if(selection[i].IsSelected)
					{
						return i;
					}
				}
			}
			return 0;
		}

		#region INPPlay

		/// <summary>
		/// Play item.
		/// </summary>
		public void Play()
		{
			// On the tile list, each selected ListViewItem found in the list's visual tree plays
			// the first MediaElement inside it. The detail page handles its own playback.
			List<DependencyObject> results;
			switch(currentSubView)
			{
				case ENPViewType.None:
				results = new List<DependencyObject>();
				if(FindChildItems(typeof(ListViewItem), _itemsControl, ref results))
				{
					foreach(ListViewItem lvi in results)
					{
						if(lvi.IsSelected)
						{
							PlayMediaItem(ApplicationUtilities.FindNextChildElement(typeof(MediaElement), lvi) as MediaElement, lvi.Content as NPObjectContainer);
						}
					}
				}
				break;

				case ENPViewType.DetailedView:
					if(null != DetailView)
					{
						DetailView.Play();
					}
					break;
			}
		}

		/// <summary>
		/// Stop.
		/// </summary>
		public void Stop()
		{
			// Stops each element started by PlayMediaItem, clears each container's playing flag
			// and the page's own flag, and forgets them all.
			switch(currentSubView)
			{
				case ENPViewType.None:
					foreach(MediaElement elem in media_element_dictionary.Keys)
					{
						elem.Stop();
					}

					foreach(NPObjectContainer oc in media_element_dictionary.Values)
					{
						oc.IsPlaying = false;
					}

					media_element_dictionary.Clear();
					IsPlaying = false;
					break;

				case ENPViewType.DetailedView:
					if(null != DetailView)
					{
						DetailView.Stop();
					}
					break;
			}
		}

		/// <summary>
		/// Data store of the selected source. dlg_Closed writes edited titles to it, and
		/// SelectionChanged checks whether it is remote.
		/// </summary>
		public IMDataStore GetDS()
		{
			return NPUIGlobals.Sources.SelectedItem.DataStore;
		}


		/// <summary>
		/// Return view type.
		/// </summary>
		public ENPViewType ViewType
		{
			get
			{
				return ENPViewType.OrganizeView;
			}
		}

		private bool isPlaying = false;
		
		/// <summary>
		/// Return playing state.
		/// </summary>
		public bool IsPlaying
		{
			// The getter reports the detail page's state while that page is open. The setter
			// always writes the tile list flag and raises PropertyChanged.
			get
			{
				switch(currentSubView)
				{
					case ENPViewType.None:
						return isPlaying;

					case ENPViewType.DetailedView:
						if(null == DetailView)
						{
							return false;
						}
						return DetailView.IsPlaying;
				}
				return false;
			}
			set
			{
				isPlaying = value;
				OnPropertyChanged("IsPlaying");
			}
		}

		#endregion INPPlay


	/// <summary>
	/// Private data member for the filters changed members property.
	/// </summary>
	private bool _filtersChanged = false;

	/// <summary>
	/// Public method for the filters changed member property.
	/// </summary>
	public bool FiltersChanged
	{
		// Set when filter events arrive while the organise view is hidden; OnLoaded replays
		// lastFilterEvent and clears it.
		get 
		{ 
			return _filtersChanged;
		}
		set
		{
			_filtersChanged = value;
		}
	}


		/// <summary>
		/// Play item.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPlayItem(object sender, RoutedEventArgs e)
		{
			// Stops whatever the current view is playing before the clicked tile starts.
			NPUIGlobals.CurrentView.Stop();

			System.Windows.Shapes.Path path = sender as System.Windows.Shapes.Path;
			if(null != path && path.Tag is NPObjectContainer)
			{
				// From the clicked path, the visual tree is climbed to the Grid named
				// video_control; without it, nothing plays. The climb then continues to the Grid
				// named img_grid, whose margin is set to 3, and the MediaElement is searched for
				// below video_control.
				DependencyObject parent = VisualTreeHelper.GetParent(path);
				for(;;)
				{
					if(null == parent)
					{
						break;
					}
					if(parent is Grid &&
						(parent as Grid).Name == "video_control")
					{
						break;
					}
					parent = VisualTreeHelper.GetParent(parent);
				}
				
				if(null == parent)
				{
					return;
				}

				DependencyObject control = VisualTreeHelper.GetParent(parent);
				for(;;)
				{
					if(null == control)
					{
						break;
					}

					if(control is Grid &&
						(control as Grid).Name == "img_grid")
					{
						break;
					}
					control = VisualTreeHelper.GetParent(control);
				}

				(control as Grid).Margin = new Thickness(3);
				MediaElement elem = ApplicationUtilities.FindNextChildElement(typeof(MediaElement), parent) as MediaElement;
				// The path's Tag supplies the container whose file is played.
				PlayMediaItem(elem, path.Tag as NPObjectContainer);
			}
		}

		/// <summary>
		/// Play media.
		/// </summary>
		/// <param name="mediaElement"></param>
		/// <param name="objContainer"></param>
		private void PlayMediaItem(MediaElement mediaElement, NPObjectContainer objContainer)
		{
			if(mediaElement != null && objContainer != null)
			{
        // The binding path is resolved against the element's inherited DataContext, and Source is
        // read immediately afterwards to check the file on disk.
        Binding b = new Binding("Object.FileInfo.FullPathName");
				mediaElement.SetBinding( MediaElement.SourceProperty, b );
        
				if(File.Exists(mediaElement.Source.LocalPath) == false)
                    {
					string notFoundMessage = NPResourceUtilities.GetUIString("IDS_CT_ERROR_FILE_NOT_FOUND");
					notFoundMessage = notFoundMessage.Replace("<file>", System.IO.Path.GetFileName(mediaElement.Source.LocalPath));
					notFoundMessage = notFoundMessage.Replace("<folder>", System.IO.Path.GetDirectoryName(mediaElement.Source.LocalPath));
					NMessageBox.Show(NPUIGlobals.MainWindow, notFoundMessage, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.Close, NMessageBoxIcon.Error);
                    return;
                }

				IsPlaying = objContainer.IsPlaying = true;

				// Videos need to be stopped when video ends
				mediaElement.MediaEnded += new RoutedEventHandler(elem_MediaEnded);
				mediaElement.Unloaded += new RoutedEventHandler(elem_MediaEnded);
				mediaElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(mediaElement_MediaFailed);
				// Ending, unloading and failure each lead to StopMediaItem, which removes the
				// element again. Dictionary.Add throws if the element is already present, so an
				// element must be stopped before it can play again.
				media_element_dictionary.Add(mediaElement, objContainer);
				mediaElement.Play();
			}
		}

		/// <summary>
		/// MediaElement.MediaFailed event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Error information.</param>
		private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
		{
			// The message is the full exception text, replaced by a localised one for
			// InvalidWmpVersionException, which is also marked handled. The element is then
			// stopped.
			string msg = e.ErrorException.ToString();
			if(e.ErrorException is System.Windows.Media.InvalidWmpVersionException)
			{
				msg = NPResourceUtilities.GetUIString("IDS_PLAY_INVALID_WMP");
				e.Handled = true;
            }
			NMessageBox.Show(NPUIGlobals.MainWindow, msg, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"), NMessageBoxButtons.Close, NMessageBoxIcon.Error);

			StopMediaItem(sender as MediaElement);
		}

		/// <summary>
		/// Stop a media item.
		/// </summary>
		/// <param name="mediaElement"></param>
		private void StopMediaItem(MediaElement mediaElement)
		{
			// Affects only elements started by PlayMediaItem: the element is rewound to zero and
			// stopped, both playing flags are cleared, and the entry is removed.
			if(mediaElement != null)
			{
				if(media_element_dictionary.ContainsKey(mediaElement))
				{
					mediaElement.Position = new TimeSpan(0);
					mediaElement.Stop();
					IsPlaying = media_element_dictionary[mediaElement].IsPlaying = false;
					media_element_dictionary.Remove(mediaElement);
				}
			}
		}

		/// <summary>
		/// MediaElement.MediaEnded event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void elem_MediaEnded(object sender, RoutedEventArgs e)
		{
			(sender as MediaElement).LoadedBehavior = MediaState.Manual;
			// LoadedBehavior is switched to Manual just before this, because MediaElement only
			// allows Play, Pause and Stop in Manual mode. The same handler also serves the
			// Unloaded event.
			StopMediaItem(sender as MediaElement);
		}

		/// <summary>
		/// Delegate for tooltip open.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void whenTooltipOpens(object sender, RoutedEventArgs e)
		{
			ToolTip toolTip = sender as ToolTip;
			if(null != toolTip)
			{
				// Fades each opening tooltip in from transparent over 500 ms.
				DoubleAnimation anim = new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(500));
				toolTip.BeginAnimation(System.Windows.Controls.ToolTip.OpacityProperty, anim);
			}
		}
			
		/// <summary>
		/// Create the front side of a flip item.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private UIElement CreateFrontFlipItem(NPObjectContainer obj)
		{
			// Front face for the flip transition: a border around a content control templated with
			// DefaultItemTemplate, with fixed negative margins.
			Border border = new Border();
			ContentControl content = new ContentControl();
			content.Template = FindResource("DefaultItemTemplate") as ControlTemplate;
			border.Child = content;
			border.Margin = new Thickness(-3, -5, -3, -6);
			return border;
		}

		/// <summary>
		/// Create the back side of a flip item.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private UIElement CreateBackFlipItem(NPObjectContainer obj)
		{
			// Back face, built the same way with FlippedItemTemplate.
			Border border = new Border();
			ContentControl content = new ContentControl();
			content.Template = FindResource("FlippedItemTemplate") as ControlTemplate;
			border.Child = content;
			border.Margin = new Thickness(-3, -5, -3, -6);
			return border;
		}

		/// <summary>
		/// Flip all selected items. Web feed items are not flipped.
		/// </summary>
		public void FlipSelected()
		{
			// Web feed tiles are never flipped.
			if(NPUIGlobals.MainWindow.SourcesTree.SelectedItem is NPWebFeedSourceItem  ||
			   NPUIGlobals.MainWindow.SourcesTree.SelectedItem is NPWebFeedItemSource)
			{
				return;
			}

			// Selected tiles inside the visible range flip with the animation. Tiles outside it
			// only toggle Flip and get the matching style at once, with video tiles returning to
			// the video style.
			int firstVisible = 0, lastVisible = 0;
			TilePanel.GetVisibleRange(out firstVisible, out lastVisible);
			
			foreach(NPObjectContainer container in _itemsControl.SelectedItems)
			{
				int index = _itemsControl.Items.IndexOf(container);

				if(index >= firstVisible && index <= lastVisible)
				{
					OnFlipItem(container.UIElement, null);
					continue;
				}

				if(false == container.Flip)
				{
					container.Flip = true;
					if(null != container.UIElement)
					{
						container.UIElement.Style = FindResource("FlippedListItemStyle") as Style;
					}
				}
				else
				{
					container.Flip = false;
					if(null != container.UIElement)
					{
						if(container.IsVideo)
						{
							container.UIElement.Style = FindResource("ObjectsListItemVideoStyle") as Style;
						}
						else
						{
							container.UIElement.Style = FindResource("ObjectsListItemDefaultStyle") as Style;
						}
					}
				}
			}
		}

		/// <summary>
		/// Show the clicked item on the map.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnShowItemOnTheMap(object sender, RoutedEventArgs e)
		{
			// The button's Tag holds the container whose item is shown on the map.
			NPObjectContainer container = (sender as Button).Tag as NPObjectContainer;
			NPUIGlobals.MainWindow.ShowItemOnTheMap(container.Object.Item);
		}

		/// <summary>
		/// Flip clicked item.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFlipItem(object sender, RoutedEventArgs e)
		{
			// Flipping is blocked while an MC source is selected. The sender is either a button,
			// with the container in Tag, or a ListViewItem from FlipSelected, with the container
			// in DataContext. IsFlipping makes a click during a running animation do nothing.
			if(Sources.IsMCSourceSelected())
				return;

			Button button = sender as Button;
			// Handle also if the method is called from ListViewItem
			if(null != button || sender is ListViewItem)
			{
				NPObjectContainer container;
				if(null != button)
				{
					container = button.Tag as NPObjectContainer;
				}
				else
				{
					container = (sender as ListViewItem).DataContext as NPObjectContainer;
				}

				if(null == container)
					return;

				if(false == container.IsFlipping)
				{
					container.IsFlipping = true;

					if(false == container.Flip)
					{
						Grid grid;
						if(null != button)
						{
							grid = ApplicationUtilities.FindParentFrameworkElement(button, "main_grid") as Grid;
						}
						else
						{
							grid = ApplicationUtilities.FindNextChildElement(typeof(Grid), sender as ListViewItem, "main_grid") as Grid;
						}
						
						if(null != grid)
						{
							// A transition presenter is layered into the tile's main_grid, and its
							// content is set twice. First comes the front face under a 1 ms
							// transition with FrontFlipInitializationEnded attached. Then the
							// duration is raised to 700 ms with equal acceleration and
							// deceleration, and the back face is set, turning the tile to the
							// left.
							TransitionPresenter transitionPresenter = new TransitionPresenter();
							RotateTransition transition = new RotateTransition();
							transition.Angle = 0.0;
							transition.FieldOfView = 40.0;
							transition.Contained = false;
							transition.Direction = ENPRotateDirection.Left;
							transition.Duration = new Duration(TimeSpan.FromMilliseconds(1));
							transitionPresenter.Transition = transition;
							grid.Children.Add(transitionPresenter);

							transitionPresenter.Content = CreateFrontFlipItem(container);
							transitionPresenter.Tag = container;
							transitionPresenter.TransitionEnded += new RoutedEventHandler(FrontFlipInitializationEnded);

							transition.AccelerationRatio = 0.5;
							transition.DecelerationRatio = 0.5;
							transition.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 700));

							transitionPresenter.Content = CreateBackFlipItem(container);
							container.TransitionPresenter = transitionPresenter;

							// The tile's list item is raised to z-index 100 so the turning face
							// draws above neighbouring tiles.
							ListViewItem item = ApplicationUtilities.FindParentFrameworkElement(grid, typeof(ListViewItem)) as ListViewItem;
							if(null != item)
							{
								Panel.SetZIndex(item, 100);
							}
						}
					}
					else
					{
						Grid grid;
						if(null != button)
						{
							grid = ApplicationUtilities.FindParentFrameworkElement(button, "main_grid") as Grid;
						}
						else
						{
							grid = ApplicationUtilities.FindNextChildElement(typeof(Grid), sender as ListViewItem, "main_grid") as Grid;
						}

						if(null != grid)
						{
							// Mirror of the front flip: back face first, rotation to the right,
							// FlipbackInitializationEnded attached, then the front face over 700
							// ms.
							TransitionPresenter transitionPresenter = new TransitionPresenter();
							RotateTransition transition = new RotateTransition();
							transition.Angle = 0.0;
							transition.FieldOfView = 40.0;
							transition.Contained = false;
							transition.Direction = ENPRotateDirection.Right;
							transition.Duration = new Duration(TimeSpan.FromMilliseconds(1));
							transitionPresenter.Transition = transition;
							grid.Children.Add(transitionPresenter);

							transitionPresenter.Content = CreateBackFlipItem(container);
							transitionPresenter.Tag = container;
							transitionPresenter.TransitionEnded += new RoutedEventHandler(FlipbackInitializationEnded);

							transition.AccelerationRatio = 0.5;
							transition.DecelerationRatio = 0.5;
							transition.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 700));

							transitionPresenter.Content = CreateFrontFlipItem(container);
							container.TransitionPresenter = transitionPresenter;

							ListViewItem item = ApplicationUtilities.FindParentFrameworkElement(grid, typeof(ListViewItem)) as ListViewItem;
							if(null != item)
							{
								Panel.SetZIndex(item, 100);
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Transition ended handler for flip.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FrontFlipAnimationEnded(object sender, RoutedEventArgs e)
		{
			// This is due to flipping old object, flipped in some creepy way
			if(sender is TransitionPresenter &&
				(sender as TransitionPresenter).Tag is NPObjectContainer &&
				((sender as TransitionPresenter).Tag as NPObjectContainer).UIElement != null)
			{
				// When the container still has a UI element, the presenter is removed from
				// main_grid and the flipped style applied. The presenter reference, handler and
				// flags are reset in every case, leaving Flip true and IsFlipping false.
				Grid grid = ApplicationUtilities.FindNextChildElement(typeof(Grid), 
					((sender as TransitionPresenter).Tag as NPObjectContainer).UIElement as ListViewItem, "main_grid") as Grid;
				grid.Children.Remove(sender as TransitionPresenter);
				((sender as TransitionPresenter).Tag as NPObjectContainer).UIElement.Style =
					NPUIGlobals.PageOrganise.FindResource("FlippedListItemStyle") as Style;
			}

			((sender as TransitionPresenter).Tag as NPObjectContainer).TransitionPresenter = null;
			(sender as TransitionPresenter).TransitionEnded -= new RoutedEventHandler(FrontFlipAnimationEnded);
			((sender as TransitionPresenter).Tag as NPObjectContainer).Flip = true;
			((sender as TransitionPresenter).Tag as NPObjectContainer).IsFlipping = false;
		}

		/// <summary>
		/// FlipItem front initialization ended.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FrontFlipInitializationEnded(object sender, RoutedEventArgs e)
		{
			// First end of the front flip presenter, after the 1 ms set-up. The tile's own face,
			// the first Border under main_grid, is hidden, and the handler swaps itself for
			// FrontFlipAnimationEnded to catch the end of the 700 ms turn.
			Grid grid = ApplicationUtilities.FindParentFrameworkElement(sender as FrameworkElement, 
				"main_grid") as Grid;
			if(null != grid)
			{
				Border child = ApplicationUtilities.FindNextChildElement(typeof(Border),
					grid) as Border;
				if(null != child)
				{
					child.Visibility = Visibility.Hidden;
				}
				(sender as TransitionPresenter).TransitionEnded -= new RoutedEventHandler(FrontFlipInitializationEnded);
				(sender as TransitionPresenter).TransitionEnded += new RoutedEventHandler(FrontFlipAnimationEnded);
			}
		}

		/// <summary>
		/// FlipItem back initialization ended.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FlipbackInitializationEnded(object sender, RoutedEventArgs e)
		{
			// Same hand-over for the flip back, swapping to FlipbackAnimationEnded.
			Grid grid = ApplicationUtilities.FindParentFrameworkElement(sender as FrameworkElement, 
				"main_grid") as Grid;
			if(null != grid)
			{
				Border child = ApplicationUtilities.FindNextChildElement(typeof(Border),
					grid) as Border;
				if(null != child)
				{
					child.Visibility = Visibility.Hidden;
				}
				(sender as TransitionPresenter).TransitionEnded -= new RoutedEventHandler(FlipbackInitializationEnded);
				(sender as TransitionPresenter).TransitionEnded += new RoutedEventHandler(FlipbackAnimationEnded);
			}
		}

        /// <summary>
		/// Flip back from front animation ended.
		/// </summary>
        /// <param name="sender"></param>
		/// <param name="e"></param>
		private void FlipbackAnimationEnded(object sender, RoutedEventArgs e)
		{
			// After the turn back, the tile's own face is shown again, the presenter is removed,
			// the z-index is reset to 0, the flags are cleared, and the default or video style is
			// applied.
			Grid grid = ApplicationUtilities.FindParentFrameworkElement(sender as FrameworkElement, 
				"main_grid") as Grid;
			if(null != grid)
			{
				Border child = ApplicationUtilities.FindNextChildElement(typeof(Border),
					grid) as Border;
				if(null != child)
				{
					child.Visibility = Visibility.Visible;
				}
				
				grid.Children.Remove(sender as UIElement);
				ListViewItem item = ApplicationUtilities.FindParentFrameworkElement(grid, typeof(ListViewItem)) as ListViewItem;
				if(null != item)
				{
					Panel.SetZIndex(item, 0);
				}

				(sender as TransitionPresenter).TransitionEnded -= new RoutedEventHandler(FlipbackAnimationEnded);
				((sender as TransitionPresenter).Tag as NPObjectContainer).Flip = false;
				((sender as TransitionPresenter).Tag as NPObjectContainer).IsFlipping = false;

				if(((sender as TransitionPresenter).Tag as NPObjectContainer).IsVideo)
				{
					((sender as TransitionPresenter).Tag as NPObjectContainer).UIElement.Style =
						NPUIGlobals.PageOrganise.FindResource("ObjectsListItemVideoStyle") as Style;
				}
				else
				{
					((sender as TransitionPresenter).Tag as NPObjectContainer).UIElement.Style =
						NPUIGlobals.PageOrganise.FindResource("ObjectsListItemDefaultStyle") as Style;
				}
			}
		}

		/// <summary>
		/// Rotate transition for flipping.
		/// </summary>
		private RotateTransition RotateTrans
		{
			// Created once on first use and then kept. Its settings match the set-up transitions
			// in OnFlipItem, plus IsNewContentTopmost set to false.
			get
			{
				if(null == _rotateTransform)
				{
					_rotateTransform = new RotateTransition();
					_rotateTransform.Angle = 0.0;
					_rotateTransform.FieldOfView = 40.0;
					_rotateTransform.Contained = false;
					_rotateTransform.Direction = ENPRotateDirection.Left;

					// Fixes partial flipping of content
					_rotateTransform.IsNewContentTopmost = false; 
					_rotateTransform.Duration = new Duration(TimeSpan.FromMilliseconds(1));
				}
				return _rotateTransform;
			}
		}

		/// <summary>
		/// Initialise the page.
		/// </summary>
		private void InitPageMembers()
		{
			// Must run on the UI thread, because the web feed controller captures the calling
			// thread's dispatcher. Filter and delete handlers are attached with +=, so each call
			// adds another subscription.
			NPUIGlobals.ContentController.DatastoreFilter.PropertyChanged +=
				new PropertyChangedEventHandler(this.DatastoreFilter_PropertyChanged);
			NPUIGlobals.ContentController.DeleteDoneEvent += new NPContentController.DeleteDoneDelegate(ContentController_DeleteDoneEvent);
			NPWebFeedController.UsedDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			NPWebFeedController.Init();

			// Sources that do not use the data layer bind their own collection; data-layer sources
			// get ObjectContainers bound in GetDataLayerItems.
			if(false == Sources.SelectedItem.UsesDataLayer)
			{
				using(new NPPerformanceTimer("PageOrganize.InitPageMembers(): Get objects"))
				{
					_itemsControl.ItemsSource = Sources.SelectedItem.Objects;
				}
			}

			NPDnDManager.SetDropTarget(_itemsControl, new NPOrganizeDropTarget());
			_itemsControl.SizeChanged += new SizeChangedEventHandler(_itemsControl_SizeChanged);

			using(new NPPerformanceTimer("PageOrganize.InitPageMembers(): Set zoom level"))
			{
				// A saved zoom level outside 1 to 100 falls back to 20. Example: 0 or 150 become
				// 20, while 35 is kept.
				int tweenedScale = NPUIGlobals.WindowSettings.OrganizeViewZoomLevel;
				if(tweenedScale <= 0 || tweenedScale > 100)
				{
					tweenedScale = 20;
				}
		
				if(null != NPUIGlobals.ZoomSliderController)
				{
					NPUIGlobals.ZoomSliderController.RegisterClient(this, 1.0, 100.0, 5.0, 1.0, 1.0, tweenedScale, ZoomSliderHandler);
				}
			}

			using(new NPPerformanceTimer("PageOrganize.InitPageMembers():ApplicationUtilities.FindObject()"))
			{
				// The selected source's tree item is scrolled into view when the tree has one.
				TreeViewItem item = ApplicationUtilities.FindObject(NPUIGlobals.MainWindow.SourcesTree, 
					Sources.SelectedItem) as TreeViewItem;
				if(null != item)
				{
					item.BringIntoView();
				}
			}

			// The background menu is the default until a selection picks another one.
			SetContextMenu(bkMenu, "OrganiseBackgroundMenu");
			if(NPUIGlobals.WindowSettings.SourceTreeMode)
			{
				OnSetTree(null, null);
			}
			else
			{
				OnSetFlat(null, null);
			}
		}

		
		/// <summary>
		/// Set the context menu of the item list.
		/// </summary>
		/// <param name="menu"></param>
		/// <param name="name"></param>
		public void SetContextMenu(Control menu, string name)
		{
			// Moves the holder control's ContextMenu onto the list and names it. Each MenuItem's
			// CommandTarget is pointed at the main window so command bindings there handle the
			// clicks; entries that are not MenuItem, such as separators, are left alone.
			_itemsControl.ContextMenu = menu.ContextMenu;
			_itemsControl.ContextMenu.Name = name;

			foreach(Control m in _itemsControl.ContextMenu.Items)
			{
				if(m is MenuItem)
				{
					(m as MenuItem).CommandTarget = NPUIGlobals.MainWindow;
				}
			}
		}

		public void SetBackgroundContextMenu()
		{
			SetContextMenu(bkMenu, "OrganiseBackgroundMenu");
		}
		
		/// <summary>
		/// Fade in.
		/// </summary>
		/// <param name="elem"></param>
		private void FadeIn(UIElement elem)
		{
			// Opacity animates over 300 ms, from 0 to 1 here and from 1 to 0 in FadeOut.
			DoubleAnimation anim = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(300)));
			elem.BeginAnimation(ListViewItem.OpacityProperty, anim);
		}

		/// <summary>
		/// Fade out.
		/// </summary>
		/// <param name="elem"></param>
		private void FadeOut(UIElement elem)
		{
			DoubleAnimation anim = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromMilliseconds(300)));
			elem.BeginAnimation(ListViewItem.OpacityProperty, anim);
		}

		/// <summary>
		/// Page onLoaded.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Runs each time the page is shown. Thumbnails are enabled and the page becomes the
			// current view before anything else reads it.
			NPThumbnailController.Enable(true);
			NPUIGlobals.CurrentView = this;
			
			NPUIGlobals.MainWindow.OnCheckBoxChecked(null,null);

			// loadedBefore is true on every load except the first one at startup with the organise
			// view active. That first load shows the source tree through the layout controller and
			// skips the selection notification and button enabling.
			loadedBefore = loadedBefore || NPUIGlobals.WindowSettings.ActiveView != ENPViewType.OrganizeView;
			if (loadedBefore)
			{
				NPUIGlobals.MainWindow.ShowSourceTree();
			}
			else
				NPUIGlobals.LayoutController.ShowHideSourceTree(true);


			// The zoom slider follows the detail page when one is open, and the page otherwise.
			if (NPUIGlobals.ZoomSliderController != null)
			{
				INPSubView dv = GetActiveSubView();
				if (dv != null)
					NPUIGlobals.ZoomSliderController.Activate(dv as Page);
				else
					NPUIGlobals.ZoomSliderController.Activate(this);
			}
			// A filter event received while hidden is replayed once, and only the last one was
			// kept. Without one, focus returns to the selected tile's container.
			if( FiltersChanged )
			{
				if( lastFilterEvent == "FiltersChanged" ||
				    lastFilterEvent == "FilterAdded")
				{
					FilteringStarted();
				}
				else if( lastFilterEvent == "FiltersCleared" ||
				         lastFilterEvent == "FilterRemoved")
				{
					FilteringEnded();
				}
				else if( lastFilterEvent == "FilterChangedItemType")
				{
					using(new NPOverrideCursor())
					{
						FilterItemTypes(lastFilterEvent);
					}
				}
				FiltersChanged = false;
			}
			else if (_itemsControl.SelectedIndex >= 0)
			{
				DependencyObject container = _itemsControl.ItemContainerGenerator.ContainerFromItem(_itemsControl.SelectedItem);
				if (container!=null &&
					container is UIElement)
				{
					(container as UIElement).Focus();
				}
			}

			NPUIGlobals.VisibleItemController.ForceVisibilityChange();
			if (loadedBefore)
				NPUIGlobals.SelectionChanged();
			
			NPUIGlobals.LayoutController.RestoreSourcesTreeWidth();

			// A pending item to select refreshes the data layer and becomes the only stored
			// selection. Otherwise album, folder or no filter ask the main window to update the
			// filter, and other filters refresh data-layer sources.
			if (NPUIGlobals.MainWindow.ItemToSelect != null)
			{
				NPDataLayerController.Refresh();
				selectedItems.Clear();
				selectedItems.Add(NPUIGlobals.MainWindow.ItemToSelect.GUID);
				NPUIGlobals.SelectionChanged();
			}
			else
			{
				switch(NPDataLayerController.CurrentFilterType)
				{
				case NPDataLayerController.EFilterType.None:
				case NPDataLayerController.EFilterType.Album:
				case NPDataLayerController.EFilterType.Folder:
					NPUIGlobals.MainWindow.UpdateDataLayerFilter();
					break;

				default:
					if(NPUIGlobals.Sources.SelectedItem.UsesDataLayer)
					{
						NPDataLayerController.Refresh();
					}
					break;
				}
			}

			if(loadedBefore)
			{
				NPUIGlobals.MainWindow.EnableButtons();
			}

			if(false == NPDataLayerController.HasPopulatedTreeView)
			{
				NPUIGlobals.LayoutController.ShowLastSourceContents();
			}
			NPUIGlobals.MainWindow.UpdateTagsAndSearch(NPUIGlobals.Sources.SelectedItem);

			// Set only at the end, so the checks above still see a first load.
			loadedBefore = true;

			// Ensure context menu action source is null on organize view page load
			_contextMenuOpenedItem = null;
		}

		/// <summary>
		/// Page onUnLoaded.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Clear the editing etc on subviews
			INPSubView subView = GetActiveSubView();
			// Leaving the page closes an open detail page and returns to the tile list, then saves
			// the width of the sources tree.
			if(null != subView && subView is PageDetailview)
			{
				(subView as PageDetailview).OnCloseCmd(null,null);	
				ShowMainView();
			}
			// Store the size of the sources tree
			NPUIGlobals.LayoutController.SaveSourcesTreeWidth();
		}

		public ScrollViewer Scroller
		{
			// The main scroll viewer is the first ScrollViewer under the list, cached once found.
			// The repeat buttons are made non-focusable. scrollbarInitialised is set only when
			// DecreaseRepeat is found, so the search repeats on later reads until then.
			get
			{
				if(null == _scroller)
				{
					_scroller = FindNextChildElement(typeof(ScrollViewer), _itemsControl) as ScrollViewer;
				}

				if(null != _scroller && false == scrollbarInitialised)
				{
					DependencyObject dp = ApplicationUtilities.FindNextChildElement(typeof(RepeatButton), _itemsControl, "DecreaseRepeat");
					if(null != dp)
					{
						(dp as FrameworkElement).Focusable = false;
						scrollbarInitialised = true;
					}
					dp = ApplicationUtilities.FindNextChildElement(typeof(RepeatButton), _itemsControl, "IncreaseRepeat");
					if(null != dp)
					{
						(dp as FrameworkElement).Focusable = false;
					}
				}
				return _scroller;
			}
		}

		public ScrollViewer SourcesScroller
		{
			get
			{
				// Cached first ScrollViewer under the sources tree.
				if(null == _sourcesscroller)
				{
					_sourcesscroller = FindNextChildElement(typeof(ScrollViewer), 
						NPUIGlobals.MainWindow.SourcesTree) as ScrollViewer;
				}
				return _sourcesscroller;
			}
		}

		/// <summary>
		/// Start scrolling the source tree.
		/// </summary>
		/// <param name="bUp">Up or down?</param>
		public void StartScrolling(bool bUp)
		{
			// Drives drag scrolling of the source tree with a 5 ms timer until EndScrolling stops
			// it. The timer fires on a pool thread, so scrollTimer_Elapsed passes each step to the
			// tree's dispatcher.
			scrollingUp = bUp;
			scrollTimer = new Timer();
			scrollTimer.Interval = 5; // Timer interval
			scrollTimer.Elapsed += new ElapsedEventHandler(scrollTimer_Elapsed);
			scrollTimer.Start();
		}

		/// <summary>
		/// Scroll the sources tree.
		/// </summary>
		private void ScrollTree()
		{
			// Each tick moves 4 units. Example: an offset of 100 becomes 96 when scrolling up and
			// 104 when scrolling down.
			if(scrollingUp)
			{
				SourcesScroller.ScrollToVerticalOffset(SourcesScroller.VerticalOffset-4);
			}
			else
			{
				SourcesScroller.ScrollToVerticalOffset(SourcesScroller.VerticalOffset+4);
			}
		}

		private delegate void ScrollDeleg();

		/// <summary>
		/// Called on timer elapsed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void scrollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			ScrollDeleg scrollDeleg = new ScrollDeleg(ScrollTree);

			// BeginInvoke queues the step without waiting, so the timer thread never blocks on the
			// UI thread.
			NPUIGlobals.MainWindow.SourcesTree.Dispatcher.BeginInvoke(
				DispatcherPriority.Normal, scrollDeleg);
		}

		/// <summary>
		/// End scrolling the sources tree.
		/// </summary>
		public void EndScrolling()
		{
			// Does nothing when no timer is running.
			if(scrollTimer != null)
			{
				scrollTimer.Stop();
				scrollTimer = null;
			}
		}

		/// <summary>
		/// Scrolls so the row holding index is at the top. The tile size comes from the zoom slider
		/// through ZoomValueConverter, tiles per row come from the list width, and the offset is
		/// row times tile height. Example: width 700 and a 160 by 200 tile give 4 per row, so index
		/// 9 is row 2 at offset 400. Index -1 gives row 0, since integer division truncates toward
		/// zero.
		/// </summary>
		private void ScrollToItem(int index)
		{
			// calculate where to scroll to
			ZoomValueConverter converter = new ZoomValueConverter();
			
			Size size = (Size) converter.Convert(NPUIGlobals.MainWindow.ZoomSlider.Value, typeof(Size), "OrganiseCard", null);

			int numPerRow = CalculateChildrenPerRow(_itemsControl.RenderSize, size.Width); 

			// compute new scroll position, so that the first item in
			// the view stays there
			int firstRow = index / numPerRow;
			double vertOffset = firstRow * size.Height;
			Scroller.ScrollToVerticalOffset(vertOffset);
		}

		private int CalculateChildrenPerRow(Size availableSize, double ChildSize) 
		{
			// Figure out how many children fit on each row
			int childrenPerRow;
			// An unbounded width puts every item on one row; otherwise each row holds at least one
			// tile.
			if (availableSize.Width == Double.PositiveInfinity)
				childrenPerRow = _itemsControl.Items.Count;
			else
				childrenPerRow = Math.Max(1, (int) Math.Floor(availableSize.Width / ChildSize));
			return (childrenPerRow);
		}

		/// <summary>
		/// Add new PC Folder
		/// </summary>
		public void AddNewFolder()
		{
			// Lets the user pick a folder, starting at the selected folder. A folder already added
			// only shows a note and selects its tree item, skipping the import; otherwise the new
			// source is selected and the folder imported. Focus returns to the source tree in
			// every case, including cancel.
			WF.FolderBrowserDialog dlg = new WF.FolderBrowserDialog();
			if(Sources.SelectedItem is NPPCFolderSourceItem)
			{
				dlg.SelectedPath = Sources.SelectedItem.Location;
			}
			WF.DialogResult res = dlg.ShowDialog();
			if(res == WF.DialogResult.OK)
			{
				// Sources.PCSource now returns FolderItemSource that has all folders as children.
				NPSourceItem existingFolder = Sources.PCSource.HasSourceFolderAlready(dlg.SelectedPath);

				if (existingFolder != null)
				{
					String msg = NPResourceUtilities.GetUIString("IDS_FOLDER_ALREADY_ADDED");
					NPUIGlobals.MainWindow.ShowInformationNote(msg);										

					SetSelectedTreeItem(existingFolder);
					return;
				}
				else
				{
					NPSourceItem preFolderSelected = Sources.SelectedItem;
					NPSourceItem newItem = Sources.AddNewFolder(dlg.SelectedPath);
					if (newItem != null)
					{
						SetSelectedTreeItem(newItem);
					}
				}
				NPUIGlobals.FileImportController.ImportSingleFolderToDataStore(dlg.SelectedPath);
			}
			NPUIGlobals.MainWindow.SetFocusToSourcesTree();
		}

		public bool AddNewWebfeed(string uri, bool prompt)
		{
			// Returns whether a feed source was created, and selects it when it was.
			NPSourceItem newItem = Sources.AddNewWebFeed(uri, prompt);
			if (newItem != null)
			{
				SetSelectedTreeItem(newItem);
			}

			return (newItem != null);
		}

		/// <summary>
		/// Add new user album.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnAddNewPCAlbum(object sender, RoutedEventArgs e)
		{
			// The album name is trimmed and added only when the dialog was confirmed and something
			// other than whitespace remains.
			NPSourceItemPropertiesDialog dialog = new NPSourceItemPropertiesDialog();
			dialog.SourceName.Text = NPResourceUtilities.GetUIString("IDS_MAIN_NEW_ALBUM_LABEL");
			dialog.Title = NPResourceUtilities.GetUIString("IDS_MAIN_ADD_NEW_ALBUM_LABEL");
			dialog.SetHelpTopic(NPHelpTopicIDs.ID_HELP_ADD_ALBUM);
			if(dialog.NPShowDialog())
			{
				string name = dialog.SourceName.Text;
				if(null != name && name.Length > 0)
				{
					name = name.Trim();
					if (name.Length > 0)
					{
						Sources.AddNewPCAlbum(name);
					}
				}
			}

			NPUIGlobals.MainWindow.SetFocusToSourcesTree();
		}

		/// <summary>
		/// Remove source.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnRemoveAlbum(object sender, ExecutedRoutedEventArgs e)
		{
			// The command parameter carries the source item; anything else is ignored.
			NPSourceItem item = e.Parameter as NPSourceItem;
			if(null != item)
			{
				Sources.RemoveSourceItem(item);
			}
		}

		/// <summary>
		/// Source properties.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnSourceProperties(object sender, ExecutedRoutedEventArgs e)
		{
			// Fills the properties dialog for folders, albums and web feeds. On confirm it applies
			// any rename and watch change, then reselects the item to refresh what it shows.
			NPSourceItem pSourceItem = e.Parameter as NPSourceItem;
			if(null != pSourceItem)
			{
				NPSourceItemPropertiesDialog propDialog = new NPSourceItemPropertiesDialog();
				propDialog.SourceName.Text = pSourceItem.Name;

				if(pSourceItem is NPPCFolderSourceItem)
				{
					string location = pSourceItem.Location;
					propDialog.SetLocation(location);
					propDialog.SetItemCounts((pSourceItem as NPPCFolderSourceItem).GetItemCountString());

					// Check if this folder is watched
					NPWatchFolderType eWatchType = NPUIGlobals.FolderWatchController.GetWatchType(location);
					// The watch check box shows whether the folder has any watch type; a folder
					// whose watch type has the SubFolder bit cannot be changed here.
					propDialog.ShowWatchCheckBox();
					propDialog.IsWatched = (NPWatchFolderType.None != eWatchType);

					// If this is a subfolder do not allow adjusting it
					if(0 != (eWatchType & NPWatchFolderType.SubFolder))
					{
						propDialog.DisableWatchCheckBox();
					}

					// A location made of two backslashes, a host name and one trailing backslash
					// counts as a remote root, because IndexOf from position 2 finds that final
					// backslash. Such folders cannot be renamed. A longer share path falls through
					// to reading the creation date.
					if(null != location)
					{
						// if it's a remote folder don't allow renaming
						if(location.StartsWith("\\\\") && (location.IndexOf("\\", 2) == (location.Length - 1)))
						{
							pSourceItem.CanRename = false;
							propDialog.SourceName.IsEnabled = false;
						}
						else
						{
							DirectoryInfo folderInfo = new DirectoryInfo(pSourceItem.Location);
							if(null != folderInfo)
							{
								string creationTime = null;
								// If the read throws an IOException, the creation date stays null
								// and null is still passed on.
								try
								{
									creationTime = folderInfo.CreationTime.ToLongDateString();
								}
								catch (IOException)
								{
								}
								propDialog.SetCreationDate(creationTime);
							}
						}
					}
				}
				else if(pSourceItem is NPPCAlbumSourceItem)
				{
					propDialog.SetItemCounts((pSourceItem as NPPCAlbumSourceItem).GetItemCountString());
					// Albums and web feeds take their creation date from the stored item, when
					// that property exists.
					if((pSourceItem as NPPCAlbumSourceItem).DatabaseItem.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
					{
						DateTime creationTime = (DateTime)((IMEnumProperty)(pSourceItem as NPPCAlbumSourceItem).DatabaseItem.Properties)["CreationDate", "http://sw.nokia.com/MdE"];
						propDialog.SetCreationDate(creationTime.ToLongDateString());
					}
				}
				else if(pSourceItem is NPWebFeedSourceItem)
				{
					propDialog.SetLocation(pSourceItem.Location);
					propDialog.SetItemCounts((pSourceItem as NPWebFeedSourceItem).Objects.Count.ToString());
					if( (pSourceItem as NPWebFeedSourceItem).DatabaseItem.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
					{
						DateTime creationTime = (DateTime)((IMEnumProperty)(pSourceItem as NPWebFeedSourceItem).DatabaseItem.Properties)["CreationDate", "http://sw.nokia.com/MdE"];
						propDialog.SetCreationDate(creationTime.ToLongDateString());
					}
				}

				// Sources that cannot be renamed get a read-only name field and no cancel button.
				if (!pSourceItem.CanRename)
				{
					propDialog.SourceName.IsEnabled = false;
					propDialog.HideCancel();
				}

				if(propDialog.NPShowDialog())
				{
					// A rename only happens for renamable sources with a non-empty name that
					// differs from the current one.
					if(pSourceItem.CanRename && 
						propDialog.SourceName.Text.Length > 0 &&
						propDialog.SourceName.Text != pSourceItem.Name)
					{
						RenameFolder(pSourceItem, propDialog);
					}
					UpadateWatchFolders(pSourceItem, propDialog);

					// Force a reselection for refreshing the folder properties 
					// or whatever details needed
					SetSelectedTreeItem(pSourceItem);
				}
			}
		}

		/// <summary>
		/// Apply watch folder update.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="dlg"></param>
		private void UpadateWatchFolders(NPSourceItem item, NPSourceItemPropertiesDialog dlg)
		{
			// Acts only on folders whose check box now differs from the current watch state. It
			// adds or removes the watch, then notifies the tree and sources.
			if(item is NPPCFolderSourceItem && dlg.IsWatched != (NPUIGlobals.FolderWatchController.GetWatchType(item.Location) != NPWatchFolderType.None))
			{
				if(dlg.IsWatched)
				{
					NPUIGlobals.FolderWatchController.AddFolder(item.Location);
				}
				else
				{
					NPUIGlobals.FolderWatchController.RemoveFolder(item.Location);
				}

				NPUIGlobals.Sources.PCSource.FolderItemSource.WatchChanged();
				Sources.OnAllItemPropertyChanged("IsWatched");
				NPUIGlobals.Sources.SelectedItem.ParentSource.OnPropertyChanged("SubItems");
			}
		}
		
		/// <summary>
		/// Rename a folder.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="dlg"></param>
		private void RenameFolder(NPSourceItem item, NPSourceItemPropertiesDialog dlg)
		{
			if(item.CanRename && item.Name != dlg.SourceName.Text)
			{
				// A folder watched as its own root is unwatched before the rename and watched
				// again afterwards, using item.Location as read after Rename.
				bool rewatch = false;
				if(item is NPPCFolderSourceItem && NPWatchFolderType.RootFolder == NPUIGlobals.FolderWatchController.GetWatchType(item.Location))
				{
					NPUIGlobals.FolderWatchController.RemoveFolder(item.Location);
					rewatch = true;
				}

				item.Rename(dlg.SourceName.Text);

				if(rewatch)
				{
					NPUIGlobals.FolderWatchController.AddFolder(item.Location);
					NPUIGlobals.Sources.PCSource.FolderItemSource.WatchChanged();
					Sources.OnAllItemPropertyChanged("IsWatched");
					Sources.OnAllItemPropertyChanged("SubItems");
				}
			}
		}

		private void OnSyncButtonClicked(object sender, RoutedEventArgs e)
		{
			// The button's Tag must be a synchronisation source. The click is marked handled so it
			// does not reach handlers further up the tree.
			INPSynchronizationSourceItem item = (sender as Button).Tag as INPSynchronizationSourceItem;
			if(null != item)
			{
				item.Synchronize();
			}
			e.Handled = true;
		}

		private void OnSetTree(object sender, RoutedEventArgs e)
		{
			Sources.ViewModeFlat = false;
		}
		
		private void OnSetFlat(object sender, RoutedEventArgs e)
		{
			Sources.ViewModeFlat = true;
		}

		/// <summary>
		/// Depth-first search. At the first level that contains a child of exactly typeToFind, that
		/// level's child at position index is returned, whatever its type, if such a position
		/// exists.
		/// </summary>
		private DependencyObject GetChildElementAtIndex(Type typeToFind, DependencyObject parent, int index)
		{
			for (int i=0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child.GetType() == typeToFind)
				{
					if (VisualTreeHelper.GetChildrenCount(parent) > index)
					{
						return VisualTreeHelper.GetChild(parent, index);					
					}
				}
				else
				{
					child = GetChildElementAtIndex(typeToFind, child, index);

					if (child != null)
					{
						return child;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Pre-order, depth-first search for the first descendant whose runtime type is exactly
		/// typeToFind; subclasses do not match.
		/// </summary>
		private DependencyObject FindNextChildElement(Type typeToFind, DependencyObject parent) 
		{
			for (int i=0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child.GetType() == typeToFind)
				{
					return child;
				}
				child = FindNextChildElement(typeToFind, child);
				if (child != null)
				{
					return child; 
				}
			}
			return null;
		}

		/// <summary>
		/// Collects each descendant of exactly typeToFind without looking inside matches. It always
		/// returns true, even when nothing was found.
		/// </summary>
		private bool FindChildItems(Type typeToFind, DependencyObject parent, ref List<DependencyObject> children)
		{
			if (VisualTreeHelper.GetChildrenCount(parent) > 0)
				for (int i=0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(parent, i);
					if (child.GetType() == typeToFind)
					{
						children.Add(child);
					}
					else
					{
						this.FindChildItems(typeToFind, child, ref children);
					}
				}
			return true;
		}

		/// <summary>
		/// Works like the two-argument search, but a match must also have a ToString() result equal
		/// to NameToFind.
		/// </summary>
		private DependencyObject FindNextChildElement(Type typeToFind, DependencyObject parent, string NameToFind) 
		{
			for (int i=0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child.GetType() == typeToFind && child.ToString() == NameToFind)
				{
					return child;
				}
				child = FindNextChildElement(typeToFind, child, NameToFind);
				if (child != null)
				{
					return child; 
				}
			}
			return null;
		}

		ObservableCollection<NPSourceItem> INPView.SourceItems
		{
			get
			{
				return NPUIGlobals.Sources.Items;
			}
		}

		#region helper classes
		/// <summary>
		/// Helper class for sorting.
		/// </summary>
		private class NPSortHelper
		{
			/// <summary>
			/// Three-way comparison returning -1, 0 or 1.
			/// </summary>
			public static int SortCompare(DateTime lhs, DateTime rhs)
			{
				if(lhs == rhs)
				{
					return 0;
				}

				if(lhs < rhs)
				{
					return -1;
				}

				return 1;
			}

			/// <summary>
			/// Null sorts before any string, and two nulls are equal. Otherwise both strings are
			/// compared after ToLower, so case is ignored.
			/// </summary>
			public static int SortCompare(string lhs, string rhs)
			{
				// Check object null cases
				if(null == lhs && null == rhs)
				{
					return 0;
				}
				if(null == lhs)
				{
					return -1;
				}

				if(null == rhs)
				{
					return 1;
				}

				return lhs.ToLower().CompareTo(rhs.ToLower());
			}
		}

		/// <summary>
		/// Internal data storage for NPObjects.
		/// Since implementing sorting / doing other operations
		/// on MItems will be more complex (needs different COM interfaces),
		/// we'll need this to store more information about the
		/// NPObjects received from Lifeblog.
		/// </summary>

		private class NPObjectViewData
		{
			/// <summary>
			/// COM object.
			/// </summary>
			public MItem m_Item;

			/// <summary>
			/// .NET wrapper for COM object.
			/// </summary>
			public NPObject m_NPObject;

			/// <summary>
			/// Keeps the raw item and its wrapper side by side so sorting can use wrapper
			/// properties; the source argument is not stored.
			/// </summary>
			public NPObjectViewData(MItem item,NPSourceItem si)
			{
				m_Item = item;
				m_NPObject = new NPObject( item );
			}

			/// <summary>
			/// Destructor.
			/// </summary>
			~NPObjectViewData()
			{
				m_Item = null;
				m_NPObject = null;
			}
			
			/// <summary>
			/// Title order with GUID as the tie-break. Example: two items with the same title are
			/// ordered by their GUIDs.
			/// </summary>
			public static int SortCompareDescription(NPObjectViewData lhs, NPObjectViewData rhs)
			{
				int nRet = NPSortHelper.SortCompare(lhs.m_NPObject.Title, rhs.m_NPObject.Title);

				// Secondary sort order by GUID
				if(0 == nRet)
				{
					nRet = NPSortHelper.SortCompare(lhs.m_NPObject.GUID, rhs.m_NPObject.GUID);
				}

				return nRet;
			}
			
			/// <summary>
			/// Import date first, GUID on ties.
			/// </summary>
			public static int SortCompareImportDate(NPObjectViewData lhs, NPObjectViewData rhs)
			{
				int nRet = NPSortHelper.SortCompare(lhs.m_NPObject.ImportDate, rhs.m_NPObject.ImportDate);

				// Secondary sort order by GUID
				if(0 == nRet)
				{
					nRet = NPSortHelper.SortCompare(lhs.m_NPObject.GUID, rhs.m_NPObject.GUID);
				}

				return nRet;
			}
			
			/// <summary>
			/// Creation date first, GUID on ties.
			/// </summary>
			public static int SortCompareLastModifiedDate(NPObjectViewData lhs, NPObjectViewData rhs)
			{
				int nRet = NPSortHelper.SortCompare(lhs.m_NPObject.CreationDate, rhs.m_NPObject.CreationDate);

				// Secondary sort order by GUID
				if(0 == nRet)
				{
					nRet = NPSortHelper.SortCompare(lhs.m_NPObject.GUID, rhs.m_NPObject.GUID);
				}

				return nRet;
			}
		}
		#endregion
		#endregion View-specific implementation
		#endregion Event handlers

		/// <summary>
		/// Items whose unselection SelectionChanged put off while the left button was down. The
		/// next SelectionChanged call clears their IsSelected flags and resets this to null.
		/// </summary>
		System.Collections.IList tobeRemoved;

		/// <summary>
		/// MouseDown event handler for detecting right click selection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void OnMouseRightButtonDown( object sender, RoutedEventArgs args )
		{
			// Exit safety check
			if ( false == ( args.OriginalSource is DependencyObject ) )
				return;

			// Abort rightclick selection if item already selected
			ListViewItem itemT = ApplicationUtilities.FindParentElement( typeof( ListViewItem ), args.OriginalSource as DependencyObject ) as ListViewItem;
			// A right-click on a tile that is already selected is marked handled, so later
			// handlers of the routed event skip it and a multiple selection survives for the
			// context menu.
			if( itemT != null && itemT.IsSelected )
				args.Handled = true;

		}
		
		// Handle mouse left button down
		void OnMouseLeftButtonDown( object sender, RoutedEventArgs args )
		{
			// The press position is stored before any check, so SelectionChanged can measure drag
			// distance from it.
			_mouseDownPoint = Mouse.GetPosition( _itemsControl );

			// Exit safety check
			if ( !( args.OriginalSource is DependencyObject ) || ! ( args.OriginalSource is Visual ) )
			{
				return;
			}

			// Exit if this is a scroll bar click
			ScrollBar scroll = ApplicationUtilities.FindParentElement( typeof( ScrollBar ), args.OriginalSource as DependencyObject ) as ScrollBar;
			// Presses on a scroll bar leave the selection alone.
			if ( scroll != null )
			{
				return;
			}

			// Check if is an item area selection or item area selection, in which case unselect existing
			ListViewItem item = ApplicationUtilities.FindParentElement( typeof( ListViewItem ), args.OriginalSource as DependencyObject ) as ListViewItem;
			// A press on the list background, outside any tile, clears the selection and gives the
			// list keyboard focus.
			if ( item == null )
			{		
				_itemsControl.UnselectAll();
				_itemsControl.Focusable = true;
				_itemsControl.Focus();
			}

			else  // item is not null
			{
				bool checkWasSelected = item.IsSelected;
			}
		}

		/// <summary>
		/// Sets focus on keydown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void OnKeyDown( object sender, KeyEventArgs args )
		{
			// Arrow keys keep the newly selected tile's row at the top through ScrollToItem.
			if( args.Key == Key.Down || args.Key == Key.Up || args.Key == Key.Left || args.Key == Key.Right)
			{
				ScrollToItem(_itemsControl.SelectedIndex);
			}
		}

		/// <summary>
		/// Handle edit label.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnLVIKeyDown(object sender, KeyEventArgs e)
		{
			// F2 opens the label editor. Home and End select the first or last tile and scroll to
			// that end.
			switch(e.Key)
			{
				case Key.F2:
				ShowEditLabel();
				break;

				case Key.Home:
					(sender as ListView).SelectedIndex = 0;
					Scroller.ScrollToHome();
					break;

				case Key.End:
					if((sender as ListView).Items != null &&
					   0 < (sender as ListView).Items.Count)
					{
						(sender as ListView).SelectedIndex = (sender as ListView).Items.Count - 1;
					}
					Scroller.ScrollToEnd();
					break;
			}
		}

		void OnGotFocus(object sender, RoutedEventArgs e)
		{
		}

		void OnLVIMouseUp(object sender, RoutedEventArgs e)
		{
			// If a removal was put off during a press and the mouse is released over a selected
			// tile, SelectionChanged runs with empty added and removed lists to apply it.
			if(null != tobeRemoved)
			{
				if(sender is ListViewItem && (sender as ListViewItem).IsSelected)
				{
					SelectionChanged(_itemsControl, new SelectionChangedEventArgs(Selector.SelectionChangedEvent,
						new List<NPObjectContainer>(), new List<NPObjectContainer>()));
				}
			}
		}

		#region events

		/// <summary>
		/// Handle selection changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void SelectionChanged( object sender, SelectionChangedEventArgs args )
		{
		// check if previous selection is going to be removed
		if(Mouse.LeftButton == MouseButtonState.Pressed)
		{
			// While the left button is down over the list, some changes are put off: the removed
			// items are kept and the method returns. This applies to a change that only drops
			// every other selected tile, or one made after the pointer moved past the system drag
			// distance. Example: with three tiles selected, pressing one of them removes two,
			// which equals three minus one, so the selection survives for a drag.
			Point mouse = Mouse.GetPosition( _itemsControl );
			if(_itemsControl.InputHitTest(mouse) != null)
			{
				bool minX = (System.Math.Abs( mouse.X - _mouseDownPoint.X ) > SystemParameters.MinimumHorizontalDragDistance);
				bool minY = (System.Math.Abs( mouse.Y - _mouseDownPoint.Y ) > SystemParameters.MinimumVerticalDragDistance);
				if((0 == args.AddedItems.Count && selectedItems.Count - 1 == args.RemovedItems.Count) ||
					(minX || minY))
				{ 
					tobeRemoved = args.RemovedItems;
					return;
				}
			}
		}
		
		// A removal that was put off is applied on the next call.
		if(null != tobeRemoved)
		{
			foreach(NPObjectContainer container in tobeRemoved)
			{
				container.IsSelected = false;
			}
			tobeRemoved = null;
		}

				System.Collections.IList selCollection = (sender as ListView).SelectedItems;

		// Unselect removed items
		foreach(NPObjectContainer removed in args.RemovedItems)
		{
			removed.IsSelected = false;
		}

				// The GUID list is rebuilt from the list's selected items, skipping empty
				// containers, and stored as a new list, so lists returned earlier by
				// GetSelectedItems no longer change.
				List<string> guids = new List<string>();
				if(null != selCollection)
				{
					foreach(NPObjectContainer container in selCollection)
					{
						if(false == container.IsEmpty)
            			{
							guids.Add(container.Object.GUID);
							container.IsSelected = true;
						}
					}
				}

		selectedItems = guids;
				NPUIGlobals.SelectionChanged();
		// The context menu follows the selection. It is the background menu when nothing is
		// selected, the web feed menu for feed sources, the MC menu when the data store is remote,
		// and the object menu otherwise.
		if(0 == selectedItems.Count)
		{
					SetContextMenu(bkMenu, "OrganiseBackgroundMenu");
		}
		else
		{
			NPSourceItem sel = NPUIGlobals.MainWindow.SourcesTree.SelectedItem as NPSourceItem;
					if(sel is NPWebFeedSourceItem)
					{
						SetContextMenu(webfeedMenu, "WebFeedContextMenu");
					}
					else
					{
						if(NPUIGlobals.CurrentView.GetDS() is Nokia.MPlatform.MRemoteDataStore.IMRemoteDataStore)
						{
							SetContextMenu(mcObjMenu, "OrganiseViewMCContextMenu");
						}
						else
						{
							SetContextMenu(objMenu, "OrganiseViewContextMenu");
						}
					}
				}
		}

		/// <summary>
		/// MouseDown on background handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void MouseButtonDown(object sender, MouseButtonEventArgs args)
		{
			// Only presses whose source is the list itself, not a tile, clear the selection.
			if(args.Source is ListView)
			{
				(args.Source as ListView).UnselectAll();
			}
		}

		/// <summary>
		/// Mouse button double click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void MouseDoubleClick(object sender, MouseButtonEventArgs args)
		{
			// A double-click opens the detail view only when something is selected and the click
			// landed inside a tile.
			ListView view = sender as ListView;
			if(null != view && null != view.SelectedItem)
			{
				ListViewItem item = ApplicationUtilities.FindParentElement(typeof(ListViewItem), args.OriginalSource as DependencyObject) as ListViewItem;
				if(null != item)
				{
					NPUIGlobals.CurrentView.OpenSubView(ENPViewType.DetailedView);
				}
			}
		}

		/// <summary>
		/// Context menu opening: remember the item and configure the menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ContextMenuOpeningHandler(object sender, ContextMenuEventArgs e)
		{
			// Remembers the tile under the pointer, which GetSelectedIndex uses to start the
			// detail view there. The menu is configured with that tile's GUID, or with an empty
			// GUID string when the menu opened on the background.
			_contextMenuOpenedItem = ApplicationUtilities.FindParentFrameworkElement(e.OriginalSource as FrameworkElement, typeof(ListViewItem)) as ListViewItem;
			NPMenuController menuController = new NPMenuController();
			FrameworkElement element = sender as FrameworkElement;
			string guid = "";
			if(null != _contextMenuOpenedItem)
			{
				NPObjectContainer container = _contextMenuOpenedItem.Content as NPObjectContainer;
				if(null != container)
				{
					NPObject obj = container.Object;
					if(null != obj)
					{
						guid = obj.GUID;
					}
				}
			}
			if(null != element)
			{
				menuController.ConfigurePopupMenu(element.ContextMenu, null, guid);
			}
		}

		/// <summary>
		/// Context menu closing.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ContextMenuClosingHandler(object sender, ContextMenuEventArgs e)
		{
			// Cleared so GetSelectedIndex falls back to the first selected tile.
			_contextMenuOpenedItem = null;
		}

		/// <summary>
		/// Invalidate the visible items and reload the thumbnails.
		/// </summary>
		public void InvalidateVisibleItems()
		{
			// Resets the visible range. Data-layer sources only reset thumbnails, since their
			// containers come from the data layer. Other sources rebind their objects and request
			// thumbnails, except web feeds.
			NPUIGlobals.VisibleItemController.SetVisibleItemIndex(-1, -1);
			if(Sources.SelectedItem.UsesDataLayer)
			{
				NPThumbnailController.Reset();
				return;
			}
			_itemsControl.ItemsSource = Sources.SelectedItem.Objects;
			if(!(Sources.SelectedItem is NPWebFeedSourceItem) && !(Sources.SelectedItem is NPWebFeedItemSource))
			{
				NPUIGlobals.MainWindow.GetThumbnails();
			}
		}

		/// <summary>
		/// List item loaded.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnItemLoaded(object sender, RoutedEventArgs e)
		{
			// Links each realised ListViewItem to its container; the flip, edit and unload code
			// reach the element through the container's UIElement.
			ListViewItem item = sender as ListViewItem;
			if(null == item)
			{
				return;
			}
			(item.Content as NPObjectContainer).UIElement = item;
			object thumbnail = (item.Content as NPObjectContainer).Object.Thumbnail;
		}

		/// <summary>
		/// List item unloaded.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnItemUnLoaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Mouse down on item title: start the edit timer.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseClickItemTitleDown(object sender, RoutedEventArgs e)
		{
			// A press on a title starts a 400 ms one-shot timer, which OnMouseClickItemTitleUp
			// uses to tell a quick click from a slow one.
			_edittimer.Stop();
			_edittimer.Interval = 400;
			_edittimer.AutoReset = false;
			_edittimer.Start();
		}

		/// <summary>
		/// Mouse up on item title: show the label editor on a slow click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMouseClickItemTitleUp(object sender, RoutedEventArgs e)
		{
			// A release while the timer is still enabled, within 400 ms, only stops it. Once the
			// timer has fired, AutoReset being false has set Enabled back to false, and the label
			// editor opens. Example: a 150 ms click opens nothing, while a 600 ms press opens the
			// editor.
			if(null == _edittimer)
			{
				return;
			}
			if(_edittimer.Enabled)
			{
				_edittimer.Stop();
				return;
			}
			ShowEditLabel();
		}

		#endregion events

		#region EditLabel
		/// <summary>
		/// Shows the label editor.
		/// </summary>
		private void ShowEditLabel()
		{
			// Works only on the tile list with a selection. The editor is skipped when the tile's
			// name_border lies above or below the page on screen.
			if(null == _itemsControl.SelectedItem || null != GetActiveSubView())
			{
				return;
			}

			ListViewItem container = (_itemsControl.SelectedItem as NPObjectContainer).UIElement as ListViewItem;

			if(null != container)
			{
				Border border = ApplicationUtilities.FindNextChildElement(typeof(Border), 
					container, "name_border") as Border;
				if(null != border)
				{
					Point borderpoint = border.PointToScreen(new Point(0, 0));
					Point pagepoint = this.PointToScreen(new Point(0, ActualHeight));

					if(borderpoint.Y > pagepoint.Y || 
						borderpoint.Y < this.PointToScreen(new Point(0, 0)).Y)
					{
						return;
					}

					// The dialog sits over the name border: two units wider, twice its height, one
					// unit to the left, and prefilled with the title. The container travels in Tag
					// to dlg_Closed.
					NPEditLabelDialog dlg = new NPEditLabelDialog();

					dlg.Width = border.ActualWidth + 2;
					dlg.Height = border.ActualHeight * 2;
					dlg.Top = borderpoint.Y;
					dlg.Left = borderpoint.X - 1;

					dlg.Text = (_itemsControl.SelectedItem as NPObjectContainer).Object.Title;
					dlg.Closed += new EventHandler(dlg_Closed);
					dlg.Tag = container.DataContext;

					dlg.Show();
				}
			}
		}

		private void dlg_Closed(object sender, EventArgs e)
		{
			// Writes the title back only when it changed, updating the item in the selected
			// source's data store.
			NPEditLabelDialog dlg = sender as NPEditLabelDialog;
			if(null == dlg)
			{
				return;
			}

			if((dlg.Tag as NPObjectContainer).Object.Title != dlg.Text)
			{
				(dlg.Tag as NPObjectContainer).Object.Title = dlg.Text;
				NPUIGlobals.ContentController.UpdateItem((dlg.Tag as NPObjectContainer).Object.Item, GetDS());
			}
		}

		/// <summary>
		/// Animate the transform back to normal size.
		/// </summary>
		/// <param name="trans"></param>
		private void GrowSize(Transform trans)
		{
			// Animates both scale axes back to 1 over 70 ms.
			trans.BeginAnimation(ScaleTransform.ScaleXProperty,
				new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(70))));
			trans.BeginAnimation(ScaleTransform.ScaleYProperty,
				new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(70))));
		}

		#endregion EditLabel
	
		#region Local methods

		/// <summary>
		/// Create a new detail view.
		/// </summary>
		private void ReCreateDetailView()
		{
			// The old detail page is cleared and detached from the frame, then a new one with this
			// page as its parent is placed there.
			if(null != DetailView)
			{
				DetailView.Clear();
			}

			DetailViewFrame.Content = null;
			DetailView = null;
			DetailView = new PageDetailview();
			DetailView.ParentView = this;
			DetailViewFrame.Content = DetailView;
		}

		/// <summary>
		/// Get selected items from provided Collection Item
		///
		/// Returns null if not anything is selected
		/// </summary>
		/// <param name="sel"></param>
		/// <returns></returns>
		private List<string> GetSelectedItemGUIDs(ObservableCollection<NPObjectContainer> sel)
		{
			// Returns the GUID of each container given, selected or not; an empty collection gives
			// null rather than an empty list.
			List<string> objIDs = null;
			if(0 < sel.Count)
			{
				objIDs = new List<string>();
				for(int i = 0; i < sel.Count; i ++)
				{
					NPObjectContainer obj = sel[i] ;
					objIDs.Add(obj.Object.GUID);
				}
			}
			return objIDs;
		}

		private ObservableCollection<NPObjectContainer> GetSelectedNPObjects(ObservableCollection<NPObjectContainer> sel)
		{
			// A new collection of the containers flagged IsSelected, in order; it is empty when
			// none are.
			ObservableCollection<NPObjectContainer> selectedObjs = new ObservableCollection<NPObjectContainer>();
			if(0 < sel.Count)
			{
				for(int i = 0; i < sel.Count; i ++)
				{
					if(sel[i].IsSelected)
					{
						selectedObjs.Add(sel[i]);
					}
				}
			}
			return selectedObjs;
		}

		#endregion Local methods
	}
}
