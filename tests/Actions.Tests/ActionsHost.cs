using System.Linq;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

// The engine keeps static state (configuration, composition): one profile run at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// Runs a profile of the given rules/loops through the engine and gives its findings.
    /// </summary>
    public static class ActionsHost
    {
        public static EngineContainer Run(string body, System.Action<EngineContainer> before = null)
        {
            var engine = StartWithProfile(Profile(body));
            before?.Invoke(engine);
            engine.RunProfile();
            return engine;
        }

        public static FindingsReport Report(this EngineContainer engine) => (FindingsReport)engine.RuntimeData.Reporting;

        public static string Var(this EngineContainer engine, string name) =>
            name.StartsWith("p_") ? engine.ProfileData.Get<string>(name, null) : engine.RuntimeData.Get<string>(name, null);

        public static string FindingText(this EngineContainer engine, string ruleId) => string.Join("\n", engine.Report().Findings(ruleId).Select(f => f.Text));
    }
}
