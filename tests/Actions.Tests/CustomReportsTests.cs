/*
 * End-to-end tests for custom reports. A chain of rules that all use report id C1 creates the
 * report, adds context, a panel, a section and items, then closes it. The tests then check the
 * result variables, the findings, and the HTML file written next to custom.xml using the
 * stylesheet. The second test runs through a profile that sets a limit of one panel per page, and
 * checks that a second panel still succeeds and that a repeated section is rendered once.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class CustomReportsTests
    {
        /// <summary>
        /// Each constant is passed as the second argument of Rule; its name says which report step
        /// it drives in these tests.
        /// </summary>
        private const string Create = "{6CB28F76-8826-45BC-BCC5-40C1D7267372}";
        private const string Context = "{D98DFEB4-AE47-4394-9132-7268C8437861}";
        private const string Panel = "{9C71CFA6-6188-4206-B448-060219A257B5}";
        private const string Section = "{834D6AF3-D988-4BEC-8C41-043A94EC1AE6}";
        private const string Items = "{77A04C71-D685-43DE-BE0A-20E35F93D4A7}";
        private const string Close = "{5DEE0C94-7BC1-4842-89E5-046D43EFF2A4}";

        /// <summary>
        /// The stylesheet renders each context item as a "name=value" paragraph, each panel title
        /// as h1, each section title as h2, and every cell of a table row as td, so the asserts can
        /// look for those exact tags.
        /// </summary>
        private const string Stylesheet =
            "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"html\"/>" +
            "<xsl:template match=\"/eValidatorReport\"><html><body>" +
            "<xsl:for-each select=\"context/item\"><p><xsl:value-of select=\"@name\"/>=<xsl:value-of select=\".\"/></p></xsl:for-each>" +
            "<xsl:for-each select=\"//panel\"><h1><xsl:value-of select=\"title\"/></h1>" +
            "<xsl:for-each select=\"section\"><h2><xsl:value-of select=\"title\"/></h2><table>" +
            "<xsl:for-each select=\"table/tr\"><tr><xsl:for-each select=\"*\"><td><xsl:value-of select=\".\"/></td></xsl:for-each></tr></xsl:for-each>" +
            "</table></xsl:for-each></xsl:for-each></body></html></xsl:template></xsl:stylesheet>";

        [Fact]
        public void CustomReportIsBuiltAndSavedAsXmlAndHtml()
        {
            var dir = NewTempFolder("custom-report");
            File.WriteAllText(Path.Combine(dir, "style.xsl"), Stylesheet);
            File.WriteAllText(Path.Combine(dir, "data.xml"), "<data><total>42</total></data>");
            var report = Path.Combine(dir, "custom.xml");

            // The rules run in order. R5's second column mixes literal text with an XPath read
            // from data.xml, which should give "Sum: 42". R6 names the unknown report NOPE, so its
            // error path is exercised while C1 is still built and closed by R7.
            var engine = Run(
                Rule("R1", Create, "file_path", report, "file_path_stylesheet", Path.Combine(dir, "style.xsl"), "report_id", "C1", "save_success_to", "r_created") +
                Rule("R2", Context, "report_id", "C1", "i18n", "ctx_product", "name", "Product", "value", "Tablets") +
                Rule("R3", Panel, "report_id", "C1", "panel_id", "P1", "title", "Documents") +
                Rule("R4", Section, "report_id", "C1", "panel_id", "P1", "section_id", "S1", "title", "Files", "header", "Name", "header2", "Total") +
                Rule("R5", Items, "report_id", "C1", "section_id", "S1", "item", "a.pdf", "item2", "[text]Sum: [xpath]/data/total[file]" + Path.Combine(dir, "data.xml"), "save_success_to", "r_items") +
                Rule("R6", Panel, "report_id", "NOPE", "panel_id", "P2", "title", "Lost", "report_errors", "true", "save_errors_to", "r_panel_error") +
                Rule("R7", Close, "report_id", "C1"));

            // The two success variables are compared in different letter case, exactly as each
            // action stores them.
            Assert.Equal("true", engine.Var("r_created"));
            Assert.Equal("True", engine.Var("r_items"));
            Assert.Contains("Report not found", engine.Var("r_panel_error"));
            Assert.Contains("Report not found", engine.FindingText("R6"));

            // Whitespace between tags is removed so the Contains checks do not depend on how the
            // HTML output is indented.
            var html = Regex.Replace(File.ReadAllText(Path.Combine(dir, "custom.html")), @">\s+<", "><");
            Assert.Contains("Product=Tablets", html);
            Assert.Contains("<h1>Documents</h1>", html);
            Assert.Contains("<h2>Files</h2>", html);
            // The section headers appear as ordinary cells in the first row of the table.
            Assert.Contains("<td>Name</td><td>Total</td>", html);
            Assert.Contains("<td>a.pdf</td><td>Sum: 42</td>", html);
        }

        [Fact]
        public void PanelBeyondThePageLimitOpensTheNextPageAndASectionIsAddedOnce()
        {
            var dir = NewTempFolder("custom-report-pages");
            File.WriteAllText(Path.Combine(dir, "style.xsl"), Stylesheet);
            var report = Path.Combine(dir, "custom.xml");

            // The profile settings turn off the run's own report and allow one panel per page, so
            // P2 must go onto a new page. R4 and R5 add the same section S1 twice.
            var engine = StartWithProfile(Profile(
                Rule("R1", Create, "file_path", report, "file_path_stylesheet", Path.Combine(dir, "style.xsl"), "report_id", "C1") +
                Rule("R2", Panel, "report_id", "C1", "panel_id", "P1", "title", "First") +
                Rule("R3", Panel, "report_id", "C1", "panel_id", "P2", "title", "Second", "save_success_to", "r_second", "save_errors_to", "r_second_error") +
                Rule("R4", Section, "report_id", "C1", "panel_id", "P2", "section_id", "S1", "title", "Files", "header", "Name") +
                Rule("R5", Section, "report_id", "C1", "panel_id", "P2", "section_id", "S1", "title", "Files", "header", "Name") +
                Rule("R6", Close, "report_id", "C1"),
                "None", "<setting name=\"p_create_report\">false</setting><setting name=\"p_max_panels_per_page\">1</setting>"));
            // StartWithProfile only prepares the engine; the rules run here.
            engine.RunProfile();

            Assert.Equal("true", engine.Var("r_second"));
            // Null means the error variable was never written.
            Assert.Null(engine.Var("r_second_error"));
            var html = Regex.Replace(File.ReadAllText(Path.Combine(dir, "custom.html")), @">\s+<", "><");
            Assert.Contains("<h1>Second</h1>", html);
            // The repeated section must appear once, not once for each rule that added it.
            Assert.Single(Regex.Matches(html, "<h2>Files</h2>"));
        }
    }
}
