/*
 * Keeps a list of tags chosen by the user and turns it into a datastore query clause, a readable
 * description and a filtered item set. AddToQuery, RemoveFromQuery and ClearFilter change this
 * shared list and raise PropertyChanged with a label that tells listeners what happened, rather
 * than the name of a real property. GetQuery builds one linked-tag condition per tag and joins
 * them with AND. FilterItems runs that query against the datastore, limited to the GUIDs of the
 * items it was given. Both the query and the description stop after MAX_SELECTED_TAGS tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.NokiaPhotos.NPResources;
using Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Controllers.DataStoreFilters
{
    public class NPTagFilter : INPDatastoreFilter, INotifyPropertyChanged
    {
        //QUERY elements
        private const string logicOp = " AND ";
        /// <summary>
        /// Caps how many tags GetQuery and GetDescription take from the list; AddToQuery itself
        /// accepts any number.
        /// </summary>
        public static readonly int MAX_SELECTED_TAGS = 14;
        private const string queryInstance = "NPTagFilter";
       
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the string passed is an event
        /// label such as "FiltersChanged", not a property of this class.
        /// </summary>
        protected void OnPropertyChanged(string prop)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }


        private List<NPTagData> tagsInFilter = new List<NPTagData>();
        
        public void ClearFilter()
        {
            tagsInFilter.Clear();
            OnPropertyChanged("FiltersCleared");
        }

        public bool IsFiltered()
        {
            if (tagsInFilter.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// A null tag is refused with false. Any other tag is appended, duplicates included, and a
        /// caller can pass notify as false for several tags and then raise one change through
        /// NotifyChange.
        /// </summary>
        public bool AddToQuery(NPTagData tagToAdd, bool notify)
        {
            if (tagToAdd == null)
            {
                return false;
            }

            tagsInFilter.Add(tagToAdd);
            
            if (notify)
                OnPropertyChanged("FiltersChanged");
            return true;
        }

        /// <summary>
        /// Returns true for any non-null tag, even one that was not in the list, since the result
        /// of List.Remove is not checked.
        /// </summary>
        public bool RemoveFromQuery(NPTagData tagToRemove, bool notify)
        {
            if (tagToRemove == null)
            {
                return false;
            }
            tagsInFilter.Remove(tagToRemove);
            
            if (notify)
                OnPropertyChanged("FilterRemoved");
            return true;
        }

        public void NotifyChange()
        {
            OnPropertyChanged("FiltersChanged");
        }

        /// <summary>
        /// Returns the live list, so callers that change it directly raise no change notification.
        /// </summary>
        public List<NPTagData> TagsInFilter
        {
            get
            {
                return tagsInFilter;
            }
        }

        public string GetItemType(ENPViewTypeFilter view)
        {
            return "";
        }

        /// <summary>
        /// Returns null when no tags are set.
        /// </summary>
        public string GetQuery(ENPViewTypeFilter view)
        {
            string returnStr = null;
            if (tagsInFilter.Count > 0)
            {
                int counter = 0;
                // Each tag gets its own alias, NPTagFilter0, NPTagFilter1 and so on, so every
                // condition binds a separate tag link and an item must be linked to all the tags.
                // For a content tag "Beach" followed by a location tag, the result starts "(links
                // to Tag as NPTagFilter0 where NPTagFilter0.Title LIKE "Beach" AND
                // NPTagFilter0.ItemType="application/vnd.nokia.mde.tag") AND (links to Tag as
                // NPTagFilter1 ...".
                foreach (NPTagData data in tagsInFilter)
                {
                    string itemType = "";
                    // Any tag type other than ContentTag is queried as a location tag.
                    if (data.TagType == ENPTagType.ContentTag)
                    {
                        itemType = "application/vnd.nokia.mde.tag";
                    }
                    else
                    {
                        itemType = "application/vnd.nokia.nokiaphotos.locationtag"; 
                    }
                    // The title is escaped before it goes inside the quoted LIKE pattern.
                    string tagTitle = MDataStoreUtils.DataStore.Tools.QueryStringEscape(data.Title);
                    returnStr += "(links to Tag as " + queryInstance + counter;
                    returnStr += " where " + queryInstance + counter + ".Title LIKE \"" + tagTitle + "\"";
                    // The post-increment moves to the next alias number only after its last use in
                    // this clause.
                    returnStr += " AND " + queryInstance + counter++ + ".ItemType=\"" + itemType + "\") ";
                    returnStr += logicOp;
                    if(counter >=MAX_SELECTED_TAGS)
                    {
                        break;
                    }
                }
                // Strips the " AND " left after the last clause.
                returnStr = returnStr.Remove(returnStr.Length - logicOp.Length);
            }
            return returnStr;
        }

        /// <summary>
        /// The singular or plural prefix follows the full tag count, even when the list of titles
        /// is cut at MAX_SELECTED_TAGS. With tags "Beach" and "Paris" the result is the plural
        /// prefix followed by " Beach, Paris". With no tags it is an empty string.
        /// </summary>
        public string GetDescription(ENPViewTypeFilter view)
        {
            string returnStr = "";            
            if (tagsInFilter.Count > 0)
            {
                if (tagsInFilter.Count == 1)
                    returnStr = NPResourceUtilities.GetUIString("IDS_SINGULAR_ITEM_TO_TAG");
                else
                    returnStr = NPResourceUtilities.GetUIString("IDS_PLURAL_ITEM_TO_TAG");
                int counter = 0;
                foreach (NPTagData data in tagsInFilter)
                {
                    returnStr += " " + data.Title + ",";
                    if(++counter >=MAX_SELECTED_TAGS)
                    {
                        break;
                    }
                }
                // Removes the comma after the last title.
                returnStr = returnStr.TrimEnd(',');   
            }
            return returnStr;
        }

        public bool IsSystemFilter
        {
            get { return false; }
        }

        /// <summary>
        /// With no tags the input enumeration itself is returned. Otherwise album items are kept as
        /// they are, and any other item is kept when its GUID appears in the datastore result for
        /// the tag query, which is limited to the GUIDs of the input items. Matching is a nested
        /// loop over both sets.
        /// </summary>
        public IMEnum FilterItems(IMEnum items,ENPViewTypeFilter view)
        {
            if (tagsInFilter.Count == 0)
                return items;
            string query = GetQuery(view);
            query = query + " AND Item.GUID in " + MDataStoreUtils.GetGuidsForQuery(items);
            IMEnum retList = new MEnumClass();
            IMEnum datastoreItems = NPUIGlobals.ContentController.GetItems("Item.GUID", query, "", ENPViewTypeFilter.None, MDataStoreUtils.DataStore);
            foreach (IMItem item in items)
            {
                if (item.SchemaType == "Album")
                {
                    retList.Add(item, Type.Missing);
                }
                else
                {
                    foreach (IMItem dataItem in datastoreItems)
                    {
                        if (item.GUID == dataItem.GUID)
                        {
                            retList.Add(item, Type.Missing);
                        }
                    }
                }
            }
            return retList;
        }
    }
}
