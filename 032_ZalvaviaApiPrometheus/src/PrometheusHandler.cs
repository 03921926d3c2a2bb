/*
 * Records metrics for each request passing through the Web API pipeline and serves them in
 * Prometheus text format on GET /metrics. SendAsync sends the metrics request to GetMetricsAsync,
 * which checks Basic credentials through CheckAuthentication before streaming the registry. Every
 * other request is timed around the inner handler and recorded in static collectors that all
 * handler instances share. The labels come from the response code, the OWIN request method, and
 * the controller, action and API version that Web API stored on the request during dispatch.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;

using Microsoft.Owin;
using Microsoft.Web.Http.Versioning;

using Prometheus;

namespace Zalvavia.Api.Prometheus
{
    /// <summary>
    /// Prometheus endpoint
    /// </summary>
    /// <remarks>
    /// See https://prometheus.io/docs/instrumenting/writing_clientlibs/#scrape-endpoint
    /// </remarks>
    internal class PrometheusHandler : DelegatingHandler
    {
        private static readonly Gauge _httpRequestsInProgress;
        private static readonly Gauge _httpRequestsTotal;
        private static readonly Histogram _httpRequestsDuration;

        private readonly MetricsOptions _metricsOptions;
        private readonly string _path;

        private readonly CollectorRegistry _registry;

        /// <summary>
        /// A static constructor runs once per type, so the collectors are created a single time in
        /// the prometheus-net default registry even when several handlers are built. Both labelled
        /// collectors take five labels, in the order that WithLabels uses below.
        /// </summary>
        static PrometheusHandler()
        {
            _httpRequestsInProgress = Metrics.CreateGauge("http_requests_in_progress", "The number of HTTP requests currently in progress");
            _httpRequestsTotal = Metrics.CreateGauge("http_requests_received_total", "Provides the count of HTTP requests that have been processed by this app",
                new GaugeConfiguration { LabelNames = new[] { "code", "method", "controller", "apiVersion", "action" } });
            _httpRequestsDuration = Metrics.CreateHistogram("http_request_duration_seconds", "The duration of HTTP requests processed by this app.",
                new HistogramConfiguration { LabelNames = new[] { "code", "method", "controller", "apiVersion", "action" } });
        }

        public PrometheusHandler(MetricsOptions metricsOptions, CollectorRegistry registry = null)
        {
            _metricsOptions = metricsOptions;
            _path = "/metrics";
            // Export reads this registry, which is the default one unless the caller passes
            // another.
            _registry = registry ?? Metrics.DefaultRegistry;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Make sure we only intercept GET requests to the specific path. Allow all other requests to flow through as normal.
            if (request.Method == HttpMethod.Get && string.Equals(request.RequestUri.PathAndQuery, _path, StringComparison.OrdinalIgnoreCase))
            {
                return await GetMetricsAsync(request, cancellationToken);
            }

            // Track some standard metrics.
            _httpRequestsInProgress.Inc();
            var httpRequestDuration = new Stopwatch();
            httpRequestDuration.Start();
            HttpResponseMessage response = null;
            try
            {
                response = await base.SendAsync(request, cancellationToken);
                return response;
            }
            finally
            {
                // The finally block runs whether the inner handler returned or threw, so the
                // in-progress gauge always drops back and each request is recorded once.
                _httpRequestsInProgress.Dec();
                httpRequestDuration.Stop();

                var owinContext = request.GetOwinContext();
                // The code is that of the answer from the inner pipeline (500 when it threw); the method
                // comes from the OWIN context, without one it is empty (prometheus-net refuses null labels).
                var code = ((int?)response?.StatusCode ?? 500).ToString();
                var method = owinContext?.Request.Method ?? string.Empty;
                var controller = string.Empty;
                var apiVersion = string.Empty;
                var action = string.Empty;

                // These property keys are filled in by Web API and API versioning during dispatch,
                // so they are only present once the request reached action selection; otherwise,
                // or when they hold no value (no version asked for), the labels stay empty.
                if (request.Properties.ContainsKey("MS_HttpActionDescriptor"))
                {
                    var actionDescriptor = request.Properties["MS_HttpActionDescriptor"] as HttpActionDescriptor;
                    controller = actionDescriptor?.ControllerDescriptor?.ControllerName ?? string.Empty;
                    action = actionDescriptor?.ActionName ?? string.Empty;
                }

                if (request.Properties.ContainsKey("MS_ApiVersionRequestProperties"))
                {
                    apiVersion = (request.Properties["MS_ApiVersionRequestProperties"] as ApiVersionRequestProperties)?.RawRequestedApiVersion ?? string.Empty;
                }

                // Whole milliseconds are converted to seconds: 1234 ms is observed as 1.234.
                var duration = httpRequestDuration.ElapsedMilliseconds / 1000.0;
                _httpRequestsDuration.WithLabels(code, method, controller, apiVersion, action).Observe(duration);
                _httpRequestsTotal.WithLabels(code, method, controller, apiVersion, action).Inc();
            }
        }

        private Task<HttpResponseMessage> GetMetricsAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A failed check returns 401 with a WWW-Authenticate: Basic header, which tells the
            // client which scheme to send.
            if (!CheckAuthentication(request))
            {
                var response = request.CreateErrorResponse(HttpStatusCode.Unauthorized, new UnauthorizedAccessException());
                response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue(BasicAuthentication.Scheme));
                return Task.FromResult(response);
            }

            var metricsResponse = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new PushStreamContent(async (stream, content, context) =>
                {
                    try
                    {
                        // The exporter writes only while the response body is being sent.
                        // PushStreamContent finishes the body only when its stream is closed, so
                        // the finally block closes it even if the export throws.
                        await _registry.CollectAndExportAsTextAsync(stream, cancellationToken);
                    }
                    finally
                    {
                        stream.Close();
                    }
                }, "text/plain")
            };

            return Task.FromResult(metricsResponse);
        }

        private bool CheckAuthentication(HttpRequestMessage request)
        {
            // With Basic auth off, every scrape is allowed. With it on, a missing header or a
            // different scheme fails.
            if (!_metricsOptions.EnableBasicAuth)
                return true;

            if (request.Headers.Authorization != null && string.Equals(request.Headers.Authorization.Scheme, BasicAuthentication.Scheme, StringComparison.OrdinalIgnoreCase))
                return BasicAuthentication.Validate(request.Headers.Authorization.Parameter, _metricsOptions.BasicAuthUser ?? string.Empty, _metricsOptions.BasicAuthPwd ?? string.Empty);

            return false;
        }
    }
}
