/*
 * Runs the engine's reporting end to end: a profile with three severities and two rules is run,
 * and its report is read back. In that profile, R1 at severity 3 tries to render a PDF from a
 * missing XSL-FO file, and R2 escapes a JSON string. StartReport sets runtime variables first,
 * then the profile and the application; ReadXmlReport and Check deserialize the main XML report
 * and find a check by id. The tests cover the zipped HTML and XML output, a report restored from
 * an earlier run's folder or from a PostgreSQL database, and a single-rule rerun. They also cover
 * PDF output from XSL-FO and of the report, the overall verdict, and an unknown report format.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Npgsql;
using UglyToad.PdfPig;
using Xunit;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class ReportingTests
    {
        private const string RenderPdf = "{F14E4927-EA08-4282-A30A-6EB10E011D0B}";
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";
        /// <summary>
        /// Selects the main report stylesheet; each test that passes it also sets
        /// r_use_new_reporting to "true".
        /// </summary>
        private const string NewReporting = "<setting name=\"p_report_stylesheet_main\">eValidatorMainReport.xslt</setting>";

        // R1 (severity 3) fails to render a missing XSL-FO file and reports the error as a
        // finding; R2 escapes a JSON string and reports nothing.
        private static readonly string Rules =
            Rule("R1", RenderPdf, "pdf_file", "/nonexistent/out.pdf", "xslfo_file", "/nonexistent/in.fo", "fop_config_file", "/nonexistent/fop.xconf", "report_error", "true").Replace("<rule ", "<rule severity=\"3\" ") +
            Rule("R2", EscapeJson, "json_string", "a\"b", "save_value_to_variable", "r_escaped");

        /// <summary>
        /// A profile with three severities (names from its own resources) and one group; the
        /// report is made (p_create_report is left at its default).
        /// </summary>
        private static string ReportProfile(string body, string settings = "", string format = "None")
        {
            // The severity names come from the resx entries i18n_severity_*. The HTML test looks
            // for the level 3 colour #FF0000 and for the level 2 name Warning.
            return "<profile name=\"Test\" format=\"" + format + "\" version=\"1.0\" is_protected=\"false\">" +
                   "<resx><root><resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader><resheader name=\"version\"><value>2.0</value></resheader>" +
                   "<resheader name=\"reader\"><value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>" +
                   "<resheader name=\"writer\"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>" +
                   "<data name=\"i18n_severity_Info\"><value>Info</value></data>" +
                   "<data name=\"i18n_severity_Warning\"><value>Warning</value></data>" +
                   "<data name=\"i18n_severity_Error\"><value>Error</value></data>" +
                   "</root></resx>" +
                   "<settings>" + settings + "</settings>" +
                   "<severities default_color=\"#00AA00\"><severity level=\"1\" name=\"Info\" reportcolor=\"#0000FF\"/>" +
                   "<severity level=\"2\" name=\"Warning\" reportcolor=\"#FFAA00\"/><severity level=\"3\" name=\"Error\" reportcolor=\"#FF0000\"/></severities>" +
                   "<group guid=\"G1\" id=\"1\" name=\"Submission checks\" enabled=\"true\">" + body + "</group></profile>";
        }

        /// <summary>
        /// Starts an engine, sets the runtime variables a caller sets before the report is
        /// initialized, and sets up profile and application as the programs do.
        /// </summary>
        private static EngineContainer StartReport(string profileXml, string reportPath, string applicationPath = "", string sequence = "", string reportFormat = "HTML", params object[] runtimeVariables)
        {
            var engine = Start();
            // The variables are name/value pairs. Names are cast to string, while values stay
            // objects, so a bool or a ConnectionStringSettings goes in unchanged. A trailing name
            // without a value is skipped.
            for (int i = 0; i + 1 < runtimeVariables.Length; i += 2)
                engine.RuntimeData.Set((string)runtimeVariables[i], runtimeVariables[i + 1]);
            var profile = Path.Combine(NewTempFolder("profile"), "profile.xml");
            File.WriteAllText(profile, profileXml);
            engine.SetupWorkflowProfile(profile, "en-US");
            // An unknown reportFormat makes this call throw, as UnknownReportFormatIsRefused
            // expects.
            engine.SetupApplication(applicationPath, sequence, reportPath, reportFormat);
            return engine;
        }

        private static Report ReadXmlReport(string file)
        {
            using (var reader = XmlReader.Create(file))
                return (Report)new XmlSerializer(typeof(Report)).Deserialize(reader);
        }

        private static ReportCheck Check(Report report, string id)
        {
            // Only checks lying directly in a group are searched; Single throws if the id is
            // missing or appears twice.
            return report.Groups.SelectMany(g => g.Elements).OfType<ReportCheck>().Single(c => c.Id == id);
        }

        private static string PdfText(string file)
        {
            // The pages' texts are joined with spaces, and the tests only search them for
            // substrings.
            using (var pdf = PdfDocument.Open(file))
                return string.Join(" ", pdf.GetPages().Select(p => p.Text));
        }

        [Fact]
        public void HtmlReportAndXmlReportOfRunAreZipped()
        {
            var reportPath = NewTempFolder("report");
            // r_use_new_reporting is given as the string "true" and r_keep_raw_xml_reports as a
            // bool. The XML report is read after FinalizeReport below.
            var engine = StartReport(ReportProfile(Rules, NewReporting), reportPath, runtimeVariables: new object[] { "r_use_new_reporting", "true", "r_keep_raw_xml_reports", true });
            engine.RunProfile();
            // With r_compress_to_zip, finalizing writes a zip and stores its path in
            // r_report_zip_file, which is read further down.
            engine.RuntimeData.Reporting.FinalizeReport(new[] { "r_compress_to_zip" });

            var html = File.ReadAllText(engine.RuntimeData.Reporting.GetMainReportFilePath());
            // Failed is the verdict, Error creating PDF is R1's finding and #FF0000 is the level 3
            // colour. >Warning< is the level 2 name taken from the resx, standing in an element of
            // its own.
            Assert.Contains("Failed", html);
            Assert.Contains("Submission checks", html);
            Assert.Contains("Error creating PDF", html);
            Assert.Contains("#FF0000", html);
            Assert.Contains(">Warning<", html);

            var xmlFile = Path.Combine(reportPath, engine.RuntimeData.Reporting.GetMainXmlReportFileName());
            var report = ReadXmlReport(xmlFile);
            // written from the stored report by GenerateXmlReport(...).Serialize()
            Assert.Contains(report.Context, item => item.I18N == "__I18N_RPT_FOLD_ALL");
            // R1's single finding at level 3, the highest level, gives the verdict Failed and a
            // count of 1 at that level.
            Assert.Equal("Failed", report.Results.ReportResultText);
            Assert.Equal(1, report.Results.Severities.Single(s => s.Level == 3).Count);
            Assert.Equal(3, Check(report, "R1").Result.Level);
            Assert.Contains("Error creating PDF", Check(report, "R1").Findings.Subjects.Single().Findings.Single());
            Assert.True(Check(report, "R2").Completed);
            // R2 completes without findings, so it has no subjects at all.
            Assert.Empty(Check(report, "R2").Findings.Subjects);

            var zip = engine.RuntimeData.Get<string>("r_report_zip_file");
            using (var archive = ZipFile.OpenRead(zip))
            {
                var entries = archive.Entries.Select(e => e.FullName).ToList();
                // The zip holds both the XML report and the main HTML report under their file
                // names.
                Assert.Contains(Path.GetFileName(xmlFile), entries);
                Assert.Contains(Path.GetFileName(engine.RuntimeData.Reporting.GetMainReportFilePath()), entries);
            }
        }

        [Fact]
        public void ReportStoredLocallyIsReadBackFromItsXmlOnRestore()
        {
            var firstPath = NewTempFolder("report");
            var first = StartReport(ReportProfile(Rules, NewReporting), firstPath, runtimeVariables: new object[] { "r_use_new_reporting", "true" });
            first.RunProfile();

            // A second run restores the first report (as a resumed job does) without running a rule.
            var secondPath = NewTempFolder("report");
            var second = StartReport(ReportProfile(Rules, NewReporting), secondPath, runtimeVariables: new object[] { "r_use_new_reporting", "true" });
            // RestoreReport reads the first run's report from firstPath. Save then writes it into
            // the new secondPath, although the second engine ran no rule.
            second.RuntimeData.Reporting.RestoreReport(firstPath);
            second.RuntimeData.Reporting.Save();

            var report = ReadXmlReport(Path.Combine(secondPath, second.RuntimeData.Reporting.GetMainXmlReportFileName()));
            Assert.Equal("Failed", report.Results.ReportResultText);
            Assert.Contains("Error creating PDF", Check(report, "R1").Findings.Subjects.Single().Findings.Single());
            Assert.True(Check(report, "R2").Completed);
        }

        [Fact]
        public void ReportStoredInDatabaseIsReadBack()
        {
            // ENTERPRISE_PG, when set, replaces the default local connection string.
            var connectionString = Environment.GetEnvironmentVariable("ENTERPRISE_PG") ?? "Host=127.0.0.1;Username=enterprise;Password=enterprise;Database=enterprise";
            // ReportStorage.sql from the repository runs first. If the database can't be reached,
            // the test fails with the connection string in the message, before any engine starts.
            try
            {
                using (var connection = new NpgsqlConnection(connectionString))
                using (var command = new NpgsqlCommand(File.ReadAllText(Path.Combine(RepoRoot, "059_ZALVAVIAAutomator", "ReportStorage.sql")), connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Assert.Fail("PostgreSQL is not reachable with ENTERPRISE_PG or the default '" + connectionString + "' (see README, reporting database): " + ex.Message);
            }

            // The app setting and the profile setting p_save_results_in_database both take part in
            // sending results to the database.
            Config.AddAppSetting("jobhandler_svc_save_results_in_database", "true");
            // A new job id on each run keeps this run's stored report apart from earlier runs.
            var jobId = Guid.NewGuid().ToString();
            var application = NewTempFolder("application");
            Directory.CreateDirectory(Path.Combine(application, "0001"));
            var profile = ReportProfile(Rules, NewReporting + "<setting name=\"p_save_results_in_database\">true</setting>", "Folder");
            // Both engines get the same job id and connection settings; the
            // ConnectionStringSettings names Npgsql as its provider.
            var variables = new object[] { "r_use_new_reporting", "true", "r_job_id", jobId, "r_reporting_db_connection_string_settings", new ConnectionStringSettings("reporting", connectionString, "Npgsql") };

            var first = StartReport(profile, NewTempFolder("report"), application, "0001", runtimeVariables: variables);
            first.RunProfile();

            // A second engine of the same job runs no rule: its report comes from the database.
            var secondPath = NewTempFolder("report");
            // Same profile, application, sequence and job, but no rule is run and the report
            // folder is new. The report that Save writes can only come from what the first engine
            // stored.
            var second = StartReport(profile, secondPath, application, "0001", runtimeVariables: variables);
            second.RuntimeData.Reporting.Save();

            var report = ReadXmlReport(Path.Combine(secondPath, second.RuntimeData.Reporting.GetMainXmlReportFileName()));
            Assert.Equal("Failed", report.Results.ReportResultText);
            Assert.Contains("Error creating PDF", Check(report, "R1").Findings.Subjects.Single().Findings.Single());

            // The call takes the application's folder name; its text must include the job id and
            // the sequence name 0001 as attributes.
            var sequences = ((IReportingExtensionWithDetails)second.RuntimeData.Reporting).GetAppSequencesFromDatabase(Path.GetFileName(application));
            Assert.Contains("job_id=\"" + jobId + "\"", sequences);
            Assert.Contains("name=\"0001\"", sequences);
        }

        [Fact]
        public void RunSingleRuleGivesSingleRuleReport()
        {
            // A rule run again on its own after a run of the profile.
            var engine = StartReport(ReportProfile(Rules), NewTempFolder("report"));
            engine.RunProfile();
            // Reruns R1 alone after the full run, with false as the second argument. Afterwards
            // the engine's reporting is the single-rule kind.
            var results = engine.RunSingleRule(engine.ProfileData.GetActivity("R1"), false);

            Assert.Equal("WorkflowExtension_Reporting_SingleRule", engine.RuntimeData.Reporting.GetType().Name);
            Assert.Equal(1, results.FindingsCounter);
            // ActivityReport is an XML node; the XPath selects the first finding of the first
            // subject.
            Assert.Contains("Error creating PDF", results.ActivityReport.SelectSingleNode("/findings/subject/finding").InnerText);
        }

        [Fact]
        public void RenderPdfFromXslFo()
        {
            var folder = NewTempFolder("pdfgen");
            var fo = Path.Combine(folder, "in.fo");
            var pdf = Path.Combine(folder, "out.pdf");
            File.WriteAllText(fo, "<fo:root xmlns:fo=\"http://www.w3.org/1999/XSL/Format\"><fo:layout-master-set>" +
                "<fo:simple-page-master master-name=\"p\" page-height=\"29.7cm\" page-width=\"21cm\"><fo:region-body margin=\"2cm\"/></fo:simple-page-master>" +
                "</fo:layout-master-set><fo:page-sequence master-reference=\"p\"><fo:flow flow-name=\"xsl-region-body\">" +
                "<fo:block>Cover letter 0001</fo:block></fo:flow></fo:page-sequence></fo:root>");

            // The FOP configuration comes from the engine's Styles folder, and save_success_to
            // stores the outcome in r_pdf_ok.
            var engine = StartWithProfile(Profile(Rule("R1", RenderPdf, "pdf_file", pdf, "xslfo_file", fo, "fop_config_file", Path.Combine(ConfigPath, "Styles", "fop.xconf"), "save_success_to", "r_pdf_ok")));
            engine.RunProfile();

            Assert.Equal("true", engine.RuntimeData.Get<string>("r_pdf_ok"));
            Assert.Contains("Cover letter 0001", PdfText(pdf));
        }

        [Fact]
        public void PdfRenditionOfReport()
        {
            var reportPath = NewTempFolder("report");
            var engine = StartReport(ReportProfile(Rules), reportPath);
            engine.RunProfile();
            // r_report_generate_pdf writes a PDF beside the XML report, with the same name and a
            // .pdf extension.
            engine.RuntimeData.Reporting.FinalizeReport(new[] { "r_report_generate_pdf" });

            var text = PdfText(Path.Combine(reportPath, Path.ChangeExtension(engine.RuntimeData.Reporting.GetMainXmlReportFileName(), ".pdf")));
            Assert.Contains("Failed", text);
            Assert.Contains("Submission checks", text);
            Assert.Contains("Error creating PDF", text);
        }

        [Fact]
        public void VerdictIsWarningsBelowHighestSeverityAndPassedWithoutFindings()
        {
            var warnings = NewTempFolder("report");
            // R1's severity drops from 3 to 2. With findings only below the highest level, the
            // verdict is Warnings, in the level 2 colour #FFAA00.
            var engine = StartReport(ReportProfile(Rules.Replace("severity=\"3\"", "severity=\"2\"")), warnings);
            engine.RunProfile();
            var report = ReadXmlReport(Path.Combine(warnings, engine.RuntimeData.Reporting.GetMainXmlReportFileName()));
            Assert.Equal("Warnings", report.Results.ReportResultText);
            Assert.Equal("#FFAA00", report.Results.ReportColorTopLevel);

            var passed = NewTempFolder("report");
            // R2 alone reports nothing, so the verdict is Passed and ReportResultOk is true.
            engine = StartReport(ReportProfile(Rule("R2", EscapeJson, "json_string", "a", "save_value_to_variable", "r_escaped")), passed);
            engine.RunProfile();
            report = ReadXmlReport(Path.Combine(passed, engine.RuntimeData.Reporting.GetMainXmlReportFileName()));
            Assert.Equal("Passed", report.Results.ReportResultText);
            Assert.True(report.Results.ReportResultOk);
        }

        [Fact]
        public void UnknownReportFormatIsRefused()
        {
            // ThrowsAny accepts any exception type. The assertion after it needs the message to
            // end with the refused format name.
            var ex = Assert.ThrowsAny<Exception>(() => StartReport(ReportProfile(Rules), NewTempFolder("report"), reportFormat: "Word"));

            Assert.EndsWith("Word", ex.Message);
        }
    }
}
