/*
 * Gives the detail view a cursor over a collection of object containers and returns the object
 * held by each container. It moves, adds and removes the same way as
 * NPObjectSelectionObjectProvider. New objects, however, are wrapped in a container with a null
 * source, and removal compares the wrapped object's GUID.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Data;

namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    public class NPOrganizeSelectionObjectProvider : INPDetailviewObjectProvider, IDisposable
    {
        private ObservableCollection<NPObjectContainer> _items;
        private int _selIndex = 0;

        public NPOrganizeSelectionObjectProvider(ObservableCollection<NPObjectContainer> selectedItems, int selectedIndex)
        {
            _items = selectedItems;
            if (selectedIndex >= 0)
            {
                _selIndex = selectedIndex;
            }         
        }

        public NPObject CurrentItem
        {
            get
            {
                //return null if there is nothing selected
                if (_items != null && _selIndex < _items.Count)
                {
                    // No lower-bound check is needed: the constructor ignores negative indices,
                    // and neither removal nor PreviousItem ever takes the cursor below 0.
                    return _items[_selIndex].Object;
                }                
                return null;
            }
        }

        public NPObject NextItem()
        {
            if (HasNextItem())
            {
                return _items[++_selIndex].Object;
            }
            return null;
        }

        public NPObject PreviousItem()
        {
            if (HasPreviousItem())
            {
                return _items[--_selIndex].Object;
            }
            return null;
        }

        public bool HasNextItem()
        {
            return (_items != null && _selIndex + 1 < _items.Count);
        }

        public bool HasPreviousItem()
        {
            return (_items != null && _selIndex - 1 >= 0);
        }

        public bool AddItem(NPObject obj)
        {
            if (_items != null)
            {
                // The container gets no owning source item. The new object becomes current at the
                // cursor position, and the old current one shifts up by one.
                _items.Insert(_selIndex, new NPObjectContainer(obj, null));
                return true;
            }
            return false;
        }

        public bool RemoveItem(NPObject obj)
        {
            if (_items != null)
            {
                for (int index = 0; index < _items.Count; ++index)
                {
                    // Only the first container whose object has the same GUID is removed. Earlier
                    // removals do not move the cursor, so the current object can change.
                    if (_items[index].Object.GUID == obj.GUID)
                    {
                        _items.RemoveAt(index);
                        // With [a,b] and b current, removing b leaves a current. Removing the only
                        // item keeps the cursor at 0 with nothing current.
                        if (_selIndex >= _items.Count && _selIndex > 0)
                        {
                            _selIndex--;
                        }
                        return true;
                    }
                }              
            }
            return false;
        }

        public void Clear()
        {
            _items = null;
            _selIndex = 0;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
