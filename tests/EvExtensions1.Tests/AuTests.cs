/*
 * Checks the AU regional extension actions against small generated sequence folders. Each test
 * builds sequences with EctdApp, runs one or more rules for a given current sequence through
 * app.Run, then inspects the findings per rule id or the runtime variables the rules wrote. The
 * tests cover envelope codes against a code list, operation history per node, and the content of a
 * regulatory activity. The last test shows how the checks' namespace prefixes resolve in an
 * XmlNamespaceManager.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator.Globals;
using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>009 eVExtension_eCTD_AU: envelope codes, node history, regulatory activity.</summary>
    public class AuTests
    {
        private const string CheckEnvelopeCodes = "{4D47FB9A-849E-4D4D-970F-82380C8B6FB7}";
        private const string GetOperationHistoryPerNode = "{052F8812-D0E5-4DEA-81E5-9CCAC89F87F8}";
        private const string GetRegulatoryActivityOperations = "{072BB7FE-2181-45F2-BF47-B37D06637AB7}";

        /// <summary>
        /// Sequence 0000 adds leaf qos as new. Sequence 0001 replaces it with qos-1, whose
        /// modified-file points back to 0000's index. 0001's regional file also gets a third
        /// AuRegional argument that 0000's lacks.
        /// </summary>
        private static EctdApp TwoSequences()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            app.Sequence("0001", AuRegional("0001", "0000", "31.01.2024"),
                new Leaf(M23, "qos-1", "m2/23-qos/quality-overall-summary-v2.pdf") { Operation = "replace", ModifiedFile = "../0000/index.xml#qos" });
            return app;
        }

        [Fact]
        public void EnvelopeCodesAreCheckedAgainstCodeList()
        {
            var app = TwoSequences();
            var codes = Path.Combine(NewTempFolder("codes"), "au-codes.xml");
            // The code list has one item whose text embeds a {date:isodate} placeholder. The
            // formats section defines isodate as a regex of four, two and two digits joined by
            // hyphens.
            File.WriteAllText(codes, "<codes><version number=\"1\"/><item code=\"pi\">Product information {date:isodate}</item>" +
                "<formats><format name=\"isodate\">^\\d{4}-\\d{2}-\\d{2}$</format></formats></codes>");
            // Builds one code check per sequence on the same envelope element. The jw prefix is
            // resolved as shown by the last test in this class.
            string rule(string guid, string seq) => Rule(guid, CheckEnvelopeCodes, "xml_file", InSeq(seq, "m1/au/au-regional.xml"), "code_file", codes,
                "element", "//jw:au-envelope/jw:submission-type", "parse_dtd", "false");
            var engine = app.Run("0001", rule("R1", "0000") + rule("R2", "0001"));

            Assert.Empty(Report(engine).Findings("R1"));
            // Only 0001's envelope, built with the extra argument, fails the isodate format.
            // 0000's passes with no findings.
            Assert.Contains("i18n_txt_rpt_invalid_value_format_for_envelope_element", Report(engine).Findings("R2").Single().Text);
        }

        [Fact]
        public void NodeHistoryCoversAllSequences()
        {
            var engine = TwoSequences().Run("0001", Rule("R1", GetOperationHistoryPerNode, "xml_file", InSeq("0001"), "xpath", "//xxx:leaf/@operation",
                "parse_dtd", "false", "save_result_to_variable", "r_history", "save_result_to_file", ""));

            // The variable named by save_result_to_variable receives the name of a second
            // variable, r_history_, which holds the history itself. It does not receive the
            // history directly.
            Assert.Equal("r_history_", engine.RuntimeData.Get<string>("r_history"));
            var history = engine.RuntimeData.Get<string>("r_history_");
            // The history groups value elements per seq. Each element has the node's ID and href,
            // and its text is the operation. It includes the regional entry m1-0000 as well as
            // qos.
            Assert.Contains("<seq no=\"0000\"><value ID=\"m1-0000\" href=\"m1/au/au-regional.xml\">new</value><value ID=\"qos\"", history);
            Assert.Contains("<value ID=\"qos-1\" href=\"m2/23-qos/quality-overall-summary-v2.pdf\">replace</value></seq>", history);
        }

        [Fact]
        public void RegulatoryActivityListsOperationsWithOriginalChecksum()
        {
            var app = TwoSequences();
            var engine = app.Run("0001", Rule("R1", GetRegulatoryActivityOperations, "xml_file", InSeq("0001"), "xpath", "//xxx:leaf", "parse_dtd", "false",
                "save_result_to_variable", "r_activity", "save_result_to_file", "", "current_sequence", "0001", "related_sequence", "0000"));

            // The same suffix convention as the history: the activity XML is stored under the
            // variable name plus an underscore.
            var activity = engine.RuntimeData.Get<string>("r_activity_");
            Assert.Contains("<sequence number=\"0001\">", activity);
            // checksum_org is the MD5 of the 0000 file that qos-1 replaces, found through its
            // modified-file link.
            Assert.Contains("operation=\"replace\" href=\"m2/23-qos/quality-overall-summary-v2.pdf\" modified-file=\"../0000/index.xml#qos\" id=\"qos-1\" checksum_org=\"" +
                Md5(app.Path("0000", "m2/23-qos/quality-overall-summary.pdf")) + "\"", activity);
        }

        [Fact]
        public void RegulatoryActivityHoldsItsInitialAndContinuationSequencesOnly()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            // 0001's envelope carries only a sequence number. 0002 is built with 0001 as its
            // second AuRegional argument and 0003 with 0000, so only 0003 joins the activity that
            // begins at 0000.
            app.Sequence("0001", "<tga_ectd><au-envelope><sequence-number>0001</sequence-number></au-envelope></tga_ectd>");
            app.Sequence("0002", AuRegional("0002", "0001"));
            app.Sequence("0003", AuRegional("0003", "0000"));
            var engine = app.Run("0003", Rule("R1", GetRegulatoryActivityOperations, "xml_file", InSeq("0003"), "xpath", "//xxx:leaf", "parse_dtd", "false",
                "save_result_to_variable", "r_activity", "save_result_to_file", "", "current_sequence", "0003", "related_sequence", "0000"));

            var activity = engine.RuntimeData.Get<string>("r_activity_");
            Assert.Contains("<sequence number=\"0000\">", activity);
            Assert.Contains("<sequence number=\"0003\">", activity);
            Assert.DoesNotContain("<sequence number=\"0001\">", activity);
            Assert.DoesNotContain("<sequence number=\"0002\">", activity);
        }

        [Fact]
        public void PrefixesOfTheChecksNameTheDefaultNamespaceUnlessTheDocumentDeclaresThem()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<ectd xmlns='urn:d' xmlns:jp='urn:jp'><leaf/></ectd>");
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            // SetNamespaces registers prefixes from the document on the manager.
            nsmgr.SetNamespaces(doc);

            // jw is not declared in the document, yet it selects the leaf, because it is bound to
            // the default namespace urn:d.
            Assert.NotNull(doc.SelectSingleNode("//jw:leaf", nsmgr));
            // A prefix the document declares keeps its declared URI instead of being remapped.
            Assert.Equal("urn:jp", nsmgr.LookupNamespace("jp"));
        }
    }
}
