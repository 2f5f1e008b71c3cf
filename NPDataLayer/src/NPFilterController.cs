/*
 * Turns the current browse and search choices into one query string for the item datastore.
 * Callers set the album, folder, keyword, tag and same-network-area choices through the
 * properties, each held in its own NPFilterData, and set the visible item types through ItemTypes.
 * GetFilter joins the item-type, optional geo, album, folder, keyword, tag and network-area
 * clauses with AND. It returns false when the result is known to be empty. A static
 * MIME-to-item-type map, read from the registry once before the class is first used, drives the
 * type clauses and Convert. Keywords become item GUIDs through a lazily created keyword search,
 * whose result is cached.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;


namespace Nokia.Photos
{    
    //-----------------------------------------------------------------------
    // NPFilterController
    //-----------------------------------------------------------------------	
    public class NPFilterController
    {
        public NPFilterController(NPDataLayer dataLayer, NPDataStoreUtils dsUtils, NPCOMUtilityObjectsLib.INPConnectionInfo spConnInfo)
        {
            m_DataLayer = dataLayer;
            m_DSUtils = dsUtils;
            m_spConnInfo = spConnInfo;
        }
        /// <summary>
        /// Upper bound on the tag groups that GetQueryForTag turns into clauses; any group past
        /// this is left out of the query.
        /// </summary>
        private const int k_nMaxTagCount = 28;

        private NPDataLayer m_DataLayer;
        private NPDataStoreUtils m_DSUtils;
        private NPCOMUtilityObjectsLib.INPConnectionInfo m_spConnInfo;

        private NPFilterData m_FilterKeyword = new NPFilterData();
        private NPFilterData m_FilterFolder = new NPFilterData();
        private NPFilterData m_FilterAlbum = new NPFilterData();
        private NPFilterData m_FilterTags = new NPFilterData();
        private NPFilterData m_FilterSameNetworkArea = new NPFilterData();
        private List<string> m_SameNetworkArea;
        private NPItemTypes m_ItemTypes = new NPItemTypes();
        // Map from mime type to our item type
        private static Dictionary<string, ENPItemTypes> m_MimeTypes;

        /// <summary>
        /// Runs once before the class is first used, so the MIME map is filled before Convert or
        /// any filter method reads it.
        /// </summary>
        static NPFilterController()
        {
            m_MimeTypes = new Dictionary<string, ENPItemTypes>();
            ReadSupportedMimeTypes();
        }

        public NPFilterData FilterKeyword
        {
            get
            {
                return m_FilterKeyword;
            }
        }

        public NPFilterData FilterFolder
        {
            get
            {
                return m_FilterFolder;
            }
        }

        public NPFilterData FilterAlbum
        {
            get
            {
                return m_FilterAlbum;
            }
        }

        public NPFilterData FilterTags
        {
            get
            {
                return m_FilterTags;
            }
        }

        public NPFilterData FilterSameNetworkArea
        {
            get
            {
                return m_FilterSameNetworkArea;
            }
        }


        public NPItemTypes ItemTypes
        {
            set
            {
                // Replaces the whole object but carries the old Updated delegate over, so existing
                // listeners keep being notified. Assigning a new object calls none of its indexer
                // setters, so the setter raises Updated itself. It does so only when the Image or
                // Video flag differs; a change limited to other types is stored silently. Example:
                // old {Image on, Video on} and new {Image on, Video off} fires Updated with the
                // new object.
                if (!(m_ItemTypes.IsEqual(value)))
                {   
                    // save ref
                    NPItemTypesUpdated fp = m_ItemTypes.Updated;
                    bool bInvokeGridUpdate = false;
                    if (m_ItemTypes[ENPItemTypes.Image] != value[ENPItemTypes.Image] || 
                        m_ItemTypes[ENPItemTypes.Video] != value[ENPItemTypes.Video])
                    {
                        bInvokeGridUpdate = true;
                    }
                    m_ItemTypes = value;
                    // put in the ref
                    m_ItemTypes.Updated = fp;
                    if (bInvokeGridUpdate)
                    {
                        m_ItemTypes.Updated(m_ItemTypes);
                    }

                }
            }
            get
            {
                return m_ItemTypes;
            }
        }

        //-----------------------------------------------------------------------
        // IsEqual
        //-----------------------------------------------------------------------
        public static bool IsEqual(List<List<string>> lhs, List<List<string>> rhs)
        {
            // Two nulls count as equal, and a single null as different. Otherwise the outer and
            // inner lists are compared position by position, so order matters: [[a],[b]] differs
            // from [[b],[a]], and [[a,b]] from [[b,a]].
            if ((null == lhs) && (null == rhs))
            {
                return true;
            }
            if ((null == lhs) || (null == rhs))
            {
                return false;
            }
            if (lhs.Count == rhs.Count)
            {
                for (int i = 0; i < lhs.Count; ++i)
                {
                    if (!(IsEqual(lhs[i], rhs[i])))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        //-----------------------------------------------------------------------
        // IsEqual (with ordered list)
        //-----------------------------------------------------------------------
        public static bool IsEqual(List<string> lhs, List<string> rhs)
        {
            // Uses ordinal string comparison by position, so lists holding the same ids in another
            // order are unequal.
            if ((null == lhs) && (null == rhs))
            {
                return true;
            }

            if ((null == lhs) || (null == rhs))
            {
                return false;
            }
            if (lhs.Count == rhs.Count)
            {
                for (int i = 0; i < lhs.Count; ++i)
                {
                    if (lhs[i] != rhs[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        //-----------------------------------------------------------------------
        // AlbumGuids
        //-----------------------------------------------------------------------	
        public List<string> AlbumGuids
        {
            get
            {
                return m_FilterAlbum.List;
            }
            set
            {                
                // The album list is stored only when its content differs in order or value; an
                // equal list, even a different instance, leaves the filter untouched. The folder
                // and keyword setters below follow the same rule for strings.
                if (!(IsEqual(value, m_FilterAlbum.List)))
                {                    
                    m_FilterAlbum.List = value;
                }
            }
        }

        public string Folder
        {
            get
            {
                return m_FilterFolder.Filter;
            }
            set
            {
                if (value != m_FilterFolder.Filter)
                {                    
                    m_FilterFolder.Filter = value;
                }
            }
        }

        public string Keywords
        {
            get
            {
                return m_FilterKeyword.Filter;
            }
            set
            {
                if (value != m_FilterKeyword.Filter)
                {   
                    m_FilterKeyword.Filter = value;
                }
            }
        }


        public List<List<string>> TagGuids
        {
            get
            {
                return m_FilterTags.ListOfLists;
            }
            set
            {
                if (!(IsEqual(value, m_FilterTags.ListOfLists)))
                {
                    // The groups and the query built from them are kept together; a null value
                    // stores null for both.
                    m_FilterTags.ListOfLists = value;
                    m_FilterTags.Filter = (value != null) ? GetQueryForTag(value) : null;
                }
            }
        }

        public List<string> SameNetworkArea
        {
            get
            {
                return m_SameNetworkArea;
            }
            set
            {
                // The list is stored on every set, but the filter string is replaced only when the
                // GUID query built from it differs. A null list gives a null filter.
                m_SameNetworkArea = value;
                string guids = null;
                if (value != null)
                {
                    guids = MDataStoreUtils.GetGuidsForQuery(value);
                }
                if (m_FilterSameNetworkArea.Filter != guids)
                {
                    m_FilterSameNetworkArea.Filter = guids;                    
                }               
            }          
        }

        /// <summary>
        /// For each item type, reads the values under a per-type subkey of a machine-wide registry
        /// key; the data of every value is a MIME type for that type. Types are read in enum order,
        /// and a MIME type already in the map keeps its first type. So a MIME type listed under two
        /// types belongs to the one with the lower enum value.
        /// </summary>
        private static void ReadSupportedMimeTypes()
        {
            string strBase = "SOFTWARE\\Nokia\\NokiaPhotos\\ContentTypes\\";
            string[] strType = new string[(int)ENPItemTypes._COUNT];
            strType[(int)ENPItemTypes.Image] = "{C1B6DBC4-C3C6-446b-A8D4-1A88E5B8645D}";
            strType[(int)ENPItemTypes.Video] = "{7F088518-940D-4314-AFAF-11FAAA992FC2}";
            strType[(int)ENPItemTypes.Note] = "{26EA8756-7D2B-43e3-8813-3A7017EC7F83}";
            strType[(int)ENPItemTypes.Mms] = "{5656A651-62A2-400f-928D-7A0D00C94C05}";
            strType[(int)ENPItemTypes.Sms] = "{64641BCA-D9A8-4f0f-8567-BB128D91DE66}";
            strType[(int)ENPItemTypes.BlogPost] = "{72F550A3-E8F3-4209-A84C-FC5E3E3DA178}";
            strType[(int)ENPItemTypes.Audio] = "{99DD40BF-5F4C-4598-B503-F475835949CD}";
            for (int i = 0; i < (int)ENPItemTypes._COUNT; i++)
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(strBase + strType[i]);
                string[] strValues = key.GetValueNames();
                foreach (string str in strValues)
                {
                    string strMimeType = System.Convert.ToString(key.GetValue(str));
                    if (!m_MimeTypes.ContainsKey(strMimeType))
                    {
                        m_MimeTypes.Add(strMimeType, (ENPItemTypes)i);
                    }
                }                
            }
        }

        /// <summary>
        /// Any MIME type not found in the registry at start-up returns _COUNT, which
        /// ItemTypeInFilter treats as no type.
        /// </summary>
        public static ENPItemTypes Convert(string strItemType)
        {
            if (m_MimeTypes.ContainsKey(strItemType))
            {
                return m_MimeTypes[strItemType];
            }
            return ENPItemTypes._COUNT;
        }

        /// <summary>
        /// Quotes each id and joins them with commas for use inside an IN list. Example: [a, b]
        /// gives "a","b". A null or empty list gives an empty string.
        /// </summary>
        public static string MakeList(List<string> hash)
        {
            string strQuery = "";

            if (hash != null)
            {
                StringBuilder strTags = new StringBuilder();

                strTags.Capacity = hash.Count * 41 + 1;

                foreach (string strTagId in hash)
                {
                    if (strTags.Length > 0)
                    {
                        strTags.Append(",");
                    }
                    strTags.Append("\"");
                    strTags.Append(strTagId);
                    strTags.Append("\"");
                }

                strQuery = strTags.ToString();
            }
            return strQuery;
        }



        /// <summary>
        /// Adds a condition only when the item carries the property, converting its value to int. A
        /// missing property adds nothing, rather than a condition on zero.
        /// </summary>
        private void AppendQueryIfPropExists(ref string strQuery, MEnumProperty props, string strField, string strNS, string strTable)
        {
            int? nVal = new int?();
            object objVal = props[strField, strNS];
            if (objVal != null)
            {
                nVal = System.Convert.ToInt32(objVal);
            }
            if (nVal.HasValue)
            {
                AppendFilter(ref strQuery, NPDataStoreUtils.MakeCondition(strTable, strField, (int)nVal));
            }           
        }

        /// <summary>
        /// Reads the location context of the first linked item and matches items that link to a
        /// location with the same cell, area, country and network codes. If no codes are found it
        /// returns "", and GetFilter then returns false.
        /// </summary>
        private string GetQueryForNetworkArea(string strFilter)
        {
            string strFilterLNC = "";
            NPDataStoreUtils.AppendFieldname(ref strFilterLNC, "LocationContext", "CountryCode");
            NPDataStoreUtils.AppendFieldname(ref strFilterLNC, "LocationContext", "NetworkCode");
            NPDataStoreUtils.AppendFieldname(ref strFilterLNC, "LocationContext", "LocationAreaCode");
            NPDataStoreUtils.AppendFieldname(ref strFilterLNC, "LocationContext", "CellID");

            // strFilter is the GUID list text built by SameNetworkArea, so this reads the location
            // contexts linked from those selected items.
            string strQueryLNC = "LINKS FROM Item AS selectedItem WHERE selectedItem.GUID IN "
                + strFilter;

            IMEnum items = m_DSUtils.Datastore.Get(strFilterLNC, strQueryLNC, "");

            string strLinkFilter = "";
            // Only the first returned context is used. Each code it carries becomes one condition
            // on the alias myLoc, and AppendFilter ANDs the conditions together. Example: a
            // context with a CellID and a CountryCode but no other codes yields two conditions.
            if (items.Count > 0)
            {
                MItem item = items[0] as MItem;
                AppendQueryIfPropExists(ref strLinkFilter, item.Properties, "CellID", "http://sw.nokia.com/MdE", "myLoc");
                AppendQueryIfPropExists(ref strLinkFilter, item.Properties, "LocationAreaCode", "http://sw.nokia.com/MdE", "myLoc");
                AppendQueryIfPropExists(ref strLinkFilter, item.Properties, "CountryCode", "http://sw.nokia.com/MdE", "myLoc");
                AppendQueryIfPropExists(ref strLinkFilter, item.Properties, "NetworkCode", "http://sw.nokia.com/MdE", "myLoc");
            }

            if (strLinkFilter.Length > 0)
            {
                strLinkFilter = "LINKS TO LocationContext AS myLoc WHERE (" + strLinkFilter + ")";
            }

            return strLinkFilter;
        }

        /// <summary>
        /// Returns false when the result must be empty: no item type is selected, the keyword
        /// search found nothing, or the network-area items have no codes. Passing a non-null bItemTypeFilterRequired skips the type clause
        /// when every type is on. A bGeoOnly of false limits results to items with no coordinates;
        /// null or true adds no geo clause.
        /// </summary>
        public bool GetFilter(ref string strFilter, bool? bGeoOnly, ref bool? bItemTypeFilterRequired)
        {            
            // A null start is treated as empty so the append helpers can read Length. Any text
            // already present is kept, and further clauses are ANDed after it.
            if (strFilter == null)
            {
                strFilter = "";
            }

            // On return, a non-null flag is true when all types are on and false when only some
            // are; in the second case the IN clause was appended. A null flag always gets the IN
            // clause when any selected type has a registered MIME type.
            if (!(GetItemTypeFilter(ref strFilter, m_ItemTypes, ref bItemTypeFilterRequired)))
            {
                return false;
            }

            // The geo clause carries its own parentheses, so it is appended directly instead of
            // through AppendFilter.
            if (false == bGeoOnly)
            {
                if (strFilter.Length > 0)
                {
                    strFilter = strFilter + " AND ";
                }

                strFilter = strFilter + string.Format("({0} ISNULL) AND ({1} ISNULL)", NPDataStoreUtils.MakeFieldname("GeoCoordinates", "long"), NPDataStoreUtils.MakeFieldname("GeoCoordinates", "lat"));
            }

            if (m_FilterAlbum.IsFilter)
            {
                AppendFilter(ref strFilter, GetQueryForAlbum(m_FilterAlbum.List));
            }

            if (m_FilterFolder.IsFilter)
            {
                AppendFilter(ref strFilter, GetQueryForFolder(m_FilterFolder.Filter));
            }

            // Reading this property runs the keyword search when needed and caches its GUIDs. Null
            // means no keyword filter is active; an empty list means the search matched nothing.
            List<string> lsGuids = GuidListKeywordItems;

            if (null != lsGuids)
            {
                if (lsGuids.Count == 0)
                {
                    return false;
                }
                else
                {
                    AppendFilter(ref strFilter, NPDataStoreUtils.MakeFieldname("Item", "GUID") + " IN (" + MakeList(lsGuids) + ")");
                }
            }

            if (m_FilterTags.IsFilter)
            {
                AppendFilter(ref strFilter, GetQueryForTag(m_FilterTags.ListOfLists));
            }

            if (m_FilterSameNetworkArea.IsFilter)
            {
                // Unlike the other clauses, this one needs a datastore query to build.
                string strNetworkArea = GetQueryForNetworkArea(m_FilterSameNetworkArea.Filter);
                if (strNetworkArea.Length == 0)
                {
                    return false;
                }
                AppendFilter(ref strFilter, strNetworkArea);
            }
            return true;
        }

        /// <summary>
        /// Builds the same IN clause as the private overload from the controller's own types,
        /// without the all-types shortcut. It returns null when no selected type has a registered
        /// MIME type.
        /// </summary>
        public string GetItemTypeFilter()
        {            
            string strFilterIT = null;
            foreach (string key in m_MimeTypes.Keys)
            {
                if (m_ItemTypes[m_MimeTypes[key]])
                {
                    AppendListItem(ref strFilterIT, key);
                }
            }
            string strITFilter = null; 
            if (strFilterIT != null)
            {
                strITFilter = NPDataStoreUtils.MakeFieldname("Item", "ItemType") + " IN " + "(" + strFilterIT + ")";
			}
            return strITFilter;
        }

        /// <summary>
        /// Passes a non-null flag, so the all-types shortcut applies. With every type on it returns
        /// true and leaves strFilter unchanged; with none on it returns false.
        /// </summary>
        public bool GetItemTypeFilter(ref string strFilter, NPItemTypes itemTypes)
        {
            bool? bRet = false;
            return GetItemTypeFilter(ref strFilter, itemTypes, ref bRet);
        }
        
        
        /// <summary>
        /// Wraps the new clause in parentheses and ANDs it onto any existing text; strFilter must
        /// not be null. Example: "" then x gives "(x)", and adding y gives "(x) AND (y)".
        /// </summary>
        private static void AppendFilter(ref string strFilter, string strNewFilter)
        {
            if (strFilter.Length > 0)
            {
                strFilter = strFilter + " AND ";
            }

            strFilter = strFilter + "(" + strNewFilter + ")";
        }

        /// <summary>
        /// A null or empty list takes the first entry without a separator, and each later entry
        /// gets ", " before it. Example: null, then a, then b gives "a", "b".
        /// </summary>
        private static void AppendListItem(ref string strList, string strNewEntry)
        {
            if (strList == null)
            {
                strList = "";
            }
            else if (strList.Length > 0)
            {
                strList = strList + ", ";
            }
            strList = strList + "\"" + strNewEntry + "\"";
        }

        /// <summary>
        /// Counts the selected types only when the flag is non-null. Example: with three types on,
        /// the flag is set false and the code falls through to build the IN clause. With every type
        /// on, the flag is set true and nothing is appended; with none on, false is returned. The
        /// IN clause lists each registered MIME type whose mapped type is selected. If no selected
        /// type has one, strFilter is set to null and false is returned.
        /// </summary>
        private bool GetItemTypeFilter(ref string strFilter, NPItemTypes itemTypes, ref bool? bItemTypeFilterRequired)
        {
            if (bItemTypeFilterRequired != null)
            {
                bItemTypeFilterRequired = false;

                int nCnt = 0;

                for (int i = 0; i < (int)ENPItemTypes._COUNT; i++)
                {
                    if (itemTypes[(ENPItemTypes)i])
                    {
                        nCnt++;
                    }                    
                }

                if (nCnt == 0)
                {
                    return false;
                }
                else
                {
                    if ((int)ENPItemTypes._COUNT == nCnt)
                    {
                        bItemTypeFilterRequired = true;
                        return true;
                    }
                }                
            }

            string strConditionIT = null;
            foreach (string key in m_MimeTypes.Keys)
            {
                if (itemTypes[m_MimeTypes[key]])
                {
                    AppendListItem(ref strConditionIT, key);
                }
            }
            if (strConditionIT == null)
            {
                strFilter = null;
                return false;
            }
            AppendFilter(ref strFilter, NPDataStoreUtils.MakeFieldname("Item", "ItemType") + " IN " + "(" + strConditionIT + ")");
            return true;
        }

        public bool ItemTypeInFilter(string strItemType)
        {
            return ItemTypeInFilter(strItemType, ItemTypes);
        }

        /// <summary>
        /// A null or unregistered MIME type is never in the filter; otherwise the result is the
        /// flag for the mapped type.
        /// </summary>
        public static bool ItemTypeInFilter(string strItemType, NPItemTypes itemTypes)
        {
            if (strItemType != null)
            {
                ENPItemTypes eItemType = Convert(strItemType);
                if (ENPItemTypes._COUNT != eItemType)
                {
                    if (itemTypes[eItemType])
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
      private static string GetFirstProperty(MEnumProperty props)
        {
            foreach (MProperty prop in props)
            {
                return (string)prop.Value;
            }
            return null;
        }                

        /// <summary>
        /// Collects one id per item: the value of its first property when it has one, or else its
        /// GUID. Order and duplicates follow the enumeration.
        /// </summary>
        private static List<string> PopulateHash(MEnum items)
        {
            List<string> hashRet = new List<string>();
            string strFaceId = null;

            foreach (MItem item in items)
            {
                strFaceId = GetFirstProperty(item.Properties);
                if (null == strFaceId)
                {
                    hashRet.Add(item.GUID);
                }
                else
                {
                    hashRet.Add(strFaceId);
                }
            }
            return hashRet;
        }
        
        /// <summary>
        /// Keeps the ids of hashInput that also occur in hashResult, in hashInput's order. A null
        /// input leaves the result unchanged. A null result starts as a copy of the input, so the
        /// first intersection just takes the input. Example: result [a, b, c] and input [c, a, d]
        /// give [c, a]. Contains is a linear scan, so the cost grows with the product of the two
        /// sizes.
        /// </summary>
        private static void HashSetIntersect(ref List<string> hashResult, List<string> hashInput)
        {
            if (null == hashInput)
            {
                return;
            }
            if (null == hashResult)
            {
                hashResult = new List<string>(hashInput);
            }
            List<string> hashIntersection = new List<string>();
            foreach (string strId in hashInput)
            {
                if (hashResult.Contains(strId))
                {
                    hashIntersection.Add(strId);
                }
            }
            hashResult = hashIntersection;
        }

        /// <summary>
        /// The inner call already wraps the type clause in parentheses, so here it is joined with a
        /// bare AND. With every type on, the inner call appends nothing and true is returned with
        /// strFilter unchanged; with none on, false is returned.
        /// </summary>
        private bool AppendItemTypeFilter(ref string strFilter, NPItemTypes itemTypes)
        {
            string strItemTypeFilter = "";
            bool bRet = GetItemTypeFilter(ref strItemTypeFilter, itemTypes);
            if (bRet && (strItemTypeFilter.Length > 0))
            {
                if (strFilter.Length > 0)
                {
                    strFilter = strFilter + " AND ";
                }
                strFilter = strFilter + strItemTypeFilter;
            }
            return bRet;
        }


        /// <summary>
        /// Builds a LINKS FROM clause over the album items whose GUID is in the given list, using
        /// the list text from GetGuidsForQuery.
        /// </summary>
        private static string GetQueryForAlbum(List<string> albumGuids)
        {
            return "LINKS FROM Item AS albumItem WHERE (albumItem.GUID IN "
                + MDataStoreUtils.GetGuidsForQuery(albumGuids) + ")";
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; in the other order, the backslash
        /// added before each quote would be doubled too. Example: C:\x"y becomes C:\\x\"y. The path
        /// is then compared under the LocaleAware_NoCase collation.
        /// </summary>
        private static string GetQueryForFolder(string strUniqueId)
        {
            // Need to escape any slashes for searching folders
            string strEscapedFiltered = strUniqueId.Replace(@"\", @"\\").Replace("\"", "\\\"");
            return NPDataStoreUtils.MakeFieldname("File", "FolderPath") + " = \"" + strEscapedFiltered + "\" COLLATE LocaleAware_NoCase";
        }

        /// <summary>
        /// Each inner list becomes one LINKS TO clause with its own alias (tagItem0, tagItem1 and
        /// so on), and the clauses are joined with AND, so an item must satisfy every group.
        /// Example: [[t1, t2], [t3]] gives one clause over tagItem0 with t1 and t2 and one over
        /// tagItem1 with t3. Groups beyond k_nMaxTagCount are dropped, and an empty outer list
        /// gives an empty string.
        /// </summary>
        private static string GetQueryForTag(List<List<string>> tagIdLists)
        {
            string strTagFilter = "";
            int nCounter = 0;
            string strTargetItem = null;
            foreach (List<string> tagGuidList in tagIdLists)
            {
                if (strTagFilter.Length > 0)
                {
                    strTagFilter += " AND ";
                }

                strTargetItem = string.Format(@"tagItem{0}", nCounter);
                ++nCounter;
                strTagFilter = strTagFilter
                    + "LINKS TO Item AS " + strTargetItem
                    + " WHERE (" + MDataStoreUtils.MakeInQuery(strTargetItem, "GUID", tagGuidList) + ")";

                if (nCounter >= k_nMaxTagCount)
                {
                    break;
                }
            }

            return strTagFilter;
        }

        /// <summary>
        /// objUniqueId is either a single album id string or a list of them. The count query
        /// combines the album clause with the item-type clause. It runs only when some type is
        /// selected and at least one id is given; otherwise the result is 0. The count is read from
        /// the first result under the same COUNT(...) text that was requested as the target.
        /// </summary>
        public int GetCountForAlbum(NPDataStoreUtils dsUtils, object objUniqueId, NPItemTypes itemTypes)
        {
            string strTarget = "COUNT(" + NPDataStoreUtils.MakeFieldname("Item", "GUID") + ")";

            List<string> lsIdString = new List<string>();
            if (objUniqueId is string)
            {
                lsIdString.Add(objUniqueId as string);
            }
            else
            {
                lsIdString.AddRange(objUniqueId as List<string>);
            }

            // Query for the remaining Filters
            string strFilter = GetQueryForAlbum(lsIdString);
            bool bItemTypeInFilter = AppendItemTypeFilter(ref strFilter, itemTypes);

            if (bItemTypeInFilter && (lsIdString.Count > 0))
            {
                MEnum enumCountList = dsUtils.DatastoreGet(strTarget, strFilter);

                MEnumProperty propCountList = (MEnumProperty)enumCountList[0];
                return System.Convert.ToInt32(propCountList[strTarget, "http://sw.nokia.com/MdE"]);
            }

            return 0;
        }       

    
        private Nokia.NokiaPhotos.NPSearchLib.INPKeywordSearch m_spKeywordSearch;
        /// <summary>
        /// Created on first use from the controller's datastores and connection info, then reused
        /// for every later search.
        /// </summary>
        private Nokia.NokiaPhotos.NPSearchLib.INPKeywordSearch KeywordSearch
        {
            get
            {
                if (null == m_spKeywordSearch)
                {
                    m_spKeywordSearch = Nokia.NokiaPhotos.NPSearchLib.NPKeywordMgrFactory.CreateNPKeywordSuggestions(
                        m_DSUtils.Datastore, m_DSUtils.KeywordDatastore, m_spConnInfo);
                }

                return m_spKeywordSearch;
            }
        }

        /// <summary>
        /// Runs the search only when the keyword filter is active and its cached list is null or
        /// empty, and stores the result in that list. An empty result is therefore searched again
        /// on the next read.
        /// </summary>
        private List<string> GuidListKeywordItems
        {
            get
            {
                if (m_FilterKeyword.IsFilter)
                {
                    if ((m_FilterKeyword.List == null) || (0 == m_FilterKeyword.List.Count))
                    {                        
                        m_FilterKeyword.List = KeywordSearch.Search(m_FilterKeyword.Filter);
                    }
                    return m_FilterKeyword.List;
                }
                return null;
            }
        }

        private string ToString(string strName, NPFilterData filterData)
        {
            return ToString(strName, filterData, true);
        }

        /// <summary>
        /// Formats one tab-indented line with the name and filter text. When a list exists, its ids
        /// follow, separated by commas, and then its size in brackets. A bListData of false keeps
        /// only the size.
        /// </summary>
        private string ToString(string strName, NPFilterData filterData, bool bListData)
        {
            string strRet = "\t" + strName + " = " + filterData.Filter;
            if (filterData.List != null)
            {
                bool bFirst = true;
                if (bListData)
                {
                    foreach (string strId in filterData.List)
                    {
                        if (!(bFirst))
                        {
                            strRet += ", ";
                        }
                        strRet += strId;
                        bFirst = false;
                    }
                }
                strRet += string.Format(" [{0}]", filterData.List.Count);
            }
            strRet += "\n";            
            return strRet;
        }

        /// <summary>
        /// Album and folder exclude each other here, and album wins when both are active. Tags and
        /// keywords follow, keywords with only their count. Network-area and item-type choices are
        /// not included.
        /// </summary>
        public override string ToString()
        {
            string strRet = "";

            if (m_FilterAlbum.IsFilter)
            {
                strRet += ToString("Album", m_FilterAlbum);
            }
            else if (m_FilterFolder.IsFilter)
            {
                strRet += ToString("Folder", m_FilterFolder);
            }

            if (m_FilterTags.IsFilter)
            {
                strRet += ToString("Tags", m_FilterTags);
            }

            if (m_FilterKeyword.IsFilter)
            {
                strRet += ToString("Keywords", m_FilterKeyword, false);
            }
            return strRet;
        }
    }
}
