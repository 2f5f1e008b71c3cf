/*
 * Walks an ordered list of item GUIDs for a detail view and loads each item from the data store
 * only when it is first reached. _itemGuids holds the order, _currentIndex the position, and
 * _populated caches loaded objects keyed by index. NextItem and PreviousItem move the position and
 * fill the cache through PopulateItem. AddItem and RemoveItem edit the GUID list and shift cache
 * keys through AddToEachIndex, so the keys keep matching list positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nokia.NokiaPhotos.DataStoreLib;
using Nokia.MPlatform.MItems;

namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    public class NPGUIDSelectionObjectProvider : INPDetailviewObjectProvider, IDisposable
    {
        /// <summary>
        /// These are the fields requested for each item; subclasses can supply another list through
        /// GetItemSelect.
        /// </summary>
        private const string ITEM_SELECT = "Item.Title,Item.ItemType,Item.URI,Item.ImportDate,Item.CreationDate,Item.LastModifiedDate,File.FileMissing,File.FileModifiedDate,Image.Orientation,NokiaPhotosItem.AntiClockwiseRotationSteps,MediaItem.Width,MediaItem.Height,TextNote.Text,Message.Received,Message.MessageText";

        private List<string> _itemGuids = new List<string>();
        private int _currentIndex;
        /// <summary>
        /// The cache keys are list positions, so they must be shifted whenever the GUID list is
        /// edited.
        /// </summary>
        private Dictionary<int, NPObject> _populated;

        public NPGUIDSelectionObjectProvider(List<string> selectedItems, int selectedIndex)
        {
            _itemGuids.AddRange(selectedItems);
            _currentIndex = selectedIndex;
            _populated = new Dictionary<int, NPObject>();
        }

        public NPObject CurrentItem
        {
            get
            {
                // An out-of-range index, including one into an empty list, yields null.
                if (_currentIndex < 0 || _currentIndex >= _itemGuids.Count)
                {
                    return null;
                }
                if (!IsPopulated(_currentIndex))
                {
                    return PopulateItem(_currentIndex);
                }
                else
                {
                    return _populated[_currentIndex];
                }
            }
        }

        public NPObject NextItem()
        {
            if (HasNextItem())
            {
                if (!IsPopulated(_currentIndex + 1))
                {
                    // The index is advanced before loading, so the position moves even when
                    // PopulateItem finds nothing and returns null.
                    return PopulateItem(++_currentIndex);
                }
                else
                {
                    return _populated[++_currentIndex];
                }
            }
            return null;
        }

        public NPObject PreviousItem()
        {
            if (HasPreviousItem())
            {
                if (!IsPopulated(_currentIndex - 1))
                {
                    return PopulateItem(--_currentIndex);
                }
                else
                {
                    return _populated[--_currentIndex];
                }
            }
            return null;
        }

        public bool HasNextItem()
        {
            return (_itemGuids != null && (_currentIndex + 1 < _itemGuids.Count));
        }

        public bool HasPreviousItem()
        {
            return (_itemGuids != null && ((_currentIndex - 1) >= 0));
        }

        public bool AddItem(NPObject obj)
        {
            if (_itemGuids != null)
            {
                // The new item takes the current position and becomes the current item, and every
                // item from there on moves one place later. It goes straight into the cache
                // without a store lookup.
                _itemGuids.Insert(_currentIndex, obj.GUID);
                AddToEachIndex(_currentIndex, 1);
                _populated.Add(_currentIndex, obj);
                return true;
            }
            
            return false;
        }

        public bool RemoveItem(NPObject obj)
        {
            if (_itemGuids != null)
            {
                for (int i = 0; i < _itemGuids.Count; i++)
                {
                    if (_itemGuids[i] == obj.GUID)
                    {
                        _itemGuids.RemoveAt(i);
                        _populated.Remove(i);
                        // Cache keys above the removed position move down by one. Example: with
                        // GUIDs a,b,c cached at 0,1,2, removing b drops key 1 and then moves key 2
                        // to 1, leaving a at 0 and c at 1.
                        AddToEachIndex(i + 1, -1);
                        // Keeps the position within range after removing the last item; an emptied
                        // list leaves it at 0.
                        if (_currentIndex >= _itemGuids.Count && _currentIndex > 0)
                        {
                            _currentIndex--;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        public void Clear()
        {
            _currentIndex = 0;
            _itemGuids = null;
            _populated = null;
        }

        public void Dispose()
        {
            Clear();
        }

        protected virtual string GetItemSelect()
        {
            return ITEM_SELECT;
        }

        private bool IsPopulated(int index)
        {
            if (_populated == null)
            {
                return false;
            }

            return (_populated.ContainsKey(index)
                && _populated[index] != null);
        }

        protected virtual NPObject PopulateItem(int index)
        {
            String whereClause = "Item.GUID = \"" + _itemGuids[index] + "\"";
            IMEnum items = MDataStoreUtils.DataStore.Get(GetItemSelect(), whereClause, "");

            // Only a single match that is not yet cached is stored and returned; no match, several
            // matches or an existing entry all give null.
            if (items != null && items.Count == 1 && (!_populated.ContainsKey(index)))
            {
                NPObject populatedItem = new NPObject(items[0] as IMItem);
                _populated.Add(index, populatedItem);
                return populatedItem;
            }
            return null;
        }

        /// <summary>
        /// Helper function to adjust populated values when inserting or removing 
        /// </summary>
        /// <param name="from">The index the calling function was called from.</param>
        /// <param name="add">The amount to increment each index by.</param>
        private void AddToEachIndex(int from, int add)
        {
            // Removal walks upward, so each key moves into a slot that is already vacated. The
            // bound i <= Count reaches the old last index.
            if (add < 0) //if removing
            {
                for (int i = from; i <= _itemGuids.Count; i++)
                {
                    if (_populated.ContainsKey(i))
                    {
                        NPObject obj = _populated[i];
                        _populated.Add(i + add, obj);
                        _populated.Remove(i);
                    }
                }
            }
            else //if adding
            {
                // Insertion walks downward, moving key i-1 to i so that no key is overwritten.
                // Example: with GUIDs a,b,c, b and c cached at 1 and 2, and x inserted at 1, key 2
                // moves to 3 and key 1 moves to 2; AddItem then caches x at 1.
                for (int i = _itemGuids.Count - 1; i > _currentIndex; i--)
                {
                    if (_populated.ContainsKey(i - 1))
                    {
                        NPObject obj = _populated[i - 1];
                        _populated.Add(i, obj);
                        _populated.Remove(i - 1);
                    }
                }
            }
        }
    }
}
