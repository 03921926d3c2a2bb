/*
 * Loads typed option sections from a local configuration folder and serves them through one shared
 * instance. It also holds helpers that turn endpoint options into URIs while binding the system
 * certificate to their ports. The constructor registers every config source before any getter
 * reads it. The getters then fetch a section by type, and some reshape it into URLs, endpoint
 * options or a connection string. GetUrisAndEnsureSslBindings yields a URI for each configured
 * endpoint, calling EnsureSslBinding on it first. EnsureSslBinding binds the certificate only if
 * the existing binding on that port has a different thumbprint or there is none.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using SslCertBinding.Net;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Prometheus;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Configuration
{
    public class SystemConfiguration
    {
        
        private readonly IConfigContainer _config;

        public SystemConfiguration()
        {
            // All sources are registered in the constructor, so they are in place before Current
            // can be used.
            _config = new ConfigContainer(new LocalConfigFileSystem(ZalvaviaConfigFolder.Path));
            _config.Register(InternalAccessTokenOptions.ConfigSource);
            _config.Register(SystemCertificateOptions.ConfigSource);
            _config.Register(ApiServiceHostingOptions.ConfigSource);
            _config.Register(DatabaseOptions.ConfigSource);
            _config.Register(MetricsOptions.ConfigSource);
            _config.Register(ExternalHostNameOptions.ConfigSource);
            _config.Register(ServiceRetryOptions.ConfigSource);
        }

        /// <summary>
        /// A static readonly field is created once on first use of the class, so the whole process
        /// shares one config container.
        /// </summary>
        public static readonly SystemConfiguration Current = new SystemConfiguration();

        public ExternalHostNameOptions GetExternalHostNameOptions()
        {
            var options = _config.Get<ExternalHostNameOptions>();
            return options;
        }

        public SystemCertificateOptions GetSystemCertificateOptions()
        {
            var options = _config.Get<SystemCertificateOptions>();
            return options;
        }

        public InternalAccessTokenOptions GetInternalAccessTokenOptions()
        {
            var options = _config.Get<InternalAccessTokenOptions>();
            return options;
        }

        /// <summary>
        /// A null hostName is passed straight through, leaving the hosting options to choose the
        /// host.
        /// </summary>
        public ServiceUrls GetServiceUrls(string hostName = null)
        {
            var options = _config.Get<ApiServiceHostingOptions>();
            var urls = options.GetServiceUrls(hostName);
            return urls;
        }

        public ServiceEndpointsOptions GetServiceEndpointsOptions(string serviceName, string hostName = null)
        {
            var options = _config.Get<ApiServiceHostingOptions>();
            // Certificate options are passed in so that endpoints can carry the SSL certificate
            // that EnsureSslBinding later binds.
            var endpoints = options.GetServiceEndpointsOptions(serviceName, hostName, _config.Get<SystemCertificateOptions>());
            return endpoints;
        }

        public ServiceRetryOptions GetServiceRetryOptions()
        {
            var options = _config.Get<ServiceRetryOptions>();
            return options;
        }

        #region Database

        public ConnectionStringSettings GetDbConnection()
        {
            var connection = _config.Get<DatabaseOptions>().DefaultConnection;
            // Name, connection string and provider are copied into the framework type that the
            // container registers.
            return new ConnectionStringSettings(connection.Name, connection.ConnectionString, connection.Provider);
        }

        #endregion
        #region Prometheus

        public MetricsOptions GetMetricsOptions()
        {
            var options = _config.Get<MetricsOptions>();
            return options;
        }

        #endregion
    }

    public static class SystemConfigurationExtensions
    {
        /// <summary>
        /// This is a lazy iterator: bindings happen only while the sequence is enumerated, and
        /// again on each enumeration. The local endpoint uses "localhost" and the public one uses
        /// HostName. A missing endpoint is skipped, so the result holds zero, one or two URIs.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Uri> GetUrisAndEnsureSslBindings(this ServiceEndpointsOptions options)
        {
            if (options.LocalEndpoint != null)
            {
                yield return options.LocalEndpoint.EnsureSslBinding().GetUri("localhost");
            }
            if (options.PublicEndpoint != null)
            {
                yield return options.PublicEndpoint.EnsureSslBinding().GetUri(options.HostName);
            }
        }

        /// <summary>
        /// Makes sure the system certificate is bound to the IP:Port combination to enable HTTPS/TLS.
        /// </summary>
        /// <param name="options">Service endpoint options.</param>
        /// <returns>The same endpoint options.</returns>
        public static ServiceEndpointOptions EnsureSslBinding(this ServiceEndpointOptions options)
        {
            // No certificate means there is nothing to bind, so the endpoint is returned
            // unchanged.
            if (options.SslCertificate == null)
            {
                return options;
            }            
            // Binding needs the store name, so a certificate configured without a store cannot be
            // bound.
            if (options.SslCertificate.Store == null)
            {
                throw new InvalidOperationException("SSL certificate must be in a certificate store in order to bind it to a port.");
            }            
            var certificate = options.SslCertificate.LoadCertificate();
            var thumbPrint = certificate.Thumbprint;
            var ipPort = new IPEndPoint(IPAddress.Any, options.Port);

            var sllConfig = new CertificateBindingConfiguration();
            var existingBinding = sllConfig.Query(ipPort).FirstOrDefault();            
            // Only the first binding found for this address and port is compared. A matching
            // thumbprint returns early, and anything else goes on to Bind.
            if (existingBinding != null && existingBinding.Thumbprint.Equals(thumbPrint))
            {
                // Nothing to do, already bound.
                return options;
            }

            // This name is used only in the error message below.
            var friendlyName = certificate.FriendlyName ?? certificate.Subject;
            try
            {                
                // Each new binding is recorded with a fresh application id.
                sllConfig.Bind(new CertificateBinding(thumbPrint, options.SslCertificate.Store.StoreName, ipPort, Guid.NewGuid()));                
            }
            catch (Exception exception)
            {
                // The certificate name and port are added to the message, and the original error
                // is kept as the inner exception.
                throw new Exception($"Failed to bind certificate '{friendlyName}' to port {options.Port}.", exception);
            }

            return options;
        }
    }
}
