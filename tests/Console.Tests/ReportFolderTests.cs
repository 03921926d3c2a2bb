/*
 * Runs the same one-rule profile twice into one report folder with
 * /report_create_date_time_folder:True. The two runs must produce different HTML paths, and each
 * file must exist. Each file must sit one folder below the given report folder.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class ReportFolderTests
    {
        [Fact]
        public void DateTimeFolderGivesEachRunItsOwnReport()
        {
            var profile = Path.Combine(NewTempFolder("profile"), "profile.xml");
            File.WriteAllText(profile, Profile(Rule("R1", "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}", "json_string", "x", "save_value_to_variable", "r_escaped"), "None", ""));
            var report = NewTempFolder("report");

            // Both runs happen inside ToList, in order, before the asserts below read their report
            // paths.
            var reports = Enumerable.Range(0, 2).Select(_ =>
            {
                var run = ConsoleHost.Run("/profile:" + profile, "/report:" + report, "/report_create_date_time_folder:True");
                Assert.True(run.ExitCode == 0, run.Output);
                return run.Lines("Report:").Single().Substring("Report:".Length);
            }).ToList();

            Assert.NotEqual(reports[0], reports[1]);
            foreach (var html in reports)
            {
                Assert.True(File.Exists(html), html);
                // Two steps up from the HTML file must be the report folder, which shows the run's
                // own subfolder sits directly inside it.
                Assert.Equal(report, Path.GetDirectoryName(Path.GetDirectoryName(html)));
            }
        }
    }
}
