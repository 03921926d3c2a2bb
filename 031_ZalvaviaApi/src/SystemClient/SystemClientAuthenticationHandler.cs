/*
 * Sets an Authorization header with the Zalvavia scheme on each outgoing request, reading the
 * parameter from a callback at send time, then passes the request to the wrapped handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.Api.SystemClient
{
    public class SystemClientAuthenticationHandler : DelegatingHandler
    {
        private readonly Func<string> _getAuthHeader;

        public SystemClientAuthenticationHandler(HttpClientHandler handler, Func<string> getAuthHeader) : base(handler)
        {
            _getAuthHeader = getAuthHeader;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, 
            CancellationToken cancellationToken)
        {
            // The callback runs on every send, so each retry attempt can carry a newly fetched
            // token.
            request.Headers.Authorization = new AuthenticationHeaderValue("Zalvavia", _getAuthHeader.Invoke());
            return base.SendAsync(request, cancellationToken);
        }
    }
}
