// Stand-in for SslCertBinding.Net (package not served): http.sys SSL bindings through `netsh http`.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace SslCertBinding.Net
{
    public class CertificateBinding
    {
        public CertificateBinding(string certificateThumbprint, StoreName certificateStoreName, IPEndPoint ipPort, Guid appId)
            : this(certificateThumbprint, certificateStoreName.ToString(), ipPort, appId)
        {
        }

        public CertificateBinding(string certificateThumbprint, string certificateStoreName, IPEndPoint ipPort, Guid appId)
        {
            Thumbprint = certificateThumbprint;
            StoreName = certificateStoreName;
            IpPort = ipPort;
            AppId = appId;
        }

        public string Thumbprint { get; }

        public string StoreName { get; }

        public IPEndPoint IpPort { get; }

        public Guid AppId { get; }
    }

    public class CertificateBindingConfiguration
    {
        /// <summary>
        /// The bindings on the given IP:port (none when http.sys has no binding there).
        /// </summary>
        public CertificateBinding[] Query(IPEndPoint ipPort)
        {
            var output = Netsh($"http show sslcert ipport={ipPort}", failOnError: false);
            // The labels matched here are those of English netsh output, which is localized, so on
            // another display language no hash is found and Query reports no binding, unlike
            // SslCertBinding.Net, which reads the binding through the HTTP Server API and does not
            // depend on netsh text.
            var hash = Regex.Match(output, @"Certificate Hash\s*:\s*([0-9a-fA-F]+)");
            if (!hash.Success)
            {
                return new CertificateBinding[0];
            }

            var store = Regex.Match(output, @"Certificate Store Name\s*:\s*(\S+)");
            var appId = Regex.Match(output, @"Application ID\s*:\s*\{?([0-9a-fA-F-]+)\}?");
            return new[]
            {
                new CertificateBinding(hash.Groups[1].Value.ToUpperInvariant(), store.Success ? store.Groups[1].Value : "My", ipPort,
                    appId.Success ? Guid.Parse(appId.Groups[1].Value) : Guid.Empty)
            };
        }

        /// <summary>
        /// Binds the certificate to the IP:port, replacing a binding that is already there.
        /// </summary>
        public void Bind(CertificateBinding binding)
        {
            if (Query(binding.IpPort).Length > 0)
            {
                Netsh($"http delete sslcert ipport={binding.IpPort}", failOnError: true);
            }

            Netsh($"http add sslcert ipport={binding.IpPort} certhash={binding.Thumbprint} appid={{{binding.AppId}}} certstorename={binding.StoreName}", failOnError: true);
        }

        private static string Netsh(string arguments, bool failOnError)
        {
            var startInfo = new ProcessStartInfo("netsh", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (failOnError && process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"netsh {arguments} failed ({process.ExitCode}): {output}");
                }

                return output;
            }
        }
    }
}
