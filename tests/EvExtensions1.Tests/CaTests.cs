/*
 * Builds an AU eCTD application with sequence 0000 (a plain leaf), 0001 (a leaf under a
 * node-extension) and 0002 (an STF file), plus an empty folder 0003. The history rule runs on
 * 0003, and the test compares the flags it writes for each sequence and for the application.
 */
using System.IO;
using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>013 eVExtension_eCTD_CA: node extensions against STF over the sequences.</summary>
    public class CaTests
    {
        private const string CheckHistoryOfNodeExtensionAndSTF = "{A055E318-97CD-4218-B02D-A3CA08437CD1}";

        [Fact]
        public void NodeExtensionsAndStfAreRecordedPerSequence()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M4211, "pd", "m4/42-stud-rep/421-pharmacol/4211-prim-pd/study-1.pdf"));
            // The section path ends in node-extension, so EctdApp creates that element with a
            // title, and this sequence's leaf sits inside it.
            app.Sequence("0001", AuRegional("0001", "0000"), new Leaf(M4211 + "/node-extension", "pd-2", "m4/42-stud-rep/421-pharmacol/4211-prim-pd/study-2.pdf"));
            // The STF leaf's file is an ectd:study element in the eCTD namespace; this is the one
            // sequence expected with stf="true".
            app.Sequence("0002", AuRegional("0002", "0000"),
                new Leaf(M5311, "stf", "m5/53-clin-stud-rep/531-rep-biopharm-stud/5311-ba-stud-rep/study-3/stf-study-3.xml") { Content = "<ectd:study xmlns:ectd=\"" + Ectd + "\"/>" });
            Directory.CreateDirectory(app.Path("0003"));   // the mistake: a sequence folder without index.xml
            var result = Path.Combine(NewTempFolder("ca"), "sections.xml");
            // The rule saves the application scope in r_scope and writes the per-sequence sections
            // to the result file.
            var engine = app.Run("0003", Rule("R1", CheckHistoryOfNodeExtensionAndSTF, "save_application_scope_to", "r_scope", "save_result_to_file", result, "parse_dtd", "false"));

            Assert.Equal("node-extensions", engine.RuntimeData.Get<string>("r_scope"));
            // Line breaks and double spaces are removed before comparing. The expected rows are
            // 0000 with no flags, an application row with node-extensions true, 0001 with
            // node-extensions, and 0002 with stf; 0003, which has no index.xml, has no row.
            Assert.Equal("<root><sequence seq=\"0000\" stf=\"false\" node-extensions=\"false\" />" +
                "<application stf=\"False\" node-extensions=\"true\" /><sequence seq=\"0001\" stf=\"false\" node-extensions=\"true\" />" +
                "<sequence seq=\"0002\" stf=\"true\" node-extensions=\"false\" /></root>", File.ReadAllText(result).Replace("\r", "").Replace("\n", "").Replace("  ", ""));
        }
    }
}
