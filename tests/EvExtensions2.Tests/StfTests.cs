using System.IO;
using System.Linq;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.TestApp;

namespace Enterprise.Tests
{
    /// <summary>
    /// Sequence 0001 replaces study A of 0000 and adds study B, with one harmless mistake for
    /// each STF check.
    /// </summary>
    public class StfTests
    {
        /// <summary>
        /// Placeholders: {0} processing instruction before the root, {1} dtd-version, {2} title,
        /// {3} study-id element, {4} species, {5} doc-content elements. The xlink namespace matches
        /// the one TestApp.Index uses.
        /// </summary>
        private const string Stf = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>{0}<ectd:study xmlns:ectd=\"http://www.ich.org/ectd\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\" dtd-version=\"{1}\">" +
                                   "<study-identifier><title>{2}</title>{3}<category name=\"species\" info-type=\"ich\">{4}</category></study-identifier><study-document>{5}</study-document></ectd:study>";

        private static string StfFile(string pi, string version, string title, string studyId, string species, string docContents) =>
            string.Format(Stf, pi, version, title, studyId, species, docContents);

        private static EngineContainer Start(string body)
        {
            // Sequence 0001 reuses stf-study-a.xml for both stf1 (replace) and stf4 (new).
            // stf-study-c.xml is listed but never written. Only study A in 0001 carries a
            // stylesheet instruction.
            var app = Create(
                "0000/index.xml", Index(Leaf("stf1", "new", "m5/53/stf-study-a.xml", "Study A", "version=\"ICH STF 2.2\"") + Leaf("rep0", "new", "m5/53/study-a/report.pdf", "Report")),
                "0000/m5/53/stf-study-a.xml", StfFile("", "2.2", "Study A", "<study-id>A-001</study-id>", "human", "<doc-content xlink:href=\"../../index.xml#rep0\"/>"),
                "0001/index.xml", Index(
                    Leaf("stf1", "replace", "m5/53/stf-study-a.xml", "Study A", "version=\"ICH STF 2.2\" modified-file=\"../0000/index.xml#stf1\"") +
                    Leaf("rep1", "new", "m5/53/study-a/report.pdf", "Report") +
                    Leaf("syn1", "new", "m5/53/study-a/synopsis.pdf", "Synopsis") +
                    Leaf("stf2", "new", "m5/53/stf_study-b.xml", "Study B", "version=\"ICH STF 2.2\"") +
                    Leaf("stf3", "new", "m5/53/stf-study-c.xml", "Study C", "version=\"ICH STF 2.2\"") +
                    Leaf("stf4", "new", "m5/53/stf-study-a.xml", "Study A", "version=\"ICH STF 2.2\"") +
                    Leaf("lst1", "new", "m5/53/study-b/listing.pdf", "Listing")),
                "0001/m5/53/stf-study-a.xml", StfFile("<?xml-stylesheet type=\"text/xsl\" href=\"../../util/style/stf.xsl\"?>", "2.2", "Study A", "<study-id>A-002</study-id>", "human",
                    "<doc-content xlink:href=\"../../index.xml#rep1\"><title>Report</title></doc-content>" +
                    "<doc-content xlink:href=\"../../index.xml#syn1\"><title>Synopsis (v2)</title></doc-content>" +
                    "<doc-content xlink:href=\"../../../0000/index.xml#rep0\"><title>Report</title></doc-content>"),
                "0001/m5/53/stf_study-b.xml", StfFile("", "2.1", "Study B title", "", "humann",
                    "<doc-content xlink:href=\"../../index.xml#stf1\"/><doc-content xlink:href=\"../../index.xml#missing\"/>"),
                "0001/util/style/stf.xsl", "<xsl:stylesheet xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" version=\"1.0\"/>",
                "valid-values.xml", "<valid-values><value name=\"species\" info-type=\"ich\">human</value></valid-values>");
            // "[app]" in a rule body becomes the application folder, so rules can reach
            // valid-values.xml at its root.
            var engine = StartWithProfile(EctdProfile(body.Replace("[app]", app)), app, "0001");
            // stf-study-c.xml is left out: it does not exist, and loading it would throw.
            IdentifyBackbones(engine, Path.Combine(app, "0001"), "index.xml", "m5/53/stf-study-a.xml", "m5/53/stf_study-b.xml");
            return engine;
        }

        /// <summary>
        /// STF leaves are picked out by "stf" in their href.
        /// </summary>
        private const string StfHrefs = "//leaf[contains(@xlink:href,'stf')]/@xlink:href";

