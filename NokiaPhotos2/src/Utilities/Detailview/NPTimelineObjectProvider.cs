using System;
using Nokia.MPlatform.MItems;
using Nokia.NokiaPhotos.Controllers;

namespace Nokia.NokiaPhotos.Utilities.Detailview
{
    /// <summary>
    /// Browses the items in timeline order, starting at one item (or, with none, at the
    /// timeline's last item); next and previous come from the timeline controller.
    /// </summary>
    public class NPTimelineObjectProvider : INPDetailviewObjectProvider, IDisposable
    {
        private NPTimelineController _timeline;
        private NPObject _current;

        public NPTimelineObjectProvider(NPTimelineController timeline, string startGuid)
        {
            _timeline = timeline;
            _current = ToObject(_timeline.GetCurrentItem(startGuid));
        }

        public NPObject CurrentItem
        {
            get { return _current; }
        }

        public NPObject NextItem()
        {
            if (HasNextItem())
            {
                _current = ToObject(_timeline.GetNextItem(_current.GUID));
                return _current;
            }
            return null;
        }

        public NPObject PreviousItem()
        {
            if (HasPreviousItem())
            {
                _current = ToObject(_timeline.GetPreviousItem(_current.GUID));
                return _current;
            }
            return null;
        }

        public bool HasNextItem()
        {
            return _timeline != null && _current != null && _timeline.GetNextItem(_current.GUID) != null;
        }

        public bool HasPreviousItem()
        {
            return _timeline != null && _current != null && _timeline.GetPreviousItem(_current.GUID) != null;
        }

        /// <summary>
        /// A new item becomes the current one; the timeline shows it once the data layer reports it.
        /// </summary>
        public bool AddItem(NPObject obj)
        {
            _current = obj;
            return true;
        }

        /// <summary>
        /// The current item is replaced by its neighbour in the timeline, the next one first.
        /// </summary>
        public bool RemoveItem(NPObject obj)
        {
            if (_current == null || obj.GUID != _current.GUID)
                return false;
            IMItem neighbour = _timeline.GetNextItem(obj.GUID) ?? _timeline.GetPreviousItem(obj.GUID);
            _current = ToObject(neighbour);
            return true;
        }

        public void Clear()
        {
            _timeline = null;
            _current = null;
        }

        public void Dispose()
        {
            Clear();
        }

        private static NPObject ToObject(IMItem item)
        {
            return item != null ? new NPObject(item) : null;
        }
    }
}
