// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): a page, its text and its page objects, through native pdfium.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;

namespace Patagames.Pdf.Net
{
    /// <summary>A page; pdfium loads it on first use, Dispose closes it (it can be used again afterwards).</summary>
    public class PdfPage : IDisposable
    {
        private readonly PdfDocument _document;
        private readonly int _index;
        private IntPtr _page;
        private IntPtr _textPage;

        internal PdfPage(PdfDocument document, int index)
        {
            _document = document;
            _index = index;
        }

        internal PdfDocument Document
        {
            get { return _document; }
        }

        internal IntPtr Ptr
        {
            get
            {
                if (_page == IntPtr.Zero)
                {
                    _page = Native.FPDF_LoadPage(_document.Ptr, _index);
                    if (_page == IntPtr.Zero) throw new InvalidOperationException("pdfium could not load page " + _index);
                }
                return _page;
            }
        }

        internal IntPtr TextPtr
        {
            get
            {
                if (_textPage == IntPtr.Zero)
                {
                    _textPage = Native.FPDFText_LoadPage(Ptr);
                    if (_textPage == IntPtr.Zero) throw new InvalidOperationException("pdfium could not read the text of page " + _index);
                }
                return _textPage;
            }
        }

        public int PageIndex
        {
            get { return _index; }
        }

        /// <summary>Width in points as displayed (after the page's rotation).</summary>
        public float Width
        {
            get { return Native.FPDF_GetPageWidthF(Ptr); }
        }

        public float Height
        {
            get { return Native.FPDF_GetPageHeightF(Ptr); }
        }

        /// <summary>The page rotation in degrees: 0, 90, 180 or 270.</summary>
        public int Rotation
        {
            get { return Native.FPDFPage_GetRotation(Ptr) * 90; }
        }

        /// <summary>The page's MediaBox (pdfium reads only the page's own entry; an inherited one comes from the page tree).</summary>
        public FS_RECTF MediaBox
        {
            get
            {
                float left, bottom, right, top;
                if (Native.FPDFPage_GetMediaBox(Ptr, out left, out bottom, out right, out top) != 0)
                    return new FS_RECTF(left, top, right, bottom);
                PdfTypeArray box = _document.Cos.InheritedMediaBox(_index) is PdfSharp.Pdf.PdfArray array ? new PdfTypeArray(array) : null;
                if (box == null) throw new InvalidOperationException("Page " + _index + " has no MediaBox");
                float[] v = box.Select(o => o.As<PdfTypeNumber>().FloatValue).ToArray();
                return new FS_RECTF(Math.Min(v[0], v[2]), Math.Max(v[1], v[3]), Math.Max(v[0], v[2]), Math.Min(v[1], v[3]));
            }
        }

        /// <summary>The page dictionary in the object model.</summary>
        public PdfTypeDictionary Dictionary
        {
            get { return new PdfTypeDictionary(_document.Cos.Pages[_index]); }
        }

        public PdfText Text
        {
            get { return new PdfText(this); }
        }

        public PdfPageObjectsCollection PageObjects
        {
            get { return new PdfPageObjectsCollection(this); }
        }

        public PdfAnnotationCollection Annots
        {
            get { return new PdfAnnotationCollection(this); }
        }

        /// <summary>The link annotations of the page dictionary.</summary>
        public PdfLinkCollections Links
        {
            get { return new PdfLinkCollections(_document, _document.Cos.Pages[_index]); }
        }

        /// <summary>
        /// Rewrites the page content from its page objects (FPDFPage_GenerateContent), e.g. after
        /// FillColor was changed; PdfDocument.Save takes the new content over. The argument makes
        /// no difference here.
        /// </summary>
        public void GenerateContent(bool reserved)
        {
            if (Native.FPDFPage_GenerateContent(Ptr) == 0) throw new InvalidOperationException("pdfium could not generate the content of page " + _index);
            _document.RegeneratedPages.Add(_index);
        }

        public void Dispose()
        {
            if (_textPage != IntPtr.Zero) Native.FPDFText_ClosePage(_textPage);
            if (_page != IntPtr.Zero) Native.FPDF_ClosePage(_page);
            _textPage = IntPtr.Zero;
            _page = IntPtr.Zero;
        }
    }

    /// <summary>The text layer of a page (pdfium's text page).</summary>
    public class PdfText
    {
        private readonly PdfPage _page;

        internal PdfText(PdfPage page)
        {
            _page = page;
        }

        public int CountChars
        {
            get { return Native.FPDFText_CountChars(_page.TextPtr); }
        }

        public string GetText(int index, int count)
        {
            if (count <= 0) return "";
            ushort[] buffer = new ushort[count + 1];
            int written = Native.FPDFText_GetText(_page.TextPtr, index, count, buffer);
            return Chars(buffer, written);
        }

        public string GetBoundedText(FS_RECTF rect)
        {
            return GetBoundedText(rect.left, rect.top, rect.right, rect.bottom);
        }

        /// <summary>The text inside the rectangle with these edges (in page units; top and bottom may come in either order).</summary>
        public string GetBoundedText(float left, float top, float right, float bottom)
        {
            if (top < bottom)
            {
                float swap = top;
                top = bottom;
                bottom = swap;
            }
            int length = Native.FPDFText_GetBoundedText(_page.TextPtr, left, top, right, bottom, null, 0);
            if (length <= 0) return "";
            ushort[] buffer = new ushort[length + 1];
            int written = Native.FPDFText_GetBoundedText(_page.TextPtr, left, top, right, bottom, buffer, length);
            return Chars(buffer, written);
        }

