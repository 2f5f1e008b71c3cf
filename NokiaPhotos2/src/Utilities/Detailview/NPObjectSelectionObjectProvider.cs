/*
 * Walks a caller's collection of objects for the detail view with an index cursor. The constructor
 * sets the start position, NextItem and PreviousItem move the cursor by one and return the new
 * item, and the Has methods tell whether such a move is possible. AddItem and RemoveItem change
 * the same collection the caller holds. Clear and Dispose only drop the reference and leave the
 * collection intact.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Nokia.NokiaPhotos.Data;


namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    public class NPObjectSelectionObjectProvider : INPDetailviewObjectProvider, IDisposable
    {
        private ObservableCollection<NPObject> _items;
        private int _selIndex = 0;

        public NPObjectSelectionObjectProvider(ObservableCollection<NPObject> selectedItems, int selectedIndex)
        {
            _items = selectedItems;
            // A negative index leaves the cursor at 0. An index past the end is kept, and
            // CurrentItem then returns null.
            if (selectedIndex >= 0)
            {
                _selIndex = selectedIndex;
            }
        }

        public NPObject CurrentItem
        {
            get
            {
                if (_items != null && _selIndex >= 0 && _selIndex < _items.Count)
                {
                    return _items[_selIndex];
                }                
                return null;
            }
        }

        public NPObject NextItem()
        {
            if (HasNextItem())
            {
                return _items[++_selIndex];
            }
            return null;
        }

        public NPObject PreviousItem()
        {
            if (HasPreviousItem())
            {
                return _items[--_selIndex];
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
                // Inserting at the cursor makes the new object current and moves the previously
                // current one to the next index.
                _items.Insert(_selIndex, obj);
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
                    // Only the first object with the same GUID is removed. The cursor does not
                    // move when an earlier entry goes: with [a,b,c] and b current, removing a
                    // leaves c current.
                    if (_items[index].GUID == obj.GUID)
                    {
                        _items.RemoveAt(index);
                        // Keeps the cursor inside the list after removing the last entry; with an
                        // empty list it stays at 0 and CurrentItem then returns null.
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
