using System.Collections.Generic;
using System.Text;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// A PDF dictionary. Lookup follows references through the document the dictionary was read
    /// from; LookupNF returns the entry as stored.
    /// </summary>
    public class PDDictionary
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, PDObject> _entries = new Dictionary<string, PDObject>();

        internal PDIDocument Document { get; set; }

        public PDDictionary()
        {
        }

        internal PDDictionary(PDIDocument doc)
        {
            Document = doc;
        }

        /// <summary>Number of entries.</summary>
        public int Length { get { return _keys.Count; } }

        /// <summary>The keys (names without the slash), in file order.</summary>
        public IEnumerable<string> Keys { get { return _keys.ToArray(); } }

        public bool Contains(string key)
        {
            return _entries.ContainsKey(key);
        }

        /// <summary>The entry with references resolved; the null object when the key is missing.</summary>
        public PDObject Lookup(string key)
        {
            return Resolve(LookupNF(key));
        }

        /// <summary>The entry as stored (a reference stays a reference); the null object when missing.</summary>
        public PDObject LookupNF(string key)
        {
            PDObject o;
            return _entries.TryGetValue(key, out o) ? o : PDObject.NullObject;
        }

        internal void Set(string key, PDObject value)
        {
            if (!_entries.ContainsKey(key)) _keys.Add(key);
            _entries[key] = value;
        }

        internal PDObject Resolve(PDObject o)
        {
            if (o.IsRef())
                return Document == null ? PDObject.NullObject : Document.Resolve(o.RefValue.Num, o.RefValue.Gen);
            return o;
        }

        internal void WriteSyntax(StringBuilder sb)
        {
            sb.Append("<<");
            foreach (string k in _keys)
            {
                sb.Append(" /").Append(k).Append(' ');
                _entries[k].WriteSyntax(sb);
            }
            sb.Append(" >>");
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteSyntax(sb);
            return sb.ToString();
        }
    }
}
