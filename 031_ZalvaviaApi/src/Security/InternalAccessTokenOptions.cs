/*
 * Reads the internal access token settings from one XML element. Parse builds the certificate
 * options from the child element and copies the issuer and audience attributes. It then replaces
 * each of the five TimeSpan defaults only when its attribute is present. ConfigSource names the
 * XML file, its schema file and that a missing file throws.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Settings of the service-to-service JWTs (accesstoken.xml), e.g.
    /// &lt;internalAccessToken issuer="..." audience="..." maxLifeTime="01:00:00" minLifeTime="00:10:00"
    /// providerCacheCleanupInterval="00:05:00" validatorCacheCleanupInterval="00:05:00"
    /// sessionBlacklistRefreshInterval="00:01:00"&gt;&lt;certificate .../&gt;&lt;/internalAccessToken&gt;.
    /// Intervals are TimeSpan texts; a zero blacklist interval turns the closed-session check off.
    /// </summary>
    public class InternalAccessTokenOptions
    {
        /// <summary>
        /// A new XmlConfigSource is built on each read: the file sits in the current config folder
        /// and is paired with accesstoken.xsd in the schemas folder.
        /// </summary>
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(InternalAccessTokenOptions).AssemblyQualifiedName, SourceFileName = System.IO.Path.Combine(ZalvaviaConfigPath.CurrentConfig, "accesstoken.xml"), SchemaFileName = System.IO.Path.Combine(ZalvaviaConfigPath.Schemas, "accesstoken.xsd"), FileNotFoundAction = FileNotFoundAction.ThrowException };

        /// <summary>
        /// Signs issued tokens and checks inbound ones.
        /// </summary>
        public CertificateOptions Certificate { get; set; }

        public string Issuer { get; set; }

        public string Audience { get; set; }

        public TimeSpan MaxLifeTime { get; set; } = TimeSpan.FromMinutes(60);

        public TimeSpan MinLifeTime { get; set; } = TimeSpan.FromMinutes(10);

        public TimeSpan ProviderCacheCleanupInterval { get; set; } = TimeSpan.FromMinutes(5);

        public TimeSpan ValidatorCacheCleanupInterval { get; set; } = TimeSpan.FromMinutes(5);

        public TimeSpan SessionBlacklistRefreshInterval { get; set; } = TimeSpan.FromMinutes(1);

        public static InternalAccessTokenOptions Parse(XElement element)
        {
            // Issuer and Audience stay null when their attribute is missing. A missing certificate
            // child gives null to CertificateOptions.Parse, so the outcome then depends on that
            // method.
            var options = new InternalAccessTokenOptions
            {
                Certificate = CertificateOptions.Parse(element.Element("certificate")),
                Issuer = element.Attribute("issuer")?.Value,
                Audience = element.Attribute("audience")?.Value
            };
            // Each read passes the current property value as its fallback, so the initializer
            // defaults (60, 10, 5, 5 and 1 minutes) survive a missing attribute.
            options.MaxLifeTime = ReadTimeSpan(element, "maxLifeTime", options.MaxLifeTime);
            options.MinLifeTime = ReadTimeSpan(element, "minLifeTime", options.MinLifeTime);
            options.ProviderCacheCleanupInterval = ReadTimeSpan(element, "providerCacheCleanupInterval", options.ProviderCacheCleanupInterval);
            options.ValidatorCacheCleanupInterval = ReadTimeSpan(element, "validatorCacheCleanupInterval", options.ValidatorCacheCleanupInterval);
            options.SessionBlacklistRefreshInterval = ReadTimeSpan(element, "sessionBlacklistRefreshInterval", options.SessionBlacklistRefreshInterval);
            return options;
        }

        private static TimeSpan ReadTimeSpan(XElement element, string name, TimeSpan defaultValue)
        {
            var value = element.Attribute(name)?.Value;
            // Text is parsed with the invariant culture: "00:10:00" gives 10 minutes and
            // "1.00:00:00" one day. Text that is present but not a TimeSpan, an empty attribute
            // included, throws instead of falling back to the default.
            return value == null ? defaultValue : TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
