/*
 * Adds the metrics handler to the Web API message pipeline when metrics are enabled, and returns
 * the same configuration so calls can be chained.
 */
using System.Web.Http;

namespace Zalvavia.Api.Prometheus
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>
        /// Add Metrics support to Web API.
        /// </summary>
        public static HttpConfiguration UseMetrics(this HttpConfiguration config, MetricsOptions metricsOptions)
        {
            if (metricsOptions.EnableMetrics)
            {
                config.MessageHandlers.Add(new PrometheusHandler(metricsOptions));
            }

            return config;
        }
    }
}
