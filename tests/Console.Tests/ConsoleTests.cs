/*
 * Runs the command-line validator end to end and checks its exit code and the prefixed lines it
 * prints, such as Results:, Report:, Rule:, Profile: and Error:. Each test builds a profile with
 * WriteProfile, which adds two fixed severity levels, and usually an application folder with
 * Sequence. It passes both as slash-prefixed arguments to ConsoleHost.Run and reads the output
 * back through run.Lines. Two tests instead call ConsoleHost.Configure and inspect the configured
 * console state without running a validation. The allowed-paths test restores system.config in a
 * finally block, because every later run reads that shared file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using eValidatorConsole;
using ZALVAVIA.Automator;
using ZALVAVIA.eValidator.eVSharedLib;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Passed as the action of every rule that only saves a value to a variable; tests use such
        /// a rule wherever they need a profile that loads and runs without findings.
        /// </summary>
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        /// <summary>
        /// Declares levels 1 and 2. The console prints a count for each declared level, which is
        /// why every Results: line below has the form 1:n;2:m;.
        /// </summary>
        private const string Severities = "<severities default_color=\"Green\"><severity level=\"1\" name=\"Error\" reportcolor=\"Red\"/><severity level=\"2\" name=\"Warning\" reportcolor=\"Orange\"/></severities>";

        /// <summary>
        /// A profile with two severities; with report true the HTML report (059) is made,
        /// otherwise p_create_report is false.
        /// </summary>
        private static string WriteProfile(string body, string format = "None", string fileName = null, bool report = false)
        {
            // With no file name, the profile goes to a fresh temporary folder and is loaded by its
            // full path. With a name, it is written into the shared Profiles folder, replacing any
            // file of that name, so that a lookup by profile name can find it.
            var path = fileName == null ? Path.Combine(NewTempFolder("profile"), "profile.xml") : Path.Combine(ConfigPath, "Profiles", fileName);
            var xml = report ? Profile(body, format, "") : Profile(body, format);
            // The severity block is put in front of every occurrence of the exact text <settings>.
            // If the generated XML lacked that tag, the profile would be written without
            // severities and the Results: checks would no longer match.
            File.WriteAllText(path, xml.Replace("<settings>", Severities + "<settings>"));
            return path;
        }

        /// <summary>An eCTD application folder holding sequence 0000.</summary>
        private static string Sequence()
        {
            // Returns the sequence folder, not the application folder. Callers pass it as
            // /application: or take its parent as the application, and its index.xml holds only an
            // empty root element.
            var sequence = Path.Combine(NewTempFolder("app"), "0000");
            Directory.CreateDirectory(sequence);
            File.WriteAllText(Path.Combine(sequence, "index.xml"), "<ectd/>");
            return sequence;
        }

        [Fact]
        public void ValidatesApplicationFolderWithProfileToReport()
        {
            // An eCTD profile with the report turned on. Its single rule raises no finding, so
            // both severity counts are expected to be zero.
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "a\"b", "save_value_to_variable", "r_escaped"), "eCTD", report: true);
            var report = NewTempFolder("report");

            // /show_progress_info is what should produce the Progress: lines asserted below.
            var run = ConsoleHost.Run("/application:" + Sequence(), "/profile:" + profile, "/report:" + report, "/show_progress_info");

            // Passing run.Output as the message prints the whole console output if the exit code
            // check fails.
            Assert.True(run.ExitCode == 0, run.Output);
            Assert.NotEmpty(run.Lines("Progress:"));
            Assert.Equal("Results:1:0;2:0;", run.Lines("Results:").Single());
            // The report path is everything after the Report: prefix; it must lie inside the given
            // report folder and exist on disk.
            var html = run.Lines("Report:").Single().Substring("Report:".Length);
            Assert.StartsWith(report, html);
            Assert.True(File.Exists(html), run.Output);
            Assert.Single(run.Lines("***"));
        }

        [Fact]
        public void ExtendedResultsListFindingsPerRule()
        {
            // R1 names no loaded action: the engine reports that as a finding of R1 (severity 2).
            var profile = WriteProfile(Rule("R1", "{00000000-0000-0000-0000-000000000000}").Replace("<rule ", "<rule severity=\"2\" ") +
                                       Rule("R2", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), report: true);

            // No /application is given and the format stays at its default None. R1 got a
            // severity="2" attribute through the Replace above, so its one finding gives
            // Results:1:0;2:1;, while R2 adds nothing. /extended_results adds one Rule: line per
            // rule with findings.
            var run = ConsoleHost.Run("/profile:" + profile, "/report:" + NewTempFolder("report"), "/extended_results");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal("Results:1:0;2:1;", run.Lines("Results:").Single());
            // Only the prefix is compared, so the severity name after SeverityName: is left
            // unchecked.
            Assert.StartsWith("Rule:R1|Findings:1|SeverityLevel:2|SeverityName:", run.Lines("Rule:").Single());
            // The unknown action is counted as a finding of its rule, not printed as an Error:
            // line.
            Assert.Empty(run.Lines("Error:"));
        }

        [Fact]
        public void DocuBridgeErrorVariableGivesExitCodeMinus2()
        {
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"));

            // The last argument names the repository error variable and carries text. The test
            // expects that argument alone to turn an otherwise clean run into exit code -2.
            var run = ConsoleHost.Run("/profile:" + profile, "/report:" + NewTempFolder("report"), "/r_docubridge_error_us_ectd_repository:document missing");

            Assert.True(run.ExitCode == -2, run.Output);
        }

        [Fact]
        public void AppFormatPicksProfileFromAutoDetectMappings()
        {
            // The mapping file goes into the shared Profiles folder. The eCTD entry's new_value
            // became valid on a past day, while the format_NeeS entry's becomes valid only far in
            // the future, so the two keys cover both outcomes of the validity check.
            File.WriteAllText(Path.Combine(ConfigPath, "Profiles", "AutoDetectMappings.xml"),
                "<configuration><appSettings>" +
                "<add key=\"eCTD\" value=\"ectd_old.xml\" new_value=\"ectd_new.xml\" new_value_valid_from=\"2000-01-01\"/>" +
                "<add key=\"format_NeeS\" value=\"*nees.xml\" new_value=\"nees_next.xml\" new_value_valid_from=\"2999-01-01\"/>" +
                "</appSettings></configuration>");
            // Written under the mapped new name, so the profile chosen by auto-detection exists.
            WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), "eCTD", "ectd_new.xml");

            // No /profile is given, so /app_format alone must select the profile.
            var run = ConsoleHost.Run("/application:" + Sequence(), "/app_format:eCTD", "/report:" + NewTempFolder("report"));

            Assert.True(run.ExitCode == 0, run.Output);
            // Backslashes become slashes so that GetFileName also splits Windows-style paths when
            // the tests run on another platform.
            Assert.Equal("ectd_new.xml", Path.GetFileName(run.Lines("Profile: ").Single().Replace('\\', '/')));

            // not yet valid new_value: value, through the format_ key, without its "*"
            ConsoleHost.Configure("/app_format:NeeS");
            // SetProfile is called directly after Configure, which checks the profile choice on
            // its own without running a validation.
            eVConsole.SetProfile();
            Assert.Equal("nees.xml", Path.GetFileName(eVConsole.Profile.Replace('\\', '/')));
        }

        [Fact]
        public async Task UpdateCheckAsksUpdateServerNamedInConfig()
        {
            // Binding to port 0 lets the operating system pick a free port. The listener is
            // stopped at once so that the HttpListener can take that port for the fake update
            // server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/updates/";
            listener.Stop();
            var config = Path.Combine(ConfigPath, "update.config");
            // A copy of system.config with the update server address and the current configuration
            // package version inserted as the first appSettings entries. It is passed with
            // /config, so system.config itself stays unchanged.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(ConfigPath, "system.config")).Replace("<appSettings>",
                "<appSettings><add key=\"update_server_url\" value=\"" + url + "\"/><add key=\"configuration_package_version\" value=\"2024.1\"/>"));

            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            string query = null;
            // Serves exactly one request on a pool thread. GetContext blocks until the update
            // check calls in, the query string is kept for the asserts, and the JSON reply offers
            // only a configuration update.
            var answer = Task.Run(() =>
            {
                var context = server.GetContext();
                query = context.Request.Url.Query;
                var body = Encoding.UTF8.GetBytes("{\"ConfigurationUpdate\":{\"Version\":\"2024.2\",\"DownloadUrl\":\"http://127.0.0.1/cfg-2024.2.zip\"," +
                                                  "\"ImportantSections\":[{\"Type\":\"AgencyCompatibility\",\"Text\":\"FDA\"}]},\"UpdatesAreExchangeable\":false}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                ConsoleHost.Configure("/config:" + config, "/update:auto");
                // /update:auto set the target version the console passes here, which is why
                // target_version=auto is expected in the query.
                var updates = await UpdateProfileUtils.CheckForUpdates(EngineContainer.LicenseData.LicenseType.ToString(), eVConsole.UpdateProfilesTo);
                // Awaiting the handler before the asserts makes sure query has already been
                // written.
                await answer;

                Assert.Contains("configuration_version=2024.1", query);
                Assert.Contains("license_type=" + EngineContainer.LicenseData.LicenseType, query);
                Assert.Contains("target_version=auto", query);
                // The reply carries no software update, so that part is expected to stay null.
                Assert.Null(updates.SoftwareUpdate);
                Assert.Equal("2024.2", updates.ConfigurationUpdate.Version);
                Assert.Equal("http://127.0.0.1/cfg-2024.2.zip", updates.ConfigurationUpdate.DownloadUrl);
                Assert.Equal("FDA", updates.ConfigurationUpdate.ImportantSections.Single(s => s.Type == ZALVAVIA.eValidator.eVSharedLib.Models.AvailableUpdateImportantSectionType.AgencyCompatibility).Text);
            }
            finally
            {
                // Closing in finally frees the port even if an assert fails; a handler still
                // blocked in GetContext then ends with an exception.
                server.Close();
            }

            // the update profile's application path is the update cache, which the clean-up removes
            var cache = UpdateProfileUtils.GetApplicationPath();
            // The update check is expected to have created the cache folder, and the clean-up must
            // remove it completely.
            Assert.True(Directory.Exists(cache));
            UpdateProfileUtils.CleanupUpdateCache();
            Assert.False(Directory.Exists(cache));
        }

        [Fact]
        public void MissingProfileOrApplicationOrPathNotAllowedGivesErrorLineAndExitCodeMinus1()
        {
            var report = NewTempFolder("report");

            // Each of the three cases must fail before any validation, with exit code -1 and
            // exactly one Error: line. The first case gives a profile path that names no file.
            var run = ConsoleHost.Run("/application:" + Sequence(), "/profile:" + Path.Combine(ConfigPath, "Profiles", "no_such_profile.xml"), "/report:" + report);
            Assert.Equal(-1, run.ExitCode);
            Assert.Equal("Error:!Missing profile", run.Lines("Error:").Single());

            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), "eCTD");
            // A sequence inside an application folder that was never created.
            run = ConsoleHost.Run("/application:" + Path.Combine(NewTempFolder("app"), "missing", "0000"), "/profile:" + profile, "/report:" + report);
            Assert.Equal(-1, run.ExitCode);
            Assert.Equal("Error:!The application folder does not exist.", run.Lines("Error:").Single());

            // allowed_application_paths names a folder whose name only begins like the application's
            var sequence = Sequence();
            var application = Path.GetDirectoryName(sequence);
            var systemConfig = Path.Combine(ConfigPath, "system.config");
            var original = File.ReadAllText(systemConfig);
            // The allowed path is the application folder with its last character cut off, so a
            // plain text-prefix check would accept the application. The test expects a rejection,
            // so paths must match as whole folders.
            File.WriteAllText(systemConfig, original.Replace("<appSettings>", "<appSettings><add key=\"allowed_application_paths\" value=\"" + application.Substring(0, application.Length - 1) + "\"/>"));
            try
            {
                run = ConsoleHost.Run("/application:" + sequence, "/profile:" + profile, "/report:" + report);
            }
            finally
            {
                // Restored before the asserts run, so a failing assert cannot leave the shared
                // system.config changed.
                File.WriteAllText(systemConfig, original);
            }
            Assert.Equal(-1, run.ExitCode);
            // Unlike the other two messages, this one follows Error: with a space instead of !.
            Assert.Equal("Error: The selected application path is not in the list of allowed application paths.", run.Lines("Error:").Single());
        }

        [Fact]
        public void ValidatesSequenceGivenByItsIndexXml()
        {
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), "eCTD");

            // /index takes the index.xml file itself, joined here with a Windows separator rather
            // than Path.Combine.
            var run = ConsoleHost.Run("/index:" + Sequence() + "\\index.xml", "/profile:" + profile, "/report:" + NewTempFolder("report"));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Empty(run.Lines("Error:"));
        }
    }
}
