/*
 * Runs PDF checks through the engine, mostly in a pdfium loop started by RunPdfium over files
 * built with PDFsharp by the TestPdf and TestPdfs helpers. Findings read as parts joined by |,
 * usually a title, the file and details. Variables with [mod_param:#index] in their names get the
 * file's zero-based position in the loop, so r_x_0 belongs to the first file. A few facts start a
 * profile with a single rule and no loop, for checks that take a toc or pdf parameter.
 */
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
using static Enterprise.Tests.TestPdfs;

namespace Enterprise.Tests
{
    /// <summary>
    /// The PDF checks of 056's WorkflowExtension_PDFIUM (on the Patagames.Pdf stand-in), each
    /// run through the engine in a pdfium loop over a PDF that has what the check looks for and
    /// one that has not.
    /// </summary>
    public class PdfiumJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every fact writes into a temporary folder
        /// of its own.
        /// </summary>
        private readonly string _folder = NewTempFolder("pdfium");

        /// <summary>
        /// Writes a plain PDF with the given page count, one page by default, into the fact's
        /// folder and returns its path.
        /// </summary>
        private string Plain(string name = "plain.pdf", int pages = 1) => Write(_folder, name, pages);

        /// <summary>
        /// A 50 by 20 rectangle at x 10. Varying y keeps several links on one page from
        /// overlapping.
        /// </summary>
        private static PdfRectangle Box(double y) => new PdfRectangle(new XRect(10, y, 50, 20));

        [Fact]
        public void BookmarksOfDocumentAreCountedAndBrokenOnesReported()
        {
            var marked = Bookmarked(_folder);
            var plain = Plain("plain.pdf", 2);

            // R1 lists broken bookmarks and counts bookmarks per file. R2 asks for at least one
            // bookmark in files longer than one page.
            var engine = RunPdfium(new[] { marked, plain },
                PdfRule("R1", "{4D622531-1FDD-472B-BDED-2C8C4BF663E0}", "type_list", "broken", "save_count_to", "r_bookmarks_[mod_param:#index]"),
                PdfRule("R2", "{B54D05DF-7029-4991-83C6-54B3A027AC87}", "page_threshold", "1", "bookmarks_min_count", "1"));

            Assert.Equal(new[] { " | " + marked + " | Annex | annex.pdf" }, engine.Findings("R1"));
            // The bookmarked file has two bookmarks and the plain one none.
            Assert.Equal(new[] { "2", "0" }, new[] { engine.Var("r_bookmarks_0"), engine.Var("r_bookmarks_1") });
            // Only the two-page plain file is reported by R2. The bookmarked file meets the
            // minimum.
            Assert.Equal(new[] { " | " + plain + " | 2" }, engine.Findings("R2"));
        }

