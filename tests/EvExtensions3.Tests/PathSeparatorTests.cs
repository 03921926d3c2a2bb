using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>025's checks on paths written with '/'.</summary>
    public class PathSeparatorTests
    {
        [Fact]
        public void ReferencedDocumentsAreFoundBesideSubmissionUnitWrittenWithSlashes()
        {
            var engine = RpsTests.Run(new RpsApplication(), Rule("R1", "{6D733804-E099-4CDF-A7C4-894DECAEB9D4}", "xml_file", "{{r_sequence_path}}/submissionunit.xml",
                "xpath_document", "//xxx:document", "xpath_document_file_ref", "xxx:text/xxx:reference/@value", "xpath_title", "xxx:title/@value", "xpath_id", "xxx:id/@root",
                "xpath_for_progress_info", "xxx:title/@value", "findings_helper", "", "parse_dtd", "false", "database_subject_code", "", "database_item_id", "", "database_item_type", ""));

            Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());
        }
    }
}
