/*
 * Base for source items backed by a synchronizable device. The constructor stores the controller
 * and the device and names the item after the device. It also subscribes to the controller's
 * SynchronizationStarting event through a virtual handler and to its PropertyChanged event. Filter
 * changes, item deletions and disposal are passed on to each child in _subitems. A change to the
 * controller's IsSynchronizing is raised again under both synchronizing properties. Dispose
 * detaches both subscriptions; without it, the controller keeps the item reachable.
 */
using System.Collections.ObjectModel;
using MDataStore = Nokia.MPlatform.MDataStore;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Controllers.BrowseRDS;
using Contracts = System.Diagnostics.Contracts;
using Nokia.NokiaPhotos.Controllers.DataStoreFilters;
using Nokia.NokiaPhotos.NPSyncLib;
using System.ComponentModel;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Data
{
    public abstract class NPMCItemSource : NPSourceItem, INPSynchronizationSourceItem
    {
        protected Nokia.NokiaPhotos.Controllers.NPSyncController _controller;
        protected Nokia.NokiaPhotos.NPSyncLib.INPSyncDevice _device;
        /// <summary>
        /// Child source items; each one receives filter changes, deletions and disposal. It is null
        /// after Dispose.
        /// </summary>
        protected ObservableCollection<NPSourceItem> _subitems;

        public NPMCItemSource(NPSyncController controller, INPSyncDevice device)
        {
            _controller = controller;
            // Subscribes the virtual handler, so a derived class's override is the one called when
            // the event fires.
            _controller.SynchronizationStarting += _controller_SynchronizationStarting;
            _device = device;
            _subitems = new ObservableCollection<NPSourceItem>();
            _objects = null;
            controller.PropertyChanged += new PropertyChangedEventHandler(issync_PropertyChanged);
            _name = device.Name;
            _location = _name;
            m_eType = ENPSourceItemType.LifeblogMobile;
        }

        public override void FilterChanged()
        {
            if (_subitems != null)
            {
                foreach (NPSourceItem item in _subitems)
                {
                    // Each child drops its objects so that they are rebuilt under the new filter.
                    item.InvalidateObjects();
                }
            }
        }

        public override void ItemsDeleted(IMEnum deletedItems)
        {
            if (_subitems != null)
            {
                foreach (NPSourceItem item in _subitems)
                {
                    item.ItemsDeleted(deletedItems);
                }
            }
        }

        public override ObservableCollection<NPSourceItem> SubItems
        {
            get
            {
                return _subitems;
            }
        }

        public override bool IsSynchronizing
        {
            get
            {
                return _controller.IsSynchronizing;
            }
        }

        public override bool IsDeviceSynchronizing
        {
            get
            {
                return _controller.IsDeviceSynchronizing(_device);
            }
        }

        public virtual bool Synchronize()
        {
            // Requests a sync only when this device is not already synchronizing; returns true
            // whether or not one was started.
            if (!IsDeviceSynchronizing)
            {
                _controller.Synchronize(this.Device);
            }

            return true;
        }

        public NPSyncLib.INPSyncDevice Device
        {
            get { return _device; }
            set { _device = value; }
        }

        public Controllers.NPSyncController SyncController
        {
            get { return _controller; }
        }

        protected void issync_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Both names are raised because IsDeviceSynchronizing is also read from the same
            // controller.
            if (args.PropertyName == "IsSynchronizing")
            {
                OnPropertyChanged("IsSynchronizing");
                OnPropertyChanged("IsDeviceSynchronizing");
            }
        }

        protected virtual bool _controller_SynchronizationStarting(INPSyncDevice dev)
        {
            return true;
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_subitems != null)
                {
                    foreach (NPSourceItem item in _subitems)
                    {
                        item.Dispose(disposing);
                    }
                    _subitems = null;
                }
                if (_controller != null)
                {
                    _controller.SynchronizationStarting -= _controller_SynchronizationStarting;
                    // Removing a newly created delegate works because delegate equality compares
                    // the target and the method.
                    _controller.PropertyChanged -= new PropertyChangedEventHandler(issync_PropertyChanged);
                    _controller = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
