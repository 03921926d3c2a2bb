using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class EuTests
    {
        [Fact]
        public void QosFolderWithOtherFilesBesideQosPdfGivesFinding()
        {
            // Only 0000 has a file beside qos-var.pdf, so the same profile must report
            // introduction.pdf there and nothing for 0001.
            var app = TestApp.Create(
                "0000/m2/23-qos/qos-var.pdf", "%PDF",
                "0000/m2/23-qos/introduction.pdf", "%PDF",
                "0001/m2/23-qos/qos-var.pdf", "%PDF");
            var profile = Profile(Rule("R1", "{68DA3C26-9C33-4A54-89BC-24D7B98BAA9F}"), "eCTD");

            var report = TestApp.Run(StartWithProfile(profile, app, "0000"));
            Assert.Equal("introduction.pdf", report.Findings("R1").Single().Data.Single());

            Assert.Empty(TestApp.Run(StartWithProfile(profile, app, "0001")).Findings("R1"));
        }
    }
}
