// Stands in for the legacy-store enumeration COM library (LBEnumLib): an ordered list of objects.
using System.Collections.Generic;

namespace LBEnumLib
{
    public interface ILBObjectEnum
    {
        int GetCount();
        /// <summary>The object at the index, or null when the index is out of range.</summary>
        object GetAt(int index);
        void Add(object item);
        void Remove(int index);
    }

    public interface LBNormalObjectEnum : ILBObjectEnum
    {
    }

    public class LBNormalObjectEnumClass : LBNormalObjectEnum
    {
        readonly List<object> _items = new List<object>();

        public int GetCount() { return _items.Count; }
        public object GetAt(int index) { return index >= 0 && index < _items.Count ? _items[index] : null; }
        public void Add(object item) { _items.Add(item); }
        public void Remove(int index) { _items.RemoveAt(index); }
    }

    /// <summary>The enumeration the weblog post dialog fills with post objects; the same list.</summary>
    public class LBValueObjectEnumClass : LBNormalObjectEnumClass
    {
    }
}
