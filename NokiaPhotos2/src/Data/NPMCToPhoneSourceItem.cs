/*
 * Keeps an observable list of wrapped objects that mirrors one device's sync set for items going
 * to the phone, and keeps the shown count in step with it. The constructor fills the list from the
 * sync controller and subscribes to the controller's property changes and to data store events,
 * and Dispose removes both subscriptions. After that the list changes in three ways: a
 * "ToPhoneItems" change reconciles it with the device's sync set, an update event swaps in the
 * fresh item for matching entries, and deleting a link that starts at the to-phone item removes
 * the entry the link pointed to. Event-driven edits run through Dispatcher.Invoke at DataBind
 * priority, and each change ends in UpdateCount, which raises NameWithCount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;

using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;

using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

using Nokia.NokiaPhotos.NPSyncLib;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Data
{
    public class NPMCToPhoneSourceItem : NPSourceItem
    {
        /// <summary>
        /// Captured once in the constructor; ItemDeleted compares a deleted link's FromGUID with
        /// this item's GUID to decide whether the link belonged to this list.
        /// </summary>
        IMItem _syncItem;

        /// <summary>
        /// The to-phone album of a 2.x phone source: lists the parent's sync set, whose links go
        /// from the parent's transfer item, and follows the sync controller and the data store.
        /// </summary>
        public NPMCToPhoneSourceItem(string name, NPSourceItem parent)
            : base(name, parent)
        {
            m_eType = ENPSourceItemType.MCToPhone;
            m_bCanAddItems = true;
            // The parent must be both an NP2xItemSource and an NPMCItemSource: "as" yields null
            // for any other type and the member access then throws.
            _syncItem = (parent as NP2xItemSource).ToPhoneItem;
            // Created before the event subscriptions, so the handlers, which check for null, find
            // a list from the start.
            _objects = new ObservableCollection<NPObjectContainer>();
            (parent as NPMCItemSource).SyncController.PropertyChanged += SyncController_PropertyChanged;
            ((MDataStoreClass)MDataStoreUtils.DataStore).OnEvent += NPMCToPhoneSourceItem_OnEvent;
            PopulateObjects();
        }

        public override void Dispose(bool disposing)
        {
            // The handlers are attached to the parent's sync controller and to the shared data
            // store, so without this step the instance keeps getting events after disposal.
            if (disposing && _parent != null)
            {
                (_parent as NPMCItemSource).SyncController.PropertyChanged -= SyncController_PropertyChanged;
                ((MDataStoreClass)MDataStoreUtils.DataStore).OnEvent -= NPMCToPhoneSourceItem_OnEvent;
            }
            base.Dispose(disposing);
        }


        #region NPSourceItem methods

        public override bool AddItemsFromGUIDs(List<string> GUIDs)
        {
            // The using block holds the cursor override only for the duration of the add.
            using (new NPOverrideCursor())
            {
                NPMCItemSource parent = (this._parent as NPMCItemSource);
                try
                {
                    // The list is not edited here; it changes only if the controller then raises a
                    // "ToPhoneItems" change, which RefreshObjectFromSyncSet handles.
                    parent.SyncController.AddItemsToSyncSet(parent.Device, GUIDs);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Only ArgumentOutOfRangeException is handed to the helper; any other
                    // exception leaves the method.
                    NPExceptionHelper.ProcessUnhandledCommandHandlerException(ex);
                }
            }
            // The result is true even when the add threw and was handled above.
            return true;
        }
        

        #region IMNotification -- overrides base.InvalidateObjects

        /// <summary>
        /// Rebuilds from scratch instead of reconciling: PopulateObjects only appends, so the clear
        /// keeps entries from being listed twice.
        /// </summary>
        public override void InvalidateObjects()
        {
            _objects.Clear();
            PopulateObjects();
        }

        /// <summary>
        /// The deleted items themselves are not inspected; the whole list is rebuilt from the sync
        /// set.
        /// </summary>
        public override void ItemsDeleted(IMEnum deletedItems)
        {
            _objects.Clear();
            PopulateObjects();
        }

        #endregion IMNotification

        public override ObservableCollection<NPObjectContainer> Objects
        {
            get { return _objects; }
        }

        /// <summary>
        /// Appends a container for each sync set item the controller returns under the Organize
        /// filter; a null result adds nothing, but the count is still refreshed.
        /// </summary>
        void PopulateObjects()
        {
            NPMCItemSource syncSource = (this._parent as NPMCItemSource);
            INPSyncDevice dev = syncSource.Device;
            IMItem container = (this._parent as NP2xItemSource).ToPhoneItem;

            ObservableCollection<NPObject> syncSetItems = syncSource.SyncController.GetSyncSetItems(dev, ENPViewTypeFilter.Organize);

            // wrap each sync set item and add it to the objects
            if (null != syncSetItems)
            {
                NPObjectContainer npoc;
                foreach (NPObject item in syncSetItems)
                {
                    npoc = new NPObjectContainer(item, this);
                    _objects.Add(npoc);
                }
            }
            this.UpdateCount();
        }
        #endregion NPSourceItem methods

        #region Sync Controller methods

        private void SyncController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "ToPhoneItems" leads to work; every other property name is ignored.
            switch (e.PropertyName)
            {
                case "ToPhoneItems":
                    RefreshObjectFromSyncSet();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Brings the list in line with dev.SyncSet in two passes. For example, with A and B listed
        /// and B and C in the sync set, C is loaded and added, A is removed, changed becomes true
        /// and the count becomes 2.
        /// </summary>
        private void RefreshObjectFromSyncSet()
        {
            NPMCItemSource parent = (this._parent as NPMCItemSource);
            INPSyncDevice dev = parent.Device;
            bool changed = false;

            if (_objects != null)
            {
                // Invoke is synchronous, so the calling thread waits until the dispatcher has run
                // the reconciliation.
                Dispatcher.Invoke(DispatcherPriority.DataBind,
                   new ThreadStart(delegate()
                   {
                       try
                       {

                           // missing stays true only when no listed container has this GUID, so only
                           // sync set entries not yet shown get added.
                           foreach (string guid in dev.SyncSet)
                           {
                               bool missing = true;

                               foreach (NPObjectContainer npoc in _objects)
                               {
                                   if (guid == npoc.Object.GUID)
                                   {
                                       missing = false;
                                       break;
                                   }
                               }

                               if (missing)
                               {
                                   // A missing GUID is loaded from the data store by GUID before
                                   // it is wrapped and placed into the collection by the base
                                   // helper.
                                   IMItem item = MDataStoreUtils.PopulateItem(guid, "Item", null);
                                   AddObjectToCollection(new NPObjectContainer(new NPObject(item), this), _objects);
                                   changed = true;
                               }
                           }

                           // After RemoveAt the index is stepped back so the element that moves
                           // into slot i is checked next: with [A, X, B] and X stale, X is removed
                           // at 1, i goes back to 0 and then 1, and B is checked.
                           for (int i = 0; i < _objects.Count; i++)
                           {
                               if (!dev.SyncSet.Contains(_objects[i].Object.GUID))
                               {
                                   _objects.RemoveAt(i--);
                                   changed = true;
                               }
                           }

                           // The count and the NameWithCount notice are raised only if an entry
                           // was added or removed.
                           if (changed)
                           {
                               UpdateCount();
                           }
                       }
                       catch (Exception ex)
                       {
                           NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                       }
                   }));
            }
            else
            {
                // With no list only the count is set, taken straight from the sync set size.
                UpdateCount(dev.SyncSet.Count);
            }
        }

        #endregion Sync Controller methods

        #region Data Store methods

        /// <summary>
        /// Gets every data store event; only items carrying a DataStoreEventType key in the
        /// datastore event namespace are acted on, and any exception is logged instead of rethrown.
        /// </summary>
        void NPMCToPhoneSourceItem_OnEvent(object eventObj)
        {
            try
            {
                IMItem evt = eventObj as IMItem;

                // if it's an event and it has the correct properties
                if ( (null != evt) && evt.Properties.KeyExists("DataStoreEventType", "http://www.nokia.com/Me2e/ns/datastore#event") )
                {
                    EMEventType eventType = (EMEventType)evt.Properties["DataStoreEventType", "http://www.nokia.com/Me2e/ns/datastore#event"];
                    IMItem item = evt.Properties["Item", "http://www.nokia.com/Me2e/ns/datastore#event"] as IMItem;

                    // Only update and delete events matter here; other event types fall through.
                    switch (eventType)
                    {
                        case EMEventType.EMUpdateEvent:
                            ItemUpdated(item);
                            break;

                        case EMEventType.EMDeleteEvent:
                            ItemDeleted(item);
                            break;

                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void ItemUpdated(IMItem item)
        {
            try
            {
                // Updates for item types that are not supported visual types are dropped before
                // the list is scanned.
                if (!NPCTHelper.Instance.IsSupportedVisualType(item))
                {
                    return;
                }
                if (_objects != null)
                {
                    // One delegate is built for the first match and reused; it reads i when the
                    // synchronous Invoke runs, so each call updates the entry found at that point.
                    ThreadStart threadStart = null;

                    // The scan goes on after a match, so every entry with this GUID gets the new
                    // item.
                    for (int i = 0; i < _objects.Count; i++)
                    {
                        // is the id of the object that the event concerns Item one of the guid's that this tab is interested in?
                        if (_objects[i].Object.GUID == item.GUID )
                        {
                            if (null == threadStart)
                            {
                                threadStart = delegate()
                                {
                                    try
                                    {
                                        _objects[i].Object.Item = item;
                                    }
                                    catch (Exception ex)
                                    {
                                        NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                                    }
                                };
                            }
                            this.Dispatcher.Invoke(DispatcherPriority.DataBind, threadStart);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
            }
        }

        private void ItemDeleted(IMItem item)
        {
            // Only link deletions are handled: a removed link from the to-phone item means its
            // target has left this list.
            if (NPCTHelper.IsLink(item))
            {
                var fromGUID = item.Properties["FromGUID", "http://sw.nokia.com/MdE"] as string;
                var toGUID = item.Properties["ToGUID", "http://sw.nokia.com/MdE"] as string;

                // Links that start at any other item are ignored.
                if ((null != _objects) && (null != _syncItem) && (fromGUID == _syncItem.GUID))
                {
                    Dispatcher.Invoke(DispatcherPriority.DataBind,
                           new ThreadStart(delegate()
                           {
                               try
                               {

                                   // Only the first entry whose GUID equals the link's ToGUID is
                                   // removed, and the count is refreshed straight away.
                                   for (int i = 0; i < _objects.Count; i++)
                                   {
                                       if (_objects[i].Object.GUID == toGUID)
                                       {
                                           // remove the item from the list
                                           _objects.RemoveAt(i);

                                           UpdateCount();
                                           break;
                                       }
                                   }
                               }
                               catch (Exception ex)
                               {
                                   NPExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
                               }
                           }));
                }
            }
        }

        /// <summary>
        /// Uses the current list size as the count.
        /// </summary>
        private void UpdateCount()
        {
            UpdateCount(this._objects.Count);
        }

        private void UpdateCount(int count)
        {
            // Stores the count, then raises NameWithCount so bindings that show the name with its
            // count refresh.
            this._itemcount = count;
            OnPropertyChanged("NameWithCount");
        }

        #endregion Data Store methods

    }
}
