/*
 * A source item of type OVIItem. It stores its name and parent in base fields and keeps an object
 * list that starts empty.
 */
using System;
using System.Collections.ObjectModel;


namespace Nokia.NokiaPhotos.Data
{
    public class NPOviSourceItem : NPSourceItem
    {
        public NPOviSourceItem(string name, NPSourceItem parent)
        {
            _name = name;
            _parent = parent;
            m_eType = ENPSourceItemType.OVIItem;
        }

        public override ObservableCollection<NPObjectContainer> Objects
        {
            get 
            {
                // The list is created on first read, so Objects never returns null, even after
                // Dispose has cleared the field.
                if (_objects == null)
                {
                    _objects = new ObservableCollection<NPObjectContainer>();
                }

                return _objects;
            }
        }

        public override void Dispose(Boolean disposing)
        {
            // Only when disposing is true are the list and parent references dropped. Otherwise
            // only base cleanup runs.
            if (disposing)
            {
                if (_objects != null)
                {
                    _objects = null;
                }

                _parent = null;
            }
            base.Dispose(disposing);
        }
    }
}
