/*
 * Drives a properties dialog for the item selected in the current view and writes the user's edits
 * back to the data store. ShowItemProperties creates the dialog once and subscribes to selection
 * and data-layer events. Those handlers replace CurrentItem, and its setter raises change
 * notifications for the bound read-only properties. Per-section dirty flags record what the dialog
 * changed. OnSaveItemPropertiesChanges checks that the item's file still exists, then saves the
 * title or description, date, tags and albums by diffing the dialog's text against the original
 * values. Clear removes the event subscriptions and drops the dialog and item so the next show
 * starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Nokia.Photos;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Dialogs;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.MPlatform.MDataStore;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Acts as the binding source for the dialog, which it passes itself to on construction. It
    /// raises PropertyChanged by name for each derived property, so bindings refresh when
    /// CurrentItem is replaced.
    /// </summary>
    public class NPItemPropertiesController : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Aggregate flag exposed as IsDirty; each section setter overwrites it with the value just
        /// written rather than combining it with the other flags.
        /// </summary>
        private bool _isDirty = false;
        private bool _isFileInfoDirty = false;
        private bool _isDateDirty = false;
        private bool _isTagsDirty = false;
        private bool _isLocationDirty = false;
        private bool _isAlbumsDirty = false;
        /// <summary>
        /// Reset to false on every CurrentItem assignment, so switching items always collapses the
        /// calendar view.
        /// </summary>
        private bool _isShowingCalendarData = false;

        /// <summary>
        /// Loaded lazily by the CurrentItem getter from the current selection and cleared by Clear,
        /// so a null here means reload on next access.
        /// </summary>
        private NPObject _curItem;

        /// <summary>
        /// Non-null only while a dialog is open; ShowItemProperties uses it to decide between
        /// creating a new window and activating the existing one.
        /// </summary>
        private NPItemPropertiesDialog _dlg = null;

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the tag cloud first, then either opens a single dialog instance or brings the
        /// existing one to the front, so repeated calls never stack windows.
        /// </summary>
        public void ShowItemProperties()
        {
            // Update tag cloud
            NPDataLayerController.PopulateTagViewSync();

            if (_dlg == null)
            {
                _dlg = new NPItemPropertiesDialog(this);

                // Init() will return false while the 'edit' properties
                // dialog is still active, so bail out if it fails.
                if (!_dlg.Init())
                {
                    // Resetting the reference means the next call retries creation instead of
                    // activating a dialog that never initialised.
                    _dlg = null;
                    return;
                }

                _dlg.Show();

                // Subscriptions are added only after Init succeeds and Show is called, so an early
                // return leaves nothing for Clear to undo; OnNewItems and OnUpdatedItems share one
                // handler because both only need to refresh the shown item.
                NPUIGlobals.SelectionChangedEvent += new NPUIGlobals.SelectionChangedDelegate(NPUIGlobals_SelectionChangedEvent);
                NPUIGlobals.DataLayer.OnUpdatedItems += new NPItemsHandler(DataLayer_OnUpdatedItems);
                NPUIGlobals.DataLayer.OnNewItems += new NPItemsHandler(DataLayer_OnUpdatedItems);
            }
            else
            {
                // The dialog already exists and is already subscribed, so no handlers are added
                // again here.
                _dlg.Activate();
            }
        }

        /// <summary>
        /// this event will be fired when the phone praser or transcoder explore all the items on the phone
        /// </summary>
        private void DataLayer_OnUpdatedItems(NPDataLayer dataLayer, NPNewItemEventArgs args)
        {
            // Exceptions are only logged because this handler runs on data-layer events, and a
            // throw here would otherwise reach the event source.
            try
            {
                if (CurrentItem != null)
                {
                    // GUIDs are compared lower-cased on both sides, so an update reported as
                    // "{ABC...}" still matches a current item stored as "{abc...}".
                    string curGUID = CurrentItem.GUID.ToLower();
                    if (curGUID != null && curGUID.Length > 0)
                    {
                        // Only the first matching item is handled; the break after scheduling the
                        // refresh stops the scan.
                        foreach (IMItem item in (IMEnum)args.m_Items)
                        {
                            if (item.GUID.ToLower() == curGUID)
                            {
                                // The repopulate and the CurrentItem assignment are queued on the
                                // main window's dispatcher at DataBind priority, so the new
                                // NPObject and its change notifications are produced on the UI
                                // thread.
                                NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Threading.ThreadStart(() =>
                                    {
                                        try
                                        {
                                            IMItem nitem = NPUIGlobals.ContentController.Populate(item.GUID.ToLower(), "Item*", ENPDataStorePopulateFlags.POP_ALL_TYPES, NPUIGlobals.CurrentView.GetDS());
                                            CurrentItem = new NPObject(nitem);
                                            OnPropertyChanged("CurrentItem");
                                        }
                                        catch (Exception ex)
                                        {
                                            NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                        }
                                    }));
                                // At most one refresh is queued per event, even if the same GUID
                                // appears more than once in the batch.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }
        /// <summary>
        /// Removes the exact handlers ShowItemProperties added; delegates built from the same
        /// instance method compare equal, so each -= detaches its matching +=. Nulling _dlg lets
        /// the next ShowItemProperties build a new dialog, and nulling _curItem makes CurrentItem
        /// reload from the selection.
        /// </summary>
        public void Clear()
        {
            NPUIGlobals.SelectionChangedEvent -= new NPUIGlobals.SelectionChangedDelegate(NPUIGlobals_SelectionChangedEvent);
            NPUIGlobals.DataLayer.OnUpdatedItems -= new NPItemsHandler(DataLayer_OnUpdatedItems);
            NPUIGlobals.DataLayer.OnNewItems -= new NPItemsHandler(DataLayer_OnUpdatedItems);

            _dlg = null;
            _curItem = null;
        }

        /// <summary>
        /// Follows the main selection while the dialog is open, using only the first selected GUID,
        /// so multi-selection shows the first item.
        /// </summary>
        private void NPUIGlobals_SelectionChangedEvent(List<string> oldSel, List<string> newSel)
        {
            if (newSel != null && newSel.Count > 0)
            {
                string selGuid = newSel[0];
                // Ignores Guid.Empty in braced form and ignores reselecting the current item;
                // unlike the update handler, this comparison is case-sensitive.
                if (selGuid != System.Guid.Empty.ToString("B") && CurrentItem.GUID != newSel[0])
                {
                    IMItem item = NPUIGlobals.ContentController.Populate(newSel[0], "Item*", ENPDataStorePopulateFlags.POP_ALL_TYPES, NPUIGlobals.CurrentView.GetDS());
                    CurrentItem = new NPObject(item);
                    // The dialog is repopulated after CurrentItem is replaced, so its fields load
                    // from the new item rather than the old one.
                    _dlg.PopulateData();
                    // Discards pending edits of the previous item; the chain assigns right to
                    // left, ending with IsFileInfoDirty, and leaves IsDirty false.
                    IsFileInfoDirty = IsLocationDirty = IsDateDirty = IsTagsDirty = IsAlbumsDirty = false;
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a listener is attached, with the property name the binding
        /// expects; the strings passed by callers must match the property names exactly.
        /// </summary>
        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Getter may return null when nothing is selected; the derived properties below
        /// dereference it directly.
        /// </summary>
        public NPObject CurrentItem
        {
            get
            {
                // Lazy load: takes the first selected NPObject of type "Item" in the current view
                // and repopulates it with all property types, so the dialog gets a full item
                // rather than the lighter selection object.
                if (_curItem == null)
                {
                    // Clip has to have something to display, otherwise the properties doesn't show anything
                    ObservableCollection<NPObject> items= NPUIGlobals.ContentController.GetSelectedNPObjects("Item", NPUIGlobals.CurrentView.GetDS());
                    if (items != null && items.Count > 0)
                    {
                        IMItem item = NPUIGlobals.ContentController.Populate(items[0].GUID, "Item*", ENPDataStorePopulateFlags.POP_ALL_TYPES, NPUIGlobals.CurrentView.GetDS());
                        _curItem = new NPObject(item);
                    }
                }
                return _curItem;
            }

            // Replacing the item invalidates every derived property, so each bound name is
            // announced; Title and the GPS strings would otherwise keep showing the previous item.
            set
            {
                _curItem = value;
                OnPropertyChanged("CurrentItem");
                OnPropertyChanged("Title");
                OnPropertyChanged("CurItemHasCalendarData");
                OnPropertyChanged("CurrentItemCalendarEntries");
                OnPropertyChanged("HasGPSData");
                OnPropertyChanged("CurrentItemLatitude");
                OnPropertyChanged("CurrentItemLongitude");
                IsShowingCalendarData = false;

                // Update the appearance of the 'Advanced Data' button just in case
                // we're switching from a clip with calendar data to one without - or
                // vice versa.
                if (_dlg != null)
                    _dlg.UpdateMoreLessButtonCaption();
            }
        }

        /// <summary>
        /// The `is` test also yields false when Item is null; otherwise true only if the item
        /// carries a CalendarEntries property in the non-stored namespace.
        /// </summary>
        public bool CurItemHasCalendarData
        {
            get
            {
                IMItem item = CurrentItem.Item;
                if (item is IMItem &&
                    ((IMEnumProperty)item.Properties).KeyExists("CalendarEntries",
                                              "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns Visibility so the GPS section can bind directly: Visible if the item has both
        /// lat and long, or if any linked location context has both Latitude and Longitude;
        /// otherwise Collapsed.
        /// </summary>
        public System.Windows.Visibility HasGPSData
        {
            get
            {
                IMItem item = CurrentItem.Item;
                if (((IMEnumProperty)item.Properties).KeyExists("lat", "http://www.w3.org/2003/01/geo/wgs84_pos#") &&
                     ((IMEnumProperty)item.Properties).KeyExists("long", "http://www.w3.org/2003/01/geo/wgs84_pos#"))
                    return System.Windows.Visibility.Visible;

                // Fallback check, reached only when the item itself lacks coordinates; the first
                // context with both keys ends the search.
                IMEnum locContexts = MDataStoreUtils.GetLocationContexts(item, NPUIGlobals.CurrentView.GetDS());
                foreach (IMItem locCtx in locContexts)
                {
                    if (((IMEnumProperty)locCtx.Properties).KeyExists("Latitude", "http://sw.nokia.com/MdE") &&
                      ((IMEnumProperty)locCtx.Properties).KeyExists("Longitude", "http://sw.nokia.com/MdE"))
                        return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        // Formats a coordinate as degrees, minutes and seconds, e.g. 40°51'6"N
        private string ConvertCoordinateToReadableForm(double dValue, bool typeLatitude)
        {
            // Worked example for -33.5 as a latitude: degrees -33 are shown as 33°, the remainder
            // 0.5 gives 30', the seconds round to 0", giving 33°30'0"S.
            string result = "";
            string direction = "";

            // Truncation keeps the sign, so the degree part of -33.5 is -33; the sign of the whole
            // value picks the hemisphere letter, so 0.5 north shows as N.
            int nDegree = (int)Math.Truncate(dValue);

            // Exactly 0 is not greater than 0, so it gets S for latitude or W for longitude.
            if (typeLatitude)
            {
                // North or South
                if (dValue > 0)
                    direction = "N";
                else
                    direction = "S";
            }
            else
            {
                // East or West
                if (dValue > 0)
                    direction = "E";
                else
                    direction = "W";
            }

            // degree
            result = Math.Abs(nDegree) + "°";

            // minute
            double dRemainderDegree = Math.Abs(dValue) - Math.Abs(nDegree);
            // Minutes are truncated, not rounded, so only the seconds field absorbs rounding.
            result += Math.Truncate(dRemainderDegree * 60) + "'";

            // second
            double dRemainderMinute = Math.Abs(dRemainderDegree * 60) - Math.Abs(Math.Truncate(dRemainderDegree * 60));
            // Seconds are rounded to whole numbers, e.g. 0.1 minutes becomes 6".
            result += Math.Round((Math.Abs(dRemainderMinute) * 60)) + "\"";

            // north or south, east or west
            result += direction;

            return result;
        }

        /// <summary>
        /// Formatting is delegated to the content controller, and the result may be null;
        /// CurrentItemHasLocationContext relies on that null.
        /// </summary>
        public string CurrentItemLatitude
        {
            get
            {
                return NPUIGlobals.ContentController.GetItemLatitudeString(CurrentItem.Item);
            }
        }
        public string CurrentItemLongitude
        {
            get
            {
                return NPUIGlobals.ContentController.GetItemLongitudeString(CurrentItem.Item);
            }
        }

        /// <summary>
        /// Toggled by the dialog's advanced-data view and forced back to false whenever CurrentItem
        /// changes.
        /// </summary>
        public bool IsShowingCalendarData
        {
            get
            {
                return _isShowingCalendarData;
            }
            set
            {
                _isShowingCalendarData = value;
                OnPropertyChanged("IsShowingCalendarData");
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the item has no calendar data; otherwise one
        /// NPCalendarItem per entry in the enumeration's order.
        /// </summary>
        public List<NPCalendarItem> CurrentItemCalendarEntries
        {
            get
            {
                // Checking first avoids indexing a CalendarEntries key that does not exist.
                if (!CurItemHasCalendarData)
                    return null;
                IMItem item = CurrentItem.Item;
                List<NPCalendarItem> calItemList = new List<NPCalendarItem>();
                IMEnum entries = (IMEnum)((IMEnumProperty)item.Properties)
                                  ["CalendarEntries",
                                   "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"];
                foreach (IMItem entry in entries)
                {
                    NPCalendarItem calItem = new NPCalendarItem();

                    if (((IMEnumProperty)entry.Properties).KeyExists("Title", "http://sw.nokia.com/MdE"))
                    {
                        calItem.Title = (string)((IMEnumProperty)entry.Properties)["Title", "http://sw.nokia.com/MdE"];
                    }

                    if (((IMEnumProperty)entry.Properties).KeyExists("CalendarType", "http://sw.nokia.com/MdE"))
                    {
                        calItem.Type = MDataStoreUtils.GetIntProperty(entry, "CalendarType", "http://sw.nokia.com/MdE");
                    }

                    if (((IMEnumProperty)entry.Properties).KeyExists("StartTime", "http://sw.nokia.com/MdE"))
                    {
                        // Each field is read only if its key exists, so missing ones keep the
                        // NPCalendarItem defaults; dates use the "d" short-date pattern of the
                        // current culture.
                        calItem.StartTime = ((DateTime)((IMEnumProperty)entry.Properties)["StartTime", "http://sw.nokia.com/MdE"]).ToString("d");
                    }

                    if (((IMEnumProperty)entry.Properties).KeyExists("EndTime", "http://sw.nokia.com/MdE"))
                    {
                        calItem.EndTime = ((DateTime)((IMEnumProperty)entry.Properties)["EndTime", "http://sw.nokia.com/MdE"]).ToString("d");
                    }

                    calItemList.Add(calItem);
                }

                return calItemList;
            }
        }

        /// <summary>
        /// True when the item has LocationEntries or when the latitude string is non-null, so an
        /// item with coordinates but no location entry still counts.
        /// </summary>
        public bool CurrentItemHasLocationContext()
        {
            IMItem item = CurrentItem.Item;
            if (((IMEnumProperty)item.Properties).KeyExists("LocationEntries",
                                      "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"))
                return true;
            // Goes through the property, and therefore through the content controller, each time
            // it is called.
            if (CurrentItemLatitude != null)
                return true;
            return false;
        }

        /// <summary>
        /// Yields at most one string: the Country of the first location entry. The list is empty
        /// when there are no entries or no country.
        /// </summary>
        public List<string> CurrentItemLocationContext
        {
            get
            {
                List<string> lst = new List<string>();
                IMItem item = CurrentItem.Item;
                if (((IMEnumProperty)item.Properties).KeyExists("LocationEntries",
                                          "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"))
                {
                    IMEnum entries = (IMEnum)((IMEnumProperty)CurrentItem.Item.Properties)
                        ["LocationEntries",
                         "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"];
                    if (entries != null && entries.Count > 0)
                    {
                        // Only the first location entry is used, matching
                        // ItemsInSameLocationAsCurrentItem.
                        IMItem locEntry = (IMItem)entries[0];
                        if (locEntry != null)
                        {
                            if (((IMEnumProperty)locEntry.Properties).KeyExists("Country", "http://sw.nokia.com/MdE"))
                            {
                                lst.Add((string)((IMEnumProperty)locEntry.Properties)["Country", "http://sw.nokia.com/MdE"]);
                            }
                        }
                    }
                }
                return lst;
            }
        }

        /// <summary>
        /// Builds a data-store query for items sharing the first location entry's network cell
        /// identifiers. Returns null when the item has no location entries.
        /// </summary>
        public IMEnum ItemsInSameLocationAsCurrentItem()
        {
            IMEnum colSimItems = null;
            IMItem item = CurrentItem.Item;
            if (((IMEnumProperty)item.Properties).KeyExists("LocationEntries",
                                      "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"))
            {
                IMEnum entries = (IMEnum)((IMEnumProperty)CurrentItem.Item.Properties)
                    ["LocationEntries",
                     "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore"];
                if (entries != null && entries.Count > 0)
                {
                    // Zero is the sentinel for "not present", and only positive values are added
                    // to the filter; a stored 0 or a negative value is treated as missing.
                    int iCellID = 0;
                    int iCountryCode = 0;
                    int iLAC = 0;
                    int iNetworkCode = 0;
                    IMItem locEntry = (IMItem)entries[0];
                    if (locEntry != null)
                    {
                        if (((IMEnumProperty)locEntry.Properties).KeyExists("CellID", "http://sw.nokia.com/MdE"))
                        {
                            iCellID = MDataStoreUtils.GetIntProperty(locEntry, "CellID", "http://sw.nokia.com/MdE");
                        }
                        if (((IMEnumProperty)locEntry.Properties).KeyExists("CountryCode", "http://sw.nokia.com/MdE"))
                        {
                            iCountryCode = MDataStoreUtils.GetIntProperty(locEntry, "CountryCode", "http://sw.nokia.com/MdE");
                        }
                        if (((IMEnumProperty)locEntry.Properties).KeyExists("LocationAreaCode", "http://sw.nokia.com/MdE"))
                        {
                            iLAC = MDataStoreUtils.GetIntProperty(locEntry, "LocationAreaCode", "http://sw.nokia.com/MdE");
                        }
                        if (((IMEnumProperty)locEntry.Properties).KeyExists("NetworkCode", "http://sw.nokia.com/MdE"))
                        {
                            iNetworkCode = MDataStoreUtils.GetIntProperty(locEntry, "NetworkCode", "http://sw.nokia.com/MdE");
                        }
                    }

                    // Example: CountryCode 244, LAC 0, NetworkCode 5, CellID 1234 gives
                    // `mt.CountryCode="244" AND mt.NetworkCode="5" AND mt.CellID="1234"`, since
                    // LAC is skipped and " AND " is only inserted after a non-empty prefix.
                    string extraFilter = "";
                    // The "links to LocationContext as mt" clause is put in front of the
                    // conditions whenever at least one of them is present.
                    if (iCountryCode > 0)
                        extraFilter = "mt.CountryCode=\"" + iCountryCode + "\"";
                    if (iLAC > 0)
                    {
                        if (extraFilter.Length > 0)
                            extraFilter += " AND ";
                        extraFilter += "mt.LocationAreaCode=\"" + iLAC + "\"";
                    }
                    if (iNetworkCode > 0)
                    {
                        if (extraFilter.Length > 0)
                            extraFilter += " AND ";
                        extraFilter += "mt.NetworkCode=\"" + iNetworkCode + "\"";
                    }

                    if (iCellID > 0)
                    {
                        if (extraFilter.Length > 0)
                            extraFilter += " AND ";
                        extraFilter += "mt.CellID=\"" + iCellID + "\"";
                    }

                    // When none of the four values is positive, the filter stays empty and
                    // GetItems is called with an empty extra filter.
                    if (extraFilter.Length > 0)
                        extraFilter = "links to LocationContext as mt where " + extraFilter;

                    // Queries "Item*" in the current view's data store with no view-type filter.
                    colSimItems = NPUIGlobals.ContentController.GetItems("Item*",
                                                       extraFilter, "",
                                                       ENPViewTypeFilter.None,
                                                       NPUIGlobals.CurrentView.GetDS());
                }
            }
            // Null both when LocationEntries is absent and when it is empty.
            return colSimItems;
        }

        /// <summary>
        /// Combines the file name with a localised label, e.g. "photo.jpg Properties" if the label
        /// resolves to "Properties".
        /// </summary>
        public string Title
        {
            get
            {
                return CurrentItem.FileInfo.Filename + " " + NPResourceUtilities.GetUIString("IDS_GEN_PROPERTIES_LABEL");
            }
        }

        /// <summary>
        /// Public setter; the section setters below write through it, so IsDirty also notifies on
        /// each section change.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// Setting a section flag overwrites IsDirty with the same value, then announces IsDirty
        /// again after the setter has already done so.
        /// </summary>
        public bool IsFileInfoDirty
        {
            get
            {
                return _isFileInfoDirty;
            }
            set
            {
                _isFileInfoDirty = value;
                IsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }
        public bool IsDateDirty
        {
            get
            {
                return _isDateDirty;
            }
            set
            {
                _isDateDirty = value;
                IsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }
        public bool IsTagsDirty
        {
            get
            {
                return _isTagsDirty;
            }
            set
            {
                _isTagsDirty = value;
                IsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        public bool IsLocationDirty
        {
            get
            {
                return _isLocationDirty;
            }
            set
            {
                _isLocationDirty = value;
                IsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        public bool IsAlbumsDirty
        {
            get
            {
                return _isAlbumsDirty;
            }
            set
            {
                _isAlbumsDirty = value;
                IsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        #endregion

        #endregion

        #region Update display fields preferences
        //-----------------------------------------------
        // Use the following variables,
        // if property sheet needs comment or description
        //-----------------------------------------------
        private bool m_bUseFieldComment = false;
        /// <summary>
        /// Together with m_bUseFieldComment, chooses where the dialog's description text is saved;
        /// both default to false, in which case the text is not saved at all.
        /// </summary>
        private bool m_bUseFieldDescription = false;

        //-------------------------------------------------
        // This function will set comment or description
        //-------------------------------------------------
        public bool UseFieldComment
        {
            // Write-only; when both are set, UseFieldComment takes precedence in
            // OnSaveItemPropertiesChanges.
            set
            {
                m_bUseFieldComment = value;
            }
        }

        /// <summary>
        /// Consulted only when UseFieldComment is false.
        /// </summary>
        public bool UseFieldDescription
        {
            set
            {
                m_bUseFieldDescription = value;
            }
        }
        #endregion

        #region Save items properties changes
        /// <summary>
        /// Does nothing unless at least one section flag is set. After the file check, each dirty
        /// section is saved in a fixed order and its flag is cleared, so a successful save leaves
        /// every flag false.
        /// </summary>
        public void OnSaveItemPropertiesChanges()
        {
            // Reads the section flags, not IsDirty, so the outcome does not depend on which setter
            // ran last.
            if (IsFileInfoDirty || IsDateDirty || IsTagsDirty || IsAlbumsDirty || IsLocationDirty)
            {
                string sFile = null;
                if (((IMEnumProperty)CurrentItem.Item.Properties).KeyExists("URI", "http://sw.nokia.com/MdE"))
                {
                    sFile = Convert.ToString(((IMEnumProperty)CurrentItem.Item.Properties)["URI",
                                                                 "http://sw.nokia.com/MdE"]);
                }
                bool itemMissing = false;
                // Plain-text and SMS items have no backing file, so they skip the existence check
                // entirely.
                string s = Convert.ToString(((IMEnumProperty)CurrentItem.Item.Properties)["ItemType", "http://sw.nokia.com/MdE"]);
                switch (s)
                {
                    case "text/plain":
                    case "application/vnd.nokia.mde.sms":
                        {
                            //nothing here
                            break;
                        }
                    // For other types, a FileMissing property wins; the file system is checked
                    // only when that property is absent or false and the URI is non-empty.
                    default:
                        {
                            // checking for SMS-migrated items - has no on-device file                            
                            if (((IMEnumProperty)CurrentItem.Item.Properties).KeyExists("FileMissing", "http://www.nokia.com/Me2e/ns/datastore"))
                            {
                                itemMissing = Convert.ToBoolean(((IMEnumProperty)CurrentItem.Item.Properties)["FileMissing", "http://www.nokia.com/Me2e/ns/datastore"]);
                            }


                            // An item with no URI key, or an empty one, is treated as present.
                            if (!itemMissing)
                            {
                                if (sFile != null && sFile.Length > 0)
                                    itemMissing = !System.IO.File.Exists(sFile);
                            }

                        }
                        break;

                }
                // Aborts before any write and keeps the dirty flags, so the user's edits stay
                // pending in the dialog.
                if (itemMissing)
                {
                    NPMessageBox.Show(NPUIGlobals.MainWindow,
                                    sFile + " " + NPResourceUtilities.GetUIString("IDS_CANNOT_BE_FOUND"),
                                    NPResourceUtilities.GetUIString("IDS_MSG_LBUI_ERROR_TITLE"),
                                    MessageBoxButton.OK,
                                    ENPMessageBoxIcon.IconExclamation);

                    // The message shows the URI, which is null when the URI key is absent.
                    return;
                }

                // Title always comes from txtTitle; txtDescription goes to Comment or Description
                // according to the field preference, then one UpdateItem writes the item.
                if (IsFileInfoDirty)
                {
                    CurrentItem.Title = _dlg.txtTitle.Text;
                    // If neither preference is set, the description text is ignored while the
                    // title is still saved.
                    if (m_bUseFieldComment)
                    {
                        CurrentItem.Comment = _dlg.txtDescription.Text;
                    }
                    else if (m_bUseFieldDescription)
                    {
                        CurrentItem.Description = _dlg.txtDescription.Text;
                    }
                    NPUIGlobals.ContentController.UpdateItem(CurrentItem, NPUIGlobals.CurrentView.GetDS());
                    IsFileInfoDirty = false;
                }
                // Wraps the single item in a collection because the batch-edit routine works on
                // selections.
                if (IsDateDirty)
                {
                    ObservableCollection<NPObject> selItems = new ObservableCollection<NPObject>();
                    selItems.Add(CurrentItem);
                    SaveItemDateTime(selItems);
                    IsDateDirty = false;
                }
                // Location tags are saved before content tags; both diff the dialog text against
                // the values captured by the dialog.
                if (IsTagsDirty)
                {
                    SaveLocationTagsData();
                    SaveContentTagsData();
                    IsTagsDirty = false;
                }
                // Albums run after tags; any newly created albums are filled later on the
                // dispatcher.
                if (IsAlbumsDirty)
                {
                    SaveAlbumsData();
                    IsAlbumsDirty = false;
                }
                if (IsLocationDirty)
                {
                    SaveLocationContextData();
                    IsLocationDirty = false;
                }
            }
        }


        /// <summary>
        /// Passes the dialog's three modes (set to a date and time, move forward or move back by
        /// days, hours and minutes) as raw text to the batch-edit controller, which does the
        /// parsing and applies the change.
        /// </summary>
        private void SaveItemDateTime(ObservableCollection<NPObject> selItems)
        {
            NPBatchEditController.SaveItemDateTime(selItems,
              _dlg.set_to.IsChecked.Value,
              _dlg.set_to_date.Text,
              _dlg.set_to_time.Text,
              _dlg.move_forward.IsChecked.Value,
              _dlg.move_forward_days.Text,
              _dlg.move_forward_hours.Text,
              _dlg.move_forward_minutes.Text,
              _dlg.move_backward.IsChecked.Value,
              _dlg.move_back_days.Text,
              _dlg.move_back_hours.Text,
              _dlg.move_back_minutes.Text,
              _dlg.Title
              );
        }

        /**
         * Save location tags
         * diff between the location tags in the property and original tags, */
        private void SaveLocationTagsData()
        {
            // The dialog's original tags and the edited text are both split into lists, so the
            // diff works on whole tag strings.
            List<string> orgLocationTags = StringUtilities.StringToList(_dlg.GetOriginalLocationTags());
            List<string> newLocationTags = StringUtilities.StringToList(_dlg.location_tags.Text);
            // The first diff gives tags to detach from this item and the second gives tags to
            // attach; e.g. original "beach, sun" and edited "sun, city" detach beach and attach
            // city.
            var missingTags = StringUtilities.MissingStrings(orgLocationTags, newLocationTags);
            List<string> guids = new List<string>();
            guids.Add(CurrentItem.GUID);
            foreach (var tag in missingTags)
            {
                NPUIGlobals.TagController.DetachLocationTagToItems(tag, guids);
            }
            // Detaching runs before attaching, each with a one-GUID list holding the current item.
            missingTags = StringUtilities.MissingStrings(newLocationTags, orgLocationTags);
            foreach (var tag in missingTags)
            {
                NPUIGlobals.TagController.AttachLocationTagToItems(tag, guids);
            }
        }

        /**
         * Save content tags
         * diff between the content tags in the property and original tags, */
        private void SaveContentTagsData()
        {

            // Same diff as the location tags, applied through the content-tag calls of the tag
            // controller.
            List<string> orgContentTags = StringUtilities.StringToList(_dlg.GetOriginalContentTags());
            List<string> newContentTags = StringUtilities.StringToList(_dlg.content_tags.Text);
            // Tags present in both lists are neither detached nor attached.
            var missingTags = StringUtilities.MissingStrings(orgContentTags, newContentTags);
            List<string> guids = new List<string>();
            guids.Add(CurrentItem.GUID);
            foreach (var tag in missingTags)
            {
                NPUIGlobals.TagController.DetachContentTagToItems(tag, guids);
            }
            missingTags = StringUtilities.MissingStrings(newContentTags, orgContentTags);
            foreach (var tag in missingTags)
            {
                NPUIGlobals.TagController.AttachContentTagToItems(tag, guids);
            }


        }
        /**
         * Save albums 
         * diff between the albums in the property and original albums, */
        private void SaveAlbumsData()
        {
            // Diffs the album names; names not among the existing PC albums are created first and
            // handled later, because the item can only be added once the new album exists in the
            // source list.
            List<string> orgAlbums = StringUtilities.StringToList(_dlg.GetOriginalAlbums());
            List<string> newAlbums = StringUtilities.StringToList(_dlg.belongs_to_albums.Text);
            List<string> GUIDs = new List<string>();
            GUIDs.Add(CurrentItem.GUID);
            // Example: original "A, B", edited "B, C" gives missingAlbums {A} and newlyAdded {C}.
            // If no album C exists, it is created, moved to newAlbumsList and dropped from
            // newlyAdded.
            var missingAlbums = StringUtilities.MissingStrings(orgAlbums, newAlbums);
            var newlyAdded = StringUtilities.MissingStrings(newAlbums, orgAlbums);
            var albums = NPUIGlobals.Sources.PCSource.Albums;
            List<string> newAlbumsList = new List<string>();
            //adding new albums
            bool bExists;
            // Name matching is exact and case-sensitive against the PC source album names.
            foreach (var newAlbum in newlyAdded)
            {
                bExists = false;
                foreach (NPPCAlbumSourceItem album in albums)
                {
                    if (newAlbum == album.Name)
                    {
                        bExists = true;
                        break;
                    }
                }
                if (!bExists)
                {
                    NPUIGlobals.Sources.AddNewPCAlbum(newAlbum);
                    newAlbumsList.Add(newAlbum);
                }
            }
            // Removing the created names keeps the synchronous loop from searching for albums that
            // are filled by the deferred pass.
            if(newAlbumsList.Count > 0)
            {
                foreach (var coll in newAlbumsList)
                {
                    newlyAdded.Remove(coll);
                }
            }

            // Makes one pass over the existing PC albums, removing the item from albums that were
            // dropped and adding it to albums that were added.
            foreach (NPPCAlbumSourceItem album in NPUIGlobals.Sources.PCSource.Albums)
            {
                // Stops the scan early once every pending name has been handled; names with no
                // matching album simply remain in the lists.
                if (missingAlbums.Count <= 0 && newlyAdded.Count <= 0)
                {
                    break;
                }
                if (missingAlbums.Contains(album.Name))
                {
                    album.RemoveAlbumItem(GUIDs);
                    missingAlbums.Remove(album.Name);
                }
                else if (newlyAdded.Contains(album.Name))
                {
                    album.AddItemsFromGUIDs(GUIDs);
                    newlyAdded.Remove(album.Name);
                }
            }

            // New PC albums are populated after a short delay - add the item
            // to them once the dispatcher gets to background work.
            NPUIGlobals.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Threading.ThreadStart(delegate()
                {
                    // Runs at Background priority and reads the album list again, so albums
                    // created above are found if they have been populated by then; errors are only
                    // logged.
                    try
                    {
                        foreach (NPPCAlbumSourceItem album in NPUIGlobals.Sources.PCSource.Albums)
                        {
                            // Each created album receives the item at most once, because its name
                            // is removed after the add.
                            if (newAlbumsList.Count <= 0)
                            {
                                break;
                            }
                            if (newAlbumsList.Contains(album.Name))
                            {
                                album.AddItemsFromGUIDs(GUIDs);
                                newAlbumsList.Remove(album.Name);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    }
                }));

        }
        /**
         * Save locations 
         * diff between the locations in the property and original locations, */
        private void SaveLocationContextData()
        {
        }
        #endregion
    }
}
