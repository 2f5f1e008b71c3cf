using System;
using System.Collections.Generic;
using System.Text;

using Nokia.MPlatform.MItems;         // for items
using Nokia.MPlatform.MDataStore;      // for the datastore classes
using NPCOMUtilityObjectsLib;    // for INPConnectionInfo
using System.Runtime.InteropServices;
using System.IO;

namespace Nokia.NokiaPhotos.DataStoreLib
{
    /// <summary>
    /// Static helpers over the main and keyword data stores. Each store is opened lazily on first
    /// access and cached in a static field until DataStoreInfo is assigned again.
    /// </summary>
    public class MDataStoreUtils
    {
        /// <summary>
        /// Signature for a data store operation that takes any number of arguments and returns one
        /// result.
        /// </summary>
        public delegate object DatastoreOpDelegate(params object[] objs);

        /// <summary>
        /// Volatile, so a thread reading this outside the lock in DataStore sees a store only after
        /// it has been fully initialised and assigned.
        /// </summary>
        static private volatile IMDataStore m_dataStore = null;
        static private INPConnectionInfo m_dsInfo = null;
        static private object _syncDSInit = new object();
        static IMDataStore m_KeywordDataStore = null;
        static object m_KeywordDataStoreLock = new object();

        static string APPDATA_SUBFOLDER = "Nokia";
        static string DATASTORE_FOLDER = "Nokia Data Store";
        /// <summary>
        /// Set each time DataStore opens the main store: true when no database file was found on
        /// disk before Init ran.
        /// </summary>
        static bool m_bNewDatastoreCreated = false;


