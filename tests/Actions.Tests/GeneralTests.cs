using System;
using System.IO;
using System.Linq;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class GeneralTests
    {
        [Fact]
        public void VariableActionsSetCheckAndRemoveVariables()
        {
            var engine = Run(
                Rule("V1", "{9751DF14-96D8-4FD6-8B45-CCAA442D0867}", "variable", "r_date", "format", "yyyy-MM-dd", "add_days", "1", "time_zone", "W. Europe Standard Time", "save_success_to", "r_date_ok", "save_error_to", "", "report_error", "true") +
                Rule("V2", "{87612D83-B255-4D32-B39E-F910EF1E1D30}", "date1", "2024-01-01 00:00", "date2", "2024-01-02 06:00", "format", "yyyy-MM-dd HH:mm", "result_time_unit", "h", "save_result_to", "r_hours", "save_success_to", "", "save_error_to", "", "report_error", "true") +
                Rule("V3", "{F17195AD-44F0-4B71-B1F9-4ED579C79877}", "variable", "r_set", "value", "Order 123 and 456", "regex", "\\d+", "match_all", "true", "match_all_concat", "+", "prefix", "#") +
                Rule("V4", "{21587436-B58E-44DE-86C9-9C92C3012655}", "variable", "{{r_set}}", "value_regex", "^#\\d+\\+\\d+$", "save_success_to", "r_check", "save_match_to", "", "report_finding", "true") +
                Rule("V5", "{21587436-B58E-44DE-86C9-9C92C3012655}", "variable", "{{r_set}}", "value_regex", "^\\d+$", "save_success_to", "r_check2", "save_match_to", "", "report_finding", "true") +
                Rule("V6", "{C7364E2E-0B84-4C2D-A303-FDD135A9CA17}", "variable", "r_int", "value", "41", "regex", "", "modificator", "ADD:1") +
                Rule("V7", "{D32A3089-0FEB-4607-99EF-79BC4CAF8D47}", "variable", "r_double", "value", "1,5", "regex", "", "culture", "de-DE", "modificator", "MUL:3") +
                Rule("V8", "{79855043-4752-4E6C-A6FB-26436F37122C}", "variable", "r_xml", "value", "<a>1</a>") +
                Rule("V9", "{006AB8D9-97D5-441A-871A-F088CD78B332}", "save_to", "r_guid") +
                Rule("V10", "{2D6F2866-7D1F-42E2-A7D3-D37EF7D17184}", "text", "hello", "path", "", "encoding", "", "save_to_file", "", "save_to_variable", "r_b64", "save_success_to", "", "save_error_to", "") +
                Rule("V11", "{77C82FDB-AD53-4611-AF45-19CE408C7E0C}", "text", "{{r_b64}}", "path", "", "encoding", "", "save_to_file", "", "save_to_variable", "r_plain", "save_success_to", "", "save_error_to", "") +
                Rule("V12", "{82318FDB-0F10-4511-8539-7FFD1DBC0655}", "variable", "r_regex", "value", "a.b(c)") +
                Rule("V13", "{F17195AD-44F0-4B71-B1F9-4ED579C79877}", "variable", "r_gone", "value", "x", "regex", "") +
                Rule("V14", "{A97E81E4-4571-426C-9024-0CBAF48483A8}", "variable", "r_gone") +
                Rule("V15", "{3F4821DD-89F4-458F-8687-0D406F838C72}", "filter", "^r_(hours|plain)$", "save_to_var", "r_list"));

            var berlin = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"));
            Assert.Equal(berlin.AddDays(1).ToString("yyyy-MM-dd"), engine.Var("r_date"));
            Assert.Equal("true", engine.Var("r_date_ok"));
            Assert.Equal("30", engine.Var("r_hours"));
            Assert.Equal("#123+456", engine.Var("r_set"));
            Assert.Equal("True", engine.Var("r_check"));
            Assert.Equal("False", engine.Var("r_check2"));
            Assert.Single(engine.Report().Findings("V5"));
            Assert.Equal(42, engine.RuntimeData.Get<object>("r_int"));
            Assert.Equal(4.5, engine.RuntimeData.Get<object>("r_double"));
            Assert.Equal("r_xml_", engine.Var("r_xml"));
            Assert.Equal("<a>1</a>", engine.Var("r_xml_"));
            Assert.True(Guid.TryParse(engine.Var("r_guid"), out _));
            Assert.Equal("aGVsbG8=", engine.Var("r_b64"));
            Assert.Equal("hello", engine.Var("r_plain"));
            Assert.Equal("a.b\\(c\\)", engine.Var("r_regex"));
            Assert.Null(engine.Var("r_gone"));
            Assert.Equal("r_hours=30" + Environment.NewLine + "r_plain=hello" + Environment.NewLine, engine.Var("r_list"));
            Assert.Equal(new[] { "r_hours", "r_plain" }, engine.Report().Findings("V15").Select(f => f.Data[0]));
        }
    }
}
