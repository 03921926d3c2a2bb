/*
 * Writes a faulty profile, and a second profile it links to, into a temp folder. It then runs six
 * verification rules over the faulty one and compares each rule's findings, in report order, with
 * the expected texts. P2 differs from the others: it names a known extension id and an empty
 * profile, and must give no finding.
 */
using System.IO;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.InternalHost;

namespace Enterprise.Tests
{
    public class ProfileVerificationTests
    {
        [Fact]
        public void FaultsOfCheckedProfileAreFindings()
        {
            // The profile to check: severities 1, 3, 3; rule r1 of severity 2 calls an unknown
            // action, depends on a missing rule and names a missing stylesheet; r2 links to an
            // item of the other profile that is not there, r3 to one of another type.
            var folder = NewTempFolder("checked");
            // The linked profile has only group "og" holding rule "or". So r2's link to "x" finds
            // nothing, and r3's link to "og" finds a group while r3 is a rule.
            var other = Path.Combine(folder, "other.xml");
            File.WriteAllText(other, "<profile><group guid=\"og\"><rule guid=\"or\"/></group></profile>");
            var checkedProfile = Path.Combine(folder, "checked.xml");
            File.WriteAllText(checkedProfile,
                "<profile><settings><setting name=\"p_report_stylesheet_main\">missing.xslt</setting></settings>" +
                "<severities><severity level=\"1\"/><severity level=\"3\"/><severity level=\"3\"/></severities><group guid=\"g\">" +
                "<rule guid=\"r1\" severity=\"2\" depends_on=\"nope\"><implementation><meta name=\"id\">{00000000-0000-0000-0000-000000000000}</meta></implementation><report style=\"gone.xslt\"/></rule>" +
                "<rule guid=\"r2\" severity=\"1\" depends_on=\"r1\"><implementation><meta name=\"id\">" + SetValue + "</meta></implementation><report style=\"\"/><linked_to>" + other + "|x</linked_to></rule>" +
                "<rule guid=\"r3\" severity=\"3\" depends_on=\"[*]r2[text]\"><implementation><meta name=\"id\">" + SetValue + "</meta></implementation><report style=\"\"/><linked_to>" + other + "|og</linked_to></rule>" +
                "</group></profile>");

            var engine = Run(ReportProfile(Group("G1", "1",
                Rule("P1", "{90524B61-613C-4329-AE58-F8D3E56E8534}", "meta_id", "", "profile", checkedProfile) +
                Rule("P2", "{90524B61-613C-4329-AE58-F8D3E56E8534}", "meta_id", SetValue, "profile", "") +
                Rule("P3", "{35C50DAA-C1FB-4085-89C6-F776DE566D85}", "profile", checkedProfile) +
                Rule("P4", "{4F2105A2-A9F6-402F-92BC-165EAAF00ADF}", "profile", checkedProfile) +
                Rule("P5", "{9C3364A5-423E-49FD-8486-A6A649730A8C}", "profile", checkedProfile) +
                Rule("P6", "{7C885552-94FF-49A3-AEA2-3A809251BDAA}", "profile", checkedProfile))));

            // Only r1 names an extension id the engine does not know. r2 and r3 use SetValue and
            // are not reported.
            Assert.Equal(new[] { "Unknown Extension Id: {00000000-0000-0000-0000-000000000000}: r1" }, engine.Findings("P1"));
            Assert.Empty(engine.Findings("P2"));
            // Levels 1, 3, 3 give both faults: 3 is repeated, and 2 is missing between 1 and 3.
            // That missing 2 is also why r1's severity is undefined.
            Assert.Equal(new[]
            {
                "Severity Definition: Severities must be unique. Found duplicate value: 3",
                "Severity Definition: Severities must be consecutive (no gaps) and start with 1.",
                "Rule Severity is not defined: 2: r1"
            }, engine.Findings("P3"));
            // Only "nope" is flagged. r2's plain "r1" and r3's decorated "[*]r2[text]" both
            // resolve.
            Assert.Equal(new[] { "Invalid rule guid in depends_on: nope: r1" }, engine.Findings("P4"));
            // One finding comes from r1's report style. The other comes from the profile setting
            // p_report_stylesheet_main, whose finding carries the file name where a rule finding
            // carries a rule guid.
            Assert.Equal(new[] { "Stylesheet not found: gone.xslt: r1", "Stylesheet not found: missing.xslt: missing.xslt" }, engine.Findings("P5"));
            // r2 fails because "x" is not in the other profile. r3 fails because "og" is a group
            // and r3 is a rule.
            Assert.Equal(new[]
            {
                "Invalid LinkedTo reference: Referenced item not found in external profile: r2",
                "Invalid LinkedTo reference: Referenced item type does not match referencing item type.: r3"
            }, engine.Findings("P6"));
        }
    }
}
