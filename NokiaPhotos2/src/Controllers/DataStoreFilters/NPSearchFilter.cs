/*
 * Restricts a datastore view to a fixed set of item GUIDs given at construction. It does this in
 * two ways: as a query clause and as an in-memory filter over an item enumeration. The query
 * string is built on the first request and cached, so later changes to the GUID list don't reach
 * it, while FilterItems reads the list on every call. Setting Description formats the value
 * through a localized template and raises a change notification named "FiltersChanged" rather than
 * the property's own name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.NPResources;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Controllers.DataStoreFilters
{
    class NPSearchFilter : INPDatastoreFilter, INotifyPropertyChanged
    {
        private List<string> _guids;
        private string _description;
        private string _query;

        public NPSearchFilter(List<string> guids)
        {
            this._guids = guids;
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                try
                {
                    // If the resource template is missing or malformed, String.Format throws and
                    // the description falls back to an empty string; the notification fires in
                    // both cases.
                    _description = String.Format(NPResourceUtilities.GetUIString("IDS_SEARCH_FILTER_DESCRIPTION"), value);
                }
                catch (Exception)
                {
                    _description = "";
                }
                OnPropertyChanged("FiltersChanged");
            }
        }

        public string GetItemType(ENPViewTypeFilter view)
        {
            return "";
        }

        public string GetQuery(ENPViewTypeFilter view)
        {
            // Built only once: the GUID property name, then " IN ", then whatever list text
            // GetGuidsForQuery produces for the stored GUIDs.
            if (_query == null)
            {
                StringBuilder sb = new StringBuilder(NPConstants.NPItemPropertyGuid);
                sb.Append(" IN ");
                sb.Append(MDataStoreUtils.GetGuidsForQuery(this._guids));
                this._query = sb.ToString();
            }
            return _query;
        }

        public string GetDescription(ENPViewTypeFilter view)
        {
            return this._description;
        }

        public bool IsSystemFilter
        {
            get { return false; }
        }

        public IMEnum FilterItems(IMEnum items, ENPViewTypeFilter view)
        {
            IMEnum filteredItems = new MEnumClass();
            // Keeps items in input order; membership is a linear List.Contains scan, so the cost
            // grows with selection size times item count.
            foreach (IMItem item in items)
            {
                if (this._guids.Contains(item.GUID))
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

    }
}
