/*
 * Filters datastore items by content type for the timeline and organize views, and builds query
 * strings for those views. Each Show flag, when it changes, adds or removes its content-type class
 * GUID in timelineCLIDs; images and videos also change organizeCLIDs. Queries and filters turn
 * those GUIDs into MIME types through NPCTHelper. SetAllFilterValues sets every flag in one batch,
 * pushes a matching NPItemTypes set to the global data layer, and silences the per-property
 * notifications so at most one FilterChangedItemType event fires. Listeners hear nothing until the
 * main window is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using System.ComponentModel;
using Nokia.NokiaPhotos.ClassLibrary;


namespace Nokia.NokiaPhotos.Controllers.DataStoreFilters
{
    public class NPItemTypeFilter : INPDatastoreFilter, INotifyPropertyChanged
    {
        /// <summary>
        /// Whether the Photos are shown or not
        /// </summary>
        private bool _showImages = true;
        /// <summary>
        /// Whether the Videos are shown or not
        /// </summary>
        private bool _showVideos = true;
        /// <summary>
        /// Whether the MMSs are shown or not
        /// </summary>
        private bool _showMMS = true;
        /// <summary>
        /// Whether the SMSs are shown or not
        /// </summary>
        private bool _showSMS = true;
        /// <summary>
        /// Whether the Blogposts are shown or not
        /// </summary>
        private bool _showBlogPosts = true;
        /// <summary>
        /// Whether the Audios are shown or not
        /// </summary>
        private bool _showAudio = true;

        /// <summary>
        /// Whether text notes are shown; tied only to the note content type in timelineCLIDs.
        /// </summary>
        private bool _showTextnote = true;

        /// <summary>
        /// query used by the timeline view
        /// </summary>
        private string timelineQuery;

        /// <summary>
        /// query used by the organize view
        /// </summary>
        private string organizeQuery;

        /// <summary>
        /// The CLIDs of interested ContentTypes in timeline
        /// </summary>
        private List<string> timelineCLIDs = new List<string>();

        /// <summary>
        /// The CLIDs of interested ContentTypes in organize view
        /// </summary>
        private List<string> organizeCLIDs = new List<string>();

        /// <summary>
        /// True while SetAllFilterValues assigns the flags, so each property setter skips its own
        /// notification and the batch raises at most one event at the end.
        /// </summary>
        private bool bDontUpdateFilters = false;

        /// <summary>
        /// Both lists start with every type they can hold, to match the flags that all default to
        /// true; the organize list only ever holds image and video GUIDs.
        /// </summary>
        public NPItemTypeFilter()
        {
            // organize view
            organizeCLIDs.Add(typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString());
            organizeCLIDs.Add(typeof(LBContentTypeUILib.LBCTVideoClass).GUID.ToString());

            // timeline view
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString());
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTVideoClass).GUID.ToString());
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTAudioClass).GUID.ToString());
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTMMSClass).GUID.ToString());
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTSMSClass).GUID.ToString());
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTBlogPostClass).GUID.ToString());
            timelineCLIDs.Add(typeof(LBContentTypeUILib.LBCTNoteClass).GUID.ToString());
            
        }

        /// <summary>
        /// The data layer gets a fresh NPItemTypes built for the current view. The timeline sets
        /// all seven types, the organize and map views set only photo and video, and any other view
        /// keeps the set as constructed with false. The set replaces the data layer's current one
        /// only when it differs, and items are refetched only when bGetItems is true.
        /// </summary>
        public void SetAllFilterValues(bool bImages, bool bVideos, bool bMMS, bool bSMS, bool bBlogPosts, bool bAudio, bool bTxt, bool bGetItems)
        {
            // Must be set before the property assignments below so their setters stay silent; it
            // is cleared again before the single combined notification.
            bDontUpdateFilters = true;
            bool bFiltersChanged = false;

            // set datalayer itemtypes as well
            Nokia.Photos.NPItemTypes itemTypes = new Nokia.Photos.NPItemTypes(false);
            switch (NPUIGlobals.CurrentViewType)
            {
                case ENPViewType.TimelineView:
                    itemTypes[Nokia.Photos.ENPItemTypes.Audio] = bAudio;
                    itemTypes[Nokia.Photos.ENPItemTypes.BlogPost] = bBlogPosts;
                    itemTypes[Nokia.Photos.ENPItemTypes.Photo] = bImages;
                    itemTypes[Nokia.Photos.ENPItemTypes.MMS] = bMMS;
                    itemTypes[Nokia.Photos.ENPItemTypes.SMS] = bSMS;
                    itemTypes[Nokia.Photos.ENPItemTypes.TextNote] = bTxt;
                    itemTypes[Nokia.Photos.ENPItemTypes.Video] = bVideos;
                    break;
                case ENPViewType.OrganizeView:
                case ENPViewType.MapView:
                    itemTypes[Nokia.Photos.ENPItemTypes.Photo] = bImages;
                    itemTypes[Nokia.Photos.ENPItemTypes.Video] = bVideos;
                    break;
            }

            if (!itemTypes.IsEqual(NPUIGlobals.DataLayer.ItemTypes))
            {
                NPUIGlobals.DataLayer.ItemTypes = itemTypes;

                if (bGetItems)
                {
                    NPUIGlobals.CurrentView.GetDataLayerItems();
                }
            }

            // Each flag is compared before it is assigned, so bFiltersChanged becomes true only on
            // a real change; passing the current values again raises no event.
            if (this.ShowImages != bImages)
            {
                this.ShowImages = bImages;
                bFiltersChanged = true;
            }

            if (this.ShowVideos != bVideos)
            {
                this.ShowVideos = bVideos;
                bFiltersChanged = true;
            }

            if (this.ShowMMS != bMMS)
            {
                this.ShowMMS = bMMS;
                bFiltersChanged = true;
            }

            if (this.ShowSMS != bSMS)
            {
                this.ShowSMS = bSMS;
                bFiltersChanged = true;
            }

            if (this.ShowBlogPosts != bBlogPosts)
            {
                this.ShowBlogPosts = bBlogPosts;
                bFiltersChanged = true;
            }

            if (this.ShowAudios != bAudio)
            {
                this.ShowAudios = bAudio;
                bFiltersChanged = true;
            }

            if (this.ShowTextNotes != bTxt)
            {
                this.ShowTextNotes = bTxt;
                bFiltersChanged = true;
            }

            // Cleared before raising, so single-property changes made later notify normally again.
            bDontUpdateFilters = false;
            if (bFiltersChanged)
            {
                this.OnPropertyChanged("FilterChangedItemType");
            }
        }

        /// <summary>
        /// Adds the GUID only when it is absent, so the list never holds the same content type
        /// twice.
        /// </summary>
        private void AddPropertyToList(string property, List<string> list)
        {
            if (!list.Contains(property))
            {
                list.Add(property);
            }
        }

        /// <summary>
        /// Removes the GUID when present; a GUID that is not in the list is ignored without error.
        /// </summary>
        private void RemovePropertyFromList(string property, List<string> list)
        {
            if (list.Contains(property))
            {
                list.Remove(property);
            }
        }

        /// <summary>
        /// Gathers the MIME types of every enabled content type for the view by asking NPCTHelper
        /// about each GUID; a GUID whose lookup returns null adds nothing.
        /// </summary>
        public List<string> GetItemTypes(ENPViewTypeFilter view)
        {
            List<string> types = new List<string>();
            ICollection<string> CLIDs = null;
            switch (view)
            {
                case ENPViewTypeFilter.Organize:
                    CLIDs = organizeCLIDs;
                    break;
                case ENPViewTypeFilter.Timeline:
                    CLIDs = timelineCLIDs;
                    break;
            }

            foreach (string strCLID in CLIDs)
            {
                List<string> mimeTypes = NPCTHelper.Instance.GetMimeTypes(strCLID);
                if (mimeTypes != null)
                {
                    types.AddRange(mimeTypes);
                }
            }

            return types;
        }

        /// <summary>
        /// Builds an IN clause of quoted MIME types. For example, if the image class maps to
        /// image/jpeg and image/png and it is the only GUID, the result is Item.ItemType IN
        /// ("image/jpeg", "image/png"). With an empty GUID list, a fixed GUID comparison is
        /// returned instead of an empty IN list.
        /// </summary>
        protected string GetQuery(List<string> CLIDs)
        {
            if (CLIDs.Count == 0)
            {
                return "Item.GUID=\"Nokia Photos test GUID\"";

            }

            string strQuery = "Item.ItemType IN (";
            foreach (string strCLID in CLIDs)
            {
                List<string> mimeTypes = NPCTHelper.Instance.GetMimeTypes(strCLID);
                if (mimeTypes != null)
                {
                    foreach (string mimeType in mimeTypes)
                    {
                        strQuery += "\"" + mimeType + "\", ";
                    }
                }
            }
            // Strips the trailing separator left by the loop. If no GUID yielded any MIME type,
            // nothing is stripped and the result becomes an empty IN ().
            if (strQuery.EndsWith(", "))
            {
                strQuery = strQuery.Substring(0, strQuery.Length - ", ".Length);
            }

            strQuery += ")";
            return strQuery;
        }

        /// <summary>
        /// Rebuilds the query from the current flags on every call and also keeps the result in
        /// timelineQuery.
        /// </summary>
        protected string GetTimelineQuery()
        {
            timelineQuery = GetQuery(timelineCLIDs);
            return timelineQuery;
        }

        /// <summary>
        /// Same as the timeline version, but draws only on the image and video GUIDs in
        /// organizeCLIDs and keeps the result in organizeQuery.
        /// </summary>
        protected string GetOrganizeViewQuery()
        {
            organizeQuery = GetQuery(organizeCLIDs);
            return organizeQuery;
        }

        #region Properties

        /// <summary>
        /// Assigning the current value does nothing. A real change updates the GUID lists and,
        /// outside a batch from SetAllFilterValues, raises FilterChangedItemType.
        /// </summary>
        public bool ShowImages
        {
            get
            {
                return this._showImages;
            }
            set
            {
                if (value != this._showImages)
                {
                    this._showImages = value;
                    if (_showImages)
                    {
                        // Image types belong to both views, so both lists change together.
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString(), organizeCLIDs);
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString(), organizeCLIDs);
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTImageClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }

        /// <summary>
        /// Works like ShowImages: the video GUID is kept in both the organize and timeline lists.
        /// </summary>
        public bool ShowVideos
        {
            get
            {
                return this._showVideos;
            }
            set
            {
                if (value != this._showVideos)
                {
                    this._showVideos = value;
                    if (_showVideos)
                    {
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTVideoClass).GUID.ToString(), organizeCLIDs);
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTVideoClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTVideoClass).GUID.ToString(), organizeCLIDs);
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTVideoClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }

        /// <summary>
        /// MMS exists only in the timeline, so only timelineCLIDs changes and the organize query is
        /// unaffected.
        /// </summary>
        public bool ShowMMS
        {
            get
            {
                return this._showMMS;
            }
            set
            {
                if (value != this._showMMS)
                {
                    this._showMMS = value;
                    if (_showMMS)
                    {
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTMMSClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTMMSClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }

        /// <summary>
        /// Like ShowMMS, this affects only timelineCLIDs.
        /// </summary>
        public bool ShowSMS
        {
            get
            {
                return this._showSMS;
            }
            set
            {
                if (value != this._showSMS)
                {
                    this._showSMS = value;
                    if (_showSMS)
                    {
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTSMSClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTSMSClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }

        /// <summary>
        /// Blog posts are a timeline-only type; the setter touches only timelineCLIDs.
        /// </summary>
        public bool ShowBlogPosts
        {
            get
            {
                return this._showBlogPosts;
            }
            set
            {
                if (value != this._showBlogPosts)
                {
                    this._showBlogPosts = value;
                    if (_showBlogPosts)
                    {
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTBlogPostClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTBlogPostClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }

        /// <summary>
        /// Audio is a timeline-only type, so toggling it leaves the organize view's filter and
        /// query unchanged.
        /// </summary>
        public bool ShowAudios
        {
            get
            {
                return this._showAudio;
            }
            set
            {
                if (value != this._showAudio)
                {
                    this._showAudio = value;
                    if (_showAudio)
                    {
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTAudioClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTAudioClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }

        /// <summary>
        /// Text notes are a timeline-only type, tied to the note content class.
        /// </summary>
        public bool ShowTextNotes
        {
            get
            {
                return this._showTextnote;
            }
            set
            {
                if (value != this._showTextnote)
                {
                    this._showTextnote = value;
                    if (_showTextnote)
                    {
                        AddPropertyToList(typeof(LBContentTypeUILib.LBCTNoteClass).GUID.ToString(), timelineCLIDs);
                    }
                    else
                    {
                        RemovePropertyFromList(typeof(LBContentTypeUILib.LBCTNoteClass).GUID.ToString(), timelineCLIDs);
                    }
                    if (!this.bDontUpdateFilters)
                    {
                        this.OnPropertyChanged("FilterChangedItemType");
                    }
                }
            }
        }
        #endregion

        public string GetItemType(ENPViewTypeFilter view)
        {
            return "";
        }

        /// <summary>
        /// Sends the request to the builder for that view; any view other than Timeline or Organize
        /// gets an empty string.
        /// </summary>
        public string GetQuery(ENPViewTypeFilter view)
        {
            switch (view)
            {
                case ENPViewTypeFilter.Timeline:
                    return GetTimelineQuery();
                case ENPViewTypeFilter.Organize:
                    return GetOrganizeViewQuery();
                default:
                    return "";
            }
        }

        public string GetDescription(ENPViewTypeFilter view)
        {
            return "";
        }

        #region IsSystemFilter


        /// <summary>
        /// Reports true regardless of the flag values.
        /// </summary>
        public bool IsSystemFilter
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Rebuilds the MIME list on every call and reports the item as filtered out when its MdE
        /// ItemType property is not in that list.
        /// </summary>
        public bool IsFiltered(Nokia.MPlatform.MItems.IMItem item, ENPViewTypeFilter view)
        {
            List<string> types = GetItemTypes(view);
            return !(types.Contains((string)item.Properties["ItemType", "http://sw.nokia.com/MdE"]));
        }

        /// <summary>
        /// Copies into a new enumeration, in input order, only the items whose ItemType matches an
        /// enabled type. Adding the album MIME type to the list means album items are always kept,
        /// whatever the flags say.
        /// </summary>
        public Nokia.MPlatform.MItems.IMEnum FilterItems(Nokia.MPlatform.MItems.IMEnum items, ENPViewTypeFilter view)
        {
            Nokia.MPlatform.MItems.IMEnum enmFiltered = new Nokia.MPlatform.MItems.MEnumClass();
            List<string> types = GetItemTypes(view);
            types.Add(@"application/vnd.nokia.mde.album");
            foreach (Nokia.MPlatform.MItems.MItem oItem in items)
            {
                if (types.Contains((string)oItem.Properties["ItemType", "http://sw.nokia.com/MdE"]))
                {
                    enmFiltered.Add(oItem);
                }
            }
            return enmFiltered;
        }

        private PropertyChangedEventHandler propertyChangedEventHandler;

        /// <summary>
        /// The synchronized accessors lock on the instance, so handlers added or removed from
        /// several threads are not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                propertyChangedEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                propertyChangedEventHandler -= value;
            }
        }
        protected void OnPropertyChanged(string prop)
        {
            // Raises only when there are subscribers and the main window is loaded; changes made
            // before then are dropped, not queued. Each raise also refreshes the main window's
            // selection status.
            if (propertyChangedEventHandler != null && NPUIGlobals.MainWindow.IsLoaded == true)
            {
                propertyChangedEventHandler(this, new PropertyChangedEventArgs(prop));
                NPUIGlobals.MainWindow.ShowSelectionStatus();
            }
        }
    }
}
