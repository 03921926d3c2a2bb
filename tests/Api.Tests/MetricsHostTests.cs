/*
 * Starts the example OWIN host twice on free loopback ports and checks it end to end against the
 * shared services fixture. The first run sends an anonymous ping, a ping with a system access
 * token and a metrics scrape with basic credentials, then looks for the request counters of both
 * answers in the scraped text. The second run replaces the fixture's metrics.xml with a disabled
 * one, expects the metrics path to be gone, and restores the file afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MetricsHost;
using Microsoft.Owin.Hosting;
using Xunit;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;

namespace Api.Tests
{
    /// <summary>
    /// Shares one ServicesFixture, with its config folder and service host, with the other classes
    /// in the services collection; xUnit does not run classes of one collection in parallel, which
    /// matters because this test rewrites metrics.xml.
    /// </summary>
    [Collection("services")]
    public class MetricsHostTests
    {
        private readonly ServicesFixture _services;

        public MetricsHostTests(ServicesFixture services)
        {
            _services = services;
        }

        [Fact]
        public async Task ExampleHost_Answers401WithoutToken_200WithOne_AndCountsBothCodes_MetricsOnlyWhenEnabled()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders from the test binaries until it reaches the one holding
            // Enterprise.sln, so that the built docuBridge output can be found under out.
            while (!File.Exists(Path.Combine(root.FullName, "Enterprise.sln")))
                root = root.Parent;
            // Set before WebApp.Start, so the host's Startup sees it.
            Startup.DocuBridgeFolder = Path.Combine(root.FullName, "out", "WorkflowExtensions", "docuBridge");
            var token = new InternalAccessTokenProvider(SystemConfiguration.Current.GetInternalAccessTokenOptions()).GetToken();
            // Matches the scraper credentials in the fixture's metrics.xml; the password s3cret:x
            // contains a colon, so this login works only if the user name ends at the first colon.
            var scraper = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("scraper:s3cret:x"));
            string metrics;
            var url = FreeUrl();
            using (WebApp.Start<Startup>(url))
            using (var client = new HttpClient { BaseAddress = new Uri(url) })
            {
                var anonymous = await client.GetAsync("api/ping");
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
                // The 401 must carry exactly one WWW-Authenticate challenge, and that challenge
                // must use the Zalvavia scheme.
                Assert.Equal("Zalvavia", Assert.Single(anonymous.Headers.WwwAuthenticate).Scheme);
                Assert.Equal(HttpStatusCode.OK, (await Get(client, "api/ping", new ZalvaviaAuthHeader(token).ToString())).StatusCode);
                // Read inside the using block while the host is still up, so the counters checked
                // below cover both ping answers.
                metrics = await (await Get(client, "metrics", scraper)).Content.ReadAsStringAsync();
            }

            // The prefix stops before the closing brace, so further labels may follow the code,
            // method and controller labels.
            Assert.Contains("http_requests_received_total{code=\"401\",method=\"GET\",controller=\"Ping\"", metrics);
            Assert.Contains("http_requests_received_total{code=\"200\",method=\"GET\",controller=\"Ping\"", metrics);

            var metricsXml = Path.Combine(_services.Root, "config", ZalvaviaConfigPath.CurrentConfig, "metrics.xml");
            var enabled = File.ReadAllText(metricsXml);
            // The second host starts after this write, so it sees metrics disabled.
            File.WriteAllText(metricsXml, "<metrics enabled='false'/>");
            try
            {
                url = FreeUrl();
                using (WebApp.Start<Startup>(url))
                using (var client = new HttpClient { BaseAddress = new Uri(url) })
                {
                    // With metrics disabled, the scrape path answers 404 even with valid
                    // credentials.
                    Assert.Equal(HttpStatusCode.NotFound, (await Get(client, "metrics", scraper)).StatusCode);
                }
            }
            finally
            {
                // Runs even when the assertion fails, because the whole collection shares the
                // fixture's config.
                File.WriteAllText(metricsXml, enabled);
            }
        }

        /// <summary>
        /// Binding port 0 makes the OS pick a free loopback port, which is read and released for
        /// the host to bind next; the trailing slash lets relative paths such as api/ping resolve
        /// under the base address.
        /// </summary>
        private static string FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        private static Task<HttpResponseMessage> Get(HttpClient client, string path, string authorization)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            // Skips header validation, so Basic, Zalvavia or malformed values are sent exactly as
            // given.
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
            return client.SendAsync(request);
        }
    }
}
