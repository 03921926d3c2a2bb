using System;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using static Enterprise.Tests.TestPdf;

namespace Enterprise.Tests
{
    /// <summary>
    /// The test PDFs that the PDF (YAPP) and the pdfium tests both run their checks on, written
    /// into the given folder; a <c>then</c> callback adds what only one of the two needs.
    /// </summary>
    public static class TestPdfs
    {
        private static PdfRectangle Box(double y) => new PdfRectangle(new XRect(10, y, 50, 20));

        /// <summary>marked.pdf: two bookmarks, "Annex" a GoToR to the missing annex.pdf.</summary>
        public static string Bookmarked(string folder)
        {
            return Write(folder, "marked.pdf", 2, doc =>
            {
                doc.Outlines.Add("Intro", doc.Pages[1]);
                var missing = doc.Outlines.Add("Annex", doc.Pages[0]);
                missing.Elements.Remove("/Dest");
                missing.Elements["/A"] = Dict(doc, false, "/S", "/GoToR", "/F", "annex.pdf", "/D", Array(doc, 0, "/Fit"));
            });
        }

        /// <summary>linked.pdf: a web link, file links to target.pdf and the missing gone.pdf, a link inside the document.</summary>
        public static string Hyperlinked(string folder)
        {
            return Write(folder, "linked.pdf", 2, doc =>
            {
                doc.Pages[0].AddWebLink(Box(10), "https://example.org/");
                doc.Pages[0].AddFileLink(Box(40), "target.pdf");
                doc.Pages[0].AddFileLink(Box(70), "gone.pdf");
                doc.Pages[1].AddDocumentLink(Box(10), 1);
            });
        }

        /// <summary>A NeeS sequence folder with three files; its ctd-toc.pdf (returned) links all but m2/summary.pdf.</summary>
        public static string NeesSequence(string sequence)
        {
            Directory.CreateDirectory(Path.Combine(sequence, "m2"));
            Write(sequence, "cover.pdf");
            Write(Path.Combine(sequence, "m2"), "overview.pdf");
            Write(Path.Combine(sequence, "m2"), "summary.pdf");
            return Write(sequence, "ctd-toc.pdf", 1, doc =>
            {
                doc.Pages[0].AddFileLink(Box(10), "cover.pdf");
                doc.Pages[0].AddFileLink(Box(40), "m2/overview.pdf");
            });
        }

        /// <summary>annotated.pdf: a web link and a text note "Fix this".</summary>
        public static string Annotated(string folder)
        {
            return Write(folder, "annotated.pdf", 1, doc =>
            {
                doc.Pages[0].AddWebLink(Box(10), "https://example.org/");
                doc.Pages[0].Annotations.Elements.Add(Dict(doc, true, "/Type", "/Annot", "/Subtype", "/Text", "/Rect", Array(doc, 100, 100, 120, 120), "/Contents", "Fix this"));
            });
        }

        /// <summary>acro.pdf: an AcroForm text field applicant = Alice; xfa.pdf: XFA data with applicant Bob.</summary>
        public static (string Acro, string Xfa) Forms(string folder)
        {
            var acro = Write(folder, "acro.pdf", 1, doc =>
            {
                var field = Dict(doc, true, "/Type", "/Annot", "/Subtype", "/Widget", "/FT", "/Tx", "/T", "applicant", "/V", "Alice", "/Rect", Array(doc, 10, 10, 200, 30));
                doc.Pages[0].Annotations.Elements.Add(field);
                doc.Internals.Catalog.Elements["/AcroForm"] = Dict(doc, false, "/Fields", Array(doc, field.Reference));
            });
            var xfa = Write(folder, "xfa.pdf", 1, doc =>
            {
                var stream = Dict(doc, true);
                stream.CreateStream(Encoding.UTF8.GetBytes("<xdp:xdp xmlns:xdp=\"http://ns.adobe.com/xdp/\"><xfa:datasets xmlns:xfa=\"http://www.xfa.org/schema/xfa-data/1.0/\"><xfa:data><form1><applicant>Bob</applicant></form1></xfa:data></xfa:datasets></xdp:xdp>"));
                doc.Internals.Catalog.Elements["/AcroForm"] = Dict(doc, false, "/Fields", Array(doc), "/XFA", stream.Reference);
            });
            return (acro, xfa);
        }

