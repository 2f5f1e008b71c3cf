/*
 * Keeps the list of PC album source items shown under the "Albums" parent and updates it from the
 * data layer's new, updated and deleted album events. Print-later albums, other than the
 * latest-items folder, are merged into one NPPCAlbumMultiSourceItem held in m_PrintLaterAlbum.
 * Every other standard album gets its own NPPCAlbumSourceItem. Additions, removals and sorting
 * take the lock on m_ListSubItems, and the list is ordered by SortCompare. The handlers post
 * status and name refreshes to the dispatcher and log exceptions instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Nokia.Photos;
using MDataStore = Nokia.MPlatform.MDataStore;
using System.Windows.Threading;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Data
{
    public class NPPCAlbumItemSource : NPSourceItem
    {
        /// <summary>
        /// Shared entry for all print-later albums; null until the first one arrives, and reset to
        /// null when RemoveAlbum reports that none remain.
        /// </summary>
        private NPPCAlbumMultiSourceItem m_PrintLaterAlbum;
        /// <summary>
        /// Backing list of album entries; used as its own lock object for add, remove and sort.
        /// </summary>
        private List<NPSourceItem> m_ListSubItems = new List<NPSourceItem>();

        public NPPCAlbumItemSource()
        {
            _name = _location = NPResourceUtilities.GetUIString("IDS_ALBUMS");
            m_bUsesDataLayer = true;
            m_bDisplaysObjects = false;
            m_eType = ENPSourceItemType.PCParentAlbum;

            NPUIGlobals.DataLayer.OnNewAlbums += new NPItemGroupsHandler(DataLayer_OnNewAlbums);
            NPUIGlobals.DataLayer.OnUpdatedAlbums += new NPItemGroupsHandler(DataLayer_OnUpdatedAlbums);
            NPUIGlobals.DataLayer.OnDeletedAlbums += new NPItemGroupsHandler(DataLayer_OnDeletedAlbums);
        }

        ~NPPCAlbumItemSource()
        {
            NPUIGlobals.DataLayer.OnNewAlbums -= new NPItemGroupsHandler(DataLayer_OnNewAlbums);
            NPUIGlobals.DataLayer.OnUpdatedAlbums -= new NPItemGroupsHandler(DataLayer_OnUpdatedAlbums);
            NPUIGlobals.DataLayer.OnDeletedAlbums -= new NPItemGroupsHandler(DataLayer_OnDeletedAlbums);
        }

        /// <summary>
        /// Use only when adding albums to PC datalayer
        /// </summary>
        public List<NPSourceItem> Albums
        {
            // Returns the live list rather than a sorted copy, unlike SubItems.
            get { return m_ListSubItems; }
        }

        public override ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                ObservableCollection<NPSourceItem> os = new ObservableCollection<NPSourceItem>();
                // Each read re-sorts the list under the lock and returns a new collection, so
                // changing the result does not touch the backing list.
                lock (m_ListSubItems)
                {
                    m_ListSubItems.Sort(SortCompare);
                    foreach (NPSourceItem item in m_ListSubItems)
                    {
                        os.Add(item);
                    }
                }
                
                return os;
            }
        }

        /// <summary>
        /// Type used to cast the anonymous methods below, since Dispatcher.BeginInvoke takes a
        /// Delegate.
        /// </summary>
        public delegate void NoParamDelegate();

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The same three unsubscriptions also run in the finalizer.
                NPUIGlobals.DataLayer.OnNewAlbums -= new NPItemGroupsHandler(DataLayer_OnNewAlbums);
                NPUIGlobals.DataLayer.OnUpdatedAlbums -= new NPItemGroupsHandler(DataLayer_OnUpdatedAlbums);
                NPUIGlobals.DataLayer.OnDeletedAlbums -= new NPItemGroupsHandler(DataLayer_OnDeletedAlbums);
            }
            base.Dispose(disposing);
        }

        private bool IsPrintLaterAlbum(NPItemGroup ig)
        {

            // Differs from IsStandardAlbum only in its default case: true only for the
            // PrintLaterAlbum subtype that is not the latest images and videos folder, so every
            // print-later album is also a standard album.
            switch (ig.SubType)
            {
                case (int)MDataStore.EMAlbumType.None:
                case (int)MDataStore.EMAlbumType.SmartAlbum:
                    return false;
                case (int)MDataStore.EMAlbumType.PrintLaterAlbum:
                    if (NPPCItemSource.IsFolderLatestImagesAndVideos(ig) == true)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }

        private bool IsStandardAlbum(NPItemGroup ig)
        {
            // None and SmartAlbum are excluded, as is the latest images and videos folder; every
            // other subtype, including any unlisted one, counts as standard.
            switch (ig.SubType)
            {
                case (int)MDataStore.EMAlbumType.None:
                case (int)MDataStore.EMAlbumType.SmartAlbum:
                    return false;
                case (int)MDataStore.EMAlbumType.PrintLaterAlbum:
                    if (NPPCItemSource.IsFolderLatestImagesAndVideos(ig) == true)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    return true;
            }
        }

        void DataLayer_OnUpdatedAlbums(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            try
            {
                foreach (NPItemGroup ig in args.m_ItemGroups.Values)
                {
                    // avoid adding the v.big number of temp albums for split
                    System.Diagnostics.Debug.WriteLine("NPPCAlbumItemSource.DataLayer_OnNewAlbums(): UpdatedAlbum: " + ig.Name + " Unique ID: " + ig.UniqueId);

                    // Finds the entry showing this album: the multi item if its AlbumGuids holds
                    // the id, or else an item whose ItemGroup id matches. The first match gets a
                    // name and count refresh posted at DataBind priority.
                    if (IsStandardAlbum(ig) == true)
                    {
                        foreach (NPSourceItem si in m_ListSubItems)
                        {
                            if (si is NPPCAlbumMultiSourceItem)
                            {
                                NPPCAlbumMultiSourceItem multi = si as NPPCAlbumMultiSourceItem;
                                if (multi.AlbumGuids.Contains(ig.UniqueId) == true)
                                {
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new NPSourceItemDispatcher(ChangedNameWithCount), m_PrintLaterAlbum);
                                    break;
                                }
                            }
                            else if (si.ItemGroup.UniqueId == ig.UniqueId)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new NPSourceItemDispatcher(ChangedNameWithCount), si);
                                break;
                            }
                        }
                    }
                }

                // Posted at Normal priority, after the DataBind refreshes above; a failure is only
                // logged.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NoParamDelegate)delegate()
                {
                    try
                    {
                         NPUIGlobals.MainWindow.ShowSelectionStatus();
                    }
                    catch (Exception e)
                    {
                        Nokia.NokiaPhotos.ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                    } 
                });
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        static public int SortCompare(NPSourceItem lhs, NPSourceItem rhs)
        {
            // Case-insensitive by lowercasing, e.g. "Album" and "beach" compare as "album" <
            // "beach"; throws if an entry has no ItemGroup.
            return lhs.ItemGroup.Name.ToLower().CompareTo(rhs.ItemGroup.Name.ToLower());
        }

        void DataLayer_OnNewAlbums(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            try
            {
                bool adding = false;
                foreach (NPItemGroup ig in args.m_ItemGroups.Values)
                {
                    // avoid adding the v.big number of temp albums for split
                    if (IsStandardAlbum(ig) == true)
                    {
                        // bAdd marks a new list entry; a print-later album that joins an existing
                        // multi item adds no entry.
                        bool bAdd = false;
                        NPPCAlbumSourceItem si = null;
                        if (IsPrintLaterAlbum(ig) == true)
                        {
                            // The multi item is created, and named after, the first print-later
                            // album; later ones only go into it through AddAlbum.
                            if (m_PrintLaterAlbum == null)
                            {
                                m_PrintLaterAlbum = new NPPCAlbumMultiSourceItem(ig.Name, this);
                                bAdd = true;
                            }
                            m_PrintLaterAlbum.AddAlbum(ig);
                            si = m_PrintLaterAlbum;
                        }
                        else
                        {
                            si = new NPPCAlbumSourceItem(ig.Name, this);
                            bAdd = true;
                        }

                        if (bAdd == true)
                        {
                            // ItemGroup is set only when the entry is new, so the multi item keeps
                            // the group of the first print-later album.
                            si.ItemGroup = ig;
                            lock (m_ListSubItems)
                            {
                                m_ListSubItems.Add(si);
                                // Sorted on each insert so the list stays in SortCompare order for
                                // readers.
                                m_ListSubItems.Sort(SortCompare); 
                            }
                        }

                        // Restores the saved source selection when its album appears. In timeline
                        // view the entry is only remembered as PrevSelectedItem. Otherwise
                        // SelectSourceItem runs synchronously through Invoke, with bSel false when
                        // the current filter already is this album.
                        if (ig.UniqueId == NPUIGlobals.WindowSettings.CurrentSourceDir)
                        {
                            bool bSel = NPUIGlobals.CurrentViewType != ENPViewType.TimelineView && NPDataLayerController.CurrentFilterString != ig.UniqueId;
                            if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                            {
                                NPUIGlobals.PageTimeline.PrevSelectedItem = si; // don't select when in timeline mode, select when switch from timeline to browse
                            }
                            else
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new DelegateSourceItemBool(NPSourceItem.SelectSourceItem), si, bSel);
                            }
                        }
                        // Set for any standard album, including one merged into the multi item, so
                        // SubItems is raised once per event rather than per album.
                        adding = true;
                        
                    }
                }
                
                if (adding == true)
                {
                    OnPropertyChanged("SubItems");
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NoParamDelegate)delegate()
                {
                    try
                    {
                        NPUIGlobals.MainWindow.ShowSelectionStatus();
                    }
                    catch (Exception e)
                    {
                        Nokia.NokiaPhotos.ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
                    }
                });

            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        void DataLayer_OnDeletedAlbums(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            try
            {
                foreach (NPItemGroup ig in args.m_ItemGroups.Values)
                {
                    System.Diagnostics.Debug.WriteLine("NPPCAlbumItemSource.DataLayer_OnNewAlbums(): DeletedAlbum: " + ig.Name + " Unique ID: " + ig.UniqueId);

                    NPSourceItem albumToRemove = null;
                    foreach (NPSourceItem si in m_ListSubItems)
                    {
                        // Matches only the ItemGroup id; an album merged into the print later
                        // entry is handled below.
                        if (ig.UniqueId == si.ItemGroup.UniqueId)
                        {
                            albumToRemove = si;
                            break;
                        }
                    }

                    // The print later entry leaves the list only with its last album; until then
                    // it drops the deleted one, and a remaining one replaces it as its ItemGroup.
                    if (m_PrintLaterAlbum != null && m_PrintLaterAlbum.AlbumGuids.Contains(ig.UniqueId) == true)
                    {
                        // RemoveAlbum returns a group still held by the multi item, or null when
                        // the deleted one was the last.
                        NPItemGroup remaining = m_PrintLaterAlbum.RemoveAlbum(ig);
                        if (remaining == null)
                        {
                            m_PrintLaterAlbum = null;
                        }
                        else
                        {
                            // If the multi item was found above as the entry to remove, it stays
                            // in the list under the remaining group; clearing albumToRemove skips
                            // the removal below.
                            if (albumToRemove == m_PrintLaterAlbum)
                            {
                                m_PrintLaterAlbum.ItemGroup = remaining;
                                albumToRemove = null;
                            }
                            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new NPSourceItemDispatcher(ChangedNameWithCount), m_PrintLaterAlbum);
                        }
                    }

                    // Removed under the same lock the SubItems getter takes; SubItems is raised
                    // once for each album removed.
                    if (albumToRemove != null)
                    {
                        lock (m_ListSubItems)
                        {
                            m_ListSubItems.Remove(albumToRemove);
                        }
                        OnPropertyChanged("SubItems");
                    }
                }
            }
            catch (Exception ex)
            {
                Nokia.NokiaPhotos.ClassLibrary.NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        /// <summary>
        /// Find new name of album for "Add to album" that is not in use
        /// </summary>
        /// <param name="desiredName">Suggested name</param>
        /// <returns>New unique name of album</returns>
        public string GetNextFreeAlbumName(string desiredName)
        {
            // Candidates are compared lowercased and trimmed against existing album names and the
            // names of the latest-items and favourites sources.
            if (SubItems == null) return desiredName;
            string nextName = null;
            int iCount = 0;
            List<string> nonFreeNames = new List<string>();

            // Check against current names
            foreach (NPSourceItem si in m_ListSubItems)
            {
                nonFreeNames.Add(si.Name.ToLower().Trim());
            }
            // No albums with these names are allowed
            nonFreeNames.Add(NPUIGlobals.Sources.PCSource.LatestItemsSourceItem.Name.ToLower().Trim());
            nonFreeNames.Add(NPUIGlobals.Sources.PCSource.FavouriteSourceItem.Name.ToLower().Trim());

            // Tries the plain name first and then appends a counter. With "trip" and "Trip 1"
            // taken, a desired "Trip" yields "Trip" (taken), then "Trip 1" (taken), then returns
            // "Trip 2".
            while (nextName == null)
            {
                nextName = desiredName;
                if (iCount > 0)
                {
                    nextName += " " + iCount;
                }

                if (nonFreeNames.Contains(nextName.ToLower().Trim()) == true)
                {
                    nextName = null;
                }
                iCount++;
            }
            return nextName;
        }
    }
}
