/*
 * Serves as the Folders node of the PC source. It holds the watched PC folders in a lazily built
 * flat dictionary and shows them either as a sorted flat list or as a cached folder tree,
 * depending on the global view mode. The flat dictionary is filled from the folder watch
 * controller on first access, kept current by the data layer's new and updated folder events, and
 * dropped by InvalidateSourceItems. The tree is rebuilt from it on demand after RefreshTree clears
 * the cache. Adding, removing and renaming folders update the dictionary, the data layer and the
 * active view in turn, and item counts are summed into the PC source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Controllers;
using System.IO;
using Nokia.MPlatform.MItems;
using Nokia.Photos;
using Nokia.NokiaPhotos.ClassLibrary;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Data
{
    public class NPPCFolderItemSource : NPSourceItem
    {
        /// <summary>
        /// Lazily created; null means it is rebuilt from the watch folders on the next access.
        /// </summary>
        private NPSourceItemDict m_flatFolderSources = null;
        public NPSourceItemDict FlatFolderSources
        {
            get
            {
                if (m_flatFolderSources == null)
                {
                    m_flatFolderSources = new NPSourceItemDict();
                    NPWatchFolders folders = NPUIGlobals.FolderWatchController.Folders;
                    if (folders != null)
                    {
                        string folder;
                        foreach (NPWatchFolder watch in folders)
                        {
                            folder = watch.Path;
                            // Paths are given a trailing backslash and an upper-case first
                            // character before the duplicate check, e.g. c:\photos becomes
                            // C:\photos\, so spelling variants of one folder add a single entry.
                            if (!folder.EndsWith(@"\"))
                            {
                                folder = folder + @"\";
                            }
                            folder = folder.Substring(0, 1).ToUpper() + folder.Substring(1, folder.Length - 1);

                            if (!m_flatFolderSources.ContainsKey(folder))
                            {
                                m_flatFolderSources.Add(new NPPCFolderSourceItem(folder, this, 0));
                            }
                        }
                    }
                }
                return m_flatFolderSources;
            }
        }

        public NPPCFolderItemSource(NPSourceItem parent)
        {
            _name = _location = NPResourceUtilities.GetUIString("IDS_FOLDERS");
            _parent = parent;
            m_bUsesDataLayer = true;
            m_bDisplaysObjects = false;
            m_eType = ENPSourceItemType.PCParentFolder;

            // Handlers on the global data layer; Dispose removes them, and the finalizer repeats
            // the removal.
            NPUIGlobals.DataLayer.OnNewFolders += DataLayer_OnNewFolders;
            NPUIGlobals.DataLayer.OnUpdatedFolders += DataLayer_OnUpdatedFolders;
        }

        ~NPPCFolderItemSource()
        {
            NPUIGlobals.DataLayer.OnNewFolders -= DataLayer_OnNewFolders;
            NPUIGlobals.DataLayer.OnUpdatedFolders -= DataLayer_OnUpdatedFolders;
        }

        public void WatchChanged()
        {
            // Passes the watch change on to each folder in whichever list SubItems returns for the
            // current view mode.
            foreach (NPSourceItem si in SubItems)
            {
                (si as NPPCFolderSourceItem).WatchChanged();
            }
        }

        public static void ExpandTreeToSelected(NPSourceItem si)
        {
            // Walks up the ParentSource chain and expands every ancestor, then selects the item
            // itself with false; the item's own IsExpanded is left as it is.
            for (NPSourceItem s = si.ParentSource; s != null; s = s.ParentSource)
            {
                s.IsExpanded = true;
            }
            si.SelectSourceItem(false);
        }

        private void InsertTreeFolder(NPSourceItem parent, ObservableCollection<NPSourceItem> sourceItems, string strFullPath)
        {
            if (sourceItems == null)
            {
                sourceItems = new ObservableCollection<NPSourceItem>();
            }

            NPSourceItem newsi = null;

            // A watched folder reuses its flat-list item, so the tree and flat views share the
            // same object; intermediate path levels that are not watched get a new item.
            if (FlatFolderSources.ContainsKey(strFullPath))
            {
                newsi = FlatFolderSources[strFullPath];
            }
            else
            {
                //create a new source item
                newsi = new NPPCFolderSourceItem(strFullPath, parent);
            }

            sourceItems.Add(newsi);
            // ParentSource is set on every insert, so a reused flat item is re-parented to its
            // place in the tree.
            newsi.ParentSource = parent;

            //if selected in Organizer, make the nodes to the root to expanded
            if (NPUIGlobals.Sources.SelectedItem == newsi)
            {
                NPPCFolderItemSource.ExpandTreeToSelected(newsi);
            }
        }

        /// <summary>
        /// Places strFullPath under the first item at this level whose Location is a
        /// case-insensitive prefix of it, going down while that item has children; with no match
        /// the path is added at this level. ReadTreeFolders feeds paths in sorted order, so parents
        /// are inserted before their children: C:\ first, then C:\Photos\ under it, then
        /// C:\Photos\Trip\ under that.
        /// </summary>
        private void RecursiveInsert(NPSourceItem parent, ObservableCollection<NPSourceItem> sourceItems, string strFullPath)
        {
            if (sourceItems != null)
            {
                string location;
                foreach (NPSourceItem si in sourceItems)
                {
                    location = si.Location;
                    // Locations built by InsertTree and FlatFolderSources end in a backslash, so
                    // the prefix test stops at folder boundaries and C:\Photos2\ does not match
                    // C:\Photos\.
                    if (strFullPath.ToLower().StartsWith(location.ToLower()))
                    {
                        //this is the one
                        ObservableCollection<NPSourceItem> unsortedSubItems = (si as NPPCFolderSourceItem).UnsortedSubItems;
                        // A matching item with no children gets the path as its first child;
                        // otherwise the search continues one level down among its children.
                        if (unsortedSubItems == null || unsortedSubItems.Count == 0)
                        {
                            InsertTreeFolder(si, unsortedSubItems, strFullPath);
                        }
                        else
                        {
                            //more than 1 level below
                            RecursiveInsert(si, unsortedSubItems, strFullPath);
                        }
                        //return in any case
                        return;
                    }
                }
            }

            //this is at the same level as the parameter foldersourceitems
            InsertTreeFolder(parent, sourceItems, strFullPath);
        }

        /// <summary>
        /// Adds every ancestor prefix of strFullPath to treeFolders under a lower-case key, so
        /// paths differing only in case merge, and keeps the first spelling seen as the value.
        /// </summary>
        private void InsertTree(string strFullPath, SortedDictionary<string, string> treeFolders)
        {
            //network path
            if (strFullPath.StartsWith(@"\\"))
            {
                string[] strFolders = strFullPath.Split(new char[] { '\\' });
                string loc = "";
                foreach (string s in strFolders)
                {
                    //the first two items are empty
                    if (s != null && s.Length > 0)
                    {
                        if (loc.Length == 0)
                        {
                            loc = @"\\" + s + @"\";
                        }
                        else
                        {
                            loc = Path.Combine(loc, s) + @"\";
                        }

                        //check if it has already top node
                        if (!treeFolders.ContainsKey(loc.ToLower()))
                        {
                            treeFolders.Add(loc.ToLower(), loc);
                        }
                    }
                }
            }
            else
            {
                // Local path: C:\Photos\Trip\ gives C:\, C:\Photos\ and C:\Photos\Trip\. The drive
                // part is upper-cased, and the empty part left by the trailing backslash is
                // skipped.
                string[] strFolders = strFullPath.Split(new char[] { '\\' });
                string loc = "";
                foreach (string s in strFolders)
                {
                    if (s != null && s.Length > 0)
                    {
                        if (loc.Length == 0)
                        {
                            loc = s.ToUpper() + @"\";
                        }
                        else
                        {
                            loc = Path.Combine(loc, s) + @"\";
                        }

                        //check if it has already top node
                        if (!treeFolders.ContainsKey(loc.ToLower()))
                        {
                            treeFolders.Add(loc.ToLower(), loc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree. It first collects every watched folder and all its ancestors in
        /// a SortedDictionary, then inserts them in key order, so parents come before children and
        /// siblings are added alphabetically.
        /// </summary>
        private ObservableCollection<NPSourceItem> ReadTreeFolders()
        {
            SortedDictionary<string, string> treeFolders = new SortedDictionary<string, string>();

            //create full tree first
            foreach (NPSourceItem si in FlatFolderSources.Values)
            {
                // Flat items are reused as tree nodes, so their old children are cleared first;
                // otherwise a rebuild would add them a second time.
                if ((si as NPPCFolderSourceItem).UnsortedSubItems != null)
                {
                    (si as NPPCFolderSourceItem).UnsortedSubItems.Clear();
                }
                InsertTree(si.Location, treeFolders);
            }

            //insert them to hierarchy
            ObservableCollection<NPSourceItem> sourceItems = new ObservableCollection<NPSourceItem>();
            foreach (string s in treeFolders.Values)
            {
                RecursiveInsert(this, sourceItems, s);
            }

            return sourceItems;
        }


        /// <summary>
        /// Depth-first search that ignores case and trailing backslashes, e.g. C:\Photos matches an
        /// item at c:\photos\; returns null when parentToStartFinding is null or nothing matches.
        /// </summary>
        private NPSourceItem CheckIfSourceItemExists(NPSourceItem parentToStartFinding, string path)
        {
            if (parentToStartFinding == null) return null;
            string l = parentToStartFinding.Location.TrimEnd(new char[] { '\\' });
            string p = path.TrimEnd(new char[] { '\\' });
            if (String.Compare(l, p, true) == 0)
                return parentToStartFinding;

            foreach (var si in parentToStartFinding.SubItems)
            {
                var r = CheckIfSourceItemExists(si, path);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>
        /// Removes the items of all selected PC folders from the content store in one batch before
        /// removing the folders. Each entry is then dropped from the flat list and the data layer,
        /// and the view for the current mode is refreshed.
        /// </summary>
        public void RemoveSourceItems(List<NPSourceItem> sourceItems)
        {
            MEnum folderItemsToBeRemoved = new MEnumClass();

            foreach (NPSourceItem sourceitem in sourceItems)
            {
                if (sourceitem is NPPCFolderSourceItem)
                {
                    folderItemsToBeRemoved.AddAll(((NPPCFolderSourceItem)sourceitem).GetFolderItems());//add folder items to temporary list
                }
            }
            // The batch call is skipped when no selected entry contributed items, including when
            // none is an NPPCFolderSourceItem.
            if (folderItemsToBeRemoved != null && folderItemsToBeRemoved.Count > 0)
            {
                NPUIGlobals.ContentController.RemoveItems(folderItemsToBeRemoved, DataStore);
            }

            foreach (NPSourceItem sourceitem in sourceItems)
            {
                FlatFolderSources.Remove(sourceitem);
                NPUIGlobals.DataLayer.RemoveFolder(sourceitem.Location);
            }

            // In flat view the PC source refreshes its folder source; in tree view the cached tree
            // is dropped and SubItems is raised, so the tree is rebuilt on the next read.
            if (NPUIGlobals.Sources.ViewModeFlat)
            {
                NPUIGlobals.Sources.PCSource.RefreshFolderSource();
            }
            else
            {
                RefreshTree();
                OnPropertyChanged("SubItems");
            }
        }

        /// <summary>
        /// Single-folder variant: the folder clears its own items and is removed from the flat list
        /// and the data layer; unlike RemoveSourceItems, it refreshes no view.
        /// </summary>
        public override void RemoveSourceItem(NPSourceItem sourceitem)
        {
            (sourceitem as NPPCFolderSourceItem).RemovePCFolderItems();
            FlatFolderSources.Remove(sourceitem);
            //remove from the data layer
            NPUIGlobals.DataLayer.RemoveFolder(sourceitem.Location);
        }

        public NPSourceItem HasSourceFolderAlready(string strLocation)
        {
            // The lookup key is the lower-cased path with a trailing backslash, e.g. C:\Photos
            // gives c:\photos\; null means no flat entry has that key.
            string fullpath = strLocation.EndsWith(@"\") ? strLocation.ToLower() : strLocation.ToLower() + @"\";
            if (FlatFolderSources.ContainsKey(fullpath))
            {
                return FlatFolderSources[fullpath];
            }
            return null;
        }

        /// <summary>
        /// DirectoryInfo turns strName into an absolute FullName. If a folder with that location
        /// already exists among the flat entries or beneath them, nothing is added and null is
        /// returned; otherwise the folder is registered with the data layer, and the returned item
        /// group is stored on the new item.
        /// </summary>
        public NPPCFolderSourceItem AddNewFolder(string strName)
        {
            DirectoryInfo dirinfo = new DirectoryInfo(strName);
            NPPCFolderSourceItem newsi = null;
            //check in flat list
            if (FindFolderWithLocation(dirinfo.FullName, FlatFolderSources.Values) == null)
            {
                newsi = new NPPCFolderSourceItem(dirinfo.FullName, this);
                newsi.Type = ENPSourceItemType.PCFolder;
                //add to data layer
                newsi.ItemGroup = NPUIGlobals.DataLayer.AddFolder(dirinfo.FullName);

                AddNewFolderImpl(newsi);
            }
            return newsi;
        }

        /// <summary>
        /// Applies a folder rename or move to flat entries whose key contains the lower-cased
        /// oldloc: that prefix is replaced with newloc, and Objects is cleared. The keys are copied
        /// first because entries are removed and added back inside the loop, which enumerating the
        /// dictionary's own keys would not allow.
        /// </summary>
        public void UpdateFlatSimilarFolderLocations(string oldloc, string newloc, string oldName, string newName)
        {
            List<string> fspaths = new List<string>();
            fspaths.AddRange(FlatFolderSources.Keys);
            List<NPSourceItem> rewritten = new List<NPSourceItem>();
            foreach (string s in fspaths)
            {
                if (s.Contains(oldloc.ToLower()))
                {
                    NPSourceItem newsi = FlatFolderSources[s];
                    if (newsi.Name == oldName) newsi.Name = newName;
                    // For example, key c:\photos\trip\ with oldloc C:\Photos\ and newloc D:\Pics\
                    // leaves trip\ and gives D:\Pics\trip\; the name changes only when it equals
                    // oldName exactly.
                    string aff = (s).Substring(oldloc.Length);
                    newsi.Location = newloc + aff;
                    newsi.Objects = null;
                    rewritten.Add(newsi);
                    FlatFolderSources.Remove(s);
                    FlatFolderSources.Add(newsi);
                }
            }

            // The second pass compares case-sensitively and skips the entries the first pass
            // rewrote.
            foreach (NPSourceItem si in FlatFolderSources.Values)
            {
                if (si is NPPCFolderSourceItem && !rewritten.Contains(si) && si.Location.Contains(oldloc))
                {
                    if (si.Name == oldName) si.Name = newName;
                    var aff = (si.Location).Substring(oldloc.Length);
                    si.Location = newloc + aff;
                    si.Objects = null;
                }
            }
        }

        /// <summary>
        /// Recursively rewrites locations in si's subtree, children before their parent, using a
        /// case-sensitive Contains test; only NPPCFolderSourceItem nodes and their descendants are
        /// visited.
        /// </summary>
        public void UpdateSimilarFolderLocations(NPSourceItem si, string oldloc, string newloc, string oldName, string newName)
        {
            foreach (NPSourceItem si2 in si.SubItems)
            {
                if (si2 is NPPCFolderSourceItem)
                {
                    if (si2.SubItems.Count > 0)
                    {
                        UpdateSimilarFolderLocations(si2, oldloc, newloc, oldName, newName);
                    }

                    if (si2.Location.Contains(oldloc))
                    {
                        if (si2.Name == oldName) si2.Name = newName;
                        var aff = (si2.Location).Substring(oldloc.Length);
                        si2.Location = newloc + aff;
                        (si2 as NPPCFolderSourceItem).Objects = null;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the flat list, so the next FlatFolderSources read rebuilds it from the folder
        /// watch controller; the cached tree is left as it is.
        /// </summary>
        public void InvalidateSourceItems()
        {
            if (m_flatFolderSources != null)
            {
                m_flatFolderSources.Clear();
                m_flatFolderSources = null;
            }
        }

        public NPSourceItem GetFolder(string location)
        {
            return FindFolderWithLocation(location, this);
        }

        /// <summary>
        /// Depth-first search for a case-insensitive exact Location match, starting with s itself;
        /// returns the first hit or null.
        /// </summary>
        private NPSourceItem FindFolderWithLocation(string loc, NPSourceItem s)
        {
            if (s.Location.ToLower() == loc.ToLower())
            {
                return s;
            }
            NPSourceItem reference = null;
            if (s.SubItems != null)
            {
                foreach (NPSourceItem si in s.SubItems)
                {
                    reference = FindFolderWithLocation(loc, si);
                    if (reference != null)
                    {
                        break;
                    }
                }
            }
            return reference;
        }

        /// <summary>
        /// Checks each root and then its subtree, so GetFolder and AddNewFolder also find folders
        /// nested under flat items.
        /// </summary>
        private NPSourceItem FindFolderWithLocation(string loc, IEnumerable<NPSourceItem> sources)
        {
            if (sources == null) return null;
            NPSourceItem reference = null;
            foreach (NPSourceItem s in sources)
            {
                if (s.Location.ToLower() == loc.ToLower())
                {
                    return s;
                }
                else if (s.SubItems != null)
                {
                    foreach (NPSourceItem si in s.SubItems)
                    {
                        reference = FindFolderWithLocation(loc, si);
                        if (reference != null)
                        {
                            return reference;
                        }
                    }
                }
            }
            return reference;
        }
        //this is called by other methods outside
        public void RefreshTree()
        {
            // Only invalidates the cache; the tree is rebuilt the next time SubItems is read in
            // tree view.
            m_TreeFolderSources = null;
        }

        private ObservableCollection<NPSourceItem> m_TreeFolderSources;
        public override System.Collections.ObjectModel.ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                // Null until the Organizer page exists. Flat view returns the sorted flat entries
                // on each read; tree view returns the cached tree and builds it on the first read
                // after RefreshTree.
                if (NPUIGlobals.PageOrganise == null) return null;
                if (NPUIGlobals.Sources.ViewModeFlat)
                {
                    
                    return NPPCFolderSourceItem.SortedSubItems(FlatFolderSources.Values);
                }
                else
                {
                    if (m_TreeFolderSources == null)
                    {
                        m_TreeFolderSources = ReadTreeFolders();
                    }
                    return m_TreeFolderSources;
                }
            }
        }

        /// <summary>
        /// Removes the data-layer handlers and disposes each flat entry; intermediate tree nodes
        /// are not in that dictionary.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                NPUIGlobals.DataLayer.OnNewFolders -= DataLayer_OnNewFolders;
                NPUIGlobals.DataLayer.OnUpdatedFolders -= DataLayer_OnUpdatedFolders;
                if (m_flatFolderSources != null)
                {
                    foreach (NPSourceItem sourceitem in m_flatFolderSources.Values)
                    {
                        sourceitem.Dispose(disposing);
                    }
                    m_flatFolderSources.Clear();
                    m_flatFolderSources = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sums ItemCount over all flat folders into the PC source (e.g. folders with 12 and 30
        /// items give 42), then asks the main window, on the UI thread, to refresh its selection
        /// status; errors there are only logged.
        /// </summary>
        private void UpdatePCCount()
        {
            int iCount = 0;
            foreach (NPSourceItem source in FlatFolderSources.Values)
            {
                iCount += source.ItemCount;
            }
            NPUIGlobals.Sources.PCSource.ItemCount = iCount;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new NoParamDelegete(delegate ()
                {
                    // This code will run on the UI thread. 
                    try
                    {
                        NPUIGlobals.MainWindow.ShowSelectionStatus();
                    }
                    catch (Exception ex)
                    {
                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                    }
                }));
        }

        /// <summary>
        /// For each updated group already in the flat list, the new item group is attached and
        /// ChangedNameWithCount is queued on the UI thread for that item; groups not in the list
        /// are ignored. Counts are then summed again, and any exception is logged instead of
        /// leaving the event.
        /// </summary>
        private void DataLayer_OnUpdatedFolders(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            try
            {
                foreach (NPItemGroup folder in args.m_ItemGroups.Values)
                {
                    if (FlatFolderSources.ContainsKey(folder.UniqueId))
                    {
                        NPSourceItem si = FlatFolderSources[folder.UniqueId];
                        si.ItemGroup = folder;

                        this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                            new NPSourceItem.NPSourceItemDispatcher(ChangedNameWithCount), si);
                    }
                }
                UpdatePCCount();
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }

        /// <summary>
        /// Adds the item to the flat list; in tree view the PC source is refreshed too, and
        /// SubItems is raised in both modes.
        /// </summary>
        private void AddNewFolderImpl(NPSourceItem si)
        {
            FlatFolderSources.Add(si);
            if (!NPUIGlobals.Sources.ViewModeFlat)
            {
                NPUIGlobals.Sources.PCSource.RefreshFolderSource();
            }
            OnPropertyChanged("SubItems");
        }

        /// <summary>
        /// Creates entries for new groups, or gives existing ones the new group and the PCFolder
        /// type, and selects again the folder saved as CurrentSourceDir. Exceptions are logged so
        /// that a failure does not leave the data-layer event.
        /// </summary>
        private void DataLayer_OnNewFolders(NPDataLayer dataLayer, NPNewItemGroupEventArgs args)
        {
            try
            {
                foreach (NPItemGroup folder in args.m_ItemGroups.Values)
                {
                    NPPCFolderSourceItem newsi = null;
                    if (!FlatFolderSources.ContainsKey(folder.UniqueId))
                    {
                        newsi = new NPPCFolderSourceItem(folder, this);
                        FlatFolderSources.Add(newsi);
                    }
                    else
                    {

                        newsi = FlatFolderSources[folder.UniqueId] as NPPCFolderSourceItem;
                        newsi.ItemGroup = folder;
                        newsi.Type = ENPSourceItemType.PCFolder;
                    }
                    if (folder.UniqueId == NPUIGlobals.WindowSettings.CurrentSourceDir)
                    {
                        // A reset is requested only outside the timeline view and when the active
                        // filter is not already this folder; in the timeline view the folder is
                        // only stored as the previous selection.
                        bool isReset = (NPUIGlobals.CurrentViewType != ENPViewType.TimelineView) && (NPDataLayerController.CurrentFilterString != folder.UniqueId);
                        if (NPUIGlobals.CurrentViewType == ENPViewType.TimelineView)
                        {
                            NPUIGlobals.PageTimeline.PrevSelectedItem = newsi;
                        }
                        else
                        {
                            // Invoke runs the selection synchronously on the UI thread, unlike the
                            // queued BeginInvoke calls elsewhere in this class.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind,
                                                      new NPSourceItem.DelegateSourceItemBool(NPSourceItem.SelectSourceItem), newsi, isReset);
                        }
                    }
                }

                // In tree view the PC source is refreshed so the new folders appear in the
                // hierarchy; SubItems and counts are then updated, and ChangedNameWithCount is
                // queued for this node.
                if (!NPUIGlobals.Sources.ViewModeFlat)
                {
                    NPUIGlobals.Sources.PCSource.RefreshFolderSource();
                }

                OnPropertyChanged("SubItems");
                UpdatePCCount();

                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new NPSourceItem.NPSourceItemDispatcher(ChangedNameWithCount), this);
            }
            catch (Exception e)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
        }
    }
}
