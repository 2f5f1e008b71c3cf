// Stand-in for the MPlatform data store server's query language (see DataStoreEngine.cs):
// field lists (T, T*, T.F, COUNT(T.F), DISTINCT ...), conditions (=, !=, <, <=, >, >=, IN (...),
// LIKE, ISNULL, AND, OR, NOT, parentheses, COLLATE, LINKS FROM|TO T AS a WHERE ...) and clauses
// (GROUP BY, ORDER BY ... ASC|DESC, LIMIT, OFFSET), evaluated over the store's items. Strings are
// quoted with " or '; \\, \" and \' are escapes, any other backslash is kept as it is.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Nokia.MPlatform.MItems;

namespace MDataStoreEngine
{
    /// <summary>Schema knowledge: which namespace a schema type's fields live in, and the type tree.</summary>
    public static class Schema
    {
        private static readonly Dictionary<string, string> s_parent = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Image", "MediaItem" }, { "Video", "MediaItem" }, { "Audio", "MediaItem" }, { "MediaItem", "File" },
            { "LocationTag", "Tag" },
        };

        private static readonly Dictionary<string, string> s_ns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Item", DataStoreEngine.MdeNs }, { "Link", DataStoreEngine.MdeNs }, { "Album", DataStoreEngine.MdeNs },
            { "Tag", DataStoreEngine.MdeNs }, { "Image", DataStoreEngine.MdeNs }, { "Video", DataStoreEngine.MdeNs },
            { "Audio", DataStoreEngine.MdeNs }, { "MediaItem", DataStoreEngine.MdeNs }, { "Message", DataStoreEngine.MdeNs },
            { "LocationContext", DataStoreEngine.MdeNs }, { "CalendarContext", DataStoreEngine.MdeNs },
            { "ContactContext", DataStoreEngine.MdeNs }, { "WebFeed", DataStoreEngine.MdeNs },
            { "File", DataStoreEngine.DatastoreNs },
            { "GeoCoordinates", "http://www.w3.org/2003/01/geo/wgs84_pos#" },
            { "NokiaPhotosItem", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos" },
            { "LocationTag", "http://www.nokia.com/nokiaphotos/ns/nokiaphotos" },
            { "SearchKeyword", "http://www.nokia.com/nokiaphotos/ns/nokiaphotossearch" },
        };

        /// <summary>Types that any item may carry besides its own: present when it has a property in their namespace.</summary>
        private static readonly string[] s_mixins = { "GeoCoordinates", "NokiaPhotosItem", "File" };

        public static string NamespaceOf(string type)
        {
            string ns;
            return type != null && s_ns.TryGetValue(type, out ns) ? ns : null;
        }

