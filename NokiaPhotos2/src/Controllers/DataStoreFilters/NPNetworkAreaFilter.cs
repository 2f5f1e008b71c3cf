/*
 * Narrows a set of items to those whose LocationContext has the same cell, country, network and
 * location-area codes as the first selected item's LocationContext. GetQuery reads the current
 * selection, looks up that item's LocationContext links in the current view's data store and
 * builds a query string from them. FilterItems adds a GUID restriction for the given items and
 * runs the query through the content controller. It then keeps matching items in their input
 * order. An empty query leaves the items unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.NPResources;
namespace Nokia.NokiaPhotos.Controllers.DataStoreFilters
{
    class NPNetworkAreaFilter : INPDatastoreFilter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string GetItemType(ENPViewTypeFilter view)
        {
            return "";
        }

        public string GetQuery(ENPViewTypeFilter view)
        {
            List<string> selection = NPUIGlobals.GetCurrentSelection();
            string query = "";
            // Only the first selected GUID is used. With no selection the query stays empty, and
            // FilterItems then returns its input untouched.
            if (selection.Count > 0)
            {
                string itemGuid = selection[0];
                string locationContextRelationQuery = "links from Item as myItem where myItem.GUID=\"" + itemGuid + "\"";
                // Only the first LocationContext found is used. If none exist the query stays
                // empty.
                IMEnum locationContextItems = NPUIGlobals.CurrentView.GetDS().Get("LocationContext", locationContextRelationQuery, "");
                if (locationContextItems.Count > 0)
                {
                    int cellId = MDataStoreUtils.GetIntProperty((locationContextItems[0] as IMItem), "CellID", "http://sw.nokia.com/MdE");
                    // For example, CellID 1234 gives "links to LocationContext as myLoc where
                    // myLoc.CellID=1234", and each later code is appended with " and ".
                    query += "links to LocationContext as myLoc where myLoc.CellID=" + cellId;
                    if ((locationContextItems[0] as IMItem).Properties.KeyExists("CountryCode", "http://sw.nokia.com/MdE"))
                    {
                        int countryCode = MDataStoreUtils.GetIntProperty((locationContextItems[0] as IMItem), "CountryCode", "http://sw.nokia.com/MdE");
                        query += " and myLoc.CountryCode=" + countryCode;
                    }
                    else
                    {
                        // A missing code becomes an ISNULL condition instead of an equality, so
                        // all three codes always appear in the query.
                        query += " and myLoc.CountryCode ISNULL";
                    }

                    if ((locationContextItems[0] as IMItem).Properties.KeyExists("NetworkCode", "http://sw.nokia.com/MdE"))
                    {
                        int networkCode = MDataStoreUtils.GetIntProperty((locationContextItems[0] as IMItem), "NetworkCode", "http://sw.nokia.com/MdE");
                        query += " and myLoc.NetworkCode=" + networkCode;
                    }
                    else
                    {
                        query += " and myLoc.NetworkCode ISNULL";
                    }

                    if ((locationContextItems[0] as IMItem).Properties.KeyExists("LocationAreaCode", "http://sw.nokia.com/MdE"))
                    {
                        int lac = MDataStoreUtils.GetIntProperty((locationContextItems[0] as IMItem), "LocationAreaCode", "http://sw.nokia.com/MdE");
                        query += " and myLoc.LocationAreaCode=" + lac;
                    }
                    else
                    {
                        query += " and myLoc.LocationAreaCode ISNULL";
                    }
                }
            }
            return query;
        }

        public string GetDescription(ENPViewTypeFilter view)
        {
            return NPResourceUtilities.GetUIString("IDS_FROM_SAME_NETWORK_AREA");
        }

        public bool IsSystemFilter
        {
            get { return false; }
        }

        public IMEnum FilterItems(IMEnum items, ENPViewTypeFilter view)
        {
            string filterQuery = GetQuery(view);
            // An empty query means there is no selection or no location context, so every item
            // passes, not only albums.
            if (filterQuery == "")
            {
                return items;
            }
            // Restricts the search to the GUIDs of the incoming items, so the result is a subset
            // of them.
            filterQuery = filterQuery + " AND Item.GUID in " + MDataStoreUtils.GetGuidsForQuery(items);
            IMEnum itemsToReturn = new MEnumClass();
            IMEnum itemsInResult = NPUIGlobals.ContentController.GetItems("Item.GUID", filterQuery, "", ENPViewTypeFilter.None, NPUIGlobals.CurrentView.GetDS());
            foreach (IMItem item in items)
            {
                // Albums are kept without any location check once a query exists.
                if (item.SchemaType == "Album")
                {
                    itemsToReturn.Add(item, Type.Missing);
                    continue;
                }

                // Scans every result for each item. An item is added once for each result that has
                // the same GUID.
                foreach (IMItem result in itemsInResult)
                {
                    if (item.GUID == result.GUID)
                    {
                        itemsToReturn.Add(item, Type.Missing);
                    }
                }
            }

            return itemsToReturn;
        }
    }
}
