/*
 * Runs small profiles through the engine and checks the variables and findings the run leaves.
 * Each profile is a group of rules that name an action by its GUID and pass name, value pairs. Two
 * tests change process-wide state: the logging setup and the private licence values. Both put that
 * state back in a finally block, so later tests start from what a fresh program would have.
 */
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Xunit;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.InternalHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// Job control, log, licence details, version compare and alternate data streams.
    /// </summary>
    public class InternalPartsTests
    {
        [Fact]
        public void ConfigSettingIsReadWithDefault()
        {
            // Three reads of one setting: a key that exists, a missing key with a default, and a
            // missing key with no default. An empty save_success_to means that rule's outcome is
            // not stored.
            var engine = Run(ReportProfile(Group("G1", "1",
                Rule("J1", "{8D47B975-5721-4028-983E-3A9BB96A52B1}", "setting_key", "culture", "default_value", "", "save_result_to", "r_culture", "save_success_to", "r_found") +
                Rule("J2", "{8D47B975-5721-4028-983E-3A9BB96A52B1}", "setting_key", "no_such_key", "default_value", "fallback", "save_result_to", "r_fallback", "save_success_to", "") +
                Rule("J3", "{8D47B975-5721-4028-983E-3A9BB96A52B1}", "setting_key", "no_such_key", "default_value", "", "save_result_to", "r_none", "save_success_to", "r_none_found"))));

            // The test configuration has culture set to en-US, so J1 finds the key and r_found
            // becomes True.
            Assert.Equal("en-US", engine.Var("r_culture"));
            Assert.Equal("True", engine.Var("r_found"));
            // J2 gets its default_value. J3 has no default, so its result is empty and its success
            // flag is False.
            Assert.Equal("fallback", engine.Var("r_fallback"));
            Assert.Equal("False", engine.Var("r_none_found"));
            Assert.Equal("", engine.Var("r_none"));
        }

        [Fact]
        public void LogMovesToNewFileAndTakesProfileText()
        {
            // A fresh temp folder for this run, so the log file cannot already exist from another
            // test.
            var log = Path.Combine(NewTempFolder("log"), "profile.log");
            try
            {
                // L1 moves logging to the new file and turns it on. L2 and L3 then write one plain
                // line and one error line into it.
                var engine = Run(ReportProfile(Group("G1", "1",
                    Rule("L1", "{618C03DA-3B60-4E22-89A9-5101ED8EC44B}", "delete_log_file", "false", "new_log_file", log, "enable_log", "true") +
                    Rule("L2", "{AEA9B1C5-6EAF-435B-B1CA-9A75D953F6B9}", "text", "Batch 7 done", "is_error", "false") +
                    Rule("L3", "{AEA9B1C5-6EAF-435B-B1CA-9A75D953F6B9}", "text", "Batch 7 failed", "is_error", "true"))),
                    e => Logg.ConfigureLogging()); // as a program starts

                // r_log_file holds the path as given. r_log_file_actual holds the file logging
                // really writes to, so the text is read from that one.
                Assert.Equal(log, engine.Var("r_log_file"));
                Assert.Equal("True", engine.Var("r_log_enabled"));
                var text = File.ReadAllText(engine.Var("r_log_file_actual"));
                // An error line carries ! in the field where a plain line has a space, so each
                // pattern matches only its own line.
                Assert.Matches("; ;.*;Batch 7 done", text);
                Assert.Matches(";!;.*;Batch 7 failed", text);
            }
            finally
            {
                // Logging is static, so it is set back to its start-up configuration whatever the
                // asserts did.
                Logg.ConfigureLogging();
            }
        }

        [Fact]
        public void LogWithoutNewFileKeepsTheCurrentFile()
        {
            try
            {
                // Start from the standard configuration, so the file read next is the one a
                // starting program logs to.
                Logg.ConfigureLogging();
                var current = Logg.LogFile;
                var engine = Run(ReportProfile(Group("G1", "1",
                    Rule("L1", "{618C03DA-3B60-4E22-89A9-5101ED8EC44B}", "enable_log", "true"))));

                Assert.Equal("True", engine.Var("r_log_enabled"));
                // Without new_log_file the action only enables logging, and the log file path
                // stays as it was.
                Assert.Equal(current, Logg.LogFile);
            }
            finally
            {
                Logg.ConfigureLogging();
            }
        }

        [Fact]
        public void LicenseDetailsLeaveOutSecuredKeys()
        {
            // The licence values as a loaded licence holds them, set in the test's own code.
            var values = typeof(Licensing).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);
            // The loaded values are kept so they can be put back. LicenseData is shared by every
            // engine in the process.
            var loaded = values.GetValue(EngineContainer.LicenseData);
            // One plain key and one secured key are set; only the plain one may reach the result.
            values.SetValue(EngineContainer.LicenseData, new StringDictionary { { "lickey_customer", "ACME" }, { "lickey_secured_token", "s3cret" } });
            try
            {
                var engine = Run(ReportProfile(Group("G1", "1",
                    Rule("C1", "{C5FE37A7-6EC1-4F17-A8F0-3E86CAF3CA6F}", "save_result_to", "r_license", "save_success_to", "r_ok", "save_error_to", ""))));

                Assert.Equal("True", engine.Var("r_ok"));
                // The result variable holds the name of a second variable, r_license_, and that
                // one holds the licence XML.
                Assert.Equal("r_license_", engine.Var("r_license"));
                Assert.Equal("<license><setting key=\"lickey_customer\">ACME</setting></license>", engine.Var("r_license_"));
            }
            finally
            {
                // Runs even when an assert failed, so later tests see the loaded licence again.
                values.SetValue(EngineContainer.LicenseData, loaded);
            }
        }

        [Fact]
        public void VersionsAreComparedAndBadVersionIsFinding()
        {
            // Each rule compares actual_version against expected_version by relation. The expected
            // results show the parts compare as numbers: 1.10 gt 1.2 holds because 10 is above 2,
            // while as text it would not. 3.0.9 ge 3.1 fails at the second part, 0 against 1.
            var engine = Run(ReportProfile(Group("G1", "1",
                Rule("V1", "{BCCBEA17-667C-4D96-A4D4-4A3EEA42576A}", "expected_version", "1.2", "actual_version", "1.10", "relation", "gt", "save_result_to", "r_gt", "save_success_to", "r_ok", "save_error_to", "") +
                Rule("V2", "{BCCBEA17-667C-4D96-A4D4-4A3EEA42576A}", "expected_version", "3.1", "actual_version", "3.0.9", "relation", "ge", "save_result_to", "r_ge", "save_success_to", "", "save_error_to", "") +
                Rule("V3", "{BCCBEA17-667C-4D96-A4D4-4A3EEA42576A}", "expected_version", "1.x", "actual_version", "1.0", "relation", "eq", "save_result_to", "r_bad", "save_success_to", "r_bad_ok", "save_error_to", "", "report_error", "true") +
                Rule("V4", "{BCCBEA17-667C-4D96-A4D4-4A3EEA42576A}", "expected_version", "1.0", "actual_version", "1.0", "relation", "gte", "save_result_to", "", "save_success_to", "", "save_error_to", "r_relation_error"))));

            Assert.Equal("True", engine.Var("r_gt"));
            Assert.Equal("True", engine.Var("r_ok"));
            Assert.Equal("False", engine.Var("r_ge"));
            // V3's expected_version is no version, so the check fails, stores no result and, with
            // report_error on, adds the finding asserted below.
            Assert.Equal("false", engine.Var("r_bad_ok"));
            Assert.Equal("", engine.Var("r_bad"));
            Assert.Equal(new[] { "Error: \"1.x\" is no valid version string" }, engine.Findings("V3"));
            // An unknown relation such as gte ends up as text in the error variable, not as a
            // finding.
            Assert.Equal("\"gte\" is no valid relation", engine.Var("r_relation_error"));
        }

        [Fact]
        public void AlternateDataStreamsAreNotSupportedHere()
        {
            var file = Path.Combine(NewTempFolder("ads"), "a.txt");
            File.WriteAllText(file, "content");
            // S1 reads the alternate data streams of the file and S2 tries to add one named note.
            var engine = Run(ReportProfile(Group("G1", "1",
                Rule("S1", "{7131788E-39E4-4A48-A8EE-DEF458A11A35}", "file", file, "save_result_to", "r_ads", "save_success_to", "r_ads_ok") +
                Rule("S2", "{00C62851-8870-4C0F-AFCD-DEFE7C88D2B2}", "file", file, "stream_name", "note", "stream_value", "x", "save_success_to", "r_add_ok", "save_error_to", "r_add_error"))));

            // S1 still runs successfully and reports false. S2 fails, and its error text names the
            // stream and the file.
            Assert.Equal("false", engine.Var("r_ads"));
            Assert.Equal("true", engine.Var("r_ads_ok"));
            Assert.Equal("false", engine.Var("r_add_ok"));
            Assert.StartsWith("Error adding data stream note to " + file, engine.Var("r_add_error"));
        }
    }
}
