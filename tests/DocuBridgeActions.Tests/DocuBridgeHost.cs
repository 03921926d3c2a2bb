using System;
using System.Linq;
using Connector.Tests;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

// The engine keeps static state (configuration, composition): one profile run at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    [CollectionDefinition("docubridge")]
    public class DocuBridgeCollection : ICollectionFixture<ConnectorFixture>
    {
    }

    /// <summary>
    /// Runs a profile of docuBridge actions (049) through the engine; the actions reach the stand-in
    /// services of tests/Connector.Tests' fixture through 003's Connector and the 22.2 connector.
    /// </summary>
    public static class DocuBridgeHost
    {
        /// <summary>
        /// Service mode: the system token for user bob.
        /// </summary>
        public static readonly string[] Service = { "docubridge_user", "bob" };

        /// <summary>
        /// User mode: alice logs in with name and password at the stand-in's address.
        /// </summary>
        public static string[] User(ConnectorFixture f) => new[] { "docubridge_user", "alice", "docubridge_password", "secret", "docubridge_user_mode_connection", "true", "foundation_url", f.Host.BaseAddress.ToString() };

        public static string Rule(string guid, string actionId, string[] connection, params string[] parameters) =>
            EngineTestHost.Rule(guid, actionId, connection.Concat(new[] { "report_error", "true" }).Concat(parameters).ToArray());

        public static EngineContainer Run(string body, string appPath = "", string sequence = "")
        {
            var engine = StartWithProfile(Profile(body, appPath == "" ? "None" : "eCTD"), appPath, sequence);
            engine.RunProfile();
            return engine;
        }

        public static string Var(this EngineContainer engine, string name) => engine.RuntimeData.Get<string>(name, null);

        /// <summary>
        /// The value of a variable the actions fill by indirection (the variable names one ending in "_").
        /// </summary>
        public static string Xml(this EngineContainer engine, string name) => engine.Var(engine.Var(name));

        public static string Findings(this EngineContainer engine) => string.Join("\n", ((FindingsReport)engine.RuntimeData.Reporting).Findings().Select(f => f.ToString()));
    }
}
