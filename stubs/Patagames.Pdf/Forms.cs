// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the interactive form, read through pdfium's form environment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Patagames.Pdf.Net
{
    /// <summary>Passed to PdfDocument.Load; then holds pdfium's form-fill environment of that document.</summary>
    public class PdfForms
    {
        private IntPtr _formInfo;
        internal IntPtr Handle;
        internal PdfDocument Document;

        public PdfForms()
        {
        }

        /// <summary>The form of the loaded document; null before PdfDocument.Load.</summary>
        public PdfInteractiveForms InterForm { get; private set; }

        /// <summary>
        /// FPDFDOC_InitFormFillEnvironment with a version 1 FPDF_FORMFILLINFO whose callbacks are
        /// all empty: the form is only read, never shown or edited.
        /// </summary>
        internal void Attach(PdfDocument document)
        {
            Detach();
            Document = document;
            _formInfo = Marshal.AllocHGlobal(1024);
            for (int i = 0; i < 1024; i += 8) Marshal.WriteInt64(_formInfo, i, 0);
            Marshal.WriteInt32(_formInfo, 0, 1);
            Handle = Native.FPDFDOC_InitFormFillEnvironment(document.Ptr, _formInfo);
            InterForm = new PdfInteractiveForms(this);
        }

        internal void Detach()
        {
            if (Handle != IntPtr.Zero) Native.FPDFDOC_ExitFormFillEnvironment(Handle);
            if (_formInfo != IntPtr.Zero) Marshal.FreeHGlobal(_formInfo);
            Handle = IntPtr.Zero;
            _formInfo = IntPtr.Zero;
        }
    }

    /// <summary>The fields of the document, found through the widget annotations of its pages.</summary>
    public class PdfInteractiveForms
    {
        private readonly PdfForms _forms;

        internal PdfInteractiveForms(PdfForms forms)
        {
            _forms = forms;
        }

        /// <summary>True for an XFA form (FPDF_GetFormType: full or foreground XFA).</summary>
        public bool HasXFAForm
        {
            get
            {
                int type = Native.FPDF_GetFormType(_forms.Document.Ptr);
                return type == 2 || type == 3;
            }
        }

        /// <summary>Every field that has a widget on some page, once per full name, in page order.</summary>
        public PdfFieldCollections Fields
        {
            get
            {
                List<PdfField> fields = new List<PdfField>();
                HashSet<string> names = new HashSet<string>();
                int count = Native.FPDF_GetPageCount(_forms.Document.Ptr);
                for (int i = 0; i < count; i++)
                {
                    IntPtr page = Native.FPDF_LoadPage(_forms.Document.Ptr, i);
                    if (page == IntPtr.Zero) continue;
                    try
                    {
                        foreach (PdfField field in WidgetFields(page))
                            if (names.Add(field.FullName ?? "")) fields.Add(field);
                    }
                    finally
                    {
                        Native.FPDF_ClosePage(page);
                    }
                }
                return new PdfFieldCollections(fields);
            }
        }

        /// <summary>One control per widget annotation of the page.</summary>
        public IEnumerable<PdfControl> GetPageControls(PdfPage page)
        {
            return WidgetFields(page.Ptr).Select(field => new PdfControl(field)).ToList();
        }

        private IEnumerable<PdfField> WidgetFields(IntPtr page)
        {
            List<PdfField> fields = new List<PdfField>();
            int count = Native.FPDFPage_GetAnnotCount(page);
            for (int i = 0; i < count; i++)
            {
                IntPtr annot = Native.FPDFPage_GetAnnot(page, i);
                if (annot == IntPtr.Zero) continue;
                try
                {
                    if (Native.FPDFAnnot_GetSubtype(annot) != Native.ANNOT_WIDGET) continue;
                    string name = Native.ReadWide((buffer, length) => Native.FPDFAnnot_GetFormFieldName(_forms.Handle, annot, buffer, length));
                    string value = Native.ReadWide((buffer, length) => Native.FPDFAnnot_GetFormFieldValue(_forms.Handle, annot, buffer, length));
                    fields.Add(new PdfField(name, value));
                }
                finally
                {
                    Native.FPDFPage_CloseAnnot(annot);
                }
            }
            return fields;
        }
    }

    public class PdfFieldCollections : IEnumerable<PdfField>
    {
        private readonly List<PdfField> _fields;

        internal PdfFieldCollections(List<PdfField> fields)
        {
            _fields = fields;
        }

        public int Count
        {
            get { return _fields.Count; }
        }

        public IEnumerator<PdfField> GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PdfField
    {
        internal PdfField(string fullName, string value)
        {
            FullName = fullName;
            Value = value;
        }

        /// <summary>The fully qualified field name (partial names joined by dots).</summary>
        public string FullName { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>A widget of a field on a page.</summary>
    public class PdfControl
    {
        internal PdfControl(PdfField field)
        {
            Field = field;
        }

        public PdfField Field { get; private set; }
    }
}
