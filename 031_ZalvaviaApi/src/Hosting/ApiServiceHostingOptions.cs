using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting
{
    /// <summary>
    /// Where the services of the installation run (servicehosts.xml), e.g.
    /// &lt;serviceHosts hostName="server.example"&gt;
    ///   &lt;service name="CoreServices" scheme="http" host="127.0.0.1" port="5080" path="CoreServices/"/&gt;
    /// &lt;/serviceHosts&gt;.
    /// A service may be listed more than once (several endpoints). The root's hostName is the public host
    /// name; a service without host runs on it (or on localhost when there is none).
    /// </summary>
    public class ApiServiceHostingOptions
    {
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(ApiServiceHostingOptions).AssemblyQualifiedName, SourceFileName = System.IO.Path.Combine(ZalvaviaConfigPath.CurrentConfig, "servicehosts.xml"), SchemaFileName = System.IO.Path.Combine(ZalvaviaConfigPath.Schemas, "servicehosts.xsd"), FileNotFoundAction = FileNotFoundAction.ThrowException };

        public string HostName { get; set; }

        public List<ServiceHostEntry> Services { get; set; } = new List<ServiceHostEntry>();

        public static ApiServiceHostingOptions Parse(XElement element)
        {
            return new ApiServiceHostingOptions
            {
                HostName = element.Attribute("hostName")?.Value,
                Services = element.Elements("service").Select(s => new ServiceHostEntry
                {
                    Name = s.Attribute("name")?.Value,
                    Scheme = s.Attribute("scheme")?.Value ?? Uri.UriSchemeHttps,
                    Host = s.Attribute("host")?.Value,
                    Port = int.Parse(s.Attribute("port")?.Value ?? "443", CultureInfo.InvariantCulture),
                    Path = s.Attribute("path")?.Value ?? string.Empty
                }).ToList()
            };
        }

        /// <summary>
        /// The base URL of each service endpoint; a given host name replaces the configured hosts.
        /// </summary>
        public ServiceUrls GetServiceUrls(string hostName)
        {
            var urls = new ServiceUrls();
            foreach (var service in Services)
            {
                urls.Add(service.Name, service.GetUri(hostName ?? service.Host ?? HostName ?? "localhost"));
            }

            return urls;
        }

        /// <summary>
        /// The endpoints a host of the named service listens on: locally, and under the public host name
        /// when there is one. HTTPS endpoints carry the system certificate.
        /// </summary>
        public ServiceEndpointsOptions GetServiceEndpointsOptions(string serviceName, string hostName, SystemCertificateOptions certificate)
        {
            var service = Services.FirstOrDefault(s => string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase))
                          ?? throw new ArgumentException($"Service '{serviceName}' is not in the hosting settings.", nameof(serviceName));
            var publicHost = hostName ?? HostName;
            Func<ServiceEndpointOptions> endpoint = () => new ServiceEndpointOptions
            {
                Scheme = service.Scheme,
                Port = service.Port,
                Path = service.Path,
                SslCertificate = service.Scheme == Uri.UriSchemeHttps ? certificate : null
            };
            return new ServiceEndpointsOptions
            {
                HostName = publicHost,
                LocalEndpoint = endpoint(),
                PublicEndpoint = publicHost == null ? null : endpoint()
            };
        }
    }

    public class ServiceHostEntry
    {
        public string Name { get; set; }

        public string Scheme { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// The path always ends with '/', so relative routes are appended to it.
        /// </summary>
        public Uri GetUri(string host) => new UriBuilder(Scheme, host, Port, Path.TrimEnd('/') + "/").Uri;
    }

    /// <summary>
    /// Base URLs of the services by name (case-insensitive).
    /// </summary>
    public class ServiceUrls
    {
        private readonly Dictionary<string, List<Uri>> _urls = new Dictionary<string, List<Uri>>(StringComparer.OrdinalIgnoreCase);

        public void Add(string serviceName, Uri uri)
        {
            if (!_urls.TryGetValue(serviceName, out var list))
            {
                _urls[serviceName] = list = new List<Uri>();
            }

            list.Add(uri);
        }

        public bool Contains(string serviceName) => _urls.ContainsKey(serviceName);

        /// <summary>
        /// The first URL of the service.
        /// </summary>
        public Uri this[string serviceName] => _urls[serviceName][0];

        public IEnumerable<Uri> Get(string serviceName) => _urls[serviceName];
    }

    public class ServiceEndpointsOptions
    {
        public string HostName { get; set; }

        public ServiceEndpointOptions LocalEndpoint { get; set; }

        public ServiceEndpointOptions PublicEndpoint { get; set; }
    }

    public class ServiceEndpointOptions
    {
        public string Scheme { get; set; }

        public int Port { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Null for plain HTTP.
        /// </summary>
        public SystemCertificateOptions SslCertificate { get; set; }

        public Uri GetUri(string host) => new UriBuilder(Scheme, host, Port, (Path ?? string.Empty).TrimEnd('/') + "/").Uri;
    }
}
