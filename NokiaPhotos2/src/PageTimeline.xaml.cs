/*
 * Runs the timeline view: a WPF page that hosts an ActiveX timeline control (AxTL inside the wfhTL
 * host) and hands most of the work to the shared timeline controller held in _tlc. Data-layer
 * events for new, updated and deleted items, and info events, are first checked against the active
 * view and then passed through NPDataLayerController.HandleEvent with the current request GUID.
 * They then go on to the controller, while a lazily fetched item count is kept in step. Selection,
 * playback and delete requests from the main window go either to the timeline or, when a detail
 * sub-view is open, to that PageDetailview. OnLoaded runs Init once before the control renders,
 * and OnIdle then keeps re-queuing itself on the dispatcher to drive rendering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;
using AxLBTimelineUILib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.DataStoreLib;
using System.Globalization;
using System.Runtime.ExceptionServices;
using Nokia.Photos;
using Nokia.NokiaPhotos.Utilities;
using Nokia.NokiaPhotos.Utilities.Detailview;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Interaction logic for PageTimeline.xaml
    /// </summary>
    public partial class PageTimeline : System.Windows.Controls.Page, INPView, INPPlay
    {
        /// <summary>
        /// Upper end of the zoom slider range. It is also the divisor that turns a slider value
        /// into a thumb width fraction, and the bound used when the stored zoom level is checked in
        /// Init.
        /// </summary>
        private const double MAX_ZOOM_SLIDER_VALUE = 100;

        public delegate void NoParamDelegate();
        /// <summary>
        /// The view type is fixed, so ViewType always reports the timeline.
        /// </summary>
        private const ENPViewType m_eViewType = ENPViewType.TimelineView;

        /// <summary>
        /// Set in the constructor and again in Init, both times from
        /// NPUIGlobals.TimelineController, so every method here works on the one shared controller.
        /// </summary>
        private Nokia.NokiaPhotos.Controllers.NPTimelineController _tlc = null;
        private PageDetailview _detailview; // instance of a detaliview

        public bool InitDone
        {
            get
            {
                return _initDone;
            }
        }
        private bool _initDone = false;
        /// <summary>
        /// Lowercased GUID of the item to select after a delete. RemoveItems sets it and
        /// UpdateViewAfterDelete reads it; the empty string means no such item was found.
        /// </summary>
        private string toBeSelected = "";
        /// <summary>
        /// None while the timeline itself is shown, DetailedView while a PageDetailview covers it.
        /// Selection, playback and sub-view lookup all branch on this value.
        /// </summary>
        private ENPViewType currentSubView = ENPViewType.None;
        private Nokia.NokiaPhotos.Data.NPSourceItem m_PrevSelectedItem = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public PageTimeline()
        {
            // Each instance subscribes to the global data layer, and each handler below drops
            // events unless the timeline is the current view type.
            NPUIGlobals.DataLayer.OnNewItems += new NPItemsHandler(DataLayer_OnNewItems);
            NPUIGlobals.DataLayer.OnUpdatedItems += new NPItemsHandler(DataLayer_OnUpdatedItems);
            NPUIGlobals.DataLayer.OnDeletedItems += new NPItemsHandler(DataLayer_OnDeletedItems);
            NPUIGlobals.DataLayer.OnInfo += new NPInfoHandler(DataLayer_OnInfo);
            NPUIGlobals.PageTimeline = this;
            // The page registers itself globally at once, but becomes the current view here only
            // if the saved settings say the timeline is active; otherwise OnLoaded does it later.
            if (ENPViewType.TimelineView == NPUIGlobals.WindowSettings.ActiveView)
            {
                NPUIGlobals.CurrentView = this;
            }
            _tlc = NPUIGlobals.TimelineController;
            _tlc.DataLayer = NPUIGlobals.DataLayer;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PageTimeline()
        {
            NPUIGlobals.DataLayer.OnNewItems -= new NPItemsHandler(DataLayer_OnNewItems);
            NPUIGlobals.DataLayer.OnUpdatedItems -= new NPItemsHandler(DataLayer_OnUpdatedItems);
            NPUIGlobals.DataLayer.OnDeletedItems -= new NPItemsHandler(DataLayer_OnDeletedItems);
        }

        /// <summary>
        /// GUID of the latest item request made through the controller. HandleEvent compares
        /// incoming event GUIDs against it to decide whether an event belongs to that request.
        /// </summary>
        private Guid m_GetItemsGuid = Guid.Empty;
        /// <summary>
        /// Cached total item count. Null means it has not been fetched, or that GetDataLayerItems
        /// has reset it after starting a new request.
        /// </summary>
        private int? m_nItemCount = null;
        int INPView.ItemCount
        {
            get
            {
                // Fetched synchronously only on first read after a reset. The new- and
                // deleted-item handlers adjust it in between, so no fresh query is needed after
                // each event.
                if (!m_nItemCount.HasValue)
                {
                    m_nItemCount = NPUIGlobals.DataLayer.GetItemsCountSync();
                }
                return m_nItemCount.Value;
            }
        }
        void INPView.ClearItems()
        {
        }


        /// <summary>
        /// Starts a new item request and keeps its GUID so later events can be matched to it. The
        /// previous GUID is handed in, and the cached count is dropped so the next read queries the
        /// data layer again.
        /// </summary>
        void INPView.GetDataLayerItems()
        {
            // Set only for the duration of OnUnloaded, so no request is started while the page is
            // being torn down.
            if (m_bUnloading)
            {
                return;
            }

            m_GetItemsGuid = _tlc.GetDataLayerItems(m_GetItemsGuid);
            m_nItemCount = null;
            NPUIGlobals.MainWindow.ShowSelectionStatus();
        }

        /// <summary>
        /// Deliberately empty: removal is applied when the data layer raises its deleted-items
        /// event.
        /// </summary>
        void INPView.RemoveItems(IMEnum items)
        {
            //TimelineView has to wait for datalayer event before updating!
        }

        void INPView.AddItems(IMEnum items)
        {
            // Passes the current request GUID, so the count update in the handler (which counts
            // only items with no GUID or another GUID) leaves m_nItemCount unchanged.
            DataLayer_OnNewItems(null, new Nokia.Photos.NPNewItemEventArgs(items, m_GetItemsGuid));
        }

        void DataLayer_OnNewItems(Nokia.Photos.NPDataLayer dataLayer, Nokia.Photos.NPNewItemEventArgs args)
        {
            try
            {
                if (ENPViewType.TimelineView != NPUIGlobals.CurrentViewType)
                {
                    // it's not for me...
                    return;
                }

                // HandleEvent decides whether this event belongs to the current request; events it
                // rejects are ignored.
                if (false == Nokia.NokiaPhotos.Controllers.NPDataLayerController.HandleEvent(args, m_GetItemsGuid))
                {
                    return;
                }

                // Handle empty search results
                if (args.m_Items.Count == 0 && NPUIGlobals.DataLayer.Keywords != null)
                {
                    // An empty result while search keywords are set is treated as a failed search.
                    // The user sees a note that includes the keywords, and the items are not
                    // forwarded.
                    NPUIGlobals.MainWindow.ShowInformationNote(string.Format(Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_NO_SEARCH_RESULTS"), NPUIGlobals.DataLayer.Keywords));

                    // Reselect previous selection.
                    NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                        new NoParamDelegate(() =>
                        {
                            try
                            {
                                // Runs later at DataBind priority, so the source item is
                                // reselected only after the current event handling has finished.
                                NPUIGlobals.Sources.SelectedItem.SelectSourceItem(true);
                            }
                            catch (Exception e)
                            {
                                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                            }
                        }));
                    return;
                }

                // Update item count statistics
                if (args.m_Items != null)
                {
                    // Items tagged with the current request GUID are not counted here. If the
                    // count has not been fetched yet, adding to a null int? leaves it null, so the
                    // next read queries the data layer.
                    if (!args.m_Guid.HasValue
                        || m_GetItemsGuid != args.m_Guid)
                    {
                        // For example, a cached count of 40 and an event with 3 new items from
                        // another request give 43.
                        m_nItemCount += args.m_Items.Count;
                    }
                }

                _tlc.OnDataLayerNewItems(args.m_Items);
            }
            catch (Exception e)
            {
                // Errors are logged only, so a failing event never reaches the data layer that
                // raised it.
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        /// <summary>
        /// Same view-type and request filtering as the item events, but the GUID is passed directly
        /// rather than inside event args.
        /// </summary>
        void DataLayer_OnInfo(Guid guidGetItems, ENPDataLayerInfo eInfo)
        {
            try
            {
                if (ENPViewType.TimelineView != NPUIGlobals.CurrentViewType)
                {
                    // it's not for me...
                    return;
                }

                if (false == Nokia.NokiaPhotos.Controllers.NPDataLayerController.HandleEvent(guidGetItems, m_GetItemsGuid))
                {
                    return;
                }

                _tlc.OnDataLayerInfo(eInfo);
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        /// <summary>
        /// Updates need no count change; after filtering they go straight to the controller.
        /// </summary>
        void DataLayer_OnUpdatedItems(Nokia.Photos.NPDataLayer dataLayer, Nokia.Photos.NPNewItemEventArgs args)
        {
            try
            {
                if (ENPViewType.TimelineView != NPUIGlobals.CurrentViewType)
                {
                    // it's not for me...
                    return;
                }

                if (false == Nokia.NokiaPhotos.Controllers.NPDataLayerController.HandleEvent(args, m_GetItemsGuid))
                {
                    return;
                }

                _tlc.OnDataLayerUpdatedItems(args.m_Items);
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        void DataLayer_OnDeletedItems(Nokia.Photos.NPDataLayer dataLayer, Nokia.Photos.NPNewItemEventArgs args)
        {
            try
            {
                if (ENPViewType.TimelineView != NPUIGlobals.CurrentViewType)
                {
                    // it's not for me...
                    return;
                }

                if (false == Nokia.NokiaPhotos.Controllers.NPDataLayerController.HandleEvent(args, m_GetItemsGuid))
                {
                    return;
                }

                // Update item count statistics
                if (args.m_Items != null && m_nItemCount != null)
                {
                    m_nItemCount -= args.m_Items.Count;
                }

                _tlc.OnDataLayerDeletedItems(args.m_Items);
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        /// <summary>
        /// Zoom slider event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ZoomSliderHandler(object sender, ZoomSliderEventArgs e)
        {
            // Slider changes are ignored while the timeline host is hidden, for example while the
            // detail view is open.
            if (wfhTL.IsVisible)
            {
                NPUIGlobals.WindowSettings.TimelineZoomLevel = (int)e.Current;
                // Converts the 0–100 slider value into a fraction of MAX_ZOOM_SLIDER_VALUE; a
                // value of 35 gives a thumb width of 0.35.
                _tlc.SetThumbWidth(e.Current / MAX_ZOOM_SLIDER_VALUE);
            }
        }

        /// <summary>
        /// Returns pointer to the sub-view if it's active otherwise null;
        /// </summary>
        /// <returns></returns>
        public INPSubView GetActiveSubView()
        {
            // Any sub-view type other than None returns the detail page, which may itself be null.
            if (CurrentSubView != ENPViewType.None)
            {
                return _detailview;
            }
            return null;
        }

        public PageDetailview DetailView
        {
            get { return _detailview; }
            set { _detailview = value; }
        }

        /// <summary>
        /// This is needed to find out which widgets needs to be displayed on the main window.
        /// </summary>
        public ENPViewType CurrentSubView
        {
            get { return currentSubView; }
        }

        /// <summary>
        /// addNewItem
        /// </summary>
        /// <param name="ItemType"></param>
        public void AddNewItem(string ItemType)
        {
            // Only "TextNote" is supported; any other type throws ArgumentOutOfRangeException.
            switch (ItemType)
            {
                case "TextNote":
                    AddNewTextNote();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Not implemented for ItemType: {0}", ItemType));
            }
        }

        /// <summary>
        /// ClearSelection
        /// </summary>
        public void ClearSelection()
        {
            // An empty GUID list clears the selection in the timeline control.
            _tlc.SetCurrentSelection(new List<string>());
        }

        /// <summary>
        /// GetMenuOnItemIndex
        /// </summary>
        /// <returns></returns>
        private int GetMenuOnItemIndex()
        {
            // Returns the position of the right-clicked item (MenuOnObjectGuid) within the current
            // selection, or 0 when it is not in the selection. GetDetailViewObjectProvider uses it
            // as the starting index.
            List<string> li = _tlc.GetSelectedItems();
            for (int i = 0; i < li.Count; i++)
            {
                if (li[i] == _tlc.MenuOnObjectGuid)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// GetSelectedItems
        /// </summary>
        /// <param name="justOne"></param>
        /// <returns></returns>
        public List<string> GetSelectedItems(bool justOne)
        {
            // With justOne set and a right-clicked item outside the selection, only that item is
            // returned; otherwise the full timeline selection is returned. In the detail view the
            // detail page answers, and any other case yields an empty list.
            List<string> selectedGuids = null;
            switch (currentSubView)
            {
                case ENPViewType.None:
                    selectedGuids = _tlc.GetSelectedItems();
                    // The list returned here holds only the menu item when it lies outside the
                    // selection.
                    if (justOne && _tlc.MenuOnObjectGuid != "" && !selectedGuids.Contains(_tlc.MenuOnObjectGuid))
                    {
                        List<string> GUIDList = new List<String>();
                        GUIDList.Add(_tlc.MenuOnObjectGuid);
                        return GUIDList;
                    }
                    return selectedGuids;
                case ENPViewType.DetailedView:
                    {
                        if (DetailView != null)
                        {
                            return DetailView.GetSelectedItems();
                        }
                    }
                    break;
            }

            return new List<string>();
        }

        /// <summary>
        /// SelectAll
        /// </summary>
        public void SelectAll()
        {
            // Sort order follows the global view order: import date when the view is ordered by
            // import date, ascending otherwise.
            ENPSortTypes sortOrder = ENPSortTypes.CompareAscending;
            if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
                sortOrder = ENPSortTypes.CompareImportDate;
            else
                sortOrder = ENPSortTypes.CompareAscending;

            // Selects every item in the data layer, fetched synchronously by GUID in that order.
            SetSelectedItems(NPUIGlobals.DataLayer.GetItemGuidsSync(sortOrder));
        }

        public int ItemsInView()
        {
            return NPUIGlobals.DataLayer.GetItemsCountSync();
        }

        public void SetSelectedItems(List<string> itemsToSelect)
        {
            _tlc.SetCurrentSelection(itemsToSelect);
        }

        /// <summary>
        /// Unlike the list overload, this one also raises the global selection-changed notification
        /// after converting the items to GUIDs.
        /// </summary>
        public void SetSelectedItems(Nokia.MPlatform.MItems.IMEnum itemsToSelect)
        {
			this.SetSelectedItems(MDataStoreUtils.GetItemGuids(itemsToSelect));
            NPUIGlobals.SelectionChanged();
        }

        public void ShowSelectedItem()
        {

            // Moves the timeline's current date to the first selected item, using its import date
            // or creation date to match the view order. Nothing happens if there is no selection
            // or the item lacks that property.
            List<string> items = _tlc.GetSelectedItems();
            if (items.Count > 0)
            {
                IMItem item = _tlc.GetCurrentItem(items[0]);
                if (item != null)
                {
                    string sCreationDate = "CreationDate";
                    if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
                        sCreationDate = "ImportDate";
                    else
                        sCreationDate = "CreationDate";
                    if (item.Properties.KeyExists(sCreationDate, NSConstants.NS_MDE))
                        _tlc.CurrentDate = (DateTime)item.Properties[sCreationDate, NSConstants.NS_MDE];
                }
            }
        }
        #region INPView Members

        /// <summary>
        /// IsAlbumSelected
        /// </summary>
        /// <returns></returns>
        public bool IsAlbumSelected()
        {
            // The timeline has no album, folder, web feed or MDS source selection, so each of
            // these queries returns false.
            return false;
        }

        /// <summary>
        /// IsFolderSelected
        /// </summary>
        /// <returns></returns>
        public bool IsFolderSelected()
        {
            return false;
        }

		/// <summary>
        /// IsWebFeedSelected
        /// </summary>
        /// <returns></returns>
        public bool IsWebFeedSelected()
        {
            return false;
        }

        /// <summary>
        /// IsMDSSourceSelected
        /// </summary>
        /// <returns></returns>
        public bool IsMDSSourceSelected()
        {
            return false;
        }

        /// <summary>
        /// Play
        /// </summary>
        public void Play()
        {
            // Playback goes to the timeline controller when no sub-view is open, otherwise to the
            // detail page if one exists.
            switch (currentSubView)
            {
                case ENPViewType.None:
                    _tlc.Play();
                    break;
                case ENPViewType.DetailedView:
                    {
                        if (DetailView != null)
                        {
                            DetailView.Play();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            switch (currentSubView)
            {
                case ENPViewType.None:
                    _tlc.Stop();
                    break;
                case ENPViewType.DetailedView:
                    {
                        if (DetailView != null)
                        {
                            DetailView.Stop();
                        }
                    }
                    break;
            }
        }


        public ENPViewType ViewType
        {
            get { return m_eViewType; }
        }


        /// <summary>
        /// Get Play sate
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                // Reports the playing state of whichever part currently has playback; any other
                // sub-view type reports false.
                switch (currentSubView)
                {
                    case ENPViewType.None:
                        return _tlc.IsPlaying();
                    case ENPViewType.DetailedView:
                        {
                            return (DetailView != null && DetailView.IsPlaying);
                        }
                }
                return false;
            }
        }

        /// <summary>
        /// Opens subview content on the main window
        /// </summary>
        public void OpenSubView(ENPViewType subView)
        {
            // Opens the detail view only when it is requested from the plain timeline and the
            // current view has no MDS source selected; every other request is only logged as a
            // warning.
            if (subView == ENPViewType.DetailedView &&
                    currentSubView == ENPViewType.None &&
                    !NPUIGlobals.CurrentView.IsMDSSourceSelected())
            {

                // Timeline playback is stopped first, and any old detail page is cleared before it
                // is replaced.
                Stop();
                if (DetailView != null)
                {
                    DetailView.Clear();
                }
                DetailView = new PageDetailview();
                DetailView.ParentView = this;
                DetailViewFrame.Content = DetailView;
                // The object provider must be built before currentSubView changes.
                // GetDetailViewObjectProvider reads the selection through GetSelectedItems, which
                // returns the timeline selection only while currentSubView is still None.
                DetailView.SetObjectProvider(GetDetailViewObjectProvider());
                currentSubView = subView;
                DetailView.Show();
                // The main view is hidden only after the detail page has been shown, and the frame
                // is made visible last.
                HideMainView();
                DetailViewFrame.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Nokia.NokiaPhotos.ClassLibrary.NPLoggingHelper.WriteLogEntry(Nokia.NokiaPhotos.ClassLibrary.NPLoggingHelper.ENPLoggingLevel.WARNING, "Tried to open second subview!!!");
            }
        }

        /// <summary>
        /// Hides the main window
        /// </summary>
        public void HideMainView()
        {
            // The tag manager's docked width is saved before the layout is hidden, so it can be
            // restored when ShowMainView runs.
            NPUIGlobals.LayoutController.SaveTagManagerDockedWidth();
            NPUIGlobals.LayoutController.HideMainView();
            wfhTL.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows closes subview and shows the main view content
        /// </summary>
        public void ShowMainView()
        {
            // Reverses OpenSubView. It shows the timeline host, hides the detail frame, resets the
            // sub-view state and drops the detail page reference.
            wfhTL.Visibility = Visibility.Visible;
            DetailViewFrame.Visibility = Visibility.Hidden;
            currentSubView = ENPViewType.None;
            DetailView = null;
            // The zoom slider is handed back to this page; while the detail view was open it
            // belonged to the sub-view.
            NPUIGlobals.ZoomSliderController.Activate(this);
            NPUIGlobals.MainWindow.ShowSelectionStatus();

            // Restarts the render loop, which stops re-queuing itself while the timeline host is
            // hidden.
            OnIdle();

            Nokia.NokiaPhotos.Controllers.NPTagController tagController = NPUIGlobals.TagController;

            NPUIGlobals.LayoutController.ShowMainView();
        }

        /// <summary>
        /// SetFocus
        /// </summary>
        public void SetFocus()
        {

        }

        /// <summary>
        /// OnDeleteCommand
        /// </summary>
        public void OnDeleteCommand()
        {
            // Deletes the whole selection, not only a right-clicked item.
            RemoveItems(GetSelectedItems(false));
        }

        /// <summary>
        /// GetDS
        /// </summary>
        /// <returns></returns>
        public IMDataStore GetDS()
        {
            return MDataStoreUtils.DataStore;
        }

        /// <summary>
        /// SourceSelectionChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SourceSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// IView.TagsChanged
        /// </summary>
        public void TagsChanged()
        {
            // Forwarded to the global timeline controller, which is the same object as _tlc.
            NPUIGlobals.TimelineController.TagsChanged();
        }
        #endregion

        /// <summary>
        /// Restores a selection after items have been removed. In the detail view it only clears
        /// the selection once the timeline is empty. Otherwise it selects the item RemoveItems
        /// picked, or the latest item when selectLast is set.
        /// </summary>
        private void UpdateViewAfterDelete(bool selectLast)
        {
            if (GetActiveSubView() != null)
            {
                //detail view is active and no item to be deleted
                if (null != _tlc && 0 == _tlc.ItemCount)
                {
                    ClearSelection();
                }
            }
            else
            {
                if (toBeSelected != "")
                {
                    List<string> selectitems = new List<string>();
                    selectitems.Add(toBeSelected);
                    SetSelectedItems(selectitems);
                }
                else if (selectLast) { SelectlastItem(); }
            }

            // Uses the cached count, which the deleted-items event adjusts. When nothing is left,
            // focus goes to the control and listeners learn that the selection changed.
            if (((INPView)this).ItemCount == 0)
            {
                AxTL.Focus();
                NPUIGlobals.SelectionChanged();
            }
        }

        /// <summary>
        /// RemoveItems
        /// </summary>
        /// <param name="selectedItems"></param>
        private void RemoveItems(List<string> selectedItems)
        {
            // Deletes the given items after confirmation, and first works out which item to select
            // afterwards. Items with no URI are counted as local and use the plain confirmation
            // dialog; if any item has a URI, a dialog that also returns a dropbox_sync choice is
            // used.
            bool local = true;
            string orderby = "";
            string dateProperty = "";
            bool select_last_item_after_removal = false;
            string properties = "Item.Title";
            properties += ", Item.URI";

            if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
            {
                dateProperty = "ImportDate";
                orderby = "Order By Item.ImportDate asc";
            }
            else
            {
                dateProperty = "CreationDate";
                orderby = "Order By Item.CreationDate asc";
            }
            properties += ", Item." + dateProperty;

            // The items are loaded in ascending date order, so the last entry is the latest item
            // being deleted.
            IMEnum items = MDataStoreUtils.PopulateItems(selectedItems, properties, orderby, MDataStoreUtils.DataStore);
            toBeSelected = "";

            // A next item is looked for only when not every timeline item is being deleted, the
            // list is not empty, and the latest item has the date property.
            if (items.Count != _tlc.ItemCount && items.Count > 0 && ((IMItem)items[items.Count - 1]).Properties.KeyExists(dateProperty, NSConstants.NS_MDE))
            {
                IMItem newlyselecteditem = (IMItem)items[items.Count - 1];
                DateTime itemDate = (DateTime)((IMEnumProperty)newlyselecteditem.Properties)[dateProperty, NSConstants.NS_MDE];

                //Remove the stack need to handle this 
                itemDate = itemDate.AddMilliseconds(-itemDate.Millisecond);
                itemDate = itemDate.AddSeconds(1);

                // The date is written as an OLE Automation value in round-trip "r" format so the
                // comparison keeps full precision; LIMIT 1 with ascending order returns the
                // earliest match.
                IMEnum newItems = NPUIGlobals.ContentController.GetItems("Item.GUID", "Item." + dateProperty + " >= " + itemDate.ToOADate().ToString("r", CultureInfo.CreateSpecificCulture("")), orderby + " LIMIT 1", ENPViewTypeFilter.Timeline, MDataStoreUtils.DataStore);

                if (newItems.Count > 0)
                {
                    toBeSelected = ((IMItem)newItems[0]).GUID.ToLower();
                }
                else
                {
                    // No later item exists, so UpdateViewAfterDelete will select the latest item
                    // left instead.
                    select_last_item_after_removal = true;
                }
            }

            // The loop stops at the first item with a non-empty URI; local stays true only if
            // every item lacks a URI.
            foreach (IMItem removeitem in items)
            {
                string URI = (string)removeitem.Properties["URI", NSConstants.NS_MDE];
                if (URI == null || URI.Length == 0)
                {
                    local = true;
                }
                else
                {
                    local = false;
                    break;
                }
            }

            if (local)
            {
                if (MessageBoxResult.Yes == NPDeleteController.ShowDeleteConfirmationDlg(selectedItems))
                {
                    // The order is: clear the selection, let an open detail view react to the
                    // delete, remove the items, then restore a selection.
                    ClearSelection();
                    if (GetActiveSubView() != null)
                    {
                        GetActiveSubView().OnDeleteCommand();
                    }

                    NPUIGlobals.ContentController.RemoveItemsWithoutPopulate(items, MDataStoreUtils.DataStore, false);

                    UpdateViewAfterDelete(select_last_item_after_removal);
                }
                return;
            }

            bool dropbox_sync = false;
            // This overload also reports through dropbox_sync whether the removal should be
            // synchronised as well.
            if (MessageBoxResult.Yes == NPDeleteController.ShowDeleteConfirmationDlg(selectedItems, ref dropbox_sync))
            {

                if (dropbox_sync)
                {
                    ClearSelection();
                    if (GetActiveSubView() != null)
                    {
                        GetActiveSubView().OnDeleteCommand();
                    }
                    // With sync chosen, all selected GUIDs are removed through the current view's
                    // data store and the sync flag is passed on.
                    NPUIGlobals.ContentController.RemoveItems(selectedItems, NPUIGlobals.CurrentView.GetDS(), dropbox_sync);
                    UpdateViewAfterDelete(select_last_item_after_removal);
                }
                else
                {
                    int itemsOnWatch = 0;
                    // Without sync, the controller returns only the items that may be deleted and
                    // counts in itemsOnWatch those it held back.
                    IMEnum deleteThese = NPDeleteController.GetItemsToDelete(selectedItems, ref itemsOnWatch);

                    if (null != deleteThese && deleteThese.Count > 0)
                    {
                        ClearSelection();
                        if (GetActiveSubView() != null)
                        {
                            GetActiveSubView().OnDeleteCommand();
                        }
                        NPUIGlobals.ContentController.RemoveItemsWithoutPopulate(deleteThese, NPUIGlobals.CurrentView.GetDS(), dropbox_sync);
                        UpdateViewAfterDelete(select_last_item_after_removal);
                    }

                    // The watched-item warning is shown whether or not anything was deleted.
                    NPDeleteController.ShowWatchedItemWarning(itemsOnWatch);
                }
            }
        }

        /// <summary>
        /// SelectAfterRemoval
        /// </summary>
        public void SelectAfterRemoval()
        {
        }

        /// <summary>
        /// SaveLastDateFromSelection
        /// </summary>
        public void SaveLastDateFromSelection()
        {
        }

        /// <summary>
        /// SelectlastItem
        /// </summary>
        public void SelectlastItem()
        {
            string dateProperty = "";
            if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
                dateProperty = "ImportDate";
            else
                dateProperty = "CreationDate";

            // Descending order with limit 1 returns only the latest item by the date that matches
            // the view order.
            IMEnum items = NPUIGlobals.ContentController.GetItems("Item.GUID, Item." + dateProperty, "", "Order by Item." + dateProperty
                 + " desc limit 1", ENPViewTypeFilter.Timeline, MDataStoreUtils.DataStore);
            if (items.Count > 0)
            {
                List<string> itemsToSelect = new List<string>();


                string guid = ((IMItem)items[0]).GUID;
                // Lowercased, as toBeSelected is in RemoveItems, before it is selected.
                itemsToSelect.Add(guid.ToLower());
                SetSelectedItems(itemsToSelect);
            }
        }

        public Nokia.NokiaPhotos.Data.NPSourceItem PrevSelectedItem
        {
            get { return m_PrevSelectedItem; }
            set { m_PrevSelectedItem = value; }
        }

        void INPView.SelectLatestAlbum()
        {
            // Only records the latest PC album; OnUnloaded reselects it as the previous source
            // item.
            PrevSelectedItem = NPUIGlobals.Sources.PCSource.GetLatestAlbum();
        }

        /// <summary>
        /// True only while OnUnloaded runs; GetDataLayerItems returns early during that time.
        /// </summary>
        private bool m_bUnloading = false;
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            m_bUnloading = true;

            // Playback, an open detail view and the timeline date are dealt with only if Init has
            // run.
            if (_initDone)
            {
                Stop();
                INPSubView subView = GetActiveSubView();
                if (subView != null && subView is PageDetailview)
                {
                    ((subView as Object) as PageDetailview).OnCloseCmd(null, null);
                    ShowMainView();
                }

                // Save timeline date to settings
                if (_tlc != null)
                {
                    // Stores the timeline's current date in the settings.
                    _tlc.SaveLastDate();
                }
            }

            // "No content" view restoration when switching views with 
            // filtered view active, because currently filtering guarantees that we are in Nokia source.
            if (PrevSelectedItem != null && NPDataLayerController.CurrentFilterType == NPDataLayerController.EFilterType.None)
            {
                try
                {
                    if (PrevSelectedItem is NPFileTransferSourceItem)
                    {
                        if ((PrevSelectedItem as NPFileTransferSourceItem).Initialized)
                            PrevSelectedItem.SelectSourceItem(true);
                    }
                    else if (PrevSelectedItem is NP2xItemSource)
                    {
                        if ((PrevSelectedItem as NP2xItemSource).Initialized)
                            PrevSelectedItem.SelectSourceItem(true);
                    }
                    else if (PrevSelectedItem is NPMCToPhoneSourceItem)
                    {
                        if (PrevSelectedItem.ParentSource is NP2xItemSource && (PrevSelectedItem.ParentSource as NP2xItemSource).Initialized) PrevSelectedItem.SelectSourceItem(true);
                    }
                    else
                        PrevSelectedItem.SelectSourceItem(true);
                }
                catch (Exception exc)
                {
                }
            }
            // The stored source is cleared whether or not it was reselected.
            PrevSelectedItem = null;
            m_bUnloading = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Becomes the current view first, because the data-layer handlers drop events for
                // any other view type.
                NPUIGlobals.CurrentView = this;
                NPUIGlobals.MainWindow.OnCheckBoxChecked(null, null);
                NPUIGlobals.MainWindow.SearchTextBox.IsEnabled = true;
                Nokia.NokiaPhotos.Data.NPSourceItem source = NPUIGlobals.Sources.SelectedItem;

                NPUIGlobals.MainWindow.HideSourceTree();

                // Remembers the source that was selected before the timeline took over, so
                // OnUnloaded can restore it.
                PrevSelectedItem = NPUIGlobals.Sources.SelectedItem;

                using (new Nokia.NokiaPhotos.ClassLibrary.NPPerformanceTimer("PageTimeline.OnLoaded(): Thumbnails stuff"))
                {
                    NPThumbnailController.Enable(false);
                }

                // Init runs only on the first load; later loads reuse the initialised control and
                // controller.
                if (!_initDone)
                {
                    Init();
                }

                // The timeline always shows the PC source; it is selected here with false passed
                // to SelectSourceItem.
                NPUIGlobals.Sources.PCSource.SelectSourceItem(false);

                INPSubView subView = GetActiveSubView();
                if (subView != null)
                {
                    // If a detail view was left open, the zoom slider is handed to it rather than
                    // to the timeline.
                    NPUIGlobals.ZoomSliderController.Activate(subView as Page);
                }
                else
                {
                    NPUIGlobals.ZoomSliderController.Activate(this);
                }

                NPUIGlobals.MainWindow.UpdateTagsAndSearch(NPUIGlobals.Sources.SelectedItem);

                // Starts the render loop once the current dispatcher work is done.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new RenderDelegate(OnIdle));
            }
            catch (Exception ex)
            {
                // Any failure while loading is reported as a DirectX error. The app switches back
                // to the organise tab, writes an event log entry and shows a message box.
                NPUIGlobals.MainWindow.TabControl.SelectedItem = NPUIGlobals.MainWindow.organize_tab;

                Nokia.NokiaPhotos.ClassLibrary.NPEventLogger logger = new NPEventLogger(
                    Nokia.NokiaPhotos.NPResources.NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"),
                    NPUIGlobals.ResourceLoader.GetUIString("IDS_DIRECTX_ERROR"),
                    System.Diagnostics.EventLogEntryType.Error);
                logger.ExceptionToBeLogged = ex;
                logger.WriteLogEntry();

                NPMessageBox.Show(NPUIGlobals.MainWindow, NPUIGlobals.ResourceLoader.GetUIString("IDS_DIRECTX_ERROR"), NPUIGlobals.ResourceLoader.GetUIString("IDS_GEN_TIMELINE_LABEL"));
            }

            // An item the main window asked to show is selected, its stack is expanded, and the
            // request is then cleared so it applies only once.
            if (NPUIGlobals.MainWindow.ItemToSelect != null)
            {
                List<string> list = new List<string>();
                list.Add(NPUIGlobals.MainWindow.ItemToSelect.GUID);
                NPUIGlobals.TimelineController.SetCurrentSelection(list);
                NPUIGlobals.TimelineController.ExpandStackIfNeeded(NPUIGlobals.MainWindow.ItemToSelect.GUID);
                NPUIGlobals.MainWindow.ItemToSelect = null;
            }
            // No filter, or an album or folder filter, causes the data-layer filter to be rebuilt
            // from the PC source; any other filter type is refreshed as it stands.
            switch (Nokia.NokiaPhotos.Controllers.NPDataLayerController.CurrentFilterType)
            {
                case NPDataLayerController.EFilterType.None:
                case NPDataLayerController.EFilterType.Album:
                case NPDataLayerController.EFilterType.Folder:
                    {
                        NPUIGlobals.MainWindow.UpdateDataLayerFilter(NPUIGlobals.Sources.PCSource);
                    }
                    break;
                default:
                    {
                        Nokia.NokiaPhotos.Controllers.NPDataLayerController.Refresh();
                    }
                    break;
            }

            // The selection-changed notification is deferred to Loaded priority so it runs after
            // layout, and errors there are only logged.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new NoParamDelegate(() =>
            {
                try
                {
                    NPUIGlobals.SelectionChanged();
                }
                catch (Exception e)
                {
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                }
            }));

            NPDiagnosticsHelper.Instance.StopTiming(NPDiagnosticsHelper.ETiming.Startup);
        }

        /// <summary>
        /// Must run before the control is rendered or used through the controller. It sets up the
        /// ActiveX control with a resource loader and thumbnail service, binds the controller to
        /// it, and registers the zoom slider.
        /// </summary>
        public void Init()
        {
            LBResourceLib.LBResourceLoaderClass resourceLoader = new LBResourceLib.LBResourceLoaderClass();
            resourceLoader.Init(NPUIGlobals.ConnectionInfo);

            AxTL.Init(NPUIGlobals.ConnectionInfo, resourceLoader, Nokia.NokiaPhotos.Controllers.NPThumbnailController.thumbService);
            AxTL.RenderingEnabled = true;
            AxTL.Visible = true;

            Nokia.NokiaPhotos.Controllers.NPContentController contentController = NPUIGlobals.ContentController;
            _tlc = NPUIGlobals.TimelineController;
            _tlc.Init(AxTL);

            wfhTL.AllowDrop = true;

            NPUIGlobals.PageTimeline = this;

            int timelineZoomLevel = NPUIGlobals.WindowSettings.TimelineZoomLevel;

            // newly created settings file may contain 0 value, which is out of range our zoomslider's accepted range - DefaultValues is not applied as the key no longer exists in settings file, but still exists in OptionsTable
            if (timelineZoomLevel < 0 || timelineZoomLevel > MAX_ZOOM_SLIDER_VALUE)
                timelineZoomLevel = 20;

            NPUIGlobals.ZoomSliderController.RegisterClient(this, 0, MAX_ZOOM_SLIDER_VALUE, 10, 1, 1, timelineZoomLevel, ZoomSliderHandler);
            // Set last, so _initDone is true only once every step above has completed.
            _initDone = true;
        }

        public delegate void RenderDelegate();

        /// <summary>
        /// Counts consecutive render failures; any successful render resets it to 0.
        /// </summary>
        int _renderFailedCount = 0;
        /// <summary>
        /// Renders one frame and re-queues itself at SystemIdle for as long as rendering is
        /// allowed, the control is visible and its host is loaded. When any of these is false, the
        /// loop ends until something calls OnIdle again.
        /// </summary>
        public void OnIdle()
        {
            try
            {
                if (NPUIGlobals.TimelineController.CanRender && AxTL.Visible && wfhTL.IsLoaded)
                {
                    AxTL.Render();
                    // We might have started a flip-animation or similar
                    // that needs to keep rendering
                    this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RenderDelegate(OnIdle));
                    _renderFailedCount = 0;
                }
            }
            catch (Exception ex)
            {
                // Only the first failure in a row is logged. Failures up to the 99th schedule
                // another try, and the 100th resets the counter, turns rendering off and switches
                // to the organise view.
                _renderFailedCount++;
                if (_renderFailedCount < 100)
                {
                    if (_renderFailedCount == 1)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnlyWarning(ex);
                    }
                    this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new RenderDelegate(OnIdle));
                }
                else
                {
                    _renderFailedCount = 0;
                    NPUIGlobals.TimelineController.CanRender = false;
                    NPUIGlobals.MainWindow.ShowOrganiseView();
                }
            }
        }


        public void StackSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            Slider slider = sender as Slider;
            // The slider value is truncated to an int before it is used as the stack level.
            _tlc.SetStackLevel((int)slider.Value);
        }

        public void OnFlipClicked(object sender, RoutedEventArgs e)
        {
            _tlc.FlipSelected();
        }

        public void OnShowDetail(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Creates a text note, stores it in the data store and opens it in the detail view. Its
        /// creation date is just after the latest selected item, or the current time if nothing is
        /// selected.
        /// </summary>
        void AddNewTextNote()
        {
            try
            {
                //First find out what is the creationdate to put to new note.
                //Currently we set it to be max timedate of selected items (+100ms)

                DateTime itemcreationdate;
                List<string> guids = NPUIGlobals.CurrentView.GetSelectedItems(true);
                if (guids == null || guids.Count <= 0)
                {
                    itemcreationdate = DateTime.Now;
                }
                else
                {
                    IMEnum items = Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.PopulateItems(guids, "Item.CreationDate", GetDS());
                    itemcreationdate = DateTime.MinValue;
                    // Each new maximum is stored with 100 ms added, so a later item must exceed
                    // the padded value to replace it. For example, items at 09:00 and 09:05 give a
                    // note dated 09:05:00.100.
                    foreach (IMItem item in items)
                    {
                        if ((DateTime)item.Properties["CreationDate", NSConstants.NS_MDE] > itemcreationdate)
                        {
                            itemcreationdate = (DateTime)item.Properties["CreationDate", NSConstants.NS_MDE];
                            itemcreationdate = itemcreationdate.AddMilliseconds(100);
                        }
                    }
                }

                //Then create new item and insert it to datastore, (this is needed for rest of views, not only for aboutview)
                MItemClass newNote = new MItemClass();
                newNote.GUID = MDataStoreUtils.NewGUID();
                newNote.SchemaType = "TextNote";
                newNote.Properties["CreationDate", NSConstants.NS_MDE] = itemcreationdate;
                newNote.Properties["Title", NSConstants.NS_MDE] = NPResourceUtilities.GetUIString("IDS_TEXT_NOTE");
                newNote.Properties["ItemType", NSConstants.NS_MDE] = "text/plain";
                // The note is written to the data store before the detail view opens, so other
                // views can see it too; it is then marked unchanged.
                NPUIGlobals.ContentController.SetNPItemProperties(newNote, MDataStoreUtils.DataStore);
                newNote.Changed = false;

                //create new detail view instance
                OpenSubView(ENPViewType.DetailedView);
                if (DetailView != null)
                {
                    DetailView.AddNewItem(itemcreationdate, 0, newNote);
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
            }
        }

        /// <summary>
        /// A multi-item selection gives a provider over the GUID list, starting at the
        /// right-clicked item's index. Zero or one item gives a timeline-backed provider that
        /// starts at that item or at null.
        /// </summary>
        INPDetailviewObjectProvider GetDetailViewObjectProvider()
        {
            List<string> list = GetSelectedItems(false);
            if (list != null)
            {
                if (list.Count > 1)
                {
                    return new NPGUIDSelectionObjectProvider(list, GetMenuOnItemIndex());
                }
                else
                {
                    return new NPTimelineObjectProvider(_tlc, list.Count == 0 ? null : list[0]);
                }
            }
            else
            {
                return null;
            }
        }



        System.Collections.ObjectModel.ObservableCollection<Nokia.NokiaPhotos.Data.NPSourceItem> INPView.SourceItems
        {
            get { return Nokia.NokiaPhotos.NPUIGlobals.Sources.Items; }
        }

        /// <summary>
        /// Reads and writes the timeline controller's current date directly.
        /// </summary>
        public DateTime CurrentDate
        {
            get { return _tlc.CurrentDate; }
            set { _tlc.CurrentDate = value; }
        }
    }
}
