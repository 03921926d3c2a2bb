/*
 * Builds HttpClients for calls between services. Each client is authenticated either with a token
 * the caller supplies or with a token the factory issues for a user id. Service names resolve to
 * base URIs through ServiceUrls. Each client's handler chain runs through any extra handlers, then
 * retries, then the auth header, then an HttpClientHandler shared per URI. A server certificate
 * passes when the TLS check reports no errors or when it matches the system token certificate.
 * Dispose releases the shared handlers, which clients created earlier still use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Security;
using log4net;
using ILog = log4net.ILog;

namespace Zalvavia.Api.SystemClient
{
    public class SystemHttpClientFactory : ISystemHttpClientFactory, IDisposable
    {
        public SystemHttpClientFactory() : this(SystemConfiguration.Current.GetInternalAccessTokenOptions(),
            SystemConfiguration.Current.GetServiceUrls(), SystemConfiguration.Current.GetServiceRetryOptions())
        {
        }

        public SystemHttpClientFactory(InternalAccessTokenOptions tokenOptions, ServiceUrls serviceUrls) : this(tokenOptions, serviceUrls, SystemConfiguration.Current.GetServiceRetryOptions())
        {
        }

        public SystemHttpClientFactory(InternalAccessTokenOptions tokenOptions, ServiceUrls serviceUrls, ServiceRetryOptions retryOptions)
        {
            _serviceUrls = serviceUrls;
            _retryOptions = retryOptions;
            // The claim provider uses a CoreServices client from this factory, so _serviceUrls and
            // _retryOptions must already be set, and an unknown CoreServices name throws here.
            // That client reads _tokenProvider only when it sends a request.
            var userClaimProvider = new UserClaimProvider(CreateClient("CoreServices"));
            _tokenProvider = new ImpersonatingAccessTokenProvider(tokenOptions, userClaimProvider);
            // The thumbprint lets ValidateServerCertificate accept servers that present this same
            // certificate.
            _systemCertificateThumbprint = CertificateOptionsExtensions.LoadCertificate(tokenOptions.Certificate).Thumbprint;
        }

        public HttpClient CreateClient(string serviceName, int userId = 0, IEnumerable<DelegatingHandler> additionalHandlers = null)
        {
            if (!_serviceUrls.Contains(serviceName)) 
                throw new ArgumentException($"Unknown service name '{serviceName}'", nameof(serviceName));
            return CreateClient(_serviceUrls[serviceName], userId, additionalHandlers);
        }

        public HttpClient CreateClient(string serviceName, string token, IEnumerable<DelegatingHandler> additionalHandlers = null)
        {
            if (!_serviceUrls.Contains(serviceName)) 
                throw new ArgumentException($"Unknown service name '{serviceName}'", nameof(serviceName));
            return CreateClient(_serviceUrls[serviceName], token, additionalHandlers);
        }

        public IEnumerable<HttpClient> CreateClients(string serviceName, int userId = 0, IEnumerable<DelegatingHandler> additionalHandlers = null)
        {
            if (!_serviceUrls.Contains(serviceName)) 
                throw new ArgumentException($"Unknown service name '{serviceName}'", nameof(serviceName));
            // The sequence is lazy, so new clients are built each time it is enumerated.
            return _serviceUrls.Get(serviceName).Select(uri => CreateClient(uri, userId, additionalHandlers));
        }

        public IEnumerable<HttpClient> CreateClients(string serviceName, string token, IEnumerable<DelegatingHandler> additionalHandlers = null)
        {
            if (!_serviceUrls.Contains(serviceName)) 
                throw new ArgumentException($"Unknown service name '{serviceName}'", nameof(serviceName));
            return _serviceUrls.Get(serviceName).Select(uri => CreateClient(uri, token, additionalHandlers));
        }

        public HttpClient CreateClient(Uri uri, int userId = 0, IEnumerable<DelegatingHandler> additionalHandlers = null)
        {
            // The token is fetched for each request, so the provider's cache decides when a new
            // token is issued.
            return CreateClient(uri, () => _tokenProvider.GetToken(userId), additionalHandlers);
        }
        
        public HttpClient CreateClient(Uri uri, string token, IEnumerable<DelegatingHandler> additionalHandlers = null)
        {
            // A fixed token is sent exactly as given and is never refreshed.
            return CreateClient(uri, () => token, additionalHandlers);
        }

        private HttpClient CreateClient(Uri uri, Func<string> getAuthParameter,
            IEnumerable<DelegatingHandler> additionalHandlers)
        {
            DelegatingHandler handlerChain = new HttpRetryHandler(_retryOptions)
            {
                InnerHandler = new SystemClientAuthenticationHandler(GetHandler(uri), getAuthParameter)
            };

            // Reversing the list makes its first handler the outermost. For example, [A, B] gives
            // A, B, retry, auth, then HttpClientHandler.
            foreach (var handler in additionalHandlers?.Reverse() ?? Enumerable.Empty<DelegatingHandler>())
            {
                handler.InnerHandler = handlerChain;
                handlerChain = handler;
            }
            
            // Passing false means disposing the client leaves the handler chain intact, so the
            // shared HttpClientHandler stays usable by other clients.
            return new HttpClient(handlerChain, false)
            {
                BaseAddress = uri
            };
        }

        /// <summary>
        /// Keys are URI strings compared case-insensitively, so every client for the same URI
        /// shares one handler.
        /// </summary>
        private HttpClientHandler GetHandler(Uri url) => _handlers.GetOrAdd(url.ToString(),
            u => CreateHandler());

        private HttpClientHandler CreateHandler() => new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = ValidateServerCertificate
        };

        /// <summary>
        /// Returns true when there are no policy errors, or when the presented certificate's
        /// thumbprint equals the system certificate's, whatever the chain errors.
        /// </summary>
        private bool ValidateServerCertificate(HttpRequestMessage httpRequestMessage, X509Certificate2 cert,
            X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors) => policyErrors == System.Net.Security.SslPolicyErrors.None || cert.Thumbprint.Equals(_systemCertificateThumbprint);
        
        public void Dispose()
        {
            foreach (HttpClientHandler handler in _handlers.Values.ToArray())
            {
                handler.Dispose();
            }
            
            _handlers.Clear();
        }
        
        private readonly ConcurrentDictionary<string, HttpClientHandler> _handlers = new ConcurrentDictionary<string, HttpClientHandler>(StringComparer.OrdinalIgnoreCase);
        private readonly IInternalAccessTokenProvider _tokenProvider;
        private readonly ServiceUrls _serviceUrls;
        private readonly ServiceRetryOptions _retryOptions;
        private readonly string _systemCertificateThumbprint;
    }
}
