// Stand-in for the result rows of the MPlatform data store server's DISTINCT / COUNT queries (see
// DataStoreEngine.cs): a row is both an item and a property bag, and its columns are found by name
// whatever namespace the reader asks with.
using System.Collections;
using Nokia.MPlatform.MItems;

namespace MDataStoreEngine
{
    public sealed class RowItem : MItem, MEnumProperty
    {
        private readonly MEnumPropertyClass _p = new MEnumPropertyClass();

        public string GUID { get; set; }
        public string SchemaType { get; set; }
        public MEnumProperty Properties { get { return this; } }
        public bool Changed { get { return _p.Changed; } set { _p.Changed = value; } }
        public int Count { get { return _p.Count; } }

        private IMProperty Find(string name)
        {
            foreach (IMProperty p in _p)
            {
                if (p.Name == name)
                    return p;
            }
            return null;
        }

        public object this[string name, string ns]
        {
            get { IMProperty p = Find(name); return p == null ? null : p.Value; }
            set { IMProperty p = Find(name); if (p != null) p.Value = value; else _p[name, ns] = value; }
        }

        public object this[string name] { get { return this[name, null]; } }

        public bool KeyExists(string name, string ns) { return Find(name) != null; }
        public bool KeyExists(string name) { return Find(name) != null; }
        public void Add(object value, string name, string ns) { this[name, ns] = value; }

        public void Remove(string name, string ns)
        {
            IMProperty p = Find(name);
            if (p != null)
                _p.Remove(p.Name, p.Namespace);
        }

        public void SetPropertyChanged(string name, string ns, bool changed)
        {
            IMProperty p = Find(name);
            if (p != null)
                p.Changed = changed;
        }

        public IEnumerator GetEnumerator() { return _p.GetEnumerator(); }

        public MItem Clone(object nFlags = null)
        {
            RowItem r = new RowItem();
            r.GUID = GUID;
            r.SchemaType = SchemaType;
            foreach (IMProperty p in _p)
                r._p.Add(p.Value, p.Name, p.Namespace);
            return r;
        }

        public void LoadXML(string xml)
        {
            MItemClass item = new MItemClass();
            item.LoadXML(xml);
            GUID = item.GUID;
            SchemaType = item.SchemaType;
            foreach (IMProperty p in item.Properties)
                _p.Add(p.Value, p.Name, p.Namespace);
        }

        public string ToString(int indent)
        {
            return ((MItemClass)ToItem()).ToString(indent);
        }

        public override string ToString() { return ToString(0); }

        private MItem ToItem()
        {
            MItemClass item = new MItemClass();
            item.GUID = GUID;
            item.SchemaType = SchemaType;
            foreach (IMProperty p in _p)
                item.Properties.Add(p.Value, p.Name, p.Namespace);
            return item;
        }
    }
}
