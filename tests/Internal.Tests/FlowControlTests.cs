/*
 * Runs one group whose rules jump ahead, read another rule's findings and record the calling
 * process. It then checks the variables and the report they leave.
 */
using System.Diagnostics;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.InternalHost;

namespace Enterprise.Tests
{
    public class FlowControlTests
    {
        [Fact]
        public void NextRuleSkipsAheadAndOtherRuleResultsAndCallerAreRead()
        {
            // F3 jumps to F5, which jumps on to F7 (a second jump in the run); F2 reads F1's findings.
            var engine = Run(ReportProfile(Group("G1", "1",
                Rule("F1", "{D37DD038-E6F1-4B98-8C36-C092F7F6A15E}", "rule_guid", "", "subject", "Dossier", "findings_counter_update", "1", "finding", "Leaf 7 missing") +
                Rule("F2", "{ADFE9E40-B27B-4274-B61B-46037C997035}", "rule_guid", "F1", "xpath", "//finding") +
                Rule("F3", "{1C009F4C-5F55-4B4F-A7F6-3F8999DE0345}", "rule_guid", "F5", "ignore_conditions", "false") +
                Rule("F4", SetValue, "variable", "r_skipped", "value", "ran", "regex", "") +
                Rule("F5", "{1C009F4C-5F55-4B4F-A7F6-3F8999DE0345}", "rule_guid", "F7", "ignore_conditions", "false") +
                Rule("F6", SetValue, "variable", "r_skipped", "value", "ran", "regex", "") +
                Rule("F7", SetValue, "variable", "r_reached", "value", "yes", "regex", "") +
                Rule("F8", "{C6F7170D-C20C-4FCA-A4E4-DE3CAF720B0B}", "save_process_name_to", "r_caller", "save_process_id_to", "r_caller_id", "save_process_path_to", "r_caller_path") +
                Rule("F9", "{C7166E7E-F3E4-4DB9-B38D-BC8BFED8D91E}"))));

            // F2 selects F1's findings with //finding. Exactly one must end with F1's text, in the
            // "subject: text" form that Findings builds.
            Assert.Single(engine.Findings("F2"), f => f.EndsWith(": Leaf 7 missing"));
            // F4 and F6 both write r_skipped, so an empty value shows that both jumps skipped
            // their rule.
            Assert.Equal("", engine.Var("r_skipped"));
            Assert.Equal("yes", engine.Var("r_reached"));
            // The recorded id must parse as an int and belong to a running process, or
            // GetProcessById throws.
            var caller = Process.GetProcessById(int.Parse(engine.Var("r_caller_id")));
            Assert.Equal(caller.ProcessName, engine.Var("r_caller"));
            // The caller must be a process other than the one running the tests.
            Assert.NotEqual(Process.GetCurrentProcess().Id, caller.Id);
            // F9 completing shows that the run went on to the group's end after both jumps.
            Assert.True(engine.ProfileData.GetActivity("F9").IsCompleted);
        }
    }
}
