using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.Photos;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// A folder on the PC under the Folders source: a watched folder (flat list) or a node of the
    /// folder tree. Its content is read through the data layer by the folder's path; a folder the
    /// data layer has not reported items for yet is PCFolderEmpty.
    /// </summary>
    public class NPPCFolderSourceItem : NPSourceItem
    {
        private ObservableCollection<NPSourceItem> _unsortedSubItems = new ObservableCollection<NPSourceItem>();

        /// <summary>
        /// A folder known by its path; count is the number of its items known so far.
        /// </summary>
        public NPPCFolderSourceItem(string strFolderPath, NPSourceItem parent, int count)
            : this(strFolderPath, parent)
        {
            _itemcount = count;
        }

        public NPPCFolderSourceItem(string strFolderPath, NPSourceItem parent)
            : base(FolderName(strFolderPath), parent)
        {
            _location = strFolderPath;
            Init(ENPSourceItemType.PCFolderEmpty);
        }

        /// <summary>
        /// A folder the data layer reported; name, location and count come from its item group.
        /// </summary>
        public NPPCFolderSourceItem(NPItemGroup folder, NPSourceItem parent)
        {
            _parent = parent;
            ItemGroup = folder;
            Init(ENPSourceItemType.PCFolder);
        }

        private void Init(ENPSourceItemType type)
        {
            m_eType = type;
            m_bUsesDataLayer = true;
            _canRename = true;
            m_bCanDelete = true;
        }

        /// <summary>
        /// The last part of the path; a drive root such as "c:\" shows as "C:".
        /// </summary>
        private static string FolderName(string strFolderPath)
        {
            string path = strFolderPath.TrimEnd('\\');
            string name = Path.GetFileName(path);
            return name.Length > 0 ? name : path.ToUpper();
        }

        /// <summary>
        /// The child folders of the tree, in the order they were inserted.
        /// </summary>
        public ObservableCollection<NPSourceItem> UnsortedSubItems
        {
            get { return _unsortedSubItems; }
        }

        /// <summary>
        /// Child folders by name; in the flat view folders have none.
        /// </summary>
        public override ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                if (NPUIGlobals.Sources.ViewModeFlat)
                {
                    return new ObservableCollection<NPSourceItem>();
                }
                return SortedSubItems(_unsortedSubItems);
            }
        }

        public static ObservableCollection<NPSourceItem> SortedSubItems(IEnumerable<NPSourceItem> items)
        {
            return new ObservableCollection<NPSourceItem>(items.OrderBy(si => si.Name, StringComparer.CurrentCultureIgnoreCase));
        }

        public override bool IsWatched
        {
            get { return NPUIGlobals.FolderWatchController.GetWatchType(Location) != NPWatchFolderType.None; }
        }

        /// <summary>
        /// Tells this folder and its child folders that the watched folders changed.
        /// </summary>
        public void WatchChanged()
        {
            OnPropertyChanged("IsWatched");
            foreach (NPSourceItem si in _unsortedSubItems)
            {
                NPPCFolderSourceItem folder = si as NPPCFolderSourceItem;
                if (folder != null)
                {
                    folder.WatchChanged();
                }
            }
        }

        /// <summary>
        /// The data store items in this folder (the same query the folder view filters with).
        /// </summary>
        public MEnum GetFolderItems()
        {
            return DataStore.Get("Item", FolderQuery(), "");
        }

        private string FolderQuery()
        {
            // Backslashes are escaped before quotes, as the folder filter of the data layer does.
            string strEscaped = Location.Replace(@"\", @"\\").Replace("\"", "\\\"");
            return MDataStoreUtils.MakeField("File", "FolderPath") + " = \"" + strEscaped + "\" COLLATE LocaleAware_NoCase";
        }

        /// <summary>
        /// Removes this folder's items from the data store (the files stay on disk).
        /// </summary>
        public void RemovePCFolderItems()
        {
            MEnum items = GetFolderItems();
            if (items != null && items.Count > 0)
            {
                NPUIGlobals.ContentController.RemoveItems(items, DataStore);
            }
        }

        /// <summary>
        /// Number of images and videos in the folder, as the properties dialog shows it.
        /// </summary>
        public string GetItemCountString()
        {
            return NPAlbumSourceItem.GetItemCountString(FolderQuery(), DataStore);
        }

        /// <summary>
        /// Renames the folder on disk and moves this folder and the folders below it to the new
        /// path in the Folders source.
        /// </summary>
        public override bool Rename(string strNewName)
        {
            string oldLoc = Location;
            string oldName = Name;
            string newLoc = Path.Combine(Path.GetDirectoryName(oldLoc.TrimEnd('\\')), strNewName) + @"\";
            try
            {
                Directory.Move(oldLoc, newLoc);
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                return false;
            }

            NPPCItemSource pcSource = NPUIGlobals.Sources.PCSource;
            if (NPUIGlobals.Sources.ViewModeFlat)
            {
                pcSource.UpdateFlatSimilarFolderLocations(oldLoc, newLoc, oldName, strNewName);
            }
            else
            {
                pcSource.UpdateSimilarFolderLocations(pcSource.FolderItemSource, oldLoc, newLoc, oldName, strNewName);
            }
            OnPropertyChanged("NameWithCount");
            pcSource.RefreshFolderSource();
            return true;
        }
    }
}