        [Fact]
        public void HyperlinksAreClassifiedAndBrokenFileLinksReported()
        {
            var target = Plain("target.pdf");
            var linked = Hyperlinked(_folder);
            // The hyperlink action's remaining parameters, all passed empty.
            var rest = new[] { "invalid_link_syntax", "", "weblink_pattern", "", "threshold", "", "destination_pattern", "", "save_result_to", "", "save_success_to", "", "save_error_to", "", "case_sensitive", "" };

            // R1 counts links and lists broken ones, and R2 lists external web links, both over
            // the same two files.
            var engine = RunPdfium(new[] { linked, target },
                PdfRule("R1", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", new[] { "type_list", "broken", "save_count_to", "r_links_[mod_param:#index]" }.Concat(rest).ToArray()),
                PdfRule("R2", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", new[] { "type_list", "extwww" }.Concat(rest).ToArray()));

            // The page is written as six digits, and only the file link to gone.pdf is broken.
            Assert.Equal(new[] { " | " + linked + " | 000001 | gone.pdf" }, engine.Findings("R1"));
            Assert.Equal(new[] { " | " + linked + " | 000001 | https://example.org/" }, engine.Findings("R2"));
            // The linked file has four links and target.pdf none.
            Assert.Equal(new[] { "4", "0" }, new[] { engine.Var("r_links_0"), engine.Var("r_links_1") });
        }

        [Fact]
        public void NeesMainTocMustLinkEveryFileOfTheSequence()
        {
            var sequence = Path.Combine(_folder, "app", "0000");
            var toc = NeesSequence(sequence);

            // A NeeS-typed profile started on the application folder and sequence 0000, so the
            // check sees every file of that sequence.
            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{A62C0560-235A-495B-B8F5-408C64F48C09}", "toc_file", toc), "NeeS"), Path.Combine(_folder, "app"), "0000");
            engine.RunProfile();

            // The finding names the one sequence file, m2/summary.pdf, that the main toc does not
            // link to.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_nees_missing_link]] | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "m2", "summary.pdf") }, engine.Findings("R1"));
        }

        [Fact]
        public void BrokenLinkOfModuleTocIsReportedOnce()
        {
            var module = Path.Combine(_folder, "m1");
            Directory.CreateDirectory(module);
            Write(module, "overview.pdf");
            Write(module, "summary.pdf");
            // Two links resolve and one points to gone.pdf, which is never written.
            var toc = Write(module, "m1-toc.pdf", 1, doc =>
            {
                doc.Pages[0].AddFileLink(Box(10), "overview.pdf");
                doc.Pages[0].AddFileLink(Box(40), "summary.pdf");
                doc.Pages[0].AddFileLink(Box(70), "gone.pdf");
            });

            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{62C84DC8-F293-4824-86CB-AB83798C7E99}", "toc_file", toc, "ignore_file_list", "")));
            engine.RunProfile();

            // Exactly one finding may be the not-working hyperlink message for gone.pdf.
            Assert.Single(engine.Findings("R1"), f => f.Contains("i18n_txt_rpt_pdf_hyperlink_is_not_working") && f.Contains("gone.pdf"));
        }

        [Fact]
        public void PageCountAndSizesAreReadAndOddSizesFound()
        {
            var mixed = Write(_folder, "mixed.pdf", 3, doc =>
            {
                // 612 by 792 points is 8.5 by 11 inches.
                doc.Pages[1].Width = XUnit.FromPoint(612);
                doc.Pages[1].Height = XUnit.FromPoint(792);
                // A 400 by 400 point page, which fits no size the check expects.
                doc.Pages[2].Width = XUnit.FromPoint(400);
                doc.Pages[2].Height = XUnit.FromPoint(400);
            });

            // R1 stores page counts. R2 stores page sizes and R3 odd sizes, each holding in its
            // variable the name of another variable that holds the XML, hence the double Var
            // lookups below.
            var engine = RunPdfium(new[] { Plain(), mixed },
                PdfRule("R1", "{D6677F21-6FEE-4C99-8DD6-60FCA39EB05F}", "save_result_to", "r_pages_[mod_param:#index]"),
                PdfRule("R2", "{6A60259D-2838-4673-80E1-F7C9B4647C96}", "page_number", "*", "save_result_to_var", "r_sizes_[mod_param:#index]"),
                PdfRule("R3", "{D2E28108-A399-48DD-9F40-B18DFBD56DA5}", "page_number", "*", "save_result_to_var", "r_odd_[mod_param:#index]", "save_result_to", "", "save_result_to_file", "", "tolerance", "",
                    "width_a4", "", "height_a4", "", "width_letter", "", "height_letter", "", "save_success_to", "r_sizes_ok"));

            Assert.Equal(new[] { "1", "3" }, new[] { engine.Var("r_pages_0"), engine.Var("r_pages_1") });
            Assert.Contains("<page number=\"3\" width=\"400\"", engine.Var(engine.Var("r_sizes_1")));
            // R3 reports failure through save_success_to because odd pages were found.
            Assert.Equal("false", engine.Var("r_sizes_ok"));
            // 612 by 792 points converts to 215.9 by 279.4 millimetres, which the check notes as a
            // page that may have been A4.
            Assert.Contains("<page page=\"2\" width=\"215.9\" height=\"279.4\" Note=\"A4 to Letter?\" />", engine.Var(engine.Var("r_odd_1")));
            // Pages 2 and 3 of the mixed file are listed, and the plain file is not reported.
            Assert.Equal(new[] { "Incorrect Page Size | " + mixed + " | 2, 3" }, engine.Findings("R3"));
        }

        [Fact]
        public void PageQualityChecksFindBlankPagesMarginsSmallFontsColoursAndText()
        {
            // page 2 blank; page 3 small print and red text in the left margin; page 4 the text searched for
            var pages = Write(_folder, "pages.pdf", 4, doc =>
            {
                // An empty content stream makes page 2 blank.
                SetContent(doc.Pages[1], "");
                // Text at size 4 falls below the minimum of 6 set below. The red fill (1 0 0 rg)
                // text starts at x 10, by the left edge.
                SetContent(doc.Pages[2], "BT /F1 4 Tf 72 400 Td (small print here) Tj ET BT 1 0 0 rg /F1 12 Tf 10 300 Td (Red warning) Tj ET");
                SetContent(doc.Pages[3], "BT /F1 12 Tf 72 720 Td (Confidential draft) Tj ET");
            });
            // Parameters shared by R1 to R5: every page, findings shown in the report.
            var report = new[] { "pages", "*", "show_in_report", "true" };
            var margins = new[] { "margin_top", "20", "margin_left", "20", "margin_right", "20", "margin_bottom", "20" };

            var engine = RunPdfium(new[] { pages },
                PdfRule("R1", "{856F7C1A-48C6-4955-811C-471B7A96ED25}", report),
                PdfRule("R2", "{20DD695D-9964-4FCD-A7E0-DE256712FFE6}", report.Concat(margins).ToArray()),
                PdfRule("R3", "{3B9E26F1-22BB-4E4C-A07D-30D95B381F66}", report.Concat(new[] { "min_font_size", "6" }).ToArray()),
                PdfRule("R4", "{53B98860-6114-4E3D-9771-1F68D5F2E04C}", report.Concat(new[] { "color_for_text", "0,0,0", "color_tolerance", "10" }).ToArray()),
                PdfRule("R5", "{AC8A5CFB-2B9E-43B4-931B-757FD7A58A97}", report.Concat(new[] { "text", "Confidential" }).ToArray()),
                // a margin given with its unit is not a number: the check says so and stops
                PdfRule("R6", "{20DD695D-9964-4FCD-A7E0-DE256712FFE6}", report.Concat(margins.Skip(2)).Concat(new[] { "margin_top", "20mm", "report_error", "true" }).ToArray()));

            Assert.Equal(new[] { "Blank Pages | " + pages + " | 2" }, engine.Findings("R1"));
            // Only page 3 breaks a margin, and the side is named after two spaces.
            Assert.Equal(new[] { "L10N[[i18n_txt_margin_error|{def}Incorrect Page Margins]] | " + pages + " | 3  (left)" }, engine.Findings("R2"));
            Assert.Equal(new[] { "L10N[[i18n_txt_font_size_error|{def}Pages with Font size smaller than ]]6 | " + pages + " | 3" }, engine.Findings("R3"));
            Assert.Equal(new[] { "L10N[[i18n_txt_font_color_text_error|{def}Pages with incorrect text font colors]] | " + pages + " | 3" }, engine.Findings("R4"));
            // The search finds Confidential on page 4 only.
            Assert.Equal(new[] { " | " + pages + " | 4" }, engine.Findings("R5"));
            // Skip(2) drops the first margin_top pair, so R6 gets 20mm as its only top margin and
            // fails with a parameter error instead of a page list.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_error|{def}Error]] | L10N[[i18n_txt_margin_parameter_error|{def}Incorrect margin values]]" }, engine.Findings("R6"));
        }

        [Fact]
        public void FontColoursWithoutToleranceAreCheckedForTheExactColour()
        {
            // Page 2 has black and red text, and only black is allowed.
            var pages = Write(_folder, "colours.pdf", 2, doc => SetContent(doc.Pages[1], "BT /F1 12 Tf 72 720 Td (Black text) Tj ET BT 1 0 0 rg /F1 12 Tf 72 700 Td (Red warning) Tj ET"));

            var engine = RunPdfium(new[] { pages },
                PdfRule("R1", "{53B98860-6114-4E3D-9771-1F68D5F2E04C}", "pages", "*", "show_in_report", "true", "color_for_text", "0,0,0", "color_tolerance", "", "save_success_to", "r_colours_ok"));

            // With an empty tolerance, red on page 2 is reported.
            Assert.Equal(new[] { "L10N[[i18n_txt_font_color_text_error|{def}Pages with incorrect text font colors]] | " + pages + " | 2" }, engine.Findings("R1"));
            // The finding does not make the check fail, and save_success_to is still true.
            Assert.Equal("true", engine.Var("r_colours_ok"));
        }

        [Fact]
        public void TextIsExtractedFromPagesAndFromAnArea()
        {
            // The text argument puts Quality summary 1 on page 1. Page 2's content is replaced by
            // a heading at y 720 and Footer at y 100.
            var file = Write(_folder, "text.pdf", 2, doc => SetContent(doc.Pages[1], "BT /F1 12 Tf 72 720 Td (Quality summary 2) Tj ET BT /F1 12 Tf 72 100 Td (Footer) Tj ET"), text: "Quality summary");

            // R1 reads every page, R2 only an area of page 2 as XML, and R3 uses a second text
            // action on the last page.
            var engine = RunPdfium(new[] { file },
                PdfRule("R1", "{22C90949-9939-4497-860D-2C83838A52C7}", "save_result_to_var", "r_text"),
                PdfRule("R2", "{22C90949-9939-4497-860D-2C83838A52C7}", "pages", "2", "save_as_xml", "true", "save_result_to_var", "r_area",
                    "rect_left", "20", "rect_top", "250", "rect_width", "100", "rect_height", "10"),
                PdfRule("R3", "{E50F4ED9-BDF8-4671-BC57-D1CE54B2B46D}", "pages", "last", "save_result_to_var", "r_old"));

            // Page texts follow each other with no separator, and lines within a page are split by
            // newlines. Carriage returns are stripped so the line-ending style does not matter.
            Assert.Equal("Quality summary 1Quality summary 2\nFooter", engine.Var("r_text").Replace("\r", ""));
            // The area holds only the heading, so the footer lies outside the rectangle.
            Assert.Equal("<root><page number=\"2\">Quality summary 2</page></root>", engine.Var(engine.Var("r_area")));
            Assert.Equal("Quality summary 2\nFooter", engine.Var("r_old").Replace("\r", ""));
        }

        [Fact]
        public void AnnotationsAreListedByType()
        {
            var annotated = Annotated(_folder);

            // R1 runs with defaults. R2 lists only Link annotations, with the type list wrapped in
            // commas.
            var engine = RunPdfium(new[] { annotated, Plain() },
                PdfRule("R1", "{C5DE0E3D-777D-46BE-A1C5-0B045E213912}"),
                PdfRule("R2", "{07978E97-6400-4104-8598-C1FF842E62D6}", "annotation_types", ",Link,", "show_in_report", "true", "use_subreport_output", "true"));

            // R1 leaves out links and widgets by default
            Assert.Equal(new[] { " | " + annotated + " | 1 | Fix this" }, engine.Findings("R1"));
            // The link has no contents, so its slot before the type is empty.
            Assert.Equal(new[] { " | " + annotated + " | 1 |  | Link" }, engine.Findings("R2"));
        }

        [Fact]
        public void FormFieldsAndXfaDataAreRead()
        {
            var (acro, xfa) = Forms(_folder);

            // The XFA file is first in the loop (index 0) and the AcroForm file second (index 1).
            var engine = RunPdfium(new[] { xfa, acro },
                PdfRule("R1", "{B292AEE2-DE53-4275-B227-E501E5818C6E}", "save_result_to", "r_acro_[mod_param:#index]"),
                PdfRule("R2", "{50BA4D80-9213-4396-94BC-69773C85AFF9}", "field_name", "applicant", "save_value_to", "r_value"),
                PdfRule("R3", "{66AF9EF5-84D5-434F-9C85-4897AC255110}", "save_result_to", "r_has_xfa_[mod_param:#index]"),
                PdfRule("R4", "{3C696842-2343-472E-B123-7C640349EC6B}", "save_value_to_variable", "r_xfa_[mod_param:#index]"),
                PdfRule("R5", "{8794EDD7-889B-46BB-B516-CFFAF610AC4B}", "save_to_var", "r_fields_[mod_param:#index]"));

            // r_value has no index. It holds Alice, the applicant field of the AcroForm file,
            // which the loop reaches last.
            Assert.Equal("Alice", engine.Var("r_value"));
            Assert.Equal(new[] { "False", "True" }, new[] { engine.Var("r_acro_0"), engine.Var("r_acro_1") });
            Assert.Equal(new[] { "True", "False" }, new[] { engine.Var("r_has_xfa_0"), engine.Var("r_has_xfa_1") });
            Assert.Contains("<applicant>Bob</applicant>", engine.Var("r_xfa_0"));
            // R5's variable is read with an underscore after the given name. For the XFA file it
            // holds the XFA data.
            Assert.Contains("<applicant>Bob</applicant>", engine.Var("r_fields_0_"));
            // For the AcroForm file, each field is listed with its page, name and value.
            Assert.Equal("<root><field><page>1</page><name>applicant</name><value>Alice</value></field></root>", engine.Var("r_fields_1_"));
        }

        [Fact]
        public void InitialViewVersionAndFastWebViewAreChecked()
        {
            var (odd, plain) = Layouts(_folder);

            // R1 checks layout and bookmarks pane, R2 the PDF version against a list, R3 fast web
            // view, and R4 stores the page layout.
            var engine = RunPdfium(new[] { odd, plain },
                PdfRule("R1", "{C7E8A9D2-2288-4B07-8510-2FC6EE8BCE36}", "options", "layout,bookmarks_pane"),
                PdfRule("R2", "{514087F8-E687-44A1-9C45-13A6050E16F0}", "version_list", "1.4,1.5,1.6", "save_result_to", "r_version"),
                PdfRule("R3", "{1DF9EEB8-A85B-4BCF-A70D-5E901557265A}"),
                PdfRule("R4", "{E383C202-992F-42BD-AF88-765C46AA21A0}", "save_layout_to", "r_layout_[mod_param:#index]"));

            // The odd file gets one finding for layout or magnification and one for the hidden
            // bookmarks pane.
            Assert.Equal(new[] { " | " + odd + " | L10N[[i18n_txt_rpt_pdf_invalid_layout_or_magnification]]", " | " + odd + " | L10N[[i18n_txt_rpt_pdf_bookmarks_panel_not_visible]]" }, engine.Findings("R1"));
            Assert.Equal(new[] { " | " + odd + " | 1.7" }, engine.Findings("R2"));
            // Version 1.7 of the odd file is outside the list. r_version is not indexed and keeps
            // the version of the plain file, the last one looped.
            Assert.Equal("1.4", engine.Var("r_version"));
            // PDFsharp writes no linearized files
            Assert.Equal(new[] { " | " + odd, " | " + plain }, engine.Findings("R3"));
            // The plain file sets no page layout, which is stored as the text null.
            Assert.Equal(new[] { "TwoColumnLeft", "null" }, new[] { engine.Var("r_layout_0"), engine.Var("r_layout_1") });
        }

        [Fact]
        public void InfoItemAndXmpMetadataAreRead()
        {
            var file = Write(_folder, "info.pdf", 1, doc => doc.Info.Title = "Clinical Overview");

            // R1 reads the Title info item, and R2 reads the XMP metadata packet.
            var engine = RunPdfium(new[] { file },
                PdfRule("R1", "{A7391039-E8BC-4CEC-9570-7C1ABA8EB294}", "item_name", "Title", "save_value_to", "r_title", "save_success_to", "r_title_ok", "save_error_to", ""),
                PdfRule("R2", "{2E101423-CABE-41DE-BE13-1820BB122A8A}", "save_value_to", "r_xmp"));

            Assert.Equal(new[] { "Clinical Overview", "true" }, new[] { engine.Var("r_title"), engine.Var("r_title_ok") });
            // PDFsharp writes the XMP packet itself, with the title in dc:title
            Assert.Contains("<rdf:li xml:lang=\"x-default\">Clinical Overview</rdf:li>", engine.Var("r_xmp"));
        }

        [Fact]
        public void ImagesWithCompressionAndReferenceXObjectsAreFound()
        {
            // Page 2 draws image Im1 scaled to 10 by 10 points at 100,100, and then form XObject
            // Fm1.
            var images = Images(_folder, doc => SetContent(doc.Pages[1], "q 10 0 0 10 100 100 cm /Im1 Do Q q /Fm1 Do Q"));

            var engine = RunPdfium(new[] { images, Plain() },
                PdfRule("R1", "{AB632441-31C1-4C1A-886D-E849B5CDBD9D}", "compression_name", "LZWDecode", "save_result_to", "r_lzw_pages_[mod_param:#index]", "save_success_to", "", "save_error_to", "", "report_text", ""),
                PdfRule("R2", "{15EA3DE0-0F25-472E-B6D0-154CEA38519C}", "save_result_to", "r_ref_pages_[mod_param:#index]"));

            // The LZW finding lists only the page list, 2, without the file name.
            Assert.Equal(new[] { "Images with invalid compression found (page list) | 2" }, engine.Findings("R1"));
            Assert.Equal(new[] { "2", "" }, new[] { engine.Var("r_lzw_pages_0"), engine.Var("r_lzw_pages_1") });
            Assert.Equal(new[] { "Reference XObjects found | " + images + " | 2" }, engine.Findings("R2"));
            // The plain file stores an empty page list for both checks.
            Assert.Equal(new[] { "2", "" }, new[] { engine.Var("r_ref_pages_0"), engine.Var("r_ref_pages_1") });
        }

        [Fact]
        public void PortfolioAndAttachmentsAreFound()
        {
            var (portfolio, attached) = Portfolio(_folder);

            // Attachment names are matched against the regular expression \.exe$. The third, plain
            // file sets its variable to an empty string.
            var engine = RunPdfium(new[] { portfolio, attached, Plain() },
                PdfRule("R1", "{739C6325-B57F-402A-A641-67AF15E4F430}", "invalid_embedded_file_types", "\\.exe$", "save_result_to", "r_attached_[mod_param:#index]"));

            // the file spec holds the name under F and UF, and both match
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_portfolio_found]] | " + portfolio, "L10N[[i18n_txt_rpt_pdf_invalid_attachments_found]] | " + attached + " | tool.exe,tool.exe" }, engine.Findings("R1"));
            // The portfolio file stores the word portfolio instead of a name list.
            Assert.Equal(new[] { "portfolio", "tool.exe,tool.exe", "" }, new[] { engine.Var("r_attached_0"), engine.Var("r_attached_1"), engine.Var("r_attached_2") });
        }

        [Fact]
        public void DocumentLevelAndOtherJavaScriptIsFound()
        {
            var scripted = Scripted(_folder);
            var button = Write(_folder, "button.pdf", 1, doc =>
                doc.Pages[0].Annotations.Elements.Add(Dict(doc, true, "/Type", "/Annot", "/Subtype", "/Link", "/Rect", Array(doc, 10, 10, 60, 30),
                    "/A", Dict(doc, true, "/S", "/JavaScript", "/JS", "this.print();").Reference)));

            var engine = RunPdfium(new[] { scripted, button, Plain() },
                PdfRule("R1", "{14313B60-F0FB-42D7-A6E0-454D290E8A7F}"),
                PdfRule("R2", "{9E2F22D6-8128-45FB-83E8-CCD536767968}", "save_details_to_var", "r_js_[mod_param:#index]"));

            // R1 looks only at the document-level catalog, so it finds the scripted file and not
            // the button.
            Assert.Equal(new[] { "Documents with Javascript in the document level catalog | " + scripted }, engine.Findings("R1"));
            // R2 finds scripts in both files.
            Assert.Equal(new[] { "Documents with Javascript | " + scripted, "Documents with Javascript | " + button }, engine.Findings("R2"));
            // The details for the second file end with the action's script.
            Assert.EndsWith("this.print();", engine.Var("r_js_1"));
        }

        [Fact]
        public void NonStandardFontsThatAreNotEmbeddedAreReported()
        {
            // Helvetica is one of the standard PDF fonts and Arial is on the allowed list. Verdana
            // is neither, and it is not embedded.
            var fonts = Fonts(_folder, doc => SetContent(doc.Pages[0], "BT /F1 12 Tf 72 720 Td (Helvetica) Tj ET BT /F2 12 Tf 72 700 Td (Verdana) Tj ET BT /F3 12 Tf 72 680 Td (Arial) Tj ET"));

            var engine = RunPdfium(new[] { fonts, Plain() },
                PdfRule("R1", "{68A9D9E6-48C3-486F-8331-A3E28C96C08A}", "valid_fonts_list", "arial", "check_type", "not_embedded", "save_result_to", "r_fonts_[mod_param:#index]"));

            Assert.Equal(new[] { " | " + fonts + " | [Verdana] " }, engine.Findings("R1"));
            // Font names are bracketed and followed by a space, and the plain file stores an empty
            // string.
            Assert.Equal(new[] { "[Verdana] ", "" }, new[] { engine.Var("r_fonts_0"), engine.Var("r_fonts_1") });
        }

        [Fact]
        public void CorruptedPagesLeftoverXfaPagesAndTextAfterTheTrailerAreFound()
        {
            // Page 2 draws an image, Im9, that the page resources do not define.
            var broken = Write(_folder, "broken.pdf", 2, doc => SetContent(doc.Pages[1], "q /Im9 Do Q"));
            // Page text matching the placeholder message of an XFA form that was never rendered.
            var leftover = Write(_folder, "leftover.pdf", 1, text: "Please wait... If this message is not eventually replaced, your viewer may not be able to display this type of document");
            var appended = Plain("appended.pdf");
            // 1100 characters appended after the end of a valid file.
            File.AppendAllText(appended, new string('x', 1100));

            // R1 checks corruption, over three damaged files and one plain one.
            var engine = RunPdfium(new[] { broken, leftover, appended, Plain() },
                PdfRule("R1", "{13322026-B06D-49B8-BD7A-3029C7098A86}", "save_result_to", "r_corrupted_[mod_param:#index]"));

            var corrupted = "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid]] | ";
            var expected = new[] { corrupted + broken + "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid_page|2]]", corrupted + leftover, corrupted + appended };
            // The loop's own INIT step reports the same corruption before any rule runs, and R1
            // repeats it.
            Assert.Equal(expected, engine.Findings("INIT"));
            Assert.Equal(expected, engine.Findings("R1"));
            // The broken file's value names the bad page after a colon, and the plain file's value
            // is empty.
            Assert.Equal(new[] { "corrupted:2", "corrupted", "corrupted", "" }, Enumerable.Range(0, 4).Select(i => engine.Var("r_corrupted_" + i)));
        }

        [Fact]
        public void PasswordAndPermissionProtectionAreReported()
        {
            var (locked, restricted) = Protected(_folder);

            // Three modes are given with spaces after the commas, and all three are read.
            var engine = RunPdfium(new[] { locked, restricted, Plain() },
                PdfRule("R1", "{32A09AE6-EA33-4CD7-8331-1BA20D2445DD}", "check_mode", "cannot_open, no_print, owner_password", "save_result_to", "r_protection_[mod_param:#index]"));

            // Encrypted files raise no corruption findings at loop start.
            Assert.Empty(engine.Findings("INIT"));
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_document_requires_password]] | " + locked,
                "L10N[[i18n_txt_rpt_pdf_protection_found]] | " + restricted + " | i18n_txt_rpt_pdf_document_denies_printingi18n_txt_rpt_pdf_document_has_ownerpw" }, engine.Findings("R1"));
            // The locked file stores [Open Password], and the plain file an empty string.
            Assert.Equal(new[] { "[Open Password]", "i18n_txt_rpt_pdf_document_denies_printingi18n_txt_rpt_pdf_document_has_ownerpw", "" }, Enumerable.Range(0, 3).Select(i => engine.Var("r_protection_" + i)));
        }

        [Fact]
        public void InPlaceEditsAreSavedWhenTheLoopClosesTheFile()
        {
            // The file carries Title and Sponsor items, a web link, a text annotation, an
            // attachment, a page layout and an open action for the edit rules to change.
            var edit = Write(_folder, "edit.pdf", 1, doc =>
            {
                doc.Info.Title = "Draft";
                doc.Info.Elements["/Sponsor"] = new PdfString("ACME");
                doc.Pages[0].AddWebLink(Box(10), "https://example.org/");
                doc.Pages[0].Annotations.Elements.Add(Dict(doc, true, "/Type", "/Annot", "/Subtype", "/Text", "/Rect", Array(doc, 100, 100, 120, 120), "/Contents", "Fix this"));
                doc.AddEmbeddedFile("data.csv", new MemoryStream(Encoding.ASCII.GetBytes("a,b")));
                doc.PageLayout = PdfPageLayout.TwoColumnLeft;
                doc.Internals.Catalog.Elements["/OpenAction"] = Array(doc, doc.Pages[0].Reference, "/Fit");
            });

            // R1 and R2 set Title and a new Study item, and R3 removes Sponsor. R4 removes Text
            // annotations, R5 removes attachments and R6 resets opening settings.
            var engine = RunPdfium(new[] { edit },
                PdfRule("R1", "{1EFF9A90-FAED-40A5-9DBD-810EE56086C8}", "item_name", "Title", "item_value", "Final"),
                PdfRule("R2", "{1EFF9A90-FAED-40A5-9DBD-810EE56086C8}", "item_name", "Study", "item_value", "S-101"),
                PdfRule("R3", "{260FC28F-9E17-4253-945D-0F1E5694F245}", "item_name", "Sponsor"),
                PdfRule("R4", "{FF08D609-480E-4D05-9F66-02B815CF18E4}", "annotation_types", "Text", "show_in_report", "true"),
                PdfRule("R5", "{AFF88C1D-5928-4DCB-A1E1-9FBF52F64F07}", "show_in_report", "true"),
                PdfRule("R6", "{BF240D79-DE62-4851-B32A-7762BF936E88}"));

            Assert.Equal(new[] { "Annotations removed | " + edit + " | 1 | 1" }, engine.Findings("R4"));
            Assert.Equal(new[] { "Attachments removed | " + edit + " | data.csv" }, engine.Findings("R5"));
            Assert.Equal(new[] { "Opening settings | " + edit + " | Opening settings have been updated." }, engine.Findings("R6"));
            // Reopened with PDFsharp after the loop has closed the file, so only what was saved is
            // seen.
            using (var doc = PdfSharp.Pdf.IO.PdfReader.Open(edit, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                var info = doc.Info.Elements;
                // The save also rewrites the Producer item.
                Assert.Equal(new[] { "Final", "S-101", "ZALVAVIA eValidator" }, new[] { info.GetString("/Title"), info.GetString("/Study"), info.GetString("/Producer") });
                Assert.False(info.ContainsKey("/Sponsor"));
                // The web link remains as the only annotation, after the Text annotation is
                // removed.
                Assert.Equal("/Link", ((PdfDictionary)doc.Pages[0].Annotations.Elements.GetObject(0)).Elements.GetName("/Subtype"));
                Assert.Equal(1, doc.Pages[0].Annotations.Count);
                var catalog = doc.Internals.Catalog.Elements;
                // The Names dictionary stays but loses its EmbeddedFiles entry.
                Assert.False(catalog.GetDictionary("/Names").Elements.ContainsKey("/EmbeddedFiles"));
                // PageLayout remains as an explicit null, while OpenAction is removed outright.
                Assert.IsType<PdfNull>(catalog["/PageLayout"]);
                Assert.False(catalog.ContainsKey("/OpenAction"));
            }
        }

        [Fact]
        public void PagesListedWithSpacesAfterTheCommasAreAllRead()
        {
            var file = Write(_folder, "three.pdf", 3);

            // With "1, 3", the spaces after the comma must not stop page 3 from being read.
            var engine = RunPdfium(new[] { file }, PdfRule("R1", "{22C90949-9939-4497-860D-2C83838A52C7}", "pages", "1, 3", "save_result_to_var", "r_text"));

            // The default page text is Page followed by the page number. Line breaks are stripped
            // before comparing.
            Assert.Equal("Page 1Page 3", engine.Var("r_text").Replace("\r", "").Replace("\n", ""));
        }

        [Fact]
        public void HyperlinkThresholdCountsTheLinksAndLeavesThemToLaterChecks()
        {
            var target = Plain("target.pdf");
            var linked = Hyperlinked(_folder);
            var rest = new[] { "invalid_link_syntax", "", "weblink_pattern", "", "destination_pattern", "", "save_result_to", "", "save_success_to", "", "save_error_to", "", "case_sensitive", "" };

            // R1 reports files with more links than the threshold of one. R2 then looks for broken
            // links in the same files.
            var engine = RunPdfium(new[] { linked, target },
                PdfRule("R1", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", new[] { "type_list", "excessiveusage", "threshold", "1", "save_count_to", "r_links_[mod_param:#index]" }.Concat(rest).ToArray()),
                PdfRule("R2", "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", new[] { "type_list", "broken", "threshold", "" }.Concat(rest).ToArray()));

            // The finding carries the threshold and the count, four links.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_link_threshold|1]] | " + linked + " | 4" }, engine.Findings("R1"));
            Assert.Equal(new[] { "4", "0" }, new[] { engine.Var("r_links_0"), engine.Var("r_links_1") });
            // R2 still finds the broken link, so links counted by R1 stay available to the later
            // check.
            Assert.Equal(new[] { " | " + linked + " | 000001 | gone.pdf" }, engine.Findings("R2"));
        }

        [Fact]
        public void VneesPartTocLinksIntoAddInfoAreReportedOnceOnEveryRun()
        {
            var p3 = Path.Combine(_folder, "0000", "p3");
            // The p3 toc links its own overview and the 3e-gmo sub-toc. The sub-toc links two
            // levels up into add-info.
            Directory.CreateDirectory(Path.Combine(p3, "3e-gmo"));
            Write(p3, "overview.pdf");
            Write(Path.Combine(p3, "3e-gmo"), "p3e-toc.pdf", 1, doc => doc.Pages[0].AddFileLink(Box(10), "../../add-info/extra.pdf"));
            var toc = Write(p3, "p3-toc.pdf", 1, doc =>
            {
                doc.Pages[0].AddFileLink(Box(10), "overview.pdf");
                doc.Pages[0].AddFileLink(Box(40), "3e-gmo/p3e-toc.pdf");
            });
            // Parameters used by both rules. forbid_links_to_add_info makes a link into add-info a
            // finding.
            var check = new[] { "toc_file", toc, "ignore_file_list", "", "forbid_links_to_add_info", "true" };

            // The same check runs twice in one profile, outside any loop.
            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{81CFF407-799C-4842-8134-39BD5D92BC76}", check) + EngineTestHost.Rule("R2", "{81CFF407-799C-4842-8134-39BD5D92BC76}", check)));
            engine.RunProfile();

            // The link reached through the sub-toc is named with backslashes and reported against
            // the top toc.
            var addInfo = new[] { "p3-toc.pdf - should not have a link or bookmark to files in add-info | ..\\..\\add-info\\extra.pdf" };
            Assert.Equal(addInfo, engine.Findings("R1"));
            // Each run reports it once. A second run neither drops nor repeats the finding.
            Assert.Equal(addInfo, engine.Findings("R2"));
        }

        [Fact]
        public void VneesPartTocCheckedInALoopOverOtherFilesReadsTheToc()
        {
            var p1 = Path.Combine(_folder, "0000", "p1");
            Directory.CreateDirectory(p1);
            Write(p1, "cover.pdf");
            var toc = Write(p1, "p1-toc.pdf", 1, doc => doc.Pages[0].AddFileLink(Box(10), "cover.pdf"));

            // The loop walks an unrelated plain file while toc_file names the part toc, so the
            // check has to read its toc from the parameter.
            var engine = RunPdfium(new[] { Plain() }, PdfRule("R1", "{81CFF407-799C-4842-8134-39BD5D92BC76}", "toc_file", toc, "save_success_to", "", "save_error_to", ""));

            // No findings, because the toc's only link resolves to cover.pdf.
            Assert.Empty(engine.Findings("R1"));
        }

        [Fact]
        public void InfoItemThatIsNotTextReadsAsEmpty()
        {
            // The Revision item is an integer, not a string.
            var file = Write(_folder, "revision.pdf", 1, doc => doc.Info.Elements["/Revision"] = new PdfInteger(3));

            var engine = RunPdfium(new[] { file },
                PdfRule("R1", "{A7391039-E8BC-4CEC-9570-7C1ABA8EB294}", "item_name", "Revision", "save_value_to", "r_revision", "save_success_to", "r_revision_ok", "save_error_to", ""));

            Assert.Empty(engine.Findings("R1"));
            // A non-text item reads as an empty string, and the read still reports success without
            // a finding.
            Assert.Equal(new[] { "", "true" }, new[] { engine.Var("r_revision"), engine.Var("r_revision_ok") });
        }

        [Fact]
        public void InfoEditThatCannotBeSavedIsNoSuccess()
        {
            var file = Plain("title.pdf");
            // the name the edited copy is saved under is taken by a folder
            Directory.CreateDirectory(file + "_$changed$");

            // Runs the info edit outside a loop, naming the file through the pdf parameter.
            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{1EFF9A90-FAED-40A5-9DBD-810EE56086C8}", "pdf", file, "ignore_file_list", "", "item_name", "Title", "item_value", "Final", "save_success_to", "r_saved")));
            engine.RunProfile();

            // The blocked save shows up as false in save_success_to.
            Assert.Equal("false", engine.Var("r_saved"));
        }

        [Fact]
        public void DocumentWithTooFewBookmarksIsReported()
        {
            var marked = Bookmarked(_folder);

            // A minimum of three bookmarks, while the bookmarked file has two.
            var engine = RunPdfium(new[] { marked },
                PdfRule("R1", "{B54D05DF-7029-4991-83C6-54B3A027AC87}", "page_threshold", "1", "bookmarks_min_count", "3", "save_result_to", "r_existence"));

            Assert.Equal(new[] { " | " + marked + " | 2" }, engine.Findings("R1"));
            // The result variable gives the reason and the bookmark count after |.
            Assert.Equal("too few bookmarks|2", engine.Var("r_existence"));
        }

        [Fact]
        public void ProtectionWithReportTextIsReportedForProtectedDocumentsOnly()
        {
            var (locked, restricted) = Protected(_folder);

            // With report_text set, the text replaces the file path in each finding. The
            // unprotected plain file is not reported.
            var engine = RunPdfium(new[] { locked, restricted, Plain() },
                PdfRule("R1", "{32A09AE6-EA33-4CD7-8331-1BA20D2445DD}", "check_mode", "cannot_open, no_print", "save_result_to", "", "report_text", "Protected"));

            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_document_requires_password]] | Protected",
                "L10N[[i18n_txt_rpt_pdf_protection_found]] | Protected" }, engine.Findings("R1"));
        }
    }
}
