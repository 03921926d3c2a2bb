/*
 * Runs the metrics setup inside an in-memory Web API pipeline. Each test builds an
 * HttpConfiguration, applies UseMetrics with the options from the current system configuration,
 * and sends requests through an HttpServer handler, so no network is involved. The first test
 * checks that the metrics endpoint challenges for Basic credentials and that earlier requests show
 * up as counters. The second checks the labels recorded for a request that has neither an OWIN
 * context nor a requested API version, and that its response still reaches the client unchanged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.Web.Http.Versioning;
using Xunit;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Prometheus;

namespace Api.Tests
{
    [Collection("services")]
    public class MetricsTests
    {
        /// <summary>
        /// The fixture is accepted but not kept; the tests read their settings through
        /// SystemConfiguration.Current instead.
        /// </summary>
        public MetricsTests(ServicesFixture services)
        {
        }

        [Fact]
        public async Task Metrics_NeedTheConfiguredBasicCredentials_AndCountOtherRequests()
        {
            var config = new HttpConfiguration();
            // Added before UseMetrics, so every request already carries an OWIN context by the
            // time it is counted.
            config.MessageHandlers.Add(new OwinContextHandler());
            config.UseMetrics(SystemConfiguration.Current.GetMetricsOptions());
            config.Routes.MapHttpRoute("default", "api/{controller}");
            // The base address lets the relative paths used below resolve against the in-memory
            // server.
            using (var client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") })
            {
                // No controller matches this path, so the 404 becomes the counter asserted at the
                // end of the test.
                Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/nothing")).StatusCode);

                var anonymous = await client.GetAsync("metrics");
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
                Assert.Equal("Basic", Assert.Single(anonymous.Headers.WwwAuthenticate).Scheme);

                Assert.Equal(HttpStatusCode.Unauthorized, (await Scrape(client, "scraper:wrong")).StatusCode);

                // The test expects this to pass with the name in upper case and with everything
                // after the first colon taken as the password.
                var scraped = await Scrape(client, "SCRAPER:s3cret:x");
                Assert.Equal(HttpStatusCode.OK, scraped.StatusCode);
                Assert.Contains("http_requests_received_total{code=\"404\",method=\"GET\"", await scraped.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task Metrics_CountARequestWithoutOwinContextOrApiVersion_AndPassItsAnswerOn()
        {
            // No OwinContextHandler is added here, so requests reach the metrics code without an
            // OWIN context.
            var config = new HttpConfiguration();
            config.UseMetrics(SystemConfiguration.Current.GetMetricsOptions());
            config.Routes.MapHttpRoute("default", "api/{controller}");
            using (var client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") })
            {
                // No OWIN context and versioning's properties without a requested version: method and apiVersion are null.
                var request = new HttpRequestMessage(HttpMethod.Get, "api/unversioned");
                // The versioning properties are present but hold no requested version, so the
                // apiVersion label comes out empty.
                request.Properties["MS_ApiVersionRequestProperties"] = new ApiVersionRequestProperties();
                var response = await client.SendAsync(request);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("\"pong\"", await response.Content.ReadAsStringAsync());

                var scraped = await Scrape(client, "scraper:s3cret:x");
                // The method label is empty because no OWIN context was attached; controller and
                // action come from the route, and the count 1 belongs to this request alone.
                Assert.Contains("http_requests_received_total{code=\"200\",method=\"\",controller=\"Unversioned\",apiVersion=\"\",action=\"Get\"} 1", await scraped.Content.ReadAsStringAsync());
            }
        }

        private static Task<HttpResponseMessage> Scrape(HttpClient client, string credentials)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "metrics");
            // Basic credentials are the Base64 of the UTF-8 text "name:password".
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            return client.SendAsync(request);
        }

        /// <summary>
        /// Public and ending in Controller, so the default route serves it at api/unversioned.
        /// </summary>
        public class UnversionedController : ApiController
        {
            public string Get() => "pong";
        }

        /// <summary>
        /// Plays the OWIN host's part: the request carries its OWIN context.
        /// </summary>
        private class OwinContextHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // A fresh context is made for each request and set before the rest of the pipeline
                // runs.
                request.Properties[OwinHttpRequestMessageExtensions.OwinContextKey] = new OwinContext();
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
