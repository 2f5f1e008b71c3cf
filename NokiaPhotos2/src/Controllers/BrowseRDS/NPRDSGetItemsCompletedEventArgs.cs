/*
 * Holds the result of an asynchronous operation: a collection of objects and a storage object,
 * plus the error, cancel flag and user state kept by the base class. Both getters first call
 * RaiseExceptionIfNecessary. Reading them after a failed or canceled operation therefore throws
 * instead of returning the stored values.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.NPSyncLib;

namespace Nokia.NokiaPhotos.Controllers.BrowseRDS
{
    public class NPRDSGetItemsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private ObservableCollection<NPObject> _items;
        private INPStorage _device;

        public NPRDSGetItemsCompletedEventArgs(ObservableCollection<NPObject> items, INPStorage device,
            Exception e, bool canceled, object state)
            : base(e, canceled, state)
        {
            _items = items;
            _device = device;
        } //end constructor

        public ObservableCollection<NPObject> Items
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return _items;
            }
        }

        public INPStorage Device
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return _device;
            }
        }
    }
}
