/*
 * Builds a one-sequence application under the folders Sub/0001 and runs one file-reference rule
 * through the console host. The report goes to a folder named Reports-QA. The test checks the
 * results line and that the HTML report lies in that folder exactly as spelled.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>The console's validation of an application and to a report folder with capital letters.</summary>
    public class PathCaseTests
    {
        private const string ResolveFileReference = "{610FEEDD-DD14-46F9-A091-8E88ED8A2EEC}";

        [Fact]
        public void ApplicationAndReportFoldersWithCapitalLettersKeepTheirCase()
        {
            // The sequence folder itself, not the application folder above it, is passed as
            // /application.
            var sequence = Path.Combine(NewTempFolder("app"), "Sub", "0001");
            Directory.CreateDirectory(Path.Combine(sequence, "m1"));
            File.WriteAllText(Path.Combine(sequence, "index.xml"), "<ectd/>");
            File.WriteAllText(Path.Combine(sequence, "m1", "Cover.pdf"), "%PDF-1.4");
            var profile = Path.Combine(NewTempFolder("profile"), "profile.xml");
            // R1 resolves m1/Cover.pdf against the sequence path and checks that the file exists;
            // severity 1 is the Error level the severities block defines.
            File.WriteAllText(profile, Profile(
                Rule("R1", ResolveFileReference, "file_path", "m1/Cover.pdf", "base_path", "{{r_sequence_path}}", "check_existence", "true",
                    "report_result", "true", "save_result_to", "r_cover", "use_alternate_sequence_folder", "false").Replace("<rule ", "<rule severity=\"1\" "), "eCTD", "")
                .Replace("<settings>", "<severities default_color=\"Green\"><severity level=\"1\" name=\"Error\" reportcolor=\"Red\"/></severities><settings>"));
            var report = Path.Combine(NewTempFolder("report"), "Reports-QA");
            Directory.CreateDirectory(report);

            var run = ConsoleHost.Run("/application:" + sequence, "/profile:" + profile, "/report:" + report);

            Assert.True(run.ExitCode == 0, run.Output);
            // One line starting with "Results:" must read exactly Results:1:0;.
            Assert.Equal("Results:1:0;", run.Lines("Results:").Single());
            var html = run.Lines("Report:").Single().Substring("Report:".Length);
            // Assert.Equal compares the strings exactly, so a lowercased or otherwise changed
            // report folder fails here.
            Assert.Equal(report, Path.GetDirectoryName(html));
            Assert.True(File.Exists(html), run.Output);
        }
    }
}
