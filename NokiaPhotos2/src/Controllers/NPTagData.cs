using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.Photos;

namespace Nokia.NokiaPhotos.Controllers
{
    /// <summary>
    /// One tag as the tag views show it: the data layer's item groups (tag items in the store) that
    /// have the same title and kind. Items are tagged by links item -> tag.
    /// </summary>
    public class NPTagData : INotifyPropertyChanged
    {
        /// <summary>
        /// The tag items of one tag.
        /// </summary>
        public class ItemGroupList : List<NPItemGroup>
        {
            public bool Contains(string uniqueId)
            {
                return Exists(ig => ig.UniqueId == uniqueId);
            }

            public List<string> UniqueIds
            {
                get { return ConvertAll(ig => ig.UniqueId); }
            }

            public MEnum Items
            {
                get
                {
                    MEnum items = new MEnumClass();
                    foreach (NPItemGroup ig in this)
                    {
                        items.Add(ig.Item, ig.UniqueId);
                    }
                    return items;
                }
            }
        }

        private const string NS_MdE = "http://sw.nokia.com/MdE";

        private readonly ItemGroupList _itemGroups = new ItemGroupList();
        private readonly ENPTagType _tagType;
        private string _title;
        private double _weight;
        private bool _isDragDropOverItem;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A tag of the data layer's item group; a location tag item of type 2 is an automatic one.
        /// </summary>
        public NPTagData(NPItemGroup ig, string mimeType)
        {
            _itemGroups.Add(ig);
            _title = ig.Name;
            if (mimeType == NPStringConstants.ContentTagMimeType)
            {
                _tagType = ENPTagType.ContentTag;
            }
            else if (mimeType == NPStringConstants.LocationTagMimeType)
            {
                _tagType = ig.SubType == (int)MDSConstants.ENPLocationTagTypes.AutoLocation ? ENPTagType.AutomaticLocationTag : ENPTagType.LocationTag;
            }
        }

        /// <summary>
        /// A tag just added to the store as the item guid.
        /// </summary>
        public NPTagData(string guid, ENPTagType type)
        {
            _itemGroups.Add(new NPItemGroup(guid));
            _tagType = type;
        }

        public ItemGroupList ItemGroups
        {
            get { return _itemGroups; }
        }

        /// <summary>
        /// Setting it renames every tag item of the tag (the caller stores ItemGroups.Items).
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                foreach (NPItemGroup ig in _itemGroups)
                {
                    ig.Name = value;
                    ig.Item.Properties["Title", NS_MdE] = value;
                }
                OnPropertyChanged("Title");
            }
        }

        public ENPTagType TagType
        {
            get { return _tagType; }
        }

        /// <summary>
        /// Number of items tagged.
        /// </summary>
        public int LinkCount
        {
            get
            {
                int count = 0;
                foreach (NPItemGroup ig in _itemGroups)
                {
                    count += ig.ItemCount;
                }
                return count;
            }
        }

        public string InfoString
        {
            get { return LinkCount.ToString(); }
        }

        /// <summary>
        /// Share of the most used tag's link count, 0..1.
        /// </summary>
        public double Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                OnPropertyChanged("Weight");
            }
        }

        public FrameworkElement UIElement { get; set; }

        public bool IsDragDropOverItem
        {
            get { return _isDragDropOverItem; }
            set
            {
                _isDragDropOverItem = value;
                OnPropertyChanged("IsDragDropOverItem");
            }
        }

        /// <summary>
        /// Alphabetical by title, ignoring case.
        /// </summary>
        public static int SortCompare(NPTagData a, NPTagData b)
        {
            return string.Compare(a.Title, b.Title, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Tags the items: a link from each item not tagged yet to the tag.
        /// </summary>
        public void AddItemsFromGUIDs(List<string> guids)
        {
            string tagGuid = _itemGroups[0].UniqueId;
            MEnum links = new MEnumClass();
            foreach (string guid in guids)
            {
                if (!MDataStoreUtils.LinkExists(guid, tagGuid, MDataStoreUtils.DataStore))
                {
                    links.Add(MDataStoreUtils.CreateLink(guid, tagGuid));
                }
            }
            if (links.Count > 0)
            {
                MDataStoreUtils.DataStore.Add(links, 0);
            }
        }

        /// <summary>
        /// Untags the items: deletes their links to any item of the tag.
        /// </summary>
        public void RemoveItemsFromGUIDs(List<string> guids)
        {
            IMEnum links = MDataStoreUtils.GetLinks(guids, _itemGroups.UniqueIds, MDataStoreUtils.DataStore);
            if (links != null && links.Count > 0)
            {
                MDataStoreUtils.DataStore.Delete(links);
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
