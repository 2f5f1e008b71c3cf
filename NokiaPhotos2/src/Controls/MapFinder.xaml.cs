/*
 * A user control that geocodes place text on a BackgroundWorker and keeps a list of saved places
 * the user can revisit, rename and remove. Text from the single search box or the four address
 * boxes goes into one of two LocationInfo objects. That object travels in a shared WorkerParams to
 * worker_DoWork, which polls the Finder until the FinderListener reports done or the user cancels.
 * worker_RunWorkerCompleted then turns the listener's arrays into MapSearchResult items. Picking a
 * result or a saved place raises the bubbling MoveTo routed event with coordinates and a scale for
 * the host to act on. Init must run once before any search, because it builds the finder, listener
 * and worker and wires the handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using System.ComponentModel;
using MapWrapper;
using Nokia.NokiaPhotos.Utilities;
using System.Threading;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.PCFramework.UI.Windows;
using System.Windows.Media.Animation;

namespace Nokia.NokiaPhotos.Controls
{
    public partial class MapFinder : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Built in Init from the map model; begin, poll and cancel geocoding are called on it from
        /// the worker thread.
        /// </summary>
        private Finder finder;
        private Map m_map;
        /// <summary>
        /// Holds only the single search string; an empty string here marks the current search as
        /// advanced, which StartSimpleSearch, worker_RunWorkerCompleted and GetSearchDescription
        /// all test.
        /// </summary>
        private LocationInfo locInfoSimple;
        /// <summary>
        /// Holds country, city, street and house number for the advanced search.
        /// </summary>
        private LocationInfo locInfoAdvanced;
        /// <summary>
        /// Receives geocoding results; it is cleared before each search and read in
        /// worker_RunWorkerCompleted.
        /// </summary>
        private FinderListener listener;

        /// <summary>
        /// Set at the end of Init so that later Init calls do nothing.
        /// </summary>
        private bool isInitialised;
        private MapModel mapMdl;
        public const int MAX_VISITED_PLACES = 5;
        private MapVisitedPlaces _savedplaces;

        /// <summary>
        /// Backing flag for SearchNotInProgress; true while idle.
        /// </summary>
        private bool _notSearching = true;

        private BackgroundWorker worker;
        /// <summary>
        /// One instance is reused for every search; StartSimpleSearch rewrites its LocationInfo and
        /// Center before each run.
        /// </summary>
        private WorkerParams workerParams;

        /// <summary>
        /// Times press to release on a saved place's description, so a press held over 400 ms
        /// starts renaming instead of moving the map.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Panel of the saved place being renamed, or null when none is; EditingDone restores it.
        /// </summary>
        private StackPanel inEditing = null;

        /// <summary>
        /// Context menu taken off the panel being renamed, put back by EditingDone.
        /// </summary>
        private ContextMenu menu;


        /// <summary>
        /// Bound to ResultsBox through its DataContext and rebuilt after each search; indexes match
        /// the box's SelectedIndex.
        /// </summary>
        public ObservableCollection<MapSearchResult> SearchResults = new ObservableCollection<MapSearchResult>();

        /// <summary>
        /// Raised with MoveToEventArgs whose GeoLocation holds latitude as X and longitude as Y,
        /// plus a map scale.
        /// </summary>
        public static readonly RoutedEvent MoveToEvent =
       EventManager.RegisterRoutedEvent("MoveTo", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapFinder));

        public static readonly RoutedEvent SaveLocationEvent =
       EventManager.RegisterRoutedEvent("SaveLocation", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MapFinder));



        public event RoutedEventHandler MoveTo
        {
            add { AddHandler(MoveToEvent, value); }
            remove { RemoveHandler(MoveToEvent, value); }
        }

        public event RoutedEventHandler SaveLocation
        {
            add { AddHandler(SaveLocationEvent, value); }
            remove { RemoveHandler(SaveLocationEvent, value); }
        }

        public MapFinder()
        {
            InitializeComponent();
        }

        public bool InitDone
        {
            get { return this.isInitialised; }            
        }

        /// Properties
        public bool SearchNotInProgress
        {
            get
            {
                return _notSearching;
                    
            }
            set
            {
                _notSearching = value;

                // The derived properties have no setters, so raising their names here is what
                // keeps bindings on them current.
                OnPropertyChanged("SearchNotInProgress");
                OnPropertyChanged("SearchInProgress");
                OnPropertyChanged("CanSearch");
            }
        }

        public MapVisitedPlaces SavedPlaces
        {
            get 
            {
                return _savedplaces;
            }
            set
            {
                _savedplaces = value;
                OnPropertyChanged("SavedPlaces");
            }
        }
        public bool SearchInProgress
        {
            get { return !_notSearching; }
        }

        /// <summary>
        /// In advanced mode any one of the four boxes being non-empty is enough, and in simple mode
        /// SearchBox must be non-empty; while a search runs it is false. Example: advanced mode
        /// with only the street filled gives true, but the click and Enter handlers still need both
        /// country and city before searching.
        /// </summary>
        public bool CanSearch
        {
            get
               
            {
                bool isCountryAndCity = false;

                if (radioadvanced.IsChecked.Value == true)
                {
                    isCountryAndCity = CountryBox.Text.Length > 0  || CityBox.Text.Length > 0 || StreetBox.Text.Length >0 || HouseNumBox.Text.Length >0  ;
                }
                else
                {
                    isCountryAndCity = SearchBox.Text.Length > 0;
                }
                if (_notSearching == true)
                {
                    return isCountryAndCity;
                }
                return false;
            }
        }

        // initialize map finder
        public void Init(Map map, MapModel mapModel, MapVisitedPlaces places)
        {
            if (isInitialised == false)
            {
                // Everything below runs once; the handlers wired here are never unhooked.
                this.finder = new Finder(mapModel);
                this.mapMdl = mapModel;

                this.locInfoSimple = new LocationInfo();
                this.locInfoAdvanced = new LocationInfo();
                this.listener = new FinderListener();

                SearchBox.KeyDown += new KeyEventHandler(SearchBox_KeyDown);
                //Advanced search box
                CountryBox.KeyDown += new KeyEventHandler(Advanced_KeyDown);
                StreetBox.KeyDown += new KeyEventHandler(Advanced_KeyDown);
                CityBox.KeyDown += new KeyEventHandler(Advanced_KeyDown);
                HouseNumBox.KeyDown += new KeyEventHandler(Advanced_KeyDown);

                CancelButton.Click += new RoutedEventHandler(CancelButton_Click);

                //for results
                ResultsBox.SelectionChanged += new SelectionChangedEventHandler(ResultsBox_SelectionChanged);
                //and visited boxes
                VisitedBox.SelectionChanged += new SelectionChangedEventHandler(VisitedBox_SelectionChanged);
                
                this.SimpleSearchButton.Click += new RoutedEventHandler(SimpleSearchButton_Click);

                this.SaveLocationButton.Click += new RoutedEventHandler(SaveLocationButton_Click);

                // Assigned through the property so bindings on SavedPlaces are notified.
                SavedPlaces = places;

                this.VisitedBox.DataContext = SavedPlaces;
                this.ResultsBox.DataContext = SearchResults;
                this.worker = new BackgroundWorker();
                this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                this.worker.WorkerReportsProgress = false;
                // Cancellation support must be on for CancelButton_Click's CancelAsync to be
                // allowed.
                this.worker.WorkerSupportsCancellation = true;
                this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                // Center is read from the map here but refreshed at every search start.
                this.workerParams = new WorkerParams(listener, this.finder, this.locInfoSimple, map.center);

                m_map = map;

                isInitialised = true;                           
            }
        }

        // Handler
        //advanced search edit text changed
        private void textChanged(object sender, TextChangedEventArgs e)
        {
            // Re-raises CanSearch so bound controls update as the user types.
            OnPropertyChanged("CanSearch");
        }

        //search type radio group changed
        private void radioChanged(object sender, RoutedEventArgs e)
        {
            // Switching between simple and advanced mode changes which boxes CanSearch checks.
            OnPropertyChanged("CanSearch");
        }

        //advanced search press enter, redirct to search
        private void Advanced_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                // Enter only searches when initialised and idle, and only with both country and
                // city filled, the same rule SimpleSearchButton_Click applies; otherwise the key
                // is ignored.
                if (locInfoAdvanced != null && listener != null && SearchNotInProgress)
                {
                    if (CountryBox.Text.Length > 0 && CityBox.Text.Length > 0)
                    {
                        SimpleSearchButton_Click(sender, e);
                    }

                }
            }
        }

        //search begin - from simple search
        private void SimpleSearchButton_Click(object sender, RoutedEventArgs e)
        {
            // In advanced mode all four boxes are copied, with street and house number allowed to
            // be empty, then an empty string is passed so StartSimpleSearch picks the advanced
            // info. If country or city is empty nothing happens.
            if(radioadvanced.IsChecked.Value == true)
            {
                //get advanced search parameter
                if(CountryBox.Text.Length >0 && CityBox.Text.Length >0)
                {
                    locInfoAdvanced.set(LocationInfo.Field.COUNTRY, CountryBox.Text);
                    locInfoAdvanced.set(LocationInfo.Field.CITY, CityBox.Text);
                    locInfoAdvanced.set(LocationInfo.Field.STREET, StreetBox.Text);
                    locInfoAdvanced.set(LocationInfo.Field.HOUSE_NUMBER, HouseNumBox.Text);
                    //empty the simple search to indentify
                    StartSimpleSearch("");
                }
            }
            else
            {
                //simple search
                StartSimpleSearch(SearchBox.Text);
            }

        }

        //save selected location to LocationSave list
        //has to check whether the location has been saved
        private void SaveLocationButton_Click(object sender, RoutedEventArgs e)
        {
            // A duplicate is a saved place with the same description and exactly equal latitude,
            // longitude and altitude; on the first match the method returns without adding. New
            // places get the current time.
            if (ResultsBox.SelectedItem is MapSearchResult)
            {
                MapVisitedPlace newPlace = new MapVisitedPlace(ResultsBox.SelectedItem as MapSearchResult, DateTime.Now);
                
                //visit each place
                foreach (MapVisitedPlace place in SavedPlaces)
                {
                    //avoid duplicate saving
                    if(place.Description == newPlace.Description
                        && place.Latitude == newPlace.Latitude
                        && place.Longitude == newPlace.Longitude
                        && place.Altitude == newPlace.Altitude)
                    {
                        return;
                    }
                }
                SavedPlaces.Add(newPlace);
                OnPropertyChanged("SavedPlaces");
            }
        }
        #region VisitedBoxEdit
        //press enter or escape
        private void Description_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape first undoes the last change in the text box so the old description stays;
            // Enter keeps the typed text. Both end the edit.
            if(e.Key == Key.Escape)
            {
                (sender as TextBox).Undo();
            }
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                EditingDone();
            }
        }

        //editing a savedbox item
        private void EditSaved(object sender, RoutedEventArgs e)
        {
            // Any earlier edit is closed first, so at most one panel is in edit mode.
            EditingDone();
            
            //find current selected item's index
            int index = VisitedBox.SelectedIndex;
            if (index >= 0)
            {
                ListBoxItem item = VisitedBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                // The first StackPanel inside the selected row's container holds the DockPanel
                // title and the hidden description TextBox.
                StackPanel panel = (StackPanel)Nokia.NokiaPhotos.Utilities.ApplicationUtilities.FindNextChildElement(typeof(StackPanel), item);
                //restore the desired item
                if(panel != null)
                {
                    // Kept so EditingDone can restore it; removed so right-clicking does not open
                    // it while renaming.
                    menu = panel.ContextMenu;
                    panel.ContextMenu = null;
                  
                    foreach(UIElement child in panel.Children)
                    {
                        //hide title textblock
                        if(child is DockPanel)
                        {
                            child.Visibility = Visibility.Collapsed;
                        }
                        //show Desc's text box
                        if(child is TextBox)
                        {
                            child.Visibility = Visibility.Visible;
                            (child as TextBox).PreviewKeyDown += new KeyEventHandler(Description_KeyDown);
                            (child as TextBox).PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(MapFinder_PreviewLostKeyboardFocus);
                            (child as TextBox).SelectAll();
                            (child as TextBox).Focus();
                            (child as TextBox).ContextMenu = null;
                            
                        }
                    }
                }
                
                inEditing = panel;
            }
        }

        /// <summary>
        /// Losing focus commits the edit the same way Enter does.
        /// </summary>
        void MapFinder_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EditingDone();
        }

        void Preview_Desc_MouseDown(object sender, MouseEventArgs e)
        {
            stopwatch.Reset();
            stopwatch.Start();
           
        }
        void Preview_Desc_MouseUp(Object sender, MouseEventArgs e)
        {
            bool isEditing = false;
            // A press held longer than 400 ms starts renaming; a shorter one acts as a click and
            // moves the map. Example: 600 ms calls EditSaved, 150 ms calls
            // VisitedBox_SelectionChanged, which reads SelectedIndex itself and so works with null
            // arguments.
            if (stopwatch.ElapsedMilliseconds > 400)
            {
                isEditing = true;
                this.EditSaved(null, null);
            }

            stopwatch.Reset();
            if (isEditing == false)
            {
                this.VisitedBox_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Shows the title again, hides the TextBox and restores the context menu; with nothing in
        /// edit it only resets inEditing.
        /// </summary>
        public void EditingDone()
        {
            if (inEditing != null)
            {
                inEditing.ContextMenu = menu;
                foreach (UIElement child in inEditing.Children)
                {
                    //show title textblock
                    if (child is DockPanel)
                    {
                        child.Visibility = Visibility.Visible;
                        this.favourites_tab.Focus();
                    }
                    //hide Desc's text box
                    if (child is TextBox)
                    {
                        child.Visibility = Visibility.Collapsed;
                        (child as TextBox).PreviewKeyDown -= new KeyEventHandler(Description_KeyDown);
                        (child as TextBox).PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(MapFinder_PreviewLostKeyboardFocus);
                        
                    }
                }

      
           }
            inEditing = null;
        }

        //removing the saved box item
        private void RemoveSaved(object sender, RoutedEventArgs e)
        {
            //find current selected item's index
            int index = VisitedBox.SelectedIndex;
            if (index >= 0)
            {
                ConfirmRemove(index);
            }
        }
        private void ConfirmRemove(int index)
        {
            // The confirmation text includes the place's description; the place is removed only if
            // the user answers OK.
            string msg = string.Format(NPResourceUtilities.GetUIString("IDS_DELETION_ITEM_CONF_ONE"), SavedPlaces[index].Description);
            if (NMessageBox.Show(NPUIGlobals.MainWindow, msg, NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"), NMessageBoxButtons.OKCancel)
                == NMessageBoxResult.OK)
            {
                SavedPlaces.RemoveAt(index);
                OnPropertyChanged("SavedPlaces");
            }
        }
        //remove button
        private void RemoveSavedButton(object sender, RoutedEventArgs e)
        {
            //this sender is the button
            ListBoxItem item = Nokia.NokiaPhotos.Utilities.ApplicationUtilities.FindParentFrameworkElement(sender as FrameworkElement, typeof(ListBoxItem)) as ListBoxItem;
            if(item != null && item.Content != null)
            {
                int index = this.VisitedBox.Items.IndexOf(item.Content);
                if(index >= 0)
                {
                    ConfirmRemove(index);                    
                }
            }

        }

        private void VisitedBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //find current selected item's index
            int index = VisitedBox.SelectedIndex;
            if (index >= 0)
            {
                // Any rename in progress ends before the map moves.
                EditingDone();
                double lat = SavedPlaces[index].Latitude;
                double lng = SavedPlaces[index].Longitude;

                //raise move to events
                MoveToEventArgs newArgs = new MoveToEventArgs(MapFinder.MoveToEvent, this);
                newArgs.GeoLocation = new Point(lat, lng);
                // Saved places carry their own scale, unlike search results, which use a fixed
                // scale.
                newArgs.Scale = SavedPlaces[index].Scale;
                this.RaiseEvent(newArgs);
            }
        }
       #endregion
        //cancel button
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if(worker != null)
            {
                // CancelAsync only sets CancellationPending; worker_DoWork checks it on each 50 ms
                // poll.
                this.worker.CancelAsync();                
            }
        }
        //results box changed, move to location
        private void ResultsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is taken from the sender and used directly on SearchResults, which is the
            // box's bound collection.
            int index = (sender as ListBox).SelectedIndex;
            if (index >= 0)
            {
                double latitude = SearchResults[index].Latitude;
                double longitude = SearchResults[index].Longitude;

                VisitedBox.Visibility = Visibility.Visible;

                //raise move to events
                MoveToEventArgs newArgs = new MoveToEventArgs(MapFinder.MoveToEvent, this);
                newArgs.GeoLocation = new Point(latitude, longitude);
                newArgs.Scale = MapVisitedPlace.SEARCH_RESULT_SCALE;
                this.RaiseEvent(newArgs);
            }
        }

        //when press enter, redirect to searching
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && locInfoSimple != null && listener != null && SearchNotInProgress)
            {
                // Uses the sender's text, which is the same text the Search button sends in simple
                // mode.
                StartSimpleSearch((sender as TextBox).Text);
            }
        }

        private void StartSimpleSearch(string searchString)
        {
            // Stored even when empty, because an empty value is what later code reads as an
            // advanced search.
            locInfoSimple.set(LocationInfo.Field.SEARCH_STRING, searchString);
            if (searchString == "")
            {
                this.workerParams.LocationInfo = locInfoAdvanced;
            }
            else
            {
                this.workerParams.LocationInfo = locInfoSimple;                
            }

            //hide results box
            ResultsBox.Visibility = Visibility.Collapsed;
            //prepare
            listener.Clear();
            //show cancel button
            CancelButton.Visibility = Visibility.Visible;
            //set indicator of searching
            SearchNotInProgress = false;

            // The map center is read now, so the search uses where the map is at start rather than
            // at Init.
            workerParams.Center = m_map.center;
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy, so the
            // Search button and both Enter key handlers are blocked while searching.
            worker.RunWorkerAsync(workerParams);
        }

        /// <summary>
        /// Runs on the worker thread, so UI elements are reached only through the Dispatcher.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            BackgroundWorker worker = sender as BackgroundWorker;
            WorkerParams wp = e.Argument as WorkerParams;
            ErrorCode err;
            
            // If begin_geocoding fails, e.Cancel is set so completion treats it like a user cancel
            // and clears the results.
            err = wp.Finder.begin_geocoding(wp.LocationInfo, wp.Center, wp.Listener);

            if (err==ErrorCode.MC_NO_ERROR)
            {
                // Polls until the listener reports done or cancellation is requested.
                while (!wp.Listener.done() && !worker.CancellationPending)
                {
                    wp.Finder.poll_geocoding();

                    // the listener does not report done if poll_geocoding is called without a delay
                    Thread.Sleep(50);
                }
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    // Hiding the cancel button is queued to the UI thread; any exception there is
                    // only logged.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (NoParamDelegate)delegate()
                        {
                            try
                            {
                                this.CancelButton.Visibility = Visibility.Collapsed;
                            }
                            catch (Exception ex)
                            {
                                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                            }
                        });
                    wp.Finder.cancel_geocoding();
                    return;
                }
            }
            else {
                e.Cancel = true;
            }


        }
        /// <summary>
        /// On the UI thread this resets the searching state, then handles three outcomes: a cancel
        /// or failed start clears the results; no location array shows a no-results message; a
        /// location array matching the coordinate array fills the results. In any other case the
        /// old results stay.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	    {
            SearchNotInProgress = true;
            CancelButton.Visibility = Visibility.Collapsed;
            LocationInfo[] locInfoList = listener.location;
            GeoCoordinates[] geoCoords = listener.coordinates;
            if(e.Cancelled == true)
            {
                SearchResults.Clear();
            }
            else if (locInfoList == null)
            {
                //no results
               SearchResults.Clear();
               ResultsBox.Visibility = Visibility.Visible;

               //switch to simple search
               this.radiosimple.IsChecked = true;
               //put content
               if(locInfoSimple.get(LocationInfo.Field.SEARCH_STRING) == "")
               {
                    SearchBox.Text = GetSearchDescription();
                    SearchBox.SelectAll();
               }
               search_results_text.Text = string.Format(NPResourceUtilities.GetUIString("IDS_NO_SEARCH_RESULTS"), GetSearchDescription());
               SearchBox.Focus();
            }
            else if(geoCoords != null && (e.Cancelled == false) && locInfoList.Length == geoCoords.Length)
            {
                //filling results
                SearchResults.Clear();
                // The i-th location is paired with the i-th coordinate, which is why the lengths
                // must match.
                for(int i=0;i<locInfoList.Length;i++)
                {
                    SearchResults.Add(new MapSearchResult(locInfoList[i], geoCoords[i]));
                }
                ResultsBox.Visibility = Visibility.Visible;


                this.radiosimple.IsChecked = true;
                if (locInfoSimple.get(LocationInfo.Field.SEARCH_STRING) == "")
                {
                    SearchBox.Text = GetSearchDescription();
                    SearchBox.SelectAll();
                }
                
                string results;
                // One result moves the map straight to it; more than one shows a count. Example: 3
                // results give the plural message with 3 and the search box text.
                if (locInfoList.Length == 1)
                {
                    //put content
                    results = string.Format(NPResourceUtilities.GetUIString("IDS_SINGULAR_MAP_SEARCH_RESULT"), SearchBox.Text);
                    MoveToEventArgs newArgs = new MoveToEventArgs(MapFinder.MoveToEvent, this);
                    newArgs.GeoLocation = new Point(geoCoords[0].latitude, geoCoords[0].longitude);
                    newArgs.Scale = MapVisitedPlace.SEARCH_RESULT_SCALE;
                    this.RaiseEvent(newArgs);
                }
                else {
                    results = string.Format(NPResourceUtilities.GetUIString("IDS_PLURAL_MAP_SEARCH_RESULT"), locInfoList.Length, SearchBox.Text);
                }
                search_results_text.Text = results;
                SearchBox.Focus();
            }
       }

        /// <summary>
        /// Returns the simple search text, or builds one from the advanced fields. Example: city
        /// "Oslo", street "Main St", house number "5", country "Norway" gives "Oslo, Main St, 5,
        /// Norway"; with street and house number empty it gives "Oslo, Norway".
        /// </summary>
        private string GetSearchDescription()
        {

            if (locInfoSimple.get(LocationInfo.Field.SEARCH_STRING) != "")
            {
                return SearchBox.Text;
            }
            else
            {
                string info = "";
                if (locInfoAdvanced.get(LocationInfo.Field.CITY) != "")
                {
                    if (info != "")
                        info += " ";
                    info += locInfoAdvanced.get(LocationInfo.Field.CITY);
                }
                if (locInfoAdvanced.get(LocationInfo.Field.STREET) != "")
                {
                    if (info != "")
                        info += ", ";
                    info += locInfoAdvanced.get(LocationInfo.Field.STREET);
                }
                if (locInfoAdvanced.get(LocationInfo.Field.HOUSE_NUMBER) != "")
                {
                    if (info != "") info += ", ";
                    info += locInfoAdvanced.get(LocationInfo.Field.HOUSE_NUMBER);
                }
                // The country is always added with a leading comma; the search paths that reach
                // here have already required a country and city.
                info += ", " + locInfoAdvanced.get(LocationInfo.Field.COUNTRY);
                return info;
            }
        }


        #region "INotifyPropertyChanged Members"

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no one has subscribed.
        /// </summary>
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion


        /// <summary>
        /// Gives the anonymous method in worker_DoWork a concrete delegate type so it can be passed
        /// to Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void NoParamDelegate();
    }

}
