/*
 * Wraps a source of photo objects (a folder, group or similar node of a source tree) as a bindable
 * object that raises change notifications for name, count, selection and its object list. Name,
 * location and item count are read from an attached NPItemGroup when one is set and from private
 * fields otherwise. Objects are kept ordered by creation or import date: AddObjectToCollection
 * fills in a missing date, asks BinarySearch for an insertion index, then skips neighbours with
 * the same GUID. Selection goes through SelectSourceItem, which updates the global selection and
 * then refreshes either the data-layer filter or the organise page.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.IO;
using System.Windows;


using Nokia.NokiaPhotos.ClassLibrary;

using Nokia.NokiaPhotos.Data;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.DataStoreLib;







using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;



using Nokia.MPlatform.MThumbnailService;

using System.Windows.Data;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using GroupBox = System.Windows.Controls.GroupBox;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Menu = System.Windows.Controls.Menu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Orientation = System.Windows.Controls.Orientation;
using Point = System.Drawing.Point;
using TextBox = System.Windows.Controls.TextBox;

using Clipboard = System.Windows.Clipboard;
using DataFormat = System.Windows.DataFormat;

using Nokia.MPlatform.MTransfer;

namespace Nokia.NokiaPhotos.Data
{
	// Summary:
	//     NPSourceItem class
	public abstract class NPSourceItem : DependencyObject, INotifyPropertyChanged, IDisposable
	{
        #region Events and Delegates

        /// <summary>
        /// Callback shape taking a source item and an update flag, for derived classes to hand to a
        /// dispatcher.
        /// </summary>
        protected delegate void DelegateSourceItemBool(NPSourceItem si, bool bUpdate);

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events and Deletates

        /// <summary>
        /// Backing fields used only while no item group is attached; with a group, the _name,
        /// _location and _itemcount properties read the group instead.
        /// </summary>
        protected string m_name;
        private string m_location;
        private int m_itemcount;


        /// <summary>
        /// Selection state for this node; the IsSelected setter also clears the bound tree view
        /// item when this turns false.
        /// </summary>
        private bool _isSelected;
        protected bool _canRename;
        protected bool _isdragover;
        protected bool _isexpanded;
        protected NPSourceItem _parent;
        /// <summary>
        /// Object list that ItemsUpdated scans and Dispose clears; it is a separate field from
        /// m_Objects, which backs the Objects property.
        /// </summary>
        protected ObservableCollection<NPObjectContainer> _objects;


		// Summary:
		//     Gets or sets Name property
        protected virtual string _name
        {
            // An attached item group takes precedence: its Name is returned and written, so m_name
            // is ignored until the group is removed.
            get
            {
                if (m_ItemGroup != null)
                {
                    return m_ItemGroup.Name;
                }
                    return m_name;
            }
            set
            {
                if (m_ItemGroup != null)
                {
                    m_ItemGroup.Name = value;
                }
                else
                {
                    m_name = value;
                }
            }
        }

        // Summary:
        //     Gets or sets Location property
		protected virtual string _location
        {
            // With an item group attached, the location is the group's UniqueId, and assigning a
            // location rewrites that id.
            get
            {
                if (m_ItemGroup != null)
                {
                    return m_ItemGroup.UniqueId;
                }
                return m_location;
            }
            set
            {
                if (m_ItemGroup != null)
                {
                    m_ItemGroup.UniqueId=value;
                }
                else
                {
                    m_location = value;
                }
            }
        }

		// Summary:
		//     Gets or sets ItemCount property
        protected virtual int _itemcount
        {
            // The getter prefers the group's count, but the setter always writes m_itemcount, so a
            // count set while a group is attached stays hidden until the group is detached.
            get
            {
                if (m_ItemGroup != null)
                {
                    return m_ItemGroup.ItemCount;
                }   
                
                return m_itemcount;
            }
            set
            {
                m_itemcount = value;
            }
        }


        #region Handlers

        /// <summary>
        /// Nothing is raised when there are no subscribers; in that case the global ObjectsChanged
        /// hook is skipped for "Objects" as well.
        /// </summary>
        public void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
            {
                if (prop == "Objects")
                    NPUIGlobals.ObjectsChanged();
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Raises the notification here and then recurses depth-first into every non-null sub item,
        /// so a whole subtree refreshes a binding such as NameWithCount in one call.
        /// </summary>
        public void OnAllItemPropertyChanged(string prop)
        {
            OnPropertyChanged(prop);
            if (this.SubItems != null)
            {
                foreach (NPSourceItem subItem in this.SubItems)
                {
                    if(subItem!=null)
                        subItem.OnAllItemPropertyChanged(prop);
                }
            }
        }

        #endregion handlers


        /// <summary>
        /// Backing store for the Objects property, which derived classes may override.
        /// </summary>
        private ObservableCollection<NPObjectContainer> m_Objects;
		protected ENPSourceItemType m_eType;
        protected bool m_bCanDelete;
        protected bool m_bCanAddItems;
        /// <summary>
        /// Defaults to true; derived classes clear it for nodes that show no object list.
        /// </summary>
        protected bool m_bDisplaysObjects=true;

        /// <summary>
        /// Tree view item bound to this node, used so deselection can be pushed to the UI.
        /// </summary>
        private System.Windows.Controls.TreeViewItem _twi;

        /// <summary>
        /// Optional group that supplies name, unique id and count instead of the local fields.
        /// </summary>
        private Nokia.Photos.NPItemGroup m_ItemGroup;

      
        protected delegate void NPSourceItemDispatcher(NPSourceItem si);


        /// <summary>
        /// Chooses the refresh path in SelectSourceItem: data-layer filter when true, organise page
        /// invalidation otherwise.
        /// </summary>
        protected bool m_bUsesDataLayer = false;

        /// <summary>
        /// Comma-separated list of qualified property names with File, Item, Image and
        /// NokiaPhotosItem prefixes, public for code that builds queries.
        /// </summary>
        public static readonly String ORGANIZEVIEW_SELECT =
            "File.FileMissing, File.FileModifiedDate, Item.Title, Item.ItemType, Item.ImportDate, Item.CreationDate, Item.URI, Item.LastModifiedDate, Image.Orientation, NokiaPhotosItem.AntiClockwiseRotationSteps, File.LocalFilePath";


		// Summary:
		//     Constructor
		public NPSourceItem()
        {
        }

        // Summary:
        //     Constructor 
        public NPSourceItem(string name, NPSourceItem parent)
        {
            // _name is virtual, so an override in a derived class runs here before that class's
            // constructor body; with no group attached yet, the name lands in m_name.
            this._parent = parent;
            this._name = name;
        }

        #region Object Handling interface


		// Summary:
        //     Remove Sourceitem
		public virtual void RemoveSourceItem(NPSourceItem sourceitem)
        {

        }

		// Summary:
        //     Items Added
		public virtual void ItemsAdded(IMEnum addedItems)
        {

        }


		// Summary:
        //     Items Deleted
        public virtual void ItemsDeleted(IMEnum deletedItems)
        {

        }


		// Summary:
        //     Items Updated
        public virtual void ItemsUpdated(IMEnum updatedItems)
        {
            // Works only on _objects; an empty or null list ends the call without a notification.
            if (_objects == null || _objects.Count == 0)
                return;
            // Counts matched objects so the inner scan can stop once as many matches as updated
            // items have been made.
            int iCounted = 0;
            foreach (IMItem mi in updatedItems)
            {
                foreach (NPObjectContainer npc in _objects)
                {
                    // Matches by GUID, swaps in the new item and asks the container to refresh its
                    // own view of it.
                    if(npc.Object!=null && npc.Object.GUID==mi.GUID)
                    {
                        //update
                        npc.Object.Item=mi;
                        npc.UpdateObject();
                        iCounted++;
                    }
                    // The break leaves only the inner loop; the outer loop still visits the
                    // remaining updated items.
                    if (iCounted == updatedItems.Count)
                        break;
                }
            }
            // One "Objects" notification for the whole batch, and none when nothing matched.
            if (iCounted > 0)
               OnPropertyChanged("Objects");
        }


		// Summary:
        //     Links Added
        public virtual void LinksAdded(IMEnum addedLinks)
        {

        }


		// Summary:
        //     Links Deleted
        public virtual void LinksDeleted(IMEnum deletedLinks)
        {

        }


        // Summary:
        //     Links Updated
		public virtual void LinksUpdated(IMEnum updatedLinks)
        {

        }


        /// <summary>
        /// Linear scan of Objects returning the first container whose GUID equals the argument, or
        /// null; every container must have a non-null Object.
        /// </summary>
        public NPObjectContainer FindObject(string guid)
        {
            foreach (NPObjectContainer obj in Objects)
            {
                if(guid==obj.Object.GUID)
                    return obj;
            }
            return null;
        }

        /// <summary>
        /// Inserts while keeping the list ascending by the chosen date; a null list is ignored
        /// rather than created.
        /// </summary>
        public void AddObjectToCollection(NPObjectContainer obj, ObservableCollection<NPObjectContainer> objects)
        {
            if (objects == null)
                return;
            
            // The sort key follows the global view order: import date only when ViewOrder is
            // exactly CompareImportDate, creation date in every other case.
            string cmpDate = "CreationDate";
			if (NPUIGlobals.ViewOrder == ENPGetObjectFlags.CompareImportDate)
                cmpDate = "ImportDate";
            // Populates all properties when the date is absent, so BinarySearch has a value to
            // compare instead of falling back to DateTime.MaxValue.
            if (!obj.Object.Item.Properties.KeyExists(cmpDate, "http://sw.nokia.com/MdE"))
                obj.Object.Item = NPUIGlobals.ContentController.Populate(obj.Object.Item, "Item",ENPDataStorePopulateFlags.AllProperties, this.DataStore);
            NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.INFO,
                string.Format("NPSourceItem.AddObjectToCollection(): objects (count {0}), object ({1}), dateToCompare ({2})", objects.Count, "{0}",cmpDate), obj);
            // Result is an index to insert before, or -1 meaning append.
            Int32 iPos = BinarySearch(objects, obj, cmpDate);
            // Appending still guards against re-adding the object that is already last in the
            // list.
            if (iPos < 0)
            {
                // not found, add (or append) at the end
                if (objects.Count == 0 || objects[objects.Count - 1].Object.GUID != obj.Object.GUID)
                {
                    // it's not a duplicate of the object @item, add it
                    objects.Add(obj);
                }
            }
            else
            {
                // found or inserted at position iPos, but be carefull not to deal with duplicates
                if (objects.Count > iPos + 1 && objects[iPos + 1].Object.GUID == obj.Object.GUID)
                {
                    // it's a duplicate of the advisory item, don't insert
                    return;
                }
                if (objects[iPos].Object.GUID == obj.Object.GUID)
                {
                    // it's a duplicate of the item at iPos
                    return;
                }
                if (iPos > 0 && objects[iPos - 1].Object.GUID == obj.Object.GUID)
                {
                    // it's a duplicate of the item before
                    return;
                }
                // Insert before the found position, shifting the equal-or-later item right.
                objects.Insert(iPos, obj);
            }
        }

        #endregion Object Handling

        /// <summary>
        /// Returns the index before which obj belongs in a list sorted ascending by cmpDate, or -1
        /// to append. Example with dates 1,3,5 and search 4: the low item 1 is not later and the
        /// high item 5 is not earlier; middle index 1 holds 3, so iLow becomes 2; the new low item
        /// 5 is later than 4, so 2 is returned. Searching 6 finds the last item earlier and returns
        /// -1; searching 0 returns 0.
        /// </summary>
        Int32 BinarySearch(ObservableCollection<NPObjectContainer> objects, NPObjectContainer obj, string cmpDate)
        {
            Int32 iLow = 0, iHigh = objects.Count - 1;
            DateTime dtSearch;
            // find the value to search the binary
            if (obj != null && obj.Object != null && obj.Object.Item != null && obj.Object.Item.Properties.KeyExists(cmpDate, "http://sw.nokia.com/MdE"))
                dtSearch =(DateTime) obj.Object.Item.Properties[cmpDate, "http://sw.nokia.com/MdE"];
            else
            {
                // A missing date sorts as latest, so such an object is appended unless the last
                // item also carries DateTime.MaxValue.
                dtSearch = DateTime.MaxValue;
                NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.INFO, string.Format("NPSourceItem.BinarySearch(): obj has no {0} property populated!", cmpDate));
                
                if (obj != null && obj.Object != null && obj.Object.Item != null)
                    NPLoggingHelper.WriteLogEntry(NPLoggingHelper.ENPLoggingLevel.INFO, string.Format("NPSourceItem.BinarySearch(): obj.Object.Item.ToString(2) = \n{0}", obj.Object.Item.ToString(2)));
            }
            // Any failure while reading dates, such as a missing key or a non-DateTime value,
            // gives -1, which makes the caller append.
            try
            {
                while (iLow <= iHigh)
                {
                    Int32 iMiddle = (iLow + iHigh) / 2;
                    IMItem Low = objects[iLow].Object.Item;
                    // Early exit: if the lowest remaining item is already later than the search
                    // date, the new object goes before it.
                    if (((DateTime)Low.Properties[cmpDate, "http://sw.nokia.com/MdE"]).CompareTo(dtSearch) > 0)
                        return iLow;         // if greater than the smallest, insert before this one
                    IMItem High = objects[iHigh].Object.Item;
                    // If the highest remaining item is earlier, insert after it, or append when it
                    // is the last item in the list.
                    if (((DateTime)High.Properties[cmpDate, "http://sw.nokia.com/MdE"]).CompareTo(dtSearch) < 0)
                        return (iHigh == objects.Count - 1) ? -1 : iHigh + 1;     // if smaller or equal than the largest, insert after this one
                    // now we have to check in the middle and set the low
                    IMItem Middle = objects[iMiddle].Object.Item;
                    // Equal dates return iMiddle, placing the new object before an item with the
                    // same date.
                    if (((DateTime)Middle.Properties[cmpDate, "http://sw.nokia.com/MdE"]).CompareTo(dtSearch) > 0)				//bigger, move high
                        iHigh = iMiddle - 1;
                    else if (((DateTime)Middle.Properties[cmpDate, "http://sw.nokia.com/MdE"]).CompareTo(dtSearch) < 0)			// smaller, move low
                        iLow = iMiddle + 1;
                    else
                        return iMiddle;										// found it, same value, so return it
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return -1;  // if smaller or equal than the largest, insert after this one
        }


        #region Properties

        /// <summary>
        /// Base sources never report synchronization; derived classes override these.
        /// </summary>
        public virtual bool IsSynchronizing {get { return false; } }

        public virtual bool IsDeviceSynchronizing
		{
			get
			{
                return false;
			}
		}


		// Summary:
		//     Sub Items propert
		public virtual ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                return null;
            }
        }


		// Summary:
		//     Objects property
        public virtual ObservableCollection<NPObjectContainer> Objects
        {
            get { return m_Objects; }
            set { m_Objects = value; }
        }


		// Summary:
		//     Type property
		public virtual ENPSourceItemType Type
        {
            get { return m_eType; }
            set { m_eType = value; }
        }


		// Summary:
		//     Name
		public string Name
        {
            get { return _name; }
            set
            {
                // Raises both Name and NameWithCount because the displayed label includes the
                // name.
                if (value != _name)
                {
                    _name = value;
                    this.OnPropertyChanged("Name");
                    this.OnPropertyChanged("NameWithCount");
                }
            }
        }


        /// <summary>
        /// Appends the count in N0 format for the user's culture; with a US-style culture, name
        /// "Album" and 1234 items gives "Album (1,234)", and a count of 0 shows the bare name.
        /// </summary>
        public string NameWithCount
        {
            get
            {
                string strName = _name;
                if (ItemCount > 0)
                    return strName + " (" + ItemCount.ToString("N0", NPUIGlobals.UserCultureInfo) + ")";
                return strName;
            }
        }


		// Summary:
		//     Item Count
		public virtual int ItemCount
        {
            // Compares against _itemcount, which also returns the group's count, so setting the
            // group's current count raises no notification.
            get 
            {
                if (m_ItemGroup == null)
                    return _itemcount;
                return m_ItemGroup.ItemCount;
            }
            set
            {
                if (value != _itemcount)
                {
                    _itemcount = value;
                    this.OnPropertyChanged("ItemCount");
                    this.OnPropertyChanged("NameWithCount");
                }
            }
        }

       
        // Summary:
        //     Location prpoerty
        public string Location
        {
            get { return _location; }
            set
            {
                if (value != _location)
                {
                    _location = value;
                    this.OnPropertyChanged("Location");
                }
            }
        }


		// Summary:
		//     IsSelected Property
        public bool IsSelected
        {
            get { return this._isSelected; }
            // Only deselection is pushed to the tree view item; the notification is raised on
            // every set, even when the value is unchanged.
            set 
            {
                this._isSelected = value;
                if (!this._isSelected && this.TreeViewItem != null)
                {
                    this.TreeViewItem.IsSelected = false;
                }

                this.OnPropertyChanged("IsSelected");
            }
        }


        public virtual bool IsWatched
        {
            get { return false; }
        }


		// Summary:
		//     CanRename property
        public bool CanRename
        {
            get { return _canRename; }
            set { _canRename = value; }
        }


		// Summary:
		//     Parent source property
        public virtual NPSourceItem ParentSource
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }


		// Summary:
		//     Flags if source is expanded
        public bool IsExpanded
        {
            get
            {
                return _isexpanded;
            }
            set
            {
                _isexpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }


		public virtual IMItem DatabaseItem
        {
            get { return null; }
        }


		// Summary:
		//     Can Delete flag
        public virtual bool CanDelete
        {
            get
            {
                return m_bCanDelete;
            }
        }


		// Summary:
		//     Can Add flag
        public virtual bool CanAddItems
        {
            get
            {
                return m_bCanAddItems;
            }
        }

        public bool IsDragDropOver
        {
            get
            {
                return _isdragover;
            }
            set
            {
                _isdragover = value;
                this.OnPropertyChanged("IsDragDropOver");
            }
        }

        /// <summary>
        /// Builds a new list of GUIDs on each read; Objects must be non-null, and containers
        /// without an Object are skipped.
        /// </summary>
        public List<string> SelectedItems
        {
            get
            {
                List<string> res = new List<string>();
                foreach (NPObjectContainer obj in this.Objects)
                {
                    if (obj.IsSelected && obj.Object != null)
                        res.Add(obj.Object.GUID);
                }
                return res;       
            }
        }
       
        /// <summary>
        /// Index of the first selected container in Objects, or -1 when none is selected.
        /// </summary>
        public int FirstSelected
        {
            get 
            {                
                for (int nIndex = 0; nIndex < Objects.Count; ++nIndex)
                {
                    if (Objects[nIndex].IsSelected)
                    {
                        return nIndex;
                    }
                }        
                
                return -1;
            }
        }

        /// <summary>
        /// Defaults to the shared data store; AddObjectToCollection passes this to the content
        /// controller when populating items.
        /// </summary>
        public virtual IMDataStore DataStore
        {
            get { return MDataStoreUtils.DataStore; }
        }

        public virtual System.Windows.Controls.TreeViewItem TreeViewItem
        {
            get { return _twi; }
            set
            {
                _twi = value;
            }
        }

        #endregion Properties

        #region Functions

        public virtual bool Rename(string strNewName)
        {
            return false;
        }

        public virtual bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            return false;
        }

        public virtual void InvalidateObjects()
        {

        }

        public virtual void FilterChanged()
        {
            
        }

        /// <summary>
        /// Builds an order clause from the OrganiseViewOrder flags, with import date taking
        /// priority over creation date and title as fallback. For example, CompareCreationDate
        /// together with DescOrder gives "Order By Item.CreationDate Desc".
        /// </summary>
        public string GetOrderBy()
        {
            string strOrder = "Order By Item.";
            if ((NPUIGlobals.OrganiseViewOrder & Nokia.NokiaPhotos.Controllers.ENPGetObjectFlags.CompareImportDate) > 0)
                strOrder += "ImportDate";
            else if ((NPUIGlobals.OrganiseViewOrder & Nokia.NokiaPhotos.Controllers.ENPGetObjectFlags.CompareCreationDate) > 0)
                strOrder += "CreationDate";
            else
                strOrder += "Title";
            if ((NPUIGlobals.OrganiseViewOrder & Nokia.NokiaPhotos.Controllers.ENPGetObjectFlags.DescOrder) > 0)
                strOrder += " Desc";
            else
                strOrder += " Asc";
            return strOrder;
        }

        #endregion Functions

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so no fields are cleared on that path.
        /// </summary>
        ~NPSourceItem()
        {
            Dispose(false);
        }

        /// <summary>
        /// Suppressing finalization after explicit disposal stops the finalizer from running
        /// Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// this function should release all resources that are disposable of the
        /// derived class, for correct disposal we will call GC.SupressFinalize
        /// </summary>
        /// <param name="disposing"></param>
        public virtual void Dispose(Boolean disposing)
        {
            // Clears only the parent link and _objects; derived overrides add their own cleanup.
            if (disposing)
            {
                _parent = null;
                _objects = null;
            }
        }

        #endregion

        public Nokia.Photos.NPItemGroup ItemGroup
        {
            get { return m_ItemGroup; }
            set { m_ItemGroup = value; }
        }

        /// <summary>
        /// Null-tolerant helper to refresh another item's label, for example a parent whose count
        /// changed.
        /// </summary>
        protected void ChangedNameWithCount(NPSourceItem si)
        {
            if (si == null)
                return;
            si.OnPropertyChanged("NameWithCount");

        }


        /// <summary>
        /// Sets the global selection and notifies listeners first, so the refresh that follows
        /// already sees this item as selected.
        /// </summary>
        public void SelectSourceItem(bool bUpdate)
        {
            NPUIGlobals.Sources.SelectedItem = this;
            NPUIGlobals.SelectionChanged();
            if (bUpdate)
            {
                if (this.UsesDataLayer)
                {
                    NPUIGlobals.MainWindow.UpdateDataLayerFilter(this);
                }
                else
                {
                    NPUIGlobals.PageOrganise.InvalidateVisibleItems();
                }
            }
        }

        /// <summary>
        /// Skips null and the already-selected item, so repeated calls trigger no redundant
        /// selection change or refresh.
        /// </summary>
        public static void SelectSourceItem(NPSourceItem si,bool bUpdate)
        {
            if (si == null)
                return;
            if (si != NPUIGlobals.Sources.SelectedItem)
            {
                si.SelectSourceItem(bUpdate);
            }
        }

        public  bool UsesDataLayer
        {
            get { return m_bUsesDataLayer; }
        }

        /// <summary>
        /// Read from m_bDisplaysObjects, which starts as true.
        /// </summary>
        public virtual bool DisplaysObjects
        {
            get { return m_bDisplaysObjects; }
        }
    }
}
