using System.Net.Http;
using Connector.Tests;
using Xunit;
using ZALVAVIA.Automator;

namespace Enterprise.Tests
{
    [Collection("connector")]
    public class LicenseLoaderTests
    {
        [Fact]
        public void LicenceFromTheFoundationServices_IsRefused()
        {
            JobActionsTests.CopyConnectorBesideGlobals();
            // servicehosts.xml is in the Zalvavia config folder, so the loader asks the core services, which
            // issue no licence.
            var e = Assert.Throws<HttpRequestException>(() => LicenseLoader.LoadLicense());
            Assert.Contains("403", e.Message);
        }
    }
}
