/*
 * Builds three sequences in which 0001 and 0002 both replace leaf qos of 0000, so the same leaf is
 * replaced twice. Two lifecycle pattern checks then run on 0002's index.xml. Only the
 * BranchingReplace check must report, with a finding that names the leaf qos-2 in 0002.
 */
using System.Linq;
using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>011 eVExtension_DeepLifeCycle: deep lifecycle scan over all sequences.</summary>
    public class DeepLifeCycleTests
    {
        private const string CheckLifeCycle = "{CDFD4701-32D6-423A-BA5C-64492DE17907}";

        [Fact]
        public void SecondReplaceOfSameLeafIsBranchingReplace()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            app.Sequence("0001", AuRegional("0001", "0000"),
                new Leaf(M23, "qos-1", "m2/23-qos/quality-overall-summary.pdf") { Operation = "replace", ModifiedFile = "../0000/index.xml#qos" });
            app.Sequence("0002", AuRegional("0002", "0000"),
                new Leaf(M23, "qos-2", "m2/23-qos/quality-overall-summary.pdf") { Operation = "replace", ModifiedFile = "../0000/index.xml#qos" });
            // A local helper that builds one rule on 0002's index.xml for the given pattern. Both
            // rules write the same status variable.
            string rule(string guid, string pattern) => Rule(guid, CheckLifeCycle, "xml_file", InSeq("0002"), "pattern", pattern, "suppress_past_findings", "false",
                "ignore_dtd", "true", "save_execution_status_to", "r_status", "perform_deep_check", "false");
            var engine = app.Run("0002", rule("R1", "MultipleDelete") + rule("R2", "BranchingReplace"));

            Assert.Equal("executed", engine.RuntimeData.Get<string>("r_status"));
            // Neither sequence deletes a leaf, so the MultipleDelete pattern must report nothing.
            Assert.Empty(Report(engine).Findings("R1"));
            // Single requires exactly one BranchingReplace finding. Its text carries the report's
            // i18n key and the leaf 0002#qos-2.
            var finding = Report(engine).Findings("R2").Single().Text;
            Assert.Contains("i18n_txt_rpt_lcm_deepscan_branchingreplace", finding);
            Assert.Contains("0002#qos-2", finding);
        }
    }
}
