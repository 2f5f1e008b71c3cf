/*
 * Wraps a shared metadata datastore with static helpers that build items (links, tags, location
 * tags, albums, feeds, locations), compose query strings and run queries, deletes and updates
 * against it. Nearly every method takes an optional IMDataStore and falls back to the lazily
 * created shared DataStore when it is null. The shared store is built from the connection info in
 * DataStoreInfo, which must be set before DataStore is first read. Factory methods only build
 * in-memory items and enums; callers must pass them to Add or Update themselves, while the delete,
 * replace and favourite methods write to the store directly. Query fragments such as quoted GUID
 * lists are built by GetGuidsForQuery and reused by the album, favourite and populate helpers.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using ElteVia;

namespace Nokia.NokiaPhotos.DataStoreLib
{
    /// <summary>
    /// Stateless apart from the static fields at the end, which hold the cached shared store and
    /// its connection info; all members are static.
    /// </summary>
    public class MDataStoreUtils
    {
        # region Public members
        #region Datastore properties
        public static IMDataStore DataStore
        {
            // Double-checked locking: the outer null test skips the lock once the store exists,
            // and the inner test stops two threads that both saw null from each building a store.
            // The field is volatile so the second check reads the value written by the other
            // thread.
            get
            {
                // Try to avoid locking, when m_dataStore has been properly initialized
                if (m_dataStore == null)
                {
                    lock(_syncDSInit)
                    {
                        if (m_dataStore == null)
                        {
                            // The field is assigned before Init runs, and any exception from Init
                            // or ExtendSchema is caught and dropped, so from here on the getter
                            // returns this instance whether or not initialization worked.
                            m_dataStore = new MDataStoreClass();
                            // Initialization skips non-roaming data; CreateDS instead copies the
                            // flags of an existing store.
                            EMDataStoreInitFlags eMDSInitFlags = EMDataStoreInitFlags.eMDataStoreInitDontInitializeNonroamingData;

                            try
                            {
                                // DataStoreInfo is read inside the try, so if it has not been set
                                // its ArgumentNullException is swallowed here and the store is
                                // returned without Init.
                                m_dataStore.Init(DataStoreInfo.MDataStorePath, eMDSInitFlags, DataStoreInfo.ApplicationName);

                                if (DataStoreInfo.MExtensionSchema != null)
                                {
                                    // The extension schema is optional; with no schema configured
                                    // only the base schema is available.
                                    m_dataStore.Config.ExtendSchema(DataStoreInfo.MExtensionSchema);
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }

                return m_dataStore;
            }
        }

        /// <summary>
        /// Connection info for the shared store; it has no default, so it must be set before
        /// DataStore or any helper that falls back to it is used.
        /// </summary>
        public static NPCOMUtilityObjectsLib.INPConnectionInfo DataStoreInfo
        {
            get
            {
                if (m_dsInfo == null)
                {
                    // Reading the property before it is set throws rather than returning null.
                    throw new ArgumentNullException("DataStoreInfo", "DataStoreInfo property is not initialized.");
                }

                return m_dsInfo;
            }

            set
            {
                // Setting new connection info drops both cached stores, so the next DataStore read
                // builds and initializes a fresh store from the new path, flags and schema. The
                // old instances are not closed here.
                m_dataStore = null;
                m_ThumbDataStore = null;
                m_dsInfo = value;
            }
        }
        #endregion

        #region Link handling

        /// <summary>
        /// Shortcut for a "related" link of the Normal link type between two GUIDs.
        /// </summary>
        public static IMItem CreateLink(string fromGUID, string toGUID)
        {
            return CreateLink(fromGUID, toGUID, "related", MDSConstants.ENPDatastoreLinkTypes.Normal);
        }
        public static IMItem CreateLink(string fromGUID, string toGUID, string relation)
        {
            return CreateLink(fromGUID, toGUID, relation, MDSConstants.ENPDatastoreLinkTypes.Normal);
        }

        /// <summary>
        /// Create a link IMItem
        /// </summary>
        /// <param name="fromGUID">Link from</param>
        /// <param name="toGUID">Link to</param>
        /// <returns>Link IMItem</returns>
        public static IMItem CreateLink(string fromGUID, string toGUID, string relation, MDSConstants.ENPDatastoreLinkTypes type)
        {
            IMItem link = new MItemClass();
            link.SchemaType = "Link";
            link.Properties.Add(fromGUID, "FromGUID", "http://sw.nokia.com/MdE");
            link.Properties.Add(toGUID, "ToGUID", "http://sw.nokia.com/MdE");
            link.Properties.Add(relation, "Relation", "http://sw.nokia.com/MdE");
            link.Properties.Add((int)type, "LinkType", "http://sw.nokia.com/MdE");
            return link;
        }

        /// <summary>
        /// Uses only the GUIDs of the two items, so both must already have GUIDs assigned.
        /// </summary>
        public static IMItem CreateLink(IMItem from, IMItem to, string relation)
        {
            return CreateLink(from.GUID, to.GUID, relation, MDSConstants.ENPDatastoreLinkTypes.Normal);
        }

        public static IMItem CreateLink(IMItem from, IMItem to, string relation, MDSConstants.ENPDatastoreLinkTypes type)
        {
            return CreateLink(from.GUID, to.GUID, relation, type);
        }

        /// <summary>
        /// Checks if link(s) exist from one item into an other
        /// </summary>
        /// <param name="fromGUID">Guid of the item the link starts from</param>
        /// <param name="toGUID">Guid of the item that is the target of the link</param>
        /// <returns>True if a link exists. False, if not.</returns>
        public static bool LinkExists(string fromGUID, string toGUID, IMDataStore datastore)
        {
            IMEnum links = GetLinks(fromGUID, toGUID, datastore);

            if (links != null && links.Count > 0)
            {
                // link existed already
                return true;
            }

            return false;
        }

        public static IMEnum GetLinks(string fromGUID, string toGUID, IMDataStore datastore)
        {
            // A null datastore falls back to the shared DataStore, the same pattern used
            // throughout the class.
            IMDataStore ds = datastore != null ? datastore : DataStore;
            string schemaname = "Link";

            // GUIDs are inserted between quotes as they are, giving for example
            // Link.FromGUID="{a}" AND Link.ToGUID="{b}".
            string query = "Link.FromGUID=\"" + fromGUID
                    + "\" AND Link.ToGUID=\"" + toGUID + "\"";

            // The empty third argument means no ordering or trailing clause.
            return ds.Get(schemaname, query, "");
        }

        #endregion

        #region Tag handling
        /// <summary>
        /// Create a tag IMItem
        /// </summary>
        /// <param name="strTag">The tag string</param>
        /// <returns>Tag item</returns>
        public static IMItem CreateTag(String strTag)
        {
            if (strTag != null)
            {
                IMItem tag = new MItemClass();

                tag.SchemaType = "Tag";
                tag.GUID = "{" + System.Guid.NewGuid() + "}";
                // The title is stored already passed through the shared store's query escaping, so
                // the saved title is the escaped form of strTag.
                tag.Properties["Title", "http://sw.nokia.com/MdE"] = DataStore.Tools.QueryStringEscape(strTag);
                tag.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.mde.tag";
                return tag;
            }

            return null;
        }

        /// <summary>
        /// Create a tag and a link IMItem
        /// </summary>
        /// <param name="strTag">The tag string</param>
        /// <param name="linkTo">Link target</param>
        /// <returns>Link and tag collection (IMEnum).</returns>
        public static IMEnum CreateTag(String strTag, IMItem linkTo)
        {
            IMEnum tagLinksAndTagsCollection = new MEnumClass();

            IMItem tag = CreateTag(strTag);

            if (tag != null)
            {
                // Tags considered as "related"
                IMItem link = CreateLink(tag, linkTo, "related");

                tagLinksAndTagsCollection.Add(tag, Type.Missing);
                tagLinksAndTagsCollection.Add(link, Type.Missing);

                return tagLinksAndTagsCollection;
            }

            return null;
        }

        /// <summary>
        /// Manual location tag: only title, type and item type are set, and the cell arguments are
        /// ignored.
        /// </summary>
        public static IMItem CreateLocationTag(String strLocation)
        {
            return CreateLocationTag(strLocation, MDSConstants.ENPLocationTagTypes.Normal, 0, "", "", 0, 0, 0);
        }

        /// <summary>
        /// Automatic location tag with zero and empty cell data; pass real values through the full
        /// overload instead.
        /// </summary>
        public static IMItem CreateAutoLocationTag(String strLocation)
        {
            return CreateLocationTag(strLocation, MDSConstants.ENPLocationTagTypes.AutoLocation, 0, "", "", 0, 0, 0);
        }

        public static IMItem CreateLocationTag(String strLocation,
                                               MDSConstants.ENPLocationTagTypes type,
                                               int nCellID, string cellname,
                                               string country, int lac, int mcc, int mnc)
        {
            IMItem locationTag = new MItemClass();

            locationTag.SchemaType = "LocationTag";
            locationTag.GUID = "{" + System.Guid.NewGuid() + "}";
            locationTag.Properties["Title", "http://sw.nokia.com/MdE"] = strLocation;
            // The tag type is stored as its integer value in the application-specific namespace.
            locationTag.Properties["Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = Convert.ToInt32(type);
            // Cell, area and network fields are written only for AutoLocation tags; a Normal tag
            // never carries them even if non-zero values are passed.
            if (type == MDSConstants.ENPLocationTagTypes.AutoLocation)
            {
                locationTag.Properties["CellID", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = nCellID;
                locationTag.Properties["CellName", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = cellname;
                locationTag.Properties["Country", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = country;
                locationTag.Properties["LocationAreaCode", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = lac;
                locationTag.Properties["CountryCode", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = mcc;
                locationTag.Properties["NetworkCode", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = mnc;
            }
            locationTag.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.nokiaphotos.locationtag";
            return locationTag;
        }

        public static IMEnum CreateLocationTag(String strLocation,
                                               MDSConstants.ENPLocationTagTypes type,
                                               int nCellID, string cellname,
                                               string country, int lac, int mcc, int mnc,
                                               IMItem linkTo)
        {
            IMEnum locationTagAndLink = new MEnumClass();

            IMItem locationTag = CreateLocationTag(strLocation, type, nCellID, cellname, country, lac, mcc, mnc);
            IMItem link = CreateLink(locationTag, linkTo, "related");

            locationTagAndLink.Add(locationTag, Type.Missing);
            locationTagAndLink.Add(link, Type.Missing);

            return locationTagAndLink;
        }

        /// <summary>
        /// True when at least one LocationTag matches the title and the Normal type; the query is
        /// sent to ds, or to the shared store when ds is null.
        /// </summary>
        public static Boolean LocationTagExists(String name, IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;

            name = DataStore.Tools.QueryStringEscape(name);

            string schemaname = "LocationTag";
            // LIKE is used without wildcards, so unless the escaped name contains them this
            // matches the whole title; the type enum is inserted through its string form.
            string query = "Item.Title LIKE \"" +
                                            DataStore.Tools.QueryStringEscape(name)
                                            + "\" AND Item.ItemType=\"application/vnd.nokia.mde.locationcontext\" AND LocationTag.Type=\"" +
                                            MDSConstants.ENPLocationTagTypes.Normal + "\"";

            IMEnum items = _ds.Get(schemaname, query, "");

            if (items != null &&
                items.Count > 0)
            {
                // Tag existed already
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same lookup as LocationTagExists but restricted to tags of the AutoLocation type.
        /// </summary>
        public static Boolean AutoLocationTagExists(String name, IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;

            name = DataStore.Tools.QueryStringEscape(name);

            string schemaname = "LocationTag";
            string query = "Item.Title LIKE \"" +
                                            DataStore.Tools.QueryStringEscape(name)
                                            + "\" AND Item.ItemType=\"application/vnd.nokia.mde.locationcontext\" AND LocationTag.Type=\"" +
                                            MDSConstants.ENPLocationTagTypes.AutoLocation + "\"";

            IMEnum items = _ds.Get(schemaname, query, "");

            if (items != null &&
                items.Count > 0)
            {
                // Tag existed already
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if tag exists
        /// </summary>
        /// <param name="name">Name of tag</param>
        /// <param name="ds">Object reference to the datastore</param>
        /// <returns>True if tag found. False, if not.</returns>
        public static Boolean TagExists(String name, IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;

            name = DataStore.Tools.QueryStringEscape(name);

            string schemaname = "Tag";
            string query = "Item.Title LIKE \"" +
                                            DataStore.Tools.QueryStringEscape(name)
                                            + "\" AND Item.ItemType=\"application/vnd.nokia.mde.tag\"";

            IMEnum items = _ds.Get(schemaname, query, "");

            if (items != null &&
                items.Count > 0)
            {
                // Tag existed already
                return true;
            }

            return false;
        }

        /// <summary>
        /// Substring search: the escaped name is wrapped in percent signs, so "sun" becomes
        /// Item.Title LIKE "%sun%" and matches any tag title containing it. The result is returned
        /// as the store gives it, possibly null.
        /// </summary>
        public static IMEnum GetLikeTags(String name, IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;

            string schemaname = "Tag";
            string query = "Item.Title LIKE \"%" +
                                            DataStore.Tools.QueryStringEscape(name)
                                            + "%\"";

            IMEnum items = _ds.Get(schemaname, query, "");

            return items;
        }

        #endregion

        #region Album handling

        /// <summary>
        /// Create new album
        /// </summary>
        /// <param name="strName">Name of album</param>
        /// <param name="strGUID">GUID of album</param>
        /// <returns>Created album item</returns>
        public static IMItem CreateAlbum(String strName, String strGUID)
        {
            IMItem album = new MItemClass();

            album.GUID = strGUID;
            album.SchemaType = "Album";
            album.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.mde.album";
            album.Properties["Title", "http://sw.nokia.com/MdE"] = strName;

            return album;
        }
        /// <summary>
        /// Same as above with a freshly generated braced GUID.
        /// </summary>
        public static IMItem CreateAlbum(String strName)
        {
            return CreateAlbum(strName, NewGUID());
        }

        /// <summary>
        /// Makes sure the two fixed system albums exist: each is created with its localized title
        /// and album type when missing, and otherwise its stored copy gets the type property added
        /// if it lacks it. Reads and writes go through the shared DataStore.
        /// </summary>
        public static void CreateSystemAlbums()
        {
            if (!ItemExists("{11414624-BEA4-48a8-B77A-A804B18736F3}", DataStore))
            {
                String strAlbumTitle = LocalizedString.GetString("IDS_MAIN_TAB_FAVOURITES");
                IMItem album = MDataStoreUtils.CreateAlbum(strAlbumTitle, "{11414624-BEA4-48a8-B77A-A804B18736F3}");
                album.Properties["Type", "http://sw.nokia.com/MdE"] = EMAlbumType.eMDAlbumTypeUserFavourites;
                DataStore.Add(album, 0);
            }
            else
            {
                //Workaround for MEC backup restore process to update pre-existing (in case of confirm before upgrade) user album favourite.
                IMEnum MECrestoredFavAlbum = DataStore.Get("Item*", "Item.GUID = \"{11414624-BEA4-48a8-B77A-A804B18736F3}\"", "");
                // The stored album is fetched with all properties so the Type key can be checked.
                if (MECrestoredFavAlbum.Count > 0)
                {
                    IMItem album = (IMItem)MECrestoredFavAlbum[0];
                    // Clearing Changed first means only the property set below marks the item as
                    // modified before the update.
                    album.Changed = false;
                    if (!album.Properties.KeyExists("Type", "http://sw.nokia.com/MdE"))
                    {
                        // The type is stored as a long here, while a newly created album gets the
                        // enum value directly.
                        album.Properties["Type", "http://sw.nokia.com/MdE"] = (long)EMAlbumType.eMDAlbumTypeUserFavourites;
                        // The update keeps the album's last-modified time, so adding the missing
                        // type does not show up as a user edit.
                        DataStore.Update(album, EMDataStoreUpdateFlags.eMDataStoreUpdateFlagsIgnoreLastModTime);
                    }
                }
            }

            // The second system album follows the same create-or-repair steps, with the smart
            // album type.
            if (!ItemExists("{110CBE99-AC70-475c-A589-13A123F2AEE9}", DataStore))
            {
                String strAlbumTitle = LocalizedString.GetString("IDS_LATEST_IMAGES_AND_VIDEOS");
                IMItem album = MDataStoreUtils.CreateAlbum(strAlbumTitle, "{110CBE99-AC70-475c-A589-13A123F2AEE9}");
                album.Properties["Type", "http://sw.nokia.com/MdE"] = EMAlbumType.eMDAlbumTypeSmart;
                DataStore.Add(album, 0);
            }
            else
            {
                //Workaround for MEC backup restore process to update pre-existing (in case of confirm before upgrade) latest album.
                IMEnum MECrestoredLatestAlbum = DataStore.Get("Item*", "Item.GUID = \"{110CBE99-AC70-475c-A589-13A123F2AEE9}\"", "");
                if (MECrestoredLatestAlbum.Count > 0)
                {
                    IMItem album = (IMItem)MECrestoredLatestAlbum[0];
                    album.Changed = false;
                    if (!album.Properties.KeyExists("Type", "http://sw.nokia.com/MdE"))
                    {
                        album.Properties["Type", "http://sw.nokia.com/MdE"] = (long)EMAlbumType.eMDAlbumTypeSmart;
                        DataStore.Update(album, EMDataStoreUpdateFlags.eMDataStoreUpdateFlagsIgnoreLastModTime);
                    }
                }
            }
        }

        /// <summary>
        /// Create a link that adds an item to an album
        /// </summary>
        /// <param name="itemGUID">GUID of item</param>
        /// <param name="albumGUID">GUID of album</param>
        /// <returns>Created link item</returns>
        public static IMItem AddItemToAlbum(String itemGUID, String albumGUID)
        {
            return CreateLink(albumGUID, itemGUID);
        }

        /// <summary>
        /// Get all links of given album(s)
        /// </summary>
        /// <param name="items">Album(s)</param>
        /// <returns>All linkks of album(s)</returns>
        public static IMEnum GetAlbumLinks(IMEnum items, IMDataStore datastore)
        {
            if (items == null || items.Count == 0)
            {
                return new MEnumClass();
            }

            IMDataStore _ds = datastore != null ? datastore : DataStore;

            String guidsforquery = "Link.ToGUID in "
                                   + GetGuidsForQuery(items);

            IMEnum links = (IMEnum)_ds.Get("Link", guidsforquery, "");

            return links;
        }

        /// <summary>
        /// Deletes every link that starts at the given GUID, whatever its relation or type; items
        /// at the other end are left in place.
        /// </summary>
        public static void DeleteLinks(String AlbumGUID, IMDataStore datastore)
        {
            IMDataStore _ds = datastore != null ? datastore : DataStore;

            String strQuery = "Link.FromGUID = \"" + AlbumGUID + "\"";

            IMEnum EnumToRemove = (IMEnum)_ds.Get("Link", strQuery, "");

            _ds.Delete(EnumToRemove);
        }

        /// <summary>
        /// Same as DeleteLinks: removes all outgoing links of strFromGuid, here from the shared
        /// store.
        /// </summary>
        public static void DeleteLinksFrom(string strFromGuid) 
        {
            DeleteLinksFrom(strFromGuid, DataStore);
        }

        public static void DeleteLinksFrom(string strFromGuid, IMDataStore datastore)
        {
            IMDataStore _ds = datastore != null ? datastore : DataStore;
            string strQuery = "Link.FromGUID = \"" + strFromGuid + "\"";

            _ds.Delete(_ds.Get("Link", strQuery, ""));
        }

         public static void DeleteLinksTo(string strToGuid)
         {
             DeleteLinksTo(strToGuid,DataStore);
         }

         /// <summary>
         /// Removes all links that end at strToGuid, leaving the items they came from.
         /// </summary>
         public static void DeleteLinksTo(string strToGuid, IMDataStore datastore)
         {
             IMDataStore _ds = datastore != null ? datastore : DataStore;
             string strQuery = "Link.ToGUID = \"" + strToGuid + "\"";

             _ds.Delete(_ds.Get("Link", strQuery, ""));
         }

        /// <summary>
        /// Replace the contents of an album with the given items
        /// </summary>
        /// <param name="items">New album items</param>
        /// <param name="AlbumGUID">GUID of album</param>
        public static void ReplaceAlbumItems(IMEnum items, String AlbumGUID, IMDataStore datastore)
        {
            IMDataStore _ds = datastore != null ? datastore : DataStore;

            String strQuery = "Link.FromGUID = \""
                                                              + AlbumGUID + "\"";

            IMEnum EnumToRemove = (IMEnum)_ds.Get("Link", strQuery, "");

            _ds.Delete(EnumToRemove);

            IMEnum newAlbumItems = new MEnumClass();

            // Each new link is "related" with the Normal link type, matching links made by
            // AddItemToAlbum.
            foreach (IMItem item in items)
            {
                newAlbumItems.Add(MDataStoreUtils.CreateLink(AlbumGUID, item.GUID, "related"), Type.Missing);
            }

            _ds.Add(newAlbumItems, 0);
        }
        /// <summary>
        /// GUID-based variant: only the link GUID column is fetched for deletion, and each string
        /// is used directly as a link target.
        /// </summary>
        public static void ReplaceAlbumItems(IEnumerable<string> items, string AlbumGUID, IMDataStore datastore)
        {
            IMDataStore _ds = datastore != null ? datastore : DataStore;

            String strQuery = "Link.FromGUID = \"" + AlbumGUID + "\"";
            IMEnum EnumToRemove = _ds.Get("Link.GUID", strQuery, "");
            _ds.Delete(EnumToRemove);
            IMEnum newAlbumItems = new MEnumClass();
            foreach (string item in items)
            {
                newAlbumItems.Add(CreateLink(AlbumGUID, item, "related"), Type.Missing);
            }
            _ds.Add(newAlbumItems, 0);
        }

        /// <summary>
        /// Recomputes the Favorite flag of each item and updates only the items whose flag actually
        /// changed, in one Update call. With overrideValue null the flag is true when the item is
        /// linked from an album of Type 2; otherwise every item gets the override value.
        /// </summary>
        public static void SetNPItemFavoriteState(IMEnum items, bool IgnoreLastModifiedDate, bool? overrideValue, IMDataStore datastore)
        {
            if (items != null && items.Count > 0)
            {
                IMDataStore _ds = datastore != null ? datastore : DataStore;
                // Set fav property for all items in the enum
                IMEnum favSetted = new MEnumClass();
                // One query finds which of the given items are linked from such albums, instead of
                // one query per item.
                string query = "( Links from Album as FavItems where FavItems.Type = 2"
                    + " AND FavItems.ItemType = \"application/vnd.nokia.mde.album\") AND Item.GUID in " + GetGuidsForQuery(items);
                IMEnum favItems = null;
                // The dictionary turns the query result into a GUID set; the ContainsKey check
                // skips duplicates, since an item linked from several matching albums could be
                // returned more than once.
                Dictionary<string, IMItem> favItemGuids = new Dictionary<string, IMItem>();
                if (!overrideValue.HasValue)
                {
                    favItems = _ds.Get("Item.GUID", query, "");
                    foreach (IMItem item in favItems)
                    {
                        if (!favItemGuids.ContainsKey(item.GUID))
                        {
                            favItemGuids.Add(item.GUID, item);
                        }
                    }
                }
                foreach (IMItem item in items)
                {
                    // Set favourite property.

                    bool fav = false;
                    if (!overrideValue.HasValue)
                    {
                        // Example: items A and B where only A is linked from a matching album; A
                        // gets true and B false.
                        fav = favItemGuids.ContainsKey(item.GUID);
                    }
                    else
                    {
                        fav = overrideValue.Value;
                    }

                    // Only items whose stored flag differs, or that have no flag yet, are
                    // collected, so unchanged items are not rewritten.
                    if (ChangeBoolPropertyIfNecessary(item, "Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos", fav))
                    {
                        favSetted.Add(item, Type.Missing);
                    }
                }
                if (favSetted.Count > 0)
                {
                    // With IgnoreLastModifiedDate the update leaves the items' last-modified time
                    // as it was; otherwise no flags are passed.
                    int flags = IgnoreLastModifiedDate ? (int)EMDataStoreUpdateFlags.eMDataStoreUpdateFlagsIgnoreLastModTime : 0;
                    _ds.Update(favSetted, flags);
                }
            }
        }
        /// <summary>
        /// Fetches the items by GUID from ds or the shared store and then applies the IMEnum
        /// overload to them.
        /// </summary>
        public static void SetNPItemFavoriteState(IEnumerable<string> itemGUIDs, bool IgnoreLastModifiedDate, bool? overrideValue, IMDataStore datastore)
        {
            IMDataStore _ds = datastore != null ? datastore : DataStore;
            IMEnum itemsEnum = _ds.Get("Item", "Item.GUID IN " + MDataStoreUtils.GetGuidsForQuery(itemGUIDs), "");
            foreach (IMItem item in itemsEnum)
            {
                // Changed is reset so that only the favourite edits made by the overload mark an
                // item as modified.
                item.Changed = false;
            }
            SetNPItemFavoriteState(itemsEnum, IgnoreLastModifiedDate, overrideValue, _ds);
        }
        #endregion

        #region Web feed
        /// <summary>
        /// Create web feed IMItem
        /// </summary>
        /// <param name="uri">URI of feed</param>
        /// <param name="strName">Name of feed</param>
        /// <param name="mimeType">Mime type of feed</param>
        /// <returns>IMItem of feed</returns>
        public static IMItem CreateWebFeed(string uri, String strName, String mimeType)
        {
            IMItem feed = new MItemClass();

            feed.SchemaType = "WebFeed";

            feed.Properties["ItemType", "http://sw.nokia.com/MdE"] = mimeType;
            feed.Properties["Title", "http://sw.nokia.com/MdE"] = strName;
            feed.Properties["URI", "http://sw.nokia.com/MdE"] = uri;

            return feed;
        }
        #endregion

        #region NPCore specific
        /// <summary>
        /// Check if item exists
        /// </summary>
        /// <param name="strGUID">GUID of fetched item</param>
        /// <param name="ds">Target datastore</param>
        /// <returns>True if exists. False if not.</returns>
        public static Boolean ItemExists(string strGUID, IMDataStore ds)
        {
            IMDataStore IMDataStoreInstance = ds == null ? DataStore : ds;
            String strColumn = "Item.GUID";
            IMEnum items = IMDataStoreInstance.Get(strColumn, strColumn + " = \"" + strGUID + "\"", "");

            if (items != null && items.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Populate given itemitems.
        /// </summary>
        /// <param name="items">The items to populate.</param>
        /// <param name="itemType">Item to populate with</param>
        /// <param name="ds">Optional target datastore</param>
        /// <returns>The results in full item version</returns>
        public static IMEnum PopulateItems(IMEnum items, String itemType, IMDataStore ds)
        {
            IMEnum itemItems = null;

            if (items != null && items.Count > 0)
            {
                IMDataStore datastore = ds != null ? ds : DataStore;
                string strQuery = "Item.GUID in (";

                for (int i = 0; i < items.Count; ++i)
                {
                    // Each element is cast to MItem to read its GUID; a comma is placed between
                    // entries, so two items give Item.GUID in ("{a}","{b}").
                    strQuery += "\"" + ((MItem)items[i]).GUID + "\"";

                    if (i != (items.Count - 1))
                    {
                        strQuery += ",";
                    }
                }

                strQuery += ")";

                itemItems = (IMEnum)datastore.Get(itemType, strQuery, "");
            }

            return itemItems;
        }
        /// <summary>
        /// GUID-list variant; ordering is passed as the trailing clause, for example an ORDER BY as
        /// used by GetEarliestObject. Null or empty input gives null.
        /// </summary>
        public static IMEnum PopulateItems(List<string> itemGuids, String itemType, string ordering, IMDataStore ds)
        {
            IMEnum itemItems = null;

            if (itemGuids != null && itemGuids.Count > 0)
            {
                IMDataStore datastore = ds != null ? ds : DataStore;
                StringBuilder strQuery = new StringBuilder("Item");
                strQuery.Append(".");
                strQuery.Append("GUID");
                strQuery.Append(" in ");
                strQuery.Append(GetGuidsForQuery(itemGuids));
                itemItems = (IMEnum)datastore.Get(itemType, strQuery.ToString(), ordering);
            }

            return itemItems;
        }
        /// <summary>
        /// Passes null as the ordering.
        /// </summary>
        public static IMEnum PopulateItems(List<string> itemGuids, String itemType, IMDataStore ds)
        {
            return PopulateItems(itemGuids, itemType, null, ds);
        }

        /// <summary>
        /// Populate given item with some real information.
        /// </summary>
        /// <param name="item">The item to populate.</param>
        /// <param name="itemType">Item to populate with</param>
        /// <param name="ds">Optional target datastore. When it's null, it's not used.</param>
        /// <returns>The results in full item version</returns>
        public static IMItem PopulateItem(IMItem item, String itemType, IMDataStore ds)
        {
            IMItem itemItem = null;

            if (item != null)
            {
                IMDataStore datastore = ds != null ? ds : DataStore;
                string strQuery = "Item.GUID";

                strQuery += " = \"" + item.GUID + "\"";

                IMEnum items = datastore.Get(itemType, strQuery, "");

                if (items != null && items.Count > 0)
                {
                    itemItem = (IMItem)items[0];
                }
            }

            return itemItem;
        }

        /// <summary>
        /// Needs a non-empty GUID and item type, otherwise returns null; a temporary item that
        /// carries only the GUID is built so the item overload can run the query.
        /// </summary>
        public static IMItem PopulateItem(string guid, String itemType, IMDataStore ds)
        {
            if(guid != null && guid.Length > 0 && itemType != null && itemType.Length > 0)
            {
                if(ds == null)
                {
                    IMDataStore datastore = ds != null ? ds : DataStore;
                }

                IMItem item = new MItemClass();
                item.GUID = guid;
                // ds is passed on as received, so a null value still falls back to the shared
                // store inside PopulateItem.
                return PopulateItem(item, itemType, ds);
            }

            return null;
        }

        /// <summary>
        /// Attaches the item's linked context items to it as properties in the noStoreNs namespace,
        /// one property per flag set in flags. Nothing is written to the store.
        /// </summary>
        public static void PopulateContextItems(IMItem fullItem, ENPDataStorePopulateFlags flags, String noStoreNs,
            IMDataStore ds)
        {
            IMDataStore IMDataStoreInstance = ds == null ? DataStore : ds;
            if (fullItem == null)
            {
                return;
            }

            // A single query selecting items linked from fullItem, for example links from Item as
            // myItem where myItem.GUID = "{g}", is reused for every schema below.
            StringBuilder m_populateContextQuery = new StringBuilder("links from ");
            m_populateContextQuery.Append("Item");
            m_populateContextQuery.Append(" as myItem where myItem.");
            m_populateContextQuery.Append("GUID");
            m_populateContextQuery.Append(" = \"");
            m_populateContextQuery.Append(fullItem.GUID);
            m_populateContextQuery.Append("\"");

            // Each flag is tested on its own, so any combination of contexts can be requested in
            // one call.
            if ((flags & ENPDataStorePopulateFlags.CalendarContext) == ENPDataStorePopulateFlags.CalendarContext)
            {
                IMEnum calendar = (IMEnum)IMDataStoreInstance.Get("CalendarContext",
                    m_populateContextQuery.ToString(), "");

                // A property is set only when results exist; an empty result leaves any value from
                // an earlier call in place.
                if (calendar != null && calendar.Count > 0)
                {
                    fullItem.Properties["CalendarEntries", noStoreNs] = calendar;
                }
            }

            if ((flags & ENPDataStorePopulateFlags.ContactContext) == ENPDataStorePopulateFlags.ContactContext)
            {
                IMEnum contacts = (IMEnum)IMDataStoreInstance.Get("ContactContext",
                    m_populateContextQuery.ToString(), "");

                if (contacts != null && contacts.Count > 0)
                {
                    fullItem.Properties["ContactsEntries", noStoreNs] = contacts;
                }
            }

            if ((flags & ENPDataStorePopulateFlags.LocationContext) == ENPDataStorePopulateFlags.LocationContext)
            {
                IMEnum location = (IMEnum)IMDataStoreInstance.Get("LocationContext", m_populateContextQuery.ToString(), "");

                if (location != null && location.Count > 0)
                {
                    fullItem.Properties["LocationEntries", noStoreNs] = location;
                }
            }

            if ((flags & ENPDataStorePopulateFlags.LocationTags) == ENPDataStorePopulateFlags.LocationTags)
            {
                IMEnum locationTags = (IMEnum)IMDataStoreInstance.Get("LocationTag", m_populateContextQuery.ToString(), "");

                if (locationTags != null && locationTags.Count > 0)
                {
                    fullItem.Properties["LocationTags", noStoreNs] = locationTags;
                }
            }

            if ((flags & ENPDataStorePopulateFlags.Tags) == ENPDataStorePopulateFlags.Tags)
            {
                IMEnum tags = (IMEnum)IMDataStoreInstance.Get("Tag", m_populateContextQuery.ToString(), "");

                if (tags != null && tags.Count > 0)
                {
                    fullItem.Properties["Tags", noStoreNs] = tags;
                }
            }
        }

        /// <summary>
        /// Builds an unsaved location context with a fresh GUID; longitude is stored before
        /// latitude, matching the argument order.
        /// </summary>
        public static IMItem CreateLocation(Double lon, Double lat)
        {
            IMItem newLocation = new MItemClass();
            newLocation.SchemaType = "LocationContext";
            newLocation.Properties.Add(lon, "Longitude", "http://sw.nokia.com/MdE");
            newLocation.Properties.Add(lat, "Latitude", "http://sw.nokia.com/MdE");
            newLocation.GUID = "{" + System.Guid.NewGuid() + "}";
            newLocation.Properties.Add("application/vnd.nokia.mde.locationcontext",
                "ItemType",
                "http://sw.nokia.com/MdE");

            return newLocation;
        }

        /// <summary>
        /// Example: GUIDs "{a}" and "{b}" give Item.GUID IN ("{a}","{b}").
        /// </summary>
        public static string GetItemGuidsInQuery(IEnumerable<string> itemGuids)
        {
            StringBuilder temp = new StringBuilder("Item.GUID IN ");
            temp.Append(GetGuidsForQuery(itemGuids));
            return temp.ToString();
        }
        /// <summary>
        /// Quotes each GUID as it is, with no escaping, and joins them with commas inside
        /// parentheses. The trailing comma is removed only if one was added, so an empty sequence
        /// gives "()".
        /// </summary>
        public static string GetGuidsForQuery(IEnumerable<string> itemGuids)
        {
            StringBuilder qry = new StringBuilder("(");
            foreach (string guid in itemGuids)
            {
                qry.Append("\"");
                qry.Append(guid);
                qry.Append("\"");
                qry.Append(",");
            }
            if (qry[qry.Length - 1] == ',')
            {
                qry.Remove(qry.Length - 1, 1);
            }
            qry.Append(")");
            return qry.ToString();
        }
        /// <summary>
        /// Skips null entries. The comma is placed by index, so the result matches the string
        /// overload when the enum holds no nulls.
        /// </summary>
        public static string GetGuidsForQuery(IMEnum itemGuids)
        {
            StringBuilder qry = new StringBuilder("(");
            int count = itemGuids.Count;
            for (int i = 0; i < count; ++i)
            {
                IMItem item = (IMItem)itemGuids[i];
                if (item != null)
                {
                    qry.Append("\"");
                    qry.Append(item.GUID);
                    qry.Append("\"");
                    if (i != count - 1)
                    {
                        qry.Append(",");
                    }
                }
            }
            qry.Append(")");
            return qry.ToString();
        }

        /// <summary>
        /// Copies each item's GUID in enum order; duplicates are kept.
        /// </summary>
        public static List<string> GetItemGuids(IMEnum items)
        {
            List<string> guids = new List<string>();
            for (int i = 0; i < items.Count; ++i)
            {
                guids.Add(((IMItem)items[i]).GUID);
            }
            return guids;
        }

        /// <summary>
        /// Collects the target GUIDs from the items and defers to the string-sequence overload.
        /// </summary>
        public static string MakeLinksToQuery(string guidFrom, IMEnum guidsTo)
        {
            List<string> guids = new List<string>();
            foreach (IMItem guidTo in guidsTo)
            {
                guids.Add(guidTo.GUID);
            }
            return MakeLinksToQuery(guidFrom, guids);
        }

        /// <summary>
        /// Builds a FromGUID equality joined with a ToGUID IN list. Example: "{a}" with targets
        /// "{b}" and "{c}" gives Link.FromGUID = "{a}" AND Link.ToGUID IN ( "{b}", "{c}").
        /// </summary>
        public static string MakeLinksToQuery(string guidFrom, IEnumerable<string> guidsTo)
        {
            StringBuilder strQueryLinksTo = new StringBuilder("Link");
            strQueryLinksTo.Append('.');
            strQueryLinksTo.Append("FromGUID");
            strQueryLinksTo.Append(" = \"");
            strQueryLinksTo.Append(guidFrom);
            strQueryLinksTo.Append("\" AND ");
            strQueryLinksTo.Append("Link");
            strQueryLinksTo.Append('.');
            strQueryLinksTo.Append("ToGUID");
            strQueryLinksTo.Append(" IN ( ");
            foreach (string guidToString in guidsTo)
            {
                strQueryLinksTo.Append('"');
                strQueryLinksTo.Append(guidToString);
                strQueryLinksTo.Append("\", ");
            }
            // The last ", " separator is cut off; with no targets nothing is removed and the list
            // is written as "( )".
            if (strQueryLinksTo.ToString().EndsWith(", "))
            {
                strQueryLinksTo.Remove(strQueryLinksTo.Length - ", ".Length, ", ".Length);
            }
            strQueryLinksTo.Append(")");
            return strQueryLinksTo.ToString();
        }

        /// <summary>
        /// Single-target form of the query above.
        /// </summary>
        public static string MakeLinksToQuery(string guidFrom, string guidsTo)
        {
            List<string> guids = new List<string>();
            guids.Add(guidsTo);
            return MakeLinksToQuery(guidFrom, guids);
        }

        /// <summary>
        /// Builds a links-to clause, for example ("Album","a","a.Type = 1") gives links to Album as
        /// a where a.Type = 1; the arguments are not escaped.
        /// </summary>
        public static string MakeLinksToQuery(string ItemType, string Alias, string Where)
        {
            return string.Format("links to {0} as {1} where {2}", ItemType, Alias, Where);
        }

        /// <summary>
        /// Same as MakeLinksToQuery with "links from"; this is the form used by
        /// SetNPItemFavoriteState and PopulateContextItems.
        /// </summary>
        public static string MakeLinksFromQuery(string ItemType, string Alias, string Where)
        {
            return string.Format("links from {0} as {1} where {2}", ItemType, Alias, Where);
        }

        /// <summary>
        /// Builds an OR chain in which each value follows the given prefix. Example: prefix
        /// Tag.Title = with values a and b gives Tag.Title = "a" OR Tag.Title = "b".
        /// </summary>
        public static string GetOrListForQuery(IEnumerable<string> strs, string prefix)
        {
            StringBuilder strBld = new StringBuilder();
            if (strs != null)
            {
                foreach (string s in strs)
                {
                    strBld.Append(prefix);
                    strBld.Append('"');
                    // Values are escaped through the shared DataStore, so DataStoreInfo must be
                    // set first.
                    strBld.Append(DataStore.Tools.QueryStringEscape(s));
                    strBld.Append("\" OR ");
                }
                // Removes the trailing " OR " (four characters); a null or empty sequence returns
                // an empty string.
                if (strBld.Length >= 4)
                {
                    strBld.Remove(strBld.Length - 4, 4);
                }
            }
            return strBld.ToString();
        }
        /// <summary>
        /// Produces a quoted, escaped, comma-separated list without parentheses, for example
        /// "a","b"; callers add the brackets themselves.
        /// </summary>
        public static string GetStringListForQuery(IEnumerable<string> strs)
        {
            StringBuilder strBld = new StringBuilder();
            if (strs != null)
            {
                foreach (string s in strs)
                {
                    strBld.Append('"');
                    strBld.Append(DataStore.Tools.QueryStringEscape(s));
                    strBld.Append("\",");
                }
                if (strBld.Length > 0 && strBld[strBld.Length - 1] == ',')
                {
                    strBld.Remove(strBld.Length - 1, 1);
                }
            }
            return strBld.ToString();
        }
        /// <summary>
        /// Lists one property value per item as quoted, escaped strings. Every item needs the
        /// property, since the value returned by GetPropertyValue is converted with ToString.
        /// </summary>
        public static string GetItemPropertiesForInQuery(IMEnum items, string prop, string ns)
        {
            StringBuilder strBld = new StringBuilder();
            if (items != null && items.Count > 0)
            {
                foreach (IMItem item in items)
                {
                    strBld.Append('"');
                    strBld.Append(DataStore.Tools.QueryStringEscape(GetPropertyValue(item, prop, ns).ToString()));
                    strBld.Append("\",");
                }
                if (strBld[strBld.Length - 1] == ',')
                {
                    strBld.Remove(strBld.Length - 1, 1);
                }
            }
            return strBld.ToString();
        }

        /// <summary>
        /// Copies through the item's GUID only; the item is fetched again from the store.
        /// </summary>
        public static IMEnum CopyItem(IMItem item, IMDataStore ds)
        {
            return CopyItem(item.GUID, ds);
        }
        /// <summary>
        /// Builds an unsaved copy of a stored item together with copies of its links, all under new
        /// GUIDs; the caller must Add the result. The item is expected to exist, since the first
        /// result is read without checking.
        /// </summary>
        public static IMEnum CopyItem(string oldGuid, IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;
            IMEnum toReturn = new MEnumClass();
            // Get the item
            string query = "Item.GUID = \"" + oldGuid + "\"";
            IMEnum items = _ds.Get("Item*", query, "");
            // The fetched instance itself becomes the copy: giving it a new GUID makes it a new
            // item when added, while the stored original stays as it is.
            IMItem item = (IMItem)items[0];
            item.GUID = NewGUID();
            toReturn.Add(item, Type.Missing);
            // Copy links from
            toReturn.AddAll((MEnum)CopyLinksFromItems(oldGuid, item.GUID, true, ds));
            // Copy links to
            toReturn.AddAll((MEnum)CopyLinksToItems(oldGuid, item.GUID, true, ds));

            return toReturn;
        }
        /// <summary>
        /// For each item the old item links to, returns a copy of the item when it is a calendar,
        /// contact or location context, plus copies of the linking links when copyAlsoLinks is set.
        /// Other targets keep their GUID, so the new links point to the same shared items.
        /// </summary>
        public static IMEnum CopyLinksFromItems(string oldItemGuid, string newItemGuid, bool copyAlsoLinks,
            IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;
            IMEnum toReturn = new MEnumClass();
            // Copy Contexts
            string query = "Links from Item as copyItem where copyItem.GUID = \"" + oldItemGuid + "\"";
            IMEnum fromItems = _ds.Get("Item*", query, "");
            foreach (IMItem item in fromItems)
            {
                string oldGuid = item.GUID;
                // The schema type is compared with these three MIME strings; only such context
                // items are copied, and they are private to the item.
                if (item.SchemaType == "application/vnd.nokia.mde.calendarcontext" ||
                    item.SchemaType == "application/vnd.nokia.mde.contactcontext" ||
                    item.SchemaType == "application/vnd.nokia.mde.locationcontext")
                {
                    item.GUID = NewGUID();
                    toReturn.Add(item, Type.Missing);
                }
                // Create links
                if (copyAlsoLinks)
                {
                    // Only links running from the old item to this particular target are copied.
                    query = "Link.FromGUID = \""
                        + oldItemGuid + "\"";
                    query += " AND Link.ToGUID = \""
                        + oldGuid + "\"";
                    IMEnum links = _ds.Get("Link", query, "");
                    foreach (IMItem link in links)
                    {
                        link.GUID = NewGUID();
                        // item.GUID is the new GUID for copied contexts and the original GUID for
                        // shared targets, so each link points to the right item.
                        link.Properties["ToGUID", "http://sw.nokia.com/MdE"] = item.GUID;
                        link.Properties["FromGUID", "http://sw.nokia.com/MdE"] = newItemGuid;
                        toReturn.Add(link, Type.Missing);
                    }
                }
            }

            return toReturn;
        }
        /// <summary>
        /// Mirror of CopyLinksFromItems for items that link to the old item: context sources are
        /// copied and each link from them is redirected to the new item.
        /// </summary>
        public static IMEnum CopyLinksToItems(string oldItemGuid, string newItemGuid, bool copyAlsoLinks,
            IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;
            IMEnum toReturn = new MEnumClass();
            // Copy Contexts
            string query = "Links to Item as copyItem where copyItem.GUID = \"" + oldItemGuid + "\"";
            IMEnum fromItems = _ds.Get("Item*", query, "");
            foreach (IMItem item in fromItems)
            {
                string oldGuid = item.GUID;
                if (item.SchemaType == "application/vnd.nokia.mde.calendarcontext" ||
                    item.SchemaType == "application/vnd.nokia.mde.contactcontext" ||
                    item.SchemaType == "application/vnd.nokia.mde.locationcontext")
                {
                    item.GUID = NewGUID();
                    toReturn.Add(item, Type.Missing);
                }
                // Create links
                query = "Link.ToGUID = \""
                    + oldItemGuid + "\"";
                query += " AND Link.FromGUID = \""
                    + oldGuid + "\"";
                IMEnum links = _ds.Get("Link", query, "");
                foreach (IMItem link in links)
                {
                    link.GUID = NewGUID();
                    // The copied link now runs from the (possibly copied) source item to the new
                    // item.
                    link.Properties["ToGUID", "http://sw.nokia.com/MdE"] = newItemGuid;
                    link.Properties["FromGUID", "http://sw.nokia.com/MdE"] = item.GUID;
                    toReturn.Add(link, Type.Missing);
                }
            }

            return toReturn;
        }
        public static List<string> GetLinksTo(string strToGuid)
        {
            return GetLinksTo(strToGuid, null);
        }
        /// <summary>
        /// Returns the FromGUID of every link that ends at strToGuid, in the order the store
        /// returns them.
        /// </summary>
        public static List<string> GetLinksTo(string strToGuid, IMDataStore ds)
        {
            string strColumn = "Link.FromGUID";
            string strQuery = "Link.ToGUID = \""
                + strToGuid + "\"";
            return GetList(strColumn, strQuery, "FromGUID", ds != null ? ds : DataStore);
        }
        public static List<string> GetLinksFrom(string strFromGuid)
        {
            return GetLinksFrom(strFromGuid, null);
        }
        /// <summary>
        /// Returns the ToGUID of every link that starts at strFromGuid, from ds or the shared
        /// store.
        /// </summary>
        public static List<string> GetLinksFrom(string strFromGuid, IMDataStore ds)
        {
            string strColumn = "Link.ToGUID";
            string strQuery = "Link.FromGUID = \""
                + strFromGuid + "\"";
            return GetList(strColumn, strQuery, "ToGUID", ds != null ? ds : DataStore);
        }

        /// <summary>
        /// Runs the query and reads one named field, in the common namespace, from each result row
        /// as a string; duplicates are kept.
        /// </summary>
        private static List<string> GetList(string strFields, string strQuery, string strFieldname, IMDataStore ds)
        {
            MEnum enumItems = (MEnum)ds.Get(strFields, strQuery, "");
            List<string> guidsToReturn = new List<string>();
            foreach (MItem item in (IMEnum)enumItems)
            {
                guidsToReturn.Add(Convert.ToString(((IMEnumProperty)((IMItem)item).Properties)[strFieldname, "http://sw.nokia.com/MdE"]));
            }
            return guidsToReturn;
        }

        /// <summary>
        /// Writes value and reports true when it differs from the stored value by the != operator
        /// on object; a missing property reads as null.
        /// </summary>
        public static bool ChangePropertyIfNecessary(IMItem item, string property, string ns, object value)
        {
            object retTags = GetPropertyValue(item, property, ns);

            bool changed = false;
            if (retTags != value)
            {
                item.Properties[property, ns] = value;
                changed = true;
            }

            return changed;
        }
        /// <summary>
        /// A missing property counts as a change, so a first write always happens. The stored value
        /// is cast to bool?, so it must be a bool when present.
        /// </summary>
        public static bool ChangeBoolPropertyIfNecessary(IMItem item, string property, string ns, bool value)
        {
            bool? retTags = (bool?)GetPropertyValue(item, property, ns);

            bool changed = false;
            if (!retTags.HasValue || retTags.Value != value)
            {
                item.Properties[property, ns] = value;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Returns an empty string instead of failing when the property is absent; a present value
        /// must be a string.
        /// </summary>
        public static string GetStringPropertyWithCheck(IMItem item, string propName, string ns)
        {
            if (item.Properties.KeyExists(propName, ns))
            {
                return (string)item.Properties[propName, ns];
            }
            else
            {
                return "";
            }
        }
        
        /// <summary>
        /// No existence check; use GetStringPropertyWithCheck when the property may be absent.
        /// </summary>
        public static string GetStringProperty(IMItem item, string propName, string ns)
        {
            return (string)item.Properties[propName, ns];
        }

        /// <summary>
        /// Returns null for an absent property, which lets callers tell absent from present.
        /// </summary>
        public static object GetPropertyValue(IMItem item, string propName, string ns)
        {
            if (item.Properties.KeyExists(propName, ns))
            {
                return item.Properties[propName, ns];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when absent; a present value goes through Convert.ToInt32, so numeric
        /// strings and other convertible types are accepted.
        /// </summary>
        public static int? GetIntPropertyWithCheck(IMItem item, string propName, string ns)
        {
            if (item.Properties.KeyExists(propName, ns))
            {
                object val = item.Properties[propName, ns];
                return Convert.ToInt32(val);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unchecked counterpart of GetIntPropertyWithCheck.
        /// </summary>
        public static int GetIntProperty(IMItem item, string propName, string ns)
        {
            return Convert.ToInt32(item.Properties[propName, ns]);
        }

        /// <summary>
        /// Convert.ToInt64 accepts any convertible numeric value, such as the long album type
        /// written by CreateSystemAlbums.
        /// </summary>
        public static long GetLongProperty(IMItem item, string propName, string ns)
        {
            return Convert.ToInt64(item.Properties[propName, ns]);
        }

        /// <summary>
        /// Same braced format used for tags and locations, a lowercase hyphenated GUID between
        /// curly braces.
        /// </summary>
        public static string NewGUID()
        {
            return "{" + System.Guid.NewGuid().ToString() + "}";
        }

        /// <summary>
        /// False for exactly these two values and true for every other long.
        /// </summary>
        public static bool IsValidLong(System.Int64 value)
        {
            if (value != -2147483647L && value != System.Int32.MinValue)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A value is invalid only when it equals MDSConstants.LB_INVALID_DATETIME exactly.
        /// </summary>
        public static bool IsValidDateTime(DateTime value)
        {
            if (MDSConstants.LB_INVALID_DATETIME.CompareTo(value) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Orders the given items by ascending creation date and returns the first one. The list
        /// must be non-empty, since PopulateItems returns null for empty input and the first
        /// element is read without a check.
        /// </summary>
        public static IMItem GetEarliestObject(List<string> itemGuids, IMDataStore ds)
        {
            IMEnum filterItems = PopulateItems(itemGuids, "Item",
                "ORDER BY Item.CreationDate ASC", ds);

            return filterItems[0] as IMItem;
        }

        /// <summary>
        /// Doubles each backslash so the string can be placed in a query literal; for example a\b
        /// becomes a\\b, and other characters are copied unchanged.
        /// </summary>
        public static string ConvertBackSlashes(string str)
        {
            string strNew = "";
            for (int i = 0; i < str.Length; i++)
            {
                strNew += str[i];
                if (str[i] == '\\')
                    strNew += '\\';
            }
            return strNew;
        }

        /// <summary>
        /// Returns the location contexts the item links to, or whatever the store returns when
        /// there are none.
        /// </summary>
        public static IMEnum GetLocationContexts(IMItem item, IMDataStore ds)
        {
            IMDataStore _ds = ds != null ? ds : DataStore;

            string query = "Links from Item as locitem where locitem.GUID = \"" + item.GUID + "\"";
            IMEnum enumToReturn = _ds.Get("LocationContext", query, "");
            return enumToReturn;
        }

        /// <summary>
        /// Returns the distinct folder paths of items whose item type is in mimeTypes, keeping one
        /// entry per path regardless of letter case.
        /// </summary>
        public static List<string> GetListOfDistinctPaths(List<string> mimeTypes, IMDataStore ds)
        {
            IMDataStore _ds = (ds == null ? DataStore : ds);
            List<string> ret = new List<string>();
            Dictionary<string, string> retDic = new Dictionary<string, string>();
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("Item");
            strQuery.Append(".");
            strQuery.Append("ItemType");
            strQuery.Append(" in (");
            for (int i = 0; i < mimeTypes.Count; ++i)
            {
                strQuery.Append("\"");
                strQuery.Append(mimeTypes[i]);
                strQuery.Append("\"");
                if (i < mimeTypes.Count - 1)
                {
                    strQuery.Append(", ");
                }
            }
            strQuery.Append(")");

            // The COUNT column is requested but only FolderPath is read here;
            // GetEnumOfDistinctPaths hands the counts to the caller.
            string columns = "distinct File.FolderPath, COUNT(File.FolderPath)";
            string afterQrStr = "GROUP BY File.FolderPath";
            try
            {
                IMEnum oEnum = _ds.Get(columns, strQuery.ToString(), afterQrStr);

                foreach (IMEnumProperty item in oEnum)
                {
                    // The grouped rows are property sets, and the path is read from the
                    // datastore's own namespace rather than the common one.
                    string path = (string)item["FolderPath", "http://www.nokia.com/Me2e/ns/datastore"];
                    // Lower-cased keys make the check case-insensitive; the first spelling seen is
                    // kept, so C:\Pics and c:\pics give only C:\Pics.
                    if (!retDic.ContainsKey(path.ToLower()))
                    {
                        retDic.Add(path.ToLower(), path);
                        ret.Add(path);
                    }
                }
            }
            catch (Exception)
            {

            }
            // A failing query is swallowed, so callers get the paths collected so far, possibly an
            // empty list.
            return ret;
        }

        /// <summary>
        /// Same grouped query as GetListOfDistinctPaths, but the raw result is returned, including
        /// the counts and any paths differing only in case.
        /// </summary>
        public static IMEnum GetEnumOfDistinctPaths(List<string> mimeTypes, IMDataStore ds)
        {
            IMDataStore _ds = (ds == null ? DataStore : ds);
            StringBuilder strQuery = new StringBuilder();
            strQuery.Append("Item");
            strQuery.Append(".");
            strQuery.Append("ItemType");
            strQuery.Append(" in (");
            for (int i = 0; i < mimeTypes.Count; ++i)
            {
                strQuery.Append("\"");
                strQuery.Append(mimeTypes[i]);
                strQuery.Append("\"");
                if (i < mimeTypes.Count - 1)
                {
                    strQuery.Append(", ");
                }
            }
            strQuery.Append(")");

            string columns = "distinct File.FolderPath, COUNT(File.FolderPath)";
            string afterQrStr = "GROUP BY File.FolderPath";
            IMEnum oEnum = null;
            try
            {
                oEnum = _ds.Get(columns, strQuery.ToString(), afterQrStr);
            }
            catch (Exception)
            {

            }
            // Null when the query throws.
            return oEnum;
        }

        /// <summary>
        /// Variant for a caller-built filter; strQuery is used as the full condition.
        /// </summary>
        public static IMEnum GetEnumOfDistinctPaths(string strQuery, IMDataStore ds)
        {
            IMDataStore _ds = (ds == null ? DataStore : ds);

            string columns = "distinct File.FolderPath, COUNT(File.FolderPath)";
            string afterQrStr = "GROUP BY File.FolderPath";
            IMEnum oEnum = null;
            try
            {
                oEnum = _ds.Get(columns, strQuery, afterQrStr);
            }
            catch (Exception)
            {

            }
            return oEnum;
        }

        /// <summary>
        /// Builds a separate store that does not touch the cached shared one; the caller owns it.
        /// With a template store its init flags and no-store namespaces are copied, otherwise flags
        /// are 0, and the application name is always empty.
        /// </summary>
        public static IMDataStore CreateDS(NPCOMUtilityObjectsLib.INPConnectionInfo ci, IMDataStore ds, bool useSchemaExtension)
        {
            IMDataStore ret = new MDataStoreClass();
            int flags = ds != null ? ds.Config.InitFlags : 0;
            ret.Init(ci.MDataStorePath, flags, "");
            if (ds != null)
            {
                ret.Config.NoStoreNamespaces = ds.Config.NoStoreNamespaces;
            }
            if (useSchemaExtension)
            {
                // The schema is extended only on request, using the extension schema from ci.
                ret.Config.ExtendSchema(ci.MExtensionSchema);
            }
            return ret;
        }
        /// <summary>
        /// Joins table and field with a dot, for example Link and ToGUID give Link.ToGUID.
        /// </summary>
        public static string MakeField(string strTable, string strField)
        {
            return strTable + "." + strField;
        }
        /// <summary>
        /// Wraps the input in double quotes as it is; use GetStringListForQuery when the value
        /// needs escaping.
        /// </summary>
        public static string PrepareString(string strInput)
        {
            return "\"" + strInput + "\"";
        }
        #endregion
        # endregion

        # region Private members

        //Datastore variables. Initialised by whoever uses this class.
        private static volatile IMDataStore m_dataStore = null;
        /// <summary>
        /// Reset to null together with m_dataStore whenever DataStoreInfo is set.
        /// </summary>
        private static volatile IMDataStore m_ThumbDataStore = null;
        /// <summary>
        /// Connection info backing DataStoreInfo; null until the setter runs.
        /// </summary>
        private static NPCOMUtilityObjectsLib.INPConnectionInfo m_dsInfo = null;
        /// <summary>
        /// Lock object that makes the shared store's creation run only once at a time.
        /// </summary>
        private static object _syncDSInit = new object();
        /// <summary>
        /// Delegate type for an operation that takes any number of arguments and returns an object.
        /// </summary>
        public delegate object DatastoreOpDelegate(params object[] objs);
        # endregion
    }
}