        /// <summary>
        /// Keyword store opened with its own path, its own init flags and its own optional
        /// extension schema. It copies the main store's no-store namespaces, so reading this
        /// property also opens the main store.
        /// </summary>
        public static IMDataStore KeywordDataStore
        {
            get
            {
                // There is no second null check inside the lock, so two threads that both see null
                // can each open a keyword store, and the last one assigned wins.
                if (m_KeywordDataStore == null) // Not thread-safe!
                {
                    lock (m_KeywordDataStoreLock)
                    {
                        try
                        {
                            IMDataStore keywordDataStore = new MDataStoreClass();
                            // These flags differ from the main store's flags. Both stores read
                            // DataStoreInfo, so both depend on the same connection info.
                            EMDataStoreInitFlags eInitFlags = EMDataStoreInitFlags.E_MDSDBLIB_INIT_ALLOCDEFS |
                                EMDataStoreInitFlags.E_MDSDBLIB_INIT_HIDENPPRIVATE |
                                EMDataStoreInitFlags.E_MDSDBLIB_INIT_NONPERSDEFS |
                                EMDataStoreInitFlags.E_MDSDBLIB_INIT_NOUPDATEOBJ;
                            // If Init or ExtendSchema throws, the field stays null and the
                            // property returns null. The next read tries to open the store again.
                            keywordDataStore.Init(DataStoreInfo.MSearchDataStorePath, eInitFlags, DataStoreInfo.ApplicationName);
                            if (DataStoreInfo.MSearchDataStoreExtensionSchema != null)
                                keywordDataStore.Config.ExtendSchema(DataStoreInfo.MSearchDataStoreExtensionSchema);
                            // Reads DataStore here, so the main store is opened first if it is not
                            // already open.
                            keywordDataStore.Config.NoStoreNamespaces = DataStore.Config.NoStoreNamespaces;
                            // Assigned only after every configuration step has succeeded, so other
                            // threads never see a half-configured store.
                            m_KeywordDataStore = keywordDataStore;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return m_KeywordDataStore;
            }
        }


        /// <summary>
        /// Per-user local application data folder, then APPDATA_SUBFOLDER, then DATASTORE_FOLDER.
        /// It is evaluated on every read, not cached.
        /// </summary>
        public static string DefaultDatastorePath
        {
            get
            {
                string strPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                strPath = Path.Combine(strPath, APPDATA_SUBFOLDER);
                strPath = Path.Combine(strPath, DATASTORE_FOLDER);

                return strPath;
            }
        }

        /// <summary>
        /// The database file the main store is expected to create when no explicit path is
        /// configured. It is used only to decide NewDatastoreCreated.
        /// </summary>
        private static string DefaultDatastoreFullPath
        {
            get
            {
                // The relative part uses a backslash, so this path assumes Windows separators.
                return Path.Combine(DefaultDatastorePath, "DataBase\\MDataStore.db3");
            }
        }

        /// <summary>
        /// Stores whether a datastore was created after the last call to the datastore
        /// </summary>
        public static bool NewDatastoreCreated
        {
            get { return m_bNewDatastoreCreated; }
        }

        /// <summary>
        /// Gives access to the MDataStore
        /// </summary>
        public static IMDataStore DataStore
        {
            get
            {
                // First null test without the lock, to avoid locking on every read. The test at
                // the next level repeats it under the lock (double-checked).
                if (m_dataStore == null)	// Not thread-safe!
                {
                    lock (_syncDSInit)
                    {
                        if (m_dataStore == null)
                        {
                            // The file check must run before Init, because Init may create the
                            // file. A null or empty configured path falls back to the default file
                            // location.
                            if (DataStoreInfo.MDataStorePath != null && DataStoreInfo.MDataStorePath.Length > 0) // Check previously created DSs 
                                m_bNewDatastoreCreated = !System.IO.File.Exists(Path.Combine(DataStoreInfo.MDataStorePath, "DataBase\\MDataStore.db3"));
                            else
                                m_bNewDatastoreCreated = !System.IO.File.Exists(MDataStoreUtils.DefaultDatastoreFullPath);

                            IMDataStore dataStore = new MDataStoreClass();
                            // Only NOLINKOBJ is passed. The keyword store uses a different set of
                            // flags.
                            EMDataStoreInitFlags eInitFlags = EMDataStoreInitFlags.E_MDSDBLIB_INIT_NOLINKOBJ;
                            try
                            {
                                // If Init or ExtendSchema throws, m_dataStore stays null and the
                                // property returns null. Callers that dereference the result then
                                // fail; the next read retries the open.
                                dataStore.Init(DataStoreInfo.MDataStorePath, eInitFlags, DataStoreInfo.ApplicationName);


                                if (DataStoreInfo.MExtensionSchema != null)
                                {
                                    dataStore.Config.ExtendSchema(DataStoreInfo.MExtensionSchema);
                                }
                                // Published last, so a store whose schema extension failed is
                                // never cached.
                                m_dataStore = dataStore;
                            }
                            catch (Exception)
                            {
                            }



                        }
                    }

                }

                return m_dataStore;
            }
        }

        /// <summary>
        /// Must be assigned before either store is used. Reading it while unset throws
        /// ArgumentNullException.
        /// </summary>
        public static INPConnectionInfo DataStoreInfo
        {
            get
            {
                if (m_dsInfo == null)
                    throw new ArgumentNullException("DataStoreInfo", "DataStoreInfo property is not initialized.");
                return m_dsInfo;
            }
            set
            {
                // Assigning new connection info drops both cached stores, so the next reads reopen
                // them with the new paths. The old store objects are not closed here.
                m_dataStore = null;
                m_KeywordDataStore = null;
                m_dsInfo = value;
            }
        }

        /// <summary>
        /// Creates a relation between the two objects identified by the GUIDs and the relation given as
        /// an argument
        /// </summary>
        /// <param name="fromGUID"></param>
        /// <param name="toGUID"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public static IMItem CreateLink(string fromGUID, string toGUID)
        {
            // Default relation "related" with link type Normal.
            return (CreateLink(fromGUID, toGUID, "related", MDSConstants.ENPDatastoreLinkTypes.Normal));
        }

        /// <summary>
        /// Creates a relation between the two objects identified by the GUIDs and the relation given as
        /// an argument
        /// </summary>
        /// <param name="fromGUID"></param>
        /// <param name="toGUID"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public static IMItem CreateLink(string fromGUID, string toGUID, string relation)
        {
            return (CreateLink(fromGUID, toGUID, relation, MDSConstants.ENPDatastoreLinkTypes.Normal));
        }

        /// <summary>
        /// Creates a relation between the two objects identified by the GUIDs and the relation given as
        /// an argument
        /// </summary>
        /// <param name="fromGUID"></param>
        /// <param name="toGUID"></param>
        /// <param name="relation"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static IMItem CreateLink(string fromGUID, string toGUID, string relation, MDSConstants.ENPDatastoreLinkTypes type)
        {
            // The link gets no GUID here, unlike CreateLinks, so the caller or the store must
            // assign one. The item is only built; nothing is written to the store.
            IMItem link = new MItemClass();
            link.SchemaType = "Link";
            link.Properties.Add(fromGUID, "FromGUID", "http://sw.nokia.com/MdE");
            link.Properties.Add(toGUID, "ToGUID", "http://sw.nokia.com/MdE");
            link.Properties.Add(relation, "Relation", "http://sw.nokia.com/MdE");
            // Stored as the enum's integer value, not its name.
            link.Properties.Add((int)type, "LinkType", "http://sw.nokia.com/MdE");
            return link;
        }

        /// <summary>
        /// Creates a relation between the two objects
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public static IMItem CreateLink(IMItem from, IMItem to, string relation)
        {
            // Throws NullReferenceException if either item is null.
            return CreateLink(from.GUID, to.GUID, relation, MDSConstants.ENPDatastoreLinkTypes.Normal);
        }

        /// <summary>
        /// Creates a relation between the two objects
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="relation"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static IMItem CreateLink(IMItem from, IMItem to, string relation, MDSConstants.ENPDatastoreLinkTypes type)
        {
            return CreateLink(from.GUID, to.GUID, relation, type);
        }


        /// <summary>
        /// Creates links with relation 'related' from one item in the beginning to items and puts those links to
        /// an IEnum
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public static IMEnum CreateLinks(string strFromGUID, List<string> toGUIDs)
        {
            // Each link gets a fresh GUID and is keyed by it in the enum. An empty list gives an
            // empty enum, and duplicate target GUIDs give duplicate links.
            IMEnum links = new MEnumClass();
            IMItem link;
            foreach (string toGUID in toGUIDs)
            {
                link = new MItemClass();
                link.GUID = NewGUID();
                link.SchemaType = "Link";
                link.Properties.Add(strFromGUID, "FromGUID", "http://sw.nokia.com/MdE");
                link.Properties.Add(toGUID, "ToGUID", "http://sw.nokia.com/MdE");
                link.Properties.Add("related", "Relation", "http://sw.nokia.com/MdE");
                link.Properties.Add((int)MDSConstants.ENPDatastoreLinkTypes.Normal, "LinkType", "http://sw.nokia.com/MdE");

                links.Add(link, link.GUID);
            }

            return links;
        }

        /// <summary>
        /// True when at least one link runs from fromGUID to toGUID in the given store, or in
        /// DataStore when datastore is null.
        /// </summary>
        public static bool LinkExists(string fromGUID, string toGUID, IMDataStore datastore)
        {
            IMEnum links = GetLinks(fromGUID, toGUID, datastore);

            if (links != null && links.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Gets the links between the item pairs
        /// </summary>
        /// <param name="fromGUIDs"></param>
        /// <param name="toGUIDs"></param>
        /// <returns></returns>
        public static IMEnum GetLinks(List<string> fromGUIDs, List<string> toGUIDs, IMDataStore datastore)
        {
            // A null datastore means the shared main store. This rule holds for every method in
            // this class that takes a store argument.
            IMDataStore ds = datastore != null ? datastore : DataStore;

            // Matches links whose FromGUID is in one list and whose ToGUID is in the other. An
            // empty list produces "IN ()", which is passed to the store as is.
            string query = MakeInQuery("Link", "FromGUID", fromGUIDs) + " AND " + MakeInQuery("Link", "ToGUID", toGUIDs);
            IMEnum links = ds.Get("Link", query, "");
            return links;
        }

        /// <summary>
        /// Retrieves the links connecting the given items
        /// </summary>
        /// <param name="fromGUID"></param>
        /// <param name="toGUIDs"></param>
        /// <param name="datastore"></param>
        /// <returns></returns>
        public static IMEnum GetLinks(string fromGUID, List<string> toGUIDs, IMDataStore datastore)
        {
            // Wraps the single GUID so the list overload builds the query.
            List<string> singleList = new List<string>(1);
            singleList.Add(fromGUID);
            return GetLinks(singleList, toGUIDs, datastore);
        }

        /// <summary>
        /// Retrieves the links connecting the given items
        /// </summary>
        /// <param name="fromGUID"></param>
        /// <param name="toGUIDs"></param>
        /// <param name="datastore"></param>
        /// <returns></returns>
        public static IMEnum GetLinks(List<string> fromGUIDs, string toGUID, IMDataStore datastore)
        {
            List<string> singleList = new List<string>(1);
            singleList.Add(toGUID);
            return GetLinks(fromGUIDs, singleList, datastore);
        }

        /// <summary>
        /// Retrieves the links connecting the given items
        /// </summary>
        /// <param name="fromGUID"></param>
        /// <param name="toGUIDs"></param>
        /// <param name="datastore"></param>
        /// <returns></returns>
        public static IMEnum GetLinks(string fromGUID, string toGUID, IMDataStore datastore)
        {
            List<string> fromGuids = new List<string>(1);
            fromGuids.Add(fromGUID);
            List<string> toGuids = new List<string>(1);
            toGuids.Add(toGUID);
            return GetLinks(fromGuids, toGuids, datastore);
        }

        /// <summary>
        /// Creates a enumeration from the items and the link
        /// </summary>
        /// <param name="spItem">Item object</param>
        /// <param name="spLink">Link object</param>
        /// <returns>The enum of two added object (link and item)</returns>
        private static IMEnum CreateLinkEnum(IMItem spItem, IMItem spLink)
        {
            // Returns null unless both the item and the link are non-null. The item is added
            // before the link.
            IMEnum spItems = null;

            if (spItem != null && spLink != null)
            {
                spItems = new MEnumClass();

                if (spItems != null)
                {
                    spItems.Add(spItem);
                    spItems.Add(spLink);
                }
            }

            return spItems;
        }

        /// <summary>
        /// All tags are added to this implementation function which takes the type and the
        /// datastore schema as arguments. The IMItem which it returns is not really usable since
        /// there is no link between the tag and the item which it refers to
        /// </summary>
        /// <param name="strTitle">The title of the tag (i.e. the name) </param>
        /// <param name="strSchema">The schema of the object: MDE can use two different schemas</param>
        /// <returns>An IMItem with the given schema and title but no relationship to any other object</returns>
        private static IMItem CreateTagImpl(string strTitle, string strSchema, string strMimeType)
        {
            // Returns null when any argument is null. The tag gets a fresh GUID but has no link to
            // anything.
            IMItem spTag = null;

            if (strTitle != null && strSchema != null && strMimeType != null)
            {
                spTag = new MItemClass();

                if (spTag != null)
                {
                    spTag.SchemaType = strSchema;
                    spTag.GUID = MDataStoreUtils.NewGUID();
                    spTag.Properties["Title", "http://sw.nokia.com/MdE"] = strTitle;
                    spTag.Properties["ItemType", "http://sw.nokia.com/MdE"] = strMimeType;
                }
            }

            return spTag;
        }

        /// <summary>
        /// Creates a tag which are applicable to any file i.e. not only images
        /// </summary>
        /// <param name="strTag">The name of the tag: this is the important field i.e. a unique name of a tag</param>
        /// <returns>An MItem with the tag title in it</returns>
        public static IMItem CreateTag(string strTag)
        {
            // Tag MIME type, written to the ItemType property in the MdE namespace.
            return CreateTagImpl(strTag, "Tag", "application/vnd.nokia.mde.tag");
        }

        /// <summary>
        /// Creates a tag (represented as an MItem) with a tag title in it. This is linked to the given item
        /// This is a useful method for other geotaggers to call since they (unlike auto-geotags) won't need to
        /// move the items to the location tag or add links between them and location tags
        /// </summary>
        /// <param name="strLocation">The title of the tag i.e. the English name</param>
        /// <returns>The item linking the object with the tag which was created</returns>
        public static IMEnum CreateTag(string strTag, IMItem spLinkTo)
        {
            IMEnum spResults = null;

            if (strTag != null)
            {
                IMItem spTag = CreateTag(strTag);

                if (spTag != null)
                {
                    // The link runs from the tag to the item, so the tag's GUID becomes FromGUID.
                    // A null spLinkTo throws here.
                    IMItem spLink = CreateLink(spTag, spLinkTo, "related");

                    if (spLink != null)
                    {
                        spResults = CreateLinkEnum(spTag, spLink);
                    }
                }
            }
            return spResults;
        }

        /// <summary>
        /// Creates a Non-auto location tag that has no cell info and no country
        /// </summary>
        /// <param name="strLocation">The English name for the location tag</param>
        /// <returns>An MItem with the location tag info</returns>
        public static IMItem CreateLocationTag(string strLocation)
        {
            // Only Normal tags are created here, so the cell and country values are ignored in
            // CreateLocationTag.
            return CreateLocationTag(strLocation, MDSConstants.ENPLocationTagTypes.Normal, 0, "", "", 0, 0, 0);
        }

        /// <summary>
        /// Creates an auto-tag i.e. a location tag that is based on the network cell ID
        /// </summary>
        /// <param name="strLocation">The title of the location tag</param>
        /// <returns>An MItem containing all the required info</returns>
        public static IMItem CreateAutoLocationTag(string strLocation)
        {
            // AutoLocation with every cell field zero or empty: the cell properties are written
            // with those placeholder values.
            return CreateLocationTag(strLocation, MDSConstants.ENPLocationTagTypes.AutoLocation, 0, "", "", 0, 0, 0);
        }

        /// <summary>
        /// Creates a location tag which is applicable to images and videos only
        /// </summary>
        /// <param name="strLocation">The English name of the tag</param>
        /// <param name="type">Normal or auto-location (actually the choices are only those but lets write for extensibility)</param>
        /// <param name="nCellID">The ID in cellnames of the cell id</param>
        /// <param name="cellname">The interweb string of the cell</param>
        /// <param name="country">The interweb string of the name of the country (or geographical area can be arbitrarily chosen)</param>
        /// <param name="lac">The gsm location area code or something similar of the location</param>
        /// <param name="mcc">The mobile country code (of the user location not the location of the tag)</param>
        /// <param name="mnc">The mobile network code (of the user location not the location of the tag)</param>
        /// <returns>An MItem which holds the required info</returns>
        public static IMItem CreateLocationTag(string strLocation, MDSConstants.ENPLocationTagTypes type, int nCellID, string cellname, string country, int lac, int mcc, int mnc)
        {
            IMItem spLocation = CreateTagImpl(strLocation, "LocationTag", "application/vnd.nokia.nokiaphotos.locationtag");

            if (spLocation != null)
            {
                // The type is written as an int under the nokiaphotos namespace, not the MdE one.
                spLocation.Properties["Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = Convert.ToInt32(type);

                if (type == MDSConstants.ENPLocationTagTypes.AutoLocation)
                {
                    spLocation.Properties["CellID", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = nCellID;
                    spLocation.Properties["CellName", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = cellname;
                    spLocation.Properties["Country", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = country;
                    spLocation.Properties["LocationAreaCode", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = lac;
                    spLocation.Properties["CountryCode", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = mcc;
                    spLocation.Properties["NetworkCode", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = mnc;
                }
            }
            return spLocation;
        }

        /// <summary>
        /// Creates a location tag and links it to the link target 
        /// </summary>
        /// <param name="strLocation">The English name for the location tag</param>
        /// <param name="type">The type - either Normal or AutoLocation</param>
        /// <param name="nCellID">The ID of the cell in cellnames</param>
        /// <param name="cellname">Cell name in the user’s language</param>
        /// <param name="country">The English name of the country</param>
        /// <param name="lac">The GSM local area code</param>
        /// <param name="mcc">The mobile network code</param>
        /// <param name="mnc"></param>
        /// <param name="spLinkTo"></param>
        /// <returns></returns>
        public static IMEnum CreateLocationTag(string strLocation, MDSConstants.ENPLocationTagTypes type, int nCellID, string cellname, string country, int lac, int mcc, int mnc, IMItem spLinkTo)
        {
            IMEnum spResults = null;

            if (strLocation != null)
            {
                IMItem spLocation = CreateLocationTag(strLocation, type, nCellID, cellname, country, lac, mcc, mnc);

                if (spLocation != null)
                {
                    IMItem spLink = CreateLink(spLocation, spLinkTo, "related");

                    if (spLink != null)
                    {
                        spResults = CreateLinkEnum(spLocation, spLink);
                    }
                }
            }
            return spResults;
        }

        /// <summary>
        /// Creates an Album Record
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strGUID"></param>
        /// <returns></returns>
        public static IMItem CreateAlbum(string strName, string strGUID)
        {
            IMItem spAlbum = new MItemClass();
            spAlbum.GUID = strGUID;
            spAlbum.SchemaType = "Album";
            spAlbum.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.mde.album";
            spAlbum.Properties["Title", "http://sw.nokia.com/MdE"] = strName;
            return spAlbum;
        }

        /// <summary>
        /// Convenience method to create an album with a strGUID given from this class
        /// </summary>
        /// <param name="strName">The name to be given to the album</param>
        /// <returns>An IMItem with the album settings</returns>
        public static IMItem CreateAlbum(string strName)
        {
            return CreateAlbum(strName, NewGUID());
        }

        /// <summary>
        /// Creates an album if it does not already exists
        /// </summary>
        /// <param name="strAlbumName"></param>
        /// <param name="strGuid"></param>
        private static void CreateSystemAlbumIfNeeded(string strAlbumName, string strGuid)
        {
            // Selects only Album.Type for the matching GUID, so an existing album comes back with
            // just that field loaded.
            IMEnum retList = DataStore.Get(MakeField("Album", "Type"), MakeField("Item", "GUID") + " = \"" + strGuid + "\"", 0);
            IMItem albumItem = null;

            if (retList == null || retList.Count == 0) // No album let 
            {
                albumItem = CreateAlbum(strAlbumName, strGuid);

                if (albumItem != null)
                {
                    // Same GUID that CreateSystemAlbums passes for the favourites album.
                    if (strGuid == "{11414624-bea4-48a8-b77a-a804b18736f3}")
                    {
                        albumItem.Properties["Type", "http://sw.nokia.com/MdE"] = EMAlbumType.E_MDE_ALBUM_TYPE_FAVORITES;
                    }
                    else
                    {
                        albumItem.Properties["Type", "http://sw.nokia.com/MdE"] = EMAlbumType.E_MDE_ALBUM_TYPE_SYSTEM;
                    }
                    DataStore.Add(albumItem);
                }
            }
            else
            {
                albumItem = retList[0] as IMItem;
                if (albumItem != null)
                {
                    // Repairs an existing album when its Type is missing, or when a non-favourites
                    // system album is marked FAVORITES. An existing favourites album that has some
                    // other type is left alone.
                    if (!albumItem.Properties.KeyExists("Type", "http://sw.nokia.com/MdE") || 
                        ((long)albumItem.Properties["Type", "http://sw.nokia.com/MdE"] == (long)EMAlbumType.E_MDE_ALBUM_TYPE_FAVORITES && strGuid != "{11414624-bea4-48a8-b77a-a804b18736f3}"))
                    {
                        // Clears the changed flag before setting Type, so only the Type change
                        // counts toward the update.
                        albumItem.Changed = false;
                        if (strGuid == "{11414624-bea4-48a8-b77a-a804b18736f3}")
                        {
                            albumItem.Properties["Type", "http://sw.nokia.com/MdE"] = EMAlbumType.E_MDE_ALBUM_TYPE_FAVORITES;
                        }
                        else
                        {
                            albumItem.Properties["Type", "http://sw.nokia.com/MdE"] = EMAlbumType.E_MDE_ALBUM_TYPE_SYSTEM;
                        }

                        // NOLASTMODIFIED keeps the repair from changing the album's last-modified
                        // date.
                        DataStore.Update(albumItem, EMDataStoreUpdateFlags.E_MDSDBLIB_UPDATE_NOLASTMODIFIED);
                    }
                }
            }
        }


        /// <summary>
        /// Creates the system albums if they do not exist
        /// </summary>
        public static void CreateSystemAlbums(string strFav, string strLatest)
        {
            CreateSystemAlbumIfNeeded(strFav, "{11414624-bea4-48a8-b77a-a804b18736f3}");
            CreateSystemAlbumIfNeeded(strLatest, "{110cbe99-ac70-475c-a589-13a123f2aee9}");
        }

        /// <summary>
        /// Adds an item to an album - currently just a proxy to CreateLink
        /// </summary>
        /// <param name="itemGUID"></param>
        /// <param name="albumGUID"></param>
        /// <returns></returns>
        public static IMItem AddItemToAlbum(string itemGUID, string albumGUID)
        {
            // The link runs from the album to the item. Only the link item is returned; nothing is
            // written to the store.
            return CreateLink(albumGUID, itemGUID);
        }


        /// <summary>
        /// Gets the links associated with a thumbnail
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IMEnum GetLinksAll(IMItem item)
        {
            return GetLinksAll(item, null);
        }
        /// <summary>
        /// Returns links where the item is either end. A link from the item to itself appears
        /// twice. A null item throws.
        /// </summary>
        public static IMEnum GetLinksAll(IMItem item, MDataStore datastore)
        {
            MEnum results = new MEnumClass();
            IMDataStore ds = datastore != null ? datastore : DataStore;

            if (ds != null)
            {
                string strQuery = null;

                // GUID to some item
                strQuery = MakeField("Link", "FromGUID") + " = \"" + item.GUID + "\"";
                results.AddAll(ds.Get("Link", strQuery));

                // GUID to the thumbnail
                strQuery = MakeField("Link", "ToGUID") + " = \"" + item.GUID + "\"";
                results.AddAll(ds.Get("Link", strQuery));
            }
            return results;
        }


        /// <summary>
        /// Gets the album links for the items supplied with GUIDs
        /// </summary>
        /// <param name="spFiles">The GUIDs for the items that need to be added</param>
        /// <returns></returns>
        public static IMEnum GetAlbumLinks(IMEnum items, IMDataStore datastore)
        {
            // An empty or null input returns an empty enum without querying the store.
            if (items == null || items.Count == 0)
            {
                return new MEnumClass();
            }

            IMDataStore ds = datastore != null ? datastore : DataStore;

            // Any link that points at one of the items is returned, whatever kind of item is at
            // the From end.
            string query = MakeInQuery("Link", "ToGUID", items);
            IMEnum links = ds.Get("Link", query);
            return links;
        }


        /// <summary>
        /// Deletes the links which have as FromGUID the AlbumGUID
        /// </summary>
        /// <param name="AlbumGUID">The GUID (FromGUID) of the link to be deleted</param>
        public static void DeleteLinks(string AlbumGUID, IMDataStore datastore)
        {
            IMDataStore ds = datastore != null ? datastore : DataStore;
            string query = MakeField("Link", "FromGUID") + " = \"" + AlbumGUID + "\"";
            IMEnum links = ds.Get("Link", query);
            ds.Delete(links);
        }

        /// <summary>
        /// Deletes the links which have as From the strFromGuid
        /// </summary>
        /// <param name="strFromGuid"></param>
        public static void DeleteLinksFrom(string strFromGuid)
        {
            DeleteLinksFrom(strFromGuid, DataStore);
        }

        /// <summary>
        /// Deletes the links which have as From the strFromGuid
        /// </summary>
        /// <param name="strFromGuid"></param>
        public static void DeleteLinksFrom(string strFromGuid, IMDataStore datastore)
        {
            IMDataStore ds = datastore != null ? datastore : DataStore;
            string query = MakeField("Link", "FromGUID") + " = \"" + strFromGuid + "\"";
            ds.Delete(ds.Get("Link", query));
        }

        /// <summary>
        /// Deletes the links that have as To the strToGuid
        /// </summary>
        /// <param name="strToGuid"></param>
        public static void DeleteLinksTo(string strToGuid)
        {
            DeleteLinksTo(strToGuid, DataStore);
        }

        /// <summary>
        /// Deletes the links that have as To the strToGuid
        /// </summary>
        /// <param name="strToGuid"></param>
        public static void DeleteLinksTo(string strToGuid, IMDataStore datastore)
        {
            IMDataStore ds = datastore != null ? datastore : DataStore;

            string query = MakeField("Link", "ToGUID") + " = \"" + strToGuid + "\"";
            ds.Delete(ds.Get("Link", query));
        }

        /// <summary>
        /// Replaces the latest images and videos. Deletes the links from latest catalog
        /// and creates new links to latest catalog
        /// </summary>
        public static void ReplaceLatestImagesAndVideos(IMEnum items, IMDataStore datastore)
        {
            ReplaceAlbumItems(items, "{110cbe99-ac70-475c-a589-13a123f2aee9}", datastore);
        }

        /// <summary>
        /// Replaces the latest images and videos. Deletes the links from latest catalog
        /// and creates new links to latest catalog
        /// </summary>
        public static void ReplaceLatestImagesAndVideos(IEnumerable<string> items, IMDataStore datastore)
        {
            ReplaceAlbumItems(items, "{110cbe99-ac70-475c-a589-13a123f2aee9}", datastore);
        }

        /// <summary>
        /// Deletes the links from the album specified by <AlbumGUID>
        /// and creates new links to the album specified by <AlbumGUID>
        /// </summary>
        private static void ReplaceAlbumItems(IMEnum items, string AlbumGUID, IMDataStore datastore)
        {
            IMDataStore ds = datastore != null ? datastore : DataStore;

            string query = MakeField("Link", "FromGUID") + " = \"" + AlbumGUID + "\"";
            // The full Link records are fetched so that Delete gets complete items.
            IMEnum links = ds.Get("Link", query);
            ds.Delete(links);
            IMEnum spLinks = new MEnumClass();
            foreach (IMItem item in items)
            {
                spLinks.Add(CreateLink(AlbumGUID, item.GUID, "related"));
            }

            // Adding happens after deleting. If Add throws, the album is left empty.
            ds.Add(spLinks);
        }

        /// <summary>
        /// Deletes the links from the album specified by <AlbumGUID>
        /// and creates new links to the album specified by <AlbumGUID>
        /// </summary>
        /// <param name="itemGuids"></param>
        /// <param name="AlbumGUID"></param>
        private static void ReplaceAlbumItems(IEnumerable<string> itemGuids, string AlbumGUID, IMDataStore datastore)
        {
            IMDataStore ds = datastore != null ? datastore : DataStore;

            string query = MakeField("Link", "FromGUID") + " = \"" + AlbumGUID + "\"";
            // Only Link.GUID is selected, which is enough to identify each link for deletion.
            IMEnum links = ds.Get(MakeField("Link", "GUID"), query);
            ds.Delete(links);
            IMEnum spLinks = new MEnumClass();
            foreach (string guid in itemGuids)
            {
                spLinks.Add(CreateLink(AlbumGUID, guid, "related"));
            }

            ds.Add(spLinks);
        }


        /// <summary>
        /// Given an IMItem with favorite state property in it this method sets the item to
        /// be part of the list of favourites
        /// </summary>
        /// <param name="item">The item object to be a favourite/non-favourite</param>
        public static void SetNPItemFavoriteState(IMEnum items, bool IgnoreLastModifiedDate, bool? overrideValue, IMDataStore datastore)
        {
            if (items != null && items.Count > 0)
            {
                IMDataStore ds = datastore != null ? datastore : DataStore;
                IMEnum spItems = new MEnumClass();

                // Linked items whose source album has Type FAVORITES and the album item type,
                // limited to the given GUIDs.
                String query = "( Links from Album as FavItems where FavItems.Type = " + ((int)EMAlbumType.E_MDE_ALBUM_TYPE_FAVORITES) + " AND FavItems.ItemType = \"application/vnd.nokia.mde.album\") AND " + MakeInQuery("Item", "GUID", items);
                IMEnum favItems = null;
                Dictionary<string, IMItem> favs = new Dictionary<string, IMItem>();

                // The store is queried only when membership has to be worked out. An override
                // applies the same value to every item.
                if (!overrideValue.HasValue)
                {
                    favItems = ds.Get(MakeField("Item", "GUID"), query);

                    // The query can return one item more than once (for example one per album
                    // link), so duplicates are skipped.
                    foreach (IMItem fav in favItems)
                    {
                        if (!favs.ContainsKey(fav.GUID))
                            favs.Add(fav.GUID, fav);
                    }
                }

                foreach (IMItem item in items)
                {
                    bool isFavorite = false;

                    if (!overrideValue.HasValue)
                    {
                        isFavorite = favs.ContainsKey(item.GUID);
                    }
                    else
                    {
                        isFavorite = overrideValue.Value;
                    }


                    // A missing Favorite property counts as a change, so the first pass always
                    // writes every item.
                    bool bChanged = ChangeBoolPropertyIfNecessary(item, "Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos", isFavorite);
                    if (bChanged)
                    {
                        spItems.Add(item);
                    }

                }

                if (spItems.Count > 0)
                {
                    // 0 means default update behaviour, where the store refreshes last-modified.
                    int nUpdateFlags = IgnoreLastModifiedDate ? (int)EMDataStoreUpdateFlags.E_MDSDBLIB_UPDATE_NOLASTMODIFIED : 0;

                    ds.Update(spItems, nUpdateFlags);
                }
            }
        }

        /// <summary>
        /// Given an IMItem with favorite state property in it this method sets the item to
        /// be part of the list of favourites
        /// </summary>
        /// <param name="item">The item object to be a favourite/non-favourite</param>
        public static void SetNPItemFavoriteState(IEnumerable<string> itemGUIDs, bool IgnoreLastModifiedDate, bool? overrideValue, IMDataStore datastore = null)
        {
            IMDataStore ds = datastore != null ? datastore : DataStore;
            IMEnum spItems = ds.Get("Item", MakeInQuery("Item", "GUID", itemGUIDs));

            // break the changed flag, since many of the given items are the same instances retrieved from the ds.
            foreach (IMItem item in spItems)
            {
                // Cleared so that only the Favorite change marks an item as modified.
                item.Changed = false;
            }

            SetNPItemFavoriteState(spItems, IgnoreLastModifiedDate, overrideValue, ds);
        }


        /// <summary>
        /// Gets the items that are linked to albums
        /// </summary>
        /// <param name="albumGuids">list of album guids to search from</param>
        /// <param name="guidsToSearchFrom">items to check</param>
        /// <returns></returns>
        public static List<string> GetItemsLinkedToAlbums(List<string> albumGuids, List<string> guidsToSearchFrom, IMDataStore datastore)
        {
            List<string> guids = new List<string>();

            if (guidsToSearchFrom == null || guidsToSearchFrom.Count == 0)
                return guids;

            IMDataStore ds = datastore != null ? datastore : DataStore;

            string strQuery = MakeInQuery("Link", "FromGUID", albumGuids) + " AND " + MakeInQuery("Link", "ToGUID", guidsToSearchFrom);
            // Only ToGUID is selected, so each result carries just that property.
            IMEnum linkEnum = ds.Get(MakeField("Link", "ToGUID"), strQuery);

            foreach (IMItem item in linkEnum)
            {
                guids.Add((string)item.Properties["ToGUID", "http://sw.nokia.com/MdE"]);
            }

            return guids;
        }

        /// <summary>
        /// Creates a WebFeed object
        /// </summary>
        /// <param name="uri">An URI of the object</param>
        /// <param name="strName">The name of the object</param>
        /// <returns>An MItem with type, URI and name attributes</returns>
        public static IMItem CreateWebFeed(string uri, string strName, string mimeType)
        {
            IMItem spWebThing = new MItemClass();

            spWebThing.SchemaType = "WebFeed";
            spWebThing.Properties["ItemType", "http://sw.nokia.com/MdE"] = mimeType;
            spWebThing.Properties["Title", "http://sw.nokia.com/MdE"] = strName;
            spWebThing.Properties["URI", "http://sw.nokia.com/MdE"] = uri;

            return spWebThing;
        }

        /// <summary>
        /// True when an Item with this GUID exists. The GUID is quoted but not escaped.
        /// </summary>
        public static bool ItemExists(string strGUID, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;

            String selector = MakeField("Item", "GUID");
            IMEnum items = datastore.Get(selector, selector + " = \"" + strGUID + "\"");
            if (items != null && items.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the items of the same type from datastore using a enumeration of items
        /// </summary>
        /// <param name="items">The enumeration of items</param>
        /// <param name="itemType">The type of the items in the enumeration</param>
        /// <returns>The populated IMEnum</returns>
        public static IMEnum PopulateItems(IMEnum items, string itemType, IMDataStore ds)
        {
            IMEnum spItems = null;

            if (items != null && items.Count > 0)
            {
                IMDataStore datastore = ds != null ? ds : DataStore;

                String itemquery = MakeField("Item", "GUID") + " in (";
                for (int i = 0; i < items.Count; i++)
                {
                    // Each element must be an MItem instance; any other object throws
                    // InvalidCastException.
                    itemquery += "\"" + ((MItem)items[i]).GUID + "\"";
                    if (i != items.Count - 1)
                        itemquery += ",";
                }
                itemquery += ")";

                spItems = datastore.Get(itemType, itemquery);
            }

            return spItems;
        }

        /// <summary>
        /// Populates an item list with items from the DataStore matching the given list of GUIDs and orders into wanted order
        /// </summary>
        /// <param name="itemGuids">The enumeration of itemGuids</param>
        /// <param name="itemType">The type of the items in the enumeration (meaning the type of the search)</param>
        /// <param name="ordering">How to order the items in the resulting list</param>
        /// <returns>An MEnum containing all the items from the Data Store matching the given GUIDs</returns>
        public static IMEnum PopulateItems(List<string> itemGuids, String itemType, String ordering, IMDataStore ds)
        {
            IMEnum spItems = null;

            if (itemGuids != null && itemGuids.Count > 0)
            {
                IMDataStore datastore = ds != null ? ds : DataStore;
                String itemquery = MakeInQuery("Item", "GUID", itemGuids);
                spItems = datastore.Get(itemType, itemquery, ordering);
            }

            return spItems;
        }

        public static IMEnum PopulateItems(List<string> itemGuids, String itemType, IMDataStore ds)
        {
            return PopulateItems(itemGuids, itemType, null, ds);

        }

        /// <summary>
        /// Populates an item in datastore
        /// </summary>
        /// <param name="item">Item of incomplete JSON</param>
        /// <param name="itemType">The type of item to be populated</param>
        /// <param name="ds">The datastore it is to be populated from</param>
        /// <returns>The Imitem corresponding to the param object</returns>
        public static IMItem PopulateItem(IMItem item, String itemType, IMDataStore ds)
        {
            return PopulateItem(item.GUID, itemType, ds);
        }

        /// <summary>
        /// Populates an item in datastore
        /// </summary>
        /// <param name="guid">GUID of item of incomplete JSON</param>
        /// <param name="itemType">The type of item to be populated</param>
        /// <param name="ds">The datastore it is to be populated from</param>
        /// <returns>The Imitem with the input guid</returns>
        public static IMItem PopulateItem(String guid, String itemType, IMDataStore ds)
        {
            IMItem item = null;

            if (guid != null && guid.Length > 0 && itemType != null && itemType.Length > 0)
            {

                IMDataStore datastore = ds != null ? ds : DataStore;

                String query = MakeField("Item", "GUID") + "=\"" + guid + "\"";

                IMEnum query_ret = datastore.Get(itemType, query);

                if (query_ret != null && query_ret.Count > 0)
                {
                    item = (IMItem)query_ret[0];
                    // Clears the enum's slot before dropping the enum, so the returned item is
                    // held only by the caller.
                    query_ret[0] = null;
                    query_ret = null;
                }
            }

            return item;
        }

        /// <summary>
        /// Populates the associated data required for calc: calendar, location data and
        /// location tags. It assumes that fullitem is already populated and contains
        /// valid properties for "GUID". Else it does nothing.
        /// </summary>
        /// <param name="fullItem"></param>
        /// <param name="flags"> field to indicate what associated data to populate. 
        ///         Use flags from @link ENPDataStorePopulateFlags.
        /// </param>
        public static void PopulateContextItems(IMItem fullItem, ENPDataStorePopulateFlags flags, string noStoreNs, IMDataStore ds)
        {
            // The store is resolved before the null check, so a null fullItem with no open store
            // still returns without throwing.
            IMDataStore datastore = ds == null ? DataStore : ds;
            if (fullItem == null) return;

            // Builds: links from Item as myItem where myItem.GUID = "<guid>". The same query is
            // reused for each record type.
            StringBuilder query = new StringBuilder("links from ");
            query.Append("Item");
            query.Append(" as myItem where myItem.");
            query.Append("GUID");
            query.Append(" = \"");
            query.Append(fullItem.GUID);
            query.Append("\"");

            // Getting calendar context
            if ((flags & ENPDataStorePopulateFlags.CalendarContext) == ENPDataStorePopulateFlags.CalendarContext)
            {
                IMEnum calcontextList = datastore.Get("CalendarContext", query.ToString());
                if (calcontextList != null && calcontextList.Count > 0)
                {
                    fullItem.Properties["CalendarEntries", noStoreNs] = calcontextList;
                }
            }

            // Getting contact context
            if ((flags & ENPDataStorePopulateFlags.ContactContext) == ENPDataStorePopulateFlags.ContactContext)
            {
                IMEnum contactContextList = datastore.Get("ContactContext", query.ToString());
                if (contactContextList != null && contactContextList.Count > 0)
                {
                    fullItem.Properties["ContactsEntries", noStoreNs] = contactContextList;
                }
            }

            // Getting location context
            if ((flags & ENPDataStorePopulateFlags.LocationContext) == ENPDataStorePopulateFlags.LocationContext)
            {
                IMEnum locationContextList = datastore.Get("LocationContext", query.ToString());
                if (locationContextList != null && locationContextList.Count > 0)
                {
                    fullItem.Properties["LocationEntries", noStoreNs] = locationContextList;
                }
            }

            // Getting Location Tags
            if ((flags & ENPDataStorePopulateFlags.LocationTags) == ENPDataStorePopulateFlags.LocationTags)
            {
                IMEnum locationTagsList = datastore.Get("LocationTag", query.ToString());
                if (locationTagsList != null && locationTagsList.Count > 0)
                {
                    fullItem.Properties["LocationTags", noStoreNs] = locationTagsList;
                }
            }

            // Getting media file tags
            if ((flags & ENPDataStorePopulateFlags.Tags) == ENPDataStorePopulateFlags.Tags)
            {
                IMEnum tagsList = datastore.Get("Tag", query.ToString());
                if (tagsList != null && tagsList.Count > 0)
                {
                    fullItem.Properties["Tags", noStoreNs] = tagsList;
                }
            }
        }

        /// <summary>
        /// Longitude goes first, the reverse of the usual latitude/longitude order. The record gets
        /// a new GUID and is not stored.
        /// </summary>
        public static IMItem CreateLocation(double lon, double lat)
        {
            IMItem item = new MItemClass();

            item.SchemaType = "LocationContext";
            item.Properties.Add(lon, "Longitude", "http://sw.nokia.com/MdE");
            item.Properties.Add(lat, "Latitude", "http://sw.nokia.com/MdE");

            item.GUID = NewGUID();
            item.Properties.Add("application/vnd.nokia.mde.locationcontext", "ItemType", "http://sw.nokia.com/MdE");

            return item;
        }

        public static string GetItemGuidsInQuery(IEnumerable<string> itemGuids)
        {
            return MakeInQuery("Item", "GUID", itemGuids);
        }

        /// <summary>
        /// Creates an 'in' list of GUIDs as a query string
        /// </summary>
        /// <param name="itemGuids">The enumeration of items to put in the "&lt;field&gt; IN ( ... )" call</param>
        /// <returns>The created query string</returns>
        public static string GetGuidsForQuery(IEnumerable<string> itemGuids)
        {
            StringBuilder guids = new StringBuilder("(");
            foreach (string guid in itemGuids)
            {
                guids.Append("\"");
                guids.Append(guid);
                guids.Append("\"");
                guids.Append(",");
            }

            // Drops the trailing comma left by the loop. For an empty input the last character is
            // "(", so nothing is removed.
            if (guids[guids.Length - 1] == ',')
                guids.Remove(guids.Length - 1, 1);

            guids.Append(")");

            return guids.ToString();
        }

        /// <summary>
        /// Creates an 'in' list of GUIDs as a query string
        /// </summary>
        /// <param name="spItems">The enumeration of items to put in the "<field> IN ( ... )" call</param>
        /// <returns>The created query string</returns>
        public static string GetGuidsForQuery(IMEnum itemGuids)
        {
            StringBuilder guids = new StringBuilder("(");
            int nCount = itemGuids.Count;

            for (int i = 0; i < nCount; i++)
            {
                IMItem item = (IMItem)itemGuids[i];
                if (item != null)
                {
                    guids.Append("\"");
                    guids.Append(item.GUID);
                    guids.Append("\"");
                    if (i != nCount - 1)
                    {
                        guids.Append(",");
                    }
                }
            }
            guids.Append(")");
            return guids.ToString();
        }

        /// <summary>
        /// Creates a list of GUIDs from items
        /// </summary>
        /// <param name="items">List of items</param>
        /// <returns>The created list</returns>
        public static List<string> GetItemGuids(IMEnum items)
        {
            List<string> itemGuids = new List<string>();
            int nCount = items.Count;

            for (int i = 0; i < nCount; i++)
            {
                IMItem item = (IMItem)items[i];
                itemGuids.Add(item.GUID);
            }

            return itemGuids;
        }


        /// <summary>
        /// Creates a query string from making a links to query
        /// </summary>
        /// <param name="guidFrom">Guid of the object linking from</param>
        /// <param name="guidsTo">The object linking to</param>
        /// <returns>The created Query string</returns>
        public static string MakeLinksToQuery(string guidFrom, IMEnum guidsTo)
        {
            List<string> strGuids = new List<string>();
            foreach (IMItem guidsItem in guidsTo)
            {
                strGuids.Add(guidsItem.GUID);
            }
            return MakeLinksToQuery(guidFrom, strGuids);

        }

        /// <summary>
        /// Creates a query string from making a links to query
        /// </summary>
        /// <param name="guidFrom">Guid of the object linking from</param>
        /// <param name="guidsTo">The list of Guids of the objects linking to</param>
        /// <returns>The created Query string</returns>
        public static string MakeLinksToQuery(string guidFrom, IEnumerable<string> guidsTo)
        {
            StringBuilder query = new StringBuilder("Link");
            query.Append('.');
            query.Append("FromGUID");
            query.Append(" = \"");
            query.Append(guidFrom);
            query.Append("\" AND Link");
            query.Append('.');
            query.Append("ToGUID");
            query.Append(" IN ( ");

            foreach (string guidto in guidsTo)
            {
                query.Append('"');
                query.Append(guidto);
                query.Append("\", ");
            }

            // Removes the separator that follows the last GUID.
            if (query.ToString().EndsWith(", "))
                query.Remove(query.Length - ", ".Length, ", ".Length);

            query.Append(")");

            return query.ToString();
        }

        /// <summary>
        /// Creates a query string from making a links to query
        /// </summary>
        /// <param name="guidFrom">Guid of the object linking from</param>
        /// <param name="guidsTo">The object linking to</param>
        /// <returns>The created Query string</returns>
        public static string MakeLinksToQuery(string guidFrom, string guidsTo)
        {
            List<string>    guidsToList = new List<string>();
            guidsToList.Add(guidsTo);
            return MakeLinksToQuery(guidFrom, guidsToList);
        }

        /// <summary>
        /// Creates a function for the 'links to' query string
        /// </summary>
        /// <param name="ItemType"></param>
        /// <param name="Alias"></param>
        /// <param name="Where"></param>
        /// <returns></returns>
        public static string MakeLinksToQuery(String ItemType, String Alias, String Where)
        {
            // The three parts are inserted verbatim, so Where must already be valid query syntax.
            return String.Format("links to {0} as {1} where {2}", ItemType, Alias, Where);
        }

        public static string MakeLinksFromQuery(String ItemType, String Alias, String Where)
        {
            return String.Format("links from {0} as {1} where {2}", ItemType, Alias, Where);
        }

        /// <summary>
        /// Creates a string of the form 
        /// "prefix" AND "value" OR "prefix" AND "value2"
        /// </summary>
        /// <param name="strs"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static string GetOrListForQuery(IEnumerable<String> strs, String prefix)
        {
            StringBuilder res = new StringBuilder();
            if (strs != null)
            {
                foreach (string str in strs)
                {
                    res.Append(prefix);
                    res.Append('"');
                    res.Append(DataStore.Tools.QueryStringEscape(str));
                    res.Append("\" OR ");
                }
                // Removes the final " OR ". It is 4 characters long, and the length check keeps an
                // empty result unchanged.
                if (res.Length >= 4)
                    res.Remove(res.Length - 4, 4);
            }
            return res.ToString();
        }

        /// <summary>
        /// Lists strings as quoted and comma separated as usually used in the "IN" operation
        /// </summary>
        /// <param name="strs"></param>
        /// <returns></returns>
        public static string GetStringListForQuery(IEnumerable<String> strs)
        {
            StringBuilder res = new StringBuilder();
            if (strs != null)
            {

                foreach (string str in strs)
                {
                    res.Append('"');
                    res.Append(DataStore.Tools.QueryStringEscape(str));
                    res.Append("\",");
                }
                if (res.Length > 0 && res[res.Length - 1] == ',')
                    res.Remove(res.Length - 1, 1);
            }
            return res.ToString();
        }

        /// <summary>
        /// Creates a query where property values are listed in quotes and separated by commas for query "IN" operator
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static string GetItemPropertiesForInQuery(IMEnum items, string prop, string ns)
        {
            StringBuilder ret = new StringBuilder();
            if (items != null && items.Count > 0)
            {
                foreach (IMItem item in items)
                {
                    ret.Append('"');

                    // A missing property returns null, and ToString on it throws.
                    ret.Append(DataStore.Tools.QueryStringEscape(GetPropertyValue(item, prop, ns).ToString()));
                    ret.Append("\",");
                }

                if (ret[ret.Length - 1] == ',')
                    ret.Remove(ret.Length - 1, 1);
            }
            return ret.ToString();
        }

        /// <summary>
        /// Makes a copy of the item with all links
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IMEnum CopyItem(IMItem item, IMDataStore ds)
        {
            return CopyItem(item.GUID, ds);
        }

        /// <summary>
        /// Makes a copy of the item and all links from and to
        /// </summary>
        /// <param name="oldGuid"></param>
        /// <returns></returns>
        public static IMEnum CopyItem(string oldGuid, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;
            IMEnum ret = new MEnumClass();

            string query = MakeField("Item", "GUID") + " = \"" + oldGuid + "\"";


            // The "Item*" selector is used to load the full record, so the copy keeps every
            // property.
            IMEnum items = datastore.Get("Item*", query);

            IMItem newItem = (IMItem)items[0];
            newItem.GUID = NewGUID();
            ret.Add(newItem);

            // ds is passed on as received, so a null argument also falls back to DataStore inside
            // these helpers.
            ret.AddAll(CopyLinksFromItems(oldGuid, newItem.GUID, true, ds));
            ret.AddAll(CopyLinksToItems(oldGuid, newItem.GUID, true, ds));

            return ret;
        }

        /// <summary>
        /// Makes a copy of all links "from" the item
        /// </summary>
        /// <param name="oldItemGuid"></param>
        /// <param name="copyAlsoLinks"></param>
        /// <returns></returns>
        public static IMEnum CopyLinksFromItems(string oldItemGuid, string newItemGuid, bool copyAlsoLinks, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;
            IMEnum retEnum = new MEnumClass();

            String strQuery = "Links from Item as copyItem where copyItem.GUID = \"" + oldItemGuid + "\"";
            IMEnum retItems = datastore.Get("Item*", strQuery);
            foreach (IMItem item in retItems)
            {
                // Kept before the GUID may be replaced, because the link lookup needs the original
                // target.
                string itemguid = item.GUID;

                if (item.SchemaType == "CalendarContext" ||
                    item.SchemaType == "ContactContext" || 
                    item.SchemaType == "LocationContext")
                {
                    item.GUID = NewGUID();
                    retEnum.Add(item);
                }

                if (copyAlsoLinks)
                {
                    strQuery = MakeField("Link", "FromGUID") + " = \"" + oldItemGuid + "\"" + " AND " + MakeField("Link", "ToGUID") + " = \"" + itemguid + "\"";
                    IMEnum links = datastore.Get("Link", strQuery);
                    foreach (IMItem link in links)
                    {
                        link.GUID = NewGUID();
                        // item.GUID is either the new context's GUID or the unchanged target.
                        link.Properties["ToGUID", "http://sw.nokia.com/MdE"] = item.GUID;
                        link.Properties["FromGUID", "http://sw.nokia.com/MdE"] = newItemGuid;

                        retEnum.Add(link);
                    }
                }
            }
            return retEnum;
        }

        /// <summary>
        /// Makes a copy of all links "to" the item
        /// </summary>
        /// <param name="oldItemGuid"></param>
        /// <param name="copyAlsoLinks"></param>
        /// <returns></returns>
        public static IMEnum CopyLinksToItems(string oldItemGuid, string newItemGuid, bool copyAlsoLinks, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;
            IMEnum retEnum = new MEnumClass();

            String strQuery = "Links to Item as copyItem where copyItem.GUID = \"" + oldItemGuid + "\"";
            IMEnum retItems = datastore.Get("Item*", strQuery);
            foreach (IMItem item in retItems)
            {
                string itemguid = item.GUID;

                if (item.SchemaType == "CalendarContext" ||
                    item.SchemaType == "ContactContext" || item.SchemaType == "LocationContext")
                {
                    item.GUID = NewGUID();
                    retEnum.Add(item);
                }

                strQuery = MakeField("Link", "ToGUID") + " = \"" + oldItemGuid + "\"" + " AND " + MakeField("Link", "FromGUID") + " = \"" + itemguid + "\"";
                IMEnum links = datastore.Get("Link", strQuery);
                foreach (IMItem link in links)
                {
                    link.GUID = NewGUID();
                    link.Properties["ToGUID", "http://sw.nokia.com/MdE"] = newItemGuid;
                    link.Properties["FromGUID", "http://sw.nokia.com/MdE"] = item.GUID;

                    retEnum.Add(link);
                }
            }
            return retEnum;
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static MEnum GetLinksToEnum(string strToGuid)
        {
            return GetLinksToEnum(strToGuid, null);
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static MEnum GetLinksToEnum(string strToGuid, IMDataStore ds)
        {
            // Only FromGUID is selected, so the results carry the source GUIDs.
            string strField = MakeField("Link", "FromGUID");
            string strQuery = MakeField("Link", "ToGUID") + " = \"" + strToGuid + "\"";
            IMDataStore datastore = ds != null ? ds : DataStore;
            return datastore.Get(strField, strQuery);
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static MEnum GetLinksToEnum(List<string> toGuids)
        {
            return GetLinksToEnum(toGuids, null);
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static MEnum GetLinksToEnum(List<string> toGuids, IMDataStore ds)
        {
            string strField = MakeField("Link", "FromGUID");
            string strQuery = MakeInQuery("Link", "ToGUID", toGuids);
            IMDataStore datastore = ds != null ? ds : DataStore;
            return datastore.Get(strField, strQuery);
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static List<string> GetLinksTo(string strToGuid)
        {
            return GetLinksTo(strToGuid, null);
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static List<string> GetLinksTo(string strToGuid, IMDataStore ds)
        {
            return GetList(GetLinksToEnum(strToGuid, ds), "FromGUID");
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static List<string> GetLinksTo(List<string> toGuids)
        {
            return GetLinksTo(toGuids, null);
        }

        /// <summary>
        /// Gets the links where the To guid is the name given as an argument
        /// </summary>
        /// <param name="strToGuid"></param>
        /// <returns></returns>
        public static List<string> GetLinksTo(List<string> toGuids, IMDataStore ds)
        {
            return GetList(GetLinksToEnum(toGuids, ds), "FromGUID");
        }

        /// <summary>
        /// Gets the links where the From guid is the name given as an argument
        /// </summary>
        /// <param name="strFromGuid"></param>
        /// <returns></returns>
        public static MEnum GetLinksFromEnum(string strFromGuid)
        {
            return GetLinksFromEnum(strFromGuid, null);
        }


        /// <summary>
        /// Gets the links where the From guid is the name given as an argument
        /// </summary>
        /// <param name="strFromGuid"></param>
        /// <returns></returns>
        public static MEnum GetLinksFromEnum(string strFromGuid, IMDataStore ds)
        {
            string strField = MakeField("Link", "ToGUID");
            string strQuery = MakeField("Link", "FromGUID") + " = \"" + strFromGuid + "\"";
            IMDataStore datastore = ds != null ? ds : DataStore;
            return datastore.Get(strField, strQuery);
        }

        /// <summary>
        /// Gets the links where the From guid is the name given as an argument
        /// </summary>
        /// <param name="strFromGuid"></param>
        /// <returns></returns>
        public static List<string> GetLinksFrom(string strFromGuid)
        {
            return GetLinksFrom(strFromGuid, null);
        }

        /// <summary>
        /// Gets the links where the From guid is the name given as an argument
        /// </summary>
        /// <param name="strFromGuid"></param>
        /// <returns></returns>
        public static List<string> GetLinksFrom(string strFromGuid, IMDataStore ds)
        {
            return GetList(GetLinksFromEnum(strFromGuid, ds), "ToGUID");
        }

        /// <summary>
        /// Reads one MdE-namespace property from each result. A missing value becomes an empty
        /// string through Convert.ToString.
        /// </summary>
        private static List<string> GetList(MEnum items, string strFieldname)
        {
            List<string> guids = new List<string>();

            foreach (MItem item in items)
            {
                guids.Add(Convert.ToString(item.Properties[strFieldname, "http://sw.nokia.com/MdE"]));
            }

            return guids;
        }

        /// <summary>
        /// Functions to change property if needed
        /// </summary>
        /// <returns></returns>
        public static bool ChangePropertyIfNecessary(IMItem item, string property, string ns, object value)
        {
            object propval = GetPropertyValue(item, property, ns);

            bool retval = false;
            if (propval != value)
            {
                item.Properties[property, ns] = value;
                retval = true;
            }
            return retval;
        }
        public static bool ChangeIntPropertyIfNecessary(IMItem item, string property, string ns, int value)
        {
            int? propval = GetIntPropertyWithCheck(item, property, ns);

            bool retval = false;
            // A missing property always counts as a change, even for value 0.
            if (propval != value || !propval.HasValue)
            {
                item.Properties[property, ns] = value;
                retval = true;
            }
            return retval;
        }
        public static bool ChangeStringPropertyIfNecessary(IMItem item, string property, string ns, string value)
        {
            // A missing property reads as "", so setting "" on a missing property reports no
            // change and writes nothing.
            String propval = GetStringPropertyWithCheck(item, property, ns);

            bool retval = false;
            if (propval != value)
            {
                item.Properties[property, ns] = value;
                retval = true;
            }
            return retval;
        }
        public static bool ChangeBoolPropertyIfNecessary(IMItem item, string property, string ns, bool value)
        {
            // Throws InvalidCastException if the stored value is not a bool.
            bool? propval = (bool?)GetPropertyValue(item, property, ns);
            bool retval = false;
            if (propval == null || propval.Value != value)
            {
                item.Properties[property, ns] = value;
                retval = true;
            }
            return retval;
        }

        public static string GetStringPropertyWithCheck(IMItem item, String propName, String ns)
        {
            if (item.Properties.KeyExists(propName, ns))
                return (String)item.Properties[propName, ns];
            else
                return "";
        }
        public static string GetStringProperty(IMItem item, String propName, String ns)
        {
            return (String)item.Properties[propName, ns];
        }

        public static object GetPropertyValue(IMItem item, String propName, String ns)
        {
            if (item.Properties.KeyExists(propName, ns))
                return item.Properties[propName, ns];
            return null;
        }

        /// <summary>
        /// Null only when the property is absent. Convert.ToInt32 throws on non-numeric values and
        /// on overflow beyond Int32.
        /// </summary>
        public static int? GetIntPropertyWithCheck(IMItem item, String propName, String ns)
        {
            if (item.Properties.KeyExists(propName, ns))
            {
                object ret = item.Properties[propName, ns];
                return Convert.ToInt32(ret);
            }
            else
                return null;
        }
        public static int GetIntProperty(IMItem item, String propName, String ns)
        {
            return Convert.ToInt32(item.Properties[propName, ns]);
        }

        public static long GetLongProperty(IMItem item, String propName, String ns)
        {
            return Convert.ToInt64(item.Properties[propName, ns]);
        }

        /// <summary>
        /// Creates a random string using the Guid object in .NET framework
        /// </summary>
        /// <returns>Returns a new GUID string</returns>
        public static string NewGUID()
        {
            // The "B" format gives the braced form, for example
            // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, which matches the album GUID constants.
            return Guid.NewGuid().ToString("B");
        }

        /// <summary>
        /// The two lowest Int32 values, -2147483647 and -2147483648, count as invalid even though
        /// the parameter is a long.
        /// </summary>
        public static bool IsValidLong(long value)
        {
            return (value != MDSConstants.LB_INVALID_LONG && value != MDSConstants.LB_INVALID_LONG2);
        }

        public static bool IsValidDateTime(DateTime value)
        {
            return ((MDSConstants.LB_INVALID_DATETIME.CompareTo(value) == 0) ? false : true);
        }

        public static IMItem GetEarliestObject(List<string> itemGuids, IMDataStore ds)
        {
            // Sorted by creation date ascending, so element 0 is the earliest. A null, empty or
            // non-matching list leaves nothing to index.
            IMEnum filteredItems = PopulateItems(itemGuids, "Item", "ORDER BY " + MakeField("Item", "CreationDate") + " ASC", ds);
            return filteredItems[0] as IMItem;
        }

        /// <summary>
        /// Doubles each backslash, for example a\b becomes a\\b. Other characters are unchanged.
        /// </summary>
        public static string ConvertBackSlashes(string str)
        {
            string strNew = "";
            for (int i = 0; i < str.Length; i++)
            {
                strNew += str[i];
                if (str[i] == '\\')
                    strNew += "\\";
            }

            return strNew;
        }

        /// <summary>
        /// Gets the location contexts
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IMEnum GetLocationContexts(IMItem item, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;

            String strQuery = "Links from Item as locitem where locitem.GUID = \"" + item.GUID + "\"";
            IMEnum items = datastore.Get("LocationContext", strQuery);
            return items;
        }

        public static IMEnum GetLocationContexts(IMEnum items, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;

            // The alias locitem takes the table position, giving locitem.GUID IN (...).
            String strQuery = "Links from Item as locitem where " + MakeInQuery("locitem", "GUID", items);
            IMEnum itemsenum = datastore.Get("LocationContext", strQuery);
            return itemsenum;
        }

        /// <summary>
        /// One entry per folder among items of the given MIME types, keeping the first spelling met
        /// and comparing case-insensitively with ToLower. Any failure returns what was collected so
        /// far.
        /// </summary>
        public static List<string> GetListOfDistinctPaths(List<string> mimeTypes, IMDataStore ds)
        {
            IMDataStore datastore = ds == null ? DataStore : ds;
            List<string> retList = new List<string>();
            Dictionary<String, String> addedFolders = new Dictionary<string, string>();

            StringBuilder strBuild = new StringBuilder();
            strBuild.Append("Item");
            strBuild.Append(".");
            strBuild.Append("ItemType");
            strBuild.Append(" in (");

            int i;
            for (i = 0; i < mimeTypes.Count; i++)
            {
                strBuild.Append("\"");
                strBuild.Append(mimeTypes[i]);
                strBuild.Append("\"");

                if (i < mimeTypes.Count - 1)
                    strBuild.Append(", ");
            }

            strBuild.Append(")");

            string strField;
            // COUNT plus GROUP BY gives one row per folder. The count is never read.
            strField = "distinct " + MakeField("File", "FolderPath") + ", COUNT(" + MakeField("File", "FolderPath") + ")";

            String groupBy = "GROUP BY " + MakeField("File", "FolderPath");
            try
            {
                IMEnum uniqueFolders = datastore.Get(strField, strBuild.ToString(), groupBy);
            
                foreach (IMEnumProperty prop in uniqueFolders)
                {
                    string path = (string)prop["FolderPath", "http://www.nokia.com/Me2e/ns/datastore"];
                    if (!addedFolders.ContainsKey(path.ToLower()))
                    {
                        addedFolders.Add(path.ToLower(), path);
                        retList.Add(path);
                    }
                }
            }
            catch (Exception)
            {
            }

            return retList;
        }

        /// <summary>
        /// Returns the raw grouped folder rows, or null if the query throws.
        /// </summary>
        public static IMEnum GetEnumOfDistinctPaths(List<string> mimeTypes, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;

            List<string> retList = new List<string>();

            StringBuilder strBuild = new StringBuilder();
            strBuild.Append("Item");
            strBuild.Append(".");
            strBuild.Append("ItemType");
            strBuild.Append(" in (");

            int i;
            for (i = 0; i < mimeTypes.Count; i++)
            {
                strBuild.Append("\"");
                strBuild.Append(mimeTypes[i]);
                strBuild.Append("\"");

                if (i < mimeTypes.Count - 1)
                    strBuild.Append(", ");
            }

            strBuild.Append(")");

            string strField;
            strField = "distinct " + MakeField("File", "FolderPath") + ", COUNT(" + MakeField("File", "FolderPath") + ")";

            String groupBy = "GROUP BY " + MakeField("File", "FolderPath");

            IMEnum uniqueFolders = null;

            try
            {
                uniqueFolders = datastore.Get(strField, strBuild.ToString(), groupBy);
            }
            catch (Exception)
            {
            }

            return uniqueFolders;
        }

        /// <summary>
        /// Same grouping, with the caller's where clause used verbatim.
        /// </summary>
        public static IMEnum GetEnumOfDistinctPaths(string strQuery, IMDataStore ds)
        {
            IMDataStore datastore = ds != null ? ds : DataStore;

            List<string> retList = new List<string>();

            string strField;
            strField = "distinct " + MakeField("File", "FolderPath") + ", COUNT(" + MakeField("File", "FolderPath") + ")";

            String groupBy = "GROUP BY " + MakeField("File", "FolderPath");

            IMEnum uniqueFolders = null;

            try
            {
                uniqueFolders = datastore.Get(strField, strQuery, groupBy);
            }
            catch (Exception)
            {
            }

            return uniqueFolders;
        }

        /// <summary>
        /// Gets datastore for given path
        /// </summary>
        /// <param name="ci">Holds data needed to create ds</param>
        /// <param name="ds">Uses some values from this (if specified) to create ds</param>
        /// <param name="useSchemaExtension">Whether the extension schema of the connection info is applied</param>
        /// <returns>Datastore for given path</returns>
        public static IMDataStore CreateDS(INPConnectionInfo ci, IMDataStore ds, bool useSchemaExtension)
        {
            IMDataStore newDS = new MDataStoreClass();

            int oldFlags = (ds != null ? ds.Config.InitFlags : 0);
            // An empty application name is passed, unlike the cached stores.
            newDS.Init(ci.MDataStorePath, oldFlags, "");

            if (ds != null)
            {
                newDS.Config.NoStoreNamespaces = ds.Config.NoStoreNamespaces;
            }

            if (useSchemaExtension)
            {
                // Applied even when MExtensionSchema is null. The cached stores skip a null
                // schema.
                newDS.Config.ExtendSchema(ci.MExtensionSchema);
            }

            return newDS;
        }

        /// <summary>
        /// Makes a field for query
        /// </summary>
        /// <param name="strTable">The table name</param>
        /// <param name="strField">The field name</param>
        /// <returns>The field in query format - <table>.<field></returns>
        public static string MakeField(string strTable, string strField)
        {
            return strTable + "." + strField;
        }
        /// <summary>
        /// Makes an in query
        /// </summary>
        /// <param name="strTable"></param>
        /// <param name="strField"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public static string MakeInQuery(string strTable, string strField, IMEnum items)
        {
            // Example: Item, GUID and two items give Item.GUID IN ("a","b").
            return MakeField(strTable, strField) + " IN " + GetGuidsForQuery(items);
        }

        /// <summary>
        /// Makes an in query
        /// </summary>
        /// <param name="strTable"></param>
        /// <param name="strField"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public static string MakeInQuery(string strTable, string strField, IEnumerable<string> list)
        {
            return MakeField(strTable, strField) + " IN " + GetGuidsForQuery(list);
        }

        public static string PrepareString(String strInput)
        {
            // Wraps in quotes without escaping inner quotes.
            return "\"" + strInput + "\"";
        }

    } // End of class
} // End of namespace
