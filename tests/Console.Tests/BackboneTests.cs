/*
 * Runs the console on the second sequence of a two-sequence application and then reads the
 * engine's runtime variables. The profile has two rules on backbones. Its definitions block is
 * spliced in before </profile> so the engine can tell an eCTD index from a study tagging file by
 * file name and root element. The engine is taken from a private static field of eVConsole once
 * the run returns.
 */
using System.IO;
using System.Reflection;
using Xunit;
using eValidatorConsole;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class BackboneTests
    {
        private const string Definitions =
            "<resx><definitions>" +
            "<version id=\"ich_3.2\" versionno=\"3.2\" description=\"eCTD 3.2 index\"><namespace tag=\"ectd\">http://www.ich.org/ectd</namespace><indexfiles>^index\\.xml$</indexfiles>" +
            "<xpath_identify>/ectd:ectd</xpath_identify><definition><file type=\"dtd\" path=\"ich-ectd-3-2.dtd\" checksum=\"\" validation=\"true\"/></definition></version>" +
            "<version id=\"stf_2.2\" versionno=\"2.2\" description=\"ICH study tagging file 2.2\"><namespace tag=\"ectd\">http://www.ich.org/ectd</namespace><indexfiles>stf.*\\.xml$</indexfiles>" +
            "<xpath_identify>/ectd:study</xpath_identify></version>" +
            "</definitions></resx>";

        /// <summary>
        /// The same index serves both sequences except for the operation of its single leaf, which
        /// points at the study tagging file.
        /// </summary>
        private static string Index(string operation) =>
            "<?xml version=\"1.0\"?><ectd:ectd xmlns:ectd=\"http://www.ich.org/ectd\" xmlns:xlink=\"http://www.w3c.org/1999/xlink\" dtd-version=\"3.2\">" +
            "<m5-clinical-study-reports><m5-3-clinical-study-reports><leaf ID=\"stf\" operation=\"" + operation + "\" xlink:href=\"m5/53/stf_study-a.xml\"><title>Study A</title></leaf>" +
            "</m5-3-clinical-study-reports></m5-clinical-study-reports></ectd:ectd>";

        private const string Stf = "<?xml version=\"1.0\"?><ectd:study xmlns:ectd=\"http://www.ich.org/ectd\" dtd-version=\"2.2\"/>";

        [Fact]
        public void ConsoleValidationIdentifiesTheBackbonesOfTheApplication()
        {
            var app = NewTempFolder("app");
            Directory.CreateDirectory(Path.Combine(app, "0000"));
            Directory.CreateDirectory(Path.Combine(app, "0001", "m5", "53"));
            File.WriteAllText(Path.Combine(app, "0000", "index.xml"), Index("new"));
            // Only sequence 0001 uses the capitalised operation New, which the XML error text
            // asserted below quotes.
            File.WriteAllText(Path.Combine(app, "0001", "index.xml"), Index("New"));
            File.WriteAllText(Path.Combine(app, "0001", "m5", "53", "stf_study-a.xml"), Stf);
            var profile = Path.Combine(NewTempFolder("profile"), "profile.xml");
            // R1 stores in r_bad_stf_names the study tagging files whose path does not match the
            // regex. stf_study-a.xml has an underscore where the regex needs stf-, so it is
            // stored. R2 writes its XML errors to r_xml_errors.
            File.WriteAllText(profile, Profile(
                Rule("R1", "{349020AA-2164-4B6E-B22C-5C71EBE34BE3}", "backbones", "stf_2.2", "regex", "/stf-[a-z0-9-]+\\.xml$", "save_results_to", "r_bad_stf_names") +
                Rule("R2", "{C504A5F6-8367-421D-B9F0-3C305D227678}", "backbones", "", "use_delivered_dtd_or_schema", "false", "include_history", "false", "save_errors_to", "r_xml_errors"),
                "eCTD").Replace("</profile>", Definitions + "</profile>"));

            // Only 0001 is validated, yet 0000 is reported below as a previous sequence identified
            // as ich_3.2.
            var run = ConsoleHost.Run("/application:" + Path.Combine(app, "0001"), "/profile:" + profile, "/report:" + NewTempFolder("report"));

            Assert.True(run.ExitCode == 0, run.Output);
            // Reflection reaches the engine the run used, since the field is private and static.
            var engine = (EngineContainer)typeof(eVConsole).GetField("_eVContainer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.EndsWith("stf_study-a.xml", engine.RuntimeData.Get<string>("r_bad_stf_names"));
            var errors = engine.RuntimeData.Get<string>("r_xml_errors");
            Assert.Contains("'New'", errors);
            Assert.Equal("0000#ich_3.2", engine.RuntimeData.Get<string>("r_backbones_found_previous_sequences"));
        }
    }
}
