// Stand-in for the outside COM type library Nokia.MPlatform.MItems (the MPlatform item model):
// an item is a GUID, a schema type and a property bag keyed by (name, namespace); an enum is an
// ordered, optionally keyed list. Items and enums write and read themselves as XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace Nokia.MPlatform.MItems
{
    public interface IMProperty
    {
        string Name { get; }
        string Namespace { get; }
        object Value { get; set; }
        bool Changed { get; set; }
    }

    public interface MProperty : IMProperty
    {
    }

    public interface IMEnumProperty : IEnumerable
    {
        object this[string name, string ns] { get; set; }
        object this[string name] { get; }
        int Count { get; }
        bool Changed { get; set; }
        bool KeyExists(string name, string ns);
        bool KeyExists(string name);
        void Add(object value, string name, string ns);
        void Remove(string name, string ns);
        void SetPropertyChanged(string name, string ns, bool changed);
    }

    public interface MEnumProperty : IMEnumProperty
    {
    }

    public interface IMItem
    {
        string GUID { get; set; }
        string SchemaType { get; set; }
        bool Changed { get; set; }
        MEnumProperty Properties { get; }
        MItem Clone(object nFlags = null);
        void LoadXML(string xml);
        string ToString(int indent);
    }

    [ComImport, Guid("5B1E3A10-1D2B-4C5A-9F00-0000000000A1"), CoClass(typeof(MItemClass))]
    public interface MItem : IMItem
    {
    }

    public interface IMEnum : IEnumerable
    {
        int Count { get; }
        object this[object indexOrKey] { get; set; }
        void Add(object item, object key = null);
        void AddAll(IMEnum other);
        void Clear();
        void Remove(object indexOrItem);
        bool KeyExists(object key);
        string ToString(int indent);
    }

    [ComImport, Guid("5B1E3A10-1D2B-4C5A-9F00-0000000000A2"), CoClass(typeof(MEnumClass))]
    public interface MEnum : IMEnum
    {
    }

    public class MPropertyClass : MProperty
    {
        private object _value;

        public MPropertyClass(string name, string ns, object value)
        {
            Name = name;
            Namespace = ns ?? "";
            _value = value;
        }

        public string Name { get; private set; }
        public string Namespace { get; private set; }
        public bool Changed { get; set; }

        public object Value
        {
            get { return _value; }
            set { _value = value; Changed = true; }
        }
    }

    public class MEnumPropertyClass : MEnumProperty
    {
        private readonly List<MPropertyClass> _list = new List<MPropertyClass>();
        private bool _changed;

        private MPropertyClass Find(string name, string ns)
        {
            ns = ns ?? "";
            foreach (MPropertyClass p in _list)
            {
                if (p.Name == name && p.Namespace == ns)
                    return p;
            }
            return null;
        }

        private MPropertyClass FindByName(string name)
        {
            foreach (MPropertyClass p in _list)
            {
                if (p.Name == name)
                    return p;
            }
            return null;
        }

        public object this[string name, string ns]
        {
            get { MPropertyClass p = Find(name, ns); return p == null ? null : p.Value; }
            set
            {
                MPropertyClass p = Find(name, ns);
                if (p == null)
                {
                    p = new MPropertyClass(name, ns, value);
                    _list.Add(p);
                }
                p.Value = value;
                _changed = true;
            }
        }

        public object this[string name]
        {
            get { MPropertyClass p = FindByName(name); return p == null ? null : p.Value; }
        }

        public int Count { get { return _list.Count; } }

        public bool Changed
        {
            get
            {
                if (_changed) return true;
                foreach (MPropertyClass p in _list)
                    if (p.Changed) return true;
                return false;
            }
            set
            {
                _changed = value;
                foreach (MPropertyClass p in _list)
                    p.Changed = value;
            }
        }

        public bool KeyExists(string name, string ns) { return Find(name, ns) != null; }

        public bool KeyExists(string name) { return FindByName(name) != null; }

        public void Add(object value, string name, string ns) { this[name, ns] = value; }

        public void Remove(string name, string ns)
        {
            MPropertyClass p = Find(name, ns);
            if (p != null)
            {
                _list.Remove(p);
                _changed = true;
            }
        }

        public void SetPropertyChanged(string name, string ns, bool changed)
        {
            MPropertyClass p = Find(name, ns);
            if (p != null)
                p.Changed = changed;
        }

        public IEnumerator GetEnumerator() { return new List<MPropertyClass>(_list).GetEnumerator(); }
    }

    public class MItemClass : MItem
    {
        private MEnumPropertyClass _properties = new MEnumPropertyClass();
        private bool _changed;

        public string GUID { get; set; }
        public string SchemaType { get; set; }
        public MEnumProperty Properties { get { return _properties; } }

        public bool Changed
        {
            get { return _changed || _properties.Changed; }
            set { _changed = value; _properties.Changed = value; }
        }

        public MItem Clone(object nFlags = null)
        {
            MItemClass copy = new MItemClass();
            copy.GUID = GUID;
            copy.SchemaType = SchemaType;
            foreach (MPropertyClass p in _properties)
                copy._properties.Add(MItemXml.CloneValue(p.Value), p.Name, p.Namespace);
            copy.Changed = Changed;
            return copy;
        }

        public void LoadXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            MItemXml.ReadItem(doc.DocumentElement, this);
        }

        public void LoadFrom(XmlElement element)
        {
            _properties = new MEnumPropertyClass();
            GUID = element.HasAttribute("GUID") ? element.GetAttribute("GUID") : null;
            SchemaType = element.HasAttribute("SchemaType") ? element.GetAttribute("SchemaType") : null;
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement p = node as XmlElement;
                if (p != null && p.Name == "Property")
                    _properties.Add(MItemXml.ReadValue(p), p.GetAttribute("Name"), p.GetAttribute("Namespace"));
            }
            Changed = false;
        }

        public string ToString(int indent)
        {
            return MItemXml.Write(w => MItemXml.WriteItem(w, this), indent);
        }

        public override string ToString() { return ToString(0); }
    }

    public class MEnumClass : MEnum
    {
        private readonly List<object> _items = new List<object>();
        private readonly List<object> _keys = new List<object>();

        public int Count { get { return _items.Count; } }

        public object this[object indexOrKey]
        {
            get
            {
                if (indexOrKey is int || indexOrKey is short || indexOrKey is long)
                    return _items[Convert.ToInt32(indexOrKey)];
                int i = _keys.IndexOf(indexOrKey);
                return i < 0 ? null : _items[i];
            }
            set
            {
                int i = indexOrKey is int || indexOrKey is short || indexOrKey is long ? Convert.ToInt32(indexOrKey) : _keys.IndexOf(indexOrKey);
                if (i < 0)
                    Add(value, indexOrKey);
                else
                    _items[i] = value;
            }
        }

        public void Add(object item, object key = null)
        {
            if (key == Type.Missing)
                key = null;
            _items.Add(item);
            _keys.Add(key);
        }

        public void AddAll(IMEnum other)
        {
            MEnumClass o = other as MEnumClass;
            if (o != null)
            {
                for (int i = 0; i < o._items.Count; i++)
                    Add(o._items[i], o._keys[i]);
            }
            else if (other != null)
            {
                foreach (object x in other)
                    Add(x);
            }
        }

        public void Clear()
        {
            _items.Clear();
            _keys.Clear();
        }

        public void Remove(object indexOrItem)
        {
            int i = indexOrItem is int ? (int)indexOrItem : _keys.IndexOf(indexOrItem);
            if (i < 0)
                i = _items.IndexOf(indexOrItem);
            if (i >= 0 && i < _items.Count)
            {
                _items.RemoveAt(i);
                _keys.RemoveAt(i);
            }
        }

        public bool KeyExists(object key) { return key != null && _keys.Contains(key); }

        public string ToString(int indent)
        {
            return MItemXml.Write(w => MItemXml.WriteEnum(w, this), indent);
        }

        public override string ToString() { return ToString(0); }

        public IEnumerator GetEnumerator() { return new List<object>(_items).GetEnumerator(); }

        internal object KeyAt(int i) { return _keys[i]; }
    }

    /// <summary>The XML form of items, enums and property values.</summary>
    internal static class MItemXml
    {
        public static string Write(Action<XmlWriter> body, int indent)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = indent > 0;
            settings.IndentChars = new string(' ', Math.Max(indent, 0));
            using (XmlWriter w = XmlWriter.Create(sb, settings))
                body(w);
            return sb.ToString();
        }

        public static void WriteItem(XmlWriter w, IMItem item)
        {
            w.WriteStartElement("Item");
            if (item.GUID != null) w.WriteAttributeString("GUID", item.GUID);
            if (item.SchemaType != null) w.WriteAttributeString("SchemaType", item.SchemaType);
            foreach (IMProperty p in item.Properties)
            {
                w.WriteStartElement("Property");
                w.WriteAttributeString("Name", p.Name);
                w.WriteAttributeString("Namespace", p.Namespace);
                WriteValue(w, p.Value);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        public static void WriteEnum(XmlWriter w, IMEnum e)
        {
            w.WriteStartElement("Enum");
            MEnumClass ec = e as MEnumClass;
            int i = 0;
            foreach (object x in e)
            {
                w.WriteStartElement("Entry");
                object key = ec == null ? null : ec.KeyAt(i);
                if (key != null) w.WriteAttributeString("Key", Convert.ToString(key, CultureInfo.InvariantCulture));
                WriteValue(w, x);
                w.WriteEndElement();
                i++;
            }
            w.WriteEndElement();
        }

        private static void WriteValue(XmlWriter w, object v)
        {
            if (v == null || v == DBNull.Value)
            {
                w.WriteAttributeString("Type", "Null");
            }
            else if (v is IMItem)
            {
                w.WriteAttributeString("Type", "Item");
                WriteItem(w, (IMItem)v);
            }
            else if (v is IMEnum)
            {
                w.WriteAttributeString("Type", "Enum");
                WriteEnum(w, (IMEnum)v);
            }
            else if (v is IMEnumProperty)
            {
                MItemClass holder = new MItemClass();
                foreach (IMProperty p in (IMEnumProperty)v)
                    holder.Properties.Add(p.Value, p.Name, p.Namespace);
                w.WriteAttributeString("Type", "Properties");
                WriteItem(w, holder);
            }
            else if (v is DateTime)
            {
                w.WriteAttributeString("Type", "DateTime");
                w.WriteString(((DateTime)v).ToString("o", CultureInfo.InvariantCulture));
            }
            else if (v is byte[])
            {
                w.WriteAttributeString("Type", "Bytes");
                w.WriteString(Convert.ToBase64String((byte[])v));
            }
            else
            {
                w.WriteAttributeString("Type", v.GetType().FullName);
                w.WriteString(Convert.ToString(v, CultureInfo.InvariantCulture));
            }
        }

        public static void ReadItem(XmlElement element, MItemClass item)
        {
            item.LoadFrom(element);
        }

        public static object ReadValue(XmlElement e)
        {
            string type = e.GetAttribute("Type");
            XmlElement child = null;
            foreach (XmlNode n in e.ChildNodes)
            {
                if (n is XmlElement) { child = (XmlElement)n; break; }
            }
            switch (type)
            {
                case "Null":
                    return null;
                case "Item":
                    {
                        MItemClass item = new MItemClass();
                        item.LoadFrom(child);
                        return item;
                    }
                case "Properties":
                    {
                        MItemClass holder = new MItemClass();
                        holder.LoadFrom(child);
                        return holder.Properties;
                    }
                case "Enum":
                    {
                        MEnumClass en = new MEnumClass();
                        foreach (XmlNode n in child.ChildNodes)
                        {
                            XmlElement entry = n as XmlElement;
                            if (entry == null) continue;
                            en.Add(ReadValue(entry), entry.HasAttribute("Key") ? entry.GetAttribute("Key") : null);
                        }
                        return en;
                    }
                case "DateTime":
                    return DateTime.Parse(e.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "Bytes":
                    return Convert.FromBase64String(e.InnerText);
                case "":
                case "System.String":
                    return e.InnerText;
                default:
                    Type t = Type.GetType(type);
                    return t == null ? e.InnerText : Convert.ChangeType(e.InnerText, t, CultureInfo.InvariantCulture);
            }
        }

        public static object CloneValue(object v)
        {
            IMItem item = v as IMItem;
            if (item != null)
                return item.Clone();
            MEnumClass en = v as MEnumClass;
            if (en != null)
            {
                MEnumClass copy = new MEnumClass();
                for (int i = 0; i < en.Count; i++)
                    copy.Add(CloneValue(en[i]), en.KeyAt(i));
                return copy;
            }
            return v;
        }
    }
}
