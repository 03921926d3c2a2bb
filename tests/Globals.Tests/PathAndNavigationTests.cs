/*
 * Feeds literal inputs to shared helpers for paths, sequences and profile forms, and compares
 * their results.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZALVAVIA.Automator.Globals;

public class PathAndNavigationTests
{
    [Fact]
    public void Paths_TrailingSlashOfTheBase_UncLongPathPrefix_AndAFileInTheApplicationRoot()
    {
        // The trailing slash keeps b a folder of the base, so ../c climbs from b to a and gives
        // C:\a\c.
        Assert.Equal(@"C:\a\c", IO.BuildFullPath1("C:/a/b/", "../c"));

        // Long path support is on only for this call, and finally clears the settings so other
        // tests see none even when the assert fails.
        Config.AddAppSetting("disable_long_path_support", "false");
        try
        {
            Assert.Equal(@"\\server\share\app", IO.RemoveLongPathPrefix(@"\\?\UNC\server\share\app"));
        }
        finally
        {
            Config.ClearAppSettings();
        }

        // A file directly in the application root has no sequence folder, so the result is four
        // question marks.
        Assert.Equal("????", eCTD.GetSequenceFromFilePath(@"c:\app\index.xml", @"c:\app", ""));
    }

    [Fact]
    public void SeverityForms_OfAProfileWithoutResx_KeepTheSeverityOfTheirOwnRule()
    {
        var xProfile = XElement.Parse("<profile><severities><severity level=\"1\" name=\"Low\" /><severity level=\"2\" name=\"High\" /></severities></profile>");
        var xArea = WebAccessHelper.GetSeverityAreaFromProfile(xProfile);
        // Each severity level becomes an option value.
        Assert.Equal(new[] { "1", "2" }, xArea.Descendants("options").Select(o => (string)o.Element("value")));

        var xLow = WebAccessHelper.GetFormFromNode(XElement.Parse("<rule guid=\"{R1}\" severity=\"1\" />"), xArea);
        var xHigh = WebAccessHelper.GetFormFromNode(XElement.Parse("<rule guid=\"{R2}\" severity=\"2\" />"), xArea);
        // Each rule's form selects its own severity level, 1 and 2.
        Assert.Equal(("1", "2"), ((string)xLow.Descendants("controls").Single().Element("value"), (string)xHigh.Descendants("controls").Single().Element("value")));
    }

    [Fact]
    public void GlobalSeverity_OfARuleWhoseNameHasAQuote_WithoutSessionNodes()
    {
        var xGlobalSettings = XElement.Parse("<custom_profile_settings><activity name=\"Patient's leaflet\"><severity>2</severity></activity></custom_profile_settings>");
        var xProfile = XElement.Parse("<profile><group><rule name=\"Patient's leaflet\" guid=\"{R1}\" enabled=\"true\" /></group></profile>");

        // With null session nodes, the merge builds the nodes from the global settings, matching
        // the activity to the rule by a name that contains an apostrophe.
        var xSessionNodes = WebAccessHelper.MergeSessionAndGlobalSettings(null, xGlobalSettings, xProfile);

        var xRule = xSessionNodes.Elements("rule").Single();
        Assert.Equal(("{R1}", "2"), ((string)xRule.Attribute("guid"), (string)xRule.Element("custom_severity_level")));
    }
}
