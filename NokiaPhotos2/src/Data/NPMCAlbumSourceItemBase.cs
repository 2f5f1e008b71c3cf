using System.Collections.ObjectModel;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Data
{
    /// <summary>
    /// Base of the phone album source items: holds the album's database item and loads the
    /// album's content through PopulateItems, at once (PopulateObjects) or on the first read of
    /// Objects.
    /// </summary>
    public abstract class NPMCAlbumSourceItemBase : NPSourceItem
    {
        protected IMItem _dbItem;

        public NPMCAlbumSourceItemBase(string name, NPSourceItem parent)
            : base(name, parent)
        {
        }

        /// <summary>
        /// Reads the album's content into the object collection.
        /// </summary>
        protected abstract void PopulateItems();

        /// <summary>
        /// Loads the album's content now and tells the views.
        /// </summary>
        public void PopulateObjects()
        {
            PopulateItems();
            OnPropertyChanged("Objects");
        }

        public override ObservableCollection<NPObjectContainer> Objects
        {
            get
            {
                if (_objects == null)
                {
                    PopulateItems();
                }
                return _objects;
            }
            set { _objects = value; }
        }
    }
}
