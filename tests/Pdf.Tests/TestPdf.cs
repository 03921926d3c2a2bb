using System;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Enterprise.Tests
{
    /// <summary>
    /// Writes the small PDFs the tests run the actions on (PDFsharp): A4 pages, each with one line
    /// of Helvetica text drawn by a hand-written content stream (no font resolver needed); an
    /// edit callback adds what a test needs (outlines, links, forms, ...).
    /// </summary>
    public static class TestPdf
    {
        public static string Write(string folder, string name, int pages = 1, Action<PdfDocument> edit = null, string text = "Page")
        {
            var doc = new PdfDocument();
            var font = Dict(doc, true, "/Type", "/Font", "/Subtype", "/Type1", "/BaseFont", "/Helvetica");
            for (int i = 0; i < pages; i++)
            {
                var page = doc.AddPage();
                page.Resources.Elements["/Font"] = Dict(doc, false, "/F1", font.Reference);
                SetContent(page, "BT /F1 12 Tf 72 720 Td (" + text + " " + (i + 1) + ") Tj ET");
            }
            edit?.Invoke(doc);
            var path = Path.Combine(folder, name);
            doc.Save(path);
            return path;
        }

        /// <summary>Gives the page one content stream with the given operators.</summary>
        public static void SetContent(PdfPage page, string operators)
        {
            var content = Dict(page.Owner, true);
            content.CreateStream(Encoding.ASCII.GetBytes(operators));
            page.Elements["/Contents"] = content.Reference;
        }

        /// <summary>
        /// A dictionary from key/value pairs: a string starting with '/' is a name, other strings
        /// are text strings, PdfItem values go in as they are; indirect ones are added to the document.
        /// </summary>
        public static PdfDictionary Dict(PdfDocument doc, bool indirect, params object[] pairs)
        {
            var dict = new PdfDictionary(doc);
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                dict.Elements[(string)pairs[i]] = Item(pairs[i + 1]);
            if (indirect)
                doc.Internals.AddObject(dict);
            return dict;
        }

        public static PdfArray Array(PdfDocument doc, params object[] items) => new PdfArray(doc, items.Select(Item).ToArray());

        private static PdfItem Item(object value)
        {
            switch (value)
            {
                case PdfItem item: return item;
                case string s when s.StartsWith("/"): return new PdfName(s);
                case string s: return new PdfString(s);
                case int n: return new PdfInteger(n);
                case double d: return new PdfReal(d);
                case bool b: return new PdfBoolean(b);
                default: throw new ArgumentException(value?.ToString());
            }
        }
    }
}