        /// <summary>odd.pdf: version 1.7, two-column layout, bookmarks pane hidden; plain.pdf: version 1.4.</summary>
        public static (string Odd, string Plain) Layouts(string folder)
        {
            var odd = Write(folder, "odd.pdf", 2, doc =>
            {
                doc.Version = 17;
                doc.PageLayout = PdfPageLayout.TwoColumnLeft;
                doc.Outlines.Add("Start", doc.Pages[0]);
                doc.PageMode = PdfPageMode.UseNone;
            });
            var plain = Write(folder, "plain.pdf", 1, doc => doc.Version = 14);
            return (odd, plain);
        }

        /// <summary>images.pdf: page 2 has an LZW image and a reference XObject (to other.pdf) in its resources.</summary>
        public static string Images(string folder, Action<PdfDocument> then = null)
        {
            return Write(folder, "images.pdf", 2, doc =>
            {
                var image = Dict(doc, true, "/Type", "/XObject", "/Subtype", "/Image", "/Width", 1, "/Height", 1, "/ColorSpace", "/DeviceGray", "/BitsPerComponent", 8, "/Filter", "/LZWDecode");
                image.CreateStream(new byte[] { 0x80, 0x0B, 0x60, 0x50, 0x22, 0x0C, 0x0C, 0x85, 0x01 });
                var form = Dict(doc, true, "/Type", "/XObject", "/Subtype", "/Form", "/BBox", Array(doc, 0, 0, 10, 10), "/Ref", Dict(doc, false, "/F", "other.pdf", "/Page", 0));
                form.CreateStream(new byte[0]);
                doc.Pages[1].Resources.Elements["/XObject"] = Dict(doc, false, "/Im1", image.Reference, "/Fm1", form.Reference);
                then?.Invoke(doc);
            });
        }

        /// <summary>portfolio.pdf: a collection (portfolio); attached.pdf: embedded tool.exe and data.csv.</summary>
        public static (string Portfolio, string Attached) Portfolio(string folder)
        {
            var portfolio = Write(folder, "portfolio.pdf", 1, doc =>
            {
                doc.Internals.Catalog.Elements["/Extensions"] = Dict(doc, false, "/ADBE", Dict(doc, false, "/BaseVersion", "/1.7", "/ExtensionLevel", 3));
                doc.Internals.Catalog.Elements["/Collection"] = Dict(doc, false, "/Type", "/Collection");
            });
            var attached = Write(folder, "attached.pdf", 1, doc =>
            {
                doc.AddEmbeddedFile("tool.exe", new MemoryStream(new byte[] { 1, 2, 3 }));
                doc.AddEmbeddedFile("data.csv", new MemoryStream(Encoding.ASCII.GetBytes("a,b")));
            });
            return (portfolio, attached);
        }

        /// <summary>scripted.pdf: document-level JavaScript in the catalog's name tree.</summary>
        public static string Scripted(string folder)
        {
            return Write(folder, "scripted.pdf", 1, doc =>
            {
                var js = Dict(doc, true, "/S", "/JavaScript", "/JS", "app.alert('hi');");
                doc.Internals.Catalog.Elements["/Names"] = Dict(doc, false, "/JavaScript", Dict(doc, false, "/Names", Array(doc, "init", js.Reference)));
            });
        }

        /// <summary>fonts.pdf: besides Helvetica (F1) the TrueType fonts Verdana (F2) and Arial (F3), not embedded.</summary>
        public static string Fonts(string folder, Action<PdfDocument> then = null)
        {
            return Write(folder, "fonts.pdf", 1, doc =>
            {
                var fontDict = (PdfDictionary)doc.Pages[0].Resources.Elements["/Font"];
                fontDict.Elements["/F2"] = Dict(doc, true, "/Type", "/Font", "/Subtype", "/TrueType", "/BaseFont", "/Verdana").Reference;
                fontDict.Elements["/F3"] = Dict(doc, true, "/Type", "/Font", "/Subtype", "/TrueType", "/BaseFont", "/Arial").Reference;
                then?.Invoke(doc);
            });
        }

        /// <summary>locked.pdf: a user (open) password; restricted.pdf: an owner password that denies printing.</summary>
        public static (string Locked, string Restricted) Protected(string folder)
        {
            var locked = Write(folder, "locked.pdf", 1, doc => doc.SecuritySettings.UserPassword = "secret");
            var restricted = Write(folder, "restricted.pdf", 1, doc =>
            {
                doc.SecuritySettings.OwnerPassword = "owner";
                doc.SecuritySettings.PermitPrint = false;
                doc.SecuritySettings.PermitFullQualityPrint = false;
            });
            return (locked, restricted);
        }
    }
}
