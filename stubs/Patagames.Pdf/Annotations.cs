// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the annotations of a page, read through native pdfium.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Patagames.Pdf.Net.Annotations
{
    /// <summary>The annotations of a page; each is read (subtype, rectangle) and its pdfium handle closed right away.</summary>
    public class PdfAnnotationCollection : IEnumerable<PdfAnnotation>
    {
        private readonly PdfPage _page;

        internal PdfAnnotationCollection(PdfPage page)
        {
            _page = page;
        }

        public int Count
        {
            get { return Native.FPDFPage_GetAnnotCount(_page.Ptr); }
        }

        public IEnumerator<PdfAnnotation> GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                IntPtr annot = Native.FPDFPage_GetAnnot(_page.Ptr, i);
                if (annot == IntPtr.Zero) continue;
                PdfAnnotation annotation;
                try
                {
                    FS_RECTF rect;
                    if (Native.FPDFAnnot_GetRect(annot, out rect) == 0) rect = new FS_RECTF();
                    annotation = Native.FPDFAnnot_GetSubtype(annot) == Native.ANNOT_LINK ? new PdfLinkAnnotation(rect) : new PdfAnnotation(rect);
                }
                finally
                {
                    Native.FPDFPage_CloseAnnot(annot);
                }
                yield return annotation;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfAnnotation : IDisposable
    {
        internal PdfAnnotation(FS_RECTF rectangle)
        {
            Rectangle = rectangle;
        }

        /// <summary>The annotation rectangle (Rect) in page units.</summary>
        public FS_RECTF Rectangle { get; private set; }

        /// <summary>The pdfium handle was already closed when the annotation was read.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>An annotation of subtype Link.</summary>
    public class PdfLinkAnnotation : PdfAnnotation
    {
        internal PdfLinkAnnotation(FS_RECTF rectangle) : base(rectangle) { }
    }
}
