using System;
using System.Linq;
using System.Windows;
using Nokia.MPlatform.MItems;
using Nokia.Photos;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.NPResources;
using System.Collections.ObjectModel;
using Nokia.NokiaPhotos.Dialogs;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using  Nokia.PCFramework.UI.Windows;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// Controller for content and location tags. 
    /// </summary>
    public class NPTagController : DependencyObject
    {
        /// <summary>
        /// Holds content, location and automatic location tags together. The Tags, LocationTags and
        /// ContentTags getters sort it in place each time they are read.
        /// </summary>
        private List<NPTagData> m_Tags = new List<NPTagData>();

        public static readonly DependencyProperty TagsProperty = DependencyProperty.Register("Tags", typeof(ObservableCollection<NPTagData>), typeof(NPTagController));
        public NPTagController()
			{
            // These subscriptions are the only way m_Tags grows or shrinks. Creating, renaming or
            // deleting a tag through this class changes the data store, and the list catches up
            // when the data layer raises the matching event.
            NPUIGlobals.DataLayer.OnNewContentTags += new NPItemGroupsHandler(DataLayer_OnNewContentTags);
            NPUIGlobals.DataLayer.OnUpdatedContentTags += new NPItemGroupsHandler(DataLayer_OnUpdatedContentTags);
            NPUIGlobals.DataLayer.OnDeletedContentTags += new NPItemGroupsHandler(DataLayer_OnDeletedContentTags);
            NPUIGlobals.DataLayer.OnNewLocationTags += new NPItemGroupsHandler(DataLayer_OnNewLocationTags);
            NPUIGlobals.DataLayer.OnUpdatedLocationTags += new NPItemGroupsHandler(DataLayer_OnUpdatedLocationTags);
            NPUIGlobals.DataLayer.OnDeletedLocationTags += new NPItemGroupsHandler(DataLayer_OnDeletedLocationTags);
        }
        
        ~NPTagController()
        {
            // Removal works with a freshly built delegate because delegates compare equal when
            // they have the same target and method.
            NPUIGlobals.DataLayer.OnNewContentTags -= new NPItemGroupsHandler(DataLayer_OnNewContentTags);
            NPUIGlobals.DataLayer.OnUpdatedContentTags -= new NPItemGroupsHandler(DataLayer_OnUpdatedContentTags);
            NPUIGlobals.DataLayer.OnDeletedContentTags -= new NPItemGroupsHandler(DataLayer_OnDeletedContentTags);
            NPUIGlobals.DataLayer.OnNewLocationTags -= new NPItemGroupsHandler(DataLayer_OnNewLocationTags);
            NPUIGlobals.DataLayer.OnUpdatedLocationTags -= new NPItemGroupsHandler(DataLayer_OnUpdatedLocationTags);
            NPUIGlobals.DataLayer.OnDeletedLocationTags -= new NPItemGroupsHandler(DataLayer_OnDeletedLocationTags);
        }

        /// <summary>
        /// Shared signature for AddTags, UpdateTags and DeleteTags, so the event handlers can send
        /// any of them through Dispatcher.Invoke.
        /// </summary>
        private delegate void TagDelegate(NPItemGroupDict itemGroups, string strMimeType);

        private void AddTags(NPItemGroupDict itemGroups, string strMimeType)
        {
            try
            {
                foreach (NPItemGroup ig in itemGroups.Values)
                {
                    // Item groups with a null or empty name never become tags.
                    if (ig.Name != null && ig.Name.Length > 0)
                    {
                        bool bMatch = false;
                        // A group joins the first tag with the same trimmed, case-insensitive
                        // title and kind. One tag can therefore gather several item groups, for
                        // example "Berlin" and " berlin ".
                        foreach (NPTagData tag in m_Tags)
                        {
                            if (TagMatchesNPItemGroup(tag, ig, strMimeType))
                            {
                                tag.ItemGroups.Add(ig);
                                bMatch = true;
                                break;
                            }
                        }

                        if (!bMatch)
                        {
                            NPTagData tag = new NPTagData(ig, strMimeType);
                            m_Tags.Add(tag);
                        }
                    }
                }

                // Weights and the view are refreshed once per batch, not once per group.
                UpdateTagWeights();

                NPUIGlobals.CurrentView.TagsChanged();

            }
            catch (Exception e)
            {
                // log only, do not show any message box, because this can be triggered automatically as soons as the user 
                // has deleted the last image file from an album - still trying to refresh the tags
                // No need to inform the user again about an unimportant harmless action, that apparently produces problems
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        private void UpdateTags(NPItemGroupDict itemGroups, string strMimeType)
        {
            try
            {
                bool bUpdated = false;
                foreach (NPItemGroup ig in itemGroups.Values)
                {
                    foreach (NPTagData tag in m_Tags)
                    {
                        // Only groups that already belong to a tag matter here. m_Tags itself is
                        // left unchanged; link counts may have moved, so the weights are
                        // recomputed.
                        if (tag.ItemGroups.Contains(ig.UniqueId))
                        {
                            bUpdated = true;
                            break;
                        }
                    }
                }

                if (bUpdated)
                {
                    UpdateTagWeights();
                    NPUIGlobals.CurrentView.TagsChanged();
                }
            }
            catch (Exception e)
            {
                // log only, do not show any message box, because this can be triggered automatically as soons as the user 
                // has deleted the last image file from an album - still trying to refresh the tags
                // No need to inform the user again about an unimportant harmless action, that apparently produces problems
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        private void DeleteTags(NPItemGroupDict itemGroups, string strMimeType)
        {
            try
            {
                bool bUpdated = false;
                foreach (NPItemGroup ig in itemGroups.Values)
                {
                    foreach (NPTagData tag in m_Tags)
                    {
                        if (tag.ItemGroups.Contains(ig.UniqueId))
                        {
                            // Removing from m_Tags inside its own foreach works only because break
                            // follows at once. Going on with the enumeration after Remove would
                            // throw InvalidOperationException.
                            m_Tags.Remove(tag); // it is wrong to do "itemGroups.Remove( ig )" because: it would clear all other items that I want to keep when deleting the location tag "Augsburg" e.g.
                            bUpdated = true;
                            break;
                        }
                    }
                }

                if (bUpdated)
                {
                    UpdateTagWeights();
                    NPUIGlobals.CurrentView.TagsChanged();
                }
            }
            catch (Exception e)
            {
                // log only, do not show any message box, because this can be triggered automatically as soons as the user 
                // has deleted the last image file from an album - still trying to refresh the tags
                // No need to inform the user again about an unimportant harmless action, that apparently produces problems
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }


        #region Event Handler
        /// <summary>
        /// Eventhandler get's called if new tags are added to the database.
        /// </summary>
        private void DataLayer_OnNewLocationTags(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            // Invoke runs the handler on the thread that owns this DependencyObject and blocks the
            // raising thread until it has finished. m_Tags, the Tags property and the view are
            // therefore only touched from that thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, new TagDelegate(AddTags), args.m_ItemGroups, NPStringConstants.LocationTagMimeType);
        }

        /// <summary>
        /// Eventhandler get's called if tags are updated in the database.
        /// </summary>
        private void DataLayer_OnUpdatedLocationTags(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new TagDelegate(UpdateTags), args.m_ItemGroups, NPStringConstants.LocationTagMimeType);
        }

        /// <summary>
        /// Eventhandler that get's called if tags are deleted from the database.
        /// </summary>
        private void DataLayer_OnDeletedLocationTags(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new TagDelegate(DeleteTags), args.m_ItemGroups, NPStringConstants.LocationTagMimeType);
        }

        /// <summary>
        /// Eventhandler get's called if new tags are added to the database.
        /// </summary>
        private void DataLayer_OnNewContentTags(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new TagDelegate(AddTags), args.m_ItemGroups, NPStringConstants.ContentTagMimeType);
        }

        /// <summary>
        /// Eventhandler get's called if tags are updated in the database.
        /// </summary>
        private void DataLayer_OnUpdatedContentTags(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new TagDelegate(UpdateTags), args.m_ItemGroups, NPStringConstants.ContentTagMimeType);
        }

        /// <summary>
        /// Eventhandler that get's called if tags are deleted from the database.
        /// </summary>
        private void DataLayer_OnDeletedContentTags(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new TagDelegate(DeleteTags), args.m_ItemGroups, NPStringConstants.ContentTagMimeType);
        }
        #endregion

        /// <summary>
        /// This Method tries to find a tag by the given tags name.
        /// </summary>
        /// <param name="strTagName">Name of the tag to find.</param>
        /// <returns>The tag or null if the tag can't be found.</returns>
        private NPTagData FindTag(string strTagName, ENPTagType eType)
        {
            foreach (NPTagData tag in m_Tags)
            {

                // check that we look for the right tag type too
                if (tag.TagType == eType)
                {
                    // Case-insensitive, so "Paris" finds an existing "paris" of the same type.
                    if (string.Compare(tag.Title, strTagName, true) == 0)
                    {
                        return tag;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This method creates a tag without FS tags in it. The causer of this
        /// call has to add the FS tags in his own.
        /// </summary>
        /// <param name="strTagName">Name of the Tag.</param>
        /// <param name="type">The type.</param>
        public NPTagData CreateNewEmptyTag(string strTagName, ENPTagType type, List<string> selectedGuids)
        {
            if (strTagName == null || strTagName.Length <= 0)
            {
                return null;
            }

            // Names are cut to 255 characters before the lookup, so the search uses the same form
            // that is stored.
            if (strTagName.Length > 255)
            {
                strTagName = strTagName.Substring(0, 255);
            }

            NPTagData tag = FindTag(strTagName, type);

            if (tag == null)
            {
                IMItem iTag = null;
                // Only these three types produce a data store item.
                switch (type)
                {
                    case ENPTagType.AutomaticLocationTag:
                        iTag = MDataStoreUtils.CreateAutoLocationTag(strTagName);
                        break;
                    case ENPTagType.ContentTag:
                        iTag = MDataStoreUtils.CreateTag(strTagName);
                        break;
                    case ENPTagType.LocationTag:
                        iTag = MDataStoreUtils.CreateLocationTag(strTagName);
                        break;
                }


                // The new NPTagData is returned but not put into m_Tags. The list gains the tag
                // only when the data layer reports it and AddTags runs.
                MDataStoreUtils.DataStore.Add(iTag, 0);
                tag = new NPTagData(iTag.GUID, type) { Title = strTagName };
            }
            else if (tag.UIElement != null)
            {
                tag.UIElement.BringIntoView();
                var scale = new ScaleTransform(1.0,1.0);
                tag.UIElement.RenderTransform = scale;
                tag.UIElement.RenderTransformOrigin = new Point(0.5, 0.5);

                // animate our transform
                var animation = new DoubleAnimation(2.0, TimeSpan.FromMilliseconds(500))
                {
                    AutoReverse = true
                };
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
            }

            // Items are attached whether the tag was just created or already existed.
            if (selectedGuids != null && selectedGuids.Count > 0)
            {
                tag.AddItemsFromGUIDs(selectedGuids);
            }

            return tag;
        }

        public void OnRemoveTag(List<NPTagData> tags)
        {
            foreach (NPTagData tag in tags)
            {
                RemoveTag(tag);
            }
        }

        public void RemoveTag(NPTagData tag)
        {
            if (tag == null)
            {
                return;
            }

            string message;
            message = string.Format(NPResourceUtilities.GetUIString("IDS_DELETION_CONF_ONE"), tag.Title, tag.InfoString);
            NMessageBoxResult res = NMessageBox.Show(NPUIGlobals.MainWindow,
                                                    message,
                                                    NPResourceUtilities.GetUIString("IDS_DELETION_CONF_TITLE"),
                                                    NMessageBoxButtons.OKCancel,
                                                    NMessageBoxIcon.Warning);
            // Nothing is deleted unless the user confirms. m_Tags is updated later through the
            // deleted-tags event.
            if (res == NMessageBoxResult.OK)
            {
                // The links to the tag's item groups are deleted before the groups themselves.
                MEnum allLinks = MDataStoreUtils.GetLinksToEnum(tag.ItemGroups.UniqueIds);
                MDataStoreUtils.DataStore.Delete(allLinks);
                MDataStoreUtils.DataStore.Delete(tag.ItemGroups.Items);
            }
        }

        public void OnRenameTag(NPTagData tag)
        {
            if (tag != null)
            {
                NPRenameTagDialog dlg = new NPRenameTagDialog();
                dlg.TagName.Text = tag.Title;
                if (dlg.ShowDialog() == true)
                {
                    // This check is an exact, case-sensitive title match. A tag of type
                    // AutomaticLocationTag passes false here, so it is checked against content tag
                    // names.
                    if (TagExists(dlg.TagName.Text, tag.TagType == ENPTagType.LocationTag))
                    {
                        string message = String.Format(NPResourceUtilities.GetUIString("IDS_TAG_EXISTS_ALREADY"), dlg.TagName.Text);
                        NPMessageBox.Show(NPUIGlobals.MainWindow, message, NPResourceUtilities.GetUIString("IDS_FAILED_TO_RENAME_TAG"));
                        return;
                    }
                    
                    // The entered text may hold several names. The first one renames this tag, and
                    // each further name becomes a new tag of the same type, linked to the same
                    // items.
                    List<string> tagNames = StringUtilities.StringToList(dlg.TagName.Text);

                    tag.Title = tagNames[0];

                    // Writes the changed title of the tag's item groups back to the data store.
                    NPUIGlobals.ContentController.UpdateItems(tag.ItemGroups.Items, MDataStoreUtils.DataStore);

                    tagNames.RemoveAt(0);

                    if (tagNames.Count > 0)
                    {
                        // The GUIDs of the items linked to the renamed tag are collected once and
                        // reused for every extra name.
                        List<string> guids = MDataStoreUtils.GetLinksTo(tag.ItemGroups.UniqueIds);

                        foreach (string strTagName in tagNames)
                        {
                            CreateNewEmptyTag(strTagName, tag.TagType, guids);
                        }
                    }
                }
            }
        }

        public void UpdateTagWeights()
        {
            // get the maxcount
            int count = 0;
            // The largest link count becomes the scale for all weights.
            foreach (NPTagData tag in m_Tags)
            {
                if (tag.LinkCount > count)
                {
                    count = tag.LinkCount;
                }
            }

            // calculate the weight
            foreach (NPTagData tag in m_Tags)
            {
                // With link counts 8, 4 and 2 the maximum is 8, which gives weights 1.0, 0.5 and
                // 0.25. The most used tag always gets 1.0.
                tag.Weight = count > 0 ? (double)tag.LinkCount / (double)count : 0.0;
            }

            // "attach" to the bindable property.
            // Reason of this: the weight values are only calculated after datalayer tells us that the tags changed. AFter the value is set
            // the TagList is notified to update itself.
            Tags = TagsInternal;
        }

        /// <summary>
        /// check if there is already a tag by that name.
        /// </summary>
        bool TagExists(string strName, bool locationTag)
        {
            foreach (NPTagData tag in m_Tags)
            {
                if (tag.Title == strName)
                {
                    switch (tag.TagType)
                    {
                        case ENPTagType.LocationTag:
                        case ENPTagType.AutomaticLocationTag:
                            if (locationTag)
                            {
                                return true;
                            }
                            break;
                        case ENPTagType.ContentTag:
                            if (!locationTag)
                            {
                                return true;
                            }
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if tag has same title as ig and "is of same kind" as contained in strMimeType:
        /// If strMimeType is NPStringConstants.LocationTagMimeType it returns only true if tag.TagType == ENPTagType.LocationTag or tag.TagType == ENPTagType.AutomaticLocationTag
        /// If strMimeType is NPStringConstants.ContentTagMimeType it returns only true if tag.TagType == ENPTagType.ContentTag
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="ig"></param>
        /// <param name="strMimeType"></param>
        /// <returns></returns>
        private bool TagMatchesNPItemGroup(NPTagData tag, NPItemGroup ig, string strMimeType)
        {
            // Titles compare trimmed and lower-cased, which is looser than FindTag and TagExists.
            if (tag.Title.ToLower().Trim() == ig.Name.ToLower().Trim())
            {
                switch (strMimeType)
                {
                    case NPStringConstants.LocationTagMimeType:
                        switch (tag.TagType)
                        {
                            case ENPTagType.LocationTag:
                            case ENPTagType.AutomaticLocationTag:
                                return true;
                        }
                        break;
                    case NPStringConstants.ContentTagMimeType:
                        switch (tag.TagType)
                        {
                            case ENPTagType.ContentTag:
                                return true;
                        }
                        break;
                }
            }
            return false;
        }

        private ObservableCollection<NPTagData> TagsInternal
        {
            get
            {
                // Side effect: m_Tags is sorted in place. The caller gets a snapshot, so later
                // changes to m_Tags do not show in it.
                m_Tags.Sort(NPTagData.SortCompare);
                ObservableCollection<NPTagData> tags = new ObservableCollection<NPTagData>();
                foreach (NPTagData tag in m_Tags)
                {
                    tags.Add(tag);
                }
                return tags;

            }

        }

        public ObservableCollection<NPTagData> Tags
        {
            get { return (ObservableCollection<NPTagData>)GetValue(TagsProperty); }
            set { SetValue(TagsProperty, value); }
        }

        /// <summary>
        /// Includes both manual and automatic location tags.
        /// </summary>
        public ObservableCollection<NPTagData> LocationTags
        {
            get
            {
                m_Tags.Sort(NPTagData.SortCompare);
                ObservableCollection<NPTagData> tags = new ObservableCollection<NPTagData>();
                foreach (NPTagData tag in m_Tags)
                {
                    if (tag.TagType == ENPTagType.LocationTag || tag.TagType == ENPTagType.AutomaticLocationTag)
                    {
                        tags.Add(tag);
                    }
                }
                return tags;
            }
        }

        public ObservableCollection<NPTagData> ContentTags
        {
            get
            {
                m_Tags.Sort(NPTagData.SortCompare);
                ObservableCollection<NPTagData> tags = new ObservableCollection<NPTagData>();
                foreach (NPTagData tag in m_Tags)
                {
                    if (tag.TagType == ENPTagType.ContentTag)
                    {
                        tags.Add(tag);
                    }
                }
                return tags;

            }
        }

        private List<NPTagData> GetTagsLinkedToObject(string strItemGuid, bool bContentTags)
        {
            // Double quotes are stripped so the GUID cannot end the quoted literal in the query. A
            // null GUID becomes an empty string.
            var query = String.Format("myitem.GUID IN (\"{0}\")", (strItemGuid ?? string.Empty).Replace("\"", string.Empty));

            string strFilter = MDataStoreUtils.MakeLinksFromQuery("Item", "myitem", query);
            var items = NPUIGlobals.ContentController.GetItems("Tag", strFilter, "", ENPViewTypeFilter.None, NPUIGlobals.CurrentView.GetDS());
            List<string> itemGuids = new List<string>();
            foreach (MItem taggedItem in items)
            {
                itemGuids.Add(taggedItem.GUID);
            }

            List<NPTagData> linkedTags = new List<NPTagData>();
            // No linked items means no tags, so m_Tags is not scanned.
            if (itemGuids.Count == 0)
            {
                return linkedTags;
            }

            foreach (NPTagData npTag in m_Tags)
            {
                var hasLink = false;

                // A tag counts as linked if any one of its item groups is among the item's tags.
                foreach (string linkedItemGuid in npTag.ItemGroups.UniqueIds)
                {
                    if (itemGuids.Contains(linkedItemGuid))
                    {
                        hasLink = true;
                        break;
                    }
                }

                if (hasLink)
                {
                    switch (npTag.TagType)
                    {
                        // Tags of unknown type are never returned.
                        case ENPTagType.Unknown:
                            break;
                        case ENPTagType.LocationTag:
                        case ENPTagType.AutomaticLocationTag:
                            if (!bContentTags) 
                                linkedTags.Add(npTag);
                            break;
                        case ENPTagType.ContentTag:
                            if (bContentTags) 
                                linkedTags.Add(npTag);
                            break;
                    }
                }
            }

            return linkedTags;
        }

        public List<NPTagData> GetContentTagsLinkedToObject(string GUID)
        {
            return GetTagsLinkedToObject(GUID, true);
        }

        public List<NPTagData> GetLocationTagsLinkedToObject(string GUID)
        {
            return GetTagsLinkedToObject(GUID, false);
        }

        public bool AttachLocationTagToItems(string strLocTag, List<string> GUIDs)
        {
            if (strLocTag == null || strLocTag.Length <= 0)
            {
                return false;
            }

            // This is an exact, case-sensitive title match. A name differing only in case falls
            // through to CreateNewEmptyTag, which matches case-insensitively and attaches the
            // items to the existing tag.
            foreach (NPTagData tag in LocationTags)
            {
                if (tag.Title == strLocTag)
                {
                    tag.AddItemsFromGUIDs(GUIDs);
                    return true;
                }
            }

            NPTagData newTag = CreateNewEmptyTag(strLocTag, ENPTagType.LocationTag, GUIDs);
            // This returns false only when CreateNewEmptyTag rejects the name.
            if (newTag == null)
                return false;
            return true;

        }

        public bool DetachLocationTagToItems(string strLocTag, List<string> GUIDs)
        {
            // Returns false when no location tag has exactly this title. The items are then left
            // unchanged.
            foreach (NPTagData tag in LocationTags)
            {
                if (tag.Title == strLocTag)
                {
                    tag.RemoveItemsFromGUIDs(GUIDs);
                    return true;
                }
            }
            return false;
        }

        public bool AttachContentTagToItems(string strContTag, List<string> GUIDs)
        {
            if (strContTag == null || strContTag.Length <= 0)
            {
                return false;
            }


            // The same matching rules apply as for location tags in AttachLocationTagToItems.
            foreach (NPTagData tag in ContentTags)
            {
                if (tag.Title == strContTag)
                {
                    tag.AddItemsFromGUIDs(GUIDs);
                    return true;
                }
            }

            NPTagData newTag = CreateNewEmptyTag(strContTag, ENPTagType.ContentTag, GUIDs);
            if (newTag == null)
                return false;
            return true;
        }

        public bool DetachContentTagToItems(string strContTag, List<string> GUIDs)
        {
            // Returns false when no content tag has exactly this title.
            foreach (NPTagData tag in ContentTags)
            {
                if (tag.Title == strContTag)
                {
                    tag.RemoveItemsFromGUIDs(GUIDs);
                    return true;
                }
            }
            return false;
        }
    }
}
