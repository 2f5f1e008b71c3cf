/*
 * Moves Lifeblog database objects into an MDataStore. Initialize must run first: it fills lookup
 * maps from the items, tags, places, location tags, contacts and yearly Lifeblog albums already in
 * the store. ConvertAndAdd walks a range of Lifeblog objects and checks their files, then calls
 * Convert. Convert builds the main item through ConvertLBObject, then the tag, album, calendar,
 * location, contact and yearly-album items and links that belong to it. The whole range goes to
 * the store in one add, after which temporary thumbnail files are deleted and
 * GenerateKeywordsAndThumbnails handles each main item. The shared maps let later objects reuse
 * items created earlier; they are snapshotted before each batch and restored when the add fails,
 * and a failed batch is retried one object at a time.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Text;

using LBDomainObjectsLib;
using LBEnumLib;
using LBDatabaseMapperLib;
using LegacyManagedLib;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPSearchLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;
using Nokia.NokiaPhotos.DataStoreLib;


namespace Nokia.LifeblogLegacyLib
{
    /// <summary>
    /// Keeps state across calls. The maps grow as conversions create new tags, places, location
    /// tags, contacts and albums, so later objects link to those items instead of creating
    /// duplicates.
    /// </summary>
    public class LB2MDSConverter
    {
        #region Class Level Constants
        /// <summary>
        /// SetItemType maps these MIME types to schema types. ConvertAndAdd uses them to decide
        /// which objects need a file on disk, and CreateLinkToLifeblogAlbum puts only the JPEG,
        /// 3GPP and MP4 ones into yearly albums.
        /// </summary>
        const string LBMIMETYPE_BLOG    = "application/vnd.nokia.lifeblog.blogpost";
        const string LBMIMETYPE_LBMMS   = "application/vnd.nokia.lifeblog.mms";
        const string LBMIMETYPE_LBSMS   = "application/vnd.nokia.lifeblog.sms";
        const string LBMIMETYPE_LBVMG   = "application/vnd.nokia.lifeblog.vmg";
        const string LBMIMETYPE_PCMMS   = "application/vnd.nokia.pcsuite.mms";
        const string LBMIMETYPE_AUDIO   = "audio/amr";
        const string LBMIMETYPE_JPG     = "image/jpeg";
        const string LBMIMETYPE_TEXT    = "text/plain";
        const string LBMIMETYPE_3GPP    = "video/3gpp";
        const string LBMIMETYPE_MP4     = "video/mp4";

        /// <summary>
        /// All text note longer thatn this will be read from the text file
        /// </summary>
        const int MAX_TEXT_NOTE_SIZE    = 5000;
        #endregion

        #region Member Variables
        /// <summary>
        /// Target store. ConvertAndAdd throws when it or m_DB is null, so the constructor must get
        /// both.
        /// </summary>
        private IMDataStore         m_DS;                

        // so that we can fetch the thumbnail data
        private ILBDatabaseMapper   m_DB  ;

        // so that we can generate the keywords
        private INPKeywordManager m_kwMgr;

        // List containing failed items
        private List<ILBObject> failedObjects;

        // List containing files missing objects
        private List<ILBObject> m_FileMissingObjects;
        #endregion                   
        /// <summary>
        /// Objects whose conversion or store add failed. This is null until Initialize, which makes
        /// a new list each time, so a reference taken earlier keeps the old entries.
        /// </summary>
        public List<ILBObject> FailedObjects
        {
            get
            {
                return failedObjects;
            }
        }

        /// <summary>
        /// Objects whose file was not found on disk. JPEG objects are listed here even when a
        /// database thumbnail gets written to their path. Initialize also makes a new list here
        /// each time.
        /// </summary>
        public List<ILBObject> FileMissingObjects
        {
            get
            {
                return m_FileMissingObjects;
            }
        }


        #region Mapping Dictionaries
        /// <summary>
        /// Keys are item GUIDs wrapped in braces, the same form Convert builds from LBObjectGUID,
        /// so an object already in the store is found and either skipped or updated.
        /// </summary>
        private Dictionary<string, IMItem>  m_itemGUIDMap       = new Dictionary<string, IMItem>();
        /// <summary>
        /// Tag items keyed by title. CreateTags looks up and adds trimmed keywords, and the first
        /// stored tag seen for a title wins.
        /// </summary>
        private Dictionary<string, IMItem>  m_tagMap            = new Dictionary<string, IMItem>();
        /// <summary>
        /// LocationContext items keyed by MakeLocationContextIdentifier. Both overloads must build
        /// the same string for one place, or stored places are created again.
        /// </summary>
        private Dictionary<string, IMItem>  m_placeMap          = new Dictionary<string, IMItem>();
        /// <summary>
        /// LocationTag items keyed by keyword plus tag type, as built by MakeLocationTagIdentifier.
        /// </summary>
        private Dictionary<string, IMItem>  m_locationTagMap    = new Dictionary<string, IMItem>();
        /// <summary>
        /// ContactContext items keyed by name, number and email, each followed by a colon.
        /// </summary>
        private Dictionary<string, IMItem>  m_contactMap        = new Dictionary<string, IMItem>();

        /// <summary>
        /// Lifeblog album map. The key contains year, such as 2009 and the value is the album item.
        /// </summary>
        private Dictionary<int, IMItem>     m_LifeblogAlbumMap  = new Dictionary<int, IMItem>();
        #endregion

        //List that contains temporary files created to migrate data (images where missing)
        private List<string> m_TempFiles;

        /// <summary>
        /// converter
        /// </summary>
        private LifeblogDBConverter _lbdbconverter;

        /// <summary>
        /// Only stores the dependencies. Conversion cannot run until Initialize has set the lists,
        /// the converter reference and the maps.
        /// </summary>
        public LB2MDSConverter(IMDataStore ds,
                               ILBDatabaseMapper idb,
                               INPKeywordManager kwMgr)
        {
            m_DS    = ds;
            m_DB    = idb;
            m_kwMgr = kwMgr;
        }

        /// <summary>
        /// Initialization. Must do this before any conversions.
        /// </summary>
        public void Initialize(LifeblogDBConverter lbdbconverter)
        {
            // GenerateKeywordsAndThumbnails reports each converted item to this converter.
            _lbdbconverter = lbdbconverter;
            failedObjects               = new List<ILBObject>();
            m_FileMissingObjects        = new List<ILBObject>();
            m_TempFiles                 = new List<string>();
            // The maps are cleared rather than recreated, so Initialize can run again on the same
            // instance for a new migration.
            m_tagMap.Clear();
            m_placeMap.Clear();
            m_itemGUIDMap.Clear();
            m_locationTagMap.Clear();
            m_contactMap.Clear();
            m_LifeblogAlbumMap.Clear();

            // Create the system album here. It may look weird, but it's the easiest fix.
            Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.CreateSystemAlbums(NPResourceUtilities.GetUIString("IDS_MAIN_TAB_FAVOURITES"), NPResourceUtilities.GetUIString("IDS_LATEST_IMAGES_AND_VIDEOS"));

            // Init the lifeblog album list.
            IMEnum eLifeblogAlbums = m_DS.Get("Album", "", "");
            // Only albums titled with the Lifeblog resource string, a space and an integer are
            // taken. A title made of that prefix and 2009 gets key 2009, and a title whose
            // remainder is not an integer is skipped. CreateLinkToLifeblogAlbum names new albums
            // the same way, so they are found again on a later Initialize.
            foreach (IMItem mItem in eLifeblogAlbums)
            {
                string title = (string)mItem.Properties["Title", "http://sw.nokia.com/MdE"];
                string lifeblogName = NPResourceUtilities.GetUIString("IDS_LIFEBLOG") + " ";
                if (title.StartsWith(lifeblogName))
                {
                    int year = -1;
                    if (int.TryParse(title.Substring(lifeblogName.Length), out year))
                    {
                        m_LifeblogAlbumMap.Add(year, mItem);
                    }
                }
            }

            // First, get the GUIDS of all the items already in the device.
            // I don't populate any fields for this. Just GUID.
            IMEnum eExisting = m_DS.Get("Item", "", "");
            // Convert reads LastModifiedDate from these stored items to decide whether a Lifeblog
            // object is newer and needs its related items converted again.
            foreach (IMItem mItem in eExisting)
            {
                m_itemGUIDMap.Add(mItem.GUID, mItem);
            }

            // Just get the needed information from the tag/place items because these can be overwritten in LB conversion.
            {
                string strType = "Item.ItemType=\"application/vnd.nokia.mde.tag\"";
                eExisting = m_DS.Get("Tag", strType, "");
                foreach (IMItem mItem in eExisting)
                {
                    // A later tag with a title already in the map is ignored, so CreateTags links
                    // to the first one.
                    if (!m_tagMap.ContainsKey((string)mItem.Properties["Title", "http://sw.nokia.com/MdE"]))
                    {
                        m_tagMap.Add((string)mItem.Properties["Title", "http://sw.nokia.com/MdE"], mItem);
                    }
                }

                eExisting = m_DS.Get("LocationContext", "", "");
                foreach (IMItem mItem in eExisting)
                {
                    // Key is built from the stored properties and must equal the key SetLocations
                    // builds from an ILBPlace for the same place.
                    string strPlaceGUID = MakeLocationContextIdentifier(mItem);
                    if (!m_placeMap.ContainsKey(strPlaceGUID))
                    {
                        m_placeMap.Add(strPlaceGUID, mItem);
                    }
                }

                strType = "Item.ItemType=\"application/vnd.nokia.nokiaphotos.locationtag\"";
                eExisting = m_DS.Get("LocationTag", strType, "");
                foreach (IMItem mItem in eExisting)
                {
                    // Key is the Title followed by the Type property, meant to line up with the
                    // trimmed-keyword-plus-type key that CreateLocationTags builds.
                    string strTagGUID = MakeLocationTagIdentifier(mItem);
                    if (!m_locationTagMap.ContainsKey(strTagGUID))
                    {
                        m_locationTagMap.Add(strTagGUID, mItem);
                    }
                }

                eExisting = m_DS.Get("ContactContext", "", "");
                foreach (IMItem mItem in eExisting)
                {
                  // Key from Title, Number and EmailAddress, which line up with Name, Number and
                  // Email of an ILBContact in CreateContact.
                  string strContactGUID = MakeContactIdentifier(mItem);
                  if (!m_contactMap.ContainsKey(strContactGUID))
                  {
                    m_contactMap.Add(strContactGUID, mItem);
                  }
                }
            }
        }

        /// <summary>
        /// This function is the crux of the convert process.
        /// </summary>
        /// <param name="lbObjectIDs"></param>
        /// <param name="nFromIndex"></param>
        /// <param name="nCount"></param>
        /// <returns></returns>
        public int ConvertAndAdd(ILBObjectEnum lbObjectIDs, int nFromIndex, int nCount, bool needsPopulate)
        {
            // Not initialized, then fail
            if ((m_DS == null) || (m_DB == null))
            {
                throw new System.Exception("MDatastore or LB Database not initialized.");
            }

            // Convert LB storage items to MDS storage items and 
            // add them all to MDS.
            ILBObject lbObj = null;
            // Shallow copies of the maps before this batch. Conversions below add entries for
            // items that exist only in eLBOb until the store add succeeds.
            Dictionary<string, IMItem> tagMapCopy = new Dictionary<string, IMItem>(m_tagMap);
            Dictionary<string, IMItem> placeMapCopy = new Dictionary<string, IMItem>(m_placeMap);
            Dictionary<string, IMItem> locationTagMapCopy = new Dictionary<string, IMItem>(m_locationTagMap);
            Dictionary<string, IMItem> contactMapCopy = new Dictionary<string, IMItem>(m_contactMap);
            Dictionary<int, IMItem> lifeblogAlbumMapCopy = new Dictionary<int, IMItem>(m_LifeblogAlbumMap);
            // Clamps the range to the enum's size. With 10 objects, nFromIndex 8 and nCount 5,
            // nmax is 10, objects 8 and 9 are processed, and the method returns 2.
            int nmax = Math.Min(lbObjectIDs.GetCount(), nFromIndex + nCount);
            // Collects every item and link of the whole range, so the store gets one Add call per
            // batch.
            IMEnum eLBOb = new MEnumClass();
            int nIndex = 0;
            for (nIndex = nFromIndex; nIndex < nmax; nIndex++)
            {
                try
                {
                    // Set only for objects outside the SMS, VMG, text and JPEG cases that have no
                    // file. Convert then marks their item with the FileMissing property.
                    bool bFileMissing = false;
                    ILBObject lbObjCheckFile = (ILBObject)lbObjectIDs.GetAt(nIndex);



                    if (needsPopulate)
                    {
                        // Loads the object's fields from the Lifeblog database before its MIME
                        // type and path are read below.
                        m_DB.Populate(lbObjCheckFile, 4, 0);
                    }
                    //First check if the file exists, else record it as missing
                    switch (lbObjCheckFile.ObjectMimeType)
                    {
                        case LBMIMETYPE_LBSMS:
                        case LBMIMETYPE_LBVMG:
                        case LBMIMETYPE_TEXT:
                            //Skip Checking if the objects are SMS or VMG or Text as they contain only limited data and stored in Lifeblog Database if there is no text file.
                            break;
                        // A missing JPEG is listed as missing but not flagged on its item.
                        // SaveThumbnailData is given the object's path; if it returns true, that
                        // path is recorded as a temporary file to delete after the add.
                        case LBMIMETYPE_JPG:
                            //Skip Checking if the objects are Image, try to Get Image from LifeBlog Database if there is no file, 
                            //so that we dont count error of objects where no files are set.
                            if (!System.IO.File.Exists(lbObjCheckFile.FullPath))
                            {
                                m_FileMissingObjects.Add(lbObjCheckFile);

                                //Try to get Thumbnail data
                                if (m_DB.SaveThumbnailData(lbObjCheckFile.LBObjectID, lbObjCheckFile.FullPath))
                                {
                                    //Add for deletion of temporary file after Migration
                                    m_TempFiles.Add(lbObjCheckFile.FullPath);
                                }
                            }
                            break;
                        // Audio, video, MMS, blog posts and unlisted types must have their file on
                        // disk.
                        default:
                            if (!System.IO.File.Exists(lbObjCheckFile.FullPath))
                            {
                                m_FileMissingObjects.Add(lbObjCheckFile);
                                bFileMissing = true;
                            }
                            break;

                    }
                   
                    // The catches below put this object on the failed list, and the single-object
                    // path of the outer catch needs it non-null.
                    lbObj = lbObjCheckFile;
                        

                    // Null means the object is already stored and not newer, so nothing is added
                    // for it.
                    IMEnum eRes = Convert(lbObjCheckFile, bFileMissing);
                    if (eRes != null)
                        eLBOb.AddAll((MEnum)eRes);
                }
                catch (System.Exception ex)
                {
                    // A conversion failure drops only this object and the loop goes on. An unknown
                    // MIME type also ends up here, through the ArgumentException from
                    // SetPropertiesByItemType.
                    failedObjects.Add(lbObj);
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                }
            }

            try
            {
                IMEnum returnedItems = null;

                try
                {
                    // All items and links of the batch go to the store in one call, and any
                    // exception from it fails the whole batch.
                    returnedItems = AddItemToDS(eLBOb);
                }
                catch
                {
                    // The tags, places, contacts and albums of a failed add are dropped from the
                    // lookup maps, so the retries below recreate them.
                    m_tagMap = tagMapCopy;
                    m_placeMap = placeMapCopy;
                    m_locationTagMap = locationTagMapCopy;
                    m_contactMap = contactMapCopy;
                    m_LifeblogAlbumMap = lifeblogAlbumMapCopy;
                    throw;
                }

                // Remove all the temporary files
                foreach (string sFile in m_TempFiles)
                {
                    // Runs only after a successful add. If the add threw, the paths stay in the
                    // list and are deleted after the next add that succeeds, such as a
                    // single-object retry.
                    System.IO.File.Delete(sFile);
                }
                m_TempFiles.Clear();

                // Works on the items the store returned, not on eLBOb. An exception here also
                // leads to the catch below.
                GenerateKeywordsAndThumbnails(returnedItems);
            }
            catch (Exception ex)
            {
                // A single-object call, including each retry below, records its object as failed
                // and returns 1 so the caller's range still moves on.
                if (nCount == 1 && lbObj != null)
                {
                    failedObjects.Add(lbObj);
                    NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    return 1;
                }
                else
                {
                    // A failed batch add is retried one item at a time, so only the items that
                    // really fail end up in the failed list. After a failed add the lookup maps
                    // hold only stored items, so the retries recreate the rest they need.
                    for (int nlIndex = nFromIndex; nlIndex < nmax; nlIndex++)
                    {
                        // Each retry converts its object again from the restored maps. Retry
                        // results are ignored, because this call returns the count for the full
                        // range.
                        ConvertAndAdd(lbObjectIDs, nlIndex, 1, needsPopulate);
                    }
                }
            }

            // Counts processed objects, failed ones included. It is negative when nFromIndex lies
            // past the end: 5 objects with nFromIndex 8 give nmax 5 and a return of -3.
            return (nmax - nFromIndex);
        }

        /// <summary>
        /// Converts one LB ILBObject to N IMItems
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected IMEnum Convert(ILBObject obj)
        {
            // Converts as if the object's file were present, so no FileMissing property is set.
            return Convert(obj, false);
        }

        /// <summary>
        /// Converts one LB ILBObject to N IMItems
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected IMEnum Convert(ILBObject obj, bool bFileMissing)
        {
            IMItem item = null;
            IMEnum eItems = new MEnumClass();

            // Convert the LB object to an mItem
            string strItemGUID = "{" + obj.LBObjectGUID + "}";
            // There are three cases. A new object gets a fresh item, which goes first into the
            // result. An object newer than its stored item reuses that stored item without adding
            // it again, and gets only its tags, albums, contexts and links. Anything else returns
            // null.
            if (!m_itemGUIDMap.ContainsKey(strItemGUID))
            {
                item = ConvertLBObject(obj);
                eItems.Add(item, Type.Missing);
            }
            else if (obj.LastModifiedTime > System.Convert.ToDateTime(m_itemGUIDMap[strItemGUID].Properties["LastModifiedDate", "http://sw.nokia.com/MdE"]))
            {
                item = m_itemGUIDMap[strItemGUID];
            }
            else
            {
                return null;
            }

            // For a reused stored item, the property is set on that stored item object, which is
            // not itself part of the batch.
            if (bFileMissing)
            {
                item.Properties.Add(true, "FileMissing", "http://www.nokia.com/Me2e/ns/datastore");
            }

            // Do tagging
            IMEnum eRes = SetItemTags(item, obj);
            eItems.AddAll((MEnum)eRes);

            // Do album setting, which is wrapped in a convenience function.            
            IMEnum eAlb = SetItemAlbums(item, obj);
            eItems.AddAll((MEnum)eAlb);

            // Do calendar, locations and contacts, which are wrapped in a convenience functions.
            IMEnum eCal = SetCalendarEntries(item, obj);
            eItems.AddAll((MEnum)eCal);

            IMEnum eMap = SetLocations(item, obj);
            eItems.AddAll((MEnum)eMap);

            IMEnum eCon = SetContacts(item, obj);
            eItems.AddAll((MEnum)eCon);
            // Adds the yearly album when it is new, plus the album link, after all the other
            // related items.
            eItems.AddAll((MEnum)CreateLinkToLifeblogAlbum(item));

            // Result order: the main item when new, tags and tag links, the favourites album link,
            // calendar contexts and links, the location context and link, contacts and links, and
            // finally the yearly album and its link.
            return eItems;
        }

        /// <summary>
        /// Given an enumeration of items returned from datastore add, this function will generate the 
        /// thumbnails and keywords of the appropriate ones (i.e., Image, video, Sound).
        /// </summary>
        /// <param name="eItems"></param>
        protected void GenerateKeywordsAndThumbnails(IMEnum eItems)
        {
            // Now generate thumbnails and keywords
            foreach (IMItem mItem in eItems)
            {
                // Only main content items are handled. Tags, contexts, albums and links returned
                // by the same add fall through the switch.
                switch (mItem.SchemaType)
                {
                    case "Audio":
                    case "Video":
                    case "Image":
                    case "BlogEntry":
                    case "NokiaPhotosItem":
                    case "TextNote":
                    case "Message":
                        {
                            // The item is reported to the converter only after context population
                            // and the keyword manager have both succeeded. Any exception skips the
                            // report for this item, and the loop continues with the next one.
                            try
                            {
                                Nokia.NokiaPhotos.DataStoreLib.MDataStoreUtils.PopulateContextItems(mItem,
                                       Nokia.NokiaPhotos.DataStoreLib.ENPDataStorePopulateFlags.All,
                                       "http://www.nokia.com/nokiaphotos/ns/nokiaphotos#nostore",
                                       m_DS);

                                m_kwMgr.ItemAdded(mItem);

                                //After successful conversion report it to UI
                                _lbdbconverter.ReportConvertedItem(mItem);

                            }
                            catch (Exception)
                            { }

                            break;
                        }
                }
            }
        }

        #region Region for converting different parts of an LB object
        /// <summary>
        /// 
        /// </summary>
        /// <param name="lbObj"></param>
        /// <returns></returns>
        protected IMItem ConvertLBObject(ILBObject lbObj)
        {
            // Order matters here. SetItemType picks the schema that SetPropertiesByItemType
            // switches on. SetItemProperties writes the common Title and ItemType, which the
            // setters for messages and blog posts then overwrite.
            IMItem item = new MItemClass();

            SetItemType(item, lbObj);

            SetItemProperties(item, lbObj);

            SetPropertiesByItemType(item, lbObj);

            return item;
        }
        
        protected IMEnum AddItemToDS(IMEnum eEnum)
        {
            // Adds the whole enumeration with the Addlinks flag. The returned enumeration is cast
            // back and is what GenerateKeywordsAndThumbnails walks.
            return (IMEnum)m_DS.Add(eEnum, EMDataStoreAddFlags.EMDataStoreAddFlag_Addlinks);
        }

        protected void SetItemType(IMItem item, ILBObject lbObj)
        {
            // Unlisted MIME types get the schema Item, which SetPropertiesByItemType rejects, so
            // such objects fail conversion and land on the failed list.
            switch (lbObj.ObjectMimeType)
            {
                case LBMIMETYPE_AUDIO:
                    {
                        item.SchemaType = "Audio";
                        break;
                    }
                case LBMIMETYPE_JPG:
                    {
                        item.SchemaType = "Image";
                        break;
                    }
                case LBMIMETYPE_MP4:
                case LBMIMETYPE_3GPP:
                    {
                        item.SchemaType = "Video";
                        break;
                    }
                case LBMIMETYPE_TEXT:
                    {
                        item.SchemaType = "TextNote";
                        break;
                    }
                case LBMIMETYPE_LBSMS:
                case LBMIMETYPE_LBVMG:
                    {
                        // Lifeblog 1 and 2 support
                        item.SchemaType = "Message";
                        break;
                    }
                case LBMIMETYPE_PCMMS:
                case LBMIMETYPE_LBMMS:
                    {
                        // sub types
                        item.SchemaType = "Message";
                        break;
                    }
                case LBMIMETYPE_BLOG:
                    {
                        item.SchemaType = "BlogEntry";
                        break;
                    }
                default:
                    {
                        item.SchemaType = "Item";
                        break;
                    }
            }
        }

        protected void SetPropertiesByItemType(IMItem item, ILBObject lbObj)
        {
            // Audio gets no SetMediaItemProperties call, so it has no width, height, duration or
            // access count. Text notes get no file properties.
            switch (item.SchemaType)
            {
                case "Image":
                    {
                        SetFileProperties(item, lbObj);
                        SetMediaItemProperties(item, lbObj);
                        SetNokiaPhotosProperties(item, lbObj);
                        break;
                    }
                case "Audio":
                    {
                        SetFileProperties(item, lbObj);
                        SetNokiaPhotosProperties(item, lbObj);
                        break;
                    }
                case "Video":
                    {
                        SetFileProperties(item, lbObj);
                        SetMediaItemProperties(item, lbObj);
                        SetNokiaPhotosProperties(item, lbObj);
                        break;
                    }
                case "TextNote":
                    {
                        SetTextNotesText(item, lbObj);
                        SetNokiaPhotosProperties(item, lbObj);
                        break;
                    }
                case "Message":
                    {
                        SetMessageProperties(item, lbObj);
                        SetFileProperties(item, lbObj);
                        SetNokiaPhotosProperties(item, lbObj);                    
                        break;
                    }
                case "BlogEntry":
                    {
                        SetFileProperties(item, lbObj);
                        SetBlogEntryProperties(item, lbObj);
                        SetNokiaPhotosProperties(item, lbObj);                    
                        break;
                    }
                default:
                    {
                        // Fail
                        string strMsg = "Unknown Item type. Supported types: ";
                        strMsg += "Image, ";
                        strMsg += "Audio, ";
                        strMsg += "Video, ";
                        strMsg += "TextNote, ";
                        strMsg += "Message, ";
                        strMsg += "BlogEntry";

                        ArgumentException exp = new ArgumentException(strMsg, "IMItem.ItemType");
                        throw exp;
                    }
            }
        }

        protected void SetItemProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj != null)
            {
                // Set the GUID
                item.GUID = "{" + lbObj.LBObjectGUID + "}";

                // URI is set on every item, but PopulateItemText removes it again for text notes
                // and SMS or VMG messages after reading it.
                item.Properties["URI", "http://sw.nokia.com/MdE"] = lbObj.FullPath;

                // Prefer MDE properties only
                item.Properties["CreationDate", "http://sw.nokia.com/MdE"] = lbObj.ObjectTime;

                // Keep LB specific property only - NOT MDE
                item.Properties["ImportDate", "http://www.nokia.com/Me2e/ns/datastore"] = lbObj.ImportDate;

                item.Properties["LastModifiedDate", "http://sw.nokia.com/MdE"] = lbObj.LastModifiedTime;

                item.Properties["ItemType", "http://sw.nokia.com/MdE"] = (lbObj.ObjectMimeType != null ? lbObj.ObjectMimeType : "NokiaPhotosItem");
                item.Properties["Title", "http://sw.nokia.com/MdE"] = (lbObj.Name == null ? "" : lbObj.Name);
                // A negative Size counts as unknown and is left out.
                if (lbObj.Size >= 0)
                {
                    item.Properties["Size", "http://sw.nokia.com/MdE"] = lbObj.Size;
                }
            }
        }

        protected IMEnum SetItemTags(IMItem item, ILBObject lbObj)
        {
            // Returns null when there are no tags or location tags. Otherwise the item gets a
            // related link to every GUID that CreateTags and CreateLocationTags collected.
            if (lbObj != null && lbObj.Tags != null || lbObj.LocationTags != null)
            {
                // GUIDs of the tags.
                List<string> lstTagGUIDs = new List<string>();

                IMEnum eRes = new MEnumClass();

                // Get the regular tags.
                if (lbObj.Tags != null)
                {
                    eRes.AddAll((MEnum)CreateTags((ILBObjectEnum)lbObj.Tags, lstTagGUIDs));
                }

                if (lbObj.LocationTags != null)
                {
                    eRes.AddAll((MEnum)CreateLocationTags(lbObj, lstTagGUIDs));
                }

                // Link all of the above to 
                for (int n = 0; n < lstTagGUIDs.Count; n++)
                {
                    string strGUID = lstTagGUIDs[n];
                    // Links are made from GUID strings, so tags already in the store and tags new
                    // in this batch are linked the same way.
                    IMItem mItem = MDataStoreUtils.CreateLink(item.GUID, strGUID, "related");
                    eRes.Add(mItem, Type.Missing);
                }

                return eRes;
            }

            return null;
        }

        /// <summary>
        /// Creates the tags that do not exist yet and collects the GUIDs of all given tags.
        /// </summary>
        /// <param name="lbTags"></param>
        /// <param name="lstTagGUIDs"></param>
        /// <returns></returns>
        protected IMEnum CreateTags(ILBObjectEnum lbTags, List<string> lstTagGUIDs)
        {
            // New tags go into m_tagMap at once, so a keyword that appears again later in the
            // batch reuses that item. A keyword repeated within one object adds its GUID twice and
            // therefore gets two links.
            IMEnum res = new MEnumClass();
            string tagGUID = null;

            if (lbTags != null)
            {
                // For each tag, add an MDataStore tag
                int nCount = lbTags.GetCount();
                for (int n = 0; n < nCount; n++)
                {
                    ILBObjectKeyword kw = (ILBObjectKeyword)lbTags.GetAt(n);
                    if (kw != null && kw.Keyword != null &&
                        !m_tagMap.ContainsKey(kw.Keyword.Trim()))
                    {
                        IMItem mItem = CreateTag(kw);
                        if (mItem != null)
                        {
                            m_tagMap.Add(kw.Keyword.Trim(), mItem);
                            res.Add(mItem, Type.Missing);
                            tagGUID = mItem.GUID;
                        }
                    }
                    else
                    {
                        tagGUID = m_tagMap[kw.Keyword.Trim()].GUID;
                    }

                    if (tagGUID != null && tagGUID.Length > 0)
                    {
                        lstTagGUIDs.Add(tagGUID);
                    }

                    // Reset on each pass so a keyword that yields no item adds no GUID.
                    tagGUID = null;
                }
            }

            return res;
        }

        protected IMItem CreateTag(ILBObjectKeyword lbKw)
        {
            // The keyword is trimmed, matching the trimmed key CreateTags stores in the map.
            if (lbKw != null && lbKw.Keyword != null)
            {
                // Creates and tag, 
                return MDataStoreUtils.CreateTag(lbKw.Keyword.Trim());

            }
            return null;
        }

        protected IMEnum CreateLocationTags(ILBObject lbObj, List<string> lstTagGUIDs)
        {
            ILBObjectKeyword lbKw;
            IMEnum eRes = new MEnumClass();
            string tagGUID = null;

            ILBObjectEnum tags = (ILBObjectEnum)lbObj.LocationTags;

            if (tags != null)
            {
                // For each tag, add an MDataStore tag
                int nCount = tags.GetCount();
                for (int n = 0; n < nCount; n++)
                {
                    lbKw = (ILBObjectKeyword)tags.GetAt(n);
                    ILBPlace place = (ILBPlace)lbObj.Place;
                    // A keyword of type WHERE becomes a Home location tag and any other becomes an
                    // Other tag. The type is part of the map key, so the same word can exist as
                    // both.
                    MDSConstants.ENPLocationTagTypes eType = (lbKw.KeywordType == (uint)LBKeywordTypes.LBKEY_TYPE_WHERE) ? MDSConstants.ENPLocationTagTypes.kENPLocationTagType_Home : MDSConstants.ENPLocationTagTypes.kENPLocationTagType_Other;
                    string strTagKey = MakeLocationTagIdentifier(lbKw, eType);
                    if (!m_locationTagMap.ContainsKey(strTagKey))
                    {
                        // The object's own place fills the cell, country and network fields of a
                        // new tag. A later object with the same keyword and type reuses the tag,
                        // even if its place differs.
                        IMItem mItem = CreateLocationTag(lbKw.Keyword.Trim(), place, eType);
                        eRes.Add(mItem, Type.Missing);

                        tagGUID = mItem.GUID;

                        // To keep it in sync inside this same batch transaction
                        m_locationTagMap.Add(strTagKey, mItem);
                    }
                    else
                    {
                        tagGUID = m_locationTagMap[strTagKey].GUID;
                    }

                    if (tagGUID != null && tagGUID.Length > 0)
                    {
                        lstTagGUIDs.Add(tagGUID);
                    }

                    tagGUID = null;
                }
            }

            return eRes;
        }

        private static string ExtractURI(IMItem item)
        {
            // Returns null when no URI is stored.
            string strURI = null;
            if (item.Properties.KeyExists(
                "URI",
                "http://sw.nokia.com/MdE"))
            {
                strURI = System.Convert.ToString(
                    item.Properties["URI",
                    "http://sw.nokia.com/MdE"]);

                // We dont need this to be stored. It's slow as hell
                item.Properties.Remove(
                    "URI",
                    "http://sw.nokia.com/MdE");
            }
            return strURI;
        }

        private void PopulateItemText(IMItem item, ILBObject lbObj)
        {
            string strTextPath = ExtractURI(item);

            // Database text is preferred. It is replaced by the file's content when it is null or
            // longer than MAX_TEXT_NOTE_SIZE: database text of 6000 characters makes the file at
            // the removed URI be read. If that file does not exist, long database text is kept;
            // null text stays null and no MessageText is set.
            string strText = m_DB.GetThumbnailText(lbObj.LBObjectID);

            if ((strText == null) || (strText.Length > MAX_TEXT_NOTE_SIZE))
            {
                if (System.IO.File.Exists(strTextPath))
                {
                    System.IO.TextReader r = new System.IO.StreamReader(strTextPath);
                    strText = r.ReadToEnd();
                    r.Close();
                }
            }

            if (strText != null)
            {
                item.Properties["MessageText", "http://sw.nokia.com/MdE"] = strText;
            }
        }       

        protected void SetMessageProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj != null)
            {
                // Anything other than the IN subtype counts as not received. SetContacts uses the
                // same test to choose between a sender link and recipient links.
                bool bInbox = (lbObj.LBSubTypeID == (uint)LBObjectSubType.LBOBJSUBTYPE_IN);
                item.Properties["Received", "http://sw.nokia.com/MdE"] = bInbox;

                switch (lbObj.ObjectMimeType)
                {
                    case LBMIMETYPE_LBMMS:
                    case LBMIMETYPE_PCMMS:
                        {
                            // Replaces the Lifeblog MIME type written by SetItemProperties with
                            // the store's message types. MMS items keep their URI and get no text.
                            item.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.mde.mms";
                            break;
                        }
                    case LBMIMETYPE_LBSMS:
                    case LBMIMETYPE_LBVMG:
                        {
                            item.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.mde.sms";
                            PopulateItemText(item, lbObj);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Text notes load their text the same way as SMS and lose their URI in the process.
        /// </summary>
        protected void SetTextNotesText(IMItem item, ILBObject lbObj)
        {
            PopulateItemText(item, lbObj);
        }

        // Media properties.
        protected void SetMediaItemProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj != null)
            {
                // Width and Height are written unchecked, unlike Duration and AccessCount below.
                item.Properties["Width", "http://sw.nokia.com/MdE"]  = lbObj.Width;
                item.Properties["Height", "http://sw.nokia.com/MdE"] = lbObj.Height;    
                
                // Should not store invalid Date/Time values in MDS Datastore.
                if (MDataStoreUtils.IsValidDateTime(lbObj.Duration))
                {
                    item.Properties["Duration", "http://sw.nokia.com/MdE"] = lbObj.Duration;
                }
                // Should not Set invalid values in MDS DataStore : Especially Numbers as this will rollover the MDS property and would set it to big number.
                if (MDataStoreUtils.IsValidLong(lbObj.NumberOfAccesses))
                {
                     item.Properties["AccessCount", "http://sw.nokia.com/MdE"]  = lbObj.NumberOfAccesses;
                }
            }
        }

        protected void SetFileProperties(IMItem item, ILBObject lbObj)
        {
            // Hash and folder path are written only when present.
            if (lbObj.Hash != null)
            {
                item.Properties["HashMD5", "http://www.nokia.com/Me2e/ns/datastore"] = lbObj.Hash;
            }
            if (lbObj.Pathname != null)
            {
                item.Properties["FolderPath", "http://www.nokia.com/Me2e/ns/datastore"] = lbObj.Pathname;
            }
        }

        /// <summary>
        /// Add item to album
        /// </summary>
        /// <param name="item"></param>
        /// <param name="lbObj"></param>
        /// <returns></returns>
        protected IMEnum SetItemAlbums(IMItem item, ILBObject lbObj)
        {
            IMEnum eAlb = new MEnumClass();

            ILBObjectEnum eViews = (ILBObjectEnum)lbObj.Views;
            if (eViews != null)
            {
                {
                    int nCount = eViews.GetCount();
                    for (int nIndex = 0; nIndex < nCount; nIndex++)
                    {
                        ILBView view = (ILBView)eViews.GetAt(nIndex);
                        // Only the first Favorites view counts. It links the item to the album
                        // with the fixed GUID, marks the item Favorite and stops, so a second
                        // Favorites view adds nothing.
                        if (view != null && view.ViewType == 2/*Favorites*/)
                        {
                            IMItem mItem = MDataStoreUtils.AddItemToAlbum(item.GUID, "{11414624-bea4-48a8-b77a-a804b18736f3}");
                            eAlb.Add(mItem, Type.Missing);
                            item.Properties["Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = true;

                            break;
                        }
                    }
                }
            }
            return eAlb;
        }

        protected IMEnum SetCalendarEntries(IMItem item, ILBObject lbObj)
        {
            IMEnum eRes = new MEnumClass();

            // Any exception ends the loop silently, and the items and links built before it are
            // still returned.
            try
            {
                ILBObjectEnum eCalEntries = (ILBObjectEnum)lbObj.ContextCalendar;
                if (eCalEntries != null)
                {
                    int nCount = eCalEntries.GetCount();
                    for (int n = 0; n < nCount; n++)
                    {
                        ILBContextCalendar cntxCal = (ILBContextCalendar)eCalEntries.GetAt(n);
                        IMItem cal = new MItemClass();
                        // Unlike places and contacts, calendar contexts are not deduplicated: each
                        // entry of each object gets a new item with a new GUID.
                        cal.GUID = MDataStoreUtils.NewGUID();
                        cal.SchemaType = "CalendarContext";
                        cal.Properties["ItemType", "http://sw.nokia.com/MdE"]       = "application/vnd.nokia.mde.calendarcontext";
                        cal.Properties["Title", "http://sw.nokia.com/MdE"]          = GetCalendarDescription(cntxCal);
                        cal.Properties["CalendarType", "http://sw.nokia.com/MdE"]   = cntxCal.EntryType;
                        DateTime dt = GetCalendarStartTime(lbObj, cntxCal);
                        // MinValue means no date was found, so the property is left out.
                        if (dt != DateTime.MinValue)
                            cal.Properties["StartTime", "http://sw.nokia.com/MdE"] = dt;
                        dt = GetCalendarEndTime(lbObj, cntxCal);
                        if (dt != DateTime.MinValue)
                            cal.Properties["EndTime", "http://sw.nokia.com/MdE"] = dt;
                        eRes.Add(cal, Type.Missing);

                        IMItem link = MDataStoreUtils.CreateLink(item, cal, "related", MDSConstants.ENPDatastoreLinkTypes.kENPDatastoreLinkTypeWeak);
                        eRes.Add(link, Type.Missing);
                    }
                }
            }
            catch (System.Exception)
            {

            }

            return eRes;
        }

        /// <summary>
        /// Returns the part of the calendar description in front of the date.
        /// </summary>
        /// <param name="cntxCal"></param>
        /// <returns></returns>
        protected string GetCalendarDescription(ILBContextCalendar cntxCal)
        {
            if (cntxCal != null)
            {
                string description = cntxCal.Description;
                if (description != null)
                {
                    // Returns the comma segments before the first one holding a date. For
                    // "Meeting,Room 1,2009-3-5,10:00" the date is found at index 2, giving
                    // "Meeting,Room 1". When the first segment holds the date, that segment itself
                    // is returned, and without any date the whole description is returned.
                    char[] delim = new char[] { ',' };
                    string[] splits = description.Split(delim);
                    for (int n = 0; n < splits.Length; n++)
                    {
                        DateTime[] dates = ParseDates(splits[n]);
                        if (dates != null && dates.Length > 0)
                        {
                            string strDesc = splits[0];
                            for (int m = 1; m < n; m++)
                            {
                                strDesc = strDesc + "," + splits[m];
                            }
                            return strDesc;
                        }
                    }
                    return description;
                }
            }

            return "";
        }

        protected DateTime GetCalendarStartTime(ILBObject obj, ILBContextCalendar cntxCal)
        {
            if (cntxCal == null || cntxCal.Description == null)
            {
                return DateTime.MinValue;
            }

            char[] delim = new char[] { ',' };
            string[] splits = cntxCal.Description.Split(delim);

            if (cntxCal.EntryType == (long)LBCalendarEntryTypes.LBCALENDARENTRY_CALENDAR_EVENT ||
                cntxCal.EntryType == (long)LBCalendarEntryTypes.LBCALENDARENTRY_CALENDAR_MEMO)
            {
                // The first segment with a date gives the start day. Every later segment with a
                // time sets the start time from its first time, and the last such segment wins.
                // "Meeting,2009-3-5,10:00-11:30" gives 2009-3-5 10:00, and with no time the start
                // is midnight.
                for (int n = 0; n < splits.Length; n++)
                {
                    DateTime[] dates = ParseDates(splits[n]);
                    if (dates != null && dates.Length > 0)
                    {
                        DateTime start = dates[0];
                        for (int m = n + 1; m < splits.Length; m++)
                        {
                            DateTime[] times = ParseTimes(splits[m]);
                            if (times != null && times.Length > 0)
                            {
                                start = new DateTime(start.Year, start.Month, start.Day, times[0].Hour, times[0].Minute, times[0].Second);
                            }
                        }
                        return start;
                    }
                }
            }
            else if (cntxCal.EntryType == (long)LBCalendarEntryTypes.LBCALENDARENTRY_CALENDAR_ANNIVERSARY)
            {
                // The day of the object itself
                DateTime objTime = obj.ObjectTime.ToUniversalTime();
                // Anniversaries take midnight of the object's own day in UTC: an ObjectTime of
                // 2009-03-05 14:20 UTC gives 2009-03-05 00:00.
                return new DateTime(objTime.Year, objTime.Month, objTime.Day, 0, 0, 0);
            }

            // Other entry types, and events or memos with no date segment, give MinValue, which
            // SetCalendarEntries skips.
            return DateTime.MinValue;
        }

        protected DateTime GetCalendarEndTime(ILBObject obj, ILBContextCalendar cntxCal)
        {
            if (cntxCal == null || cntxCal.Description == null)
            {
                return DateTime.MinValue;
            }

            char[] delim = new char[] { ',' };
            string[] splits = cntxCal.Description.Split(delim);

            if (cntxCal.EntryType == (long)LBCalendarEntryTypes.LBCALENDARENTRY_CALENDAR_EVENT ||
                cntxCal.EntryType == (long)LBCalendarEntryTypes.LBCALENDARENTRY_CALENDAR_MEMO)
            {
                for (int n = 0; n < splits.Length; n++)
                {
                    DateTime[] dates = ParseDates(splits[n]);
                    if (dates != null && dates.Length > 0)
                    {
                        // A segment with two dates takes its second date as the end day; otherwise
                        // the start day is used.
                        DateTime end = (dates.Length > 1) ? dates[1] : dates[0];
                        for (int m = n + 1; m < splits.Length; m++)
                        {
                            DateTime[] times = ParseTimes(splits[m]);
                            // Only a segment with two times sets the end time, and the last such
                            // segment wins. "10:00-11:30" gives 11:30, while a lone "10:00" keeps
                            // midnight of the end day.
                            if (times != null && times.Length > 1)
                            {
                                end = new DateTime(end.Year, end.Month, end.Day, times[1].Hour, times[1].Minute, times[1].Second);
                            }
                        }
                        return end;
                    }
                }
            }

            // Anniversaries and other entry types get no end time.
            return DateTime.MinValue;
        }

        protected DateTime[] ParseDates(string strDates)
        {
            // Matches a four-digit year and a one- or two-digit month and day, such as 2009-3-5 or
            // 2009-03-05, anywhere in the segment.
            Regex regEx = new Regex("\\d{4}-\\d{1,2}-\\d{1,2}", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            return ParseDateTimes(regEx, strDates);
        }

        protected DateTime[] ParseTimes(string strTimes)
        {
            // Matches hour and minute only, so parsed times always have zero seconds. Their date
            // part is ignored by the callers, which keep just hour, minute and second.
            Regex regEx = new Regex("\\d{1,2}:\\d{1,2}", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            return ParseDateTimes(regEx, strTimes);
        }

        protected DateTime[] ParseDateTimes(Regex regEx, string datetimes)
        {
            MatchCollection matches = regEx.Matches(datetimes);
            if (matches != null)
            {
                DateTime[] res = new DateTime[matches.Count];
                for (int n = 0; n < matches.Count; n++)
                {
                    DateTime dt;
                    // A match that TryParse rejects leaves DateTime.MinValue in its slot. For
                    // example, 2009-13-40 fits the pattern but yields MinValue, and it still
                    // counts toward the array length that callers test.
                    DateTime.TryParse(matches[n].Value, out dt);
                    res[n] = dt;
                }
                return res;
            }
            return null;
        }

        protected string GetCalendarLocation(ILBContextCalendar cntxCal)
        {
            // Only events are examined. If the first comma segment does not parse as a date, the
            // second segment is returned, so "Meeting,Room 1,2009-3-5" gives "Room 1"; otherwise
            // the result is an empty string.
            if (cntxCal != null && cntxCal.EntryType == (long)LBCalendarEntryTypes.LBCALENDARENTRY_CALENDAR_EVENT)
            {
                string description = cntxCal.Description;

                char[] delim = new char[] { ',' };
                string[] splits = description.Split(delim);
                if (splits.Length >= 2)
                {
                    DateTime date;
                    DateTime.TryParse(splits[0], out date);
                    if (date == DateTime.MinValue)
                    {
                        // The day/time is at the end so location must be in front
                        return splits[1];
                    }
                }
            }

            return "";
        }

        protected IMEnum SetLocations(IMItem item, ILBObject lbObj)
        {
            MEnum eOB = new MEnumClass();

            ILBPlace place = (ILBPlace)lbObj.Place;

            if (place != null)
            {
                IMItem cntxLoc;
                string strPlaceGUID = MakeLocationContextIdentifier(place);
                // A new LocationContext goes into m_placeMap at once, so later objects of the
                // batch with the same place key link to it. If the store add fails, ConvertAndAdd
                // restores the map without it.
                if (!m_placeMap.ContainsKey(strPlaceGUID))
                {
                    cntxLoc = new MItemClass();
                    cntxLoc.GUID = MDataStoreUtils.NewGUID();
                    cntxLoc.SchemaType = "LocationContext";

                    cntxLoc.Properties["ItemType", "http://sw.nokia.com/MdE"]       = "application/vnd.nokia.mde.locationcontext";
                    cntxLoc.Properties["CellID", "http://sw.nokia.com/MdE"]         = place.CellID;
                    cntxLoc.Properties["CellName", "http://sw.nokia.com/MdE"]       = place.CellName;
                    cntxLoc.Properties["Country", "http://sw.nokia.com/MdE"]        = place.Country;
                    cntxLoc.Properties["LocationAreaCode", "http://sw.nokia.com/MdE"] = place.LAC;
                    cntxLoc.Properties["CountryCode", "http://sw.nokia.com/MdE"]    = place.MCC;
                    cntxLoc.Properties["NetworkCode", "http://sw.nokia.com/MdE"]    = place.MNC;

                    eOB.Add(cntxLoc, Type.Missing);

                    m_placeMap.Add(strPlaceGUID, cntxLoc);
                }
                else
                {
                    cntxLoc = m_placeMap[strPlaceGUID];
                }

                // A weak related link is made for new and already stored places alike.
                IMItem lnkItem = MDataStoreUtils.CreateLink(item, cntxLoc, "related", MDSConstants.ENPDatastoreLinkTypes.kENPDatastoreLinkTypeWeak);
                eOB.Add(lnkItem, Type.Missing);
            }

            return eOB;
        }

        protected void SetNokiaPhotosProperties(IMItem item, ILBObject lbObj)
        {           
            item.Properties["Favorite", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = lbObj.IsFavorite;
            // Timezone and rotation that fail IsValidLong are stored as 0, so both properties are
            // always present.
            item.Properties["Timezone", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = MDataStoreUtils.IsValidLong(lbObj.Timezone) ? lbObj.Timezone : 0;
            item.Properties["AntiClockwiseRotationSteps", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = MDataStoreUtils.IsValidLong(lbObj.Rotation) ? lbObj.Rotation : 0;          
        }

        protected IMEnum SetContacts(IMItem item, ILBObject lbObj)
        {
            IMEnum eOB = new MEnumClass();
            if (lbObj.LBSubTypeID == (uint)LBObjectSubType.LBOBJSUBTYPE_IN)
            {
                // Just Sender.
                IMItem mItem = CreateContact((ILBContact)lbObj.Sender, eOB);
                if (mItem != null)
                {
                    IMItem link = MDataStoreUtils.CreateLink(item, mItem, "sender", MDSConstants.ENPDatastoreLinkTypes.kENPDatastoreLinkTypeWeak);
                    eOB.Add(link, Type.Missing);
                }
            }
            else
            {
                // This is in-out, so recipient could be a list. Each recipient gets its own link.
                ILBObjectEnum recs = (ILBObjectEnum)lbObj.Recipients;
                // The loop is bounded by RecipientCount rather than by the enum's own count. A
                // null recipient yields no contact and no link.
                for (int n = 0; n < lbObj.RecipientCount; n++)
                {
                    IMItem mItem = CreateContact((ILBContact)recs.GetAt(n), eOB);
                    if (mItem != null)
                    {
                        IMItem link = MDataStoreUtils.CreateLink(item, mItem, "recipient", MDSConstants.ENPDatastoreLinkTypes.kENPDatastoreLinkTypeWeak);
                        eOB.Add(link, Type.Missing);
                    }
                }
            }

            return eOB;
        }
               
        protected IMItem CreateContact(ILBContact con, IMEnum eRes)
        {
            IMItem contactCtx = null;
            if (con != null)
            {
                string strContactKey = MakeContactIdentifier(con);
                // A new contact context is added to eRes ahead of the link the caller appends, and
                // into m_contactMap so the same name, number and email reuse it later. Company and
                // job title are not part of the key, so contacts that differ only in those share
                // one item.
                if (!m_contactMap.ContainsKey(strContactKey))
                {
                    contactCtx = new MItemClass();
                    contactCtx.GUID = MDataStoreUtils.NewGUID();
                    contactCtx.SchemaType = "ContactContext";

                    contactCtx.Properties["ItemType", "http://sw.nokia.com/MdE"] = "application/vnd.nokia.mde.contactcontext";
                    contactCtx.Properties["Company", "http://sw.nokia.com/MdE"] = con.Company;
                    contactCtx.Properties["EmailAddress", "http://sw.nokia.com/MdE"] = con.Email;
                    contactCtx.Properties["JobTitle", "http://sw.nokia.com/MdE"] = con.JobTitle;
                    contactCtx.Properties["Title", "http://sw.nokia.com/MdE"] = con.Name;
                    contactCtx.Properties["Number", "http://sw.nokia.com/MdE"] = con.Number;
                    eRes.Add(contactCtx, Type.Missing);

                    m_contactMap.Add(strContactKey, contactCtx);
                }
                else
                {
                    contactCtx = m_contactMap[strContactKey];
                }
            }
            return contactCtx;
        }

        protected void SetBlogEntryProperties(IMItem item, ILBObject lbObj)
        {
            CPcBpfReader reader = new CPcBpfReader();
            // Reads the post file at FullPath. This runs after SetItemProperties, so the post
            // title replaces the object name as Title.
            reader.Open(lbObj.FullPath);

            string strPostURI = "";
            reader.GetPostURI(ref strPostURI);
            item.Properties["Permalink", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = strPostURI;

            string strBody = "";
            reader.GetBodyHtml(ref strBody);

            // The HTML body is preferred; plain text is read only when the HTML body is empty.
            if (strBody.Length <= 0)
            {
                reader.GetBodyText(ref strBody);
            }
            item.Properties["Body", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"] = strBody;

            string strSubject = "";
            reader.GetPostTitle(ref strSubject);
            item.Properties["Title", "http://sw.nokia.com/MdE"] = strSubject;
        }
        #endregion

        #region Region for create unique identifiers for places, tags and contacts
        protected string MakeContactIdentifier(IMItem item)
        {
            if (item != null)
            {
                // Missing properties give empty strings, which line up with null fields of an
                // ILBContact, since StringBuilder appends nothing for null.
                string strFN = GetStringProperty(item, "Title", "http://sw.nokia.com/MdE");
                string strTel = GetStringProperty(item, "Number", "http://sw.nokia.com/MdE");
                string strEmail = GetStringProperty(item, "EmailAddress", "http://sw.nokia.com/MdE");
                return MakeContactIdentifier(new string[] { strFN, strTel, strEmail });
            }
            return "";
        }

        /// <summary>
        /// This is used to create a unique key for a particular contact (or briefcard)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected string MakeContactIdentifier(ILBContact obj)
        {
            if (obj != null)
            {
                return MakeContactIdentifier(new string[] { obj.Name, obj.Number, obj.Email });
            }

            return "";
        }

        protected string MakeContactIdentifier(params string[] strs)
        {
            StringBuilder sb = new StringBuilder();

            // Each field is followed by a colon, so name N, number 5 and no email give N:5::.
            foreach (string s in strs)
            {
                sb.Append(s);
                sb.Append(':');
            }

            return sb.ToString();
        }

        protected string MakeLocationContextIdentifier(IMItem item)
        {
            string strKey = "";
            // The fields and their order must match the ILBPlace overload, or stored places will
            // not be matched again. Here, as in the overload, invalid or empty values are skipped.
            if (item.Properties.KeyExists("CellID", "http://sw.nokia.com/MdE") &&
                MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "CellID", "http://sw.nokia.com/MdE")))
                strKey += MDataStoreUtils.GetIntProperty(item, "CellID", "http://sw.nokia.com/MdE") + "_";
             
            if (item.Properties.KeyExists("CellName", "http://sw.nokia.com/MdE") &&
                !string.IsNullOrEmpty(MDataStoreUtils.GetStringProperty(item, "CellName", "http://sw.nokia.com/MdE")))
            {
                strKey += MDataStoreUtils.GetStringProperty(item, "CellName", "http://sw.nokia.com/MdE") + "_";
            }
            if (item.Properties.KeyExists("Country", "http://sw.nokia.com/MdE") &&
                !string.IsNullOrEmpty(MDataStoreUtils.GetStringProperty(item, "Country", "http://sw.nokia.com/MdE")))
            {
                strKey += MDataStoreUtils.GetStringProperty(item, "Country", "http://sw.nokia.com/MdE") + "_";
            }
            if (item.Properties.KeyExists("LocationAreaCode", "http://sw.nokia.com/MdE") &&
                MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "LocationAreaCode", "http://sw.nokia.com/MdE")))
            {
                strKey += MDataStoreUtils.GetIntProperty(item, "LocationAreaCode", "http://sw.nokia.com/MdE") + "_";
            }
            if (item.Properties.KeyExists("CountryCode", "http://sw.nokia.com/MdE") &&
                MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "CountryCode", "http://sw.nokia.com/MdE")))
            {
                strKey += MDataStoreUtils.GetIntProperty(item, "CountryCode", "http://sw.nokia.com/MdE") + "_";
            }
            if (item.Properties.KeyExists("NetworkCode", "http://sw.nokia.com/MdE") &&
                MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "NetworkCode", "http://sw.nokia.com/MdE")))
            {
                strKey += MDataStoreUtils.GetIntProperty(item, "NetworkCode", "http://sw.nokia.com/MdE") + "_";
            }

            // A stored place with no valid field gets an empty key, which all such places share.
            return strKey;
        }

        protected string MakeLocationContextIdentifier(ILBPlace place)
        {
            string strKey = "";
            if (place != null)
            {
                // Each valid field is appended with an underscore, in the same order as the IMItem
                // overload. CellID 12, no cell name, Country C, LAC 7, MCC 1 and MNC 2, all
                // passing IsValidLong, give 12_C_7_1_2_.
                if (MDataStoreUtils.IsValidLong(place.CellID))
                    strKey += place.CellID + "_";
                if (place.CellName != null && place.CellName.Length > 0)
                    strKey += place.CellName + "_";
                if (place.Country != null && place.Country.Length > 0)
                    strKey += place.Country + "_";
                if (MDataStoreUtils.IsValidLong(place.LAC))
                    strKey += place.LAC + "_";
                if (MDataStoreUtils.IsValidLong(place.MCC))
                    strKey += place.MCC + "_";
                if (MDataStoreUtils.IsValidLong(place.MNC))
                    strKey += place.MNC + "_";
            }

            return strKey;
        }

        protected string MakeLocationTagIdentifier(ILBObjectKeyword kw, MDSConstants.ENPLocationTagTypes type)
        {
            if (kw != null)
            {
                // Trimmed keyword followed by the integer value of the tag type: keyword " park "
                // with a type whose value is 1 gives park1.
                string strKw = kw.Keyword.Trim();
                strKw += (int)type;
                return strKw;
            }
            return "";
        }

        protected string MakeLocationTagIdentifier(IMItem item)
        {
            string strKey = "";
            if (item != null)
            {
                if (item.Properties.KeyExists("Title", "http://sw.nokia.com/MdE"))
                {
                    // Absent properties add nothing. The result equals the keyword overload's key
                    // only when Title is the trimmed keyword and Type prints as the type's
                    // integer.
                    strKey += item.Properties["Title", "http://sw.nokia.com/MdE"];
                }
                if (item.Properties.KeyExists("Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"))
                {
                    strKey += item.Properties["Type", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos"];
                }
            }
            return strKey;
        }

        protected IMItem CreateLocationTag(string kw, ILBPlace place, MDSConstants.ENPLocationTagTypes type)
        {
            if (place != null)
            {
                // Null place strings become empty strings. Without a place, zeros and empty
                // strings are passed for all place fields.
                string strCellName = place.CellName != null ? place.CellName : "";
                string strCountry = place.Country != null ? place.Country : "";
                return MDataStoreUtils.CreateLocationTag(kw, type, place.CellID, strCellName, strCountry, place.LAC, place.MCC, place.MNC);
            }
            return MDataStoreUtils.CreateLocationTag(kw, type, 0, "", "", 0, 0, 0);
        }
        #endregion

        /// <summary>
        /// Add item to Lifeblog album based on file creation time
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private IMEnum CreateLinkToLifeblogAlbum(IMItem item)
        {
            if (item != null)
            {
                // Returns null when the item has no CreationDate, and the item then gets no yearly
                // album link.
                if (item.Properties.KeyExists("CreationDate", "http://sw.nokia.com/MdE"))
                {
                    string itemType = "";
                    if (item.Properties.KeyExists("ItemType", "http://sw.nokia.com/MdE"))
                    {
                        itemType = (string)item.Properties["ItemType", "http://sw.nokia.com/MdE"];
                    }

                    IMEnum eAlb = new MEnumClass();
                    DateTime itemTime = (DateTime)item.Properties["CreationDate", "http://sw.nokia.com/MdE"];
                    // An album for the year is created when missing, even for items not linked to
                    // it below, and is recorded at once so later items of the batch reuse it. An
                    // item created in 2008 with no 2008 album adds a new album named with the
                    // Lifeblog resource string, a space and 2008.
                    if (!m_LifeblogAlbumMap.ContainsKey(itemTime.Year))
                    {
                        // create lifeblog album if it does not exist
                        string albumName = NPResourceUtilities.GetUIString("IDS_LIFEBLOG") + " " + itemTime.Year;
                        IMItem mItem = MDataStoreUtils.CreateAlbum(albumName);
                        eAlb.Add(mItem, Type.Missing);
                        m_LifeblogAlbumMap.Add(itemTime.Year, mItem);
                    }

                    // ItemType holds the Lifeblog MIME type here, so only JPEG, 3GPP and MP4 items
                    // are linked. Messages carry the store's message types instead and are never
                    // linked.
                    if (itemType == LBMIMETYPE_3GPP || itemType == LBMIMETYPE_JPG || itemType == LBMIMETYPE_MP4)
                    {
                        eAlb.Add(MDataStoreUtils.AddItemToAlbum(item.GUID, m_LifeblogAlbumMap[itemTime.Year].GUID), Type.Missing);
                    }


                    return eAlb;
                }
            }

            return null;
        }

        private string GetStringProperty(IMItem item, string prop, string ns)
        {
            // Returns an empty string for a missing property, so absent fields still take their
            // slot in contact keys.
            if (item.Properties.KeyExists(prop, ns))
            {
                return (string)item.Properties[prop, ns];
            }
            else
            {
                return "";
            }
        }
    }
}
