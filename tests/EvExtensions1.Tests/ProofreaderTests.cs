/*
 * Tests the proofreader's MD5 correction. Each test writes an index whose qos leaf has a wrong
 * checksum, plus a report snapshot in which check R9 gives the calculated checksum for that leaf.
 * The FixMD5 rule then rewrites the index from the snapshot findings. The second test adds a
 * subject that matches no leaf, to show that the matching subject is still applied.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>016 eVExtension_eCTD_Proofreader: MD5 correction from a report snapshot.</summary>
    public class ProofreaderTests
    {
        private const string FixMD5 = "{B84FEA4C-0A5E-4677-AE73-1A464BC00F24}";

        [Fact]
        public void WrongChecksumIsRewrittenInIndexXml()
        {
            var app = new EctdApp();
            var index = app.Sequence("0000", AuRegional("0000", "0000"),
                new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf") { Checksum = "00000000000000000000000000000000" });
            var md5 = Md5(app.Path("0000", "m2/23-qos/quality-overall-summary.pdf"));
            var snapshot = Path.Combine(NewTempFolder("snapshot"), "report.xml");
            // The details line names the index as sequence-folder\index.xml followed by bracketed
            // leaf properties. The finding text ends with the checksum to write.
            // rule_with_findings picks the check with id R9.
            File.WriteAllText(snapshot, "<report><check><id>R9</id><findings><subject>" +
                "<details>0000\\index.xml: ID=[qos] xlink:href=[m2/23-qos/quality-overall-summary.pdf] operation=[new] Title=[qos]</details>" +
                "<finding>Correct (calculated) checksum: " + md5 + "</finding></subject></findings></check></report>");
            var engine = app.Run("0000", Rule("R1", FixMD5, "backbone_id", InSeq("0000"), "report_snapshot", snapshot, "rule_with_findings", "R9", "ignore_dtd", "true"));

            Assert.Contains("checksum=\"" + md5 + "\"", File.ReadAllText(index));
            // index-md5.txt is rewritten to the MD5 of the index after its checksum was corrected.
            Assert.Equal(Md5(index), File.ReadAllText(app.Path("0000", "index-md5.txt")));
            // R1 itself reports exactly two findings under the "Fixed Checksums" subject.
            Assert.Equal(2, Report(engine).Findings("R1").Count(f => f.Subject == "Fixed Checksums"));
        }

        [Fact]
        public void TitleFindingWithoutMatchingPropertyLeavesTheOtherFindingsToBeFixed()
        {
            var app = new EctdApp();
            var index = app.Sequence("0000", AuRegional("0000", "0000"),
                new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf") { Checksum = "00000000000000000000000000000000" });
            var md5 = Md5(app.Path("0000", "m2/23-qos/quality-overall-summary.pdf"));
            var snapshot = Path.Combine(NewTempFolder("snapshot"), "report.xml");
            File.WriteAllText(snapshot, "<report><check><id>R9</id><findings><subject>" +
                "<details>0000\\index.xml: xlink:href=[m2/23-qos/other.pdf] Title=[other]</details>" +
                "<finding>Correct (calculated) checksum: " + md5 + "</finding></subject><subject>" +
                "<details>0000\\index.xml: ID=[qos] xlink:href=[m2/23-qos/quality-overall-summary.pdf] operation=[new] Title=[qos]</details>" +
                "<finding>Correct (calculated) checksum: " + md5 + "</finding></subject></findings></check></report>");
            app.Run("0000", Rule("R1", FixMD5, "backbone_id", InSeq("0000"), "report_snapshot", snapshot, "rule_with_findings", "R9", "ignore_dtd", "true"));

            // The unmatched subject before it did not stop the matching one from being applied.
            Assert.Contains("checksum=\"" + md5 + "\"", File.ReadAllText(index));
        }
    }
}
