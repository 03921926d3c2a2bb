using Xunit;
using static Enterprise.Tests.EctdApp;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>012's lookups on paths written with '/'.</summary>
    public class PathSeparatorTests
    {
        [Fact]
        public void LeafIdIsFoundByHrefWrittenWithSlashes()
        {
            var app = new EctdApp();
            app.Sequence("0000", AuRegional("0000", "0000"), new Leaf(M23, "qos", "m2/23-qos/quality-overall-summary.pdf"));
            // Same rule GUID as GetLeafIdByHref in GeneralTests, but every path mixes
            // r_sequence_path with '/' separators.
            var engine = app.Run("0000",
                Rule("R1", "{277C1337-FCD1-4031-9B4C-C5B114B0A280}", "file_path", "{{r_sequence_path}}/m2/23-qos/quality-overall-summary.pdf", "base_path", "{{r_sequence_path}}",
                    "backbone_id", "{{r_sequence_path}}/index.xml", "save_result_to_var", "r_ids", "save_result_to_file", "", "report_error", "true", "save_success_to", "", "save_error_to", "", "ignore_dtd", "true"));

            Assert.Equal("qos", engine.RuntimeData.Get<string>("r_ids"));
        }
    }
}
