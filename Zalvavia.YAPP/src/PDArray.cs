using System.Collections.Generic;
using System.Text;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// A PDF array. Get and the indexer follow references through the document the array was
    /// read from; GetNF returns the element as stored.
    /// </summary>
    public class PDArray
    {
        private readonly List<PDObject> _items = new List<PDObject>();

        internal PDIDocument Document { get; set; }

        internal PDArray(PDIDocument doc)
        {
            Document = doc;
        }

        public int Length { get { return _items.Count; } }

        /// <summary>Element <paramref name="i"/> with references resolved; null object when out of range.</summary>
        public PDObject Get(int i)
        {
            PDObject o = GetNF(i);
            if (o.IsRef())
                return Document == null ? PDObject.NullObject : Document.Resolve(o.RefValue.Num, o.RefValue.Gen);
            return o;
        }

        /// <summary>Element <paramref name="i"/> as stored; null object when out of range.</summary>
        public PDObject GetNF(int i)
        {
            return (i >= 0 && i < _items.Count) ? _items[i] : PDObject.NullObject;
        }

        public PDObject this[int i] { get { return Get(i); } }

        internal void Add(PDObject o)
        {
            _items.Add(o);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            PDObject.MakeArray(this).WriteSyntax(sb);
            return sb.ToString();
        }
    }
}
