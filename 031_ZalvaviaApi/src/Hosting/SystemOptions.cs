/*
 * Reads three installation settings from XML: the retry policy for calls between services, the
 * external host name and the default database connection. Each class pairs a ConfigSource with a
 * static Parse. The ConfigSource names its file and schema under the config folders, and Parse
 * turns the root element into an options object. All three sources use defaults when the file is
 * missing. The property initializers carry the same values that Parse falls back to for absent
 * attributes, so a missing file and a missing attribute end up with the same settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Hosting
{
    /// <summary>
    /// Retries of calls between services (serviceretry.xml), e.g. &lt;serviceRetry retryCount="3"
    /// medianFirstRetryDelay="500" fastFirst="false"&gt;&lt;handledResultCode&gt;503&lt;/handledResultCode&gt;&lt;/serviceRetry&gt;.
    /// Without the file: three retries of network failures, 500 ms median first delay.
    /// </summary>
    public class ServiceRetryOptions
    {
        /// <summary>
        /// Each read of the property builds a new source object.
        /// </summary>
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(ServiceRetryOptions).AssemblyQualifiedName, SourceFileName = System.IO.Path.Combine(ZalvaviaConfigPath.CurrentConfig, "serviceretry.xml"), SchemaFileName = System.IO.Path.Combine(ZalvaviaConfigPath.Schemas, "serviceretry.xsd"), FileNotFoundAction = FileNotFoundAction.UseDefaults };

        /// <summary>
        /// HTTP status codes whose answers are retried.
        /// </summary>
        public List<int> HandledResultCodes { get; set; } = new List<int>();

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int MedianFirstRetryDelay { get; set; } = 500;

        public int RetryCount { get; set; } = 3;

        public bool FastFirst { get; set; }

        public static ServiceRetryOptions Parse(XElement element)
        {
            // A fastFirst that is absent or not a boolean reads as false instead of failing. Each
            // handledResultCode, by contrast, must be an integer, or int.Parse throws.
            var options = new ServiceRetryOptions
            {
                HandledResultCodes = element.Elements("handledResultCode").Select(e => int.Parse(e.Value, CultureInfo.InvariantCulture)).ToList(),
                FastFirst = bool.TryParse(element.Attribute("fastFirst")?.Value, out var fastFirst) && fastFirst
            };
            // Numeric attributes are parsed only when present, so the initializer values of 500
            // and 3 survive. A present but non-numeric value throws rather than falling back.
            if (element.Attribute("medianFirstRetryDelay") != null)
            {
                options.MedianFirstRetryDelay = int.Parse(element.Attribute("medianFirstRetryDelay").Value, CultureInfo.InvariantCulture);
            }

            if (element.Attribute("retryCount") != null)
            {
                options.RetryCount = int.Parse(element.Attribute("retryCount").Value, CultureInfo.InvariantCulture);
            }

            return options;
        }
    }

    /// <summary>
    /// The host name users reach the installation under (externalhostname.xml, &lt;externalHost hostName="..."/&gt;);
    /// without the file, this machine's name.
    /// </summary>
    public class ExternalHostNameOptions
    {
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(ExternalHostNameOptions).AssemblyQualifiedName, SourceFileName = System.IO.Path.Combine(ZalvaviaConfigPath.CurrentConfig, "externalhostname.xml"), SchemaFileName = System.IO.Path.Combine(ZalvaviaConfigPath.Schemas, "externalhostname.xsd"), FileNotFoundAction = FileNotFoundAction.UseDefaults };

        /// <summary>
        /// Looked up when the object is constructed, which supplies the value used when there is no
        /// file.
        /// </summary>
        public string HostName { get; set; } = Dns.GetHostName();

        /// <summary>
        /// An element without hostName also falls back to the machine name, so
        /// &lt;externalHost/&gt; gives the same result as no file.
        /// </summary>
        public static ExternalHostNameOptions Parse(XElement element) => new ExternalHostNameOptions { HostName = element.Attribute("hostName")?.Value ?? Dns.GetHostName() };
    }

    /// <summary>
    /// The installation's database (database.xml, &lt;database&gt;&lt;defaultConnection name="..."
    /// connectionString="..." provider="..."/&gt;&lt;/database&gt;); without the file, an empty connection.
    /// </summary>
    public class DatabaseOptions
    {
        public static XmlConfigSource ConfigSource => new XmlConfigSource { QualifiedTypeName = typeof(DatabaseOptions).AssemblyQualifiedName, SourceFileName = System.IO.Path.Combine(ZalvaviaConfigPath.CurrentConfig, "database.xml"), SchemaFileName = System.IO.Path.Combine(ZalvaviaConfigPath.Schemas, "database.xsd"), FileNotFoundAction = FileNotFoundAction.UseDefaults };

        public DatabaseConnectionOptions DefaultConnection { get; set; } = new DatabaseConnectionOptions();

        public static DatabaseOptions Parse(XElement element)
        {
            // A missing defaultConnection element gives null, and the null-conditional chain then
            // yields the same values as a missing file.
            var connection = element.Element("defaultConnection");
            return new DatabaseOptions
            {
                DefaultConnection = new DatabaseConnectionOptions
                {
                    Name = connection?.Attribute("name")?.Value ?? "DefaultConnection",
                    ConnectionString = connection?.Attribute("connectionString")?.Value ?? string.Empty,
                    Provider = connection?.Attribute("provider")?.Value ?? string.Empty
                }
            };
        }
    }

    public class DatabaseConnectionOptions
    {
        /// <summary>
        /// These match what Parse fills in for absent attributes, so unset settings come out as
        /// empty strings rather than null.
        /// </summary>
        public string Name { get; set; } = "DefaultConnection";

        public string ConnectionString { get; set; } = string.Empty;

        public string Provider { get; set; } = string.Empty;
    }
}
