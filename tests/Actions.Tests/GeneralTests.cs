/*
 * Tests for the general actions. Each test runs a list of rules, where later rules can read
 * earlier results through {{name}}, and then checks the stored variables, the findings per rule,
 * and the files on disk. The cases cover date math, regex matching and setting, numeric modifiers,
 * Base64, variable listing, file and folder checks, writing and deleting files, symbolic links,
 * and date defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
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
            // V3 to V5 chain through r_set, V10 and V11 through r_b64, and V13 and V14 create and
            // then remove r_gone. V15 runs last so that it sees r_hours and r_plain.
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

            // The rule passes a Windows zone id while the expected value uses the IANA id of the
            // same zone, which relies on the lookup accepting either form.
            var berlin = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin"));
            Assert.Equal(berlin.AddDays(1).ToString("yyyy-MM-dd"), engine.Var("r_date"));
            Assert.Equal("true", engine.Var("r_date_ok"));
            // 2024-01-01 00:00 to 2024-01-02 06:00 is 24 + 6 = 30 hours.
            Assert.Equal("30", engine.Var("r_hours"));
            // \d+ matches 123 and 456, which are joined with "+" and then given the "#" prefix.
            Assert.Equal("#123+456", engine.Var("r_set"));
            Assert.Equal("True", engine.Var("r_check"));
            // ^\d+$ cannot match because the value starts with "#"; with report_finding on, this
            // miss gives exactly one finding for V5.
            Assert.Equal("False", engine.Var("r_check2"));
            Assert.Single(engine.Report().Findings("V5"));
            // The value is compared as a boxed object, so 41 + 1 must be stored as an int, not as
            // a string or a long.
            Assert.Equal(42, engine.RuntimeData.Get<object>("r_int"));
            // "1,5" parsed under de-DE is 1.5, and 1.5 × 3 = 4.5, stored as a double.
            Assert.Equal(4.5, engine.RuntimeData.Get<object>("r_double"));
            Assert.Equal("r_xml_", engine.Var("r_xml"));
            Assert.Equal("<a>1</a>", engine.Var("r_xml_"));
            Assert.True(Guid.TryParse(engine.Var("r_guid"), out _));
            // "hello" encodes to "aGVsbG8=", which V11 decodes back into r_plain.
            Assert.Equal("aGVsbG8=", engine.Var("r_b64"));
            Assert.Equal("hello", engine.Var("r_plain"));
            // In "a.b(c)" the expected value escapes only the parentheses; the dot stays as it is.
            Assert.Equal("a.b\\(c\\)", engine.Var("r_regex"));
            Assert.Null(engine.Var("r_gone"));
            // Only r_hours and r_plain match the anchored filter. Each becomes a sorted
            // "name=value" line ending in Environment.NewLine.
            Assert.Equal("r_hours=30" + Environment.NewLine + "r_plain=hello" + Environment.NewLine, engine.Var("r_list"));
            // The first data item of each V15 finding is the variable name.
            Assert.Equal(new[] { "r_hours", "r_plain" }, engine.Report().Findings("V15").Select(f => f.Data[0]));
        }

        [Fact]
        public void FileAndFolderActionsCheckWriteAndDelete()
        {
            // The folder holds three .txt files, one of them starting with a dot, plus a 2048-byte
            // log file and an empty subfolder.
            var dir = NewTempFolder("files");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "Version: 1.2");
            File.WriteAllText(Path.Combine(dir, "b.log"), new string('x', 2048));
            File.WriteAllText(Path.Combine(dir, "Bad Name.txt"), "");
            File.WriteAllText(Path.Combine(dir, ".hidden.txt"), "");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            var a = Path.Combine(dir, "a.txt");
            var output = Path.Combine(dir, "out.txt");

            // F3's list asks for a.txt and c.txt, and only a.txt exists. F7 expects checksums that
            // cannot match, one of them an unset variable. F10's syntax pattern accepts only
            // lowercase letters and dots in the last path segment. F13 to F15 write out.txt, read
            // it back and delete it.
            var engine = Run(
                Rule("F1", "{196CFC86-D816-4B0E-8D72-A143CF753423}", "path", dir, "filter", "\\.txt$", "check_mode", "files_in_folder", "check_type", "3", "save_count_to", "r_count") +
                Rule("F2", "{6B147705-79F9-419A-B66C-8076D4A7AC1E}", "path", dir, "filter", "^sub$", "check_mode", "single_folder", "check_type", "1", "save_result_to", "r_folder") +
                Rule("F3", "{009BEAE8-2A7D-4DCA-9153-22B6490FBF10}", "path", dir, "file_list", "^a\\.txt$,^c\\.txt$", "check_type", "1", "save_success_to", "r_content_ok") +
                Rule("F4", "{CDEF3524-5032-47D4-9F11-EF9697DC2E05}", "file", a, "regex_for_content", "\\d\\.\\d", "save_result_to", "r_version") +
                Rule("F5", "{CDEF3524-5032-47D4-9F11-EF9697DC2E05}", "file", Path.Combine(dir, "missing.txt"), "regex_for_content", ".*", "save_result_to", "r_missing") +
                Rule("F6", "{834933BC-186F-4FD2-9392-D3197EB13EB1}", "path", dir, "file_sizes", "log=1,100", "filter", "", "check_mode", "files_in_folder") +
                Rule("F7", "{91E7173A-0DD7-4E95-AF7B-550B017F0329}", "file", a, "expected_checksums", "0123,{{r_nope}}", "save_checksum_to", "r_md5", "save_result_to", "r_md5_ok") +
                Rule("F8", "{A92D6C6D-CDA9-4DF5-BD01-7F44CFE8F6A6}", "path", dir, "filter", "", "check_mode", "files_in_folder", "property", "Hidden", "match_mode", "positive", "save_result_to_var", "r_hidden", "hide_results", "true") +
                Rule("F9", "{33C3C45C-AC25-4812-8A38-1C9646B16639}", "path", dir, "filter", "", "check_mode", "files_recursively") +
                Rule("F10", "{F5AB3EC1-0589-4642-B9F8-7FFE378FE37F}", "path", dir, "filter", "\\.txt$", "check_mode", "files_in_folder", "syntax", "(^|[\\\\/])[a-z.]+$", "cut_off_finding", dir) +
                Rule("F11", "{DD658E37-CC7F-4A45-A6FD-C584B318E692}", "path", dir, "filter", "", "check_mode", "folders_recursively", "save_result_to", "r_empty") +
                Rule("F12", "{F6CDE35A-72C9-47C8-AFF8-0F94E660C160}", "path", a, "save_success_to", "r_writable") +
                Rule("F13", "{31ED659C-293F-4A4B-9A26-2CD54804CDC3}", "value", "written", "save_to_file", output, "encoding", "utf-8", "save_success_to", "r_written", "save_error_to", "") +
                Rule("F14", "{CDEF3524-5032-47D4-9F11-EF9697DC2E05}", "file", output, "regex_for_content", "^written$", "save_success_to", "r_read_back", "save_result_to", "") +
                Rule("F15", "{15BE0DA3-91FA-4021-809B-299A873F4DC9}", "path", output, "save_success_to", "r_deleted"));

            // a.txt, "Bad Name.txt" and .hidden.txt all end in .txt, which gives 3.
            Assert.Equal("3", engine.Var("r_count"));
            Assert.Equal(Path.Combine(dir, "sub"), engine.Var("r_folder"));
            // The missing c.txt fails F3 and is named in its finding.
            Assert.Equal("false", engine.Var("r_content_ok"));
            Assert.Contains("c.txt", engine.FindingText("F3"));
            Assert.Equal("1.2", engine.Var("r_version"));
            // A missing file stores "[?]" and also gives a finding that names the file.
            Assert.Equal("[?]", engine.Var("r_missing"));
            Assert.Contains("missing.txt", engine.FindingText("F5"));
            // Only b.log is reported, its 2048 bytes shown as 2.00 KB.
            Assert.Contains("b.log: 2.00 KB", engine.FindingText("F6"));
            Assert.Single(engine.Report().Findings("F6"));
            Assert.Equal("False", engine.Var("r_md5_ok"));
            // The expected checksum is the lowercase hex of the MD5 of a.txt, two digits per byte.
            Assert.Equal(string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(a)).Select(b => b.ToString("x2"))), engine.Var("r_md5"));
            Assert.Contains("0123", engine.FindingText("F7"));
            // On Unix, .NET reports names starting with a dot as Hidden, so .hidden.txt is the
            // only match.
            Assert.Equal(Path.Combine(dir, ".hidden.txt"), engine.Var("r_hidden"));
            Assert.Empty(engine.Report().Findings("F9"));
            // "Bad Name.txt" fails the syntax check because of its capital letters and space;
            // a.txt and .hidden.txt pass, hence a single finding.
            Assert.Contains("Bad Name.txt", engine.FindingText("F10"));
            Assert.Single(engine.Report().Findings("F10"));
            // sub is the only folder in the tree, and it is empty.
            Assert.Equal(Path.Combine(dir, "sub"), engine.Var("r_empty"));
            // The result is stored as a bool, not as the text "true".
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_writable"));
            Assert.Equal("true", engine.Var("r_written"));
            Assert.Equal("true", engine.Var("r_read_back"));
            Assert.Equal("true", engine.Var("r_deleted"));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void SymbolicLinkIsCreatedAndResolved()
        {
            // S1 places the link in a folder "new" that does not exist yet, which
            // create_folder_structure has to create. S2 to S4 then query a link, a plain file and
            // a missing path.
            var dir = NewTempFolder("links");
            var target = Path.Combine(dir, "target.txt");
            File.WriteAllText(target, "t");
            // the action takes the link's folder up to the last backslash
            var link = Path.Combine(dir, "new") + "\\link.txt";

            var engine = Run(
                Rule("S1", "{25570407-0056-4149-8351-BD9CF3F7F1A5}", "target", target, "path", link, "create_folder_structure", "true", "save_success_to", "r_created", "save_error_to", "", "report_error", "true") +
                Rule("S2", "{318CA067-4372-4B02-96CE-D896AB0B495A}", "path", link, "save_target_path_to", "r_target", "save_success_to", "r_is_link", "save_error_to", "") +
                Rule("S3", "{318CA067-4372-4B02-96CE-D896AB0B495A}", "path", target, "save_target_path_to", "", "save_success_to", "r_plain_is_link", "save_error_to", "") +
                Rule("S4", "{318CA067-4372-4B02-96CE-D896AB0B495A}", "path", Path.Combine(dir, "none.txt"), "save_target_path_to", "", "save_success_to", "r_none", "save_error_to", "r_none_error", "report_error", "true"));

            // S1 and S2 store bools, which are read as objects; r_none is read through Var as
            // text.
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_created"));
            // Reading through the link returns the target's content.
            Assert.Equal("t", File.ReadAllText(Path.Combine(dir, "new", "link.txt")));
            Assert.Equal(target, engine.Var("r_target"));
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_is_link"));
            // A plain file is not a link, so S3 stores false.
            Assert.Equal(false, engine.RuntimeData.Get<object>("r_plain_is_link"));
            Assert.Equal("false", engine.Var("r_none"));
            Assert.NotEmpty(engine.Var("r_none_error"));
            // The missing path with report_error gives one finding and a non-empty error text.
            Assert.Single(engine.Report().Findings("S4"));
        }

        [Fact]
        public void DateActionsWithoutFormatUseYearMonthDay()
        {
            // Without a format, D1 writes today's local date and D2 parses plain dates; 2024-01-01
            // to 2024-01-03 is 2 days.
            var engine = Run(
                Rule("D1", "{9751DF14-96D8-4FD6-8B45-CCAA442D0867}", "variable", "r_date", "save_success_to", "", "save_error_to", "", "report_error", "true") +
                Rule("D2", "{87612D83-B255-4D32-B39E-F910EF1E1D30}", "date1", "2024-01-01", "date2", "2024-01-03", "result_time_unit", "d", "save_result_to", "r_days", "save_success_to", "", "save_error_to", "r_days_error", "report_error", "true"));

            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), engine.Var("r_date"));
            Assert.Equal("2", engine.Var("r_days"));
            // With report_error on, an empty finding list proves that neither rule failed.
            Assert.Empty(engine.Report().Findings("D1"));
            Assert.Empty(engine.Report().Findings("D2"));
        }

        [Fact]
        public void FileSizeContentAndExistenceChecksTakeTheirUsualInput()
        {
            var dir = NewTempFolder("file-checks");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "b.log"), new string('x', 2048));

            // C1 gives lower and upper size limits for *.txt files only. C3 uses "*" as its check
            // type.
            var engine = Run(
                Rule("C1", "{F2421D09-CB90-4908-96FE-4E0ABFA44B60}", "path", dir, "file_sizes_from", "*.txt=0", "file_sizes_to", "*.txt=100", "filter", "", "check_mode", "files_in_folder") +
                Rule("C2", "{CDEF3524-5032-47D4-9F11-EF9697DC2E05}", "file", Path.Combine(dir, "a.txt"), "regex_for_content", "^abc$", "max_read", "100", "save_success_to", "r_content_ok", "save_result_to", "") +
                Rule("C3", "{196CFC86-D816-4B0E-8D72-A143CF753423}", "path", dir, "check_mode", "files_in_folder", "check_type", "*", "save_count_to", "r_all"));

            // a.txt holds 3 bytes, shown as ".00 KB"; b.log does not match *.txt, hence a single
            // finding.
            Assert.Contains("a.txt: .00 KB", engine.FindingText("C1"));
            Assert.Single(engine.Report().Findings("C1"));
            Assert.Equal("true", engine.Var("r_content_ok"));
            // With "*", both files in the folder are counted.
            Assert.Equal("2", engine.Var("r_all"));
        }
    }
}
