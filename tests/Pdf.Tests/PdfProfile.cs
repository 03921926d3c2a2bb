using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

// the engine keeps static state (configuration, licence data): the tests run one after another
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// Profiles for 056's actions: a loop over PDF files whose init rule (INIT) is the PDF
    /// action "PDF loading with loop", which takes each file from the mod param "pdf".
    /// </summary>
    public static class PdfProfile
    {
        public const string InitializeLoop = "{4A96F0F7-C0B6-46ED-84FD-E4484E6068F6}";

        public static string Loop(string files, params string[] rules)
        {
            return Profile("<loop guid=\"L1\" id=\"1.1\" name=\"PDFs\" foreach=\"pdf=" + files + "\" initrule=\"INIT\">" +
                           EngineTestHost.Rule("INIT", InitializeLoop).Replace("<rule ", "<rule loopinit=\"true\" ") +
                           string.Join("", rules) + "</loop>");
        }

        /// <summary>
        /// A rule in the loop: its "pdf" parameter is the loop's file; the ignore list is empty
        /// (the actions read it without a default, as a profile always has it).
        /// </summary>
        public static string PdfRule(string guid, string actionId, params string[] parameters)
        {
            return EngineTestHost.Rule(guid, actionId, new[] { "pdf", "", "ignore_file_list", "" }.Concat(parameters).ToArray());
        }

        /// <summary>Runs the loop over the files and returns the engine after the run.</summary>
        public static EngineContainer Run(IEnumerable<string> files, params string[] rules)
        {
            var engine = StartWithProfile(Loop(string.Join("|", files), rules));
            engine.RunProfile();
            return engine;
        }

        public static FindingsReport Report(this EngineContainer engine) => (FindingsReport)engine.RuntimeData.Reporting;

        /// <summary>The texts of a rule's findings (subject and items).</summary>
        public static string[] Findings(this EngineContainer engine, string rule) => engine.Report().Findings(rule).Select(f => f.Text).ToArray();

        public static string Var(this EngineContainer engine, string name) => engine.RuntimeData.Get<string>(name, null);
    }
}
