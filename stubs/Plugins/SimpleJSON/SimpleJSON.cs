// Stand-in for the SimpleJSON library (modified version: public JSONClass.m_Dict, AsLong): JSON tree, parser and writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode : IEnumerable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual void Add(string aKey, JSONNode aItem) { }
        public virtual void Add(JSONNode aItem) { Add(null, aItem); }
        public virtual JSONNode Remove(string aKey) { return null; }
        public virtual JSONNode Remove(int aIndex) { return null; }
        public virtual JSONNode Remove(JSONNode aNode) { return aNode; }
        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
        public virtual IEnumerator GetEnumerator() { yield break; }

        public virtual int AsInt
        {
            get
            {
                int i;
                if (int.TryParse(Value, NumberStyles.Integer, Inv, out i)) return i;
                return (int)AsDouble;
            }
            set { Value = value.ToString(Inv); }
        }

        public virtual long AsLong
        {
            get
            {
                long l;
                if (long.TryParse(Value, NumberStyles.Integer, Inv, out l)) return l;
                return (long)AsDouble;
            }
            set { Value = value.ToString(Inv); }
        }

        public virtual float AsFloat
        {
            get { return (float)AsDouble; }
            set { Value = value.ToString("R", Inv); }
        }

        public virtual double AsDouble
        {
            get
            {
                double d;
                // Numbers are read and written in the invariant culture, so "1.5" is always 1.5
                // under any locale; the public SimpleJSON's AsFloat parses and prints with the
                // current culture.
                return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? d : 0.0;
            }
            set { Value = value.ToString("R", Inv); }
        }

        public virtual bool AsBool
        {
            get
            {
                bool b;
                string v = Value;
                // Numeric text is read as a number, so "0" gives false and "2" gives true, whereas
                // the public SimpleJSON's AsBool gives true for any non-empty text other than
                // "false", "0" included.
                if (bool.TryParse(v, out b)) return b;
                double d;
                if (double.TryParse(v, NumberStyles.Float, Inv, out d)) return d != 0;
                return !string.IsNullOrEmpty(v);
            }
            set { Value = value ? "true" : "false"; }
        }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        internal virtual bool IsNullLike { get { return false; } }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal virtual void Write(StringBuilder sb) { }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }
        /// <summary>
        /// A parsed null literal converts to null here, where the public SimpleJSON gives the text
        /// "null".
        /// </summary>
        public static implicit operator string(JSONNode d) { return ReferenceEquals(d, null) || d.IsNullLike ? null : d.Value; }

        /// <summary>
        /// A text value compared with an equal string gives true, and a parsed null literal or a
        /// missing key equals null; the public SimpleJSON compares references here, apart from a
        /// missing key equalling null, so the first two cases give false there.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = ReferenceEquals(a, null) || a.IsNullLike;
            JSONNode nb = b as JSONNode;
            bool bNull = b == null || (nb is not null && nb.IsNullLike);
            if (aNull || bNull) return aNull && bNull;
            string s = b as string;
            if (s != null) return a is JSONData && a.Value == s;
            JSONData da = a as JSONData, db = b as JSONData;
            if (da != null && db != null) return da.Value == db.Value;
            return false;
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static JSONNode Parse(string aJSON)
        {
            return new JSONParser(aJSON).ParseRoot();
        }
    }

    public class JSONArray : JSONNode
    {
        List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator(this) : m_List[aIndex]; }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
                else m_List[aIndex] = value;
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }

        public override int Count { get { return m_List.Count; } }
        public override void Add(string aKey, JSONNode aItem) { m_List.Add(aItem); }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count) return null;
            JSONNode n = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return n;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            m_List.Remove(aNode);
            return aNode;
        }

        public override IEnumerable<JSONNode> Childs { get { return m_List.ToArray(); } }
        public override IEnumerator GetEnumerator() { return m_List.ToArray().GetEnumerator(); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                JSONNode n = m_List[i];
                if (ReferenceEquals(n, null)) sb.Append("null");
                else n.Write(sb);
            }
            sb.Append(']');
        }
    }

    public class JSONClass : JSONNode
    {
        public Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode n;
                return m_Dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey);
            }
            set { m_Dict[aKey] = value; }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Dict.Count) return null;
                int i = 0;
                foreach (JSONNode n in m_Dict.Values)
                {
                    if (i++ == aIndex) return n;
                }
                return null;
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_Dict.Count) return;
                int i = 0;
                foreach (string k in m_Dict.Keys)
                {
                    if (i++ == aIndex)
                    {
                        m_Dict[k] = value;
                        return;
                    }
                }
            }
        }

        public override int Count { get { return m_Dict.Count; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_Dict[string.IsNullOrEmpty(aKey) ? Guid.NewGuid().ToString() : aKey] = aItem;
        }

        public override JSONNode Remove(string aKey)
        {
            JSONNode n;
            if (!m_Dict.TryGetValue(aKey, out n)) return null;
            m_Dict.Remove(aKey);
            return n;
        }

        public override JSONNode Remove(int aIndex)
        {
            JSONNode n = this[aIndex];
            return ReferenceEquals(n, null) ? null : Remove(n);
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            foreach (KeyValuePair<string, JSONNode> kv in m_Dict)
            {
                if (ReferenceEquals(kv.Value, aNode))
                {
                    m_Dict.Remove(kv.Key);
                    return aNode;
                }
            }
            return null;
        }

        public override IEnumerable<JSONNode> Childs { get { return new List<JSONNode>(m_Dict.Values); } }
        public override IEnumerator GetEnumerator() { return new List<KeyValuePair<string, JSONNode>>(m_Dict).GetEnumerator(); }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (KeyValuePair<string, JSONNode> kv in m_Dict)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, kv.Key);
                sb.Append(':');
                if (ReferenceEquals(kv.Value, null)) sb.Append("null");
                else kv.Value.Write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONData : JSONNode
    {
        enum Kind { Text, Number, Bool, Null }

        string m_Data;
        Kind m_Kind;

        public JSONData(string aData) { m_Data = aData; }
        public JSONData(float aData) { AsFloat = aData; }
        public JSONData(double aData) { AsDouble = aData; }
        public JSONData(bool aData) { AsBool = aData; }
        public JSONData(int aData) { AsInt = aData; }
        public JSONData(long aData) { AsLong = aData; }

        internal JSONData(string aToken, bool literal)
        {
            m_Data = aToken;
            double d;
            // Unquoted tokens are sorted by their text, so 1e3 becomes a number and an unknown
            // word such as yes stays text; the public SimpleJSON keeps every token as plain text.
            if (aToken == "true" || aToken == "false") m_Kind = Kind.Bool;
            else if (aToken == "null") m_Kind = Kind.Null;
            else if (double.TryParse(aToken, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) m_Kind = Kind.Number;
        }

        public override string Value
        {
            get { return m_Data; }
            set { m_Data = value; m_Kind = Kind.Text; }
        }

        public override int AsInt { get { return base.AsInt; } set { base.AsInt = value; m_Kind = Kind.Number; } }
        public override long AsLong { get { return base.AsLong; } set { base.AsLong = value; m_Kind = Kind.Number; } }
        public override double AsDouble
        {
            get { return base.AsDouble; }
            set
            {
                base.AsDouble = value;
                m_Kind = double.IsNaN(value) || double.IsInfinity(value) ? Kind.Text : Kind.Number;
            }
        }
        public override float AsFloat
        {
            get { return base.AsFloat; }
            set
            {
                base.AsFloat = value;
                m_Kind = float.IsNaN(value) || float.IsInfinity(value) ? Kind.Text : Kind.Number;
            }
        }
        public override bool AsBool { get { return base.AsBool; } set { base.AsBool = value; m_Kind = Kind.Bool; } }

        internal override bool IsNullLike { get { return m_Kind == Kind.Null; } }

        /// <summary>
        /// Only text is quoted, so a value parsed from 5 or set through AsInt = 5 is written as 5,
        /// while Value = "5" is written in quotes; the public SimpleJSON's JSONData puts every
        /// value in quotes.
        /// </summary>
        internal override void Write(StringBuilder sb)
        {
            if (m_Kind == Kind.Text || m_Data == null) WriteString(sb, m_Data ?? "");
            else sb.Append(m_Data);
        }
    }

    internal class JSONLazyCreator : JSONNode
    {
        JSONNode m_Node;
        string m_Key;

        public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; }
        public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

        T Set<T>(T aVal) where T : JSONNode
        {
            if (m_Node != null)
            {
                if (m_Key == null) m_Node.Add(aVal);
                else m_Node.Add(m_Key, aVal);
                m_Node = null;
            }
            return aVal;
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set { Set(new JSONArray()).Add(value); }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { Set(new JSONClass()).Add(aKey, value); }
        }

        public override void Add(JSONNode aItem) { Set(new JSONArray()).Add(aItem); }
        public override void Add(string aKey, JSONNode aItem) { Set(new JSONClass()).Add(aKey, aItem); }

        public override string Value
        {
            get { return ""; }
            set { Set(new JSONData(value)); }
        }

        public override int AsInt { get { return 0; } set { Set(new JSONData(value)); } }
        public override long AsLong { get { return 0; } set { Set(new JSONData(value)); } }
        public override float AsFloat { get { return 0f; } set { Set(new JSONData(value)); } }
        public override double AsDouble { get { return 0.0; } set { Set(new JSONData(value)); } }
        public override bool AsBool { get { return false; } set { Set(new JSONData(value)); } }
        public override JSONArray AsArray { get { return Set(new JSONArray()); } }
        public override JSONClass AsObject { get { return Set(new JSONClass()); } }

        internal override bool IsNullLike { get { return true; } }
        public override string ToString() { return ""; }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }

    internal class JSONParser
    {
        string s;
        int p;

        public JSONParser(string text) { s = text ?? ""; }

        public JSONNode ParseRoot()
        {
            SkipWs();
            if (p >= s.Length) return null;
            JSONNode n = ParseValue();
            SkipWs();
            if (p < s.Length) throw Fail("unexpected text after the value");
            return n;
        }

        Exception Fail(string what) { return new Exception("JSON Parse: " + what + " at " + p); }

        void SkipWs()
        {
            while (p < s.Length && (char.IsWhiteSpace(s[p]) || s[p] == '\uFEFF')) p++;
        }

        JSONNode ParseValue()
        {
            SkipWs();
            if (p >= s.Length) throw Fail("unexpected end");
            char c = s[p];
            if (c == '{')
            {
                p++;
                JSONClass o = new JSONClass();
                SkipWs();
                if (p < s.Length && s[p] == '}') { p++; return o; }
                while (true)
                {
                    SkipWs();
                    string key = p < s.Length && (s[p] == '"' || s[p] == '\'') ? ParseString() : ParseToken();
                    SkipWs();
                    if (p >= s.Length || s[p] != ':') throw Fail("':' expected");
                    p++;
                    o.m_Dict[key] = ParseValue();
                    SkipWs();
                    if (p < s.Length && s[p] == ',') { p++; continue; }
                    if (p < s.Length && s[p] == '}') { p++; return o; }
                    throw Fail("',' or '}' expected");
                }
            }
            if (c == '[')
            {
                p++;
                JSONArray a = new JSONArray();
                SkipWs();
                if (p < s.Length && s[p] == ']') { p++; return a; }
                while (true)
                {
                    a.Add(ParseValue());
                    SkipWs();
                    if (p < s.Length && s[p] == ',') { p++; continue; }
                    if (p < s.Length && s[p] == ']') { p++; return a; }
                    throw Fail("',' or ']' expected");
                }
            }
            if (c == '"' || c == '\'') return new JSONData(ParseString());
            string tok = ParseToken();
            if (tok.Length == 0) throw Fail("value expected");
            return new JSONData(tok, true);
        }

        string ParseToken()
        {
            int start = p;
            while (p < s.Length && ",:]}".IndexOf(s[p]) < 0 && !char.IsWhiteSpace(s[p])) p++;
            return s.Substring(start, p - start);
        }

        string ParseString()
        {
            char q = s[p++];
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                if (p >= s.Length) throw Fail("unterminated string");
                char c = s[p++];
                if (c == q) return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (p >= s.Length) throw Fail("unterminated string");
                c = s[p++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (p + 4 > s.Length) throw Fail("bad \\u escape");
                        sb.Append((char)int.Parse(s.Substring(p, 4), NumberStyles.HexNumber));
                        p += 4;
                        break;
                    default: sb.Append(c); break;
                }
            }
        }
    }
}
