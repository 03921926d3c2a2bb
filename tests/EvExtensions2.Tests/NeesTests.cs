using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class NeesTests
    {
        [Fact]
        public void MissingModuleTocAndMisplacedPartTocGiveFindings()
        {
            // 0000 has an m3 folder but no m3 TOC. In 0001, p2-toc.pdf sits in p1 instead of p2.
            var app = TestApp.Create(
                "0000/ctd-toc.pdf", "%PDF",
                "0000/m1/m1-toc.pdf", "%PDF",
                "0000/m1/cover.pdf", "%PDF",
                "0000/m2/m2-toc.pdf", "%PDF",
                "0000/m3/32-body-data/quality.pdf", "%PDF",
                "0001/p1/p1-toc.pdf", "%PDF",
                "0001/p1/p2-toc.pdf", "%PDF",
                "0001/p2/x.pdf", "%PDF",
                "0001/m2-quality/m2-toc.pdf", "%PDF");

            // Each rule runs alone in its own category profile, on the sequence built for it.
            var nees = TestApp.Run(StartWithProfile(Profile(Rule("R1", "{5B4E9859-7220-483B-A2F5-D849E7C4EF01}", "path", ""), "NeeS"), app, "0000"));
            Assert.Contains("i18n_txt_rpt_missing_m3_toc", nees.Findings("R1").Single().Text);

            // VNeeS alone: its Initialize runs for the VNeeS category too.
            var vnees = TestApp.Run(StartWithProfile(Profile(Rule("R2", "{199F0B24-407C-4B77-BE93-98BCE54707AB}", "path", ""), "VNeeS"), app, "0001"));
            Assert.EndsWith("p2-toc.pdf", vnees.Findings("R2").Single().Data.Single());
        }
    }
}
