using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.PdfProfile;
using static Enterprise.Tests.PdfiumProfile;
using static Enterprise.Tests.TestPdf;

namespace Enterprise.Tests
{
    /// <summary>
    /// The PDF checks of 056's WorkflowExtension_PDFIUM (on the Patagames.Pdf stand-in), each
    /// run through the engine in a pdfium loop over a PDF that has what the check looks for and
    /// one that has not.
    /// </summary>
    public class PdfiumJobTests
    {
        private readonly string _folder = NewTempFolder("pdfium");

        private string Plain(string name = "plain.pdf", int pages = 1) => Write(_folder, name, pages);

        private static PdfRectangle Box(double y) => new PdfRectangle(new XRect(10, y, 50, 20));

        [Fact]
        public void BookmarksOfDocumentAreCountedAndBrokenOnesReported()
        {
            var marked = Write(_folder, "marked.pdf", 2, doc =>
            {
                doc.Outlines.Add("Intro", doc.Pages[1]);
                var missing = doc.Outlines.Add("Annex", doc.Pages[0]);
                missing.Elements.Remove("/Dest");
                missing.Elements["/A"] = Dict(doc, false, "/S", "/GoToR", "/F", "annex.pdf", "/D", Array(doc, 0, "/Fit"));
            });
            var plain = Plain("plain.pdf", 2);

            var engine = RunPdfium(new[] { marked, plain },
                PdfRule("R1", "{4D622531-1FDD-472B-BDED-2C8C4BF663E0}", "type_list", "broken", "save_count_to", "r_bookmarks_[mod_param:#index]"),
                PdfRule("R2", "{B54D05DF-7029-4991-83C6-54B3A027AC87}", "page_threshold", "1", "bookmarks_min_count", "1"));

            Assert.Equal(new[] { " | " + marked + " | Annex | annex.pdf" }, engine.Findings("R1"));
            Assert.Equal(new[] { "2", "0" }, new[] { engine.Var("r_bookmarks_0"), engine.Var("r_bookmarks_1") });
            Assert.Equal(new[] { " | " + plain + " | 2" }, engine.Findings("R2"));
        }

        [Fact]
        public void HyperlinksAreClassifiedAndBrokenFileLinksReported()
        {
            var target = Plain("target.pdf");
            var linked = Write(_folder, "linked.pdf", 2, doc =>
            {
                doc.Pages[0].AddWebLink(Box(10), "https://example.org/");
                doc.Pages[0].AddFileLink(Box(40), "target.pdf");
                doc.Pages[0].AddFileLink(Box(70), "gone.pdf");
                doc.Pages[1].AddDocumentLink(Box(10), 1);
            });
            var rest = new[] { "invalid_link_syntax", "", "weblink_pattern", "", "threshold", "", "destination_pattern", "", "save_result_to", "", "save_success_to", "", "save_error_to", "", "case_sensitive", "" };

            var engine = RunPdfium(new[] { linked, target },
                PdfRule("R1", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", new[] { "type_list", "broken", "save_count_to", "r_links_[mod_param:#index]" }.Concat(rest).ToArray()),
                PdfRule("R2", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", new[] { "type_list", "extwww" }.Concat(rest).ToArray()));

            Assert.Equal(new[] { " | " + linked + " | 000001 | gone.pdf" }, engine.Findings("R1"));
            Assert.Equal(new[] { " | " + linked + " | 000001 | https://example.org/" }, engine.Findings("R2"));
            Assert.Equal(new[] { "4", "0" }, new[] { engine.Var("r_links_0"), engine.Var("r_links_1") });
        }

        [Fact]
        public void NeesMainTocMustLinkEveryFileOfTheSequence()
        {
            var sequence = Path.Combine(_folder, "app", "0000");
            Directory.CreateDirectory(Path.Combine(sequence, "m2"));
            Write(sequence, "cover.pdf");
            Write(Path.Combine(sequence, "m2"), "overview.pdf");
            Write(Path.Combine(sequence, "m2"), "summary.pdf");
            var toc = Write(sequence, "ctd-toc.pdf", 1, doc =>
            {
                doc.Pages[0].AddFileLink(Box(10), "cover.pdf");
                doc.Pages[0].AddFileLink(Box(40), "m2/overview.pdf");
            });

            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{A62C0560-235A-495B-B8F5-408C64F48C09}", "toc_file", toc), "NeeS"), Path.Combine(_folder, "app"), "0000");
            engine.RunProfile();

            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_nees_missing_link]] | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "m2", "summary.pdf") }, engine.Findings("R1"));
        }
    }
}
