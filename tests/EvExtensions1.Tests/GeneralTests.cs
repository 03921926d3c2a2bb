/*
 * Tests the sequence-number, application-folder and file-reference actions against generated
 * sequence folders. Each test builds sequences with EctdApp, runs rules with app.Run for a chosen
 * current sequence, and reads back runtime variables, result files and findings. The
 * assembly-level attribute below turns off parallel test execution for every test class in this
 * assembly, so tests that go through the static EngineTestHost run one after another.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>012 eVExtension_eCTD: sequence and application folder, file references.</summary>
    public class GeneralTests
    {
        private const string CheckSequenceNumber = "{5AA429E2-9AC2-4A6F-ADB8-6D7415F94763}";
        private const string CheckAppFolder = "{55DFCEFD-8584-43CF-87F5-498AA969A3A9}";
        private const string ResolveFileReference = "{610FEEDD-DD14-46F9-A091-8E88ED8A2EEC}";
        private const string GetLeafIdByHref = "{277C1337-FCD1-4031-9B4C-C5B114B0A280}";

        /// <summary>
        /// A classic (non-ectd4) sequence check with 0000 as the initial sequence. Previous
        /// sequences go to r_prev and following ones to r_next, and no result file is written.
        /// </summary>
        private static string SequenceRule(string guid) =>
            Rule(guid, CheckSequenceNumber, "save_previous_sequences", "r_prev", "save_next_sequences", "r_next", "initial_sequence_number", "0000",
                "check_seq_folder_syntax_only", "false", "exclude_non_numeric_sequences_in_history", "true", "save_result_to_file", "", "is_ectd4", "false");

        [Fact]
        public void SequenceAndApplicationFolderChecks()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"));
            app.Sequence("0001", AuRegional("0001", "0000"));
            app.Sequence("0003", AuRegional("0003", "0000"));
            // The folders are 0000, 0001 and 0003, and 0001 is current. That gives r_prev "0000"
            // and r_next "0003". The missing 0002 produces no report entry, and neither does the
            // app-folder rule with no parameters.
            var engine = app.Run("0001", SequenceRule("R1") + Rule("R2", CheckAppFolder));

            Assert.Equal("0000", engine.RuntimeData.Get<string>("r_prev"));
            Assert.Equal("0003", engine.RuntimeData.Get<string>("r_next"));
            Assert.Empty(Report(engine).Entries);
        }

        [Fact]
        public void SequenceWithoutEarlierSequenceIsNotInitial()
        {
            var app = new EctdApp();
            app.Sequence("0002", AuRegional("0002", "0000"));
            // 0002 is the only folder, and 0000 is set as the initial number, so no earlier
            // sequence exists. The check reports that 0002 is not initial.
            var engine = app.Run("0002", SequenceRule("R1"));

            Assert.Contains("i18n_txt_rpt_general_sequence_not_initial", Report(engine).Findings("R1").Single().Text);
        }

        [Fact]
        public void ShortEctd4SequenceFoldersAreSavedToTheResultFile()
        {
            var app = new EctdApp();
            // The ectd4 case uses unpadded folder names 1, 2 and 3, with "1" as the initial
            // sequence number.
            app.Sequence("1", AuRegional("1", "1"));
            app.Sequence("2", AuRegional("2", "1"));
            app.Sequence("3", AuRegional("3", "1"));
            var result = Path.Combine(NewTempFolder("sequences"), "sequences.xml");
            app.Run("2", Rule("R1", CheckSequenceNumber, "save_previous_sequences", "r_prev", "save_next_sequences", "r_next", "initial_sequence_number", "1",
                "check_seq_folder_syntax_only", "false", "exclude_non_numeric_sequences_in_history", "true", "save_result_to_file", result, "is_ectd4", "true"));

            var saved = File.ReadAllText(result);
            // The result file keys each sequence by a four-digit number and keeps the real folder
            // name as its text. Running on 2, folder 1 is saved as 0001 and folder 3 as 0003.
            Assert.Contains("<sequence number=\"0001\">1</sequence>", saved);
            Assert.Contains("<sequence number=\"0003\">3</sequence>", saved);
        }

        [Fact]
        public void FileReferenceResolvesAndGivesLeafIdByHref()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            // The order matters: R2 reads {{r_qos}}, which R1 saves, and looks up the leaf whose
            // href matches it in 0000's index. R3 points at a file that does not exist, and with
            // report_result true it also reports this.
            var engine = app.Run("0000",
                Rule("R1", ResolveFileReference, "file_path", "m2/23-qos/quality-overall-summary.pdf", "base_path", InSeq("0000", ""), "check_existence", "true",
                    "report_result", "false", "save_result_to", "r_qos", "use_alternate_sequence_folder", "false") +
                Rule("R2", GetLeafIdByHref, "file_path", "{{r_qos}}", "base_path", InSeq("0000", ""), "backbone_id", InSeq("0000"), "save_result_to_var", "r_ids",
                    "save_result_to_file", "", "report_error", "true", "save_success_to", "", "save_error_to", "", "ignore_dtd", "true") +
                Rule("R3", ResolveFileReference, "file_path", "m2/23-qos/missing.pdf", "base_path", InSeq("0000", ""), "check_existence", "true",
                    "report_result", "true", "save_result_to", "r_missing", "use_alternate_sequence_folder", "false"));

            // The resolved path uses backslash separators even though the input used forward
            // slashes.
            Assert.EndsWith("0000\\m2\\23-qos\\quality-overall-summary.pdf", engine.RuntimeData.Get<string>("r_qos"));
            Assert.Equal("qos", engine.RuntimeData.Get<string>("r_ids"));
            // With check_existence on, a missing file saves the text "false" instead of a path.
            Assert.Equal("false", engine.RuntimeData.Get<string>("r_missing"));
            Assert.Contains("i18n_txt_rpt_general_file_does_not_exist", Report(engine).Findings("R3").Single().Text);
        }
    }
}
