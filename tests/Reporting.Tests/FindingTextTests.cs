/*
 * Runs small profiles with the List Variables action or a transition check into the HTML report,
 * then reads back the rows of R1's finding subjects from the report's XML. RunToReport builds the
 * profile with a single severity and sets up the workflow and the application. Only after that
 * setup does it set the test's runtime variables, then it runs the profile and deserializes the
 * main XML report into the Report contract. The tests check that findings sharing or repeating
 * values are all kept, that an application path in backslash form is cut from a finding, and the
 * wording of a transition finding.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Xunit;
using ZALVAVIA.Automator;
using Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class FindingTextTests
    {
        private const string ListVariables = "{3F4821DD-89F4-458F-8687-0D406F838C72}";
        /// <summary>
        /// One severity, at level 1; RunToReport inserts it by text replacement just in front of
        /// the profile's settings element.
        /// </summary>
        private const string Severities = "<severities default_color=\"Green\"><severity level=\"1\" name=\"Error\" reportcolor=\"Red\"/></severities>";

        /// <summary>Runs the rules into the HTML report (059; with newReporting from its report storage) and gives the rows of each finding subject of R1.</summary>
        private static string[][] RunToReport(string rules, string applicationPath, bool newReporting, params string[] runtimeVariables)
        {
            var engine = Start();
            // Set on the new engine before the profile and the application are set up.
            engine.RuntimeData.Set("r_use_new_reporting", newReporting);
            var profile = Path.Combine(NewTempFolder("profile"), "profile.xml");
            // An empty applicationPath gives the format "None" and any other path "Folder". Only
            // new reporting adds the main stylesheet setting.
            File.WriteAllText(profile, Profile(rules, applicationPath == "" ? "None" : "Folder", newReporting ? "<setting name=\"p_report_stylesheet_main\">eValidatorMainReport.xslt</setting>" : "").Replace("<settings>", Severities + "<settings>"));
            engine.SetupWorkflowProfile(profile, "en-US");
            var reportPath = NewTempFolder("report");
            engine.SetupApplication(applicationPath, "", reportPath, "HTML");
            // The variables come as name/value pairs. The i + 1 bound skips a trailing name that
            // has no value.
            for (int i = 0; i + 1 < runtimeVariables.Length; i += 2)
                engine.RuntimeData.Set(runtimeVariables[i], runtimeVariables[i + 1]);
            engine.RunProfile();

            using (var reader = XmlReader.Create(Path.Combine(reportPath, engine.RuntimeData.Reporting.GetMainXmlReportFileName())))
            {
                var report = (Report)new XmlSerializer(typeof(Report)).Deserialize(reader);
                // R1 can sit directly in a group or inside a loop, which appears as a ReportGroup
                // within the group, so both levels are searched. Single throws unless exactly one
                // check has the id R1.
                var check = report.Groups.SelectMany(g => g.Elements.OfType<ReportGroup>().SelectMany(loop => loop.Elements).Concat(g.Elements)).OfType<ReportCheck>().Single(c => c.Id == "R1");
                // Each subject becomes one array of its finding strings, in report order.
                return check.Findings.Subjects.Select(s => s.Findings.ToArray()).ToArray();
            }
        }

        [Fact]
        public void FindingsSharingOneRowAreBothReported()
        {
            // "List Variables" (050) reports each variable as one finding: its name and its value.
            var rows = RunToReport(Rule("R1", ListVariables, "filter", "^r_pdf_version_"), "", false,
                "r_pdf_version_a", "1.4", "r_pdf_version_b", "1.4");

            // Both variables share the value 1.4, and both name/value pairs still appear, one
            // after the other, in the only subject.
            Assert.Equal(new[] { "r_pdf_version_a", "1.4", "r_pdf_version_b", "1.4" }, rows.Single());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FindingWhoseRowsStoodOnlyApartIsReported_AnExactRepeatOnce(bool newReporting)
        {
            // Two passes of a loop list (r_a, r_c), (r_b, B), (r_c, B): the third one's rows stood
            // before, but never together; the second pass repeats all three.
            var rows = RunToReport("<loop guid=\"L1\" id=\"1.1\" name=\"Twice\" foreach=\"1|2\" initrule=\"R0\">" +
                Rule("R0", "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}", "json_string", "x").Replace("<rule ", "<rule loopinit=\"true\" ") +
                Rule("R1", ListVariables, "filter", "^r_[abc]$") + "</loop>", "", newReporting, "r_a", "r_c", "r_b", "B", "r_c", "B");

            // Runtime values: r_a = "r_c", r_b = "B", r_c = "B". The first subject must hold all
            // six strings in order, under both reporting modes.
            Assert.Equal(new[] { "r_a", "r_c", "r_b", "B", "r_c", "B" }, rows.First());
        }

        [Fact]
        public void ApplicationPathInBackslashFormIsCutFromFindings()
        {
            var application = Path.Combine(NewTempFolder("Apps"), "MyApp");
            Directory.CreateDirectory(Path.Combine(application, "0001"));
            // Replace turns every '/' of the temp path into '\', so the value is in backslash form
            // on any platform.
            var rows = RunToReport(Rule("R1", ListVariables, "filter", "^r_file$"), application, false,
                "r_file", application.Replace('/', '\\') + "\\0001\\index.xml");

            // The application folder and its following separator are removed, which leaves the
            // part below it.
            Assert.Equal(new[] { "r_file", "0001\\index.xml" }, rows.Single());
        }

        [Fact]
        public void TransitionFindingShowsBackboneAndSequence()
        {
            // 020's transition check: sequence 0000 used the later backbone ich_4.0.
            var rows = RunToReport(Rule("R1", "{570D9FFB-EF8C-46DD-898B-E31B7FDBEE99}", "check_transition_for", "ich_"), "", false,
                "r_backbones_found_current_sequence", "ich_3.2", "r_backbones_found_previous_sequences", "0000#ich_4.0");

            // The previous sequences are given as sequence#backbone, here 0000#ich_4.0. The result
            // is one subject holding one finding, with the text shown.
            Assert.Equal("Backbone ich_4.0(?) was already used in sequence 0000", rows.Single().Single());
        }
    }
}
