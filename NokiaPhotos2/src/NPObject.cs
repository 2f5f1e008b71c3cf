/*
 * Wraps one store item (IMItem) for binding. Getters read values out of the item's property bag by
 * name and namespace, returning null, DateTime.MinValue, false or "" when there is no item or no
 * value. Setters write into that bag and then raise PropertyChanged under the same name. Tag
 * titles are looked up in the main data store on every read, through the item's Link records.
 * FileInfo is cached until Item is replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.DataStoreLib;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// One data store item as the views show it: its properties are read from and written to the
    /// item (the caller stores the item), and each change is notified for the bindings.
    /// </summary>
    public class NPObject : INotifyPropertyChanged
    {
        /// <summary>
        /// A property is found by its name together with one of these two namespaces. Most
        /// properties live in the MdE one, while ImportDate and FileMissing live in the datastore
        /// one.
        /// </summary>
        private const string NS_MdE = "http://sw.nokia.com/MdE";
        private const string NS_DataStore = "http://www.nokia.com/Me2e/ns/datastore";
        /// <summary>
        /// GetTagTitles compares a linked item's ItemType with these two values to sort tags from
        /// location tags.
        /// </summary>
        private const string TagMimeType = "application/vnd.nokia.mde.tag";
        private const string LocationTagMimeType = "application/vnd.nokia.nokiaphotos.locationtag";

        private IMItem _item;
        private FileInformation _fileInfo;
        /// <summary>
        /// When set, FileMissing skips the disk check, and GetTagTitles returns "" without querying
        /// the store.
        /// </summary>
        private bool _isRDSObject;
        private bool _isThumbnailLoadingInProgress;
        /// <summary>
        /// Subclasses may write this field directly, which skips the Thumbnail notification that
        /// the setter raises.
        /// </summary>
        protected BitmapSource _thumbnail;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves the item null, so getters return their empty values. GUID and the stored-property
        /// setters dereference _item, so they require Item to be set first.
        /// </summary>
        public NPObject()
        {
        }

        public NPObject(IMItem item)
        {
            _item = item;
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// A new item changes every property.
        /// </summary>
        public IMItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                // Cleared so that FileInfo builds a new FileInformation for the new item instead
                // of returning the old item's one.
                _fileInfo = null;
                // A null property name tells WPF bindings that every property of the object may
                // have changed.
                OnPropertyChanged(null);
            }
        }

        public virtual string GUID
        {
            get { return _item != null ? _item.GUID : null; }
            set
            {
                _item.GUID = value;
                OnPropertyChanged("GUID");
            }
        }

        public virtual string Title
        {
            get { return GetString("Title", NS_MdE); }
            set { SetValue("Title", NS_MdE, value); }
        }

        public string Comment
        {
            get { return GetString("Comment", NS_MdE); }
            set { SetValue("Comment", NS_MdE, value); }
        }

        public string Description
        {
            get { return GetString("Description", NS_MdE); }
            set { SetValue("Description", NS_MdE, value); }
        }

        public virtual DateTime CreationDate
        {
            get { return GetDate("CreationDate", NS_MdE); }
            set { SetValue("CreationDate", NS_MdE, value); }
        }

        public virtual DateTime ImportDate
        {
            get { return GetDate("ImportDate", NS_DataStore); }
            set { SetValue("ImportDate", NS_DataStore, value); }
        }

        /// <summary>
        /// The store marks the item's file missing, or the item names a file that is not there.
        /// </summary>
        public virtual bool FileMissing
        {
            get
            {
                if (_item == null)
                {
                    return false;
                }
                // Convert.ToBoolean accepts a bool, or a string that bool.Parse accepts such as
                // "True". Any other string throws FormatException.
                if (_item.Properties.KeyExists("FileMissing", NS_DataStore)
                    && Convert.ToBoolean(_item.Properties["FileMissing", NS_DataStore]))
                {
                    return true;
                }
                string uri = GetString("URI", NS_MdE);
                // File.Exists also returns false for invalid paths or paths it may not read, which
                // count as missing. An item of a remote store with no flag set is never reported
                // missing.
                return !_isRDSObject && !string.IsNullOrEmpty(uri) && !File.Exists(uri);
            }
        }

        public FileInformation FileInfo
        {
            get
            {
                // The first read builds it from the current item, and later reads reuse it. It is
                // null while there is no item.
                if (_fileInfo == null && _item != null)
                {
                    _fileInfo = new FileInformation(_item);
                }
                return _fileInfo;
            }
        }

        public virtual BitmapSource Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// The content type that shows the item, by its schema type; null when none does.
        /// </summary>
        public virtual Type ContentType
        {
            get
            {
                string itemType = GetString("ItemType", NS_MdE);
                // A missing ItemType gives null without calling the factory.
                return itemType != null ? Utilities.ContentTypeFactoryHelper.NPContentTypeOf(itemType) : null;
            }
        }

        /// <summary>
        /// The titles of the tags linked to the item, separated by commas.
        /// </summary>
        public string ContentTags
        {
            get { return GetTagTitles(TagMimeType); }
        }

        public string LocationTags
        {
            get { return GetTagTitles(LocationTagMimeType); }
        }

        public bool IsRDSObject
        {
            get { return _isRDSObject; }
            set
            {
                _isRDSObject = value;
                OnPropertyChanged("IsRDSObject");
            }
        }

        public bool IsThumbnailLoadingInProgress
        {
            get { return _isThumbnailLoadingInProgress; }
            set
            {
                _isThumbnailLoadingInProgress = value;
                OnPropertyChanged("IsThumbnailLoadingInProgress");
            }
        }

        private string GetString(string name, string ns)
        {
            if (_item == null || !_item.Properties.KeyExists(name, ns))
            {
                return null;
            }
            object value = _item.Properties[name, ns];
            // A value of another type is turned into text, for example the int 5 becomes "5".
            return value != null ? Convert.ToString(value) : null;
        }

        private DateTime GetDate(string name, string ns)
        {
            // An absent key and a stored null both come back as DateTime.MinValue, so callers test
            // against that value.
            if (_item == null || !_item.Properties.KeyExists(name, ns) || _item.Properties[name, ns] == null)
            {
                return DateTime.MinValue;
            }
            // A string value is parsed with the current culture's date rules.
            return Convert.ToDateTime(_item.Properties[name, ns]);
        }

        private void SetValue(string name, string ns, object value)
        {
            _item.Properties[name, ns] = value;
            // The notified name is the key itself. This matches the bindings only because Title,
            // Comment, Description, CreationDate and ImportDate use keys equal to their property
            // names.
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Titles of the items of the given type that the item links to in the main data store
        /// (items of a remote store have none there).
        /// </summary>
        private string GetTagTitles(string mimeType)
        {
            IMDataStore ds = MDataStoreUtils.DataStore;
            if (_item == null || _isRDSObject || ds == null || string.IsNullOrEmpty(_item.GUID))
            {
                return "";
            }
            // The first query collects the GUIDs this item links to, and the second fetches those
            // items and keeps the ones of the requested type. For example, links to a tag titled
            // Beach and a location tag titled Oslo give ContentTags "Beach" and LocationTags
            // "Oslo".
            IMEnum links = ds.Get("Link", "Link.FromGUID = \"" + _item.GUID + "\"", "");
            List<string> guids = new List<string>();
            foreach (IMItem link in links)
            {
                guids.Add("\"" + Convert.ToString(link.Properties["ToGUID", NS_MdE]) + "\"");
            }
            // With no links, the second query would get an empty IN list, so it is skipped.
            if (guids.Count == 0)
            {
                return "";
            }
            List<string> titles = new List<string>();
            foreach (IMItem tag in ds.Get("Item", "Item.GUID IN (" + string.Join(",", guids.ToArray()) + ")", "Item.Title"))
            {
                if (Convert.ToString(tag.Properties["ItemType", NS_MdE]) == mimeType)
                {
                    titles.Add(Convert.ToString(tag.Properties["Title", NS_MdE]));
                }
            }
            // Titles are joined with ", ", and an item that has links but none of this type yields
            // "".
            return string.Join(", ", titles.ToArray());
        }
    }
}
