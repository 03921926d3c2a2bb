/*
 * Runs one rule for each of the four PowerShell actions in a single profile and checks how each
 * fails when PowerShell cannot run. The hosted actions, R1 and R2, give a not-available message
 * that goes into their error variables and their findings. The other two, R3 and R4, give a
 * finding whose text names powershell.exe.
 */
using System.Linq;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// 057 through the engine. PowerShell does not run here: the hosted actions reach the
    /// System.Management.Automation stand-in, which reports that PowerShell is not available; the
    /// process actions find no powershell.exe to start.
    /// </summary>
    public class PowerShellTests
    {
        private const string HostedSimplified = "{48ED6090-9C45-4F09-A832-76BD383DFB3F}";
        private const string Hosted = "PS-2";
        private const string Simplified = "{4880BC64-4D8F-4923-B8BB-2C332C0207E7}";
        private const string Process = "PS-1";

        [Fact]
        public void EachPowerShellActionReportsThatPowerShellIsNotAvailable()
        {
            // R2 and R4 set no report_error, yet each still has exactly one finding, as the Single
            // calls below require.
            var engine = StartWithProfile(Profile(
                Rule("R1", HostedSimplified, "script", "Get-Date", "report_error", "true", "save_error_to", "r_error1", "save_success_to", "r_ok1") +
                Rule("R2", Hosted, "ev_script_file", "check.ps1", "save_error_to", "r_error2") +
                Rule("R3", Simplified, "script", "Get-Date", "report_error", "true", "save_success_to", "r_ok3") +
                Rule("R4", Process, "ev_script_file", "check.ps1")));
            engine.RunProfile();
            var report = (FindingsReport)engine.RuntimeData.Reporting;

            const string notAvailable = "PowerShell is not available on this machine: cannot run 'Import-Module'.";
            Assert.Equal(notAvailable, engine.RuntimeData.Get<string>("r_error1"));
            // save_success_to stores the outcome as the text False, so a failed run is recorded
            // rather than left unset.
            Assert.Equal("False", engine.RuntimeData.Get<string>("r_ok1"));
            Assert.Contains(notAvailable, report.Findings("R1").Single().Data);
            Assert.Equal(notAvailable, engine.RuntimeData.Get<string>("r_error2"));
            Assert.Contains(notAvailable, report.Findings("R2").Single().Data);

            Assert.Equal("False", engine.RuntimeData.Get<string>("r_ok3"));
            // R3 and R4 are checked on the finding's Text, while R1 and R2 were checked on its
            // Data.
            foreach (var rule in new[] { "R3", "R4" })
                Assert.Contains("powershell.exe", report.Findings(rule).Single().Text);
        }
    }
}
