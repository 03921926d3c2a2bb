using System;
using System.Collections.Generic;
using Zalvavia.YAPP.Streams;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// A rectangle in default user space units (1/72 inch).
    /// </summary>
    public class PDRectangle
    {
        internal float Left { get; private set; }
        internal float Bottom { get; private set; }
        internal float Right { get; private set; }
        internal float Top { get; private set; }
        public float Width { get { return Right - Left; } }
        public float Height { get { return Top - Bottom; } }

        internal PDRectangle(float x1, float y1, float x2, float y2)
        {
            Left = Math.Min(x1, x2);
            Right = Math.Max(x1, x2);
            Bottom = Math.Min(y1, y2);
            Top = Math.Max(y1, y2);
        }

        /// <summary>The rectangle of a four-number array, or null.</summary>
        internal static PDRectangle FromArray(PDObject o)
        {
            if (!o.IsArray(4)) return null;
            PDArray a = o.GetArray();
            for (int i = 0; i < 4; i++)
                if (!a.Get(i).IsNum()) return null;
            return new PDRectangle(a.Get(0).GetNum(), a.Get(1).GetNum(), a.Get(2).GetNum(), a.Get(3).GetNum());
        }

        internal PDRectangle Intersect(PDRectangle other)
        {
            float l = Math.Max(Left, other.Left), b = Math.Max(Bottom, other.Bottom);
            float r = Math.Min(Right, other.Right), t = Math.Min(Top, other.Top);
            if (r < l || t < b) return this;
            return new PDRectangle(l, b, r, t);
        }
    }

    /// <summary>
    /// A form field that has a widget on a page: its fully qualified name and its value (/V,
    /// taken from the nearest field in the parent chain that has one).
    /// </summary>
    public class PDFieldInfo
    {
        public string Name { get; private set; }
        public PDObject Value { get; private set; }

        internal PDFieldInfo(string name, PDObject value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// One page. As an object it is the page dictionary, with the inheritable entries
    /// (Resources, MediaBox, CropBox, Rotate) filled in from the page tree.
    /// </summary>
    public class PDIPage : PDObject
    {
        private PDFieldInfo[] _fields;

        /// <summary>0-based index of the page in the document.</summary>
        public int PageNumber { get; private set; }

        internal PDIPage(PDIDocument doc, int index, PDRef source, PDDictionary dict)
            : base(PDObjectType.Dict)
        {
            PageNumber = index;
            DictValue = dict;
            Source = source;
        }

        /// <summary>
        /// A page boundary: MediaBox (US Letter when missing), CropBox (MediaBox when missing,
        /// clipped to it), BleedBox, TrimBox and ArtBox (CropBox when missing).
        /// </summary>
        public PDRectangle GetBBox(string boxName)
        {
            PDRectangle media = PDRectangle.FromArray(DictValue.Lookup("MediaBox")) ?? new PDRectangle(0, 0, 612, 792);
            if (boxName == "MediaBox") return media;
            PDRectangle crop = PDRectangle.FromArray(DictValue.Lookup("CropBox"));
            crop = crop == null ? media : crop.Intersect(media);
            if (boxName == "CropBox") return crop;
            PDRectangle box = PDRectangle.FromArray(DictValue.Lookup(boxName));
            return box == null ? crop : box.Intersect(media);
        }

        /// <summary>Width of the visible page (the CropBox), not rotated.</summary>
        public float Width { get { return GetBBox("CropBox").Width; } }

        /// <summary>Height of the visible page (the CropBox), not rotated.</summary>
        public float Height { get { return GetBBox("CropBox").Height; } }

        private float UserUnit
        {
            get
            {
                PDObject u = DictValue.Lookup("UserUnit");
                return u.IsNum() && u.GetNum() > 0 ? u.GetNum() : 1f;
            }
        }

        /// <summary>Width in 1/72 inch after the page's /UserUnit is applied.</summary>
        public float ScaledWidth { get { return Width * UserUnit; } }

        /// <summary>Height in 1/72 inch after the page's /UserUnit is applied.</summary>
        public float ScaledHeight { get { return Height * UserUnit; } }

        /// <summary>The page rotation in degrees: 0, 90, 180 or 270.</summary>
        public int Rotate
        {
            get
            {
                PDObject r = DictValue.Lookup("Rotate");
                if (!r.IsNum()) return 0;
                int deg = ((int)r.GetNum() % 360 + 360) % 360;
                return deg - deg % 90;
            }
        }

        /// <summary>
        /// The objects of the page's content streams in order: operands, then their operator as a
        /// Cmd object. Several content streams are read as one.
        /// </summary>
        public PDObject[] GetContentObjects()
        {
            var data = new List<byte>();
            PDObject contents = DictValue.Lookup("Contents");
            var parts = new List<PDObject>();
            if (contents.IsStream()) parts.Add(contents);
            else if (contents.IsArray())
                for (int i = 0; i < contents.GetArray().Length; i++) parts.Add(contents.GetArray().Get(i));
            foreach (PDObject part in parts)
            {
                if (!part.IsStream()) continue;
                byte[] buffer = new byte[0];
                part.GetStream().GetData(ref buffer, 0);
                data.AddRange(buffer);
                data.Add((byte)'\n');
            }

            var result = new List<PDObject>();
            var parser = new PDParser(new PDLexer(new PDMemStream(data.ToArray())));
            for (PDObject o = parser.getObj(); !o.IsEOF(); o = parser.getObj())
                result.Add(o);
            return result.ToArray();
        }

        /// <summary>The fields of the widget annotations of this page, in /Annots order.</summary>
        public PDFieldInfo[] GetFieldInfo()
        {
            if (_fields != null) return _fields;
            var fields = new List<PDFieldInfo>();
            PDObject annots = DictValue.Lookup("Annots");
            if (annots.IsArray())
            {
                for (int i = 0; i < annots.GetArray().Length; i++)
                {
                    PDObject annot = annots.GetArray().Get(i);
                    if (!annot.IsDict() || !annot.GetDict().Lookup("Subtype").IsName("Widget")) continue;

                    var names = new List<string>();
                    PDObject value = PDObject.NullObject;
                    var seen = new HashSet<PDDictionary>();
                    for (PDObject field = annot; field.IsDict() && seen.Add(field.GetDict()) && seen.Count < 64; field = field.GetDict().Lookup("Parent"))
                    {
                        PDObject t = field.GetDict().Lookup("T");
                        if (t.IsString()) names.Insert(0, t.GetUnicodeString());
                        if (value.IsNull()) value = field.GetDict().Lookup("V");
                    }
                    fields.Add(new PDFieldInfo(string.Join(".", names), value));
                }
            }
            _fields = fields.ToArray();
            return _fields;
        }
    }
}
