// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the embedded files of a document.
using System;
using System.Collections;
using System.Collections.Generic;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf.Net
{
    /// <summary>The embedded files (EmbeddedFiles name tree) as pdfium lists them.</summary>
    public class PdfAttachmentCollection : IEnumerable<PdfAttachment>
    {
        private readonly PdfDocument _document;

        internal PdfAttachmentCollection(PdfDocument document)
        {
            _document = document;
        }

        public int Count
        {
            get { return Native.FPDFDoc_GetAttachmentCount(_document.Ptr); }
        }

        /// <summary>
        /// Removes every embedded file: the EmbeddedFiles entry leaves the Names dictionary of the
        /// object model (what Save writes) and pdfium deletes its entries, so Count is 0 afterwards.
        /// </summary>
        public void Clear()
        {
            Sharp.PdfDictionary root = _document.Cos.Root;
            if (root != null && CosModel.Resolve(root.Elements["/Names"]) is Sharp.PdfDictionary names)
                names.Elements.Remove("/EmbeddedFiles");
            for (int i = Count - 1; i >= 0; i--) Native.FPDFDoc_DeleteAttachment(_document.Ptr, i);
        }

        public IEnumerator<PdfAttachment> GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                IntPtr attachment = Native.FPDFDoc_GetAttachment(_document.Ptr, i);
                if (attachment == IntPtr.Zero) continue;
                string name = Native.ReadWide((buffer, length) => Native.FPDFAttachment_GetName(attachment, buffer, length));
                yield return new PdfAttachment(new PdfFileSpecification(name));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfAttachment
    {
        internal PdfAttachment(PdfFileSpecification fileSpecification)
        {
            FileSpecification = fileSpecification;
        }

        public PdfFileSpecification FileSpecification { get; private set; }
    }

    public class PdfFileSpecification
    {
        internal PdfFileSpecification(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>The name of the embedded file.</summary>
        public string FileName { get; private set; }
    }
}
