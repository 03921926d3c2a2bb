using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Logging;

namespace ZALVAVIA.Automator.docuBridge
{
    /// <summary>
    /// Loads connector versions and provides access to docuBridge connections.
    /// </summary>
    public class Connector
    {
        /// <summary>
        /// Minimum connector version to choose.
        /// </summary>
        public static readonly System.Version MinimumConnectorVersion = new System.Version(22, 2);

        /// <summary>
        /// Loads the specified connector version and prepares it for connection instances.
        /// </summary>
        /// <param name="connectorVersionString">Version of the connector to load.</param>
        /// <param name="isAutomatorContext">Whether this connector is created in Automator's context or a workflow context.</param>
        /// <param name="baseDirectory">Directory to load the connectors from.</param>
        /// <exception cref="ArgumentException">No connector found for the specified version!</exception>
        public Connector(string connectorVersionString, bool isAutomatorContext, string baseDirectory = null)
        {
            if (string.IsNullOrEmpty(baseDirectory))
            {
                // The calling assembly's folder is the default root; it depends on who calls the
                // constructor, so a wrapper in another folder changes where connectors are looked
                // up.
                baseDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);

                string subPath = Path.Combine("WorkflowExtensions", "docuBridge");

                // Appends WorkflowExtensions\docuBridge only if the path does not already contain
                // it, so a caller already running from that folder is not sent to a doubled path.
                if (baseDirectory != null && !baseDirectory.Contains(subPath))
                    baseDirectory = Path.Combine(baseDirectory, subPath);
            }

            // If no directory can be determined the constructor returns without loading, leaving
            // _connector null, so a later Connect or GetZalvaviaConfigPath call throws
            // NullReferenceException.
            if (string.IsNullOrEmpty(baseDirectory))
            {
                return;
            }

            // validate connector version against min version
            if (System.Version.TryParse(connectorVersionString, out System.Version connectorVersion))
            {
                // Compared as System.Version, so 22.10 counts as above 22.2 even though a string
                // comparison would put it below.
                if (connectorVersion < MinimumConnectorVersion)
                {
                    string orgVersion = connectorVersionString;
                    // The minimum is substituted instead of failing, so a version below it quietly
                    // loads the minimum connector folder when one exists.
                    connectorVersionString = MinimumConnectorVersion.ToString();
                    Logger.WarnFormat(
                        "Configured connector version '{0}' is below the minimum version. Using minimum version '{1}' instead.",
                        orgVersion,
                        connectorVersionString);
                }
            }
            else
            {
                // An unparsable or null version string also falls back to the minimum version,
                // with a warning only.
                string orgVersion = connectorVersionString;
                connectorVersionString = MinimumConnectorVersion.ToString();
                Logger.WarnFormat(
                    "Configured connector version '{0}' is not a valid version number. Using minimum version '{1}' instead.",
                    orgVersion,
                    connectorVersionString);
            }

            // Folder name is built from the possibly replaced version string, e.g. version 22.2
            // gives connector-22.2 under the base directory.
            string directory = Path.Combine(baseDirectory, $"connector-{connectorVersionString}");

            Logger.DebugFormat("Loading connector from '{0}'.", directory);

            // Create an aggregate catalog that combines multiple catalogs (setup for now suitable).
            AggregateCatalog catalog = new AggregateCatalog();

            // A missing folder leaves the catalog empty; composition then leaves _connector null
            // and the check below throws ArgumentException.
            if (Directory.Exists(directory))
            {
                // Only assemblies matching docuBridgeConnector*.dll are scanned, so a connector
                // with another file name is ignored.
                catalog.Catalogs.Add(new DirectoryCatalog(directory, "docuBridgeConnector*.dll"));
            }

            // Create the CompositionContainer with the parts and part exports.
            var container = new CompositionContainer(catalog);

            // Fill the imports of this object.
            container.ComposeParts(this);

            // MEF leaves the import null when no part is found; more than one matching export
            // makes ComposeParts throw a composition error first.
            if (_connector == null)
            {
                throw new ArgumentException($"No connector for connector version '{connectorVersionString}' found.", nameof(connectorVersionString));
            }

            // Initialize runs once per Connector, before any Connect, with the context flag passed
            // by the caller.
            _connector.Initialize(isAutomatorContext);
        }

        /// <summary>
        /// Filled by ComposeParts through reflection, which is why a private field with no
        /// assignment in code is set.
        /// </summary>
        [Import(typeof(IDocuBridgeConnector), AllowDefault = true)]
        private IDocuBridgeConnector _connector;

        /// <summary>
        /// Lazy delays creating the logger until the first log call.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<Connector>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Provides a docuBridge connection.
        /// </summary>
        /// <param name="settings">Connection settings.</param>
        /// <returns>docuBridge connection.</returns>
        public IDocuBridge Connect(ConnectionSettings settings)
        {
            return _connector.Connect(settings);
        }

        /// <summary>
        /// Provides the path of the current configuration file.
        /// </summary>
        public string GetZalvaviaConfigPath()
        {
            return _connector.GetZalvaviaConfigPath();
        }
    }
}
