/*
 * Supplies HttpClient instances from one IHttpClientFactory, built once on first use from a
 * service collection that holds only the HTTP client registration.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace ZALVAVIA.Automator.Globals
{
    public static class InternalHttpClientFactory
    {
        /// <summary>
        /// Lazy makes the one-time build thread-safe; every client comes from this shared factory.
        /// </summary>
        private static readonly Lazy<IHttpClientFactory> _instanceLazy = new Lazy<IHttpClientFactory>(() =>
            new ServiceCollection()
                .AddHttpClient()
                .BuildServiceProvider()
                .GetService<IHttpClientFactory>()
        );

        public static HttpClient CreateClient()
        {
            return _instanceLazy.Value.CreateClient();
        }
    }
}
