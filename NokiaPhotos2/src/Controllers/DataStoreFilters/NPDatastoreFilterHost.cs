/*
 * Keeps an ordered list of datastore filters and combines them, for one view type, into a query
 * string, a selection list, a description or a filtered item set. Filters are added, removed or
 * replaced one at a time, or cleared in bulk. Each of these calls asks the main window to refresh
 * its filter-dependent column. Each also raises PropertyChanged with one of the host's change
 * names, unless the public _notify flag is false. The host subscribes to every stored filter's own
 * PropertyChanged and forwards the filter's property name unchanged. Bulk clears turn _notify off
 * so each removal stays silent, then raise a single FILTER_CLEARED at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Controllers.DataStoreFilters
{
    public class NPDatastoreFilterHost : INPDatastoreFilterHost, INotifyPropertyChanged, IDisposable
    {
        #region constants
        /// <summary>
        /// FILTER_ADDED, FILTER_REMOVED, FILTER_CLEARED and FILTER_CHANGED are sent as the
        /// PropertyName of this host's PropertyChanged event. They describe how the filter list
        /// changed rather than naming a real property.
        /// </summary>
        public const string FILTER_ADDED    = "FilterAdded";
        public const string FILTER_REMOVED  = "FilterRemoved";
        public const string FILTER_CLEARED  = "FiltersCleared";
        public const string FILTER_CHANGED  = "FiltersChanged";
        public const string FILTER_CHANGED_ITEMTYPE = "FilterChangedItemType";
        #endregion

        #region Static Conversion Methods
      
        /// <summary>
        /// OrganizeView and MapView both map to Organize, so they get identical filtering. Any view
        /// type not listed in the switch falls through to the ArgumentException.
        /// </summary>
        public static ENPViewTypeFilter NPViewTypeToNPViewTypeFilter(ENPViewType view)
        {
            switch (view)
            {
                case ENPViewType.OrganizeView:
                case ENPViewType.MapView:
                    return ENPViewTypeFilter.Organize;
                case ENPViewType.TimelineView:
                    return ENPViewTypeFilter.Timeline;
                case ENPViewType.FullscreenView:
                    return ENPViewTypeFilter.Fullscreen;
                case ENPViewType.DetailedView:
                    return ENPViewTypeFilter.DetailView;
            }

            throw new ArgumentException(string.Format("NPDatastoreFilterHost.NPViewTypeTONPViewTypeFilter(): No implementation for ViewType {0}", view.ToString()));
        }
        #endregion

        #region Private Member Variables
        /// <summary>
        /// List order is the order in which queries, selections and descriptions are joined and in
        /// which FilterItems applies filters. ReplaceFilter appends the new filter at the end
        /// rather than putting it in the old one's slot.
        /// </summary>
        List<INPDatastoreFilter> _filters = new List<INPDatastoreFilter>();
        /// <summary>
        /// When false, add, remove and replace skip their own PropertyChanged. Bulk clears set it
        /// false for their loop and true again afterwards. Events forwarded by
        /// filter_PropertyChanged ignore this flag.
        /// </summary>
        public bool _notify = true;
        #endregion

        /// <summary>
        /// A filter already in the list (by Contains, so by Equals) returns false and is not
        /// subscribed twice. The filter must be non-null, because its event is subscribed before it
        /// is stored.
        /// </summary>
        public bool AddFilter(INPDatastoreFilter filter)
        {
            bool filterAdded = false;

            if (!_filters.Contains(filter))
            {
                filter.PropertyChanged += new PropertyChangedEventHandler(filter_PropertyChanged);
                _filters.Add(filter);

                if (_notify)
                {
                    OnFiltersChanged(FILTER_ADDED);
                }

                filterAdded = true;
            }

            //to update the third column items(tags, cameras, date... ), which layout depends on the size of column
            if (NPUIGlobals.MainWindow != null)
            {
                // This runs whether or not the list changed and regardless of _notify, so a bulk
                // clear calls it once per removed filter.
                NPUIGlobals.MainWindow.FilteringChanged();
            }

            return filterAdded;
        }

        /// <summary>
        /// A null or unknown filter leaves the list untouched and returns false. Unsubscribing with
        /// a fresh delegate instance works because delegate removal matches by target and method.
        /// </summary>
        public bool RemoveFilter(INPDatastoreFilter filter)
        {
            bool filterRemoved = false;

            if (filter != null &&
                 _filters.Contains(filter))
            {
                filter.PropertyChanged -= new PropertyChangedEventHandler(filter_PropertyChanged);
                _filters.Remove(filter);

                if (_notify)
                {
                    OnFiltersChanged(FILTER_REMOVED);
                }

                filterRemoved = true;
            }

            //to update the third column items(tags, cameras, date... ), which layout depends on the size of column
            if (NPUIGlobals.MainWindow != null)
            {
                NPUIGlobals.MainWindow.FilteringChanged();
            }

            return filterRemoved;
        }

        /// <summary>
        /// The swap happens only when oldFilter is present; otherwise newFilter is not added
        /// either. newFilter is not checked for null or for already being in the list. One
        /// FILTER_CHANGED is raised in place of a removed/added pair.
        /// </summary>
        public bool ReplaceFilter(INPDatastoreFilter oldFilter, INPDatastoreFilter newFilter)
        {
            bool filterReplaced = false;

            if (oldFilter != null &&
                 _filters.Contains(oldFilter))
            {
                oldFilter.PropertyChanged -= new PropertyChangedEventHandler(filter_PropertyChanged);
                _filters.Remove(oldFilter);

                newFilter.PropertyChanged += new PropertyChangedEventHandler(filter_PropertyChanged);
                _filters.Add(newFilter);

                if (_notify)
                {
                    OnFiltersChanged(FILTER_CHANGED);
                }

                filterReplaced = true;
            }

            //to update the third column items(tags, cameras, date... ), which layout depends on the size of column
            if (NPUIGlobals.MainWindow != null)
            {
                NPUIGlobals.MainWindow.FilteringChanged();
            }

            return filterReplaced;
        }

        /// <summary>
        /// Clears the non-system filters of the given type.
        /// </summary>
        /// <param name="type">Type of the filters to clear.</param>
        /// <param name="notifyIt">If true, listeners are notified about the change.</param>
        /// <returns>True if filters were cleared and listeners notified.</returns>
        public bool ClearFiltersByType(Type type, bool notifyIt)
        {
            // Matching uses the exact runtime type, so subclasses of type are kept. System filters
            // are always kept.
            bool filtersCleared = false;

            if (_filters.Count > 0)
            {
                _notify = false;

                bool reallyCleared = false;

                for (int i = 0; i < _filters.Count; i++)
                {
                    if (!_filters[i].IsSystemFilter && _filters[i].GetType() == type)
                    {
                        // i-- takes effect after _filters[i] is read, so the matched item is
                        // removed and the index steps back; the loop's ++ then lands on the
                        // element that slid into slot i. Example: with [Sys, X, Y], where X and Y
                        // match, X is removed at i=1, then i=1 is checked again and Y is removed.
                        RemoveFilter(_filters[i--]);
                        reallyCleared = true;
                    }
                }

                _notify = true;

                // With notifyIt false, filters can be removed with no PropertyChanged at all, and
                // the method still returns false.
                if (reallyCleared && notifyIt)
                {
                    OnFiltersChanged(FILTER_CLEARED);
                    filtersCleared = true;
                }
            }

            return filtersCleared;
        }

        /// <summary>
        /// Clears the filters.
        /// </summary>
        /// <param name="clearAll">If true, clears all filters.</param>
        /// <returns>True if filters were cleared, false if nothing was to clear.</returns>
        public bool ClearFilters(bool clearAll)
        {
            // The result is true whenever the list was non-empty on entry, even when clearAll is
            // false and only system filters were present, so nothing was removed. FILTER_CLEARED
            // is raised only when something was actually removed.
            bool filtersCleared = false;
            bool reallyCleared = false;

            if (_filters.Count > 0)
            {
                _notify = false;

                if (clearAll)
                {
                    // clearAll removes system filters too. Always removing index 0 until the list
                    // is empty avoids index shifting.
                    while (_filters.Count > 0)
                    {
                        RemoveFilter(_filters[0]);
                        reallyCleared = true;
                    }
                }
                else
                {
                    for (int i = 0; i < _filters.Count; i++)
                    {
                        if (!_filters[i].IsSystemFilter)
                        {
                            RemoveFilter(_filters[i--]);
                            reallyCleared = true;
                        }
                    }
                }

                _notify = true;

                if (reallyCleared)
                {
                    OnFiltersChanged(FILTER_CLEARED);
                }
                
                filtersCleared = true;
            }

            return filtersCleared;
        }

        /// <summary>
        /// Return true or false if the host has any filters that can be applied
        /// to the specified viewtype.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public bool IsFiltered(ENPViewTypeFilter view)
        {
            // System filters never count. A filter counts when its query for the view is non-null,
            // so an empty query string still marks the view as filtered, whereas GetQuery skips
            // blank queries.
            for (int i = 0; i < _filters.Count; i++)
            {
                if (!_filters[i].IsSystemFilter &&
                     (_filters[i].GetQuery(view) != null))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Is item type filtered.
        /// </summary>
        /// <param name="item">Item to check.</param>
        /// <param name="view">View to check in.</param>
        /// <returns></returns>
        public bool IsItemTypeFiltered(IMItem item, ENPViewTypeFilter view)
        {
            // Only the first NPItemTypeFilter in the list is consulted, and its answer is returned
            // directly. With none present, the item is treated as not filtered.
            for (int i = 0; i < _filters.Count; i++)
            {
                if (_filters[i] is NPItemTypeFilter)
                {
                    return ((_filters[i] as NPItemTypeFilter).IsFiltered(item, view) );
                }
            }
            return false;
        }

        public string GetSelections(ENPViewTypeFilter view)
        {
            StringBuilder retVal = new StringBuilder();

            foreach (INPDatastoreFilter filter in _filters)
            {
                // The System view takes only system filters. None takes none. Every other view
                // takes all filters.
                if ((filter.IsSystemFilter && view == ENPViewTypeFilter.System) ||
                    (view != ENPViewTypeFilter.System && view != ENPViewTypeFilter.None))
                {
                    // A filter whose item type is empty adds nothing to the list.
                    if (filter.GetItemType(view).Length > 0)
                    {
                        retVal.Append(filter.GetItemType(view));
                        retVal.Append(", ");
                    }
                }
            }

            // Strips the trailing ", " left by the loop, so "Tags, Cameras, " becomes "Tags,
            // Cameras". Any appended entry adds at least two characters, so this check only skips
            // the empty result.
            if (retVal.Length > 1)
            {
                retVal.Remove(retVal.Length - 2, 2);
            }

            return retVal.ToString();
        }

        public string GetQuery(ENPViewTypeFilter view)
        {
            StringBuilder retVal = new StringBuilder();
            string qry;

            foreach (INPDatastoreFilter filter in _filters)
            {
                if ((filter.IsSystemFilter && view == ENPViewTypeFilter.System) ||
                    (view != ENPViewTypeFilter.System && view != ENPViewTypeFilter.None))
                {
                    qry = filter.GetQuery(view);

                    // Null or whitespace-only queries are skipped so they leave no empty AND term.
                    if (qry != null && qry.Trim().Length > 0)
                    {
                        retVal.Append(" ");
                        retVal.Append(qry);
                        retVal.Append(" AND");
                    }
                }
            }

            // Each kept query adds " q AND", so queries a and b build " a AND b AND", and cutting
            // the trailing " AND" gives " a AND b". The leading space stays. With no queries the
            // result is an empty string.
            if (retVal.Length > " AND".Length)
            {
                retVal.Remove(retVal.Length - " AND".Length, " AND".Length);
            }
            
            return retVal.ToString();
        }

        public string GetDescription(ENPViewTypeFilter view)
        {
            StringBuilder retVal = new StringBuilder();
            string desc;

            foreach (INPDatastoreFilter filter in _filters)
            {
                if ((filter.IsSystemFilter && view == ENPViewTypeFilter.System) ||
                    (view != ENPViewTypeFilter.System && view != ENPViewTypeFilter.None))
                {
                    desc = filter.GetDescription(view);

                    if (desc != null && desc.Length > 0)
                    {
                        // Trailing spaces, commas, periods and tabs are trimmed from each
                        // description before joining with " and ". For example, "Tagged beach."
                        // and "Taken with camera," give "Tagged beach and Taken with camera".
                        retVal.Append(desc.TrimEnd(" ,.\t".ToCharArray()));
                        retVal.Append(" and ");
                    }
                }
            }

            if (retVal.Length > " and ".Length)
            {
                retVal.Remove(retVal.Length - " and ".Length, " and ".Length);
            }

            return retVal.ToString();
        }

        /// <summary>
        /// Filters are chained in list order, each receiving the previous filter's output, and the
        /// rest are skipped once a result is empty. Unlike the string builders, every filter is
        /// applied regardless of system status, even for System or None views. An empty input is
        /// returned unchanged.
        /// </summary>
        public IMEnum FilterItems(IMEnum items, ENPViewTypeFilter view)
        {
            IMEnum retVal = items;

            foreach (INPDatastoreFilter filter in _filters)
            {
                if (retVal.Count <= 0)
                {
                    break;
                }

                retVal = filter.FilterItems(retVal, view);
            }

            return retVal;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void OnFiltersChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs( prop ));
            }
        }

        /// <summary>
        /// A filter's own change is forwarded under the filter's property name, so the name alone
        /// does not show that it came from a filter. _notify is not consulted here.
        /// </summary>
        protected void filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnFiltersChanged(e.PropertyName);
        }

        #region IDisposable Members

        /// <summary>
        /// Removes every filter, system ones included, so the host no longer holds handlers on
        /// them. _notify is left false, so later add, remove or replace calls on this host raise no
        /// PropertyChanged; the main window refresh still runs for each removal.
        /// </summary>
        public void Dispose()
        {
            if (_filters != null && _filters.Count > 0)
            {
                _notify = false;

                while (_filters.Count > 0)
                {
                    RemoveFilter(_filters[0]);
                }
            }
        }

        #endregion
    }
}
