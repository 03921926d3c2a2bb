// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): the object-level handle functions, answered from the PDFsharp object model.
using System;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Pdf.Advanced;
using Sharp = PdfSharp.Pdf;

namespace Patagames.Pdf
{
    /// <summary>
    /// Low-level calls on handles. Document handles are pdfium's; object handles are those of
    /// PdfTypeBase.Handle, PdfDestination.Handle and of this class's results. Native pdfium exports
    /// none of these, so they are answered from the object model.
    /// </summary>
    public static class Pdfium
    {
        private static Sharp.PdfItem Item(IntPtr handle)
        {
            return Handles.Get(handle) as Sharp.PdfItem;
        }

        /// <summary>The Encrypt dictionary of the trailer, or IntPtr.Zero.</summary>
        public static IntPtr FPDF_GetEncryptDictionary(IntPtr document)
        {
            PdfDocument doc = PdfDocument.FromHandle(document);
            if (doc == null) return IntPtr.Zero;
            return Handles.Of(CosModel.Resolve(doc.Cos.Trailer.Elements["/Encrypt"]) as Sharp.PdfDictionary);
        }

        public static int FPDFDICT_GetCount(IntPtr dictionary)
        {
            Sharp.PdfDictionary dict = Item(dictionary) as Sharp.PdfDictionary;
            return dict == null ? 0 : dict.Elements.Count;
        }

        public static bool FPDFDICT_KeyExist(IntPtr dictionary, string key)
        {
            Sharp.PdfDictionary dict = Item(dictionary) as Sharp.PdfDictionary;
            return dict != null && dict.Elements.ContainsKey("/" + key);
        }

        /// <summary>The entry as text (string or name), or "" when it is missing or of another type.</summary>
        public static string FPDFDICT_GetStringBy(IntPtr dictionary, string key)
        {
            Sharp.PdfDictionary dict = Item(dictionary) as Sharp.PdfDictionary;
            if (dict == null || !dict.Elements.ContainsKey("/" + key)) return "";
            return TextString.Of(CosModel.Resolve(dict.Elements["/" + key])) ?? "";
        }

        /// <summary>The container the object was read from (for a named destination: the dictionary or name-tree node holding it), or IntPtr.Zero.</summary>
        public static IntPtr FPDFOBJ_GetParentObj(IntPtr obj)
        {
            Sharp.PdfItem item = Item(obj);
            return item == null ? IntPtr.Zero : Handles.Of(Handles.ParentOf(item));
        }

        /// <summary>The object number of an indirect object, 0 for a direct one.</summary>
        public static int FPDFOBJ_GetObjNum(IntPtr obj)
        {
            Sharp.PdfObject item = Item(obj) as Sharp.PdfObject;
            return item != null && item.Reference != null ? item.Reference.ObjectNumber : 0;
        }

        /// <summary>The page index of a destination array; 0xFFFFFFFF when its first element is no page of the document.</summary>
        public static uint FPDFDest_GetPageIndex(IntPtr document, IntPtr dest)
        {
            PdfDocument doc = PdfDocument.FromHandle(document);
            Sharp.PdfArray array = Item(dest) as Sharp.PdfArray;
            if (doc == null || array == null || array.Elements.Count == 0) return unchecked((uint)-1);
            return unchecked((uint)doc.Cos.PageIndexOf(array.Elements[0]));
        }
    }
}