        /// <summary>The first match of the text on the page, or null when there is none.</summary>
        public PdfFind Find(string text, FindFlags flags)
        {
            IntPtr handle = Native.FPDFText_FindStart(_page.TextPtr, Native.Utf16Z(text), (ulong)flags, 0);
            if (handle == IntPtr.Zero) return null;
            try
            {
                if (Native.FPDFText_FindNext(handle) == 0) return null;
                int start = Native.FPDFText_GetSchResultIndex(handle);
                int count = Native.FPDFText_GetSchCount(handle);
                List<FS_RECTF> rects = new List<FS_RECTF>();
                int n = Native.FPDFText_CountRects(_page.TextPtr, start, count);
                for (int i = 0; i < n; i++)
                {
                    double left, top, right, bottom;
                    if (Native.FPDFText_GetRect(_page.TextPtr, i, out left, out top, out right, out bottom) != 0)
                        rects.Add(new FS_RECTF((float)left, (float)top, (float)right, (float)bottom));
                }
                return new PdfFind(new PdfFoundText(rects));
            }
            finally
            {
                Native.FPDFText_FindClose(handle);
            }
        }

        private static string Chars(ushort[] buffer, int written)
        {
            char[] chars = new char[buffer.Length];
            int n = 0;
            while (n < buffer.Length && n < written && buffer[n] != 0)
            {
                chars[n] = (char)buffer[n];
                n++;
            }
            return new string(chars, 0, n);
        }
    }

    /// <summary>The result of PdfText.Find.</summary>
    public class PdfFind
    {
        internal PdfFind(PdfFoundText found)
        {
            FoundText = found;
        }

        public PdfFoundText FoundText { get; private set; }
    }

    /// <summary>A match: the rectangles its characters cover.</summary>
    public class PdfFoundText
    {
        internal PdfFoundText(IList<FS_RECTF> rects)
        {
            Rects = rects;
        }

        public IList<FS_RECTF> Rects { get; private set; }
    }

    /// <summary>The page objects (text, path, image, shading, form) of a loaded page.</summary>
    public class PdfPageObjectsCollection : IEnumerable<PdfPageObject>
    {
        private readonly PdfPage _page;

        internal PdfPageObjectsCollection(PdfPage page)
        {
            _page = page;
        }

        public int Count
        {
            get { return Native.FPDFPage_CountObjects(_page.Ptr); }
        }

        public IEnumerator<PdfPageObject> GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                IntPtr handle = Native.FPDFPage_GetObject(_page.Ptr, i);
                if (handle == IntPtr.Zero) continue;
                yield return Native.FPDFPageObj_GetType(handle) == Native.PAGEOBJ_TEXT ? new PdfTextObject(_page, handle) : new PdfPageObject(_page, handle);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfPageObject
    {
        internal readonly PdfPage Page;
        internal readonly IntPtr Ptr;

        internal PdfPageObject(PdfPage page, IntPtr handle)
        {
            Page = page;
            Ptr = handle;
        }

        /// <summary>The bounds on the page; an empty rectangle when pdfium has none.</summary>
        public FS_RECTF BoundingBox
        {
            get
            {
                float left, bottom, right, top;
                if (Native.FPDFPageObj_GetBounds(Ptr, out left, out bottom, out right, out top) == 0) return new FS_RECTF();
                return new FS_RECTF(left, top, right, bottom);
            }
        }
    }

    public class PdfTextObject : PdfPageObject
    {
        internal PdfTextObject(PdfPage page, IntPtr handle) : base(page, handle) { }

        public string TextUnicode
        {
            get
            {
                IntPtr textPage = Page.TextPtr;
                return Native.ReadWide((buffer, length) => Native.FPDFTextObj_GetText(Ptr, textPage, buffer, length));
            }
        }

        /// <summary>The font size set for the text (before the object's matrix).</summary>
        public float FontSize
        {
            get
            {
                float size;
                return Native.FPDFTextObj_GetFontSize(Ptr, out size) != 0 ? size : 0f;
            }
        }

        /// <summary>The object's matrix, or null when pdfium has none.</summary>
        public FS_MATRIX Matrix
        {
            get
            {
                Native.Matrix m;
                return Native.FPDFPageObj_GetMatrix(Ptr, out m) != 0 ? new FS_MATRIX(m) : null;
            }
        }

        /// <summary>The fill colour; setting it changes the object (see PdfPage.GenerateContent).</summary>
        public FS_COLOR FillColor
        {
            get
            {
                uint r, g, b, a;
                if (Native.FPDFPageObj_GetFillColor(Ptr, out r, out g, out b, out a) == 0) throw new InvalidOperationException("The text object has no fill colour");
                return new FS_COLOR((int)r, (int)g, (int)b) { A = (int)a };
            }
            set
            {
                if (Native.FPDFPageObj_SetFillColor(Ptr, (uint)value.R, (uint)value.G, (uint)value.B, (uint)value.A) == 0)
                    throw new InvalidOperationException("pdfium could not set the fill colour");
            }
        }
    }
}
