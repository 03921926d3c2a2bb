/*
 * Covers the Excel and Word actions through the engine. Each Excel profile starts with OpenNew,
 * which creates the workbook with sheet S1. Every later rule passes the same file_path, and that
 * path identifies the loaded workbook: the last Excel test shows that a path never opened gives an
 * error. Results are checked in saved variables or by reading parts straight out of the saved
 * package with Part. Word tests build a small document with the Open XML SDK in NewDocument and
 * then step through it, close it or flatten it to text. Results saved as XML land in a variable
 * named after save_result_to with a trailing underscore.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// 055 through the engine: Excel (EPPlus) on workbooks the profile makes, Word (Open XML SDK)
    /// on a document the test makes.
    /// </summary>
    public class OfficeTests
    {
        /// <summary>
        /// Action identifiers passed to Rule. RemoveImage is declared only inside the test that
        /// uses it.
        /// </summary>
        private const string Open = "{800F787D-04CC-4DA3-8A92-325229140BCE}";
        private const string Save = "{E9CE0FE3-314C-4114-8925-FA9B76295456}";
        private const string Close = "{BB4FE381-93DC-4952-98F7-C708809C01C1}";
        private const string AddSheet = "{0455C5F9-9E77-4A4D-98AC-9DAA9D986FA5}";
        private const string RemoveSheet = "{6CCAB1A5-878C-47E0-ABDD-98B24DC6F37B}";
        private const string ToXml = "{E4A87A7C-D1FE-43DC-8F88-108BCFB9C9AF}";
        private const string GetCell = "{F22CEB2F-D91D-4C35-A17B-A379C7DDCE01}";
        private const string SetCell = "{9B19BDA4-4A8F-4576-80CF-B64DA48F2C65}";
        private const string GetFont = "{EBED4897-B6AE-4E3C-A114-0E360849CFAE}";
        private const string GetStyle = "{B9F6A92D-649B-43D9-8015-29A8DB22BF7A}";
        private const string SetStyle = "{FE838F26-6F94-4D30-99D7-0DE7A4636B40}";
        private const string Segment = "{BEB6603C-8D57-49F5-BEEC-03EDBBB959AF}";
        private const string Merge = "{9027D8EC-BA16-4102-B1C5-DE116837796C}";
        private const string AddImage = "{F516ABFA-83AC-40CA-A540-F0EDAF8A37DB}";
        private const string WordOpen = "{B1C3059E-8BD7-417C-97F2-6A55FBA49E51}";
        private const string WordNext = "{B72A79EA-8E23-4336-8E17-A0D4B186D5A3}";
        private const string WordClose = "{92A1A331-B916-4D0B-AC57-268D826CD80B}";
        private const string WordText = "{DA17EB47-7A5C-4B3A-940A-F1C44088808F}";

        /// <summary>
        /// Joins the rule strings into one profile, runs it to completion and returns the engine
        /// for inspection.
        /// </summary>
        private static EngineContainer Run(params string[] rules)
        {
            var engine = StartWithProfile(Profile(string.Concat(rules)));
            engine.RunProfile();
            return engine;
        }

        /// <summary>
        /// An unset variable gives null, and any other value is compared as its ToString text.
        /// </summary>
        private static string Var(EngineContainer engine, string name) => engine.RuntimeData.Get<object>(name, null)?.ToString();

        /// <summary>
        /// Each call makes a new temp folder and returns a path whose file does not exist yet, so
        /// OpenNew has to create it.
        /// </summary>
        private static string NewWorkbook() => Path.Combine(NewTempFolder("excel"), "book.xlsx");

        /// <summary>
        /// Opens a new workbook with one sheet "S1" (the first rule of each Excel profile).
        /// </summary>
        private static string OpenNew(string file) => Rule("O", Open, "file_path", file, "create_if_not_exists", "true", "worksheet", "S1");

        /// <summary>
        /// An .xlsx file is a zip package, so a part such as xl/workbook.xml can be read as text
        /// directly. Reading happens after a Save rule has written the file.
        /// </summary>
        private static string Part(string file, string name)
        {
            using (var zip = ZipFile.OpenRead(file))
            using (var reader = new StreamReader(zip.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ExcelOpenSaveCloseAndReopen()
        {
            var file = NewWorkbook();
            // The workbook is saved and closed, then opened again without create_if_not_exists, so
            // r_a1 can only be "hello" if the saved file was reloaded from disk.
            var engine = Run(
                OpenNew(file),
                Rule("R1", SetCell, "file_path", file, "worksheet", "S1", "address", "A1", "value", "hello"),
                Rule("R2", Save, "file_path", file),
                Rule("R3", Close, "file_path", file),
                Rule("R4", Open, "file_path", file, "save_success_to", "r_reopened"),
                Rule("R5", GetCell, "file_path", file, "worksheet", "S1", "address", "A1", "save_result_to", "r_a1"),
                Rule("R6", Close, "file_path", file, "save_success_to", "r_closed"));

            Assert.True(File.Exists(file));
            Assert.Equal("True", Var(engine, "r_reopened"));
            Assert.Equal("hello", Var(engine, "r_a1"));
            Assert.Equal("True", Var(engine, "r_closed"));
        }

        [Fact]
        public void ExcelCellsTakeFormulasAndRichTextSegments()
        {
            var file = NewWorkbook();
            // row and column are 1-based, so row 1 column 1 is A1. B1's formula gives 20*2+2 = 42
            // once calculate_formulas is set. R4 and R5 add two formatted pieces of text to C1 one
            // after another.
            var engine = Run(
                OpenNew(file),
                Rule("R1", SetCell, "file_path", file, "worksheet", "S1", "row", "1", "column", "1", "value", "20"),
                Rule("R2", SetCell, "file_path", file, "worksheet", "S1", "row", "1", "column", "2", "value", "=A1*2+2", "calculate_formulas", "true"),
                Rule("R3", GetCell, "file_path", file, "worksheet", "S1", "address", "B1", "save_result_to", "r_b1"),
                Rule("R4", Segment, "file_path", file, "worksheet", "S1", "address", "C1", "text", "bold ", "is_bold", "true"),
                Rule("R5", Segment, "file_path", file, "worksheet", "S1", "address", "C1", "text", "plain", "font_color", "#FF00FF00"),
                Rule("R6", GetCell, "file_path", file, "worksheet", "S1", "address", "C1", "save_result_to", "r_c1", "save_rich_text_to", "r_rich"));

            Assert.Equal("42", Var(engine, "r_b1"));
            // The plain cell value joins the segments in the order they were added.
            Assert.Equal("bold plain", Var(engine, "r_c1"));
            // The rich text XML sits under r_rich_ and keeps each segment's text and font colour.
            var rich = Var(engine, "r_rich_");
            Assert.Contains("<Text>bold </Text>", rich);
            Assert.Contains("<FontColor>#FF00FF00</FontColor>", rich);
        }

        [Fact]
        public void ExcelSheetsAreAddedAndRemoved()
        {
            var file = NewWorkbook();
            // Adding S2 a second time must fail. Removing S1 afterwards leaves S2 as the only
            // sheet when the workbook is saved.
            var engine = Run(
                OpenNew(file),
                Rule("R1", AddSheet, "file_path", file, "worksheet", "S2"),
                Rule("R2", AddSheet, "file_path", file, "worksheet", "S2", "save_success_to", "r_again", "save_error_to", "r_again_error"),
                Rule("R3", RemoveSheet, "file_path", file, "worksheet", "S1"),
                Rule("R4", Save, "file_path", file));

            Assert.Equal("false", Var(engine, "r_again"));
            // The error text names the duplicate sheet.
            Assert.Contains("already contains a worksheet named \"S2\"", Var(engine, "r_again_error"));
            var workbook = Part(file, "xl/workbook.xml");
            Assert.Contains("name=\"S2\"", workbook);
            Assert.DoesNotContain("name=\"S1\"", workbook);
        }

        [Fact]
        public void ExcelToXmlListsTheFilledCells()
        {
            var file = NewWorkbook();
            var xmlFile = Path.Combine(Path.GetDirectoryName(file), "book.xml");
            // clean_cell_values trims " y  z " and collapses its inner spaces, giving "y z".
            var engine = Run(
                OpenNew(file),
                Rule("R1", SetCell, "file_path", file, "worksheet", "S1", "address", "A1", "value", "x"),
                Rule("R2", SetCell, "file_path", file, "worksheet", "S1", "address", "B3", "value", " y  z "),
                Rule("R3", ToXml, "file_path", file, "clean_cell_values", "true", "save_result_to", "r_xml", "save_result_to_file", xmlFile));

            // Only filled cells appear. Row 2 has none and is left out, and B3 becomes row id 3,
            // column 2.
            const string expected = "<root><sheet name=\"S1\"><row id=\"1\"><item column=\"1\">x</item></row><row id=\"3\"><item column=\"2\">y z</item></row></sheet></root>";
            // r_xml holds only the name of the variable with the XML, and the same XML is also
            // written to xmlFile.
            Assert.Equal("r_xml_", Var(engine, "r_xml"));
            Assert.Equal(expected, Var(engine, "r_xml_"));
            Assert.Equal(expected, XDocument.Load(xmlFile).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void ExcelCellStyleIsSetAndRead()
        {
            var file = NewWorkbook();
            // The colour FF0000 is given without an alpha channel and Blue by name. The border is
            // set on the top edge only.
            var engine = Run(
                OpenNew(file),
                Rule("R1", SetStyle, "file_path", file, "worksheet", "S1", "address", "A1", "background_color", "FF0000", "font_color", "Blue", "border_style", "Thin", "border", "Top", "horizontal_alignment", "Center", "wrap_text", "true"),
                Rule("R2", GetStyle, "file_path", file, "worksheet", "S1", "address", "A1", "save_result_to", "r_style"),
                Rule("R3", GetFont, "file_path", file, "worksheet", "S1", "address", "A1", "save_result_to", "r_font"));

            var style = Var(engine, "r_style_");
            // Colours come back as #AARRGGBB with alpha FF, so FF0000 reads as #FFFF0000 and Blue
            // as #FF0000FF.
            Assert.Contains("<BackgroundColor>#FFFF0000</BackgroundColor>", style);
            // The style XML is indented, so the expected line break is normalised to
            // Environment.NewLine.
            Assert.Contains("<Top>\n      <Style>Thin</Style>".Replace("\n", Environment.NewLine), style);
            Assert.Contains("<HorizontalAlignment>Center</HorizontalAlignment>", style);
            Assert.Contains("<WrapText>true</WrapText>", style);
            Assert.Contains("<FontColor>#FF0000FF</FontColor>", Var(engine, "r_font_"));
        }

        [Fact]
        public void ExcelCellsAreMerged()
        {
            var file = NewWorkbook();
            Run(
                OpenNew(file),
                Rule("R1", Merge, "file_path", file, "worksheet", "S1", "address", "A1:B2"),
                Rule("R2", Save, "file_path", file));

            // The merged range appears as a mergeCell entry in the first sheet's saved XML.
            Assert.Contains("<mergeCell ref=\"A1:B2\"", Part(file, "xl/worksheets/sheet1.xml"));
        }

        [Fact]
        public void ExcelImageIsAdded()
        {
            var file = NewWorkbook();
            var image = Path.Combine(Path.GetDirectoryName(file), "logo.png");
            // An 8 by 4 bitmap saved as PNG is enough image data for the action to embed.
            using (var bitmap = new Bitmap(8, 4))
                bitmap.Save(image, ImageFormat.Png);
            var engine = Run(
                OpenNew(file),
                Rule("R1", AddImage, "file_path", file, "worksheet", "S1", "address", "B2", "image_path", image, "image_id", "logo", "size_width", "40", "size_height", "20", "save_success_to", "r_added"),
                Rule("R2", Save, "file_path", file));

            Assert.Equal("True", Var(engine, "r_added"));
            using (var zip = ZipFile.OpenRead(file))
                Assert.Contains(zip.Entries, e => e.FullName.StartsWith("xl/media/"));
            // image_id becomes the drawing's name attribute, which is how a later rule can refer
            // to the same image.
            Assert.Contains("name=\"logo\"", Part(file, "xl/drawings/drawing1.xml"));
        }

        [Fact]
        public void ExcelMissingFileGivesFinding()
        {
            var file = Path.Combine(NewTempFolder("excel"), "missing.xlsx");
            // Without create_if_not_exists, a missing file cannot be opened.
            var engine = Run(Rule("R1", Open, "file_path", file, "report_error", "true", "save_success_to", "r_ok"));

            Assert.Equal("false", Var(engine, "r_ok"));
            // The finding text contains the missing file's full path.
            Assert.Contains(((FindingsReport)engine.RuntimeData.Reporting).Findings("R1"), f => f.Text.Contains(file));
        }

        [Fact]
        public void ExcelBadRichTextAndImageOfUnloadedWorkbookGiveErrors()
        {
            const string RemoveImage = "{1CF59BFC-6FB8-4FA4-9095-DF87B27BEE15}";
            var file = NewWorkbook();
            // R1 gives rich_text XML that does not hold segments. R2 works on a workbook path no
            // rule has opened. Both must fail without stopping the profile.
            var engine = Run(
                OpenNew(file),
                Rule("R1", SetCell, "file_path", file, "worksheet", "S1", "address", "A1", "rich_text", "<notsegments/>", "save_success_to", "r_rich", "save_error_to", "r_rich_error"),
                Rule("R2", RemoveImage, "file_path", Path.Combine(Path.GetDirectoryName(file), "other.xlsx"), "worksheet", "S1", "image_id", "logo", "save_success_to", "r_removed", "save_error_to", "r_removed_error"));

            Assert.Equal("false", Var(engine, "r_rich"));
            Assert.NotEmpty(Var(engine, "r_rich_error"));
            Assert.Equal("false", Var(engine, "r_removed"));
            Assert.NotEmpty(Var(engine, "r_removed_error"));
        }

        /// <summary>
        /// A document with a heading, a paragraph and a one-cell table, its style definitions and
        /// settings.
        /// </summary>
        private static string NewDocument()
        {
            var file = Path.Combine(NewTempFolder("word"), "doc.docx");
            using (var document = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = document.AddMainDocumentPart();
                // The style part defines Heading1 so that limit_to_style can match the first
                // paragraph by its style id.
                main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new Style { Type = StyleValues.Paragraph, StyleId = "Heading1" });
                main.AddNewPart<DocumentSettingsPart>().Settings = new Settings();
                // The second paragraph is split over two runs, which lets the tests check that
                // runs are joined. The table holds one cell with one paragraph.
                main.Document = new Document(new Body(
                    new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "Heading1" }), new Run(new Text("Title"))),
                    new Paragraph(new Run(new Text("First ")), new Run(new Text("line"))),
                    new Table(new TableRow(new TableCell(new Paragraph(new Run(new Text("Cell"))))))));
            }
            return file;
        }

        [Fact]
        public void WordParagraphsAreReadOneByOne()
        {
            var file = NewDocument();
            // Each WordNext call reads the next block of the body, and the fourth call finds
            // nothing left.
            var engine = Run(
                Rule("R1", WordOpen, "file_path", file, "save_success_to", "r_opened"),
                Rule("R2", WordNext, "file_path", file, "save_result_to", "r_p1"),
                Rule("R3", WordNext, "file_path", file, "save_result_to", "r_p2"),
                Rule("R4", WordNext, "file_path", file, "save_result_to", "r_p3"),
                Rule("R5", WordNext, "file_path", file, "save_success_to", "r_more"),
                Rule("R6", WordClose, "file_path", file, "save_success_to", "r_closed"));

            Assert.Equal("True", Var(engine, "r_opened"));
            Assert.Contains("<text>Title</text>", Var(engine, "r_p1_"));
            // Both runs of the second paragraph come back as one text, First line.
            Assert.Contains("<text>First line</text>", Var(engine, "r_p2_"));
            var cell = Var(engine, "r_p3_");
            Assert.Contains("<text>Cell</text>", cell);
            // The third block is the table. Its cell text comes back together with a table
            // element.
            Assert.Contains("<table>", cell);
            // A WordNext call past the last block saves false as its success value.
            Assert.Equal("false", Var(engine, "r_more"));
            Assert.Equal("True", Var(engine, "r_closed"));
        }

        [Fact]
        public void WordDocumentWithMalformedHyperlinkOpensAfterTheUriIsFixed()
        {
            var file = NewDocument();
            // The SDK only accepts a well-formed URI, so a valid external relationship is added
            // first and its target is swapped in the raw part below.
            using (var document = WordprocessingDocument.Open(file, true))
                document.MainDocumentPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/image", new Uri("http://example.com/ok"));
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Update))
            {
                var rels = zip.GetEntry("word/_rels/document.xml.rels");
                string xml;
                using (var reader = new StreamReader(rels.Open()))
                    xml = reader.ReadToEnd();
                // Deleting and recreating the entry replaces its content completely with the
                // edited text.
                rels.Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("word/_rels/document.xml.rels").Open()))
                    writer.Write(xml.Replace("http://example.com/ok", "http://exa mple:port"));
            }
            var engine = Run(Rule("R1", WordOpen, "file_path", file, "save_success_to", "r_opened", "save_external_references_to", "r_refs"));

            Assert.Equal("True", Var(engine, "r_opened"));
            // The document still opens, and the unparsable target is reported under a fixed error
            // marker instead of its original text.
            Assert.Equal("error://invalid-uri/", Var(engine, "r_refs"));
        }

        [Fact]
        public void WordDocumentToText()
        {
            var file = NewDocument();
            // R1 flattens the whole document and R2 keeps only paragraphs with the Heading1 style.
            var engine = Run(
                Rule("R1", WordText, "file_path", file, "save_result_to", "r_all"),
                Rule("R2", WordText, "file_path", file, "save_result_to", "r_headings", "limit_to_style", "Heading1"));

            // Texts are joined with no separator between paragraphs or the table cell.
            Assert.Equal("TitleFirst lineCell", Var(engine, "r_all"));
            Assert.Equal("Title", Var(engine, "r_headings"));
        }
    }
}
