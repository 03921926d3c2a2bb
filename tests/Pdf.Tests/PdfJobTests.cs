/*
 * Writes small PDF files into a temporary folder, each built to carry or to lack one feature. It
 * then runs a PDF check on them through the engine and compares the findings and variables left.
 * Most tests call Run, which runs the rules once per listed file in a loop. Most findings there
 * read as " | ", then the file path and the details. [mod_param:#index] in a variable name is
 * replaced by the file's place in the list, counted from 0. A few tests build the profile
 * themselves, to name the file in the rule or to run a NeeS sequence.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Security;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.PdfProfile;
using static Enterprise.Tests.TestPdf;
using static Enterprise.Tests.TestPdfs;

namespace Enterprise.Tests
{
    /// <summary>
    /// The PDF checks of 056's WorkflowExtension_PDF (on Zalvavia.YAPP), each run through the
    /// engine in a loop over a PDF that has what the check looks for and one that has not.
    /// </summary>
    public class PdfJobTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test writes into its own folder.
        /// </summary>
        private readonly string _folder = NewTempFolder("pdf");

        /// <summary>
        /// A one-page plain.pdf by default. Calling it twice in one test writes the same path
        /// again.
        /// </summary>
        private string Plain(string name = "plain.pdf", int pages = 1) => Write(_folder, name, pages);

        [Fact]
        public void BookmarksOfDocumentAreCountedAndBrokenOnesReported()
        {
            var marked = Bookmarked(_folder);
            var plain = Plain("plain.pdf", 2);

            // marked comes first, so its bookmark count goes to r_bookmarks_0.
            var engine = Run(new[] { marked, plain },
                PdfRule("R1", "{E1F07B6A-F183-4EAD-AEBA-ED22832BB42B}", "type_list", "broken", "save_count_to", "r_bookmarks_[mod_param:#index]"),
                PdfRule("R2", "{90D72EC9-7EB9-4E91-89CE-D7FED2AD36C7}", "page_threshold", "1", "bookmarks_min_count", "1"));

            // Only the broken bookmark, Annex pointing at annex.pdf, becomes a finding.
            Assert.Equal(new[] { " | " + marked + " | Annex | annex.pdf" }, engine.Findings("R1"));
            Assert.Equal("2", engine.Var("r_bookmarks_0"));
            // Only plain, with 2 pages and no bookmarks, is expected to fail R2, and it is
            // reported with its page count.
            Assert.Equal(new[] { " | " + plain + " | 2" }, engine.Findings("R2"));
        }

        [Fact]
        public void HyperlinksAreClassifiedAndBrokenFileLinksReported()
        {
            // Written first so the link to target.pdf resolves and only gone.pdf is broken.
            var target = Plain("target.pdf");
            var linked = Hyperlinked(_folder);

            var engine = Run(new[] { linked, target },
                PdfRule("R1", "{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}", "type_list", "broken", "save_count_to", "r_links_[mod_param:#index]"),
                PdfRule("R2", "{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}", "type_list", "extwww"));

            // Page numbers appear padded to six digits.
            Assert.Equal(new[] { " | " + linked + " | 000001 | gone.pdf" }, engine.Findings("R1"));
            Assert.Equal(new[] { " | " + linked + " | 000001 | https://example.org/" }, engine.Findings("R2"));
            // All four links of linked are counted, not only the broken one.
            Assert.Equal("4", engine.Var("r_links_0"));
        }

        [Fact]
        public void NeesMainTocMustLinkEveryFileOfTheSequence()
        {
            var sequence = Path.Combine(_folder, "app", "0000");
            var toc = NeesSequence(sequence);

            // Profile type NeeS, with the application folder and sequence 0000 as the run's
            // target.
            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{5510210A-D093-4213-926B-01372E47F4A7}", "toc_file", toc), "NeeS"), Path.Combine(_folder, "app"), "0000");
            engine.RunProfile();

            // The TOC lacks a link to m2/summary.pdf. The L10N markers are text keys left
            // untranslated.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_nees_missing_link]] | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "m2", "summary.pdf") }, engine.Findings("R1"));
        }

        [Fact]
        public void PageCountAndOddPageSizeAreFound()
        {
            // Page 3 becomes 400 by 400 points, unlike pages 1 and 2.
            var mixed = Write(_folder, "mixed.pdf", 3, doc => { doc.Pages[2].Width = PdfSharp.Drawing.XUnit.FromPoint(400); doc.Pages[2].Height = PdfSharp.Drawing.XUnit.FromPoint(400); });

            var engine = Run(new[] { mixed },
                PdfRule("R1", "{E6098ECF-B120-4618-80F0-21766D6E8C12}", "save_result_to", "r_pages"),
                PdfRule("R2", "{19829920-C06B-4851-B1E8-DD493484CE69}", "page_number", "*", "save_result_to", "r_sizes", "save_success_to", "r_sizes_ok"));

            Assert.Equal("3", engine.Var("r_pages"));
            // One odd page is enough to make the check fail.
            Assert.Equal("false", engine.Var("r_sizes_ok"));
            // r_sizes names the variable that holds the size list, which lists page 3 but not page
            // 1.
            Assert.Contains("page=\"3\"", engine.Var(engine.Var("r_sizes")));
            Assert.DoesNotContain("page=\"1\"", engine.Var(engine.Var("r_sizes")));
        }

        [Fact]
        public void TextIsExtractedFromPages()
        {
            // The text is written on each page followed by that page's number.
            var file = Write(_folder, "text.pdf", 2, text: "Quality summary");

            var engine = Run(new[] { file },
                PdfRule("R1", "{B29F934E-2432-4402-B5A8-18825FB534DA}", "text_length", "100", "random_text_max_length", "", "random_text_min_length", "",
                    "save_text_to_var", "r_text", "save_text_to_file", "", "save_error_to", "r_text_error", "save_success_to", "r_text_ok", "save_char_count_to", "r_chars"));

            Assert.Contains("Quality summary 1", engine.Var("r_text"));
            Assert.Contains("Quality summary 2", engine.Var("r_text"));
            // The saved character count equals the length of the saved text.
            Assert.Equal(engine.Var("r_text").Length.ToString(), engine.Var("r_chars"));
        }

        [Fact]
        public void AnnotationsOtherThanLinksAreReported()
        {
            var annotated = Annotated(_folder);

            // Plain has no annotations, so the only finding is the note on page 1 of annotated.
            var engine = Run(new[] { annotated, Plain() },
                PdfRule("R1", "{AB9A5E77-33DB-4D02-8AC6-32C5C547FA3F}"));

            Assert.Equal(new[] { " | " + annotated + " | 000001 | Fix this" }, engine.Findings("R1"));
        }

        [Fact]
        public void FormFieldsAndXfaDataAreRead()
        {
            var (acro, xfa) = Forms(_folder);

            // xfa comes first, so index 0 is the XFA file and index 1 the AcroForm file.
            var engine = Run(new[] { xfa, acro },
                PdfRule("R1", "{98BC3100-5602-478F-9863-766D9759BBCE}", "save_result_to", "r_acro_[mod_param:#index]", "save_success_to", "", "save_errors_to", ""),
                PdfRule("R2", "{A8D38EAF-16BF-4529-8829-641EF22F0B2F}", "field_name", "applicant", "save_value_to", "r_value", "save_success_to", "r_value_ok"),
                PdfRule("R3", "{A745D3BC-0583-4AAA-88CE-14B8D8B1FD38}", "save_result_to", "r_has_xfa_[mod_param:#index]", "save_success_to", ""),
                PdfRule("R4", "{ADDEA975-3F7D-456C-8E9F-62697BE3EFFD}", "save_value_to_variable", "r_xfa_[mod_param:#index]", "save_value_to_file", "", "save_success_to", ""));

            Assert.Equal("Alice", engine.Var("r_value"));
            Assert.Equal(new[] { "True", "False" }, new[] { engine.Var("r_has_xfa_0"), engine.Var("r_has_xfa_1") });
            // R1 is False for the XFA file and True for the AcroForm file.
            Assert.Equal(new[] { "False", "True" }, new[] { engine.Var("r_acro_0"), engine.Var("r_acro_1") });
            Assert.Contains("<applicant>Bob</applicant>", engine.Var("r_xfa_0"));
        }

        [Fact]
        public void LayoutVersionAndFastWebViewAreChecked()
        {
            var (odd, plain) = Layouts(_folder);

            var engine = Run(new[] { odd, plain },
                PdfRule("R1", "{7BAF1E69-2E61-4770-8A88-838E8C555ECC}", "options", "layout,bookmarks_pane", "save_result_to", "", "report_text", ""),
                PdfRule("R2", "{5697A3A8-B613-4244-8D74-96C0102B4921}", "version_list", "1.4,1.5,1.6", "fallback_version", "", "report_text", "", "save_result_to", "r_version", "save_success_to", "", "save_error_to", ""),
                PdfRule("R3", "{7272BAF7-5101-4075-801D-2C292EDB23C1}", "save_result_to", "", "report_text", ""),
                PdfRule("R4", "{2FB0B0F4-C350-43DF-B051-2926B905CB71}", "save_layout_to", "r_layout_[mod_param:#index]", "save_magnification_to", "", "save_navigationmode_to", "", "save_success_to", ""));

            // odd fails both options R1 names; plain fails neither.
            Assert.Equal(new[] { " | " + odd + " | L10N[[i18n_txt_rpt_pdf_invalid_layout_or_magnification]]", " | " + odd + " | L10N[[i18n_txt_rpt_pdf_bookmarks_panel_not_visible]]" }, engine.Findings("R1"));
            // odd's version 1.7 is not in version_list.
            Assert.Equal(new[] { " | " + odd + " | 1.7" }, engine.Findings("R2"));
            // Neither written file passes R3, so both are reported with their paths only.
            Assert.Equal(new[] { " | " + odd, " | " + plain }, engine.Findings("R3"));
            Assert.Equal("1.4", engine.Var("r_version"));
            // plain has no page layout, which is expected to read as the text null.
            Assert.Equal(new[] { "TwoColumnLeft", "null" }, new[] { engine.Var("r_layout_0"), engine.Var("r_layout_1") });
        }

        [Fact]
        public void InfoItemAndXmpMetadataAreRead()
        {
            // The title is set through PDFsharp's document info, and R1 reads it back by item
            // name.
            var file = Write(_folder, "info.pdf", 1, doc => doc.Info.Title = "Clinical Overview");

            var engine = Run(new[] { file },
                PdfRule("R1", "{B2AB86CF-54A8-44A1-91C0-D7CA6F971010}", "metadata_item_name", "Title", "save_value_to", "r_title", "save_success_to", "r_title_ok", "save_error_to", ""),
                PdfRule("R2", "{19003AB9-0390-46EF-8372-092683924DE4}", "save_value_to", "r_xmp"));

            Assert.Equal("Clinical Overview", engine.Var("r_title"));
            // PDFsharp writes the XMP packet itself, with the title in dc:title
            Assert.Contains("<rdf:li xml:lang=\"x-default\">Clinical Overview</rdf:li>", engine.Var("r_xmp"));
        }

        [Fact]
        public void ImagesWithCompressionAndReferenceXObjectsAreFound()
        {
            var images = Images(_folder);

            var engine = Run(new[] { images, Plain() },
                PdfRule("R1", "{E7B42B18-DB96-4B1B-A268-1F57EC8C7222}", "compression_name", "LZWDecode", "save_result_to", "r_lzw_pages"),
                PdfRule("R2", "{44BBE602-6CB5-4E30-9309-2AC44DDFB5E1}", "save_result_to", "r_ref_pages"));

            // Only page 2 of images uses LZW. This finding lists pages without a file path.
            Assert.Equal(new[] { "Images with invalid compression found (page list) | 2" }, engine.Findings("R1"));
            Assert.Equal(new[] { "Reference XObjects found | " + images + " | 2" }, engine.Findings("R2"));
        }

        [Fact]
        public void PortfolioAndAttachmentsAreFound()
        {
            var (portfolio, attached) = Portfolio(_folder);

            // portfolio is a portfolio, attached carries an .exe and a .csv, and plain has
            // neither.
            var engine = Run(new[] { portfolio, attached, Plain() },
                PdfRule("R1", "{139AB9A0-A60D-4BC3-9723-FD4B70B3D997}", "invalid_embedded_file_types", "\\.exe$", "save_result_to", "r_portfolio"));

            var findings = engine.Findings("R1");
            Assert.Equal(2, findings.Length);
            Assert.Contains(findings, f => f.Contains("i18n_txt_rpt_pdf_portfolio_found") && f.EndsWith(portfolio));
            // The pattern \.exe$ picks tool.exe and leaves data.csv out.
            Assert.Contains(findings, f => f.Contains("i18n_txt_rpt_pdf_invalid_attachments_found") && f.Contains(attached + " | tool.exe") && !f.Contains("data.csv"));
        }

        [Fact]
        public void DocumentLevelJavaScriptIsFound()
        {
            var scripted = Scripted(_folder);

            var engine = Run(new[] { scripted, Plain() },
                PdfRule("R1", "{ECFFEB3E-B0CB-455A-9795-DF39A9A88C1A}", "save_result_to", "r_js"),
                PdfRule("R2", "{A7085990-737A-4791-8A0B-A39FE692AC82}", "save_result_to", "r_all_js"));

            // R1 looks only at the document-level catalog and R2 at any script; both find only
            // scripted.
            Assert.Equal(new[] { "Documents with Javascript in the document level catalog | " + scripted }, engine.Findings("R1"));
            Assert.Equal(new[] { "Documents with Javascript | " + scripted }, engine.Findings("R2"));
        }

        [Fact]
        public void NonStandardFontsThatAreNotEmbeddedAreReported()
        {
            var fonts = Fonts(_folder);

            // arial is the only valid font, and the not embedded Verdana is named in brackets.
            var engine = Run(new[] { fonts, Plain() },
                PdfRule("R1", "{DEA0466F-8FA5-40C4-ADC6-588D331BC56B}", "valid_fonts_list", "arial", "check_type", "not_embedded", "save_result_to", "r_fonts", "report_text", ""));

            Assert.Equal(new[] { " | " + fonts + " | [Verdana] " }, engine.Findings("R1"));
        }

        [Fact]
        public void CorruptedPagesAndLeftoverXfaPagesAreFound()
        {
            // Page 2's content is replaced by a stream that paints /Im9, and the check is expected
            // to flag that page.
            var broken = Write(_folder, "broken.pdf", 2, doc => SetContent(doc.Pages[1], "q /Im9 Do Q"));
            // A page that holds only the placeholder text of an unrendered XFA form.
            var leftover = Write(_folder, "leftover.pdf", 1, text: "Please wait... If this message is not eventually replaced, your viewer may not be able to display this type of document");

            var engine = Run(new[] { broken, leftover, Plain() },
                PdfRule("R1", "{86C375A8-D9A9-45B2-8922-C03D76DDA0E6}", "save_result_to", "r_corrupted", "report_text", ""));

            // broken is reported with page 2 as an argument of the text key; leftover is reported
            // by path alone.
            Assert.Equal(new[] { " | " + broken + "L10N[[i18n_txt_rpt_pdf_corrupted_or_invalid_page|2]]", " | " + leftover }, engine.Findings("R1"));
        }

        [Fact]
        public void PasswordAndPermissionProtectionAreReported()
        {
            var (locked, restricted) = Protected(_folder);

            // locked needs a password to open and restricted denies printing; plain is not
            // reported.
            var engine = Run(new[] { locked, restricted, Plain() },
                PdfRule("R1", "{565E82BF-6889-4684-BE4F-F128A3683A12}", "check_mode", "cannot_open, no_print", "save_result_to", "r_protection", "report_text", ""));

            var findings = engine.Findings("R1");
            Assert.Equal(2, findings.Length);
            Assert.Contains(findings, f => f.Contains("i18n_txt_rpt_pdf_document_requires_password") && f.EndsWith(locked));
            Assert.Contains(findings, f => f.Contains("i18n_txt_rpt_pdf_protection_found") && f.Contains(restricted) && f.Contains("i18n_txt_rpt_pdf_document_denies_printing"));
            // Opening the protected files must add no findings to the INIT step.
            Assert.Empty(engine.Findings("INIT"));
        }

        [Fact]
        public void TocChecksInTheLoopLeaveItsDocumentOpenForLaterChecks()
        {
            var annotated = Annotated(_folder);

            // the TOC checks are handed the loop's open document, whichever TOC they name
            var engine = Run(new[] { annotated },
                PdfRule("R1", "{16E269BF-6198-4698-8005-0A70ADF1A5E1}", "toc_file", Plain("toc1.pdf")),
                PdfRule("R2", "{227B7EA2-06A1-49E5-9C91-E9077FED5311}", "toc_file", Plain("toc2.pdf")),
                PdfRule("R3", "{5DA3C4F4-7376-40DE-9261-C8C779D6372B}", "toc_file", Plain("toc3.pdf")),
                PdfRule("R4", "{AB9A5E77-33DB-4D02-8AC6-32C5C547FA3F}"));

            // R4 still finds the annotation, so the three TOC checks before it left the document
            // open.
            Assert.Equal(new[] { " | " + annotated + " | 000001 | Fix this" }, engine.Findings("R4"));
        }

        [Fact]
        public void HyperlinksCountedFirstAreFoundLaterAndDestinationsAreTestedOnTheOpenDocument()
        {
            // Written so that linked's file link to target.pdf resolves; its path is not needed.
            Plain("target.pdf");
            var linked = Hyperlinked(_folder);
            // page 1 links the named destination "summary" (page 2), page 2 the missing "annex" (a broken link)
            var named = Write(_folder, "named.pdf", 2, doc =>
            {
                // A named destination, summary, pointing at page 2 with /Fit.
                doc.Internals.Catalog.Elements["/Dests"] = Dict(doc, true, "/summary", Array(doc, doc.Pages[1].Reference, "/Fit"));
                for (int i = 0; i < 2; i++)
                    doc.Pages[i].Annotations.Elements.Add(Dict(doc, true, "/Type", "/Annot", "/Subtype", "/Link", "/Rect", Array(doc, 10, 10, 60, 30),
                        "/A", Dict(doc, false, "/S", "/GoTo", "/D", i == 0 ? "/summary" : "/annex")));
            });

            // Here the rules name their file with pdf instead of looping. R1 counts links in
            // linked before R2 looks for broken links in the same file.
            var engine = StartWithProfile(Profile(
                EngineTestHost.Rule("R1", "{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}", "pdf", linked, "ignore_file_list", "", "type_list", "excessiveusage") +
                EngineTestHost.Rule("R2", "{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}", "pdf", linked, "ignore_file_list", "", "type_list", "broken") +
                EngineTestHost.Rule("R3", "{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}", "pdf", named, "ignore_file_list", "", "type_list", "destproblem", "save_count_to", "r_named_links")));
            engine.RunProfile();

            Assert.Equal(new[] { " | " + linked + " | 000001 | gone.pdf" }, engine.Findings("R2"));
            // Both named links are counted, while destproblem reports nothing.
            Assert.Equal("2", engine.Var("r_named_links"));
            Assert.Empty(engine.Findings("R3"));
        }

        [Fact]
        public void BrokenLinkOfModuleTocIsReportedOnce()
        {
            var module = Path.Combine(_folder, "m2");
            Directory.CreateDirectory(module);
            Write(module, "overview.pdf");
            Write(module, "summary.pdf");
            // The three links sit 30 points apart, and only gone.pdf has no file in the module
            // folder.
            var toc = Write(module, "m2-toc.pdf", 1, doc =>
            {
                var links = new[] { "overview.pdf", "summary.pdf", "gone.pdf" };
                for (int i = 0; i < links.Length; i++)
                    doc.Pages[0].AddFileLink(new PdfSharp.Pdf.PdfRectangle(new PdfSharp.Drawing.XRect(10, 10 + 30 * i, 50, 20)), links[i]);
            });

            var engine = StartWithProfile(Profile(EngineTestHost.Rule("R1", "{227B7EA2-06A1-49E5-9C91-E9077FED5311}", "toc_file", toc, "ignore_file_list", "")));
            engine.RunProfile();

            // The broken link must appear in exactly one finding.
            Assert.Single(engine.Findings("R1"), f => f.Contains("gone.pdf"));
        }

        [Fact]
        public void AttachmentsOfDocumentWithExtensionsAreFound()
        {
            var attached = Write(_folder, "extended.pdf", 1, doc =>
            {
                // The catalog gets an /Extensions entry, and the attachment must still be found.
                doc.Internals.Catalog.Elements["/Extensions"] = Dict(doc, false, "/ADBE", Dict(doc, false, "/BaseVersion", "/1.7", "/ExtensionLevel", 3));
                doc.AddEmbeddedFile("tool.exe", new MemoryStream(new byte[] { 1, 2, 3 }));
            });

            var engine = Run(new[] { attached },
                PdfRule("R1", "{139AB9A0-A60D-4BC3-9723-FD4B70B3D997}", "invalid_embedded_file_types", "\\.exe$", "save_result_to", "r_attachments"));

            Assert.Contains("tool.exe", engine.Var("r_attachments"));
        }

        [Fact]
        public void RandomExcerptsOfZeroLengthEndTheExtraction()
        {
            var file = Write(_folder, "text.pdf", 2, text: "Quality summary");

            EngineContainer engine = null;
            // Run on a background thread, so a run that never ends cannot hold up the test
            // process.
            var extraction = new Thread(() => engine = Run(new[] { file },
                PdfRule("R1", "{B29F934E-2432-4402-B5A8-18825FB534DA}", "text_length", "10", "random_selection", "true", "random_text_max_length", "0", "random_text_min_length", "0",
                    "save_text_to_var", "r_text", "save_text_to_file", "", "save_error_to", "", "save_success_to", "", "save_char_count_to", ""))) { IsBackground = true };
            extraction.Start();

            // Fails after 30 seconds if extraction keeps looping on excerpts of zero length.
            Assert.True(extraction.Join(TimeSpan.FromSeconds(30)));
            // Extraction stops at text_length, which is 10 characters.
            Assert.Equal(10, engine.Var("r_text").Length);
        }

        [Fact]
        public void ProtectionWithReportTextIsReportedForProtectedDocumentsOnly()
        {
            var (_, restricted) = Protected(_folder);

            var engine = Run(new[] { restricted, Plain() },
                PdfRule("R1", "{565E82BF-6889-4684-BE4F-F128A3683A12}", "check_mode", "no_print", "save_result_to", "", "report_text", "Printing denied"));

            // With report_text set, the finding carries that text instead of file details, and
            // only restricted is reported.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_protection_found]] | Printing denied" }, engine.Findings("R1"));
        }
    }
}
