/*
 * Runs leaf-level and cumulative-completeness checks over index files built by TestApp.Create and
 * asserts the data line of each rule's single finding. Checksums are computed here with MD5 over
 * UTF-8 text, so a leaf can carry either a matching checksum or one taken from different content.
 * Rules R1 to R5 share one index and one run, so the first test shows which leaf each rule singles
 * out while the other leaves pass it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.TestApp;

namespace Enterprise.Tests
{
    public class JpTests
    {
        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes, with the dashes that BitConverter inserts removed;
        /// the 16 hash bytes give 32 characters.
        /// </summary>
        private static string Md5(string content) =>
            BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(content))).Replace("-", "").ToLowerInvariant();

        /// <summary>
        /// Attribute text appended to a leaf element: the checksum and its type.
        /// </summary>
        private static string Checksum(string content) => "checksum=\"" + Md5(content) + "\" checksum-type=\"md5\"";

        [Fact]
        public void LeafChecksReportChecksumModifiedFileLengthAndMissingHref()
        {
            // rep1 carries the checksum of "changed" while its file holds "report", so only it
            // mismatches; mis1 has no checksum and its file is never written; rpl1's modified-file
            // names sequence 0002, which is not created.
            var app = Create(
                "0000/index.xml", Index(
                    Leaf("rep1", "new", "m5/53/report.pdf", "Report", Checksum("changed")) +
                    Leaf("syn1", "new", "m5/53/synopsis.pdf", "Synopsis", Checksum("synopsis")) +
                    Leaf("lng1", "new", "m5/53/study-report-body-with-a-long-name.pdf", "Body", Checksum("body")) +
                    Leaf("mis1", "new", "m5/53/missing.pdf", "Missing") +
                    Leaf("rpl1", "replace", "m5/53/report-v2.pdf", "Report v2", Checksum("v2") + " modified-file=\"../0002/index.xml#rep1\"")),
                "0000/m5/53/report.pdf", "report",
                "0000/m5/53/synopsis.pdf", "synopsis",
                "0000/m5/53/study-report-body-with-a-long-name.pdf", "body",
                "0000/m5/53/report-v2.pdf", "v2");
            // A template that the engine resolves to the sequence folder before reading the index.
            const string index = "{{r_sequence_path_backslash}}index.xml";
            var report = Run(StartWithProfile(EctdProfile(
                Rule("R1", "{A7FEB4DC-534A-4E4F-AFEF-E76F49B03027}", "xml_file", index, "backbone_key", "ich_3.2", "parse_dtd", "false") +
                Rule("R2", "{2DF8C4DF-7409-4E8A-98AC-6EAD502071CB}", "xml_file", index, "backbone_key", "ich_3.2", "operations", "replace", "parse_dtd", "false") +
                Rule("R3", "{EB9300ED-000D-4970-AE71-35CB81F992E8}", "xml_file", index, "backbone_key", "ich_3.2", "start_counting_after", "",
                    "max_value_path", "", "max_value_folder", "", "max_value_file", "30", "parse_dtd", "false") +
                Rule("R4", "{2A8DB0BB-BA31-4366-9357-41D86A4A5F25}", "xml_file", index, "backbone_key", "ich_3.2", "parse_dtd", "false") +
                Rule("R5", "{F8EBCF48-CBC8-49C9-8C06-A014428B31FE}", "xml_file", index, "backbone_key", "ich_3.2", "xpath", "//leaf", "check_mode", "", "parse_dtd", "false")),
                app, "0000"));

            // The data contains the MD5 of the file's actual content followed by ' / ', so the
            // computed value of rep1's file is shown.
            Assert.Contains(Md5("report") + " / ", report.Findings("R1").Single().Data.Single());
            Assert.StartsWith("modified: ../0002/index.xml#rep1", report.Findings("R2").Single().Data.Single());
            // study-report-body-with-a-long-name.pdf has 38 characters, over max_value_file 30,
            // while the other file names have at most 13, so only this one is reported.
            Assert.EndsWith("study-report-body-with-a-long-name.pdf", report.Findings("R3").Single().Data.Single());
            Assert.Contains("ID=[mis1]", report.Findings("R4").Single().Data.Single());
            Assert.Contains("ID=[rpl1]", report.Findings("R5").Single().Data.Single());
        }

        [Fact]
        public void CumulativeCompletenessReportsNewLeafOutsideSequenceAndLeafMissingFromCurrentIndex()
        {
            // cumulative: each index lists the current documents, hrefs name their sequence folder
            var app = Create(
                "0000/index.xml", Index(Leaf("rep1", "new", "../0000/m5/53/report.pdf", "Report") + Leaf("syn1", "new", "../0000/m5/53/synopsis.pdf", "Synopsis")),
                "0000/m5/53/report.pdf", "report",
                "0000/m5/53/synopsis.pdf", "synopsis",
                "0000/m5/53/listing.pdf", "listing",
                "0001/index.xml", Index(Leaf("syn1", "new", "../0000/m5/53/synopsis.pdf", "Synopsis") +
                                        Leaf("rep2", "new", "../0001/m5/53/report-2.pdf", "Report 2") +
                                        Leaf("lst1", "new", "../0000/m5/53/listing.pdf", "Listing")),
                "0001/m5/53/report-2.pdf", "report 2");
            // 0001 keeps syn1, adds rep2 in its own folder, adds lst1 pointing back into 0000 and
            // drops rep1.
            var report = Run(StartWithProfile(EctdProfile(
                Rule("R1", "{9FAAFB8F-B975-4C6E-A8DE-4027B5AF10E7}", "xml_file", "{{r_app_path_backslash}}{{r_app_sequence}}\\index.xml")), app, "0001"));

            // Findings are sorted by text, so the Listing entry comes before the Report entry
            // whatever order the rule emits them in.
            var findings = report.Findings("R1").Select(f => f.Data.Single()).OrderBy(x => x).ToList();
            // lst1 is new yet points into 0000, and rep1 of 0000 is absent from the current index;
            // syn1 and rep2 pass.
            Assert.Equal(2, findings.Count);
            Assert.StartsWith("Listing: ../0000/m5/53/listing.pdf - L10N[[i18n_txt_jp_rpt_href_must_point_to_current_seq", findings[0]);
            Assert.StartsWith("Report: ../0000/m5/53/report.pdf - L10N[[i18n_txt_jp_rpt_lcm_reference_missing_in_current", findings[1]);
        }

        [Fact]
        public void ModifiedFileChecksRunWithoutOperationsAndXpath()
        {
            // A single replace leaf whose modified-file names sequence 0002, which does not exist.
            var app = Create(
                "0000/index.xml", Index(Leaf("rpl1", "replace", "m5/53/report-v2.pdf", "Report v2", "modified-file=\"../0002/index.xml#rep1\"")),
                "0000/m5/53/report-v2.pdf", "v2");
            const string index = "{{r_sequence_path_backslash}}index.xml";
            // operations and check_mode are empty and R2 has no xpath parameter, yet both rules
            // still report rpl1.
            var report = Run(StartWithProfile(EctdProfile(
                Rule("R1", "{2DF8C4DF-7409-4E8A-98AC-6EAD502071CB}", "xml_file", index, "backbone_key", "ich_3.2", "operations", "", "parse_dtd", "false") +
                Rule("R2", "{F8EBCF48-CBC8-49C9-8C06-A014428B31FE}", "xml_file", index, "backbone_key", "ich_3.2", "check_mode", "", "parse_dtd", "false")),
                app, "0000"));

            Assert.StartsWith("modified: ../0002/index.xml#rep1", report.Findings("R1").Single().Data.Single());
            Assert.Contains("ID=[rpl1]", report.Findings("R2").Single().Data.Single());
        }
    }
}