        [Fact]
        public void ReferenceChecksReportForeignMissingAndDoubleReferences()
        {
            var report = Run(Start(
                Rule("R1", "{55466C11-1CEC-4115-A881-21240BB8C094}", "backbones", "stf_2.2", "xpath", "//doc-content/@xlink:href", "parse_dtd", "false") +
                Rule("R2", "{486A1528-6BB6-4888-99F0-E92208556EEF}", "index_file", "{{r_sequence_path}}/index.xml", "backbones", "", "xpath_stf_leaf", "//leaf[not(contains(@xlink:href,'stf'))]", "parse_dtd", "false") +
                Rule("R3", "{57EB9E1A-BD3D-458A-864D-EB428A4475F8}", "backbones", "stf_2.2", "parse_dtd", "false") +
                Rule("R4", "{10F2733C-EB53-4A0D-958E-9B0B3C157063}", "backbones", "stf_2.2", "check_target_exists", "true", "parse_dtd", "false") +
                Rule("R5", "{63800C27-8E48-4A09-9F08-F73BB8FA0BEA}", "xml_file", "{{r_sequence_path}}/index.xml", "xpath", StfHrefs, "parse_dtd", "false") +
                Rule("R6", "{5E1CDD04-B2F5-4012-843D-4FF22016AA90}", "xml_file", "{{r_sequence_path}}/index.xml", "xpath", StfHrefs, "parse_dtd", "false")));

            // Study A's third doc-content points into sequence 0000.
            Assert.EndsWith("../../../0000/index.xml#rep0", report.Findings("R1").Single().Text);
            // lst1 is the only non-STF leaf that no STF document references.
            Assert.Equal("m5/53/study-b/listing.pdf [lst1]", report.Findings("R2").Single().Data.Single());
            // Study B references stf1, which is itself an STF leaf.
            Assert.Equal("../../index.xml#stf1", report.Findings("R3").Single().Data.Single());
            // No leaf in 0001 has the ID "missing".
            Assert.Equal("../../index.xml#missing", report.Findings("R4").Single().Data.Single());
            // stf3's file was never written.
            Assert.Equal("m5/53/stf-study-c.xml", report.Findings("R5").Single().Data.Single());
            // stf1 and stf4 share the same href.
            Assert.Equal("m5/53/stf-study-a.xml", report.Findings("R6").Single().Data.Single());
        }

        [Fact]
        public void TitleMetadataStudyIdAndValidValueChecksReportTheirMistakes()
        {
            var report = Run(Start(
                Rule("R1", "{CE9FA8AC-8E87-4468-9080-F4B2CC85E317}", "xml_file", "{{r_sequence_path}}/index.xml", "xpath", "//leaf[contains(@xlink:href,'stf')]", "parse_dtd", "false") +
                Rule("R2", "{BB289749-05E5-4A81-8F4E-AD3411F9C6A3}", "backbones", "stf", "xpath_to_href", "@xlink:href", "parse_dtd", "false") +
                Rule("R3", "{54660E00-FFE2-4527-8780-477747E50D3E}", "xml_file", "{{r_sequence_path}}/index.xml", "xpath", "//leaf[@modified-file]", "check_all_sequences", "false", "parse_dtd", "false") +
                Rule("R4", "{990E6FFB-D55C-4D43-ABE9-25E1CEB46400}", "xml_file", "{{r_sequence_path}}/index.xml", "xpath", StfHrefs, "xpath_metadata", "//study-identifier/study-id", "parse_dtd", "false") +
                Rule("R5", "{B7EF7626-347B-488D-B25C-0A39B487EF5F}", "backbones", "stf_2.2", "xpath", "//doc-content/title", "parse_dtd", "false") +
                Rule("R6", "{66D740CC-3B40-4EB4-A021-BA088FB4E064}", "backbones", "stf_2.2", "xpath", "//category", "filepath_valid_values", "[app]/valid-values.xml",
                    "xpath_valid_values", "//value[@name='{0}' and @info-type='{1}' and .='{2}']", "parse_dtd", "false")));

            // Study B's STF title differs from its leaf title.
            Assert.Equal("stf2: [Study B title] / [Study B]", report.Findings("R1").Single().Data.Single());
            // The doc-content title "Synopsis (v2)" differs from the syn1 leaf title.
            Assert.EndsWith("[Synopsis] / [Synopsis (v2)]", report.Findings("R2").Single().Data.Single());
            // The replaced study A changes its study-id from A-001 to A-002.
            Assert.StartsWith("0001: [A-001] ===> [A-002]", report.Findings("R3").Single().Data.Single());
            // Study B has no study-id element.
            Assert.EndsWith("stf_study-b.xml", report.Findings("R4").Single().Data.Single());
            // Study A's doc-content titles are compared with leaf titles, and "Synopsis (v2)" does
            // not match.
            Assert.EndsWith("stf-study-a.xml", report.Findings("R5").Single().Data.Single());
            // "humann" has no entry in valid-values.xml; only "human" does.
            Assert.Contains(">humann<", report.Findings("R6").Single().Data.Single());
        }

        [Fact]
        public void VersionFileNameAndStylesheetChecksReportTheirMistakes()
        {
            var engine = Start(
                Rule("R1", "{DEE395E7-1BFF-48D6-972D-0A026FE966FE}", "xml_file", "{{r_sequence_path}}/index.xml", "xpath", "//leaf[contains(@xlink:href,'stf')]", "parse_dtd", "false") +
                Rule("R2", "{349020AA-2164-4B6E-B22C-5C71EBE34BE3}", "backbones", "stf_2.2", "regex", "/stf-[a-z0-9-]+\\.xml$", "save_results_to", "r_bad_stf_names") +
                Rule("R3", "{6C762EC0-FF44-4138-B47A-17FC66102BB7}", "backbones", "stf_2.2", "report_errors", "true"));
            var report = Run(engine);

            // The leaf says ICH STF 2.2, but Study B's dtd-version is 2.1.
            Assert.EndsWith("Version in STF leaf in index.xml:ICH STF 2.2 / Version in STF:2.1", report.Findings("R1").Single().Text);
            // The underscore in stf_study-b.xml fails the name pattern, which needs "stf-".
            Assert.EndsWith("stf_study-b.xml", report.Findings("R2").Single().Data.Single());
            Assert.EndsWith("stf_study-b.xml", engine.RuntimeData.Get<string>("r_bad_stf_names"));
            // Study B is written without an xml-stylesheet instruction.
            Assert.Contains("stf_study-b.xml: Missing stylesheet?", report.Findings("R3").Single().Data.Single());
        }
    }
}
