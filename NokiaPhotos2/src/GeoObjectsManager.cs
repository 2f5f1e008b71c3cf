using System;
using System.Collections.Generic;
using System.Windows;
using MapWrapper;

namespace Nokia.NokiaPhotos
{
    /// <summary>
    /// Holds the geo-tagged items of the map view in their stacking order and groups them into
    /// stacks: walking the list in order, an object whose pin would overlap (closer than one pin
    /// size in both directions, in pixels at the current map view) the pin of an earlier stack
    /// head joins that stack, otherwise it heads a new stack. Only stack heads get a pin
    /// (MapItem); a head's count is the size of its stack. An object put earlier in the list
    /// (AddGeoObjBefore) therefore shows on top of its stack.
    /// </summary>
    public class GeoObjectsManager
    {
        private readonly List<GeoObject> _geoObjects = new List<GeoObject>();
        private readonly Dictionary<string, GeoObject> _byGuid = new Dictionary<string, GeoObject>();

        // Result of the last grouping: head GUID -> stack members (head first), member -> head.
        private readonly Dictionary<string, List<GeoObject>> _stacks = new Dictionary<string, List<GeoObject>>();
        private readonly Dictionary<GeoObject, GeoObject> _parents = new Dictionary<GeoObject, GeoObject>();
        private readonly List<GeoObject> _visibleHeads = new List<GeoObject>();

        private Map _map;
        private Size _viewSize;
        private Size _itemSize;
        private bool _dirty = true;

        public List<GeoObject> GeoObjects
        {
            get { return _geoObjects; }
        }

        public int GeoObjsCount
        {
            get { return _geoObjects.Count; }
        }

        public void AddGeoObj(GeoObject go)
        {
            RemoveGeoObj(go.GUID);
            _geoObjects.Add(go);
            _byGuid[go.GUID] = go;
            _dirty = true;
        }

        /// <summary>
        /// Inserts go in front of next, so that it heads the stack next belongs to; with no next
        /// (or one not held) it goes in front of all.
        /// </summary>
        public void AddGeoObjBefore(GeoObject go, GeoObject next)
        {
            RemoveGeoObj(go.GUID);
            int index = next == null ? -1 : _geoObjects.IndexOf(next);
            _geoObjects.Insert(index < 0 ? 0 : index, go);
            _byGuid[go.GUID] = go;
            _dirty = true;
        }

        public void RemoveGeoObj(GeoObject go)
        {
            if (go != null)
            {
                RemoveGeoObj(go.GUID);
            }
        }

        public void RemoveGeoObj(string guid)
        {
            GeoObject held;
            if (guid != null && _byGuid.TryGetValue(guid, out held))
            {
                _byGuid.Remove(guid);
                _geoObjects.Remove(held);
                _dirty = true;
            }
        }

        public void RemoveAllGeoObjs()
        {
            _geoObjects.Clear();
            _byGuid.Clear();
            _dirty = true;
        }

        public GeoObject GetGeoObj(string guid)
        {
            GeoObject go;
            if (guid != null && _byGuid.TryGetValue(guid, out go))
            {
                return go;
            }
            return null;
        }

        /// <summary>
        /// The head of the stack go belongs to (go itself when it heads one); null when go is not
        /// held or no map view has been given yet.
        /// </summary>
        public GeoObject GetParent(GeoObject go)
        {
            Regroup();
            GeoObject parent;
            if (go != null && _parents.TryGetValue(go, out parent))
            {
                return parent;
            }
            return null;
        }

        /// <summary>
        /// The GUIDs of the stack headed by guid, head first; empty when guid heads no stack.
        /// </summary>
        public List<string> GetStackGUIDs(string guid)
        {
            Regroup();
            List<string> guids = new List<string>();
            List<GeoObject> stack;
            if (guid != null && _stacks.TryGetValue(guid, out stack))
            {
                foreach (GeoObject go in stack)
                {
                    guids.Add(go.GUID);
                }
            }
            return guids;
        }

        /// <summary>
        /// The stack heads whose pins fall on the view (a new list the caller may change). The
        /// pins are rebuilt from this, so it groups afresh: the map page moves objects by setting
        /// their coordinates.
        /// </summary>
        public List<GeoObject> GetVisibleGeoObjs()
        {
            _dirty = true;
            Regroup();
            return new List<GeoObject>(_visibleHeads);
        }

        /// <summary>
        /// Takes the map view the stacks are worked out for: called whenever the view moved or
        /// zoomed.
        /// </summary>
        public void UpdateMapRelatedData(Map map, Size viewSize, Size itemSize)
        {
            _map = map;
            _viewSize = viewSize;
            _itemSize = itemSize;
            _dirty = true;
        }

        private void Regroup()
        {
            if (!_dirty || _map == null)
            {
                return;
            }
            _dirty = false;
            _stacks.Clear();
            _parents.Clear();
            _visibleHeads.Clear();

            List<GeoObject> heads = new List<GeoObject>();
            List<Point> headPixels = new List<Point>();
            foreach (GeoObject go in _geoObjects)
            {
                PixelCoordinates pc = _map.to_pixel(new GeoCoordinates(go.latitude, go.longitude));
                Point p = new Point(pc.x, pc.y);
                int headIndex = -1;
                for (int i = 0; i < heads.Count; i++)
                {
                    if (Math.Abs(headPixels[i].X - p.X) < _itemSize.Width && Math.Abs(headPixels[i].Y - p.Y) < _itemSize.Height)
                    {
                        headIndex = i;
                        break;
                    }
                }
                if (headIndex < 0)
                {
                    heads.Add(go);
                    headPixels.Add(p);
                    _stacks[go.GUID] = new List<GeoObject> { go };
                    _parents[go] = go;
                }
                else
                {
                    GeoObject head = heads[headIndex];
                    _stacks[head.GUID].Add(go);
                    _parents[go] = head;
                }
            }

            // A pin stands above its point and is one pin size across, so it shows when that
            // box reaches into the view.
            for (int i = 0; i < heads.Count; i++)
            {
                heads[i].count = _stacks[heads[i].GUID].Count;
                Point p = headPixels[i];
                if (p.X + _itemSize.Width / 2 >= 0 && p.X - _itemSize.Width / 2 <= _viewSize.Width
                    && p.Y >= 0 && p.Y - _itemSize.Height <= _viewSize.Height)
                {
                    _visibleHeads.Add(heads[i]);
                }
            }
        }
    }
}
