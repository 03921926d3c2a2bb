/*
 * Tests the console's configuration update. An update server on a loopback port offers a zipped
 * package holding a changed copy of an installed profile; the update profile installs it, and a
 * later console run uses the changed profile. The update is driven through private members of
 * eVConsole reached by reflection. The test sets IsUpdateRunning, puts the engine into the static
 * field, runs the update profile through StartValidation, and polls IsUpdateRunning for up to a
 * minute. The server and the update cache are cleaned up in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using eValidatorConsole;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class ConfigurationUpdateTests
    {
        /// <summary>
        /// A rule action id used by the installed profile, which the package copy replaces.
        /// </summary>
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        [Fact]
        public void UpdateInstallsTheConfigurationPackageAndTheRunGoesOn()
        {
            // the installed profile, and a package (a zip of config/ files) holding its next
            // version, whose rule names no loaded action: a finding of severity 2
            var profile = Path.Combine(ConfigPath, "Profiles", "update_test.xml");
            // Adds severities 1 and 2 ahead of the settings, so the result line counts findings
            // per level.
            File.WriteAllText(profile, Profile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), settings: "")
                .Replace("<settings>", "<severities default_color=\"Green\"><severity level=\"1\" name=\"Error\" reportcolor=\"Red\"/><severity level=\"2\" name=\"Warning\" reportcolor=\"Orange\"/></severities><settings>"));
            var package = NewTempFolder("package");
            Directory.CreateDirectory(Path.Combine(package, "Profiles"));
            // The package copy swaps the action id and gives every rule severity 2. It is also the
            // text the installed profile must equal after the update.
            var updated = File.ReadAllText(profile).Replace(EscapeJson, "{00000000-0000-0000-0000-000000000000}").Replace("<rule ", "<rule severity=\"2\" ");
            File.WriteAllText(Path.Combine(package, "Profiles", "update_test.xml"), updated);
            var zipFile = Path.Combine(NewTempFolder("zip"), "package.zip");
            ZipUnzip.ZipFiles(package, zipFile, "", null);
            // The zip's bytes are held in memory and served for any path ending in package.zip.
            var zip = File.ReadAllBytes(zipFile);

            // Binding to port 0 and stopping again yields a free port for the update server URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/updates/";
            listener.Stop();
            var config = Path.Combine(ConfigPath, "update.config");
            // A copy of system.config with the update server URL added to appSettings.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(ConfigPath, "system.config")).Replace("<appSettings>", "<appSettings><add key=\"update_server_url\" value=\"" + url + "\"/>"));
            // Any other request gets the update description, whose download URL points back at
            // this server's package.zip.
            var server = Serve(url, request => request.Url.AbsolutePath.EndsWith("package.zip") ? zip :
                Encoding.UTF8.GetBytes("{\"ConfigurationUpdate\":{\"Version\":\"2024.2\",\"DownloadUrl\":\"" + url + "package.zip\"}}"));
            try
            {
                // DoStuff with /update after the licence check: the update server offers the
                // package, and the update profile runs on the update cache with its address
                ConsoleHost.Configure("/config:" + config, "/update:auto", "/report:" + NewTempFolder("report"));
                // Blocks on the check; its result carries the download URL passed to the update
                // profile below.
                var updates = UpdateProfileUtils.CheckForUpdates(EngineContainer.LicenseData.LicenseType.ToString(), eVConsole.UpdateProfilesTo).Result;
                var isUpdateRunning = typeof(eVConsole).GetProperty("IsUpdateRunning", BindingFlags.Static | BindingFlags.NonPublic);
                // Set before the run; the loop below waits for it to turn false again.
                isUpdateRunning.SetValue(null, true);
                eVConsole.ApplicationPath = UpdateProfileUtils.GetApplicationPath();
                var updateProfile = Path.Combine(ConfigPath, "Profiles", "Profile_ConfigurationUpdate.xml");
                var engine = Start();
                engine.SetupValidationProfile(updateProfile, "en-US");
                typeof(eVConsole).GetField("_eVContainer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, engine);
                // The download URL goes in as r_profile_update_location_overwrite, so the update
                // profile fetches the package from the test server.
                Assert.True((bool)typeof(eVConsole).GetMethod("StartValidation", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { updateProfile, "", new Dictionary<string, string> { { "r_profile_update_location_overwrite", updates.ConfigurationUpdate.DownloadUrl } } }));
                var until = DateTime.Now.AddMinutes(1);
                while ((bool)isUpdateRunning.GetValue(null) && DateTime.Now < until)
                    Thread.Sleep(100);

                Assert.Equal(updated, File.ReadAllText(profile));
                var run = ConsoleHost.Run("/config:" + config, "/profile:" + profile, "/report:" + NewTempFolder("report"));
                Assert.True(run.ExitCode == 0, run.Output);
                // Severity 1 has no findings and severity 2 has one, from the changed rule.
                Assert.Equal("Results:1:0;2:1;", run.Lines("Results:").Single());
            }
            finally
            {
                // Runs even when an assertion fails, so the listener and the cached update do not
                // carry over into later tests.
                server.Close();
                UpdateProfileUtils.CleanupUpdateCache();
            }
        }
    }
}
