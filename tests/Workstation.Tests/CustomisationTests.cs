/*
 * Drives the workstation's main window against small generated profiles and checks how user and
 * administrator changes reach a run. The tests untick rules in the tree, change severities and
 * save, and pass command-line switches through the program's own static parsing methods before the
 * window opens. The last test points the configuration at an administrator folder and syncs the
 * user's copy twice. Tests that change static state (Util fields, Config.ConfigPath,
 * XDG_DATA_HOME) put it back in finally blocks so later tests start from the shared defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using eValidatorWorkstation;
using Xunit;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.WorkstationHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// The user's customisations in the main window and from the command line, and the
    /// administrator's settings reaching the user's copy.
    /// </summary>
    public class CustomisationTests
    {
        /// <summary>
        /// The action Id used by every rule in these tests; each rule stores its json_string in the
        /// runtime variable named by save_value_to_variable.
        /// </summary>
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        [Fact]
        public void RunWithAnUntickedRuleShowsResultsAndTheReport()
        {
            // Empty settings leave out p_create_report=false, so this run makes a report, which
            // the Show Report item and button checked below rely on.
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_one") +
                                       Rule("R2", EscapeJson, "json_string", "y", "save_value_to_variable", "r_two"), "eCTD", settings: "");
            WithMainForm(profile, (form, dialogs) =>
            {
                // Node 0 is the root group; child 1 is R2, the second rule in the profile.
                GetField<TreeView>(form, "_treeProfile").Nodes[0].Nodes[1].Checked = false;
                // The application path is a sequence folder named 0000 holding an index.xml, so
                // the run has an eCTD sequence to validate.
                var sequence = Path.Combine(NewTempFolder("app"), "0000");
                Directory.CreateDirectory(sequence);
                File.WriteAllText(Path.Combine(sequence, "index.xml"), "<ectd/>");
                SetUtil("ApplicationPath", sequence);
                Click(form, "_btnStart");
                WaitUntil(() => !form.Presenter.IsValidating);

                var results = GetField<ComponentOwl.BetterListView.BetterListView>(form, "_listResults");
                // Only the group and the report link are listed once the run has finished.
                Assert.Equal(new[] { "Group", "Show Report" }, results.Items.Select(i => i.Text));
                Assert.True(GetField<ToolStripButton>(form, "_btnReport").Enabled);
                // R2 was unticked, so it never set r_two and the default "" comes back.
                Assert.Equal("", form.Presenter.Handler.GetRuntimeVariable("r_two", ""));
            });
        }

        [Fact]
        public void SavedProfileKeepsItsSeverityNames()
        {
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_one"));
            // The XML declaration is removed because the resx is placed inside the profile's XML,
            // where a second declaration is not allowed; the two data items give the severity
            // names.
            var resx = File.ReadAllText(Path.Combine(ConfigPath, "Resources", "ZALVAVIA.Automator.Template.en-US.resources.resx")).Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "")
                .Replace("</root>", "<data name=\"i18n_severity_Error\"><value>Error</value></data><data name=\"i18n_severity_Warning\"><value>Warning</value></data></root>");
            File.WriteAllText(profile, File.ReadAllText(profile).Replace("<severities", "<resx>" + resx + "</resx><severities"));
            WithMainForm(profile, (form, dialogs) =>
            {
                Assert.Equal(new[] { "Error", "Warning" }, form.Presenter.Handler.GetSeverities().Select(s => s.Name));
                form.Presenter.Handler.ChangeActivitySeverity("R1", 2);
                Click(form, "_btnSave");
            });

            // Reopening the saved file checks that the names and the changed severity survived the
            // save.
            WithMainForm(profile, (form, dialogs) =>
            {
                Assert.Equal(new[] { "Error", "Warning" }, form.Presenter.Handler.GetSeverities().Select(s => s.Name));
                // After the severity of R1 was changed to 2 above, its severity resolves to the
                // name "Warning".
                Assert.Equal("Warning", form.Presenter.Handler.GetSeverity(((IWorkflowActivity)form.Presenter.Handler.GetItem("R1")).Severity).Name);
            });
        }

        [Fact]
        public void CommandLineSwitchesChangeTheRun()
        {
            var profile = WriteProfile(
                Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_one").Replace("<param name=\"json_string\">", "<param name=\"json_string\" enable_user_edit=\"true\">") +
                Rule("R2", EscapeJson, "json_string", "{{p_greeting}}", "save_value_to_variable", "r_two") +
                Rule("R3", EscapeJson, "json_string", "z", "save_value_to_variable", "r_three"));
            var util = typeof(MainForm).Assembly.GetType("eValidatorWorkstation.Util");
            // Kept so the finally block can restore the arguments that other tests see.
            var args = GetUtil<Hashtable>("CommandLineArgs");
            try
            {
                // Main's steps for a licence that allows the switches
                util.GetMethod("ReadCommandLineParams", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { "/p_greeting:hello", "/set_param_R1_json_string:changed", "/disable_item:R3", "/set_severity_R1:2" } });
                util.GetMethod("ApplyCommandLineParams", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                WithMainForm(profile, (form, dialogs) =>
                {
                    Click(form, "_btnStart");
                    WaitUntil(() => !form.Presenter.IsValidating);

                    var handler = form.Presenter.Handler;
                    Assert.Equal("changed", handler.GetRuntimeVariable("r_one", ""));
                    Assert.Equal("hello", handler.GetRuntimeVariable("r_two", ""));
                    // R3 was disabled by the switch, so r_three keeps the default.
                    Assert.Equal("", handler.GetRuntimeVariable("r_three", ""));
                    Assert.Equal(2, ((IWorkflowActivity)handler.GetItem("R1")).Severity);
                    // Allows the close to go through the saving path; an empty dialog list then
                    // shows that closing raised no message.
                    SetUtil("IsExitWithoutSaving", false);
                    form.Close();
                    Assert.Empty(dialogs.Messages);
                });
            }
            finally
            {
                // Resets every static Util value the switches filled, so the customisations do not
                // leak into later tests.
                SetUtil("IsExitWithoutSaving", true);
                SetUtil("CommandLineArgs", args);
                SetUtil("CustomSettings", new Dictionary<string, string>());
                SetUtil("CustomParams", new Dictionary<string, string>());
                SetUtil("CustomDisable", new List<string>());
                SetUtil("CustomSeverity", new Dictionary<string, int>());
            }
        }

        [Fact]
        public void AdministratorsSettingsReachAUserWhoStartedBefore()
        {
            var admin = NewTempFolder("admin");
            var adminConfig = Path.Combine(admin, "system.config");
            File.Copy(Path.Combine(RepoRoot, "config", "system.config"), adminConfig);
            var configPath = Config.ConfigPath;
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // A fresh XDG_DATA_HOME for this test; it and Config.ConfigPath are restored in
            // finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewTempFolder("userdata"));
            Config.ConfigPath = admin;
            try
            {
                // The first sync makes the user's copy before the administrator's change, like a
                // user who started earlier.
                new StartUp().SynchUserConfig();
                File.WriteAllText(adminConfig, File.ReadAllText(adminConfig).Replace("<appSettings>", "<appSettings><add key=\"update_server_url\" value=\"http://127.0.0.1:1/updates/\"/>"));

                // The second sync must bring the update_server_url key added in between into the
                // user's copy.
                new StartUp().SynchUserConfig();

                var user = new XmlDocument();
                user.Load(Path.Combine(Config.GetDefaultConfigPathForUser(), "system.config"));
                Assert.Equal("http://127.0.0.1:1/updates/", user.SelectSingleNode("//appSettings/add[@key='update_server_url']/@value").Value);
                // The setting must also be visible through Config itself, not only in the user's
                // file.
                Assert.Equal("http://127.0.0.1:1/updates/", Config.GetAppSetting("update_server_url", ""));
            }
            finally
            {
                Config.ConfigPath = configPath;
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                // Syncs again after the restore so the user configuration matches the restored
                // path.
                new StartUp().SynchUserConfig();
            }
        }
    }
}