        /// <summary>True when the item is of the type (or a subtype), or carries it as a mixin.</summary>
        public static bool HasType(IMItem item, string type)
        {
            if (type == null)
                return true;
            string st = item.SchemaType ?? "Item";
            if (string.Equals(type, "Item", StringComparison.OrdinalIgnoreCase))
                return !string.Equals(st, "Link", StringComparison.OrdinalIgnoreCase);
            for (string t = st; t != null; t = s_parent.ContainsKey(t) ? s_parent[t] : null)
            {
                if (string.Equals(t, type, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            string ns = NamespaceOf(type);
            if (ns != null && Array.IndexOf(s_mixins, type) >= 0)
            {
                foreach (IMProperty p in item.Properties)
                {
                    if (p.Namespace == ns)
                        return true;
                }
            }
            return false;
        }

        /// <summary>The value of field T.F of an item: F in T's namespace, else F in any namespace when the item is a T.</summary>
        public static object FieldValue(IMItem item, string type, string name)
        {
            if (name == null)
                return item.GUID;
            if (name == "GUID")
                return item.GUID;
            string ns = NamespaceOf(type);
            if (ns != null && item.Properties.KeyExists(name, ns))
                return item.Properties[name, ns];
            if (ns != null && !HasType(item, type))
                return null;
            foreach (IMProperty p in item.Properties)
            {
                if (p.Name == name)
                    return p.Value;
            }
            return null;
        }
    }

    internal sealed class Query
    {
        private sealed class Ref { public string Qualifier; public string Name; }
        private sealed class Field { public bool Count; public Ref Ref; public string Key; }
        private sealed class OrderKey { public Ref Ref; public bool Desc; public bool NoCase; }

        private sealed class Ctx
        {
            public IMItem X;
            public Dictionary<string, KeyValuePair<string, IMItem>> Aliases = new Dictionary<string, KeyValuePair<string, IMItem>>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, MItemClass> Items;
            public Dictionary<string, List<IMItem>> ByFrom, ByTo;
        }

        private sealed class Operand
        {
            public Func<Ctx, object> Eval;
            public bool NoCase;
        }

        private bool _distinct;
        private readonly List<Field> _fields = new List<Field>();
        private Func<Ctx, bool> _where;
        private readonly List<Ref> _groupBy = new List<Ref>();
        private readonly List<OrderKey> _orderBy = new List<OrderKey>();
        private int _limit = -1, _offset;
        private Lexer _l;

        public static Query Parse(string fields, string where, string order)
        {
            Query q = new Query();
            q._l = new Lexer(fields);
            q.ParseFields();
            if (where.Trim().Length > 0)
            {
                q._l = new Lexer(where);
                q._where = q.ParseOr();
                q._l.ExpectEnd();
            }
            q._l = new Lexer(order);
            q.ParseClauses();
            return q;
        }

        // ----------------------------------------------------------------- parsing

        private void ParseFields()
        {
            if (_l.IsWord("DISTINCT"))
            {
                _l.Next();
                _distinct = true;
            }
            do
            {
                Field f = new Field();
                if (_l.IsWord("COUNT") && _l.IsSym("(", 1))
                {
                    _l.Next();
                    _l.Next();
                    f.Count = true;
                    f.Ref = _l.IsSym("*") ? Star() : ParseRef();
                    _l.ExpectSym(")");
                    f.Key = "COUNT(" + (f.Ref.Qualifier == null ? "*" : f.Ref.Qualifier + (f.Ref.Name == null ? "" : "." + f.Ref.Name)) + ")";
                }
                else
                {
                    f.Ref = ParseRef();
                    f.Key = f.Ref.Name ?? "GUID";
                }
                _fields.Add(f);
            } while (_l.TrySym(","));
            _l.ExpectEnd();
        }

        private Ref Star()
        {
            _l.Next();
            return new Ref();
        }

        private Ref ParseRef()
        {
            string first = _l.ExpectIdent();
            Ref r = new Ref();
            if (_l.TrySym("."))
            {
                r.Qualifier = first;
                r.Name = _l.ExpectIdent();
            }
            else
            {
                r.Qualifier = first.TrimEnd('*');
            }
            return r;
        }

        private void ParseClauses()
        {
            while (!_l.AtEnd)
            {
                if (_l.IsWord("GROUP"))
                {
                    _l.Next();
                    _l.ExpectWord("BY");
                    do _groupBy.Add(ParseRef()); while (_l.TrySym(","));
                }
                else if (_l.IsWord("ORDER"))
                {
                    _l.Next();
                    _l.ExpectWord("BY");
                    do
                    {
                        OrderKey k = new OrderKey { Ref = ParseRef() };
                        if (_l.IsWord("COLLATE"))
                        {
                            _l.Next();
                            k.NoCase = _l.ExpectIdent().IndexOf("NoCase", StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                        if (_l.IsWord("ASC"))
                            _l.Next();
                        else if (_l.IsWord("DESC"))
                        {
                            _l.Next();
                            k.Desc = true;
                        }
                        _orderBy.Add(k);
                    } while (_l.TrySym(","));
                }
                else if (_l.IsWord("LIMIT"))
                {
                    _l.Next();
                    _limit = Convert.ToInt32(_l.ExpectNumber(), CultureInfo.InvariantCulture);
                }
                else if (_l.IsWord("OFFSET"))
                {
                    _l.Next();
                    _offset = Convert.ToInt32(_l.ExpectNumber(), CultureInfo.InvariantCulture);
                }
                else
                {
                    throw _l.Error("GROUP BY, ORDER BY, LIMIT or OFFSET expected");
                }
            }
        }

        private Func<Ctx, bool> ParseOr()
        {
            Func<Ctx, bool> left = ParseAnd(false);
            while (_l.IsWord("OR"))
            {
                _l.Next();
                Func<Ctx, bool> a = left, b = ParseAnd(false);
                left = c => a(c) || b(c);
            }
            return left;
        }

        /// <summary>An AND chain; the condition of a link clause stops before "AND LINKS", which starts the next clause.</summary>
        private Func<Ctx, bool> ParseAnd(bool stopAtLinks)
        {
            Func<Ctx, bool> left = ParseFactor();
            while (_l.IsWord("AND"))
            {
                if (stopAtLinks && _l.IsWord("LINKS", 1))
                    break;
                _l.Next();
                Func<Ctx, bool> a = left, b = ParseFactor();
                left = c => a(c) && b(c);
            }
            return left;
        }

        private Func<Ctx, bool> ParseFactor()
        {
            if (_l.IsWord("NOT"))
            {
                _l.Next();
                Func<Ctx, bool> f = ParseFactor();
                return c => !f(c);
            }
            if (_l.TrySym("("))
            {
                Func<Ctx, bool> e = ParseOr();
                _l.ExpectSym(")");
                return e;
            }
            if (_l.IsWord("LINKS"))
                return ParseLinks();

            Operand lhs = ParseOperand();
            bool not = false;
            if (_l.IsWord("ISNULL"))
            {
                _l.Next();
                return c => lhs.Eval(c) == null;
            }
            if (_l.IsWord("NOTNULL"))
            {
                _l.Next();
                return c => lhs.Eval(c) != null;
            }
            if (_l.IsWord("IS"))
            {
                _l.Next();
                if (_l.IsWord("NOT"))
                {
                    _l.Next();
                    not = true;
                }
                _l.ExpectWord("NULL");
                return c => (lhs.Eval(c) == null) != not;
            }
            if (_l.IsWord("NOT"))
            {
                _l.Next();
                not = true;
            }
            if (_l.IsWord("IN"))
            {
                _l.Next();
                _l.ExpectSym("(");
                List<Operand> list = new List<Operand>();
                if (!_l.IsSym(")"))
                {
                    do list.Add(ParseOperand()); while (_l.TrySym(","));
                }
                _l.ExpectSym(")");
                return c =>
                {
                    object v = lhs.Eval(c);
                    foreach (Operand o in list)
                    {
                        if (Compare(v, o.Eval(c), lhs.NoCase || o.NoCase) == 0)
                            return !not;
                    }
                    return not && v != null;
                };
            }
            if (_l.IsWord("LIKE"))
            {
                _l.Next();
                Operand pat = ParseOperand();
                return c =>
                {
                    object v = lhs.Eval(c), p = pat.Eval(c);
                    if (v == null || p == null)
                        return false;
                    string rx = "^" + Regex.Escape(Convert.ToString(p, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(Convert.ToString(v, CultureInfo.InvariantCulture), rx, RegexOptions.IgnoreCase | RegexOptions.Singleline) != not;
                };
            }
            if (not)
                throw _l.Error("IN or LIKE expected after NOT");
            string op = _l.ExpectSym("=", "==", "!=", "<>", "<", "<=", ">", ">=");
            Operand rhs = ParseOperand();
            return c =>
            {
                int? r = Compare(lhs.Eval(c), rhs.Eval(c), lhs.NoCase || rhs.NoCase);
                if (r == null)
                    return false;
                switch (op)
                {
                    case "=": case "==": return r == 0;
                    case "!=": case "<>": return r != 0;
                    case "<": return r < 0;
                    case "<=": return r <= 0;
                    case ">": return r > 0;
                    default: return r >= 0;
                }
            };
        }

        /// <summary>
        /// LINKS FROM T AS a WHERE cond: a link a -> X exists with cond; LINKS TO T AS a WHERE cond: a
        /// link X -> a exists with cond. Fields not qualified by the alias still refer to X.
        /// </summary>
        private Func<Ctx, bool> ParseLinks()
        {
            _l.Next();
            bool from;
            if (_l.IsWord("FROM"))
                from = true;
            else if (_l.IsWord("TO"))
                from = false;
            else
                throw _l.Error("FROM or TO expected after LINKS");
            _l.Next();
            string type = _l.ExpectIdent().TrimEnd('*');
            _l.ExpectWord("AS");
            string alias = _l.ExpectIdent();
            _l.ExpectWord("WHERE");
            Func<Ctx, bool> cond = ParseAnd(true);
            return c =>
            {
                List<IMItem> links;
                if (c.X.GUID == null || !(from ? c.ByTo : c.ByFrom).TryGetValue(c.X.GUID, out links))
                    return false;
                KeyValuePair<string, IMItem> saved;
                bool hadAlias = c.Aliases.TryGetValue(alias, out saved);
                try
                {
                    foreach (IMItem link in links)
                    {
                        object otherGuid = link.Properties[from ? "FromGUID" : "ToGUID", DataStoreEngine.MdeNs];
                        MItemClass other;
                        if (otherGuid == null || !c.Items.TryGetValue(otherGuid.ToString(), out other) || !Schema.HasType(other, type))
                            continue;
                        c.Aliases[alias] = new KeyValuePair<string, IMItem>(type, other);
                        if (cond(c))
                            return true;
                    }
                    return false;
                }
                finally
                {
                    if (hadAlias)
                        c.Aliases[alias] = saved;
                    else
                        c.Aliases.Remove(alias);
                }
            };
        }

        private Operand ParseOperand()
        {
            Operand o = new Operand();
            Token t = _l.Peek();
            if (t.Kind == TokenKind.String || t.Kind == TokenKind.Number)
            {
                _l.Next();
                object v = t.Value;
                o.Eval = c => v;
            }
            else if (t.Kind == TokenKind.Ident && (_l.IsWord("TRUE") || _l.IsWord("FALSE")))
            {
                _l.Next();
                object v = _l.Prev.Text.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                o.Eval = c => v;
            }
            else if (t.Kind == TokenKind.Ident && _l.IsWord("NULL"))
            {
                _l.Next();
                o.Eval = c => null;
            }
            else if (t.Kind == TokenKind.Ident)
            {
                string first = _l.ExpectIdent();
                string q = null, name = first;
                if (_l.TrySym("."))
                {
                    q = first;
                    name = _l.ExpectIdent();
                }
                o.NoCase = name.EndsWith("GUID", StringComparison.Ordinal);
                o.Eval = c =>
                {
                    KeyValuePair<string, IMItem> b;
                    if (q != null && c.Aliases.TryGetValue(q, out b))
                        return Schema.FieldValue(b.Value, b.Key, name);
                    return Schema.FieldValue(c.X, q ?? "Item", name);
                };
            }
            else
            {
                throw _l.Error("value or field expected");
            }
            if (_l.IsWord("COLLATE"))
            {
                _l.Next();
                o.NoCase |= _l.ExpectIdent().IndexOf("NoCase", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return o;
        }

        // ----------------------------------------------------------------- evaluation

        /// <summary>Compares two values: dates by OADate, numbers and bools as numbers, the rest as text; null when either is absent.</summary>
        internal static int? Compare(object a, object b, bool noCase)
        {
            if (a == null || b == null)
                return null;
            if (a is DateTime || b is DateTime)
            {
                double da = ToOADate(a), db = ToOADate(b);
                if (!double.IsNaN(da) && !double.IsNaN(db))
                    return da.CompareTo(db);
            }
            if (IsNumber(a) || IsNumber(b))
            {
                double da, db;
                if (TryNumber(a, out da) && TryNumber(b, out db))
                    return da.CompareTo(db);
            }
            string sa = Convert.ToString(a, CultureInfo.InvariantCulture), sb = Convert.ToString(b, CultureInfo.InvariantCulture);
            return Math.Sign(string.Compare(sa, sb, noCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        private static bool IsNumber(object o)
        {
            return o is long || o is int || o is double || o is bool || o is float || o is short || o is decimal;
        }

        private static bool TryNumber(object o, out double d)
        {
            if (o is bool)
            {
                d = (bool)o ? 1 : 0;
                return true;
            }
            if (o is string)
            {
                string s = (string)o;
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) { d = 1; return true; }
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) { d = 0; return true; }
                return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
            if (o is DateTime)
            {
                d = ((DateTime)o).ToOADate();
                return true;
            }
            d = Convert.ToDouble(o, CultureInfo.InvariantCulture);
            return true;
        }

        private static double ToOADate(object o)
        {
            if (o is DateTime)
                return ((DateTime)o).ToOADate();
            DateTime dt;
            if (o is string && DateTime.TryParse((string)o, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt.ToOADate();
            double d;
            return TryNumber(o, out d) ? d : double.NaN;
        }

        public MEnum Run(List<MItemClass> list, Dictionary<string, MItemClass> items)
        {
            Ctx ctx = new Ctx { Items = items };
            ctx.ByFrom = new Dictionary<string, List<IMItem>>(StringComparer.OrdinalIgnoreCase);
            ctx.ByTo = new Dictionary<string, List<IMItem>>(StringComparer.OrdinalIgnoreCase);
            foreach (MItemClass i in list)
            {
                if (!string.Equals(i.SchemaType, "Link", StringComparison.OrdinalIgnoreCase))
                    continue;
                AddTo(ctx.ByFrom, i.Properties["FromGUID", DataStoreEngine.MdeNs], i);
                AddTo(ctx.ByTo, i.Properties["ToGUID", DataStoreEngine.MdeNs], i);
            }

            string type = _fields[0].Ref.Qualifier;
            List<IMItem> matched = new List<IMItem>();
            foreach (MItemClass i in list)
            {
                if (!Schema.HasType(i, type))
                    continue;
                ctx.X = i;
                if (_where == null || _where(ctx))
                    matched.Add(i);
            }

            MEnumClass result = new MEnumClass();
            if (!_distinct && !_fields.Any(f => f.Count))
            {
                foreach (IMItem i in Page(Sort(matched, (i, r) => Schema.FieldValue(i, r.Qualifier, r.Name))))
                {
                    // The store's computed LocalFilePath (read by 027's make-movie and drag source):
                    // the item's URI when that is a path on this computer.
                    IMItem copy = i.Clone();
                    string uri = copy.Properties["URI", DataStoreEngine.MdeNs] as string;
                    if (uri != null && System.IO.Path.IsPathRooted(uri))
                        copy.Properties["LocalFilePath", DataStoreEngine.DatastoreNs + "#internal"] = uri;
                    result.Add(copy);
                }
                return result;
            }

            // Rows: one per group (GROUP BY fields, else the plain fields when DISTINCT or mixed with COUNT).
            List<Ref> keys = _groupBy.Count > 0 ? _groupBy : _fields.Where(f => !f.Count).Select(f => f.Ref).ToList();
            Dictionary<string, List<IMItem>> groups = new Dictionary<string, List<IMItem>>();
            List<string> groupOrder = new List<string>();
            foreach (IMItem i in matched)
            {
                string k = string.Join("\u0001", keys.Select(r => Convert.ToString(Schema.FieldValue(i, r.Qualifier, r.Name), CultureInfo.InvariantCulture)).ToArray());
                List<IMItem> g;
                if (!groups.TryGetValue(k, out g))
                {
                    groups[k] = g = new List<IMItem>();
                    groupOrder.Add(k);
                }
                g.Add(i);
            }
            List<IMItem> rows = new List<IMItem>();
            if (keys.Count == 0 && groupOrder.Count == 0)
                groups[""] = new List<IMItem>();
            foreach (string k in keys.Count == 0 ? new List<string> { groupOrder.Count == 0 ? "" : groupOrder[0] } : groupOrder)
            {
                List<IMItem> g = groups[k];
                RowItem row = new RowItem();
                foreach (Field f in _fields)
                {
                    object v = f.Count
                        ? (object)(long)g.Count(i => f.Ref.Qualifier == null || Schema.FieldValue(i, f.Ref.Qualifier, f.Ref.Name) != null)
                        : (g.Count == 0 ? null : Schema.FieldValue(g[0], f.Ref.Qualifier, f.Ref.Name));
                    if (v != null)
                        row.Add(v, f.Key, Schema.NamespaceOf(f.Ref.Qualifier) ?? DataStoreEngine.MdeNs);
                }
                if (g.Count > 0 && _fields.Any(f => !f.Count && f.Ref.Name == null))
                    row.GUID = g[0].GUID;
                rows.Add(row);
            }
            foreach (IMItem r in Page(Sort(rows, (row, r) => row.Properties[r.Name ?? "GUID", null])))
                result.Add(r);
            return result;
        }

        private static void AddTo(Dictionary<string, List<IMItem>> index, object guid, IMItem link)
        {
            if (guid == null)
                return;
            List<IMItem> l;
            if (!index.TryGetValue(guid.ToString(), out l))
                index[guid.ToString()] = l = new List<IMItem>();
            l.Add(link);
        }

        private IEnumerable<IMItem> Sort(List<IMItem> items, Func<IMItem, Ref, object> value)
        {
            IEnumerable<IMItem> sorted = items;
            IOrderedEnumerable<IMItem> o = null;
            foreach (OrderKey k in _orderBy)
            {
                OrderKey key = k;
                Comparer<object> cmp = Comparer<object>.Create((a, b) =>
                {
                    if (a == null || b == null)
                        return a == null ? (b == null ? 0 : -1) : 1;
                    return Compare(a, b, key.NoCase) ?? 0;
                });
                Func<IMItem, object> sel = i => value(i, key.Ref);
                o = o == null
                    ? (key.Desc ? items.OrderByDescending(sel, cmp) : items.OrderBy(sel, cmp))
                    : (key.Desc ? o.ThenByDescending(sel, cmp) : o.ThenBy(sel, cmp));
            }
            return o ?? sorted;
        }

        private IEnumerable<IMItem> Page(IEnumerable<IMItem> items)
        {
            items = items.Skip(_offset);
            return _limit >= 0 ? items.Take(_limit) : items;
        }
    }

    // --------------------------------------------------------------------- lexer

    internal enum TokenKind { Ident, Number, String, Sym, End }

    internal struct Token
    {
        public TokenKind Kind;
        public string Text;
        public object Value;
        public int Pos;
    }

    internal sealed class Lexer
    {
        private static readonly string[] s_syms = { "<=", ">=", "!=", "<>", "==", "=", "<", ">", "(", ")", ",", ".", "*", "-" };
        private readonly List<Token> _tokens = new List<Token>();
        private readonly string _text;
        private int _pos;

        public Lexer(string text)
        {
            _text = text ?? "";
            int i = 0;
            string s = _text;
            while (true)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
                Token t = new Token { Pos = i };
                if (i >= s.Length)
                {
                    t.Kind = TokenKind.End;
                    _tokens.Add(t);
                    break;
                }
                char ch = s[i];
                if (char.IsLetter(ch) || ch == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '*'))
                        i++;
                    t.Kind = TokenKind.Ident;
                    t.Text = s.Substring(start, i - start);
                }
                else if (char.IsDigit(ch) || (ch == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1]))
                    || (ch == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1]) && !IsValueEnd()))
                {
                    int start = i++;
                    bool real = ch == '.';
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || ((s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length)
                        || ((s[i] == '+' || s[i] == '-') && (s[i - 1] == 'e' || s[i - 1] == 'E'))))
                    {
                        real |= !char.IsDigit(s[i]);
                        i++;
                    }
                    t.Kind = TokenKind.Number;
                    t.Text = s.Substring(start, i - start);
                    long l;
                    double d;
                    if (!real && long.TryParse(t.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                        t.Value = l;
                    else if (double.TryParse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        t.Value = d;
                    else
                        throw Error("bad number '" + t.Text + "'", start);
                }
                else if (ch == '"' || ch == '\'')
                {
                    StringBuilder sb = new StringBuilder();
                    int start = i++;
                    while (true)
                    {
                        if (i >= s.Length)
                            throw Error("unterminated string", start);
                        char c = s[i++];
                        if (c == '\\' && i < s.Length && (s[i] == '\\' || s[i] == '"' || s[i] == '\''))
                            sb.Append(s[i++]);
                        else if (c == ch && i < s.Length && s[i] == ch)
                        {
                            sb.Append(ch);
                            i++;
                        }
                        else if (c == ch)
                            break;
                        else
                            sb.Append(c);
                    }
                    t.Kind = TokenKind.String;
                    t.Value = sb.ToString();
                    t.Text = s.Substring(start, i - start);
                }
                else
                {
                    string sym = s_syms.FirstOrDefault(x => string.CompareOrdinal(s, i, x, 0, x.Length) == 0);
                    if (sym == null)
                        throw Error("unexpected character '" + ch + "'", i);
                    t.Kind = TokenKind.Sym;
                    t.Text = sym;
                    i += sym.Length;
                }
                _tokens.Add(t);
            }
        }

        private bool IsValueEnd()
        {
            if (_tokens.Count == 0)
                return false;
            Token p = _tokens[_tokens.Count - 1];
            return p.Kind == TokenKind.Number || p.Kind == TokenKind.String || (p.Kind == TokenKind.Ident && !IsKeyword(p.Text)) || (p.Kind == TokenKind.Sym && p.Text == ")");
        }

        private static bool IsKeyword(string w)
        {
            switch (w.ToUpperInvariant())
            {
                case "AND": case "OR": case "NOT": case "IN": case "LIKE": case "LIMIT": case "OFFSET": return true;
                default: return false;
            }
        }

        public bool AtEnd { get { return Peek().Kind == TokenKind.End; } }

        public Token Peek(int ahead = 0)
        {
            return _tokens[Math.Min(_pos + ahead, _tokens.Count - 1)];
        }

        public Token Prev { get { return _tokens[_pos - 1]; } }

        public Token Next()
        {
            Token t = Peek();
            if (t.Kind != TokenKind.End)
                _pos++;
            return t;
        }

        public bool IsWord(string w, int ahead = 0)
        {
            Token t = Peek(ahead);
            return t.Kind == TokenKind.Ident && string.Equals(t.Text, w, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSym(string sym, int ahead = 0)
        {
            Token t = Peek(ahead);
            return t.Kind == TokenKind.Sym && t.Text == sym;
        }

        public bool TrySym(string sym)
        {
            if (!IsSym(sym))
                return false;
            Next();
            return true;
        }

        public string ExpectSym(params string[] syms)
        {
            Token t = Peek();
            if (t.Kind == TokenKind.Sym && Array.IndexOf(syms, t.Text) >= 0)
            {
                Next();
                return t.Text;
            }
            throw Error("'" + string.Join("' or '", syms) + "' expected");
        }

        public void ExpectWord(string w)
        {
            if (!IsWord(w))
                throw Error(w + " expected");
            Next();
        }

        public string ExpectIdent()
        {
            Token t = Peek();
            if (t.Kind != TokenKind.Ident)
                throw Error("name expected");
            Next();
            return t.Text;
        }

        public object ExpectNumber()
        {
            Token t = Peek();
            if (t.Kind != TokenKind.Number)
                throw Error("number expected");
            Next();
            return t.Value;
        }

        public void ExpectEnd()
        {
            if (!AtEnd)
                throw Error("unexpected '" + (Peek().Text ?? Convert.ToString(Peek().Value, CultureInfo.InvariantCulture)) + "'");
        }

        public COMException Error(string what, int pos = -1)
        {
            if (pos < 0)
                pos = Peek().Pos;
            // E_INVALIDARG, as the store reports a query it cannot parse.
            return new COMException("Malformed query at " + pos + " (" + what + "): " + _text, unchecked((int)0x80070057));
        }
    }
}
