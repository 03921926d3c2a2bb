/*
 * Creates HTTP clients for calling other services, addressed either by service name or by URI.
 * Each call is identified by either a user id (defaulting to 0) or a token string. The plural
 * forms return a sequence of clients for one service name. Optional delegating handlers can be
 * supplied to add extra steps to the clients' request pipelines.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Zalvavia.Api.SystemClient
{
    public interface ISystemHttpClientFactory
    {
        HttpClient CreateClient(string serviceName, int userId = 0, IEnumerable<DelegatingHandler> additionalHandlers = null);

        HttpClient CreateClient(string serviceName, string token, IEnumerable<DelegatingHandler> additionalHandlers = null);
        
        IEnumerable<HttpClient> CreateClients(string serviceName, int userId = 0, IEnumerable<DelegatingHandler> additionalHandlers = null );

        IEnumerable<HttpClient> CreateClients(string serviceName, string token, IEnumerable<DelegatingHandler> additionalHandlers = null );

        HttpClient CreateClient(Uri uri, int userId = 0, IEnumerable<DelegatingHandler> additionalHandlers = null);

        HttpClient CreateClient(Uri uri, string token, IEnumerable<DelegatingHandler> additionalHandlers = null);
    }
}
