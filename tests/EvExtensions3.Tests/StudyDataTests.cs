/*
 * Round-trips a SAS transport data set. An XML description is turned into an XPT file, then a
 * value is looked up, the file is converted to CSV and to XML, and the file is validated. Each
 * rule reads the file that an earlier rule in the same profile wrote. Results land in RuntimeData
 * under keys built from the rule ids.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class StudyDataTests
    {
        /// <summary>
        /// Rule guids of the data-set rules; within this class the names Convert and Create hide
        /// the System types of the same name.
        /// </summary>
        private const string GetValue = "{2422623B-6CE4-4745-983C-0747659C3D79}";
        private const string Convert = "{5D62F405-5011-4C85-A522-9FE15BCBC82E}";
        private const string Create = "{A9394B76-E933-4F82-A662-81003A94380C}";
        private const string Validate = "{43E0A5CF-5CCC-40F4-B7BA-D81B32035C37}";

        /// <summary>
        /// Shared creation and modification dates for the file and member metadata.
        /// </summary>
        private const string Date = "<CreationDate>02-01-24 10:00:00</CreationDate><ModificationDate>02-01-24 10:00:00</ModificationDate>";

        /// <summary>
        /// Every column gets Length 8, and callers pass Position 0 and 8, so the two columns follow
        /// one another.
        /// </summary>
        private static string NameStr(string type, int index, string name, int position) =>
            "<NameStr><Type>" + type + "</Type><HashOfName>0</HashOfName><Length>8</Length><Index>" + index + "</Index><Name>" + name + "</Name><Label>" + name +
            "</Label><Format></Format><FormatFieldLength>0</FormatFieldLength><FormatNumberOfDecimals>0</FormatNumberOfDecimals><FormatJustification>Left</FormatJustification>" +
            "<InputFormat></InputFormat><InputFormatLength>0</InputFormatLength><InputFormatDecimals>0</InputFormatDecimals><Position>" + position + "</Position></NameStr>";

        // A data set DM with a character and a numeric column, in the XML form the converter writes.
        private static readonly string DmXml =
            "<XptDocument><Metadata><SasVersion>9.4</SasVersion><OperatingSystem>X64</OperatingSystem>" + Date + "</Metadata>" +
            "<Member Name=\"DM\"><Metadata><IsDataSetCreated>True</IsDataSetCreated><DataSetLabel>Demographics</DataSetLabel><DataSetType></DataSetType>" +
            "<SasVersion>9.4</SasVersion><OperatingSystem>X64</OperatingSystem>" + Date + "</Metadata>" +
            "<NameStrs>" + NameStr("Char", 1, "USUBJID", 0) + NameStr("Numeric", 2, "AGE", 8) + "</NameStrs>" +
            "<Observations><Observation><USUBJID>S1</USUBJID><AGE>42</AGE></Observation><Observation><USUBJID>S2</USUBJID><AGE>37</AGE></Observation></Observations>" +
            "</Member></XptDocument>";

        /// <summary>
        /// Builds a Convert rule whose success and error keys carry the rule id; R3 saves its
        /// success to r_ok_R3.
        /// </summary>
        private static string ConvertRule(string guid, string xpt, string format, string output) =>
            Rule(guid, Convert, "xpt_file", xpt, "output_format", format, "output_file", output, "report_error", "true", "save_success_to", "r_ok_" + guid,
                "save_error_to", "r_error_" + guid, "csv_separator", ",", "only_meta_data", "false", "xml_invalid_character_replacement", "", "save_anything_changed_to", "");

        [Fact]
        public void CreateXptFromXmlThenGetValueConvertToCsvAndXmlAndValidate()
        {
            var dir = NewTempFolder("xpt");
            var xml = Path.Combine(dir, "dm.xml");
            File.WriteAllText(xml, DmXml);
            var xpt = Path.Combine(dir, "dm.xpt");
            // R2 to R5 read the XPT that R1 writes, so R1 is listed first.
            var profile = Profile(
                Rule("R1", Create, "xml_file", xml, "output_file", xpt, "report_error", "true", "save_success_to", "r_ok_R1", "save_error_to", "r_error_R1") +
                Rule("R2", GetValue, "xpt_file", xpt, "search_column_name", "USUBJID", "search_column_value", "S2", "value_column", "AGE", "report_error", "true",
                    "save_error_to", "r_error_R2", "save_success_to", "r_ok_R2", "save_value_to", "r_age", "concat_char", "", "xml_invalid_character_replacement", "",
                    "replace_invalid_xml_characters", "false", "save_anything_changed_to", "", "search_member_name", "DM") +
                ConvertRule("R3", xpt, "csv", Path.Combine(dir, "dm.csv")) +
                ConvertRule("R4", xpt, "xml", Path.Combine(dir, "dm-out.xml")) +
                Rule("R5", Validate, "xpt_file", xpt, "report_error", "true", "save_success_to", "r_ok_R5", "save_error_to", "r_error_R5", "only_meta_data", "false"));
            var engine = StartWithProfile(Profile(profile));
            engine.RunProfile();

            Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());
            // Row S2 has AGE 37.
            Assert.Equal("37", engine.RuntimeData.Get<string>("r_age"));
            // Character values come back padded to the column length 8, so S1 is followed by six
            // spaces; numbers are written unpadded.
            Assert.Equal(new[] { "USUBJID,AGE", "S1      ,42", "S2      ,37" }, File.ReadAllLines(Path.Combine(dir, "dm.csv")));
            Assert.Contains("<Observation><USUBJID>S1</USUBJID><AGE>42</AGE></Observation>", File.ReadAllText(Path.Combine(dir, "dm-out.xml")));
            // r_ok_R5 holds a boolean true, while the failure in the next test is stored as the
            // string false, so each is compared in its own type.
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_R5"));
        }

        [Fact]
        public void ConvertToUnknownFormatGivesFinding()
        {
            // dm.xpt does not exist here and json is not an accepted output_format; the finding
            // text names json.
            var engine = StartWithProfile(Profile(ConvertRule("R1", "dm.xpt", "json", "dm.json")));
            engine.RunProfile();

            Assert.Contains("json", ((FindingsReport)engine.RuntimeData.Reporting).Findings("R1").Single().Text);
            Assert.Equal("false", engine.RuntimeData.Get<object>("r_ok_R1"));
        }

        [Fact]
        public void XmlWrittenWithMetaDataOnlyCreatesXptAgain()
        {
            var dir = NewTempFolder("xpt");
            var xml = Path.Combine(dir, "dm.xml");
            File.WriteAllText(xml, DmXml);
            var xpt = Path.Combine(dir, "dm.xpt");
            var metaXml = Path.Combine(dir, "dm-meta.xml");
            // R2 writes only the metadata, and R3 must still create an XPT from that output.
            var engine = StartWithProfile(Profile(
                Rule("R1", Create, "xml_file", xml, "output_file", xpt, "report_error", "true", "save_success_to", "r_ok_R1", "save_error_to", "r_error_R1") +
                Rule("R2", Convert, "xpt_file", xpt, "output_format", "xml", "output_file", metaXml, "report_error", "true", "save_success_to", "r_ok_R2",
                    "save_error_to", "r_error_R2", "csv_separator", ",", "only_meta_data", "true", "xml_invalid_character_replacement", "", "save_anything_changed_to", "") +
                Rule("R3", Create, "xml_file", metaXml, "output_file", Path.Combine(dir, "dm-meta.xpt"), "report_error", "true", "save_success_to", "r_ok_R3",
                    "save_error_to", "r_error_R3")));
            engine.RunProfile();

            Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());
            // Metadata-only output keeps an empty Observations element.
            Assert.Contains("<Observations />", File.ReadAllText(metaXml));
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_R3"));
        }
    }
}
