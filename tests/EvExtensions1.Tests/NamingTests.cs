/*
 * Tests the naming, file-extension and file-reuse checks of the naming extension for the ich_3.2
 * backbone. App builds a valid 0000 and a 0001 with three problem leaves: a file name with a blank
 * and capitals, a .docx file, and a leaf that reuses 0000's PDF through a relative href. The last
 * test embeds its own naming section in the profile and checks only that the run ends within a
 * minute.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>015 eVExtension_eCTD_Naming against config/Naming/ich_3.2.xml (backbone ich_3.2 of config/DTD/Definitions.xml).</summary>
    public class NamingTests
    {
        private const string CheckNaming = "{7B2D8369-32CC-405C-878B-866478AE9058}";
        private const string CheckFileExtensions = "{CC85AE6F-A6D0-436C-8BA1-1CAF662297A1}";
        private const string CheckFileReuse = "{790B1301-DE63-456C-835C-919DFB722B32}";

        private static EctdApp App()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            app.Sequence("0001", AuRegional("0001", "0000"),
                new Leaf(M25, "co", "m2/25-clin-over/Clinical Overview.pdf"),
                new Leaf(M22, "intro", "m2/22-intro/introduction.docx"),
                new Leaf(M23, "qos-ref", "../0000/m2/23-qos/quality-overall-summary.pdf"));
            return app;
        }

        [Fact]
        public void FileAndFolderNamesFollowNamingFile()
        {
            var engine = App().Run("0001", Rule("R1", CheckNaming, "xml_file", InSeq("0001"), "backbone_key", "ich_3.2", "check_type", "fullpath", "ignore_dtd", "true"));

            var findings = Report(engine).Findings("R1").Select(f => f.Text).ToList();
            Assert.Equal(2, findings.Count);
            // The blank-containing Clinical Overview path fails under its element name. The .docx
            // intro is the second of the two findings.
            Assert.Contains(findings, f => f.Contains("m2-5-clinical-overview i18n_txt_rpt_leaf_elem_error") && f.EndsWith("m2/25-clin-over/Clinical Overview.pdf"));
            Assert.Contains(findings, f => f.EndsWith("m2/22-intro/introduction.docx"));
        }

        [Fact]
        public void FileExtensionsFollowNamingFile()
        {
            var engine = App().Run("0001", Rule("R1", CheckFileExtensions, "xml_file", InSeq("0001"), "backbone_key", "ich_3.2", "ignore_dtd", "true"));

            // the extension check matches the first file rule, so the file name with blanks fails it too
            var findings = Report(engine).Findings("R1").Select(f => f.Text).ToList();
            Assert.Equal(2, findings.Count);
            // The intro leaf's finding uses the error2 text, separate from the naming check's
            // message.
            Assert.Contains(findings, f => f.Contains("m2-2-introduction i18n_txt_rpt_leaf_elem_error2") && f.EndsWith("m2/22-intro/introduction.docx"));
        }

        [Fact]
        public void FileReusedFromEarlierSequenceIsListed()
        {
            var engine = App().Run("0001", Rule("R1", CheckFileReuse, "xml_file", InSeq("0001"), "backbone_key", "ich_3.2",
                "include_cross_application_links", "false", "ignore_dtd", "true"));

            // A reused file is listed as its href, then an arrow to the leaf id in brackets and
            // the element name.
            Assert.Contains("../0000/m2/23-qos/quality-overall-summary.pdf <=== [qos-ref] m2-3-quality-overall-summary", Report(engine).Findings("R1").Single().Text);
        }

        [Fact]
        public void EmptyXPathMarkerInNamingFileEndsTheCheck()
        {
            // The item's path ends with the empty {{}} marker. The check on 0000 must stop at it
            // rather than run on.
            var naming = "<resx><naming><codebase key=\"ich_3.2\"><item element=\"/ectd:ectd/m2-common-technical-document-summaries/m2-3-quality-overall-summary\" " +
                "path=\"m2/23-qos/{{}}\" /></codebase></naming></resx>";
            // The naming section is spliced in just before the closing profile tag, so this
            // profile carries its own naming entry.
            var profile = Profile(Rule("R1", CheckNaming, "xml_file", InSeq("0000"), "backbone_key", "ich_3.2", "check_type", "folders", "ignore_dtd", "true"), "eCTD")
                .Replace("</profile>", naming + "</profile>");
            var engine = StartWithProfile(profile, App().Root, "0000");

            // The run goes through Task.Run and a one-minute Wait, so a check that never ends
            // fails the assertion instead of hanging the test run.
            Assert.True(Task.Run(() => engine.RunProfile()).Wait(TimeSpan.FromMinutes(1)), "the naming check does not end");
        }
    }
}
