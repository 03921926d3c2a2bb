// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the PDF object model (COS), read and written through PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Sharp = PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net.BasicTypes
{
    /// <summary>
    /// A PDF object. Values read from dictionaries and arrays come back with indirect references
    /// already followed, so Is/As and the C# type tests see the direct object. Two wrappers of the
    /// same object share one Handle.
    /// </summary>
    public class PdfTypeBase : IDisposable
    {
        internal readonly Sharp.PdfItem Item;

        internal PdfTypeBase(Sharp.PdfItem item)
        {
            Item = item;
        }

        /// <summary>Wraps a PDFsharp value, following a reference; parent is the container it was read from.</summary>
        internal static PdfTypeBase Wrap(Sharp.PdfItem item, Sharp.PdfItem parent)
        {
            if (item is PdfReference reference) item = reference.Value;
            if (item == null) item = Sharp.PdfNull.Value;
            if (parent != null) Handles.SetParent(item, parent);

            if (item is Sharp.PdfDictionary dict) return dict.Stream != null ? (PdfTypeBase)new PdfTypeStream(dict) : new PdfTypeDictionary(dict);
            if (item is Sharp.PdfArray) return new PdfTypeArray((Sharp.PdfArray)item);
            if (item is Sharp.PdfName || item is Sharp.PdfNameObject) return new PdfTypeName(item);
            if (item is Sharp.PdfString || item is Sharp.PdfStringObject) return new PdfTypeString(item);
            if (item is Sharp.PdfNumber || item is Sharp.PdfNumberObject) return new PdfTypeNumber(item);
            if (item is Sharp.PdfBoolean || item is Sharp.PdfBooleanObject) return new PdfTypeBoolean(item);
            if (item is Sharp.PdfNull || item is Sharp.PdfNullObject) return new PdfTypeNull(item);
            return new PdfTypeBase(item);
        }

        /// <summary>The value to store into a container: an indirect object is stored by reference.</summary>
        internal Sharp.PdfItem StoredItem
        {
            get
            {
                if (Item is Sharp.PdfObject obj && obj.Reference != null) return obj.Reference;
                return Item;
            }
        }

        private PdfTypeBase Target
        {
            get { return this is PdfTypeIndirect indirect ? indirect.Direct : this; }
        }

        public bool Is<T>() where T : PdfTypeBase
        {
            return Target is T;
        }

        /// <summary>The object as T; an InvalidCastException when it is of another type.</summary>
        public T As<T>() where T : PdfTypeBase
        {
            PdfTypeBase target = Target;
            if (target is T result) return result;
            throw new InvalidCastException("PDF object is " + target.GetType().Name + ", not " + typeof(T).Name);
        }

        /// <summary>The object number of an indirect object, 0 for a direct one.</summary>
        public int ObjectNumber
        {
            get { return Item is Sharp.PdfObject obj && obj.Reference != null ? obj.Reference.ObjectNumber : 0; }
        }

        /// <summary>The identity of the underlying object, usable with the Pdfium.FPDF* object functions.</summary>
        public IntPtr Handle
        {
            // Unlike the Pdfium.Net SDK, where Handle points to a native pdfium object, this stub
            // gives a number counted up by Handles.Of for each underlying PDFsharp object. The
            // number leads back to the object only through Handles.Get, and only while that object
            // is still alive.
            get { return Handles.Of(Item); }
        }

        /// <summary>The wrapper holds no native resource; the object stays usable.</summary>
        public void Dispose()
        {
        }

        /// <summary>The object in PDF syntax.</summary>
        public override string ToString()
        {
            return Item.ToString();
        }
    }

    /// <summary>A reference to an indirect object.</summary>
    public class PdfTypeIndirect : PdfTypeBase
    {
        internal PdfTypeIndirect(PdfReference reference) : base(reference) { }

        public PdfTypeBase Direct
        {
            get { return Wrap(((PdfReference)Item).Value, null); }
        }
    }

    public class PdfTypeDictionary : PdfTypeBase
    {
        internal readonly Sharp.PdfDictionary Dict;

        internal PdfTypeDictionary(Sharp.PdfDictionary dict) : base(dict)
        {
            Dict = dict;
        }

        private static string Key(string key)
        {
            return key.StartsWith("/") ? key : "/" + key;
        }

        public bool TryGetValue(string key, out PdfTypeBase value)
        {
            Sharp.PdfItem item;
            if (Dict.Elements.TryGetValue(Key(key), out item))
            {
                value = Wrap(item, Dict);
                return true;
            }
            value = null;
            return false;
        }

        public bool ContainsKey(string key)
        {
            return Dict.Elements.ContainsKey(Key(key));
        }

        public PdfTypeBase this[string key]
        {
            get
            {
                PdfTypeBase value;
                if (!TryGetValue(key, out value)) throw new KeyNotFoundException(key);
                return value;
            }
            set { SetAt(key, value); }
        }

        public int Count
        {
            get { return Dict.Elements.Count; }
        }

        /// <summary>The keys without the leading slash.</summary>
        public ICollection<string> Keys
        {
            get { return Dict.Elements.Keys.Select(k => k.TrimStart('/')).ToList(); }
        }

        public ICollection<PdfTypeBase> Values
        {
            get { return Dict.Elements.Values.Select(v => Wrap(v, Dict)).ToList(); }
        }

        public void SetAt(string key, PdfTypeBase value)
        {
            Dict.Elements[Key(key)] = value.StoredItem;
        }

        public bool Remove(string key)
        {
            return Dict.Elements.Remove(Key(key));
        }
    }

    public class PdfTypeArray : PdfTypeBase, IEnumerable<PdfTypeBase>
    {
        internal readonly Sharp.PdfArray Array;

        internal PdfTypeArray(Sharp.PdfArray array) : base(array)
        {
            Array = array;
        }

        public int Count
        {
            get { return Array.Elements.Count; }
        }

        public PdfTypeBase this[int index]
        {
            get { return Wrap(Array.Elements[index], Array); }
        }

        /// <summary>The element as text: a string's text, a name without slash, a number in invariant notation.</summary>
        public string GetStringAt(int index)
        {
            PdfTypeBase value = this[index];
            if (value is PdfTypeString s) return s.UnicodeString;
            if (value is PdfTypeName n) return n.Value;
            if (value is PdfTypeNumber number) return number.Text;
            return value.ToString();
        }

        /// <summary>Removes the element that is (or refers to) the given object.</summary>
        public bool Remove(PdfTypeBase item)
        {
            for (int i = 0; i < Array.Elements.Count; i++)
            {
                Sharp.PdfItem element = Array.Elements[i];
                if (element is PdfReference reference) element = reference.Value;
                if (ReferenceEquals(element, item.Item))
                {
                    Array.Elements.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public IEnumerator<PdfTypeBase> GetEnumerator()
        {
            for (int i = 0; i < Array.Elements.Count; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfTypeName : PdfTypeBase
    {
        internal PdfTypeName(Sharp.PdfItem item) : base(item) { }

        public static PdfTypeName Create(string value)
        {
            return new PdfTypeName(new Sharp.PdfName("/" + value));
        }

        /// <summary>The name without the leading slash.</summary>
        public string Value
        {
            get
            {
                string value = Item is Sharp.PdfName name ? name.Value : ((Sharp.PdfNameObject)Item).Value;
                return value.StartsWith("/") ? value.Substring(1) : value;
            }
        }
    }

    public class PdfTypeString : PdfTypeBase
    {
        internal PdfTypeString(Sharp.PdfItem item) : base(item) { }

        /// <summary>
        /// A text string: with unicode it is written as UTF-16 with byte order mark, with raw each
        /// character is one byte, otherwise in PDFDocEncoding when it fits and as UTF-16 when not.
        /// </summary>
        public static PdfTypeString Create(string value, bool unicode, bool raw)
        {
            Sharp.PdfStringEncoding encoding;
            if (raw) encoding = Sharp.PdfStringEncoding.RawEncoding;
            else if (unicode || value.Any(c => c > 0xFF)) encoding = Sharp.PdfStringEncoding.Unicode;
            else encoding = Sharp.PdfStringEncoding.PDFDocEncoding;
            return new PdfTypeString(new Sharp.PdfString(value, encoding));
        }

        /// <summary>The text; strings without byte order mark are read as PDFDocEncoding.</summary>
        public string UnicodeString
        {
            get
            {
                if (Item is Sharp.PdfString s) return TextString.Decode(s.Value, s.Encoding);
                Sharp.PdfStringObject o = (Sharp.PdfStringObject)Item;
                return TextString.Decode(o.Value, o.Encoding);
            }
        }
    }

    public class PdfTypeNumber : PdfTypeBase
    {
        internal PdfTypeNumber(Sharp.PdfItem item) : base(item) { }

        private double Number
        {
            get
            {
                switch (Item)
                {
                    case Sharp.PdfInteger i: return i.Value;
                    case Sharp.PdfLongInteger l: return l.Value;
                    case Sharp.PdfReal r: return r.Value;
                    case Sharp.PdfIntegerObject io: return io.Value;
                    case Sharp.PdfLongIntegerObject lo: return lo.Value;
                    case Sharp.PdfRealObject ro: return ro.Value;
                    default: return double.Parse(Item.ToString(), CultureInfo.InvariantCulture);
                }
            }
        }

        public int IntValue
        {
            get { return (int)Number; }
        }

        public float FloatValue
        {
            get { return (float)Number; }
        }

        internal string Text
        {
            get { return Number.ToString(CultureInfo.InvariantCulture); }
        }
    }

    public class PdfTypeBoolean : PdfTypeBase
    {
        internal PdfTypeBoolean(Sharp.PdfItem item) : base(item) { }

        public bool Value
        {
            get { return Item is Sharp.PdfBoolean b ? b.Value : ((Sharp.PdfBooleanObject)Item).Value; }
        }
    }

    public class PdfTypeNull : PdfTypeBase
    {
        internal PdfTypeNull(Sharp.PdfItem item) : base(item) { }

        public static PdfTypeNull Create()
        {
            return new PdfTypeNull(Sharp.PdfNull.Value);
        }
    }

    /// <summary>A stream: its dictionary and its data with the filters undone.</summary>
    public class PdfTypeStream : PdfTypeBase
    {
        internal readonly Sharp.PdfDictionary Dict;

        internal PdfTypeStream(Sharp.PdfDictionary dict) : base(dict)
        {
            Dict = dict;
        }

        public PdfTypeDictionary Dictionary
        {
            get { return new PdfTypeDictionary(Dict); }
        }

        public byte[] DecodedData
        {
            get { return Dict.Stream.UnfilteredValue; }
        }

        /// <summary>The decoded data as text: UTF-16 after a byte order mark, else UTF-8 when valid, else PDFDocEncoding.</summary>
        public string DecodedText
        {
            get
            {
                byte[] data = DecodedData;
                if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF) return Encoding.BigEndianUnicode.GetString(data, 2, data.Length - 2);
                try
                {
                    string text = new UTF8Encoding(false, true).GetString(data);
                    return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
                }
                catch (DecoderFallbackException)
                {
                    return TextString.Decode(Encoding.GetEncoding(28591).GetString(data), Sharp.PdfStringEncoding.RawEncoding);
                }
            }
        }
    }

    /// <summary>The indirect objects of a document by object number.</summary>
    public class PdfIndirectList
    {
        private readonly PdfDocument _document;

        private PdfIndirectList(PdfDocument document)
        {
            _document = document;
        }

        public static PdfIndirectList FromPdfDocument(PdfDocument document)
        {
            return new PdfIndirectList(document);
        }

        /// <summary>The object with that number, or null when there is none.</summary>
        public PdfTypeBase this[int objectNumber]
        {
            get
            {
                Sharp.PdfObject obj = _document.Cos.GetObject(objectNumber);
                return obj == null ? null : PdfTypeBase.Wrap(obj, null);
            }
        }
    }

    public enum CrossRefObjectType
    {
        Free = 0,
        Normal = 1,
    }

    public class PdfCrossRefItem
    {
        internal PdfCrossRefItem(int objectNumber, CrossRefObjectType objectType)
        {
            ObjectNumber = objectNumber;
            ObjectType = objectType;
        }

        public int ObjectNumber { get; private set; }

        public CrossRefObjectType ObjectType { get; private set; }
    }

    /// <summary>
    /// One entry per object number from 0 to the highest number in use: Normal when an object
    /// with that number exists, else Free (object 0 is always free).
    /// </summary>
    public class PdfCrossReferenceTable : IEnumerable<PdfCrossRefItem>
    {
        private readonly List<PdfCrossRefItem> _items = new List<PdfCrossRefItem>();

        public static PdfCrossReferenceTable FromPdfDocument(PdfDocument document)
        {
            PdfCrossReferenceTable table = new PdfCrossReferenceTable();
            HashSet<int> used = new HashSet<int>(document.Cos.Doc.Internals.GetAllObjects().Where(o => o.Reference != null).Select(o => o.Reference.ObjectNumber));
            int max = used.Count == 0 ? 0 : used.Max();
            for (int n = 0; n <= max; n++)
                table._items.Add(new PdfCrossRefItem(n, n > 0 && used.Contains(n) ? CrossRefObjectType.Normal : CrossRefObjectType.Free));
            return table;
        }

        public IEnumerator<PdfCrossRefItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Text strings: PDFDocEncoding for strings without byte order mark (PDF 32000-1, Annex D).</summary>
    internal static class TextString
    {
        private static readonly Dictionary<char, char> PdfDoc = new Dictionary<char, char>
        {
            { '\x18', '\u02D8' }, { '\x19', '\u02C7' }, { '\x1A', '\u02C6' }, { '\x1B', '\u02D9' },
            { '\x1C', '\u02DD' }, { '\x1D', '\u02DB' }, { '\x1E', '\u02DA' }, { '\x1F', '\u02DC' },
            { '\x80', '\u2022' }, { '\x81', '\u2020' }, { '\x82', '\u2021' }, { '\x83', '\u2026' },
            { '\x84', '\u2014' }, { '\x85', '\u2013' }, { '\x86', '\u0192' }, { '\x87', '\u2044' },
            { '\x88', '\u2039' }, { '\x89', '\u203A' }, { '\x8A', '\u2212' }, { '\x8B', '\u2030' },
            { '\x8C', '\u201E' }, { '\x8D', '\u201C' }, { '\x8E', '\u201D' }, { '\x8F', '\u2018' },
            { '\x90', '\u2019' }, { '\x91', '\u201A' }, { '\x92', '\u2122' }, { '\x93', '\uFB01' },
            { '\x94', '\uFB02' }, { '\x95', '\u0141' }, { '\x96', '\u0152' }, { '\x97', '\u0160' },
            { '\x98', '\u0178' }, { '\x99', '\u017D' }, { '\x9A', '\u0131' }, { '\x9B', '\u0142' },
            { '\x9C', '\u0153' }, { '\x9D', '\u0161' }, { '\x9E', '\u017E' }, { '\xA0', '\u20AC' },
        };

        internal static string Decode(string value, Sharp.PdfStringEncoding encoding)
        {
            if (value == null || (encoding & Sharp.PdfStringEncoding.Unicode) == Sharp.PdfStringEncoding.Unicode) return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value) sb.Append(PdfDoc.TryGetValue(c, out char mapped) ? mapped : c);
            return sb.ToString();
        }

        internal static string Of(Sharp.PdfItem item)
        {
            PdfTypeBase value = PdfTypeBase.Wrap(item, null);
            if (value is PdfTypeString s) return s.UnicodeString;
            if (value is PdfTypeName n) return n.Value;
            return null;
        }
    }

    /// <summary>
    /// Handles of PDF objects: a number per underlying object, the object behind a number, and the
    /// container an object was first read from.
    /// </summary>
    internal static class Handles
    {
        private sealed class Id { public long Value; }

        private static readonly object Sync = new object();
        private static readonly ConditionalWeakTable<object, Id> Ids = new ConditionalWeakTable<object, Id>();
        private static readonly Dictionary<long, WeakReference> Objects = new Dictionary<long, WeakReference>();
        private static readonly ConditionalWeakTable<object, object> Parents = new ConditionalWeakTable<object, object>();
        private static long _next;

        internal static IntPtr Of(object item)
        {
            if (item == null) return IntPtr.Zero;
            lock (Sync)
            {
                Id id;
                if (!Ids.TryGetValue(item, out id))
                {
                    id = new Id { Value = ++_next };
                    Ids.Add(item, id);
                    if (Objects.Count > 4096 && _next % 4096 == 0)
                        foreach (long dead in Objects.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList()) Objects.Remove(dead);
                    Objects[id.Value] = new WeakReference(item);
                }
                return new IntPtr(id.Value);
            }
        }

        internal static object Get(IntPtr handle)
        {
            lock (Sync)
            {
                WeakReference reference;
                return Objects.TryGetValue(handle.ToInt64(), out reference) ? reference.Target : null;
            }
        }

        internal static void SetParent(object item, object parent)
        {
            lock (Sync)
            {
                object existing;
                if (!Parents.TryGetValue(item, out existing)) Parents.Add(item, parent);
            }
        }

        internal static object ParentOf(object item)
        {
            lock (Sync)
            {
                object parent;
                return Parents.TryGetValue(item, out parent) ? parent : null;
            }
        }
    }
}
