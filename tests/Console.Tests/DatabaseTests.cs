/*
 * Runs database profiles through the console host against a PostgreSQL server and a fresh SQLite
 * file, then checks the runtime variables the actions filled and, in one test, the rows the run
 * wrote. Before each test the constructor writes a database.xml that names the PostgreSQL
 * connection into the fixture's config folder. WriteProfile and Act build the profile file. After
 * ConsoleHost.Run, Var reads results from the engine held in eVConsole's private static field. The
 * third test runs the console twice under one job ID and reads the second run's report file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Connector.Tests;
using eValidatorConsole;
using Npgsql;
using Xunit;
using ZALVAVIA.Automator;
using Zalvavia.Configuration;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// The database jobs from the console with its own configuration (App.config, see the csproj).
    /// PostgreSQL (ENTERPRISE_PG) is named where a user names it: the Foundation config folder's
    /// database.xml, which 025 (service mode, against the stand-in services) and 059 (ForcedLocal)
    /// read through the docuBridge connector.
    /// </summary>
    [Collection("connector")]
    public class DatabaseTests
    {
        /// <summary>
        /// Action IDs used as the actionId of the rules below: the first two go through Act, which
        /// fills every declared parameter, and the last two go through Rule.
        /// </summary>
        private const string DataSelect = "{D6414D3A-AECF-4C5B-95B8-850666AF6973}";
        private const string SqliteQuery = "{D4A02B13-D165-4D2F-AE5B-51CA35C6B3EE}";
        private const string RenderPdf = "{F14E4927-EA08-4282-A30A-6EB10E011D0B}";
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        /// <summary>
        /// The ENTERPRISE_PG variable overrides the local default. The same string is written to
        /// database.xml, passed to the DataSelect rule and used by the direct Npgsql checks, so all
        /// of them reach the same database.
        /// </summary>
        private static readonly string Pg = Environment.GetEnvironmentVariable("ENTERPRISE_PG") ?? "Host=127.0.0.1;Username=enterprise;Password=enterprise;Database=enterprise";

        /// <summary>
        /// xUnit builds a new instance for each test, so database.xml is rewritten before every
        /// test; it lands in Root/config/CurrentConfig and names one default connection,
        /// "enterprise", with the Npgsql provider.
        /// </summary>
        public DatabaseTests(ConnectorFixture services)
        {
            File.WriteAllText(Path.Combine(services.Root, "config", ZalvaviaConfigPath.CurrentConfig, "database.xml"),
                new XElement("database", new XElement("defaultConnection", new XAttribute("name", "enterprise"), new XAttribute("connectionString", Pg), new XAttribute("provider", "Npgsql"))).ToString());
        }

        /// <summary>
        /// Each call makes its own temp folder. The default settings turn off report creation,
        /// which the third test overrides.
        /// </summary>
        private static string WriteProfile(string body, string format = "None", string settings = "<setting name=\"p_create_report\">false</setting>")
        {
            var path = Path.Combine(NewTempFolder("profile"), "profile.xml");
            // The severities block goes in front of every "<settings>" tag, so a rule marked
            // severity="1" (as R1 in the third test) is reported at a level named Error.
            File.WriteAllText(path, Profile(body, format, settings).Replace("<settings>", "<severities default_color=\"Green\"><severity level=\"1\" name=\"Error\" reportcolor=\"Red\"/></severities><settings>"));
            return path;
        }

        /// <summary>A rule giving every parameter the action declares, empty unless given.</summary>
        private static string Act(string guid, string actionId, string declared, params string[] given) =>
            Rule(guid, actionId, given.Concat(declared.Split(',').Where(name => !given.Where((_, i) => i % 2 == 0).Contains(name)).SelectMany(name => new[] { name, "" })).ToArray());

        /// <summary>
        /// The console host stores its engine in eVConsole's _eVContainer field. This reads a
        /// runtime variable from that engine as text, or null when the variable is unset.
        /// </summary>
        private static string Var(string name) =>
            ((EngineContainer)typeof(eVConsole).GetField("_eVContainer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).RuntimeData.Get<object>(name, null)?.ToString();

        private static NpgsqlCommand Sql(NpgsqlConnection connection, string sql, params object[] values)
        {
            connection.Open();
            var command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            return command;
        }

        [Fact]
        public void ZalvaviaDataSelectAndSqliteQuery()
        {
            // A new temp folder for each run means CREATE TABLE t never meets a table left by an
            // earlier run.
            var sqlite = "Data Source=" + Path.Combine(NewTempFolder("sqlite"), "test.db");
            // With use_scalar, DataSelect stores the single value of SELECT 40 + 2, so r_answer
            // should be "42". The SQLite query creates t, inserts two rows and counts them, so
            // r_count should be "2". Each rule's error variable becomes the failure message of its
            // assert.
            var profile = WriteProfile(
                Act("D", DataSelect, "connection_string,password,sql_query,save_result_to_file,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_scalar,use_new_connection_if_necessary,save_error_to,provider",
                    "provider", "Npgsql", "connection_string", Pg, "sql_query", "SELECT 40 + 2", "use_scalar", "true", "save_result_to_variable", "r_answer", "save_error_to", "r_error_D") +
                Act("Q", SqliteQuery, "connection_string,sql_query,save_result_to_variable,report_findings,save_success_to,keep_connection,use_existing_connection,use_new_connection_if_necessary,save_error_to",
                    "connection_string", sqlite, "sql_query", "CREATE TABLE t(a INTEGER); INSERT INTO t VALUES (1), (2); SELECT count(*) FROM t", "save_result_to_variable", "r_count", "save_error_to", "r_error_Q"));

            // ConsoleHost.Run puts its own /config and /batch_mode in front of these switches.
            var run = ConsoleHost.Run("/profile:" + profile, "/report:" + NewTempFolder("report"));

            Assert.True(run.ExitCode == 0, run.Output);
            // If the value differs, the failure message is whatever DataSelect wrote to r_error_D;
            // it is null when no error was saved.
            Assert.True(Var("r_answer") == "42", Var("r_error_D"));
            Assert.True(Var("r_count") == "2", Var("r_error_Q"));
        }

        [Fact]
        public void RpsSubmissionCacheInDatabase()
        {
            // Three rules run on submission unit 2 of this application, with the submission cache
            // switched to the database by the last command-line switch.
            var app = new RpsApplication();
            var cv = Path.Combine(ConfigPath, "DTD", "ectd-4.0", "cv");
            var profile = WriteProfile(
                Rule("S", "{8256EA22-32F7-466B-8D23-4895B96E782C}", "xml_file", app.SubmissionUnitPath(2), "region", "US", "application_number", app.Number,
                    "application_type", "us_application_type_1", "application_root_id", app.ApplicationRoot, "save_success_to", "r_ok_S", "save_error_to", "r_error_S",
                    "report_error", "true", "ignore_import_attribute", "false", "submission_root_id", app.SubmissionRoot,
                    "cv_folder_paths", Path.Combine(cv, "ich") + "|" + Path.Combine(cv, "us"), "skip_cv_xml_creation", "false", "ovewrite_sequence_based_on", "", "is_staging_context", "false") +
                Rule("P", "{D604188A-DD86-4542-AC02-79FC1821986D}", "save_success_to", "r_ok_P", "save_error_to", "r_error_P", "report_error", "true") +
                Rule("A", "{72E6E459-43B1-435E-B8E1-0D48BD6B5534}", "save_success_to", "r_ok_A", "save_error_to", "r_error_A", "save_result_to", "r_res_A", "report_error", "true", "include_following_sequences", "false"),
                "RPS");

            // /r_submission_cache:database is passed as a command-line parameter rather than a
            // profile setting.
            var run = ConsoleHost.Run("/application:" + app.Folder, "/profile:" + profile, "/report:" + NewTempFolder("report"), "/r_submission_cache:database");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.True(Var("r_ok_P") == "True", Var("r_error_P"));
            // Rule A saves under r_res_A_ an XML list with one item per sequence; both sequences 1
            // and 2 must be listed, in that order.
            Assert.Equal(new[] { "1", "2" }, XElement.Parse(Var("r_res_A_")).Elements("item").Select(i => (string)i.Element("sequence_number")));
            // Reads at most two rows ordered by sequence number. A missing row yields null and
            // fails the Equal; a third row would not be noticed.
            using (var connection = new NpgsqlConnection(Pg))
            using (var reader = Sql(connection, "SELECT sequence_number FROM sc_submission_unit WHERE application_id_extension = @p0 ORDER BY sequence_number", app.Number).ExecuteReader())
                Assert.Equal(new[] { "1", "2" }, Enumerable.Range(0, 2).Select(_ => reader.Read() ? reader.GetString(0) : null));
        }

        [Fact]
        public void ReportStoredInDatabaseIsReadBackByResumedRun()
        {
            // Runs the ReportStorage.sql script from the repository before either console run.
            using (var connection = new NpgsqlConnection(Pg))
                Sql(connection, File.ReadAllText(Path.Combine(RepoRoot, "059_ZALVAVIAAutomator", "ReportStorage.sql"))).ExecuteNonQuery();
            var config = Path.Combine(ConfigPath, "database.config");
            // The database config is a copy of system.config with one appSettings key added right
            // after the opening tag. Both runs load it through /config, which replaces
            // ConsoleHost's default.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(ConfigPath, "system.config")).Replace("<appSettings>", "<appSettings><add key=\"jobhandler_svc_save_results_in_database\" value=\"true\"/>"));
            // R1 fails to render a missing XSL-FO file: a finding of R1
            var profile = WriteProfile(Rule("R1", RenderPdf, "pdf_file", "/nonexistent/out.pdf", "xslfo_file", "/nonexistent/in.fo", "fop_config_file", "/nonexistent/fop.xconf", "report_error", "true").Replace("<rule ", "<rule severity=\"1\" ") +
                Rule("R2", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), "None",
                "<setting name=\"p_report_stylesheet_main\">eValidatorMainReport.xslt</setting><setting name=\"p_save_results_in_database\">true</setting>");
            // Both runs share this job ID, which is how the resumed run finds the first run's
            // stored results.
            var job = "/r_job_id:" + Guid.NewGuid();

            // The first run executes R1 and R2. The second starts at R2, so R1 does not run there.
            var first = ConsoleHost.Run("/config:" + config, "/profile:" + profile, "/report:" + NewTempFolder("report"), "/r_use_new_reporting:true", job);
            // the same job resumed at R2: R1's finding comes from the database
            var second = ConsoleHost.Run("/config:" + config, "/profile:" + profile, "/report:" + NewTempFolder("report"), "/r_use_new_reporting:true", job, "/p_profile_resume_at:R2");

            Assert.True(first.ExitCode == 0, first.Output);
            Assert.True(second.ExitCode == 0, second.Output);
            // The second run must print exactly one "Report:" line. The text after the prefix is
            // the report's path, and that file must contain R1's PDF error, which the second run
            // could only have taken from the first.
            Assert.Contains("Error creating PDF", File.ReadAllText(second.Lines("Report:").Single().Substring("Report:".Length)));
        }
    }
}
