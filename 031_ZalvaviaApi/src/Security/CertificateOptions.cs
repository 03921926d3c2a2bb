/*
 * Describes where a certificate is found and loads it. Fill reads the store name, location,
 * thumbprint, file and password from an element. Both Parse methods go through Fill, and its
 * generic parameter lets SystemCertificateOptions get its own type back. LoadCertificate then
 * takes one of two paths: a PFX file when no store is set, or otherwise a thumbprint lookup in a
 * store that is closed after the search, whether it succeeds or throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Where a certificate with its private key is found: in a certificate store by thumbprint, or in a
    /// PFX file (a relative path is taken from the Zalvavia config folder).
    /// Read from an element like &lt;certificate storeName="My" storeLocation="LocalMachine" thumbprint="..."/&gt;
    /// or &lt;certificate file="system.pfx" password="..."/&gt;.
    /// </summary>
    public class CertificateOptions
    {
        /// <summary>
        /// Set only when a storeName attribute is present; whether it is set decides between the
        /// store and the file in LoadCertificate.
        /// </summary>
        public CertificateStoreOptions Store { get; set; }

        public string Thumbprint { get; set; }

        public string File { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Null when the element is missing.
        /// </summary>
        public static CertificateOptions Parse(XElement element) => element == null ? null : Fill(new CertificateOptions(), element);

        /// <summary>
        /// Generic so that a subclass passes its own instance in and gets it back typed, without a
        /// cast.
        /// </summary>
        protected static T Fill<T>(T options, XElement element) where T : CertificateOptions
        {
            if (element.Attribute("storeName") != null)
            {
                // Names are parsed case-insensitively, so storeName="my" gives StoreName.My, and
                // an unknown name makes Enum.Parse throw. A missing storeLocation means
                // LocalMachine.
                options.Store = new CertificateStoreOptions
                {
                    StoreName = (StoreName)Enum.Parse(typeof(StoreName), element.Attribute("storeName").Value, true),
                    StoreLocation = (StoreLocation)Enum.Parse(typeof(StoreLocation), element.Attribute("storeLocation")?.Value ?? nameof(StoreLocation.LocalMachine), true)
                };
            }

            // These are read whatever the store setting, so both kinds of source may be filled;
            // LoadCertificate uses the file only when there is no store.
            options.Thumbprint = element.Attribute("thumbprint")?.Value;
            options.File = element.Attribute("file")?.Value;
            options.Password = element.Attribute("password")?.Value;
            return options;
        }
    }

    public class CertificateStoreOptions
    {
        public StoreName StoreName { get; set; }

        public StoreLocation StoreLocation { get; set; }
    }

    /// <summary>
    /// The installation's system certificate (systemcertificate.xml), used for TLS endpoints.
    /// </summary>
    public class SystemCertificateOptions : CertificateOptions
    {
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(SystemCertificateOptions).AssemblyQualifiedName, SourceFileName = System.IO.Path.Combine(ZalvaviaConfigPath.CurrentConfig, "systemcertificate.xml"), SchemaFileName = System.IO.Path.Combine(ZalvaviaConfigPath.Schemas, "systemcertificate.xsd"), FileNotFoundAction = FileNotFoundAction.ThrowException };

        /// <summary>
        /// Hides the base Parse with one that returns the derived type, filled by the same Fill
        /// logic.
        /// </summary>
        public new static SystemCertificateOptions Parse(XElement element) => Fill(new SystemCertificateOptions(), element);
    }

    public static class CertificateOptionsExtensions
    {
        public static X509Certificate2 LoadCertificate(this CertificateOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (options.Store == null)
            {
                // Without a store, a file is required. Path.Combine joins it to the config folder
                // but returns an absolute file path unchanged.
                var file = System.IO.Path.Combine(ZalvaviaConfigFolder.Path, options.File ?? throw new InvalidOperationException("Certificate options name neither a store nor a file."));
                // Exportable marks the loaded private key as exportable.
                return new X509Certificate2(file, options.Password, X509KeyStorageFlags.Exportable);
            }

            var store = new X509Store(options.Store.StoreName, options.Store.StoreLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // With validOnly false, a match is returned even if it has expired or its chain
                // does not validate. A null thumbprint is searched as an empty one and ends in the
                // not-found error.
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, options.Thumbprint ?? string.Empty, false);
                if (found.Count == 0)
                {
                    throw new InvalidOperationException($"Certificate '{options.Thumbprint}' not found in {options.Store.StoreLocation}/{options.Store.StoreName}.");
                }

                // When several certificates match, the first is used.
                return found[0];
            }
            finally
            {
                store.Close();
            }
        }
    }
}
