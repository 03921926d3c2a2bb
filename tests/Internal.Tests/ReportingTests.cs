/*
 * Checks that report-building actions leave their marks in the report XML and in runtime
 * variables. Each fact builds one profile with InternalHost's ReportProfile and Group helpers and
 * runs it with Run. It then reads the report through XPath and the variables through Var and
 * Findings.
 */
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.InternalHost;

namespace Enterprise.Tests
{
    public class ReportingTests
    {
        [Fact]
        public void RulesWriteContextFindingsPanelsProgressSeverityTextsAndUrlToReport()
        {
            // One group of ten rules. After the group, ReportProfile takes i18n name/value pairs:
            // i18n_greeting is Hello and i18n_greeting_to is Hello {0}.
            var engine = Run(ReportProfile(Group("G1", "1",
                    Rule("R1", "{23F23A7E-6E81-48B8-AF93-68E3AE510391}", "i18n", "__I18N_STUDY", "value", "Study 42") +
                    Rule("R2", "{D37DD038-E6F1-4B98-8C36-C092F7F6A15E}", "rule_guid", "", "subject", "Dossier", "findings_counter_update", "1", "finding", "Leaf missing", "save_success_to", "r_update") +
                    Rule("R3", "{B74ABD44-69B3-411F-B602-163AA2756BB5}", "panel_id", "p1", "parent_panel_id", "", "title", "Summary", "is_expanded", "true", "from_xml", "", "save_success_to", "r_panel") +
                    Rule("R4", "{B4461562-7609-41B9-A400-1272893AB82B}", "panel_id", "p1", "section_id", "s1", "title", "Counts", "header", "Kind", "from_xml", "", "save_success_to", "r_section") +
                    Rule("R5", "{7AC12821-8BCA-4C06-8B21-F630DBC1BBDB}", "section_id", "s1", "item", "Leaves", "item_2", "7", "border_top", "false", "save_success_to", "r_items") +
                    Rule("R6", "{03944344-FE1B-4BF1-A77D-B42CD0FC420A}", "progress_percent", "42.5", "progress_text", "Half way", "progress_step_text", "", "progress_step_percent", "", "anchor_lower", "", "anchor_upper", "", "save_success_to", "r_progress") +
                    Rule("R7", "{19C62709-25BD-4B8C-83F2-31F87A7F4356}", "activity_guid", "R2", "severity", "3", "save_success_to", "r_severity") +
                    Rule("R8", "{E069B30F-ADA1-4DF7-AED1-506B60942058}", "i18n", "i18n_greeting", "save_result_to", "r_text") +
                    Rule("R9", "{6E107324-7403-441B-9197-BDE59FB5C6DC}", "i18n", "i18n_greeting_to|World", "save_result_to", "r_formatted") +
                    Rule("R10", "{D59C8E0D-7547-4206-9A7C-C5E5923D4662}", "file", "/srv/reports/Run 1/report.html", "save_result_to", "r_url")),
                "i18n_greeting", "Hello", "i18n_greeting_to", "Hello {0}"),
                e =>
                {
                    // Set before the run, so R10 can turn a file under the app pool path into a
                    // URL under the app pool URL.
                    e.RuntimeData.Set("r_app_pool_path", "/srv/reports");
                    e.RuntimeData.Set("r_app_pool_url", "http://host/reports");
                });
            var report = engine.ReportXml();

            // R1's context item is found by its i18n key and holds the value it was given.
            Assert.Equal("Study 42", report.SelectSingleNode("/*/context/item[@i18n='__I18N_STUDY']").InnerText);
            // R2's finding is written as subject: finding.
            Assert.Equal(new[] { "Dossier: Leaf missing" }, engine.Findings("R2"));
            // R7 sets severity 3 on R2, and the report records it as R2's result level.
            Assert.Equal("3", report.SelectSingleNode("//check[id='R2']/result/@level").Value);
            Assert.Equal("Summary", report.SelectSingleNode("//panel[@id='p1']/title").InnerText);
            // Joins the section title, the table header and the first data row's two cells. R4
            // supplies the title and header, R5 the row.
            Assert.Equal("Counts|Kind|Leaves|7", string.Join("|", report.SelectSingleNode("//panel[@id='p1']/section[@id='s1']/title").InnerText,
                report.SelectSingleNode("//section[@id='s1']/table/tr/th").InnerText, report.SelectSingleNode("//section[@id='s1']/table/tr[2]/td[1]").InnerText, report.SelectSingleNode("//section[@id='s1']/table/tr[2]/td[2]").InnerText));
            // Every rule with save_success_to reports success.
            foreach (var v in new[] { "r_update", "r_panel", "r_section", "r_items", "r_progress", "r_severity" })
                Assert.Equal("true", engine.Var(v).ToLower());
            // R6's percent and text are copied into the progress info variables.
            Assert.Equal("42.5", engine.Var("r_progress_info_percent"));
            Assert.Equal("Half way", engine.Var("r_progress_info_text"));
            Assert.Equal("Hello", engine.Var("r_text"));
            // The text after | fills {0}, giving Hello World.
            Assert.Equal("Hello World", engine.Var("r_formatted"));
            Assert.Equal("http://host/reports/run 1/report.html", engine.Var("r_url"));
        }

