// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): bookmarks, links, actions and destinations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf.Net
{
    /// <summary>
    /// The children of an outline node (First, then Next), read from the object model. A Next
    /// chain that comes back to an item ends there.
    /// </summary>
    public class PdfBookmarkCollections : IEnumerable<PdfBookmark>
    {
        private readonly PdfDocument _document;
        private readonly Sharp.PdfDictionary _parent;

        internal PdfBookmarkCollections(PdfDocument document, Sharp.PdfDictionary parent)
        {
            _document = document;
            _parent = parent;
        }

        public int Count
        {
            get { return this.Count(); }
        }

        public IEnumerator<PdfBookmark> GetEnumerator()
        {
            if (_parent == null) yield break;
            HashSet<object> seen = new HashSet<object>(CosModel.ReferenceComparer.Instance);
            Sharp.PdfDictionary item = CosModel.Resolve(_parent.Elements["/First"]) as Sharp.PdfDictionary;
            while (item != null && seen.Add(item))
            {
                yield return new PdfBookmark(_document, item);
                item = CosModel.Resolve(item.Elements["/Next"]) as Sharp.PdfDictionary;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>An outline item.</summary>
    public class PdfBookmark
    {
        private readonly PdfDocument _document;
        private readonly Sharp.PdfDictionary _item;

        internal PdfBookmark(PdfDocument document, Sharp.PdfDictionary item)
        {
            _document = document;
            _item = item;
        }

        public PdfTypeDictionary Dictionary
        {
            get { return new PdfTypeDictionary(_item); }
        }

        public string Title
        {
            get { return TextString.Of(CosModel.Resolve(_item.Elements["/Title"])) ?? ""; }
        }

        /// <summary>The action (A), or null.</summary>
        public PdfAction Action
        {
            get { return PdfAction.Of(_item); }
        }

        /// <summary>The destination (Dest, else the D of a GoTo action), or null when there is none or a named one is not defined.</summary>
        public PdfDestination Destination
        {
            get { return PdfDestination.Of(_document, _item); }
        }

        public PdfBookmarkCollections Childs
        {
            get { return new PdfBookmarkCollections(_document, _item); }
        }
    }

    /// <summary>The Link annotations listed in the Annots array of a page.</summary>
    public class PdfLinkCollections
    {
        private readonly List<PdfLink> _links = new List<PdfLink>();

        internal PdfLinkCollections(PdfDocument document, Sharp.PdfDictionary page)
        {
            if (CosModel.Resolve(page.Elements["/Annots"]) is Sharp.PdfArray annots)
                foreach (Sharp.PdfItem element in annots.Elements)
                    if (CosModel.Resolve(element) is Sharp.PdfDictionary annot && annot.Elements.GetName("/Subtype") == "/Link")
                        _links.Add(new PdfLink(document, annot));
        }

        public int Count
        {
            get { return _links.Count; }
        }

        public PdfLink this[int index]
        {
            get { return _links[index]; }
        }
    }

    public class PdfLink
    {
        private readonly PdfDocument _document;
        private readonly Sharp.PdfDictionary _annot;

        internal PdfLink(PdfDocument document, Sharp.PdfDictionary annot)
        {
            _document = document;
            _annot = annot;
        }

        public PdfTypeDictionary Dictionary
        {
            get { return new PdfTypeDictionary(_annot); }
        }

        public PdfAction Action
        {
            get { return PdfAction.Of(_annot); }
        }

        /// <summary>The destination (Dest, else the D of a GoTo action), or null when there is none or a named one is not defined.</summary>
        public PdfDestination Destination
        {
            get { return PdfDestination.Of(_document, _annot); }
        }
    }

    /// <summary>The action dictionary (A) of a bookmark or link.</summary>
    public class PdfAction
    {
        private readonly Sharp.PdfDictionary _action;

        private PdfAction(Sharp.PdfDictionary action)
        {
            _action = action;
        }

        internal static PdfAction Of(Sharp.PdfDictionary owner)
        {
            Sharp.PdfDictionary action = CosModel.Resolve(owner.Elements["/A"]) as Sharp.PdfDictionary;
            return action == null ? null : new PdfAction(action);
        }

        internal Sharp.PdfDictionary Item
        {
            get { return _action; }
        }

        public PdfTypeDictionary Dictionary
        {
            get { return new PdfTypeDictionary(_action); }
        }
    }

    /// <summary>A destination: page, view and zoom of an explicit destination array, and its name when it was looked up by name.</summary>
    public class PdfDestination
    {
        private readonly Func<IntPtr> _handle;

        internal PdfDestination(string name, int pageIndex, DestinationTypes type, float? zoom, Func<IntPtr> handle)
        {
            Name = name;
            PageIndex = pageIndex;
            DestinationType = type;
            Zoom = zoom;
            _handle = handle;
        }

        /// <summary>Reads [page /View ...] from the object model; a page that is no page of the document gives -1.</summary>
        internal static PdfDestination FromArray(PdfDocument document, Sharp.PdfArray array, string name)
        {
            int page = array.Elements.Count > 0 ? document.Cos.PageIndexOf(array.Elements[0]) : -1;
            DestinationTypes type = DestinationTypes.Unknown;
            float? zoom = null;
            if (array.Elements.Count > 1 && CosModel.Resolve(array.Elements[1]) is Sharp.PdfName view)
            {
                DestinationTypes parsed;
                if (Enum.TryParse(view.Value.TrimStart('/'), false, out parsed)) type = parsed;
            }
            if (type == DestinationTypes.XYZ && array.Elements.Count > 4)
            {
                PdfTypeBase value = PdfTypeBase.Wrap(array.Elements[4], array);
                if (value is PdfTypeNumber number) zoom = number.FloatValue;
            }
            return new PdfDestination(name, page, type, zoom, () => Handles.Of(array));
        }

        /// <summary>The destination of a bookmark or link: its Dest entry, else the D entry of its GoTo action.</summary>
        internal static PdfDestination Of(PdfDocument document, Sharp.PdfDictionary owner)
        {
            Sharp.PdfItem dest = owner.Elements["/Dest"];
            if (dest == null)
            {
                PdfAction action = PdfAction.Of(owner);
                if (action != null && action.Item.Elements.GetName("/S") == "/GoTo") dest = action.Item.Elements["/D"];
            }
            dest = CosModel.Resolve(dest);
            if (dest is Sharp.PdfArray array) return FromArray(document, array, null);
            string name = TextString.Of(dest);
            if (name == null) return null;
            Sharp.PdfArray named = document.Cos.FindNamedDestination(name);
            return named == null ? null : FromArray(document, named, name);
        }

        public string Name { get; private set; }

        public int PageIndex { get; private set; }

        public DestinationTypes DestinationType { get; private set; }

        /// <summary>The zoom of an XYZ destination; null when the destination leaves it open.</summary>
        public float? Zoom { get; private set; }

        /// <summary>The handle of the destination array (see Pdfium.FPDFOBJ_GetParentObj).</summary>
        public IntPtr Handle
        {
            get { return _handle(); }
        }
    }

    /// <summary>The named destinations as pdfium lists them (Dests name tree and Dests dictionary); each is read once.</summary>
    public class PdfDestinationCollections
    {
        private readonly PdfDocument _document;
        private readonly Dictionary<int, PdfDestination> _read = new Dictionary<int, PdfDestination>();

        internal PdfDestinationCollections(PdfDocument document)
        {
            _document = document;
        }

        public int Count
        {
            get { return (int)Native.FPDF_CountNamedDests(_document.Ptr); }
        }

        /// <summary>Name, page index and view from pdfium; the handle is that of the destination array in the object model.</summary>
        public PdfDestination this[int index]
        {
            get
            {
                PdfDestination known;
                if (_read.TryGetValue(index, out known)) return known;
                long length = 0;
                IntPtr dest = Native.FPDF_GetNamedDest(_document.Ptr, index, null, ref length);
                if (dest == IntPtr.Zero || length <= 0) throw new ArgumentOutOfRangeException("index");
                byte[] buffer = new byte[length];
                dest = Native.FPDF_GetNamedDest(_document.Ptr, index, buffer, ref length);
                string name = Native.FromUtf16(buffer, (ulong)Math.Max(0, length));

                int page = Native.FPDFDest_GetDestPageIndex(_document.Ptr, dest);
                ulong count;
                float[] values = new float[4];
                ulong view = Native.FPDFDest_GetView(dest, out count, values);
                DestinationTypes type = view <= (ulong)DestinationTypes.FitBV ? (DestinationTypes)view : DestinationTypes.Unknown;
                float? zoom = null;
                if (type == DestinationTypes.XYZ && count >= 3 && !float.IsNaN(values[2])) zoom = values[2];

                PdfDestination destination = new PdfDestination(name, page, type, zoom, () => Handles.Of(_document.Cos.FindNamedDestination(name)));
                _read[index] = destination;
                return destination;
            }
        }
    }
}
