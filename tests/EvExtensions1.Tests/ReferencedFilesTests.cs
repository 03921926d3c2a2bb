/*
 * Runs two referenced-file rules on eCTD sequences that EctdApp builds on disk. One rule lists
 * files in a sequence folder that no leaf href names. The other inspects an index's leaf
 * references for targets outside the sequence, for several operations on one target, and for
 * backbones that cannot be read. Each test runs the rule through the engine and reads the outcome
 * from RuntimeData and from the findings report.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>017 eVExtension_eCTD_ReferencedFiles: unreferenced files, referenced-file check.</summary>
    public class ReferencedFilesTests
    {
        /// <summary>
        /// Rule guids passed to Rule as the rule type; the tests use them only to pick which rule
        /// runs.
        /// </summary>
        private const string FindUnreferencedFiles = "{FE8B38BC-927A-46A9-AE99-FCFDB008D546}";
        private const string CheckReferencedFile = "{B55C4D69-98E2-4B36-96FE-756998613C3D}";

        [Fact]
        public void FileNoLeafReferencesIsUnreferenced()
        {
            var app = new EctdApp();
            // Only the quality overall summary is named by a leaf, so draft.pdf, written beside
            // it, is the one file that stays unreferenced; the leaves parameter pairs the sequence
            // with an XPath over every leaf href.
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            app.Write("0000", "m2/23-qos/draft.pdf", "draft");
            var engine = app.Run("0000", Rule("R1", FindUnreferencedFiles, "path", "{{r_sequence_path}}", "filter_ignore", "index.*", "parse_dtd", "false",
                "hide_findings", "false", "save_result_to", "r_unreferenced", "hide_path_error", "false", "save_error_to", "r_error",
                "leaves", InSeq("0000") + "|//leaf/@xlink:href"));

            // Separators are turned into forward slashes before comparing, because the saved path
            // may use backslashes.
            Assert.EndsWith("m2/23-qos/draft.pdf", engine.RuntimeData.Get<string>("r_unreferenced").Replace('\\', '/'));
            // An empty r_error shows that the sequence path was read without error.
            Assert.Equal("", engine.RuntimeData.Get<string>("r_error"));
            // Exactly one finding is expected, for the single unreferenced file.
            Assert.Contains("i18n_txt_rpt_reffiles_not_referenced", Report(engine).Findings("R1").Single().Text);
        }

        [Fact]
        public void ReferenceOutsideSequenceAndRepeatedTargetAreReported()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            // Sequence 0001 references a file of 0000 through ../0000/, and two leaves point their
            // modified-file at the same ../0000/index.xml#co, one replacing and one deleting it;
            // the delete leaf carries no Content.
            var index = app.Sequence("0001", AuRegional("0001", "0000"),
                new Leaf(M23, "qos-ref", "../0000/m2/23-qos/quality-overall-summary.pdf"),
                new Leaf(M25, "co", "m2/25-clin-over/clinical-overview.pdf") { Operation = "replace", ModifiedFile = "../0000/index.xml#co" },
                new Leaf(M25, "co-2", "m2/25-clin-over/clinical-overview-2.pdf") { Operation = "delete", ModifiedFile = "../0000/index.xml#co", Content = null });
            // StartWithProfile is used instead of a single run so that RuntimeData can be seeded
            // before RunProfile; check_mode turns on both iapp and
            // multiple_operations_on_same_target.
            var engine = StartWithProfile(Profile(Rule("R1", CheckReferencedFile, "backbone_key", "ich", "check_mode", "iapp,multiple_operations_on_same_target",
                "xpath_leaf", "", "parse_dtd", "false"), "eCTD"), app.Root, "0001");
            // what the backbone identification leaves for the checks
            engine.RuntimeData.Set("r_backbones_found", new List<IdentifiedBackbone> { new IdentifiedBackbone("ich_3.2", index, "") });
            engine.RunProfile();

            var findings = Report(engine).Findings("R1").Select(f => f.Text).ToList();
            Assert.Contains(findings, f => f.Contains("i18n_txt_rpt_reffile_is_not_in_this_sequence") && f.EndsWith("../0000/m2/23-qos/quality-overall-summary.pdf"));
            // Both leaves that share the target are reported, so there are two multiple-operations
            // findings, not one.
            Assert.Equal(2, findings.Count(f => f.Contains("i18n_txt_rpt_reffile_multiple_operations")));
        }

        [Fact]
        public void BackboneThatCannotBeLoadedIsReported()
        {
            var app = new EctdApp();
            var index = app.Sequence("0000", AuRegional("0000", "0000"));
            // Overwriting the index with an unclosed root element makes the backbone unparseable,
            // which the rule reports as a cannot-load finding.
            File.WriteAllText(index, "<ectd>");
            var engine = StartWithProfile(Profile(Rule("R1", CheckReferencedFile, "backbone_key", "ich", "check_mode", "iapp",
                "xpath_leaf", "", "parse_dtd", "false"), "eCTD"), app.Root, "0000");
            engine.RuntimeData.Set("r_backbones_found", new List<IdentifiedBackbone> { new IdentifiedBackbone("ich_3.2", index, "") });
            engine.RunProfile();

            Assert.Contains("i18n_rpt_cannot_load_file", Report(engine).Findings("R1").Single().Text);
        }
    }
}
