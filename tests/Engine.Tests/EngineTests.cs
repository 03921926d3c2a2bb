/*
 * Runs the workflow engine end to end through EngineTestHost. Each fact builds a profile with the
 * host's Profile and Rule helpers and starts an engine on it. It then runs the profile directly,
 * on a background worker or through the REST listener, and checks runtime variables, profile items
 * or the findings report. GroupLoopProfile is shared by several facts, so changing its rules
 * changes what each of them expects. Config.ConfigPath is process-wide, and the license fact sets
 * it back to the host's path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xunit;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Action id used by every rule in GroupLoopProfile and the out_var fact. Given
        /// json_string, it stores the escaped text in the variable named by save_value_to_variable,
        /// as the r_escaped assertions show.
        /// </summary>
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        // A group with a rule, and a loop over three values whose init rule escapes each value.
        private static readonly string GroupLoopProfile = Profile(
            Rule("R1", EscapeJson, "json_string", "a\"b", "save_value_to_variable", "r_escaped") +
            "<loop guid=\"L1\" id=\"1.2\" name=\"Loop\" foreach=\"x|y\\z|w\" initrule=\"R2\">" +
            Rule("R2", EscapeJson, "json_string", "[mod_param:loop_variable]", "save_value_to_variable", "r_loop_value").Replace("<rule ", "<rule loopinit=\"true\" ") +
            Rule("R3", EscapeJson, "json_string", "{{r_loop_value}}#[mod_param:#index]", "save_value_to_variable", "r_loop_last") +
            "</loop>");

        [Fact]
        public void StartRefusesVersionXmlNotSignedWithVendorKey()
        {
            // A temporary config folder whose version.xml carries no signature, so CheckLicense
            // has something to refuse.
            var config = NewTempFolder("unsigned");
            File.WriteAllText(Path.Combine(config, "version.xml"), "<versions><system version=\"1.0\"><Debug additional_info=\"mockup\"/></system></versions>");
            // ConfigPath is global, so it is put back on the next line but one, before any
            // assertion can fail and leave later facts reading the temporary folder.
            Config.ConfigPath = config;
            // Record.Exception catches the refusal, so the path is restored whether or not
            // CheckLicense throws.
            var ex = Record.Exception(() => Config.CheckLicense("eValidatorConsole, Version=1.0", "*"));
            Config.ConfigPath = ConfigPath;
            Assert.NotNull(ex);
            Assert.Contains("version.xml", ex.Message);
        }

        [Fact]
        public void RunProfileRunsGroupLoopAndRulesThroughComposedExtension()
        {
            var engine = StartWithProfile(GroupLoopProfile);
            engine.RunProfile();

            // The input a"b comes back with a backslash before the quote, that is a\"b.
            Assert.Equal("a\\\"b", engine.RuntimeData.Get<string>("r_escaped"));
            // The loop walks x, y\z and w, and its init rule stores each escaped value in
            // r_loop_value. R3 appends the zero-based index, so the last pass leaves w#2.
            Assert.Equal("w#2", engine.RuntimeData.Get<string>("r_loop_last"));
            // Counter equals the number of loop passes, three.
            Assert.Equal(3, ((WorkflowLoop)engine.ProfileData.GetItem("L1")).Counter);
            Assert.True(engine.ProfileData.GetItem("G1").IsCompleted);
        }

        [Fact]
        public void StepWithOutVarSetsTheVariableInsteadOfWritingAFile()
        {
            var engine = StartWithProfile(Profile(
                Rule("R1", EscapeJson, "json_string", "a", "save_value_to_variable", "r_escaped", "out_var", "var=r_out|format=text|mode=overwrite|value=done")));
            // Counts the files in the working folder before the run. An unchanged count afterwards
            // shows that the out_var step wrote no file.
            var files = Directory.GetFiles(".").Length;
            engine.RunProfile();

            Assert.Equal("done", engine.RuntimeData.Get<string>("r_out"));
            Assert.Equal(files, Directory.GetFiles(".").Length);
        }

        [Fact]
        public void BackgroundWorkerRunsProfile()
        {
            var engine = StartWithProfile(GroupLoopProfile);
            var worker = new WorkflowBackgroundWorker(engine);
            // Set by the completion handler. The bounded wait below fails the fact instead of
            // hanging if the worker never completes.
            var done = new ManualResetEventSlim();
            worker.RunWorkerCompleted += (s, e) => done.Set();
            worker.RunWorkerAsync();
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            Assert.Equal("a\\\"b", engine.RuntimeData.Get<string>("r_escaped"));
            Assert.Equal("w#2", engine.RuntimeData.Get<string>("r_loop_last"));
        }

        [Fact]
        public void RestListenerAnswersRestClient()
        {
            var engine = StartWithProfile(GroupLoopProfile);
            // The endpoint setting is a format string. The engine's listener id, read from
            // r_engine_listener_id, fills its placeholder.
            var endpoint = string.Format(Config.GetAppSetting("engine_listener_endpoint", ""), engine.RuntimeData.Get<string>("r_engine_listener_id"));
            using (var http = new HttpClient())
            {
                var client = new WorkflowEngineListenerRestClient(http, endpoint);
                // Set and Get go over HTTP to the running listener, so the round trip proves both
                // directions.
                client.Set("r_remote", "from client");
                Assert.Equal("from client", client.Get("r_remote", null));
                client.RunAll();
                // Polls every 100 ms while the engine reports Executing, at most 600 times, which
                // is about 60 seconds, before reading the loop result.
                for (int i = 0; i < 600 && client.GetEngineStatus() == "Executing"; i++)
                    Thread.Sleep(100);
                Assert.Equal("w#2", client.Get("r_loop_last", null));
            }
        }

        [Fact]
        public void VariablesPersistToFileAndRestore()
        {
            var engine = Start();
            engine.RuntimeData.Set("r_text", "value");
            engine.RuntimeData.Set("r_number", 42);
            engine.RuntimeData.Set("r_flag", true);
            // The variables file goes to a fresh temporary folder, so runs never share it.
            var file = Path.Combine(NewTempFolder("vars"), "RuntimeVariables.xml");
            engine.PersistRuntimeVariables(file);

            // A second engine restores the file. Values seen afterwards can only come from the
            // file, not from the first engine.
            var restored = Start();
            restored.RestoreRuntimeVariables(file);
            Assert.Equal("value", restored.RuntimeData.Get<string>("r_text"));
            // Reading as object checks the stored type. 42 must come back as an int and true as a
            // bool, not as strings.
            Assert.Equal(42, restored.RuntimeData.Get<object>("r_number"));
            Assert.Equal(true, restored.RuntimeData.Get<object>("r_flag"));
            // Resolving {{r_text}}/{{r_number}} gives value/42, so restored variables also take
            // part in template substitution.
            Assert.Equal("value/42", restored.RuntimeData.ResolveVariables("{{r_text}}/{{r_number}}", false));
        }

        [Fact]
        public void RuleWithUnknownActionGivesEnginesOwnError()
        {
            var engine = StartWithProfile(Profile(Rule("R9", "{00000000-0000-0000-0000-000000000000}")));
            engine.RunProfile();

            var rule = (WorkflowActivity)engine.ProfileData.GetItem("R9");
            // The rule is aborted instead of failing the run. Exactly one finding under R9 carries
            // the engine's message about the extension module.
            Assert.True(rule.IsAborted);
            Assert.Contains("Could not load the required extension module", ((FindingsReport)engine.RuntimeData.Reporting).Findings("R9").Single().Text);
        }

        [Fact]
        public void ConditionWithUnclosedBracesEndsInsteadOfLooping()
        {
            var engine = StartWithProfile(GroupLoopProfile);
            var group = engine.ProfileData.GetItem("G1");
            // Evaluating a condition whose {{ is never closed runs on a background thread, so an
            // endless loop cannot keep the test process alive. Record.Exception discards any
            // exception, because only termination matters here.
            var evaluation = new Thread(() => Record.Exception(() => group.EvaluateCondition("True and {{r_flag"))) { IsBackground = true };
            evaluation.Start();
            // A join that times out after 30 seconds is taken as an endless loop.
            Assert.True(evaluation.Join(TimeSpan.FromSeconds(30)));
        }
    }
}
