/*
 * Holds the metrics switch and the Basic credentials read from XML configuration. Parse maps one
 * configuration element onto a new instance. ConfigSource builds a fresh description on each read,
 * naming metrics.xml in the current config folder and metrics.xsd in the schemas folder.
 */
using System;
using System.IO;
using System.Xml.Linq;

using Zalvavia.Configuration;

using Path = System.IO.Path;

namespace Zalvavia.Api.Prometheus
{
    public class MetricsOptions
    {
        public bool EnableMetrics { get; set; } = false;

        public bool EnableBasicAuth { get; set; } = false;

        public string BasicAuthUser { get; set; }

        public string BasicAuthPwd { get; set; }

        /// <summary>
        /// Configuration details
        /// </summary>
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(MetricsOptions).AssemblyQualifiedName, SourceFileName = Path.Combine(ZalvaviaConfigPath.CurrentConfig, "metrics.xml"), SchemaFileName = Path.Combine(ZalvaviaConfigPath.Schemas, "metrics.xsd"), FileNotFoundAction = FileNotFoundAction.ThrowException, IsEncrypted = true };

        /// <summary>
        /// Parse xml element
        /// </summary>
        public static MetricsOptions Parse(XElement element)
        {
            // Each flag is true only when its attribute parses as the boolean true, so a missing
            // value or one such as "yes" gives false. Credentials absent from the element stay
            // null, and the handler later treats them as empty strings.
            return new MetricsOptions
            {
                EnableMetrics = bool.TryParse(element.Attribute("enabled")?.Value, out var enableMetric) && enableMetric,
                EnableBasicAuth = bool.TryParse(element.Element("basicAuthentication")?.Attribute("enabled")?.Value, out var enableAuth) && enableAuth,
                BasicAuthUser = element.Element("basicAuthentication")?.Element("credentials")?.Attribute("userName")?.Value,
                BasicAuthPwd = element.Element("basicAuthentication")?.Element("credentials")?.Attribute("password")?.Value
            };
        }
    }
}
