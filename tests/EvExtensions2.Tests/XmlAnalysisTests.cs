/*
 * Covers history checks that compare a sequence's index with the previous sequence, a backbone
 * transition check, and validation of backbones against a DTD or schema. The history test seeds
 * the backbone keys in RuntimeData between StartWithProfile and Run. The validation tests call
 * IdentifyBackbones for the same purpose.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.TestApp;

namespace Enterprise.Tests
{
    public class XmlAnalysisTests
    {
        // The index file as a profile names it: application folder, sequence, file.
        private const string IndexFile = "{{r_app_path_backslash}}{{r_app_sequence}}\\index.xml";

        [Fact]
        public void HistoryChecksReportChangedTitleDroppedLeafAndBackboneTransitionBack()
        {
            // 0001 keeps rep1 with a new title and drops syn1, giving one change for each of R1 to
            // R3.
            var app = Create(
                "0000/index.xml", Index(Leaf("rep1", "new", "m5/53/report.pdf", "Report") + Leaf("syn1", "new", "m5/53/synopsis.pdf", "Synopsis")),
                "0001/index.xml", Index(Leaf("rep1", "new", "m5/53/report.pdf", "Report (final)")));
            var engine = StartWithProfile(EctdProfile(
                Rule("R1", "{2FE44DCD-99A5-40BE-AD6B-F0F5F8307429}", "xml_file", IndexFile, "xpath", "//leaf[@ID='rep1']/title", "custom_relation", "eq",
                    "options", "check_against_previous_sequence", "parse_dtd", "false") +
                Rule("R2", "{2C86A49E-1305-40AA-85BD-C7CF770E150A}", "xml_file", IndexFile, "xpath", "//leaf", "custom_relation", "eq",
                    "options", "check_against_previous_sequence", "parse_dtd", "false") +
                Rule("R3", "{849DA198-9C91-43C5-97E9-ACBE090F4017}", "xml_file", IndexFile, "xpath", "//leaf/title", "custom_relation", "eq",
                    "options", "check_against_previous_sequence", "parse_dtd", "false") +
                Rule("R4", "{570D9FFB-EF8C-46DD-898B-E31B7FDBEE99}", "check_transition_for", "ich_")), app, "0001");
            // what the backbone identification leaves for the sequences
            engine.RuntimeData.Set("r_backbones_found_current_sequence", "ich_3.2");
            // Values have the form sequence#key; 0000 used ich_4.0 while the current sequence uses
            // ich_3.2, which R4 reports with the sequence 0000.
            engine.RuntimeData.Set("r_backbones_found_previous_sequences", "0000#ich_4.0");
            var report = Run(engine);

            // Previous value first, then current.
            Assert.Equal("[Report] / [Report (final)]", report.Findings("R1").Single().Data.Single());
            // The path of the dropped syn1, the second leaf of 0000.
            Assert.EndsWith("m5-3-clinical-study-reports[1]/leaf[2]", report.Findings("R2").Single().Data.Single());
            // After its arrow R3 lists the change the other way round, current title first.
            Assert.EndsWith("====> [Report (final)]/[Report]", report.Findings("R3").Single().Data.Single());
            Assert.Contains("0000", report.Findings("R4").Single().Text);
        }

        [Fact]
        public void BackboneValidationReportsDtdAndSchemaErrors()
        {
            // The 0000 leaf spells its operation 'New' with a capital letter, which the DTD check
            // reports; 0001 holds an HL7 submission unit with an empty code element, which the
            // schema check reports.
            var app = Create(
                "0000/index.xml", Index(Leaf("rep1", "New", "m5/53/report.pdf", "Report")),
                "0001/submissionunit.xml", "<?xml version=\"1.0\"?><submissionUnit xmlns=\"urn:hl7-org:v3\"><id root=\"1.2.3\"/><code/><title>Unit</title></submissionUnit>");
            // One rule definition is reused for two engines, one per sequence.
            var rule = Rule("R1", "{C504A5F6-8367-421D-B9F0-3C305D227678}", "backbones", "", "use_delivered_dtd_or_schema", "false", "include_history", "false", "save_success_to", "r_valid");

            var dtd = StartWithProfile(EctdProfile(rule), app, "0000");
            IdentifyBackbones(dtd, Path.Combine(app, "0000"), "index.xml");
            Assert.Contains("'New'", Run(dtd).Findings("R1").Single().Data.Single());
            // save_success_to receives the string False when validation fails.
            Assert.Equal("False", dtd.RuntimeData.Get<string>("r_valid"));

            var xsd = StartWithProfile(EctdProfile(rule), app, "0001");
            IdentifyBackbones(xsd, Path.Combine(app, "0001"), "submissionunit.xml");
            Assert.Contains("code", Run(xsd).Findings("R1").Single().Data.Single());
        }

        [Fact]
        public void BackboneValidationWithDeliveredSchemaUsesConfiguredSchemaWithoutSchemaLocation()
        {
            // The document declares no schemaLocation, yet with use_delivered_dtd_or_schema true
            // the same code error is still found.
            var app = Create("0001/submissionunit.xml", "<?xml version=\"1.0\"?><submissionUnit xmlns=\"urn:hl7-org:v3\"><id root=\"1.2.3\"/><code/><title>Unit</title></submissionUnit>");
            var engine = StartWithProfile(EctdProfile(Rule("R1", "{C504A5F6-8367-421D-B9F0-3C305D227678}", "backbones", "", "use_delivered_dtd_or_schema", "true",
                "include_history", "false", "save_success_to", "r_valid")), app, "0001");
            IdentifyBackbones(engine, Path.Combine(app, "0001"), "submissionunit.xml");

            Assert.Contains("code", Run(engine).Findings("R1").Single().Data.Single());
            Assert.Equal("False", engine.RuntimeData.Get<string>("r_valid"));
        }
    }
}
