/*
 * Drives an engine through its local listener from inside its own profile and checks what each
 * control rule left. Group G1 appends to a counter and reports one Error finding. G2's rules, each
 * with an empty job_id, send a signal, rerun A1, read the summary, group G1's results and activity
 * A2's results, and then abort. The test waits up to 60 seconds for the worker's completion event.
 */
using System;
using System.Threading;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.InternalHost;

namespace Enterprise.Tests
{
    public class EngineControlTests
    {
        [Fact]
        public void EngineIsControlledThroughLocalListener()
        {
            // G1 counts its runs and reports one finding; G2 drives the engine through its local
            // listener (job_id empty) and aborts before its last rule. Run on the background worker,
            // which Abort stops.
            var engine = StartWithProfile(ReportProfile(
                Group("G1", "1",
                    Rule("A1", SetValue, "variable", "r_count", "value", "{{r_count}}+", "regex", "") +
                    Rule("A2", "{D37DD038-E6F1-4B98-8C36-C092F7F6A15E}", "rule_guid", "", "subject", "Dossier", "findings_counter_update", "1", "finding", "Leaf missing").Replace("<rule ", "<rule severity=\"3\" ")) +
                Group("G2", "2",
                    Rule("E1", "{5C16883E-517C-40EB-98F2-1219BAB7A3EA}", "job_id", "", "signal", "go", "save_success_to", "r_signal") +
                    Rule("E2", "{9D35A972-650D-47D3-ADDA-77A2B38D4E57}", "job_id", "", "item_guid", "A1", "redirect_output", "false", "save_success_to", "r_run") +
                    Rule("E3", "{6DFC1107-6E00-48C7-A937-F09A7696B645}", "job_id", "", "return_summary_report", "false", "save_to_variable", "r_results") +
                    Rule("E4", "{C832E3E9-7AF6-480C-BD83-DF3D43F512A7}", "job_id", "", "group_id", "G1", "save_to_variable", "r_g1") +
                    Rule("E5", "{A3D61E5B-7666-4252-A9B6-30147B54F68A}", "job_id", "", "activity_id", "A2", "save_to_variable", "r_a2") +
                    Rule("E6", "{A2254F8C-43AD-484A-A019-0F01C9580A64}", "job_id", "", "keep_reports", "false", "save_success_to", "r_abort") +
                    Rule("E7", SetValue, "variable", "r_after", "value", "ran", "regex", ""))));
            // r_count starts empty, and A1 appends "+" each time it runs. Its own run plus the
            // rerun asked for by E2 give "++".
            engine.RuntimeData.Set("r_count", "");
            var worker = new WorkflowBackgroundWorker(engine);
            engine.WorkflowWorker = worker;
            var done = new ManualResetEventSlim();
            // The handler is attached before RunWorkerAsync, so the completion cannot be raised
            // before anyone listens.
            worker.RunWorkerCompleted += (s, e) => done.Set();
            worker.RunWorkerAsync();
            // The wait is bounded, so a hung run fails the test instead of blocking it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));

            Assert.Equal("true", engine.Var("r_signal"));
            Assert.Equal("true", engine.Var("r_run"));
            Assert.Equal("++", engine.Var("r_count"));
            // The rule stores only the name r_results_ in r_results. The summary itself is read
            // from that second variable.
            Assert.Equal("r_results_", engine.Var("r_results"));
            // Three severity counts are followed by their three colours. Only A2's severity-3
            // finding counts, so the result is Error:1 and the others are 0.
            Assert.Equal("i18n_severity_Info:0;i18n_severity_Warning:0;i18n_severity_Error:1|#0000FF;#FFAA00;#FF0000", engine.Var("r_results_"));
            Assert.Contains("<level>3</level>", engine.Var("r_g1_"));
            Assert.Equal("<results count=\"1\" severity=\"3\" color=\"#FF0000\" />", engine.Var("r_a2_"));
            Assert.Equal("true", engine.Var("r_abort"));
            Assert.True(engine.ThreadManager.IsAborted);
            // E7 never runs after the abort, so r_after stays unset and reads as "".
            Assert.Equal("", engine.Var("r_after"));
        }
    }
}
