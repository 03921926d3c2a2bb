/*
 * Builds sequences of one application under a fresh temp App folder and runs checks whose paths
 * are written with '/', such as "{{r_sequence_path}}/m1/us/us-regional.xml". The checks cover the
 * eCTD current view, the parent sequence, the regulatory activity, and NeeS and VNeeS TOC links.
 * Sequence writes a regional XML and an index for one sequence, Run starts the engine on the
 * application, one sequence and a format, and Toc writes one-page PDFs of file links. Expected
 * findings build their file paths with Path.Combine, so they use the platform's separator.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.TestPdf;

namespace Enterprise.Tests
{
    /// <summary>014's and 056's checks on an application whose paths are written with '/'.</summary>
    public class PathSeparatorTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own App folder and no
        /// sequences carry over.
        /// </summary>
        private readonly string _app = Path.Combine(NewTempFolder("paths"), "App");

        /// <summary>
        /// The regional text goes inside admin/application-information, and the index text inside
        /// ectd/m5.
        /// </summary>
        private void Sequence(string seq, string regional, string index)
        {
            Directory.CreateDirectory(Path.Combine(_app, seq, "m1", "us"));
            File.WriteAllText(Path.Combine(_app, seq, "m1", "us", "us-regional.xml"), "<fda-regional><admin><application-information>" + regional + "</application-information></admin></fda-regional>");
            File.WriteAllText(Path.Combine(_app, seq, "index.xml"), "<ectd><m5>" + index + "</m5></ectd>");
        }

        private EngineContainer Run(string seq, string rules, string format = "eCTD")
        {
            // The rules' {{r_app_path}} and {{r_sequence_path}} placeholders are resolved inside
            // this application and sequence, as the assertions require.
            var engine = StartWithProfile(Profile(rules, format), _app, seq);
            engine.RunProfile();
            return engine;
        }

        [Fact]
        public void CurrentViewIsBuiltOverTheSequences()
        {
            Sequence("0000", "", "<leaf ID=\"a\" operation=\"new\" xlink:href=\"m5/a.pdf\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\"><title>A</title></leaf>");
            Sequence("0001", "", "<leaf ID=\"b\" operation=\"new\" xlink:href=\"m5/b.pdf\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\"><title>B</title></leaf>");

            // Run on 0001 with reset_current_view, the view covers both sequences. The variable
            // named by save_currentview_to_var points to r_cv_, which holds the view's XML.
            var run = Run("0001", Rule("R1", "{643A2A98-7E36-4EED-9FDB-0B392F1E7840}", "application_path", "{{r_app_path}}", "xpath", "//leaf", "file_types", ".pdf",
                "save_currentview_to_var", "r_cv", "reset_current_view", "true", "sequence", "", "save_success_to", "", "save_error_to", "", "save_currentview_to_folder", "",
                "report_error", "true", "grouping_app", "", "grouping_seq", "", "parse_dtd", "false", "application_provider_sequences", ""));

            var view = XElement.Parse(run.Var("r_cv_"));
            // Documents come in sequence order, so a from 0000 precedes b from 0001.
            Assert.Equal(new[] { "0000:a", "0001:b" }, view.Elements("document").Select(d => d.Element("sequence").Value + ":" + d.Element("id").Value));
        }

        /// <summary>
        /// Application 123's entry of submission 0000 in us-regional 3.3 form, as the regulatory
        /// activity check reads it (declaring the fda-regional prefix its XPath names).
        /// </summary>
        private static string Application(string seq) => "<application xmlns:fda-regional=\"http://www.ich.org/fda\"><application-information><application-number>123</application-number></application-information>" +
            "<submission-information><submission-id>0000</submission-id><sequence-number>" + seq + "</sequence-number></submission-information></application>";

        [Fact]
        public void ParentSequenceAndRegulatoryActivityAreFound()
        {
            Sequence("0000", "<submission submission-type=\"original-application\"/>" + Application("0000"), "");
            // The amendment names 0000 as its related sequence, and both sequences carry
            // application 123.
            Sequence("0001", "<submission submission-type=\"amendment\"><related-sequence-number>0000</related-sequence-number></submission>" + Application("0001"), "");

            // R1 expects 0001's parent to be of type "original", which 0000's original-application
            // meets.
            var run = Run("0001", Rule("R1", "{6B93E8DB-0455-425F-9EC4-1E86EB09B813}", "xml_file", "{{r_sequence_path}}/m1/us/us-regional.xml", "parent_types", "original", "parse_dtd", "false") +
                                  Rule("R2", "{17B821F1-DF85-441F-A473-DA6AA590DB91}", "xml_file", "{{r_sequence_path}}/m1/us/us-regional.xml", "app_number", "123", "parse_dtd", "false",
                                      "save_result_to_var", "r_ra", "save_result_to_file", "", "sequence_list", "", "group_child_submission_id", ""));

            Assert.Empty(run.Findings("R1"));
            // The activity lists the current sequence first, then its parent: 0001, then 0000.
            Assert.Equal(new[] { "0001", "0000" }, XElement.Parse(run.Var("r_ra_")).Descendants("sequence-number").Select(n => n.Value));
        }

        /// <summary>
        /// Each box is 50 wide and 20 high at x 10, starting at the given y.
        /// </summary>
        private static PdfRectangle Box(double y) => new PdfRectangle(new XRect(10, y, 50, 20));

        /// <summary>
        /// Link i gets a box at y = 10 + 30 * i, so three links sit at 10, 40 and 70 without
        /// overlapping. The method returns the path of the PDF it wrote.
        /// </summary>
        private static string Toc(string folder, string name, params string[] links) =>
            Write(folder, name, 1, doc => { for (int i = 0; i < links.Length; i++) doc.Pages[0].AddFileLink(Box(10 + 30 * i), links[i]); });

        /// <summary>
        /// A NeeS sequence whose ctd-toc.pdf links the m1 and m2 module TOCs, which link their
        /// module's files; m2/summary.pdf is linked by none (R4: the whole sequence, after R1-R3).
        /// </summary>
        [Theory]
        [InlineData("{5510210A-D093-4213-926B-01372E47F4A7}", "{227B7EA2-06A1-49E5-9C91-E9077FED5311}")]
        [InlineData("{A62C0560-235A-495B-B8F5-408C64F48C09}", "{62C84DC8-F293-4824-86CB-AB83798C7E99}")]
        public void NeesMainAndModuleTocLinksAreFollowed(string mainTocCheck, string moduleTocCheck)
        {
            var sequence = Path.Combine(_app, "0000");
            Directory.CreateDirectory(Path.Combine(sequence, "m1"));
            Directory.CreateDirectory(Path.Combine(sequence, "m2"));
            Write(Path.Combine(sequence, "m1"), "cover.pdf");
            Write(Path.Combine(sequence, "m2"), "overview.pdf");
            Write(Path.Combine(sequence, "m2"), "summary.pdf");
            // The main TOC links both module TOCs through relative paths written with '/'.
            Toc(sequence, "ctd-toc.pdf", "m1/m1-toc.pdf", "m2/m2-toc.pdf");
            // m1's TOC also links back up to ../ctd-toc.pdf, a parent-relative link that must not
            // give a finding.
            Toc(Path.Combine(sequence, "m1"), "m1-toc.pdf", "cover.pdf", "../ctd-toc.pdf");
            // m2's TOC links only overview.pdf, so summary.pdf is linked by no TOC.
            var m2 = Toc(Path.Combine(sequence, "m2"), "m2-toc.pdf", "overview.pdf");

            var run = Run("0000", Rule("R1", mainTocCheck, "toc_file", "{{r_sequence_path}}/ctd-toc.pdf") +
                                  Rule("R2", moduleTocCheck, "toc_file", "{{r_sequence_path}}/m1/m1-toc.pdf", "ignore_file_list", "") +
                                  Rule("R3", moduleTocCheck, "toc_file", "{{r_sequence_path}}/m2/m2-toc.pdf", "ignore_file_list", "") +
                                  Rule("R4", moduleTocCheck, "toc_file", "", "ignore_file_list", ""), "NeeS");

            Assert.Empty(run.Findings("R1"));
            Assert.Empty(run.Findings("R2"));
            // R3's finding has m2's TOC as its subject and names the unlinked file by its full
            // path.
            Assert.Equal(new[] { m2 + " | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "m2", "summary.pdf") }, run.Findings("R3"));
            // R4 checks the whole sequence, and its subject is a localized message rather than a
            // TOC path.
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_pdf_nees_missing_link]] | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "m2", "summary.pdf") }, run.Findings("R4"));
        }

        /// <summary>
        /// A VNeeS sequence whose gtoc.pdf links the p1 and p2 part TOCs (and, unexpected in strict
        /// mode, p2/overview.pdf), which link their part's files; p2/summary.pdf is linked by none
        /// (R4: the whole sequence, after R1-R3; R5: p1-toc.pdf as a main TOC without part TOCs,
        /// which is to link every file beside it, itself too; R6: p2-toc.pdf by the CTD-section check).
        /// </summary>
        [Theory]
        [InlineData("{16E269BF-6198-4698-8005-0A70ADF1A5E1}", "{5DA3C4F4-7376-40DE-9261-C8C779D6372B}", "{131A78DC-9044-4DE7-99F3-3453001ED189}")]
        [InlineData("{5A10B79D-C9CD-499C-9F37-6F43047E84E3}", "{81CFF407-799C-4842-8134-39BD5D92BC76}", "{A4E24B06-7AE0-4D87-94F6-89F11A7B5C3F}")]
        public void VneesMainAndPartTocLinksAreFollowed(string mainTocCheck, string partTocCheck, string ctdTocCheck)
        {
            var sequence = Path.Combine(_app, "0000");
            Directory.CreateDirectory(Path.Combine(sequence, "p1"));
            Directory.CreateDirectory(Path.Combine(sequence, "p2"));
            Write(Path.Combine(sequence, "p1"), "cover.pdf");
            Write(Path.Combine(sequence, "p2"), "overview.pdf");
            Write(Path.Combine(sequence, "p2"), "summary.pdf");
            // The main TOC also links p2/overview.pdf directly, which only R1's strict mode
            // reports.
            Toc(sequence, "gtoc.pdf", "p1/p1-toc.pdf", "p2/p2-toc.pdf", "p2/overview.pdf");
            var p1 = Toc(Path.Combine(sequence, "p1"), "p1-toc.pdf", "cover.pdf");
            var p2 = Toc(Path.Combine(sequence, "p2"), "p2-toc.pdf", "overview.pdf");

            // R6 names its TOC by bare file name, without any folder.
            var run = Run("0000", Rule("R1", mainTocCheck, "toc_file", "{{r_sequence_path}}/gtoc.pdf", "strict_nees_mode", "true", "ignore_file_list", "") +
                                  Rule("R2", partTocCheck, "toc_file", "{{r_sequence_path}}/p1/p1-toc.pdf", "ignore_file_list", "") +
                                  Rule("R3", partTocCheck, "toc_file", "{{r_sequence_path}}/p2/p2-toc.pdf", "ignore_file_list", "") +
                                  Rule("R4", partTocCheck, "toc_file", "", "ignore_file_list", "") +
                                  Rule("R5", mainTocCheck, "toc_file", "{{r_sequence_path}}/p1/p1-toc.pdf", "ignore_file_list", "") +
                                  Rule("R6", ctdTocCheck, "toc_file", "p2-toc.pdf", "ignore_file_list", ""), "VNeeS");

            // The unexpected link written "p2/overview.pdf" is reported with a backslash as
            // "p2\overview.pdf".
            Assert.Equal(new[] { "L10N[[i18n_txt_rpt_issues_found]] | L10N[[i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc]]p2\\overview.pdf" }, run.Findings("R1"));
            Assert.Empty(run.Findings("R2"));
            Assert.Equal(new[] { p2 + " | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "p2", "summary.pdf") }, run.Findings("R3"));
            // R4 has an empty subject, so its finding starts with " | ".
            Assert.Equal(new[] { " | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "p2", "summary.pdf") }, run.Findings("R4"));
            // R5 treats p1-toc.pdf as a main TOC that must link every file beside it. It links
            // cover.pdf, so only the missing link to itself is reported.
            Assert.Equal(new[] { p1 + " | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + p1 }, run.Findings("R5"));
            // R6 gives two findings in no fixed order, so they are sorted by length. "summary.pdf"
            // has 11 characters and "p2-toc.pdf" has 10, so the summary finding comes first.
            Assert.Equal(new[] { p2 + " | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + Path.Combine(sequence, "p2", "summary.pdf"), p2 + " | L10N[[i18n_txt_rpt_pdf_missing_link_to]]" + p2 },
                         run.Findings("R6").OrderByDescending(f => f.Length));
        }
    }
}