        [Fact]
        public void EnabledRootGroupsTakeTheirProfilePlaceInTheReport()
        {
            const string ChangeStatus = "{061BFC9A-6200-4EDB-9E08-4EB40A5B4C52}";
            // Works only while Group writes enabled="true" as an exact attribute string.
            string Disabled(string group) => group.Replace("enabled=\"true\"", "enabled=\"false\"");
            // G0 and G2 start disabled. R1 and R2 in G1 enable them, G0 after its place in the
            // profile has passed.
            var engine = Run(ReportProfile(
                Disabled(Group("G0", "0", Rule("R0", SetValue, "variable", "r_g0", "value", "x", "regex", ""))) +
                Group("G1", "1",
                    Rule("R1", ChangeStatus, "item_guid", "G0", "is_enabled", "true", "is_visible", "", "save_success_to", "r_g0_on", "save_error_to", "r_g0_error") +
                    Rule("R2", ChangeStatus, "item_guid", "G2", "is_enabled", "true", "is_visible", "", "save_success_to", "r_g2_on", "save_error_to", "r_g2_error")) +
                Disabled(Group("G2", "2", Rule("R3", SetValue, "variable", "r_g2", "value", "x", "regex", ""))) +
                Group("G3", "3", Rule("R4", SetValue, "variable", "r_g3", "value", "x", "regex", ""))));
            var report = engine.ReportXml();

            Assert.Equal("true", engine.Var("r_g0_on"));
            Assert.Equal("true", engine.Var("r_g2_on"));
            // The report lists the root groups in profile order, G0|G1|G2|G3, not in the order
            // they were enabled.
            Assert.Equal("G0|G1|G2|G3", string.Join("|", report.SelectNodes("/*/group/id").Cast<System.Xml.XmlNode>().Select(n => n.InnerText)));
        }

        [Fact]
        public void EnablingAnEnabledCheckStillSetsItsVisibilityInTheReport()
        {
            const string ChangeStatus = "{061BFC9A-6200-4EDB-9E08-4EB40A5B4C52}";
            // R0 is already enabled when R1 enables it again and asks for it to be hidden.
            var engine = Run(ReportProfile(Group("G1", "1",
                Rule("R0", SetValue, "variable", "r_r0", "value", "x", "regex", "") +
                Rule("R1", ChangeStatus, "item_guid", "R0", "is_enabled", "true", "is_visible", "false", "save_success_to", "r_r0_hidden", "save_error_to", "r_r0_error"))));

            Assert.Equal("true", engine.Var("r_r0_hidden"));
            // The visible attribute is still written false, so setting a check's current enabled
            // state does not skip the visibility change.
            Assert.Equal("false", engine.ReportXml().SelectSingleNode("//check[id='R0']/@visible").Value);
        }
    }
}
